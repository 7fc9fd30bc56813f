/*
 * Runs one of three jobs on a background thread behind a small modal progress dialog: reading a
 * log file into a string, parsing that string into CLogBrowserDS records, or finding the next or
 * previous record of a given level. Each constructor accepts exactly one work type and stores its
 * inputs, and the Shown event starts the matching thread procedure. Each procedure leaves its
 * results in public fields and then uses BeginInvoke to set DialogResult and close the form on the
 * UI thread. Closing the form while the thread runs sets a cancel flag, waits up to two seconds,
 * then aborts the thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Threading;

namespace EVVELOR
{
    public partial class frmWorkerThread : Form
    {
        #region Enums

        #endregion

        #region Delegates

        /// <summary>
        /// Lets the thread procedures post formClose to the UI thread through BeginInvoke instead
        /// of touching the form from the worker.
        /// </summary>
        private delegate void DelFormClose(DialogResult OpCode);

        #endregion

        #region Constants

        const Int32 waitBeforeClose = 5; // Seconds

        #endregion

        #region Variables

        // Interface
        public List<CLogBrowserDS> AnalyzeLogBuffer;
        /// <summary>
        /// After a successful analysis this is the parsed string's length in characters, not bytes;
        /// otherwise it stays zero.
        /// </summary>
        public Int64 LogFileSz;
        /// <summary>
        /// On input, the level names already offered for searching; after a completed analysis, the
        /// sorted union of those and the newly found levels.
        /// </summary>
        public string[] SearchErrorOptions;
        /// <summary>
        /// Whole file text, filled only by ReadLog.
        /// </summary>
        public string ReadFileBuffer;
        /// <summary>
        /// Index into LogData of the found record, or -1 when the search found none.
        /// </summary>
        public Int32 GotoLogLine;

        WorkType    CrntWorkType;
        /// <summary>
        /// Written by the UI thread in FormClosing and polled by AnalyzeLog before each record.
        /// </summary>
        Boolean     UserCancelled;
        String      AnalyzeLogString;
        List<CLogBrowserDS> LogData;
        String      ErrorTypeToFind;
        Int32       StartingPointB4FindErr;
        Boolean     FrwdB4FindErr;
        Thread      workerThread;

        /// <summary>
        /// Trimmed from the end of each message and searched for to decide whether a message spans
        /// several lines.
        /// </summary>
        public static readonly Char[]   _NewLineChars = new Char[] { '\n', '\r' };
        /// <summary>
        /// Separates records in the text passed for analysis.
        /// </summary>
        static readonly String[] _lineSep = new String[] { "<L>" };
        /// <summary>
        /// Splitting a record on any of these markers, with empty pieces dropped, must give exactly
        /// four fields: level, time, thread id, message. An empty field lowers the count and makes
        /// the record invalid.
        /// </summary>
        static readonly String[] _colSep = new String[] { "<D>", "<T>", "<M>" };

        #endregion

        #region Constructors

        /// <summary>
        /// ReadLogFile constructor: InString is the path of the file to read. InitializeWorker runs
        /// before validation, so the controls exist even when a check throws.
        /// </summary>
        public frmWorkerThread(WorkType workType, String InString)
        {
            InitializeWorker(workType);

            if (String.IsNullOrEmpty(InString))
                throw new WDException("Invalid input string passed.");

            if (workType != WorkType.ReadLogFile)
                throw new WDException("Inappropriate work type passed.");

            LogFileSz = 0;
            this.AnalyzeLogString = InString;
        }


        /// <summary>
        /// AnalyzeLogFile constructor: InString is the raw log text. Any records in CrntLogData are
        /// copied in so that new records are appended after them and numbered from there.
        /// </summary>
        public frmWorkerThread(WorkType workType, String InString, List<CLogBrowserDS> CrntLogData, String[] CrntSearchErrors)
        {
            InitializeWorker(workType);

            if (String.IsNullOrEmpty(InString))
                throw new WDException("Invalid input string passed.");

            if (workType != WorkType.AnalyzeLogFile)
                throw new WDException("Inappropriate work type passed.");

            LogFileSz = 0;
            this.AnalyzeLogString = InString;

            if (CrntLogData != null) 
                if (CrntLogData.Count > 0)
                    LogData.AddRange(CrntLogData);

            SearchErrorOptions = CrntSearchErrors;

        }

        /// <summary>
        /// SearchNextError constructor: InString holds the parsed records, and the search starts at
        /// StartingLine and runs forward or backward depending on GoFrwd.
        /// </summary>
        public frmWorkerThread(WorkType workType, List<CLogBrowserDS> InString, 
            string ErrorToFind, Int32 StartingLine, Boolean GoFrwd)
        {
            InitializeWorker(workType);

            if (InString == null)
                throw new WDException("Invalid input string passed.");

            if (workType != WorkType.SearchNextError)
                throw new WDException("Inappropriate work type passed.");

            if (StartingPointB4FindErr < 0)
                throw new WDException("Invalid line number passed.");

            // Enum.IsDefined with a string matches an exact, case-sensitive WDLogLevel name, so
            // ErrorToFind must be such a name.
            if( !Enum.IsDefined(typeof(WDLogLevel), ErrorToFind) )
                throw new WDException("Invalid error type is passed.");

            // The record references go into the worker's own list, and the search runs over that
            // list.
            LogData.AddRange(InString);
            ErrorTypeToFind = ErrorToFind;
            StartingPointB4FindErr = StartingLine;
            FrwdB4FindErr = GoFrwd;
        }

        /// <summary>
        /// Shared by all constructors: builds the controls, rejects undefined work types, clears
        /// the cancel flag and creates the empty LogData list that the constructors fill.
        /// </summary>
        private void InitializeWorker(WorkType workType)
        {
            InitializeComponent();
           
            if (!Enum.IsDefined(typeof(WorkType), workType))
                throw new WDException("Invalid work type passed.");

            CrntWorkType = workType;
            UserCancelled = false;
            LogData = new List<CLogBrowserDS>();

        }

        #endregion

        #region Form Events

        private void frmViewLogAnalysis_Shown(object sender, EventArgs e)
        {
            // Lets the dialog paint its label and marquee before the worker starts.
            Application.DoEvents();

            switch (CrntWorkType)
            {
                case WorkType.AnalyzeLogFile:
                    lblMessage.Text = "Analyzing Log File...";

                    workerThread = new Thread(new ThreadStart(AnalyzeLog));
                    workerThread.Name = "AnalyzeLog";
                    // Background threads do not keep the process alive if the application exits
                    // while one is still running.
                    workerThread.IsBackground = true;
                    workerThread.Start();
                    break;

                case WorkType.SearchNextError:
                    String frw = FrwdB4FindErr ? "Next" : "Previous";
                    lblMessage.Text = String.Format("Finding {0} {1} ...", frw, this.ErrorTypeToFind);

                    workerThread = new Thread(new ThreadStart(FindError));
                    workerThread.Name = "SearchForError";
                    workerThread.IsBackground = true;
                    workerThread.Start();
                    break;

                case WorkType.ReadLogFile:
                    lblMessage.Text = "Reading Log File...";

                    workerThread = new Thread(new ThreadStart(ReadLog));
                    workerThread.Name = "ReadLog";
                    workerThread.IsBackground = true;
                    workerThread.Start();
                    break;

                default:
                    // No worker job exists for this type, so the thread only closes the dialog
                    // with Ignore.
                    lblMessage.Text = "Invalid request.";

                    workerThread = new Thread(new ThreadStart(InvalidWorkType));
                    workerThread.Name = "InvalidWorkType";
                    workerThread.IsBackground = true;
                    workerThread.Start();
                    break;
            }
            return;
        }

        /// <summary>
        /// Also runs when a thread procedure closes the form through formClose; the thread may
        /// still be alive at that moment, having just returned from BeginInvoke.
        /// </summary>
        private void frmWorkerThread_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (workerThread.IsAlive)
            {
                lblMessage.Text = "Aborting Process...";

                UserCancelled = true;

                // The two-second deadline is polled every 500 ms, so the wait can overshoot it by
                // up to half a second before the abort.
                DateTime exitTime = DateTime.Now.Add(new TimeSpan(0, 0, 2));

                while (workerThread.IsAlive)
                {
                    if (exitTime <= DateTime.Now)
                        break;
                    Thread.Sleep(500);
                }

                if (workerThread.IsAlive)
                    workerThread.Abort();
            }
        }

        #endregion

        #region Thread Procedures

        /// <summary>
        /// Runs on the UI thread through BeginInvoke; OpCode becomes the result the caller receives
        /// from the modal dialog.
        /// </summary>
        private void formClose(DialogResult OpCode)
        {
            this.DialogResult = OpCode;
            this.Close();
        }

        private void InvalidWorkType()
        {
            this.BeginInvoke(new DelFormClose(formClose), new object[] { DialogResult.Ignore });
        }

        /// <summary>
        /// Parses AnalyzeLogString into AnalyzeLogBuffer, appending to any existing records, and
        /// collects the level names for the search list.
        /// </summary>
        private void AnalyzeLog()
        {
            DialogResult OpResult = DialogResult.OK;

            try
            {
                UserCancelled = false;

                if (!String.IsNullOrEmpty(AnalyzeLogString))
                {
                    // Records are split on "<L>", and empty pieces such as a trailing separator
                    // are dropped.
                    String[] FullLogLine = AnalyzeLogString.Split(_lineSep, StringSplitOptions.RemoveEmptyEntries);

                    if (FullLogLine.GetLongLength(0) > 0)
                    {
                        Int64 LogIndex = 0;
                        List<String> tmpErrors = new List<String>();

                        AnalyzeLogBuffer = new List<CLogBrowserDS>();

                        if (LogData != null)
                        {
                            AnalyzeLogBuffer.AddRange(LogData);
                            // Numbering continues after the existing records: with 10 records
                            // loaded, the first new record is numbered 11.
                            LogIndex = LogData.Count + 1;
                        }
                        else { LogIndex = 1; }

                        if (SearchErrorOptions != null)
                            tmpErrors.AddRange(SearchErrorOptions);


                        foreach (var crntStrRcrd in FullLogLine)
                        {
                            // Cancellation is checked only between records. A cancelled run
                            // empties AnalyzeLogBuffer and leaves SearchErrorOptions and LogFileSz
                            // unchanged.
                            if (UserCancelled)
                            {
                                FileLogger.LogFormatted(WDLogLevel.Warning, "Reading Log stopped by user.");
                                break;
                            }

                            String[] crntLine = crntStrRcrd.Split(_colSep, StringSplitOptions.RemoveEmptyEntries);

                            CLogBrowserDS r = new CLogBrowserDS();
                            r.LogLineCntr = LogIndex.ToString();

                            // Records that do not split into exactly four fields are kept as
                            // "Invalid" entries that carry the raw text.
                            if (crntLine.GetLength(0) == 4)
                            {
                                // Log Type
                                String logType = "";
                                Int32 tmpstr = 0;
                                // The level field must parse as an Int32 and be a defined
                                // WDLogLevel value; otherwise the level shows as "Unknown".
                                if (Int32.TryParse(crntLine[0], out tmpstr))
                                {
                                    if (Enum.IsDefined(typeof(WDLogLevel), tmpstr))
                                    {
                                        // A level has several spellings; its name is the one
                                        // declared first (Error, not ll_Error).
                                        logType = typeof(WDLogLevel).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).First(f => (int)f.GetValue(null) == tmpstr).Name;
                                        // Only levels whose numeric value is at most 21003 are
                                        // offered for searching, and each name is added only once.
                                        if (tmpstr <= 21003 && !tmpErrors.Contains(logType))
                                            tmpErrors.Add(logType);
                                    }
                                }

                                if (String.IsNullOrEmpty(logType))
                                    logType = "Unknown";

                                // Log Date/Time
                                Int64 logTime = 0;
                                String time = "";
                                // The time field is a Windows file time, converted to local time
                                // and formatted with the current culture. A number outside
                                // FromFileTime's range throws, and the catch below then aborts the
                                // whole analysis.
                                if (Int64.TryParse(crntLine[1], out logTime))
                                {
                                    time = DateTime.FromFileTime(logTime).ToString();
                                }
                                else
                                {
                                    time = "Invalid";
                                }
                                r.LogLevel = logType;
                                r.LogDateTime = time;
                                r.LogTID = crntLine[2];
                                // Trailing line breaks are removed first, so a message that merely
                                // ends in a newline is not marked multi-line. For example, "a\nb"
                                // has a break at index 1, so it is multi-line.
                                crntLine[3] = crntLine[3].TrimEnd(_NewLineChars);
                                r.Multiline = crntLine[3].IndexOfAny(_NewLineChars) > 0 ? true : false;
                                r.Expanded = false;
                                r.LogMsg = crntLine[3];
                            }
                            else
                            {
                                String invalidLog = "Invalid log data: " + crntStrRcrd;
                                
                                r.LogMsg = invalidLog;
                                r.LogLevel = "Invalid";
                                r.LogDateTime = "-";
                                r.LogTID = "-";
                                // The "Invalid log data: " prefix keeps any break in the raw text
                                // past index 0, so every raw record that contains a break is
                                // marked multi-line.
                                r.Multiline = invalidLog.IndexOfAny(_NewLineChars) > 0 ? true : false;
                            }

                            AnalyzeLogBuffer.Add(r);
                            LogIndex++;
                        }

                        if (UserCancelled)
                        {
                            AnalyzeLogBuffer.Clear();
                        }
                        else
                        {
                            LogFileSz = AnalyzeLogString.Length;
                            // Sorted with the default culture-aware string comparer, then copied
                            // into a new array that replaces the caller's one.
                            tmpErrors.Sort();

                            SearchErrorOptions = new String[tmpErrors.Count];
                            tmpErrors.CopyTo(SearchErrorOptions);
                        }
                    }
                    else
                    {
                        FileLogger.LogFormatted(WDLogLevel.Warning, "No valid lines found in the Log File.");
                        OpResult = DialogResult.Abort;
                    }
                }
                else
                {
                    FileLogger.LogFormatted(WDLogLevel.Warning, "Empty Log File is passed.");
                    OpResult = DialogResult.Abort;
                }
            }
            catch (Exception exp)
            {
                FileLogger.LogException(exp);
                OpResult = DialogResult.Abort;
            }
            // Posted in every outcome, including after an exception, so the dialog always closes
            // with a result.
            this.BeginInvoke(new DelFormClose(formClose), new object[] { OpResult });
        }

        /// <summary>
        /// Searches LogData from StartingPointB4FindErr for a record whose level equals
        /// ErrorTypeToFind, skipping the starting record itself so the current line is not found
        /// again.
        /// </summary>
        private void FindError()
        {
            DialogResult OpResult = DialogResult.OK;
            try
            {
                GotoLogLine = -1;
                
                if (FrwdB4FindErr)
                {
                    // For example, going forward from 5 with matches at 5 and 9 gives 9. A start
                    // at or past Count skips the loop and reports no match.
                    for (var index = StartingPointB4FindErr; index < LogData.Count; index++)
                    {
                        if (LogData[index].LogLevel.Equals(ErrorTypeToFind))
                        {
                            if (index != StartingPointB4FindErr)
                            {
                                GotoLogLine = index;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // A backward start at or past Count throws on the first lookup, and the catch
                    // then closes the dialog with Abort.
                    for (var index = StartingPointB4FindErr; index >= 0; index--)
                    {
                        if (LogData[index].LogLevel.Equals(ErrorTypeToFind))
                        {
                            if (index != StartingPointB4FindErr)
                            {
                                GotoLogLine = index;
                                break;
                            }
                        }
                    }
                }
                if (GotoLogLine < 0)
                {
                    String frw = (FrwdB4FindErr ? "Next" : "Previous");
                    String s = String.Format("No more {0} occurences of {1} found.", frw, this.ErrorTypeToFind);
                    
                    // The message box is shown from the worker thread before the close is posted;
                    // the caller then receives Ignore.
                    CMbx.Mbx(s);
                    OpResult = DialogResult.Ignore;
                }

            }
            catch (Exception exp)
            {
                FileLogger.LogException(exp);

                OpResult = DialogResult.Abort;
            }

            this.BeginInvoke(new DelFormClose(formClose), new object[] { OpResult });
        }

        /// <summary>
        /// Here AnalyzeLogString holds a file path; the whole file is read into ReadFileBuffer only
        /// when the existence check returns success.
        /// </summary>
        private void ReadLog()
        {
            DialogResult OpResult = DialogResult.OK;

            try
            {
                if (File_Configurations.Exists(AnalyzeLogString) == WelbeTix.kRESULT_SUCCESS)
                {
                    // The StreamReader picks the encoding from a byte-order mark and falls back to
                    // UTF-8.
                    StreamReader sr = new StreamReader(AnalyzeLogString);
                    this.ReadFileBuffer = sr.ReadToEnd();
                    sr.Close();
                }
                else
                {
                    FileLogger.LogFormatted(WDLogLevel.Warning, "File '{0}' doesn't exist.", AnalyzeLogString);
                    OpResult = DialogResult.Abort;
                }
            }
            catch (Exception exp)
            {
                FileLogger.LogException(exp);
                // The error box is shown from the worker thread, and the caller then receives
                // Abort.
                CMbx.MbxErr("Failed to read file: " + exp.Message);
                OpResult = DialogResult.Abort;
            }
           
            this.BeginInvoke(new DelFormClose(formClose), new object[] { OpResult });
        }

        #endregion
    }
}
