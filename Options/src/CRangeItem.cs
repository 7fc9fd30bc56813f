using System;

/// <summary>
/// One named position of a slider option.
/// </summary>
[Serializable]
public class CRangeItem
{
    public string val;
    public string title;
    public string description;
}
