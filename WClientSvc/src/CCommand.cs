using System;
using System.Collections.Generic;
using System.Net;

/// <summary>
/// A command sent to the service over remoting and returned to the sender with its answer.
/// </summary>
[Serializable]
public class CCommand
{
    public enum CommandType
    {
        Command_TestConnection,
        ECMD_UI_REFRESH_INITIATE = Command_TestConnection,
        Command_TestAccess,
        Command_TestDebugging,
        Command_CacheThreadSecurity,
        ECMD_CLIENT_SECURITY_UPDATE = Command_CacheThreadSecurity,
        Command_SetWMSGuid,
        Command_Install,
        ServerDisconnect = Command_Install,
        Command_RegisterClient,
        SESSION_ALLDONE = Command_RegisterClient,
        Command_RegisterOrActivateServer1,
        Command_ActivateOrDeactivateMsi,
        Command_LicenseValidateProfile1,
        Command_RegisterOrActivateProfile1,
        Command_LicenseValidateServer1,
        COMPLETE_HOST_SESSIONCHANGE = Command_LicenseValidateServer1,
        Command_ConstructLicenseAuthPacket1,
        Command_GetCleanLog,
        Command_ExternalProgramLog,
        COMMAND_GUI_ToClient = Command_ExternalProgramLog,
        Command_DeRegisterThis,
        Command_GetControlPanelPort,
        Command_CheckAccess2,
        Command_GetListing2,
        Command_Notify,
        ECMD_NOTIFY_FORM_CLOSING = Command_Notify,
        Command_SimulateCleanStartApp,
        CleanStart_ChangeCleaningAndShutdownType = Command_SimulateCleanStartApp,
        Command_SimulateCleanStartFile,
        Command_StartCleaning_Now,
        StartCleanThisUser = Command_StartCleaning_Now,
        ECMD_CLIENT_SHUTDOWN_AND_CLEAN = Command_StartCleaning_Now,
        Command_StartCleaning_OnceOnly_Now,
        StartCleanThisUserAndSystem = Command_StartCleaning_OnceOnly_Now,
        Command_StartCleaning_OnceOnly_AtLogoff,
        SCHEDULE_1_DUE = Command_StartCleaning_OnceOnly_AtLogoff,
        CleanStart_NewCleanerAllUsersCleanCommand = Command_StartCleaning_OnceOnly_AtLogoff,
        StartCleanAllUsers = Command_StartCleaning_OnceOnly_AtLogoff,
        ECMD_CLIENT_SHUTDOWN = Command_StartCleaning_OnceOnly_AtLogoff,
        Command_StartCleaning_OnceOnly_AtShutdown,
        SCHEDULES_1_AND_2_DUE = Command_StartCleaning_OnceOnly_AtShutdown,
        CleanStart_NewCleanerAllUsersClean_SystemCleaning = Command_StartCleaning_OnceOnly_AtShutdown,
        StartCleanAllUsersAndSystem = Command_StartCleaning_OnceOnly_AtShutdown,
        ECMD_CLIENT_RESTART_AND_CLEAN = Command_StartCleaning_OnceOnly_AtShutdown,
        Command_StartCleaning_Manual,
        SCHEDULE_2_DUE = Command_StartCleaning_Manual,
        CleanStart_NewCleaningCleanerShutdownSystemClean = Command_StartCleaning_Manual,
        CleanStart_CleanerAllUsersRegistry = Command_StartCleaning_Manual,
        StartCleanSystem = Command_StartCleaning_Manual,
        Command_StopCleaning,
        StopProcessing = Command_StopCleaning,
        ECMD_CLIENT_CANCEL_CURRENT_OPERATION = Command_StopCleaning,
        Command_Install_MsiPlatformSpecific,
        Command_ClearSystemCaches,
        CheckForUpdates = Command_ClearSystemCaches,
        Command_GetClientStatus,
        MISCommands_GetMinimalSettings = Command_GetClientStatus,
        COMMAND_GUI = Command_GetClientStatus,
        Command_BackupPrepare,
        QueryBackup = Command_BackupPrepare,
        Command_BackupRestore,
        RestoreClient = Command_BackupRestore,
        Command_BackupFinalize,
        BackupClient = Command_BackupFinalize,
        Command_ConstructLicenseAuthPacket1_BeforeActivation,
        Command_ConstructLicenseAuthPacket1_BeforeDeactivation,
        Command_ConstructLicenseAuthPacket1_AfterDeactivation,
        Command_ActivateOrDeactivateMsi__IssueLicenseAuth,
        AGENT_SERVER_COMMAND
    }

    public enum SessionTakeover
    {
        None,
        USE_OPTIONS,
        ALLOW,
        DENY,
        Start_Monitoring,
        Do_Forced_TAKEOVER,
        Takeover_License
    }

    public enum CommandStatus
    {
        AwaitingCommand,
        WaitingToSend,
        Sending,
        UIOpen,
        Completed,
        Failed
    }

    public delegate WelbeTix dPassMeRef(ref CCommand command);

    public CommandType commandType;
    public WDApps issuer;
    public string issuerGuidStr;
    public IPAddress sourceIP;
    public AuthStatus authStatus;
    public int sessionID;
    public string sessionGuidStr;
    public int sessionLengthMilliseconds;
    public SessionTakeover sessionTakeover;
    public TimeSpan tsSessionTakeoverGrace;
    public WDApps blockingCommandIssuer;
    public string accountName_Authenticated;
    public string accountName_ForOptions;
    public string accountName_ForCheckAccess;
    public string portName_UserAppIPC;
    public string activeControlPanelIPCPort;
    public string newWmsGuidStr;
    public bool regenerateClientKeyPair;
    public CLogRequest cLogRequest;
    public string externalProgramLog;
    public string externalProgramLogSum;
    public List<string> pathsToCheck;
    public string errorVerbose_TerminatedWithCRLF;
    public bool hideAutomaticMbxFailureDescription;
    public CGetListing getListing;
    public CNotifyFormCloseInfo notifyFormCloseInfo;
    public CCleanCoreOrder cleanStartOrder;
    public string configOrNull;
    public CShutdownInfo shutdownInfo;
    public byte[] clientInstaller_MSI_PlatformSpecific;
    public COptionsMiniSet optionsMiniSet;
    public CBackupData backupData;
    public clr0 licenseRequest;
    public clap01 licenseAuthPacket;
    public string keyCode;
    public CCommandCPL commandCPL;
    public CCommandNotify commandNotify;

    public CCommand(CommandType commandType)
    {
        this.commandType = commandType;
    }
}
