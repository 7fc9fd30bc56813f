/*
 * Runs a set of callbacks on a System.Threading.Timer, once or periodically, with ticks serialized
 * under timerLock. Start and Stop reprogram the timer and set the isSet flag that IsRunning
 * reports. OnTimerTick invokes the multicast tickHandlers delegate while holding the lock.
 * Handlers are added or removed under a lock on the instance.
 */
using System.Runtime.CompilerServices;
using System.Threading;

public class TickTimer
{
    /// <summary>
    /// Handlers called on every tick
    /// </summary>
    private ResultCallback tickHandlers;

    /// <summary>
    /// The .NET Timer we encapsulate
    /// </summary>
    private Timer timer;

    /// <summary>
    /// Flag - does the timer repeat?
    /// </summary>
    private bool repeat;

    /// <summary>
    /// Status - Timer set and valid?
    /// </summary>
    private bool isSet;

    /// <summary>
    /// The lock
    /// </summary>
    private WDLockObject timerLock;

    /// <summary>
    /// Set while a tick is being processed
    /// </summary>
    private bool isTicking;

    public bool IsRunning()
    {
        return this.isSet;
    }

    public TickTimer()
    {
        this.timerLock = new WDLockObject();
        this.isTicking = false;
        // Created with no due time, so it does not fire until Start is called.
        this.timer = new Timer(new TimerCallback(this.OnTimerTick));
    }

    public void Start(int interval, bool repeat)
    {
        this.isSet = true;
        this.repeat = repeat;
        // A period of -1 makes the timer fire once; e.g. Start(5000, true) fires after 5 s and
        // every 5 s after that.
        this.timer.Change(interval, (!repeat) ? -1 : interval);
    }

    public void Stop()
    {
        // -1 for both due time and period disables the timer; a tick already running still
        // completes.
        this.timer.Change(-1, -1);
        this.isSet = false;
    }

    /// <summary>
    /// The timer element
    /// </summary>
    /// <param name="state"></param>
    private void OnTimerTick(object state)
    {
        using (LockScope.Acquire(this.timerLock))
        {
            if (this.isTicking)
            {
                FileLogger.LogFormatted(WDLogLevel.Diagnostic, "TimerProc skipped ticks, task was busy from last tick. Consider reducing timer interval", new object[0]);
            }
            else
            {
                try
                {
                    this.isTicking = true;
                    if (this.tickHandlers != null)
                    {
                        // Handlers run in the order added. If one throws, the rest are skipped,
                        // and the finally below still clears isTicking.
                        this.tickHandlers();
                    }
                    else
                    {
                        FileLogger.LogFormatted(WDLogLevel.Diagnostic, "CTimer fired with a null event", new object[0]);
                    }
                    // For a one-shot timer, IsRunning stays true until its single tick has
                    // finished.
                    if (!this.repeat)
                    {
                        this.isSet = false;
                    }
                }
                finally
                {
                    this.isTicking = false;
                }
            }
        }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddTickHandler(ResultCallback handler)
    {
        // Synchronized locks on this instance, which is separate from timerLock.
        this.tickHandlers += handler;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveTickHandler(ResultCallback handler)
    {
        this.tickHandlers -= handler;
    }
}
