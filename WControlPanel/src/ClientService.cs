using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// The control panel's side of the service: every command goes out as the control panel of this
    /// session, with the IPC port (WDRemoting.UserAppEndpoint) that the service stores and pushes
    /// its status to, and asks for that status in its answer. Each status, answered or pushed, becomes
    /// ServiceContext.State and goes to the form; a service that does not answer makes the state
    /// unavailable. The port is registered again on every check, so a service that restarts finds
    /// the panel again.
    /// </summary>
    public class ClientService
    {
        public static ClientService Instance = new ClientService();

        public string[] StartupArgs = new string[0];
        public bool ShuttingDown;
        public bool Relaunch;

        private ControlPanelForm form;
        private System.Threading.Timer checkTimer;

        public void Initialize(string[] args)
        {
            StartupArgs = args;
            FileLogger.StartLogging(WDApps.ControlPanel.ToString() + EventLogger.GetCurrentSessionId().ToString(), FileLogger.DebugMode);
            AppEnvironment.Initialize(WDApps.ControlPanel, false, true);
        }

        public void Deinitialize()
        {
            AppEnvironment.ReleaseRegistryManager();
            FileLogger.StopLogging();
        }

        /// <summary>
        /// Asks the service for the port of this session's control panel and brings that panel to
        /// the front; OK when one answered.
        /// </summary>
        public WelbeTix RaiseRunningControlPanel()
        {
            WelbeTix res = WelbeTix.Fail;
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.Command_GetControlPanelPort);
                command.issuer = WDApps.ControlPanel;
                command.sessionID = EventLogger.GetCurrentSessionId();
                command.hideAutomaticMbxFailureDescription = true;
                if (Send(ref command, 1, false, null) == WelbeTix.OK)
                {
                    new WDRemoting.CommandRemoting().PrepareChannel();
                    string url = "ipc://" + command.activeControlPanelIPCPort + "/" + typeof(IRServerObject_User).Name;
                    res = ((IRServerObject_User)Activator.GetObject(typeof(IRServerObject_User), url)).Show();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogFormatted(WDLogLevel.Detail, "No control panel to raise: {0}", ex.Message);
            }
            return res;
        }

        /// <summary>
        /// Runs the form with the service's pushes reaching it, and unregisters its port when it
        /// closes.
        /// </summary>
        public void Run(ControlPanelForm form)
        {
            this.form = form;
            CCommandCPL.dPassMe handler = new CCommandCPL.dPassMe(Import);
            WDRemoting.UserAppEndpoint.AddHandler(handler);
            checkTimer = new System.Threading.Timer(delegate { UpdateConnection(false); }, null, Constants.TimingSettings.LongDelayMs, Constants.TimingSettings.LongDelayMs);
            Application.Run(form);
            checkTimer.Dispose();
            CCommand command = new CCommand(CCommand.CommandType.Command_DeRegisterThis);
            command.hideAutomaticMbxFailureDescription = true;
            Send(ref command, 1, false, null);
            WDRemoting.UserAppEndpoint.RemoveHandler(handler);
        }

        /// <summary>
        /// Registers with the service and takes its status; with true the service also checks its
        /// management server connection first.
        /// </summary>
        public WelbeTix UpdateConnection(bool testServer)
        {
            CCommand command = new CCommand(testServer ? CCommand.CommandType.Command_TestAccess : CCommand.CommandType.Command_TestConnection);
            command.hideAutomaticMbxFailureDescription = true;
            return Send(ref command, 1, false, null);
        }

        /// <summary>
        /// Sends a command from the panel, which stays disabled until the answer; a refusal is
        /// shown as the service gave it.
        /// </summary>
        public WelbeTix SendStandardCommand(ref CCommand command)
        {
            return Send(ref command, 10, false, form);
        }

        private WelbeTix Send(ref CCommand command, int retries, bool showForm, Form parent)
        {
            command.issuer = WDApps.ControlPanel;
            command.sessionID = EventLogger.GetCurrentSessionId();
            command.portName_UserAppIPC = WDRemoting.UserAppEndpoint.PortName;
            if (command.commandCPL == null)
            {
                command.commandCPL = new CCommandCPL(CCommandCPL.CommandType.GetControlPanelStatus);
            }

            CVisualCommandMgr mgr = new CVisualCommandMgr(retries, showForm, parent);
            mgr.Command(command, new CClientExport());
            WelbeTix res = mgr.result_eargs.command_wd_retval;
            command = mgr.result_eargs.command;

            if (res == WelbeTix.ExceptionCode_Remoting)
            {
                CCommandCPL last;
                using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
                {
                    last = ServiceContext.State;
                }
                Import(ServiceContext.Unavailable(last));
            }
            else if (command.commandCPL != null && command.commandCPL.cx != null)
            {
                Import(command.commandCPL);
            }
            return res;
        }

        private WelbeTix Import(CCommandCPL commandCPL)
        {
            using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
            {
                ServiceContext.State = commandCPL;
            }
            return form == null ? WelbeTix.OK : form.ImportCommand(commandCPL);
        }
    }
}
