namespace EVVELOR
{
    /// <summary>
    /// A "Settings" button: the live option whose list it edits and the text shown above the list.
    /// </summary>
    public class CPtrs_BtnSettings
    {
        public COptionDataItem_Live odil;
        public string about;
    }
}
