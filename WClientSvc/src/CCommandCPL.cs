using System;

/// <summary>
/// A status or command that the service pushes to the control panel of a session.
/// </summary>
[Serializable]
public class CCommandCPL
{
    public enum CommandType
    {
        Test,
        GetControlPanelStatus,
        StartMonitoringSessionTakeover,
        TerminateMonitoringSessionTakeover,
        OpenOptionsForm
    }

    public delegate WelbeTix dPassMe(CCommandCPL commandCPL);

    public CommandType commandType;
    public CClientExport cx;
    public COptionsMiniSet optionsMiniSet;
    public CAccountsAndConfigs accountsAndConfigs;
    public string wmsIPStr;

    public CCommandCPL(CommandType commandType)
    {
        this.commandType = commandType;
    }
}
