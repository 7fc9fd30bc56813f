/*
 * Keeps one process-wide busy flag tied to a single form. GetLock succeeds only while the flag is
 * clear, and then sets it and shows the wait cursor; otherwise it returns access denied.
 * ReleaseLock clears the flag and restores the default cursor. Initialize must run first, since
 * both methods use the stored form.
 */
using System;
namespace EVVELOR
{
    public class COptionsLock
    {
        private static Boolean LockState = false;

        private static System.Windows.Forms.Form ThisForm;
        
        public static void Initialize(System.Windows.Forms.Form form)
        {
            ThisForm = form;
        }

        public static WelbeTix GetLock()
        {
            WelbeTix result = WelbeTix.kRESULT_SUCCESS;
            
            if (LockState==false)
            {
                LockState = true;
                ThisForm.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            }
            else
            {
                result = WelbeTix.kRESULT_ACCESS_DENIED;
            }
            return result;
        }

        public static void ReleaseLock()
        {
            LockState = false;
            ThisForm.Cursor = System.Windows.Forms.Cursors.Default;
        }

        public static bool IsLocked()
        {
            return LockState;
        }
    }
}
