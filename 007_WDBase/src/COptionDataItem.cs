using System;
using System.Collections.Generic;

/// <summary>
/// The static definition of one option: its token, type ("b", "i" or "s"), default value, how it
/// is shown, and its nested items.
/// </summary>
[Serializable]
public class COptionDataItem
{
    public enum Display
    {
        WIDEGROUP,
        section,
        ro,
        RADIOBUTTON,
        DD_EXCLUSIVE_CLICK = RADIOBUTTON
    }

    public enum BulkType
    {
        NONE,
        STANDARD
    }

    public string token;
    public string name;
    public string about;
    public string type;
    public string value;
    public string superItemToken;
    public Display display;
    public BulkType bulkType;
    public CSettings settings;
    public List<string> featureGrades;
    public List<COptionDataItem> subitems = new List<COptionDataItem>();
}
