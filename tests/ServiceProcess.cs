using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WDRemoting;

/// <summary>
/// The service started from its program in console mode, as the README starts it, and a way to
/// send it a command over remoting the way the user programs do.
/// </summary>
public class ServiceProcess : IDisposable
{
    public readonly Process Process;

    /// <summary>The folder the programs are built into.</summary>
    public static string BinFolder()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(ServiceProcess).Assembly.CodeBase).LocalPath);
        while (!File.Exists(Path.Combine(dir, "bin", "WClientSvc.exe")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        return Path.Combine(dir, "bin");
    }

    public ServiceProcess()
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "WClientSvc.exe");
        info.WorkingDirectory = BinFolder();
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        Process = Process.Start(info);
        CCommand command = new CCommand(CCommand.CommandType.Command_TestDebugging);
        DateTime end = DateTime.Now.AddSeconds(60);
        while (Send(ref command) != WelbeTix.OK && DateTime.Now < end)
        {
            Thread.Sleep(500);
            command = new CCommand(CCommand.CommandType.Command_TestDebugging);
        }
    }

    /// <summary>Sends a command and waits for its answer.</summary>
    public static WelbeTix Send(ref CCommand command)
    {
        ManualResetEvent done = new ManualResetEvent(false);
        EventArgs_CommandCX answer = null;
        CWDCMDCNVCX_WithUI sender = new CWDCMDCNVCX_WithUI(1);
        sender.Initialize(command, null);
        sender.Attach_CXEnd_EventHandler(delegate(EventArgs_CommandCX e) { answer = e; done.Set(); return WelbeTix.OK; });
        sender.Start_CommandCXWithUI();
        done.WaitOne(TimeSpan.FromSeconds(60));
        command = answer.command;
        return answer.command_wd_retval;
    }

    /// <summary>Tells the service to stop, as Enter does in its console; the text it wrote.</summary>
    public string Stop()
    {
        Process.StandardInput.WriteLine();
        string output = Process.StandardOutput.ReadToEnd();
        Process.WaitForExit(60000);
        return output;
    }

    public void Dispose()
    {
        if (!Process.HasExited)
        {
            Stop();
        }
    }
}
