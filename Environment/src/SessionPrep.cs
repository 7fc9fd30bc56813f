using System;
using System.Security.Principal;

/// <summary>
/// Session checks and preparation around an exit of Windows.
/// </summary>
public static class SessionPrep
{
    /// <summary>
    /// OK when this process runs with the rights of the Administrators group (elevated under UAC).
    /// </summary>
    public static WelbeTix _GetIsUserAdmin()
    {
        WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
        return principal.IsInRole(WindowsBuiltInRole.Administrator) ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>
    /// Clears the user's requested Windows Update delay, so the exit that follows is not held up.
    /// </summary>
    public static void DoUpdateRegistry()
    {
        if (SystemPower.GetUserRequestedUpdate() != 0)
        {
            SystemPower.SetUserRequestedUpdate(0);
        }
    }
}
