/*
 * Keeps a process-wide static map from lock names to native mutex handles. AcquireMutex first
 * calls LockMutex and, only if that succeeds, looks up the handle by name and waits on it without
 * a time limit. ReleaseMutex releases the handle and drops the name from the map. A name with no
 * entry in the map makes both the wait and the release end in WD_FAILURE, with the exception
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

using System.Security.AccessControl;

public partial class NamedMutex
{
    private const uint INFINITE = 0xFFFFFFFF;
    private const uint WAIT_TIMEOUT = 258;
    private const uint WAIT_FAILED = 0xFFFFFFFF;

    /// <summary>
    /// Names are matched exactly by the default string comparer, and an entry must exist before
    /// CreateWinMutex or ReleaseMutex can find a handle.
    /// </summary>
    private static Dictionary<string, IntPtr> mutexes = new Dictionary<string, IntPtr>();

    public static WelbeTix AcquireMutex(string lockName)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception e = null;

        try
        {
            // The wait only happens after LockMutex succeeds, and its result is returned here.
            result = LockMutex(lockName);

            if (result == WelbeTix.WD_SUCCESS)
                result = CreateWinMutex(lockName);
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_FAILURE; FileLogger.LogException(e); }

        return result;
    }

    public static unsafe WelbeTix ReleaseMutex(string lockName)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception e = null;

        try
        {
            void* winMutex = GetMutexHandle(lockName);

            if (Module1.ReleaseMutex(winMutex) == 0)
            {
                object[] o = new object[0];

                FileLogger.LogFormatted(WDLogLevel.INFO, "Unlock Mutex failed: " + lockName, o);
            }

            // The entry is removed even when the native release fails, so a repeated ReleaseMutex
            // for the same name gets WD_FAILURE from the lookup.
            mutexes.Remove(lockName);
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_FAILURE; FileLogger.LogException(e); }

        return result;
    }

    private static unsafe WelbeTix CreateWinMutex(string lockName)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception e = null;

        try
        {
            void* winMutex = GetMutexHandle(lockName);

            // Any wait code other than WAIT_TIMEOUT or WAIT_FAILED, including an abandoned mutex,
            // leaves the result at WD_SUCCESS.
            uint waitResult = Module1.WaitForSingleObject(winMutex, INFINITE);

            switch (waitResult)
            {
                case WAIT_TIMEOUT:
                    {
                        object[] o = new object[0];

                        FileLogger.LogFormatted(WDLogLevel.INFO, "Timeout on Mutex WAIT_TIMEOUT", o);
                        result = WelbeTix.WD_MUTEX_FAILURE;
                    }
                    break;
                case WAIT_FAILED:
                    {
                        object[] o = new object[0];

                        FileLogger.LogFormatted(WDLogLevel.INFO, "WAIT_FAILED on Mutex", o);
                        result = WelbeTix.WD_MUTEX_FAILURE;
                    }
                    break;
            }
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_FAILURE; FileLogger.LogException(e); }

        return result;
    }

    private static unsafe void* GetMutexHandle(string lockName)
    {
        if (!mutexes.ContainsKey(lockName))
            throw new WDException("No handle for mutex name: " + lockName);

        return ((void*)mutexes[lockName]);
    }
}
