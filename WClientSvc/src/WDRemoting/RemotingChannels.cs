using System;
using System.Collections;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

namespace WDRemoting
{
    /// <summary>
    /// What the remoting classes share: the names of the channels, the formatter, the one IPC and
    /// the one TCP client channel of the process, and where discovery and the TCP listener are.
    /// Every channel in a process needs its own name, so the service and a user program can run in
    /// one process; the IPC client channel serves every outgoing IPC call, the TCP one every
    /// outgoing TCP call.
    /// </summary>
    internal static class RemotingChannels
    {
        internal const string IpcClientChannelName = Constants.ServiceStrings.RemotingSettings.ControlChannelNames.ControlClientChannelName;
        internal const string TcpClientChannelName = Constants.ServiceStrings.RemotingSettings.ControlChannelNames.ControlClientChannelName + "_TCP";

        /// <summary>
        /// The appSettings key that says where discovery happens: absent means this machine only
        /// (127.0.0.1), "multicast" means the groups in Constants.ServiceStrings, and any other
        /// value is the address itself. Only with 127.0.0.1 (or absent) do the TCP listener and the
        /// scan listener stay on loopback; otherwise they listen on every interface.
        /// </summary>
        internal const string DiscoveryAddressSetting = "DiscoveryAddress";
        internal const string MulticastSettingValue = "multicast";

        private static WDLockObject channelLock = new WDLockObject();

        /// <summary>
        /// Commands carry object graphs (options, listings, backups), so the server side accepts
        /// every serializable type.
        /// </summary>
        internal static BinaryServerFormatterSinkProvider Formatter()
        {
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
            formatter.TypeFilterLevel = TypeFilterLevel.Full;
            return formatter;
        }

        /// <summary>
        /// An IPC server channel with its own name. On Windows the service runs as LocalSystem and
        /// the user programs as the user, so the channel lets every signed-in account connect.
        /// Mono on Linux ignores both the name and the access settings in a property list (each
        /// such channel is called "unix", so a second one in a process would not register; its
        /// socket is open to every local account anyway), so there the named constructor is used.
        /// </summary>
        internal static IpcServerChannel CreateIpcServer(string name, string portName, IServerChannelSinkProvider sinks)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                return new IpcServerChannel(name, portName, sinks);

            Hashtable properties = new Hashtable();
            properties["name"] = name;
            properties["portName"] = portName;
            properties["authorizedGroup"] = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)).Value;

            return new IpcServerChannel(properties, sinks);
        }

        internal static WelbeTix RegisterIpcClient()
        {
            using (LockScope.Acquire(channelLock))
            {
                if (ChannelServices.GetChannel(IpcClientChannelName) == null)
                {
                    Hashtable properties = new Hashtable();
                    properties["name"] = IpcClientChannelName;
                    properties["connectionTimeout"] = Constants.ServiceStrings.RemotingSettings.RemotingTimeouts.LongTimeoutMs;

                    ChannelServices.RegisterChannel(new IpcClientChannel(properties, new BinaryClientFormatterSinkProvider()), false);
                }
            }

            return WelbeTix.WORKING_OK;
        }

        internal static WelbeTix RegisterTcpClient()
        {
            using (LockScope.Acquire(channelLock))
            {
                if (ChannelServices.GetChannel(TcpClientChannelName) == null)
                {
                    Hashtable properties = new Hashtable();
                    properties["name"] = TcpClientChannelName;
                    properties["timeout"] = Constants.ServiceStrings.RemotingSettings.RemotingTimeouts.VeryLongTimeoutMs;

                    ChannelServices.RegisterChannel(new TcpClientChannel(properties, new BinaryClientFormatterSinkProvider()), false);
                }
            }

            return WelbeTix.WORKING_OK;
        }

        /// <summary>
        /// A plain copy of an address for the wire. Mono's IPAddress.Any, Loopback and None are
        /// instances of a read-only subclass that cannot be serialized; on .NET Framework the copy
        /// is merely equal.
        /// </summary>
        internal static IPAddress Serializable(IPAddress address)
        {
            if (address == null)
                return null;

            if (address.AddressFamily == AddressFamily.InterNetworkV6)
                return new IPAddress(address.GetAddressBytes(), address.ScopeId);

            return new IPAddress(address.GetAddressBytes());
        }

        internal static string IpcUrl(string portName, string objectUri)
        {
            return "ipc://" + portName + "/" + objectUri;
        }

        internal static string TcpUrl(IPAddress address, int port, string objectUri)
        {
            string host = address.ToString();

            if (address.AddressFamily == AddressFamily.InterNetworkV6)
                host = "[" + host + "]";

            return "tcp://" + host + ":" + port.ToString() + "/" + objectUri;
        }

        /// <summary>
        /// Where discovery packets of one kind go: the setting's address, or the given group of
        /// Constants.ServiceStrings when the setting is "multicast".
        /// </summary>
        internal static IPAddress DiscoveryAddress(string multicastAddress)
        {
            string setting = ConfigurationManager.AppSettings[DiscoveryAddressSetting];

            if (String.IsNullOrEmpty(setting))
                return IPAddress.Loopback;

            setting = setting.Trim();

            if (String.Equals(setting, MulticastSettingValue, StringComparison.OrdinalIgnoreCase))
                return IPAddress.Parse(multicastAddress);

            IPAddress address;

            if (!IPAddress.TryParse(setting, out address))
            {
                FileLogger.LogFormatted(WDLogLevel.Warning, "Invalid {0} setting '{1}', using 127.0.0.1", DiscoveryAddressSetting, setting);
                return IPAddress.Loopback;
            }

            return address;
        }

        /// <summary>
        /// The address that the TCP and scan listeners bind to: loopback while discovery stays on
        /// this machine, every interface otherwise.
        /// </summary>
        internal static IPAddress ListenAddress(IPAddress discoveryAddress)
        {
            if (IPAddress.IsLoopback(discoveryAddress))
                return discoveryAddress;

            return IPAddress.Any;
        }

        internal static bool IsMulticast(IPAddress address)
        {
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
                return address.IsIPv6Multicast;

            byte first = address.GetAddressBytes()[0];

            return first >= 224 && first <= 239;
        }
    }
}
