/*
 * Sets up process-wide static state that tells each application variant where its registry
 * settings and data folders live. InitializeEnvironment, or the Initialize wrapper, has to run
 * before anything reads these fields. In order, it picks a registry hive, builds registry paths,
 * creates the registry and file managers, opens hash stores, resolves a settings GUID, derives and
 * creates folders, takes a named mutex and opens a public key store. Any failure is written to the
 * file log and the event log, then rethrown as a WDException that wraps the original.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

public class AppEnvironment
{
	// Fields
	public static WDApps CurrentApp;
	/// <summary>
	/// Filled from EventLogger.GetInstallFolder() near the end of initialization.
	/// </summary>
	public static string MachineId;
	public static RegistryKey RegistryRoot;
	public static string RegistryBasePath;
	public static string AppRegistryPath;
	public static string ClientRootFolder;
	public static string ServerRootFolder;
	public static string AppFolder;
	public static string OptionsFolder;
	public static string WmcBulkOptionsFolder;
	public static string ServerInstallersFolder;
	public static string ClientInstallersFolder;
	public static string ClientBackupsFolder;
	/// <summary>
	/// GUID string that InitializeEnvironment sets for Client and WMS only, taken from the client
	/// store or from the app's own settings store.
	/// </summary>
	public static string ActiveSettingsName;
	public static string FallbackRegistryPath;
	public static bool IsInitialized;
	public static OsVersionInfo OsInfo;
	public static CSpecialFoldersMachine SpecialFolders;
	public static CRegM RegistryManager;
	public static CFilesM FileManager;
	public static RegistryHashStore ClientSettingsStore;
	public static RegistryHashStore SettingsStore;
	public static RegistryHashStore PublicKeyStore;
	/// <summary>
	/// Created only for Client, WMS and WMC, and its name includes the current Windows user name.
	/// </summary>
	public static NamedMutexHolder SingleInstanceMutex;
	public static bool IsNamedInstance;

    static AppEnvironment()
    {
    }

    /// <summary>
    /// Initializes with no instance name, so the registry path and folders get no instance suffix.
    /// The exception is logged here before it propagates.
    /// </summary>
    public static WelbeTix Initialize(WDApps appType, bool useUserRegistry, bool useLocalAppData)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = AppEnvironment.InitializeEnvironment(appType, (string) null, useUserRegistry, useLocalAppData);
        }
        catch (System.Exception ex)
        {
            FileLogger.LogException(ex);
            throw ex;
        }
        return result;
    }

    /// <summary>
    /// Each step uses fields set by earlier steps: SettingsStore needs RegistryRoot and
    /// AppRegistryPath, and the folder steps need AppFolder. Do not reorder them.
    /// </summary>
    public static WelbeTix InitializeEnvironment(WDApps appType, string instanceName, bool useUserRegistry, bool useLocalAppData)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            AppEnvironment.CurrentApp = appType;
            // Setup matches no hive here, so it keeps whatever RegistryRoot already holds.
            switch (AppEnvironment.CurrentApp)
            {
                case WDApps.Notify:
                case WDApps.ControlPanel:
                case WDApps.CleanStart: case WDApps.ShellClean:
                    AppEnvironment.RegistryRoot = Constants.RegistryPaths.CurrentUserRoot;
                    break;
                case WDApps.Setup:
                    break;
                default:
                    AppEnvironment.RegistryRoot = Constants.RegistryPaths.LocalMachineRoot;
                    break;
            }
            AppEnvironment.RegistryBasePath = "Software\\Jalmerix";
            // For example, app Client with instance "A" gives RegistryBasePath + "\Client\A".
            AppEnvironment.AppRegistryPath = AppEnvironment.RegistryBasePath + "\\" + AppEnvironment.CurrentApp.ToString();
            if (!string.IsNullOrEmpty(instanceName))
            {
                AppEnvironment.AppRegistryPath = AppEnvironment.AppRegistryPath + "\\" + instanceName;
            }
            ConfigLoader osDetector = new ConfigLoader();
            osDetector.GetOsVersion(out AppEnvironment.OsInfo);
            CStop dummyStop = new CStop("regm dummyStop");
            AppEnvironment.RegistryManager = new CRegM(true, 0, 1, useUserRegistry, ref dummyStop);
            AppEnvironment.FileManager = new CFilesM();
            // Only a failed file manager initialization is treated as fatal. The registry manager
            // above is constructed with a local stop object that is not kept.
            WelbeTix filesResult = AppEnvironment.FileManager.Initialize(true, true, true, 0, 1, ref WorkInstance.EmergencyStop, ref WorkInstance.EmergencyStop, (SecurityIdentifier) null);
            if (filesResult != WelbeTix.Success)
            {
                throw new WDException("ENV failed filesm");
            }
            // Only Client and WMS get a ClientSettingsStore, and only those two reach the GUID
            // logic below that uses it.
            switch (AppEnvironment.CurrentApp)
            {
                case WDApps.Client:
                    AppEnvironment.ClientSettingsStore = new RegistryHashStore(Constants.RegistryPaths.LocalMachineHive, Constants.RegistryPaths.Vp360KeyPath, true);
                    break;
                case WDApps.WMS:
                    AppEnvironment.ClientSettingsStore = new RegistryHashStore(Constants.RegistryPaths.LocalMachineHive, Constants.RegistryPaths.Xp260KeyPath, true);
                    break;
            }
            // Setup has no SettingsStore, so every later SettingsStore call is limited to
            // non-Setup app types.
            if (AppEnvironment.CurrentApp != WDApps.Setup)
            {
                AppEnvironment.SettingsStore = new RegistryHashStore(AppEnvironment.RegistryRoot, AppEnvironment.AppRegistryPath + "\\Settings", true);
            }
            switch (AppEnvironment.CurrentApp)
            {
                case WDApps.Client:
                case WDApps.WMS:
                    // An unnamed instance gets its GUID from the shared client-settings key and
                    // mirrors it into the app's own settings. A named instance reads or creates
                    // the GUID in its own settings store.
                    if (string.IsNullOrEmpty(instanceName))
                    {
                        AppEnvironment.ClientSettingsStore.GetOrCreateGuid(out AppEnvironment.ActiveSettingsName);
                        AppEnvironment.SettingsStore.SetGuid(AppEnvironment.ActiveSettingsName);
                    }
                    else
                    {
                        AppEnvironment.SettingsStore.GetOrCreateGuid(out AppEnvironment.ActiveSettingsName);
                    }
                    break;
            }
            // For a named instance, the instance name is written as the stored GUID. For a named
            // Client or WMS, ActiveSettingsName still holds the value read just above.
            if (!string.IsNullOrEmpty(instanceName) && AppEnvironment.CurrentApp != WDApps.Setup)
            {
                AppEnvironment.SettingsStore.SetGuid(instanceName);
            }
            AppEnvironment.SpecialFolders = new CSpecialFoldersMachine();
            SpecialFolderLoader.LoadSpecialFolders(AppEnvironment.RegistryManager, ref AppEnvironment.SpecialFolders);
            // useLocalAppData picks the per-user local folder. Otherwise the all-users common data
            // folder is used.
            string appDataFolder = useLocalAppData ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) : System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            if (string.IsNullOrEmpty(appDataFolder))
            {
                throw new WDException("Failed to get AppData DIR");
            }
            string rootFolder = EventLogger.CombinePath(appDataFolder, "Jalmerix");
            switch (AppEnvironment.CurrentApp)
            {
                case WDApps.Client:
                case WDApps.Notify:
                case WDApps.ControlPanel:
                case WDApps.CleanStart: case WDApps.ShellClean:
                case WDApps.Setup:
                    AppEnvironment.ClientRootFolder = rootFolder;
                    // With common data, Client becomes CommonApplicationData\<vendor
                    // folder>\Client, and a named instance "A" appends \A below.
                    AppEnvironment.ClientRootFolder = EventLogger.CombinePath(AppEnvironment.ClientRootFolder, "Client");
                    if (appType == WDApps.Client)
                    {
                        // These values are written before the instance suffix is added, so the
                        // registry records the unsuffixed client folder.
                        AppEnvironment.SettingsStore.SetRegistryValue("JalmerixFolder_Client", AppEnvironment.ClientRootFolder);
                        AppEnvironment.SettingsStore.SetRegistryValue("JalmerixFolder_Logs_Client", FileLogger.LogDirectory);
                    }
                    if (!string.IsNullOrEmpty(instanceName))
                    {
                        AppEnvironment.ClientRootFolder = EventLogger.CombinePath(AppEnvironment.ClientRootFolder, instanceName);
                    }
                    AppEnvironment.AppFolder = AppEnvironment.ClientRootFolder;
                    break;
                case WDApps.WMS:
                case WDApps.WMC:
                    AppEnvironment.ServerRootFolder = rootFolder;
                    // Server apps never add an instance suffix, so WMS and WMC share the same
                    // Server folder.
                    AppEnvironment.AppFolder = EventLogger.CombinePath(AppEnvironment.ServerRootFolder, "Server");
                    if (appType == WDApps.WMC)
                    {
                        AppEnvironment.SettingsStore.SetRegistryValue("JalmerixFolder_Logs_WMC", FileLogger.LogDirectory);
                    }
                    if (appType == WDApps.WMS)
                    {
                        AppEnvironment.SettingsStore.SetRegistryValue("JalmerixFolder_Logs_WMS", FileLogger.LogDirectory);
                        AppEnvironment.SettingsStore.SetRegistryValue("JalmerixFolder_Server", AppEnvironment.AppFolder);
                    }
                    break;
                default:
                    // App types not listed above stop initialization here, after the registry and
                    // file managers have already been created.
                    throw new WDException("Unknown application, unable to init Env: " + AppEnvironment.CurrentApp.ToString());
            }
            AppEnvironment.MachineId = EventLogger.GetInstallFolder();
            System.Security.Principal.WindowsIdentity.GetCurrent();
            // CreateDirectory also creates missing parent folders and leaves an existing folder
            // unchanged.
            System.IO.Directory.CreateDirectory(AppEnvironment.AppFolder);
            if (AppEnvironment.CurrentApp == WDApps.Client || AppEnvironment.CurrentApp == WDApps.WMS)
            {
                AppEnvironment.OptionsFolder = EventLogger.CombinePath(AppEnvironment.AppFolder, "Options");
                System.IO.Directory.CreateDirectory(AppEnvironment.OptionsFolder);
            }
            if (AppEnvironment.CurrentApp == WDApps.WMC)
            {
                AppEnvironment.WmcBulkOptionsFolder = EventLogger.CombinePath(AppEnvironment.AppFolder, "WMC Bulk Options");
                System.IO.Directory.CreateDirectory(AppEnvironment.WmcBulkOptionsFolder);
            }
            if (AppEnvironment.CurrentApp == WDApps.WMS)
            {
                AppEnvironment.ServerInstallersFolder = EventLogger.CombinePath(AppEnvironment.AppFolder, "Server Installers");
                System.IO.Directory.CreateDirectory(AppEnvironment.ServerInstallersFolder);
            }
            if (AppEnvironment.CurrentApp == WDApps.Client)
            {
                AppEnvironment.ClientInstallersFolder = EventLogger.CombinePath(AppEnvironment.AppFolder, "Client Installers");
                System.IO.Directory.CreateDirectory(AppEnvironment.ClientInstallersFolder);
            }
            if (AppEnvironment.CurrentApp == WDApps.WMC || AppEnvironment.CurrentApp == WDApps.WMS)
            {
                AppEnvironment.ClientBackupsFolder = EventLogger.CombinePath(AppEnvironment.AppFolder, "Client Backups");
                System.IO.Directory.CreateDirectory(AppEnvironment.ClientBackupsFolder);
            }
            switch (AppEnvironment.CurrentApp)
            {
                case WDApps.Client:
                case WDApps.WMS:
                case WDApps.WMC:
                    // The name is "<vendor>_" + app type + "__MAIN__KC_" + the current account
                    // name, so one mutex exists per app type per user.
                    string mutexName = "Jalmerix_" + AppEnvironment.CurrentApp.ToString() + "__MAIN__KC_" + System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString();
                    // WMC passes false, so only Client and WMS ask the holder for single-instance
                    // behaviour.
                    bool isSingleInstance = AppEnvironment.CurrentApp != WDApps.WMC;
                    AppEnvironment.SingleInstanceMutex = new NamedMutexHolder(mutexName, isSingleInstance);
                    break;
            }
            switch (AppEnvironment.CurrentApp)
            {
                case WDApps.Client:
                case WDApps.WMS:
                case WDApps.WMC:
                    string publicKeyPath = AppEnvironment.AppRegistryPath + "\\PublicKeyRing";
                    // The key ring sits under the app's registry path, so named instances each get
                    // their own.
                    AppEnvironment.PublicKeyStore = new RegistryHashStore(AppEnvironment.RegistryRoot, publicKeyPath, true);
                    break;
            }
            switch (appType)
            {
                case WDApps.Client:
                case WDApps.Notify:
                case WDApps.ControlPanel:
                case WDApps.WMS:
                case WDApps.WMC:
                case WDApps.CleanStart: case WDApps.ShellClean:
                case WDApps.Setup:
                    break;
                default:
                    throw new WDException("Unhandled app ENUM in CEnv: " + appType.ToString());
            }
        }
        catch (System.Exception ex)
        {
            FileLogger.LogException(ex);
            string message = "Jalmerix - " + AppEnvironment.CurrentApp.ToString() + ": Failed to initialize application environment: " + ex.ToString();
            EventLogger.WriteEventLogEntry(message, EventLogEntryType.Error);
            FileLogger.LogFormatted(WDLogLevel.Error, message, new object[0]);
            throw new WDException(message, ex);
        }
        return result;
    }

    public static bool IsSupportedWindows()
    {
        bool result = false;
        // Returns true only when the family is XP and the description exactly matches the Home
        // Edition string. It relies on OsInfo, which InitializeEnvironment sets.
        if (AppEnvironment.OsInfo.Family == OsVersionInfo.WDOSFamily.XP && AppEnvironment.OsInfo.Description == "Windows XP Home Edition")
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Disposes the shared registry manager without clearing the field, so call it only after all
    /// registry access is finished.
    /// </summary>
    public static void ReleaseRegistryManager()
    {
        ((IDisposable)AppEnvironment.RegistryManager).Dispose();
    }
}
