using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EVVELOR;
using Xunit;

[Collection("Service")]
public class CleanStartTests : IClassFixture<ServiceProcess>
{
    [Fact]
    public void CommandLineOrderReachesTheServiceWhichRefusesItUnlicensed()
    {
        string output = ServiceProcess.Run("WCleanStart.exe", "cleanAllUsers shutdown", null);
        Assert.Contains("Updating service status ...", output);
        Assert.Contains("Communicating with service ...", output);
        Assert.Contains("Command to service failed: Your Software License is not yet activated", output);
    }

    [Fact]
    public void RefusedArgumentsSendNothing()
    {
        string output = ServiceProcess.Run("WCleanStart.exe", "bogus restart", null);
        Assert.Contains("Invalid arguments supplied", output);
        Assert.DoesNotContain("Communicating with service", output);

        output = ServiceProcess.Run("WCleanStart.exe", "cleanAllUsers", "nobody");
        Assert.Contains("This User does not have permission to start the requested cleaning action", output);
        Assert.DoesNotContain("Communicating with service", output);
    }

    /// <summary>
    /// In its own application domain, as the program runs it: the dialog opens, Clean All Users
    /// and Log Off are chosen, and the service's answer comes back in the error box.
    /// </summary>
    [Fact]
    public void DialogSendsTheChosenOrderAndShowsTheServiceFailure()
    {
        AppDomain domain = AppDomain.CreateDomain("WCleanStart", null, AppDomain.CurrentDomain.SetupInformation);
        domain.DoCallBack(RunDialog);
        string boxes = (string)domain.GetData("boxes");
        AppDomain.Unload(domain);
        Assert.Contains("Your Software License is not yet activated", boxes);
    }

    private static void RunDialog()
    {
        string boxes = "";
        Thread driver = new Thread(() =>
        {
            Form dialog = WaitForForm("frmShutdownDialog", 30);
            dialog.Invoke((MethodInvoker)delegate
            {
                ((CheckBox)dialog.Controls.Find("cbCleanAllUsers", true)[0]).Checked = true;
                foreach (Control c in dialog.Controls.Find("tlpShutdowns", true)[0].Controls)
                {
                    ucCheckBox box = c as ucCheckBox;
                    if (box != null && box.Enabled && box.Text.StartsWith("Log"))
                    {
                        dialog.BeginInvoke((MethodInvoker)delegate { typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty }); });
                    }
                }
            });
            for (Form box = WaitForForm("frmWDMsgBox", 30); box != null; box = WaitForForm("frmWDMsgBox", 3))
            {
                box.Invoke((MethodInvoker)delegate
                {
                    foreach (Control c in box.Controls)
                    {
                        boxes += c.Text + "\n";
                    }
                    box.Close();
                });
            }
            // The dialog disables itself and closes after sending; Mono ignores Close on a
            // disabled form, so the test closes it.
            dialog.Invoke((MethodInvoker)delegate { dialog.Enabled = true; dialog.Close(); });
        });
        driver.IsBackground = true;
        driver.Start();
        CCleanCore.Run(new string[0]);
        AppDomain.CurrentDomain.SetData("boxes", boxes);
    }

    private static Form WaitForForm(string name, int seconds)
    {
        for (int n = 0; n < seconds * 5; n++)
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f.GetType().Name == name && f.Visible)
                {
                    return f;
                }
            }
            Thread.Sleep(200);
        }
        return null;
    }
}

/// <summary>
/// Behind the licence check, which refuses every order of an unlicensed client: the service,
/// started in its own application domain, cleans with an order stored as WCleanStart's
/// "cleanAllUsers shutdown" is, and then asks for the shutdown, which reaches the stand-in.
/// </summary>
[Collection("Service")]
public class ServicePowerActionTests
{
    [Fact]
    public void ShutdownAfterCleaningReachesTheStandInAndNotTheMachine()
    {
        AppDomain domain = AppDomain.CreateDomain("WClientSvc", null, AppDomain.CurrentDomain.SetupInformation);
        string log = ServiceProcess.NativeStandardError(() => domain.DoCallBack(CleanAllUsersThenShutDown));
        AppDomain.Unload(domain);
        Assert.Contains("InitiateSystemShutdownEx(", log);
        Assert.Contains("bRebootAfterShutdown=0", log);
    }

    private static void WaitForStatus(ClientStatus status)
    {
        for (int n = 0; n < 300 && (ClientCore.CleaningController == null || ClientCore.ClientStatusInfo.clientStatus != status); n++)
        {
            Thread.Sleep(200);
        }
    }

    private static void CleanAllUsersThenShutDown()
    {
        ClientCore.Initialize(true, null);
        WaitForStatus(ClientStatus.Ready);
        CShutdownInfo shutdown = new CShutdownInfo();
        shutdown.shutdownSetting = ShutdownSetting.Yes_ShutdownWindows;
        shutdown.issuer = WDApps.CleanStart;
        ClientCore.ShutdownInfo = shutdown;
        CCleaningJob job = new CCleaningJob();
        job.cleaningType = CleaningType.CleanerAllUsersClean;
        job.cleaningStartIssuer = WDApps.CleanStart;
        ClientCore.CleaningController.EnqueueJob(job);
        ClientCore.CleaningController.InitiateCleaning(WDApps.CleanStart);
        Thread.Sleep(1000);
        WaitForStatus(ClientStatus.Ready);
        CleaningTests.Stop();
    }
}
