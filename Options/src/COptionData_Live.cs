using System;
using System.Collections.Generic;

/// <summary>
/// One section of live option values, saved per section as &lt;section&gt;.xml.
/// </summary>
[Serializable]
public class COptionData_Live
{
    public string section;
    public double wd_data_version;
    public List<COptionDataItem_Live> options = new List<COptionDataItem_Live>();
}
