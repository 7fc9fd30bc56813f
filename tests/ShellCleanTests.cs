using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using WShellClean;
using Xunit;

/// <summary>
/// WShellClean's form in its own application domain, as the program runs it. An unlicensed service
/// refuses the options request the form sends when it is shown, so the tests start behind that
/// check: they hand the form the options a reply carries and go on as its Shown handler does.
/// </summary>
[Collection("Service")]
public class ShellCleanTests : IClassFixture<ServiceProcess>
{
    const string Dir = "/tmp/wshellclean-test";

    [Fact]
    public void ListedFilesAndFoldersAreOverwrittenAndDeletedAndTheLogReachesTheService()
    {
        string[] paths = Prepare("a.txt", "folder/sub/c.txt");
        string seen = Run(Path.Combine(Dir, "request.txt"), CleanListed);
        Assert.Contains("File|" + paths[0], seen);
        Assert.Contains("Folder|" + Path.Combine(Dir, "folder"), seen);
        Assert.False(File.Exists(paths[0]));
        Assert.False(Directory.Exists(Path.Combine(Dir, "folder")));
        Assert.False(File.Exists(Path.Combine(Dir, "request.txt")));
        string log = ServiceLog();
        Assert.Contains("Cleaning file " + paths[0], log);
        Assert.Contains("[PASS 2]", log);
    }

    /// <summary>
    /// A file in an immutable folder may not be deleted, a missing one is unknown; a file in an
    /// append-only folder cannot be moved away, as a locked file on Windows, until that goes.
    /// </summary>
    [Fact]
    public void DeniedAndMissingPathsKeepTheirStateAndALockedFileIsRetried()
    {
        string[] paths = Prepare("ok.txt", "denied/x.txt", "held/locked.txt");
        File.AppendAllText(Path.Combine(Dir, "request.txt"), Path.Combine(Dir, "missing.txt") + "\n");
        Chattr("+i", Path.Combine(Dir, "denied"));
        Chattr("+a", Path.Combine(Dir, "held"));
        string seen;
        try
        {
            seen = Run(Path.Combine(Dir, "request.txt"), CleanWithRetry);
        }
        finally
        {
            Chattr("-i", Path.Combine(Dir, "denied"));
            Chattr("-a", Path.Combine(Dir, "held"));
        }
        Assert.Contains("Unknown|" + Path.Combine(Dir, "missing.txt"), seen);
        Assert.Contains("File Access Denied|" + paths[1], seen);
        Assert.Contains("File Locked|" + paths[2], seen);
        Assert.Contains("Certain files are locked", seen);
        Assert.False(File.Exists(paths[0]));
        Assert.True(File.Exists(paths[1]));
        Assert.False(File.Exists(paths[2]));
    }

    [Fact]
    public void RecycleBinIsEmptiedWhenConfirmedAndKeptWhenDeclined()
    {
        string bin = "/$recycle.bin/" + AccountLookup.GetUserSid(WindowsIdentity.GetCurrent());
        Directory.CreateDirectory(bin);
        File.WriteAllText(bin + "/kept.txt", "x");
        Assert.Contains("Clean every available Recycle Bin?", Run("/recyclebin", DeclineRecycleBin));
        Assert.True(File.Exists(bin + "/kept.txt"));
        Run("/recyclebin", CleanRecycleBin);
        Assert.Empty(Directory.GetFileSystemEntries(bin));
    }

    [Fact]
    public void WrongArgumentCountListsThemAndDeletesNothing()
    {
        string[] paths = Prepare("a.txt", "b.txt");
        string seen = Run(paths[0] + "|" + paths[1], AnswerWarning);
        Assert.Contains("Invalid parameters passed for cleaning.", seen);
        Assert.Contains("2. " + paths[1], seen);
        Assert.True(File.Exists(paths[0]) && File.Exists(paths[1]));
    }

    private static void CleanListed()
    {
        Form form = WaitForForm("frmShellClean", 30);
        Behind(form, "LoadRequestedList");
        Seen(Rows(form));
        Click(form, "btnClean");
    }

    private static void CleanWithRetry()
    {
        Form form = WaitForForm("frmShellClean", 30);
        Behind(form, "LoadRequestedList");
        Seen(Rows(form));
        Click(form, "btnClean");
        Answer("Ignore");
        Answer(null);
        Seen(Rows(form));
        Chattr("-a", Path.Combine(Dir, "held"));
        Answer("Yes");
        Thread.Sleep(500);
        Click(form, "btnClean");
        Answer("Ignore");
    }

    private static void DeclineRecycleBin()
    {
        Answer("No");
    }

    private static void CleanRecycleBin()
    {
        Answer("Yes");
        Behind(WaitForForm("frmShellClean", 30), "StartRecycleBinCleaning");
    }

    private static void AnswerWarning()
    {
        Answer("OK");
    }

    /// <summary>Makes the listed files under a fresh Dir and a request file listing them.</summary>
    private static string[] Prepare(params string[] names)
    {
        if (Directory.Exists(Dir))
        {
            Directory.Delete(Dir, true);
        }
        string[] paths = names.Select(n => Path.Combine(Dir, n)).ToArray();
        foreach (string p in paths)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            File.WriteAllText(p, "secret");
        }
        File.WriteAllText(Path.Combine(Dir, "request.txt"), string.Join("\r\n", paths.Select(p => p.Contains("/sub/") ? Path.Combine(Dir, "folder") : p)) + "\r\n");
        return paths;
    }

    private static void Chattr(string flag, string path)
    {
        Process.Start("chattr", flag + " " + path).WaitForExit();
    }

    private static string ServiceLog()
    {
        DirectoryInfo logs = new DirectoryInfo("/usr/share/Windisk/Logs/Client");
        return File.ReadAllText(logs.GetFiles("*.log").OrderBy(f => f.LastWriteTime).Last().FullName);
    }

    /// <summary>
    /// Runs Program.Main with the arguments (split at '|') in a new application domain while
    /// the driver works the windows; returns what the driver saw.
    /// </summary>
    private static string Run(string arguments, Action driver)
    {
        AppDomain domain = AppDomain.CreateDomain("WShellClean", null, AppDomain.CurrentDomain.SetupInformation);
        domain.SetData("args", arguments.Split('|'));
        domain.SetData("driver", driver.Method.Name);
        domain.DoCallBack(RunProgram);
        string seen = (string)domain.GetData("seen");
        AppDomain.Unload(domain);
        return seen;
    }

    private static void RunProgram()
    {
        AppDomain.CurrentDomain.SetData("seen", "");
        Action driver = (Action)Delegate.CreateDelegate(typeof(Action), typeof(ShellCleanTests).GetMethod((string)AppDomain.CurrentDomain.GetData("driver"), BindingFlags.NonPublic | BindingFlags.Static));
        Thread thread = new Thread(() => driver());
        thread.IsBackground = true;
        thread.Start();
        string[] args = (string[])AppDomain.CurrentDomain.GetData("args");
        if (args.Length != 1)
        {
            typeof(ShellCleanForm).Assembly.EntryPoint.Invoke(null, new object[] { args });
            return;
        }
        // As Program.Main, but the form's own request for options is taken out: Behind goes on
        // from the reply.
        Application.EnableVisualStyles();
        ShellCleanForm form = new ShellCleanForm(args[0]);
        form.Shown -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form, typeof(ShellCleanForm).GetMethod("frmShellClean_Shown", BindingFlags.NonPublic | BindingFlags.Instance));
        Application.Run(form);
    }

    /// <summary>What the form does with a licensed service's reply: its options, then the step.</summary>
    private static void Behind(Form form, string step)
    {
        COptionsMiniSet options = new COptionsMiniSet();
        options.SECURE_FILE_DELETE = true;
        options.SECURE_MODE = 1;
        options.SECURE_REPETITIONS = 2;
        form.Invoke((MethodInvoker)delegate
        {
            typeof(ShellCleanForm).GetField("optionsMiniSet", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, options);
            typeof(ShellCleanForm).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        });
    }

    private static void Click(Form form, string button)
    {
        form.BeginInvoke((MethodInvoker)delegate { ((Button)form.Controls.Find(button, true)[0]).PerformClick(); });
    }

    private static string Rows(Form form)
    {
        string rows = "";
        form.Invoke((MethodInvoker)delegate
        {
            foreach (DataGridViewRow r in ((DataGridView)form.Controls.Find("dgvFFList", true)[0]).Rows)
            {
                rows += r.Cells[1].Value + "|" + r.Cells[2].Value + "\n";
            }
        });
        return rows;
    }

    /// <summary>The next message box: its text is seen, and the button with the given text (if any) is pressed.</summary>
    private static void Answer(string buttonOrNull)
    {
        Form box = WaitForForm("frmWDMsgBox", 30);
        box.Invoke((MethodInvoker)delegate
        {
            Seen(box.Controls.Find("lblMessage", true)[0].Text);
            foreach (Control c in box.Controls)
            {
                if (c is Button && c.Text == buttonOrNull)
                {
                    ((Button)c).PerformClick();
                }
            }
        });
        if (buttonOrNull != null)
        {
            WaitGone(box);
        }
    }

    private static void Seen(string text)
    {
        AppDomain.CurrentDomain.SetData("seen", (string)AppDomain.CurrentDomain.GetData("seen") + text + "\n");
    }

    private static void WaitGone(Form form)
    {
        for (int n = 0; n < 100 && form.Visible; n++)
        {
            Thread.Sleep(100);
        }
    }

    private static Form WaitForForm(string name, int seconds)
    {
        for (int n = 0; n < seconds * 10; n++)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
            {
                if ((f.Name == name || f.GetType().Name == name) && f.Visible)
                {
                    return f;
                }
            }
            Thread.Sleep(100);
        }
        return null;
    }
}
