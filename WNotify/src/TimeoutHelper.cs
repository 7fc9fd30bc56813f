using System;
using Microsoft.Win32;

/// <summary>
/// Puts back the Group Policy script wait that StartupHelper lifted for a scripted run.
/// </summary>
public static class TimeoutHelper
{
    public static void RestoreScriptWait()
    {
        try
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(StartupHelper.PolicyKey))
            {
                if (StartupHelper.savedScriptWait == null)
                    key.DeleteValue(StartupHelper.ScriptWaitValue, false);
                else
                    key.SetValue(StartupHelper.ScriptWaitValue, StartupHelper.savedScriptWait, RegistryValueKind.DWord);
            }
        }
        catch (Exception ex)
        {
            EventLogger.WriteEventLogEntry("Script timeout not restored: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
        }
    }
}
