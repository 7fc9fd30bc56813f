using System;
using System.Collections.Generic;
using System.Text;

using System.Security.Principal; // used to determine whether software is run as admin, etc.
using System.Security.Permissions; // used to determine whether software gas certain permissions, etc.

using System.Runtime.InteropServices; // P/Invoke

using Microsoft.Win32;

using System.Diagnostics;
using System.Threading;
using System.IO;

using System.Security.AccessControl;
using System.Windows.Forms;



// ElevationChecker
public class ElevationChecker
{
    /// <summary>
    /// Only LocalSystem, membership of the built-in Administrators group, or an Administrator
    /// account confirmed by the UAC check count as success. Any other account type returns
    /// eERROR_UNEXPECTED.
    /// </summary>
    public static WelbeTix GetElevation()
    {
        WelbeTix ret = WelbeTix.eERROR_UNEXPECTED;

        WDAccountType type;
        IsUserAdmin(out type);

        switch (type)
        {
            case WDAccountType.eLocalSystem:
                ret = WelbeTix.eRESULT_SUCCESS;
                break;

            case WDAccountType.eAdministrators:
                ret = WelbeTix.eRESULT_SUCCESS;
                break;

            case WDAccountType.eAdministrator:
                {
                    if (AppEnvironment.OsInfo.Family >= OsVersionInfo.WDOSFamily.Vista)
                    {
                        ret = _UACIsRunAsAdmin();
                    }
                    else
                    {
                        ret = WelbeTix.eRESULT_SUCCESS;
                    }
                }
                break;

            default:
                break;

        }                    
        return ret;
    }
    /// <summary>
    /// Groups are scanned in order and every match overwrites the result, so the last matching
    /// group wins. A BuiltinAdministrators match found before a domain-admin match ends up as
    /// eAdministrator.
    /// </summary>
    static void IsUserAdmin(out WDAccountType type)
    {
        type = WDAccountType.eUnknown;


        WindowsIdentity whoami = WindowsIdentity.GetCurrent();

        // LocalSystem is checked first and returns at once, so groups are never looked at for the
        // system account.
        // IsSystem asks the LocalSystem question in a form Mono answers too (User throws there).
        if (whoami.IsSystem)
        {
            type = WDAccountType.eLocalSystem;
            return; // this is admin
        }
            // The Administrators group asked through WindowsPrincipal, which Mono answers too
            // (Groups throws there).
            if (new WindowsPrincipal(whoami).IsInRole(WindowsBuiltInRole.Administrator))
            {
                type = WDAccountType.eAdministrators;
            }
    }

    static WelbeTix _UACIsRunAsAdmin()
    {
        WelbeTix retval = WelbeTix.eERROR_UNEXPECTED;

        try
        {

            StringBuilder output = new StringBuilder();
            // This only accepts the exact Vista-or-later family value. The throw is caught below
            // and turned into eERROR_UNEXPECTED.
            if (AppEnvironment.OsInfo.Family != OsVersionInfo.WDOSFamily.Vista)
                throw new WDException("Vista only function");

            WelbeTix retTemp = SessionPrep._GetIsUserAdmin();

            retval = retTemp;
        }
        catch (Exception exp)
        {
            FileLogger.LogException(exp);
            retval = WelbeTix.eERROR_UNEXPECTED;
        }

        return retval;
    }
    
}

public class RunScheduler
{
    private event ResultCallback m_ScheduleEvent;

    private string m_strRegPathRoot;

    private int interval_minutes; // The interval to perform actions.
    private WDLockObject m_rLockObject; // used to lock to this object among several threads

    private TickTimer m_CoreM;

    public RunScheduler()
    {
    }

    public RunScheduler(string i_strRegPathRoot)
    {
        m_strRegPathRoot = i_strRegPathRoot;

        // 302400 minutes is 210 days. It stays in effect until SetInterval is called.
        interval_minutes = 302400; // default to a very high number of minutes

        m_rLockObject = new WDLockObject();

        // Start the timer.
        DateTime lastRunDate;
        WelbeTix timeExists = _GetLastRanDate(out lastRunDate);
        if (timeExists != WelbeTix.eRESULT_SUCCESS)
        {
            FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, "Scheduler resetting on first run");
                    // set the last run data in settings to 'long ago' to force a run
                    string lastRan = (new System.DateTime(0)).Ticks.ToString();
                    AppEnvironment.SettingsStore.SetRegistryValue(m_strRegPathRoot, lastRan);

        }

        m_CoreM = new TickTimer();
        m_CoreM.AddTickHandler(new ResultCallback(_DoSchedule));

        // The scheduler only checks every 45 seconds, so a run can start up to that long after the
        // interval has passed. The 45000 is in milliseconds.
        m_CoreM.Start(45000, true);

    }

    [SerializableAttribute]
    public enum Interval : int
    {
        NONE = 0,
        None = NONE,
        Daily = 1,
        Second15 = Daily,
        TwoDays = 2,
        Weekly = 3,
        Minute1 = Weekly,
        Monthly = 4,
        Minute15 = Monthly,
    };

    public void SetInterval(Interval interval)
    {
        switch (interval)
        {
            case Interval.Weekly:
                interval_minutes = 10080;
                break;

            case Interval.NONE:
                interval_minutes = 0;
                break;

            case Interval.Daily:
                interval_minutes = 1440;
                break;

            case Interval.TwoDays:
                interval_minutes = 1440 * 2;
                break;

            case Interval.Monthly:
                // 43200 minutes is 30 days (30 x 24 x 60), not a calendar month.
                interval_minutes = 43200; // 30 x 24 x 60 (becuase 4x7 is only 28 days)
                break;

            // Any value outside the declared members, for example a cast int, is rejected here and
            // interval_minutes is left unchanged.
            default:
                throw new WDException("Unknown interval: " + interval.ToString());
        }
    }

    public void AddRunHandler(ResultCallback event_handler)
    {
        this.m_ScheduleEvent += event_handler;
    }
    public void RemoveRunHandler(ResultCallback event_handler)
    {
        this.m_ScheduleEvent -= event_handler;
    }

    // called by events
    private WelbeTix _DoSchedule()
    {
        // check the time and if it's greater than interval, fire the handlers
        DateTime lastRunDate;
        TimeSpan increment; // interval

        TimeSpan diff;
        int compareFlag;

        // The lock covers reading the last-ran date, writing it back and calling the handlers, so
        // a tick never sees the stored date halfway through an update by another thread.
        using (LockScope lock_it = LockScope.Acquire(this.m_rLockObject))
        {
            // An interval of 0 (Interval.NONE) turns scheduling off. If the stored date can't be
            // read or parsed, the tick is skipped rather than treated as due.
            if (interval_minutes > 0 && _GetLastRanDate(out lastRunDate) == WelbeTix.eRESULT_SUCCESS)
            {
                increment = new TimeSpan(0, interval_minutes, 0); // 0 hours and intervalMinutes
                diff = System.DateTime.Now.Subtract(lastRunDate);

                compareFlag = TimeSpan.Compare(diff, increment);
                // The elapsed time must be strictly greater than the interval. For Daily (1440
                // minutes), a last run 24h 00m 30s ago is due, and one exactly 24h ago is not.
                if (compareFlag > 0)
                {
                    FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, m_strRegPathRoot + " - Scheduler timer resetting");

                    // Update the last-ran-date
                    _UpdateLastRanDate();

                    // Call our events
                    WelbeTix retTemp = m_ScheduleEvent();

                    if (retTemp != WelbeTix.eRESULT_SUCCESS)
                    {
                        FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, m_strRegPathRoot + " - Scheduler event returned failed");
                    }
                }
            }

        } // end lock
        return WelbeTix.eRESULT_SUCCESS;
    } // end _DoSchedule

    // caller will lock our object
    private WelbeTix _GetLastRanDate(out DateTime dt)
    {
        WelbeTix retcode = WelbeTix.eERROR_UNEXPECTED;
        dt = new System.DateTime(0);

        // setting the timer events
        try
        {
            string strOptionsTime;
            if (AppEnvironment.SettingsStore.GetRegistryValue(m_strRegPathRoot, out strOptionsTime) == WelbeTix.eRESULT_SUCCESS)
            {
                // Reinstate the date and timestamp form the dtring that is extracted from the settings

                // trouble if string is corrupt
                long lastTicks;
                bool bParseSuccess = Int64.TryParse(strOptionsTime, out lastTicks);
                if (bParseSuccess == false)
                {
                    throw new WDException(m_strRegPathRoot + " - _GetLastRanDate Failed to parse last-ran string from settings. Options data is corrupt: " + strOptionsTime);
                }

                // A parsed value outside the DateTime tick range, such as a negative number,
                // throws here and is reported as eERROR_UNEXPECTED.
                dt = new System.DateTime(lastTicks);
                retcode = WelbeTix.eRESULT_SUCCESS;
            }

        } // end try trapping time

        catch (Exception e)
        {
            retcode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retcode;

    } // end _GetLastRanDate

    // sets LastRan to now
    private void _UpdateLastRanDate()
    {
        try
        {

            // convert DateTime to a written version
            long lTicks = System.DateTime.Now.Ticks;
            string Now = lTicks.ToString();
            AppEnvironment.SettingsStore.SetRegistryValue(m_strRegPathRoot, Now);
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }

    } // end _UpdateLastRanDate
}//end RunScheduler


public class SystemPower
{
    [Flags()]
    public enum ShutdownReason : uint
    {
        Unspecified = 0x00000000,
        NoReason = 0x00000000,

        // Major reasons.
        FlagPlanned = 0x00010000,
        FlagLegacyApi = 0x00020000,
        FlagPlannedLegacy = 0x00030000,
        MajorApplication = 0x00040000,
        MajorSystem = 0x00050000,
        MajorHardware = 0x00060000,
        MajorOperatingSystem = 0x00070000,

        // Minor reasons.
        Empty = 0x00000000,
        MaskAll = 0x000000FF,
        Other = 0x00000001,
        Hardware = 0x00000002,
        Maintenance = 0x00000003,
        Installation = 0x00000004,
        Upgrade = 0x00000005,
        Reconfigure = 0x00000006,
        Hung = 0x00000007,
        Unstable = 0x00000008,
        Log = 0x00000000,
        Disk = 0x0000000a,
        Network = 0x0000000b,
        PowerFailure = 0x0000000c,
        Cordon = 0x0000000d,
        Environment = 0x0000000e,
        Firmware = 0x0000000F,
        Security = 0x00000010,
        Service = 0x00000011,
        Driver = 0x00000012,
        Memory = 0x00000013,
        Processor = 0x00000014,
        Kernel = 0x00000015,
        Update = 0x00000016,
        Restart = 0x00000017,
        Reserved24 = 0x00000018,
        Reserved25 = 0x00000019,
        Reserved32 = 0x00000020,

        // Flags that end up in the event log code.
        FlagPlannedBit30 = 0x40000000U,
        FlagCustomBit31 = 0x80000000U,
        AllBits = 0x000000FFU,
        MaskCombined = 0x80070000U,
        MaskFull = 0xC0FFFFFFU
    }

    #region shutdownlibs
    [DllImport("user32.dll", SetLastError = true)]
    static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, [MarshalAs(UnmanagedType.LPWStr)] string pwszReason);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern int SetProcessShutdownParameters(uint dwLevel,
                      uint dwFlags);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool GetProcessShutdownParameters(
        out uint lpdwLevel,
        out uint lpdwFlags
    );
    [DllImport("user32.dll")]
    private static extern void LockWorkStation();

    [DllImport("user32.dll", SetLastError = true)]
    static extern int ExitWindowsEx(int uFlags, int dwReason);

    /// <summary>
    /// Calls into User32.dll (rather than FormsMethods)
    /// Issues a shutdown event on the local station
    /// </summary>
    /// <param name="message">Message to be displayed to the user</param>
    /// <param name="timeout">Timeout in seconds</param>
    /// <param name="forceClose">True to close all programs without asking user to save, False to ask users and fail</param>
    /// <param name="reboot">True to reboot, False to shutdown</param>
    /// <param name="reason">Reason shutdown has been issued, used for logging (top 16 bits) and audit (bottom 16) bits</param>
    /// <returns></returns>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool InitiateSystemShutdownEx(
       string lpMachineName,
       string lpMessage,
       uint dwTimeout,
       bool bForceAppsClosed,
       bool bRebootAfterShutdown,
       ShutdownReason dwReason);

    [DllImport("wtsapi32.dll", SetLastError = true)]
    private static extern bool WTSLogoffSession(IntPtr hServer, int SessionId, bool bWait);

    #endregion

    /// <summary>
    /// IntPtr.Zero is passed to WTSLogoffSession as the server handle.
    /// </summary>
    private static IntPtr s_Local = IntPtr.Zero;

    /// <summary>
    /// Reads the per-user UserRequestedUpdate DWORD under the Windows Update key. Any read failure
    /// is reported as 0.
    /// </summary>
    public static uint GetUserRequestedUpdate()
    {
        uint retCurrent = 0;
        if (AppEnvironment.RegistryManager.ReadRegistryKeyValue(Microsoft.Win32.Registry.CurrentUser,
            @"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate",
            "UserRequestedUpdate",
            ref retCurrent) == WelbeTix.eRESULT_SUCCESS)
        {
            return retCurrent;
        }
        else
        {
            return 0; // if encoutered and error ... report off
        }

    } // end GetUserRequestedUpdate

    public static void SetUserRequestedUpdate(uint seconds)
    {
        if (AppEnvironment.RegistryManager.WriteRegistryKeyValueDword(Microsoft.Win32.Registry.CurrentUser,
           @"Software\Microsoft\Windows\CurrentVersion\WindowsUpdate",
           "UserRequestedUpdate",
           seconds) != WelbeTix.eRESULT_SUCCESS)
        {
            throw new WDException("Failed to set UserRequestedUpdate key");
        }

    }// end SetUserRequestedUpdate

    /// <summary>
    /// Calls platform windows exit
    /// </summary>
    public static void LogOff()
    {
        _SetBothLogInfo("Issuing LogOff (interactive)");
        // Flag values 0, 1 and 2 passed to ExitWindowsEx mean logoff, shutdown and reboot, with no
        // force flag.
        _ExitWindowsLocal(0 /*logoff*/, 0 /*reason*/);
    }
    public static void LogOffSession(int sessionID)
    {
        _SetBothLogInfo("Service issing LogOff (non-interactive) for session: " + sessionID.ToString());

        // bWait is false, so the call returns without waiting for the logoff to finish, and its
        // result is not checked.
        WTSLogoffSession(s_Local, sessionID, false);
    }
    public static void Reboot(bool interactive)
    {
        if (interactive == true)
        {
            EventLogger.WriteEventLogEntry("Service issing Reboot (interactive)", System.Diagnostics.EventLogEntryType.Information);
            _ExitWindowsLocal(2 /*reboot*/, 0 /*reason*/);
            return;
        }

        EventLogger.WriteEventLogEntry("Service issing Reboot (non-interactive)", System.Diagnostics.EventLogEntryType.Information);
        _InitiateSystemExitEx(true);
    }
    public static void Shutdown(bool interactive)
    {
        if (interactive == true)
        {
            EventLogger.WriteEventLogEntry("Service issing Shutdown (interactive)", System.Diagnostics.EventLogEntryType.Information);
            _ExitWindowsLocal(1 /*shutdown*/, 0 /*reason*/);
            return;
        }

        _SetBothLogInfo("Service issing Shutdown (non-interactive)");
        _InitiateSystemExitEx(false);
    }

    static void _InitiateSystemExitEx(bool reboot)
    {
        // The registry update runs before the shutdown request, while the session is still up.
        SessionPrep.DoUpdateRegistry();

        _SetBothLogInfo("Exiting Windows NonInteractive ... Reboot:  " + reboot.ToString());
        // A null machine name targets the local computer. The timeout of 0 with forced close ends
        // programs right away without asking users to save.
        bool Result = InitiateSystemShutdownEx(null, "Windisk Auto Shutdown", 0, true, reboot,
        ShutdownReason.Other);

        if (Result == false)
        {
            string strE = EventLogger.GetLastWin32ErrorMessage();
            FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_ERROR, "InitiateSystemShutdownEx Failed: {0} ", strE);
        }

    }
    static void _ExitWindowsLocal(int dwFlags, int ReasonCode)
    {
        
        try
        {
            SessionPrep.DoUpdateRegistry();


            _SetBothLogInfo("Exiting Windows: " + dwFlags.ToString());

            // ExitWindowsEx returns 0 on failure, with the reason left in the last Win32 error for
            // EventLogger.GetLastWin32ErrorMessage.
            int Result = ExitWindowsEx(dwFlags, ReasonCode);
            if (Result == 0)
            {
                // failed
                string strE = EventLogger.GetLastWin32ErrorMessage();
                FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_ERROR, "ExitWindowsEx Failed {0} ", strE);
            }
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
        }
        
        
    }

    static void _SetBothLogInfo(string strMess)
    {
        EventLogger.WriteEventLogEntry(strMess, System.Diagnostics.EventLogEntryType.Information);
        FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, strMess);


    }

    /// <summary>
    /// Call into User32.dll (rather than FormsMethods)
    /// Issue a shutdown reason on the local station
    /// </summary>
    /// <param name="hWnd"></param>
    /// <param name="szReasonStr"></param>
    public static void CreateShutdownBlock(IntPtr hWnd, string szReasonStr)
    {


        // The block reason is created while impersonating, and Revert runs in finally even if the
        // call or logging throws.
        CImpersonateUser userS = new CImpersonateUser();
        try
        {
            userS.ImpersonateAnonymous();
            FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, "Creating shutdown reason");
            bool Result = ShutdownBlockReasonCreate(hWnd, szReasonStr);
            if (Result == false)
            {
                string strOSError = EventLogger.GetLastWin32ErrorMessage();
                FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, string.Format("Failed calling ShutdownBlockReasonCreate: {0}", strOSError));
            }
        }
        finally
        {
            userS.RevertImpersonation();
        }
    }
    public static void DestroyShutdownBlock(IntPtr hWnd)
    {
        CImpersonateUser userS = new CImpersonateUser();
        try
        {
            userS.ImpersonateAnonymous();
            FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, "Destroying shutdown reason");
            bool Result = ShutdownBlockReasonDestroy(hWnd);
            if (Result == false)
            {
                string strOSError = EventLogger.GetLastWin32ErrorMessage();
                FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, string.Format("Failed calling ShutdownBlockReasonDestroy: {0}", strOSError));
            }
        }
        finally
        {
            userS.RevertImpersonation();
        }
    }
    /// <summary>
    /// Call into User32.dll (rather than FormsMethods)
    /// Call the lock workstation
    /// </summary>
    /// <returns></returns>
    public static void LockWorkstation()
    {
        LockWorkStation();
    }
    /// <summary>
    /// Call into Kernel32.dll (rather than FormsMethods)
    /// Set the shutdown parameters for Windisk services shutdown
    /// to have higher priority, such the services are stopped at last
    /// </summary>
    /// <returns></returns>
    public static void ConfigureSpecialProcess()
            {
                // Level 1 on Vista-or-later and 3 on earlier systems. Flag 0x1 asks not to show
                // the retry dialog when the process is ended at shutdown.
                uint dwLevelH = (uint)(AppEnvironment.OsInfo.Family >= OsVersionInfo.WDOSFamily.Vista ?
                    1 : 3);

                uint dwRetValue = (uint)SetProcessShutdownParameters(dwLevelH, 0x00000001);
                if (dwRetValue == 0)
                {
                    string strText = EventLogger.GetLastWin32ErrorMessage();
                    throw new WDException("Failed to set parameters for special process. Because: " + strText);
                }

                uint dwGetLevel, dwGetFlags;
                // The level is read back to confirm it took effect. A mismatch throws even though
                // the set call reported success.
                GetProcessShutdownParameters(out dwGetLevel, out dwGetFlags);

                if (dwGetLevel != dwLevelH)
                    throw new WDException("Received invalid parameters for special process: " + dwGetLevel.ToString());
    }
}//end class SystemPower



public class ShellNotifier
{
    #region SHBrowse ing

    private const uint SHCNF_IDLIST = (0x0000);

    private const uint SHCNE_ASSOCCHANGED = 0x08000000;
    private const uint SHCNE_UPDATEDIR = 0x00001000;
    private const uint SHCNF_FLUSH = (0x1000);
    private const uint SHCNF_FLUSHNOWAIT = (0x2000);

    [DllImport("Shell32.dll")]
    private static extern int SHChangeNotify(uint wEventID, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

    [DllImport("shell32.dll", SetLastError = true)]
    private static extern IntPtr SHSimpleIDListFromPath([MarshalAs(UnmanagedType.LPWStr)] string szPath);

    //reresh desktop etc
    public static void NotifyAssocChanged()
    {
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
    }
    public static void NotifyPathChanged(string strFullPathW)
    {
        // Shell IDList from Path... is defined above based upon SHSimpleIDListFromPath imported from Shell32
        IntPtr item = SHSimpleIDListFromPath(strFullPathW);

        // strFullPathW parsed and found to be valid
        if (item != IntPtr.Zero)
        {
            SHChangeNotify(SHCNE_UPDATEDIR, SHCNF_IDLIST, item, IntPtr.Zero);
            // An event ID of 0 with SHCNF_FLUSH only flushes the notifications already queued. The
            // PIDL is freed after both calls, since SHChangeNotify has already used it.
            SHChangeNotify(0, SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
            Marshal.FreeCoTaskMem(item);
        }

    }

    #endregion SHBrowsing
}//end class ShellNotifier

/// <summary>
/// Keeps string key/value pairs backed by a file, with every access guarded by one lock. Changes
/// are written to the file only when Save is called.
/// </summary>
public class HashStore
{
    WDLockObject m_rLockObject;
    WD_HASH_SS m_rStringData;

    private string m_strPath;

    public HashStore(String strDataFilePath)
    {
        try
        {
            m_strPath = strDataFilePath;
            m_rLockObject = new WDLockObject();
            m_rStringData = new WD_HASH_SS();
            // A missing file leaves the store empty. Load catches its own errors, so the
            // constructor's rethrow only covers failures outside Load.
            Load();
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
            throw e;
        }
    }

    public WelbeTix GetHash(out WD_HASH_SS rRet)
    {
        WelbeTix retval = WelbeTix.eRESULT_SUCCESS;
        rRet = null;

        try
        {
            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                // Callers get a deep copy, so changing the returned hash does not affect the
                // store.
                EventLogger.DeepCopy(this.m_rStringData, out rRet);
            }
        }
        catch (Exception e)
        {
            retval = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retval;
    }

    public WelbeTix SetValue(string key, string value)
    {
        WelbeTix retval = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                // we blindley overrite current values'
                m_rStringData[key] = value;
            }
        }
        catch (Exception e)
        {
            retval = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retval;
    }

    /// <summary>
    /// Returns eRESULT_SUCCESS if the key is present and eERROR_UNEXPECTED if not, so an error code
    /// here also means "not found".
    /// </summary>
    public WelbeTix ContainsKey2(string key)
    {
        WelbeTix retval = WelbeTix.eERROR_UNEXPECTED;
        try
        {
            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                if (this.m_rStringData.ContainsKey(key))
                {
                    retval = WelbeTix.eRESULT_SUCCESS;
                }
            }
        }
        catch (Exception e)
        {
            retval = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retval;
    }

    public WelbeTix GetValue(string key, out string value)
    {
        WelbeTix ret = WelbeTix.eRESULT_SUCCESS;
        value = null;
        try
        {
            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                if (this.m_rStringData.ContainsKey(key))
                {
                    EventLogger.DeepCopy(m_rStringData[key], out value);
                }
                else
                    ret = WelbeTix.eERROR_UNEXPECTED;
            }
        }
        catch (Exception e)
        {
            ret = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return ret;
    }

    /// <summary>
    /// Succeeds only when the key exists and its value matches exactly, using ordinal comparison.
    /// </summary>
    public WelbeTix ValidateValue(string key, string value)
    {
        WelbeTix retval = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                if (this.m_rStringData.ContainsKey(key))
                {
                    if (this.m_rStringData[key] != value)
                    {
                        retval = WelbeTix.eERROR_UNEXPECTED;
                    }
                }
                else
                    retval = WelbeTix.eERROR_UNEXPECTED;
            }
        }
        catch (Exception e)
        {
            retval = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retval;
    }

    public WelbeTix ClearHashes()
    {
        WelbeTix retval = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                m_rStringData = new WD_HASH_SS();
            }

        }
        catch (Exception e)
        {
            retval = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }
        return retval;
    }

    /// <summary>
    /// Removing a key that is not present still returns success.
    /// </summary>
    public WelbeTix RemoveValue(string key)
    {
        WelbeTix retval = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                if (this.m_rStringData.ContainsKey(key))
                {
                    this.m_rStringData.Remove(key);
                }
            }
        }
        catch (Exception e)
        {
            retval = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }
        return retval;
    }

    public WelbeTix Load()
    {
        WelbeTix retval = WelbeTix.eERROR_UNEXPECTED;
        try
        {
            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                if (EventLogger.FileExists(m_strPath) == WelbeTix.eRESULT_SUCCESS)
                {
                    // A failed read passes back the helper's result. The stored hash is whatever
                    // the helper assigned through its out argument.
                    retval = EventLogger.vObjectByReadFromFile(out m_rStringData, m_strPath);
                }
            }
        }
        catch (Exception e)
        {
            retval = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }
        return retval;
    }

    public WelbeTix Save()
    {
        WelbeTix retval = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                retval = EventLogger.vObjectByWriteToFile(m_rStringData, m_strPath);
            }

        }
        catch (Exception e)
        {
            retval = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }
        return retval;
    }
}

public class RecycleBinCleaner
{
    [DllImport("Shell32.dll")]
    private static extern int SHQueryRecycleBin(string pszRootPath, ref RecycleBinInfo pSHQueryRBInfo);

    private struct RecycleBinInfo
    {
        public int Size;
        public ulong ByteSize;
        public ulong ItemCount;
    }

    public static WelbeTix CleanRecycleBins(string strSubExpectedFolderName, CFilesM rFilesToTrack,
                                                CRegM rRegM, ref CStop rButton)
    {
        WelbeTix ret = WelbeTix.eRESULT_SUCCESS;
        try
        {
            List<string> sList;
            // Only local hard drives are listed. Each drive's DriveFormat is read below, and an
            // unready drive throws there, which stops the loop for all remaining drives.
            EventLogger.GetDriveLettersStatic(out sList);
            // drives might be offline, so don't count on bVerified being sane
            if (sList.Count > 0)
            {
                System.IO.DriveInfo driveInfo;

                foreach (string DefGet in sList)
                {

                    driveInfo = new System.IO.DriveInfo(DefGet);

                    // DriveFormat must match exactly ("NTFS" or "FAT32"). exFAT and FAT volumes
                    // only get logged.
                    // Mono names the host's own file system (ext4, xfs...) where Windows says NTFS;
                    // a fixed drive there takes the NTFS layout.
                    if (driveInfo.DriveFormat.Equals("NTFS") || Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        // must use backslash ... bad OCD :D
                        _RecycleBinEmptyDrive(DefGet, "recycler\\" + strSubExpectedFolderName,
                                            rFilesToTrack, ref rButton);

                        if (rButton.Flag == true)
                        {
                            break;
                        }

                        _RecycleBinEmptyDrive(DefGet, "$recycle.bin\\" + strSubExpectedFolderName,
                                            rFilesToTrack, ref rButton);

                        if (rButton.Flag == true)
                        {
                            break;
                        }
                    }
                    else if (driveInfo.DriveFormat.Equals("FAT32"))
                    {

                        _RecycleBinEmptyDrive(DefGet, "recycled\\",
                                            rFilesToTrack, ref rButton);

                        if (rButton.Flag == true)
                        {

                            break;
                        }

                        // clean out the windows xp usb/windows vista folder
                        // must use backslash ... bad OCD :D
                        _RecycleBinEmptyDrive(DefGet, "$recycle.bin\\",
                                            rFilesToTrack, ref rButton);

                        if (rButton.Flag == true)
                        {
                            break;
                        }


                    }
                    else
                    {
                        FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT,
                            "Recycle Bin cleaning, unsupported drive '{0}' - {1} detected.",
                             DefGet, driveInfo.DriveFormat);
                    }
                }// end foreach l detected

                // The icon state is only refreshed after a full pass, never after a stop request.
                if (rButton.Flag == false)
                {
                    RecycleBinQuerySetStatusInRegistry(rRegM);
                }

                if (rButton.Flag == true)
                {
                    FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_INFO, "Recycle bin cleaning is stopped.");
                }

            } // end sList has any files or folders
        }

        catch (Exception e)
        {
            FileLogger.LogException(e);
            ret = WelbeTix.eERROR_UNEXPECTED;
        }

        return ret;
    }

    private static WelbeTix _RecycleBinEmptyDrive(string rootdirectory, string hiddenSubDirectory,
                                                    CFilesM rFilesToTrack, ref CStop rButton)
    {
        WelbeTix ret = WelbeTix.eRESULT_SUCCESS;

        try
        {
            // Start SHBrowsing
            string strRecyclerBase = EventLogger.CombinePath(rootdirectory, hiddenSubDirectory);

            // Make sure the current drive has the recycle bin folder
            if (EventLogger.DirectoryExists(strRecyclerBase) == WelbeTix.eRESULT_SUCCESS)
            {
                // button?
                if (rButton.Flag == true)
                {
                    FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_INFO,
                                    "Recycle bin cleaning is stopped.");
                }
                else
                {
                    //do it
                    FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT,
                                    "Cleaning recycle bin: {0}", strRecyclerBase);

                    // no system files etc in the recycle bin for some reason, and nor should there be
                    //this was last false false but it does seem some system files get in the way sometimes
                    rFilesToTrack.RemoveFolder(strRecyclerBase, false, true, false, System.DateTime.MinValue);
                }
            } // end if directory exists in drive
            else
                FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, "Recycle bin folder not found: {0}", strRecyclerBase);
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
            ret = WelbeTix.eERROR_UNEXPECTED;
        }



        return ret;
    }
    private static WelbeTix RecycleBinQuerySetStatusInRegistry(CRegM rRegM)
    {
        WelbeTix retval = WelbeTix.eRESULT_SUCCESS;
        try
        {
            RecycleBinInfo recycle_info = new RecycleBinInfo();
            // Size must be set to the struct's marshalled size before the call, or
            // SHQueryRecycleBin rejects the struct.
            recycle_info.Size = Marshal.SizeOf(typeof(RecycleBinInfo));
            // query all drives
            int retCode = SHQueryRecycleBin(null, ref recycle_info);
            if (retCode == 0)
            {
                string strKeyRoot =
                   @"Software\Microsoft\Windows\CurrentVersion\Explorer\CLSID\{645FF040-5081-101B-9F08-00AA002F954E}\DefaultIcon";

                string write_string = "";

                // http://msdn.microsoft.com/en-us/library/bb776906.aspx
                if (recycle_info.ItemCount > 0)
                {
                    rRegM.ReadStringValue(Microsoft.Win32.Registry.CurrentUser,
                                        strKeyRoot,
                                        "Full", ref write_string);
                }
                else // the bin is entirely empty
                {
                    rRegM.ReadStringValue(Microsoft.Win32.Registry.CurrentUser,
                                       strKeyRoot,
                                       "Empty", ref write_string);
                }

                rRegM.WriteRegistryKeyValueRegSZ(Microsoft.Win32.Registry.CurrentUser, strKeyRoot, "", write_string);
            }
            else
                FileLogger.LogFormatted(WDLogLevel.e_WD_LEVEL_EVENT, "Failed to query Recycle Bin.");

        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
            retval = WelbeTix.eERROR_UNEXPECTED;
        }

        return retval;
    } // end RecycleBinQuerySetStatusInRegistry
}// end class RecycleBinCleaner



public class RegistryHashStore
{
    Microsoft.Win32.RegistryKey m_rRegistryRoot = null; // string m_RootName
    string m_PathR = null;// string m_RootPurviewR;
    bool m_bBuffered;

    WDLockObject m_rLockObject = null;
    WD_HASH_SS m_rStringData = null;

    /// <summary>
    /// 
    /// </summary>
    /// <param name="rootRegRoot"></param>
    /// <param name="pathRegR"></param>
    /// <param name="bBuffered"></param>
    /// <returns></returns>
    public RegistryHashStore(Microsoft.Win32.RegistryKey rootRegRoot, string pathRegR, bool bBuffered)
    {
        try
        {
            // Only buffered mode is accepted, so the m_bBuffered == false branches below never run
            // on an instance built here.
            if (bBuffered == false)
                throw new NotImplementedException("Unbuffered use of this class not yet fully implemented)");

            m_rLockObject = new WDLockObject();
            m_rStringData = new WD_HASH_SS();

            this.m_bBuffered = bBuffered;

            this.m_rRegistryRoot = rootRegRoot;
            this.m_PathR = pathRegR;

            Load();
        }
        catch (Exception e)
        {
            FileLogger.LogException(e);
            throw e;
        }
    }


    /// <summary>
    /// Part 1 ,of 4.  Gets contents of all string values in the reg area ,
    /// if cached will be none, but theas okay ...
    /// </summary>
    /// <returns></returns>
    public WelbeTix GetHash(out WD_HASH_SS rRet)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        rRet = null;

        try
        {
            if (m_bBuffered == false) // always read first if we dont buffer eah time information is requested
            {
                Load();
            }

            using (LockScope LT = LockScope.Acquire(m_rLockObject))
            {
                EventLogger.DeepCopy(m_rStringData, out rRet);
            }
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    public WelbeTix GetHashInts(out WD_HASH_SI Retval)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        Retval = null;
        try
        {
            if (m_bBuffered == false) // always read first if we dont buffer eah time information is requested
            {
                Load();
            }

            // run through the items and add
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                
                Retval = new WD_HASH_SI();

                foreach (KeyValuePair<string, string> kvp in m_rStringData)
                {
                    string strKey = (string) kvp.Key.Clone();

                    int iVal = 0;
                    // One value that isn't an integer fails the whole call and leaves Retval null,
                    // not partly filled.
                    if (int.TryParse(kvp.Value, out iVal) == false)
                    {
                        Retval = null;// unwind to not returned any of the suspect data
                        throw new WDException("CRegDB_Hash GetHash Failed to parse integer value for hash array.");

                    }
                    else
                    {
                        Retval.Add(strKey, iVal); // set the final
                    }

                } // end hash table searc h
            } // end lock 
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e); // still logging error
        }

        return retCode;
    }

    /// <summary>
    /// Part 2, of 4. Replaces the registry cache information with newly set data (maybe same as original).
    /// If our key/values are buffered, call Save to rewrite registry
    /// </summary>
    /// <returns></returns>
    public WelbeTix SetHash(WD_HASH_SS setDataSS)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        try
        {
            // Old registry values are deleted outside this method's own lock, so another thread
            // can act between the clear and the copy.
            this.ClearRegistryValues(); // delete all exisitng

            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                EventLogger.DeepCopy(setDataSS, out m_rStringData);
            }

            // Save writes the whole new hash. Keys that were only in the registry and never loaded
            // are not covered by the clear above.
            this.Save();

        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }
    public WelbeTix SetHashInts(WD_HASH_SI setDataSI)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        try
        {
            this.ClearRegistryValues(); // delete all exisitng

            WD_HASH_SS rStr;
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                rStr = new WD_HASH_SS();
                foreach (KeyValuePair<string, int> kvp in setDataSI)
                {
                    rStr.Add(kvp.Key, kvp.Value.ToString());
                }

                EventLogger.DeepCopy(rStr, out m_rStringData);
            }

            this.Save();

        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    /// <summary>
    /// Part 3 ,of 4.  Replaces a specific string value with the specified text.
    /// </summary>
    /// <returns></returns>
    public WelbeTix SetRegistryValue(string key, string value)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        try
        {
            bool readBackAfterSet;

            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                readBackAfterSet = false;

                // 1. only if buffered
                if (m_bBuffered == true)
                {
                    //without an existance check, the key is added
                    if ((this.m_rStringData.ContainsKey(key) == true)
                        && (this.m_rStringData[key] == value))
                    {
                        readBackAfterSet = true;
                    }
                }

                // 2. Set the exact value, if different from our buffer or thereis no buffer
                if (readBackAfterSet == false)
                {
                    // The buffer is updated before the registry write, so if the write throws, the
                    // buffer holds a value the registry lacks.
                    this.m_rStringData[key] = value; // dont read from buffer nessscerily

                    AppEnvironment.RegistryManager.WriteRegistryKeyValueRegSZ(this.m_rRegistryRoot, this.m_PathR, key, value);
                } // end need to set remote
            } // end lock 
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    /// <summary>
    /// Part 4, of 4. Checks whether the key is found in our key/value pairs
    /// </summary>
    /// <returns></returns>
    public WelbeTix HasValue(string key)
    {
        WelbeTix retCode = WelbeTix.eERROR_UNEXPECTED;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                if (m_bBuffered == true)
                {
                    if (this.m_rStringData.ContainsKey(key) == true)
                    {
                        retCode = WelbeTix.eRESULT_SUCCESS;
                    }
                }
                else
                {
                    string getData = "";
                    retCode = AppEnvironment.RegistryManager.ReadStringValue(this.m_rRegistryRoot, this.m_PathR, key, ref getData);
                }
            } // end lock 
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    public WelbeTix ContainsValueData(string value)
    {
        WelbeTix retCode = WelbeTix.eERROR_UNEXPECTED;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                // Value lookup only works from the buffer. Unbuffered instances always report not
                // found.
                if (m_bBuffered == true && this.m_rStringData.ContainsValue(value))
                {
                    retCode = WelbeTix.eRESULT_SUCCESS;
                }
            } // end lock 
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    public WelbeTix GetRegistryValue(string key, out string value)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        value = null;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                if (m_bBuffered == true)
                {
                    if (this.m_rStringData.ContainsKey(key) == true)
                    {
                        value = this.m_rStringData[key];
                    }
                    else
                        retCode = WelbeTix.eERROR_UNEXPECTED;
                }
                else
                {
                    retCode = AppEnvironment.RegistryManager.ReadStringValue(this.m_rRegistryRoot, this.m_PathR, key, ref value);
                    this.m_rStringData[key] = value; // pull info back into the buffer
                }
            } // end lock 
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    /// <summary>
    /// Part 4A, of 4. Gets the guid value stored under "guidStr", 
    /// creating and storing a new one when none is present.
    /// </summary>
    /// <returns></returns>
    public WelbeTix GetOrCreateGuid(out string retVal)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        retVal = null;

        try
        {
            bool bFound = false;
            string key = "guidStr";
            int iLen;
            System.Guid g_Test;

            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                // 1a. Prepare for reads by pull throug if hardware
                if (m_bBuffered == false)
                {
                    AppEnvironment.RegistryManager.ReadStringValue(this.m_rRegistryRoot, this.m_PathR, key, ref retVal);
                    this.m_rStringData[key] = retVal; // pull info back for set later
                }

                //1b. post results in buffer
                if ((this.m_rStringData.ContainsKey(key) == true) && !string.IsNullOrEmpty(this.m_rStringData[key]))
                {
                    // check something
                    iLen = m_rStringData[key].Length;
                    // A 36-character value is passed to the GUID check, but its result is ignored.
                    // Any non-empty value is returned as found.
                    if (iLen == 36)
                    {
                        Guid.TryParse(this.m_rStringData[key], out g_Test);
                    } // end simple guid length check

                    retVal = m_rStringData[key]; // copy, with lock
                    bFound = true;
                }

            } // end lock 

            // 2. Generate a new one
            if (bFound == false)
            {
                // The new GUID is uppercase in 8-4-4-4-12 form with hyphens, 36 characters long.
                retVal = System.Guid.NewGuid().ToString().ToUpper();

                // This runs outside the lock, so two callers can each create and store a different
                // GUID.
                this.SetRegistryValue(key, retVal);
            }
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    /// <summary>
    /// See GetOrCreateGuid,
    /// </summary>
    public WelbeTix SetGuid(string strGuid)
    {
        return this.SetRegistryValue("guidStr", strGuid);
    }

    /// <summary>
    /// Part 4B, of 4.  Succeeds only when the key exists and holds the given value
    /// </summary>
    /// <returns></returns>
    public WelbeTix ValidateRegistryValue(string key, string value)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                if (this.m_bBuffered == false)
                {
                    string readFromRegistry = "";
                    if (AppEnvironment.RegistryManager.ReadStringValue(this.m_rRegistryRoot, this.m_PathR, key, ref readFromRegistry) == WelbeTix.eRESULT_SUCCESS)
                    {
                        this.m_rStringData[key] = readFromRegistry; // sign into buffer for check
                    }
                }

                if (this.m_rStringData.ContainsKey(key) == true)
                {
                    if (this.m_rStringData[key] != value)
                    {

                        retCode = WelbeTix.eERROR_UNEXPECTED; // they dont match
                    }
                }
                else
                    retCode = WelbeTix.eERROR_UNEXPECTED;
            } // end lock 
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    public int Count()
    {
        // Known fault to not lock in this structure
        return this.m_rStringData.Count;
    }

    /// <summary>
    /// Part 3A, of 4.  Removes all keys from the registry
    /// </summary>
    /// <returns></returns>
    public WelbeTix ClearRegistryValues()
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                // 1. enumerate list and build keys to delete in separate structure
                List<string> keysToDelete = new List<string>();
                // Keys are copied to a list first because the dictionary can't be changed while it
                // is being enumerated. Only buffered keys are deleted from the registry.
                foreach (string strKeyI in this.m_rStringData.Keys)
                {
                    keysToDelete.Add(strKeyI);
                }

                // 2. use list to delete them, specifically each key
                foreach (string strKeyII in keysToDelete)
                {
                    if (this.m_rStringData.ContainsKey(strKeyII) == true)
                    {
                        this.m_rStringData.Remove(strKeyII);
                    }

                    AppEnvironment.RegistryManager.DeleteRegistryValue(this.m_rRegistryRoot, this.m_PathR, strKeyII);

                } // end foreach


            } // end LOCK
        } // end try

        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }
    public WelbeTix RemoveRegistryValue(string key)
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                // No exceptino for remove
                if (this.m_rStringData.ContainsKey(key) == true)
                {
                    this.m_rStringData.Remove(key);
                }

                // The registry delete runs even when the key is not buffered.
                AppEnvironment.RegistryManager.DeleteRegistryValue(this.m_rRegistryRoot, this.m_PathR, key);

            } // end LOCK


        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    /// <summary>
    /// D urrp. public for forcebf flushes and stuff, also heavily used like foo
    /// </summary>
    public WelbeTix Load()
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                // The buffer is refreshed by reference from every string value under the path.
                retCode = AppEnvironment.RegistryManager.LoadValuesFromKey(ref this.m_rStringData,
                                            this.m_rRegistryRoot, this.m_PathR);
            }
        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }

    public WelbeTix Save()
    {
        WelbeTix retCode = WelbeTix.eRESULT_SUCCESS;
        try
        {
            using (LockScope LT = LockScope.Acquire(this.m_rLockObject))
            {
                retCode = AppEnvironment.RegistryManager.SaveValuesToKey(this.m_rStringData,
                                            this.m_rRegistryRoot, this.m_PathR);
            }

        }
        catch (Exception e)
        {
            retCode = WelbeTix.eERROR_UNEXPECTED;
            FileLogger.LogException(e);
        }

        return retCode;
    }
} // end RegistryHashStore
