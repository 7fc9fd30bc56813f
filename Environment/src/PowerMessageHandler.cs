/*
 * Turns Windows session-end and power-broadcast window messages into callbacks. A caller passes
 * each Message to ProcessWindowMessage, which logs it and either raises SessionEnding with a
 * ShutdownSetting or runs the suspend or resume delegate chains. The four synchronized methods
 * build those chains, and the dispatcher reads the fields without taking that lock.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class PowerMessageHandler
{
	// Fields
	private MethodInvoker suspendHandlers;
	/// <summary>
	/// Both chains are null until the first Add call and become null again when their last handler
	/// is removed; the dispatcher checks for null before invoking.
	/// </summary>
	private MethodInvoker resumeHandlers;
	private const int WmQueryEndSession = ((int) 17);
	private const int WmEndSession = ((int) 22);
	private const int WmPowerBroadcast = ((int) 536);
	/// <summary>
	/// Single-bit masks tested against the WM_QUERYENDSESSION lParam: bit 31 for logoff, bit 0 for
	/// close-app and bit 30 for critical.
	/// </summary>
	private ulong logoffFlag = 2147483648ul;
	private ulong closeAppFlag = 1ul;
	private ulong criticalFlag = 1073741824ul;

    /// <summary>
    /// Synchronized locks on this instance so that concurrent Combine and Remove calls do not lose
    /// handlers.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddSuspendHandler(MethodInvoker handler)
    {
        // Combine with a null handler leaves the chain unchanged. Adding the same handler twice
        // makes it run twice per event.
        this.suspendHandlers = ((MethodInvoker) Delegate.Combine(this.suspendHandlers, handler));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveSuspendHandler(MethodInvoker handler)
    {
        // Remove drops only the last matching entry, and removing a handler that is not in the
        // chain leaves it unchanged.
        this.suspendHandlers = ((MethodInvoker) Delegate.Remove(this.suspendHandlers, handler));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddResumeHandler(MethodInvoker handler)
    {
        this.resumeHandlers = ((MethodInvoker) Delegate.Combine(this.resumeHandlers, handler));
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveResumeHandler(MethodInvoker handler)
    {
        this.resumeHandlers = ((MethodInvoker) Delegate.Remove(this.resumeHandlers, handler));
    }

    /// <summary>
    /// Dispatches WM_ENDSESSION (22), WM_QUERYENDSESSION (17) and WM_POWERBROADCAST (536), matched
    /// as literals rather than through the constants.
    /// </summary>
    public void ProcessWindowMessage(Message message)
    {
        // Message is a struct passed by value, and Result is never set here, so this method does
        // not change the reply sent back to Windows. WM_ENDSESSION is only logged.
        if (message.Msg == 22)
        {
            FileLogger.LogFormatted(WDLogLevel.Debug, "WM_ENDSESSION", new object[0]);
        }
        if (message.Msg == 17)
        {
            FileLogger.LogFormatted(WDLogLevel.Debug, "WM_QUERYENDSESSION", new object[0]);
            // LParam holds the end-session flag bits. Zero means a full shutdown.
            ulong endSessionFlags = (ulong) (long) message.LParam;
            // The tests run in a fixed order, so only the first matching flag is reported:
            // 0xC0000000 (logoff and critical bits) yields LogOff. Critical is reported only when
            // neither of the other two bits is set. Sign extension of LParam only sets bits above
            // 31, which none of the masks test.
            if (endSessionFlags == 0ul)
            {
                // With no subscriber the message is only logged. For a full shutdown nothing
                // beyond the WM_QUERYENDSESSION line is written.
                if (this.SessionEnding != null)
                {
                    this.SessionEnding(ShutdownSetting.Shutdown);
                }
            }
            else if ((endSessionFlags & this.logoffFlag) == this.logoffFlag)
            {
                FileLogger.LogFormatted(WDLogLevel.Debug, "COSEventsFromWM Shutdown detected: " + ShutdownSetting.LogOff.ToString(), new object[0]);
                if (this.SessionEnding != null)
                {
                    this.SessionEnding(ShutdownSetting.LogOff);
                }
            }
            else if ((endSessionFlags & this.closeAppFlag) == this.closeAppFlag)
            {
                FileLogger.LogFormatted(WDLogLevel.Debug, "COSEventsFromWM Shutdown detected: " + ShutdownSetting.CloseApp.ToString(), new object[0]);
                if (this.SessionEnding != null)
                {
                    this.SessionEnding(ShutdownSetting.CloseApp);
                }
            }
            else if ((endSessionFlags & this.criticalFlag) == this.criticalFlag)
            {
                FileLogger.LogFormatted(WDLogLevel.Debug, "COSEventsFromWM Shutdown detected: " + ShutdownSetting.Critical.ToString(), new object[0]);
                if (this.SessionEnding != null)
                {
                    this.SessionEnding(ShutdownSetting.Critical);
                }
            }
        }
        // Msg holds one value, so at most one of the three independent checks matches per call.
        if (message.Msg == 536)
        {
            // 0 and 7 are swallowed silently. 4 runs the suspend handlers and 18 the resume
            // handlers.
            switch (message.WParam.ToInt32())
            {
                // 7 is a resume notice too, but only 18 runs the resume handlers.
                case 0:
                    break;
                case 7:
                    break;
                case 4:
                    FileLogger.LogFormatted(WDLogLevel.Debug, "Received system Suspend notice", new object[0]);
                    // Handlers are invoked on the message thread, and an exception in one stops
                    // the rest of the chain.
                    if (this.suspendHandlers != null)
                    {
                        // Handlers run in the order they were added.
                        this.suspendHandlers();
                    }
                    break;
                case 18:
                    FileLogger.LogFormatted(WDLogLevel.Debug, "Received system Resume notice", new object[0]);
                    if (this.resumeHandlers != null)
                    {
                        this.resumeHandlers();
                    }
                    break;
                default:
                    try
                    {
                        // Casting an int to an enum never throws, so unlisted values are logged as
                        // a bare number, for example "WM_POWERBROADCAST with wparam: 99".
                        PowerBroadcastEvent powerEvent = (PowerBroadcastEvent) message.WParam.ToInt32();
                        FileLogger.LogFormatted(WDLogLevel.Debug, "WM_POWERBROADCAST with wparam: " + powerEvent + ", ignored", new object[0]);
                    }
                    catch (Exception)
                    {
                        FileLogger.LogFormatted(WDLogLevel.Debug, "WM_POWERBROADCAST with unknown wparam: 0x" + message.WParam.ToInt32().ToString("X") + ", ignored", new object[0]);
                    }
                    break;
            }
        }
    }

	// Nested Types
	[Serializable]
	private enum PowerBroadcastEvent :
		int
	{
		/// <summary>
		/// These names are used only to label the log line in the default branch, so 9 logs as
		/// PBT_APMBATTERYLOW. Values 0, 4, 7 and 18 are handled before that branch.
		/// </summary>
		PBT_APMQUERYSUSPEND = ((int) 0),
		PBT_APMQUERYSUSPENDFAILED = ((int) 2),
		PBT_APMSUSPEND = ((int) 4),
		PBT_APMRESUMECRITICAL = ((int) 6),
		PBT_APMRESUMEAUTOMATIC = ((int) 18),
		PBT_APMRESUMESUSPEND = ((int) 7),
		PBT_APMBATTERYLOW = ((int) 9),
		PBT_APMPOWERSTATUSCHANGE = ((int) 10),
		PBT_APMOEMEVENT = ((int) 11),
		PBT_POWERSETTINGCHANGE = ((int) 32787),
	}
}
