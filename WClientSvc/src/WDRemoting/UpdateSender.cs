using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;

namespace WDRemoting
{
    /// <summary>
    /// Calls IRServerObject_WMS_TCP.Update on the management server over TCP, at
    /// tcp://server:port/IRServerObject_WMS_TCP. The port is the one the server gave in its
    /// discovery answer, or the default WMS port when that is 0.
    /// </summary>
    public class UpdateSender : IUpdateTransmitter
    {
        internal const string ObjectUri = nameof(IRServerObject_WMS_TCP);

        private IPAddress serverIP;
        private int serverPort;

        public void SetServer(string ip, int port)
        {
            serverIP = IPAddress.Parse(ip);
            serverPort = port;
        }

        public WelbeTix SendUpdate(ref CClientExport cx)
        {
            WelbeTix result = WelbeTix.NONE_CAN_CONTINUE;

            try
            {
                if (serverIP == null)
                    throw new WDException("No management server address to send the update to");

                int port = serverPort;

                if (port == 0)
                    port = Constants.ServiceStrings.RemotingSettings.WmsChannelNames.WmsPort;

                RemotingChannels.RegisterTcpClient();

                string url = RemotingChannels.TcpUrl(serverIP, port, ObjectUri);

                IRServerObject_WMS_TCP server = (IRServerObject_WMS_TCP)Activator.GetObject(typeof(IRServerObject_WMS_TCP), url);

                result = server.Update(ref cx);
            }
            catch (Exception ex) when (ex is RemotingException || ex is SocketException || ex is IOException)
            {
                result = WelbeTix.ExceptionCode_Remoting_ClientFailedToSendUpdateToServer;
                FileLogger.LogFormatted(WDLogLevel.Info, "Update to management server {0}:{1} failed: {2}", serverIP, serverPort, ex.Message);
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }
    }
}
