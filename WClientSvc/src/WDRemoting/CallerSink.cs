using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace WDRemoting
{
    /// <summary>
    /// Records, for the thread that dispatches a call, where the call came from: IPAddress.Any
    /// itself for the local IPC channel, the caller's address for TCP. Every published object is
    /// reachable through every channel of the process, so the channel, not the object URI, decides
    /// whether a caller is local.
    /// </summary>
    internal class CallerSink : IServerChannelSink
    {
        [ThreadStatic]
        private static IPAddress current;

        private bool local;
        private IServerChannelSink next;
        private Hashtable properties = new Hashtable();

        internal CallerSink(bool local, IServerChannelSink next)
        {
            this.local = local;
            this.next = next;
        }

        /// <summary>
        /// The caller of the call being dispatched on this thread, or null outside a remoted call.
        /// </summary>
        internal static IPAddress Current
        {
            get { return current; }
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            IPAddress caller = IPAddress.Any;

            if (!local)
            {
                object header = requestHeaders[CommonTransportKeys.IPAddress];

                caller = header as IPAddress;

                // A TCP caller must never read as local, so an unknown address becomes None.
                if (caller == null && (header == null || !IPAddress.TryParse(header.ToString(), out caller)))
                    caller = IPAddress.None;
            }

            current = caller;

            try
            {
                return next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
            }
            finally
            {
                current = null;
            }
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            // This sink never pushes itself on the sink stack, so no response comes back to it.
            throw new NotSupportedException();
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
        {
            return null;
        }

        public IServerChannelSink NextChannelSink
        {
            get { return next; }
        }

        public IDictionary Properties
        {
            get { return properties; }
        }
    }
}
