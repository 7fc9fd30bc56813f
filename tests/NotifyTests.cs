using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WDRemoting;
using WNotify;
using Xunit;

/// <summary>
/// WNotify as the README starts it (its Main, from bin/), in an application domain of its own,
/// against the service; a driver thread in that domain acts on its forms and pushes to it as the
/// service does, and reports what it saw.
/// </summary>
[Collection("Service")]
public class NotifyTests : IClassFixture<ServiceProcess>
{
    private static readonly string Bin = ServiceProcess.BinFolder();

    public NotifyTests(ServiceProcess service)
    {
        Thread.Sleep(2000);
        service.EndStartedNotifiers();
    }

    [Fact]
    public void TrayComesUpFollowsTheServiceAndASecondCopyEnds()
    {
        string report = Run(new string[0], TrayDriver);
        Assert.Contains("tip: Windisk\n", report);
        Assert.Contains("tip: Windisk Removing files\n", report);
        Assert.Contains("tip: Windisk Stopping the cleaning\n", report);
        Assert.Contains("balloon: This software is unlicensed", report);
        Assert.Contains("second copy ended\n", report);
    }

    private static void TrayDriver()
    {
        MainForm main = (MainForm)WaitFor("MainForm", Up);
        Report("tip: " + Field<NotifyIcon>(main, "notifyIcon1").Text);
        Push(Status(ClientStatus.Cleaning, "Removing files"));
        WaitFor("MainForm", s => Field<NotifyIcon>(s, "notifyIcon1").Text.EndsWith("files"));
        Report("tip: " + Field<NotifyIcon>(main, "notifyIcon1").Text);
        // The stop that follows a cleaning update shows too.
        Push(Status(ClientStatus.Stopping, "Stopping the cleaning"));
        WaitFor("MainForm", s => Field<NotifyIcon>(s, "notifyIcon1").Text.EndsWith("cleaning"));
        Report("tip: " + Field<NotifyIcon>(main, "notifyIcon1").Text);
        CCommand order = new CCommand(CCommand.CommandType.Command_StartCleaning_Manual);
        ServiceProcess.Send(ref order);
        WaitFor("MainForm", s => Field<NotifyIcon>(s, "notifyIcon1").BalloonTipText != "");
        Report("balloon: " + Field<NotifyIcon>(main, "notifyIcon1").BalloonTipText);
        AppDomain second = AppDomain.CreateDomain("WNotify2", null, AppDomain.CurrentDomain.SetupInformation);
        second.ExecuteAssembly(Path.Combine(Bin, "WNotify.exe"), new string[0]);
        AppDomain.Unload(second);
        Report("second copy ended");
    }

    [Fact]
    public void PushesTakeAMutexRefreshTheShellClearTheClipboardAndShowErrors()
    {
        string report = Run(new string[0], PushDriver);
        Assert.Contains("mutex held: True\n", report);
        Assert.Contains("mutex held: False\n", report);
        Assert.Contains("SHChangeNotify(wEventId=0x1000, uFlags=0x0, dwItem1=/tmp)", report);
        Assert.Contains("clipboard: secret\nclipboard: \n", report);
        Assert.Contains("error display: ", report);
        Assert.Contains("_ImportCommandNotify null optionsMiniSet", report);
    }

    private static void PushDriver()
    {
        MainForm main = (MainForm)WaitFor("MainForm", Up);
        CCommandNotify take = Status(ClientStatus.Ready, null, CCommandNotify.CommandType.WAIT_FOR_MUTEX);
        take.mutexName = "WNotifyTestMutex";
        Push(take);
        Report("mutex held: " + MutexHeld(take.mutexName));
        take.commandType = CCommandNotify.CommandType.RELEASE_MUTEX;
        Push(take);
        Report("mutex held: " + MutexHeld(take.mutexName));

        CCommandNotify refresh = Status(ClientStatus.Ready, null);
        refresh.commandType = CCommandNotify.CommandType.SH_CHANGE_NOTIFY;
        refresh.SHChangeNotify_Path = "/tmp";
        Report(ServiceProcess.NativeStandardError(() => Push(refresh)));

        main.Invoke((MethodInvoker)delegate { Clipboard.SetText("secret"); Report("clipboard: " + Clipboard.GetText()); });
        CCommandNotify clean = Status(ClientStatus.Ready, null);
        clean.cx.StatusInfo.clipBoardCleanDueForAccountName = EventLogger.GetCurrentAccountName();
        Push(clean);
        Thread.Sleep(1000);
        main.Invoke((MethodInvoker)delegate { Report("clipboard: " + Clipboard.GetText()); });

        CCommandNotify broken = Status(ClientStatus.Ready, null);
        broken.optionsMiniSet = null;
        Push(broken);
        Form error = WaitFor("frmErrorDisplay", s => s.Visible);
        error.Invoke((MethodInvoker)delegate { Report("error display: " + Field<TextBox>(error, "txtError").Text); error.Close(); });
    }

    [Fact]
    public void LogoffIsHeldWhileTheServiceCleansAndReleasedWhenItEnds()
    {
        string report = Run(new string[0], LogoffDriver);
        Assert.Contains("still open: True\n", report);
        Assert.Contains("ShutdownBlockReasonCreate(hWnd=", report);
        Assert.Contains("pwszReason=Automated Cleaning is in progress", report);
        Assert.Contains("ShutdownBlockReasonDestroy(hWnd=", report);
        Assert.Contains("closed after cleaning\n", report);
    }

    private static void LogoffDriver()
    {
        MainForm main = (MainForm)WaitFor("MainForm", Up);
        // As the shutdown dialog does: the service is told to clean all users at the next logoff.
        CCommand order = new CCommand(CCommand.CommandType.CleanStart_ChangeCleaningAndShutdownType);
        order.cleanStartOrder = new CCleanCoreOrder();
        order.cleanStartOrder.cleaningType = CleaningType.CleanerAllUsersClean;
        order.cleanStartOrder.shutdownSetting = ShutdownSetting.No_ReopenWindisk;
        ServiceProcess.Send(ref order);
        // Mono delivers no WM_QUERYENDSESSION: the message a logoff sends (ENDSESSION_LOGOFF) is
        // handed to the form's window procedure, and the session end closes the form.
        Message logoff = Message.Create(main.Handle, 17, IntPtr.Zero, new IntPtr(unchecked((int)0x80000000)));
        Report(ServiceProcess.NativeStandardError(() =>
        {
            main.Invoke((MethodInvoker)delegate
            {
                typeof(Form).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { logoff });
                main.Close();
            });
            Report("still open: " + !main.IsDisposed);
            Push(Status(ClientStatus.Ready, null, CCommandNotify.CommandType.ExecuteShutdown));
            for (int n = 0; n < 50 && !main.IsDisposed; n++) Thread.Sleep(200);
        }));
        Report(main.IsDisposed ? "closed after cleaning" : "still open after cleaning");
    }

    // ---- the driver's tools, all run in the notifier's domain (NotifyMenuTests and NotifyScriptTests use them too)

    /// <summary>Starts WNotify's Main in a new domain with the driver on its own thread there.</summary>
    internal static string Run(string[] args, CrossAppDomainDelegate driver)
    {
        // Not shadow-copied: WDBase.dll keeps its .config, the dllmap of the Win32 stand-ins.
        AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
        setup.ShadowCopyFiles = "false";
        AppDomain domain = AppDomain.CreateDomain("WNotify", null, setup);
        domain.SetData("driver", driver);
        domain.SetData("report", "");
        domain.DoCallBack(StartDriver);
        // On a thread of its own, as a process's main thread (the notifier names it).
        Thread main = new Thread(() => domain.ExecuteAssembly(Path.Combine(Bin, "WNotify.exe"), args));
        main.Start();
        for (int n = 0; n < 600 && domain.GetData("done") == null; n++)
            Thread.Sleep(200);
        if (main.IsAlive)
            domain.DoCallBack(EndNotifier);
        // Mono's message loop may outlive a form whose close was once cancelled.
        bool returned = main.Join(60000);
        string report = (string)domain.GetData("report");
        if (returned)
            AppDomain.Unload(domain);
        return report;
    }

    private static void StartDriver()
    {
        // WNotify.exe is loaded from bin/ by the start; the driver's references resolve to it.
        AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("WNotify,") ? Assembly.LoadFrom(Path.Combine(Bin, "WNotify.exe")) : null;
        CrossAppDomainDelegate driver = (CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("driver");
        if (driver == null)
        {
            AppDomain.CurrentDomain.SetData("done", true);
            return;
        }
        Thread thread = new Thread(() =>
        {
            try { driver(); AppDomain.CurrentDomain.SetData("done", true); }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Report("driver failed: " + ex);
                foreach (Form f in OpenForms())
                    f.BeginInvoke((MethodInvoker)f.Close);
                AppDomain.CurrentDomain.SetData("done", true);
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }

    internal static void Report(string line)
    {
        lock (typeof(NotifyTests))
            AppDomain.CurrentDomain.SetData("report", (string)AppDomain.CurrentDomain.GetData("report") + line + "\n");
    }

    /// <summary>The service answered: the tip is no longer the one shown while it starts.</summary>
    internal static bool Up(Form main)
    {
        string tip = Field<NotifyIcon>(main, "notifyIcon1").Text;
        return tip != null && tip.StartsWith("Windisk") && tip != "Windisk starting";
    }

    internal static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    /// <summary>The open form of that type, once the condition holds on its thread (60 s).</summary>
    internal static Form WaitFor(string typeName, Func<Form, bool> condition, int seconds = 60)
    {
        for (int n = 0; n < seconds * 5; n++)
        {
            // The notifier's own forms are hidden at times, and Mono lists only shown ones.
            Form found = typeName == "MainForm" ? NotifyCore.mainForm : typeName == "ProgressForm" ? NotifyCore.progressForm : typeName == "BackgroundForm" ? (Form)NotifyCore.backgroundForm : null;
            foreach (Form f in OpenForms())
            {
                if (f.GetType().Name == typeName)
                    found = f;
            }
            bool ok = false;
            if (found != null && found.IsHandleCreated)
                found.Invoke((MethodInvoker)delegate { ok = condition(found); });
            if (ok)
                return found;
            Thread.Sleep(200);
        }
        throw new TimeoutException(typeName + (NotifyCore.mainForm != null ? " (tip: " + Field<NotifyIcon>(NotifyCore.mainForm, "notifyIcon1").Text + ")" : ""));
    }

    private static Form[] OpenForms()
    {
        Form[] forms = new Form[Application.OpenForms.Count];
        ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
        return forms;
    }

    internal static void Click(Control owner, object item)
    {
        owner.Invoke((MethodInvoker)delegate
        {
            if (item is ToolStripItem) ((ToolStripItem)item).PerformClick();
            else ((Button)item).PerformClick();
        });
    }

    /// <summary>A status push as the service sends one, from the last one the notifier got.</summary>
    internal static CCommandNotify Status(ClientStatus status, string message, CCommandNotify.CommandType type = CCommandNotify.CommandType.GetNotifyStatus)
    {
        CCommandNotify n = new CCommandNotify(type);
        n.optionsMiniSet = new COptionsMiniSet();
        n.cx = new CClientExport();
        if (NotifyCore.pendingNotify != null)
            EventLogger.DeepCopy(NotifyCore.pendingNotify, out n);
        n.commandType = type;
        n.cx.StatusInfo.clientStatus = status;
        n.cx.StatusInfo.statusMsg = message;
        return n;
    }

    internal static void Push(CCommandNotify n)
    {
        CommandRemoting remoting = new CommandRemoting();
        ((IRemotingSession)remoting).PrepareChannel();
        remoting.Push(UserAppEndpoint.PortName, n);
        Thread.Sleep(300);
    }

    private static bool MutexHeld(string name)
    {
        bool held = false;
        Thread other = new Thread(() =>
        {
            using (Mutex m = new Mutex(false, name))
            {
                try { held = !m.WaitOne(0); }
                catch (AbandonedMutexException) { }
                if (!held) m.ReleaseMutex();
            }
        });
        other.Start();
        other.Join();
        return held;
    }

    /// <summary>Ends the notifier as the service does when a cleaning ends the session.</summary>
    private static void EndNotifier()
    {
        // The notifier may be gone before its answer has come back.
        try
        {
            CommandRemoting remoting = new CommandRemoting();
            ((IRemotingSession)remoting).PrepareChannel();
            remoting.Push(UserAppEndpoint.PortName, Status(ClientStatus.Ready, null, CCommandNotify.CommandType.ExecuteShutdown));
        }
        catch (Exception)
        {
        }
    }
}
