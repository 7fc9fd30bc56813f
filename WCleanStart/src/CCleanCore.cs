/*
 * Entry logic for a cleaning launcher that runs either as a command-line tool or as a shutdown
 * dialog. Run sets up logging and the app environment and asks the service for minimal settings.
 * It stores the reply in the static optionsMiniSet, then either parses the arguments or shows
 * frmShutdownDialog, which reads that same field and later calls StartCleaning. StartCleaning
 * picks one of two ways to issue the cleaning order, and every service request goes through
 * CommandViaForm. The static flag set from the argument count decides whether results go to the
 * console or to message boxes.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

using Microsoft.Win32;

using EVVELOR;


/// <summary>
/// Power action to take along with cleaning; NONE means no logoff, shutdown or restart.
/// </summary>
public enum CleanStart_ShutdownType
{
    NONE,
    Logoff,
    Shutdown,
    Restart,
}

public class CCleanCore
{
    /// <summary>
    /// Settings returned by the service in Run. frmShutdownDialog reads them, and Run only shows
    /// the dialog after this has been assigned.
    /// </summary>
    public static COptionsMiniSet optionsMiniSet;
    const string showerrordialog_E_MUST_ADMIN_FOR_THIS_OP = "This User does not have permission to start the requested cleaning action. Please review Windisk Options or elevate your Command Line to Administrator";

    /// <summary>
    /// True when any argument was given. It chooses console output over message boxes, and it makes
    /// StartCleaning use the type-specific command even in an unelevated process.
    /// </summary>
    static bool bIsRunningAsCMDLINE = false;

    // Not thread safe..
    public static void Run(string[] commandLineArgs)
    {
        // An exception anywhere below skips _DeInit_ and is only written to the event log.
        try
        {
            // Runs first so the file logger and app environment exist before CommandViaForm uses
            // them.
            _Init_();

            // For example, "cleanSystem restart" gives Length 2 and console mode, while a plain
            // launch gives 0 and the dialog.
            bIsRunningAsCMDLINE = (commandLineArgs.Length > 0);

            if (bIsRunningAsCMDLINE)
            {
                Console.WriteLine("Windisk Command Line Interface. Copyright (C) 2011 All Rights Reserved");
                Console.WriteLine("Updating service status ...");
            }

            CCommand cmd = new CCommand(CCommand.CommandType.MISCommands_GetMinimalSettings);
            // The command is passed by ref and replaced by the service's reply, which is where
            // optionsMiniSet is read from.
            WelbeTix ret = CommandViaForm(ref cmd);

            if (ret == WelbeTix.WD_SUCCESS)
            {
                optionsMiniSet = cmd.optionsMiniSet;

                if (ElevationChecker.GetElevation() == WelbeTix.WD_SUCCESS)
                {
                    // An elevated process gets all three cleaning permissions, whatever the
                    // service returned.
                    optionsMiniSet.ALLOW_USER_STARTCLEANING = true;
                    optionsMiniSet.ALLOW_USER_STARTCLEANING_ALLUSERS = true;
                    optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM = true;
                }

                if (bIsRunningAsCMDLINE)
                {
                    Console.WriteLine("OK");
                    // Only the general permission is checked here; the all-users and system
                    // permissions are checked per argument later.
                    if (optionsMiniSet.ALLOW_USER_STARTCLEANING)
                    {
                        _StartCleaningViaCommandLine(commandLineArgs);
                    }
                    else
                    {
                        Console.WriteLine(showerrordialog_E_MUST_ADMIN_FOR_THIS_OP);
                    }
                }
                else
                {
                    // Standard CCleaner startup
                    Application.Run(new frmShutdownDialog());
                }
            }
            // Also reached when the settings request failed, but not after an exception.
            _DeInit_();
        }
        catch (Exception exc)
        {
            EventLogger.WriteEventLogEntry("CCleanCore error: " + exc.Message, EventLogEntryType.Error);
        }
    }

    #region Uninitializers

    private static void _DeInit_()
    {
        try
        {
            AppEnvironment.ReleaseRegistryManager();
            FileLogger.StopLogging();
        }
        catch (Exception exc)
        {
            EventLogger.WriteEventLogEntry("CCleanCore DeInit error: " + exc.Message, EventLogEntryType.Error);
        }
    }
    #endregion

    #region Initializers

    private static void _Init_()
    {
        try
        {

            // The session id gives each session its own log identity.
            int hosting_session_id = EventLogger.GetCurrentSessionId();

            // For example, session 1 gives "CleanStart1", the enum name followed by the session
            // number.
            string logging_process_id = WDApps.CleanStart.ToString() +
                hosting_session_id.ToString();
            // Both branches just forward the current DebugMode value.
            if (FileLogger.DebugMode)
            {
                FileLogger.StartLogging(logging_process_id, true);
            }
            else
            {
                FileLogger.StartLogging(logging_process_id, false);
            }
            AppEnvironment.Initialize(WDApps.CleanStart, false, true);
        }
        catch (Exception exc)
        {
            EventLogger.WriteEventLogEntry("CCleanCore Init error: " + exc.Message, EventLogEntryType.Error);
        }
    }
    #endregion

    /// <summary>
    /// Parses the arguments in two passes: the first picks the cleaning type and the second the
    /// power action, so the order in which the two kinds appear doesn't matter.
    /// </summary>
    private static void _StartCleaningViaCommandLine(string[] args)
    {
        try
        {
            CleaningType cleaningType = CleaningType.none;
            CleanStart_ShutdownType shutdownset = CleanStart_ShutdownType.NONE;

            foreach (string var in args)
            {
                // Both sides are upper-cased, so "CLEANSYSTEM" and "cleansystem" match alike.
                string arg = var.ToUpper();

                // A later match overwrites an earlier one: "cleanAllUsers cleanSystem" ends with
                // the second one's type. A refused argument prints the error and leaves the
                // earlier choice in place.
                if (arg.Equals("cleanAllUsers".ToUpper()))
                { 
                    if (optionsMiniSet.ALLOW_USER_STARTCLEANING_ALLUSERS)
                        cleaningType = CleaningType.CleanerAllUsersClean;
                    else Console.WriteLine(showerrordialog_E_MUST_ADMIN_FOR_THIS_OP);
                }
                else if (arg.Equals("cleanSystem".ToUpper()))
                {
                    // cleanSystem maps to CleanerAllUsersRegistryClean.
                    if (optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM)
                        cleaningType = CleaningType.CleanerAllUsersRegistryClean;
                    else Console.WriteLine(showerrordialog_E_MUST_ADMIN_FOR_THIS_OP);
                }
                else if (arg.Equals("cleanAllUsersAndSystem".ToUpper()))
                {
                    // Needs both permissions; if either is missing, the type chosen so far stays.
                    if (optionsMiniSet.ALLOW_USER_STARTCLEANING_ALLUSERS
                        && optionsMiniSet.ALLOW_USER_STARTCLEANING_SYSTEM)
                        cleaningType = CleaningType.CleanerAllUsersClean_SystemClean;
                    else Console.WriteLine(showerrordialog_E_MUST_ADMIN_FOR_THIS_OP);
                }
            }
            // Only shutdown and restart are recognised, with no argument for Logoff; when both
            // appear, the last one wins.
            foreach (string var in args)
            {
                string arg = var.ToUpper();

                if (arg.Equals("shutdown".ToUpper()))
                {
                    shutdownset = CleanStart_ShutdownType.Shutdown;
                }
                else if (arg.Equals("restart".ToUpper()))
                {
                    shutdownset = CleanStart_ShutdownType.Restart;
                }
            }

            // Reached when no cleaning argument matched or every match was refused, so nothing is
            // sent to the service.
            if (cleaningType == CleaningType.none)
            {
                Console.WriteLine("Invalid arguments supplied. For usage, refer to documentation");
                return;
            }

            CCleanCore.StartCleaning(shutdownset, cleaningType);
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
    }

    /// <summary>
    /// An elevated process or a command-line run sends the type-specific command and hands the
    /// power action to the service. An unelevated dialog run sends a change order instead, and this
    /// process performs the power action itself once the service accepts it.
    /// </summary>
    public static void StartCleaning(CleanStart_ShutdownType cleanStart_ShutdownType,
        CleaningType cleaningType)
    {
        if (ElevationChecker.GetElevation() == WelbeTix.OK)
        {
            _IssueCommand_StartCleaning_WIN7(cleanStart_ShutdownType, cleaningType);
        }
        else if (bIsRunningAsCMDLINE)
        {
            _IssueCommand_StartCleaning_WIN7(cleanStart_ShutdownType, cleaningType);
        }
        else
        {
            _IssueCommand_StartCleaning_XPHOME(cleanStart_ShutdownType, cleaningType);
        }
    }

    /// <summary>
    /// The power action is not sent to the service. The order carries No_ReopenWindisk, and only
    /// after CommandViaForm reports success does this process log off, shut down or reboot.
    /// </summary>
    private static void _IssueCommand_StartCleaning_XPHOME(CleanStart_ShutdownType cleanStart_ShutdownType,
        CleaningType cleaningType)
    {
        try
        {
            CCommand cmd = new CCommand(CCommand.CommandType.CleanStart_ChangeCleaningAndShutdownType);
            CCleanCoreOrder cleanStartOrder = new CCleanCoreOrder();
            cmd.cleanStartOrder = cleanStartOrder;
            cmd.cleanStartOrder.cleaningType = cleaningType;
            // Tags the order with this process's session id.
            cleanStartOrder.sessionID = EventLogger.GetCurrentSessionId();
            cmd.cleanStartOrder.shutdownSetting = ShutdownSetting.No_ReopenWindisk;

            WelbeTix ret = CommandViaForm(ref cmd);

            // On failure CommandViaForm has already reported the error, and no power action is
            // taken.
            if (ret == WelbeTix.WD_SUCCESS)
            {
                switch (cleanStart_ShutdownType)
                {
                    case CleanStart_ShutdownType.NONE:
                        break;
                    case CleanStart_ShutdownType.Logoff:
                        SystemPower.LogOff();
                        break;
                    case CleanStart_ShutdownType.Shutdown:
                        SystemPower.Shutdown(true);
                        break;
                    case CleanStart_ShutdownType.Restart:
                        SystemPower.Reboot(true);
                        break;
                }
            }
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
    }

    /// <summary>
    /// Each supported cleaning type maps to its own command. CleaningType.none or any other value
    /// throws, the catch below only logs it, and nothing is sent.
    /// </summary>
    private static void _IssueCommand_StartCleaning_WIN7(CleanStart_ShutdownType cleanStart_ShutdownType,
        CleaningType cleaningType)
    {
        try
        {
            CCommand cmd;

            switch (cleaningType)
            {
                case CleaningType.CleanerSystemClean:
                    cmd = new CCommand(CCommand.CommandType.CleanStart_NewCleaningCleanerShutdownSystemClean);
                    break;
                case CleaningType.CleanerAllUsersClean:
                    cmd = new CCommand(CCommand.CommandType.CleanStart_NewCleanerAllUsersCleanCommand);
                    break;
                case CleaningType.CleanerAllUsersClean_SystemClean:
                    cmd = new CCommand(CCommand.CommandType.CleanStart_NewCleanerAllUsersClean_SystemCleaning);
                    break;
                case CleaningType.CleanerAllUsersRegistryClean:
                    cmd = new CCommand(CCommand.CommandType.CleanStart_CleanerAllUsersRegistry);
                    break;
                default:
                    throw (new WDException("_IssueCommand_StartCleaning_XPHOME unknown " +
                        "cleaningType: " + cleaningType.ToString()));
            }

            CShutdownInfo shInfo = new CShutdownInfo();

            // The shutdown info records the issuing app, the session and what to do after
            // cleaning.
            shInfo.issuer = AppEnvironment.CurrentApp;
            shInfo.sessionID = EventLogger.GetCurrentSessionId();
           
            // NONE has no case, so shutdownSetting keeps whatever value the new object started
            // with.
            switch (cleanStart_ShutdownType)
            {
                case CleanStart_ShutdownType.Logoff:
                    shInfo.shutdownSetting = ShutdownSetting.Yes_LogoffWindows;
                    break;
                case CleanStart_ShutdownType.Shutdown:
                    shInfo.shutdownSetting = ShutdownSetting.Yes_ShutdownWindows;
                    break;
                case CleanStart_ShutdownType.Restart:
                    shInfo.shutdownSetting = ShutdownSetting.Yes_RestartWindows;
                    break;
            }

            // The info is attached only when the setting compares above zero, so a NONE request
            // normally goes out without shutdown info.
            if (shInfo.shutdownSetting > 0)
                cmd.shutdownInfo = shInfo;

            if (bIsRunningAsCMDLINE)
                Console.WriteLine("Communicating with service ...");

            WelbeTix ret = CommandViaForm(ref cmd);

            // Failures were already printed by CommandViaForm, so only success is reported here.
            if (bIsRunningAsCMDLINE && ret == WelbeTix.WD_SUCCESS)
                Console.WriteLine("Command issued successfully");
        }
        catch (Exception exc)
        {
            FileLogger.LogException(exc);
        }
    }

    /// <summary>
    /// Sends one command to the service and returns its status. On return, command holds the reply
    /// object, and callers read their results from it. Failures are reported here, on the console
    /// in command-line mode or by message box otherwise. An exception is logged and yields
    /// ERROR_UNKNOWN.
    /// </summary>
    public static WelbeTix CommandViaForm(ref CCommand command)
    {
        WelbeTix ret = WelbeTix.WD_SUCCESS;
        try
        {
            CVisualCommandMgr cmdMgr = new CVisualCommandMgr(10, false, null);

            CClientExport exp = new CClientExport();
            // No TCP payload accompanies the command.
            exp.tcpDataOrNull = null;

            cmdMgr.Command(command, exp);

            ret = cmdMgr.result_eargs.command_wd_retval;
            command = cmdMgr.result_eargs.command;

            if (ret != WelbeTix.WD_SUCCESS)
            {
                if (bIsRunningAsCMDLINE)
                {
                    string desciptor = "";
                    CUIUtils.GetCommandFailDescription_(ret, command, out desciptor);
                    Console.WriteLine("Command to service failed: " + desciptor);
                }
                else
                {
                    CUIUtils.ShowMBXAndLogStartupFail(AppEnvironment.CurrentApp, ret);
                }
            }
        }
        catch (Exception exc)
        {
            ret = WelbeTix.ERROR_UNKNOWN;
            FileLogger.LogException(exc);
        }

        return ret;
    }
}
