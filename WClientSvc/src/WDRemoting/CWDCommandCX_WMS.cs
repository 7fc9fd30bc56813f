using System;
using System.Threading;

namespace WDRemoting
{
    /// <summary>
    /// Sends one CCommandWMS to the management server's local service (CWDProxyClient) on a
    /// worker thread and reports the answer to the attached end handlers.
    /// </summary>
    public class CWDCommandCX_WMS
    {
        private CCommandWMS commandWMS;
        private EventArgs_CommandWMS.dPassMe endHandlers;

        public WelbeTix Initialize(CCommandWMS commandWMS)
        {
            this.commandWMS = commandWMS;

            return WelbeTix.WORKING_OK;
        }

        /// <summary>
        /// The handlers are called once, on the worker thread, with the answered command and the
        /// result.
        /// </summary>
        public WelbeTix Attach_CXEnd_EventHandler(EventArgs_CommandWMS.dPassMe handler)
        {
            endHandlers += handler;

            return WelbeTix.WORKING_OK;
        }

        public WelbeTix StartCX_Now()
        {
            WelbeTix result = WelbeTix.WORKING_OK;

            try
            {
                if (commandWMS == null)
                    throw new WDException("No command to send, Initialize was not called");

                Thread worker = new Thread(new ThreadStart(Run));
                worker.IsBackground = true;
                worker.Name = "CommandCX_WMS " + commandWMS.commandType.ToString();
                worker.Start();
            }
            catch (Exception ex)
            {
                result = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            return result;
        }

        private void Run()
        {
            EventArgs_CommandWMS eargs = new EventArgs_CommandWMS();
            eargs.commandWMS = commandWMS;

            try
            {
                CWDProxyClient proxy = new CWDProxyClient();

                proxy.InitProxyClient();

                eargs.command_wd_retval = proxy.ExecuteCommand(ref eargs.commandWMS);
            }
            catch (Exception ex)
            {
                eargs.command_wd_retval = WelbeTix.NONE_CAN_CONTINUE;
                FileLogger.LogException(ex);
            }

            try
            {
                EventArgs_CommandWMS.dPassMe handlers = endHandlers;

                if (handlers != null)
                    handlers(eargs);
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }
    }
}
