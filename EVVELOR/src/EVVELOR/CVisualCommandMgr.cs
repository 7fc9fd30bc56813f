using System;
using System.Windows.Forms;
using t = FileLogger;

namespace EVVELOR
{
    /// <summary>
    /// Runs one command against a service, either hidden with the parent form disabled or behind a
    /// modal progress dialog. The outcome is left in result_eargs for the caller.
    /// </summary>
    public class CVisualCommandMgr :
		CShowDialog
    {
		private int autoRetriesAllowed;

        public string targetMachineAndIP;

		private WDRemoting.CWDCMDCNVCX_WithUI WDCNVCX_WithUI = null;

		private CCommand m_command = null;
		private CClientExport m_cx = null;

		public EventArgs_CommandCX result_eargs;


        public CVisualCommandMgr()
        {
            // The parameterless constructor always throws, so instances must be built with the
            // retry count, show flag and parent form.
            throw new WDException("Visual Command Manager: WRONG CTOR, not implemented");
        }


        public CVisualCommandMgr(int autoRetriesAllowed, bool showForm, Form parentForm)
        {
            try
            {
                _parentForm = parentForm;
                _showForm = showForm;

                this.autoRetriesAllowed = autoRetriesAllowed;

                result_eargs = new EventArgs_CommandCX();
                // Until a completion event replaces result_eargs, the reported result stays
                // E_NOT_EXECUTED.
                result_eargs.command_wd_retval = WelbeTix.E_NOT_EXECUTED;
            }
            catch (Exception excp)
            {
                t.LogException(excp);
                throw excp;
            }
        }

		public WelbeTix Command(CCommand command, CClientExport cx)
		{
			WelbeTix retval = WelbeTix.S_OK;

			try
			{
				_finished = false;

				// The command and export are cloned, so the worker sees copies and later changes
				// by the caller have no effect on the command in flight.
				EventLogger.DeepCopy<CCommand>(command, out m_command);
                EventLogger.DeepCopy<CClientExport>(cx, out m_cx);

                // With TCP data the target reads as machine.domain [ip]. Without it, the text
                // depends only on the command type.
                if (m_cx.tcpDataOrNull != null)
                {
                    targetMachineAndIP = string.Format("{0} [{1}]",
                        m_cx.StatusInfo.clientMachineName + "." + m_cx.StatusInfo.clientDomainName,
                        m_cx.tcpDataOrNull.clientIP.ToString());
                }
                else
                {
                    if (command.commandType == CCommand.CommandType.AGENT_SERVER_COMMAND)
                    {
                        targetMachineAndIP = "Windisk LAN Server";
                    }
                    else
                    {
                        targetMachineAndIP = "Local system";
                    }
                }
				//
				// Perform the visual command maintaining a visible progress bar or *** not *** 
				//
                if (!_showForm)
                {
                    //
                    // Disable the parent form
                    //
                    _DisableParentForm();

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
                else
                {
                    // In dialog mode the command is started from the Shown handler, not from here.
                    // This ensures the dialog exists before the completion handler tries to hide
                    // it.
                    _childUIForm = new frmVisualCommandMgr();

                    _childUIForm.Shown += new EventHandler(EventHandler_ChildForm_Shown);

                    _childUIForm.Text = string.Format("Windisk - Communicating ...");
                    ((frmVisualCommandMgr)_childUIForm).lblMessage.Text = targetMachineAndIP;

                    if (_parentForm != null)
                    {
                        _childUIForm.StartPosition = FormStartPosition.Manual;

                        // Centres the dialog over the parent. For example, a parent at X 100 with
                        // width 800 and a dialog 300 wide gives X = 100 + (800 - 300) / 2 = 350.
                        int ncx = _parentForm.Location.X + (int)(_parentForm.Width - _childUIForm.Width) / 2;
                        int ncy = _parentForm.Location.Y + (int)(_parentForm.Height - _childUIForm.Height) / 2;

                        _childUIForm.Location = new System.Drawing.Point(ncx, ncy);
                    }
                    else
                    {
                        _childUIForm.StartPosition = FormStartPosition.CenterScreen;
                    }
                    try
                    {
                        // ShowDialog returns once the completion handler hides the dialog, so
                        // execution continues only after the command has ended.
                        _childUIForm.ShowDialog(_parentForm);
                        // Mono leaves the owner disabled when a modal dialog ends by Hide.
                        _EnableParentForm();
                    }
                    catch (Exception)
                    {
                        t.LogFormatted(WDLogLevel.ERROR,
                                    "CVisualCommandMgr was unable to show child form due to it being null");
                    }
                }

                //
                // After The custom Win.disk message boxes accept a boolean "hideAutomaticMbxFailureDescription"
                //  to determine whether to show the result or not to user.  If it's true and the command fails, then
                //  the caller is responsible for showing the failure description to the end user.
                //
                if (!command.hideAutomaticMbxFailureDescription)
                {
                    // This uses result_eargs from the completion event. If the command never
                    // completed, it still holds the initial E_NOT_EXECUTED value.
                    CUIUtils.ShowResultsMBXIfFailed(ref result_eargs.command, result_eargs.command_wd_retval, targetMachineAndIP);
                }
			}
			catch (Exception excp)
			{
				// The return value only reports failures inside this manager. The command's own
				// result is in result_eargs.command_wd_retval.
				retval = WelbeTix.E_FAILED;
                t.LogException(excp);
			}
			finally
			{
				if (!_showForm)
				{
					// The parent form is re-enabled even if the command or the message box threw.
					_EnableParentForm();
                    
				}

			}

			return retval;
		}
 

		/// <summary>
		/// Called after the visual form is shown
		/// </summary>
		void EventHandler_ChildForm_Shown(object sender, EventArgs e)
		{
			// Starting here rather than before ShowDialog means completion cannot race ahead of
			// the dialog appearing.
			DoCommunicationMgr();  
		}


		void DoCommunicationMgr() 
		{
            // A fresh communication object is created for every command, so handlers from an
            // earlier command are not reused.
            WDCNVCX_WithUI = new WDRemoting.CWDCMDCNVCX_WithUI
                                            (
                                                this.autoRetriesAllowed
                                            );

			//
			// Do not start the thread immediately, call Start_CommandCXWithUI to start it.
			// This allows us to attach on CX end events.
			// 
			WDCNVCX_WithUI.Initialize(m_command, m_cx);
			
			
			//
			// Attach on CX end events if using the visual form
			//
			WDCNVCX_WithUI.Attach_CXEnd_EventHandler(new EventArgs_CommandCX.dPassMe(DoCommunicationMgr_CXComplete));	
			
			// Starting happens only after the end handler is attached. Otherwise a fast completion
			// could fire before anyone listens.
			WDCNVCX_WithUI.Start_CommandCXWithUI();
		}


		/// <summary>
		/// This may run off the UI thread. The dialog is hidden through BeginInvoke, and the hidden
		/// mode is released through _finished.
		/// </summary>
		WelbeTix DoCommunicationMgr_CXComplete(EventArgs_CommandCX eargs)
		{
			WelbeTix retval = WelbeTix.S_OK;

			try
			{
				// Stored before unblocking or hiding, so the caller reads the final result once
				// control returns.
				result_eargs = eargs;

				if (_showForm)
				{
					// 
					// Close the visual command form dialog
					//
					if (_childUIForm != null)
					{
						try
						{
							MethodInvoker mi = new MethodInvoker(_childUIForm.Hide);
							_childUIForm.BeginInvoke(mi);
						}
						catch
						{
							// To handle a race condition and eliminate the need for forcing blocking.
							// If the frmVisualCommandMgr has already been disposed, this will throw an exception
							// we should expect and gracefully handle.
						}
					}
				}
				else
				{
					//
					// unblock _BlockUntilFinished()
					//
					_finished = true;

				}
			}
			catch (Exception excp)
			{
                t.LogFormatted(WDLogLevel.ERROR, "EH_CF EXCEPTION");

				retval = WelbeTix.E_FAILED;
				t.LogException(excp);
			}
			finally
			{
				if (!_showForm)
				{
					// In hidden mode _finished is forced true even after an exception, so
					// _BlockUntilFinished cannot wait forever.
					if (false == _finished)
					{
						t.LogFormatted(WDLogLevel.ERROR, "EH_CF Finally, unexpected");

						_finished = true;
					}
				}
			}

			return retval;
		}
    }
}
