using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace WNotify
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            EventLogger.WriteEventLogEntry("WNotify Main start", System.Diagnostics.EventLogEntryType.Information);
            // Both calls must precede NotifyCore.Run(args) creating any form, since
            // SetCompatibleTextRenderingDefault throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            NotifyCore.Run(args);
            EventLogger.WriteEventLogEntry("WNotify Main end", System.Diagnostics.EventLogEntryType.Information);
        }
    }
}
