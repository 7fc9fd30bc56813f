using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The process-wide environment of a program and the stores, scheduler and recycle-bin cleaning
/// that stand on it. AppEnvironment is static, so one collection runs these in order.
/// </summary>
[Collection("AppEnvironment")]
public class EnvironmentTests
{
    static EnvironmentTests()
    {
        AppEnvironment.Initialize(WDApps.WMS, false, true);
    }

    [Fact]
    public void ProgramEnvironmentIsSetUpAndASecondInstanceIsRefused()
    {
        Assert.Same(Registry.LocalMachine, AppEnvironment.RegistryRoot);
        Assert.Equal("Software\\Jalmerix\\WMS", AppEnvironment.AppRegistryPath);
        Assert.True(Directory.Exists(AppEnvironment.OptionsFolder));
        Assert.Equal("/tmp", AppEnvironment.SpecialFolders.Temp);
        Assert.False(string.IsNullOrEmpty(AppEnvironment.ActiveSettingsName));

        WDException refused = Assert.Throws<WDException>(() => AppEnvironment.Initialize(WDApps.WMS, false, true));
        Assert.Contains("Another instance is already running", refused.ToString());
    }

    [Fact]
    public void StoresKeepWhatWasSetAcrossAReload()
    {
        string path = "Software\\Jalmerix\\Tests\\" + Guid.NewGuid().ToString("N");
        new RegistryHashStore(Registry.LocalMachine, path, true).SetRegistryValue("key", "value");
        string value;
        Assert.Equal(WelbeTix.OK, new RegistryHashStore(Registry.LocalMachine, path, true).GetRegistryValue("key", out value));
        Assert.Equal("value", value);
        Registry.LocalMachine.DeleteSubKeyTree(path);

        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dat");
        HashStore store = new HashStore(file);
        store.SetValue("locked.txt", "owner");
        Assert.Equal(WelbeTix.OK, store.Save());
        HashStore reloaded = new HashStore(file);
        Assert.Equal(WelbeTix.OK, reloaded.Load());
        Assert.Equal(WelbeTix.OK, reloaded.GetValue("locked.txt", out value));
        Assert.Equal("owner", value);
        File.Delete(file);
    }

    [Fact]
    public void SchedulerRunsOnceTheIntervalHasPassedAndNotBefore()
    {
        string due = "lastRan" + Guid.NewGuid().ToString("N");
        string notDue = "lastRan" + Guid.NewGuid().ToString("N");
        AppEnvironment.SettingsStore.SetRegistryValue(notDue, DateTime.Now.Ticks.ToString());
        int dueRuns = 0, notDueRuns = 0;
        RunScheduler first = new RunScheduler(due);
        RunScheduler second = new RunScheduler(notDue);
        first.SetInterval(RunScheduler.Interval.Daily);
        second.SetInterval(RunScheduler.Interval.Daily);
        first.AddRunHandler(() => { Interlocked.Increment(ref dueRuns); return WelbeTix.OK; });
        second.AddRunHandler(() => { Interlocked.Increment(ref notDueRuns); return WelbeTix.OK; });

        Thread.Sleep(TimeSpan.FromSeconds(48));

        Assert.Equal(1, dueRuns);
        Assert.Equal(0, notDueRuns);
    }

    [Fact]
    public void RecycleBinFolderOfTheUserIsEmptied()
    {
        string sid = "S-1-5-21-1-2-3-" + new Random().Next(10000, 99999);
        string bin = Path.Combine("/", "$recycle.bin", sid);
        Directory.CreateDirectory(Path.Combine(bin, "sub"));
        File.WriteAllText(Path.Combine(bin, "deleted.txt"), "x");
        File.WriteAllText(Path.Combine(bin, "sub", "deleted2.txt"), "y");
        CFilesM files = new CFilesM();
        CStop stop = new CStop("test");
        files.Initialize(false, false, false, 0, 1, ref stop, ref stop, null);
        CRegM reg = new CRegM(false, 0, 1, false, ref stop);

        Assert.Equal(WelbeTix.OK, RecycleBinCleaner.CleanRecycleBins(sid, files, reg, ref stop));

        Assert.Empty(Directory.GetFiles(bin, "*", SearchOption.AllDirectories));
        Directory.Delete(bin, true);
    }

    [Fact]
    public void PowerActionsReachTheStandInAndNotTheMachine()
    {
        string log = ServiceProcess.NativeStandardError(() =>
        {
            SystemPower.Shutdown(false);
            SystemPower.Reboot(true);
            SystemPower.LogOffSession(3);
        });
        Assert.Contains("InitiateSystemShutdownEx(", log);
        Assert.Contains("bRebootAfterShutdown=0", log);
        Assert.Contains("ExitWindowsEx(uFlags=2", log);
        Assert.Contains("WTSLogoffSession(", log);
    }
}
