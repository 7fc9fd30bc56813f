using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using EVVELOR;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The management-server stand-in and the service, both started from bin/ as the README starts
/// them, with the service's "connect to a management server" option on and no server bound.
/// </summary>
public class ManagementServer : IDisposable
{
    private readonly Process standIn;
    private readonly List<string> lines = new List<string>();
    public readonly string GuidStr = Guid.NewGuid().ToString().ToUpper();
    public readonly ServiceProcess Service;
    /// <summary>The service's TCP port, which tells its lines from those of other clients.</summary>
    public readonly int Port;

    public ManagementServer() : this("", true) { }

    protected ManagementServer(string arguments, bool startService)
    {
        Prepare(true);
        ProcessStartInfo info = new ProcessStartInfo("mono", "WmsStandIn.exe -guid " + GuidStr + " " + arguments);
        info.WorkingDirectory = ServiceProcess.BinFolder();
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.EnvironmentVariables["MONO_IOMAP"] = "all";
        standIn = Process.Start(info);
        standIn.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { lock (lines) lines.Add(e.Data); };
        standIn.BeginOutputReadLine();
        WaitFor("is running", 0);
        if (!startService)
            return;
        Service = new ServiceProcess();
        Port = Status().clientPortTCP;
    }

    /// <summary>Sets the option and forgets any server the client was bound to.</summary>
    private static void Prepare(bool connect)
    {
        LicenseInfo licence = new LicenseInfo(OperationCode.Phase00, string.Empty, null, 0, 0);
        licence.lf0.nw91 = true;
        COptions_Client options = new COptions_Client(false, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalmerix", "Client", "Options"), null);
        options.SetLicenseInfo(licence);
        options.LoadLive();
        options.Set(STokens.WMS_CONNECT, connect);
        COptionsBucket_DataOnly bucket;
        options.GetOptions_DataOnly(out bucket);
        options.SetOptions(ref bucket);
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Constants.RegistryPaths.Vp360KeyPath))
            key.SetValue("wmsGuidStr", "");
    }

    public int Count
    {
        get { lock (lines) return lines.Count; }
    }

    /// <summary>The first line from the stand-in at or after index that holds text.</summary>
    public string WaitFor(string text, int index, int seconds = 40)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (DateTime.Now < end)
        {
            lock (lines)
                for (int i = index; i < lines.Count; i++)
                    if (lines[i] != null && lines[i].Contains(text))
                        return lines[i];
            Thread.Sleep(200);
        }
        return null;
    }

    /// <summary>The result the client answered to a command the stand-in sent, at or after index.</summary>
    public WelbeTix? Answer(string commandType, int index)
    {
        string answer = WaitFor(commandType + " to port " + Port + " answered ", index);
        if (answer == null)
            return null;
        return (WelbeTix)Enum.Parse(typeof(WelbeTix), answer.Split(' ')[5].TrimEnd(','));
    }

    /// <summary>Types a line into the stand-in and returns the result the client answered.</summary>
    public WelbeTix? Ask(string line)
    {
        int index = Count;
        standIn.StandardInput.WriteLine(line + " to " + Port);
        // The stand-in prints the type under the name the enum gives it, which may be an alias.
        return Answer(Enum.Parse(typeof(CCommand.CommandType), line.Split(' ')[0]).ToString(), index);
    }

    public CClientStatus Status()
    {
        CCommand command = new CCommand(CCommand.CommandType.Command_TestConnection);
        command.issuer = WDApps.ControlPanel;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref command));
        return command.commandCPL.cx.StatusInfo;
    }

    public void Dispose()
    {
        if (Service != null)
            Service.Dispose();
        standIn.StandardInput.WriteLine("quit");
        standIn.WaitForExit(10000);
        Prepare(false);
    }
}

public class OutdatedManagementServer : ManagementServer
{
    public OutdatedManagementServer() : base("-version 1.0.22", true) { }
}

/// <summary>The stand-in alone: the service runs in an application domain of the test, as CleaningTests runs it.</summary>
public class StandInOnly : ManagementServer
{
    public StandInOnly() : base("", false) { }
}

[Collection("Service")]
public class ManagementServerTests : IClassFixture<ManagementServer>
{
    private readonly ManagementServer server;

    public ManagementServerTests(ManagementServer server)
    {
        this.server = server;
        Assert.Equal(WelbeTix.OK, server.Answer("Command_SetWMSGuid", 0));
    }

    [Fact]
    public void DiscoveryBindsTheClientAndTheConnectionTestSucceeds()
    {
        CClientStatus status = server.Status();
        Assert.Equal(server.GuidStr, status.wmsGuidStr);
        Assert.Equal(ConnectionStatus.Connected, status.connectionStatus);

        CCommand test = new CCommand(CCommand.CommandType.Command_TestAccess);
        test.issuer = WDApps.ControlPanel;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref test));
    }

    [Fact]
    public void ClientPushesItsStatusAndABackupToTheServer()
    {
        CClientStatus status = server.Status();
        Assert.NotNull(server.WaitFor("Update from " + status.clientMachineName + " (" + status.clientGuidStr + ") port " + server.Port, 0));

        int index = server.Count;
        Assert.Equal(WelbeTix.OK, server.Ask("Command_BackupFinalize"));
        Assert.NotNull(server.WaitFor("backup data", index));
    }

    [Fact]
    public void ServerCommandsAreCarriedOutAndAnotherServersRefused()
    {
        Assert.Equal(WelbeTix.ERROR_NOT_LICENSED, server.Ask("Command_StartCleaning_Manual"));
        Assert.Equal(WelbeTix.OK, server.Ask("Command_GetCleanLog"));
        Assert.Equal(WelbeTix.ERROR_05005, server.Ask("Command_Install as " + Guid.NewGuid()));

        Assert.Equal(WelbeTix.OK, server.Ask("Command_Install"));
        Assert.Equal(ConnectionStatus.NotRegistered, server.Status().connectionStatus);
        // With no server bound, a command that names no server is refused too.
        Assert.Equal(WelbeTix.ERROR_05005, SendWithoutServerGuid(CCommand.CommandType.Command_Install));
        Assert.Equal(WelbeTix.OK, server.Ask("Command_SetWMSGuid"));
        Assert.Equal(ConnectionStatus.Connected, server.Status().connectionStatus);
    }

    /// <summary>A command to the client's TCP server, sent as a server does, with no server GUID.</summary>
    private WelbeTix SendWithoutServerGuid(CCommand.CommandType type)
    {
        CCommand command = new CCommand(type);
        command.issuer = WDApps.WMS;
        command.issuerGuidStr = "";
        CClientExport cx = new CClientExport();
        cx.tcpDataOrNull = new CTcpData();
        cx.tcpDataOrNull.clientIP = System.Net.IPAddress.Loopback;
        cx.StatusInfo = new CClientStatus();
        cx.StatusInfo.clientPortTCP = server.Port;
        return ServiceProcess.Send(ref command, cx);
    }

    [Fact]
    public void ConsoleReadsTheServersLogThroughItsLocalService()
    {
        CCommandWMS command = new CCommandWMS(CCommandWMS.CommandType.LogRequest);
        command.logRequest = new CLogRequest();
        command.logRequest.logRequestType = CLogRequest.LogRequestType.GET_TODAYS_LOG;
        CHiddenCommandMgrWMS console = new CHiddenCommandMgrWMS();
        Assert.Equal(WelbeTix.OK, console.CommandWMS(command));
        Assert.Equal(WelbeTix.OK, console.result_eargs.command_wd_retval);
        Assert.Contains("Update from", console.result_eargs.commandWMS.logRequest.logDataBuf);
    }
}

[Collection("Service")]
public class OutdatedManagementServerTests : IClassFixture<OutdatedManagementServer>
{
    private readonly ManagementServer server;

    public OutdatedManagementServerTests(OutdatedManagementServer server)
    {
        this.server = server;
    }

    [Fact]
    public void ServerOfAnOlderVersionIsReportedAsSuch()
    {
        Assert.Equal(WelbeTix.OK, server.Answer("Command_SetWMSGuid", 0));
        Assert.Equal(ConnectionStatus.WMS_Version_Incorrect, server.Status().connectionStatus);
        Assert.Null(server.WaitFor(") port " + server.Port + ":", 0, 1));
    }
}

/// <summary>
/// A cleaning run begins behind the licence check, as CleaningTests begins its runs: a queued job
/// and CleaningManager.InitiateCleaning. The system's only list (set in the service's memory) is a
/// folder of many files, so the run lasts longer than the status pushes its start sends; the
/// result goes to the first push that follows it.
/// </summary>
[Collection("Service")]
public class ManagementServerCleaningTests : IClassFixture<StandInOnly>
{
    private readonly ManagementServer server;

    public ManagementServerCleaningTests(StandInOnly server)
    {
        this.server = server;
    }

    private static void Start()
    {
        ClientCore.Initialize(true, null);
        for (int n = 0; n < 600 && (ClientCore.CleaningMonitorInstance == null || ClientCore.ClientStatusInfo.clientStatus != ClientStatus.Ready); n++)
            Thread.Sleep(100);
        ClientCore.CleaningController.ClearQueue();
    }

    private static void Clean()
    {
        string dir = "/tmp/wdclean-wms";
        Directory.CreateDirectory(dir);
        for (int n = 0; n < 3000; n++)
            File.WriteAllBytes(dir + "/" + n, new byte[4096]);
        COptions_Client options = ClientCore.AccountSidResolver;
        foreach (STokens token in new[] { STokens.SYSTEM_FILE, STokens.SYSTEM_FILECONTENTS, STokens.SYSTEM_PATH, STokens.SYSTEM_PATHMASK, STokens.SYSTEM_REGEDITS, STokens.SYSTEM_TEMP_FILES })
            options.Set(token, false);
        CSettings settings = new CSettings();
        settings.strings.Add(dir);
        options.Set(STokens.SYSTEM_PATHCONTENTS, true);
        options.Set(STokens.SYSTEM_PATHCONTENTS, settings);
        CCleaningJob job = new CCleaningJob();
        job.cleaningType = CleaningType.System;
        job.cleaningStartIssuer = WDApps.WMS;
        ClientCore.CleaningController.EnqueueJob(job);
        ClientCore.CleaningController.InitiateCleaning(job.cleaningStartIssuer);
    }

    [Fact]
    public void ResultOfACleaningRunIsPushedToTheServer()
    {
        AppDomain domain = AppDomain.CreateDomain("WClientSvc", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.DoCallBack(Start);
            Assert.NotNull(server.WaitFor("connection Connected", 0));
            int index = server.Count;
            domain.DoCallBack(Clean);
            Assert.NotNull(server.WaitFor(", cleaned " + DateTime.Now.ToString("yyyy-MM-dd"), index));
        }
        finally
        {
            domain.DoCallBack(CleaningTests.Stop);
            AppDomain.Unload(domain);
        }
    }
}
