using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Saves and loads the account-to-configuration map ("Scheduled Configurations.xml") as a list of
/// pairs.
/// </summary>
public static class File_Configurations
{
    public static void Save(WD_HASH_SS configs, string path)
    {
        List<CPair> pairs = new List<CPair>();
        foreach (KeyValuePair<string, string> kvp in configs)
        {
            CPair p = new CPair();
            p.k = kvp.Key;
            p.v = kvp.Value;
            pairs.Add(p);
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (FileStream fs = new FileStream(path, FileMode.Create))
        {
            new XmlSerializer(typeof(List<CPair>)).Serialize(fs, pairs);
        }
    }

    public static WelbeTix Exists(string path)
    {
        return File.Exists(path) ? WelbeTix.OK : WelbeTix.Fail;
    }

    public static WelbeTix Load(out WD_HASH_SS configs, string path)
    {
        configs = new WD_HASH_SS();
        using (FileStream fs = new FileStream(path, FileMode.Open))
        {
            foreach (CPair p in (List<CPair>)new XmlSerializer(typeof(List<CPair>)).Deserialize(fs))
            {
                configs[p.k] = p.v;
            }
        }
        return WelbeTix.OK;
    }
}
