using System;
using System.Collections.Generic;

/// <summary>
/// The list settings of an option: key/value pairs, strings (paths, masks) or registry edits.
/// </summary>
[Serializable]
public class CSettings
{
    public WDDataGridType type;
    public ValidationTypeSettings validationType;
    public bool pairsListIsFixed;
    public CSettingsBulkMerge bulkMerge;
    public List<CPair> pairs = new List<CPair>();
    public List<string> strings = new List<string>();
    public List<CRegEdit> regedits = new List<CRegEdit>();
}
