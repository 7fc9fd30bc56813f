/*
 * Holds a Monitor lock on a WDLockObject for the lifetime of a using block, waiting a bounded time
 * to acquire it. Acquire marks a critical region, then enters the lock or throws a WDException on
 * timeout. Dispose exits the lock once and then leaves the critical region. Wait and Pulse act on
 * the same lock while it is held.
 */
using System;
using System.Threading;

public class LockScope : IDisposable
{
    private WDLockObject lockObject;
    private bool released;

    /// <summary>
    /// Acquire a lock (e.g. for a critical section)
    /// </summary>
    /// <param name="lockObject"></param>
    /// <returns></returns>
    public static LockScope Acquire(WDLockObject lockObject)
    {
        // The default timeout is 300 seconds, five minutes.
        int def = 300;
        return LockScope.Acquire(lockObject, TimeSpan.FromSeconds((double)def));
    }

    public static LockScope Acquire(WDLockObject lockObject, int timeoutSeconds)
    {
        return LockScope.Acquire(lockObject, TimeSpan.FromSeconds((double)timeoutSeconds));
    }

    private static LockScope Acquire(WDLockObject lockObject, TimeSpan timeout)
    {
        Thread.BeginCriticalRegion();
        LockScope scope = new LockScope(lockObject);
        scope.TryEnterWithin(timeout);
        return scope;
    }

    /// <summary>
    /// Initialize
    /// </summary>
    /// <param name="lockObject"></param>
    private LockScope(WDLockObject lockObject)
    {
        this.lockObject = lockObject;
        this.released = false;
    }

    public void TryEnterWithin(TimeSpan timeout)
    {
        if (!Monitor.TryEnter(this.lockObject, timeout))
        {
            throw new WDException("Lock Timeout: " + this.lockObject.ToString());
        }
    }

    public void Wait()
    {
        // Monitor requires the calling thread to hold the lock for Wait and Pulse. Wait releases
        // the lock until pulsed and takes it back before returning.
        Monitor.Wait(this.lockObject);
    }

    public void Pulse()
    {
        Monitor.Pulse(this.lockObject);
    }

    public void Dispose()
    {
        // released is set before Exit, so this loop body runs at most once per scope even if
        // Dispose is called again.
        while (!this.released)
        {
            this.released = true;
            Monitor.Exit(this.lockObject);
        }
        Thread.EndCriticalRegion();
    }
}
