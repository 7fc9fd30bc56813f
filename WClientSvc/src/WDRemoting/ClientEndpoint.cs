using System;
using System.Net;
using System.Runtime.Remoting;

namespace WDRemoting
{
    /// <summary>
    /// The service's command endpoint (IRServerObject_Client). One instance is published under
    /// ObjectUri and reached over the local IPC channel (LocalRemoting) and the TCP channel for the
    /// management server (TcpRemoting). Each command is handed to the handler registered with
    /// SetCommandHandler, and goes back to the caller, answered, through the ref parameter.
    /// </summary>
    public class ClientEndpoint : MarshalByRefObject, IRServerObject_Client
    {
        internal const string ObjectUri = nameof(IRServerObject_Client);

        private static CCommand.dPassMeRef commandHandler;
        private static ClientEndpoint published;
        private static WDLockObject publishLock = new WDLockObject();

        /// <summary>
        /// Registers the handler that answers every command; a later call replaces it.
        /// </summary>
        public static void SetCommandHandler(CCommand.dPassMeRef handler)
        {
            commandHandler = handler;
        }

        /// <summary>
        /// Publishes the endpoint once for the process; the channels that expose it come and go.
        /// </summary>
        internal static void Publish()
        {
            using (LockScope.Acquire(publishLock))
            {
                if (published == null)
                {
                    published = new ClientEndpoint();
                    RemotingServices.Marshal(published, ObjectUri, typeof(IRServerObject_Client));
                }
            }
        }

        /// <summary>
        /// A command that came in over IPC gets IPAddress.Any itself as its source, which the
        /// dispatcher takes for a local user (the deserialized copy is another object, so its ==
        /// test would fail); one that came in over TCP gets the caller's address. The answer goes
        /// back with a plain copy of the address, which Mono can serialize.
        /// </summary>
        public WelbeTix Command(ref CCommand c)
        {
            WelbeTix result = WelbeTix.NONE_CAN_CONTINUE;

            try
            {
                CCommand.dPassMeRef handler = commandHandler;

                if (handler == null)
                {
                    FileLogger.LogFormatted(WDLogLevel.Warning, "Remote command received before a command handler was registered");
                    return WelbeTix.Fail_Uninitialized;
                }

                if (c == null)
                    throw new WDException("Null command received");

                IPAddress caller = CallerSink.Current;

                if (caller == null)
                    return handler(ref c);

                c.sourceIP = caller;

                try
                {
                    result = handler(ref c);
                }
                finally
                {
                    if (c != null)
                        c.sourceIP = RemotingChannels.Serializable(c.sourceIP);
                }
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// The published endpoint lives as long as the process, not for a lease.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
