using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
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
        // The service answers from the moment its channels are up; it starts the notifier about
        // two seconds later, after the management-server discovery, and Stop ends that notifier.
        Thread.Sleep(4000);
    }

    /// <summary>Sends a command and waits for its answer; with an export, to the client's TCP server it names.</summary>
    public static WelbeTix Send(ref CCommand command, CClientExport cx = null)
    {
        ManualResetEvent done = new ManualResetEvent(false);
        EventArgs_CommandCX answer = null;
        CWDCMDCNVCX_WithUI sender = new CWDCMDCNVCX_WithUI(1);
        sender.Initialize(command, cx);
        sender.Attach_CXEnd_EventHandler(delegate(EventArgs_CommandCX e) { answer = e; done.Set(); return WelbeTix.OK; });
        sender.Start_CommandCXWithUI();
        done.WaitOne(TimeSpan.FromSeconds(60));
        command = answer.command;
        return answer.command_wd_retval;
    }

    /// <summary>
    /// In console mode the service starts the notifier (WNotify.exe) as a logon would; it shares
    /// the service's output and waits for the service to come back, so the service's programs are
    /// ended first.
    /// </summary>
    public void EndStartedNotifiers()
    {
        foreach (Process p in Process.GetProcesses())
        {
            if (ParentId(p.Id) == Process.Id)
            {
                p.Kill();
                p.WaitForExit(10000);
            }
        }
    }

    /// <summary>The parent of a process, 0 once it has gone.</summary>
    public static int ParentId(int pid)
    {
        try
        {
            string stat = File.ReadAllText("/proc/" + pid + "/stat");
            return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
        }
        catch (IOException)
        {
            return 0;
        }
    }

    /// <summary>Tells the service to stop, as Enter does in its console; the text it wrote.</summary>
    public string Stop()
    {
        EndStartedNotifiers();
        Process.StandardInput.WriteLine();
        string output = Process.StandardOutput.ReadToEnd();
        Process.WaitForExit(60000);
        return output;
    }

    /// <summary>Runs a program of bin/ as the README starts it, optionally as another user.</summary>
    public static string Run(string exe, string arguments, string userOrNull)
    {
        ProcessStartInfo info = userOrNull == null ? new ProcessStartInfo("mono", exe + " " + arguments) : new ProcessStartInfo("runuser", "-u " + userOrNull + " -- mono " + exe + " " + arguments);
        info.WorkingDirectory = BinFolder();
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        // A terminal without a desktop: a failure shows no message box to wait on.
        info.EnvironmentVariables.Remove("DISPLAY");
        using (Process process = Process.Start(info))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    [DllImport("libc")] private static extern int dup(int fd);
    [DllImport("libc")] private static extern int dup2(int fd, int fd2);

    /// <summary>What the native stand-ins write to the process's standard error during an action.</summary>
    public static string NativeStandardError(Action action)
    {
        string file = Path.GetTempFileName();
        int saved = dup(2);
        using (FileStream fs = new FileStream(file, FileMode.Create))
        {
            dup2(fs.SafeFileHandle.DangerousGetHandle().ToInt32(), 2);
            try { action(); } finally { dup2(saved, 2); }
        }
        string text = File.ReadAllText(file);
        File.Delete(file);
        return text;
    }

    public void Dispose()
    {
        if (!Process.HasExited)
        {
            Stop();
        }
    }
}
