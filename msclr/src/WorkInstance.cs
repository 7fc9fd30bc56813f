/*
 * Base class for cancellable background work. Start gives an instance its own stop object and
 * subscribes its WaitForStop to a static event. NotifyDeleted raises that event, so each running
 * instance is told to stop, and the caller blocks until each one has called Cleanup or timed out.
 * RequestStop only sets the flag. Cleanup must follow Start, because clearing isRunning there is
 * what releases a waiting WaitForStop.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

public abstract class WorkInstance {
    /// <summary>
    /// Shared by all instances and set by WaitForStop; Cleanup does not clear it.
    /// </summary>
    public static CStop EmergencyStop;
    protected CStop stop;
    protected bool isRunning;
    protected string instanceName;
    private static DeletedHandler deletedHandlers;

    public WelbeTix Start(string str) {
        Exception exception = null;
        WelbeTix ret = WelbeTix.rcr_OK;
        try {
            this.instanceName = str;
            this.stop = new CStop("Work instance: " + str);
            this.stop.Flag = false;
            this.isRunning = true;
            _Deleted += new DeletedHandler(this.WaitForStop);
        }
        catch (Exception ex) {
            exception = ex;
            ret = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
            // Failures are logged and rethrown, so a returned value is always rcr_OK.
            throw exception;
        }
        return ret;
    }

    public WelbeTix Cleanup() {
        WelbeTix retVal = WelbeTix.rcr_OK;
        Exception exception = null;
        try {
            // Removing a newly built delegate works because delegates compare equal by target and
            // method.
            _Deleted -= new DeletedHandler(this.WaitForStop);
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        finally {
            // Placed in finally so isRunning is cleared even if unsubscribing fails.
            this.isRunning = false;
            this.stop.Flag = false;
        }
        return retVal;
    }

    public WelbeTix RequestStop() {
        WelbeTix retVal = WelbeTix.rcr_OK;
        if (this.isRunning) {
            this.stop.Flag = true;
            FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, "Stop flag set on instance: " + this.instanceName, new object[0]);
        }
        return retVal;
    }

    /// <summary>
    /// Runs for each subscribed instance in turn when NotifyDeleted fires. It polls every 100 ms
    /// and gives up after 1001 sleeps, about 100 seconds, returning rcr_ExceptionEncountered. At
    /// least one sleep happens even when the instance has already stopped.
    /// </summary>
    public WelbeTix WaitForStop() {
        WelbeTix retVal = WelbeTix.rcr_OK;
        Exception exception = null;
        try {
            FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, "Blocking on instance: {0}", new object[] { this.instanceName });
            if (this.isRunning) {
                this.stop.Flag = true;
                EmergencyStop.Flag = true;
            }
            int maxWait = 0x3e8;
            int ct = 0;
            do {
                Thread.Sleep(100);
                ct++;
                if (ct > maxWait) {
                    throw new WDException("Exceeded maximum loop time waiting for instance to stop: " + this.instanceName);
                }
            }
            while (this.isRunning);
            FileLogger.LogFormatted(WDLogLevel.ll_UnusualCondition, "Unblocked on stopped instance: {0}", new object[] { this.instanceName });
        }
        catch (Exception exception2) {
            exception = exception2;
            retVal = WelbeTix.rcr_ExceptionEncountered;
            FileLogger.LogException(exception);
        }
        return retVal;
    }

    static WorkInstance() {
        EmergencyStop = new CStop("Emergency Stop");
        EmergencyStop.Flag = false;
    }

    public static WelbeTix NotifyDeleted() {
        WelbeTix retVal = WelbeTix.rcr_OK;
        // With several subscribers, each is called in order and the last one's result is returned.
        retVal = RaiseDeleted();
        return retVal;
    }

    /// <summary>
    /// Static accessors marked Synchronized lock on the type, not on an instance.
    /// </summary>
    private static event DeletedHandler _Deleted {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add {
            deletedHandlers = (DeletedHandler) Delegate.Combine(deletedHandlers, value);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove {
            deletedHandlers = (DeletedHandler) Delegate.Remove(deletedHandlers, value);
        }
    }

    protected static WelbeTix RaiseDeleted() {
        DeletedHandler handler = null;
        handler = deletedHandlers;
        if (handler != null) {
            return handler();
        }
        // Returns default(WelbeTix) when nothing is subscribed.
        return default(WelbeTix);
    }
}
