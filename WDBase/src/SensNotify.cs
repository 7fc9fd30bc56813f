/// <summary>
/// Event-handler delegate types, each taking a sender and one of three argument types:
/// SensLogonEventArgs, SensLogon2EventArgs or SENSOnNowEventArgs.
/// </summary>
public delegate void LogonHandler(object sender, SensLogonEventArgs args);
public delegate void Logon2Handler(object sender, SensLogon2EventArgs args);
/// <summary>
/// Has the same signature as Logon2Handler but is a separate delegate type, so an instance of one
/// cannot be assigned to the other without wrapping.
/// </summary>
public delegate void UserLogonHandler(object sender, SensLogon2EventArgs args);
public delegate void UserLogoffHandler(object sender, SensLogon2EventArgs args);
public delegate void ScreenUnlockHandler(object sender, SensLogonEventArgs args);
public delegate void LogonStartHandler(object sender, SensLogonEventArgs args);
public delegate void Logon2StartHandler(object sender, SensLogon2EventArgs args);
public delegate void LogonStopHandler(object sender, SensLogonEventArgs args);
public delegate void Logon2EndHandler(object sender, SensLogon2EventArgs args);
public delegate void LogonEndHandler(object sender, SensLogonEventArgs args);
public delegate void OnNowNotifyHandler(object sender, SENSOnNowEventArgs args);
public delegate void LogonDoneHandler(object sender, SensLogonEventArgs args);
public delegate void LogonAbortHandler(object sender, SensLogonEventArgs args);
/// <summary>
/// Matches OnNowNotifyHandler's signature, but as a separate type it is not assignable to it.
/// </summary>
public delegate void OnNowEventHandler(object sender, SENSOnNowEventArgs args);
