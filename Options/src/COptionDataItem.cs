using System;
using System.Collections.Generic;

/// <summary>
/// The static definition of one option: its token, type ("b", "i" or "s"), default value, how it
/// is shown, and its nested items.
/// </summary>
[Serializable]
public class COptionDataItem
{
    /// <summary>
    /// NONE is a plain item (check box, number, text...); a section is a radio group (WIDEGROUP in
    /// the options panel) and ro one of its radio options.
    /// </summary>
    public enum Display
    {
        NONE,
        section,
        WIDEGROUP = section,
        ro,
        RADIOBUTTON = ro,
        DD_EXCLUSIVE_CLICK = ro
    }

    public enum BulkType
    {
        NONE,
        STANDARD
    }

    public string token;
    public string tsb;
    public string name;
    public string about;
    public string type;
    public string value;
    public string superItemToken;
    public Display display;
    public BulkType bulkType;
    public CSettings settings;
    public CWidget widget;
    public ValidationTypeODI validationTypeODI;
    public List<string> featureGrades = new List<string>();
    public List<COptionDataItem> subitems = new List<COptionDataItem>();
}
