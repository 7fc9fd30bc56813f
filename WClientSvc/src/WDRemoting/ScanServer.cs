using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace WDRemoting
{
    /// <summary>
    /// Listens for the management server's scan announcements: a NetworkScanRequest, binary
    /// serialized, in one UDP datagram to the scan port (Constants SecondaryPort) at the
    /// DiscoveryAddress (127.0.0.1 unless set; the secondary group when set to "multicast"). Each
    /// announcement is passed, by its server GUID, to the registered handlers on a pool thread,
    /// after a random wait within the request's delaySeconds so that the clients do not all answer
    /// at once.
    /// </summary>
    public class ScanServer : IDisposable
    {
        private static StringResultCallback scanHandlers;
        private static WDLockObject handlerLock = new WDLockObject();

        private UdpClient listener;
        private IPAddress multicastGroup;
        private Thread listenThread;
        /// <summary>
        /// Used by the listening thread only.
        /// </summary>
        private Random random;
        private WDLockObject lockObject;
        private volatile bool disposed;

        public ScanServer()
        {
            lockObject = new WDLockObject();
            random = new Random();
        }

        /// <summary>
        /// Adds a handler for the announcements; it receives the announcing server's GUID.
        /// </summary>
        public static void AddScanHandler(StringResultCallback handler)
        {
            using (LockScope.Acquire(handlerLock))
            {
                scanHandlers += handler;
            }
        }

        /// <summary>
        /// Starts listening; it is a no-op while the listener runs.
        /// </summary>
        public WelbeTix Start()
        {
            WelbeTix result = WelbeTix.WORKING_OK;

            try
            {
                using (LockScope.Acquire(lockObject))
                {
                    if (disposed)
                        throw new ObjectDisposedException("ScanServer");

                    if (listener != null)
                        return result;

                    IPAddress address = RemotingChannels.DiscoveryAddress(Constants.ServiceStrings.SecondaryMulticast.SecondaryMulticastAddress);
                    int port = Constants.ServiceStrings.SecondaryMulticast.SecondaryPort;

                    UdpClient udp = new UdpClient(address.AddressFamily);

                    try
                    {
                        if (RemotingChannels.IsMulticast(address))
                        {
                            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            udp.Client.Bind(new IPEndPoint(IPAddress.Any, port));

                            try
                            {
                                udp.JoinMulticastGroup(address);
                                multicastGroup = address;
                            }
                            catch (SocketException ex)
                            {
                                throw new WDException(Constants.ServiceStrings.MulticastJoinFailedMessage + address.ToString(), ex);
                            }
                        }
                        else
                        {
                            udp.Client.Bind(new IPEndPoint(RemotingChannels.ListenAddress(address), port));
                        }
                    }
                    catch
                    {
                        udp.Close();
                        throw;
                    }

                    listener = udp;

                    listenThread = new Thread(new ThreadStart(Listen));
                    listenThread.IsBackground = true;
                    listenThread.Name = "ScanServer";
                    listenThread.Start();

                    FileLogger.LogFormatted(WDLogLevel.Detail, "Network scan server listening on {0}:{1}", address, port);
                }
            }
            catch (Exception ex)
            {
                result = WelbeTix.ExceptionCode_Socket;
                FileLogger.LogException(ex);
            }

            return result;
        }

        private void Listen()
        {
            UdpClient udp = listener;
            BinaryFormatter formatter = new BinaryFormatter();

            while (true)
            {
                byte[] datagram;
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);

                try
                {
                    datagram = udp.Receive(ref sender);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    // Dispose closes the socket, which ends the wait here.
                    if (!disposed)
                        FileLogger.LogException(ex);

                    return;
                }

                try
                {
                    NetworkScanRequest request;

                    using (MemoryStream ms = new MemoryStream(datagram))
                        request = formatter.Deserialize(ms) as NetworkScanRequest;

                    if (request == null || String.IsNullOrEmpty(request.wmsGuidStr))
                    {
                        FileLogger.LogFormatted(WDLogLevel.Detail, "Discarded an unknown network scan packet from {0}", sender);
                        continue;
                    }

                    int delayMs = 0;

                    if (request.delaySeconds > 0)
                    {
                        delayMs = random.Next(request.delaySeconds * 1000);
                    }

                    ThreadPool.QueueUserWorkItem(new WaitCallback(RaiseScanEvent), new object[] { request.wmsGuidStr, delayMs });
                }
                catch (Exception ex)
                {
                    FileLogger.LogFormatted(WDLogLevel.Detail, "Discarded an unreadable network scan packet from {0}: {1}", sender, ex.Message);
                }
            }
        }

        private void RaiseScanEvent(object state)
        {
            try
            {
                object[] args = (object[])state;
                string wmsGuidStr = (string)args[0];
                int delayMs = (int)args[1];

                if (delayMs > 0)
                    Thread.Sleep(delayMs);

                StringResultCallback handlers;

                using (LockScope.Acquire(handlerLock))
                    handlers = scanHandlers;

                if (handlers != null && !disposed)
                    handlers(wmsGuidStr);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        void IDisposable.Dispose()
        {
            using (LockScope.Acquire(lockObject))
            {
                if (disposed)
                    return;

                disposed = true;

                if (listener != null)
                {
                    if (multicastGroup != null)
                    {
                        try
                        {
                            listener.DropMulticastGroup(multicastGroup);
                        }
                        catch (SocketException ex)
                        {
                            FileLogger.LogFormatted(WDLogLevel.Warning, "{0}{1}", Constants.ServiceStrings.MulticastLeaveFailedMessage, ex.Message);
                        }
                    }

                    listener.Close();
                    listener = null;
                }
            }
        }
    }
}
