using System;

namespace WDRemoting
{
    /// <summary>
    /// Sends the client's status export to the management server.
    /// </summary>
    public interface IUpdateTransmitter
    {
        /// <summary>
        /// Sets the server's address and TCP port for the sends that follow.
        /// </summary>
        void SetServer(string ip, int port);

        /// <summary>
        /// Sends the export; the server's answer comes back through the ref parameter.
        /// </summary>
        WelbeTix SendUpdate(ref CClientExport cx);
    }
}
