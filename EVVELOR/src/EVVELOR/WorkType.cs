namespace EVVELOR
{
    /// <summary>
    /// What a frmWorkerThread does in the background: read a log file, parse log text into rows,
    /// or find the next or previous row of a level.
    /// </summary>
    public enum WorkType
    {
        ReadLogFile,
        AnalyzeLogFile,
        ANALYZE_LOG_FILE = AnalyzeLogFile,
        SearchNextError,
        SEARCH_FOR_KEYWORD = SearchNextError
    }
}
