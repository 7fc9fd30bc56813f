using System;
using System.Threading;
using System.Windows.Forms;

namespace EVVELOR
{
    /// <summary>
    /// Base of the command managers (CVisualCommandMgr, CHiddenCommandMgrWMS): holds the parent
    /// and progress forms and lets the caller wait until a worker's completion handler sets
    /// _finished.
    /// </summary>
    public class CShowDialog
    {
        /// <summary>
        /// Null when there is no UI, as in the command-line program.
        /// </summary>
        protected Form _parentForm;
        protected bool _showForm;
        protected Form _childUIForm;
        /// <summary>
        /// Set on the worker's thread, read on the caller's thread.
        /// </summary>
        protected volatile bool _finished;

        const int cWaitStepMs = 20;

        protected void _DisableParentForm()
        {
            try
            {
                if (_parentForm != null)
                {
                    _parentForm.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        protected void _EnableParentForm()
        {
            try
            {
                if (_parentForm != null)
                {
                    _parentForm.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns once _finished is set. With a parent form, pending messages are pumped so the
        /// UI keeps painting; without one WinForms is not touched, so no display is needed.
        /// </summary>
        protected void _BlockUntilFinished()
        {
            while (!_finished)
            {
                if (_parentForm != null)
                {
                    Application.DoEvents();
                }
                Thread.Sleep(cWaitStepMs);
            }
        }
    }
}
