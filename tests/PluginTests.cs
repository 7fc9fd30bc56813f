using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The application plugins: the list the options offer, and the plugins the PLUGINS option turns on,
/// cleaned by the service's cleaning of the user made for the run (CleaningTests' wdclean), started
/// behind the licence check as CleaningTests starts it: history keys in the service's HKCU, files
/// under the user's AppData.
/// </summary>
[Collection("Service")]
public class PluginTests
{
    private static readonly string AppData = "/home/" + CleaningTests.UserName + "/AppData/Roaming/";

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
        Assert.Equal("- Other extract1", Clean("UPLUGIN_WINRAR3|True", "UPLUGIN_OPENOFFICE_3|True", "UPLUGIN_WINZIP|False", "UPLUGIN_OPENOFFICE_2|False"));
        Assert.False(File.Exists(files[0]));
        Assert.True(File.Exists(files[1]));
    }

    [Fact]
    public void UnknownIdMovesOnAndIsReportedUnknownAtTheEnd()
    {
        Prepare();
        Assert.Equal("- Other extract1", Clean("UPLUGIN_NO_SUCH|True", "UPLUGIN_WINRAR3|True"));
        // The last cleaner of the chain, the general one, reports what no cleaner knows.
        CStop stop = new CStop("test");
        CFilesM filesm = new CFilesM();
        filesm.Initialize(false, false, false, 0, 1, ref stop, ref stop, null);
        Assert.Equal(WelbeTix.RC_PLUGIN_NOTFOUND, new PluginCleaner(new Version(1, 0, 0, 0), new CRegM(false, 0, 1, false, ref stop), filesm).Clean("UPLUGIN_NO_SUCH"));
    }

    /// <summary>OpenOffice 3 and 2 files under the user's AppData.</summary>
    private static string[] Prepare()
    {
        string[] files = { AppData + "OpenOffice.org/3/user/registry/data/org/openoffice/Office/Histories.xcu", AppData + "OpenOffice.org2/user/registry/data/org/openoffice/Office/Common.xcu" };
        foreach (string f in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, "secret");
        }
        return files;
    }

    /// <summary>The history of WinRAR 3 and WinZip, in the service's domain, whose registry cache the run changes.</summary>
    private static void MakeKeys()
    {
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
    }

    /// <summary>The PLUGINS option's pairs, set in the service's memory, then the user cleaned.</summary>
    private static void SetPlugins()
    {
        CleaningTests.Set(UTokens.PLUGINS, (string[])AppDomain.CurrentDomain.GetData("pairs"));
    }

    /// <summary>The values left of each key of MakeKeys ("-" for a key gone).</summary>
    private static void ReadKeys()
    {
        AppDomain.CurrentDomain.SetData("keys", string.Join(" ", new[] { @"Software\WinRAR\ArcHistory", @"Software\WinRAR\General", @"Software\Nico Mak Computing\WinZip\extract" }.Select(name =>
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(name))
                return key == null ? "-" : string.Join(",", key.GetValueNames().OrderBy(n => n));
        })));
    }

    /// <summary>Cleans the user in the service with the given PLUGINS pairs; the keys left.</summary>
    private static string Clean(params string[] pairs)
    {
        string sid = CleaningTests.UserSid();
        using (CleaningTests.Service service = new CleaningTests.Service(MakeKeys))
        {
            service.SetData("pairs", pairs);
            service.Do(SetPlugins);
            service.SetData("type", CleaningType.User);
            service.SetData("sid", sid);
            service.Do(CleaningTests.Clean);
            service.Do(ReadKeys);
            return (string)service.GetData("keys");
        }
    }
}
