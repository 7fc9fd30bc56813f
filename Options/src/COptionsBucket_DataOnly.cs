using System;

/// <summary>
/// The live option values of every store, as sent between the service and the user programs.
/// </summary>
[Serializable]
public class COptionsBucket_DataOnly
{
    public WD_A_OPTIONDATA_LIVE sysl;
    public WD_A_A_OPTIONDATA_LIVE usersl;
    public WD_A_OPTIONDATA_LIVE bol;
    public WD_A_OPTIONDATA_LIVE serverl;
    public WD_HASH_SS scheduledConfigs;
    public string bulkSetName;
}
