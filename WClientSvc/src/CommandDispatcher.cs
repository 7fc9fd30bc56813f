/*
 * Receives a command from a local app or a remote management caller, decides how far the caller
 * may be trusted, runs the matching handler and then tells the user apps what changed.
 * ProcessCommand is the entry point. It records the caller's IPC port, registers the current user,
 * applies a free-space check to a few commands and hands on to ExecuteAuthorized. From there the
 * path runs through ExecuteWithAuthCheck, which authenticates listed commands, to ExecuteCommand,
 * which checks account names, handles licence session takeover and closes or keeps the server
 * session. DispatchCommand then picks one Handle method. Much of the state is shared through
 * ClientCore statics, such as ShutdownInfo, PendingCleaningType and ClientStatusInfo, and those
 * reads and writes are guarded by ClientCore.StatusLock.
 */
using System;
using WDBase;
using System.Collections.Generic;
using System.Security.Principal;
using Microsoft.Win32;

/// <summary>
/// Holds no fields of its own; every method works on the CCommand passed by ref and on shared
/// ClientCore state. Each layer catches its own exceptions, logs them and turns them into
/// Error_06016, so one failing handler never escapes to the caller as an exception.
/// </summary>
public class CommandDispatcher
{
    /// <summary>
    /// Public entry point for an incoming command. Its result is whatever the deeper layers return,
    /// or Error_06016 if anything here throws.
    /// </summary>
    public WelbeTix ProcessCommand(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            FileLogger.LogFormatted(WDLogLevel.Fine_6, "Command received: {0} from {1}", command.commandType, command.issuer);

            // Only ControlPanel and Notify supply an IPC port to call back on, so only their port
            // is stored. This happens before any authentication, so the port is recorded even if
            // the command itself is later refused.
            if ((command.issuer == WDApps.ControlPanel) || (command.issuer == WDApps.Notify))
            {
                StoreUserAppPort(ref command);
            }
            // Runs for every issuer. UpgradeCallerPrivileges registers the current user only for
            // the user-facing apps, and on failure it logs the error itself.
            UpgradeCallerPrivileges(ref command);

            switch (command.commandType)
            {
                // These four commands need room in the app folder. When
                // EventLogger.HasEnoughFreeSpace reports anything other than Success, they are
                // refused with ERROR_06928 and never reach authorization. Every other command
                // skips the check.
                case CCommand.CommandType.Command_ActivateOrDeactivateMsi:
                case CCommand.CommandType.Command_LicenseValidateProfile1:
                case CCommand.CommandType.Command_GetCleanLog:
                case CCommand.CommandType.Command_ClearSystemCaches:
                    if (EventLogger.HasEnoughFreeSpace(AppEnvironment.AppFolder) != WelbeTix.Success) result = WelbeTix.ERROR_06928;
                    else result = this.ExecuteAuthorized(ref command);
                    break;
                default:
                    result = this.ExecuteAuthorized(ref command);
                    break;
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Gate on remote management callers. For WMS and WMC issuers, the STokens.WMS_CONNECT option
    /// decides whether their commands are accepted. For all other issuers b_secure stays true and
    /// the gate is open.
    /// </summary>
    public WelbeTix ExecuteAuthorized(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        bool b_secure = true;

        // If the option is false, every WMS or WMC command is rejected with Error_05001 before any
        // authentication runs.
        if (command.issuer == WDApps.WMS || command.issuer == WDApps.WMC)
        {
            ((COptions_Base)ClientCore.AccountSidResolver).Get(STokens.WMS_CONNECT, out b_secure);
        }

        if (b_secure)
        {
            result = this.ExecuteWithAuthCheck(ref command);
        }
        else
        {
            result = WelbeTix.Error_05001;
        }

        return result;

    }

    /// <summary>
    /// Sorts commands into two groups. The listed ones must authenticate and then meet a minimum
    /// privilege level. The rest are executed at once with authStatus stamped as
    /// CALLER_AUTH_SYSTEM. The result starts as Error_06016 and stays there only if the switch
    /// throws before assigning anything.
    /// </summary>
    public WelbeTix ExecuteWithAuthCheck(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Error_06016;
        try
        {
            switch (command.commandType)
            {
                case CCommand.CommandType.Command_Install:
                case CCommand.CommandType.Command_LicenseValidateServer1:
                case CCommand.CommandType.Command_RegisterClient:
                case CCommand.CommandType.Command_RegisterOrActivateServer1:
                case CCommand.CommandType.Command_ActivateOrDeactivateMsi:
                case CCommand.CommandType.Command_LicenseValidateProfile1:
                case CCommand.CommandType.Command_RegisterOrActivateProfile1:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1:
                case CCommand.CommandType.Command_GetCleanLog:
                case CCommand.CommandType.Command_DeRegisterThis:
                case CCommand.CommandType.Command_GetControlPanelPort:
                case CCommand.CommandType.Command_CheckAccess2:
                case CCommand.CommandType.Command_GetListing2:
                case CCommand.CommandType.Command_SimulateCleanStartApp:
                case CCommand.CommandType.Command_Install_MsiPlatformSpecific:
                case CCommand.CommandType.Command_ClearSystemCaches:
                case CCommand.CommandType.Command_BackupPrepare:
                case CCommand.CommandType.Command_BackupRestore:
                case CCommand.CommandType.Command_BackupFinalize:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeActivation:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeDeactivation:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_AfterDeactivation:
                case CCommand.CommandType.Command_ActivateOrDeactivateMsi__IssueLicenseAuth:
                    // Authenticate sets command.authStatus and returns Success only for a
                    // recognised caller. On any other code the command is not run, and that code
                    // is returned unchanged.
                    result = this.Authenticate(ref command);
                    if (result == WelbeTix.Success)
                    {
                        // This inner list is the admin-only subset of the commands above. For
                        // example, Install or BackupRestore from a caller that only reached
                        // CALLER_AUTH_USER throws here, and the catch below turns that into
                        // Error_06016. Commands such as RegisterClient, GetCleanLog, CheckAccess2
                        // or GetListing2 need only user level.
                        switch (command.commandType)
                        {
                            case CCommand.CommandType.Command_Install:
                            case CCommand.CommandType.Command_LicenseValidateProfile1:
                            case CCommand.CommandType.Command_ClearSystemCaches:
                            case CCommand.CommandType.Command_BackupPrepare:
                            case CCommand.CommandType.Command_BackupRestore:
                            case CCommand.CommandType.Command_BackupFinalize:
                            case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeActivation:
                            case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeDeactivation:
                            case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_AfterDeactivation:
                            case CCommand.CommandType.Command_ActivateOrDeactivateMsi__IssueLicenseAuth:
                                if (command.authStatus < AuthStatus.CALLER_AUTH_ADMIN)
                                {
                                    throw new WDException(String.Format("Assert A failed wd_retval {0} Status {1}", result.ToString(), command.authStatus.ToString()));
                                }
                                break;
                            default:
                                break;
                        }

                        // Second floor, applied to every authenticated command: at least
                        // CALLER_AUTH_USER. The exception message carries the result and status
                        // for the log.
                        if (command.authStatus < AuthStatus.CALLER_AUTH_USER)
                        {
                            throw new WDException(String.Format("Assert failure, no auth for User, wd_retval {0} Status {1}", result.ToString(), command.authStatus.ToString()));
                        }

                        result = this.ExecuteCommand(ref command);
                    }
                    break;

                default:
                    // Commands outside the authenticated list get this status. Later checks in
                    // ExecuteCommand and the handlers that compare against CALLER_AUTH_ADMIN see
                    // this value.
                    command.authStatus = AuthStatus.CALLER_AUTH_SYSTEM;
                    result = this.ExecuteCommand(ref command);
                    break;
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;
    }

    /// <summary>
    /// Public path that runs a command as the service itself. It overwrites issuer, issuerGuidStr
    /// and authStatus, so whatever the caller put in those fields is ignored. It skips the
    /// free-space check, the WMS_CONNECT gate and Authenticate, and goes straight to
    /// ExecuteCommand.
    /// </summary>
    public WelbeTix ExecuteAsSystem(ref CCommand command)
    {
        command.issuer = AppEnvironment.CurrentApp;
        command.issuerGuidStr = AppEnvironment.ActiveSettingsName;
        command.authStatus = AuthStatus.CALLER_AUTH_ADMIN;
        return this.ExecuteCommand(ref command);
    }

    /// <summary>
    /// Core execution step after authorization. It validates account names, routes the command
    /// through one of three groups (plain dispatch, session takeover, blocking-session check), then
    /// closes or keeps the server session and queues client updates depending on the outcome.
    /// </summary>
    private WelbeTix ExecuteCommand(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Error_06016;
        try
        {
            // Must run first. It fills accountName_Authenticated and defaults
            // accountName_ForOptions, and handlers such as HandleCacheThreadSecurity read those
            // fields. A rule violation throws, and the catch below makes the whole command fail
            // with Error_06016.
            ValidateAccountNames(ref command);

            // Any command type missing from all three groups below throws "not yet correctly
            // switched". A new command type therefore has to be added here as well as in
            // DispatchCommand, or it always fails with Error_06016.
            switch (command.commandType)
            {
                case CCommand.CommandType.Command_TestConnection:
                case CCommand.CommandType.Command_TestAccess:
                case CCommand.CommandType.Command_TestDebugging:
                case CCommand.CommandType.Command_CacheThreadSecurity:
                case CCommand.CommandType.Command_SetWMSGuid:
                case CCommand.CommandType.Command_Install:
                case CCommand.CommandType.Command_RegisterClient:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1:
                case CCommand.CommandType.Command_GetCleanLog:
                case CCommand.CommandType.Command_ExternalProgramLog:
                case CCommand.CommandType.Command_DeRegisterThis:
                case CCommand.CommandType.Command_GetControlPanelPort:
                case CCommand.CommandType.Command_CheckAccess2:
                case CCommand.CommandType.Command_GetListing2:
                case CCommand.CommandType.Command_Notify:
                case CCommand.CommandType.Command_SimulateCleanStartApp:
                case CCommand.CommandType.Command_StartCleaning_Now:
                case CCommand.CommandType.Command_StartCleaning_OnceOnly_Now:
                case CCommand.CommandType.Command_StartCleaning_OnceOnly_AtShutdown:
                case CCommand.CommandType.Command_StartCleaning_OnceOnly_AtLogoff:
                case CCommand.CommandType.Command_StartCleaning_Manual:
                case CCommand.CommandType.Command_StopCleaning:
                case CCommand.CommandType.Command_Install_MsiPlatformSpecific:
                case CCommand.CommandType.Command_SimulateCleanStartFile:
                case CCommand.CommandType.Command_GetClientStatus:
                    result = this.DispatchCommand(ref command);
                    break;

                // Licence and backup commands first pass through ServerLink.HandleSessionTakeover.
                // Only a plain Success from that step, directly or after the takeover below, lets
                // the command reach DispatchCommand.
                case CCommand.CommandType.Command_LicenseValidateServer1:
                case CCommand.CommandType.Command_RegisterOrActivateServer1:
                case CCommand.CommandType.Command_LicenseValidateProfile1:
                case CCommand.CommandType.Command_RegisterOrActivateProfile1:
                case CCommand.CommandType.Command_ClearSystemCaches:
                case CCommand.CommandType.Command_BackupPrepare:
                case CCommand.CommandType.Command_BackupRestore:
                case CCommand.CommandType.Command_BackupFinalize:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeActivation:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeDeactivation:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_AfterDeactivation:
                case CCommand.CommandType.Command_ActivateOrDeactivateMsi__IssueLicenseAuth:
                    result = ClientCore.ServerLink.HandleSessionTakeover(ref command);
                    // Success_6041 is the only result that leads into takeover handling. Which
                    // branch runs depends on command.sessionTakeover. A sessionTakeover value not
                    // listed below leaves result at Success_6041, so the command is not
                    // dispatched.
                    if (result == WelbeTix.Success_6041)
                    {
                        switch (command.sessionTakeover)
                        {
                            // Waiting for a session requires CALLER_AUTH_ADMIN. The control panel
                            // is told to start monitoring before polling begins.
                            case CCommand.SessionTakeover.Start_Monitoring:
                                if (command.authStatus < AuthStatus.CALLER_AUTH_ADMIN) throw new WDException("You must be admin to wait for session takeover");
                                CCommandCPL command_Monitoring = new CCommandCPL(CCommandCPL.CommandType.StartMonitoringSessionTakeover);
                                ClientCore.ClientService.SendControlPanelCommand(command_Monitoring);
                                // The deadline is the current time plus
                                // command.tsSessionTakeoverGrace. For example, a grace of 5
                                // seconds with the 500 ms sleep gives roughly ten polls before the
                                // deadline passes.
                                DateTime monitoringEnd = DateTime.Now.Add(command.tsSessionTakeoverGrace);
                                // Polls every 500 ms. The loop keeps going only while the query
                                // returns Success_6041. Once the deadline has passed and the
                                // result is anything other than Success_6042, the session is taken
                                // by force and the loop ends with that result. Any other result
                                // before the deadline, including Success_6042, simply leaves the
                                // loop with that value.
                                do
                                {
                                    System.Threading.Thread.Sleep(500);
                                    result = ClientCore.ServerLink.HandleSessionTakeover(ref command);
                                    if (result != WelbeTix.Success_6042)
                                    {
                                        if (DateTime.Compare(DateTime.Now, monitoringEnd) > 0)
                                        {
                                            result = this.ForceSessionTakeover(ref command);
                                            break;
                                        }

                                    }
                                    
                                }
                                while (result == WelbeTix.Success_6041);
                                break;
                            // An explicit takeover request skips the waiting and forces the
                            // takeover at once.
                            case CCommand.SessionTakeover.Takeover_License:
                                result = this.ForceSessionTakeover(ref command);
                                break;
                        }
                    }
                    // Success here comes from HandleSessionTakeover or ForceSessionTakeover. Any
                    // other code, including the numbered Success_ codes, skips dispatch and is
                    // returned to the caller.
                    if (result == WelbeTix.Success) result = this.DispatchCommand(ref command);
                    break;

                // This command checks for a blocking session and only proceeds on plain Success.
                // Unlike the group above, it never tries a takeover.
                case CCommand.CommandType.Command_ActivateOrDeactivateMsi:
                    result = ClientCore.ServerLink.CheckBlockingSession(ref command);
                    if (result == WelbeTix.Success)
                    {
                        result = this.DispatchCommand(ref command);
                    }
                    break;

                default:
                    throw new WDException("Unknown command not yet correctly switched: " + command.commandType.ToString());
            }

            // Session cleanup depends on the outcome. On success, only the licence and backup
            // commands listed below close a matching server session. On failure, every command
            // closes it except CheckAccess2 and GetListing2, so a failed check or listing leaves
            // an open session in place.
            if (result == WelbeTix.Success)
            {
                switch (command.commandType)
                {
                    case CCommand.CommandType.Command_LicenseValidateProfile1:
                    case CCommand.CommandType.Command_ClearSystemCaches:
                    case CCommand.CommandType.Command_BackupPrepare:
                    case CCommand.CommandType.Command_BackupRestore:
                    case CCommand.CommandType.Command_BackupFinalize:
                    case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeActivation:
                    case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeDeactivation:
                    case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_AfterDeactivation:
                    case CCommand.CommandType.Command_ActivateOrDeactivateMsi__IssueLicenseAuth:
                        ClientCore.ServerLink.CloseSessionIfMatching(command);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (command.commandType)
                {
                    case CCommand.CommandType.Command_CheckAccess2:
                    case CCommand.CommandType.Command_GetListing2:
                        break;
                    default:
                        ClientCore.ServerLink.CloseSessionIfMatching(command);
                        break;
                }
            }

            // Client updates go out only after a plain Success. Numbered Success_ results count as
            // failures here and only produce the log line.
            if (result == WelbeTix.Success)
            {
                NotifyClientsAfterCommand(command);
            }
            else
            {
                FileLogger.LogFormatted(WDLogLevel.Fine_6, "Not sending updates after completion, because command failed: " + command.commandType.ToString());
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Forces a takeover by rewriting command.sessionTakeover to Takeover_License and calling
    /// HandleSessionTakeover again. This changes the caller's command as a side effect. Only on
    /// Success is the control panel told to stop its monitoring display.
    /// </summary>
    private WelbeTix ForceSessionTakeover(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;

        command.sessionTakeover = CCommand.SessionTakeover.Takeover_License;
        result = ClientCore.ServerLink.HandleSessionTakeover(ref command);
        if (result == WelbeTix.Success)
        {
            ClientCore.ClientService.SendControlPanelCommand(new CCommandCPL(CCommandCPL.CommandType.TerminateMonitoringSessionTakeover));
        }
        else
        {
            FileLogger.LogFormatted(WDLogLevel.Fine_6, "Failed to force session, user not notified");
        }
        return result;
    }

    /// <summary>
    /// Maps each command type to its Handle method. Every command type that ExecuteCommand lets
    /// through needs a case here, or it throws "Unknown commandType" and the catch returns
    /// Error_06016.
    /// </summary>
    private WelbeTix DispatchCommand(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            switch (command.commandType)
            {
                case CCommand.CommandType.Command_TestConnection:
                    result = this.HandleTestConnection(ref command);
                    break;

                case CCommand.CommandType.Command_TestAccess:
                    result = this.HandleTestAccess(ref command);
                    break;

                // These two types succeed without doing any work. LicenseValidateServer1 still had
                // to pass the session takeover step in ExecuteCommand to get here.
                case CCommand.CommandType.Command_TestDebugging:
                case CCommand.CommandType.Command_LicenseValidateServer1:
                    result = WelbeTix.Success;
                    break;

                case CCommand.CommandType.Command_CacheThreadSecurity:
                    result = this.HandleCacheThreadSecurity(ref command);
                    break;

                case CCommand.CommandType.Command_SetWMSGuid:
                    result = this.HandleSetWmsGuid(ref command);
                    break;

                case CCommand.CommandType.Command_Install:
                    result = this.HandleInstall(ref command);
                    break;

                case CCommand.CommandType.Command_RegisterClient:
                    result = this.HandleRegisterClient(ref command);
                    break;

                case CCommand.CommandType.Command_RegisterOrActivateServer1:
                    result = this.HandleRegisterOrActivateServer(ref command);
                    break;

                case CCommand.CommandType.Command_ActivateOrDeactivateMsi:
                    result = this.HandleActivateOrDeactivateMsi(ref command);
                    break;

                case CCommand.CommandType.Command_LicenseValidateProfile1:
                    result = this.HandleLicenseValidate(ref command);
                    break;

                case CCommand.CommandType.Command_RegisterOrActivateProfile1:
                    result = this.HandleRegisterOrActivateProfile(ref command);
                    break;

                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1:
                    result = this.HandleConstructLicenseAuthPacket(ref command);
                    break;

                case CCommand.CommandType.Command_GetCleanLog:
                    result = this.HandleGetCleanLog(ref command);
                    break;

                case CCommand.CommandType.Command_ExternalProgramLog:
                    result = this.HandleExternalProgramLog(ref command);
                    break;

                case CCommand.CommandType.Command_DeRegisterThis:
                    result = this.HandleDeRegisterThis(ref command);
                    break;

                case CCommand.CommandType.Command_GetControlPanelPort:
                    result = this.HandleGetControlPanelPort(ref command);
                    break;

                case CCommand.CommandType.Command_CheckAccess2:
                    result = this.HandleCheckAccess(ref command);
                    break;

                case CCommand.CommandType.Command_GetListing2:
                    result = this.HandleGetListing(ref command);
                    break;

                case CCommand.CommandType.Command_Notify:
                    result = this.HandleNotify(ref command);
                    break;

                case CCommand.CommandType.Command_SimulateCleanStartApp:
                    result = this.HandleSimulateCleanStartApp(ref command);
                    break;

                case CCommand.CommandType.Command_StartCleaning_Now:
                case CCommand.CommandType.Command_StartCleaning_OnceOnly_Now:
                case CCommand.CommandType.Command_StartCleaning_OnceOnly_AtShutdown:
                case CCommand.CommandType.Command_StartCleaning_OnceOnly_AtLogoff:
                case CCommand.CommandType.Command_StartCleaning_Manual:
                    result = this.HandleStartCleaning(ref command);
                    break;

                case CCommand.CommandType.Command_StopCleaning:
                    result = this.HandleStopCleaning(ref command);
                    break;

                case CCommand.CommandType.Command_Install_MsiPlatformSpecific:
                    result = this.HandleInstallMsiPlatformSpecific(ref command);
                    break;

                case CCommand.CommandType.Command_SimulateCleanStartFile:
                    result = this.HandleSimulateCleanStartFile(ref command);
                    break;

                case CCommand.CommandType.Command_ClearSystemCaches:
                    result = this.HandleClearSystemCaches(ref command);
                    break;

                case CCommand.CommandType.Command_GetClientStatus:
                    result = this.HandleGetClientStatus(ref command);
                    break;

                case CCommand.CommandType.Command_BackupPrepare:
                    result = this.HandleBackupPrepare(ref command);
                    break;

                case CCommand.CommandType.Command_BackupRestore:
                    result = this.HandleBackupRestore(ref command);
                    break;

                case CCommand.CommandType.Command_BackupFinalize:
                    result = this.HandleBackupFinalize(ref command);
                    break;

                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeActivation:
                    result = this.HandleLicenseBeforeActivation(ref command);
                    break;

                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeDeactivation:
                    result = this.HandleLicenseBeforeDeactivation(ref command);
                    break;

                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_AfterDeactivation:
                    result = this.HandleLicenseAfterDeactivation(ref command);
                    break;

                case CCommand.CommandType.Command_ActivateOrDeactivateMsi__IssueLicenseAuth:
                    result = this.HandleIssueLicenseAuth(ref command);
                    break;

                default:
                    throw new WDException("Unknown commandType: " + command.commandType.ToString());
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Thin wrapper that returns AuthenticateCaller's result unchanged.
    /// </summary>
    private WelbeTix Authenticate(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;

        result = this.AuthenticateCaller(ref command);

        return result;
    }

    /// <summary>
    /// Sets command.authStatus from the request. It starts at ANONYMOUS, becomes CALLER_AUTH_USER
    /// for a command whose sourceIP is IPAddress.Any, and becomes CALLER_AUTH_ADMIN when
    /// issuerGuidStr is non-empty and equals the stored wmsGuidStr. If neither matches, the status
    /// stays ANONYMOUS and the method returns ERROR_05005.
    /// </summary>
    private WelbeTix AuthenticateCaller(ref CCommand command)
    {
        WelbeTix result = WelbeTix.ERROR_05005;
        try
        {
            command.authStatus = AuthStatus.ANONYMOUS;

            // The IPAddress.Any case is tried first, so a command that has both that address and a
            // matching GUID ends at user level here. The elevation check below may then raise it
            // to admin.
            if (command.sourceIP == System.Net.IPAddress.Any)
            {
                command.authStatus = AuthStatus.CALLER_AUTH_USER;
                result = WelbeTix.Success;
            }
            else if (!string.IsNullOrEmpty(command.issuerGuidStr) && command.issuerGuidStr == ClientCore.ClientStatusInfo.wmsGuidStr)
            {
                command.authStatus = AuthStatus.CALLER_AUTH_ADMIN;
                result = WelbeTix.Success;
            }


            // Only an unrecognised caller is logged. The log records the command type, issuer and
            // GUID that failed.
            if (command.authStatus == AuthStatus.ANONYMOUS)
            {
                FileLogger.LogFormatted(WDLogLevel.Error_3, "A remote command to the service failed system authentication with parameters 0:{0} 1:{1} 2:{2}. The data sent from the server was incorrect", command.commandType.ToString(), command.issuer.ToString(), command.issuerGuidStr);
            }
            else
            {
                // A user-level caller becomes admin when ElevationChecker.GetElevation returns
                // Success. Callers already at admin skip this check.
                if (command.authStatus < AuthStatus.CALLER_AUTH_ADMIN)
                {
                    if (ElevationChecker.GetElevation() == WelbeTix.Success)
                    {
                        command.authStatus = AuthStatus.CALLER_AUTH_ADMIN;
                    }
                }
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;
    }

    /// <summary>
    /// Enforces rules on the two account-name fields a caller may supply. Admins may name any
    /// account. Non-admins may only leave a field empty or name themselves, or the method throws.
    /// For example, a non-admin signed in as one account who asks for another account's options
    /// fails here, and ExecuteCommand turns that into Error_06016.
    /// </summary>
    private static void ValidateAccountNames(ref CCommand command)
    {
        // Overwrites anything the caller sent. The name comes from the identity of the thread that
        // runs the command, and every comparison below uses it.
        command.accountName_Authenticated = WindowsIdentity.GetCurrent().Name;
        if (command.authStatus < AuthStatus.CALLER_AUTH_ADMIN)
        {
            if (!string.IsNullOrEmpty(command.accountName_ForOptions))
            {
                if (command.accountName_ForOptions != command.accountName_Authenticated)
                {
                    throw new WDException("Security restriction. Non-admin user cannot set accountName_ForOptions for command: "
                                            + command.commandType.ToString());
                }
            }


        }

        // Runs for admins and non-admins alike, so later code can rely on accountName_ForOptions
        // being non-empty.
        if (string.IsNullOrEmpty(command.accountName_ForOptions))
        {
            command.accountName_ForOptions = command.accountName_Authenticated;
        }

        // Admins return here, so accountName_ForCheckAccess is checked only for non-admins.
        // HandleCheckAccess repeats a SID-level check for them.
        if (command.authStatus >= AuthStatus.CALLER_AUTH_ADMIN) return;

        if (!string.IsNullOrEmpty(command.accountName_ForCheckAccess))
        {
            if (command.accountName_ForCheckAccess != command.accountName_Authenticated)
            {
                throw new WDException("Non administrator " + command.accountName_Authenticated + " cannot set accountName_ForCheckAccess: " + command.accountName_ForCheckAccess);
            }
        }

    }

    /// <summary>
    /// Records the IPC port a ControlPanel or Notify instance listens on, keyed by its session ID.
    /// The port is first removed from FailurePorts, then stored in ControlPanelPorts or
    /// NotifyPorts. An empty port name changes nothing and returns Success.
    /// </summary>
    private WelbeTix StoreUserAppPort(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        CImpersonateUser cImpersonate = new CImpersonateUser();
        try
        {
            if (string.IsNullOrEmpty(command.portName_UserAppIPC)) return result;

            // The registry writes run under anonymous impersonation. The finally block reverts it
            // on every path, including the early return and the throw for an unexpected issuer.
            cImpersonate.ImpersonateAnonymous();
            ClientCore.ClientService.FailurePorts.RemoveRegistryValue(command.portName_UserAppIPC);

            switch (command.issuer)
            {
                case WDApps.ControlPanel:
                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "Storing control panel port: " + command.portName_UserAppIPC);
                    // The session ID string is the registry value name, so a new port for the same
                    // session replaces the older one. HandleGetControlPanelPort reads it back with
                    // the same key.
                    ClientCore.ClientService.ControlPanelPorts.SetRegistryValue(command.sessionID.ToString(), command.portName_UserAppIPC);
                    break;
                case WDApps.Notify:
                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "Storing notify port: " + command.portName_UserAppIPC);
                    ClientCore.ClientService.NotifyPorts.SetRegistryValue(command.sessionID.ToString(), command.portName_UserAppIPC);
                    break;
                default:
                    throw new WDException("Cannot store port for app: " + command.issuer.ToString());
            }


        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }
        finally
        {
            cImpersonate.RevertImpersonation();
        }

        return result;

    }

    /// <summary>
    /// For ControlPanel, Notify, CleanStart and ShellClean commands, the current user is registered
    /// with AccountResolver before the command runs. Other issuers pass through untouched. A
    /// failure is logged and returned as Error_06016 without stopping the command.
    /// </summary>
    private WelbeTix UpgradeCallerPrivileges(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            switch (command.issuer)
            {
                case WDApps.ControlPanel:
                case WDApps.Notify:
                case WDApps.CleanStart:
                case WDApps.ShellClean:
                    AccountResolver.RegisterCurrentUser();
                    break;
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Removes the stored IPC port for the caller's session. It is the counterpart of
    /// StoreUserAppPort and supports only the same two issuers; any other issuer fails with
    /// Error_06016.
    /// </summary>
    private WelbeTix DeleteUserAppPort(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            switch (command.issuer)
            {

                case WDApps.ControlPanel:
                    ClientCore.ClientService.DeleteControlPanelPort(command.sessionID);
                    break;

                case WDApps.Notify:
                    ClientCore.ClientService.DeleteNotifyPort(command.sessionID);
                    break;

                default:
                    throw new WDException("Cannot delete port for app: " + command.issuer.ToString());

            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Runs only after a successful command. It fills the reply object meant for the issuing app
    /// and queues a refresh for the apps whose state the command may have changed. The return value
    /// is Error_06016 on an exception, but ExecuteCommand does not look at it, so a failure here
    /// never changes the command's own result.
    /// </summary>
    private static WelbeTix NotifyClientsAfterCommand(CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            // TestConnection gets default Test reply objects, so even a bare connection test
            // brings back filled data to ControlPanel or Notify.
            if (command.commandType == CCommand.CommandType.Command_TestConnection)
            {
                if (command.commandCPL == null) command.commandCPL = new CCommandCPL(CCommandCPL.CommandType.Test);
                if (command.commandNotify == null) command.commandNotify = new CCommandNotify(CCommandNotify.CommandType.Test);
            }

            // Only ControlPanel and Notify get their reply object filled, and only when one is
            // present. The other known issuers need nothing. An issuer outside this list throws,
            // and no update is queued.
            switch (command.issuer)
            {
                case WDApps.ControlPanel:
                    if (command.commandCPL != null) ClientCore.ClientService.FillCommandCPL(ref command.commandCPL);
                    break;

                case WDApps.Notify:
                    if (command.commandNotify != null) ClientCore.ClientService.FillCommandNotify(ref command.commandNotify);
                    break;

                case WDApps.CleanStart:
                    break;

                case WDApps.WMS:
                    break;

                case WDApps.Client:
                case WDApps.WMC:
                case WDApps.ShellClean:
                    break;

                default:
                    throw new WDException("Unknown command issuer: " + command.issuer.ToString());
            }

            // The three flags start false and are raised by the command-type switches below. For
            // example, RegisterClient sets only controlPanel, BackupFinalize sets only wms, and
            // ActivateOrDeactivateMsi sets all three.
            CWhoToUpdate whoToUpdate = new CWhoToUpdate(false, false, false);
            switch (command.commandType)
            {
                case CCommand.CommandType.Command_RegisterClient:
                    whoToUpdate.controlPanel = true;
                    break;

                default:
                    break;
            }
            

            switch (command.commandType)
            {
                case CCommand.CommandType.Command_TestAccess:
                case CCommand.CommandType.Command_TestDebugging:
                case CCommand.CommandType.Command_Install:
                case CCommand.CommandType.Command_ActivateOrDeactivateMsi:
                case CCommand.CommandType.Command_LicenseValidateProfile1:
                case CCommand.CommandType.Command_StopCleaning:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeActivation:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_AfterDeactivation:
                case CCommand.CommandType.Command_ActivateOrDeactivateMsi__IssueLicenseAuth:
                    whoToUpdate.controlPanel = true;
                    whoToUpdate.notify = true;
                    whoToUpdate.wms = true;
                    break;

                default:
                    break;
            }

            // Adds the management side on top of the earlier choices.
            // ConstructLicenseAuthPacket1_AfterDeactivation already had wms set above, so only
            // BackupFinalize gains anything here.
            switch (command.commandType)
            {
                case CCommand.CommandType.Command_BackupFinalize:
                case CCommand.CommandType.Command_ConstructLicenseAuthPacket1_AfterDeactivation:
                    whoToUpdate.wms = true;
                    break;

            }



            // Nothing is queued when no flag is set, which is the case for most command types.
            if (whoToUpdate.controlPanel || whoToUpdate.notify || whoToUpdate.wms)
            {
                ClientCore.ClientService.QueueUpdate(whoToUpdate);
            }
        }

        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    private WelbeTix HandleSimulateCleanStartFile(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// The result is whatever ClientCore.Commands.StartDownload returns. ProcessCommand has already
    /// checked for free space before this runs.
    /// </summary>
    private WelbeTix HandleClearSystemCaches(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = ClientCore.Commands.StartDownload();

        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    private WelbeTix HandleTestConnection(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            //Do nothing
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// The result of ClientService.UpdateConnection is passed back unchanged. Success and
    /// Success_6053 are both expected and not logged; any other code is logged at Fine_6.
    /// </summary>
    private WelbeTix HandleTestAccess(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = ClientCore.ClientService.UpdateConnection();
            if (result == WelbeTix.Success)
            {
            }
            else
            {
                if (result == WelbeTix.Success_6053)
                {
                }
                else
                {
                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "Connection test failed with unexpected error code: {0}", result.ToString());
                }
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Accepted only from Notify; any other issuer fails with Error_06016. It records the logon
    /// time for accountName_Authenticated, which ValidateAccountNames has already set to the
    /// identity running the command.
    /// </summary>
    private WelbeTix HandleCacheThreadSecurity(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            if (command.issuer == WDApps.Notify)
            {
                FileLogger.LogFormatted(WDLogLevel.Fine_6, "Possibly setting cached logon time from Notify, for user: " + command.accountName_Authenticated);
                LogonTimeCache.RecordLogonTime(command.accountName_Authenticated, false);
            }
            else throw new WDException("App other than notify cannot issue Command.CacheThreadSecurity");
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// The result is ServerLink.RefuseTakeover's; nothing is read from the command.
    /// </summary>
    private WelbeTix HandleConstructLicenseAuthPacket(ref CCommand command)
    {
        return ClientCore.ServerLink.RefuseTakeover();
    }

    /// <summary>
    /// Stores the management GUID only once, under StatusLock. The first value is saved both in
    /// memory and in the settings store, and the connection is refreshed. AuthenticateCaller
    /// compares issuerGuidStr against this stored value to grant admin.
    /// </summary>
    private WelbeTix HandleSetWmsGuid(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock))
            {
                if (string.IsNullOrEmpty(ClientCore.ClientStatusInfo.wmsGuidStr))
                {
                    ClientCore.ClientStatusInfo.wmsGuidStr = command.newWmsGuidStr;
                    AppEnvironment.ClientSettingsStore.SetRegistryValue("wmsGuidStr", ClientCore.ClientStatusInfo.wmsGuidStr);
                    ClientCore.ClientService.UpdateConnection();
                }
                else
                {
                    // Later calls cannot replace the stored GUID. Sending the same GUID again
                    // returns Success and changes nothing; a different GUID returns ERROR_06916.
                    if (ClientCore.ClientStatusInfo.wmsGuidStr == command.newWmsGuidStr)
                    {
                        result = WelbeTix.Success;
                    }
                    else
                    {
                        result = WelbeTix.ERROR_06916;
                    }
                }
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Networking starts only for admin callers, with regenerateClientKeyPair chosen by the caller.
    /// A lower status gets Error_06016 without any work.
    /// </summary>
    private WelbeTix HandleInstall(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            if (command.authStatus >= AuthStatus.CALLER_AUTH_ADMIN)
            {
                ClientCore.StartNetworking(command.regenerateClientKeyPair);
            }
            else
            {
                result = WelbeTix.Error_06016;
            }



        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// The result comes from AccountSidResolver.LoadLive. HandleRegisterOrActivateProfile does the
    /// same.
    /// </summary>
    private WelbeTix HandleRegisterOrActivateServer(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = ClientCore.AccountSidResolver.LoadLive();

        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    private WelbeTix HandleRegisterOrActivateProfile(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = ClientCore.AccountSidResolver.LoadLive();
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Returns LoadLive's result. Scheduler options are applied even when LoadLive fails, as long
    /// as it does not throw.
    /// </summary>
    private WelbeTix HandleActivateOrDeactivateMsi(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = ClientCore.AccountSidResolver.LoadLive();

            ClientCore.ApplySchedulerOptions();
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Runs exactly the same work as ActivateOrDeactivateMsi: LoadLive, then ApplySchedulerOptions.
    /// </summary>
    private WelbeTix HandleLicenseValidate(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = HandleActivateOrDeactivateMsi(ref command);
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Registering a client only closes a matching server session. NotifyClientsAfterCommand then
    /// queues a control panel refresh.
    /// </summary>
    private WelbeTix HandleRegisterClient(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            ClientCore.ServerLink.CloseSessionIfMatching(command);
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// The log request in the command is passed by ref, so FileLogger.HandleRequest can fill the
    /// reply in place.
    /// </summary>
    private WelbeTix HandleGetCleanLog(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = FileLogger.HandleRequest(ref command.cLogRequest);
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    private WelbeTix HandleDeRegisterThis(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = DeleteUserAppPort(ref command);
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Looks up the control panel port stored for command.sessionID and writes it into
    /// command.activeControlPanelIPCPort. A failed read and an empty value both end as Error_06016,
    /// so on Success the caller always receives a non-empty port.
    /// </summary>
    private WelbeTix HandleGetControlPanelPort(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = ClientCore.ClientService.ControlPanelPorts.GetRegistryValue(command.sessionID.ToString(), out command.activeControlPanelIPCPort);
            if (result == WelbeTix.Success)
            {
                if (string.IsNullOrEmpty(command.activeControlPanelIPCPort))
                {
                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "Empty or null control panel port for session: " + command.sessionID.ToString());
                    result = WelbeTix.Error_06016;
                }
            }
            else
            {
                FileLogger.LogFormatted(WDLogLevel.Fine_6, "Failed to get active control panel port for session: " + command.sessionID.ToString());
                result = WelbeTix.Error_06016;
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Checks whether a named account can reach each path in command.pathsToCheck. Paths are
    /// expanded against that user's profile, which needs the user's registry hive loaded. On any
    /// failure, pathsToCheck is cut down to only the failing paths and a line for each is added to
    /// errorVerbose_TerminatedWithCRLF.
    /// </summary>
    private WelbeTix HandleCheckAccess(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        CRegM cRegM = null;
        CImpersonateUser cImpersonate = new CImpersonateUser();
        try
        {
            // The caller's SID must be read before impersonating anonymous, because after that
            // WindowsIdentity.GetCurrent would return the anonymous identity.
            SecurityIdentifier callerSid = AccountLookup.GetUserSid(WindowsIdentity.GetCurrent());
            cImpersonate.ImpersonateAnonymous();
            SecurityIdentifier SIDInternalFormat;
            result = AccountResolver.TranslateAccountNameToSid(command.accountName_ForCheckAccess, out SIDInternalFormat, WDLogLevel.Error_3);
            if (result == WelbeTix.Success)
            {
                // Non-admins may only check their own account. A different SID throws, which the
                // catch turns into Error_06016.
                if (command.authStatus < AuthStatus.CALLER_AUTH_ADMIN)
                {
                    if (callerSid != SIDInternalFormat) throw new WDException("User mismatch for SIDS. Unable to check access rights: " + SIDInternalFormat.ToString());
                }

                FileAccessChecker cUser;
                // The checker is built for the target SID. Creating it may fail, and then the
                // result is returned without loading any profile.
                result = FileAccessChecker.TryCreate(SIDInternalFormat, true, out cUser);
                if (result == WelbeTix.Success)
                {
                    CStop sta_0 = new CStop("stop object for checkAccess");
                    cRegM = new CRegM(false, 0, 0, true, ref sta_0);
                    // Profile loading and name resolution must both succeed before the hive is
                    // loaded. Either failure gives Error_06203 and skips all path checks.
                    if (cRegM.LoadUserProfile(SIDInternalFormat) != WelbeTix.Success)
                    {
                        FileLogger.LogFormatted(WDLogLevel.Error_3, "Failed to load profile for user. Registry may have errors: " + SIDInternalFormat.ToString());
                        result = WelbeTix.Error_06203;
                    }
                    else
                    {
                        if (cRegM.ResolveAccountName() != WelbeTix.Success)
                        {
                            FileLogger.LogFormatted(WDLogLevel.Error_3, "Failed to translate internal sid to account name for user: " + SIDInternalFormat.ToString());
                            result = WelbeTix.Error_06203;
                        }
                        else
                        {
                            cRegM.LoadUserHive();
                            List<string> accessSuccessful = new List<string>();
                            // Each relative path is expanded with the loaded profile before
                            // checking. Successful paths are collected so they can be removed
                            // later. A failure does not stop the loop, so every path is tried.
                            foreach (string relPath in command.pathsToCheck)
                            {
                                string fullPath = ClientCore.ExpandPathMacros(cRegM.userProfile, relPath);
                                if (cUser.CheckPathAccess(fullPath) == WelbeTix.Success)
                                {
                                    accessSuccessful.Add(relPath);
                                    continue;
                                }
                                FileLogger.LogFormatted(WDLogLevel.Info_5, "SID failed to access path: " + SIDInternalFormat.ToString() + " " + fullPath);
                                command.errorVerbose_TerminatedWithCRLF += "Access permissions for this user were not available for the path: " + fullPath + "\r\n";
                                result = WelbeTix.Error_06203;
                            }
                            // Trims pathsToCheck to the failures only. For example, with A, B and
                            // C where only B fails, the list ends as just B and the result is
                            // Error_06203. When all paths pass, the list is left as it was.
                            if (result != WelbeTix.Success)
                            {
                                foreach (string path2check in accessSuccessful)
                                {
                                    if (command.pathsToCheck.Contains(path2check)) command.pathsToCheck.Remove(path2check);
                                }
                            }
                            // The hive is unloaded only on this normal path. The finally block
                            // disposes cRegM and ends impersonation whatever happened.
                            cRegM.UnloadUserHive();
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }
        finally
        {
            if (cRegM != null)
            {
                ((IDisposable)cRegM).Dispose();
                cRegM = null;
            }
            cImpersonate.RevertImpersonation();
        }

        return result;

    }

    /// <summary>
    /// Fills command.getListing according to requestType while impersonating anonymous. An unknown
    /// requestType returns Success with nothing filled. Any exception is logged with the requested
    /// path and returns Error_06016, and impersonation is reverted in finally.
    /// </summary>
    private WelbeTix HandleGetListing(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        CImpersonateUser cImpersonate = new CImpersonateUser();
        try
        {
            cImpersonate.ImpersonateAnonymous();
            RegistryKey rKey;

            switch (command.getListing.requestType)
            {
                // If the local account list fails to load, the request fails. Domain accounts are
                // listed only when a domain name is found, and that listing's result becomes the
                // overall result. Having no domain leaves the result at Success.
                case CGetListing.RequestType._0_List_Local_Users_And_Groups:
                    if (AccountResolver.ListLocalUserAccounts(out command.getListing.localUserAccounts) != WelbeTix.Success)
                    {
                        throw new WDException("Failed to load local user account list. Windows Local Security Authority may be corrupted");
                    }

                    // If no domain is found, this is okay
                    string domainName = null;
                    if (NetworkChecker.GetDomainName(out domainName) == WelbeTix.Success)
                    {
                        result = AccountResolver.ListDomainUserAccounts(out command.getListing.domainUserAccounts);
                    }

                    break;
                case CGetListing.RequestType._1_List_Drives:
                    EventLogger.GetDrives(out command.getListing.drives, false);
                    break;

                case CGetListing.RequestType._2_List_Child_Directories:
                    result = EventLogger.AddSubfolders(ref command.getListing.directories, command.getListing.pathRequested);
                    break;

                case CGetListing.RequestType._3_List_Child_Directories_And_Files:
                    result = EventLogger.AddSubfoldersAndFiles(ref command.getListing.directories, ref command.getListing.files, command.getListing.pathRequested);
                    break;

                // No registry is read here. The listing gets fixed root entries marked
                // hasChildren, with fullPath equal to the name, so a later type 6 or 7 request can
                // expand them by that path.
                case CGetListing.RequestType._4_List_Global_Reg_Keys:
                    CDirectory HKEY_LOCAL_MACHINE = new CDirectory();
                    HKEY_LOCAL_MACHINE.hasChildren = true;
                    HKEY_LOCAL_MACHINE.name = "HKEY_LOCAL_MACHINE";
                    HKEY_LOCAL_MACHINE.fullPath = HKEY_LOCAL_MACHINE.name;
                    command.getListing.regKeys.Add(HKEY_LOCAL_MACHINE);
                    CDirectory HKEY_CLASSES_ROOT = new CDirectory();
                    HKEY_CLASSES_ROOT.hasChildren = true;
                    HKEY_CLASSES_ROOT.name = "HKEY_CLASSES_ROOT";
                    HKEY_CLASSES_ROOT.fullPath = HKEY_CLASSES_ROOT.name;
                    command.getListing.regKeys.Add(HKEY_CLASSES_ROOT);

                    break;

                // Same pattern as above, for the current user's root only.
                case CGetListing.RequestType._5_List_Current_User_Reg_Keys:
                    CDirectory HKEY_CURRENT_USER = new CDirectory();
                    HKEY_CURRENT_USER.hasChildren = true;
                    HKEY_CURRENT_USER.name = "HKEY_CURRENT_USER";
                    HKEY_CURRENT_USER.fullPath = HKEY_CURRENT_USER.name;
                    command.getListing.regKeys.Add(HKEY_CURRENT_USER);

                    break;

                // An unopenable path throws, so a bad pathRequested is reported as Error_06016 and
                // logged with the path. Type 7 lists the values of the key as well as its subkeys.
                case CGetListing.RequestType._6_List_Specific_Child_RegKeys:
                    if (EventLogger.OpenRegistryKey(command.getListing.pathRequested, out rKey) != WelbeTix.Success) throw new WDException("Failed listing path: " + command.getListing.pathRequested);
                    EventLogger.ListRegistrySubkeys(command, rKey);
                    break;

                case CGetListing.RequestType._7_List_Specific_Reg_Keys_And_Specific_Reg_Values:
                    if (EventLogger.OpenRegistryKey(command.getListing.pathRequested, out rKey) != WelbeTix.Success) throw new WDException("Failed listing path: " + command.getListing.pathRequested);
                    EventLogger.ListRegistrySubkeys(command, rKey);
                    EventLogger.ListRegistryValues(command, rKey);
                    break;

                default:
                    break;
            }
        }
        catch (Exception e)
        {
            FileLogger.LogFormatted(WDLogLevel.Error_3, "Failed to obtain listing. Path requested: " + command.getListing.pathRequested + " " + e.Message);
            result = WelbeTix.Error_06016;
        }
        finally
        {
            cImpersonate.RevertImpersonation();
        }

        return result;
    }

    /// <summary>
    /// Entry for shutdown and logoff notices from the Notify app. It does nothing but log when
    /// notifyFormCloseInfo is null, when ClientCore.NoMoreIntercepts is set, or when
    /// AppEnvironment.IsSupportedWindows() is true. Otherwise ProcessNotify runs, and any exception
    /// from it becomes Error_06016.
    /// </summary>
    private WelbeTix HandleNotify(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;

        try
        {
            FileLogger.LogFormatted(WDLogLevel.Fine_6, "Received _Command_Notify");


            if (command.notifyFormCloseInfo == null)
            {
                FileLogger.LogFormatted(WDLogLevel.Fine_6, "notifyFormCloseInfo null");
            }
            else
            {

                if (ClientCore.NoMoreIntercepts)
                {
                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "_Command_Notify: Skipping - No More Intercepts");
                }
                else
                {
                    if (AppEnvironment.IsSupportedWindows()) FileLogger.LogFormatted(WDLogLevel.Fine_6, "_Command_Notify XP HOME");
                    else ProcessNotify(ref command);
                }
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);

        }

        return result;
    }

    /// <summary>
    /// Turns a shutdown or logoff notice into cleaning flags, then hands them to the legacy or the
    /// job-based path. Three flags are built from the user's stored options, or from a cleaning
    /// type left earlier by HandleSimulateCleanStartApp. A preset type replaces all three flags.
    /// </summary>
    private void ProcessNotify(ref CCommand command)
    {
        // Options are looked up for the account running the command, not for any name supplied in
        // the request.
        string accountForStoredInfo = WindowsIdentity.GetCurrent().Name;

        FileLogger.LogFormatted(WDLogLevel.Fine_6, "_Command_Notify - User: {0} shutdownSetting: {1}", accountForStoredInfo, command.notifyFormCloseInfo.shutdownSetting.ToString());

        CShutdownInfo shutdownInfo = new CShutdownInfo();
        shutdownInfo.shutdownSetting = command.notifyFormCloseInfo.shutdownSetting;
        shutdownInfo.issuer = command.issuer;
        shutdownInfo.sessionID = command.notifyFormCloseInfo.sessionID;

        // A deep copy is published as ClientCore.ShutdownInfo under StatusLock, so the local
        // shutdownInfo passed on below is a separate object.
        using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock)) EventLogger.DeepCopy<CShutdownInfo>(shutdownInfo, out ClientCore.ShutdownInfo);

        bool oneshot_AutoClean = false;
        ClientCore.AccountSidResolver.DefautToken<bool>(UTokens.AUTO_CLEAN_LOGOFF, out oneshot_AutoClean, accountForStoredInfo);
        // The two popup flags are read only when Manage_ShowShutdownPopup_Initial0 is true;
        // otherwise they stay false.
        bool showShutdownPopup = false;
        bool xpLogoffRememberMyChoice = false;
        bool xpShutdownRememberMyChoice = false;
        ((COptions_Base)ClientCore.AccountSidResolver).Get(STokens.Manage_ShowShutdownPopup_Initial0, out showShutdownPopup);
        if (showShutdownPopup)
        {
            ((COptions_Base)ClientCore.AccountSidResolver).Get(STokens.Manage_ShowShutdownPopup_LogoffXP2, out xpLogoffRememberMyChoice);
            ((COptions_Base)ClientCore.AccountSidResolver).Get(STokens.Manage_ShowShutdownPopup_RestartShutdownXP3, out xpShutdownRememberMyChoice);
        }

        CleaningType cleaningTypeSelectedFromShutdownDialog = CleaningType._0_RESERVED_NONE;
        // PendingCleaningType is read and reset within one lock. A preset from
        // HandleSimulateCleanStartApp is therefore used by exactly one notice.
        using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock))
        {
            if (ClientCore.PendingCleaningType != CleaningType._0_RESERVED_NONE)
            {
                cleaningTypeSelectedFromShutdownDialog = ClientCore.PendingCleaningType;
                FileLogger.LogFormatted(WDLogLevel.Fine_6, "Using preset cleaning type from shutdown dialog: " + cleaningTypeSelectedFromShutdownDialog.ToString());
                ClientCore.PendingCleaningType = CleaningType._0_RESERVED_NONE;
            }
        }

        if (cleaningTypeSelectedFromShutdownDialog != CleaningType._0_RESERVED_NONE)
        {
            oneshot_AutoClean = false;
            xpLogoffRememberMyChoice = false;
            xpShutdownRememberMyChoice = false;


            // Exactly one flag is raised for each allowed preset. For example,
            // _5_StartSystemAutoclean sets only xpLogoffRememberMyChoice. Any other preset throws,
            // which HandleNotify reports as Error_06016.
            switch (cleaningTypeSelectedFromShutdownDialog)
            {
                case CleaningType._3_UserAutoclean_NO_RESTORE:
                    oneshot_AutoClean = true;
                    break;

                case CleaningType._5_StartSystemAutoclean:
                    xpLogoffRememberMyChoice = true;
                    break;
                case CleaningType._6_StopSystemAutoclean:
                    xpShutdownRememberMyChoice = true;
                    break;

                default:
                    throw new WDException("Unknown onceOnly cleaning type: " + cleaningTypeSelectedFromShutdownDialog.ToString());
            }

        }



        // The numeric OS family decides the path. Values below 2 write registry options and may
        // log off, while the rest queue a cleaning job. Both receive the same three flags.
        if ((int)AppEnvironment.OsInfo.Family < 2)
        {
            ProcessNotifyLegacy(ref command, accountForStoredInfo, shutdownInfo, oneshot_AutoClean, xpLogoffRememberMyChoice, xpShutdownRememberMyChoice);
        }
        else
        {
            ProcessNotifyCleaning(ref command, accountForStoredInfo, shutdownInfo, oneshot_AutoClean, xpLogoffRememberMyChoice, xpShutdownRememberMyChoice);
        }


    }

    /// <summary>
    /// Writes the cleaning choice to the registry and ends the session when a choice was recorded.
    /// It runs under anonymous impersonation. Exceptions are only logged, so HandleNotify still
    /// returns Success when this path fails.
    /// </summary>
    private void ProcessNotifyLegacy(ref CCommand command, string accountName, CShutdownInfo shutdownInfo, bool userAutoclean, bool startSystemAutoclean, bool stopSystemAutoclean)
    {
        CImpersonateUser cImpersonate = new CImpersonateUser();

        try
        {
            cImpersonate.ImpersonateAnonymous();
            FileLogger.LogFormatted(WDLogLevel.Fine_6, "_Command_Notify_XP");

            uint cleanOptionToBeRecorded = 0; //0 means do not record
            switch (shutdownInfo.shutdownSetting)
            {
                // On logoff, 1 is recorded when userAutoclean is set and 0 otherwise, and
                // SetAcuRegistry is called either way for the account.
                case ShutdownSetting._1_Logoff:
                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "XP LOGOFF. WRITING USER AUTOCLEAN SETTING");
                    cleanOptionToBeRecorded = (uint)(userAutoclean ? 1 : 0);

                    ClientCore.SetAcuRegistry(cleanOptionToBeRecorded, accountName);
                    break;

                // On restart or shutdown, stopSystemAutoclean overrides startSystemAutoclean. With
                // both set, 3 is written, not 2. The user autoclean setting is cleared afterwards
                // in every case.
                case ShutdownSetting._2_RestartShutdown:
                    cleanOptionToBeRecorded = 0;
                    if (startSystemAutoclean) cleanOptionToBeRecorded = 2;
                    if (stopSystemAutoclean) cleanOptionToBeRecorded = 3;

                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "XP SHUTDOWN/RESTART. SETTING SYSTEM AUTOCLEAN: " + cleanOptionToBeRecorded.ToString());

                    ClientCore.SetAcsRegistry(cleanOptionToBeRecorded);

                    ClientCore.ClearUserAutoclean();
                    break;

                default:
                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "_Command_Notify_XP other shutdown setting noted and disregarded: " + shutdownInfo.shutdownSetting.ToString());
                    break;
            }

            // A non-zero recorded value logs off the session. Shutdown settings other than the two
            // above always leave the value at 0.
            if (cleanOptionToBeRecorded != 0)
            {
                SystemPower.LogOffSession(0);
            }

        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
        finally
        {
            cImpersonate.RevertImpersonation();
        }

    }

    /// <summary>
    /// Queues a cleaning job instead of writing registry options. Only Logoff and RestartShutdown
    /// are accepted. The two session-end settings and unknown values throw, which HandleNotify
    /// turns into Error_06016.
    /// </summary>
    private void ProcessNotifyCleaning(ref CCommand command, string accountName, CShutdownInfo shutdownInfo, bool userAutoclean, bool startSystemAutoclean, bool stopSystemAutoclean)
    {
        CleaningType cleanType = CleaningType._0_RESERVED_NONE;

        switch (shutdownInfo.shutdownSetting)
        {
            case ShutdownSetting._3_BeforeSessionEndInfo:
            case ShutdownSetting._4_AfterSessionEndInfo:
                throw new WDException("This shutdownSetting should not arrive at _Command_Notify: " + shutdownInfo.shutdownSetting.ToString());

            case ShutdownSetting._1_Logoff:
            case ShutdownSetting._2_RestartShutdown:
                // Later flags override earlier ones, so the order of priority is stop, then start,
                // then user. For example, userAutoclean and stopSystemAutoclean together give
                // _6_StopSystemAutoclean.
                if (userAutoclean) cleanType = CleaningType._3_UserAutoclean_NO_RESTORE;
                if (startSystemAutoclean) cleanType = CleaningType._5_StartSystemAutoclean;
                if (stopSystemAutoclean) cleanType = CleaningType._6_StopSystemAutoclean;
                break;

            default:
                throw new WDException("Unknown or unexpected shutdownSetting arrived at _Command_Notify: " + shutdownInfo.shutdownSetting.ToString());
        }

        if (cleanType != CleaningType._0_RESERVED_NONE)
        {
            CCleaningJob cJob = new CCleaningJob();

            cJob.cleaningType = cleanType;
            cJob.cleaningStartIssuer = command.issuer;
            // Every job from this path carries the SID of the identity running the command,
            // whatever the cleaning type.
            cJob.SIDOrNull = AccountLookup.GetUserSid(WindowsIdentity.GetCurrent());

            ClientCore.CleaningController.EnqueueJob(cJob);

            ClientCore.CleaningController.StartCleaning(cJob.cleaningStartIssuer);

            FileLogger.LogFormatted(WDLogLevel.Fine_6, "_Command_Notify Setting new command.commandNotify to CancelShutdown");
            // A queued job rewrites the reply to Notify as CancelShutdown. With no job, the reply
            // object is left as it was.
            command.commandNotify = new CCommandNotify(CCommandNotify.CommandType.CancelShutdown);
        }
    }

    /// <summary>
    /// Stores a cleaning type and shutdown details for the next Notify command to consume in
    /// ProcessNotify. When AppEnvironment.IsSupportedWindows() is true, only an error is logged and
    /// Success is still returned.
    /// </summary>
    private WelbeTix HandleSimulateCleanStartApp(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            if (AppEnvironment.IsSupportedWindows())
            {
                FileLogger.LogFormatted(WDLogLevel.Error_3, "Shutdown dialog cannot issue _Command_CleanStartApp on XP HOME");
            }
            else
            {
                // Two separate lock scopes. The pending type is set first, then ShutdownInfo is
                // replaced by a new object built from cleanStartOrder.
                using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock)) ClientCore.PendingCleaningType = command.cleanStartOrder.cleaningType;
                using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock))
                {
                    ClientCore.ShutdownInfo = new CShutdownInfo();
                    ClientCore.ShutdownInfo.sessionID = command.cleanStartOrder.sessionID;
                    ClientCore.ShutdownInfo.shutdownSetting = command.cleanStartOrder.shutdownSetting;
                    ClientCore.ShutdownInfo.issuer = command.issuer;
                }
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Builds a cleaning job from the command type, queues it and starts cleaning. The result is
    /// whatever StartCleaning returns.
    /// </summary>
    private WelbeTix HandleStartCleaning(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            CleaningType cleanType;
            this.GetCleaningType(command, out cleanType);

            CCleaningJob cJob = new CCleaningJob();

            cJob.cleaningType = cleanType;
            // Only the two user autoclean types are tied to the caller's SID. All other types run
            // with SIDOrNull null.
            if (cJob.cleaningType == CleaningType._3_UserAutoclean_NO_RESTORE || cJob.cleaningType == CleaningType._4_OnceOnly_UserAutoclean)
            {
                cJob.SIDOrNull = AccountLookup.GetUserSid(WindowsIdentity.GetCurrent());
            }
            else
            {
                cJob.SIDOrNull = null;
            }

            cJob.cleaningStartIssuer = command.issuer;

            cJob.configOrNull = command.configOrNull;

            // Stores a supplied shutdownInfo under StatusLock. HandleStopCleaning later checks it
            // to decide whether to drop it. Without one, the stored value is left unchanged.
            if (command.shutdownInfo != null)
            {
                using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock))
                {
                    FileLogger.LogFormatted(WDLogLevel.Fine_6, "_Command_StartCleaning storing shutdownInfo with shutdownSetting: " + command.shutdownInfo.shutdownSetting.ToString());
                    ClientCore.ShutdownInfo = command.shutdownInfo;
                }
            }

            // The job must be queued before StartCleaning is called with the same issuer.
            ClientCore.CleaningController.EnqueueJob(cJob);

            result = ClientCore.CleaningController.StartCleaning(cJob.cleaningStartIssuer);
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Maps a StartCleaning command type to a CleaningType. For example,
    /// StartCleaning_OnceOnly_AtLogoff becomes _5_StartSystemAutoclean and StartCleaning_Manual
    /// becomes _7_Start_SystemAutoclean_NO_RESTORE. Any other type leaves the value at
    /// _0_RESERVED_NONE and returns Error_06016.
    /// </summary>
    private WelbeTix GetCleaningType(CCommand command, out CleaningType cleaningType)
    {
        WelbeTix result = WelbeTix.Success;
        cleaningType = CleaningType._0_RESERVED_NONE;

        try
        {
            switch (command.commandType)
            {
                case CCommand.CommandType.Command_StartCleaning_Now:
                    cleaningType = CleaningType._3_UserAutoclean_NO_RESTORE;
                    break;

                case CCommand.CommandType.Command_StartCleaning_OnceOnly_Now:
                    cleaningType = CleaningType._4_OnceOnly_UserAutoclean;
                    break;

                case CCommand.CommandType.Command_StartCleaning_OnceOnly_AtLogoff:
                    cleaningType = CleaningType._5_StartSystemAutoclean;
                    break;

                case CCommand.CommandType.Command_StartCleaning_OnceOnly_AtShutdown:
                    cleaningType = CleaningType._6_StopSystemAutoclean;
                    break;

                case CCommand.CommandType.Command_StartCleaning_Manual:
                    cleaningType = CleaningType._7_Start_SystemAutoclean_NO_RESTORE;
                    break;

                default:
                    throw new WDException("Invalid CST");
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Signals the stop first, then clears a stored shutdown under StatusLock when its setting is
    /// Logoff, _5 or _6, so that shutdown no longer follows the stopped cleaning. Other settings,
    /// or no stored info at all, are left as they were.
    /// </summary>
    private WelbeTix HandleStopCleaning(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            ClientCore.SignalStopCleaning();

            using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock))
            {
                if (ClientCore.ShutdownInfo != null)
                {
                    switch (ClientCore.ShutdownInfo.shutdownSetting)
                    {
                        case ShutdownSetting._1_Logoff:
                        case ShutdownSetting._5_StartSystemAutoclean:
                        case ShutdownSetting._6_StopSystemAutoclean:
                            FileLogger.LogFormatted(WDLogLevel.Fine_6, "Cancelling stored shutdown due to Stop command");
                            ClientCore.ShutdownInfo = null;

                            break;
                    }
                }
            }

        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }
        return result;

    }

    /// <summary>
    /// Hands the platform-specific installer in the command to ClientCore.Commands.SaveInstaller.
    /// </summary>
    private WelbeTix HandleInstallMsiPlatformSpecific(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            ClientCore.Commands.SaveInstaller(command.clientInstaller_MSI_PlatformSpecific);
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Loads the small options set into command.optionsMiniSet. For ShellClean callers it first
    /// requires that activationState is not the default OperationCode, and returns Error_05000
    /// otherwise without loading options.
    /// </summary>
    private WelbeTix HandleGetClientStatus(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            if (command.issuer == WDApps.ShellClean)
            {
                CClientStatus out_ = null;
                using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock)) EventLogger.DeepCopy<CClientStatus>(ClientCore.ClientStatusInfo, out out_);


                if (ClientCore.ClientStatusInfo.ClientIdentity.activationState == default(OperationCode))
                {
                    result = WelbeTix.Error_05000;
                }

            }

            if (result == WelbeTix.Success)
            {
                result = ClientCore.LoadMiniOptions(out command.optionsMiniSet);
            }

        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }
        return result;

    }

    /// <summary>
    /// Appends the caller's log text and its sum to the service log without reformatting.
    /// </summary>
    private WelbeTix HandleExternalProgramLog(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            FileLogger.AppendRaw(command.externalProgramLog, command.externalProgramLogSum);
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Builds a fresh backup from the client's current state and returns it in command.backupData.
    /// </summary>
    private WelbeTix HandleBackupPrepare(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            CBackupData backupData;
            ClientCore.BuildBackupData(out backupData);
            command.backupData = backupData;
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Restores up to two parts of a backup. Client registration is restored when
    /// doClientRegistration is set, and options when doClientOptions is set. Refusals use numbered
    /// Success_ codes, which ExecuteCommand treats as failures.
    /// </summary>
    private WelbeTix HandleBackupRestore(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {

            // The backup version must be at least CVersionData.GetMinimumServerVersion() and its
            // targetApp must be Client; otherwise the result is Success_6033.
            if (command.backupData.info.versionData.IsArgumentVersionUpToDateWithThisOne(CVersionData.GetMinimumServerVersion()) != WelbeTix.Success || command.backupData.info.targetApp != WDApps.Client)
            {
                result = WelbeTix.Success_6033;
            }

            // A backup of another version or program, or of other hardware, is refused and
            // nothing of it is restored.
            if (result == WelbeTix.Success && command.backupData.doClientRegistration)
            {
                // Registration data is restored only when the hardware hash stored in the backup
                // equals the one computed now. The GUID is then cloned into both
                // ActiveSettingsName and the settings store, and appRSAKey is passed to
                // ClientKeyRing.a.
                string expected_hsData = HardwareFingerprint.ComputeHardwareHash();
                if (!expected_hsData.Equals(command.backupData.clientRegistration.hsData))
                {
                    result = WelbeTix.Success_6045;
                }
                else
                {
                    AppEnvironment.ActiveSettingsName = (string)command.backupData.clientRegistration.appGUID.Clone();
                    AppEnvironment.ClientSettingsStore.SetGuid((string)command.backupData.clientRegistration.appGUID.Clone());
                    ClientKeyRing.a(command.backupData.clientRegistration.appRSAKey);
                }
            }

            // Options are imported only if every earlier step left a plain Success. A hardware
            // mismatch therefore also skips the options.
            if (result == WelbeTix.Success && command.backupData.doClientOptions)
            {
                result = ClientCore.AccountSidResolver.ImportBackup(command.backupData);
            }

        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Calls ClientCore.PrepareBackupData. NotifyClientsAfterCommand then queues a wms update for
    /// this command.
    /// </summary>
    private WelbeTix HandleBackupFinalize(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            ClientCore.PrepareBackupData();
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Fills the licence request, refuses with Success_6054 when an activation key is already
    /// registered, and otherwise passes the request to UpdateServer.a and then to
    /// ClientCore.ActivateLicenseDetailed. Any error text from activation is added to
    /// errorVerbose_TerminatedWithCRLF.
    /// </summary>
    private WelbeTix HandleLicenseBeforeActivation(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Error_06016;
        try
        {
            result = FillLicenseRequest(ref command.licenseRequest);

            if (result == WelbeTix.Success)
            {
                bool keyCodeAlreadyInstalled = false;
                // Only an ACTIVATE_0 request checks for an already registered kc3; other request
                // types go straight on.
                if (command.licenseRequest.rt3 == clr0.rt0.ACTIVATE_0) keyCodeAlreadyInstalled = ClientCore.CheckKeyRegistered(command.licenseRequest.kc3);

                if (keyCodeAlreadyInstalled)
                {
                    result = WelbeTix.Success_6054;
                }
                else
                {
                    bool dontObtainLicenseDebugReasonFromCache_DEBUG_ONLY;
                    string licenseRequestFromDebugReasonCache_DEBUG_ONLY;
                    int licenseRequestFromDebugReasonCacheHit_DEBUG_ONLY;
                    // The three proxy and login values are passed on to UpdateServer.a unchanged.
                    // Activation runs only when that call returns Success.
                    ClientCore.AccountSidResolver.GetProxyAndLoginDetails(out dontObtainLicenseDebugReasonFromCache_DEBUG_ONLY, out licenseRequestFromDebugReasonCache_DEBUG_ONLY, out licenseRequestFromDebugReasonCacheHit_DEBUG_ONLY);
                    clap01 debugReason;
                    result = UpdateServer.a(dontObtainLicenseDebugReasonFromCache_DEBUG_ONLY, licenseRequestFromDebugReasonCache_DEBUG_ONLY, licenseRequestFromDebugReasonCacheHit_DEBUG_ONLY, command.licenseRequest, out debugReason);
                    if (result == WelbeTix.Success)
                    {
                        string debugReasonError;
                        result = ClientCore.ActivateLicenseDetailed(debugReason, true, true, out debugReasonError);
                        if (result != WelbeTix.Success)
                        {
                            if (!String.IsNullOrEmpty(debugReasonError))
                            {
                                command.errorVerbose_TerminatedWithCRLF += debugReasonError + "\r\n";
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Returns the FillLicenseRequest result; nothing is sent from here.
    /// </summary>
    private WelbeTix HandleLicenseBeforeDeactivation(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = FillLicenseRequest(ref command.licenseRequest);
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Completes a licence request from a copy of the installed identity: ekc2 from kc3, plus wid0,
    /// hs0 and g1. For a DEACTIVATE_1 request whose kc3 no longer matches the live identity, it
    /// returns Success_6057 and leaves those three fields unset.
    /// </summary>
    private WelbeTix FillLicenseRequest(ref clr0 licenseRequest)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            // The identity is deep-copied under StatusLock, so the rest of the method works on a
            // snapshot. A null kc3 becomes an empty ekc2.
            LicenseInfo k3 = null;
            using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock)) EventLogger.DeepCopy<LicenseInfo>(ClientCore.ClientStatusInfo.ClientIdentity, out k3);

            licenseRequest.ekc2 = k3.kc3 == null ? string.Empty : k3.kc3;

            if (licenseRequest.rt3 == clr0.rt0.DEACTIVATE_1)
            {
                using (LockScope lockScope = LockScope.Acquire(ClientCore.StatusLock))
                {
                    if (k3.kc3 != ClientCore.ClientStatusInfo.ClientIdentity.kc3)
                    {
                        FileLogger.LogFormatted(WDLogLevel.Error_3, "Attempt was made to deactivate with a KeyCode different from the KeyCode already installed");
                        result = WelbeTix.Success_6057;
                    }
                }
            }

            if (result == WelbeTix.Success)
            {
                uint installDate = 0;
                // installDate starts at 0 and receives the Windows InstallDate value from the
                // local machine registry, if read. It is sent as wid0, next to the hardware hash
                // and a clone of ActiveSettingsName.
                AppEnvironment.RegistryManager.ReadRegistryKeyValue(Registry.LocalMachine, "SOFTWARE\\MICROSOFT\\WINDOWS NT\\CURRENTVERSION\\", "InstallDate", ref installDate);
                licenseRequest.wid0 = installDate;
                licenseRequest.hs0 = HardwareFingerprint.ComputeHardwareHash();
                licenseRequest.g1 = (string)AppEnvironment.ActiveSettingsName.Clone();
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Applies licenseAuthPacket through ClientCore.ActivateLicense. Only on Success is a fresh
    /// backup built and returned in command.backupData.
    /// </summary>
    private WelbeTix HandleLicenseAfterDeactivation(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = ClientCore.ActivateLicense(command.licenseAuthPacket, true, true);
            if (result == WelbeTix.Success)
            {
                CBackupData cBackupData;
                ClientCore.BuildBackupData(out cBackupData);
                command.backupData = cBackupData;
            }
        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }

    /// <summary>
    /// Registers command.keyCode. ClientCore.InstanceStopper runs only when that registration
    /// succeeds.
    /// </summary>
    private WelbeTix HandleIssueLicenseAuth(ref CCommand command)
    {
        WelbeTix result = WelbeTix.Success;
        try
        {
            result = ClientCore.RegisterKey(command.keyCode);
            if (result == WelbeTix.Success)
            {
                ClientCore.InstanceStopper();
            }

        }
        catch (Exception e)
        {
            result = WelbeTix.Error_06016;
            FileLogger.LogException(e);
        }

        return result;

    }
}
