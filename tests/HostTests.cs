using System;
using System.IO;
using System.Security.Principal;
using Xunit;

/// <summary>
/// The host stand-ins reached through the project's own code: INI files, the OS version and account
/// lookup (answered on Linux by stubs/win32 through the dllmap in WDBase.dll.config).
/// </summary>
public class HostTests
{
    [Fact]
    public void IniValueWrittenIsReadBackAndAMissingKeyReadsEmpty()
    {
        string ini = Path.Combine(Path.GetTempPath(), "HostTests" + Guid.NewGuid().ToString("N") + ".ini");
        try
        {
            Assert.True(IniFileHelper.WriteIniValue(ini, "Client", "Port", 8080));
            Assert.True(IniFileHelper.WriteIniValue(ini, "Client", "Name", "first"));
            Assert.True(IniFileHelper.WriteIniValue(ini, "Client", "Name", "second"));
            Assert.Equal("8080", IniFileHelper.ReadIniValue(ini, "client", "PORT", 256));
            Assert.Equal("second", IniFileHelper.ReadIniValue(ini, "Client", "Name", 256));
            Assert.Equal("", IniFileHelper.ReadIniValue(ini, "Client", "Missing", 256));
        }
        finally
        {
            File.Delete(ini);
        }
    }

    [Fact]
    public void OsVersionIsWindows7Workstation()
    {
        OsVersionInfo info;
        new ConfigLoader().GetOsVersion(out info);
        Assert.Equal(OsVersionInfo.WDOSFamily.Vista, info.Family);
        Assert.Equal(6, info.Major);
        Assert.Equal(1, info.Minor);
        Assert.StartsWith("Windows 7", info.Description);
        Assert.Contains("6.1.7601", info.VersionText);
    }

    [Fact]
    public void CurrentUserSidIsInTheMachineDomainAndMapsBackToItsName()
    {
        SecurityIdentifier machine;
        Assert.Equal(WelbeTix.OK, AccountLookup.GetMachineSid(out machine));
        Assert.StartsWith("S-1-5-21-", machine.Value);

        SecurityIdentifier user;
        Assert.Equal(WelbeTix.OK, EventLogger.TranslateAccountNameToSid(Environment.UserName, out user));
        Assert.StartsWith(machine.Value + "-", user.Value);

        string account;
        Assert.Equal(WelbeTix.OK, EventLogger.TranslateSidToAccountName(user, out account));
        Assert.Equal(Environment.MachineName + "\\" + Environment.UserName, account, StringComparer.OrdinalIgnoreCase);
    }
}
