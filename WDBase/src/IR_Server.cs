using System;

/// <summary>
/// These status enums cross process boundaries, so their explicit numeric values must stay stable.
/// </summary>
[Serializable()]
public enum ClientStatus
{
    UNKNOWN_CLIENT_SERVICE_STATUS = 0,
    Ready = 1,
    READY = Ready,
    IDLE = Ready,
    INITIALISED = Ready,
    ECS_IDLE = Ready,
    STATUS_INITIALIZATION = Ready,
    Cleaning = 2,
    POST_CLEANING = Cleaning,
    Worker = Cleaning,
    STARTED = Cleaning,
    STOPPED = Stopping,
    ECS_OPERATION_IN_PROGRESS = Cleaning,
    STATUS_COMPLETED = Cleaning,
    Stopping = 3,
    STATUS_CLEANING = Stopping
}

/// <summary>
/// Zero is SERVICE_UNAVAILABLE, so an unset field reads as the service being unavailable.
/// </summary>
[Serializable()]
public enum ConnectionStatus
{
    SERVICE_UNAVAILABLE = 0,
    SERVICE_ERROR = SERVICE_UNAVAILABLE,
    NotConnected = 1,
    Disconnected = NotConnected,
    Local = NotConnected,
    Disabled = NotConnected,
    DISCONNECTED = NotConnected,
    Available = 2,
    NotRegistered = Available,
    CONNECTED_VERIFYING = Available,
    Connected = 3,
    CONNECTED_ESTABLISHED = Connected,
    WMS_Unreachable = 4,
    ServerChanged = WMS_Unreachable,
    ESTABLISHED_UNREACHABLE = WMS_Unreachable,
    WMS_Version_Incorrect = 5,
    ServerIncompatible = WMS_Version_Incorrect,
    ERROR = WMS_Version_Incorrect,
    UNKNOWN = 6,
    MAX_STATES = UNKNOWN,
    Discovery = UNKNOWN
}

/// <summary>
/// Zero means authentication failed, so a default value never grants User or Admin rights.
/// </summary>
[Serializable()]
public enum AuthStatus
{
    FAILED_TO_AUTHENTICATE_CALLING_SYSTEM = 0,
    ANONYMOUS = FAILED_TO_AUTHENTICATE_CALLING_SYSTEM,
    Invalid = FAILED_TO_AUTHENTICATE_CALLING_SYSTEM,
    User = 1,
    CALLER_AUTH_USER = User,
    Admin = 2,
    CALLER_AUTH_ADMIN = Admin,
    NoAuthRequired = 3,
    CALLER_AUTH_SYSTEM = NoAuthRequired
}

[Serializable()]
public enum SessionStatus
{
    NONE = 0,
    Open = 1,
    RUNNING = Open,
    NotAutomaticallyExtendable = 2,
    COMPLETE = NotAutomaticallyExtendable
}

[Serializable()]
public enum ClientInstallerStatus
{
    None = 0,
    IDLE = None,
    ServerIsPreparingToSendInstallerFile = 1,
    TOO_SOON_TO_RETRY = ServerIsPreparingToSendInstallerFile,
    Downloaded = 2,
    EXE_DOWNLOADED = Downloaded,
    Installing = 3,
    EXE_EXECUTED = Installing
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
