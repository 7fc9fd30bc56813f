using System;

/// <summary>
/// These status enums cross process boundaries, so their explicit numeric values must stay stable.
/// </summary>
[Serializable()]
public enum ClientStatus
{
    UNKNOWN_CLIENT_SERVICE_STATUS = 0,
    Ready = 1,
    Cleaning = 2,
    Stopping = 3
}

/// <summary>
/// Zero is SERVICE_UNAVAILABLE, so an unset field reads as the service being unavailable.
/// </summary>
[Serializable()]
public enum ConnectionStatus
{
    SERVICE_UNAVAILABLE = 0,
    NotConnected = 1,
    Available = 2,
    Connected = 3,
    WMS_Unreachable = 4,
    WMS_Version_Incorrect = 5,
    UNKNOWN = 6
}

/// <summary>
/// Zero means authentication failed, so a default value never grants User or Admin rights.
/// </summary>
[Serializable()]
public enum AuthStatus
{
    FAILED_TO_AUTHENTICATE_CALLING_SYSTEM = 0,
    User = 1,
    Admin = 2,
    NoAuthRequired = 3
}

[Serializable()]
public enum SessionStatus
{
    NONE = 0,
    Open = 1,
    NotAutomaticallyExtendable = 2
}

[Serializable()]
public enum ClientInstallerStatus
{
    None = 0,
    ServerIsPreparingToSendInstallerFile = 1,
    Downloaded = 2,
    Installing = 3
}

/// <summary>
/// Provides remote service methods from Client to Server.
/// </summary>
public interface IRServerObject_Client
{
    /// <summary>
    /// Execute a command.
    /// </summary>
    /// <param name="c">The command to be executed.</param>
    WelbeTix Command(ref CCommand c);
}

/// <summary>
/// Provides remote service methods from Client to Server.
/// </summary>
public interface IRServerObject_User
{
    /// <summary>
    /// Sends a command to be executed.
    /// </summary>
    /// <param name="commandCPL">The control panel command to be executed.</param>
    WelbeTix Update_ControlPanel(ref CCommandCPL commandCPL);

    /// <summary>
    /// Shows the Jalmerix control panel.
    /// </summary>
    WelbeTix Show();

    /// <summary>
    /// Sends a command to be executed.
    /// </summary>
    /// <param name="commandNotify">The notif command to be executed.</param>
    WelbeTix Update_Notify(ref CCommandNotify commandNotify);
}

/// <summary>
/// Both WMS transports expose the same Update signature; the ref parameter lets the export be
/// returned changed.
/// </summary>
public interface IRServerObject_WMS_HTTP
{
    /// <summary>
    /// Updates the export (WMS->client).
    /// </summary>
    /// <param name="cx">The export object to be posted.</param>
    WelbeTix Update(ref CClientExport cx);

}

public interface IRServerObject_WMS_IPC
{
    WelbeTix CommandWMS(ref CCommandWMS commandWMS);
}

public interface IRServerObject_WMS_TCP
{
    /// <summary>
    /// Updates the export (WMS->client).
    /// </summary>
    /// <param name="cx">The export object to be posted.</param>
    WelbeTix Update(ref CClientExport cx);

}
