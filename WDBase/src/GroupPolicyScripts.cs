using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// The logoff and shutdown scripts of the local Group Policy: Logoff entries live in
/// GroupPolicy\User\Scripts\scripts.ini, Shutdown entries in GroupPolicy\Machine\Scripts\scripts.ini,
/// as numbered nCmdLine/nParameters keys; gpt.ini holds the version that makes Windows reread them.
/// </summary>
public class GroupPolicyScripts
{
    public class ScriptEntry
    {
        public string type;
        public string path;
        public string args;
        public int index;

        public ScriptEntry(string type, string path, string args, int index)
        {
            this.type = type;
            this.path = path;
            this.args = args;
            this.index = index;
        }

        public ScriptEntry(string type, string path, string args) : this(type, path, args, -1) { }

        public override string ToString()
        {
            return type + ": " + path + " " + args;
        }
    }

    private readonly string _folder = EventLogger.CombinePath(Environment.SystemDirectory, "GroupPolicy");

    private string IniFile(string type)
    {
        string scope = (type == "Logoff" || type == "Logon") ? "User" : "Machine";
        return EventLogger.CombinePath(EventLogger.CombinePath(EventLogger.CombinePath(_folder, scope), "Scripts"), "scripts.ini");
    }

    /// <summary>The entries of one section as (command line, parameters), in order.</summary>
    private List<KeyValuePair<string, string>> Read(ScriptEntry entry)
    {
        List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
        string file = IniFile(entry.type);
        for (int n = 0; ; n++)
        {
            string cmd = IniFileHelper.ReadIniValue(file, entry.type, n + "CmdLine", 1024);
            if (string.IsNullOrEmpty(cmd))
            {
                return list;
            }
            list.Add(new KeyValuePair<string, string>(cmd, IniFileHelper.ReadIniValue(file, entry.type, n + "Parameters", 1024)));
        }
    }

    /// <summary>Rewrites the file with the section replaced by the given entries.</summary>
    private bool Write(ScriptEntry entry, List<KeyValuePair<string, string>> list)
    {
        string file = IniFile(entry.type);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        StringBuilder sb = new StringBuilder();
        bool inSection = false;
        if (File.Exists(file))
        {
            foreach (string line in IniFileHelper.ReadAllLines(file, true))
            {
                if (line.StartsWith("["))
                {
                    inSection = line.Trim() == "[" + entry.type + "]";
                }
                if (!inSection)
                {
                    sb.AppendLine(line);
                }
            }
        }
        sb.AppendLine("[" + entry.type + "]");
        for (int n = 0; n < list.Count; n++)
        {
            sb.AppendLine(n + "CmdLine=" + list[n].Key);
            sb.AppendLine(n + "Parameters=" + list[n].Value);
        }
        return IniFileHelper.WriteAllText(file, sb.ToString());
    }

    private int Find(List<KeyValuePair<string, string>> list, ScriptEntry entry, bool pathOnly)
    {
        return list.FindIndex(p => string.Equals(p.Key, entry.path, StringComparison.OrdinalIgnoreCase) && (pathOnly || p.Value == (entry.args ?? string.Empty)));
    }

    /// <summary>Adds the script at its index (-1: last); an entry already there is kept once.</summary>
    public bool AddScript(ScriptEntry entry, bool pathOnly, bool skipIfPresent)
    {
        List<KeyValuePair<string, string>> list = Read(entry);
        if (skipIfPresent && Find(list, entry, pathOnly) >= 0)
        {
            return true;
        }
        KeyValuePair<string, string> item = new KeyValuePair<string, string>(entry.path, entry.args ?? string.Empty);
        if (entry.index < 0 || entry.index > list.Count)
        {
            list.Add(item);
        }
        else
        {
            list.Insert(entry.index, item);
        }
        return Write(entry, list);
    }

    public bool HasScript(ScriptEntry entry, bool pathOnly)
    {
        return Find(Read(entry), entry, pathOnly) >= 0;
    }

    public bool RemoveScript(ScriptEntry entry, bool pathOnly)
    {
        List<KeyValuePair<string, string>> list = Read(entry);
        list.RemoveAt(Find(list, entry, pathOnly));
        return Write(entry, list);
    }

    /// <summary>Raises the user (high word) and machine (low word) versions in gpt.ini.</summary>
    public void BumpGptVersion(bool user, bool machine)
    {
        string file = EventLogger.CombinePath(_folder, "gpt.ini");
        int version;
        int.TryParse(IniFileHelper.ReadIniValue(file, "General", "Version", 32), out version);
        version += (user ? 0x10000 : 0) + (machine ? 1 : 0);
        Directory.CreateDirectory(_folder);
        IniFileHelper.WriteIniValue(file, "General", "Version", version);
    }
}
