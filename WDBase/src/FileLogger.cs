using System;
using WDBase;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Threading;
using System.Xml;

#region Type Declarations
internal sealed class LogFormats
{
    #region Member Variables
    public static readonly string[] LogTags = new String[] { "<L>", "<D>", "<T>", "<M>" } ;

    public const String LogFormat = "<L>{0}<D>{1}<T>{2}<M>{3}\n";

    public const String HistoryFileName = "History.log";
    #endregion
}
#endregion

#region Class Definitions
/// <remarks>
/// This is a basic implementation describing what it takes to implement logging.
/// </remarks>
public class FileLogger
{
    #region Static Member Variables

    /// <summary>Allow functions to protect section of code from reentracy </summary>
    private static WDLockObject lockObject;
    private static CLastCleanedResults cleanedResults;
    /// <summary>Latest Filename setting done </summary>
    private static DateTime logFileDate;
    private static TimeSpan daysToKeep;
    public static bool DebugMode = false;

    /// <summary>
    /// Synchronized stream of the log file
    /// </summary>
    private static Stream logStream = null;
    /// <summary>
    /// Holds actual filestream for log stream
    /// </summary>
    private static FileStream logFileStream = null;
    /// <summary>
    /// Stream Writer to write log lines to stream
    /// </summary>
    private static StreamWriter logWriter = null;
    /// <summary>
    /// Stream reader of the log stream
    /// </summary>
    private static StreamReader logReader = null;
    /// <summary>
    /// Synchronized stream of the summary file
    /// </summary>
    private static Stream sumStream = null;
    /// <summary>
    /// Holds actual filestream for summary stream
    /// </summary>
    private static FileStream sumFileStream = null;
    /// <summary>
    /// Stream Writer to write summary tags to stream
    /// </summary>
    private static StreamWriter sumWriter = null;
    /// <summary>
    /// Stream reader of the summary stream
    /// </summary>
    private static StreamReader sumReader = null;


    private static List<int> summaryLevels;
    /// <summary>Used for event logging </summary>
    private static String eventSource;

    /// <summary>Holds the program name </summary>
    private static String currentLogName;

    /// <summary>Set to true to write to file </summary>
    private static bool logRetention;

    /// <summary>Verbosity level that will be logged </summary>
    private static WDLogLevel logLevel = WDLogLevel.Info;


    /// <summary>Most severe level logged so far. </summary>
    private static WDLogLevel highestLevel;
    // Base folder of all logs
    public static String LogDirectory = null;
    // Folder holding the files of this log
    public static String LogPath = null;

    // Prefix of this log's file names
    private static String logFilePrefix = "";
    private static String historyFile = null;
    private static bool checkDate = true;
    private static bool divertToEventLog = false;
    private static bool captureLogs = false;
    private static System.Text.StringBuilder capturedLog = null;
    private static System.Text.StringBuilder capturedSum = null;
    public static StringResultCallback PrimaryListener = null;
    public static StringResultCallback SecondaryListener = null;
    public static StringActionHandler bufferListener = null;

    #endregion

    #region Constructors

    /// <summary>
    /// The static constructor executes once on first touch.  This is a singleton object.
    /// </summary>
    static FileLogger()
    {
        lockObject = new WDLockObject();

        #region Determine if UI debug is enabled
        try
        {
            // Debug mode is on only when the value is the integer 1. A missing key, or a value
            // that is not an integer, leaves it off.
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WINDISK"))
            {
                if (rk != null)
                {
                    Object uiDebugValue = rk.GetValue("uidebug");
                    if (uiDebugValue != null)
                    {
                        int identifier = (int)uiDebugValue;
                        if (identifier == 1)
                        {
                            DebugMode = true;
                        }
                    }
                }
            }
        }
        catch (System.Exception)
        { }
        #endregion Determine if  UI debug is enabled

        logLevel = WDLogLevel.Info;
        logRetention = true;


        cleanedResults = new CLastCleanedResults();

        // File backed somewhere
        logStream = null;
        logFileStream = null;
        logWriter = null;
        logReader = null;
        sumStream = null;
        sumFileStream = null;
        sumWriter = null;
        sumReader = null;

        _getLogNames(out summaryLevels);

        checkDate = true;
        // By default, log history is kept for 30 days.
        daysToKeep = new TimeSpan(30, 0, 0, 0);

        eventSource = "Windisk";

        // Creating an event source needs administrative rights. Failure is ignored, and event log
        // writes may then fail silently.
        bool bFound = false;
        try
        {
            bFound = EventLog.SourceExists(eventSource);
        }
        catch (System.Exception)
        { }
        if (!bFound)
        {
            try
            {
                EventLog.CreateEventSource(eventSource, "Application");
            }
            catch (System.Exception el)
            {
                String sError = el.Message;
            }
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The is the normal logging interface.  Log Name is used for filename
    /// </summary>
    /// <param name="A_0">Folder and File names to use</param>
    public static void BeginCapture(String A_0)
    {
        if ((String.IsNullOrEmpty(A_0) == true))
            throw new WDException("Can not accept an empty logName");

        SetLogName(A_0);
        // Capturing keeps all entries in memory and writes no file until the text is taken.
        captureLogs = true;
        capturedLog = new System.Text.StringBuilder();
        capturedSum = new System.Text.StringBuilder();
    }

    /// <summary>
    /// This allows you to direct all logs to system event logs. Should only be done in ui
    /// </summary>
    /// <param name="A_0"></param>
    public static void DivertToEventLog(String A_0)
    {
        if ((String.IsNullOrEmpty(A_0) == true))
            throw new WDException("Can not accept an empty logName");

        SetLogName(A_0);
        divertToEventLog = true;
        // Diverting also resets the settings to log only Error and more severe entries, keeping
        // retention on for 1 day.
        CLogSettings ls = new CLogSettings(true, WDLogLevel.Error, 1);
        ApplySettings(ls);
    }

    /// <summary>
    /// Starts logging
    /// </summary>
    /// <param name="A_0">Program name of some sort that follows the logging "rules"</param>
    /// <param name="A_1">If false, the default of true will be used appending the log to $CSIDL_COMMON_APPDATA </param>
    /// <returns>Operation result</returns>
    public static WelbeTix StartLogging(String A_0, bool A_1)
    {
        return StartLoggingInPath(A_0, null, A_1);
    }

    /// <summary>
    /// Starts logging
    /// </summary>
    /// <param name="a_strLogName">Program name of some sort that follows the logging "rules"</param>
    /// <param name="a_strSubDir">Used if additional directories are to be included</param>
    /// <param name="a_bLocalLogs">If false, the default of true will be used appending the log to $CSIDL_COMMON_APPDATA  </param>
    /// <returns>Operation result</returns>
    public static WelbeTix StartLoggingInPath(String a_strLogName, String a_strSubDir, bool a_bLocalLogs)
    {
        WelbeTix retVal = WelbeTix.OK;

        try
        {
            if ((String.IsNullOrEmpty(a_strLogName) == true))
                throw new WDException("LoggingStart can not accept an empty logName");
            SetLogName(a_strLogName);
            // Starting file logging turns off diversion again, but it does not turn off capture.
            divertToEventLog = false;

            String strLogsLocation;
            if (a_bLocalLogs)
            {
                strLogsLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            else
            {
                strLogsLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }

            LogDirectory = EventLogger.CombinePath(strLogsLocation, EventLogger.CombinePath("Windisk", "Logs"));

            if (EventLogger.DirectoryExists(LogDirectory) != WelbeTix.OK)
            {
                Directory.CreateDirectory(LogDirectory);
            }

            LogPath = EventLogger.CombinePath(LogDirectory, a_strLogName);

            if ((String.IsNullOrEmpty(a_strSubDir) == false))
            {
                LogPath = EventLogger.CombinePath(LogPath, a_strSubDir);
            }

            // The "WD_" prefix, then '_', then the file time form the names that ParseFileTime
            // expects to read back.
            logFilePrefix = "WD_" + a_strLogName;

            historyFile = EventLogger.CombinePath(LogPath, logFilePrefix + "_" + LogFormats.HistoryFileName);
            if (EventLogger.DirectoryExists(LogPath) != WelbeTix.OK)
            {
                Directory.CreateDirectory(LogPath);
            }

            _setNewLogFiles();

            // A header line goes at the end of the log every time logging starts, so each session
            // in the file can be found.
            _backupLogFile();
        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }
        return retVal;
    }

    /// <summary>
    /// Sets the name of the log.
    /// </summary>
    /// <param name="A_0">Set name to log as</param>
    private static void SetLogName(String A_0)
    {
        // A new name resets the counts and highestLevel, so they apply to this log only.
        currentLogName = A_0;
        cleanedResults = new CLastCleanedResults();
        highestLevel = WDLogLevel.Diagnostic;
    }


    /// <summary>
    /// Stops logging.
    /// </summary>
    public static void StopLogging()
    {
        try
        {
            // The stop message is written before the streams are closed, so that it still reaches
            // the file.
            LogFormatted(WDLogLevel.Diagnostic, "Logging Stopped");
            PrimaryListener = null;
            SecondaryListener = null;
            if (divertToEventLog == false)
            {
                // The streams are closed under the lock, so that no write can happen on a stream
                // that is closing.
                using (LockScope lck = LockScope.Acquire(lockObject))
                {
                    _stopLogging();
                }
            }

        }
        catch (Exception e)
        {
            _logException(e);
        }
    }


    /// <summary>
    /// Set a new log setting.
    /// </summary>
    /// <param name="A_0">struct LOGSETTINGS with logging properties.  </param>
    public static void ApplySettings(CLogSettings A_0)
    {
        try
        {
            using (LockScope lck = LockScope.Acquire(lockObject))
            {

                logRetention = A_0.logRetention;
                // Applying new settings starts tracking highestLevel again from the least severe
                // level.
                highestLevel = WDLogLevel.Diagnostic;

                logLevel = A_0.logLevel;
                // The days to keep is a whole number of days. It is used when the history is
                // updated at the next new-day file.
                daysToKeep = new TimeSpan(A_0.logDaysToKeep, 0, 0, 0);
            }
        }
        catch (Exception e)
        {
            _logException(e);
        }
    }

    public static void ReadSettings(out CLogSettings A_0)
    {
        A_0 = new CLogSettings();

        try
        {
            using (LockScope lck = LockScope.Acquire(lockObject))
            {
                A_0.logRetention = logRetention;
                A_0.logLevel = logLevel;
                A_0.logDaysToKeep = daysToKeep.Days;
            }
        }
        catch (Exception e)
        {
            _logException(e);
        }
    }

    #region Log Writing methods

    /// <summary>
    /// Log Current log level setting.
    /// </summary>
    public static void LogCurrentLevel()
    {
        LogFormatted(WDLogLevel.Info, "Current Log Level is: " + logLevel.ToString() + ". Log detail level is configurable in Options");
    }


    /// <summary>
    /// Logs a string.
    /// </summary>
    /// <param name="a_LogLevel">Level of urgency/priority of and subject to filtering (see settings and LogLevel enums).</param>
    /// <param name="a_strMsg">Message to be logged.</param>
    /// <param name="a_vParams">Optional printf style parameters to Message.</param>
    public static void LogFormatted(WDLogLevel a_LogLevel, string a_strMsg, params object[] a_vParams)
    {
        try
        {

            if (logRetention == false)
                return;

            String strLog = "";

            // Text is formatted only when parameters are passed, so messages holding braces but no
            // parameters are logged as written.
            if (a_vParams.Length > 0)
            {
                strLog = String.Format(a_strMsg, a_vParams);
            }
            else
            {
                strLog = a_strMsg;
            }

            // Diagnostic entries are marked so that readers know they may not be problems.
            if (a_LogLevel == WDLogLevel.Diagnostic)
                strLog = "Technical note, may be normal: " + strLog;

            _logEntry(a_LogLevel, strLog);
        }
        catch (Exception e)
        {
            // If logging itself fails, the original message goes to the event log instead, so it
            // is not lost.
            _logToEventLog("Failed to log string: " + a_strMsg + " : " + e.ToString(), EventLogEntryType.Error);
        }
    }

    /// <summary>
    /// Logs an exception (see settings and LogLevel enums).
    /// </summary>
    /// <param name="A_0">Exception Object.</param>
    /// <remarks>the exception type will be checked, and if it is one of these, the logging will filter it or log it as special exception.
    /// WDException, RemotingException, SecureRemotingException</remarks>
    public static void LogException(Exception A_0)
    {
        try
        {
            if (A_0 == null)
            {
                _logToEventLog("Logging Error: e == null, StackTrace follows ", EventLogEntryType.Error);
                StackTrace st = new System.Diagnostics.StackTrace(true);
                string sStack = EventLogger.GetStackTraceLogText(st, 0);
                _logToEventLog(sStack.ToString(), EventLogEntryType.Error);
            }
            else
            {
                String strLog = EventLogger.GetExceptionLogText(A_0);
                WDLogLevel level = WDLogLevel.ExSpecial;
                // The type is compared exactly, so subclasses of these known types are logged as
                // ExSpecial.
                if (A_0.GetType() == typeof(WDException) || A_0.GetType() == typeof(RemotingException) || A_0.GetType() == typeof(SecureRemotingException))
                    level = WDLogLevel.ExKnown;

                _logEntry(level, strLog);

                if (A_0.InnerException != null)
                {
                    // Inner exceptions are logged one after another, following the chain through
                    // recursion until none is left.
                    LogException(A_0.InnerException);
                }
            }
        }
        catch (Exception e)
        {
            _logException(e);
        }

    }

    /// <summary>
    /// this function will serialize the object and log it using the diagnostic level
    /// </summary>
    /// <param name="o"></param>
    private static void _logObject(object o)
    {
        try
        {
            // Only types that XmlSerializer can handle can be logged. Any other type is logged as
            // a failure.
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(o.GetType());
            System.IO.TextWriter textWriter = new System.IO.StringWriter();

            xs.Serialize(textWriter, o);
            _dispatchLog(WDLogLevel.Diagnostic, "-----LOGOBJECT-----");
            _dispatchLog(WDLogLevel.Diagnostic, textWriter.ToString());
            _dispatchLog(WDLogLevel.Diagnostic, "-----/LOGOBJECT-----");
        }
        catch (Exception e)
        {
            _dispatchLog(WDLogLevel.ExKnown, "LOGOBJECT failed");
            _dispatchLog(WDLogLevel.ExKnown, e.Message);
        }

    }

    /// <summary>
    /// Low level logging function.  Takes logging parameters as an opaque structure
    /// and filters content based on logging properties.
    /// </summary>
    /// <param name="A_0"></param>
    /// <param name="A_1"></param>
    private static void _logEntry(WDLogLevel A_0, string A_1)
    {
        try
        {
            // A level of 0 means the settings were never given a real level. Nothing is written to
            // the files in that case, only an entry in the event log.
            if ((int)logLevel == 0)
            {
                A_1 = "Internal error: Log level not initialized. \r\n" + A_1;
                _logToEventLog(A_1, EventLogEntryType.Error);
                return;
            }


            _logLevelCheck(A_0);

            //Always log exception to event viewer, same string
            if ((divertToEventLog == false) && ((int)A_0 <= (int)WDLogLevel.ExKnown))
                _logToEventLog("Exception:  " + A_1, EventLogEntryType.Error);


            WelbeTix result;

            using (LockScope lck = LockScope.Acquire(lockObject))
            {
                result = SysLogWriter.Send(A_0, currentLogName, A_1);
            }
            if (result != WelbeTix.OK)
            {
                _logToEventLog("SysLog output failed: " + A_1, EventLogEntryType.Warning);
            }
            // Lower numbers are more severe. An entry is kept when its level is at or below the
            // configured verbosity.
            if ((int)A_0 <= (int)logLevel)
            {
                _dispatchLog(A_0, A_1);

                //Terminate immediately
                if (A_0 == WDLogLevel.Terminate)
                {
                    System.Environment.Exit(1);
                }
            }
        }
        catch (Exception e)
        {
            // The log level check runs again with a fixed level, so highestLevel is still updated
            // when the normal path throws.
            _logLevelCheck(WDLogLevel.ExSpecial);
            _dispatchLog(WDLogLevel.ExKnown, "LOG ERROR: failed on string: " + A_1 + " with exception: " + e.Message);
            _dispatchLog(WDLogLevel.ExKnown, A_1);
        }
    }

    private static void _dispatchLog(WDLogLevel A_0, String A_1)
    {
        try
        {
            // Counting happens before the entry is saved, so the counts include entries even when
            // saving fails.
            CountLevel(A_0);

            if (PrimaryListener != null)
            {
                PrimaryListener(A_1);
            }

            // Event for exception logging
            if (SecondaryListener != null)
            {
                // Only exception levels are forwarded to the secondary listener.
                if ((int)A_0 <= (int)WDLogLevel.ExKnown)
                    SecondaryListener(A_1);
            }

            _logSave(A_0, A_1);
        }
        catch (Exception e)
        {
            _logException(e);
        }
    }

    /// <summary>
    /// Spaces out the log format tags found in a message, so that the message can not break the log format
    /// </summary>
    /// <param name="A_0"></param>
    private static void _logScrubber(ref String A_0)
    {
        try
        {
            foreach (String i in LogFormats.LogTags)
            {
                // Replacing each tag with its characters spaced out (e.g. "<M>" becomes "< M >")
                // stops message text from being read back as a field separator of LogFormat.
                A_0 = A_0.Replace(i, (i[0] + " " + i[1] + " " + i[2]));
            }
        }
        catch (Exception e)
        {
            _logException(e);
        }
    }

    private static void _logSave(WDLogLevel A_0, String A_1)
    {
        try
        {
            String strLog = "";
            string strLoc;
            EventLogEntryType elet;
            DateTime dt = DateTime.Now;
            long filetime = dt.ToFileTime();
            strLoc = filetime.ToString();

            _logScrubber(ref A_1);

            //Format logstring
            strLog = String.Format(LogFormats.LogFormat, (int)A_0, strLoc, Thread.CurrentThread.ManagedThreadId, A_1);

            // Check for log redirection
            if (divertToEventLog)
            {
                // Convert level to system log type.
                _syslogTranslate(A_0, out elet);
                _logToEventLog(strLog, elet);
            }
            else if (captureLogs)
            {
                capturedLog.Append(strLog);
                // Only the levels in summaryLevels leave a "<n>" tag in the summary. For example,
                // three errors give "<3><3><3>" when Error's value is 3.
                if (summaryLevels.Contains((int)A_0))
                    capturedSum.Append(String.Format("<{0}>", (int)A_0));

                if ((int)A_0 <= (int)WDLogLevel.ExKnown)
                {
                    // Event for exception logging
                    bufferListener(A_1);
                }
            }
            else
            {
                //Write to the actual log Stream
                using (LockScope lck = LockScope.Acquire(lockObject))
                {
                    _checkDateChange();

                    if (logStream == null)
                    {
                        _logToEventLog("Logging Error: _strLog null " + A_1, EventLogEntryType.Error);
                    }

                    // The stream is moved to the end before each write, because reads through the
                    // shared stream move its position.
                    logStream.Seek(0, SeekOrigin.End);
                    logWriter.Write(strLog);
                    logWriter.Flush();

                    if (summaryLevels.Contains((int)A_0))
                    {
                        sumStream.Seek(0, SeekOrigin.End);
                        sumWriter.Write(String.Format("<{0}>", (int)A_0));
                        sumWriter.Flush();
                    }
                }
            }
        }
        catch (Exception e)
        {
            _logToEventLog("LogSave failure", EventLogEntryType.Error);
            _logException(e);
        }
    }

    public static void AppendRaw(String A_0, String A_1)
    {
        using (LockScope lck = LockScope.Acquire(lockObject))
        {
            _checkDateChange();

            logStream.Seek(0, SeekOrigin.End);
            logWriter.Write(A_0);
            logWriter.Flush();

            if (string.IsNullOrEmpty(A_1) == false)
            {
                sumStream.Seek(0, SeekOrigin.End);
                sumWriter.Write(A_1);
                sumWriter.Flush();
            }
        }
    }

    private static void _logLevelCheck(WDLogLevel A_0)
    {
        try
        {
            //Unknown log level
            if (((int)A_0 < (int)WDLogLevel.Terminate) || ((int)A_0 > (int)WDLogLevel.Diagnostic))
            {
                highestLevel = WDLogLevel.Terminate;
                _dispatchLog(WDLogLevel.ExKnown, "LOG ERROR: Incorrect level: " + ((int)A_0).ToString());
                return;
            }

            //If we log at a more verbose level than the highest so far, record it.
            if ((int)A_0 < (int)highestLevel)
                highestLevel = A_0;

        }
        catch (Exception e)
        {
            _logException(e);
        }
    }

    private static void _logToEventLog(String A_0, EventLogEntryType A_1)
    {
        try
        {
            // The event log entry is prefixed with the log name and cut to 32000 characters, which
            // keeps it under the Windows event log message size limit.
            A_0 = currentLogName + ": " + A_0;

            // check length limitation 
            if (A_0.Length > 32000)
            {
                A_0 = A_0.Substring(0, 32000);
            }

            EventLogger.WriteEventLogEntry(A_0, A_1);
        }
        catch (Exception e)
        {
            String errStr = "Failed to write message to system event log: " + A_0 + "\r\n" +
                            "The event source " + eventSource + "may not be properly registered. \r\n" +
                            "Exception: " + e.ToString();
        }
    }
    #endregion Log Writing methods

    /// <summary>
    /// This function stops the logging into the files
    /// </summary>
    private static void _stopLogging()
    {
        try
        {
            #region Close main Log File
            // Flush logstring
            if (logWriter != null)
            {
                logWriter.Close();
            }

            if (logReader != null)
            {
                logReader.Close();
            }

            // Close main log stream            
            if (logStream != null)
            {
                logStream.Close();
            }

            if (logFileStream != null)
            {
                logFileStream.Close();
            }
            logStream = null;
            logFileStream = null;
            logWriter = null;
            logReader = null;
            #endregion Close main Log File

            #region Close Log Data File
            // Flush logsummarystring
            if (sumWriter != null)
            {
                sumWriter.Close();
            }

            if (sumReader != null)
            {
                sumReader.Close();
            }

            //Close data center stream
            if (sumStream != null)
            {
                sumStream.Close();
            }

            if (sumFileStream != null)
            {
                sumFileStream.Close();
            }
            sumStream = null;
            sumFileStream = null;
            sumWriter = null;
            sumReader = null;
            #endregion Close Log Data File
        }
        catch (Exception e)
        {
            _logException(e);
        }
    }

    /// <summary>
    /// Closes the open streams and opens today's log and summary files. If none exist for today,
    /// new ones are named (in the format of prefix_FILETIME.log) and the history is updated.
    /// </summary>
    private static void _setNewLogFiles()
    {
        CImpersonateUser iu = new CImpersonateUser();

        try
        {

            // Files are opened while impersonating. The finally block reverts this even when
            // opening throws.
            iu.ImpersonateAnonymous();

            logFileDate = DateTime.Now;

            // Get the log name and summary file name and set the name accordingly
            String logName = "";
            String sumName = "";

            // Close streams if already open
            _stopLogging();

            // If we find log file for same day then don't create a new file
            if (_getTodayLogFileName(ref logName, ref sumName) != WelbeTix.OK)
            {
                logName = EventLogger.CombinePath(LogPath, logFilePrefix + "_" + logFileDate.ToFileTime().ToString() + ".log");
                sumName = EventLogger.CombinePath(LogPath, logFilePrefix + "_" + logFileDate.ToFileTime().ToString() + ".sum");
                _updateHistoryXml();
            }

            // OpenOrCreate with ReadWrite sharing lets today's file be reopened and appended to
            // after a restart, and lets it be read while it is open for writing.
            logFileStream = new FileStream(logName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // Stream.Synchronized wraps the file stream so that the writer and the reader, which
            // share one position, do not interleave their calls.
            logStream = Stream.Synchronized(logFileStream);
            logWriter = new StreamWriter(logStream);
            logReader = new StreamReader(logStream);

            sumFileStream = new FileStream(sumName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            sumStream = Stream.Synchronized(sumFileStream);
            sumWriter = new StreamWriter(sumStream);
            sumReader = new StreamReader(sumStream);


        }
        catch (Exception e)
        {
            _logException(e);
        }
        finally
        {
            iu.RevertImpersonation();
        }

    }

    /// <summary>
    /// This function looks for today's log file and its summary file.
    /// </summary>
    /// <param name="A_0">Receives the name of today's log file.</param>
    /// <param name="A_1">Receives the name of today's summary file.</param>
    /// <returns>OK if a log file for today was found.</returns>
    /// <remarks>When several log files exist for today the most recent one is kept and the others are deleted.
    /// Log files whose name carries no valid file time are deleted.
    /// </remarks>
    private static WelbeTix _getTodayLogFileName(ref String A_0, ref String A_1)
    {
        WelbeTix retVal = WelbeTix.Fail;

        try
        {
            bool fFound = false;
            DateTime dtSaved = new DateTime(0);

            List<String> vFiles;

            EventLogger.GetMatchingFiles(out vFiles, LogPath, "*.log", false);

            A_0 = "";
            A_1 = "";

            // Remove history.log
            int iIndex;
            // The history file also ends in ".log". It is taken out of the list so that it is
            // never parsed or deleted as a daily log.
            iIndex = vFiles.IndexOf(historyFile);
            if (iIndex >= 0)
            {
                vFiles.RemoveAt(iIndex);
            }

            //if file name found
            if (vFiles.Count > 0)
            {
                //Get the filetime, if file ends with a filetime in the expected format. else delete it
                foreach (String sItem in vFiles)
                {
                    long fileTime = 0;
                    if (ParseFileTime(sItem, out fileTime) == WelbeTix.OK)
                    {
                        //Convert the time to date and compare it with today's date
                        DateTime dt = DateTime.FromFileTime(fileTime);
                        if (logFileDate.Date.Equals(dt.Date))
                        {
                            // See if this is the first one found
                            if (!fFound)
                            {
                                A_0 = sItem;
                                // The summary file shares the log file's name, with ".sum" in
                                // place of ".log". This pairing is what _readLogSummary and
                                // _readTodaysSummary depend on.
                                A_1 = sItem.Replace(".log", ".sum");
                                fFound = true;
                                dtSaved = dt;
                            }
                            else
                            {
                                // Compare with the earlier date 
                                // Replace with the time in Saved time, if it is more recent than 
                                if (DateTime.Compare(dtSaved, dt) < 0)
                                {
                                    File.Delete(A_0);
                                    File.Delete(A_1);

                                    A_0 = sItem;
                                    A_1 = sItem.Replace(".log", ".sum");
                                    dtSaved = dt;
                                }
                                else
                                {
                                    // delete this and move to the next one
                                    String sum = sItem.Replace(".log", ".sum");
                                    File.Delete(sItem);
                                    File.Delete(sum);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any .log file here whose name does not end in a file time is deleted.
                        // This means no other .log files can live in LogPath.
                        LogFormatted(WDLogLevel.Error, "Deleting Log File with invalid filename format: " + sItem);
                        File.Delete(sItem);
                    }
                }
            }

            if (fFound)
            {
                retVal = WelbeTix.OK;
            }

        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }

        return retVal;
    }

    /// <summary>
    /// Make sure users know where the logs started
    /// </summary>
    private static void _backupLogFile()
    {
        try
        {
            String strLog = "";

            // Log Header
            string strBackupMsg = String.Format("Log Name:{0} Domain:{1} MachineName:{2} Account:{3}", currentLogName, EventLogger.GetDomainOrMachineName(), Environment.MachineName, Environment.UserName);

            strLog = String.Format(LogFormats.LogFormat, (int)WDLogLevel.Info, DateTime.Now.ToFileTime(), Thread.CurrentThread.ManagedThreadId, strBackupMsg);

            //Write header in beginning of log
            logStream.Seek(0, SeekOrigin.End);
            logWriter.Write(strLog);
            logWriter.Flush();
        }
        catch (Exception e)
        {
            _logException(e);
        }
    }

    /// <summary>
    /// Read file into a buffer returned
    /// </summary>
    /// <param name="A_0"></param>
    /// <param name="A_1"></param>
    /// <returns></returns>
    /// <remarks>If the file is today's open log, it is read from the open stream</remarks>
    private static WelbeTix _getLogFile(String A_0, out String A_1)
    {
        WelbeTix retVal = WelbeTix.Fail;
        A_1 = null;
        try
        {
            // Get the logs from the files
            if (_isInLogPath(A_0) && File.Exists(A_0))
            {
                // Today's open file is read through its own stream. Opening it again by name with
                // default sharing could fail while it is being written.
                if ((logFileStream != null) && ((logFileStream.Name).Equals(A_0)))
                {
                    retVal = _readTodaysLog(0, out A_1);
                }
                else
                {
                    retVal = _readFile(A_0, out A_1);
                }

            }
            else
            {
                _dispatchLog(WDLogLevel.ExKnown, String.Format("Log File: {0} not found.", A_0));
            }
        }
        catch (Exception e)
        {
            _logException(e);
        }

        return retVal;
    }

    /// <summary>
    /// Tells whether a file name lies inside the folder holding the files of this log
    /// </summary>
    /// <param name="A_0"></param>
    /// <returns></returns>
    private static bool _isInLogPath(String A_0)
    {
        if (String.IsNullOrEmpty(A_0))
            return false;
        // The base path ends with a separator. Without it, a folder named "Logs2" would pass the
        // prefix test for "Logs". The comparison ignores case, to match Windows paths.
        String basePath = Path.GetFullPath(String.IsNullOrEmpty(LogPath) ? "." : LogPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        String fullPath = Path.GetFullPath(A_0);
        return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Read Log Summary into a LogSummary Object
    /// </summary>
    /// <param name="A_0"></param>
    /// <param name="A_1"></param>
    /// <returns></returns>
    private static WelbeTix _readLogSummary(String A_0, out CLogSum A_1)
    {
        WelbeTix retVal = WelbeTix.Fail;
        A_1 = null;
        try
        {
            if (File.Exists(A_0))
            {
                // Today's summary is read from the open stream, which may hold unflushed tags that
                // a fresh read of the file would miss.
                if ((sumFileStream != null) && ((sumFileStream.Name).Equals(A_0)))
                {
                    retVal = _readTodaysSummary(0, out A_1);
                }
                else
                {
                    String logFilename = A_0.Substring(0, A_0.LastIndexOf('.')) + ".log";
                    if (File.Exists(logFilename) == true)
                    {
                        String sumData = "";
                        WD_HASH_II tuple;
                        if ((_readFile(A_0, out sumData) == WelbeTix.OK) &&
                           (_convertSumToTuple(sumData, out tuple) == WelbeTix.OK))
                        {
                            if (A_1 == null)
                            {
                                A_1 = new CLogSum();
                            }

                            A_1.logFilename = logFilename;

                            long newFileTime = 0;
                            if (ParseFileTime(A_0, out newFileTime) != WelbeTix.OK)
                            {
                                throw new WDException("Unable to read Log file's date");
                            }

                            A_1.logDate = newFileTime;
                            retVal = EventLogger.GetPairsInKeyOrder(tuple, out A_1.logErrorSum);
                        }
                    }
                    else
                    {
                        // A summary file with no matching log file is deleted, so that later
                        // history updates do not pick it up again.
                        File.Delete(A_0);

                        _dispatchLog(WDLogLevel.ExKnown, String.Format("Summary Log File: {0} does not have corresponding Log File.", A_0));
                    }
                }
            }
            else
            {
                _dispatchLog(WDLogLevel.ExKnown, String.Format("Summary Log File: {0} not found.", A_0));
            }
        }
        catch (Exception e)
        {
            _logException(e);
        }

        return retVal;
    }

    /// <summary>
    /// Reads the list of all the Log's Summary from the Log History File
    /// </summary>
    /// <param name="A_0">List of of LogSummary</param>
    /// <returns></returns>
    private static WelbeTix _readHistory(out WD_LOG_SUMMARY A_0)
    {
        // Tell user initial status
        WelbeTix retVal = WelbeTix.OK;
        A_0 = null;

        try
        {
            if (File.Exists(historyFile))
            {
                System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(WD_LOG_SUMMARY));
                FileStream fs = new FileStream(historyFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is used, so the history XML cannot
                // pull in external entities while it is deserialized.
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(fs, settings))
                {
                    A_0 = (x.Deserialize(reader) as WD_LOG_SUMMARY);
                }
                fs.Close();
            }
            else
            {
                A_0 = new WD_LOG_SUMMARY();
            }
        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }

        return retVal;
    }

    /// <summary>
    /// Read file into a buffer returned
    /// </summary>
    /// <param name="A_0"></param>
    /// <param name="A_1"></param>
    /// <returns></returns>
    private static WelbeTix _readFile(String A_0, out String A_1)
    {
        WelbeTix retVal = WelbeTix.OK;
        A_1 = null;

        try
        {
            // Get the logs from the files
            if (File.Exists(A_0))
            {
                StreamReader sr = new StreamReader(A_0);
                A_1 = sr.ReadToEnd();
                sr.Close();
            }
            else
            {
                _dispatchLog(WDLogLevel.ExKnown, String.Format("ReadFiles, file: {0} not found.", A_0));
            }
        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }

        return retVal;
    }

    /// <summary>
    /// Read Today's current log file
    /// </summary>
    /// <param name="A_0"></param>
    /// <param name="A_1"></param>
    /// <returns></returns>
    private static WelbeTix _readTodaysLog(long A_0, out String A_1)
    {
        WelbeTix retVal = WelbeTix.OK;
        A_1 = null;
        try
        {
            using (LockScope lck = LockScope.Acquire(lockObject))
            {
                if (logStream.Length > 0)
                {
                    // The offset lets a caller fetch only what was added since its last read. An
                    // offset of 0 returns the whole file. A stream of length 0 leaves the result as
                    // null.
                    logStream.Seek(A_0, SeekOrigin.Begin);
                    A_1 = logReader.ReadToEnd();
                }
            }
        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }
        return retVal;
    }

    /// <summary>
    /// Read Logs Summary into the LogSummary Object.
    /// </summary>
    /// <param name="A_0"></param>
    /// <param name="A_1"></param>
    /// <returns></returns>
    private static WelbeTix _readTodaysSummary(long A_0, out CLogSum A_1)
    {
        WelbeTix retVal = WelbeTix.OK;
        A_1 = null;
        try
        {
            // Get the logs from the files
            String strLogs = "";

            A_1 = new CLogSum();
            A_1.logFilename = logFileStream.Name;

            long newFileTime = 0;
            if (ParseFileTime(logFileStream.Name, out newFileTime) != WelbeTix.OK)
            {
                throw new WDException("Unable to read Log file's date");
            }

            A_1.logDate = newFileTime;

            WD_HASH_II tuple;

            if (sumStream.Length > 0)
            {
                sumStream.Seek(A_0, SeekOrigin.Begin);
                strLogs = sumReader.ReadToEnd();
                retVal = _convertSumToTuple(strLogs, out tuple);
            }
            else
            {
                // An empty summary stream still gives a count of 0 for each summary level, rather
                // than a missing entry.
                tuple = new WD_HASH_II();
                foreach (int it in summaryLevels)
                {
                    tuple.Add(it, 0);
                }
            }

            if (retVal == WelbeTix.OK)
            {
                retVal = EventLogger.GetPairsInKeyOrder(tuple, out A_1.logErrorSum);
            }
        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }
        return retVal;
    }

    /// <summary>
    /// updates history file
    /// </summary>
    /// <returns></returns>
    private static WelbeTix _updateHistoryXml()
    {
        // Tell user initial status
        WelbeTix retval = WelbeTix.OK;

        CImpersonateUser iu = new CImpersonateUser();

        try
        {
            iu.ImpersonateAnonymous();

            WD_LOG_SUMMARY summaries = new WD_LOG_SUMMARY();
            // Find Filenames which are not created today, but are present in folder
            // Get ecery summary and copy all files which are created prior to today to summaries list

            List<String> vLogFileNames;
            EventLogger.GetMatchingFiles(out vLogFileNames, LogPath, "*.sum", false);

            // Get Summaries created previously
            if (vLogFileNames.Count > 0)
            {
                CLogSum tempSum;

                // Get each file which are older than Today
                foreach (String item in vLogFileNames)
                {
                    if (_readLogSummary(item, out tempSum) == WelbeTix.OK)
                    {
                        // Today's summary is left out of the history, because it is still growing
                        // and is read from the open stream instead.
                        if (!logFileDate.Date.Equals((System.DateTime.FromFileTime(tempSum.logDate)).Date))
                        {
                            summaries.Add(tempSum);
                        }
                    }
                }
            }


            // Read In the History File
            WD_LOG_SUMMARY historyData;
            if (_readHistory(out historyData) == WelbeTix.OK)
            {
                if (historyData == null)
                {
                    throw new WDException("Reading History Log Data Failed.");
                }
                // Update history content
                if (historyData.Count > 0)
                {
                    WD_LOG_SUMMARY NewFilesIndex = new WD_LOG_SUMMARY();

                    foreach (CLogSum item in summaries)
                    {
                        bool fFound = false;

                        foreach (CLogSum item2 in historyData)
                        {
                            // First Compare file Name
                            if (item2.logFilename.Equals(item.logFilename) && item2.logDate.Equals(item.logDate))
                            {
                                fFound = true;

                                // Copy Errors and Exceptions Tuple into history data
                                item2.logErrorSum.Clear();
                                item2.logErrorSum.AddRange(item.logErrorSum);
                            }
                        }
                        if (!fFound)
                        {
                            NewFilesIndex.Add(item);
                        }
                    }
                    if (NewFilesIndex.Count > 0)
                    {
                        historyData.AddRange(NewFilesIndex);
                    }
                }
                else
                {
                    // Copy new Summaries into history
                    historyData.AddRange(summaries);
                }

                // Delete Files which are too old
                WD_LOG_SUMMARY OldFilesIndex = new WD_LOG_SUMMARY();
                // delete files which are older than N days
                foreach (CLogSum item in historyData)
                {
                    // Get X number of days prior to today's date and time
                    DateTime dt = DateTime.Now.Subtract(daysToKeep);
                    DateTime fTime = DateTime.FromFileTime(item.logDate);

                    // Dates are compared by whole day. With daysToKeep at 30, a log dated 31 days
                    // ago is dropped, while one dated exactly 30 days ago is kept.
                    if (fTime.Date < dt.Date)
                    {
                        OldFilesIndex.Add(item);
                        EventLogger.DeleteFile(item.logFilename);
                    }
                }

                if (OldFilesIndex.Count > 0)
                {
                    // Removal happens in a second pass, because removing items from historyData
                    // while the foreach above walks it would throw.
                    foreach (CLogSum item in OldFilesIndex)
                    {
                        historyData.Remove(item);
                    }
                }

                // Write the History file into xml
                // Serialize into a file
                if (historyData.Count > 0)
                {
                    System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(WD_LOG_SUMMARY));
                    FileStream fs = new FileStream(historyFile, FileMode.Create);
                    x.Serialize(fs, historyData);
                    fs.Close();
                }

                // Finally delete folder Files
                if (vLogFileNames.Count > 0)
                {
                    // The .sum files are deleted only after their counts have gone into the
                    // history. This includes today's file if one exists, although it is reopened
                    // afterwards with OpenOrCreate.
                    foreach (String item in vLogFileNames)
                    {
                        File.Delete(item);
                    }
                }
            }
        }
        catch (Exception e)
        {
            _logException(e);
            retval = WelbeTix.Fail;
        }
        finally
        {
            iu.RevertImpersonation();
        }

        return retval;
    }

    /// <summary>
    /// Fills the list of log levels that are counted in the summary files
    /// </summary>
    /// <param name="A_0"></param>
    /// <returns></returns>
    private static WelbeTix _getLogNames(out List<int> A_0)
    {
        WelbeTix retVal = WelbeTix.OK;
        A_0 = null;

        try
        {
            if (A_0 != null)
            {
                A_0.Clear();
            }
            else
            {
                A_0 = new List<int>();
            }

            // These levels alone are counted in the summary files and the history. Any level added
            // here changes what _convertSumToTuple reports.
            A_0.Add((int)WDLogLevel.ExKnown);
            A_0.Add((int)WDLogLevel.ExSpecial);
            A_0.Add((int)WDLogLevel.Error);

        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }
        return retVal;
    }

    /// <summary>
    /// This function counts, for each summary log level, how often its tag occurs in the summary data
    /// </summary>
    /// <param name="A_0"></param>
    /// <param name="tuple"></param>
    /// <returns></returns>
    private static WelbeTix _convertSumToTuple(string A_0, out WD_HASH_II tuple)
    {
        WelbeTix retVal = WelbeTix.OK;
        tuple = null;

        try
        {
            tuple = new WD_HASH_II();
            foreach (int it in summaryLevels)
            {
                string loc = String.Format("<{0}>", it);
                int iFind = 0;
                int count = 0;
                do
                {
                    // IndexOf returns -1 when the tag is missing, which ends the loop. Searching
                    // on from just past each match counts "<2><2>" as two matches, not overlapping
                    // ones.
                    iFind = A_0.IndexOf(loc, iFind);
                    if (iFind >= 0)
                    {
                        iFind = iFind + loc.Length;
                        count++;
                    }
                } while (iFind > 0);

                tuple.Add(it, count);
            }
        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }

        return retVal;
    }

    private static void _logException(Exception e)
    {
        String strException = EventLogger.GetExceptionLogText(e);

        _logToEventLog(strException, EventLogEntryType.Error);

        // This walks the inner exception chain straight to the event log, without going through
        // _logEntry. Failures inside the logger therefore cannot recurse back into the file path.
        if (e.InnerException != null)
        {
            _logException(e.InnerException);
        }
    }

    private static void _syslogTranslate(WDLogLevel A_0, out EventLogEntryType A_1)
    {
        A_1 = EventLogEntryType.Error;

        switch (A_0)
        {
        // An uninitialized level cannot be mapped, so it throws, and the caller then logs a save
        // failure.
        case WDLogLevel.UNINITIALIZED:
            throw new WDException("Uninitialized syslog level");

        case WDLogLevel.Terminate:
        case WDLogLevel.ExSpecial:
        case WDLogLevel.ExKnown:
        case WDLogLevel.Error:
        {
            A_1 = EventLogEntryType.Error;
            break;
        }

        case WDLogLevel.Info:
        case WDLogLevel.Detail:
        case WDLogLevel.Diagnostic:
        {
            A_1 = EventLogEntryType.Information;
            break;
        }
        default:
        {
            throw new WDException("Failed translation of LogLevel for ELET output: " + A_0.ToString());
        }
        }
    }
    #endregion

    #region Public Methods

    public static WelbeTix HandleRequest(ref CLogRequest A_0)
    {
        WelbeTix result = WelbeTix.OK;
        CImpersonateUser iu = new CImpersonateUser();
        try
        {
            // File access for requests runs while impersonating, and is reverted in the finally
            // block even when an exception is thrown.
            iu.ImpersonateAnonymous();

            _checkDateChange();

            switch (A_0.logRequestType)
            {
            case CLogRequest.LogRequestType.GET_LOG:
            {
                result = _getLogFile(A_0.logFilename, out A_0.logDataBuf);
                break;
            }

            case CLogRequest.LogRequestType.GET_TODAYS_LOG:
            {
                result = _readTodaysLog(A_0.logOffset, out A_0.logDataBuf);
                break;
            }

            case CLogRequest.LogRequestType.GET_HISTORY_LOG:
            {
                result = _readHistory(out A_0.logHistory);
                break;
            }

            // If clearing the logs fails, today's summary and the history are not read.
            case CLogRequest.LogRequestType.GET_START_LOGS:
            {
                if (A_0.clearAllLogs == true)
                {
                    result = ClearAllLogs();
                }

                if (result == WelbeTix.OK)
                {
                    // Create a Log
                    result = _readTodaysSummary(0, out A_0.logToday);
                    if (result == WelbeTix.OK)
                    {
                        result = _readHistory(out A_0.logHistory);
                    }
                }
                break;
            }
            }

            // Any failure in a branch is reported to the caller as Fail_LogRequest, and
            // logDateTime is set only on success.
            if (result != WelbeTix.OK)
            {
                result = WelbeTix.Fail_LogRequest;
            }
            else
            {
                A_0.logDateTime = logFileDate;
            }
        }
        catch (Exception e)
        {
            LogException(e);
            result = WelbeTix.Fail;
        }
        finally
        {
            iu.RevertImpersonation();
        }

        return result;
    }

    public static WelbeTix ClearAllLogs()
    {
        WelbeTix retVal = WelbeTix.OK;

        try
        {
            // The whole clear runs under the lock, so that no entry is written between deleting
            // the files and opening the new ones.
            using (LockScope lck = LockScope.Acquire(lockObject))
            {
                // effectively turn off logging

                if (divertToEventLog == false)
                {
                    // _stopLogging closes all the streams properly
                    _stopLogging();

                    DirectoryInfo di = new DirectoryInfo(LogPath);
                    // Get the files
                    FileInfo[] fi = di.GetFiles();

                    // Cycle thorough the list
                    foreach (FileInfo f in fi)
                    {
                        // Every file in LogPath is deleted, including the history file.
                        File.Delete(f.FullName);
                    }

                    _setNewLogFiles();

                    _backupLogFile();
                }
                else
                {
                    LogFormatted(WDLogLevel.ExKnown, "Cannot Clear All Logs as this application is diverting all to System Event Log");
                }
            }
        }
        catch (Exception e)
        {
            _logException(e);
            retVal = WelbeTix.Fail;
        }

        return retVal;
    }

    public static WelbeTix ParseFileTime(String A_0, out long A_1)
    {
        WelbeTix retVal = WelbeTix.OK;

        try
        {
            // The file time is the text between the last '_' and the last '.'. For example,
            // "WD_App_132000000000000000.log" yields 132000000000000000. A name with no such
            // number fails the Convert call, and the result is then Fail with 0.
            int iOpen = A_0.LastIndexOf('_') + 1;
            int iClose = (A_0.LastIndexOf('.') - iOpen);
            A_1 = Convert.ToInt64(A_0.Substring(iOpen, iClose));
        }
        catch (Exception e)
        {
            _logException(e);
            A_1 = 0;
            retVal = WelbeTix.Fail;
        }
        return retVal;
    }

    private static void _checkDateChange()
    {
        try
        {
            // When the date differs from the date the files were opened on, new files for the new
            // day are opened and the header is written.
            if (checkDate == true)
            {
                if (!System.DateTime.Now.Date.Equals(logFileDate.Date))
                {
                    _setNewLogFiles();
                    _backupLogFile();
                }
            }
        }
        catch (Exception e)
        {
            _logException(e);
        }
    }

    // Returns the captured log text and summary tags and starts a new capture
    public static WelbeTix TakeCapturedText(out String A_0, out String A_1)
    {
        WelbeTix testErr = WelbeTix.OK;

        A_0 = null;
        A_1 = null;

        try
        {
            // When capture is off, both outputs stay null and the result is still OK.
            if (captureLogs == true)
            {
                A_0 = capturedLog.ToString();
                A_1 = capturedSum.ToString();
                // Fresh builders are made after each take, so every call returns only what was
                // logged since the last one.
                capturedLog = new System.Text.StringBuilder();
                capturedSum = new System.Text.StringBuilder();
            }
        }
        catch (Exception e)
        {
            _logException(e);
            capturedLog = new System.Text.StringBuilder();
            capturedSum = new System.Text.StringBuilder();
            testErr = WelbeTix.Fail;
        }
        return testErr;
    }

    public static void ResetCleanedResults()
    {
        using (LockScope lck = LockScope.Acquire(lockObject))
        {
            cleanedResults = new CLastCleanedResults();
        }
    }

    public static void CountLevel(WDLogLevel A_0)
    {
        using (LockScope lck = LockScope.Acquire(lockObject))
        {
            switch (A_0)
            {
            case WDLogLevel.Error:
            {
                cleanedResults.errors++;
                break;
            }
            case WDLogLevel.ExKnown:
            {
                cleanedResults.exceptions++;
                break;
            }
            case WDLogLevel.ExSpecial:
            {
                cleanedResults.specialExceptions++;
                break;
            }
            }
        }
    }

    public static void MarkCleaned()
    {
        using (LockScope lck = LockScope.Acquire(lockObject))
        {
            cleanedResults.lastCleanedTime = DateTime.Now;
        }
    }

    public static CLastCleanedResults GetCleanedResults()
    {
        CLastCleanedResults result;
        // A copy is returned, so that callers do not change the shared counts outside the lock.
        EventLogger.DeepCopy<CLastCleanedResults>(cleanedResults, out result);
        return result;
    }

    #endregion
}
#endregion
