/*
 * Runs the client service core as one static class with shared, process-wide state. Initialize
 * sets up logging, the locks, the locked-file store and client status on the calling thread. A
 * background thread then builds licensing, options, remoting, the scheduler, shell extensions and
 * a first cleaning job in a fixed order while holding InitLock. Licence activation, key
 * registration and options application update the shared ClientStatusInfo under StatusLock and
 * write install type, key codes and autoclean flags to the registry. Logon, logoff and
 * network-change handlers log and may stop cleaning or rescan for a server. Deinitialize, guarded
 * by InitLock and DeinitLock, runs its shutdown steps at most once.
 */
using System;
using WDBase;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Threading;
using System.IO;
using System.Security.AccessControl;
using Microsoft.Win32;
using WDRemoting;


/// <summary>
/// Every member is static, so these fields are filled during Initialize and its background thread
/// and are then read from service, event-handler and remoting threads alike.
/// </summary>
public class ClientCore
{
    #region locks
    /// <summary>
    /// Guards ClientStatusInfo, including ClientIdentity, and ShutdownInfo. InstanceStopper,
    /// CheckLicenseStatus and the ACS/ACU setters deep-copy ClientIdentity while holding this lock
    /// and then use the copy outside it.
    /// </summary>
    public static WDLockObject StatusLock;
    #endregion

    #region public statics
    // Client Status object, properties can be concurrently modified
    public static CClientStatus ClientStatusInfo;

    // This object has information saved when a shutdown command is run
    public static CShutdownInfo ShutdownInfo;

    // This object has information about the type this clientcore cleaning job expects to do
    public static CleaningType PendingCleaningType;

    public static bool IsCleaningPaused;
    /// <summary>
    /// Set to true by EndIntercepts; nothing in this class sets it back to false.
    /// </summary>
    public static bool NoMoreIntercepts;
    #endregion

    #region protected statics
    // Lock object for methods concerning setting up the ClientCore 
    public static WDLockObject InitLock;

    // Lock object for stopping and deinitializing
    public static WDLockObject DeinitLock;

    // support objects
    public static ShellExtensionManager ShellExtensions;

    /// <summary>
    /// Created in InitializeCommSys; StartNetworking calls CloseSessionForIssuer on it.
    /// </summary>
    public static SessionManager ServerLink;

    /// <summary>
    /// Holds a CommandDispatcher whose ProcessCommand is registered as the remoting command handler
    /// in InitializeCommSys; SendSessionCommand runs commands through its ExecuteAsSystem.
    /// </summary>
    public static CommandDispatcher SessionManager;

    /// <summary>
    /// Stays null until InitializeCommSys runs on the background thread, which is why RegisterKey,
    /// ActivateLicenseDetailed and OnNetworkConnectionChanged test it for null before use.
    /// </summary>
    public static ClientConnectionManager ClientService;

    // This is the options cache local to the ClientCore
    public static COptions_Client AccountSidResolver;

    /// <summary>
    /// Backed by LockedFiles.dat in the application folder; entries are added through
    /// StoreLockedFile and written out by Deinitialize.
    /// </summary>
    public static HashStore LockedFiles;

    /// <summary>
    /// Its StartDownload is the run handler the Scheduler invokes at the interval chosen by
    /// ApplySchedulerOptions.
    /// </summary>
    public static ClientUpdater Commands;

    /// <summary>
    /// Registry-backed store under HKLM Software\Classes\Workstation.NT4.WORKGROUP, created in
    /// InitializeRegKeys; it holds the registration tick entries and the WindowStation limit used
    /// by the licence checks.
    /// </summary>
    public static RegistryHashStore RegistryData;

    /// <summary>
    /// Created at the end of InitializeAndStartClean, after the first cleaning job has been
    /// started.
    /// </summary>
    public static CleaningScheduler CleaningMonitorInstance;

    // timer schedule thread used for general purpose
    public static RunScheduler Scheduler;

    public static CLastCleanedResults LastCleanedResults;

    // handles all cleaning
    public static CleaningManager CleaningController;

    public static string PendingMessage;

    /// <summary>
    /// Replaced by PrepareBackupData and SendDelayedBackup with a freshly built CBackupData each
    /// time.
    /// </summary>
    public static CBackupData BackupData;

    /// <summary>
    /// Set from Initialize. When true, kickedOffProcesses launches WNotify.exe; when false,
    /// logEntry_Exception and CheckAdminRights write their messages to the console.
    /// </summary>
    private static bool consoleMode;

    /// <summary>
    /// The appName passed to Initialize; a non-empty value makes InitializeRegKeys treat the
    /// process as a named instance.
    /// </summary>
    public static String StartupContext;

    /// <summary>
    /// Set by the first Deinitialize call so that any later call returns without repeating the
    /// shutdown steps.
    /// </summary>
    private static bool wasClientCoreShutDown;

    #endregion statics

    #region Initialization and Deinitialization routines
    /// <summary>
    /// Logs at LOG_INFORM; used to trace each start-up stage.
    /// </summary>
    private static void logentry_i(string logtxt)
    {
        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, logtxt);
    }

    /// <summary>
    /// Writes to the Windows event log rather than the file log, joining the label, the exception
    /// message, ToString and the stack trace into one entry.
    /// </summary>
    private static void logEntry_Exception(Exception e, string signalthis)
    {
        string errorMessage = "Windisk: " + signalthis + " - ClientCore, Initialize exception:\r\n" +
            e.Message + " - " + e.ToString() + " - " + e.StackTrace;
        EventLogger.WriteEventLogEntry(errorMessage, EventLogEntryType.Error);
        // Console output happens only when consoleMode is false.
        if (!consoleMode) Console.Write(errorMessage);
    }

    // startup worker routine
    public static void Initialize(bool inConsoleMode, string appName)
    {
        try
        {
            // Only the steps up to InitializeClientStatus run on the caller's thread; the rest is
            // handed to do_limitedInitialization, so Initialize returns before licensing, options,
            // remoting and cleaning are ready. An exception here skips every remaining step,
            // including the thread start, and is reported through logEntry_Exception.
            PendingCleaningType = CleaningType.NONE;
            consoleMode = inConsoleMode;
            StartupContext = appName;
            // CCreateLoggingDirectories builds a relative Windisk\Logs path, which resolves
            // against the working directory set here.
            EventLogger.SetCurrentDirectoryToInstallFolder();

            CCreateLoggingDirectories();

            // File logging starts before the remaining steps, each of which logs its progress
            // through FileLogger.
            FileLogger.StartLoggingInPath(WDApps.Client.ToString(), StartupContext, false);
            AppEnvironment.InitializeEnvironment(WDApps.Client, StartupContext, consoleMode, false);

            // The three locks are created before the background thread starts, because
            // do_limitedInitialization, SignalStopCleaning and Deinitialize acquire them.
            StatusLock = new WDLockObject();
            InitLock = new WDLockObject();
            DeinitLock = new WDLockObject();
            string LockedFilesPath = EventLogger.CombinePath(AppEnvironment.AppFolder, "LockedFiles.dat");
            LockedFiles = new HashStore(LockedFilesPath);

            // CheckAdminRights catches and logs its own exception, so missing elevation does not
            // stop Initialize from continuing.
            CheckAdminRights();
            
            // ClientStatusInfo must exist before the background thread starts, since
            // InitializeRegKeys and InitializeMemberObjects read its ClientIdentity.
            InitializeClientStatus();
            
            Thread threadLimitedInitialize = new Thread(do_limitedInitialization);
            threadLimitedInitialize.Name = "INITIALIZE_BG_THREAD";
            // As a background thread it does not keep the process alive once the foreground
            // threads have ended.
            threadLimitedInitialize.IsBackground = true;
            threadLimitedInitialize.Start();

            // Give the LimitedInitialization thread some time
            Thread.Sleep(100);

            // Logged after the short head start given to the background thread; the background
            // stages report their own completion.
            logentry_i("ClientCore Initialize complete (Main Thread)");
        }
    catch (Exception e)
        {
            logEntry_Exception(e, "Initialize Main Thread");
        }
    }

    /// <summary>
    /// Body of the thread started by Initialize; every stage catches and logs its own exceptions,
    /// so a failed stage does not stop the later ones.
    /// </summary>
    private static void do_limitedInitialization()
    {
        // Holding InitLock for the whole sequence makes Deinitialize, which also takes InitLock,
        // wait until start-up has finished. The order matters: the licence (InitializeRegKeys)
        // must exist before options read ClientStatusInfo.ClientIdentity, and options before the comm system
        // calls ApplySchedulerOptions.
        using (LockScope.Acquire(InitLock))
        {
            InitializeComputerSettings();
            
            InitializeRegKeys();
            
            InitializeMemberObjects();
            
            InitializeCommSys();
            
            InitializeStatusReady();

            FileLogger.LogCurrentLevel();
            
            // Script installation, notify-app launch and shell extensions run only after status is
            // Ready, and the first cleaning job comes last, once CleaningController and the
            // options exist.
            InstallScripts();
            
            // With a null name, kickedOffProcesses passes false and no name to the launcher, and
            // it launches only in console mode.
            SpawnNotifyApps(null);
            
            StartShellExts();

            InitializeAndStartClean();
            
            logentry_i("ClientCore Initialize Complete Thread 2");
        }
    }

    // system setup
    private static void CCreateLoggingDirectories()
    {
        // Creates a Windisk folder under the common application data folder and a Windisk\Logs
        // folder; failures are logged and start-up continues.
        try
        {
            String shareData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            String wdath = EventLogger.CombinePath(shareData, "Windisk");
            // A directory is created only when DirectoryExists does not return ERROR_SUCCESS.
            bool exists = (EventLogger.DirectoryExists(wdath) == WelbeTix.ERROR_SUCCESS);
            if (!exists)
                System.IO.Directory.CreateDirectory(wdath);

            // EventLogger.CreateDirectory is then called on the same folder whether or not it
            // already existed.
            EventLogger.CreateDirectory(wdath);

            // This path is relative, so it resolves against the working directory that Initialize
            // set.
            String logspth = EventLogger.CombinePath("Windisk", "Logs");
            exists = (EventLogger.DirectoryExists(logspth) == WelbeTix.ERROR_SUCCESS);
            if (!exists)
                System.IO.Directory.CreateDirectory(logspth);
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
    }

    private static void CheckAdminRights()
    {
        try
        {
            logentry_i("Initialize: Checking Administrator Rights");
            // Elevation counts as present only when GetElevation returns ERROR_SUCCESS; the
            // exception thrown otherwise is caught just below and logged, so the caller carries
            // on.
            bool b = (ElevationChecker.GetElevation() == WelbeTix.ERROR_SUCCESS);
            if (!b)
            {
                if (!consoleMode)
                    Console.WriteLine("Administrator rights required, exiting");
                throw new Exception("Admin rights required");
            }
        }
        catch (Exception ev)
        {
            FileLogger.LogException(ev);
        }
    }

    private static void InitializeClientStatus()
    {
        try
        {
            logentry_i("Initialize: ClientStatus");
            using (LockScope.Acquire(StatusLock))
            {
                ClientStatusInfo = new CClientStatus();
                // Unless the stored install type is OPTIONS_MANAGED, lf0.nw91 is set to true on
                // the new status. This includes the case where no value is stored, which
                // ReadInstallType reports as NOT_SELECTED.
                bool bAllow = (ReadInstallType() == INSTALLTYPE.OPTIONS_MANAGED);
                if (!bAllow)
                    ClientStatusInfo.ClientIdentity.lf0.nw91 = true;

                ClientStatusInfo.clientIs_x64 = ArchitectureHelper.GetPlatform();
                ClientStatusInfo.PopulateInitialFieldsFromThisClientMachine(CVersionData.GetMinimumServerVersion(), CVersionData.GetMinimumServerVersion());

                // clientGuidStr comes from ActiveSettingsName. wmsGuidStr is read back from the
                // settings store, and RegisterKey and StartNetworking later clear it.
                ClientStatusInfo.clientGuidStr = AppEnvironment.ActiveSettingsName;
                AppEnvironment.ClientSettingsStore.GetRegistryValue("wmsGuidStr", out ClientStatusInfo.wmsGuidStr);
            }
        }
        catch (Exception ev)
        {
            FileLogger.LogException(ev);
        }
    }

    private static void InitializeComputerSettings()
    {
        try
        {
            // A failed ODBC install is logged and does not stop the remaining stages; Deinitialize
            // calls UninstallDrivers on the same installer.
            OdbcInstaller.StartInstall();
        }
        catch (Exception ev)
        {
            FileLogger.LogException(ev);
        }
    }

    private static void InitializeRegKeys()
    {
        try
        {
            logentry_i("Initialize: Registry hashes");
            // Promoting INSTALLTYPE_TEMP first lets every later ReadInstallType in this method see
            // the promoted value.
            MoveTempInstallType();

            RegistryData = new RegistryHashStore(Registry.LocalMachine, @"Software\Classes\" + @"Workstation.NT4.WORKGROUP", true);

            // A stored key that RegisterKey accepts sets the state to Registered, which skips the
            // authorization-file branch below. A key it rejects leaves the state that
            // InitializeClientStatus set.
            string storedKeyCode = GetStoredKey();
            if (!string.IsNullOrEmpty(storedKeyCode))
                RegisterKey(storedKeyCode);

            using (LockScope.Acquire(StatusLock))
            {
                if (ClientStatusInfo.ClientIdentity.activationState != OperationCode.Registered)
                {
                    // Read Previously Saved Auth File if any
                    String AuthFileSignalName = EventLogger.CombinePath(AppEnvironment.AppFolder, "WindiskLicenseAuthorization.xml");

                    if (!string.IsNullOrEmpty(StartupContext))
                          AppEnvironment.IsNamedInstance = true;

                    // When StartupContext is non-empty, AppEnvironment.IsNamedInstance is set just above, so this
                    // branch always runs for a named startup. Any saved authorization file is then
                    // ignored and a limited evaluation is installed instead.
                    if (AppEnvironment.IsNamedInstance)
                    {
                        ClientStatusInfo.ClientIdentity = new LicenseInfo(OperationCode.LimitedEvaluation, "options browser 90", new LicenseKeyData(), 0, 0);
                        FirewallConfigurator.ConfigureFirewall(false, true);
                    }
                    else
                    {
                        clap01 authorizationOrNull;
                        // When LicenseService.a returns ERROR_SUCCESS, authorizationOrNull is
                        // activated without saving the file again and without applying options,
                        // which InitializeMemberObjects has not loaded yet at this point.
                        if (LicenseService.a(AuthFileSignalName, out authorizationOrNull) == WelbeTix.ERROR_SUCCESS)
                        {
                            ActivateLicense(authorizationOrNull, false, false);
                        }
                        else // treat as evaluation if no saved authorization file valid.
                        {
                            // With no valid saved file the current status is kept, and
                            // ConfigureFirewall(false, true) is called unless the install type is
                            // OPTIONS_MANAGED.
                            if (ReadInstallType() != INSTALLTYPE.OPTIONS_MANAGED)
                                FirewallConfigurator.ConfigureFirewall(false, true);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
        }
    }

    private static void InitializeMemberObjects()
    {
        try
        {
            logentry_i("Initialize: Options");
            // CleaningController is created here, before InitializeAndStartClean enqueues the
            // first job on it.
            CleaningController = new CleaningManager();
            // The options cache receives the licence chosen in InitializeRegKeys before LoadLive
            // reads the live options; ApplySchedulerOptions later reloads through the same object.
            AccountSidResolver = new COptions_Client(false, AppEnvironment.OptionsFolder, null);
            AccountSidResolver.SetLicenseInfo(ClientStatusInfo.ClientIdentity);
            AccountSidResolver.LoadLive();
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
    }

    private static void InitializeCommSys()
    {
        try
        {
            logentry_i("Initialize: Communications and servers");
            ServerLink = new SessionManager();
            SessionManager = new CommandDispatcher();
            // Remote commands arriving at ClientEndpoint are passed to the dispatcher's
            // ProcessCommand, so the dispatcher has to exist before this registration.
            WDRemoting.ClientEndpoint.SetCommandHandler(new CCommand.dPassMeRef(SessionManager.ProcessCommand));
            
            ClientService = new ClientConnectionManager();
            Commands = new ClientUpdater();

            // The scheduler records its last run under ClientUpdateLastRanValueName, and its
            // single run handler starts a download through ClientUpdater.
            Scheduler = new RunScheduler(Constants.TimingSettings.ClientUpdateLastRanValueName);
            Scheduler.AddRunHandler(new ResultCallback(Commands.StartDownload));
            
            // ApplySchedulerOptions needs ClientService and Scheduler set above, since it
            // reconciles the TCP server and sets the interval. Its return value is ignored here;
            // failures are logged inside it.
            ApplySchedulerOptions();
            ClientService.ResetLocalRemoting();
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
        }
    }

    private static void InitializeStatusReady()
    {
        try
        {
            logentry_i("Initialize: Status Ready");
            using (LockScope.Acquire(StatusLock))
            {
                // Ready with a null message is set under StatusLock, and UpdateConnection then
                // runs outside the lock.
                ClientStatusInfo.clientStatus = ClientStatus.Ready;
                ClientStatusInfo.statusMsg = null;
            }
            ClientService.UpdateConnection();
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
    }

    private static void InstallScripts()
    {
        try
        {
            // Acts only on the XP family when IsSupportedWindows is false. A shutdownInProgress
            // DWORD of 1 under HKLM SOFTWARE\Windisk skips script registration once and resets the
            // flag to 0; any other value, or a failed read, registers the scripts.
            if (AppEnvironment.OsInfo.Family == OsVersionInfo.WDOSFamily.XP)
            {
                if (!AppEnvironment.IsSupportedWindows())
                {
                    uint ClientShutdownProper = 0u;
                    WelbeTix r = AppEnvironment.RegistryManager.ReadRegistryKeyValue(Registry.LocalMachine,
               @"SOFTWARE\Windisk", "shutdownInProgress", ref ClientShutdownProper);
                    bool bProceed = false;

                    // bProceed becomes true only for a successful read of exactly 1u, and it means
                    // skip rather than install.
                    if (r == WelbeTix.ERROR_SUCCESS)
                        if (ClientShutdownProper == 1u)
                            bProceed = true;

                    if (bProceed)
                    {
                        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, @"Skipped installing Scripts (XP PRO) because shutdown in progress");
                        AppEnvironment.RegistryManager.WriteRegistryKeyValueDword(Registry.LocalMachine,
                    @"SOFTWARE\Windisk", "shutdownInProgress", 0u);
                    }
                    else
                    {
                        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Installing Scripts (XP PRO)");
                        ScriptRegistration.RegisterScripts();
                    }
                }
            }
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
    }

    private static void SpawnNotifyApps(string displayedUsername)
    {
        logentry_i("Initialize: SpawnNotifyApps");
        kickedOffProcesses(displayedUsername);
    }

    private static void InitializeAndStartClean()
    {
        try
        {
            logentry_i("Initialize: StartCleaning");

            // The first job cleans everything (CleaningType.ALL) with no SID filter and records
            // the client as issuer; the same issuer is then passed to StartCleaning.
            CCleaningJob job = new CCleaningJob();
            job.cleaningType = CleaningType.ALL;
            job.SIDOrNull = null;
            job.cleaningStartIssuer = WDApps.Client;
            CleaningController.EnqueueJob(job);

            CleaningController.StartCleaning(job.cleaningStartIssuer);

            CleaningMonitorInstance = new CleaningScheduler();
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
    }

    private static void StartShellExts()
    {
        try
        {
            logentry_i("Initialize: Starting Shell Extensions");
            ShellExtensions = new ShellExtensionManager();
            // StopShellExtension is called before StartShellExtension on the new manager;
            // Deinitialize calls StopShellExtension again on the same object.
            ShellExtensions.StopShellExtension();
            ShellExtensions.StartShellExtension();
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
        }
    }

    public static void Deinitialize()
    {
        try
        {
            // ClearUserAutoclean runs before any lock is taken and on every call, including a
            // repeated call that returns early below.
            ClearUserAutoclean();

            // Locks are taken in the order InitLock, DeinitLock, then StatusLock;
            // SignalStopCleaning, called inside, also takes DeinitLock before StatusLock.
            using (LockScope.Acquire(InitLock))
            {
                using (LockScope.Acquire(DeinitLock))
                {
                    if (wasClientCoreShutDown)
                        return;

                    // signal our intention first and foremost
                    wasClientCoreShutDown = true;

                    FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "DeInitializing Client core module");                    

                    // Locked-file entries are saved before cleaning is stopped.
                    LockedFiles.Save();

                    // SignalStopCleaning acts only when status is Worker; in any other status it
                    // just logs.
                    SignalStopCleaning();

                    FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Calling emergency stop on all instances");
                    WorkInstance.NotifyDeleted();

                    FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Setting status to Ready due to app closing");
                    // Status is forced to Ready whatever it was, including the Stopping value
                    // SignalStopCleaning may have just set.
                    using (LockScope.Acquire(StatusLock))
                    {
                        ClientStatusInfo.clientStatus = ClientStatus.Ready;
                    }

                    // stop shell thread
                    ShellExtensions.StopShellExtension();

                    // Called with (false, false), unlike the (false, true) calls made during
                    // licensing.
                    FirewallConfigurator.ConfigureFirewall(false, false);

                    FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Stopping RServer TCP");
                    // The TCP server is stopped before ClientService is disposed.
                    ClientService.StopTcpServer();
                    ((IDisposable)ClientService).Dispose();

                    OdbcInstaller.UninstallDrivers();

                    // The registry manager is released and file logging stopped as the last steps,
                    // after everything that still logs through FileLogger.
                    AppEnvironment.ReleaseRegistryManager();
                    FileLogger.StopLogging();
                }
            }
        }
        catch (Exception e)
        {
            // Reports through the Windows event log instead of FileLogger.
            EventLogger.WriteEventLogEntry("CClientCore: Unexpected internal exception. Deinitialize: " + e.Message, EventLogEntryType.Error);
        }
    }
    #endregion

    #region Public Services Available

    public static void SetInstallTypeFromLicenseType(OperationCode lt0)
    {
        // Evaluation and LimitedEvaluation map to SCHED_MANAGED, Registered and Perpetual to
        // OPTIONS_MANAGED, and every other state, Unlicensed included, to NOT_SELECTED.
        switch (lt0)
        {
            case OperationCode.Evaluation:
            case OperationCode.LimitedEvaluation:
                WriteInstallType(INSTALLTYPE.SCHED_MANAGED);
                break;
            case OperationCode.Registered:
            case OperationCode.Perpetual:
                WriteInstallType(INSTALLTYPE.OPTIONS_MANAGED);
                break;
            default:
                WriteInstallType(INSTALLTYPE.NOT_SELECTED);
                break;
        }
    }

    public static void WriteInstallType(INSTALLTYPE iT)
    {
        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Setting INSTALLTYPE to registry: " + iT.ToString());
        // The enum name is stored as text, which is what ReadInstallType compares against.
        AppEnvironment.ClientSettingsStore.SetRegistryValue("INSTALLTYPE", iT.ToString());
    }

    public static void MoveTempInstallType()
    {
        try
        {
            string str_installtypeTemp;
            AppEnvironment.ClientSettingsStore.GetRegistryValue("INSTALLTYPE_TEMP", out str_installtypeTemp);
            // A non-empty INSTALLTYPE_TEMP replaces INSTALLTYPE and is removed, so the move
            // happens once. The text is copied as it is; ReadInstallType turns anything that is
            // not an exact enum name into NOT_SELECTED.
            if (!string.IsNullOrEmpty(str_installtypeTemp))
            {
                FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Moving INSTALLTYPE_TEMP: " + str_installtypeTemp);
                AppEnvironment.ClientSettingsStore.RemoveRegistryValue("INSTALLTYPE_TEMP");
                AppEnvironment.ClientSettingsStore.SetRegistryValue("INSTALLTYPE", str_installtypeTemp);
            }
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
        }
    }

    public static INSTALLTYPE ReadInstallType()
    {
        String installType;
        AppEnvironment.ClientSettingsStore.GetRegistryValue("INSTALLTYPE", out installType);
        // Only an exact, case-sensitive match of an enum name counts; a missing value, empty text
        // or any other string yields NOT_SELECTED. A stored "SCHED_MANAGED" returns SCHED_MANAGED,
        // while "sched_managed" returns NOT_SELECTED.
        INSTALLTYPE iSt = INSTALLTYPE.NOT_SELECTED;
        if (installType == INSTALLTYPE.OPTIONS_MANAGED.ToString())
            iSt = INSTALLTYPE.OPTIONS_MANAGED;
        else if (installType == INSTALLTYPE.SCHED_MANAGED.ToString())
            iSt = INSTALLTYPE.SCHED_MANAGED;
        return iSt;
    }

    public static void SaveKeyCode(string key)
    {
        LicenseKeyData keyCodeInformation;
        // Keys that fail DecodeKeyCode are not stored. With a platform value of 1 the key goes to
        // keyCode64 and keyCode is removed, otherwise the reverse, so only the value GetStoredKey
        // reads on this platform remains.
        if (KeyCodeCodec.DecodeKeyCode(key, out keyCodeInformation) == WelbeTix.ERROR_SUCCESS)
        {
            int ClientPlatform = ArchitectureHelper.GetPlatform();
            if (ClientPlatform == 1)
            {
                AppEnvironment.ClientSettingsStore.SetRegistryValue("keyCode64", key);
                AppEnvironment.ClientSettingsStore.RemoveRegistryValue("keyCode");
            }
            else
            {
                AppEnvironment.ClientSettingsStore.SetRegistryValue("keyCode", key);
                AppEnvironment.ClientSettingsStore.RemoveRegistryValue("keyCode64");
            }
        }
    }

    public static WelbeTix ValidateStoredKey()
    {
        // Returns ERROR_BAD_CMD when no key is stored for this platform, otherwise whatever
        // GetResultFromPrefixB gives for the trimmed key.
        WelbeTix rvUpdate = WelbeTix.ERROR_BAD_CMD;

        string keyCode = GetStoredKey();
        if (string.IsNullOrEmpty(keyCode))
            return rvUpdate;

        rvUpdate = KeyCodeCodec.GetResultFromPrefixB(keyCode);
        return rvUpdate;
    }

    public static string GetStoredKey()
    {
        string keyCode = null;
        int ClientPlatform = ArchitectureHelper.GetPlatform();
        // Reads the value matching the current platform, as SaveKeyCode wrote it. Null or empty
        // comes back unchanged; anything else has surrounding whitespace trimmed.
        if (ClientPlatform == 1)
        {
            AppEnvironment.ClientSettingsStore.GetRegistryValue("keyCode64", out keyCode);
        }
        else
        {
            AppEnvironment.ClientSettingsStore.GetRegistryValue("keyCode", out keyCode);
        }
        if (!string.IsNullOrEmpty(keyCode))
            keyCode = keyCode.Trim();
        return keyCode;
    }

    public static WelbeTix ActivateLicense(clap01 licenseFile, bool saveAuthorization, bool applyOptions)
    {
        // Wrapper that discards the failure reason from ActivateLicenseDetailed.
        string optionalReason;
        return ActivateLicenseDetailed(licenseFile, saveAuthorization, applyOptions, out optionalReason);
    }

    public static WelbeTix ActivateLicenseDetailed(clap01 licenseFile, bool saveAuthorization, bool applyOptions, out string optionalReason)
    {
        WelbeTix r = WelbeTix.ERROR_SUCCESS;
        optionalReason = null;
        // The whole check runs under anonymous impersonation, which the finally block reverts even
        // when an exception occurs; any exception turns the result into ERROR_BAD_CMD.
        CImpersonateUser impersonator = new CImpersonateUser();
        try
        {
            try
            {
                impersonator.ImpersonateAnonymous();
                cla0 authorization = null;
                // Only an ERROR_SUCCESS result yields an authorization to inspect; any other code
                // is returned unchanged with optionalReason left null.
                r = LicenseService.a(licenseFile, out authorization);

                if (r == WelbeTix.ERROR_SUCCESS)
                {
                    // When s00 is false the activation is refused: fr0 is logged, returned as
                    // optionalReason, and the result is ERROR_BAD_CMD.
                    if (authorization.s00)
                    {
                        // HandleAuthoritzationIfValid runs only for Activate requests; other
                        // request types continue with ERROR_SUCCESS.
                        if (authorization.LR7R7494J78G75H.rt3 == clr0.rt0.Activate)
                            r = HandleAuthoritzationIfValid(authorization);

                        if (r == WelbeTix.ERROR_SUCCESS)
                        {
                            string xmlFileName = EventLogger.CombinePath(AppEnvironment.AppFolder, "WindiskLicenseAuthorization.xml");

                            if (authorization.LR7R7494J78G75H.rt3 == clr0.rt0.Deactivate)
                            {
                                // Deactivation deletes the saved authorization file and resets the
                                // licence to Unlicensed. Registration ticks are saved unless GetResultFromSwitchPrefix
                                // succeeds for the key and EXT25 is false.
                                File.Delete(xmlFileName);

                                if (!(KeyCodeCodec.GetResultFromSwitchPrefix(authorization.LR7R7494J78G75H.kc3) == WelbeTix.ERROR_SUCCESS && !authorization.EXT25))
                                    SaveRegistrationTicks(authorization.LR7R7494J78G75H.kc3);

                                using (LockScope.Acquire(StatusLock))
                                {
                                    // The new Unlicensed identity sets install type NOT_SELECTED,
                                    // and because that is not OPTIONS_MANAGED the next test always
                                    // sets lf0.nw91 to true.
                                    ClientStatusInfo.ClientIdentity = new LicenseInfo(OperationCode.Unlicensed, string.Empty, (LicenseKeyData)null, 0, 0);
                                    SetInstallTypeFromLicenseType(OperationCode.Unlicensed);
                                    if (ReadInstallType() != INSTALLTYPE.OPTIONS_MANAGED)
                                        ClientStatusInfo.ClientIdentity.lf0.nw91 = true;
                                }

                                // Options are applied again under the new licence only when the
                                // caller asked for it.
                                if (applyOptions)
                                    InstanceStopper();
                            }
                            else
                            {
                                LicenseKeyData keyCodeInformation = null;
                                // When DecodeKeyCode fails, none of the steps below run and r
                                // keeps the ERROR_SUCCESS it already had.
                                if (KeyCodeCodec.DecodeKeyCode(authorization.LR7R7494J78G75H.kc3, out keyCodeInformation) == WelbeTix.ERROR_SUCCESS)
                                {
                                    // The value EventLogger.a returns for LED880P38SGS00090001
                                    // must not fall before the date parsed from the assembly's
                                    // informational version; an earlier value gives
                                    // ERROR_LICENSE_INVALID_STATE. GetAssemblyVersionDate throws
                                    // on a missing or unparsable version, and the catch below
                                    // turns that into ERROR_BAD_CMD.
                                    DateTime buildDate = GetAssemblyVersionDate();
                                    DateTime expiryDate = EventLogger.a((double)authorization.LED880P38SGS00090001);
                                    if (DateTime.Compare(expiryDate, buildDate) < 0)
                                        r = WelbeTix.ERROR_LICENSE_INVALID_STATE;

                                    if (r == WelbeTix.ERROR_SUCCESS)
                                    {
                                        // CheckLicenseTiming may also lower LED880P38SGS00090001
                                        // to the stored WindowStation limit before it is used
                                        // below. When timing fails and EXT25 is set, the key's
                                        // registration ticks are recorded.
                                        r = CheckLicenseTiming(authorization);
                                        if (r != WelbeTix.ERROR_SUCCESS && authorization.EXT25)
                                            SaveRegistrationTicks(authorization.LR7R7494J78G75H.kc3);
                                    }

                                    if (r == WelbeTix.ERROR_SUCCESS)
                                    {
                                        // The authorization is written to
                                        // WindiskLicenseAuthorization.xml only on request;
                                        // InitializeRegKeys reads that file on a later start when
                                        // the state is not Registered.
                                        if (saveAuthorization)
                                            LicenseService.a(xmlFileName, licenseFile);

                                        SaveKeyCode(authorization.LR7R7494J78G75H.kc3);

                                        using (LockScope.Acquire(StatusLock))
                                        {
                                            // The identity is replaced, and options applied again,
                                            // only when the activation state changes. The block
                                            // below then sets the identity again on this path, so
                                            // key, expiry and the other values always take the new
                                            // authorization's values.
                                            if (ClientStatusInfo.ClientIdentity.activationState != authorization.LT2000034G39BBG)
                                            {
                                                ClientStatusInfo.ClientIdentity = new LicenseInfo(authorization.LT2000034G39BBG, authorization.LR7R7494J78G75H.kc3, keyCodeInformation, authorization.MSR44R0GW49800003, authorization.LED880P38SGS00090001);

                                                if (applyOptions)
                                                    InstanceStopper();
                                            }
                                        }

                                        using (LockScope.Acquire(StatusLock))
                                        {
                                            ClientStatusInfo.ClientIdentity = new LicenseInfo(authorization.LT2000034G39BBG, authorization.LR7R7494J78G75H.kc3, keyCodeInformation, authorization.MSR44R0GW49800003, authorization.LED880P38SGS00090001);
                                            // Keys for which GetResultFromSwitchPrefix succeeds store their expiry
                                            // under WindowStation. CheckLicenseTiming later reads
                                            // that value as an upper limit.
                                            if (KeyCodeCodec.GetResultFromSwitchPrefix(authorization.LR7R7494J78G75H.kc3) == WelbeTix.ERROR_SUCCESS)
                                                SaveWindowStation(authorization.LED880P38SGS00090001);

                                            // lf0.nw91 is read from the identity that was just
                                            // built.
                                            if (ClientStatusInfo.ClientIdentity.lf0.nw91)
                                                FirewallConfigurator.ConfigureFirewall(false, true);

                                            // Install type follows the new state; for example
                                            // Registered gives OPTIONS_MANAGED.
                                            SetInstallTypeFromLicenseType(ClientStatusInfo.ClientIdentity.activationState);

                                            // Registered and Perpetual licences stop the TCP
                                            // server and the server search and clear lf0.nw91;
                                            // other states leave networking as it is.
                                            switch (ClientStatusInfo.ClientIdentity.activationState)
                                            {
                                                case OperationCode.Registered:
                                                case OperationCode.Perpetual: // options installation
                                                    if (ClientService != null)
                                                    {
                                                        ClientService.StopTcpServer();
                                                        ClientService.StopSeekPing();
                                                    }

                                                    ClientStatusInfo.ClientIdentity.lf0.nw91 = false;
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        FileLogger.LogFormatted(WDLogLevel.LOG_WARNING, "License could not activated because: " + authorization.fr0);
                        optionalReason = authorization.fr0;
                        r = WelbeTix.ERROR_BAD_CMD;
                    }
                }
            }
            catch (Exception ex) {
                r = WelbeTix.ERROR_BAD_CMD;
                FileLogger.LogException(ex); 
            }
        }
        finally { 
            impersonator.RevertImpersonation(); 
        }
		return r;
	}

    private static WelbeTix HandleAuthoritzationIfValid(cla0 authorization)
    {
        // Checks run in sequence and the first failure sets the result: a key already recorded by
        // SaveRegistrationTicks gives ERROR_NOT_FOUND, a conflict with an installed
        // Perpetual-or-higher licence ERROR_CDEVICE_NOT_AVAILABLE, a hardware hash mismatch
        // ERROR_INVALID_ACCESS, an InstallDate mismatch ERROR_FILE_EXISTS, and an exception
        // ERROR_BAD_CMD.
        WelbeTix r = WelbeTix.ERROR_SUCCESS;
        try
        {
            if (CheckKeyRegistered(authorization.LR7R7494J78G75H.kc3))
            {
                r = WelbeTix.ERROR_NOT_FOUND;
            }

            if (r == WelbeTix.ERROR_SUCCESS)
            {
                using (LockScope.Acquire(StatusLock))
                {
                    // The >= test relies on the declared order of OperationCode values. With such
                    // a licence installed, activation is refused if the installed key fails
                    // GetResultFromSwitchPrefix, or if it passes and equals the incoming key.
                    if (ClientStatusInfo.ClientIdentity.activationState >= OperationCode.Perpetual)
                    {
                        if (KeyCodeCodec.GetResultFromSwitchPrefix(ClientStatusInfo.ClientIdentity.kc3) != WelbeTix.ERROR_SUCCESS)
                        {
                            r = WelbeTix.ERROR_CDEVICE_NOT_AVAILABLE;
                        }
                        else
                        {
                            if (ClientStatusInfo.ClientIdentity.kc3 == authorization.LR7R7494J78G75H.kc3)
                            {
                                r = WelbeTix.ERROR_CDEVICE_NOT_AVAILABLE;
                            }
                        }
                    }
                }
            }

            if (r == WelbeTix.ERROR_SUCCESS)
            {
                // The hardware id and Windows InstallDate binding is checked only for keys for
                // which GetResultFromSwitchPrefix fails.
                if (KeyCodeCodec.GetResultFromSwitchPrefix(authorization.LR7R7494J78G75H.kc3) != WelbeTix.ERROR_SUCCESS)
                {
                    String sDeviceCode = HardwareFingerprint.ComputeHardwareHash();
                    if (authorization.LR7R7494J78G75H.hs0 != sDeviceCode)
                    {
                        r = WelbeTix.ERROR_INVALID_ACCESS;
                    }

                    if (r == WelbeTix.ERROR_SUCCESS)
                    {
                        uint in_installedPlatformID = 0u;
                        // A failed read leaves the value at 0u, which then has to equal wid0 for
                        // the check to pass.
                        AppEnvironment.RegistryManager.ReadRegistryKeyValue(Registry.LocalMachine, "SOFTWARE\\MICROSOFT\\WINDOWS NT\\CURRENTVERSION\\", "InstallDate", ref in_installedPlatformID);
                        if (in_installedPlatformID != authorization.LR7R7494J78G75H.wid0)
                        {
                            r = WelbeTix.ERROR_FILE_EXISTS;
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            FileLogger.LogException(ex);
            r = WelbeTix.ERROR_BAD_CMD;
        }
        return r;
    }

    public static void InstanceStopper()
    {
        LicenseInfo InstalledLicenseSetting = null;
        using (LockScope.Acquire(StatusLock))
        {
            // A deep copy is taken under StatusLock, so the options cache and
            // ApplySchedulerOptions work on a copy outside the lock.
            EventLogger.DeepCopy<LicenseInfo>(ClientStatusInfo.ClientIdentity, out InstalledLicenseSetting);
        }
        AccountSidResolver.SetLicenseInfo(InstalledLicenseSetting);
        // ApplySchedulerOptions reloads the options and reapplies syslog, the TCP server, the
        // scheduler interval and the autoclean registry values under the new licence.
        ApplySchedulerOptions();
    }

    // reflection routine
    public static DateTime GetAssemblyVersionDate()
    {
        // Reads attributes of the assembly that defines CFilesM; if several informational version
        // attributes were enumerated, the last would win. The text must parse with DateTime.Parse
        // under the current culture, otherwise a FormatException reaches the caller.
        Type type = typeof(CFilesM);
        System.Reflection.Assembly assembly = type.Assembly;
        string chosenDateString = null;
        foreach (System.Attribute attribute in System.Attribute.GetCustomAttributes(assembly))
        {
            if (attribute.GetType() == typeof(System.Reflection.AssemblyInformationalVersionAttribute))
            {
                chosenDateString = ((System.Reflection.AssemblyInformationalVersionAttribute)attribute).InformationalVersion;
            }
        }

        if (string.IsNullOrEmpty(chosenDateString))
            throw new WDException("Failed to retrieve AssemblyInformationalVersionAttribute");

        DateTime somedate = DateTime.Parse(chosenDateString);
        return somedate;
    }

    public static WelbeTix RegisterKey(string keyCode)
    {
        // Succeeds only if the key decodes and GetResultFromPrefixBC accepts it; otherwise
        // ERROR_BAD_CMD is returned and nothing changes.
        WelbeTix r = WelbeTix.ERROR_BAD_CMD;
        LicenseKeyData info;
        if (KeyCodeCodec.DecodeKeyCode(keyCode, out info) == WelbeTix.ERROR_SUCCESS)
        {
            if (KeyCodeCodec.GetResultFromPrefixBC(keyCode) == WelbeTix.ERROR_SUCCESS)
            {
                using (LockScope.Acquire(StatusLock))
                {
                    // All updates happen under StatusLock: a Registered identity with zero for the
                    // last two values, the key saved, install type set to OPTIONS_MANAGED,
                    // networking stopped if ClientService exists (it does not yet during
                    // InitializeRegKeys at start-up), and wmsGuidStr cleared in memory and in the
                    // registry.
                    ClientStatusInfo.ClientIdentity = new LicenseInfo(OperationCode.Registered, keyCode, info, 0, 0);
                    
                    SaveKeyCode(keyCode);
                    
                    SetInstallTypeFromLicenseType(OperationCode.Registered);
                    
                    if (ClientService != null)
                    {
                        ClientService.StopTcpServer();
                        ClientService.StopSeekPing();
                    }

                    ClientStatusInfo.wmsGuidStr = "";
                    AppEnvironment.ClientSettingsStore.SetRegistryValue("wmsGuidStr", "");
                }               

                r = WelbeTix.ERROR_SUCCESS;
            }
        }
        return r;
    }

    public static void SaveRegistrationTicks(string keyCode)
    {
        // The key is passed through LicenseService.a and stored as data under a value named by the
        // current local time in ticks, so each call adds a new entry; CheckKeyRegistered searches
        // the same data.
        keyCode = LicenseService.a(keyCode);
        RegistryData.SetRegistryValue(DateTime.Now.Ticks.ToString(), keyCode);
    }

    public static bool CheckKeyRegistered(string keyCode)
    {
        // Applies the same LicenseService.a call as SaveRegistrationTicks, so a key recorded there
        // is found here, and HandleAuthoritzationIfValid then rejects it.
        keyCode = LicenseService.a(keyCode);
        return RegistryData.ContainsValueData(keyCode) == WelbeTix.ERROR_SUCCESS;
    }

    public static void SaveWindowStation(int value)
    {
        // Stores the int as decimal text, which CheckLicenseTiming parses back with int.TryParse.
        RegistryData.SetRegistryValue("WindowStation", value.ToString());
    }

    public static WelbeTix CheckLicenseTiming(cla0 authorization)
    {
        WelbeTix r = WelbeTix.ERROR_SUCCESS;
        // Only keys that pass GetResultFromSwitchPrefix without EXT25, and only when a parsable
        // WindowStation value exists, are checked; in every other case ERROR_SUCCESS is returned.
        if (KeyCodeCodec.GetResultFromSwitchPrefix(authorization.LR7R7494J78G75H.kc3) == WelbeTix.ERROR_SUCCESS)
        {
            if (!authorization.EXT25)
            {
                if (RegistryData.HasValue("WindowStation") == WelbeTix.ERROR_SUCCESS)
                {
                    string storedValue = null;
                    RegistryData.GetRegistryValue("WindowStation", out storedValue);
                    int storedLimit;
                    if (int.TryParse(storedValue, out storedLimit))
                    {
                        // The value EventLogger.a gives for DateTime.UtcNow is compared with the
                        // stored limit, and anything beyond it gives ERROR_BAD_CMD.
                        // LED880P38SGS00090001 is clamped as well: a stored 500 and an incoming
                        // 600 leave 500, which ActivateLicenseDetailed then uses.
                        double now = EventLogger.a(DateTime.UtcNow);
                        if (now > storedLimit)
                            r = WelbeTix.ERROR_BAD_CMD;

                        if (authorization.LED880P38SGS00090001 > storedLimit)
                            authorization.LED880P38SGS00090001 = storedLimit;
                    }
                }
            }
        }
        return r;
    }

    public static WelbeTix ApplySchedulerOptions()
    {
        WelbeTix rv = WelbeTix.ERROR_SUCCESS;
        // Runs under anonymous impersonation, reverted in finally. Any exception, including those
        // thrown below, makes it return ERROR_BAD_CMD and skips the remaining steps.
        CImpersonateUser impersonator = new CImpersonateUser();
        try
        {
            try
            {
                impersonator.ImpersonateAnonymous();
                // Reloads the live options so that every Get below sees current values.
                AccountSidResolver.LoadLive();

                bool b_optUseNetScanSrv;
                AccountSidResolver.Get(STokens.SYSLOG, out b_optUseNetScanSrv);
                // With SYSLOG on, level and destination come from the options; with it off, syslog
                // is configured as disabled with the default level and an empty target.
                if (b_optUseNetScanSrv)
                {
                    int i_LogLevel;
                    AccountSidResolver.Get(STokens.SYSLOG_LEVEL, out i_LogLevel);
                    WDLogLevel iWDLogLevel = (WDLogLevel)i_LogLevel;
                    string str_LogFilename;
                    AccountSidResolver.Get(STokens.SYSLOG_IP_OR_DOMAIN, out str_LogFilename);
                    SysLogWriter.Configure(b_optUseNetScanSrv, iWDLogLevel, str_LogFilename);
                }
                else
                {
                    SysLogWriter.Configure(false, default(WDLogLevel), "");
                }

                // A failed reconcile aborts before the scheduler interval and autoclean registry
                // values are updated.
                if (ClientService.ReconcileTcpServer() != WelbeTix.ERROR_SUCCESS)
                    throw new WDException("Failed to start Client TCP Server. Check network connection is valid and if necessary reboot or reinstall");

                // The interval stays None when WMS_CONNECT is set or SCHEDULING_UPDATES is off.
                RunScheduler.Interval intervals = RunScheduler.Interval.None;
                bool bServerManaged;
                AccountSidResolver.Get(STokens.WMS_CONNECT, out bServerManaged);
                if (!bServerManaged)
                {
                    bool bTimerActive;
                    AccountSidResolver.Get(STokens.SCHEDULING_UPDATES, out bTimerActive);
                    if (bTimerActive)
                    {
                        // INTERVAL*******
                        bool b_15sec_Active, b_1min_Active, b_15min_Active;
                        AccountSidResolver.Get(STokens.SCHEDULING_UPDATES_DAILY, out b_15sec_Active);
                        AccountSidResolver.Get(STokens.SCHEDULING_UPDATES_WEEKLY, out b_1min_Active);
                        AccountSidResolver.Get(STokens.SCHEDULING_UPDATES_MONTHLY, out b_15min_Active);

                        // The first set flag wins in the order DAILY, WEEKLY, MONTHLY, mapping to
                        // Second15, Minute1 and Minute15. If updates are on but none is set, an
                        // exception is thrown and the interval is left unchanged.
                        if (b_15sec_Active)
                            intervals = RunScheduler.Interval.Second15;
                        else if (b_1min_Active)
                            intervals = RunScheduler.Interval.Minute1;
                        else if (b_15min_Active)
                            intervals = RunScheduler.Interval.Minute15;
                        else
                            throw new WDException("Failed to get interval for scheduler_timer");
                    }
                }
                Scheduler.SetInterval(intervals);
                // Autoclean registry values are rewritten from the same loaded options.
                UpdateKickoffRegistryStatusForCleaningProcessLauchHandling();
            }
            catch (Exception ex)
            {
                rv = WelbeTix.ERROR_BAD_CMD;
                FileLogger.LogException(ex);
            }
        }
        finally
        {
            impersonator.RevertImpersonation();
        }
        return rv;
    }

    private static void UpdateKickoffRegistryStatusForCleaningProcessLauchHandling()
    {
        try
        {
            // ACS is written as 0 when AUTO_CLEAN_SHUTDOWN is off, as 2 when ALLUSERS is set, and
            // as 3 when ALLUSERSANDSYSTEM is set; that one wins over ALLUSERS because it is tested
            // last. With both sub-options off it stays 0, and SetAcsRegistry forces 0 when
            // unlicensed.
            bool bAutoCleanSomeUsersUponLogon_opt = false;
            bool bStartCleanAllUsers_opt = false;
            bool bStartCleanSystem_opt = false;

            AccountSidResolver.Get(STokens.AUTO_CLEAN_SHUTDOWN, out bAutoCleanSomeUsersUponLogon_opt);
            if (bAutoCleanSomeUsersUponLogon_opt)
            {
                AccountSidResolver.Get(STokens.AUTO_CLEAN_SHUTDOWN_ALLUSERS, out bStartCleanAllUsers_opt);
                AccountSidResolver.Get(STokens.AUTO_CLEAN_SHUTDOWN_ALLUSERSANDSYSTEM, out bStartCleanSystem_opt);
            }

            uint uiLaunchStatus = 0u;
            if (bAutoCleanSomeUsersUponLogon_opt)
            {
                if (bStartCleanAllUsers_opt)
                    uiLaunchStatus = 2u;
                if (bStartCleanSystem_opt)
                    uiLaunchStatus = 3u;
            }
            SetAcsRegistry(uiLaunchStatus);

            // Each per-user entry is written under ACU\<key> as the numeric value of AutoCleanMode
            // ON or OFF; this method only writes values and deletes no keys.
            SortedList<string, bool> autoCleanDictionary;
            AccountSidResolver.GetUserFlags(out autoCleanDictionary);

            foreach (KeyValuePair<string, bool> kvp in autoCleanDictionary)
            {
                string key = kvp.Key;
                AutoCleanMode value = kvp.Value ? AutoCleanMode.ON : AutoCleanMode.OFF;
                uint mode = (uint)value;

                SetAcuRegistry(mode, key);
            }
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }   
    }
    #endregion Public Services Available

    public static void CreateOptionsSnapshot(out COptions_Client options)
    {
        options = null;
        try
        {
            // Builds a separate COptions_Client holding the current licence and a data-only copy
            // of the cached options, so callers read from it rather than from the live cache.
            // Errors are logged and rethrown to the caller.
            options = new COptions_Client(true, null, null);
            options.SetLicenseInfo(ClientStatusInfo.ClientIdentity);
            COptionsBucket_DataOnly theseOptions;
            AccountSidResolver.GetOptions_DataOnly(out theseOptions);
            options.SetOptions(ref theseOptions);
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
            throw e;
        }
    }

    public static WelbeTix LoadMiniOptions(out COptionsMiniSet optionsMini)
    {
        optionsMini = null;
        WelbeTix rv = WelbeTix.ERROR_SUCCESS;
        try
        {
            COptions_Client theseOptions;
            CreateOptionsSnapshot(out theseOptions);

            optionsMini = new COptionsMiniSet();
            theseOptions.Get(STokens.ALLOW_ENTIRE_DRIVES, out optionsMini.ALLOW_ENTIRE_DRIVES);

            bool bSecureFileDeletionActive;
            theseOptions.Get(STokens.SECURE_DELETE, out bSecureFileDeletionActive);
            // The four secure-delete values are read only when SECURE_DELETE is on; otherwise they
            // stay as the new COptionsMiniSet holds them.
            if (bSecureFileDeletionActive)
            {
                theseOptions.Get(STokens.SECURE_FILE_DELETE, out optionsMini.SECURE_FILE_DELETE);
                theseOptions.Get(STokens.SECURE_FILE_DELETE_SIZES, out optionsMini.SECURE_FILE_DELETE_SIZES);
                theseOptions.Get(STokens.SECURE_MODE, out optionsMini.SECURE_MODE);
                theseOptions.Get(STokens.SECURE_REPETITIONS, out optionsMini.SECURE_REPETITIONS);
            }
             
            theseOptions.Get(STokens.ALLOW_USER_STARTCLEANING, out optionsMini.ALLOW_USER_STARTCLEANING);
            theseOptions.Get(STokens.ALLOW_USER_STARTCLEANING_ALLUSERS, out optionsMini.ALLOW_USER_STARTCLEANING_ALLUSERS);
            theseOptions.Get(STokens.ALLOW_USER_STARTCLEANING_SYSTEM, out optionsMini.ALLOW_USER_STARTCLEANING_SYSTEM);

            theseOptions.Get(STokens.ALLOW_USER_LOGS_VIEW, out optionsMini.ALLOW_USER_LOGS_VIEW);
            theseOptions.Get(STokens.ALLOW_USER_LOGS_CLEAR, out optionsMini.ALLOW_USER_LOGS_CLEAR);
            theseOptions.Get(STokens.ALLOW_USER_OPTIONS, out optionsMini.ALLOW_USER_OPTIONS);

            // ALLOW_USER_OPTIONS is forced off when the licence's lf0.mu2 is false, whatever the
            // options say.
            if (!ClientStatusInfo.ClientIdentity.lf0.mu2)
                optionsMini.ALLOW_USER_OPTIONS = false;

            theseOptions.GetProxyAndLoginDetails(out optionsMini.proxy, out optionsMini.proxyOrNull, out optionsMini.proxyPort);

            FileLogger.ReadSettings(out optionsMini.logSettings);
        }
        catch (Exception e)
        {
            // Any failure, including one rethrown by CreateOptionsSnapshot, gives ERROR_BAD_CMD,
            // with optionsMini either null or only partly filled.
            rv = WelbeTix.ERROR_BAD_CMD;
            FileLogger.LogException(e);
        }
        return rv;
    }

    public static void BuildBackupData(out CBackupData bData)
    {
        bData = new CBackupData();
  
        // Marks both registration and options for backup, then fills registration from this
        // machine: the settings name, appRSAKey through ClientKeyRing.a, and the same hardware
        // hash that HandleAuthoritzationIfValid compares.
        bData.doClientRegistration = true;

        bData.doClientOptions = true;

        bData.info.targetApp = WDApps.Client;

        bData.info.versionData = ClientStatusInfo.versionData;

        bData.clientRegistration.appGUID = (string)AppEnvironment.ActiveSettingsName.Clone();
        ClientKeyRing.a(out bData.clientRegistration.appRSAKey, true);

        bData.clientRegistration.hsData = HardwareFingerprint.ComputeHardwareHash();

        // The options cache adds its own data to the same object by reference.
        AccountSidResolver.ExportBackup(ref bData);

        // Formed as the name from GetDomainOrMachineName, an underscore, then the machine name.
        bData.domainNameUnderscoreMachineName = EventLogger.GetDomainOrMachineName() + "_" + System.Environment.MachineName;
    }

    public static void PrepareBackupData()
    {
        // Builds the backup at once without sending it; SendDelayedBackup builds it the same way
        // and then asks ClientService to update the connection.
        CBackupData ClientDataBeingSent;
        BuildBackupData(out ClientDataBeingSent);
        BackupData = ClientDataBeingSent;
    }

    public static void StartDelayedBackup()
    {
        // The wait in SendDelayedBackup can last almost two hours, so it runs on its own
        // background thread.
        Thread delayedBackupThread = new Thread(SendDelayedBackup);
        delayedBackupThread.Name = "WD_NSS_DELAY_BACKUP";
        delayedBackupThread.IsBackground = true;
        delayedBackupThread.Start();
    }

    public static void SendDelayedBackup()
    {
        bool bNoDelay;
        AccountSidResolver.Get(STokens.NO_BACKUP_DELAY, out bNoDelay);
        if (!bNoDelay)
        {
            // Unless NO_BACKUP_DELAY is set, the thread waits a random whole number of seconds
            // from 0 to 7199, because NextDouble stays below 1. For example 0.25 × 7200 gives 1800
            // seconds, slept as 1,800,000 ms.
            int maxDelaySeconds = 7200;
            Random random = new Random();
            int secondsToWait = (int)(random.NextDouble() * maxDelaySeconds);
            FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Delaying automatic backup send by random time, to ease server load, seconds to wait: " + secondsToWait);
            Thread.Sleep(secondsToWait * 1000);
        }

        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Sending backup to server");
        CBackupData ClientDataBeingSent;
        // The backup is built after the wait, so it reflects the state at send time.
        BuildBackupData(out ClientDataBeingSent);
        BackupData = ClientDataBeingSent;
        ClientService.UpdateConnection();
    }

    // receives user logoff notifications
    public static void OnUserLogoff(object sender, SensLogon2EventArgs e)
    {
        schedulerFeedback(e.Username);
    }

    // receives user logon notifications
    public static void OnUserLogon(object sender, SensLogon2EventArgs e)
    {
        schedulerStartFeedback(e.Username);
    }

    public static void OnSensLogon2(object sender, SensLogon2EventArgs e) {}
    public static void OnSensOnNow(object sender, SENSOnNowEventArgs e) {}

    public static void OnGenericEvent(object sender) {}

    // receives notification of display unlock
    public static void OnDisplayUnlock(object sender, SensLogonEventArgs e)
    {
        EventLogger.WriteEventLogEntry("Display unlock event", EventLogEntryType.Information);
    }

    //RECEIVES ASYNCHRONOUS NOTIFICATIONS OF IP ADDRESS CHANGE
    public static void OnNetworkConnectionChanged(object sender, NetworkChangeEventArgs e)
    {
        String str = string.Format("Network connection changed: sa_NetworkConnectionChange: {0} IsConnected={1} ConnectionType={2} ",
                       e.ConnectionName, e.IsConnected.ToString(), e.ConnectionType.ToString());
        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, str);

        // Only a change to connected starts a server scan, and only once ClientService exists;
        // disconnects are just logged.
        if (!e.IsConnected)
            return;

        if (ClientService == null)
            return;

        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Network connection UP detected, restarting NetworkScanSrv");
        ClientService.ScanForServer();
    }

    private static void schedulerFeedback(string username)
    {
        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "User logoff: {0}", username);
    }

    private static void schedulerStartFeedback(string username)
    {
        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "User logon accountName: {0}", username);

        // The logon time is recorded first, then the account is resolved to a SID and its groups
        // fetched. A failed translation is only logged, and the shutdown handling below still
        // runs.
        global::LogonTimeCache.RecordLogonTime(username, true);

        System.Security.Principal.SecurityIdentifier si_user;

        if (global::AccountResolver.TranslateAccountNameToSid(username, out si_user, WDLogLevel.LOG_WARNING) == WelbeTix.ERROR_SUCCESS)
        {
            List<SecurityIdentifier> userSids;
            global::AccountResolver.GetUserGroups(si_user, out userSids, WDLogLevel.LOG_WARNING);
        }
        else
            FileLogger.LogFormatted(WDLogLevel.LOG_WARNING,
                "Domain Controller/LDAP (Is the LAN disconnected?): Failed to cache/handle user login due to failure to translate SID");

        bool goforit_m = false;
        bool goforit_a = false;
        // Every shutdown setting of sleep, standby, logoff, reboot or shutdown leaves cleaning
        // running. A pending post-clean shutdown is cancelled. A forced logoff always stops
        // cleaning, and any other setting (or none stored) stops it only if the options require
        // that.
        using (LockScope.Acquire(StatusLock))
            switch (ShutdownInfo == null ? ShutdownSetting.NONE : ShutdownInfo.shutdownSetting)
            {
                case ShutdownSetting.HIBERNATE:
                case ShutdownSetting.STANDBY:
                case ShutdownSetting.LOGOFF:
                case ShutdownSetting.REBOOT:
                case ShutdownSetting.SHUTDOWN:
                    break;

                case ShutdownSetting.POSTCLEAN_SHUTDOWN1:
                case ShutdownSetting.POSTCLEAN_SHUTDOWN2:
                    FileLogger.LogFormatted(WDLogLevel.LOG_NOTICE, "Cancelled shutdown after clean due to user logon");
                    // ShutdownInfo is dropped under StatusLock, so later logons see the NONE case
                    // in this switch.
                    ShutdownInfo = null;
                    break;

                case ShutdownSetting.FORCED_LOGOFF:
                    goforit_m = true;
                    goforit_a = true;
                    break;

                default:
                    goforit_m = true;
                    break;
            }

        // goforit_m allows a stop when both AUTO_STOP and AUTO_STOP_ON_LOGON are on; goforit_a,
        // set only for FORCED_LOGOFF, requests the stop regardless of those options.
        if (goforit_m)
        {
            bool bHonourUserLogonsStopCleaningJobInProgress = false;
            bool bActive = false;
            AccountSidResolver.Get(STokens.AUTO_STOP, out bActive);
            if (bActive)
            {
                bool bActive2 = false;
                AccountSidResolver.Get(STokens.AUTO_STOP_ON_LOGON, out bActive2);
                if (bActive2)
                {
                    FileLogger.LogFormatted(WDLogLevel.LOG_NOTICE, "A user has logged-on. Cleaning is being stopped as per options");
                    bHonourUserLogonsStopCleaningJobInProgress = true;
                }
            }
            if (goforit_a)
            {
                FileLogger.LogFormatted(WDLogLevel.LOG_NOTICE,
                    "Issuing Stop Cleaning command because user has forced shutdown or logoff");
                bHonourUserLogonsStopCleaningJobInProgress = true;
            }

            if (bHonourUserLogonsStopCleaningJobInProgress)
                SignalStopCleaning();
        }
    }

    public static WelbeTix CheckLicenseStatus()
    {
        WelbeTix r = WelbeTix.ERROR_SUCCESS;
        LicenseInfo licenseDetails = null;
        // Works on a deep copy taken under StatusLock, so the balloon tip is shown without holding
        // the lock.
        using (LockScope.Acquire(StatusLock))
        {
            EventLogger.DeepCopy<LicenseInfo>(ClientStatusInfo.ClientIdentity, out licenseDetails);
        }

        string message = null;
        if (licenseDetails.activationState == OperationCode.Unlicensed)
        {
            message = "This software is unlicensed. Please click here to activate your software or go to Windisk Control Panel -> Help Menu";
            r = WelbeTix.ERROR_NOT_LICENSED;
        }
        else
        {
            LicenseKeyData keyCodeInformation;
            // When the key does not decode, no message is shown and ERROR_SUCCESS is returned.
            if (KeyCodeCodec.DecodeKeyCode(licenseDetails.kc3, out keyCodeInformation) == WelbeTix.ERROR_SUCCESS)
            {
                // The date is compared in the same whole-number units as led2. Expiry is reported
                // only for keys for which GetResultFromSwitchPrefix succeeds.
                int today = (int)EventLogger.h();
                if (licenseDetails.led2 < today)
                {
                    if (KeyCodeCodec.GetResultFromSwitchPrefix(licenseDetails.kc3) == WelbeTix.ERROR_SUCCESS)
                    {
                        message = "Your Evaluation License has expired. Please click here to activate your software or go to Windisk Control Panel -> Help Menu";
                        r = WelbeTix.ERROR_NOT_LICENSED;
                    }
                }
            }
        }

        if (!string.IsNullOrEmpty(message))
        {
            // The value EventLogger.i returns for the key is passed to ShowBalloonTip with the
            // message; nothing is shown when no message was chosen.
            string activationLink = EventLogger.i(licenseDetails.kc3);
            ClientService.ShowBalloonTip(message, activationLink);
        }
        return r;
    }

    public static WelbeTix ReleaseMutex(string mutexName, int sessionId)
    {
        // Sends a RELEASE_MUTEX notify naming the mutex to the given session through ClientService
        // and returns that send's result.
        CCommandNotify cNotifyApp = new CCommandNotify(CCommandNotify.CommandType.RELEASE_MUTEX);
        cNotifyApp.mutexName = mutexName;
         
        return ClientService.SendNotifyToSession(cNotifyApp, sessionId);
    }

    public static WelbeTix WaitForMutex(string mutexName, int sessionId)
	{
        // Same pattern as ReleaseMutex but with WAIT_FOR_MUTEX.
        CCommandNotify cNotifyApp = new CCommandNotify(CCommandNotify.CommandType.WAIT_FOR_MUTEX);
		cNotifyApp.mutexName = mutexName;

        return ClientService.SendNotifyToSession(cNotifyApp, sessionId);
	}

    private static void kickedOffProcesses(string appNameOrDisplayUsername)
    {
        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Spawning tasks (A)");
        // Launches WNotify.exe from the install folder only in console mode; the second argument
        // is true exactly when a name was passed, and the name is forwarded as given.
        if (consoleMode)
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Spawning tasks (B)");
            string installFolder = EventLogger.GetInstallFolder();
            ProcessLauncher.Launch(installFolder + "\\WNotify.exe", !string.IsNullOrEmpty(appNameOrDisplayUsername), appNameOrDisplayUsername);
        }
    }

    public static WelbeTix StoreLockedFile(string filePath, string owner)
    {
        WelbeTix r = WelbeTix.ERROR_SUCCESS;
        try
        {
            // Records the owner against the path in LockedFiles, which Deinitialize saves to disk;
            // an exception gives ERROR_BAD_CMD.
            r = LockedFiles.SetValue(filePath, owner);
        }
        catch (Exception e)
        {
            r = WelbeTix.ERROR_BAD_CMD;
            FileLogger.LogException(e);
        }
        return r;
    }

    public static WelbeTix CloseOptionsSession()
    {
        WelbeTix r = WelbeTix.ERROR_SUCCESS;
        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Obtaining and closing any Options session");

        CCommand cCommand = new CCommand(CCommand.CommandType.COMPLETE_HOST_SESSIONCHANGE);
        // Requests a forced takeover of any options session with FiftySecondTimeout as the grace
        // period. On failure that code is returned; otherwise SESSION_ALLDONE is sent and its own
        // result is ignored.
        cCommand.sessionTakeover = CCommand.SessionTakeover.Do_Forced_TAKEOVER;

        cCommand.tsSessionTakeoverGrace = Constants.TimingSettings.FiftySecondTimeout;
        
        r = SendSessionCommand(ref cCommand);

        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Session Get result: " + r);
        if (r != WelbeTix.ERROR_SUCCESS)
            return r;

        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Options session obtained, closing session...");

        CCommand cmd2;
        cmd2 = new CCommand(CCommand.CommandType.SESSION_ALLDONE);
        SendSessionCommand(ref cmd2);

        return r;
    }

    public static WelbeTix SendSessionCommand(ref CCommand cCommand)
    {
        return SessionManager.ExecuteAsSystem(ref cCommand);
    }
    
    public static WelbeTix SignalStopCleaning()
    {
        WelbeTix r = WelbeTix.ERROR_SUCCESS;
        try
        {
            // Takes DeinitLock then StatusLock, the same order Deinitialize uses. Only a Worker
            // status is acted on: the running job is asked to stop, queued jobs are cleared and
            // status becomes Stopping; in any other status nothing changes.
            using (LockScope.Acquire(DeinitLock))
            {
                using (LockScope.Acquire(StatusLock))
                {
                    if (ClientStatusInfo.clientStatus == ClientStatus.Worker)
                    {
                        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Client signalling stop ...");

                        CleaningController.RequestStop();
                        CleaningController.ClearQueue();

                        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Status to Stopping");
                        ClientStatusInfo.clientStatus = ClientStatus.Stopping;
                        ClientStatusInfo.statusMsg = null;
                    }
                    else
                    {
                        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "Client stop request received but not actionable because cleaning not in progress");
                    }
                }
            }
        }
        catch (Exception e)
        {
            r = WelbeTix.ERROR_BAD_CMD;
            FileLogger.LogException(e);
        }
        return r;
    }
    
    public static void UpdateConnectionStatus()
    {
        using (LockScope.Acquire(StatusLock))
        {
            // A stored key accepted by ValidateStoredKey always means Local. Otherwise, with
            // lf0.nw91 set and WMS_CONNECT on, an empty wmsGuidStr gives NotRegistered and a
            // non-empty one takes ClientService.Status; every other case is Local.
            if (ValidateStoredKey() == WelbeTix.ERROR_SUCCESS)
            {
                ClientStatusInfo.connectionStatus = ConnectionStatus.Local;
            }
            else if (ClientStatusInfo.ClientIdentity.lf0.nw91)
            {
                bool bServerManaged = false;
                AccountSidResolver.Get(STokens.WMS_CONNECT, out bServerManaged);
                if (bServerManaged)
                {
                    if (string.IsNullOrEmpty(ClientStatusInfo.wmsGuidStr))
                        ClientStatusInfo.connectionStatus = ConnectionStatus.NotRegistered;
                    else
                        ClientStatusInfo.connectionStatus = ClientService.Status;
                }
                else
                {
                    ClientStatusInfo.connectionStatus = ConnectionStatus.Local;
                }
            }
            else
            {
                ClientStatusInfo.connectionStatus = ConnectionStatus.Local;
            }
        }
    }

    public static void StartNetworking(bool restartServer)
    {
        // Clears the server GUID in memory and in the registry and closes the issuer session
        // before anything else.
        ClientStatusInfo.wmsGuidStr = "";
        AppEnvironment.ClientSettingsStore.SetRegistryValue("wmsGuidStr", "");
        ServerLink.CloseSessionForIssuer();

        // With restartServer, ClientKeyRing.a() is called, stored public keys are cleared, and the
        // TCP server is reset and reconciled; a failed reconcile throws to the caller. The public
        // keys are cleared again at the end in both cases.
        if (restartServer)
        {
            ClientKeyRing.a();
            AppEnvironment.PublicKeyStore.ClearRegistryValues();
            ClientService.ResetTcpServer();
            if (ClientService.ReconcileTcpServer() != WelbeTix.ERROR_SUCCESS)
                throw new WDException("Failed to start TCP Server. Check network connection is valid");
        }

        AppEnvironment.PublicKeyStore.ClearRegistryValues();
    }

    #region OTHERS
    public static void SetAcsRegistry(uint regstate)
    {
        LicenseInfo licenseDetails = null;
        // The licence is deep-copied under StatusLock. When it is Unlicensed, 0 is written
        // whatever the caller passed, so a request for 3 becomes 0.
        using (LockScope.Acquire(StatusLock))
        {
            EventLogger.DeepCopy<LicenseInfo>(ClientStatusInfo.ClientIdentity, out licenseDetails);
        }

        if (licenseDetails.activationState == OperationCode.Unlicensed)
            regstate = 0u;

        AppEnvironment.RegistryManager.WriteRegistryKeyValueDword(Registry.LocalMachine, "SOFTWARE\\Windisk\\Client", "ACS", regstate);
    }

    // user registry autoclean setting handler, from options
    public static void SetAcuRegistry(uint regstate, string sid)
    {
        LicenseInfo licenseDetails = null;
        using (LockScope.Acquire(StatusLock))
        {
            EventLogger.DeepCopy<LicenseInfo>(ClientStatusInfo.ClientIdentity, out licenseDetails);
        }

        if (licenseDetails.activationState == OperationCode.Unlicensed)
            regstate = 0u;

        // Each SID gets its own subkey under ACU, which ClearUserAutoclean deletes as a single
        // tree.
        AppEnvironment.RegistryManager.WriteRegistryKeyValueDword(Registry.LocalMachine, "SOFTWARE\\Windisk\\Client\\ACU\\" + sid, "ACU", regstate);
    }

    public static void EndIntercepts()
    {
        try
        {
            FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "No more intercepts");
            // The flag, ACS value 0 and removal of the ACU tree are applied in that order;
            // SetAcsRegistry does not consult the flag, so a later ApplySchedulerOptions writes
            // ACS and ACU again.
            NoMoreIntercepts = true;
            SetAcsRegistry(0u);
            ClearUserAutoclean();
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
    }
   
    public static void ClearUserAutoclean()
    {
        FileLogger.LogFormatted(WDLogLevel.LOG_INFORM, "NO USER AUTOCLEAN");
        // Deletes the ACU tree for every user at once; Deinitialize and EndIntercepts call it, and
        // the next options apply writes per-user entries again.
        AppEnvironment.RegistryManager.DeleteKeyTree(Registry.LocalMachine, "SOFTWARE\\Windisk\\Client\\ACU");
    }

    // per Spawned Notify Task Path Macro filter
    public static string ExpandPathMacros(CUserProfile pSIDAndSubPaths, string pPathToFilter)
    {
        // Each macro name wrapped in angle brackets is replaced at every occurrence by its value
        // for this profile: the account name after StripDomainFromAccountName, the machine name,
        // the profile image path and the AppData folder.
        String accountName = pSIDAndSubPaths.accountName;
        EventLogger.StripDomainFromAccountName(ref accountName);
        pPathToFilter = pPathToFilter.Replace("<" + PathMacros.ACCOUNTNAME + ">", accountName);
        pPathToFilter = pPathToFilter.Replace("<" + PathMacros.COMPUTERNAME + ">", System.Environment.MachineName);
        // The Contains checks only skip the Replace when the token is absent; without them the
        // string would come back unchanged anyway.
        if (pPathToFilter.Contains("<" + PathMacros.PROFILEDIR + ">"))
            pPathToFilter = pPathToFilter.Replace("<" + PathMacros.PROFILEDIR + ">", pSIDAndSubPaths.profileImagePath);
        if (pPathToFilter.Contains("<" + PathMacros.PROFILEPATH + ">"))
            pPathToFilter = pPathToFilter.Replace("<" + PathMacros.PROFILEPATH + ">", pSIDAndSubPaths.specialFolders.AppData);
        return pPathToFilter;
    }

    // shelling action
    public static WelbeTix NotifyShellPathChanged(String pathChanged)
    {
        WelbeTix r = WelbeTix.ERROR_SUCCESS;
        try
        {
            // Sends an SH_CHANGE_NOTIFY command carrying the path through ClientService. r is
            // never reassigned, so ERROR_SUCCESS is returned even when sending throws, and the
            // exception is only logged.
            CCommandNotify cNotifyApp = new CCommandNotify(CCommandNotify.CommandType.SH_CHANGE_NOTIFY);
            cNotifyApp.SHChangeNotify_Path = pathChanged;
            ClientService.SendNotifyCommand(cNotifyApp);
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
        return r;
    }
    #endregion
}
