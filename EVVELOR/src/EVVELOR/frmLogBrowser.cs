using System;
using System.Globalization;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The log browser window: the log history by period on the left, the opened logs in tabs on
    /// the right. Every log request goes out through Event_LogCommand (CLogWrapper sends it to the
    /// target the browser was opened for) and comes back in the same command.
    /// </summary>
    public class frmLogBrowser : Form
    {
        public event CCommand.dPassMeRef Event_LogCommand;
        public event ResultCallback Event_FormReallyClosing;

        private StartArgs_LogWrapper m_startArgs;
        private SplitContainer scMain;
        private ucLogListContainer ucLogList;
        private ucLogTabControl ucLogTabs;
        private CLogSum m_todaysLog;

        public frmLogBrowser(StartArgs_LogWrapper startArgs)
        {
            m_startArgs = startArgs;

            this.scMain = new SplitContainer();
            this.ucLogList = new ucLogListContainer();
            this.ucLogTabs = new ucLogTabControl(startArgs);

            this.scMain.Dock = DockStyle.Fill;
            this.scMain.Panel1.Controls.Add(this.ucLogList);
            this.scMain.Panel2.Controls.Add(this.ucLogTabs);
            this.ucLogList.Dock = DockStyle.Fill;
            this.ucLogTabs.Dock = DockStyle.Fill;

            this.ucLogList.Event_DisplayLog += new ucLogListContainer.DisplayLogHandler(EventHandler_DisplayLog);
            this.ucLogList.Event_SelectLog += new ucLogListContainer.SelectLogHandler(EventHandler_SelectLog);
            this.ucLogTabs.Event_TC_RefreshTodaysLog += new ucLogTabControl.TC_RefreshTodaysLogHandler(EventHandler_RefreshTodaysLog);
            this.ucLogTabs.Event_ClearAllLogs += new MethodInvoker(EventHandler_ClearAllLogs);

            this.Text = "Jalmerix Log Browser";
            this.ClientSize = new System.Drawing.Size(900, 560);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Controls.Add(this.scMain);
            this.scMain.SplitterDistance = 260;
            this.FormClosed += new FormClosedEventHandler(frmLogBrowser_FormClosed);
        }

        /// <summary>
        /// Asks for today's log and the history, shows the window and opens today's log.
        /// </summary>
        public void LoadAndShowDialog()
        {
            if (LoadStartLogs(false) == WelbeTix.OK)
            {
                Show();
                EventHandler_DisplayLog("Today", m_todaysLog.logFilename);
            }
            else
            {
                frmLogBrowser_FormClosed(this, null);
            }
        }

        private WelbeTix SendLogRequest(CLogRequest logRequest, out CLogRequest answer)
        {
            CCommand command = new CCommand(CCommand.CommandType.Command_GetCleanLog);
            command.cLogRequest = logRequest;
            logRequest.target = m_startArgs.target;

            WelbeTix result = Event_LogCommand(ref command);
            answer = command.cLogRequest;
            if (result == WelbeTix.OK && answer == null)
            {
                result = WelbeTix.Fail_LogRequest;
            }
            return result;
        }

        private WelbeTix LoadStartLogs(bool clearAllLogs)
        {
            CLogRequest request = new CLogRequest();
            request.logRequestType = CLogRequest.LogRequestType.GET_START_LOGS;
            request.clearAllLogs = clearAllLogs;

            CLogRequest answer;
            WelbeTix result = SendLogRequest(request, out answer);
            if (result == WelbeTix.OK)
            {
                m_todaysLog = answer.logToday;
                ucLogList.SetLogHistory(answer, CultureInfo.CurrentCulture);
            }
            return result;
        }

        private void EventHandler_DisplayLog(string logTitle, string logFileName)
        {
            try
            {
                if (ucLogTabs.TapPageDisplayed(logFileName) == WelbeTix.S_OK)
                {
                    ucLogTabs.SetTabPage(logFileName);
                    return;
                }

                bool isTodaysLog = m_todaysLog != null && logFileName == m_todaysLog.logFilename;
                CLogRequest request = new CLogRequest();
                request.logFilename = logFileName;
                request.logRequestType = isTodaysLog ? CLogRequest.LogRequestType.GET_TODAYS_LOG : CLogRequest.LogRequestType.GET_LOG;

                CLogRequest answer;
                if (SendLogRequest(request, out answer) == WelbeTix.OK)
                {
                    ucLogTabs.AddTabPage(logTitle, logFileName, answer.logDataBuf, isTodaysLog);
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void EventHandler_SelectLog(string logFileName)
        {
            ucLogTabs.SetTabPage(logFileName);
        }

        private void EventHandler_RefreshTodaysLog(ucLogTabPage sender, long logOffset)
        {
            CLogRequest request = new CLogRequest();
            request.logRequestType = CLogRequest.LogRequestType.GET_TODAYS_LOG;
            request.logOffset = logOffset;

            CLogRequest answer;
            if (SendLogRequest(request, out answer) == WelbeTix.OK)
            {
                ucLogTabs.RefreshTodaysLog(sender, answer.logDataBuf);
            }
        }

        /// <summary>
        /// Deletes every log, then shows the new history and today's log.
        /// </summary>
        private void EventHandler_ClearAllLogs()
        {
            if (LoadStartLogs(true) == WelbeTix.OK)
            {
                ucLogTabs.CloseAllTabPages_();
                EventHandler_DisplayLog("Today", m_todaysLog.logFilename);
            }
        }

        private void frmLogBrowser_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (Event_FormReallyClosing != null)
            {
                Event_FormReallyClosing();
            }
        }
    }
}
