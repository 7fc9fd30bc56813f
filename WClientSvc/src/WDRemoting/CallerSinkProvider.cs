using System;
using System.Runtime.Remoting.Channels;

namespace WDRemoting
{
    /// <summary>
    /// Puts a CallerSink in front of the formatter of a server channel that exposes ClientEndpoint,
    /// so ClientEndpoint can tell which channel a command came in on.
    /// </summary>
    internal class CallerSinkProvider : IServerChannelSinkProvider
    {
        private bool local;
        private IServerChannelSinkProvider next;

        internal CallerSinkProvider(bool local, IServerChannelSinkProvider next)
        {
            this.local = local;
            this.next = next;
        }

        public IServerChannelSinkProvider Next
        {
            get { return next; }
            set { next = value; }
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            return new CallerSink(local, next.CreateSink(channel));
        }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }
    }
}
