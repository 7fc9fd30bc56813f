/*
 * Reports the Windows domain the local machine is joined to, using NetGetJoinInformation from
 * Netapi32. Only a domain join yields OK with a name; workgroup or unjoined machines get Fail and
 * a null name. The buffer the API allocates is released with NetApiBufferFree.
 */
using System;
using System.Runtime.InteropServices;

public class NetworkChecker
{
    public static WelbeTix GetDomainName(out string domainName)
    {
        WelbeTix result = WelbeTix.Fail;
        domainName = null;
        IntPtr intPtr = IntPtr.Zero;
        try
        {
            NetApi.NetJoinStatus joinStatus = NetApi.NetJoinStatus.NetSetupUnknownStatus;
            // A null server name asks about the local computer.
            int retValue = NetApi.NetGetJoinInformation(null, out intPtr, out joinStatus);
            if (0 == retValue)
            {
                // The function succeeded.
                if (joinStatus == NetApi.NetJoinStatus.NetSetupDomainName)
                {
                    // The buffer is a Unicode string owned by Netapi32, so it is copied out here
                    // before being freed below.
                    domainName = Marshal.PtrToStringAuto(intPtr);
                    result = WelbeTix.OK;
                }
            }
            else
            {
                FileLogger.LogFormatted(WDLogLevel.Error, "NetGetJoinInformation API failed to succeed: Errorcode: " + Marshal.GetLastWin32Error().ToString(), new object[0]);
            }
            if (IntPtr.Zero != intPtr)
            {
                NetApi.NetApiBufferFree(intPtr);
            }
        }
        catch (Exception exception)
        {
            result = WelbeTix.Fail;
            FileLogger.LogException(exception);
        }
        return result;
    }
}

internal class NetApi
{
    [Serializable]
    public enum NetJoinStatus
    {
        NetSetupUnknownStatus,
        NetSetupUnjoined,
        NetSetupWorkgroupName,
        /// <summary>
        /// Declared in the order of the Win32 NETSETUP_JOIN_STATUS values 0 to 3, which the out
        /// parameter is marshalled as.
        /// </summary>
        NetSetupDomainName
    }

    public const int ErrorSuccess = 0;

    [DllImport("Netapi32.dll", EntryPoint = "NetGetJoinInformation", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int NetGetJoinInformation(string serverName, out IntPtr nameBuffer, out NetJoinStatus joinStatus);


    [DllImport("Netapi32.dll")]
    public static extern int NetApiBufferFree(IntPtr buffer);
}
