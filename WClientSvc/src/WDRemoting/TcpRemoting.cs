using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace WDRemoting
{
    /// <summary>
    /// The service's TCP server channel, through which the management server sends commands to
    /// ClientEndpoint: tcp://127.0.0.1:12900/IRServerObject_Client. It binds to loopback unless the
    /// DiscoveryAddress setting takes discovery off this machine. When the control port is taken,
    /// the system picks a free one; BoundPort tells which, and the discovery requests carry it to the
    /// server.
    /// </summary>
    public class TcpRemoting : ITcpRemoting
    {
        internal const string ChannelName = Constants.ServiceStrings.RemotingSettings.ControlChannelNames.ControlServerChannelName + "_TCP";

        private static TcpServerChannel channel;
        private static int boundPort;
        private static WDLockObject channelLock = new WDLockObject();

        /// <summary>
        /// Starts the server; it is a no-op while the server runs.
        /// </summary>
        public WelbeTix Start()
        {
            WelbeTix result = WelbeTix.WORKING_OK;

            try
            {
                using (LockScope.Acquire(channelLock))
                {
                    if (channel != null)
                        return result;

                    ClientEndpoint.Publish();

                    IPAddress bindTo = RemotingChannels.ListenAddress(RemotingChannels.DiscoveryAddress(Constants.ServiceStrings.PrimaryMulticast.PrimaryMulticastAddress));
                    TcpServerChannel tcp;

                    try
                    {
                        tcp = CreateChannel(bindTo, Constants.ServiceStrings.RemotingSettings.ControlChannelNames.ControlPort);
                    }
                    catch (SocketException ex)
                    {
                        FileLogger.LogFormatted(WDLogLevel.Detail, "TCP control port {0} unavailable ({1}), using a free port", Constants.ServiceStrings.RemotingSettings.ControlChannelNames.ControlPort, ex.Message);
                        tcp = CreateChannel(bindTo, 0);
                    }

                    ChannelServices.RegisterChannel(tcp, false);
                    channel = tcp;
                    boundPort = new Uri(tcp.GetChannelUri()).Port;

                    FileLogger.LogFormatted(WDLogLevel.Detail, "TCP remoting listening on {0}", RemotingChannels.TcpUrl(bindTo, boundPort, ClientEndpoint.ObjectUri));
                }
            }
            catch (Exception ex)
            {
                result = WelbeTix.ExceptionCode_Remoting;
                FileLogger.LogException(ex);
            }

            return result;
        }

        private static TcpServerChannel CreateChannel(IPAddress bindTo, int port)
        {
            Hashtable properties = new Hashtable();
            properties["name"] = ChannelName;
            properties["port"] = port;
            properties["bindTo"] = bindTo.ToString();

            if (IPAddress.IsLoopback(bindTo))
                properties["machineName"] = bindTo.ToString();

            return new TcpServerChannel(properties, new CallerSinkProvider(false, RemotingChannels.Formatter()));
        }

        public int BoundPort
        {
            get { return boundPort; }
        }

        public WelbeTix Restart()
        {
            Stop();

            return Start();
        }

        public WelbeTix Stop()
        {
            WelbeTix result = WelbeTix.WORKING_OK;

            try
            {
                using (LockScope.Acquire(channelLock))
                {
                    if (channel != null)
                    {
                        channel.StopListening(null);
                        ChannelServices.UnregisterChannel(channel);
                        channel = null;
                        boundPort = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                result = WelbeTix.ExceptionCode_Remoting;
                FileLogger.LogException(ex);
            }

            return result;
        }
    }
}
