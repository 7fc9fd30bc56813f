using System;
using System.Collections.Generic;

/// <summary>
/// The static definitions and live values of every store, for the options editor.
/// </summary>
[Serializable]
public class COptionsBucket_ForEditing
{
    public WD_A_OPTIONDATA sys;
    public WD_A_A_OPTIONDATA users;
    public WD_A_OPTIONDATA bo;
    public WD_A_OPTIONDATA server;
    public WD_A_OPTIONDATA_LIVE sysl;
    public WD_A_A_OPTIONDATA_LIVE usersl;
    public WD_A_OPTIONDATA_LIVE bol;
    public WD_A_OPTIONDATA_LIVE serverl;
    public WD_HASH_SS scheduledConfigs;
    public string bulkSetName;
    public List<string> drivesStatic;
    public string machineName;
}
