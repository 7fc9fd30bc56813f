using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// WNotify acs and acu (the shutdown and logoff scripts), with NotifyTests' tools, in a test host
/// of its own. The auto-clean value is set here as the service sets it on a licensed client.
/// </summary>
[Collection("Service")]
public class NotifyScriptTests : IClassFixture<ServiceProcess>
{
    public NotifyScriptTests(ServiceProcess service)
    {
        Thread.Sleep(2000);
        service.EndStartedNotifiers();
    }

    [Fact]
    public void AcsWithTheValueSetShowsTheOverlayAndSendsTheCleanOrderWhichAnUnlicensedServiceRefuses()
    {
        string report;
        SetAcs(1);
        try { report = NotifyTests.Run(new[] { "acs" }, ScriptDriver); }
        finally { SetAcs(0); }
        Assert.Contains("overlay: FF3A6EA5, progress on top: True\n", report);
        Assert.Contains("refused: Your Software License is not yet activated", report);
        Assert.Contains("ended\n", report);
    }

    private static void ScriptDriver()
    {
        Form overlay = NotifyTests.WaitFor("BackgroundForm", s => s.Visible);
        Form progress = NotifyTests.WaitFor("ProgressForm", s => s.Visible);
        // (Maximized, which needs a window manager; xvfb-run has none.)
        NotifyTests.Report("overlay: " + overlay.BackColor.ToArgb().ToString("X") + ", progress on top: " + progress.TopMost);
        Form box = NotifyTests.WaitFor("frmWDMsgBox", s => s.Visible);
        box.Invoke((MethodInvoker)delegate
        {
            NotifyTests.Report("refused: " + box.Controls.Find("lblMessage", true)[0].Text);
            foreach (Control c in box.Controls)
                if (c is Button && c.Text == "OK") ((Button)c).PerformClick();
        });
        for (int n = 0; n < 100 && NotifyCore.mainForm != null && !NotifyCore.mainForm.IsDisposed; n++)
            Thread.Sleep(200);
        NotifyTests.Report(NotifyCore.mainForm.IsDisposed ? "ended" : "still open");
    }

    [Fact]
    public void AcuWithTheValueUnsetEndsWithoutAFormOrACommand()
    {
        Stopwatch watch = Stopwatch.StartNew();
        string report = NotifyTests.Run(new[] { "acu" }, UnsetDriver);
        Assert.Equal("forms: none\n", report);
        Assert.True(watch.Elapsed.TotalSeconds < 30);
    }

    private static void UnsetDriver()
    {
        Thread.Sleep(5000);
        NotifyTests.Report(NotifyCore.progressForm == null && NotifyCore.mainForm == null ? "forms: none" : "forms: shown");
    }

    private static void SetAcs(int value)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Windisk\\Client"))
            key.SetValue("ACS", value, RegistryValueKind.DWord);
    }
}
