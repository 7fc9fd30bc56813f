using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// WUDrv run as the README starts it, its event log kept by Mono in files and the stubs/netsh
/// stand-in first in PATH. The service, started first, has registered the ODBC driver.
/// </summary>
[Collection("Service")]
public class UninstallTests : IClassFixture<ServiceProcess>
{
    const string EventLogDir = "/tmp/wudrv-test-eventlog";

    public UninstallTests()
    {
        if (Directory.Exists(EventLogDir))
        {
            Directory.Delete(EventLogDir, true);
        }
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + EventLogDir);
        string stubs = Path.Combine(Path.GetDirectoryName(ServiceProcess.BinFolder()), "stubs", "netsh");
        if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubs))
        {
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        }
    }

    [Fact]
    public void UninstallRemovesTheOdbcDriverAndDataSourceAndTheService()
    {
        // The service registers the driver on a thread of its own as it starts.
        for (int n = 0; n < 100 && !Odbcinst("-d").Contains("[WD_SQL3 ODBC Driver]"); n++)
        {
            Thread.Sleep(200);
        }
        Assert.Contains("[WD_SQL3 ODBC Driver]", Odbcinst("-d"));
        string output = ServiceProcess.Run("WUDrv.exe", "uninstall", null);
        Assert.Contains("Uninstalling drivers", output);
        Assert.DoesNotContain("WD_SQL3", Odbcinst("-d") + Odbcinst("-s"));
        string log = EventLog();
        Assert.Contains("WUDrv: service WindiskClient stopped", log);
        Assert.Contains("WUDrv: service WindiskClient deleted", log);
    }

    [Fact]
    public void TasksEndsTheClientUserProgramsOnly()
    {
        Process notify = Start("WNotify");
        Process other = Start("WNotifyNot");
        try
        {
            ServiceProcess.Run("WUDrv.exe", "tasks", null);
            Assert.True(notify.WaitForExit(5000));
            Assert.False(other.HasExited);
        }
        finally
        {
            other.Kill();
        }
    }

    [Fact]
    public void RulesClientDeletesTheClientRulesOnlyWhenFlagged()
    {
        SetRulesClient(1);
        string output = ServiceProcess.Run("WUDrv.exe", "rulesClient", null);
        Assert.Contains("netsh advfirewall firewall delete rule \"name=Jalmerix Client – Answer Echo [ping] [ICMPv4-In]\"", output);
        Assert.Contains("netsh advfirewall firewall delete rule \"name=Jalmerix Client Service\" program=", output);
        Assert.Contains("netsh advfirewall firewall delete rule \"name=Jalmerix Control Panel\" program=", output);
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Jalmerix\Client"))
        {
            Assert.Equal(0, Convert.ToInt32(key.GetValue("rulesClient")));
        }
        Assert.DoesNotContain("netsh", ServiceProcess.Run("WUDrv.exe", "rulesClient", null));
    }

    [Fact]
    public void AnyOtherArgumentLogsInvalidEnvironmentAndDoesNothing()
    {
        SetRulesClient(1);
        string output = ServiceProcess.Run("WUDrv.exe", "bogus", null);
        Assert.DoesNotContain("netsh", output);
        Assert.DoesNotContain("Uninstalling", output);
        Assert.Contains("WUDrv: Invalid environment", EventLog());
    }

    private static void SetRulesClient(int value)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Jalmerix\Client"))
        {
            key.SetValue("rulesClient", value, RegistryValueKind.DWord);
        }
    }

    /// <summary>A process of the given name (a copy of sleep), as the user programs run.</summary>
    private static Process Start(string name)
    {
        string exe = Path.Combine(Path.GetTempPath(), name);
        File.Copy("/bin/sleep", exe, true);
        return Process.Start(exe, "60");
    }

    private static string EventLog()
    {
        return string.Join("\n", Directory.GetFiles(EventLogDir, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
    }

    private static string Odbcinst(string what)
    {
        ProcessStartInfo info = new ProcessStartInfo("odbcinst", "-q " + what);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        using (Process p = Process.Start(info))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }
    }
}
