using System;
using Microsoft.Win32;

/// <summary>
/// A scripted run (acs at shutdown, acu at logoff) may clean for longer than Windows waits for a
/// Group Policy script (MaxGPOScriptWait, 10 minutes unless set): at start the wait is lifted
/// (0: no limit) and the value found is kept for TimeoutHelper to put back.
/// </summary>
public static class StartupHelper
{
    internal const string PolicyKey = "SOFTWARE\\Policies\\Microsoft\\Windows\\System";
    internal const string ScriptWaitValue = "MaxGPOScriptWait";

    /// <summary>The wait in force before the run, null when none was set.</summary>
    internal static object savedScriptWait;

    public static void LiftScriptWait()
    {
        if (NotifyCore.autoCleanMode == AutoCleanMode.NONE)
            return;

        try
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PolicyKey))
            {
                savedScriptWait = key.GetValue(ScriptWaitValue);
                key.SetValue(ScriptWaitValue, 0, RegistryValueKind.DWord);
            }
        }
        catch (Exception ex)
        {
            EventLogger.WriteEventLogEntry("Script timeout not lifted: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
        }
    }
}
