using System;

namespace WDRemoting
{
    /// <summary>
    /// Sends a CCommandWMS to the management server's local service over its IPC channel,
    /// ipc://Jalmerix_RSRV_WMS/IRServerObject_WMS_IPC.
    /// </summary>
    public class CWDProxyClient
    {
        private IRServerObject_WMS_IPC server;

        public void InitProxyClient()
        {
            RemotingChannels.RegisterIpcClient();
            server = (IRServerObject_WMS_IPC)Activator.GetObject(typeof(IRServerObject_WMS_IPC),
                RemotingChannels.IpcUrl(Constants.ServiceStrings.RemotingSettings.WmsChannelNames.WmsServerChannel, nameof(IRServerObject_WMS_IPC)));
        }

        /// <summary>
        /// A failure to reach the service is logged and returned as ExceptionCode_Remoting.
        /// </summary>
        public WelbeTix ExecuteCommand(ref CCommandWMS commandWMS)
        {
            try
            {
                return server.CommandWMS(ref commandWMS);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
                return WelbeTix.ExceptionCode_Remoting;
            }
        }
    }
}
