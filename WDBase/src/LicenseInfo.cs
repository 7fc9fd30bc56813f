using System;

/// <summary>
/// The licence of this client: its state, key code, feature flags, the management server that
/// updates it, and its expiry.
/// </summary>
[Serializable]
public class LicenseInfo
{
    public OperationCode activationState;
    public string kc3;
    public LicenseFeatures lf0 = new LicenseFeatures();
    public string managementServer;
    public int led2;

    public LicenseInfo(OperationCode state, string keyCode, LicenseKeyData keyData, int serverRegistrations, int expiry)
    {
        activationState = state;
        kc3 = keyCode;
        led2 = expiry;
    }
}

/// <summary>
/// The features a licence grants; none is granted until the licence says so.
/// </summary>
[Serializable]
public class LicenseFeatures
{
    public bool s77;
    public bool nw91;
    public bool mu2;
}
