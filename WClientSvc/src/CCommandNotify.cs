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
        WD_CMD_CLIENT_SHUTDOWN = ExecuteShutdown,
        CancelShutdown,
        ECNT_BLOCK_SHUTDOWN = CancelShutdown,
        WAIT_FOR_MUTEX,
        WD_CMD_MUTEX_ACQUIRE = WAIT_FOR_MUTEX,
        RELEASE_MUTEX,
        WD_CMD_MUTEX_RELEASE = RELEASE_MUTEX,
        SH_CHANGE_NOTIFY,
        WD_CMD_NOTIFY_SHFLUSH = SH_CHANGE_NOTIFY,
        TILE_MESSAGE,
        WD_CMD_POST_NOTIFY_BALLOONTIP = TILE_MESSAGE,
        WD_CMD_SHOW_PROGRESS,
        WD_CMD_NOTIFY_SHCHANGENOTIFY,
        WD_CMD_EXECUTE_SCRIPT
    }

    public delegate WelbeTix dPassMe(CCommandNotify commandNotify);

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
