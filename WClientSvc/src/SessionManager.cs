/*
 * Tracks at most one options session at a time, identified by a GUID and kept alive by a timer,
 * and decides whether a command from a client may use it. Clients resume or create a session
 * through ResumeOrCreateSession or HandleSessionTakeover, and renew it by sending the same GUID. A
 * client with another GUID is blocked while the session timer runs. The current GUID is persisted
 * as "Last Session" in the settings store so it can be restored when no session is active, and
 * closing the session removes that value. Most public methods run under an anonymous impersonation
 * that is reverted in finally.
 */
using System;

public class SessionManager
{
    /// <summary>
    /// Started by ExtendSession for the session length plus a margin, and stopped by CloseSession;
    /// while it runs, ResumeOrCreateSession blocks a command with another GUID.
    /// </summary>
    private TickTimer _sessionTimer;
    private String _sessionGuid;
    private WDApps _sessionIssuer;
    /// <summary>
    /// Set by RefuseTakeover and consumed by the next ALLOW or USE_OPTIONS takeover, which then
    /// returns RESULT_SESSION_TAKEOVER_REFUSED once. DENY, resuming from NONE and CloseSession also
    /// clear it.
    /// </summary>
    private bool _takeoverRefused;
    /// <summary>
    /// Seen here as NONE, RUNNING or COMPLETE; ExtendSession refuses to extend COMPLETE.
    /// </summary>
    public SessionStatus Status;

    public SessionManager()
        : base()
    {
        #region Method body
        try
        {
            _sessionTimer = new TickTimer();
        }
        catch (Exception exc)
        {
            throw new WDException("Session CTOR failed", exc);
        }
        #endregion Method body
    }

    public WelbeTix RefuseTakeover()
    {
        #region Method body
        FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "CSession.UserRefusesOptionsSessionTakeover");
        this._takeoverRefused = true;
        return WelbeTix.RESULT_SUCCESS;
        #endregion Method body
    }

    /// <summary>
    /// DENY always creates a new session, replacing any current one even while its timer runs. A
    /// sessionTakeover value not listed leaves the state alone and returns RESULT_SUCCESS.
    /// </summary>
    public WelbeTix HandleSessionTakeover(ref CCommand command)
    {
        #region Method body
        WelbeTix result = WelbeTix.RESULT_SUCCESS;
        CImpersonateUser impersonation = new CImpersonateUser();
        try
        {
            impersonation.ImpersonateAnonymous();
            switch (command.sessionTakeover)
            {
                case CCommand.SessionTakeover.USE_OPTIONS:
                case CCommand.SessionTakeover.ALLOW:
                    {
                        if (this._takeoverRefused)
                        {
                            this._takeoverRefused = false;
                            result = WelbeTix.RESULT_SESSION_TAKEOVER_REFUSED;
                        }
                        else
                        {
                            result = this.ResumeOrCreateSession(ref command);
                        }
                        break;
                    }
                case CCommand.SessionTakeover.DENY:
                    {
                        this._takeoverRefused = false;
                        this.CreateSession(ref command);
                        break;
                    }
            }
        }
        catch (Exception exc)
        {
            result = WelbeTix.RESULT_EXCEPTION;
            FileLogger.LogException(exc);
        }
        finally
        {
            impersonation.RevertImpersonation();
        }
        return result;
        #endregion Method body
    }

    /// <summary>
    /// With no session, a supplied GUID is restored only if it equals the persisted "Last Session".
    /// A different GUID starts a new session instead, and a failed read
    /// returns RESULT_SESSION_RESTORE_FAILED. With a session, the same GUID extends it. A different
    /// GUID is blocked while the timer runs, and after expiry it takes over.
    /// </summary>
    public WelbeTix ResumeOrCreateSession(ref CCommand command)
    {
        #region Method body
        WelbeTix result = WelbeTix.RESULT_SUCCESS;
        CImpersonateUser impersonation = new CImpersonateUser();
        try
        {
            impersonation.ImpersonateAnonymous();
            if (this.Status == SessionStatus.NONE)
            {
                this._takeoverRefused = false;
                if (string.IsNullOrEmpty(command.sessionGuidStr))
                    this.CreateSession(ref command);
                else
                {
                    string lastSession;
                    if (AppEnvironment.SettingsStore.GetRegistryValue("Last Session", out lastSession) == WelbeTix.RESULT_SUCCESS)
                    {
                        if (command.sessionGuidStr == lastSession)
                            this.RestoreSession(ref command);
                        else
                            this.CreateSession(ref command);
                    }
                    else
                        result = WelbeTix.RESULT_SESSION_RESTORE_FAILED;
                }
            }
            else
            {
                if (this._sessionGuid == command.sessionGuidStr)
                {
                    this.ExtendSession(ref command);
                }
                else
                {
                    if (this._sessionTimer.IsRunning())
                    {
                        // Tells the caller which application holds the session.
                        command.blockingCommandIssuer = this._sessionIssuer;
                        result = WelbeTix.RESULT_BLOCKED_BY_APPLICATION;
                    }
                    else
                        this.CreateSession(ref command);
                }
            }
        }
        catch (Exception exc)
        {
            result = WelbeTix.RESULT_EXCEPTION;
            FileLogger.LogException(exc);
        }
        finally
        {
            impersonation.RevertImpersonation();
        }
        return result;
        #endregion Method body
    }

    /// <summary>
    /// Unlike ResumeOrCreateSession, this blocks a different GUID whether or not the timer has
    /// expired. When there is no session, the call may create or restore one.
    /// </summary>
    public WelbeTix CheckBlockingSession(ref CCommand command)
    {
        #region Method body
        WelbeTix result = WelbeTix.RESULT_EXCEPTION;
        CImpersonateUser impersonation = new CImpersonateUser();
        try
        {
            impersonation.ImpersonateAnonymous();
            if (this.Status == SessionStatus.NONE)
            {
                result = this.ResumeOrCreateSession(ref command);
            }
            else
            {
                if (this._sessionGuid == command.sessionGuidStr)
                {
                    result = WelbeTix.RESULT_SUCCESS;
                }
                else
                {
                    result = WelbeTix.RESULT_BLOCKED_BY_APPLICATION;
                    command.blockingCommandIssuer = this._sessionIssuer;
                }
            }
        }
        catch (Exception exc)
        {
            result = WelbeTix.RESULT_EXCEPTION;
            FileLogger.LogException(exc);
        }
        finally
        {
            impersonation.RevertImpersonation();
        }
        return result;
        #endregion Method body
    }

    /// <summary>
    /// Exceptions from CloseSession are not caught here and reach the caller.
    /// </summary>
    public void CloseSessionIfMatching(CCommand command)
    {
        #region Method body
        CImpersonateUser impersonation = new CImpersonateUser();
        try
        {
            impersonation.ImpersonateAnonymous();
            if (this._sessionGuid == command.sessionGuidStr)
            {
                FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Guids Matched for session. Attempting close: " + this._sessionGuid);
                this.CloseSession();
            }
        }
        finally
        {
            impersonation.RevertImpersonation();
        }
        #endregion Method body
    }

    /// <summary>
    /// Closes the session only when its issuer is Client, ControlPanel or WMS; sessions from any
    /// other issuer are kept.
    /// </summary>
    public void CloseSessionForIssuer()
    {
        #region Method body
        CImpersonateUser impersonation = new CImpersonateUser();
        try
        {
            impersonation.ImpersonateAnonymous();
            switch (this._sessionIssuer)
            {
                case WDApps.Client:
                case WDApps.ControlPanel:
                case WDApps.WMS:
                    {
                        this.CloseSession();
                        break;
                    }
            }
        }
        finally
        {
            impersonation.RevertImpersonation();
        }
        #endregion Method body
    }

    /// <summary>
    /// Replaces any current GUID with a new one, persists it as Last Session and starts the timer.
    /// It then writes the GUID back into the command so the caller can return it. An uninitialized
    /// issuer is logged but stored anyway.
    /// </summary>
    private void CreateSession(ref CCommand command)
    {
        #region Method body
        try
        {
            this.Status = SessionStatus.RUNNING;
            this._sessionGuid = System.Guid.NewGuid().ToString();
            AppEnvironment.SettingsStore.SetRegistryValue("Last Session", this._sessionGuid);
            this.ExtendSession(ref command);
            FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Session created: " + this._sessionGuid);
            if (command.issuer == WDApps.UNINITIALIZED)
            {
                FileLogger.LogFormatted(WDLogLevel.UNEXPECTED_ERROR, "Command issuer uninitialized when creating session");
            }
            this._sessionIssuer = command.issuer;
            command.sessionGuidStr = this._sessionGuid;
        }
        catch (Exception exc)
        {
            throw new WDException("Failed to create session", exc);
        }
        #endregion Method body
    }

    /// <summary>
    /// Takes the GUID from the command; Last Session already holds that value, so it is not written
    /// again.
    /// </summary>
    private void RestoreSession(ref CCommand command)
    {
        #region Method body
        try
        {
            this.Status = SessionStatus.RUNNING;
            this._sessionGuid = command.sessionGuidStr;
            FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Last Session restored: " + this._sessionGuid);
            this.ExtendSession(ref command);
            this._sessionIssuer = command.issuer;
        }
        catch (Exception exc)
        {
            throw new WDException("Failed to restore session", exc);
        }
        #endregion Method body
    }

    /// <summary>
    /// The client is told OneMinuteTimeout, while the timer gets that plus TwentySecondTimeout, so
    /// a client that renews at the end of its advertised length still finds the session alive. If
    /// the two are one minute and twenty seconds, the timer gets 80000 ms.
    /// </summary>
    private void ExtendSession(ref CCommand command)
    {
        #region Method body
        try
        {
            if (this.Status == SessionStatus.COMPLETE)
                throw new WDException("Session status not extendable. This flag should not transfer to this class");
            command.sessionLengthMilliseconds = (int)Constants.TimingSettings.OneMinuteTimeout.TotalMilliseconds;
            int timeout = (int)Constants.TimingSettings.OneMinuteTimeout.TotalMilliseconds + (int)Constants.TimingSettings.TwentySecondTimeout.TotalMilliseconds;
            this._sessionTimer.Start(timeout, false);
        }
        catch (Exception exc)
        {
            throw new WDException("Failed to extend session length", exc);
        }
        #endregion Method body
    }

    /// <summary>
    /// When no GUID is set, this only clears _takeoverRefused, so calling it more than once does no
    /// harm. Removing Last Session stops a later command from restoring the closed GUID.
    /// </summary>
    private void CloseSession()
    {
        #region Method body
        try
        {
            this._takeoverRefused = false;
            if (!string.IsNullOrEmpty(this._sessionGuid))
            {
                string closedGuid = this._sessionGuid;
                this._sessionTimer.Stop();
                this.Status = SessionStatus.NONE;
                this._sessionGuid = string.Empty;
                AppEnvironment.SettingsStore.RemoveRegistryValue("Last Session");
                this._sessionIssuer = WDApps.UNINITIALIZED;
                FileLogger.LogFormatted(WDLogLevel.VERBOSE6, "Session deleted: " + closedGuid);
            }
        }
        catch (Exception exc)
        {
            throw new WDException("Failed to close session", exc);
        }
        #endregion Method body
    }
}
