using System;
using System.Collections.Generic;

/// <summary>
/// Builds the settings of the licence_type option from the version of the running build.
/// </summary>
public class ds
{
    private Version _version;

    public ds(Version version)
    {
        _version = version;
    }

    public void createSettings(out List<CPair> pairs)
    {
        CPair p = new CPair();
        p.k = "version";
        p.v = _version.ToString();
        pairs = new List<CPair>();
        pairs.Add(p);
    }
}
