using System;
using System.Collections.Generic;

/// <summary>
/// How a string or integer option is edited: a multi-line text, a time, a number range or a
/// slider over named range items.
/// </summary>
[Serializable]
public class CWidget
{
    public enum WidgetTypes
    {
        MULTILINE,
        DATETIME,
        NUMRANGE,
        FILTERRANGE,
        SELECT_NONSTATIC
    }

    public string widgetType;
    public string min;
    public string max;
    public List<CRangeItem> rangeitems = new List<CRangeItem>();
}
