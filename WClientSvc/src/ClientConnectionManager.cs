/*
 * Keeps this client service linked to a management server found on the network and pushes status
 * to the control panel and notify applications running in each user session. The constructor opens
 * three registry-backed stores: control panel ports and notify ports, each keyed by session ID,
 * and failure counts keyed by port name. It also creates the remoting clients and registers a scan
 * callback that calls UpdateConnection when a scan packet names the stored server GUID.
 * UpdateConnection moves Status through discovery (DiscoverServer) to sending the client export
 * (DoControlSettingsChange); while no GUID is stored, a seek timer keeps queuing full updates onto
 * the thread pool through QueueUpdate and RunUpdateWork. localLockObject is held around
 * lastGuidStr, lastSeenIP and the seek timer, while ClientCore.StatusLock is held around the
 * shared ClientCore.ClientStatusInfo.
 */
using System;
using WDRemoting;
using System.Net;
using System.Threading;
using System.Collections.Generic;

public class ClientConnectionManager : IDisposable
{
    /// <summary>
    /// Maps session ID strings to control panel port names; SendControlPanelCommand runs each key
    /// through Convert.ToInt32, so every key must be a decimal integer.
    /// </summary>
    public RegistryHashStore ControlPanelPorts;
    /// <summary>
    /// Maps session ID strings to notify port names; each entry is read by SendNotifyCommand and
    /// looked up again per session by InternalUpdateNotifyPanel.
    /// </summary>
    public RegistryHashStore NotifyPorts;
    /// <summary>
    /// Keyed by port name, not by session, with the number of failed pushes stored as a decimal
    /// string; an entry is removed on the next successful push to that port or when its session is
    /// deleted.
    /// </summary>
    public RegistryHashStore FailurePorts;
    /// <summary>
    /// Used only by ResetLocalRemoting, which restarts it.
    /// </summary>
    private LocalRemoting transientForcedCheckTcpClient;
    /// <summary>
    /// TCP listener whose bound port is copied into ClientStatusInfo.clientPortTCP by
    /// StartTcpServer.
    /// </summary>
    private TcpRemoting tcpPingClient;
    /// <summary>
    /// Set only by StartTcpServer and StopTcpServer; StartSeekPing refuses to create the seek timer
    /// while this is false.
    /// </summary>
    public bool TcpServerRunning;
    public ScanServer NetworkScanner;
    /// <summary>
    /// Before each send, pointed at the address and port that the last successful discovery
    /// produced.
    /// </summary>
    private UpdateSender tcpSendUpdateToServer;
    private WDLockObject localLockObject;
    /// <summary>
    /// Non-null only while seeking; StartSeekPing creates it only when it is null, so repeated
    /// calls never stack a second timer.
    /// </summary>
    private TickTimer failureSeekerPing;
    /// <summary>
    /// Server GUID seen on the previous UpdateConnection call. It starts as "", so the first
    /// non-empty GUID already counts as a changed server.
    /// </summary>
    private string lastGuidStr;
    /// <summary>
    /// Written only by DiscoverServer from a matching, compatible response; stays null until the
    /// first such response.
    /// </summary>
    private IPAddress lastSeenIP;
    /// <summary>
    /// Server TCP port taken from that same response and used as the target of
    /// DoControlSettingsChange.
    /// </summary>
    private int startTcpServerPort;
    public ConnectionStatus Status;
    /// <summary>
    /// Makes DisposeCore run its body at most once.
    /// </summary>
    private bool executedDispose = false;

    #region class constructor
    //Constructor
    public ClientConnectionManager()
    {
        // Any exception is logged and swallowed, so the manager is still returned, and every field
        // assigned after the failing step stays null.
        try
        {
            localLockObject = new WDLockObject();

            ControlPanelPorts = new RegistryHashStore(Constants.RegistryPaths.LocalMachineRoot, AppEnvironment.AppRegistryPath + @"\CPP", true);
            NotifyPorts = new RegistryHashStore(Constants.RegistryPaths.LocalMachineRoot, AppEnvironment.AppRegistryPath + @"\NP", true);
            FailurePorts = new RegistryHashStore(Constants.RegistryPaths.LocalMachineRoot, AppEnvironment.AppRegistryPath + @"\FP", true);
            tcpPingClient = new TcpRemoting();
            transientForcedCheckTcpClient = new LocalRemoting();
            tcpSendUpdateToServer = new UpdateSender();

            using (LockScope.Acquire(localLockObject))
            {
                Status = ConnectionStatus.Disconnected;
                lastGuidStr = "";
            }

            NetworkScanner = new ScanServer();

            // The handler is registered on ScanServer itself rather than on NetworkScanner; scan
            // packets reach EventWmsMsgReceivedStatic with the GUID they carry.
            ScanServer.AddScanHandler(new StringResultCallback(EventWmsMsgReceivedStatic));

            // ScanForServer returns WORKING_OK without starting anything when admin control is
            // off, so the warning appears only when NetworkScanner.Start actually fails.
            if (ScanForServer() != WelbeTix.WORKING_OK)
            {
                FileLogger.LogFormatted(WDLogLevel.Warning, "Failed to start network scan server - check TCP/IP Network configuration of local machine");
            }
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
        }
    }
    #endregion class constructor

    #region class destructor
    // Implement IDisposable.
    void IDisposable.Dispose()
    {
        DisposeCore(true);
    }

    protected virtual void DisposeCore(bool disposing)
    {
        // The flag is set before any cleanup, so a second Dispose, or the finalizer running after
        // a failed Dispose, does nothing.
        if (!executedDispose)
        {
            executedDispose = true;

            // The finalizer passes false, so it only marks the object disposed and touches no
            // other managed member.
            if (disposing)
            {
                // StopSeekPing and StopTcpServer each catch and log their own exceptions, so
                // cleanup continues to the scanner even if one of them fails.
                StopSeekPing();
                StopTcpServer();

                if (transientForcedCheckTcpClient != null)
                    transientForcedCheckTcpClient = null;

                if (tcpPingClient != null)
                    tcpPingClient = null;

                if (tcpSendUpdateToServer != null)
                    tcpSendUpdateToServer = null;

                if (NetworkScanner != null)
                {
                    ((IDisposable)NetworkScanner).Dispose();
                    NetworkScanner = null;
                }

                // Finalization is suppressed only on the explicit Dispose path, because the
                // finalizer has nothing left to do after a full cleanup.
                GC.SuppressFinalize(this);
            }
        }
    }

    ~ClientConnectionManager()
    {
        DisposeCore(false);
    }
    #endregion class destructor

    #region methods for startup related items

    /// <summary>
    /// Starts the network scan listener only when the WMS_CONNECT admin-control flag is on. When
    /// the flag is off it returns WORKING_OK, so a disabled feature is not reported as a failure.
    /// </summary>
    public WelbeTix ScanForServer()
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        bool adminControl;

        ClientCore.AccountSidResolver.Get(STokens.WMS_CONNECT, out adminControl);

        if (!adminControl)
        {
            return result;
        }

        result = NetworkScanner.Start();

        return result;
    }

    public void ResetLocalRemoting()
    {
        transientForcedCheckTcpClient.Restart();
    }

    /// <summary>
    /// If tcpPingClient.Start throws, TcpServerRunning stays false and the exception reaches the
    /// caller; ReconcileTcpServer catches it.
    /// </summary>
    public void StartTcpServer()
    {
        tcpPingClient.Start();
        // The port is read after Start() has started the listener, so the shadowed value is the one
        // actually bound.
        TcpServerRunning = true;

        // update local option shadow
        ClientCore.ClientStatusInfo.clientPortTCP = ((ITcpRemoting)tcpPingClient).BoundPort;
    }

    /// <summary>
    /// Reconciles the TCP listener with the admin-control option. A valid stored key overrides the
    /// option and forces the listener off.
    /// </summary>
    public WelbeTix ReconcileTcpServer()
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            bool adminControl;

            ClientCore.AccountSidResolver.Get(STokens.WMS_CONNECT, out adminControl);

            CClientStatus localCpl = null;
            using (LockScope.Acquire(ClientCore.StatusLock))
                EventLogger.DeepCopy<CClientStatus>(ClientCore.ClientStatusInfo, out localCpl);

            if (ClientCore.ValidateStoredKey() == WelbeTix.WORKING_OK)
            {
                adminControl = false;
            }

            // Only one of the two branches can run. With admin control on and no listener, the
            // listener is stopped and then started. With a listener running and admin control off,
            // both the listener and the seek timer are stopped, since the timer requires the
            // listener.
            if (adminControl && !TcpServerRunning)
            {
                StopTcpServer();
                StartTcpServer();
            }
            if (TcpServerRunning && !adminControl)
            {
                StopTcpServer();
                StopSeekPing();
            }
        }
        catch (Exception v)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(v);
        }

        return result;
    }
    #endregion methods for startup related items

    #region Transmit Forced Check
    /// <summary>
    /// TcpServerRunning is cleared only when Stop returns normally. If Stop throws, the flag stays
    /// true and NONE_CAN_CONTINUE is returned.
    /// </summary>
    public WelbeTix StopTcpServer()
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            ((ITcpRemoting)tcpPingClient).Stop();

            TcpServerRunning = false;
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Asks the network for servers and records the address and TCP port of the one whose GUID
    /// matches the stored one. SERVER_NOT_FOUND is returned when no matching response arrives,
    /// WORKING_OK when a match passes the minimum-version check, and INCOMPATIBLE_SERVER when it
    /// fails that check.
    /// </summary>
    public WelbeTix DiscoverServer(DiscoveryRequest.RequestType reqT, CClientStatus cpl)
    {
        WelbeTix result = WelbeTix.SERVER_NOT_FOUND;

        try
        {
            string myGuidStr;

            // The GUID is copied under StatusLock so that the comparisons below use one consistent
            // value for the whole method.
            using (LockScope.Acquire(ClientCore.StatusLock))
                EventLogger.DeepCopy<string>(ClientCore.ClientStatusInfo.wmsGuidStr, out myGuidStr);

            DiscoveryFinder finder = new DiscoveryFinder();
            List<DiscoveryResponse> responses;

            switch (reqT)
            {
                // Ping and version requests are tried up to 3 rounds. The loop ends early once a
                // round yields WORKING_OK, or at once on INCOMPATIBLE_SERVER.
                case DiscoveryRequest.RequestType.ServerPing:
                case DiscoveryRequest.RequestType.ServerVersion:

                    int attempt = 0;

                    while (result != WelbeTix.WORKING_OK && attempt < 3)
                    {
                        attempt++;

                        finder.FindServers(reqT, cpl, myGuidStr, out responses);

                        foreach (DiscoveryResponse response in responses)
                        {
                            // Responses from other servers are ignored. Within one round the last
                            // matching response decides result, and the address when that response
                            // is compatible.
                            if (response.wmsGuidStr == myGuidStr)
                            {
                                if (CVersionData.GetMinimumServerVersion().IsArgumentVersionUpToDateWithThisOne(response.wmsVersion) == WelbeTix.WORKING_OK)
                                {
                                    using (LockScope.Acquire(localLockObject))
                                    {
                                        // lastSeenIP and startTcpServerPort are written together
                                        // under localLockObject, so readers that take the same
                                        // lock always see a matching pair.
                                        lastSeenIP = response.wmsIp;
                                        startTcpServerPort = response.wmsTCPPort;
                                        result = WelbeTix.WORKING_OK;
                                    }
                                }
                                else
                                {
                                    FileLogger.LogFormatted(WDLogLevel.Warning, "Incompatible server found at: " + response.wmsIp + ". Please upgrade the server software");
                                    result = WelbeTix.INCOMPATIBLE_SERVER;
                                }
                            }
                        }

                        // Retrying cannot change an incompatible server's version, so the loop
                        // stops here instead of using up its remaining rounds.
                        if (result == WelbeTix.INCOMPATIBLE_SERVER)
                            break;

                        if (result != WelbeTix.WORKING_OK)
                        {
                            FileLogger.LogFormatted(WDLogLevel.Detail, "Server discovery no response for server: {0} attempt: {1}", myGuidStr, attempt);
                        }
                    }

                    break;

                // Any other request type (for example ServerDiscovery) is sent once and its
                // responses are not read, so result stays SERVER_NOT_FOUND unless an exception
                // occurs.
                default:
                    finder.FindServers(reqT, cpl, myGuidStr, out responses);
                    break;
            }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Starts the periodic seek timer, whose tick handler is PerformAutodetect, and sets
    /// ClientStatusInfo.seeking. Nothing happens if a timer already exists, or if the TCP listener
    /// is not running; the second case is logged.
    /// </summary>
    public WelbeTix StartSeekPing()
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            using (LockScope.Acquire(localLockObject))
            {
                if (failureSeekerPing == null)
                {
                    if (TcpServerRunning)
                    {
                        // The seeking flag is set under StatusLock while localLockObject is also
                        // held; StopSeekPing takes the two locks in the same order.
                        using (LockScope.Acquire(ClientCore.StatusLock))
                            ClientCore.ClientStatusInfo.seeking = true;

                        failureSeekerPing = new TickTimer();

                        failureSeekerPing.AddTickHandler(new ResultCallback(PerformAutodetect));

                        failureSeekerPing.Start(60000, true);

                    }
            		else
            		{
            			FileLogger.LogFormatted(WDLogLevel.Detail, "Avoided starting SeekPing because TCP RServer is not running");
            		}
            	}
            }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Clears the seeking flag, stops the timer and drops it, so the next StartSeekPing builds a
    /// fresh one; when no timer exists it does nothing and returns WORKING_OK.
    /// </summary>
    public WelbeTix StopSeekPing()
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            using (LockScope.Acquire(localLockObject))
            {
                if (failureSeekerPing != null)
                {
                    using (LockScope.Acquire(ClientCore.StatusLock))
                        ClientCore.ClientStatusInfo.seeking = false;

                    failureSeekerPing.Stop();

                    failureSeekerPing = null;
                }
            }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// The message travels to the targets inside the ClientStatusInfo copy that
    /// InternalGetClientExport makes, so it must be stored before the update is queued.
    /// </summary>
    public WelbeTix QueueUpdateWithStatus(string statusMsg)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            ClientCore.ClientStatusInfo.statusMsg = statusMsg;

            CWhoToUpdate whoToUpdate = new CWhoToUpdate(true, true, true);

            result = QueueUpdate(whoToUpdate);
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Returns WORKING_OK as soon as the work item is queued; the outcome of the work itself is
    /// only logged, inside RunUpdateWork and the methods it calls.
    /// </summary>
    public WelbeTix QueueUpdate(CWhoToUpdate w)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            WaitCallback asyncCall = new WaitCallback(RunUpdateWork);
            
            ThreadPool.QueueUserWorkItem(asyncCall,w);
        
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Runs on a thread-pool thread with a CWhoToUpdate as state. The server connection is updated
    /// first, then the control panel and then the notify applications, so the later targets receive
    /// the status that UpdateConnection produced.
    /// </summary>
    public void RunUpdateWork(object state)
    {
        try
        {
            CWhoToUpdate w = (CWhoToUpdate)state;

            if (w.wms) UpdateConnection();
            if (w.controlPanel)
            {
                CCommandCPL c = new CCommandCPL(CCommandCPL.CommandType.GetControlPanelStatus);
                SendControlPanelCommand(c);
            }
            if (w.notify)
            {
                CCommandNotify n = new CCommandNotify(CCommandNotify.CommandType.GetNotifyStatus);
                SendNotifyCommand(n);
            }
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
        }
    }

    #endregion Transmit Forced Check

    #region handling commands to CPL and Notify

    /// <summary>
    /// Builds the command once and pushes it to every registered control panel session while
    /// impersonating the anonymous account; impersonation is reverted in finally. The returned
    /// result is that of the last session pushed, or WORKING_OK when no sessions are registered.
    /// </summary>
    public WelbeTix SendControlPanelCommand(CCommandCPL commandCPL)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        CImpersonateUser imp = new CImpersonateUser();

        try
        {
            imp.ImpersonateAnonymous();

            FillCommandCPL(ref commandCPL);

            WD_HASH_SS __sessions;

            ControlPanelPorts.GetHash(out __sessions);

            foreach (KeyValuePair<string, string> kvp in __sessions)
            {
                // A key that is not an integer throws here, which skips all remaining sessions and
                // returns NONE_CAN_CONTINUE through the catch below.
                int sessionID = Convert.ToInt32(kvp.Key);

                string portName = kvp.Value;

                // A blank port name likewise aborts the loop for every remaining session.
                if (String.IsNullOrEmpty(portName))
                    throw new WDException("Blank portName for session: " + sessionID.ToString());

                CommandRemoting comCP = new CommandRemoting();

                ((IRemotingSession)comCP).PrepareChannel();

                if (commandCPL.accountsAndConfigs == null)
                    throw new WDException("Update control panel all found null accountsAndConfigs");

                string status = commandCPL.cx.StatusInfo.clientStatus.ToString();

                result = comCP.Push(portName, commandCPL);

                // While cleaning is paused, push results leave failure counts alone, so no session
                // is deleted during that time.
                if (ClientCore.IsCleaningPaused)
                {
                    continue;
                }

                // A success clears the port's failure count; a failure adds one to it, and
                // FailedPortAdd deletes the session once the count reaches 3.
                if (result == WelbeTix.WORKING_OK)
                {
                    // if successful: reset failCounter for this port
                    FailedPortEmpty(portName);
                }
                else
                {
                    FailedPortAdd(sessionID, portName, WDApps.ControlPanel);
                }
            }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }
        finally
        {
            imp.RevertImpersonation();
        }

        return result;

    }

    /// <summary>
    /// Broadcasts one filled notify command to every session in NotifyPorts.
    /// InternalUpdateNotifyPanel catches its own errors, so a failure in one session does not stop
    /// the loop, though a non-integer key still does.
    /// </summary>
    public void SendNotifyCommand(CCommandNotify commandNotify)
    {
        CImpersonateUser imp = new CImpersonateUser();

        try
        {
            imp.ImpersonateAnonymous();

            FillCommandNotify(ref commandNotify);

            WD_HASH_SS __sessions;
            NotifyPorts.GetHash(out __sessions);

            foreach (KeyValuePair<string, string> kvp in __sessions)
            {
                int sessionID = Convert.ToInt32(kvp.Key);

                InternalUpdateNotifyPanel(commandNotify, sessionID);
            }
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
        }
        finally
        {
            imp.RevertImpersonation();
        }
    }

    /// <summary>
    /// Pushes to a single session without going through the session loop. A session with no
    /// registered port, or a blank one, returns WORKING_OK with nothing sent.
    /// </summary>
    public WelbeTix SendNotifyToSession(CCommandNotify commandNotify, int sessionID)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            FillCommandNotify(ref commandNotify);

            result = InternalUpdateNotifyPanel(commandNotify, sessionID);
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
            result = WelbeTix.NONE_CAN_CONTINUE;
        }

        return result;
    }

    public void SendShutdownInfo(CShutdownInfo shutdownInfo)
    {
        try
        {
            CCommandNotify commandNotify = new CCommandNotify(CCommandNotify.CommandType.ExecuteShutdown);

            WelbeTix result;

            // The copy is made under StatusLock, and the later sends read the sessionID from the
            // copy, so the command is independent of the caller's object.
            using (LockScope.Acquire(ClientCore.StatusLock))
            {
                FileLogger.LogFormatted(WDLogLevel.Detail, "Assigning shutdown setting to Notify: {0} sending to sessionID: {1}", shutdownInfo.shutdownSetting, shutdownInfo.sessionID);

                EventLogger.DeepCopy<CShutdownInfo>(shutdownInfo, out commandNotify.shutdownInfo);
            }

            result = WelbeTix.WORKING_OK;

            // Families below 2, the branch logged as XP, broadcast to every notify session; all
            // other families send only to the session named in shutdownInfo.
            if ((int)AppEnvironment.OsInfo.Family < 2)
            {
                FileLogger.LogFormatted(WDLogLevel.Detail, "XP, signalling all Notifiers");

                // The pause flag is set before the broadcast, so failures from this very broadcast
                // do not count toward deleting any session.
                if (shutdownInfo.shutdownSetting == ShutdownSetting.PauseCleaning)
                {
                    ClientCore.IsCleaningPaused = true;
                }

                SendNotifyCommand(commandNotify);
            }
            else
            {
                // A failure here is logged at Detail level only and is not passed on to the
                // caller.
                result = SendNotifyToSession(commandNotify, commandNotify.shutdownInfo.sessionID);

                if (result != WelbeTix.WORKING_OK)
                {
                    FileLogger.LogFormatted(WDLogLevel.Detail, "Failed to send ExecuteShutdown update to Notify application which started cleaning in session {0} : {1}. This may be normal if the user Has Forced Logoff during logoff cleaning", commandNotify.shutdownInfo.sessionID.ToString(), result.ToString());
                }
            }
        }
        catch (Exception i)
        {
            FileLogger.LogException(new WDException("U_N_ESS", i));
        }
    }

    /// <summary>
    /// Pushes commandNotify to the port registered for sessionID and updates that port's failure
    /// count.
    /// </summary>
    private WelbeTix InternalUpdateNotifyPanel(CCommandNotify commandNotify, int sessionID)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            string portName;

            // The pending message is taken once and cleared, so in a broadcast only the first
            // session pushed receives it.
            if (!String.IsNullOrEmpty(ClientCore.PendingMessage))
            {
                commandNotify.cx.StatusInfo.clipBoardCleanDueForAccountName = ClientCore.PendingMessage;
                ClientCore.PendingMessage = null;
            }

            // A session without a port entry, or with a blank one, returns WORKING_OK without
            // pushing and without changing any failure count.
            if (NotifyPorts.GetRegistryValue(sessionID.ToString(), out portName) != WelbeTix.WORKING_OK)
            {
                FileLogger.LogFormatted(WDLogLevel.Detail,"No portName available for session {0}", sessionID);
                return result;
            }
            else
            {
                if (String.IsNullOrEmpty(portName))
                {
                    FileLogger.LogFormatted(WDLogLevel.Warning, "Blank portname for session {0}", sessionID);
                    return result;
                }
                else
                {
                    CommandRemoting comN = new CommandRemoting();

                    ((IRemotingSession)comN).PrepareChannel();

                    result = comN.Push(portName, commandNotify);

                    if (ClientCore.IsCleaningPaused)
                    {
                        return result;
                    }

                    if (result == WelbeTix.WORKING_OK)
                    {
                        // if successful: reset failCounter for this port
                        FailedPortEmpty(portName);
                    }
                    else
                    {
                        FailedPortAdd(sessionID, portName, WDApps.Notify);
                    }
                }
            }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Fills the caller's command in place with a fresh client export, the mini option set, the
    /// last discovered server IP and the account configuration. A null command throws, and the
    /// exception is logged and returned as NONE_CAN_CONTINUE.
    /// </summary>
    public WelbeTix FillCommandCPL(ref CCommandCPL commandCPL)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            CAccountsAndConfigs accountsAndConfigs;

            if (commandCPL == null)
                throw new WDException("Null object received commandCPL");

            InternalGetClientExport(out commandCPL.cx);

            ClientCore.LoadMiniOptions(out commandCPL.optionsMiniSet);

            using (LockScope.Acquire(localLockObject))
            {
                // Before any successful discovery, wmsIPStr keeps whatever value the command
                // already held.
                if (lastSeenIP != null)
                {
                    commandCPL.wmsIPStr = lastSeenIP.ToString();
                }
            }

            ClientCore.AccountSidResolver.GetAccountsAndConfigs(out accountsAndConfigs);

            commandCPL.accountsAndConfigs = accountsAndConfigs;

            ClientCore.LoadMiniOptions(out commandCPL.optionsMiniSet);
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Fills the option set and client export only; unlike FillCommandCPL, it adds no server IP and
    /// no account data.
    /// </summary>
    public WelbeTix FillCommandNotify(ref CCommandNotify commandNotify)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            ClientCore.LoadMiniOptions(out commandNotify.optionsMiniSet);

            InternalGetClientExport(out commandNotify.cx);
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Produces a snapshot for one send. The connection status is refreshed first and then copied
    /// under StatusLock. LastCleanedResults is handed over and cleared, so only the next export
    /// carries it. On failure clientExport may be null or only partly filled.
    /// </summary>
    private WelbeTix InternalGetClientExport(out CClientExport clientExport)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        clientExport = null;

        try
        {
            clientExport = new CClientExport();
            clientExport.tcpDataOrNull = null;

            ClientCore.UpdateConnectionStatus();
            using (LockScope.Acquire(ClientCore.StatusLock))
                EventLogger.DeepCopy<CClientStatus>(ClientCore.ClientStatusInfo, out clientExport.StatusInfo);

            if (ClientCore.LastCleanedResults != null)
            {
                clientExport.lastCleanedResults = ClientCore.LastCleanedResults;

                ClientCore.LastCleanedResults = null;
            }

            clientExport.sessionStatus = ClientCore.ServerLink.Status;
        }
        catch(Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }
    #endregion handling commands to CPL and Notify

    #region sending commands
    /// <summary>
    /// Decides whether the server link is enabled and, if it is, runs discovery as Status requires
    /// and then sends the client export. Status ends as Disabled, Discovery, ServerChanged,
    /// ServerIncompatible or Connected. The result starts as NONE_CAN_CONTINUE, so a path that
    /// neither discovers nor sends returns that value.
    /// </summary>
    public WelbeTix UpdateConnection()
    {
        WelbeTix result = WelbeTix.NONE_CAN_CONTINUE;

        CImpersonateUser imp = new CImpersonateUser();

        try
        {
            imp.ImpersonateAnonymous();

            bool adminControlActive = false;
            ClientCore.AccountSidResolver.Get(STokens.WMS_CONNECT, out adminControlActive);

            using (LockScope.Acquire(ClientCore.StatusLock))
            {
            }

            // As in ReconcileTcpServer, a valid stored key overrides the admin-control option and
            // disables the server link.
            if (ClientCore.ValidateStoredKey() == WelbeTix.WORKING_OK)
                adminControlActive = false;

            if (adminControlActive)
            {
                CClientStatus xz;
                using (LockScope.Acquire(ClientCore.StatusLock))
                    EventLogger.DeepCopy<CClientStatus>(ClientCore.ClientStatusInfo, out xz);

                DiscoveryRequest.RequestType reqT;

                // With no GUID stored, discovery and seeking begin. Because DiscoverServer does
                // not read ServerDiscovery responses, Status stays Discovery and nothing is sent,
                // so the seek timer keeps retrying.
                if (String.IsNullOrEmpty(xz.wmsGuidStr))
                {
                    reqT = DiscoveryRequest.RequestType.ServerDiscovery;

                    StartSeekPing();

                    Status = ConnectionStatus.Discovery;
                }
                else
                {
                    // With a GUID stored, only the version check is needed and the seek timer
                    // stops.
                    reqT = DiscoveryRequest.RequestType.ServerVersion;

                    StopSeekPing();
                }

                using (LockScope.Acquire(localLockObject))
                {
                    // if the server changed
                    if (!String.IsNullOrEmpty(xz.wmsGuidStr))
                    {
                        // For example, after startup lastGuidStr is "", so a stored GUID "X" sets
                        // ServerChanged and forces a fresh DiscoverServer before any send.
                        if (lastGuidStr != xz.wmsGuidStr)
                            Status = ConnectionStatus.ServerChanged;
                    }

                    lastGuidStr = xz.wmsGuidStr;
                }

                // Connected skips discovery. A failed discovery that is not an
                // incompatibility leaves the state as it was, so the next call tries again.
                switch (Status)
                {
                    case ConnectionStatus.Discovery:
                    case ConnectionStatus.ServerChanged:
                    case ConnectionStatus.ServerIncompatible:
                    case ConnectionStatus.Disconnected:

                        result = DiscoverServer(reqT, xz);

                        if (result == WelbeTix.WORKING_OK)
                        {
                            Status = ConnectionStatus.Connected;
                        }
                        else
                        {
                            if (result == WelbeTix.INCOMPATIBLE_SERVER)
                            {
                                Status = ConnectionStatus.ServerIncompatible;
                            }
                        }

                        break;

                }

                // if not connected - let the SEEKER handle it!
                if (Status == ConnectionStatus.Connected)
                {
                    // A failed send sets ServerChanged, so the next call runs discovery again
                    // instead of reusing the stored address.
                    result = DoControlSettingsChange();

                    if (result != WelbeTix.WORKING_OK)
                    {
                        Status = ConnectionStatus.ServerChanged;
                    }
                }
            }
            else
            {
                // Admin control off, or a valid stored key, leaves the link Disabled without any
                // network traffic.
                result = WelbeTix.NONE_CAN_CONTINUE;
                Status = ConnectionStatus.Disabled;
            }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }
        finally
        {
            imp.RevertImpersonation();
        }

        return result;
    }

    /// <summary>
    /// Sends one client export to the server found by the last discovery, at lastSeenIP and
    /// startTcpServerPort. It runs only after UpdateConnection reached Connected, which is the
    /// state in which lastSeenIP has been set.
    /// </summary>
    private WelbeTix DoControlSettingsChange()
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            CClientExport cx;
            InternalGetClientExport(out cx);

            string serverIPStr;

            using (LockScope.Acquire(localLockObject))
                serverIPStr = lastSeenIP.ToString();

            // The backup is cleared only after a successful send, so if the send fails,
            // that backup is resent.
            CBackupData sentBackup = ClientCore.BackupData;
            if (sentBackup != null)
            {
                cx.backupData = sentBackup;
            }

            ((IUpdateTransmitter)tcpSendUpdateToServer).SetServer(serverIPStr, startTcpServerPort);
            result = tcpSendUpdateToServer.SendUpdate(ref cx);

            // The ReferenceEquals check clears the backup only if ClientCore.BackupData was not
            // replaced during the send; a newer backup is kept for the next send.
            if (result == WelbeTix.WORKING_OK && sentBackup != null && Object.ReferenceEquals(ClientCore.BackupData, sentBackup))
                ClientCore.BackupData = null;

           if (result != WelbeTix.WORKING_OK)
           {
                FileLogger.LogFormatted(WDLogLevel.Info, "WMS Update transmission failed: " + result.ToString());
           }

           // cx is passed to SendUpdate by ref, and this flag is read after the send, so it
           // reflects what SendUpdate left in cx.
           if (cx.serverIsPreparingToSendInstallerFile == true)
           {
               ClientCore.Commands.MarkInstallerPending();
           }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Tick handler of the seek timer. It queues a full update for the server, the control panel
    /// and notify, so the work itself runs on a pool thread.
    /// </summary>
    private WelbeTix PerformAutodetect()
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            QueueUpdate(new CWhoToUpdate(true, true, true));
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    #endregion sending commands

    #region failed ports

    /// <summary>
    /// Clears the failure count of one port; ports with no count are handled by
    /// RemoveRegistryValue.
    /// </summary>
    private void FailedPortEmpty(string portName)
    {
        try
        {
            // remove failCount portName
            FailurePorts.RemoveRegistryValue(portName);
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
        }

    }

    /// <summary>
    /// Counts consecutive push failures per port. The first failure writes 1, and later ones read,
    /// add one and write back. When the count reaches 3, the session entry for that app is deleted
    /// along with the count. If the count exists but cannot be read, failCount stays 0 and nothing
    /// is deleted.
    /// </summary>
    private void FailedPortAdd(int sessionID, string portName, WDApps app)
    {
        try
        {
            int failCount = 0;
            string failCountStr;

            if (FailurePorts.HasValue(portName) != WelbeTix.WORKING_OK)
            {
                failCount = 1;

                FailurePorts.SetRegistryValue(portName, failCount.ToString());
            }
            else
            {
                if (FailurePorts.GetRegistryValue(portName, out failCountStr) == WelbeTix.WORKING_OK)
                {
                    // A stored count that is not an integer throws here, and the exception is only
                    // logged.
                    failCount = Convert.ToInt32(failCountStr);

                    failCount++;

                    FailurePorts.SetRegistryValue(portName, failCount.ToString());
                }
            }

            if (failCount >= 3)
            {
                FileLogger.LogFormatted(WDLogLevel.Detail, "Portname {0} did not respond after {1} attempts, deleting", portName, failCount);

                // remove session - portName
                switch (app)
                {
                    case WDApps.ControlPanel:
                        DeleteControlPanelPort(sessionID);
                        break;

                    case WDApps.Notify:
                        DeleteNotifyPort(sessionID);
                        break;

                    // Any other app value throws, and the catch below logs it.
                    default: 
                        throw new WDException("Unknown app for failcount add: " + app.ToString());
                }
            }
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
        }

    }

    /// <summary>
    /// Removes a session's control panel port and that port's failure count. A negative ID throws
    /// and returns NONE_CAN_CONTINUE; a session with no entry returns WORKING_OK with nothing
    /// removed.
    /// </summary>
    public WelbeTix DeleteControlPanelPort(int sessionID)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
			if( sessionID < 0 )
                throw new WDException("Invalid TS sessionID)");

            string portName;

            WelbeTix thread_result = ControlPanelPorts.GetRegistryValue(sessionID.ToString(), out portName);

            if (thread_result == WelbeTix.WORKING_OK)
            {
                FileLogger.LogFormatted(WDLogLevel.Detail, "Attempting to delete ControlPanel port: {0} {1}", portName, sessionID.ToString());

                // The failure count is found through the port name, so it is removed while the
                // session entry that holds the name still exists.
                FailurePorts.RemoveRegistryValue(portName);

                ControlPanelPorts.RemoveRegistryValue(sessionID.ToString());
            }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }

    /// <summary>
    /// Same steps as DeleteControlPanelPort, applied to NotifyPorts.
    /// </summary>
    public WelbeTix DeleteNotifyPort(int sessionID)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
			if( sessionID < 0 )
                throw new WDException("Invalid TS sessionID)");

            string portName;

            WelbeTix thread_result = NotifyPorts.GetRegistryValue(sessionID.ToString(), out portName);

            if (thread_result == WelbeTix.WORKING_OK)
            {
                FileLogger.LogFormatted(WDLogLevel.Detail, "Attempting to delete Notify port: {0} {1}", portName, sessionID.ToString());

                // remove portName
                FailurePorts.RemoveRegistryValue(portName);

                // remove sessionID
                NotifyPorts.RemoveRegistryValue(sessionID.ToString());
            }
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }
    #endregion failed ports

    #region upcall handling
    /// <summary>
    /// Callback for network scan packets. It ignores packets while no server GUID is stored, and
    /// ignores packets for other servers, comparing GUIDs without regard to case. A matching packet
    /// runs UpdateConnection synchronously on the callback's thread.
    /// </summary>
    private WelbeTix EventWmsMsgReceivedStatic(string incomingWmsGuidStr)
    {
        WelbeTix result = WelbeTix.WORKING_OK;

        try
        {
            string myGuidStr = null;

            using (LockScope.Acquire(ClientCore.StatusLock))
                myGuidStr = ClientCore.ClientStatusInfo.wmsGuidStr;

            if (String.IsNullOrEmpty(myGuidStr))
            {
                FileLogger.LogFormatted(WDLogLevel.Detail, "Discarded Network Scan event, as we are not connected to a Server");
                return result;
            }

            if (!myGuidStr.ToUpper().Equals(incomingWmsGuidStr.ToUpper()))
            {
                FileLogger.LogFormatted(WDLogLevel.Detail, "Discarded Network Scan packet aimed for a different Server: " + incomingWmsGuidStr);
                return result;
            }

            result = UpdateConnection();

            return result;
        }
        catch (Exception i)
        {
            result = WelbeTix.NONE_CAN_CONTINUE;
            FileLogger.LogException(i);
        }

        return result;
    }
    #endregion upcall handling

    #region miscellaneous
    /// <summary>
    /// Restarts the listener in place; TcpServerRunning and the shadowed clientPortTCP keep the
    /// values they had before.
    /// </summary>
    public void ResetTcpServer()
    {
        ((ITcpRemoting)tcpPingClient).Restart();
    }

    /// <summary>
    /// Broadcasts a TILE_MESSAGE with the given text and click URL to every registered notify
    /// session through SendNotifyCommand.
    /// </summary>
    public void ShowBalloonTip(string balloonTipText, string balloonTipClickURL)
    {
        CCommandNotify commandNotify = new CCommandNotify(CCommandNotify.CommandType.TILE_MESSAGE);
        
        commandNotify.balloonTipText = balloonTipText;
        commandNotify.balloonTipClickURL = balloonTipClickURL;

        SendNotifyCommand(commandNotify);
    }

    #endregion miscellaneous
}
