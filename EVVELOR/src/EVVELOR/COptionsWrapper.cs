using System;
using System.Windows.Forms;
using WDBase;

namespace EVVELOR
{
    /// <summary>
    /// Opens the options window of the control panel on the options that the service holds. The
    /// options are edited inside the service's options session: it is opened (or taken over)
    /// before the options are read, kept alive while the window is open, told to reload after each
    /// save, and closed with the window.
    /// </summary>
    public class COptionsWrapper : IDisposable
    {
        public class StartArgs
        {
            public int autoRetriesAllowed;
            public CClientExport cdata;
            public CCommand.SessionTakeover sessionTakeover;
            public string formTitle;
        }

        public event EventArgsOptionsClosing.dPassMe Event_WrapperClosing;

        private StartArgs m_startArgs;
        private frmOptions m_frmOptions;
        private COptions_Base options;
        private string m_sessionGuid;
        private Timer m_keepSession;
        private bool m_isDisposed = false;

        public WelbeTix LoadAndShowDialog(StartArgs startArgs)
        {
            WelbeTix res = WelbeTix.WD_OK;
            try
            {
                m_startArgs = startArgs;
                StartArgs_FrmOptions soa = new StartArgs_FrmOptions();
                soa.optionsMode = OptionsMode.USER;
                soa.formTitle = startArgs.formTitle;
                soa.licenseInfo = startArgs.cdata.StatusInfo.ClientIdentity;
                soa.cx = startArgs.cdata;

                m_frmOptions = new frmOptions(soa);
                m_frmOptions.Event_FormReallyClosing += this.EventHandler_FormReallyClosing;
                m_frmOptions.Event_LoadBulk_OBFE += this.EventHandler_LoadOptions;
                m_frmOptions.Event_SaveBulk += this.EventHandler_SaveOptions;
                m_frmOptions.LoadAndShowDialog();
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_FAILUNK;
                FileLogger.LogException(ex);
            }
            return res;
        }

        /// <summary>
        /// Sends one command of the options session to the service; the answer replaces the
        /// command.
        /// </summary>
        private WelbeTix SessionCommand(ref CCommand command, Form parent)
        {
            command.sessionGuidStr = command.sessionGuidStr ?? m_sessionGuid;
            CVisualCommandMgr mgr = new CVisualCommandMgr(m_startArgs.autoRetriesAllowed, false, parent);
            mgr.Command(command, m_startArgs.cdata);
            if (mgr.result_eargs.command != null)
            {
                command = mgr.result_eargs.command;
            }
            return mgr.result_eargs.command_wd_retval;
        }

        /// <summary>
        /// Opens the options session, or takes it over when another program holds it and the user
        /// agrees, then reads the options.
        /// </summary>
        private WelbeTix EventHandler_LoadOptions(ref COptionsBucket_ForEditing ob_fe)
        {
            WelbeTix res = WelbeTix.WD_FAILUNK;
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.COMPLETE_HOST_SESSIONCHANGE);
                command.sessionTakeover = m_startArgs.sessionTakeover == CCommand.SessionTakeover.None ? CCommand.SessionTakeover.USE_OPTIONS : m_startArgs.sessionTakeover;
                command.hideAutomaticMbxFailureDescription = true;
                res = SessionCommand(ref command, m_frmOptions);
                if (res == WelbeTix.Fail_Session_Locked
                    && CMbx.MbxYN("The options are being edited by " + command.blockingCommandIssuer + ". Take over the options session?") == DialogResult.Yes)
                {
                    command.sessionTakeover = CCommand.SessionTakeover.DENY;
                    command.sessionGuidStr = null;
                    res = SessionCommand(ref command, m_frmOptions);
                }
                if (res != WelbeTix.WD_OK)
                {
                    CUIUtils.ShowResultsMBXIfFailed(ref command, res, "Local system");
                    return res;
                }
                m_sessionGuid = command.sessionGuidStr;
                m_keepSession = new Timer();
                m_keepSession.Interval = command.sessionLengthMilliseconds / 2;
                m_keepSession.Tick += new EventHandler(m_keepSession_Tick);
                m_keepSession.Start();

                // The service publishes its client folder, which holds its options, in the
                // machine's settings.
                string clientFolder;
                new RegistryHashStore(Constants.RegistryPaths.LocalMachineRoot, AppEnvironment.RegistryBasePath + "\\" + WDApps.Client + "\\Settings", true).GetRegistryValue("JalmerixFolder_Client", out clientFolder);
                options = new COptions_Base(OptionsMode.USER, false, EventLogger.CombinePath(clientFolder, "Options"), null);
                options.SetLicenseInfo(m_startArgs.cdata.StatusInfo.ClientIdentity);
                res = options.GetOptions_ForEditing(ref ob_fe);
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_FAILUNK;
                FileLogger.LogException(ex);
            }
            return res;
        }

        /// <summary>
        /// Extends the session; once another program holds it, saving is refused by the service.
        /// </summary>
        void m_keepSession_Tick(object sender, EventArgs e)
        {
            CCommand command = new CCommand(CCommand.CommandType.COMPLETE_HOST_SESSIONCHANGE);
            command.sessionTakeover = CCommand.SessionTakeover.USE_OPTIONS;
            command.hideAutomaticMbxFailureDescription = true;
            if (SessionCommand(ref command, null) != WelbeTix.WD_OK)
            {
                m_keepSession.Stop();
            }
        }

        /// <summary>
        /// Writes the options and has the service reload them within this session.
        /// </summary>
        private WelbeTix EventHandler_SaveOptions(ref SaveOptionsArgs sao)
        {
            WelbeTix res = WelbeTix.WD_FAILUNK;
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.Command_ActivateOrDeactivateMsi);
                command.hideAutomaticMbxFailureDescription = true;
                // The service refuses a session it no longer gives this window before anything
                // is written.
                CCommand check = new CCommand(CCommand.CommandType.COMPLETE_HOST_SESSIONCHANGE);
                check.sessionTakeover = CCommand.SessionTakeover.USE_OPTIONS;
                check.hideAutomaticMbxFailureDescription = true;
                res = SessionCommand(ref check, m_frmOptions);
                if (res == WelbeTix.WD_OK)
                {
                    res = options.SetOptions(ref sao.ob_do);
                }
                if (res == WelbeTix.WD_OK)
                {
                    res = SessionCommand(ref command, m_frmOptions);
                }
                CUIUtils.ShowResultsMBXIfFailed(ref check, res, "Local system");
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_FAILUNK;
                FileLogger.LogException(ex);
            }
            return res;
        }

        /// <summary>
        /// The service's pushes about the session: a program asks to take it over, which the user
        /// may refuse, or has taken it, which closes the window.
        /// </summary>
        public void ControlPanelCommand(CCommandCPL commandCPL)
        {
            try
            {
                switch (commandCPL.commandType)
                {
                    case CCommandCPL.CommandType.StartMonitoringSessionTakeover:
                        if (CMbx.MbxYN("Another program asks to take over the options session. Allow it?") != DialogResult.Yes)
                        {
                            CCommand refuse = new CCommand(CCommand.CommandType.Command_ConstructLicenseAuthPacket1);
                            SessionCommand(ref refuse, m_frmOptions);
                        }
                        break;
                    case CCommandCPL.CommandType.TerminateMonitoringSessionTakeover:
                        m_sessionGuid = null;
                        CMbx.MbxWarn("The options session was taken over by another program. The options window closes.");
                        m_frmOptions.CloseWithoutConfirmations();
                        break;
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private WelbeTix EventHandler_FormReallyClosing(EventArgsOptionsClosing eaoc)
        {
            WelbeTix res = WelbeTix.WD_OK;
            try
            {
                if (m_keepSession != null)
                {
                    m_keepSession.Stop();
                }
                if (!string.IsNullOrEmpty(m_sessionGuid))
                {
                    CCommand close = new CCommand(CCommand.CommandType.SESSION_ALLDONE);
                    close.hideAutomaticMbxFailureDescription = true;
                    SessionCommand(ref close, null);
                    m_sessionGuid = null;
                }
                if (Event_WrapperClosing != null)
                {
                    Event_WrapperClosing(eaoc);
                }
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_FAILUNK;
                FileLogger.LogException(ex);
            }
            return res;
        }

        public void Dispose()
        {
            if (!m_isDisposed)
            {
                m_isDisposed = true;
                if (m_keepSession != null)
                {
                    m_keepSession.Dispose();
                }
                if (m_frmOptions != null)
                {
                    m_frmOptions.Dispose();
                }
            }
        }
    }
}
