using System;
using Xunit;

[CollectionDefinition("Service", DisableParallelization = true)]
public class ServiceCollection { }

[Collection("Service")]
public class ServiceStartTests
{
    [Fact]
    public void ServiceStartsInConsoleModeReportsReadyAndStopsWhenTold()
    {
        using (ServiceProcess service = new ServiceProcess())
        {
            CCommand command = new CCommand(CCommand.CommandType.Command_TestConnection);
            command.issuer = WDApps.ControlPanel;
            Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref command));
            Assert.Equal(ClientStatus.Ready, command.commandCPL.cx.StatusInfo.clientStatus);

            string output = service.Stop();
            Assert.Contains("WClientSvc is running", output);
            Assert.Contains("WClientSvc stopped.", output);
            Assert.Equal(0, service.Process.ExitCode);
        }
    }
}

[Collection("Service")]
public class ServiceCommandTests : IClassFixture<ServiceProcess>
{
    private static CCommand Command(CCommand.CommandType type, WDApps issuer)
    {
        CCommand command = new CCommand(type);
        command.issuer = issuer;
        return command;
    }

    [Fact]
    public void ClientStatusAndMinimalSettingsComeBackUnlicensed()
    {
        CCommand command = Command(CCommand.CommandType.Command_GetClientStatus, WDApps.CleanStart);
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref command));
        Assert.NotNull(command.optionsMiniSet);
        Assert.False(command.optionsMiniSet.ALLOW_USER_OPTIONS);

        command = Command(CCommand.CommandType.Command_TestConnection, WDApps.ControlPanel);
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref command));
        Assert.Equal(OperationCode.Unlicensed, command.commandCPL.cx.StatusInfo.ClientIdentity.activationState);

        command = Command(CCommand.CommandType.Command_GetClientStatus, WDApps.ShellClean);
        Assert.Equal(WelbeTix.Fail_License_NotSufficient, ServiceProcess.Send(ref command));
    }

    [Fact]
    public void OptionsSessionIsOpenedRefusedTakenOverAndClosed()
    {
        CCommand open = Command(CCommand.CommandType.COMPLETE_HOST_SESSIONCHANGE, WDApps.ControlPanel);
        open.sessionTakeover = CCommand.SessionTakeover.USE_OPTIONS;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref open));
        Assert.False(string.IsNullOrEmpty(open.sessionGuidStr));

        CCommand other = Command(CCommand.CommandType.COMPLETE_HOST_SESSIONCHANGE, WDApps.Notify);
        other.sessionTakeover = CCommand.SessionTakeover.USE_OPTIONS;
        other.sessionGuidStr = Guid.NewGuid().ToString();
        Assert.Equal(WelbeTix.Fail_Session_Locked, ServiceProcess.Send(ref other));
        Assert.Equal(WDApps.ControlPanel, other.blockingCommandIssuer);

        CCommand refuse = Command(CCommand.CommandType.Command_ConstructLicenseAuthPacket1, WDApps.ControlPanel);
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref refuse));
        other.sessionTakeover = CCommand.SessionTakeover.ALLOW;
        Assert.Equal(WelbeTix.Fail_Session_Takeover_Refused, ServiceProcess.Send(ref other));

        other.sessionTakeover = CCommand.SessionTakeover.DENY;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref other));

        CCommand close = Command(CCommand.CommandType.SESSION_ALLDONE, WDApps.Notify);
        close.sessionGuidStr = other.sessionGuidStr;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref close));
        open.sessionGuidStr = null;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref open));
    }

    [Fact]
    public void CleanLogComesBack()
    {
        CCommand command = Command(CCommand.CommandType.Command_GetCleanLog, WDApps.ControlPanel);
        command.cLogRequest = new CLogRequest();
        command.cLogRequest.logRequestType = CLogRequest.LogRequestType.GET_TODAYS_LOG;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref command));
        Assert.Contains("Initialize", command.cLogRequest.logDataBuf);
    }

    [Fact]
    public void UnknownCommandIsAnsweredWithItsFailureCode()
    {
        CCommand command = Command((CCommand.CommandType)999, WDApps.ControlPanel);
        Assert.Equal(WelbeTix.Fail, ServiceProcess.Send(ref command));
    }
}
