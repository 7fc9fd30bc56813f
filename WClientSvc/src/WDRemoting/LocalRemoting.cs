using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace WDRemoting
{
    /// <summary>
    /// The service's IPC server channel, through which the user programs on this machine send
    /// commands to ClientEndpoint: ipc://Jalmerix_RSRV_CT/IRServerObject_Client. There is one per
    /// process.
    /// </summary>
    public class LocalRemoting
    {
        internal const string PortName = Constants.ServiceStrings.RemotingSettings.ControlChannelNames.ControlServerChannelName;

        private static IpcServerChannel channel;
        private static WDLockObject channelLock = new WDLockObject();

        /// <summary>
        /// Starts the channel, or closes and starts it again when it runs already.
        /// </summary>
        public WelbeTix Restart()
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
                    }

                    ClientEndpoint.Publish();

                    IpcServerChannel ipc = RemotingChannels.CreateIpcServer(PortName, PortName, new CallerSinkProvider(true, RemotingChannels.Formatter()));

                    ChannelServices.RegisterChannel(ipc, false);
                    channel = ipc;
                }

                FileLogger.LogFormatted(WDLogLevel.Detail, "Local remoting listening on {0}", RemotingChannels.IpcUrl(PortName, ClientEndpoint.ObjectUri));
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
