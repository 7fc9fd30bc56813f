using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

/// <summary>
/// Removes the client service that the install registered with the service manager: it is asked
/// to stop, then deleted, each step written to the event log. A service that is not running
/// refuses the stop and is deleted all the same.
/// </summary>
public class ServiceRemover
{
    const string ServiceName = "WindiskClient";
    const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
    const uint SERVICE_ALL_ACCESS = 0xF01FF;
    const uint SERVICE_CONTROL_STOP = 1;

    [StructLayout(LayoutKind.Sequential)]
    struct SERVICE_STATUS
    {
        public uint dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode, dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
    }

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

    [DllImport("advapi32.dll", SetLastError = true)]
    static extern bool ControlService(IntPtr hService, uint dwControl, ref SERVICE_STATUS lpServiceStatus);

    [DllImport("advapi32.dll", SetLastError = true)]
    static extern bool DeleteService(IntPtr hService);

    [DllImport("advapi32.dll", SetLastError = true)]
    static extern bool CloseServiceHandle(IntPtr hSCObject);

    public static void RemoveClientService()
    {
        IntPtr scm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
        if (scm == IntPtr.Zero)
        {
            throw new WDException("Cannot open the service manager: " + EventLogger.GetLastWin32ErrorMessage());
        }
        try
        {
            IntPtr service = OpenService(scm, ServiceName, SERVICE_ALL_ACCESS);
            if (service == IntPtr.Zero)
            {
                EventLogger.WriteEventLogEntry("WUDrv: service " + ServiceName + " not found: " + EventLogger.GetLastWin32ErrorMessage(), EventLogEntryType.Warning);
                return;
            }
            try
            {
                SERVICE_STATUS status = new SERVICE_STATUS();
                bool stopped = ControlService(service, SERVICE_CONTROL_STOP, ref status);
                EventLogger.WriteEventLogEntry("WUDrv: service " + ServiceName + (stopped ? " stopped" : " not stopped: " + EventLogger.GetLastWin32ErrorMessage()), EventLogEntryType.Information);
                if (!DeleteService(service))
                {
                    throw new WDException("Cannot delete service " + ServiceName + ": " + EventLogger.GetLastWin32ErrorMessage());
                }
                EventLogger.WriteEventLogEntry("WUDrv: service " + ServiceName + " deleted", EventLogEntryType.Information);
            }
            finally
            {
                CloseServiceHandle(service);
            }
        }
        finally
        {
            CloseServiceHandle(scm);
        }
    }
}
