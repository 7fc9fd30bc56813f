using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EVVELOR;
using Microsoft.Win32;
using Xunit;

/// <summary>The service and the vendor services' stand-in, started as the README starts them.</summary>
public class VendorFixture : ServiceProcess, IDisposable
{
    public static readonly string VersionFile = Path.Combine(Path.GetTempPath(), "wclient-versioncheck.xml");
    public readonly Process Vendor;
    private readonly List<string> lines = new List<string>();

    /// <summary>The service starts bound to a management server, as a client joined to one does.</summary>
    static VendorFixture()
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Constants.RegistryPaths.Vp360KeyPath))
            key.SetValue("wmsGuidStr", Guid.NewGuid().ToString());
    }

    public VendorFixture()
    {
        WriteVersion(1, 0, 23);
        ProcessStartInfo info = new ProcessStartInfo("mono", "VendorServices.exe " + VersionFile);
        info.WorkingDirectory = BinFolder();
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        Vendor = Process.Start(info);
        Vendor.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { lock (lines) lines.Add(e.Data); };
        Vendor.BeginOutputReadLine();
        PanelDriver.Until(() => Count("listening") > 0, 20);
    }

    /// <summary>How many lines of the stand-in's output hold text.</summary>
    public int Count(string text)
    {
        lock (lines) return lines.FindAll(l => l != null && l.Contains(text)).Count;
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
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Constants.RegistryPaths.Vp360KeyPath))
            key.SetValue("wmsGuidStr", "");
    }
}

/// <summary>
/// The administrator's Help menu jobs of the control panel (run as PanelDriver runs it, as root)
/// against the service and the vendor services' stand-in.
/// </summary>
[Collection("Service")]
public class BackupActivationUpdateTests : IClassFixture<VendorFixture>
{
    private readonly VendorFixture vendor;

    public BackupActivationUpdateTests(VendorFixture vendor)
    {
        this.vendor = vendor;
    }

    private static CCommand Send(CCommand.CommandType type)
    {
        CCommand command = new CCommand(type);
        command.issuer = WDApps.ControlPanel;
        ServiceProcess.Send(ref command);
        return command;
    }

    private static string FirstOptionValue()
    {
        return Send(CCommand.CommandType.QueryBackup).backupData.clientOptions.system.Find(s => s.options.Count > 0).options[0].value;
    }

    /// <summary>
    /// In the panel's domain: notes the shown controls of the next form of that type, types text
    /// into its text box and presses its button that gives result.
    /// </summary>
    private static void Answer(string type, DialogResult result, string textOrNull = null)
    {
        Form f = PanelDriver.Find(type, 30);
        if (f == null) { PanelDriver.Note("no " + type); return; }
        f.Invoke((MethodInvoker)delegate
        {
            string text = f.Text;
            Button press = null;
            foreach (Control c in f.Controls)
            {
                if (c.Visible) text += " | " + c.Text;
                if (c is TextBox && textOrNull != null) c.Text = textOrNull;
                if (c is Button && ((Button)c).DialogResult == result) press = (Button)c;
            }
            PanelDriver.Note(text);
            press.PerformClick();
        });
        PanelDriver.Until(() => !f.Visible, 10);
    }

    /// <summary>Names the file in the panel's open or save dialog, Mono's own form, and accepts it.</summary>
    private static void Choose(Form panel, string dialogField, string path)
    {
        BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
        FileDialog dialog = (FileDialog)typeof(ControlPanelForm).GetField(dialogField, flags).GetValue(panel);
        Form form = (Form)typeof(FileDialog).GetField("form", flags).GetValue(dialog);
        PanelDriver.Until(() => form.Visible, 30);
        form.Invoke((MethodInvoker)delegate
        {
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", flags).GetValue(dialog)).Text = path;
            ((Button)typeof(FileDialog).GetField("openSaveButton", flags).GetValue(dialog)).PerformClick();
        });
    }

    [Fact]
    public void BackupThenRestoreBringsTheSavedSettingBackAndAFileThatIsNotABackupIsRefused()
    {
        string seen = PanelDriver.Run(DriveBackup);
        Assert.Contains("saved BackupInformation.xml JalmerixLicenseAuthorization.xml OptionsBackup.xml", seen);
        Assert.Contains("changed True", seen);
        Assert.Contains("Restore completed successfully", seen);
        Assert.Contains("restored True", seen);
        Assert.Matches("options only:\n.*\n.*Restore completed successfully", seen);
        Assert.Contains("ZipException", seen);
    }

    private static void DriveBackup()
    {
        PanelDriver.Start(() =>
        {
            Form panel = PanelDriver.Panel();
            string backup = Path.Combine(Path.GetTempPath(), "wclient-test.wdbak");
            File.Delete(backup);
            string saved = FirstOptionValue();
            PanelDriver.Click(panel, "tsmiClientBackup");
            Answer("frmSettings", DialogResult.OK);
            Choose(panel, "saveFileDialog1", backup);
            PanelDriver.Until(() => File.Exists(backup), 10);
            Thread.Sleep(2000);
            List<ZipArchiveReader.ExtractedFile> entries;
            new ZipArchiveReader(backup).ReadEntries(out entries);
            PanelDriver.Note("saved " + string.Join(" ", entries.ConvertAll(e => e.FileName)));

            CCommand change = new CCommand(CCommand.CommandType.RestoreClient);
            change.issuer = WDApps.ControlPanel;
            change.backupData = Send(CCommand.CommandType.QueryBackup).backupData;
            change.backupData.clientOptions.system.Find(s => s.options.Count > 0).options[0].value = saved + "1";
            change.backupData.doClientRegistration = false;
            ServiceProcess.Send(ref change);
            PanelDriver.Note("changed " + (FirstOptionValue() == saved + "1"));

            PanelDriver.Click(panel, "tsmiClientRestore");
            Choose(panel, "openFileDialog1", backup);
            Answer("frmSettings", DialogResult.OK);
            Answer("frmWDMsgBox", DialogResult.OK);
            PanelDriver.Note("restored " + (FirstOptionValue() == saved));

            // A backup of the options alone offers and restores them alone.
            CBackupData optionsOnly = Send(CCommand.CommandType.QueryBackup).backupData;
            optionsOnly.doClientRegistration = false;
            string options = Path.Combine(Path.GetTempPath(), "wclient-options.wdbak");
            File.Delete(options);
            ClientUtils.CreateBakFile(options, optionsOnly);
            PanelDriver.Note("options only:");
            PanelDriver.Click(panel, "tsmiClientRestore");
            Choose(panel, "openFileDialog1", options);
            Answer("frmSettings", DialogResult.OK);
            PanelDriver.Dismiss("frmWDMsgBox", 30);
            // A refused restore shows its reason, then that it failed.
            PanelDriver.Dismiss("frmWDMsgBox", 5);

            string text = Path.Combine(Path.GetTempPath(), "wclient-text.wdbak");
            File.WriteAllText(text, "not a backup");
            PanelDriver.Click(panel, "tsmiClientRestore");
            Choose(panel, "openFileDialog1", text);
            PanelDriver.Dismiss("frmErrorDisplay", 30);
        });
    }

    [Fact]
    public void ActivationIsRefusedByTheLicenceServerAndAMalformedKeyBeforeItIsSent()
    {
        int asked = vendor.Count("POST /license");
        string seen = PanelDriver.Run(DriveActivation);
        Assert.Contains("Failed to verify license packet", seen);
        Assert.Contains("The KeyCode is in an invalid format: AAAA-BBBB", seen);
        Assert.Contains("unlicensed True", seen);
        Assert.Equal(asked + 1, vendor.Count("POST /license"));
    }

    private static void DriveActivation()
    {
        PanelDriver.Start(() =>
        {
            // The registration offered at the start, then the security token the KeyCode asks for.
            Answer("frmGetText", DialogResult.OK, "AAAAAAAAA-AAAAAA-AAAAAAA-AAAAAA-A");
            Answer("frmGetText", DialogResult.OK, "");
            Answer("frmWDMsgBox", DialogResult.OK);
            Form panel = PanelDriver.Find("ControlPanelForm", 30);
            PanelDriver.Until(() => PanelDriver.Read(panel, "tsbClean", "Enabled") == "True", 60);
            PanelDriver.Click(panel, "tsmiActivation");
            Answer("frmGetText", DialogResult.OK, "AAAA-BBBB");
            Answer("frmGetText", DialogResult.OK, "");
            Answer("frmWDMsgBox", DialogResult.OK);
            PanelDriver.Note("unlicensed " + (Send(CCommand.CommandType.Command_TestConnection).commandCPL.cx.StatusInfo.ClientIdentity.activationState == OperationCode.Unlicensed));
        });
    }

    [Fact]
    public void UpdateCheckSaysUpToDateOrTakesTheNewerVersionAndDropsAnUnsignedInstaller()
    {
        string seen = PanelDriver.Run(DriveUpdate);
        // Told as information: a plain box, without the technical details of a failure.
        string upToDate = Array.Find(seen.Split('\n'), l => l.Contains("This version is already up-to-date"));
        Assert.DoesNotContain("Details", upToDate);
        Assert.Contains("newer: installer dropped True, message False", seen);
    }

    private static void DriveUpdate()
    {
        PanelDriver.Start(() =>
        {
            Form panel = PanelDriver.Panel();
            VendorFixture.WriteVersion(1, 0, 23);
            PanelDriver.Click(panel, "tsmiCheckForUpdates");
            Answer("frmWDMsgBox", DialogResult.OK);

            string installer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalmerix", "Client", "Client Installers", "JalmerixInstaller_PlatformSpecific.msi");
            Directory.CreateDirectory(Path.GetDirectoryName(installer));
            File.WriteAllText(installer, "not a signed installer");
            VendorFixture.WriteVersion(1, 1, 0);
            PanelDriver.Click(panel, "tsmiCheckForUpdates");
            bool dropped = PanelDriver.Until(() => !File.Exists(installer), 30);
            PanelDriver.Note("newer: installer dropped " + dropped + ", message " + (PanelDriver.Find("frmWDMsgBox", 5) != null));
        });
    }

    [Fact]
    public void DisconnectClearsTheServerBindingAndRenewKeysMakesANewKeyPair()
    {
        string seen = PanelDriver.Run(DriveDisconnect);
        Assert.Contains("bound True", seen);
        Assert.Contains("disconnected True, same key True", seen);
        Assert.Contains("renewed True", seen);
    }

    private static string Key()
    {
        return Send(CCommand.CommandType.QueryBackup).backupData.clientRegistration.appRSAKey;
    }

    private static string Server()
    {
        return Send(CCommand.CommandType.Command_TestConnection).commandCPL.cx.StatusInfo.wmsGuidStr;
    }

    /// <summary>The menu item shows only while a server is connected; its handler runs as its click does.</summary>
    private static void Disconnect(Form panel, DialogResult regenerateKeys)
    {
        PanelDriver.Post(panel, () => typeof(ControlPanelForm).GetMethod("tsmiDisconnect_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, EventArgs.Empty }));
        Answer("frmWDMsgBox", DialogResult.OK);
        Answer("frmWDMsgBox", regenerateKeys);
    }

    private static void DriveDisconnect()
    {
        PanelDriver.Start(() =>
        {
            Form panel = PanelDriver.Panel();
            PanelDriver.Note("bound " + (Server() != ""));
            string key = Key();

            Disconnect(panel, DialogResult.No);
            PanelDriver.Note("disconnected " + PanelDriver.Until(() => Server() == "", 20) + ", same key " + (Key() == key));
            Disconnect(panel, DialogResult.Yes);
            PanelDriver.Note("renewed " + PanelDriver.Until(() => Key() != key, 20));
        });
    }
}
