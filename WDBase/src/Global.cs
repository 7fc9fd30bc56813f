/*
 * Declares the shared result codes, log levels, application and account kinds, validation kinds,
 * data-grid kinds and license phases, plus callback delegates that return a result code. Most
 * enums give several names to one number, so names from different naming schemes compare equal as
 * values. A member with no explicit value takes one more than the member declared just above it,
 * aliases included, so the order of lines fixes most of the numbers. XmlEnum attributes fix the
 * text that XmlSerializer writes for the members that carry them.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public enum WelbeTix : int
{
    /// <summary>
    /// Zero is kept for UNDEFINED, so a default-initialized result never reads as OK.
    /// </summary>
    UNDEFINED = 0,

    /// <summary>
    /// Every name from here down to the failure block equals 20000, so comparing against any of
    /// them gives the same answer. A switch over WelbeTix can use only one of these names as a case
    /// label, because duplicate case values do not compile.
    /// </summary>
    OK = 20000,
    Success = OK,
    WD_SUCCESS = OK,
    WD_S_OP = OK,
    Error_Fatal = OK,
    rcr_OK = OK,
    ERROR_SUCCESS = OK,
    WORKING_OK = OK,
    RESULT_SUCCESS = OK,
    WD_OK = OK,
    WD_ERROR_SUCCESS = OK,
    S_OK = OK,
    R_OK = OK,
    RC_OK = OK,
    WD_S_PLUGK_CALL_SUCCESS = OK,
    wd_OK = OK,
    SUCCEEDED = OK,
    TYPE_VALID = OK,
    eRESULT_SUCCESS = OK,
    WD_RET_VAL_SUCCESS_INIT = OK,
    DD_OK = OK,
    kRESULT_SUCCESS = OK,

    // Code Exit: Failure
    Fail = 20200,
    /// <summary>
    /// The names down to WD_FAILUNK all equal 20200, and because several names share one value,
    /// Enum.ToString cannot say which alias produced a value; compare values, not names.
    /// </summary>
    Failure = Fail,
    WD_FAILURE = Fail,
    WD_ERROR_FAILURE = Fail,
    WD_E_OP = Fail,
    WD_E_FAILED = Fail,
    Error_NonFatal = Fail,
    eERROR_UNEXPECTED = Fail,
    rcr_ExceptionEncountered = Fail,
    rcr_NotProcessed = Fail,
    Error_06016 = Fail,
    ERROR_BAD_CMD = Fail,
    NONE_CAN_CONTINUE = Fail,
    RESULT_EXCEPTION = Fail,
    WD_CLEAN_COMPLETED_WITH_WARNINGS = Fail,
    ERROR_NOT_FOUND = Fail,
    WD_ERROR_UNSPECIFIED = Fail,
    E_FAILED = Fail,
    ERROR_UNKNOWN = Fail,
    WD_REGISTRY_ERROR = Fail,
    RC_ERROR = Fail,
    WD_E_PLUGK_CALL_FAILED = Fail,
    aV_i = Fail,
    FAILED_TRY_EXCEPTION = Fail,
    FAILED = Fail,
    WD_RET_VAL_EXCEPTION_ERR = Fail,
    WD_FAIL = Fail,
    WD_UNEXPECTED_ERROR = Fail,
    DDERR_GENERIC = Fail,
    WD_FAILUNK = Fail,
    /// <summary>
    /// Takes 20201 because the line above, WD_FAILUNK, is 20200. An alias to another value inserted
    /// just above would shift this code and every later code in the block; an alias to OK there
    /// would make this 20001.
    /// </summary>
    Fail_UserCancelled,
    WD_FAILCANCEL = Fail_UserCancelled,
    WD_ERROR_CANCELLED = Fail_UserCancelled,
    /// <summary>
    /// Takes 20202 because the alias just above, WD_ERROR_CANCELLED, is 20201; aliases repeat a
    /// value but do not advance the count.
    /// </summary>
    Fail_LogRequest,
    WD_FINELOGMSG = Fail_LogRequest,
    EVVELOR_LOG_PARSE_FAIL = Fail_LogRequest,
    WD_GUI_LOG_HISTORY_ERROR = Fail_LogRequest,
    Fail_AccessDeniedForSpecifiedUser,
    WD_INSUFFICIENT_USER_RIGHTS = Fail_AccessDeniedForSpecifiedUser,
    Error_06203 = Fail_AccessDeniedForSpecifiedUser,
    R_ERR_ACCESS_DENIED = Fail_AccessDeniedForSpecifiedUser,
    Fail_InsufficientDiskSpace,
    WD_INSUFFICIENT_DISK_SPACE = Fail_InsufficientDiskSpace,
    ERROR_06928 = Fail_InsufficientDiskSpace,
    Fail_Version_Incorrect,
    WD_VERSION_MISMATCH = Fail_Version_Incorrect,
    Success_6033 = Fail_Version_Incorrect,
    Fail_Version_Server_Incompatible,
    WD_KEYCODE_VERSION_MISMATCH = Fail_Version_Server_Incompatible,
    INCOMPATIBLE_SERVER = Fail_Version_Server_Incompatible,
    Fail_Uninitialized,
    E_NOT_EXECUTED = Fail_Uninitialized,
    Fail_AdminRightsRequired,
    WDS_FAILED_INSUFFICIENT_ADMIN_RIGHTS = Fail_AdminRightsRequired,
    Fail_AlreadyDownloadingUpdate,
    WD_ERROR_BUSY = Fail_AlreadyDownloadingUpdate,
    Fail_LockUnavailable,
    WD_MUTEX_FAILURE = Fail_LockUnavailable,
    kRESULT_ACCESS_DENIED = Fail_LockUnavailable,
    Fail_AccessCheckUnavailable,
    Fail_RegistryOversizedData,
    WD_REGISTRY_KEYOVERSIZED = Fail_RegistryOversizedData,
    Fail_RegistryInvalidData,
    /// <summary>
    /// Ends the 20200 block at 20214, which leaves free values up to the next explicit start at
    /// 20350.
    /// </summary>
    Fail_System_Overloaded,

    /// <summary>
    /// This block runs 20350 to 20354, ending with Fail_File_NameInvalid; rcr_Skipped shares 20352
    /// with Fail_File_SystemSkipped.
    /// </summary>
    Fail_File_Locked = 20350,
    rcr_GeneralExceptionOccurred = Fail_File_Locked,
    R_USR_OPERATION_ABORTED = Fail_File_Locked,
    Fail_File_NotExist,
    Fail_File_SystemSkipped,
    rcr_Skipped = Fail_File_SystemSkipped,
    Fail_No_Clusters_In_File,
    Fail_File_NameInvalid,

    /// <summary>
    /// This block runs 20400 to 20407, ending with Fail_Communications, so the 22 values from 20408
    /// to 20429 are free before the explicit 20430.
    /// </summary>
    Fail_UDP_Ping_Not_Returned = 20400,
    WD_REMOTE_FAIL_NOT_RESPONDING = Fail_UDP_Ping_Not_Returned,
    Fail_Auth,
    WDS_FAILED_AUTH = Fail_Auth,
    ERROR_05005 = Fail_Auth,
    Fail_Server_Discovery,
    WD_SERVER_FAIL_NOT_RESPONDING = Fail_Server_Discovery,
    SERVER_NOT_FOUND = Fail_Server_Discovery,
    Success_6053 = Fail_Server_Discovery,
    Fail_Permissions,
    WD_INSUFFICIENT_SETTINGS_RIGHTS = Fail_Permissions,
    Error_05001 = Fail_Permissions,
    Fail_Client_NotAvailableToAcquire,
    ERROR_06916 = Fail_Client_NotAvailableToAcquire,
    Fail_Client_Option_Disconnected,
    WDS_FAILED_REFUSED_MANAGEMENT_SERVICE_DISCOVERY = Fail_Client_Option_Disconnected,
    Fail_Retry,
    Fail_Communications,
    WD_FAIL_COMMUNICATION = Fail_Communications,

    /// <summary>
    /// Runs 20430 to 20433. The session group declared next jumps to 24040, and the domain
    /// controller group then returns to 20450, so values do not rise steadily through the
    /// declaration.
    /// </summary>
    Fail_Update_Already_In_Progress = 20430,
    WD_ALREADY_UPDATING = Fail_Update_Already_In_Progress,
    /// <summary>
    /// The name marks this as not an error, although it sits in the failure range. Callers cannot
    /// treat every value from 20200 up as a failure.
    /// </summary>
    Fail_Update_Version_UpToDate_NOERROR,
    WD_ALREADY_UPTODATE = Fail_Update_Version_UpToDate_NOERROR,
    WD_ERROR_UPDATER_NOT_NEEDED = Fail_Update_Version_UpToDate_NOERROR,
    Fail_Update_Connected_To_WMS,
    WDS_OPTIONS_SET_CONNECTED_TO_MGMT = Fail_Update_Connected_To_WMS,
    WD_ERROR_UPDATER_MANAGED = Fail_Update_Connected_To_WMS,
    Fail_Update_VersionCheckDownload,
    WD_FAIL_VERSIONCHECK_DOWNLOAD = Fail_Update_VersionCheckDownload,
    WD_ERROR_UPDATER_VERSION_CHECK_FAILED = Fail_Update_VersionCheckDownload,

    /// <summary>
    /// This group starts at 24040, outside the 20xxx ranges the other groups use. Its three members
    /// run 24040 to 24042.
    /// </summary>
    Fail_Session_Unrecognized = 24040,
    WD_SESSION_NOT_RECOGNIZED = Fail_Session_Unrecognized,
    RESULT_SESSION_RESTORE_FAILED = Fail_Session_Unrecognized,
    Fail_Session_Locked,
    WD_SESSION_LOCKED = Fail_Session_Locked,
    RESULT_BLOCKED_BY_APPLICATION = Fail_Session_Locked,
    Success_6041 = Fail_Session_Locked,
    Fail_Session_Takeover_Refused,
    WD_USER_BUSY_EDITING_OPTIONS = Fail_Session_Takeover_Refused,
    RESULT_SESSION_TAKEOVER_REFUSED = Fail_Session_Takeover_Refused,
    Success_6042 = Fail_Session_Takeover_Refused,

    // Domain Controller issues.
    Fail_DomainController = 20450,
    WD_FAIL_DOMAIN_CONTROLLER_NOT_AVILABLE = Fail_DomainController,
    Fail_DomainController_UserNotFound,
    WD_FAIL_USER_ACCOUNT_NOT_FOUND = Fail_DomainController_UserNotFound,
    Fail_DomainController_ResultEmpty,

    /// <summary>
    /// The license codes run 20500 to 20511, so the next explicit value, 20512, follows
    /// Fail_License_IncorrectKeycodeForDeactivation with no gap. A new license member added here
    /// would collide with Fail_InvalidPlugin.
    /// </summary>
    Fail_License_NotSufficient = 20500,
    WD_UNLICENSED_INSTALLTYPE = Fail_License_NotSufficient,
    Error_05000 = Fail_License_NotSufficient,
    Fail_License_IncorrectHardwareSignature,
    WD_LICENSE_CUSTOMERIDFAIL = Fail_License_IncorrectHardwareSignature,
    ERROR_INVALID_ACCESS = Fail_License_IncorrectHardwareSignature,
    Success_6045 = Fail_License_IncorrectHardwareSignature,
    Fail_License_IncorrectWindowsInstallation,
    WD_LICENSE_INSTALLIDFAIL = Fail_License_IncorrectWindowsInstallation,
    ERROR_FILE_EXISTS = Fail_License_IncorrectWindowsInstallation,
    Fail_License_CouldNotContactLicenseServer,
    WD_LICENSE_FAIL_CONTACT_SERVER = Fail_License_CouldNotContactLicenseServer,
    Fail_License_CouldNotDecodeLicenseHTTPResponse,
    WD_LICENSE_FAIL_DECODING = Fail_License_CouldNotDecodeLicenseHTTPResponse,
    Fail_License_CannotVerifyLicensePacket,
    WD_LICENSE_VERIFICATION_FAIL = Fail_License_CannotVerifyLicensePacket,
    Fail_License_Deactivated,
    WD_LICENSE_DEACTIVATED_ALREADY = Fail_License_Deactivated,
    Fail_License_AlreadyLicensed,
    WD_LICENSE_ACTIVATEDONOTHERKEYCODE = Fail_License_AlreadyLicensed,
    Success_6054 = Fail_License_AlreadyLicensed,
    ERROR_CDEVICE_NOT_AVAILABLE = Fail_License_AlreadyLicensed,
    Fail_License_Expired,
    WD_LICENSE_NOT_ACTIVATED = Fail_License_Expired,
    ERROR_NOT_LICENSED = Fail_License_Expired,
    Fail_License_Expired_EvaluationOver,
    WD_TRIAL_EXPIRED = Fail_License_Expired_EvaluationOver,
    Fail_License_NotValidForBuild,
    WD_LICENSE_EXPIRED = Fail_License_NotValidForBuild,
    ERROR_LICENSE_INVALID_STATE = Fail_License_NotValidForBuild,
    Fail_License_IncorrectKeycodeForDeactivation,
    WD_LICENSE_KEYCODE_MISMATCH_DEACTIVATE = Fail_License_IncorrectKeycodeForDeactivation,
    Success_6057 = Fail_License_IncorrectKeycodeForDeactivation,

    Fail_InvalidPlugin = 20512,
    WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID = Fail_InvalidPlugin,
    cs_s = Fail_InvalidPlugin,
    DATA_NOT_FOUND = Fail_InvalidPlugin,
    RC_PLUGIN_NOTFOUND = Fail_InvalidPlugin,

    /// <summary>
    /// Runs 20600 to 20610, ending with ExceptionCode_ThreadAbort. The next block holds
    /// ExceptionCode_IdentityNotMapped at 20700 and ExceptionCode_ArgumentException at 20701.
    /// </summary>
    ExceptionCode_Socket = 20600,
    WD_NO_SOCKET_AVAILABLE = ExceptionCode_Socket,
    ExceptionCode_Web,
    WD_REMOTE_CONNECTION_FAILED = ExceptionCode_Web,
    ExceptionCode_IO,
    ExceptionCode_Remoting,
    WD_NETWORK_CONNECTION_FAILED = ExceptionCode_Remoting,
    ExceptionCode_RemotingSecure,
    WD_CONNECTION_SECURITY_FAILED = ExceptionCode_RemotingSecure,
    ExceptionCode_Remoting_ClientFailedToSendUpdateToServer,
    WD_SERVER_NOT_ACCEPTING_UPDATES = ExceptionCode_Remoting_ClientFailedToSendUpdateToServer,
    ExceptionCode_InvalidCredential,
    ExceptionCode_Authentication,
    ExceptionCode_NullReference,
    ExceptionCode_ObjectDisposed,
    ExceptionCode_ThreadAbort,

    ExceptionCode_IdentityNotMapped = 20700,
    ExceptionCode_ArgumentException,

    /// <summary>
    /// These values are outcomes rather than failures: 20800 and 20801.
    /// </summary>
    Change_Notified = 20800,
    /// <summary>
    /// Takes 20801 from implicit numbering after Change_Notified.
    /// </summary>
    Stopped_By_StopFlag
}

/// <summary>
/// Each callback returns a WelbeTix, so the caller reads the outcome as a code. The callbacks
/// differ only in the arguments they are given.
/// </summary>
public delegate WelbeTix ResultCallback();
/// <summary>
/// The ref parameter lets the callee assign a new string that the caller sees after the call
/// returns.
/// </summary>
public delegate WelbeTix RefStringResultCallback(ref String value);
public delegate WelbeTix StringPairResultCallback(String first, String second);
public delegate WelbeTix BoolResultCallback(bool value);
public delegate WelbeTix StringResultCallback(String value);
public delegate WelbeTix StringIntResultCallback(String value, int number);

/// <summary>
/// These three return nothing, so, unlike the callbacks above, they carry no result code back to
/// the caller.
/// </summary>
public delegate void ShutdownSettingHandler(ShutdownSetting setting);
public delegate void NotifyHandler(object sender, EventArgs args);
public delegate void SignalHandler(object state);

[Serializable]
public enum WDLogLevel : int
{
    /// <summary>
    /// The levels start at 21000, so they cannot be mistaken for WelbeTix codes, which stop before
    /// that. The order runs from Terminate to Diagnostic, the most verbose, ending at 21006.
    /// </summary>
    UNINITIALIZED = 0,

    Terminate = 21000,
    ExSpecial,
    ExKnown,
    /// <summary>
    /// Error is 21003, after Terminate, ExSpecial and ExKnown at 21000 to 21002, and every alias
    /// below shares it.
    /// </summary>
    Error,
    Gen_Error = Error,
    ll_Error = Error,
    e_WD_LEVEL_ERROR = Error,
    Error_3 = Error,
    UNEXPECTED_ERROR = Error,
    ERROR = Error,
    /// <summary>
    /// Info is 21004 because the member above, ERROR, is 21003. Detail follows as 21005 and
    /// Diagnostic as 21006 in the same way.
    /// </summary>
    Info,
    Warning = Info,
    Gen_Warning_NonCritical = Info,
    Stats_Drive_Not_Ready = Info,
    ll_Highlight = Info,
    ll_UnusualCondition = Info,
    e_WD_LEVEL_EVENT = Info,
    INFO = Info,
    WARN = Info,
    INFORM = Info,
    LOG_INFORM = Info,
    LOG_NOTICE = Info,
    LOG_WARNING = Info,
    INFO_CLIENT = Info,
    WD_LOGLEVEL_INFO = Info,
    WARNING = Info,
    GUI = Info,
    WD_DLL_INFO_1 = Info,
    Detail,
    e_WD_LEVEL_INFO = Detail,
    Info_5 = Detail,
    VERBOSE5 = Detail,
    LL_LOW = Detail,
    e6_d = Detail,
    DETAIL = Detail,
    WD_LL_DEBUG_1 = Detail,
    Diagnostic,
    Gen_Debug = Diagnostic,
    Debug = Diagnostic,
    DEBUG = Diagnostic,
    Fine_6 = Diagnostic,
    VERBOSE6 = Diagnostic,
    DEBUG_DETAIL = Diagnostic,
    Verbose = Diagnostic,
    LOG_DEBUG = Diagnostic,
    WD_LL_DEBUG_2 = Diagnostic,
}

[Serializable]
public enum ValidationTypeSettings
{
    /// <summary>
    /// NONE and its alias None are 0, but only NONE carries an XmlEnum name. PATH is 1 because it
    /// follows None, and REGISTRYPATH is 2.
    /// </summary>
    [XmlEnum(Name = "NONE")] NONE,
    None = NONE,
    [XmlEnum(Name = "PATH")] PATH,
    [XmlEnum(Name = "REGISTRYPATH")] REGISTRYPATH
}

[Serializable]
public enum WDApps : int
{
    /// <summary>
    /// Zero marks an unset application, and Client is 1.
    /// </summary>
    UNINITIALIZED = 0,
    /// <summary>
    /// Client is 1 and the count runs to ShellClean at 7. WDClean shares 7, and Setup is 8 because
    /// it follows that alias.
    /// </summary>
    Client,
    ControlPanel,
    Notify,
    WMS,
    WMC,
    CleanStart,
    ShellClean,
    WDClean = ShellClean,
    Setup
}

[Serializable]
public enum WDDataGridType : int
{
    /// <summary>
    /// LIST is 0 and CHECKLIST is 1; the aliases Bool and CheckBoxes share 1 but have no XmlEnum
    /// name. CHECKLISTINFO is 2, because it follows CheckBoxes, and the count runs up to EREGISTRY
    /// at 7.
    /// </summary>
    [XmlEnum(Name = "LIST")] LIST,
    [XmlEnum(Name = "CHECKLIST")] CHECKLIST,
    Bool = CHECKLIST,
    CheckBoxes = CHECKLIST,
    [XmlEnum(Name = "CHECKLISTINFO")] CHECKLISTINFO,
    [XmlEnum(Name = "ELIST")] ELIST,
    [XmlEnum(Name = "EFILE")] EFILE,
    [XmlEnum(Name = "EPATH")] EPATH,
    [XmlEnum(Name = "EPATHMASK")] EPATHMASK,
    [XmlEnum(Name = "EREGISTRY")] EREGISTRY
}

[Serializable]
public enum WDAccountType : int
{
    /// <summary>
    /// User is 0, so a default WDAccountType reads as User; unlike WDApps, there is no separate
    /// unset member. Administrator is 1, BuiltInAdministrator 2 and LocalSystem 3.
    /// </summary>
    User,
    eUnknown = User,
    Administrator,
    eAdministrator = Administrator,
    BuiltInAdministrator,
    eAdministrators = BuiltInAdministrator,
    LocalSystem,
    eLocalSystem = LocalSystem
}

/// <summary>
/// The numeric value equals the phase number, Phase00 through Phase11, because of the implicit 0 to
/// 11 numbering.
/// </summary>
[Serializable]
public enum OperationCode : int
{
    /// <summary>
    /// Phase01 to Phase04 each carry two aliases from different schemes: for example, Evaluation
    /// and Home are both 1, so a stored value cannot tell them apart. Phase06 to Phase11 have no
    /// aliases.
    /// </summary>
    Phase00,
    Unlicensed = Phase00,
    Phase01,
    Evaluation = Phase01,
    Home = Phase01,
    Phase02,
    LimitedEvaluation = Phase02,
    HomeSecure = Phase02,
    Phase03,
    ExpiringSoon = Phase03,
    Corporate = Phase03,
    Phase04,
    Registered = Phase04,
    CorporateSecure = Phase04,
    Phase05,
    Perpetual = Phase05,
    Phase06,
    Phase07,
    Phase08,
    Phase09,
    Phase10,
    Phase11
}
