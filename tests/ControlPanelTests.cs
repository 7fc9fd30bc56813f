using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EVVELOR;
using Xunit;

/// <summary>
/// WControlPanel run as its Main runs it, in its own application domain, against the service
/// started from its program; a driver thread works the window as a user would and writes down what
/// it saw. The service is unlicensed, and the tests run as root, an administrator.
/// </summary>
public static class PanelDriver
{
    /// <summary>Runs the driver; when it sets "stop", the service is stopped from here.</summary>
    public static string Run(CrossAppDomainDelegate driver, ServiceProcess serviceOrNull = null)
    {
        AppDomain domain = AppDomain.CreateDomain("WControlPanel", null, AppDomain.CurrentDomain.SetupInformation);
        Thread stopper = new Thread(() =>
        {
            try
            {
                // Not before the program has started in the domain.
                Thread.Sleep(10000);
                while (domain.GetData("stop") == null) Thread.Sleep(200);
                serviceOrNull.Stop();
            }
            catch (AppDomainUnloadedException) { }
        });
        stopper.IsBackground = true;
        if (serviceOrNull != null) stopper.Start();
        domain.DoCallBack(driver);
        string seen = (string)domain.GetData("seen");
        AppDomain.Unload(domain);
        return seen;
    }

    /// <summary>In the panel's domain: starts the driver, then the program.</summary>
    public static void Start(ThreadStart drive)
    {
        AppDomain.CurrentDomain.SetData("seen", "");
        Thread driver = new Thread(() =>
        {
            try { drive(); }
            catch (Exception e) { Note("driver: " + e); }
            // Closed shown or hidden, from the program's own message loop.
            Form panel = null;
            foreach (Form f in Application.OpenForms) if (f is ControlPanelForm) panel = f;
            while (panel != null && !panel.IsDisposed)
            {
                try { panel.Invoke((MethodInvoker)delegate { if (InMainLoop()) panel.Close(); }); }
                catch (ObjectDisposedException) { }
                Thread.Sleep(500);
            }
        });
        driver.IsBackground = true;
        // The library is loaded here, before the driver, as the program alone loads it: were the
        // driver and Main to load it at once, Mono would shadow-copy it twice and read its .config
        // (the dllmap of the native stand-ins) while the second copy replaces it, leaving the
        // domain without the map (DllNotFoundException kernel32 in ConfigLoader.GetVersionEx).
        GC.KeepAlive(typeof(ClientStatus).Assembly);
        driver.Start();
        try { WControlPanel.Main(new string[0]); }
        catch (Exception e) { Note("main: " + e); }
    }

    /// <summary>
    /// True on the panel's thread when called from the program's own message loop. Under Mono, a
    /// panel closed from a nested loop (a message box's, or the DoEvents the form calls while it
    /// takes a status) has its quit message taken by that loop, and Application.Run waits for good.
    /// </summary>
    private static bool InMainLoop()
    {
        int loops = 0;
        foreach (StackFrame frame in new StackTrace().GetFrames())
        {
            if (frame.GetMethod().Name == "RunLoop" || frame.GetMethod().Name == "DoEvents") loops++;
        }
        return loops == 1;
    }

    public static void Note(string text)
    {
        AppDomain.CurrentDomain.SetData("seen", AppDomain.CurrentDomain.GetData("seen") + text + "\n");
    }

    public static Form Find(string type, int seconds)
    {
        for (int n = 0; n < seconds * 5; n++)
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f.GetType().Name == type && f.Visible) return f;
            }
            Thread.Sleep(200);
        }
        return null;
    }

    /// <summary>Notes the text of the next form of that type and closes it.</summary>
    public static void Dismiss(string type, int seconds)
    {
        Form f = Find(type, seconds);
        if (f == null) { Note("no " + type); return; }
        f.Invoke((MethodInvoker)delegate
        {
            string text = f.Text;
            foreach (Control c in f.Controls) text += " | " + c.Text;
            Note(text);
            f.DialogResult = DialogResult.Cancel;
            f.Close();
        });
    }

    /// <summary>The panel, once it has taken the service's status, after the registration offer.</summary>
    public static Form Panel()
    {
        Dismiss("frmGetText", 30);
        Form panel = Find("ControlPanelForm", 30);
        // The service takes the first commands once it has started, and says so: Ready.
        Until(() => Read(panel, "tslStatus", "Text") == ClientStatus.Ready.ToString() && Read(panel, "tsbClean", "Enabled") == "True", 60);
        return panel;
    }

    public static ToolStripItem Item(Form panel, string name)
    {
        return (ToolStripItem)typeof(ControlPanelForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
    }

    public static string Read(Form panel, string name, string property)
    {
        return (string)panel.Invoke((Func<string>)(() => Convert.ToString(typeof(ToolStripItem).GetProperty(property).GetValue(Item(panel, name), null))));
    }

    public static void Click(Form panel, string name)
    {
        Post(panel, Item(panel, name).PerformClick);
    }

    private static IAsyncResult s_posted;

    /// <summary>Runs a handler on the panel's thread, as a click does, once the last one has returned.</summary>
    public static void Post(Form panel, MethodInvoker handler)
    {
        Settle();
        s_posted = panel.BeginInvoke(handler);
    }

    /// <summary>
    /// Waits for the last posted handler to return: what is sent to the panel while a handler's
    /// message box is leaving its modal loop runs inside that loop.
    /// </summary>
    public static void Settle()
    {
        if (s_posted != null) s_posted.AsyncWaitHandle.WaitOne(30000);
    }

    public static bool Until(Func<bool> done, int seconds)
    {
        for (int n = 0; n < seconds * 5 && !done(); n++) Thread.Sleep(200);
        return done();
    }

    /// <summary>Pushes a status to the panel through its port, as the service's pushes come.</summary>
    public static void Push(ClientStatus status, ConnectionStatus connection)
    {
        CCommandCPL state = ServiceContext.Unavailable(ServiceContext.State);
        state.cx.StatusInfo.clientStatus = status;
        state.cx.StatusInfo.connectionStatus = connection;
        new WDRemoting.CommandRemoting().PrepareChannel();
        new WDRemoting.CommandRemoting().Push(WDRemoting.UserAppEndpoint.PortName, state);
    }
}

[Collection("Service")]
public class ControlPanelStatusTests
{
    [Fact]
    public void OpensRegistersShowsPushedStatusRaisesOnSecondStartAndSeesTheServiceStop()
    {
        using (ServiceProcess service = new ServiceProcess())
        {
            string seen = PanelDriver.Run(DriveStatus, service);
            Assert.Contains("KeyCode request", seen);
            // The label shows the status by its enum name, one of Ready's spellings.
            Assert.Contains("status " + ClientStatus.Ready.ToString().ToLower(), seen);
            Assert.Contains("registered True", seen);
            Assert.Contains("pushed Cleaning stop True", seen);
            Assert.Contains("after Stop " + ClientStatus.Ready.ToString().ToLower(), seen);
            Assert.Contains("raised Normal", seen);
            Assert.Contains("stopped Local service not available", seen);
        }
    }

    private static void DriveStatus()
    {
        PanelDriver.Start(() =>
        {
            Form panel = PanelDriver.Panel();
            PanelDriver.Note("status " + PanelDriver.Read(panel, "tslStatus", "Text").ToLower());
            CCommand port = new CCommand(CCommand.CommandType.Command_GetControlPanelPort);
            port.issuer = WDApps.ControlPanel;
            port.sessionID = EventLogger.GetCurrentSessionId();
            ServiceProcess.Send(ref port);
            PanelDriver.Note("registered " + (port.activeControlPanelIPCPort == WDRemoting.UserAppEndpoint.PortName));

            // Read at once: the form takes a push in order, before the service's next one.
            PanelDriver.Push(ClientStatus.Cleaning, ConnectionStatus.Local);
            PanelDriver.Note("pushed " + PanelDriver.Read(panel, "tslStatus", "Text") + " stop " + PanelDriver.Read(panel, "tsbStop", "Enabled"));
            PanelDriver.Click(panel, "tsbStop");
            PanelDriver.Until(() => PanelDriver.Read(panel, "tslStatus", "Text") == ClientStatus.Ready.ToString(), 15);
            PanelDriver.Note("after Stop " + PanelDriver.Read(panel, "tslStatus", "Text").ToLower());

            panel.Invoke((MethodInvoker)(() => panel.WindowState = FormWindowState.Minimized));
            ServiceProcess.Run("WControlPanel.exe", "", null);
            PanelDriver.Until(() => (FormWindowState)panel.Invoke((Func<FormWindowState>)(() => panel.WindowState)) == FormWindowState.Normal, 10);
            PanelDriver.Note("raised " + panel.Invoke((Func<FormWindowState>)(() => panel.WindowState)));

            AppDomain.CurrentDomain.SetData("stop", true);
            PanelDriver.Until(() => PanelDriver.Read(panel, "tsddbServerStatus", "ToolTipText").StartsWith("Local service"), 30);
            PanelDriver.Note("stopped " + PanelDriver.Read(panel, "tsddbServerStatus", "ToolTipText"));
        });
    }
}

[Collection("Service")]
public class ControlPanelCommandTests : IClassFixture<ServiceProcess>
{
    [Fact]
    public void CleanCommandsReachTheServiceWhichRefusesThemUnlicensed()
    {
        string seen = PanelDriver.Run(DriveCleaning);
        Assert.Equal(5, seen.Split(new string[] { "Your Software License is not yet activated" }, StringSplitOptions.None).Length - 1);
    }

    private static void DriveCleaning()
    {
        PanelDriver.Start(() =>
        {
            Form panel = PanelDriver.Panel();
            foreach (string item in new string[] { "cleanThisUserToolStripMenuItem", "cleanThisUserAndSystemToolStripMenuItem", "cleanAllUsersToolStripMenuItem", "cleanAllUsersAndSystemToolStripMenuItem", "cleanSystemToolStripMenuItem" })
            {
                PanelDriver.Click(panel, item);
                PanelDriver.Dismiss("frmWDMsgBox", 30);
            }
        });
    }

    [Fact]
    public void AboutHelpShutdownDialogAndAdministratorItems()
    {
        string seen = PanelDriver.Run(DriveHelp);
        Assert.Contains("About Jalmerix | Jalmerix Client\r\nVersion " + CVersionData.GetMinimumServerVersion().ToFormattedString(), seen);
        Assert.Contains("Failed to open Help File in PDF format", seen);
        Assert.Contains(@"\Documentation\WindiskDocumentation.pdf", seen);
        Assert.Contains("Failed to launch shutdown dialog", seen);
        Assert.Contains("admin items True True, Admin button False", seen);
        Assert.Contains("Admin closed True True", seen);
    }

    private static void DriveHelp()
    {
        PanelDriver.Start(() =>
        {
            Form panel = PanelDriver.Panel();
            PanelDriver.Click(panel, "tsmiAbout");
            PanelDriver.Dismiss("frmAbout", 10);

            PanelDriver.Click(panel, "tmsiHelp");
            PanelDriver.Dismiss("frmWDMsgBox", 30);

            // In this domain the program's folder is the test host's, where WCleanStart.exe is not.
            PanelDriver.Click(panel, "jalmerixShutdownToolStripMenuItem");
            PanelDriver.Dismiss("frmWDMsgBox", 30);
            PanelDriver.Note("admin items " + PanelDriver.Read(panel, "tsmiActivation", "Enabled") + " " + PanelDriver.Read(panel, "tsmiBackupRestore", "Enabled") + ", Admin button " + PanelDriver.Read(panel, "tsbAdmin", "Enabled"));
            // The Admin button is only enabled for others; its handler closes the panel.
            PanelDriver.Settle();
            panel.Invoke((MethodInvoker)(() => typeof(ControlPanelForm).GetMethod("tsbAdmin_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, EventArgs.Empty })));
            PanelDriver.Until(() => panel.IsDisposed, 10);
            PanelDriver.Note("Admin closed " + panel.IsDisposed + " " + ClientService.Instance.ShuttingDown);
        });
    }
}
