using System;
using Microsoft.Win32;
using Xunit;

public class RegistryTests
{
    [Fact]
    public void KeyWithValuesIsWrittenReadBackAndDeletedWithItsSubkeys()
    {
        string key = @"Software\WDTest" + Guid.NewGuid().ToString("N");
        CStop stop = new CStop("test");
        using (CRegM regm = new CRegM(true, 2, 1, false, ref stop))
        {
            WD_HASH_SS values = new WD_HASH_SS();
            values["a"] = "1";
            values["b"] = "two";
            Assert.Equal(WelbeTix.WD_SUCCESS, regm.SaveValuesToKey(values, Registry.CurrentUser, key));
            Assert.Equal(WelbeTix.WD_SUCCESS, regm.SaveValuesToKey(values, Registry.CurrentUser, key + @"\sub\deeper"));
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key, true))
                k.SetValue("p", @"%HOME%\x", RegistryValueKind.ExpandString);

            WD_HASH_SS read = new WD_HASH_SS();
            Assert.Equal(WelbeTix.WD_SUCCESS, regm.LoadValuesFromKey(ref read, Registry.CurrentUser, key));
            Assert.Equal(new[] { "1", "two", @"%HOME%\x" }, read.Values);
            Assert.Equal(WelbeTix.WD_SUCCESS, regm.RemoveSubKey(Registry.CurrentUser, key));
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }
    }
}
