/*
 * Runs the control panel window, which shows the client's state and sends user commands to the
 * client service through ClientService.Instance. The constructor registers a window-restore
 * callback and greys out administrator-only menu items. The Shown handler subscribes to log
 * output, refreshes the connection, opens Options when the startup arguments ask for it, and
 * checks the license. Commands from other threads go through ImportCommand and are marshalled onto
 * the UI thread. ProcessCommand then rebuilds the toolbar and menu states from a copy of
 * ServiceContext.State taken under ServiceContext.SyncRoot. Elevation is asked from
 * ElevationChecker again at each decision rather than cached, so one user session can mix results
 * if that answer changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

using System.Diagnostics;

using WDRemoting;

namespace EVVELOR
{
    /// <summary>
    /// The main form of the control panel. Its only shared state is ServiceContext.State, which is
    /// always read under ServiceContext.SyncRoot, plus the two wrapper fields below that track open
    /// child dialogs.
    /// </summary>
    public class ControlPanelForm : Form
    {
        #region Datamembers

        /// <summary>
        /// Set by SpawnOptionsForm when an options dialog is opened. While it is non-null,
        /// ProcessCommand forwards incoming commands to it. OptionsWrapperClosed disposes it.
        /// </summary>
        private COptionsWrapper _optionsWrapper = null;
        /// <summary>
        /// Set by SpawnLogBrowser and disposed in OnLogWrapperClosing when the log browser reports
        /// it is closing.
        /// </summary>
        private CLogWrapper _logWrapper = null;
        /// <summary>
        /// The context passed to the constructor. In this class it is used only to run the update
        /// check from the Help menu.
        /// </summary>
        private ServiceContext _appHandler;

        /// <summary>
        /// Each key string serves twice in ShowBackupRestoreAlertsSettings: it is the checkbox
        /// label shown to the user and the key matched when the choices are read back. Changing one
        /// key string changes both.
        /// </summary>
        private readonly string _installationIdentityKey = "Client Installation Identity";
        private readonly string _userOptionsKey = "User Options";

        #endregion Datamembers

        #region Constructors

        /// <summary>
        /// Only for designer
        /// </summary>
        public ControlPanelForm()
        {
        }

        /// <summary>
        /// Runtime constructor. InitializeComponent must run first, because every control touched
        /// afterwards is created there. Any exception is written to the file log and then rethrown,
        /// so whoever creates the form still sees the failure.
        /// </summary>
        public ControlPanelForm(ServiceContext appHandler)
        {
            try
            {
                InitializeComponent();
                // The endpoint handler registered below can call RestoreWindowThreadSafe from
                // outside the UI thread. That method marshals the call itself.
                _appHandler = appHandler;

                //Disable buttons not required yet
                tsmiTestConnection.Enabled = false;

                //Callbacks
                WDRemoting.UserAppEndpoint.AddHandler(new ResultCallback(RestoreWindowThreadSafe));

                this.Text = "Jalmerix Control Panel";
                // Greys out the administrator-only Help items at once, before the first state
                // refresh runs.
                AdjustFormForRestrictedGroup();
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// When the process is not elevated, disables Backup/Restore, Disconnect, Activation and
        /// Check for Updates, and gives each a tooltip saying why. The designer leaves all four
        /// enabled, so on an elevated process this method changes nothing.
        /// ShowAllowedServerDisconnectKeyChange and SetPermissionsAndStatus disable some of the
        /// same items again on each refresh.
        /// </summary>
        private void AdjustFormForRestrictedGroup()
        {
            using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
            {
                if (ElevationChecker.GetElevation() != WelbeTix.WD_ERROR_SUCCESS)
                {
                    tsmiBackupRestore.Enabled = false;
                    tsmiBackupRestore.ToolTipText = "Requires Administrator rights";
                    tsmiDisconnect.Enabled = false;
                    tsmiDisconnect.ToolTipText = "Requires Administrator rights";
                    tsmiActivation.Enabled = false;
                    tsmiActivation.ToolTipText = "Requires Administrator rights";
                    tsmiCheckForUpdates.Enabled = false;
                    tsmiCheckForUpdates.ToolTipText = "Requires Administrator rights";
                }
            }
        }

        #endregion Constructors

        #region CommLayer Methods

        /// <summary>
        /// Startup sequence, which runs once the window is first displayed. It subscribes to log
        /// output, brings the window forward, connects to the service, handles an "options" startup
        /// argument, and finally checks the license. Any exception shows an error box and closes
        /// the form.
        /// </summary>
        private void frmControlPanel_Shown(object sender, EventArgs e)
        {
            try
            {
                // Processes queued window messages, such as painting, so the freshly shown window
                // is drawn before the connection and license steps run on this thread.
                Application.DoEvents();
                // From here on, every message FileLogger passes to its secondary listener reaches
                // WriteLogOutput, which shows it in an error dialog.
                FileLogger.SecondaryListener += new StringResultCallback(WriteLogOutput);

                CUIUtils.MoveToForeground(this);

                WelbeTix res2 = ElevationChecker.GetElevation();

                //Admin button only needed when not running as administrator
                tsbAdmin.Enabled = !(res2 == WelbeTix.WD_ERROR_SUCCESS);

                // Asks for a connection update with false first. Only when that succeeds and the
                // copied status reads established or unreachable is it repeated with true. For
                // example, a DISCONNECTED status after a successful first call stops after the
                // single call.
                WelbeTix res3 = ClientService.Instance.UpdateConnection(false);
                if (res3 == WelbeTix.WD_ERROR_SUCCESS)
                {
                    ConnectionStatus connectionStatus;
                    // The status is read under SyncRoot so that another thread updating
                    // ServiceContext.State cannot change it halfway through the read.
                    using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
                    {
                        connectionStatus = ServiceContext.State.cx.StatusInfo.connectionStatus;
                    }

                    if (connectionStatus == ConnectionStatus.CONNECTED_ESTABLISHED
                        || connectionStatus == ConnectionStatus.ESTABLISHED_UNREACHABLE)
                    {
                        ClientService.Instance.UpdateConnection(true);
                    }
                }
                else
                {
                    // A failed connection update is reported to the user, logged as a startup
                    // failure for the ControlPanel app, and closes the form.
                    CUIUtils.ShowMBXAndLogStartupFail(WDApps.ControlPanel, res3);
                    Close();
                }

                OpenOptionsIfRequested();

                CheckLicenseAndActivateIfNecessary(); //Will exit application without continuing when needed

            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                CMbx.MbxErr("Failed to start Control Panel because: " + ex.Message);
                Close();
                return;
            }
        }

        /// <summary>
        /// Scans every startup argument for an exact, case-sensitive match with "options". Several
        /// matches still open only one options form, because the flag is just set again.
        /// </summary>
        private void OpenOptionsIfRequested()
        {
            bool openOptions = false;
            foreach (string arg in ClientService.Instance.StartupArgs)
            {
                if (arg == "options")
                {
                    openOptions = true;
                }
            }

            if (openOptions)
            {
                SpawnOptionsForm();
            }
        }

        /// <summary>
        /// 1. If no license and running in admin mode the registration form is shown.
        /// 2. If no license and not running with admin a messagebox is shown and the
        /// control panel closes.
        /// 3. If license present, application starts normally.
        /// </summary>
        private void CheckLicenseAndActivateIfNecessary()
        {
            try
            {
                // The license decision works on a deep copy taken under SyncRoot, so state updates
                // from other threads cannot change it between the checks below.
                CClientExport currentClientData;
                using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
                {
                    EventLogger.DeepCopy<CClientExport>(ServiceContext.State.cx, out currentClientData);
                }
                // A missing ClientIdentity throws into the catch below, which only logs. The form
                // then stays open without any license decision.
                if (currentClientData.StatusInfo.ClientIdentity == null)
                {
                    throw new WDException("Invalid li6 object type in frmControlPanel.Test. Assert failure - Object should exist");
                }
                else
                {
                    // Only the Unlicensed activation state triggers any action; any other state
                    // lets startup finish normally. Elevated processes go straight to the
                    // registration form. Other processes see a message, set
                    // ClientService.Instance.ShuttingDown, and close; tsbAdmin_Click uses the same
                    // pair of steps.
                    if (currentClientData.StatusInfo.ClientIdentity.activationState == OperationCode.Unlicensed)
                    {
                        if (ElevationChecker.GetElevation() == WelbeTix.WD_ERROR_SUCCESS)
                        {
                            ShowActivationForm(true);
                        }
                        else
                        {
                            CMbx.Mbx("This software will now be activated. Activation requires Administrator rights");
                            ClientService.Instance.ShuttingDown = true;
                            Close();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        #endregion CommLayer Methods

        #region Synchronous Closing and Opening Menu and buttons Methods

        private void frmControlPanel_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is only logged here; nothing is saved or cancelled, and no handler is
            // detached.
            FileLogger.LogFormatted(WDLogLevel.DETAIL, "frmControlPanel FormClosing");
        }

        private void frmControlPanel_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        #endregion Synchronous Closing and Opening Menu and buttons Methods

        #region Asynchronous Callbacks

        /// <summary>
        /// FileLogger calls this as its secondary listener, possibly from a background thread.
        /// BeginInvoke queues ShowErrorDisplay on the UI thread and returns without waiting, so
        /// SUCCESS only means the message was queued. BeginInvoke fails when the form has no window
        /// handle, before it is created or after it is destroyed, and that case ends up in the
        /// catch.
        /// </summary>
        public WelbeTix WriteLogOutput(string sLogMessage)
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                StringResultCallback d = new StringResultCallback(ShowErrorDisplay);
                BeginInvoke(d, new object[1] { sLogMessage });
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                // Failures go to the event log rather than FileLogger, because this method is
                // FileLogger's SecondaryListener.
                EventLogger.WriteEventLogEntry("frmCP: LogOutputCallback_Invoker failed: " + ex.Message, EventLogEntryType.Error);
            }
            return res;
        }

        /// <summary>
        /// Added to ensure that this code is always called on the right thread.
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public WelbeTix ShowErrorDisplay(string msg)
        {
            // Runs on the UI thread by way of WriteLogOutput. It builds an error dialog from the
            // trimmed message and the proxy settings, which are copied under SyncRoot, and shows
            // it as a modal dialog owned by this form. Each queued log message therefore opens its
            // own modal dialog, one after another. A null message fails at Trim and is written to
            // the event log instead.
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                msg = msg.Trim();
                frmErrorDisplay frm;
                using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
                {
                    frm = new frmErrorDisplay(msg, ServiceContext.State.optionsMiniSet.proxy, ServiceContext.State.optionsMiniSet.proxyOrNull, ServiceContext.State.optionsMiniSet.proxyPort);
                }
                frm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                EventLogger.WriteEventLogEntry("frmCP: LogOutputCallback_Invoked failed: " + ex.Message, EventLogEntryType.Error);
            }
            return res;
        }

        public WelbeTix RestoreWindowThreadSafe()
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                // There are three cases. From another thread, RestoreWindow is queued with
                // BeginInvoke. On the UI thread with a live handle, it runs directly. Without a
                // handle it is only logged, because there is no window to restore yet.
                if (InvokeRequired)
                {
                    BeginInvoke(new ResultCallback(RestoreWindow));
                }
                else if (IsHandleCreated)
                {
                    RestoreWindow();
                }
                else
                {
                    FileLogger.LogFormatted(WDLogLevel.DETAIL, "InvokeRequired false, RMWIV");
                }
            }
            catch (Exception)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogFormatted(WDLogLevel.DETAIL, "BeginInvoke failed, RMWIV");
            }
            return res;
        }

        /// <summary>
        /// Show comes before setting WindowState, so a hidden window is made visible before it is
        /// restored from a minimized state. Only then is it brought to the foreground.
        /// </summary>
        public WelbeTix RestoreWindow()
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                Show();
                WindowState = FormWindowState.Normal;
                CUIUtils.MoveToForeground(this);
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogException(ex);
            }
            return res;
        }

        /// <summary>
        /// Passes a command on to the UI thread of this form.
        /// </summary>
        public WelbeTix ImportCommand(CCommandCPL commandCPL)
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                // A null command is only logged as a warning; the UI is not refreshed.
                if (commandCPL == null)
                {
                    FileLogger.LogFormatted(WDLogLevel.WARNING, "Null object received commandCPL");
                }
                else if (InvokeRequired)
                {
                    // From another thread, the command is queued to ProcessCommand on the UI
                    // thread and this call returns at once. The same three-way split by thread and
                    // handle is used in RestoreWindowThreadSafe.
                    CCommandCPL.dPassMe d = new CCommandCPL.dPassMe(ProcessCommand);
                    BeginInvoke(d, new object[1] { commandCPL });
                }
                else if (IsHandleCreated)
                {
                    ProcessCommand(commandCPL);
                }
                else
                {
                    // Without a form handle, the command is dropped and its client status is
                    // written to the log.
                    FileLogger.LogFormatted(WDLogLevel.DETAIL, "Command not imported due to no form handle, frmControlPanel: {0}", commandCPL.cx.StatusInfo.clientStatus.ToString());
                }
            }
            catch (Exception)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogFormatted(WDLogLevel.DETAIL, "BeginInvoke failed, ImportCommandCPL");
            }
            return res;
        }

        /// <summary>
        /// Rebuilds the whole UI from a fresh snapshot of ServiceContext.State rather than from the
        /// command passed in. The command itself only matters when an options wrapper exists. In
        /// that case it is forwarded unless it is an OpenOptionsForm command, which would ask to
        /// open the form that is already open.
        /// </summary>
        public WelbeTix ProcessCommand(CCommandCPL commandCPL)
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                UpdateControlPanelState();

                if (_optionsWrapper != null && commandCPL.commandType != CCommandCPL.CommandType.OpenOptionsForm)
                    _optionsWrapper.ControlPanelCommand(commandCPL);
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogException(ex);
            }
            return res;
        }

        /// <summary>
        /// Refreshes every status-dependent control from one deep copy of ServiceContext.State
        /// taken under SyncRoot. The steps run in order, and an exception in any step, such as a
        /// null accountsAndConfigs in SetCPLMenus or an unknown connection status, skips all the
        /// later steps for this refresh. The exception is logged and FAILURE is returned.
        /// </summary>
        private WelbeTix UpdateControlPanelState()
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                CCommandCPL commandCPL;
                using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
                {
                    EventLogger.DeepCopy<CCommandCPL>(ServiceContext.State, out commandCPL);
                }

                SetPermissionsAndStatus(commandCPL.cx.StatusInfo);

                SetStatusLabel(commandCPL.cx.StatusInfo);

                SetCPLMenus(commandCPL);

                ShowAllowedServerDisconnectKeyChange();

                // ResetAdminRights must run before SetMenuAppearance and the client-status switch.
                // Both read the ALLOW_USER_* flags, and for an elevated process it sets them to
                // true on this copy, so an administrator sees and can use every clean item.
                ResetAdminRights(commandCPL);

                SetMenuAppearance(commandCPL);

                // Client statuses other than these three leave the Stop, Clean and clean-item
                // states as the previous refresh left them.
                switch (commandCPL.cx.StatusInfo.clientStatus)
                {
                    case ClientStatus.STARTED:
                        SetStartedState();
                        break;
                    case ClientStatus.STOPPED:
                        SetStoppedState();
                        break;
                    case ClientStatus.IDLE:
                        SetIdleState(commandCPL);
                        break;
                }

                // Options is allowed when ALLOW_USER_OPTIONS is set or the process is elevated.
                // ResetAdminRights does not set ALLOW_USER_OPTIONS, so the separate elevation
                // check is what lets administrators in.
                bool allowOptions = false;
                if (commandCPL.optionsMiniSet.ALLOW_USER_OPTIONS)
                {
                    allowOptions = true;
                }
                if (ElevationChecker.GetElevation() == WelbeTix.WD_ERROR_SUCCESS)
                {
                    allowOptions = true;
                }

                if (allowOptions)
                {
                    tsbOptions.Enabled = true;
                    tsbOptions.ToolTipText = "Options";
                }
                else
                {
                    tsbOptions.Enabled = false;
                    tsbOptions.ToolTipText = "Requires Administrator rights";
                }

                if (commandCPL.optionsMiniSet.ALLOW_USER_LOGS_VIEW || ElevationChecker.GetElevation() == WelbeTix.WD_ERROR_SUCCESS)
                {
                    tsbLogs.Enabled = true;
                    tsbLogs.ToolTipText = "Logs";
                }
                else
                {
                    tsbLogs.Enabled = false;
                    tsbLogs.ToolTipText = "Requires Administrator rights";
                }

                // Visibility changes above can change the size of the auto-sized form, so its
                // layout is recalculated. DoEvents then lets the changes paint before control
                // returns.
                PerformLayout();

                Application.DoEvents();
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogException(ex);
            }
            return res;
        }
        #endregion Asynchronous Callbacks

        #region Status and Settings update methods on form

        /// <summary>
        /// While a clean is running, the clean menu items are disabled, the toolbar is enabled,
        /// Stop is enabled and the Clean drop-down is disabled.
        /// </summary>
        private void SetStartedState()
        {
            try
            {
                SetPermissions(false);
                EnableToolbar();
                tsbStop.Enabled = true;
                tsbClean.Enabled = false;
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// A stopped client disables the clean items and Stop but does not touch the toolbar or the
        /// Clean drop-down. Those keep whatever state an earlier refresh gave them, and the toolbar
        /// stays disabled if no STARTED or IDLE status was seen yet.
        /// </summary>
        private void SetStoppedState()
        {
            try
            {
                SetPermissions(false);
                tsbStop.Enabled = false;
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// An idle client enables the clean items and the toolbar, and disables Stop. The Clean
        /// drop-down follows ALLOW_USER_STARTCLEANING, which ResetAdminRights has already forced to
        /// true for an elevated process.
        /// </summary>
        private void SetIdleState(CCommandCPL commandCPL)
        {
            try
            {
                SetPermissions(true);
                EnableToolbar();
                tsbStop.Enabled = false;
                //GUI state manipulation - dependent on rights
                if (commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING)
                {
                    tsbClean.Enabled = true;
                    tsbClean.ToolTipText = "Clean";
                }
                else
                {
                    tsbClean.Enabled = false;
                    tsbClean.ToolTipText = "Requires Administrator rights";
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Sets which clean items are visible from the permission flags. For example, with
        /// STARTCLEANING true, STARTCLEANING_SYSTEM false and STARTCLEANING_ALLUSERS true, only
        /// "This User" and "All Users" are shown. The three items that include System are hidden.
        /// </summary>
        private void SetMenuAppearance(CCommandCPL commandCPL)
        {
            cleanThisUserToolStripMenuItem.Visible = commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING;

            // The conditional gives the same result as a logical AND of the two flags: the item is
            // visible only when both are true.
            cleanThisUserAndSystemToolStripMenuItem.Visible = commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING ? commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM : false;
            cleanAllUsersToolStripMenuItem.Visible = commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING_ALLUSERS;
            cleanAllUsersAndSystemToolStripMenuItem.Visible = commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING_ALLUSERS && commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM;

            cleanSystemToolStripMenuItem.Visible = commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM;
        }

        /// <summary>
        /// For an elevated process, grants every clean and log permission by changing the
        /// CCommandCPL passed in. In UpdateControlPanelState that is the instance returned by
        /// DeepCopy. ALLOW_USER_OPTIONS is left as it is.
        /// </summary>
        private static void ResetAdminRights(CCommandCPL commandCPL)
        {
            if (ElevationChecker.GetElevation() == WelbeTix.WD_ERROR_SUCCESS)
            {
                commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING = true;
                commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING_ALLUSERS = true;
                commandCPL.optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM = true;
                commandCPL.optionsMiniSet.ALLOW_USER_LOGS_VIEW = true;
                commandCPL.optionsMiniSet.ALLOW_USER_LOGS_CLEAR = true;
            }
        }

        /// <summary>
        /// An elevated process returns early, so nothing is enabled again here. Otherwise
        /// Backup/Restore and Check for Updates are disabled on every refresh, on top of the
        /// constructor's one-time check.
        /// </summary>
        private void ShowAllowedServerDisconnectKeyChange()
        {
            if (ElevationChecker.GetElevation() == WelbeTix.WD_ERROR_SUCCESS)
            {
                return;
            }

            //Local operation
            tsmiBackupRestore.Enabled = false;
            tsmiBackupRestore.ToolTipText = "Requires Administrator rights";
            tsmiCheckForUpdates.Enabled = false;
            tsmiCheckForUpdates.ToolTipText = "Requires Administrator rights";
        }

        /// <summary>
        /// Builds the sub-items of "Clean This User" from the configuration names stored for this
        /// machine's host name. A host name that is not in the dictionary counts as zero
        /// configurations.
        /// </summary>
        private void SetCPLMenus(CCommandCPL commandCPL)
        {
            //Clear config items in any case.
            cleanThisUserToolStripMenuItem.DropDownItems.Clear();

            //Get config names
            string sHostName = ClientUtils.GetHostname();
            List<string> configNames = new List<string>();

            // A null configuration map throws, and UpdateControlPanelState's catch then skips the
            // rest of the refresh.
            if (commandCPL.accountsAndConfigs == null)
            {
                throw new WDException("SetupIO_ null accountsAndConfigs");
            }

            if (commandCPL.accountsAndConfigs.accountsAndConfigs.ContainsKey(sHostName))
            {
                // A sub-menu appears only when there are at least two configurations. For example,
                // ["A", "B"] gives two items, and clicking "B" sends StartCleanThisUser with
                // configOrNull set to "B". With zero or one configuration, the item's own Click
                // sends the command without a configuration.
                configNames = commandCPL.accountsAndConfigs.accountsAndConfigs[sHostName];
            }

            //If more than one config available, set menu
            if (configNames.Count > 1)
            {
                foreach (string cname in configNames)
                {
                    //Format
                    ToolStripMenuItem ddit = new ToolStripMenuItem();
                    // The item's Name carries the configuration name that
                    // tsmi_mcleanConfigNameClick reads back, so Name must stay equal to the
                    // configuration name.
                    ddit.Name = cname;
                    ddit.Text = cname;
                    ddit.AutoSize = true;
                    ddit.ToolTipText = "Clean Configuration - " + cname;

                    //Event
                    ddit.Click += new EventHandler(tsmi_mcleanConfigNameClick);

                    //Add as new item
                    cleanThisUserToolStripMenuItem.DropDownItems.Add(ddit);
                }
            }
            else
            {
                //menu is cleared in any case - So , if no items, should not see anything...
                cleanThisUserToolStripMenuItem.DropDownItems.Clear();
            }
        }

        /// <summary>
        /// A non-empty statusMsg is shown as it is. When it is null or empty, the label falls back
        /// to the name of the ClientStatus enum value, for example "IDLE".
        /// </summary>
        private void SetStatusLabel(CClientStatus clientStatus)
        {
            if (!string.IsNullOrEmpty(clientStatus.statusMsg))
            {
                tslStatus.Text = clientStatus.statusMsg;
            }
            else
            {
                tslStatus.Text = clientStatus.clientStatus.ToString();
            }
        }

        /// <summary>
        /// Sets the connection tooltip, Disconnect visibility, the status image and Test Connection
        /// from the connection status. MAX_STATES leaves the tooltip, the image and Test Connection
        /// as they were. Any value not listed in the first switch throws, which aborts the rest of
        /// the refresh.
        /// </summary>
        private void SetPermissionsAndStatus(CClientStatus clientStatus)
        {
            int imageListValue;

            ConnectionStatus status = clientStatus.connectionStatus;
            switch (status)
            {
                case ConnectionStatus.SERVICE_ERROR:
                    tsddbServerStatus.ToolTipText = string.Format(
                        "Local service not available. Ensure Service is running"
                        );
                    break;

                case ConnectionStatus.DISCONNECTED:
                    tsddbServerStatus.ToolTipText = string.Format(
                        "Not connected to {0} server",
                        "Jalmerix"
                        );
                    break;

                case ConnectionStatus.CONNECTED_VERIFYING:
                    tsddbServerStatus.ToolTipText = string.Format(
                        "Waiting for a {0} server to connect",
                        "Jalmerix"
                        );
                    break;

                case ConnectionStatus.CONNECTED_ESTABLISHED:
                    tsddbServerStatus.ToolTipText = string.Format(
                        "Connected to {0} Management Server at {1}",
                        "Jalmerix",
                        ServiceContext.State.wmsIPStr
                        );
                    break;

                case ConnectionStatus.ESTABLISHED_UNREACHABLE:
                    tsddbServerStatus.ToolTipText = string.Format(
                        "Server unreachable"
                        );
                    break;

                case ConnectionStatus.ERROR:
                    tsddbServerStatus.ToolTipText = string.Format(
                        "Incorrect Server version. Contact System Administrator"
                        );
                    break;

                case ConnectionStatus.MAX_STATES:
                    break;

                default:
                    throw new WDException("serverStatus value outside known range");
            }

            // Disconnect is hidden only while disconnected. It is shown in every other state, but
            // it stays disabled for a process that is not elevated.
            if (clientStatus.connectionStatus == ConnectionStatus.DISCONNECTED)
            {
                tsmiDisconnect.Visible = false;
            }
            else
            {
                tsmiDisconnect.Visible = true;
            }

            if (ElevationChecker.GetElevation() != WelbeTix.WD_ERROR_SUCCESS)
            {
                tsmiDisconnect.Enabled = false;
                tsmiDisconnect.ToolTipText = "Requires Administrator rights";
            }

            //Work out the image icon - image list follows the ordinal sequence of the status enum
            if (clientStatus.connectionStatus != ConnectionStatus.MAX_STATES)
            {
                // The enum's integer value is used directly as an index into ilConnectionStatus,
                // which holds six images, indexes 0 to 5. Adding or reordering enum values
                // requires matching changes to the image list.
                imageListValue = (int)clientStatus.connectionStatus;
                tsddbServerStatus.Image = ilConnectionStatus.Images[imageListValue];
            }

            // Test Connection is enabled for established, unreachable and version-error states,
            // and disabled while the service is missing, the client is disconnected, or the
            // connection is being verified.
            switch (clientStatus.connectionStatus)
            {
                case ConnectionStatus.SERVICE_ERROR:
                case ConnectionStatus.DISCONNECTED:
                case ConnectionStatus.CONNECTED_VERIFYING:
                    tsmiTestConnection.Enabled = false;
                    break;

                case ConnectionStatus.CONNECTED_ESTABLISHED:
                case ConnectionStatus.ESTABLISHED_UNREACHABLE:
                case ConnectionStatus.ERROR:
                    tsmiTestConnection.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Applies one flag to the five clean items and to the shutdown-and-clean item. Visibility
        /// is set separately in SetMenuAppearance, so an item can be enabled but hidden.
        /// </summary>
        private void SetPermissions(bool enableRights)
        {
            //Individual permissions, set to ensure individual smaller rights modifications are respected
            cleanThisUserToolStripMenuItem.Enabled = enableRights;

            cleanThisUserAndSystemToolStripMenuItem.Enabled = enableRights;

            cleanAllUsersToolStripMenuItem.Enabled = enableRights;

            cleanAllUsersAndSystemToolStripMenuItem.Enabled = enableRights;

            cleanSystemToolStripMenuItem.Enabled = enableRights;

            jalmerixShutdownToolStripMenuItem.Enabled = enableRights;
        }

        /// <summary>
        /// ts1 starts disabled in InitializeComponent, and this is the only place in the form that
        /// enables it, so the toolbar stays inactive until the first STARTED or IDLE refresh.
        /// </summary>
        private void EnableToolbar()
        {
            ts1.Enabled = true;
        }

        #endregion Status and Settings update methods on form

        #region Options and Logs wrappers

        /// <summary>
        /// Opens the options dialog through a new COptionsWrapper. It allows 10 automatic retries
        /// and no session takeover, and passes a snapshot of the client data. An unlicensed client
        /// gets only a warning when the process is elevated and is refused otherwise. An exception
        /// is logged and returns FAILURE.
        /// </summary>
        private WelbeTix SpawnOptionsForm()
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                COptionsWrapper.StartArgs startArgs = new COptionsWrapper.StartArgs();
                startArgs.autoRetriesAllowed = 10;
                startArgs.cdata = null;
                startArgs.sessionTakeover = CCommand.SessionTakeover.None;

                CClientExport currentClientData;
                using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
                {
                    EventLogger.DeepCopy<CClientExport>(ServiceContext.State.cx, out currentClientData);
                }

                bool optionsDenied = false;
                if (currentClientData.StatusInfo.ClientIdentity == null)
                {
                    throw new WDException("Invalid li6 object type in frmControlPanel.SpawnOptionsForm. Assert failure - Object should exist");
                }
                if (currentClientData.StatusInfo.ClientIdentity.activationState == OperationCode.Unlicensed)
                {
                    if (ElevationChecker.GetElevation() == WelbeTix.WD_ERROR_SUCCESS)
                    {
                        CMbx.MbxErr("This product is unlicensed. Only limited Options will be displayed to allow proxy set-up for Activation. Please Activate this software from Jalmerix Control Panel -> Help Menu");
                    }
                    else
                    {
                        CMbx.MbxErr("This product is unlicensed. Only Administrator can view options to allow proxy set-up for Activation.");
                        optionsDenied = true;
                    }
                }

                // The Options button stays disabled until OptionsWrapperClosed enables it again.
                // The closing handler is attached before the dialog is shown, so the close
                // notification cannot be missed.
                if (!optionsDenied)
                {
                    startArgs.cdata = currentClientData;
                    // Only the snapshot's tcpDataOrNull is cleared; ServiceContext.State keeps its
                    // value.
                    startArgs.cdata.tcpDataOrNull = null;
                    startArgs.formTitle = "Local Machine";
                    tsbOptions.Enabled = false;

                    _optionsWrapper = new COptionsWrapper();
                    _optionsWrapper.Event_WrapperClosing += new EventArgsOptionsClosing.dPassMe(OnOptionsWrapperClosing);
                    _optionsWrapper.LoadAndShowDialog(startArgs);
                }
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogException(ex);
            }
            return res;
        }

        /// <summary>
        /// The wrapper can raise its closing event from another thread, so the cleanup is queued
        /// onto the UI thread with BeginInvoke.
        /// </summary>
        private WelbeTix OnOptionsWrapperClosing(EventArgsOptionsClosing args)
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                EventArgsOptionsClosing.dPassMe d = new EventArgsOptionsClosing.dPassMe(OptionsWrapperClosed);
                BeginInvoke(d, new object[1] { args });
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                res = WelbeTix.WD_ERROR_FAILURE;
            }
            return res;
        }

        /// <summary>
        /// Runs on the UI thread. When a relaunch is requested, both shutdown flags are set before
        /// the wrapper is disposed and the form closes. The Options button is enabled again in
        /// either case.
        /// </summary>
        private WelbeTix OptionsWrapperClosed(EventArgsOptionsClosing args)
        {
            if (args.reLaunch)
            {
                ClientService.Instance.ShuttingDown = true;
                ClientService.Instance.Relaunch = true;
            }

            _optionsWrapper.Dispose();
            tsbOptions.Enabled = true;

            if (args.reLaunch)
            {
                Close();
            }
            return WelbeTix.WD_ERROR_SUCCESS;
        }

        /// <summary>
        /// Opens the log browser with the proxy settings copied under SyncRoot. allowClear is set
        /// only when ALLOW_USER_LOGS_CLEAR is set or the process is elevated; otherwise it keeps
        /// the default from StartArgs_LogWrapper. The Logs button stays disabled until the closing
        /// callback.
        /// </summary>
        private WelbeTix SpawnLogBrowser()
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                StartArgs_LogWrapper startArgs = new StartArgs_LogWrapper();
                using (LockScope iga = LockScope.Acquire(ServiceContext.SyncRoot))
                {
                    startArgs.proxy = ServiceContext.State.optionsMiniSet.proxy;
                    startArgs.proxyOrNull = ServiceContext.State.optionsMiniSet.proxyOrNull;
                    startArgs.proxyPort = ServiceContext.State.optionsMiniSet.proxyPort;
                    if (ServiceContext.State.optionsMiniSet.ALLOW_USER_LOGS_CLEAR || ElevationChecker.GetElevation() == WelbeTix.WD_ERROR_SUCCESS)
                    {
                        startArgs.allowClear = true;
                    }
                }
                startArgs.cdata.tcpDataOrNull = null;
                tsbLogs.Enabled = false;

                _logWrapper = new CLogWrapper();
                _logWrapper.Event_WrapperClosing += new StringResultCallback(OnLogWrapperClosing);
                _logWrapper.LoadAndShowDialog(startArgs);
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogException(ex);
            }
            return res;
        }

        /// <summary>
        /// Disposes the wrapper on the thread that raised the event. Enabling the Logs button is
        /// then queued onto the UI thread, because this callback may not run on the UI thread.
        /// </summary>
        private WelbeTix OnLogWrapperClosing(string message)
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                _logWrapper.Dispose();
                MethodInvoker d = new MethodInvoker(EnableLogsButton);
                BeginInvoke(d);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                res = WelbeTix.WD_ERROR_FAILURE;
            }
            return res;
        }

        private void EnableLogsButton()
        {
            tsbLogs.Enabled = true;
        }

        #endregion Options and Logs wrappers

        #region Backup, Restore and Disconnect

        /// <summary>
        /// Shows one checked checkbox for each part present in data and writes the user's choices
        /// back into data through ref. It returns SUCCESS if at least one part stays checked,
        /// CANCELLED if the dialog is dismissed or nothing stays checked, and FAILURE on any
        /// exception. Callers show an error only for FAILURE.
        /// </summary>
        private WelbeTix ShowBackupRestoreAlertsSettings(string title, string about, ref CBackupData data)
        {
            WelbeTix res = WelbeTix.WD_ERROR_CANCELLED;
            try
            {
                frmSettings.StartArgs startArgs = new frmSettings.StartArgs();
                startArgs.validationType = ValidationTypeSettings.None;
                startArgs.accountName = null;
                startArgs.title = title;
                startArgs.about = about;
                startArgs.dgType = WDDataGridType.CheckBoxes;

                CPair pair = new CPair();
                if (data.doClientRegistration)
                {
                    pair.valueIsBoolString = true;
                    pair.k = _installationIdentityKey;
                    pair.v = bool.TrueString;
                    startArgs.settings.pairs.Add(pair);
                }
                if (data.doClientOptions)
                {
                    pair = new CPair();
                    pair.valueIsBoolString = true;
                    pair.k = _userOptionsKey;
                    pair.v = bool.TrueString;
                    startArgs.settings.pairs.Add(pair);
                }

                // Data with neither registration nor options throws here, so the caller reports
                // FAILURE instead of showing an empty dialog.
                if (startArgs.settings.pairs.Count <= 0)
                {
                    throw new WDException("No available options for backup.");
                }

                frmSettings settingsForm = new frmSettings(startArgs, false);
                DialogResult dres = settingsForm.ShowDialog();
                if (dres == DialogResult.OK)
                {
                    // Each key is matched in the returned pairs. An unchecked part gets its
                    // do-flag cleared and its payload set to null. For example, if both are
                    // offered and options is unchecked, doClientOptions becomes false,
                    // clientOptions becomes null, and the result is SUCCESS.
                    foreach (CPair selected in settingsForm._startArgs.settings.pairs)
                    {
                        if (selected.k.Equals(_installationIdentityKey))
                        {
                            if (!bool.TryParse(selected.v, out data.doClientRegistration))
                            {
                                throw new WDException("Failed to read installation bool.");
                            }
                            if (!data.doClientRegistration)
                            {
                                data.clientRegistration = null;
                            }
                        }
                        if (selected.k.Equals(_userOptionsKey))
                        {
                            if (!bool.TryParse(selected.v, out data.doClientOptions))
                            {
                                throw new WDException("Failed to read options bool.");
                            }
                            if (!data.doClientOptions)
                            {
                                data.clientOptions = null;
                            }
                        }
                    }

                    if (data.doClientRegistration || data.doClientOptions)
                    {
                        res = WelbeTix.WD_ERROR_SUCCESS;
                    }
                }
                settingsForm.Dispose();
                settingsForm = null;
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogException(ex);
            }
            return res;
        }

        /// <summary>
        /// Only an elevated process can proceed. After the OK/Cancel confirmation, a
        /// ServerDisconnect command is always sent, and a Yes to the second question also sets
        /// regenerateClientKeyPair. Cancelling the first box sends nothing and still returns
        /// SUCCESS.
        /// </summary>
        private WelbeTix DisconnectOrRenewKeys()
        {
            WelbeTix res = WelbeTix.WD_ERROR_SUCCESS;
            try
            {
                WelbeTix adminResult = ElevationChecker.GetElevation();
                if (adminResult == WelbeTix.WD_ERROR_SUCCESS)
                {
                    if (CMbx.MbxOC("You will disconnect from any Jalmerix Management Server, and/or will Renew your Encryption Keys. Are you sure you want to proceed?") == DialogResult.OK)
                    {
                        CCommand command = new CCommand(CCommand.CommandType.ServerDisconnect);
                        if (CMbx.MbxYN("Do you wish to regenerate encryption keys for this machine? This will require confirmation at the server by the Administrator to reconnect this client?") == DialogResult.Yes)
                        {
                            FileLogger.LogFormatted(WDLogLevel.INFO, "Deleting encryption keys for this machine's system service");
                            command.regenerateClientKeyPair = true;
                        }
                        res = ClientService.Instance.SendStandardCommand(ref command);
                    }
                }
                else
                {
                    CMbx.MbxErr("Administrator rights required");
                }
            }
            catch (Exception ex)
            {
                res = WelbeTix.WD_ERROR_FAILURE;
                FileLogger.LogException(ex);
            }
            return res;
        }

        #endregion Backup, Restore and Disconnect

        #region Menu Button and menu click events

        private void tsbOptions_Click(object sender, EventArgs e)
        {
            try
            {
                SpawnOptionsForm();
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void tsbLogs_Click(object sender, EventArgs e)
        {
            try
            {
                SpawnLogBrowser();
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void tsbAdmin_Click(object sender, EventArgs e)
        {
            // Only sets the shutdown flag and closes the form; no elevated process is started in
            // this method.
            ClientService.Instance.ShuttingDown = true;
            Close();
        }

        private void tsmiTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                // Asks for a connection update with true and reports only success. A failing
                // result shows no message here.
                WelbeTix res = ClientService.Instance.UpdateConnection(true);
                if (res == WelbeTix.WD_ERROR_SUCCESS)
                {
                    CMbx.Mbx("Connection test succeeded. Jalmerix LAN Management Server is online and connected");
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void tsmiDisconnect_Click(object sender, EventArgs e)
        {
            DisconnectOrRenewKeys();
        }

        /// <summary>
        /// Empty handler. The Help button's drop-down opens on its own.
        /// </summary>
        private void tsbHelp_Click(object sender, EventArgs e)
        {
        }

        private void tsmi_mstopCleaning_Click(object sender, EventArgs e)
        {
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.StopProcessing);
                ClientService.Instance.SendStandardCommand(ref command);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void tsmCleanAssignedProfile_Click(object sender, EventArgs e)
        {
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.StartCleanThisUser);
                ClientService.Instance.SendStandardCommand(ref command);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// sender is one of the configuration items created in SetCPLMenus, whose Name holds the
        /// configuration name. If a different kind of sender is wired here, the cast throws and the
        /// exception is logged.
        /// </summary>
        private void tsmi_mcleanConfigNameClick(object sender, EventArgs e)
        {
            try
            {
                //Get menu item and fly with the name
                ToolStripMenuItem tsmimi = (ToolStripMenuItem)sender;
                string cname = tsmimi.Name;
                CCommand command = new CCommand(CCommand.CommandType.StartCleanThisUser);
                command.configOrNull = cname;
                ClientService.Instance.SendStandardCommand(ref command);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void cleanThisUserAndSystemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.StartCleanThisUserAndSystem);
                ClientService.Instance.SendStandardCommand(ref command);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void tsmi_mcleanAllUsersClick(object sender, EventArgs e)
        {
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.StartCleanAllUsers);
                ClientService.Instance.SendStandardCommand(ref command);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void tsmi_mcleanAllUsersAndSystemClick(object sender, EventArgs e)
        {
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.StartCleanAllUsersAndSystem);
                ClientService.Instance.SendStandardCommand(ref command);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void cleanSystemToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.StartCleanSystem);
                ClientService.Instance.SendStandardCommand(ref command);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void jalmerixShutdownToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CUIUtils.LaunchShutdownDialog();
        }

        /// <summary>
        /// Backup works in two steps. QueryBackup fills command.backupData with what is available,
        /// and ShowBackupRestoreAlertsSettings trims it in place through ref. If the query fails,
        /// nothing is shown.
        /// </summary>
        private void tsbBackup_Click(object sender, EventArgs e)
        {
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.QueryBackup);
                if (ClientService.Instance.SendStandardCommand(ref command) == WelbeTix.WD_ERROR_SUCCESS)
                {
                    WelbeTix statusResult = ShowBackupRestoreAlertsSettings("Client Backup", "Select available options to backup:", ref command.backupData);
                    if (statusResult == WelbeTix.WD_ERROR_SUCCESS)
                    {
                        //.wdbak|Jalmerix Backup File
                        saveFileDialog1.DefaultExt = "wdbak";
                        saveFileDialog1.Filter = "Jalmerix Backup File|*.wdbak";
                        saveFileDialog1.Title = "Save a Jalmerix Client Backup File";
                        SaveFileDialog saveFileDlg = saveFileDialog1;

                        // The default name is built as the prefix, the UTC date, "_", the machine
                        // name, then "_Jalmerix_Client_Backup.wdbak".
                        saveFileDlg.FileName = ClientUtils.GetFileNamePrefix() + ClientUtils.GetDateUtc() + "_" + Environment.MachineName + "_Jalmerix_Client_Backup.wdbak";

                        //Show the dialog and save
                        DialogResult dres = saveFileDialog1.ShowDialog();
                        if (dres == DialogResult.OK && !String.IsNullOrEmpty(saveFileDialog1.FileName))
                        {
                            string path = saveFileDialog1.FileName;
                            CBackupData data = command.backupData;
                            // The backup file is written locally from the selected data first. The
                            // BackupClient command is sent afterwards, and its result is ignored.
                            ClientUtils.CreateBakFile(path, data);

                            CCommand command2 = new CCommand(CCommand.CommandType.BackupClient);
                            ClientService.Instance.SendStandardCommand(ref command2);
                        }
                    }
                    else if (statusResult != WelbeTix.WD_ERROR_CANCELLED)
                    {
                        CMbx.MbxErr("Unexcpected error occured while trying to process Backup options.\nPlease see Log for more information.");
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Restore reads the archive and builds CBackupData from its known entries, lets the user
        /// pick parts, and sends a RestoreClient command with the result. An archive without a
        /// registration entry and without an options entry makes the selection step throw
        /// internally, so the user sees the "Unexpected error" box.
        /// </summary>
        private void tsbRestore_Click(object sender, EventArgs e)
        {
            try
            {
                //Jalmerix Backup File|*.wdbak
                openFileDialog1.DefaultExt = "wdbak";
                openFileDialog1.FileName = "JalmerixBackup.wdbak";
                openFileDialog1.Filter = "Jalmerix Backup File|*.wdbak";
                openFileDialog1.Title = "Open a Jalmerix Backup File";

                //Show the dialog and open
                DialogResult dres = openFileDialog1.ShowDialog();
                if (dres == DialogResult.OK && !String.IsNullOrEmpty(openFileDialog1.FileName))
                {
                    ZipArchiveReader reader = new ZipArchiveReader(openFileDialog1.FileName);
                    List<ZipArchiveReader.ExtractedFile> sectionsList;  //Read
                    reader.ReadEntries(out sectionsList);
                    CBackupData data = new CBackupData();

                    //Process sections
                    foreach (ZipArchiveReader.ExtractedFile dp in sectionsList)
                    {
                        //Import information
                        if (dp.FileName == "BackupInformation.xml")
                        {
                            XmlSerializer ser = new XmlSerializer(typeof(CBackupInfo));
                            MemoryStream stm = new MemoryStream(dp.FileData);
                            data.info = ser.Deserialize(stm) as CBackupInfo;
                            stm.Close();
                        }

                        //Import registration
                        if (dp.FileName == "JalmerixLicenseAuthorization.xml")
                        {
                            data.doClientRegistration = true;
                            XmlSerializer ser = new XmlSerializer(typeof(CBackupClientRegistration));
                            MemoryStream stm = new MemoryStream(dp.FileData);
                            data.clientRegistration = ser.Deserialize(stm) as CBackupClientRegistration;
                            stm.Close();
                        }

                        //Import options
                        if (dp.FileName == "OptionsBackup.xml")
                        {
                            data.doClientOptions = true;
                            XmlSerializer ser = new XmlSerializer(typeof(CBackupClientOptions));
                            MemoryStream stm = new MemoryStream(dp.FileData);
                            data.clientOptions = ser.Deserialize(stm) as CBackupClientOptions;
                            stm.Close();
                        }
                    }

                    //Check for any relevant options before proceeding
                    WelbeTix statusResult = ShowBackupRestoreAlertsSettings("Client Restore", "Select available options to restore:", ref data);
                    if (statusResult == WelbeTix.WD_ERROR_SUCCESS)
                    {
                        //Send the command with selected options
                        CCommand command = new CCommand(CCommand.CommandType.RestoreClient);
                        command.backupData = data;
                        if (ClientService.Instance.SendStandardCommand(ref command) == WelbeTix.WD_ERROR_SUCCESS)
                        {
                            CMbx.Mbx("Restore completed successfully. Please ensure to now Activate your license from the Help menu of Jalmerix Control Panel");
                        }
                        else
                        {
                            CMbx.MbxErr("Restore failed. Please refer to your client log for further details.");
                        }
                    }
                    else if (statusResult != WelbeTix.WD_ERROR_CANCELLED)
                    {
                        CMbx.MbxErr("Unexpected error occured while trying to process Restore options.\nPlease check Log for further details.");
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// The client data is copied and the About form built while SyncRoot is held. The modal
        /// ShowDialog runs after the lock is released, so the dialog does not hold SyncRoot while
        /// it is open.
        /// </summary>
        private void ShowFrmAbout_Click(object sender, EventArgs e)
        {
            try
            {
                frmAbout about;
                CClientExport currentClientData;
                using (LockScope iga1 = LockScope.Acquire(ServiceContext.SyncRoot))
                {
                    using (LockScope iga2 = LockScope.Acquire(ServiceContext.SyncRoot))
                    {
                        EventLogger.DeepCopy<CClientExport>(ServiceContext.State.cx, out currentClientData);
                    }
                    about = new frmAbout(currentClientData);
                }
                about.ShowDialog();
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void tsmiHelpContents_Click(object sender, EventArgs e)
        {
            CUIUtils.LaunchHelpFile();
        }

        private void tsmiCheckForUpdates_Click(object sender, EventArgs e)
        {
            try
            {
                CCommand command = new CCommand(CCommand.CommandType.CheckForUpdates);
                // The update check goes through the ServiceContext passed to the constructor, not
                // through ClientService.Instance.
                _appHandler.CheckForClientUpdates(ref command);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private void tsmiActivation_Click(object sender, EventArgs e)
        {
            try
            {
                ShowActivationForm(false);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Creates CActivation with this form and a snapshot of the client data taken under
        /// SyncRoot. true opens the registration form, as CheckLicenseAndActivateIfNecessary does
        /// for an unlicensed elevated client; false opens the activation form, as the Help menu
        /// does.
        /// </summary>
        private void ShowActivationForm(bool showRegistration)
        {
            try
            {
                CClientExport currentClientData;
                using (LockScope iga1 = LockScope.Acquire(ServiceContext.SyncRoot))
                {
                    using (LockScope iga2 = LockScope.Acquire(ServiceContext.SyncRoot))
                    {
                        EventLogger.DeepCopy<CClientExport>(ServiceContext.State.cx, out currentClientData);
                    }
                }
                CActivation activation = new CActivation(this, currentClientData);
                if (showRegistration)
                {
                    activation.ShowFrmRegistration();
                }
                else
                {
                    activation.ShowFrmActivation();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the ImageList created in InitializeComponent, so disposing it
            // releases the connection-status images.
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #endregion Menu Button and menu click events

        #region Windows Form Designer generated code

        private IContainer components;
        /// <summary>
        /// Holds the connection-status images loaded from resources, in the order of the
        /// ConnectionStatus enum values that SetPermissionsAndStatus uses as indexes.
        /// </summary>
        private ImageList ilConnectionStatus;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// The top toolbar with Clean, Stop, Options, Logs, Admin and Help. It is created disabled
        /// and enabled by EnableToolbar.
        /// </summary>
        private ToolStrip ts1;
        private ToolStripDropDownButton tsbClean;
        private ToolStripMenuItem cleanAllUsersToolStripMenuItem;
        private ToolStripMenuItem cleanAllUsersAndSystemToolStripMenuItem;
        private ToolStripButton tsbOptions;
        private ToolStripButton tsbLogs;
        private ToolStripButton tsbAdmin;
        private ToolStripDropDownButton tsbHelp;
        private ToolStripMenuItem tmsiHelp;
        private ToolStripMenuItem tsmiDisconnect;
        private ToolStrip ts2;
        private ToolStripDropDownButton tsddbServerStatus;
        private ToolStripMenuItem tsmiTestConnection;
        private ToolStripLabel tslStatus;
        private ToolStripButton tsbStop;
        private ToolStripMenuItem cleanSystemToolStripMenuItem;
        private ToolStripMenuItem jalmerixShutdownToolStripMenuItem;
        private ToolStripMenuItem cleanThisUserAndSystemToolStripMenuItem;
        private ToolStripMenuItem tsmiBackupRestore;
        private ToolStripMenuItem tsmiClientBackup;
        private ToolStripMenuItem tsmiClientRestore;
        private SaveFileDialog saveFileDialog1;
        private OpenFileDialog openFileDialog1;
        private ToolStripMenuItem tsmiAbout;
        private ToolStripMenuItem tsmiCheckForUpdates;
        private ToolStripMenuItem cleanThisUserToolStripMenuItem;
        private ToolStripMenuItem tsmiActivation;

        /// <summary>
        /// Creates the controls, loads their images from the form's resources, and wires every
        /// click handler. It also attaches the Shown, FormClosing and FormClosed handlers, so
        /// removing an assignment here silently disconnects that behaviour. ts1 starts with Enabled
        /// false, and the two toolbars sit in a one-column, two-row table layout.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ControlPanelForm));
            this.ilConnectionStatus = new ImageList(this.components);
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.ts1 = new ToolStrip();
            this.tsbClean = new ToolStripDropDownButton();
            this.cleanThisUserToolStripMenuItem = new ToolStripMenuItem();
            this.cleanThisUserAndSystemToolStripMenuItem = new ToolStripMenuItem();
            this.cleanAllUsersToolStripMenuItem = new ToolStripMenuItem();
            this.cleanAllUsersAndSystemToolStripMenuItem = new ToolStripMenuItem();
            this.cleanSystemToolStripMenuItem = new ToolStripMenuItem();
            this.jalmerixShutdownToolStripMenuItem = new ToolStripMenuItem();
            this.tsbStop = new ToolStripButton();
            this.tsbOptions = new ToolStripButton();
            this.tsbLogs = new ToolStripButton();
            this.tsbAdmin = new ToolStripButton();
            this.tsbHelp = new ToolStripDropDownButton();
            this.tmsiHelp = new ToolStripMenuItem();
            this.tsmiBackupRestore = new ToolStripMenuItem();
            this.tsmiClientBackup = new ToolStripMenuItem();
            this.tsmiClientRestore = new ToolStripMenuItem();
            this.tsmiDisconnect = new ToolStripMenuItem();
            this.tsmiCheckForUpdates = new ToolStripMenuItem();
            this.tsmiAbout = new ToolStripMenuItem();
            this.ts2 = new ToolStrip();
            this.tsddbServerStatus = new ToolStripDropDownButton();
            this.tsmiTestConnection = new ToolStripMenuItem();
            this.tslStatus = new ToolStripLabel();
            this.saveFileDialog1 = new SaveFileDialog();
            this.openFileDialog1 = new OpenFileDialog();
            this.tsmiActivation = new ToolStripMenuItem();
            this.tableLayoutPanel1.SuspendLayout();
            this.ts1.SuspendLayout();
            this.ts2.SuspendLayout();
            this.SuspendLayout();
            //
            // ilConnectionStatus
            //
            this.ilConnectionStatus.ImageStream = ((ImageListStreamer)(resources.GetObject("ilConnectionStatus.ImageStream")));
            this.ilConnectionStatus.TransparentColor = Color.Transparent;
            this.ilConnectionStatus.Images.SetKeyName(0, "server_error.png");
            this.ilConnectionStatus.Images.SetKeyName(1, "server_lock.png");
            this.ilConnectionStatus.Images.SetKeyName(2, "server_warning.png");
            this.ilConnectionStatus.Images.SetKeyName(3, "server_ok.png");
            this.ilConnectionStatus.Images.SetKeyName(4, "server_unknown.png");
            this.ilConnectionStatus.Images.SetKeyName(5, "server_error.png");
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.ts1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.ts2, 0, 1);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new Size(397, 114);
            this.tableLayoutPanel1.TabIndex = 21;
            //
            // ts1
            //
            this.ts1.CanOverflow = false;
            this.ts1.Dock = DockStyle.None;
            this.ts1.Enabled = false;
            this.ts1.GripStyle = ToolStripGripStyle.Hidden;
            this.ts1.ImageScalingSize = new Size(24, 24);
            this.ts1.Items.AddRange(new ToolStripItem[] {
                this.tsbClean,
                this.tsbStop,
                this.tsbOptions,
                this.tsbLogs,
                this.tsbAdmin,
                this.tsbHelp});
            this.ts1.Location = new Point(0, 0);
            this.ts1.Name = "ts1";
            this.ts1.Padding = new Padding(0);
            this.ts1.RenderMode = ToolStripRenderMode.System;
            this.ts1.Size = new Size(359, 56);
            this.ts1.TabIndex = 20;
            //
            // tsbClean
            //
            this.tsbClean.DropDownItems.AddRange(new ToolStripItem[] {
                this.cleanThisUserToolStripMenuItem,
                this.cleanThisUserAndSystemToolStripMenuItem,
                this.cleanAllUsersToolStripMenuItem,
                this.cleanAllUsersAndSystemToolStripMenuItem,
                this.cleanSystemToolStripMenuItem,
                this.jalmerixShutdownToolStripMenuItem});
            this.tsbClean.Image = ((Image)(resources.GetObject("tsbClean.Image")));
            this.tsbClean.ImageTransparentColor = Color.Magenta;
            this.tsbClean.Name = "tsbClean";
            this.tsbClean.Padding = new Padding(5);
            this.tsbClean.Size = new Size(60, 53);
            this.tsbClean.Text = "Clean";
            this.tsbClean.TextAlign = ContentAlignment.BottomCenter;
            this.tsbClean.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsbClean.ToolTipText = "Clean";
            //
            // cleanThisUserToolStripMenuItem
            //
            this.cleanThisUserToolStripMenuItem.Image = ((Image)(resources.GetObject("cleanThisUserToolStripMenuItem.Image")));
            this.cleanThisUserToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.cleanThisUserToolStripMenuItem.Name = "cleanThisUserToolStripMenuItem";
            this.cleanThisUserToolStripMenuItem.Size = new Size(248, 22);
            this.cleanThisUserToolStripMenuItem.Text = "Clean This User";
            this.cleanThisUserToolStripMenuItem.Click += new EventHandler(this.tsmCleanAssignedProfile_Click);
            //
            // cleanThisUserAndSystemToolStripMenuItem
            //
            this.cleanThisUserAndSystemToolStripMenuItem.Image = ((Image)(resources.GetObject("cleanThisUserAndSystemToolStripMenuItem.Image")));
            this.cleanThisUserAndSystemToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.cleanThisUserAndSystemToolStripMenuItem.Name = "cleanThisUserAndSystemToolStripMenuItem";
            this.cleanThisUserAndSystemToolStripMenuItem.Size = new Size(248, 22);
            this.cleanThisUserAndSystemToolStripMenuItem.Text = "Clean This User And System";
            this.cleanThisUserAndSystemToolStripMenuItem.Click += new EventHandler(this.cleanThisUserAndSystemToolStripMenuItem_Click);
            //
            // cleanAllUsersToolStripMenuItem
            //
            this.cleanAllUsersToolStripMenuItem.Image = ((Image)(resources.GetObject("cleanAllUsersToolStripMenuItem.Image")));
            this.cleanAllUsersToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.cleanAllUsersToolStripMenuItem.Name = "cleanAllUsersToolStripMenuItem";
            this.cleanAllUsersToolStripMenuItem.Size = new Size(248, 22);
            this.cleanAllUsersToolStripMenuItem.Text = "Clean All Users";
            this.cleanAllUsersToolStripMenuItem.Click += new EventHandler(this.tsmi_mcleanAllUsersClick);
            //
            // cleanAllUsersAndSystemToolStripMenuItem
            //
            this.cleanAllUsersAndSystemToolStripMenuItem.Image = ((Image)(resources.GetObject("cleanAllUsersAndSystemToolStripMenuItem.Image")));
            this.cleanAllUsersAndSystemToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.cleanAllUsersAndSystemToolStripMenuItem.Name = "cleanAllUsersAndSystemToolStripMenuItem";
            this.cleanAllUsersAndSystemToolStripMenuItem.Size = new Size(248, 22);
            this.cleanAllUsersAndSystemToolStripMenuItem.Text = "Clean All Users and System";
            this.cleanAllUsersAndSystemToolStripMenuItem.Click += new EventHandler(this.tsmi_mcleanAllUsersAndSystemClick);
            //
            // cleanSystemToolStripMenuItem
            //
            this.cleanSystemToolStripMenuItem.Image = ((Image)(resources.GetObject("cleanSystemToolStripMenuItem.Image")));
            this.cleanSystemToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.cleanSystemToolStripMenuItem.Name = "cleanSystemToolStripMenuItem";
            this.cleanSystemToolStripMenuItem.Size = new Size(248, 22);
            this.cleanSystemToolStripMenuItem.Text = "Clean System";
            this.cleanSystemToolStripMenuItem.Click += new EventHandler(this.cleanSystemToolStripMenuItem_Click);
            //
            // jalmerixShutdownToolStripMenuItem
            //
            this.jalmerixShutdownToolStripMenuItem.Image = ((Image)(resources.GetObject("jalmerixShutdownToolStripMenuItem.Image")));
            this.jalmerixShutdownToolStripMenuItem.ImageScaling = ToolStripItemImageScaling.None;
            this.jalmerixShutdownToolStripMenuItem.Name = "jalmerixShutdownToolStripMenuItem";
            this.jalmerixShutdownToolStripMenuItem.Size = new Size(248, 22);
            this.jalmerixShutdownToolStripMenuItem.Text = "Shutdown Windows and Clean ...";
            this.jalmerixShutdownToolStripMenuItem.Click += new EventHandler(this.jalmerixShutdownToolStripMenuItem_Click);
            //
            // tsbStop
            //
            this.tsbStop.Image = ((Image)(resources.GetObject("tsbStop.Image")));
            this.tsbStop.ImageTransparentColor = Color.Magenta;
            this.tsbStop.Name = "tsbStop";
            this.tsbStop.Padding = new Padding(5);
            this.tsbStop.Size = new Size(45, 53);
            this.tsbStop.Text = "Stop";
            this.tsbStop.TextAlign = ContentAlignment.BottomCenter;
            this.tsbStop.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsbStop.Click += new EventHandler(this.tsmi_mstopCleaning_Click);
            //
            // tsbOptions
            //
            this.tsbOptions.Image = ((Image)(resources.GetObject("tsbOptions.Image")));
            this.tsbOptions.ImageTransparentColor = Color.Magenta;
            this.tsbOptions.Name = "tsbOptions";
            this.tsbOptions.Padding = new Padding(5);
            this.tsbOptions.Size = new Size(63, 53);
            this.tsbOptions.Text = "Options";
            this.tsbOptions.TextAlign = ContentAlignment.BottomCenter;
            this.tsbOptions.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsbOptions.Click += new EventHandler(this.tsbOptions_Click);
            //
            // tsbLogs
            //
            this.tsbLogs.Image = ((Image)(resources.GetObject("tsbLogs.Image")));
            this.tsbLogs.ImageTransparentColor = Color.Magenta;
            this.tsbLogs.Name = "tsbLogs";
            this.tsbLogs.Padding = new Padding(5);
            this.tsbLogs.Size = new Size(46, 53);
            this.tsbLogs.Text = "Logs";
            this.tsbLogs.TextAlign = ContentAlignment.BottomCenter;
            this.tsbLogs.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsbLogs.Click += new EventHandler(this.tsbLogs_Click);
            //
            // tsbAdmin
            //
            this.tsbAdmin.Image = ((Image)(resources.GetObject("tsbAdmin.Image")));
            this.tsbAdmin.ImageTransparentColor = Color.Magenta;
            this.tsbAdmin.Name = "tsbAdmin";
            this.tsbAdmin.Padding = new Padding(5);
            this.tsbAdmin.Size = new Size(57, 53);
            this.tsbAdmin.Text = "Admin";
            this.tsbAdmin.TextAlign = ContentAlignment.BottomCenter;
            this.tsbAdmin.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsbAdmin.ToolTipText = "Elevate to Administrator";
            this.tsbAdmin.Click += new EventHandler(this.tsbAdmin_Click);
            //
            // tsbHelp
            //
            this.tsbHelp.DropDownItems.AddRange(new ToolStripItem[] {
                this.tmsiHelp,
                this.tsmiBackupRestore,
                this.tsmiDisconnect,
                this.tsmiCheckForUpdates,
                this.tsmiActivation,
                this.tsmiAbout});
            this.tsbHelp.Image = ((Image)(resources.GetObject("tsbHelp.Image")));
            this.tsbHelp.ImageTransparentColor = Color.Magenta;
            this.tsbHelp.Name = "tsbHelp";
            this.tsbHelp.Padding = new Padding(5);
            this.tsbHelp.Size = new Size(55, 53);
            this.tsbHelp.Text = "Help";
            this.tsbHelp.TextAlign = ContentAlignment.BottomCenter;
            this.tsbHelp.TextImageRelation = TextImageRelation.ImageAboveText;
            this.tsbHelp.Click += new EventHandler(this.tsbHelp_Click);
            //
            // tmsiHelp
            //
            this.tmsiHelp.Image = ((Image)(resources.GetObject("tmsiHelp.Image")));
            this.tmsiHelp.ImageScaling = ToolStripItemImageScaling.None;
            this.tmsiHelp.Name = "tmsiHelp";
            this.tmsiHelp.Size = new Size(241, 22);
            this.tmsiHelp.Text = "Help Contents";
            this.tmsiHelp.Click += new EventHandler(this.tsmiHelpContents_Click);
            //
            // tsmiBackupRestore
            //
            this.tsmiBackupRestore.DropDownItems.AddRange(new ToolStripItem[] {
                this.tsmiClientBackup,
                this.tsmiClientRestore});
            this.tsmiBackupRestore.Image = ((Image)(resources.GetObject("tsmiBackupRestore.Image")));
            this.tsmiBackupRestore.ImageScaling = ToolStripItemImageScaling.None;
            this.tsmiBackupRestore.Name = "tsmiBackupRestore";
            this.tsmiBackupRestore.Size = new Size(241, 22);
            this.tsmiBackupRestore.Text = "Backup / Restore";
            //
            // tsmiClientBackup
            //
            this.tsmiClientBackup.Image = ((Image)(resources.GetObject("tsmiClientBackup.Image")));
            this.tsmiClientBackup.ImageScaling = ToolStripItemImageScaling.None;
            this.tsmiClientBackup.Name = "tsmiClientBackup";
            this.tsmiClientBackup.Size = new Size(147, 22);
            this.tsmiClientBackup.Text = "Client Backup";
            this.tsmiClientBackup.Click += new EventHandler(this.tsbBackup_Click);
            //
            // tsmiClientRestore
            //
            this.tsmiClientRestore.Image = ((Image)(resources.GetObject("tsmiClientRestore.Image")));
            this.tsmiClientRestore.ImageScaling = ToolStripItemImageScaling.None;
            this.tsmiClientRestore.Name = "tsmiClientRestore";
            this.tsmiClientRestore.Size = new Size(147, 22);
            this.tsmiClientRestore.Text = "Client Restore";
            this.tsmiClientRestore.Click += new EventHandler(this.tsbRestore_Click);
            //
            // tsmiDisconnect
            //
            this.tsmiDisconnect.Image = ((Image)(resources.GetObject("tsmiDisconnect.Image")));
            this.tsmiDisconnect.ImageScaling = ToolStripItemImageScaling.None;
            this.tsmiDisconnect.Name = "tsmiDisconnect";
            this.tsmiDisconnect.Size = new Size(241, 22);
            this.tsmiDisconnect.Text = "Server Disconnect / Renew Keys";
            this.tsmiDisconnect.Click += new EventHandler(this.tsmiDisconnect_Click);
            //
            // tsmiCheckForUpdates
            //
            this.tsmiCheckForUpdates.Image = ((Image)(resources.GetObject("tsmiCheckForUpdates.Image")));
            this.tsmiCheckForUpdates.ImageScaling = ToolStripItemImageScaling.None;
            this.tsmiCheckForUpdates.Name = "tsmiCheckForUpdates";
            this.tsmiCheckForUpdates.Size = new Size(241, 22);
            this.tsmiCheckForUpdates.Text = "Check for Updates Online";
            this.tsmiCheckForUpdates.Click += new EventHandler(this.tsmiCheckForUpdates_Click);
            //
            // tsmiAbout
            //
            this.tsmiAbout.Image = ((Image)(resources.GetObject("tsmiAbout.Image")));
            this.tsmiAbout.ImageScaling = ToolStripItemImageScaling.None;
            this.tsmiAbout.Name = "tsmiAbout";
            this.tsmiAbout.Size = new Size(241, 22);
            this.tsmiAbout.Text = "About Jalmerix";
            this.tsmiAbout.Click += new EventHandler(this.ShowFrmAbout_Click);
            //
            // ts2
            //
            this.ts2.CanOverflow = false;
            this.ts2.Dock = DockStyle.Fill;
            this.ts2.GripStyle = ToolStripGripStyle.Hidden;
            this.ts2.Items.AddRange(new ToolStripItem[] {
                this.tsddbServerStatus,
                this.tslStatus});
            this.ts2.Location = new Point(0, 56);
            this.ts2.Name = "ts2";
            this.ts2.Padding = new Padding(0);
            this.ts2.RenderMode = ToolStripRenderMode.System;
            this.ts2.Size = new Size(397, 58);
            this.ts2.TabIndex = 21;
            //
            // tsddbServerStatus
            //
            this.tsddbServerStatus.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.tsddbServerStatus.DropDownItems.AddRange(new ToolStripItem[] {
                this.tsmiTestConnection});
            this.tsddbServerStatus.Image = ((Image)(resources.GetObject("tsddbServerStatus.Image")));
            this.tsddbServerStatus.ImageTransparentColor = Color.Magenta;
            this.tsddbServerStatus.Name = "tsddbServerStatus";
            this.tsddbServerStatus.Size = new Size(29, 55);
            //
            // tsmiTestConnection
            //
            this.tsmiTestConnection.Image = ((Image)(resources.GetObject("tsmiTestConnection.Image")));
            this.tsmiTestConnection.Name = "tsmiTestConnection";
            this.tsmiTestConnection.Size = new Size(161, 22);
            this.tsmiTestConnection.Text = "Test Connection";
            this.tsmiTestConnection.Click += new EventHandler(this.tsmiTestConnection_Click);
            //
            // tslStatus
            //
            this.tslStatus.Name = "tslStatus";
            this.tslStatus.Size = new Size(77, 55);
            this.tslStatus.Text = "Starting up ...";
            //
            // tsmiActivation
            //
            this.tsmiActivation.Image = ((Image)(resources.GetObject("tsmiActivation.Image")));
            this.tsmiActivation.ImageScaling = ToolStripItemImageScaling.None;
            this.tsmiActivation.Name = "tsmiActivation";
            this.tsmiActivation.Size = new Size(241, 22);
            this.tsmiActivation.Text = "Activation";
            this.tsmiActivation.Click += new EventHandler(this.tsmiActivation_Click);
            //
            // ControlPanelForm
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackgroundImageLayout = ImageLayout.None;
            this.ClientSize = new Size(397, 114);
            this.Controls.Add(this.tableLayoutPanel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmControlPanel";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Shown += new EventHandler(this.frmControlPanel_Shown);
            this.FormClosed += new FormClosedEventHandler(this.frmControlPanel_FormClosed);
            this.FormClosing += new FormClosingEventHandler(this.frmControlPanel_FormClosing);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ts1.ResumeLayout(false);
            this.ts1.PerformLayout();
            this.ts2.ResumeLayout(false);
            this.ts2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Windows Form Designer generated code
    }
}
