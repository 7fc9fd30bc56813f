// Stand-in for the management server (WMS). The real server manages the clients of a network and
// is not rebuilt; this plain program lets the client's side run against it on this machine. It
// answers discovery on 127.0.0.1 (the client's DiscoveryAddress setting), binds every unbound
// client that asks (Command_SetWMSGuid), takes the clients' status pushes
// (IRServerObject_WMS_TCP.Update), answers the console's log requests about its own log
// (IRServerObject_WMS_IPC.CommandWMS), and sends the clients the commands typed on its input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using WDRemoting;

public class WmsStandIn : MarshalByRefObject, IRServerObject_WMS_TCP, IRServerObject_WMS_IPC
{
    private class Client
    {
        public IPAddress ip;
        public int port;
        public bool released;
    }

    private static string guidStr = Guid.NewGuid().ToString().ToUpper();
    private static CVersionData version = CVersionData.GetMinimumServerVersion();
    private static volatile bool stopping;
    /// <summary>
    /// The clients that asked for a server, by their TCP server's address and port.
    /// </summary>
    private static Dictionary<string, Client> clients = new Dictionary<string, Client>();

    /// <summary>
    /// Options: -guid GUID (this server's GUID, new each start otherwise) and -version
    /// major.minor.build (the version it reports, this build's otherwise).
    /// </summary>
    public static void Main(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "-guid")
                guidStr = args[i + 1];
            else if (args[i] == "-version")
            {
                string[] parts = args[i + 1].Split('.');
                version.major = int.Parse(parts[0]);
                version.minor = int.Parse(parts[1]);
                version.build = int.Parse(parts[2]);
            }
        }

        FileLogger.StartLoggingInPath("Server", null, false);

        Hashtable properties = new Hashtable();
        properties["name"] = Constants.ServiceStrings.RemotingSettings.WmsChannelNames.WmsServerChannel + "_TCP";
        properties["port"] = Constants.ServiceStrings.RemotingSettings.WmsChannelNames.WmsPort;
        properties["bindTo"] = IPAddress.Loopback.ToString();
        properties["machineName"] = IPAddress.Loopback.ToString();
        ChannelServices.RegisterChannel(new TcpServerChannel(properties, Formatter()), false);
        ChannelServices.RegisterChannel(new IpcServerChannel(Constants.ServiceStrings.RemotingSettings.WmsChannelNames.WmsServerChannel, Constants.ServiceStrings.RemotingSettings.WmsChannelNames.WmsServerChannel, Formatter()), false);
        RemotingServices.Marshal(new WmsStandIn(), nameof(IRServerObject_WMS_TCP), typeof(IRServerObject_WMS_TCP));
        RemotingServices.Marshal(new WmsStandIn(), nameof(IRServerObject_WMS_IPC), typeof(IRServerObject_WMS_IPC));

        UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Constants.ServiceStrings.PrimaryMulticast.PrimaryPort));
        Thread discovery = new Thread(delegate () { AnswerDiscovery(udp); });
        discovery.IsBackground = true;
        discovery.Start();

        Say("WmsStandIn {0} version {1} is running. Type a CCommand.CommandType [as GUID] [to PORT], scan or quit.", guidStr, version.ToFormattedString());

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "scan")
            {
                Scan();
                continue;
            }
            string issuerGuidStr = guidStr;
            int port = 0;
            for (int i = 1; i + 1 < words.Length; i += 2)
            {
                if (words[i] == "as")
                    issuerGuidStr = words[i + 1];
                else if (words[i] == "to")
                    port = int.Parse(words[i + 1]);
            }
            SendToClients((CCommand.CommandType)Enum.Parse(typeof(CCommand.CommandType), words[0]), issuerGuidStr, port);
        }

        stopping = true;
        udp.Close();
        FileLogger.StopLogging();
    }

    /// <summary>
    /// The clients' pushes carry object graphs, so every serializable type is accepted.
    /// </summary>
    private static BinaryServerFormatterSinkProvider Formatter()
    {
        BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
        formatter.TypeFilterLevel = TypeFilterLevel.Full;
        return formatter;
    }

    private static void Say(string format, params object[] args)
    {
        string text = String.Format(format, args);
        Console.WriteLine(text);
        FileLogger.LogFormatted(WDLogLevel.Info, "{0}", text);
    }

    /// <summary>
    /// Answers a request for any server, or for this one, with this server's GUID, version and
    /// TCP port, and binds a client that has no server yet.
    /// </summary>
    private static void AnswerDiscovery(UdpClient udp)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        while (true)
        {
            IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
            DiscoveryRequest request;
            try
            {
                using (MemoryStream ms = new MemoryStream(udp.Receive(ref sender)))
                    request = (DiscoveryRequest)formatter.Deserialize(ms);
            }
            catch (Exception ex)
            {
                if (stopping)
                    return;
                Say("Discarded a discovery packet from {0}: {1}", sender, ex.Message);
                continue;
            }

            bool forUs = String.Equals(request.wmsGuidStr, guidStr, StringComparison.OrdinalIgnoreCase);
            Say("Discovery {0} from {1} ({2}) at {3}, port {4}", request.type, request.clientMachineName, request.clientGuidStr, sender.Address, request.clientPortTCP);
            if (request.type != DiscoveryRequest.RequestType.DiscoverAllWMS && !forUs)
                continue;

            Client client;
            string key = sender.Address + ":" + request.clientPortTCP;
            lock (clients)
            {
                if (!clients.TryGetValue(key, out client))
                    clients[key] = client = new Client();
                client.ip = sender.Address;
                client.port = request.clientPortTCP;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                formatter.Serialize(ms, new DiscoveryResponse(guidStr, Constants.ServiceStrings.RemotingSettings.WmsChannelNames.WmsPort, version));
                udp.Send(ms.ToArray(), (int)ms.Length, sender);
            }

            if (String.IsNullOrEmpty(request.wmsGuidStr) && !client.released)
            {
                CCommand bind = new CCommand(CCommand.CommandType.Command_SetWMSGuid);
                bind.newWmsGuidStr = guidStr;
                ThreadPool.QueueUserWorkItem(delegate (object state) { Send(bind, guidStr, client); });
            }
        }
    }

    /// <summary>
    /// Announces this server to the clients' scan listener (the client's SecondaryPort).
    /// </summary>
    private static void Scan()
    {
        NetworkScanRequest scan = new NetworkScanRequest();
        scan.wmsGuidStr = guidStr;
        using (MemoryStream ms = new MemoryStream())
        using (UdpClient udp = new UdpClient())
        {
            new BinaryFormatter().Serialize(ms, scan);
            udp.Send(ms.ToArray(), (int)ms.Length, new IPEndPoint(IPAddress.Loopback, Constants.ServiceStrings.SecondaryMulticast.SecondaryPort));
        }
        Say("Scan announced");
    }

    /// <summary>
    /// Sends a command to every client that asked for a server, or to the one whose TCP port is
    /// given.
    /// </summary>
    private static void SendToClients(CCommand.CommandType type, string issuerGuidStr, int port)
    {
        List<Client> all;
        lock (clients)
            all = new List<Client>(clients.Values);
        if (all.Count == 0)
            Say("No client has asked for a server yet");

        foreach (Client client in all)
        {
            if (port != 0 && client.port != port)
                continue;
            CCommand command = new CCommand(type);
            command.newWmsGuidStr = issuerGuidStr;
            command.cLogRequest = new CLogRequest();
            command.cLogRequest.logRequestType = CLogRequest.LogRequestType.GET_TODAYS_LOG;
            Send(command, issuerGuidStr, client);
        }
    }

    /// <summary>
    /// Sends a command to a client's TCP server as the console does, and reports the answer.
    /// A client told to forget its server (Command_Install) is not bound again on its own, only by
    /// a Command_SetWMSGuid typed on the input.
    /// </summary>
    private static void Send(CCommand command, string issuerGuidStr, Client client)
    {
        command.issuer = WDApps.WMS;
        command.issuerGuidStr = issuerGuidStr;
        CClientExport cx = new CClientExport();
        cx.tcpDataOrNull = new CTcpData();
        cx.tcpDataOrNull.clientIP = client.ip;
        cx.StatusInfo = new CClientStatus();
        cx.StatusInfo.clientPortTCP = client.port;

        if (command.commandType == CCommand.CommandType.Command_Install)
            client.released = true;
        else if (command.commandType == CCommand.CommandType.Command_SetWMSGuid)
            client.released = false;

        ManualResetEvent done = new ManualResetEvent(false);
        EventArgs_CommandCX answer = null;
        CWDCMDCNVCX_WithUI sender = new CWDCMDCNVCX_WithUI(Constants.ServiceStrings.RemotingSettings.MinRetries);
        sender.Initialize(command, cx);
        sender.Attach_CXEnd_EventHandler(delegate (EventArgs_CommandCX e) { answer = e; done.Set(); return WelbeTix.OK; });
        sender.Start_CommandCXWithUI();
        done.WaitOne();

        if (command.commandType == CCommand.CommandType.Command_Install && answer.command_wd_retval != WelbeTix.OK)
            client.released = false;
        string log = answer.command.cLogRequest == null ? null : answer.command.cLogRequest.logDataBuf;
        Say("{0} to port {1} answered {2}{3}", command.commandType, client.port, answer.command_wd_retval, log == null ? "" : ", log of " + log.Length + " characters");
    }

    public WelbeTix Update(ref CClientExport cx)
    {
        CClientStatus s = cx.StatusInfo;
        Say("Update from {0} ({1}) port {2}: status {3}, connection {4}, licence {5}{6}{7}", s.clientMachineName, s.clientGuidStr, s.clientPortTCP, s.clientStatus, s.connectionStatus, s.ClientIdentity.activationState,
            cx.lastCleanedResults == null ? "" : String.Format(", cleaned {0:s} with {1} errors", cx.lastCleanedResults.lastCleanedTime, cx.lastCleanedResults.errors),
            cx.backupData == null ? "" : ", backup data");
        return WelbeTix.OK;
    }

    public WelbeTix CommandWMS(ref CCommandWMS commandWMS)
    {
        return FileLogger.HandleRequest(ref commandWMS.logRequest);
    }

    public override object InitializeLifetimeService()
    {
        return null;
    }
}
