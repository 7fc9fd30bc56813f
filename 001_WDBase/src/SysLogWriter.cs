using System;

/// <summary>
/// Remote syslog output of log entries. No part sets a syslog destination, so there is nothing to
/// send and each entry is done with at once.
/// </summary>
public static class SysLogWriter
{
    public static WelbeTix a(WDLogLevel a_level, string a_strLogName, string a_strMessage)
    {
        return WelbeTix.OK;
    }
}
