/*
 * Static wrappers that show the application's own message box form modally under a fixed caption.
 * Each wrapper picks a button set, an icon and, where needed, special buttons, error details or
 * stack text. Every call builds a new frmWDMsgBox inside a using block, configures it through Mbx,
 * shows it with ShowDialog, and disposes it when the dialog closes. The auto-closing, OK-only and
 * error wrappers catch exceptions and log them through FileLogger. The OK/Cancel, Yes/No and
 * Yes/No/Cancel wrappers let exceptions reach the caller.
 */
using System;
using System.Windows.Forms;

namespace EVVELOR
{
    public class CMbx
    {
        /// <summary>
        /// Passes the countdown and the special button type to the form and returns the dialog's
        /// result. If building or showing the form throws, the exception is logged and
        /// DialogResult.Abort is returned instead.
        /// </summary>
        public static DialogResult MbxAutoClosing(String strMsg, TimeSpan countdown, MessageBoxButtons messageBoxButtons, SpecialButtonsType specialButtonsType)
        {
            DialogResult x = DialogResult.Abort;
            try
            {
                using (frmWDMsgBox frm = new frmWDMsgBox())
                {
                    frm.Mbx("Windisk", strMsg, messageBoxButtons, MbxIcons.INFORMATION, countdown, specialButtonsType);
                    x = frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
            return x;
        }

        #region Messagebox with Normal Buttons, OK only / OK and Cancel / Yes and No / Yes, No and Cancel
        public static void Mbx(String strMsg)
        {
            try
            {
                using (frmWDMsgBox frm = new frmWDMsgBox())
                {
                    frm.Mbx("Windisk", strMsg, MessageBoxButtons.OK, MbxIcons.INFORMATION);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        public static void MbxWarn(String strMsg)
        {
            try
            {
                using (frmWDMsgBox frm = new frmWDMsgBox())
                {
                    frm.Mbx("Windisk", strMsg, MessageBoxButtons.OK, MbxIcons.WARNING);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        public static void MbxErr(String strMsg)
        {
            try
            {
                using (frmWDMsgBox frm = new frmWDMsgBox())
                {
                    frm.Mbx("Windisk", strMsg, MessageBoxButtons.OK, MbxIcons.ERROR);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        public static void MbxErr(String strMsg, String errorDetails)
        {
            try
            {
                using (frmWDMsgBox frm = new frmWDMsgBox())
                {
                    // The error-details special button is requested in Mbx, and the details text
                    // is set before the dialog is shown.
                    frm.Mbx("Windisk", strMsg, MessageBoxButtons.OK, MbxIcons.ERROR, SpecialButtonsType.ERROR_DETAILS);
                    frm.SetErrorDetails(errorDetails);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                FileLogger.LogException(ex);
            }
        }

        /// <summary>
        /// OK/Cancel question box whose StackMsg is handed to the form through SetStackTrace. It
        /// returns the form's dialog result.
        /// </summary>
        public static DialogResult MbxStackTrace(String strMsg, String StackMsg)
        {
            return MbxStackTraceOC(strMsg, true, StackMsg);
        }

        /// <summary>
        /// The same OK/Cancel question box without any stack text. Nothing here catches exceptions,
        /// so failures reach the caller.
        /// </summary>
        public static DialogResult MbxOC(String strMsg)
        {
            return MbxStackTraceOC(strMsg, false);
        }

        /// <summary>
        /// status decides whether SetStackTrace is called, and StackMsg (null by default) is used
        /// only when status is true. Abort is never returned, because either ShowDialog assigns x
        /// or the exception propagates.
        /// </summary>
        private static DialogResult MbxStackTraceOC(String strMsg, Boolean status, String StackMsg = null)
        {
            DialogResult x = DialogResult.Abort;
            using (frmWDMsgBox frm = new frmWDMsgBox())
            {
                frm.Mbx("Windisk", strMsg, MessageBoxButtons.OKCancel, MbxIcons.QUESTION);
                if(status)
                {
                    frm.SetStackTrace(StackMsg);
                }
                x = frm.ShowDialog();
            }
            return x;
        }

        /// <summary>
        /// Yes/No question box that returns the form's dialog result. Exceptions are not caught.
        /// </summary>
        public static DialogResult MbxYN(String strMsg)
        {
            DialogResult x = DialogResult.Abort;
            using (frmWDMsgBox frm = new frmWDMsgBox())
            {
                frm.Mbx("Windisk", strMsg, MessageBoxButtons.YesNo, MbxIcons.QUESTION);
                x = frm.ShowDialog();
            }
            return x;
        }
        #endregion
        
        #region Messagebox with Additional Buttons, Elevation
        /// <summary>
        /// Yes/No/Cancel box with the ELEVATION special buttons. The private overload gives it a
        /// warning icon and centres it on its parent.
        /// </summary>
        public static DialogResult MbxYNC_WithElevation(String strMsg)
        {
            return MbxYNC(strMsg, SpecialButtonsType.ELEVATION);
        }

        public static DialogResult MbxYNC(String strMsg)
        {
            return MbxYNC(strMsg, SpecialButtonsType.NONE); 
        }

        /// <summary>
        /// Only NONE and ELEVATION are passed, by the two public overloads above. NONE gives a
        /// plain question box. ELEVATION switches to the warning icon, adds the special buttons and
        /// sets CenterParent.
        /// </summary>
        private static DialogResult MbxYNC(String strMsg, SpecialButtonsType specialButtonsType)
        {
            DialogResult x = DialogResult.Abort;
            using (frmWDMsgBox frm = new frmWDMsgBox())
            {
                switch (specialButtonsType)
                {
                    case SpecialButtonsType.NONE:
                        frm.Mbx("Windisk", strMsg, MessageBoxButtons.YesNoCancel, MbxIcons.QUESTION);
                        break;
                    case SpecialButtonsType.ELEVATION:
                        frm.Mbx("Windisk", strMsg, MessageBoxButtons.YesNoCancel, MbxIcons.WARNING, specialButtonsType);
                        frm.StartPosition = FormStartPosition.CenterParent;
                        break;
                }
                x = frm.ShowDialog();
            }
            return x;
        }
        #endregion

    }
}
