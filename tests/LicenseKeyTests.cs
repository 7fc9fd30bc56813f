using Xunit;

public class LicenseKeyTests
{
    [Theory]
    [InlineData("")]
    [InlineData("AAAA-BBBB")]
    [InlineData("AAAAAAAAA-AAAAAA-AAAAAAA-AAAAAA-Z")]
    public void MalformedKeyCodeIsRefused(string keyCode)
    {
        LicenseKeyData data;
        Assert.Equal(WelbeTix.Fail, KeyCodeCodec.DecodeKeyCode(keyCode, out data));
    }
}
