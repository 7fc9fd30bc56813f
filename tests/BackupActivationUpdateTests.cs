using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

/// <summary>The service and the vendor services' stand-in, started as the README starts them.</summary>
public class VendorFixture : ServiceProcess, IDisposable
{
    public static readonly string VersionFile = Path.Combine(Path.GetTempPath(), "wclient-versioncheck.xml");
    public readonly Process Vendor;

    public VendorFixture()
    {
        WriteVersion(1, 0, 23);
        ProcessStartInfo info = new ProcessStartInfo("mono", "VendorServices.exe " + VersionFile);
        info.WorkingDirectory = BinFolder();
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        Vendor = Process.Start(info);
        Vendor.StandardOutput.ReadLine();
    }

    /// <summary>The version the stand-in's version check answers.</summary>
    public static void WriteVersion(int major, int minor, int build)
    {
        string v = "<major>" + major + "</major><minor>" + minor + "</minor><build>" + build + "</build>";
        File.WriteAllText(VersionFile, "<VersionInfo><version>" + v + "</version><minimumVersion>" + v + "</minimumVersion>"
            + "<updateURL>http://127.0.0.1:12905/download/setup.msi</updateURL><remoteVersion>" + build + "</remoteVersion></VersionInfo>");
    }

    public new void Dispose()
    {
        Vendor.StandardInput.WriteLine();
        Vendor.WaitForExit(10000);
        base.Dispose();
    }
}

[Collection("Service")]
public class BackupActivationUpdateTests : IClassFixture<VendorFixture>
{
    private static CCommand Send(CCommand.CommandType type, out WelbeTix result)
    {
        CCommand command = new CCommand(type);
        command.issuer = WDApps.ControlPanel;
        result = ServiceProcess.Send(ref command);
        return command;
    }

    private static COptionDataItem_Live FirstOption(CBackupData data)
    {
        return data.clientOptions.system.Find(s => s.options.Count > 0).options[0];
    }

    [Fact]
    public void RestoreOfABackupBringsTheSavedSettingBack()
    {
        WelbeTix result;
        CBackupData saved = Send(CCommand.CommandType.Command_BackupPrepare, out result).backupData;
        Assert.Equal(WelbeTix.OK, result);
        Assert.True(saved.doClientRegistration && saved.doClientOptions);
        string savedValue = FirstOption(saved).value;

        CBackupData changed = Send(CCommand.CommandType.Command_BackupPrepare, out result).backupData;
        FirstOption(changed).value = savedValue + "1";
        changed.doClientRegistration = false;
        CCommand restore = new CCommand(CCommand.CommandType.Command_BackupRestore);
        restore.issuer = WDApps.ControlPanel;
        restore.backupData = changed;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref restore));
        Assert.Equal(savedValue + "1", FirstOption(Send(CCommand.CommandType.Command_BackupPrepare, out result).backupData).value);

        restore.backupData = saved;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref restore));
        Assert.Equal(savedValue, FirstOption(Send(CCommand.CommandType.Command_BackupPrepare, out result).backupData).value);

        // A backup of another program is refused with its message.
        saved.info.targetApp = WDApps.WMS;
        restore.backupData = saved;
        Assert.Equal(WelbeTix.Fail_Version_Incorrect, ServiceProcess.Send(ref restore));
    }

    [Fact]
    public void ActivationIsRefusedByTheLicenceServerAndTheClientStaysUnlicensed()
    {
        CCommand command = new CCommand(CCommand.CommandType.Command_ConstructLicenseAuthPacket1_BeforeActivation);
        command.issuer = WDApps.ControlPanel;
        command.licenseRequest = new clr0();
        command.licenseRequest.rt3 = clr0.rt0.ACTIVATE_0;
        command.licenseRequest.kc3 = "AAAAAAAAA-AAAAAA-AAAAAAA-AAAAAA-A";
        Assert.Equal(WelbeTix.Fail_License_CannotVerifyLicensePacket, ServiceProcess.Send(ref command));

        // A malformed key is refused by the registration before anything is kept.
        command = new CCommand(CCommand.CommandType.Command_ActivateOrDeactivateMsi__IssueLicenseAuth);
        command.issuer = WDApps.ControlPanel;
        command.keyCode = "AAAA-BBBB";
        Assert.Equal(WelbeTix.ERROR_BAD_CMD, ServiceProcess.Send(ref command));

        WelbeTix result;
        command = Send(CCommand.CommandType.Command_TestConnection, out result);
        Assert.Equal(OperationCode.Unlicensed, command.commandCPL.cx.StatusInfo.ClientIdentity.activationState);
    }

    [Fact]
    public void UpdateCheckComparesTheOfferedVersionAndDropsAnUnsignedInstaller()
    {
        WelbeTix result;
        VendorFixture.WriteVersion(1, 0, 23);
        Send(CCommand.CommandType.Command_ClearSystemCaches, out result);
        Assert.Equal(WelbeTix.WD_ERROR_UPDATER_NOT_NEEDED, result);

        string installer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalmerix", "Client", "Client Installers", "JalmerixInstaller_PlatformSpecific.msi");
        Directory.CreateDirectory(Path.GetDirectoryName(installer));
        File.WriteAllText(installer, "not a signed installer");
        VendorFixture.WriteVersion(1, 1, 0);
        Send(CCommand.CommandType.Command_ClearSystemCaches, out result);
        Assert.Equal(WelbeTix.WD_SUCCESS, result);
        Assert.False(File.Exists(installer));
    }

    [Fact]
    public void DisconnectClearsTheServerBindingAndRenewMakesANewKeyPair()
    {
        WelbeTix result;
        CCommand bind = new CCommand(CCommand.CommandType.Command_SetWMSGuid);
        bind.issuer = WDApps.WMS;
        bind.issuerGuidStr = Guid.NewGuid().ToString();
        ServiceProcess.Send(ref bind);
        string key = Send(CCommand.CommandType.Command_BackupPrepare, out result).backupData.clientRegistration.appRSAKey;

        Send(CCommand.CommandType.Command_Install, out result);
        Assert.Equal(WelbeTix.OK, result);
        Assert.Equal("", Send(CCommand.CommandType.Command_TestConnection, out result).commandCPL.cx.StatusInfo.wmsGuidStr);
        Assert.Equal(key, Send(CCommand.CommandType.Command_BackupPrepare, out result).backupData.clientRegistration.appRSAKey);

        CCommand renew = new CCommand(CCommand.CommandType.Command_Install);
        renew.issuer = WDApps.ControlPanel;
        renew.regenerateClientKeyPair = true;
        Assert.Equal(WelbeTix.OK, ServiceProcess.Send(ref renew));
        Assert.NotEqual(key, Send(CCommand.CommandType.Command_BackupPrepare, out result).backupData.clientRegistration.appRSAKey);
    }
}
