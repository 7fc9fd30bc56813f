using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;

/// <summary>
/// Holds at most one impersonation at a time; RevertImpersonation undoes it and releases the logon
/// token.
/// </summary>
[Serializable]
public class CImpersonateUser {
  private IntPtr _token = IntPtr.Zero;
  private WindowsImpersonationContext _wic;
  private bool _isImpersonating;

  [DllImport("advapi32.dll", SetLastError = true)]
  private static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

  [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
  private extern static bool CloseHandle(IntPtr handle);

  /// <summary>
  /// Returns OK only when both the logon and the impersonation raise no exception; failures are
  /// logged rather than thrown.
  /// </summary>
  [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
  public WelbeTix LogOnAndImpersonate(String username, bool logOnAsService, String domain, String pWord) {
    WelbeTix ret = WelbeTix.OK;
    // Cleared before the call so RevertImpersonation closes only a handle obtained by this logon.
    _token = IntPtr.Zero;
    try {
      // Set before impersonating so that RevertImpersonation will attempt an Undo.
      _isImpersonating = true;
      // Call LogonUser to obtain a handle to an access token.
      bool returnValue = LogonUser(username, domain, pWord, (logOnAsService ? 9 : 2), 0, ref _token);
      if (returnValue == false) {
        String msg = "LogonUser call failed with error code : " + EventLogger.GetLastWin32ErrorMessage();
        FileLogger.LogFormatted(WDLogLevel.Error, msg);
        ret = WelbeTix.Fail;
      }
      // Create the identity with impersonation privileges
      var wi = new System.Security.Principal.WindowsIdentity(_token);
      _wic = wi.Impersonate();
    } catch (Exception ex) {
      ret = WelbeTix.Fail;
      FileLogger.LogException(ex);
    }
    return ret;
  }

  [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
  public WelbeTix ImpersonateAnonymous() {
    WelbeTix ret = WelbeTix.OK;
    try {
      _isImpersonating = true;
      // Mono takes token 0 for root, which only root may become; there the process's own token
      // asks for the same thing, running as the process's identity.
      _wic = WindowsIdentity.Impersonate(Environment.OSVersion.Platform == PlatformID.Unix ? WindowsIdentity.GetCurrent().Token : IntPtr.Zero);  // ANONYMOUS LOGON
    } catch (Exception e) {
      ret = WelbeTix.Fail;
      FileLogger.LogException(e);
    }
    return ret;
  }

  /// <summary>
  /// Safe to call repeatedly: the flag is cleared before Undo, so a second call does nothing.
  /// </summary>
  public void RevertImpersonation() {
    try {
      if (_isImpersonating) { // dont call wic.Undo() when it hasnt been initialised by a prior call to impersonate, else get exception
        _isImpersonating = false;
        _wic.Undo();
        if (_token != IntPtr.Zero) {
          CloseHandle(_token);
        }
      }
    } catch (Exception e) {
      FileLogger.LogException(e);
    }
  }
}
