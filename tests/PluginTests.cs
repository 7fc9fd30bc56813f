using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The application plugins: the list the options offer, and the cleaning of a user made for the
/// run (its history keys in HKCU, its files under the profile it is given).
/// </summary>
[Collection("Service")]
public class PluginTests
{
    const string Profile = "/tmp/plugin-test-profile";

    [Fact]
    public void LoadPairsListsEveryPluginTheCleanersOwnTurnedOff()
    {
        List<CPair> pairs;
        Assert.Equal(WelbeTix.OK, new PluginCleanupService(new Version(1, 0, 0, 0)).LoadPairs(out pairs));
        Assert.Equal(92, pairs.Count);
        Assert.All(pairs, p => Assert.Equal("False", p.v));
        Assert.Contains(pairs, p => p.k == "UPLUGIN_WINRAR3" && p.info == "WinRar 3.0" && p.valueIsBoolString);
    }

    [Fact]
    public void EnabledPluginsAreCleanedAndDisabledOnesKept()
    {
        string[] files = Prepare();
        Clean(Pair("UPLUGIN_WINRAR3", true), Pair("UPLUGIN_OPENOFFICE_3", true), Pair("UPLUGIN_WINZIP", false), Pair("UPLUGIN_OPENOFFICE_2", false));
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\WinRAR\ArcHistory"));
        using (RegistryKey general = Registry.CurrentUser.OpenSubKey(@"Software\WinRAR\General"))
        {
            Assert.Null(general.GetValue("LastFolder"));
            Assert.Equal("kept", general.GetValue("Other"));
        }
        Assert.False(File.Exists(files[0]));
        Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Nico Mak Computing\WinZip\extract"));
        Assert.True(File.Exists(files[1]));
    }

    [Fact]
    public void UnknownIdMovesOnAndIsReportedUnknownAtTheEnd()
    {
        Prepare();
        Clean(Pair("UPLUGIN_NO_SUCH", true), Pair("UPLUGIN_WINRAR3", true));
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\WinRAR\ArcHistory"));
        CStop stop = new CStop("test");
        CFilesM filesm = new CFilesM();
        filesm.Initialize(false, false, false, 0, 1, ref stop, ref stop, null);
        Assert.Equal(WelbeTix.WD_E_PLUGINS_UNKNOWN_CLIENT_PLUGIN_ID, new ArchiverCleaner(new Version(1, 0, 0, 0), new CRegM(false, 0, 1, false, ref stop), filesm).Clean("UPLUGIN_NO_SUCH"));
        Assert.Equal(WelbeTix.RC_PLUGIN_NOTFOUND, new PluginCleaner(new Version(1, 0, 0, 0), new CRegM(false, 0, 1, false, ref stop), filesm).Clean("UPLUGIN_NO_SUCH"));
    }

    /// <summary>The history of WinRAR 3 and WinZip in HKCU, OpenOffice 3 and 2 files under AppData.</summary>
    private static string[] Prepare()
    {
        if (Directory.Exists(Profile))
        {
            Directory.Delete(Profile, true);
        }
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\WinRAR\ArcHistory"))
        {
            k.SetValue("0", "/tmp/secret.rar");
        }
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\WinRAR\General"))
        {
            k.SetValue("LastFolder", "/tmp/secret");
            k.SetValue("Other", "kept");
        }
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Nico Mak Computing\WinZip\extract"))
        {
            k.SetValue("extract1", "/tmp/secret");
        }
        string[] files = { Profile + "/AppData/OpenOffice.org/3/user/registry/data/org/openoffice/Office/Histories.xcu", Profile + "/AppData/OpenOffice.org2/user/registry/data/org/openoffice/Office/Common.xcu" };
        foreach (string f in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, "secret");
        }
        return files;
    }

    private static CPair Pair(string id, bool on)
    {
        CPair p = new CPair();
        p.k = id;
        p.v = on.ToString();
        p.valueIsBoolString = true;
        return p;
    }

    /// <summary>Cleans as the service's per-user cleaning does, for a user whose profile is Profile.</summary>
    private static void Clean(params CPair[] pairs)
    {
        CStop stop = new CStop("test");
        CRegM regm = new CRegM(false, 0, 1, false, ref stop);
        regm.userProfile = new CUserProfile();
        regm.userProfile.profileImagePath = Profile;
        regm.userProfile.specialFolders.AppData = Profile + "/AppData";
        CFilesM filesm = new CFilesM();
        filesm.Initialize(false, true, false, 0, 1, ref stop, ref stop, null);
        Assert.Equal(WelbeTix.OK, new PluginCleanupService(new Version(1, 0, 0, 0)).CleanSelected(pairs.ToList(), regm, filesm, ref stop));
    }
}
