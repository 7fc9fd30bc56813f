/*
 * Limits an application to one running instance through a named mutex. Initialize must run first:
 * it builds the name, optionally in the Global namespace so the check spans all sessions, and
 * creates or opens the mutex with an access list. TryAcquire then tests for ownership without
 * waiting, and Release gives ownership back.
 */
using System;
using System.Threading;

using System.Security.AccessControl;
using System.Security.Principal;

public class SingleInstanceGuard
{
    Mutex mutex;

    public void Initialize(string appName, bool global)
    {
        EventLogger.GetCurrentSessionId();
        string prefix = "";
        // The Global\\ prefix puts the mutex in the namespace shared by all sessions; without it
        // the name is local to the current session.
        if (global)
            prefix = "Global\\";

        string mutexName = prefix + "Jalmerix_" + appName + "_APP_CONTROL_MUTEX_24006836478769477";
        
        bool createdNew;
        MutexSecurity mutexSec = new MutexSecurity();
        SecurityIdentifier worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        // Everyone can wait on, modify and take ownership of the mutex, so processes running under
        // other accounts can open the same name. Administrators and LocalSystem get full control.
        MutexAccessRule worldRule = new MutexAccessRule(worldSid, MutexRights.ReadPermissions |
                                                                MutexRights.Modify |
                                                                MutexRights.Synchronize |
                                                                MutexRights.TakeOwnership,
                                                    AccessControlType.Allow);
        mutexSec.AddAccessRule(worldRule);
        SecurityIdentifier adminsSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
        MutexAccessRule adminsRule = new MutexAccessRule(adminsSid, MutexRights.FullControl, AccessControlType.Allow);
        mutexSec.AddAccessRule(adminsRule);
        SecurityIdentifier systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        MutexAccessRule systemRule = new MutexAccessRule(systemSid, MutexRights.FullControl, AccessControlType.Allow);
        mutexSec.AddAccessRule(systemRule);

        // initiallyOwned is false, so creating the mutex does not take it. createdNew is not read
        // afterwards; ownership is decided only in TryAcquire.
        mutex = new Mutex(false, mutexName, out createdNew, mutexSec);

    }

    public bool TryAcquire()
    {
        bool acquired = true;
        // A zero timeout returns at once. False means another holder owns the mutex, and in that
        // case the handle is closed and the field set to null.
        if (mutex.WaitOne(0, false) == false)
        {
            try
            {
                mutex.Close();
                mutex = null;
            }
            catch (Exception ex)
            {
                FileLogger.LogFormatted(WDLogLevel.Diagnostic, "Failed to get Mutex WaitOne - " + ex.Message, new object[0]);
            }
            acquired = false;
        }
        return acquired;
    }

    public void Release()
    {
        try
        {
            mutex.ReleaseMutex();
        }
        catch (Exception ex)
        {
            EventLogger.WriteEventLogEntry("Failed to release mutex: " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
        }
        // KeepAlive keeps the mutex object reachable up to this point.
        GC.KeepAlive(mutex);
    }

}
