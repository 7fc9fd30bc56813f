using System;
using System.Windows.Forms;
using t = FileLogger;

namespace EVVELOR
{
	/// <summary>
	/// Runs a WMS command with no UI and blocks the caller until the completion event sets
	/// _finished.
	/// </summary>
	public class CHiddenCommandMgrWMS :
		CShowDialog
    {
		#region Variables
		private WDRemoting.CWDCommandCX_WMS WDCNVCX_WithUI_WMS = null;

		private CCommandWMS m_commandWMS = null;

        public EventArgs_CommandWMS result_eargs;
		#endregion 


        public CHiddenCommandMgrWMS()
        {
            try
            {
                result_eargs = new EventArgs_CommandWMS();
                result_eargs.command_wd_retval = WelbeTix.E_NOT_EXECUTED;
            }
            catch (Exception excp)
            {
                t.LogException(excp);
                throw excp;
            }
        }


		public WelbeTix CommandWMS(
			CCommandWMS commandWMS
			)
		{
			WelbeTix retval = WelbeTix.S_OK;

			try
			{
				_finished = false;

				// The command is cloned so the worker operates on its own copy.
				EventLogger.DeepCopy<CCommandWMS>(commandWMS, out m_commandWMS);


				//
				// Start the actual communication with the remote Win.disk service
				//
				DoCommunicationMgr();

			    //
			    // After DoCommunicationMgr spawns a worker thread to communicate to remote Win.disk service
			    //  the UI thread will block until the worker thread finishes
			    //
                _BlockUntilFinished();
			}
			catch (Exception excp)
			{
				retval = WelbeTix.E_FAILED;
                t.LogException(excp);
			}

			return retval;
		}


        void DoCommunicationMgr()
        {

            WDCNVCX_WithUI_WMS = new WDRemoting.CWDCommandCX_WMS();

            WDCNVCX_WithUI_WMS.Initialize(m_commandWMS);


            // The end handler is attached before StartCX_Now so that completion is never missed.
            WDCNVCX_WithUI_WMS.Attach_CXEnd_EventHandler(new EventArgs_CommandWMS.dPassMe(DoCommunicationMgr_CXComplete));

            WDCNVCX_WithUI_WMS.StartCX_Now();
        }


		WelbeTix DoCommunicationMgr_CXComplete(EventArgs_CommandWMS eargs)
		{
			WelbeTix retval = WelbeTix.S_OK;

			try
			{
                result_eargs = eargs;
			    // Setting _finished releases _BlockUntilFinished in CommandWMS. result_eargs is
			    // assigned first so the waiter sees it.
			    _finished = true;
			}
			catch (Exception excp)
			{
                t.LogFormatted(WDLogLevel.ERROR, "EH_CF_WMS EXCEPTION");

                retval = WelbeTix.E_FAILED;
                t.LogException(excp);
			}
			finally
			{
				// The finally block guarantees that the blocked caller is released even if storing
				// the result threw.
				if (false == _finished)
                {
                    t.LogFormatted(WDLogLevel.ERROR, "EH_CF_WMS Finally, unexpected");
                    
                    _finished = true;
				}
			}

			return retval;
		}
    }
}
