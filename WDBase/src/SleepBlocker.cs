/*
 * Tells Windows that the system, and optionally the display, is in use so it does not idle into
 * sleep or turn the screen off.
 */
using System;
using System.Runtime.InteropServices;

public class SleepBlocker
{
    [Serializable]
    [Flags]
    private enum EXECUTION_STATE : uint
    {
        ES_SYSTEM_REQUIRED = 1u,
        ES_DISPLAY_REQUIRED = 2u,
        ES_CONTINUOUS = 2147483648u
    }

    [DllImport("Kernel32.DLL", CharSet = CharSet.Auto, SetLastError = true)]
    static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE flags);

    public static void KeepDisplayOn()
    {
        // Without ES_CONTINUOUS the call only resets the idle timers once, so callers have to
        // repeat it to keep blocking sleep.
        SleepBlocker.SetThreadExecutionState(SleepBlocker.EXECUTION_STATE.ES_SYSTEM_REQUIRED | SleepBlocker.EXECUTION_STATE.ES_DISPLAY_REQUIRED);
    }

    public static void KeepSystemOn()
    {
        SleepBlocker.SetThreadExecutionState(SleepBlocker.EXECUTION_STATE.ES_SYSTEM_REQUIRED);
    }
}
