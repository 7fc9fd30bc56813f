using System;

/// <summary>
/// A key/value pair of option settings.
/// </summary>
[Serializable]
public class CPair
{
    public string k;
    public string v;
    public bool valueIsBoolString;
    public string info;
}
