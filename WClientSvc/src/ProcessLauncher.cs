using System;
using System.Diagnostics;

/// <summary>
/// Starts a program of this product, with arguments when there are any; a program that cannot be
/// started is logged, not thrown.
/// </summary>
public static class ProcessLauncher
{
    public static WelbeTix Launch(string exePath, bool withArguments, string arguments)
    {
        try
        {
            Process.Start(exePath, withArguments ? arguments : string.Empty);
            return WelbeTix.OK;
        }
        catch (Exception ex)
        {
            FileLogger.LogFormatted(WDLogLevel.Error, "Failed to start {0}: {1}", exePath, ex.Message);
            return WelbeTix.Fail;
        }
    }
}
