using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using WNotify;
using Xunit;

/// <summary>
/// The notifier's tray menu, with NotifyTests' tools, in a test host of its own (the notifiers
/// NotifyTests leaves behind would hold its instance mutex in the same process).
/// </summary>
[Collection("Service")]
public class NotifyMenuTests : IClassFixture<ServiceProcess>
{
    public NotifyMenuTests(ServiceProcess service)
    {
        Thread.Sleep(2000);
        service.EndStartedNotifiers();
    }

    [Fact]
    public void MenuStartsThePanelAndTheShutdownDialogAndShowsTheProgressWhoseStopIsSent()
    {
        // Mono's Application.StartupPath is the folder of the process's first argument: for the
        // menu to start the programs beside it, the notifier is named as started from bin/.
        string[] args = Environment.GetCommandLineArgs();
        mono_runtime_set_main_args(1, new[] { Path.Combine(ServiceProcess.BinFolder(), "WNotify.exe") });
        string report;
        try { report = NotifyTests.Run(new string[0], MenuDriver); }
        finally { mono_runtime_set_main_args(args.Length, args); }
        Assert.Contains("running: WControlPanel.exe\n", report);
        Assert.Contains("running: WCleanStart.exe\n", report);
        Assert.Contains("progress shown, Stop enabled: True\n", report);
        Assert.Contains("after Stop: hidden, tip Windisk\n", report);
    }

    private static void MenuDriver()
    {
        MainForm main = (MainForm)NotifyTests.WaitFor("MainForm", NotifyTests.Up);
        foreach (string item in new[] { "miControlPanel", "miShutdownWindowsAndClean" })
        {
            NotifyTests.Click(main, NotifyTests.Field<ToolStripMenuItem>(main, item));
            NotifyTests.Report("running: " + StartedProgram());
        }

        // While the service cleans (as it pushes it), Show Progress shows the progress window.
        NotifyTests.Push(NotifyTests.Status(ClientStatus.Cleaning, "Removing files"));
        NotifyTests.WaitFor("MainForm", s => NotifyTests.Field<ToolStripMenuItem>(s, "miShowProgress").Enabled);
        NotifyTests.Click(main, NotifyTests.Field<ToolStripMenuItem>(main, "miShowProgress"));
        Form progress = NotifyTests.WaitFor("ProgressForm", s => s.Visible);
        Button stop = NotifyTests.Field<Button>(progress, "btnStop");
        NotifyTests.Report("progress shown, Stop enabled: " + stop.Enabled);
        // The service takes the stop and pushes its status (not cleaning), which hides the window.
        NotifyTests.Click(progress, stop);
        NotifyTests.WaitFor("ProgressForm", s => !s.Visible);
        NotifyTests.Report("after Stop: hidden, tip " + NotifyTests.Field<NotifyIcon>(main, "notifyIcon1").Text);
    }

    [DllImport("__Internal")] private static extern int mono_runtime_set_main_args(int argc, string[] argv);

    /// <summary>The program of bin/ the notifier has just started, once it has run 5 s; it is ended then.</summary>
    private static string StartedProgram()
    {
        for (int n = 0; n < 100; n++)
        {
            foreach (Process p in Process.GetProcesses())
            {
                string cmdline;
                try { cmdline = File.ReadAllText("/proc/" + p.Id + "/cmdline"); }
                catch (IOException) { continue; }
                if (ServiceProcess.ParentId(p.Id) != Process.GetCurrentProcess().Id || !cmdline.Contains(".exe") || cmdline.Contains("WClientSvc.exe") || cmdline.Contains("VendorServices.exe"))
                    continue;
                Thread.Sleep(5000);
                string name = Path.GetFileName(cmdline.TrimEnd('\0').Split('\0')[1]);
                bool running = !p.HasExited;
                if (running) p.Kill();
                p.WaitForExit(10000);
                return running ? name : name + " ended";
            }
            Thread.Sleep(200);
        }
        return "nothing";
    }
}
