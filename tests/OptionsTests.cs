using System;
using System.IO;
using WDBase;
using Xunit;

public class OptionsTests
{
    private static COptions_Base Load(string folder)
    {
        COptions_Base options = new COptions_Base(OptionsMode.Client, false, folder, null);
        options.SetLicenseInfo(new LicenseInfo(OperationCode.Phase00, string.Empty, null, 0, 0));
        return options;
    }

    [Fact]
    public void NewInstallLoadsDefinitionsAndKeepsASavedValue()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        COptions_Base options = Load(folder);

        bool secureDelete;
        options.Get(STokens.SECURE_DELETE, out secureDelete);
        Assert.False(secureDelete);
        int days;
        options.Get(STokens.LOG_DAYSTOKEEPFOR, out days);
        Assert.Equal(30, days);
        Assert.NotEmpty(options.GetSelectedDrives());

        Assert.Equal(WelbeTix.OK, options.Set(STokens.LOG_DAYSTOKEEPFOR, 12));
        COptionsBucket_DataOnly bucket;
        options.GetOptions_DataOnly(out bucket);
        Assert.Equal(WelbeTix.OK, options.SetOptions(ref bucket));

        Load(folder).Get(STokens.LOG_DAYSTOKEEPFOR, out days);
        Assert.Equal(12, days);
    }
}
