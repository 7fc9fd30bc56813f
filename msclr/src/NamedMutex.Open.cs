using System;
using System.Runtime.InteropServices;
using System.Threading;

public partial class NamedMutex
{
    /// <summary>
    /// Opens the named mutex, creating it when no process has, and keeps its handle under the name
    /// for the wait in CreateWinMutex and for ReleaseMutex.
    /// </summary>
    private static WelbeTix LockMutex(string lockName)
    {
        mutexes[lockName] = GCHandle.ToIntPtr(GCHandle.Alloc(new Mutex(false, lockName)));
        return WelbeTix.WD_SUCCESS;
    }
}
