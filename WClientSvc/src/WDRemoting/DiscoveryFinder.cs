using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;

namespace WDRemoting
{
    /// <summary>
    /// Asks for management servers: one DiscoveryRequest, binary serialized, in a UDP datagram to
    /// the discovery port (Constants PrimaryPort) at the DiscoveryAddress (127.0.0.1 unless set;
    /// the primary group when set to "multicast"). A server answers with a DiscoveryResponse in a
    /// datagram back to the port the request came from. The answers are gathered for the medium
    /// remoting timeout; a request for one server stops at that server's answer.
    /// </summary>
    public class DiscoveryFinder
    {
        public WelbeTix FindServers(DiscoveryRequest.RequestType requestType, CClientStatus cs, string wmsGuidStr, out List<DiscoveryResponse> responses)
        {
            WelbeTix result = WelbeTix.SERVER_NOT_FOUND;

            responses = new List<DiscoveryResponse>();

            try
            {
                string clientPublicKey;
                ClientKeyRing.a(out clientPublicKey, false);

                DiscoveryRequest request = new DiscoveryRequest(requestType, cs, clientPublicKey);
                request.wmsGuidStr = wmsGuidStr;

                IPAddress address = RemotingChannels.DiscoveryAddress(Constants.ServiceStrings.PrimaryMulticast.PrimaryMulticastAddress);
                IPEndPoint target = new IPEndPoint(address, Constants.ServiceStrings.PrimaryMulticast.PrimaryPort);

                byte[] datagram;
                BinaryFormatter formatter = new BinaryFormatter();

                using (MemoryStream ms = new MemoryStream())
                {
                    formatter.Serialize(ms, request);
                    datagram = ms.ToArray();
                }

                using (UdpClient udp = new UdpClient(new IPEndPoint(RemotingChannels.ListenAddress(address), 0)))
                {
                    udp.Send(datagram, datagram.Length, target);

                    DateTime deadline = DateTime.UtcNow.AddMilliseconds(Constants.ServiceStrings.RemotingSettings.RemotingTimeouts.MediumTimeoutMs);

                    while (true)
                    {
                        int remainingMs = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;

                        if (remainingMs <= 0)
                            break;

                        udp.Client.ReceiveTimeout = remainingMs;

                        IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                        byte[] answer;

                        try
                        {
                            answer = udp.Receive(ref sender);
                        }
                        catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
                        {
                            break;
                        }
                        catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                        {
                            // An ICMP port-unreachable from a machine without a server; keep waiting.
                            continue;
                        }

                        DiscoveryResponse response;

                        try
                        {
                            using (MemoryStream ms = new MemoryStream(answer))
                                response = formatter.Deserialize(ms) as DiscoveryResponse;
                        }
                        catch (Exception ex)
                        {
                            FileLogger.LogFormatted(WDLogLevel.Detail, "Discarded an unreadable discovery answer from {0}: {1}", sender, ex.Message);
                            continue;
                        }

                        if (response == null)
                            continue;

                        if (response.wmsIp == null)
                            response.wmsIp = sender.Address;

                        responses.Add(response);
                        result = WelbeTix.WORKING_OK;

                        if (requestType != DiscoveryRequest.RequestType.DiscoverAllWMS && response.wmsGuidStr == wmsGuidStr)
                            break;
                    }
                }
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
