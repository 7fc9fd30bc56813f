/*
 * Adds or removes two batch files, l.bat and s.bat in the install folder, as Logoff and Shutdown
 * scripts through GroupPolicyScripts. Both paths are fixed once in the static constructor.
 * Registration and removal each handle the two scripts in order and finish with BumpGptVersion.
 * Failures are only logged, never thrown to the caller.
 */
using System;
using System.Diagnostics;

public class ScriptRegistration
{
    public static string logoffScriptPath;
    public static string shutdownScriptPath;
    static ScriptRegistration()
    {
        string text = EventLogger.GetInstallFolder();
        logoffScriptPath = EventLogger.CombinePath(text, "l.bat");
        shutdownScriptPath = EventLogger.CombinePath(text, "s.bat");
    }
    
    public static void RegisterScripts()
    {
        try
        {
            GroupPolicyScripts scripts = new GroupPolicyScripts();
            GroupPolicyScripts.ScriptEntry logoffScript = new GroupPolicyScripts.ScriptEntry("Logoff", logoffScriptPath, null, -1);
            GroupPolicyScripts.ScriptEntry shutdownScript = new GroupPolicyScripts.ScriptEntry("Shutdown", shutdownScriptPath, null, -1);

            // The second script is not attempted if the first cannot be added, and BumpGptVersion
            // runs only after both succeed.
            if (!scripts.AddScript(logoffScript, true, true))
            {
                throw new Exception("Failed to add script: " + logoffScript.ToString());
            }
            if (!scripts.AddScript(shutdownScript, true, true))
            {
                throw new Exception("Failed to add script: " + shutdownScript.ToString());
            }
            scripts.BumpGptVersion(true, true);
        }
        catch (Exception ex)
        {
            IniFileHelper.LogExceptions(new object[] { ex });
        }
    }

    public static void UnregisterScripts()
    {
        try
        {
            GroupPolicyScripts scripts = new GroupPolicyScripts();
            GroupPolicyScripts.ScriptEntry logoffScript = new GroupPolicyScripts.ScriptEntry("Logoff", logoffScriptPath, null);
            GroupPolicyScripts.ScriptEntry shutdownScript = new GroupPolicyScripts.ScriptEntry("Shutdown", shutdownScriptPath, null);
            // A script that is not present is skipped rather than treated as an error, so a second
            // call finds nothing to remove and still completes.
            if (scripts.HasScript(logoffScript, true) && !scripts.RemoveScript(logoffScript, true))
            {
                throw new Exception("Failed to remove script: " + logoffScript.ToString());
            }
            if (scripts.HasScript(shutdownScript, true) && !scripts.RemoveScript(shutdownScript, true))
            {
                throw new Exception("Failed to remove script: " + shutdownScript.ToString());
            }
            scripts.BumpGptVersion(true, true);
        }
        catch (Exception exception)
        {
            // Failures here go to the event log as Information, unlike RegisterScripts, which logs
            // through IniFileHelper.
            EventLogger.WriteEventLogEntry("Scripts were not removable. This is normal on Home/Basic OS versions without the Group Policy feature: " + exception.Message, EventLogEntryType.Information);
        }
    }
}
