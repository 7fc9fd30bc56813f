using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;

namespace WDRemoting
{
    /// <summary>
    /// Sends one CCommand to the service on a worker thread and reports the answer to the attached
    /// end handlers. The command goes over the local IPC channel to
    /// ipc://Jalmerix_RSRV_CT/IRServerObject_Client, or, when the export carries TCP data, to that
    /// client's TCP server. A call that fails in the channel (no service listening yet, a broken
    /// connection) is tried again after a short wait, up to the number of tries given to the
    /// constructor; a call that timed out is not.
    /// </summary>
    public class CWDCMDCNVCX_WithUI
    {
        private int autoRetriesAllowed;
        private CCommand command;
        private CClientExport cx;
        private EventArgs_CommandCX.dPassMe endHandlers;
        private Thread worker;

        public CWDCMDCNVCX_WithUI(int autoRetriesAllowed)
        {
            this.autoRetriesAllowed = autoRetriesAllowed;
        }

        /// <summary>
        /// Sets the command to send and the export that says where to (tcpDataOrNull null: this
        /// machine's service).
        /// </summary>
        public WelbeTix Initialize(CCommand command, CClientExport cx)
        {
            this.command = command;
            this.cx = cx;

            return WelbeTix.WORKING_OK;
        }

        /// <summary>
        /// The handlers are called once, on the worker thread, with the answered command (or the
        /// original one when no answer came), the export and the result.
        /// </summary>
        public WelbeTix Attach_CXEnd_EventHandler(EventArgs_CommandCX.dPassMe handler)
        {
            endHandlers += handler;

            return WelbeTix.WORKING_OK;
        }

        public WelbeTix Start_CommandCXWithUI()
        {
            WelbeTix result = WelbeTix.WORKING_OK;

            try
            {
                if (command == null)
                    throw new WDException("No command to send, Initialize was not called");

                worker = new Thread(new ThreadStart(Run));
                worker.IsBackground = true;
                worker.Name = "CommandCX " + command.commandType.ToString();
                worker.Start();
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }

        private void Run()
        {
            EventArgs_CommandCX eargs = new EventArgs_CommandCX();
            eargs.originalCommand = command;
            eargs.command = command;
            eargs.cx = cx;

            try
            {
                CCommand answered = command;

                eargs.command_wd_retval = Send(ref answered);

                if (answered != null)
                    eargs.command = answered;
            }
            catch (Exception ex)
            {
                eargs.command_wd_retval = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            try
            {
                EventArgs_CommandCX.dPassMe handlers = endHandlers;

                if (handlers != null)
                    handlers(eargs);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        private WelbeTix Send(ref CCommand c)
        {
            string url;

            // A command goes out under the program that sends it, unless the caller named one.
            if (c.issuer == WDApps.UNINITIALIZED)
                c.issuer = AppEnvironment.CurrentApp;

            if (cx != null && cx.tcpDataOrNull != null)
            {
                int port = cx.StatusInfo.clientPortTCP;

                if (port == 0)
                    port = Constants.ServiceStrings.RemotingSettings.ControlChannelNames.ControlPort;

                RemotingChannels.RegisterTcpClient();
                url = RemotingChannels.TcpUrl(cx.tcpDataOrNull.clientIP, port, ClientEndpoint.ObjectUri);
            }
            else
            {
                RemotingChannels.RegisterIpcClient();
                url = RemotingChannels.IpcUrl(LocalRemoting.PortName, ClientEndpoint.ObjectUri);
            }

            IRServerObject_Client service = (IRServerObject_Client)Activator.GetObject(typeof(IRServerObject_Client), url);

            return Call(service, url, ref c);
        }

        private WelbeTix Call(IRServerObject_Client service, string url, ref CCommand c)
        {
            int tries = Math.Max(autoRetriesAllowed, Constants.ServiceStrings.RemotingSettings.MinRetries);

            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return service.Command(ref c);
                }
                catch (RemotingTimeoutException ex)
                {
                    FileLogger.LogFormatted(WDLogLevel.Warning, "Command {0} to {1} timed out: {2}", c.commandType, url, ex.Message);
                    return WelbeTix.ExceptionCode_Remoting;
                }
                catch (Exception ex) when (ex is RemotingException || ex is SocketException || ex is IOException)
                {
                    if (attempt >= tries)
                    {
                        FileLogger.LogFormatted(WDLogLevel.Warning, "Command {0} to {1} failed after {2} tries: {3}", c.commandType, url, attempt, ex.Message);
                        return WelbeTix.ExceptionCode_Remoting;
                    }

                    FileLogger.LogFormatted(WDLogLevel.Detail, "Command {0} to {1} failed, try {2} of {3}: {4}", c.commandType, url, attempt, tries, ex.Message);
                    Thread.Sleep(Constants.ServiceStrings.RemotingSettings.RemotingTimeouts.ShortTimeoutMs);
                }
            }
        }
    }
}
