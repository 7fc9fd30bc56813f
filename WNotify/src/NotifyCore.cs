/*
 * Runs the per-session notification process as a Windows Forms app. Run checks the command-line
 * script mode, starts logging and a single-instance guard, then _StartWinformsApp builds the
 * progress and main forms and blocks in Application.Run until the main form closes. Status
 * notifications arrive either through a registered remoting handler or as the reply to
 * SendCommand, and both paths go through _ImportCommandNotify. That method stores the latest
 * notification in static fields under lockObject, refreshes the forms, then hands the command type
 * to _CommandName. Every field is static and shared by these paths, so calls into the forms from
 * notification code are posted with BeginInvoke.
 */
using System;
using System.Text;
using System.Windows.Forms;
using WDRemoting;
using WNotify;

public class NotifyCore
{
    /// <summary>
    /// Explorer policy key under HKCU; together with NoLowDiskSpaceChecksValue it is the policy
    /// value that _UpdateLowDiskSpaceChecks sets to 1 and later back to 0.
    /// </summary>
    private const string ExplorerPoliciesKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer";
    private const string NoLowDiskSpaceChecksValue = "NoLowDiskSpaceChecks";

    /// <summary>
    /// Acquired in Run and released in the finally block of _StartWinformsApp.
    /// </summary>
    private static SingleInstanceGuard instanceChecker;
    public static ProgressForm progressForm;
    public static MainForm mainForm;
    /// <summary>
    /// Created only in the ACS and ACU script modes; it stays null on a normal launch, which
    /// _CloseNotifyPanel checks for.
    /// </summary>
    public static BackgroundForm backgroundForm;
    /// <summary>
    /// Created in Run before the notification handler is registered, so _ImportCommandNotify and
    /// ShowCompletedProgress always have a lock to take.
    /// </summary>
    public static WDLockObject lockObject;
    /// <summary>
    /// The last notification accepted by _ImportCommandNotify; new notifications are compared with
    /// its status to detect transitions.
    /// </summary>
    public static CCommandNotify pendingNotify;
    /// <summary>
    /// Set from the command line by _SUSIFCARGS_; with no "acs" or "acu" argument it keeps its
    /// default value.
    /// </summary>
    public static NotifyScriptOperationMode scriptMode;
    /// <summary>
    /// Read from the registry only in a script mode; a scripted run that leaves it at ACM_None is
    /// refused.
    /// </summary>
    public static AutoCleanMode autoCleanMode;
    public static bool isInitialized;
    public static COptionsMiniSet currentOptions;
    public static string statusText;
    /// <summary>
    /// Always assigned the same value as statusText in _ImportCommandNotify.
    /// </summary>
    public static string lastStatusText;
    /// <summary>
    /// Once true, _ImportCommandNotify ignores every further notification.
    /// </summary>
    public static bool shutdownRequested;
    public static ShutdownSetting shutdownMode;
    /// <summary>
    /// Counts consecutive notifications that report seeking; see _UpdateClientStatusFlicker.
    /// </summary>
    private static int flickerCounter;

    /// <summary>
    /// Process entry point. Argument parsing must come first because it sets scriptMode and
    /// autoCleanMode, which the logging choice, the duplicate-instance message and the panel setup
    /// all read later.
    /// </summary>
    public static void Run(string[] A_0)
    {
        try
        {
            // Joins the arguments with a trailing bar for the log, e.g. {"acs"} is logged as
            // "acs|".
            StringBuilder lv_SB = new StringBuilder();
            foreach (string lv_I in A_0)
            {
                lv_SB.Append(lv_I + "|");
            }
            EventLogger.WriteEventLogEntry("CNotifyCore Run, args: " + lv_SB.ToString(), System.Diagnostics.EventLogEntryType.Information);

            // A scripted launch with no auto-clean mode in the registry, or any exception while
            // parsing, ends the process here before any logging or forms are set up.
            if (_SUSIFCARGS_(A_0) != WelbeTix.WD_S_OP)
            {
                EventLogger.WriteEventLogEntry("Notify exiting, script mode fault, required script argument", System.Diagnostics.EventLogEntryType.Information);
                return;
            }

            // Shutdown state is reset before the handler is registered, so the first notification
            // is not ignored.
            NotifyCore.shutdownMode = ShutdownSetting.NOTIFY_DELAYED;
            NotifyCore.shutdownRequested = false;

            NotifyCore.lockObject = new WDLockObject();

            // The matching restore, TimeoutHelper.RestoreScriptWait, runs after the message loop
            // only when autoCleanMode is above ACM_None.
            StartupHelper.LiftScriptWait();

            EventLogger.SetCurrentDirectoryToInstallFolder();
            // The session id is appended to the app name so that each session's copy logs under
            // its own name; session 2 gives the Notify name followed by "2".
            int lv_Session = EventLogger.GetCurrentSessionId();

            // process name for logging in this process:
            string lv_ProcessName = WDApps.Notify.ToString() + lv_Session.ToString();

            if (FileLogger.DebugMode)
            {
                bool lv_SendWarning = true;
                // In the system script mode, file logging starts with its warning flag turned off.
                if (NotifyCore.scriptMode == NotifyScriptOperationMode.NOSM_ACS)
                {
                    lv_SendWarning = false;
                }
                FileLogger.StartLogging(lv_ProcessName, lv_SendWarning);
            }
            else
            {
                FileLogger.DivertToEventLog(lv_ProcessName);
            }

            AppEnvironment.Initialize(WDApps.Notify, false, true);

            NotifyCore.instanceChecker = new SingleInstanceGuard();
            NotifyCore.instanceChecker.Initialize("", false);

            // False means another process already holds the guard.
            bool lv_HaveMutex = NotifyCore.instanceChecker.TryAcquire();
            if (lv_HaveMutex == false)
            {
                // Notify app detected its own process running, must be another copy
                String lv_Msg = "Notify App detected its own process running, terminating";
                FileLogger.LogFormatted(WDLogLevel.GUI, lv_Msg);
                // Only scripted runs show the message box. The registry manager and logging
                // started above are released here because the cleanup in _StartWinformsApp never
                // runs on this path.
                if (NotifyCore.scriptMode != NotifyScriptOperationMode.NOSM_NONE)
                {
                    //if scripting, display in mbx.
                    EVVELOR.CMbx.Mbx(lv_Msg);
                }
                AppEnvironment.ReleaseRegistryManager();
                FileLogger.StopLogging();
                return;
            }

            FileLogger.LogFormatted(WDLogLevel.GUI, "Notify App starting winforms app");
            
            // Blocks until the main form closes; any exception escaping startup is shown in a
            // message box below.
            NotifyCore._StartWinformsApp();

        }
        catch (Exception lv_Ex)
        {
            String lv_Msg = "WD Notify application failed to initialize: " + lv_Ex.ToString();
            System.Windows.Forms.MessageBox.Show(lv_Msg);
        }
    }

    /// <summary>
    /// Scans the arguments case-insensitively. Because both tests run for every argument, a later
    /// "acs" or "acu" overrides an earlier one. It then reads a DWORD auto-clean mode from HKLM for
    /// that mode. For example, arguments {"ACU"} with no per-user value and an [All Users] value of
    /// 2 give autoCleanMode 2 and WD_S_OP. A failed conversion or registry error is caught and
    /// returns WD_E_OP.
    /// </summary>
    private static WelbeTix _SUSIFCARGS_(string[] A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        try
        {
            foreach (string lv_S in A_0)
            {
                if (lv_S.ToUpper().Equals("acs".ToUpper()))
                {
                    NotifyCore.scriptMode = NotifyScriptOperationMode.NOSM_ACS;
                    EventLogger.WriteEventLogEntry("ACS detected. Scripting", System.Diagnostics.EventLogEntryType.Information);
                }
                if (lv_S.ToUpper().Equals("acu".ToUpper()))
                {
                    NotifyCore.scriptMode = NotifyScriptOperationMode.NOSM_ACU;
                    EventLogger.WriteEventLogEntry("ACU detected. Scripting", System.Diagnostics.EventLogEntryType.Information);
                }
            }

            Microsoft.Win32.RegistryKey lv_StateKey = null;
            object lv_OV = null;
            switch (NotifyCore.scriptMode)
            {
                case NotifyScriptOperationMode.NOSM_ACS:
                    EventLogger.WriteEventLogEntry("CNotifyCore: NSOM: System", System.Diagnostics.EventLogEntryType.Information);
                    // A missing key or value leaves autoCleanMode unchanged, which later fails the
                    // check below.
                    lv_StateKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Windisk\\Client");
                    if (lv_StateKey != null)
                    {
                        lv_OV = lv_StateKey.GetValue("ACS");
                        if (lv_OV != null)
                        {
                            UInt32 lv_LocalValue = Convert.ToUInt32(lv_OV);
                            NotifyCore.autoCleanMode = (AutoCleanMode)lv_LocalValue;
                        }
                    }
                    break;
                case NotifyScriptOperationMode.NOSM_ACU:
                    EventLogger.WriteEventLogEntry("CNotifyCore: NSOM: User", System.Diagnostics.EventLogEntryType.Information);
                    string lv_UPath = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                    lv_StateKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Windisk\\Client\\ACU\\" + lv_UPath);
                    if (lv_StateKey != null)
                    {
                        lv_OV = lv_StateKey.GetValue("ACU");
                        if (lv_OV != null)
                        {
                            UInt32 lv_LocalValue = Convert.ToUInt32(lv_OV);
                            NotifyCore.autoCleanMode = (AutoCleanMode)lv_LocalValue;
                        }
                    }
                    // The shared [All Users] key is consulted only when the per-user key gave no
                    // mode.
                    if (NotifyCore.autoCleanMode == AutoCleanMode.ACM_None)
                    {
                        EventLogger.WriteEventLogEntry("CNotifyCore: NSOM: User nothing, so testing for ALL USERS", System.Diagnostics.EventLogEntryType.Information);
                        lv_StateKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Windisk\\Client\\ACU\\[All Users]");
                        if (lv_StateKey != null)
                        {
                            lv_OV = lv_StateKey.GetValue("ACU");
                            if (lv_OV != null)
                            {
                                UInt32 lv_LocalValue = Convert.ToUInt32(lv_OV);
                                NotifyCore.autoCleanMode = (AutoCleanMode)lv_LocalValue;
                            }
                        }
                    }
                    break;
                default:
                    EventLogger.WriteEventLogEntry("CNotifyCore - Normal launch, no scripting", System.Diagnostics.EventLogEntryType.Information);
                    break;
            }
            // A run whose script mode value is above zero but found no auto-clean mode returns
            // WD_E_OP, which makes Run exit.
            if ((NotifyCore.scriptMode > 0) && (NotifyCore.autoCleanMode == AutoCleanMode.ACM_None))
            {
                lv_RetVal = WelbeTix.WD_E_OP;
            }
        }
        catch (Exception lv_Ex)
        {
            lv_RetVal = WelbeTix.WD_E_OP;
            EventLogger.WriteEventLogEntry("_SUSIFCARGS_ exception: " + lv_Ex.Message, System.Diagnostics.EventLogEntryType.Error);
        }
        return lv_RetVal;
    }

    /// <summary>
    /// Order matters here. The handler is registered first, and each form's window is created
    /// before the message loop starts, so notifications can post to the forms with BeginInvoke. The
    /// finally block releases the instance guard and closes the overlay even when this method
    /// throws.
    /// </summary>
    private static void _StartWinformsApp()
    {
        try
        {
            SystemPower.ConfigureSpecialProcess();

            // Notifications that arrive before the forms exist find them null and skip the
            // refresh, because every form use is null-checked.
            WDRemoting.UserAppEndpoint.AddHandler(new CCommandNotify.dPassMe(NotifyCore._PassMeNotificationFromParent));

            NotifyCore.progressForm = new ProgressForm();
            // Reading Handle forces creation of the native window, which BeginInvoke needs before
            // it can post calls to the form.
            IntPtr lv_Dummy = NotifyCore.progressForm.Handle;

            // Runs after progressForm exists, because the scripted path calls ShowForScriptedRun
            // on it.
            _InitializeNotifyPanel();

            NotifyCore.mainForm = new MainForm();
            lv_Dummy = NotifyCore.mainForm.Handle;

            // Returns when mainForm closes, for example after a shutdown command posts Close to
            // it.
            Application.Run(NotifyCore.mainForm);

            // Unregistered after the loop so that no further notifications are handled once the
            // forms are closed.
            WDRemoting.UserAppEndpoint.RemoveHandler(new CCommandNotify.dPassMe(NotifyCore._PassMeNotificationFromParent));

            // Restores what Run lifted only when a scripted auto-clean mode was found.
            if (NotifyCore.autoCleanMode > AutoCleanMode.ACM_None)
            {
                EventLogger.WriteEventLogEntry("CNotifyCore restoring script timeout", System.Diagnostics.EventLogEntryType.Information);
                TimeoutHelper.RestoreScriptWait();
            }

            _CloseNotifyPanel();


            AppEnvironment.ReleaseRegistryManager();
            FileLogger.StopLogging();
        }
        catch (Exception lv_Ex)
        {
            EventLogger.WriteEventLogEntry("CNotifyCore _StartWinformsApp exception: " + lv_Ex.Message, System.Diagnostics.EventLogEntryType.Error);
        }
        finally
        {
            NotifyCore.instanceChecker.Release();
            _CloseNotifyPanel();
        }

    }

    /// <summary>
    /// On a normal launch this does nothing; in either script mode it shows the overlay and then
    /// shows the progress form over it.
    /// </summary>
    private static void _InitializeNotifyPanel()
    {
        try
        {
            switch (NotifyCore.scriptMode)
            {
                case NotifyScriptOperationMode.NOSM_ACS:
                case NotifyScriptOperationMode.NOSM_ACU:
                    _CreateNotifyOverlay();
                    NotifyCore.progressForm.ShowForScriptedRun(NotifyCore.backgroundForm);
                    break;
            }
        }
        catch (Exception lv_Ex)
        {
            FileLogger.LogException(lv_Ex);
        }
    }

    /// <summary>
    /// Builds a full backdrop window. Only ACU tries to use the user's wallpaper; ACS, or a failed
    /// wallpaper load, keeps the solid colour set first. Errors are logged and leave backgroundForm
    /// possibly created but not shown.
    /// </summary>
    private static void _CreateNotifyOverlay()
    {
        try
        {
            NotifyCore.backgroundForm = new BackgroundForm();
            NotifyCore.backgroundForm.BackColor = System.Drawing.Color.FromArgb(58, 110, 165);
            System.Drawing.Image lv_Image;

            switch (NotifyCore.scriptMode)
            {
                case NotifyScriptOperationMode.NOSM_ACU:
                    if (_GetDesktopWallPaper(out lv_Image) == WelbeTix.WD_S_OP)
                    {
                        NotifyCore.backgroundForm.BackgroundImage = lv_Image;
                    }
                    break;
            }


            NotifyCore.backgroundForm.Show();
            EVVELOR.CUIUtils.MoveToForeground(NotifyCore.backgroundForm);

        }
        catch (Exception lv_Ex)
        {
            FileLogger.LogException(lv_Ex);
        }
    }

    /// <summary>
    /// Reads the current user's wallpaper path. It returns WD_S_OP only when the path was read, is
    /// non-empty, the file exists and the image loads; on every other outcome A_0 stays null and
    /// WD_E_OP is returned.
    /// </summary>
    private static WelbeTix _GetDesktopWallPaper(out System.Drawing.Image A_0)
    {
        A_0 = null;
        WelbeTix lv_RetVal = WelbeTix.WD_E_OP;
        try
        {
            string lv_Wallp = null;
            WelbeTix lv_WDR;
            lv_WDR = AppEnvironment.RegistryManager.ReadStringValue(Microsoft.Win32.Registry.CurrentUser,
                    /*SUBKEY*/     "Control Panel\\Desktop",
                    /*NAME*/       "Wallpaper",
                    /*RETURN*/ ref lv_Wallp);


            if (lv_WDR != WelbeTix.WD_S_OP)
            {
                FileLogger.LogFormatted(WDLogLevel.GUI, "Failed to read wallpaper file string");
            }
            else if (String.IsNullOrEmpty(lv_Wallp))
            {
                FileLogger.LogFormatted(WDLogLevel.GUI, "Empty wallpaper file string");
            }
            else if (EventLogger.FileExists(lv_Wallp) != WelbeTix.WD_S_OP)
            {
                FileLogger.LogFormatted(WDLogLevel.GUI, "Wallpaper file does not exist: " + lv_Wallp);
            }
            else
            {
                A_0 = System.Drawing.Image.FromFile(lv_Wallp);
                lv_RetVal = WelbeTix.WD_S_OP;
            }
        }
        catch (Exception lv_Ex)
        {
            FileLogger.LogException(lv_Ex);
            lv_RetVal = WelbeTix.WD_E_OP;
        }

        return lv_RetVal;
    }

    /// <summary>
    /// Safe to call on a normal launch, where backgroundForm is null; close errors are logged
    /// rather than thrown.
    /// </summary>
    private static void _CloseNotifyPanel()
    {
        try
        {
            if (NotifyCore.backgroundForm != null)
            {
                NotifyCore.backgroundForm.Close();
            }
        }
        catch (Exception lv_Ex)
        {
            FileLogger.LogException(lv_Ex);
        }

    }

    /// <summary>
    /// Stamps the command with this process's IPC port, when one exists, so the service can reach
    /// back; a null port name leaves the field as it was.
    /// </summary>
    public static WelbeTix SendCommand(ref CCommand A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        try
        {
            if (WDRemoting.UserAppEndpoint.PortName != null)
            {
                A_0.portName_UserAppIPC = WDRemoting.UserAppEndpoint.PortName;
            }

            lv_RetVal = _Command(ref A_0);
        }
        catch (Exception lv_Ex)
        {
            lv_RetVal = WelbeTix.WD_E_OP;
            FileLogger.LogException(lv_Ex);
        }
        return lv_RetVal;
    }

    /// <summary>
    /// Tags the command with the current session, sends it, and replaces the caller's command with
    /// the returned one through the ref parameter. Only a successful reply has its notification
    /// imported, so the UI sees the same state update as a pushed notification.
    /// </summary>
    private static WelbeTix _Command(ref CCommand A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        try
        {
            A_0.sessionID = EventLogger.GetCurrentSessionId();

            EVVELOR.CVisualCommandMgr lv_Comm = new EVVELOR.CVisualCommandMgr(10, false, null);

            CClientExport ldAppAlt = new CClientExport();
            ldAppAlt.tcpDataOrNull = null;
            lv_Comm.Command(A_0, ldAppAlt);
            lv_RetVal = lv_Comm.result_eargs.command_wd_retval;
            A_0 = lv_Comm.result_eargs.command;

            if (lv_RetVal == WelbeTix.WD_S_OP)
            {
                _ImportCommandNotify(A_0.commandNotify);
            }

        }
        catch (Exception lv_Ex)
        {
            lv_RetVal = WelbeTix.WD_E_OP;
            FileLogger.LogException(lv_Ex);
        }
        return lv_RetVal;
    }

    /// <summary>
    /// Delegate target registered with UserAppEndpoint; pushed notifications take the same path as
    /// command replies.
    /// </summary>
    private static WelbeTix _PassMeNotificationFromParent(CCommandNotify A_0)
    {
        return _ImportCommandNotify(A_0);
    }

    /// <summary>
    /// Returns WD_S_OP without doing anything once shutdown is requested or when A_0 is null. A
    /// missing optionsMiniSet throws, is logged, and returns WD_E_OP. Shutdown and execute-script
    /// commands skip the status update but still reach _CommandName. Every other type may replace
    /// pendingNotify and refresh the forms, all under lockObject.
    /// </summary>
    private static WelbeTix _ImportCommandNotify(CCommandNotify A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        try
        {
            if (NotifyCore.shutdownRequested == false)
            {
                using (LockScope cw_lock = LockScope.Acquire(NotifyCore.lockObject))
                {
                    if (A_0 != null)
                    {
                        if (A_0.optionsMiniSet == null)
                        {
                            throw new WDException("_ImportCommandNotify null optionsMiniSet");
                        }

                        switch (A_0.commandType)
                        {
                            case CCommandNotify.CommandType.WD_CMD_CLIENT_SHUTDOWN:
                                break;
                            case CCommandNotify.CommandType.WD_CMD_EXECUTE_SCRIPT:
                                break;
                            default:
                                // Takes the same lock object again for the status update.
                                using (LockScope cw_lock_new = LockScope.Acquire(NotifyCore.lockObject))
                                {
                                    if (NotifyCore.pendingNotify != null)
                                    {
                                        // Needs a previous notification because the disk-space
                                        // logic compares the old and new status.
                                        _UpdateLowDiskSpaceChecks(A_0);
                                    }

                                    // Set when a cleaning status arrives while the stored status
                                    // is not completed; that notification then leaves the stored
                                    // state alone. With stored INITIALIZATION and new CLEANING the
                                    // update is skipped, and with stored COMPLETED and new
                                    // CLEANING it is accepted.
                                    bool lv_IsPostANDgtELSE = false;
                                    if (A_0.cx.StatusInfo.clientStatus == ClientStatus.STATUS_CLEANING)
                                    {
                                        if (NotifyCore.pendingNotify != null)
                                        {
                                            if (NotifyCore.pendingNotify.cx.StatusInfo.clientStatus != ClientStatus.STATUS_COMPLETED)
                                            {
                                                lv_IsPostANDgtELSE = true;
                                            }
                                        }
                                    }


                                    if (lv_IsPostANDgtELSE == false)
                                    {
                                        NotifyCore.currentOptions = A_0.optionsMiniSet;
                                        NotifyCore.pendingNotify = A_0;

                                        // Picks the message text when there is one, an empty
                                        // string during initialization, and otherwise the status
                                        // enum's name, e.g. "STATUS_CLEANING".
                                        if (!String.IsNullOrEmpty(A_0.cx.StatusInfo.statusMsg))
                                        {
                                            NotifyCore.statusText = A_0.cx.StatusInfo.statusMsg;
                                        }
                                        else if (A_0.cx.StatusInfo.clientStatus == ClientStatus.STATUS_INITIALIZATION)
                                        {
                                            NotifyCore.statusText = string.Empty;
                                        }
                                        else
                                        {
                                            NotifyCore.statusText = A_0.cx.StatusInfo.clientStatus.ToString();
                                        }
                                        NotifyCore.lastStatusText = NotifyCore.statusText;

                                        _UpdateClientStatusFlicker(ref A_0);

                                        // A_0 is now pendingNotify, so clearing the field also
                                        // clears it on the stored notification; the form flag is
                                        // set directly rather than through BeginInvoke.
                                        if (A_0.cx.StatusInfo.clipBoardCleanDueForAccountName == EventLogger.GetCurrentAccountName())
                                        {
                                            if (NotifyCore.mainForm != null)
                                            {
                                                try
                                                {
                                                    //clear this so we don't keep acting on it, until it's set again on the next status update
                                                    A_0.cx.StatusInfo.clipBoardCleanDueForAccountName = null;
                                                    NotifyCore.mainForm.ClipboardClearPending = true;
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }

                                        // Each form refresh swallows its own exception, so a
                                        // failure in one form does not stop the other refresh or
                                        // the dispatch below.
                                        if (NotifyCore.progressForm != null)
                                        {
                                            try
                                            {
                                                NotifyCore.progressForm.RefreshUi();
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        if (NotifyCore.mainForm != null)
                                        {
                                            try
                                            {
                                                NotifyCore.mainForm.RefreshUi();
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                break;
                        }

                        // Runs for every non-null notification, including one whose status update
                        // was skipped above.
                        lv_RetVal = _CommandName(ref A_0); //handles this one command itself
                    }

                } //using cw_lock
            }
        }
        catch (Exception lv_Ex)
        {
            lv_RetVal = WelbeTix.WD_E_OP;
            FileLogger.LogException(lv_Ex);
        }
        return lv_RetVal;
    }

    /// <summary>
    /// Sets the Explorer low-disk-space policy on an INITIALIZATION to COMPLETED transition, and
    /// reverts it on a COMPLETED or CLEANING to INITIALIZATION transition. The DISK_SPACE marker in
    /// the settings store records that this code set the policy, so only a value written here is
    /// turned back to 0.
    /// </summary>
    private static void _UpdateLowDiskSpaceChecks(CCommandNotify A_0)
    {
        if (A_0.cx.StatusInfo.clientStatus == ClientStatus.STATUS_COMPLETED)
        {
            if (NotifyCore.pendingNotify.cx.StatusInfo.clientStatus == ClientStatus.STATUS_INITIALIZATION)
            {
                bool lv_LowDiskSpaceChecksDisabled = false;
                uint lv_LDSC = 0;
                WelbeTix lv_WDR;
                lv_WDR = AppEnvironment.RegistryManager.ReadRegistryKeyValue(Microsoft.Win32.Registry.CurrentUser,
                        /* SUBKEY */     ExplorerPoliciesKey,
                        /* NAME   */     NoLowDiskSpaceChecksValue,
                        /*OUT PARAM*/ ref lv_LDSC);
                // A failed read counts as checks still enabled, so the policy and marker get
                // written.
                if (lv_WDR == WelbeTix.WD_S_OP)
                {
                    // If the policy is already 1, no marker is written, so the revert below never
                    // clears a value this code did not set.
                    if (lv_LDSC == 1)
                    {
                        lv_LowDiskSpaceChecksDisabled = true;
                    }
                }
                if (lv_LowDiskSpaceChecksDisabled == false)
                {
                    // The marker is written before the policy value; the revert path relies on it.
                    AppEnvironment.SettingsStore.SetRegistryValue("DISK_SPACE", "1");
                    AppEnvironment.RegistryManager.WriteRegistryKeyValueDword(Microsoft.Win32.Registry.CurrentUser,
                            /* SUBKEY */     ExplorerPoliciesKey,
                            /* NAME   */     NoLowDiskSpaceChecksValue,
                            /* DWORD  */     1u);
                }
            }
        }


        if (A_0.cx.StatusInfo.clientStatus == ClientStatus.STATUS_INITIALIZATION)
        {
            if ((NotifyCore.pendingNotify.cx.StatusInfo.clientStatus == ClientStatus.STATUS_COMPLETED) || (NotifyCore.pendingNotify.cx.StatusInfo.clientStatus == ClientStatus.STATUS_CLEANING))
            {
                // Without the marker nothing is reverted.
                if (AppEnvironment.SettingsStore.ValidateRegistryValue("DISK_SPACE", "1") == WelbeTix.WD_S_OP)
                {
                    AppEnvironment.RegistryManager.WriteRegistryKeyValueDword(Microsoft.Win32.Registry.CurrentUser,
                            /* SUBKEY */     ExplorerPoliciesKey,
                            /* NAME   */     NoLowDiskSpaceChecksValue,
                            /* DWORD  */     0u);

                    AppEnvironment.SettingsStore.RemoveRegistryValue("DISK_SPACE");
                }
            }
        }
    }

    /// <summary>
    /// Counts consecutive seeking notifications. On the sixteenth (counter 15 becomes 16, which is
    /// above 15) the counter resets to 0 and a balloon is posted when the user has been idle for
    /// under 899,000 ms. For example, an idle time of 30,000 gives 31,000 &lt; 900,000, so the
    /// balloon shows. Any notification without seeking resets the count.
    /// </summary>
    private static void _UpdateClientStatusFlicker(ref CCommandNotify A_0)
    {
        if (A_0.cx.StatusInfo.seeking == true)
        {
            NotifyCore.flickerCounter++;
            if (NotifyCore.flickerCounter > 15)
            {
                NotifyCore.flickerCounter = 0;

                int lv_SystemAidIdleMilliseconds = 900000; //aka: 900 seconds aka: 15 minutes
                int lv_cz_UserIdleTime = 0;

                lv_cz_UserIdleTime = EVVELOR.CUIUtils.UserIdleTime();

                if (lv_cz_UserIdleTime + 1000 < lv_SystemAidIdleMilliseconds)
                {
                    if (NotifyCore.mainForm != null)
                    {
                        try
                        {
                            string[] lv_Parms = new string[2];
                            lv_Parms[0] = "This Corporate Jalmerix Version seeks a Jalmerix LAN Management Server. Contact your System Administrator or adjust your Jalmerix Options";
                            // The string[] binds to BeginInvoke's object[] parameter, so its two
                            // elements become ShowBalloonTip's two string arguments; the second
                            // stays null, so no click URL is passed.
                            NotifyCore.mainForm.BeginInvoke(new StringPairResultCallback(NotifyCore.mainForm.ShowBalloonTip), lv_Parms);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        else
        {
            NotifyCore.flickerCounter = 0;
        }

    }

    /// <summary>
    /// Command types with no case here return WD_S_OP; shutdown, show-progress and balloon commands
    /// also return WD_S_OP whatever happens inside them.
    /// </summary>
    private static WelbeTix _CommandName(ref CCommandNotify A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        switch (A_0.commandType)
        {
            case CCommandNotify.CommandType.WD_CMD_CLIENT_SHUTDOWN:
                _Command_ExecuteShutdown(ref A_0);
                break;
            case CCommandNotify.CommandType.WD_CMD_SHOW_PROGRESS:
                ShowCompletedProgress();
                break;
            case CCommandNotify.CommandType.WD_CMD_MUTEX_ACQUIRE:
                lv_RetVal = _Command_MutexAcquire(ref A_0);
                break;
            case CCommandNotify.CommandType.WD_CMD_MUTEX_RELEASE:
                lv_RetVal = _Command_MutexRelease(ref A_0);
                break;
            case CCommandNotify.CommandType.WD_CMD_POST_NOTIFY_BALLOONTIP:
                // Element 0 is the tip text and element 1 is the click URL, matching
                // ShowBalloonTip's argument order.
                string[] lv_Parms = new string[2];
                lv_Parms[0] = A_0.balloonTipText;
                lv_Parms[1] = A_0.balloonTipClickURL;

                if (NotifyCore.mainForm != null)
                {
                    try
                    {
                        NotifyCore.mainForm.BeginInvoke(new StringPairResultCallback(NotifyCore.mainForm.ShowBalloonTip), lv_Parms);
                    }
                    catch
                    {
                    }
                }
                break;
            case CCommandNotify.CommandType.WD_CMD_NOTIFY_SHCHANGENOTIFY:
                lv_RetVal = _Command_Notify_SHChangeNotify(ref A_0);
                break;
            case CCommandNotify.CommandType.WD_CMD_NOTIFY_SHFLUSH:
                lv_RetVal = _Command_Notify_SHFlush(ref A_0);
                break;
        }
        return lv_RetVal;
    }

    /// <summary>
    /// On Vista-family systems and later, the cleaning notice and both forms are closed. Closing
    /// mainForm ends Application.Run in _StartWinformsApp. Before that family, the user is logged
    /// off only when shutdownInfo asks for DELAYED_THEN_YES, and then the main form is closed
    /// either way. The family test compares the enums' integer values, so it depends on their
    /// declared order.
    /// </summary>
    private static void _Command_ExecuteShutdown(ref CCommandNotify A_0)
    {
        EventLogger.WriteEventLogEntry("Notify _Command_ExecuteShutdown", System.Diagnostics.EventLogEntryType.Information);

        if ((int)AppEnvironment.OsInfo.Family >= (int)OsVersionInfo.WDOSFamily.Vista)
        {
            if (NotifyCore.mainForm != null)
            {
                try
                {
                    NotifyCore.mainForm.BeginInvoke(new MethodInvoker(NotifyCore.mainForm.CloseCleaningNotice));
                }
                catch
                {
                }
            }

            // Set before the forms are closed, so notifications that arrive during the close are
            // ignored.
            NotifyCore.shutdownRequested = true;

            if (NotifyCore.progressForm != null)
            {
                try
                {
                    NotifyCore.progressForm.BeginInvoke(new MethodInvoker(NotifyCore.progressForm.Close));
                }
                catch
                {
                }
            }

            if (NotifyCore.mainForm != null)
            {
                try
                {
                    NotifyCore.mainForm.BeginInvoke(new MethodInvoker(NotifyCore.mainForm.Close));
                }
                catch
                {
                }
            }
        }
        else
        {
            // Pre-Vista path.
            if (AppEnvironment.IsSupportedWindows())
            {
                if (A_0.shutdownInfo != null)
                {
                    EventLogger.WriteEventLogEntry("Notify: Received shutdownInfo: " + A_0.shutdownInfo.ToString(), System.Diagnostics.EventLogEntryType.Information);
                    if (A_0.shutdownInfo.shutdownSetting == ShutdownSetting.DELAYED_THEN_YES)
                    {
                        NotifyCore.shutdownRequested = true;
                        SystemPower.LogOff();
                    }
                }
            }
            // An empty string is logged when no shutdownInfo was sent.
            string lv_Setting = (A_0.shutdownInfo != null) ? A_0.shutdownInfo.shutdownSetting.ToString() : string.Empty;
            FileLogger.LogFormatted(WDLogLevel.GUI, "_Command_ExecuteShutdown (XP) Closing Form: " + lv_Setting);

            NotifyCore.shutdownRequested = true;

            if (NotifyCore.mainForm != null)
            {
                try
                {
                    NotifyCore.mainForm.BeginInvoke(new MethodInvoker(NotifyCore.mainForm.Close));
                }
                catch
                {
                }
            }

        }



    }

    /// <summary>
    /// Acquires the named mutex given in the command; an exception is logged and returned as
    /// WD_E_OP.
    /// </summary>
    private static WelbeTix _Command_MutexAcquire(ref CCommandNotify A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        try
        {
            lv_RetVal = NamedMutex.AcquireMutex(A_0.mutexName);
        }
        catch (Exception lv_Ex)
        {
            lv_RetVal = WelbeTix.WD_E_OP;
            FileLogger.LogException(lv_Ex);
        }
        return lv_RetVal;
    }

    /// <summary>
    /// Releases the named mutex given in the command, with the same error handling as the acquire.
    /// </summary>
    private static WelbeTix _Command_MutexRelease(ref CCommandNotify A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        try
        {
            lv_RetVal = NamedMutex.ReleaseMutex(A_0.mutexName);
        }
        catch (Exception lv_Ex)
        {
            lv_RetVal = WelbeTix.WD_E_OP;
            FileLogger.LogException(lv_Ex);
        }
        return lv_RetVal;
    }

    /// <summary>
    /// Sends an association-changed shell notification; it takes no path from the command.
    /// </summary>
    private static WelbeTix _Command_Notify_SHChangeNotify(ref CCommandNotify A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        try
        {
            ShellNotifier.NotifyAssocChanged();
        }
        catch (Exception lv_Ex)
        {
            lv_RetVal = WelbeTix.WD_E_OP;
            FileLogger.LogException(lv_Ex);
        }
        return lv_RetVal;
    }

    /// <summary>
    /// Sends a path-changed shell notification for the command's SHChangeNotify_Path.
    /// </summary>
    private static WelbeTix _Command_Notify_SHFlush(ref CCommandNotify A_0)
    {
        WelbeTix lv_RetVal = WelbeTix.WD_S_OP;
        try
        {
            ShellNotifier.NotifyPathChanged(A_0.SHChangeNotify_Path);
        }
        catch (Exception lv_Ex)
        {
            lv_RetVal = WelbeTix.WD_E_OP;
            FileLogger.LogException(lv_Ex);
        }
        return lv_RetVal;
    }

    /// <summary>
    /// Works only on a normal launch, and only when the stored notification reports COMPLETED. The
    /// status is read under lockObject, and the form is shown outside the lock through BeginInvoke.
    /// With no progress form, an error box is shown instead.
    /// </summary>
    public static void ShowCompletedProgress()
    {
        if (NotifyCore.scriptMode == NotifyScriptOperationMode.NOSM_NONE)
        {
            bool lv_IsPostANDgtELSE = false;

            if (NotifyCore.pendingNotify != null)
            {
                using (LockScope cw_lock = LockScope.Acquire(NotifyCore.lockObject))
                {
                    if (NotifyCore.pendingNotify.cx.StatusInfo.clientStatus == ClientStatus.STATUS_COMPLETED)
                    {
                        lv_IsPostANDgtELSE = true;
                    }
                }
            }
            if (lv_IsPostANDgtELSE == true)
            {
                if (NotifyCore.progressForm != null)
                {
                    try
                    {
                        NotifyCore.progressForm.BeginInvoke(new MethodInvoker(NotifyCore.progressForm.ShowToForeground));
                    }
                    catch
                    {
                    }
                }
                else
                {
                    EVVELOR.CMbx.MbxErr("No progress form was available to process this command");
                }
            }
        }
    }

    /// <summary>
    /// Posts without checking the script mode or status; it does nothing when progressForm is null.
    /// </summary>
    public static void ShowCleaningInProgress()
    {
        if (NotifyCore.progressForm != null)
        {
            try
            {
                NotifyCore.progressForm.BeginInvoke(new MethodInvoker(NotifyCore.progressForm.ShowCleaningInProgress));
            }
            catch
            {
            }
        }
    }



}
