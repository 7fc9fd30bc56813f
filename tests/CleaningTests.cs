using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// Cleaning runs in the service, started in its own application domain as WClientSvc starts it.
/// An unlicensed service refuses every order, so a run begins behind that check: a queued job and
/// CleaningManager.InitiateCleaning, as StartCleaning does once the licence passes. The options
/// (set in the service's memory, never saved) name files, folders, masks, file contents and
/// registry values under each user's profile and under a system folder; the user made for the
/// run is a real account of this machine with the profile entry stubs/registry/seed writes.
/// </summary>
[Collection("Service")]
public class CleaningTests
{
    internal const string UserName = "wdclean";

    /// <summary>A folder name of this run's own, so the day's clean log tells the runs apart.</summary>
    private static string Mark { get { return (string)AppDomain.CurrentDomain.GetData("mark") ?? "wdclean-test"; } }
    private static string UserDir { get { return "/home/" + UserName + "/" + Mark; } }
    private static string SysDir { get { return "/tmp/" + Mark; } }

    /// <summary>The service in its own application domain, from start to stop.</summary>
    internal sealed class Service : IDisposable
    {
        private readonly AppDomain domain = AppDomain.CreateDomain("WClientSvc", null, AppDomain.CurrentDomain.SetupInformation);

        public Service(params CrossAppDomainDelegate[] setOptions)
        {
            SetData("mark", Mark);
            Do(Start);
            foreach (CrossAppDomainDelegate set in setOptions)
            {
                Do(set);
            }
        }

        public void SetData(string name, object value)
        {
            domain.SetData(name, value);
        }

        public object GetData(string name)
        {
            return domain.GetData(name);
        }

        public void Do(CrossAppDomainDelegate action)
        {
            domain.DoCallBack(action);
        }

        public void Dispose()
        {
            Do(Stop);
            AppDomain.Unload(domain);
        }
    }

    private static void Start()
    {
        ClientCore.Initialize(true, null);
        WaitForStatus(ClientStatus.Ready);
        // The startup job was refused by the licence check and stays queued; each run names its own.
        ClientCore.CleaningController.ClearQueue();
    }

    /// <summary>
    /// Stops the service and frees what the process would free on exit: its single-instance
    /// mutex and its channels, for the next service of this process or another.
    /// </summary>
    internal static void Stop()
    {
        ClientCore.Deinitialize();
        foreach (IChannel channel in ChannelServices.RegisteredChannels)
        {
            if (channel is IChannelReceiver)
                ((IChannelReceiver)channel).StopListening(null);
            ChannelServices.UnregisterChannel(channel);
        }
        Mutex mutex = (Mutex)typeof(NamedMutexHolder).GetField("mutex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppEnvironment.SingleInstanceMutex);
        mutex.ReleaseMutex();
        mutex.Close();
    }

    private static void WaitForStatus(ClientStatus status)
    {
        for (int n = 0; n < 600 && (ClientCore.CleaningMonitorInstance == null || ClientCore.ClientStatusInfo.clientStatus != status); n++)
        {
            Thread.Sleep(100);
        }
    }

    private static int Run(string file, string arguments, out string output)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (Process p = Process.Start(info))
        {
            output = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    /// <summary>The user made for the run and its profile entry; its SID as the advapi32 stand-in gives it.</summary>
    internal static string UserSid()
    {
        string uid;
        if (Run("id", "-u " + UserName, out uid) != 0)
        {
            Run("useradd", "-m " + UserName, out uid);
            Run("id", "-u " + UserName, out uid);
        }
        Run("bash", Path.Combine(ServiceProcess.BinFolder(), "..", "stubs", "registry", "seed"), out uid);
        Run("id", "-u " + UserName, out uid);
        SecurityIdentifier machine;
        AccountLookup.GetMachineSid(out machine);
        return machine + "-" + (1000 + int.Parse(uid));
    }

    internal static void Set(Enum token, params string[] entries)
    {
        CSettings settings = new CSettings();
        foreach (string entry in entries)
        {
            string[] parts = entry.Split('|');
            if (parts.Length == 1)
                settings.strings.Add(entry);
            else if (parts.Length == 2)
                settings.pairs.Add(new CPair { k = parts[0], v = parts[1] });
            else
                settings.regedits.Add(new CRegEdit { action = (CRegEdit.Action)Enum.Parse(typeof(CRegEdit.Action), parts[0]), k = parts[1], v = parts[2] });
        }
        COptions_Client options = ClientCore.AccountSidResolver;
        options.accountName_Impersonating = token is UTokens ? "[All Users]" : null;
        options.Set(token, entries.Length > 0);
        options.Set(token, settings);
        options.accountName_Impersonating = null;
    }

    /// <summary>Each user's lists, the system's lists, secure delete and the recycle bin.</summary>
    private static void SetOptions()
    {
        // The macros are written as the options pages write them, from their enum.
        string p = "<" + PathMacros.PROFILEDIR + ">/" + Mark;
        Set(UTokens.FILE, p + "/file.txt");
        Set(UTokens.FILECONTENTS, p + "/contents.txt");
        Set(UTokens.PATH, p + "/tree");
        Set(UTokens.PATHCONTENTS, p + "/inner");
        Set(UTokens.PATHMASK, p + "/masked|*.log");
        Set(UTokens.REGEDITS, "DELETE_KEY|HKEY_LOCAL_MACHINE\\SOFTWARE\\" + Mark + "\\<" + PathMacros.ACCOUNTNAME + ">|");
        ClientCore.AccountSidResolver.accountName_Impersonating = "[All Users]";
        ClientCore.AccountSidResolver.Set(UTokens.RECYCLE_BIN, true);
        ClientCore.AccountSidResolver.accountName_Impersonating = null;
        Set(STokens.SYSTEM_FILE, SysDir + "/file.txt");
        Set(STokens.SYSTEM_FILECONTENTS, SysDir + "/contents.txt");
        Set(STokens.SYSTEM_PATH, SysDir + "/tree");
        Set(STokens.SYSTEM_PATHCONTENTS, SysDir + "/inner");
        Set(STokens.SYSTEM_PATHMASK, SysDir + "/masked|*.log");
        Set(STokens.SYSTEM_REGEDITS, "DELETE_KEY|HKEY_LOCAL_MACHINE\\SOFTWARE\\" + Mark + "\\system|", "SET_VALUE|HKEY_LOCAL_MACHINE\\SOFTWARE\\" + Mark + "\\set|cleaned");
        ClientCore.AccountSidResolver.Set(STokens.SECURE_DELETE, true);
        ClientCore.AccountSidResolver.Set(STokens.SECURE_FILE_DELETE, true);
        ClientCore.AccountSidResolver.Set(STokens.SECURE_MODE, 1);
        ClientCore.AccountSidResolver.Set(STokens.SECURE_REPETITIONS, 2);
    }

    /// <summary>What the options name, what they do not, and a second name for file.txt's data.</summary>
    private static void MakeTree(string dir)
    {
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
        foreach (string sub in new[] { "tree/sub", "inner/sub", "masked" })
            Directory.CreateDirectory(Path.Combine(dir, sub));
        foreach (string file in new[] { "file.txt", "contents.txt", "kept.txt", "tree/sub/g.txt", "inner/sub/g.txt", "masked/a.log", "masked/b.txt" })
            File.WriteAllText(Path.Combine(dir, file), "secret");
        File.Delete(dir + ".link");
        Run("ln", dir + "/file.txt " + dir + ".link", out string ignored);
    }

    private static void AssertCleaned(string dir, bool cleaned)
    {
        Assert.Equal(!cleaned, File.Exists(dir + "/file.txt"));
        Assert.Equal(cleaned ? "\xFF\xFF\xFF\xFF\xFF\xFF" : "secret", File.ReadAllText(dir + ".link", System.Text.Encoding.GetEncoding(28591)));
        Assert.Equal(cleaned ? "\xFF\xFF\xFF\xFF\xFF\xFF" : "secret", File.ReadAllText(dir + "/contents.txt", System.Text.Encoding.GetEncoding(28591)));
        Assert.Equal(!cleaned, Directory.Exists(dir + "/tree"));
        Assert.True(Directory.Exists(dir + "/inner"));
        Assert.Equal(!cleaned, Directory.Exists(dir + "/inner/sub"));
        Assert.Equal(!cleaned, File.Exists(dir + "/masked/a.log"));
        Assert.True(File.Exists(dir + "/masked/b.txt"));
        Assert.True(File.Exists(dir + "/kept.txt"));
    }

    /// <summary>In the service's domain, whose registry cache is the one the run changes.</summary>
    private static void MakeKeys()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\" + Mark))
        {
            foreach (string name in new[] { UserName, "system", "set" })
                key.DeleteSubKeyTree(name, false);
            key.CreateSubKey(UserName).SetValue("v", "x");
            key.CreateSubKey("system").SetValue("v", "x");
            key.CreateSubKey("set").SetValue("", "x");
        }
    }

    private static void ReadKeys()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + Mark))
            AppDomain.CurrentDomain.SetData("keys", string.Join(" ", key.GetSubKeyNames().OrderBy(n => n)) + "=" + key.OpenSubKey("set").GetValue(""));
    }

    internal static void Clean()
    {
        if (AppDomain.CurrentDomain.GetData("type") == null)
        {
            ClientCore.CleaningController.InitiateCleaning((WDApps)AppDomain.CurrentDomain.GetData("issuer"));
            Thread.Sleep(300);
            WaitForStatus(ClientStatus.Ready);
            return;
        }
        CCleaningJob job = new CCleaningJob();
        job.cleaningType = (CleaningType)AppDomain.CurrentDomain.GetData("type");
        string sid = (string)AppDomain.CurrentDomain.GetData("sid");
        job.SIDOrNull = sid == null ? null : new SecurityIdentifier(sid);
        job.cleaningStartIssuer = (WDApps)(AppDomain.CurrentDomain.GetData("issuer") ?? WDApps.ControlPanel);
        ClientCore.CleaningController.EnqueueJob(job);
        ClientCore.CleaningController.InitiateCleaning(job.cleaningStartIssuer);
        if (AppDomain.CurrentDomain.GetData("nowait") == null)
        {
            Thread.Sleep(300);
            WaitForStatus(ClientStatus.Ready);
        }
    }

    private static void WaitForReady()
    {
        WaitForStatus(ClientStatus.Ready);
    }

    private static CCommand Send(CCommand.CommandType type, WDApps issuer, WelbeTix expected)
    {
        CCommand command = new CCommand(type);
        command.issuer = issuer;
        Assert.Equal(expected, ServiceProcess.Send(ref command));
        return command;
    }

    internal static string CleanLog()
    {
        CCommand command = new CCommand(CCommand.CommandType.Command_GetCleanLog);
        command.issuer = WDApps.ControlPanel;
        command.cLogRequest = new CLogRequest();
        command.cLogRequest.logRequestType = CLogRequest.LogRequestType.GET_TODAYS_LOG;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref command));
        return command.cLogRequest.logDataBuf;
    }

    [Theory]
    [InlineData(CleaningType.User, true, false)]
    [InlineData(CleaningType.UserAndSystem, true, true)]
    [InlineData(CleaningType.AllUsers, true, false)]
    [InlineData(CleaningType.AllUsersAndSystem, true, true)]
    [InlineData(CleaningType.System, false, true)]
    [InlineData(CleaningType.Startup, false, false)]
    public void OptionsListsAreCleanedForTheUserAndTheSystem(CleaningType type, bool user, bool system)
    {
        AppDomain.CurrentDomain.SetData("mark", "wdclean-" + type);
        string sid = UserSid();
        MakeTree(UserDir);
        MakeTree(SysDir);
        string bin = "/$recycle.bin/" + sid;
        Directory.CreateDirectory(bin);
        File.WriteAllText(bin + "/deleted.txt", "x");
        using (Service service = new Service(SetOptions, MakeKeys))
        {
            service.SetData("type", type);
            if (type == CleaningType.User || type == CleaningType.UserAndSystem)
                service.SetData("sid", sid);
            service.Do(Clean);
            AssertCleaned(UserDir, user);
            AssertCleaned(SysDir, system);
            Assert.Equal(user, !File.Exists(bin + "/deleted.txt"));
            service.Do(ReadKeys);
            Assert.Equal("set" + (system ? "" : " system") + (user ? "" : " " + UserName) + "=" + (system ? "cleaned" : "x"), service.GetData("keys"));
            string log = CleanLog();
            Assert.Equal(user, log.Contains("Removing file: '" + UserDir + "/file.txt'"));
            Assert.Equal(system, log.Contains("Removing file: '" + SysDir + "/file.txt'"));
        }
    }

    [Fact]
    public void LockedFileIsRecordedAndRemovedByTheCleanUpAfterTheNextRun()
    {
        AppDomain.CurrentDomain.SetData("mark", "wdclean-locked");
        MakeTree(SysDir);
        string ignored;
        using (Service service = new Service(SetOptions))
        {
            service.SetData("type", CleaningType.System);
            // An immutable folder lets no name leave it, not even for root.
            Run("chattr", "+i " + SysDir, out ignored);
            try
            {
                service.Do(Clean);
            }
            finally
            {
                Run("chattr", "-i " + SysDir, out ignored);
            }
            Assert.True(File.Exists(SysDir + "/file.txt"));
            Assert.Contains("Removing file: '" + SysDir + "/file.txt' ... <LOCKED, MARKED FOR LATER REMOVAL>", CleanLog());
            service.Do(() => Set(STokens.SYSTEM_FILE));
            service.SetData("type", CleaningType.POST_CLEANING_CLEANUP);
            service.Do(Clean);
            Assert.False(File.Exists(SysDir + "/file.txt"));
        }
        // Mono's File.Move links the file into the disposal folder before it fails to unlink it.
        foreach (string f in Directory.GetFiles("/Windisk Data 2").Where(f => new FileInfo(f).Length == 6 && File.ReadAllText(f) == "secret"))
            File.Delete(f);
    }

    /// <summary>Stopped by the order, or by a user's logon when the options say so (no shutdown stored).</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StopCleaningEndsARunInProgressAndTheStatusGoesBackToReady(bool byLogon)
    {
        AppDomain.CurrentDomain.SetData("mark", "wdclean-stop");
        MakeTree(SysDir);
        for (int n = 0; n < 3000; n++)
            File.WriteAllBytes(SysDir + "/inner/" + n, new byte[4096]);
        using (Service service = new Service(SetOptions))
        {
            service.SetData("type", CleaningType.System);
            service.SetData("nowait", true);
            service.Do(Clean);
            Thread.Sleep(500);
            Assert.Equal(ClientStatus.Cleaning, Send(CCommand.CommandType.Command_TestConnection, WDApps.ControlPanel, WelbeTix.OK).commandCPL.cx.StatusInfo.clientStatus);
            if (byLogon)
                service.Do(LogOn);
            else
                Send(CCommand.CommandType.Command_StopCleaning, WDApps.ControlPanel, WelbeTix.OK);
            service.Do(WaitForReady);
            Assert.Equal(ClientStatus.Ready, Send(CCommand.CommandType.Command_TestConnection, WDApps.ControlPanel, WelbeTix.OK).commandCPL.cx.StatusInfo.clientStatus);
            Assert.NotEmpty(Directory.GetFiles(SysDir + "/inner"));
            Assert.True(Directory.Exists(SysDir + "/masked"));
            Assert.True(File.Exists(SysDir + "/masked/a.log"));
        }
    }

    private static void LogOn()
    {
        ClientCore.AccountSidResolver.Set(STokens.AUTO_STOP, true);
        ClientCore.AccountSidResolver.Set(STokens.AUTO_STOP_ON_LOGON, true);
        ClientCore.OnUserLogon(null, new SensLogon2EventArgs { Username = UserName });
    }

    /// <summary>An issuer that the service starts no cleaning for must leave the status at Ready.</summary>
    [Fact]
    public void OrderFromAnIssuerThatStartsNoCleaningLeavesTheServiceReadyForTheNext()
    {
        AppDomain.CurrentDomain.SetData("mark", "wdclean-issuer");
        MakeTree(SysDir);
        using (Service service = new Service(SetOptions))
        {
            service.SetData("type", CleaningType.System);
            service.SetData("issuer", WDApps.ShellClean);
            service.Do(Clean);
            AssertCleaned(SysDir, false);
            service.SetData("issuer", WDApps.Client);
            service.Do(Clean);
            AssertCleaned(SysDir, true);
        }
    }

    /// <summary>Both schedules set for this minute (or two minutes on), with a shutdown after; one tick; then the queued job runs.</summary>
    private static void TickThenRun()
    {
        COptions_Client options = ClientCore.AccountSidResolver;
        if (DateTime.Now.Second > 55)
            Thread.Sleep(6000);
        bool due = (bool)AppDomain.CurrentDomain.GetData("due");
        DateTime at = due ? DateTime.Now : DateTime.Now.AddMinutes(2);
        foreach (string schedule in new[] { "SCHEDULING_ALLUSERS", "SCHEDULING_SYSTEM" })
        {
            options.Set((STokens)Enum.Parse(typeof(STokens), schedule), true);
            options.Set((STokens)Enum.Parse(typeof(STokens), schedule + "_TIME"), at.ToString("HH:mm"));
            options.Set((STokens)Enum.Parse(typeof(STokens), schedule + "_" + at.DayOfWeek.ToString().ToUpper()), true);
        }
        options.Set(STokens.SCHEDULING_SHUTDOWN, true);
        typeof(CleaningScheduler).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ClientCore.CleaningMonitorInstance, null);
        ClientCore.CleaningController.InitiateCleaning(WDApps.Client);
        Thread.Sleep(300);
        WaitForStatus(ClientStatus.Ready);
        // The status is Ready before the run's shutdown request is handled, which first pauses
        // cleaning.
        for (int n = 0; n < 100 && due && !ClientCore.IsCleaningPaused; n++)
        {
            Thread.Sleep(100);
        }
        Thread.Sleep(500);
    }

    [Fact]
    public void SchedulesStartTheirCleaningAndShutdownWhenDueAndNotBefore()
    {
        AppDomain.CurrentDomain.SetData("mark", "wdclean-schedule");
        UserSid();
        MakeTree(UserDir);
        MakeTree(SysDir);
        using (Service service = new Service(SetOptions))
        {
            service.SetData("due", false);
            Assert.DoesNotContain("InitiateSystemShutdownEx", ServiceProcess.NativeStandardError(() => service.Do(TickThenRun)));
            AssertCleaned(UserDir, false);
            AssertCleaned(SysDir, false);
            service.SetData("due", true);
            Assert.Contains("InitiateSystemShutdownEx(", ServiceProcess.NativeStandardError(() => service.Do(TickThenRun)));
            AssertCleaned(UserDir, true);
            AssertCleaned(SysDir, true);
        }
    }

    private static void AutoCleanAtLogoff()
    {
        ClientCore.AccountSidResolver.accountName_Impersonating = "[All Users]";
        ClientCore.AccountSidResolver.Set(UTokens.AUTO_CLEAN_LOGOFF, true);
        ClientCore.AccountSidResolver.accountName_Impersonating = null;
    }

    /// <summary>The notifier, closing at logoff, asks the service; the caller here is the service's own account.</summary>
    [Fact]
    public void NotifierClosingAtLogoffQueuesThatUsersCleaningAndHoldsTheSession()
    {
        AppDomain.CurrentDomain.SetData("mark", "wdclean-notify");
        string profile = "/root/wdclean-notify";
        MakeTree(profile);
        using (Service service = new Service(SetOptions, AutoCleanAtLogoff))
        {
            CCommand command = new CCommand(CCommand.CommandType.Command_Notify);
            command.issuer = WDApps.Notify;
            command.notifyFormCloseInfo = new CNotifyFormCloseInfo();
            command.notifyFormCloseInfo.shutdownSetting = ShutdownSetting._1_Logoff;
            Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref command));
            Assert.Equal(CCommandNotify.CommandType.CancelShutdown, command.commandNotify.commandType);
            service.SetData("issuer", WDApps.Notify);
            service.Do(Clean);
        }
        AssertCleaned(profile, true);
    }

    [Fact]
    public void UnlicensedServiceRefusesEveryCleaningOrder()
    {
        using (new ServiceProcess())
        {
            foreach (CCommand.CommandType type in new[] { CCommand.CommandType.Command_StartCleaning_Now, CCommand.CommandType.Command_StartCleaning_OnceOnly_Now, CCommand.CommandType.Command_StartCleaning_OnceOnly_AtLogoff, CCommand.CommandType.Command_StartCleaning_OnceOnly_AtShutdown, CCommand.CommandType.Command_StartCleaning_Manual })
            {
                Send(type, WDApps.ControlPanel, WelbeTix.ERROR_NOT_LICENSED);
            }
        }
    }
}
