using System;
using System.Collections.Generic;

/// <summary>
/// One section of static option definitions, as read from Options.StaticXML.&lt;section&gt;.xml.
/// </summary>
[Serializable]
public class COptionData
{
    public string section;
    public double wd_data_version;
    public List<COptionDataItem> options = new List<COptionDataItem>();
}
