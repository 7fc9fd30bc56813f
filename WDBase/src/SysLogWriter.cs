using System;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// Sends log entries to a remote syslog host (UDP port 514) when the syslog option is on.
/// </summary>
public static class SysLogWriter
{
    private static bool enabled;
    private static WDLogLevel maxLevel;
    private static string host;

    /// <summary>Turns the sending on or off, with the most verbose level to send and the host.</summary>
    public static void Configure(bool a_bEnabled, WDLogLevel a_level, string a_strHost)
    {
        enabled = a_bEnabled && !string.IsNullOrEmpty(a_strHost);
        maxLevel = a_level;
        host = a_strHost;
    }

    public static WelbeTix Send(WDLogLevel a_level, string a_strLogName, string a_strMessage)
    {
        if (!enabled || (int)a_level > (int)maxLevel)
        {
            return WelbeTix.OK;
        }
        try
        {
            // Facility user (1); errors and worse are sent as errors (3), the rest as information (6).
            int priority = 8 + ((int)a_level <= (int)WDLogLevel.Error ? 3 : 6);
            byte[] data = Encoding.UTF8.GetBytes(string.Format("<{0}>{1} {2}: {3}", priority, Environment.MachineName, a_strLogName, a_strMessage));
            using (UdpClient udp = new UdpClient())
            {
                udp.Send(data, data.Length, host, 514);
            }
            return WelbeTix.OK;
        }
        catch (Exception)
        {
            return WelbeTix.Fail;
        }
    }
}
