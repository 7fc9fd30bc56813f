/*
 * Installs or uninstalls an ODBC driver by calling the install and uninstall exports of a native
 * DLL, picking the 64-bit or 32-bit DLL from ArchitectureHelper.GetPlatform. Install runs on a
 * background thread, and uninstall runs on the caller's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

public class OdbcInstaller
{
    /// <summary>
    /// The GetPlatform value that selects the 64-bit DLL; any other value selects the 32-bit one.
    /// </summary>
    private const int OsBitness64 = 1;

    /// <summary>
    /// Holds the most recently started install thread; each StartInstall call replaces it.
    /// </summary>
    private static Thread odbcInstallThread;

    /// <summary>
    /// Both DLLs export the same names, so EntryPoint maps each export to its own managed name. The
    /// four parameters follow the rundll32 entry-point shape: window, instance, command line, show
    /// flag.
    /// </summary>
    [DllImport("wdsqlite3odbc.dll", EntryPoint = "install")]
    static extern void install_32(IntPtr hwnd, IntPtr hinst, string lpszCmdLine, int nCmdShow);

    [DllImport("wdsqlite3odbc.dll", EntryPoint = "uninstall")]
    static extern void uninstall_32(IntPtr hwnd, IntPtr hinst, string lpszCmdLine, int nCmdShow);

    [DllImport("wdsqlite3odbc_64.dll", EntryPoint = "install")]
    static extern void install_64(IntPtr hwnd, IntPtr hinst, string lpszCmdLine, int nCmdShow);

    [DllImport("wdsqlite3odbc_64.dll", EntryPoint = "uninstall")]
    static extern void uninstall_64(IntPtr hwnd, IntPtr hinst, string lpszCmdLine, int nCmdShow);

    // starts the thread
    public static void StartInstall()
    {
        // Returns as soon as the thread starts; as a background thread it does not keep the
        // process alive. A failure to start it is logged and thrown again.
        try
        {
            odbcInstallThread = new Thread(new ThreadStart(odbcInstallThreadProc));

            odbcInstallThread.Name = "WD_SQLITE_INSTALL_THREADPROC";

            odbcInstallThread.IsBackground = true;

            odbcInstallThread.Start();
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
            throw i;
        }
    }

    /// <summary>
    /// An exception thrown on this thread (a DLL that is missing or does not load) is logged, so
    /// it does not end the process.
    /// </summary>
    static void odbcInstallThreadProc()
    {
        try
        {
            FileLogger.LogFormatted(WDLogLevel.Detail, "ODBC Install ThreadProc Start");

            int osBitNess = ArchitectureHelper.GetPlatform();

            if (osBitNess == OsBitness64)
            {
                // Both handles are passed as zero, with "[quiet]" as the command line and 0 as the
                // show flag.
                install_64(IntPtr.Zero, IntPtr.Zero, "[quiet]", 0);
            }
            else
            {
                install_32(IntPtr.Zero, IntPtr.Zero, "[quiet]", 0);
            }

            FileLogger.LogFormatted(WDLogLevel.Detail, "ODBC Install ThreadProc End");
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
        }
    }

    /// <summary>
    /// Unlike install, runs synchronously, and any exception from the native call is logged and
    /// then passed on to the caller.
    /// </summary>
    public static void UninstallDrivers()
    {
        try
        {
            int osBitNess = ArchitectureHelper.GetPlatform();

            if (osBitNess == OsBitness64)
            {
                uninstall_64(IntPtr.Zero, IntPtr.Zero, "[quiet]", 0);
            }
            else
            {
                uninstall_32(IntPtr.Zero, IntPtr.Zero, "[quiet]", 0);
            }
        }
        catch (Exception i)
        {
            FileLogger.LogException(i);
            throw i;
        }
    }
}
