using System;

/// <summary>
/// A status or command that the service pushes to the notifier of a session.
/// </summary>
[Serializable]
public class CCommandNotify
{
    public enum CommandType
    {
        Test,
        GetNotifyStatus,
        ExecuteShutdown,
        CancelShutdown,
        WAIT_FOR_MUTEX,
        RELEASE_MUTEX,
        SH_CHANGE_NOTIFY,
        TILE_MESSAGE
    }

    public delegate WelbeTix dPassMe(ref CCommandNotify commandNotify);

    public CommandType commandType;
    public CClientExport cx;
    public COptionsMiniSet optionsMiniSet;
    public CShutdownInfo shutdownInfo;
    public string mutexName;
    public string SHChangeNotify_Path;
    public string balloonTipText;
    public string balloonTipClickURL;

    public CCommandNotify(CommandType commandType)
    {
        this.commandType = commandType;
    }
}
