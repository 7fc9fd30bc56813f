using System;
using System.Collections.Generic;

/// <summary>
/// The live value of one option; subitems is null when the definition has none.
/// </summary>
[Serializable]
public class COptionDataItem_Live
{
    public string token;
    public string type;
    public string value;
    public CSettings settings;
    public List<string> featureGrades;
    public List<COptionDataItem_Live> subitems;
    public bool bulkChecked;
    public bool bulkCheckedSettings;
}
