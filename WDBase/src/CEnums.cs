using System;
using System.ServiceProcess;


[Serializable()]
public enum CleaningType
{
	UNDEFINED = 0,
    NONE = UNDEFINED,
    none = UNDEFINED,
    _0_RESERVED_NONE = UNDEFINED,
    Startup = 1,
    ALL = Startup,
    POST_CLEANING_CLEANUP = Startup,
    LockedFiles = 2,
    SINGLE_USER_CSF = LockedFiles,
    User = 3,
    SINGLE_USER = User,
    _3_UserAutoclean_NO_RESTORE = User,
    UserAndSystem = 4,
    SINGLE_USER_POST_CSF = UserAndSystem,
    _4_OnceOnly_UserAutoclean = UserAndSystem,
    AllUsers = 5,
    ALL_USERS_FAST = AllUsers,
    CleanerAllUsersClean = AllUsers,
    _5_StartSystemAutoclean = AllUsers,
    AllUsersAndSystem = 6,
    ALL_USERS_POST_CSF_FAST = AllUsersAndSystem,
    CleanerAllUsersClean_SystemClean = AllUsersAndSystem,
    _6_StopSystemAutoclean = AllUsersAndSystem,
    System = 7,
    CSF_CLEANING = System,
    CleanerSystemClean = System,
    _7_Start_SystemAutoclean_NO_RESTORE = System,
    CleanerAllUsersRegistryClean
}

/// <summary>
/// The implicit values 0 to 3 are relied on wherever these are stored as numbers; add new members
/// only at the end.
/// </summary>
[Serializable()]
public enum OptionsRoots
{
	System = 0,
	Users,
	Bulk,
	Server
}

[Serializable()]
public enum OptionsMode
{
    Client = 0,
    USER = Client,
    System = Client,
    Bulk = 1,
    BULK = Bulk,
	Server = 2
}

[Serializable()]
public enum TreeNodeType
{
	UNDEFINED = 0,
	Root = 1,
	SystemOD = 2,
	UserAccount = 3,
	UserConfigOD = 4,
	BulkUsersOD = 5,
	BulkUsersFilterOD = 6,
    BulkProfileControlOD = 7,
	ServerOD = 8,
	ADVANCED = 9,
	BLOCKUSBDEVICES = 10
}

/// <summary>
/// Members without explicit values are numbered in order from NONE = 0, so inserting one shifts
/// every later value.
/// </summary>
[Serializable()]
public enum ShutdownSetting
{
    NONE = 0,
    ESS_NONE = NONE,
    NOTIFY_DELAYED = NONE,
    Logoff,
    LogOff = Logoff,
    LOGOFF = Logoff,
    Yes_LogoffWindows = Logoff,
    _1_Logoff = Logoff,
    ESS_LOGOFF_WITH_PROMPT = Logoff,
    ShutdownOrRestart,
    Shutdown = ShutdownOrRestart,
    SHUTDOWN = ShutdownOrRestart,
    _2_RestartShutdown = ShutdownOrRestart,
    ESS_SHUTDOWN_WITH_PROMPT = ShutdownOrRestart,
    Critical,
    FORCED_LOGOFF = Critical,
    _3_BeforeSessionEndInfo = Critical,
    ESS_SHUTDOWN_PROMPT_BY_USER = Critical,
    CloseApp_RestartManager,
    CloseApp = CloseApp_RestartManager,
    _4_AfterSessionEndInfo = CloseApp_RestartManager,
    ESS_RESTART_MANAGER = CloseApp_RestartManager,
    ScheduledClean_Shutdown,
    SHUTDOWN_INTERACTIVELY_AND_FORCE_CLOSE = ScheduledClean_Shutdown,
    POSTCLEAN_SHUTDOWN1 = ScheduledClean_Shutdown,
    Yes_ShutdownWindows = ScheduledClean_Shutdown,
    _5_StartSystemAutoclean = ScheduledClean_Shutdown,
    ESS_SHUTDOWN_WITHOUT_PROMPT = ScheduledClean_Shutdown,
    ScheduledClean_Restart,
    RUN_INTERACTIVELY_AND_FORCE_CLOSE = ScheduledClean_Restart,
    POSTCLEAN_SHUTDOWN2 = ScheduledClean_Restart,
    Yes_RestartWindows = ScheduledClean_Restart,
    _6_StopSystemAutoclean = ScheduledClean_Restart,
    ESS_REBOOT_WITHOUT_PROMPT = ScheduledClean_Restart,
	WD_CLEANSTART_GUI_EXIT,
    No_ReopenWindisk = WD_CLEANSTART_GUI_EXIT,
    WD_XP_AUTO_LOGOFF,
    RUN_INTERACTIVE = WD_XP_AUTO_LOGOFF,
    DELAYED_THEN_YES = WD_XP_AUTO_LOGOFF,
    WD_XP_AUTO_SHUTDOWN,
    SHUTDOWN_INTERACTIVE = WD_XP_AUTO_SHUTDOWN,
    HIBERNATE,
    STANDBY,
    REBOOT,
    PauseCleaning
}

[Serializable()]
public enum OptionsEditMode
{
	NONE = 0,
	Single_User,
	User,
	Admin,
	Bulk
}

[Serializable()]
public enum AutoCleanMode
{
	NONE = 0,
    OFF = NONE,
    ACM_None = NONE,
    EACS_OFF = NONE,
	User,
    ON = User,
    EACS_SHUTDOWN = User,
	AllUsers,
    EACS_START_WITHOUT_CLEAN = AllUsers,
	AllUsersAndSystem,
    EACS_RESTART = AllUsersAndSystem
}

[Serializable()]
public enum BulkSaveType // used when saving the bulk profile
{
	NONE = 0,
	Unspecified = NONE,
	SAVE = 1,
	SaveThisBulkToCurrentFolder = SAVE,
	SAVEAS = 2,
	SaveBulkAs = SAVEAS,
	SAVEAS_LASTDEPLOYED = 3,
	SaveAsLastOptionUsedInADeployment = SAVEAS_LASTDEPLOYED
}

/// <summary>
/// Option tokens are numbered implicitly from 0; persisted options that store them as numbers would
/// be remapped if members were reordered or inserted.
/// </summary>
[Serializable()]
public enum ServerTokens
{
    SERVER_LOG_RETENTION = 0,				// number of lines in log (default=500?)
    SERVER_LOG_LEVEL,						// enum of logging
    SERVER_LOG_DAYSTOKEEPFOR,				// number of days result of cleaning is saved
    SERVER_LOG_WMC_LINES,					// number of lines to store from WMC batch jobs

    WMC_MASTER,
    WMC_COMMAND_THREADS,
    WMC_REFRESH_INTERVAL,
    WMC_LOG_BULK_DETAIL,

    WMS_AUTO_SYNCHRONIZE,					// allow the clients to automatically synchronized with the wms (clients know the answer)

    WMS_AUTO_UPDATE,						// automatically update client software (if updates are available)
    WMS_SCHEDULING_UPDATES,					// parent/toggle node for scheduled client update behavior
    WMS_SCHEDULING_UPDATES_RADIOGROUP,		// radio display update scheduling behavior
    WMS_SCHEDULING_UPDATES_DAILY,			// update client software automatically on the given time
    WMS_SCHEDULING_UPDATES_WEEKLY,		    // update client software automatically on the given day of the week
    WMS_SCHEDULING_UPDATES_MONTHLY,		    // update client software automatically on the given day of the month
    
    WMS_SAVE_CLIENT_BACKUPS,                // save the client backup files on the server
    WMS_SAVE_CLIENT_BACKUPS_NUMBER,         // number of client backup files on the server

	WMS_CUSTOM_NETWORK,                     // configure a custom network port
	WMS_CUSTOM_NETWORK_SERVER_TCP_PORT,      // configured port

    
}

/// <summary>
/// Only the first two values are explicit; everything after ALLOW_USER_OPTIONS follows declaration
/// order, so add new tokens only at the end.
/// </summary>
[Serializable()]
public enum STokens
{
	WMS_CONNECT = 0,
	ALLOW_USER_OPTIONS = 1,
	ALLOW_USER_CREATE,
	ALLOW_USER_STARTCLEANING,
	ALLOW_USER_STARTCLEANING_ALLUSERS,
	ALLOW_USER_STARTCLEANING_SYSTEM,
	ALLOW_USER_WINDOWS_SEARCH,
	ALLOW_USER_LOGS_VIEW,
	ALLOW_USER_LOGS_CLEAR,

	SECURE_DELETE,
	SECURE_MODE,						// set/display way to delete
	SECURE_REPETITIONS,				// multiple passes of the delete
	SECURE_FILE_DELETE,				// secure file deletion enable
	SECURE_FILE_DELETE_SIZES,			// filesizes (in a comma delimited list) which are deleted using the erasure method rather than the normal quick method
	SECURE_REG_DELETE,				// secure registry deletion  enable

	LOG_RETENTION,						// number of lines in log (default=500?)
	LOG_LEVEL,						// enum of logging
	LOG_DAYSTOKEEPFOR,				// number of days result of cleaning is saved
	SYSLOG,							// boolean - local logging to log folder
	SYSLOG_LEVEL,						// enum accessibility
	SYSLOG_IP_OR_DOMAIN,				// ip address or domain host name

	ALLOW_ENTIRE_DRIVES,
	DETECT_INVALID_USER_PROFILES,
	DELETE_INVALID_USER_PROFILES,

	AUTO_STOP,						// enable automatic stop expiration
	AUTO_STOP_ON_LOGON,				// expire stop when logged on

    AUTO_CLEAN_SHUTDOWN,				// display auto clean at shutdown radio group
	AUTO_CLEAN_SHUTDOWN_RADIOGROUP,	// --
	AUTO_CLEAN_SHUTDOWN_ALLUSERS,		// -- clean all users at logout
	AUTO_CLEAN_SHUTDOWN_ALLUSERSANDSYSTEM,	// -- clean all users and system at shutdown


	GLOBAL_DRIVES,						// path list to user choice
	GLOBAL_MASKS,						// global file mask list defined by user
	GLOBAL_FREE_SPACE,				// free space option for wipings
	GLOBAL_MFT_EXPANSION,				// MFT expansion for NTFS systems
	GLOBAL_CLUSTER_TIPS,				// cluster tip size for wipings

	SWAP_FILE,						// set/display swap file control
	SYSTEM_TEMP_FILES,                // allow wipe of temp files created by OS or user
	SYSTEM_TEMP_FILES_SKIPNEW,		// prevent automatic wipe of temp files that could be created by net service
	WINAPP_LOGS,						// allow log wipe
	SYSTEM_FILE,						// enable single file
	SYSTEM_FILECONTENTS,				// overwrite contents of file
	SYSTEM_PATH,						// enable single path
	SYSTEM_PATHCONTENTS,				// overwrite contents of path
	SYSTEM_PATHMASK,					// path mask (comma delimited list)
    SYSTEM_REGEDITS,                  // regedits
    SYSTEM_WINDOWS_SEARCH,

	SCHEDULING_ALLUSERS,				// display scheduling for all users
	SCHEDULING_ALLUSERS_TIME,			// schedule time input
	SCHEDULING_ALLUSERS_RADIOGROUP,	// radio button to use it daily, weekly, monthly or not
	SCHEDULING_ALLUSERS_WEEKLY,		// boolean
	SCHEDULING_ALLUSERS_MONTHLY,		// boolean
	SCHEDULING_ALLUSERS_MONDAY,		// boolean
	SCHEDULING_ALLUSERS_TUESDAY,		// boolean
	SCHEDULING_ALLUSERS_WEDNESDAY,	// boolean
	SCHEDULING_ALLUSERS_THURSDAY,		// boolean
	SCHEDULING_ALLUSERS_FRIDAY,		// boolean
	SCHEDULING_ALLUSERS_SATURDAY,		// boolean
	SCHEDULING_ALLUSERS_SUNDAY,		// boolean
	/// <summary>
	/// Limited to 28 so that the chosen day exists in every month, February included.
	/// </summary>
	SCHEDULING_ALLUSERS_DAYOFTHEMONTH,// from 1 to 28 included the values. One day of month only

	SCHEDULING_SYSTEM,				// display scheduling for system
	SCHEDULING_SYSTEM_TIME,			// schedule time input
	SCHEDULING_SYSTEM_RADIOGROUP,		// radio button to use it daily, weekly, monthly or not
	SCHEDULING_SYSTEM_WEEKLY,			// boolean
	SCHEDULING_SYSTEM_MONTHLY,		// boolean
	SCHEDULING_SYSTEM_MONDAY,			// boolean
	SCHEDULING_SYSTEM_TUESDAY,		// boolean
	SCHEDULING_SYSTEM_WEDNESDAY,		// boolean
	SCHEDULING_SYSTEM_THURSDAY,		// boolean
	SCHEDULING_SYSTEM_FRIDAY,			// boolean
	SCHEDULING_SYSTEM_SATURDAY,		// boolean
	SCHEDULING_SYSTEM_SUNDAY,			// boolean
	SCHEDULING_SYSTEM_DAYOFTHEMONTH,	// from 1 to 28 included the values. One day of month only

	SCHEDULING_SHUTDOWN,				// display scheduling for shutting down computer
	SCHEDULING_SHUTDOWN_RADIOGROUP,	// radio button to specify pc will shutdown or restart
	SCHEDULING_SHUTDOWN_SHUTDOWN,		// boolean
	SCHEDULING_SHUTDOWN_RESTART,		// boolean

    SCHEDULING_BACKUPS,

    SCHEDULING_UPDATES,
    SCHEDULING_UPDATES_RADIOGROUP,		
    SCHEDULING_UPDATES_DAILY,			
    SCHEDULING_UPDATES_WEEKLY,		    
    SCHEDULING_UPDATES_MONTHLY,

    NO_BACKUP_DELAY,
    Manage_ShowShutdownPopup_Initial0,
    Manage_ShowShutdownPopup_LogoffXP2,
    Manage_ShowShutdownPopup_RestartShutdownXP3
}

/// <summary>
/// Values run on in declaration order from BULK_CONFIG = 0; each *_STRING member carries the text
/// for the option just before it.
/// </summary>
[Serializable()]
public enum BTokens
{
	BULK_CONFIG = 0,
	BULK_CONFIG_FILTER_RADIOGROUP,
	BULK_CONFIG_FILTER_ACTIVE,
	BULK_CONFIG_FILTER_DEFAULT,
	BULK_CONFIG_FILTER_ALL,
	BULK_CONFIG_FILTER_SPECIFIC,
	BULK_CONFIG_FILTER_SPECIFIC_STRING,
	BULK_CONFIG_ALLUSERS,
	BULK_CONFIG_USERS,
	BULK_CONFIG_USERS_RADIOGROUP,
	BULK_CONFIG_USERS_ALL,
	BULK_CONFIG_USERS_LOCAL,
	BULK_CONFIG_USERS_DOMAIN,
	BULK_CONFIG_USERS_SPECIFIC_LOCAL,
	BULK_CONFIG_USERS_SPECIFIC_LOCAL_STRING,
	BULK_CONFIG_USERS_SPECIFIC_DOMAIN,
	BULK_CONFIG_USERS_SPECIFIC_DOMAIN_STRING,

	BULK_USER_ALLUSERS,
	BULK_USER_ALLUSERS_REMOVE,
	BULK_USER_ALLUSERS_REMOVE_RADIOGROUP,
	BULK_USER_ALLUSERS_REMOVEALL,
	BULK_USER_ALLUSERS_RESET_ALL,

	BULK_USER_ALLUSERS_EDIT_CONFIGS,
	BULK_USER_ALLUSERS_EDIT_CONFIGS_RADIOGROUP,
	BULK_USER_ALLUSERS_EDIT_CONFIGS_SETDEFAULT,
	BULK_USER_ALLUSERS_EDIT_CONFIGS_ADD,
	BULK_USER_ALLUSERS_EDIT_CONFIGS_ADD_STRING,
	BULK_USER_ALLUSERS_EDIT_CONFIGS_REMOVE,
	BULK_USER_ALLUSERS_EDIT_CONFIGS_REMOVE_STRING,
	BULK_USER_ALLUSERS_EDIT_CONFIGS_SETACTIVE,
	BULK_USER_ALLUSERS_EDIT_CONFIGS_SETACTIVE_STRING,

	BULK_PROFILE_REMOVE,
	BULK_PROFILE_REMOVE_INVALID,
	BULK_PROFILE_REMOVE_LOCAL,
	BULK_PROFILE_REMOVE_DOMAIN,
	BULK_PROFILE_REMOVE_ALL,
	BULK_PROFILE_REMOVE_SPECIFIC_LOCAL,
	BULK_PROFILE_REMOVE_SPECIFIC_LOCAL_STRING,
	BULK_PROFILE_REMOVE_SPECIFIC_DOMAIN,
	BULK_PROFILE_REMOVE_SPECIFIC_DOMAIN_STRING,

	BULK_PROFILE_CREATE,
	BULK_PROFILE_CREATE_TYPE_RADIOGROUP,
	BULK_PROFILE_CREATE_TYPE_LOCAL,
	BULK_PROFILE_CREATE_TYPE_LOCAL_STRING,
	BULK_PROFILE_CREATE_TYPE_DOMAIN,
	BULK_PROFILE_CREATE_TYPE_DOMAIN_STRING,

}

[Serializable()]
public enum SpecialButtonsType
{
	NONE = 0,
	Elevate = 1,
	ELEVATION = Elevate,
    UserSessionCloseWarning = 2,
	Details = 3,
	ERROR_DETAILS = Details
}

[Serializable()]
public enum MbxIcons
{
    Generic = 0,
    QUESTION = Generic,
    Info = 1,
    INFORMATION = Info,
    Warning = 2,
    WARNING = Warning,
    Error = 3,
    ERROR = Error
}

/// <summary>
/// Grouped by hundreds: 0s are per-user paths, 100s are machine-wide paths and 200s are names,
/// which leaves room to add members inside each group.
/// </summary>
[Serializable()]
public enum PathMacros
{
    USERPROFILE = 0,
    PROFILEDIR = USERPROFILE,
    USERAPPDATA = 1,
    PROFILEPATH = USERAPPDATA,

    ALLUSERSAPPDATA = 100,
    COMMON_APPDATA = ALLUSERSAPPDATA,
    PROGRAMFILES = 101,
    PROGRAM_FILES = PROGRAMFILES,
    PROGRAMFILESx86 = 102,
    PROGRAM_FILES_X86 = PROGRAMFILESx86,

    USERNAME = 200,
    ACCOUNTNAME = USERNAME,
    COMPUTERNAME = 201,
    COMPUTER_NAME = COMPUTERNAME,
}

[Serializable()]
public enum NotifyScriptOperationMode
{
    NONE = 0,
    NOSM_NONE = NONE,
    ECMD_NOT_SCRIPTED = NONE,
    System = 1,
    NOSM_ACS = System,
    ECMD_CLNSCR_SERVICE_BASED = System,
    User = 2,
    NOSM_ACU = User,
    ECMD_CLNSCR_FORM_LOAD = User,
}

[Serializable()]
public enum INSTALLTYPE
{
    NONE = 0,
    NOT_SELECTED = NONE,
    HOME = 1,
    OPTIONS_MANAGED = HOME,
    CORPORATE = 2,
    SCHED_MANAGED = CORPORATE
}

/// <summary>
/// XmlEnum names match the member names, so renaming a member would not change serialised XML while
/// these attributes stay.
/// </summary>
[Serializable()]
public enum FeatureGrade
{
    [System.Xml.Serialization.XmlEnumAttribute("SECURE")]
    SECURE = 0,
    [System.Xml.Serialization.XmlEnumAttribute("NETWORKABLE")]
    NETWORKABLE = 1,
    [System.Xml.Serialization.XmlEnumAttribute("MULTIUSER")]
    MULTIUSER = 2,
    [System.Xml.Serialization.XmlEnumAttribute("EXCLUDE_XPH")]
    EXCLUDE_XPH = 3,
    x64 = 4,
}

[Serializable()]
public enum GeneralTokens
{
    HTTP_PROXY = 0,
    HTTP_PROXY_TYPE_RADIOGROUP,
    HTTP_PROXY_TYPE_DEFAULT,
    HTTP_PROXY_TYPE_SPECIFIC,
    HTTP_PROXY_NAME,
    HTTP_PROXY_PORT,
    Allow_Logging,
    Allow_Prologue,
    Folder_Logging,
    Allow_LogFileTimeout,
}

[Serializable()]
public enum CSettingsBulkMerge
{
    [System.Xml.Serialization.XmlEnumAttribute("MERGE")]
    MERGE = 0,
    [System.Xml.Serialization.XmlEnumAttribute("CLEARAPPLY")]
    CLEARAPPLY = 1,
    [System.Xml.Serialization.XmlEnumAttribute("REMOVE")]
    REMOVE = 2,
}

/// <summary>
/// Flags values are powers of two so they can be combined, for example LAN | WAN = 3.
/// </summary>
[Flags]
public enum NetworkConnectionType
{
    LAN = 1,
    WAN = 2,
    Other = 4
}
