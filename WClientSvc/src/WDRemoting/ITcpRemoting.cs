using System;

namespace WDRemoting
{
    /// <summary>
    /// The service's TCP server for the management server, as the connection manager drives it.
    /// </summary>
    public interface ITcpRemoting
    {
        /// <summary>
        /// The port the server is bound to, 0 while it is stopped.
        /// </summary>
        int BoundPort { get; }

        /// <summary>
        /// Stops the server and starts it again.
        /// </summary>
        WelbeTix Restart();

        /// <summary>
        /// Stops the server.
        /// </summary>
        WelbeTix Stop();
    }
}
