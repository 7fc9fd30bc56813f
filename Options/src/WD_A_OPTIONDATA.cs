using System;
using System.Collections.Generic;

/// <summary>
/// Option sections by name, built like WD_HASH_SS.
/// </summary>
[Serializable]
public class WD_A_OPTIONDATA : SortedList<string, COptionData>
{
    public WD_A_OPTIONDATA() : base(StringComparer.CurrentCultureIgnoreCase) { }
}

[Serializable]
public class WD_A_OPTIONDATA_LIVE : SortedList<string, COptionData_Live>
{
    public WD_A_OPTIONDATA_LIVE() : base(StringComparer.CurrentCultureIgnoreCase) { }
}

/// <summary>
/// Option sets by account name.
/// </summary>
[Serializable]
public class WD_A_A_OPTIONDATA : SortedList<string, WD_A_OPTIONDATA>
{
    public WD_A_A_OPTIONDATA() : base(StringComparer.CurrentCultureIgnoreCase) { }
}

[Serializable]
public class WD_A_A_OPTIONDATA_LIVE : SortedList<string, WD_A_OPTIONDATA_LIVE>
{
    public WD_A_A_OPTIONDATA_LIVE() : base(StringComparer.CurrentCultureIgnoreCase) { }
}
