using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Text;

/// <summary>
/// Path, event-log, account and copy utilities shared by every part. The one-letter members keep
/// the names their callers use; each is told apart by its signature.
/// </summary>
public static class EventLogger
{
    /// <summary>Joins two path parts.</summary>
    public static string d(string a_strPath, string a_strPart)
    {
        return Path.Combine(a_strPath, a_strPart);
    }

    /// <summary>The terminal services session of this process.</summary>
    public static int d()
    {
        return Process.GetCurrentProcess().SessionId;
    }

    /// <summary>OK when the folder exists.</summary>
    public static WelbeTix q(string a_strPath)
    {
        return Directory.Exists(a_strPath) ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>The folder this program was installed in.</summary>
    public static string i()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>The text of the last Win32 error.</summary>
    public static string l()
    {
        return new Win32Exception(Marshal.GetLastWin32Error()).Message;
    }

    /// <summary>Writes a message to the Windows application event log.</summary>
    public static void a(string a_strMessage, EventLogEntryType a_type)
    {
        EventLog.WriteEntry("Windisk", a_strMessage, a_type);
    }

    /// <summary>An exception with its inner exceptions, as log text.</summary>
    public static string a(Exception a_e)
    {
        StringBuilder sb = new StringBuilder();
        for (Exception e = a_e; e != null; e = e.InnerException)
        {
            sb.AppendFormat("{0}: {1}\r\n{2}\r\n", e.GetType().FullName, e.Message, e.StackTrace);
        }
        return sb.ToString();
    }

    /// <summary>A stack trace as log text, from the given frame on.</summary>
    public static string a(StackTrace a_st, int a_iFirstFrame)
    {
        StringBuilder sb = new StringBuilder();
        for (int n = a_iFirstFrame; n < a_st.FrameCount; n++)
        {
            sb.AppendLine("   at " + a_st.GetFrame(n).GetMethod());
        }
        return sb.ToString();
    }

    /// <summary>Lists the files of a folder that match a pattern.</summary>
    public static WelbeTix a(out List<string> a_vFiles, string a_strDir, string a_strPattern, bool a_bRecurse)
    {
        a_vFiles = new List<string>(Directory.GetFiles(a_strDir, a_strPattern, a_bRecurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
        return WelbeTix.OK;
    }

    /// <summary>The pairs of a sorted int list, in key order.</summary>
    public static WelbeTix a(WD_HASH_II a_hash, out List<CPairII> a_vPairs)
    {
        a_vPairs = new List<CPairII>();
        foreach (KeyValuePair<int, int> kvp in a_hash)
        {
            CPairII p = new CPairII();
            p.k = kvp.Key;
            p.v = kvp.Value;
            a_vPairs.Add(p);
        }
        return WelbeTix.OK;
    }

    /// <summary>Deletes a file.</summary>
    public static void t(string a_strFile)
    {
        File.Delete(a_strFile);
    }

    /// <summary>The domain of this machine, or the machine name when it has none.</summary>
    public static string a()
    {
        string domain;
        if (NetworkChecker.GetDomainName(out domain) != WelbeTix.OK || string.IsNullOrEmpty(domain))
        {
            domain = Environment.MachineName;
        }
        return domain;
    }

    /// <summary>A deep copy through binary serialisation.</summary>
    public static void a<T>(T a_source, out T a_copy)
    {
        if (a_source == null)
        {
            a_copy = default(T);
            return;
        }
        using (MemoryStream ms = new MemoryStream())
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(ms, a_source);
            ms.Position = 0;
            a_copy = (T)bf.Deserialize(ms);
        }
    }

    /// <summary>Writes a stream to a file.</summary>
    public static void a(MemoryStream a_ms, string a_strFile)
    {
        File.WriteAllBytes(a_strFile, a_ms.ToArray());
    }

    /// <summary>A local SID as DOMAIN\name.</summary>
    public static WelbeTix a(SecurityIdentifier a_sid, out string a_strAccount)
    {
        string name, domain;
        WelbeTix r = AccountLookup.Get(a_sid, out name, out domain);
        a_strAccount = r == WelbeTix.OK ? domain + "\\" + name : null;
        return r;
    }

    /// <summary>Strips the DOMAIN\ prefix from an account name.</summary>
    public static void a(ref string a_strAccount)
    {
        a_strAccount = a_strAccount.Substring(a_strAccount.IndexOf('\\') + 1);
    }

    /// <summary>SID bytes as the escaped hex an LDAP filter takes.</summary>
    public static void a(byte[] a_bytes, out string a_strHex)
    {
        StringBuilder sb = new StringBuilder();
        foreach (byte b in a_bytes)
        {
            sb.AppendFormat("\\{0:x2}", b);
        }
        a_strHex = sb.ToString();
    }

    /// <summary>OK when the account belongs to a domain other than this machine.</summary>
    public static WelbeTix c(string a_strAccount)
    {
        string domain, name;
        a(a_strAccount, out domain, out name);
        return !string.IsNullOrEmpty(domain) && !string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>A local account name as its SID.</summary>
    public static WelbeTix a(string a_strAccount, out SecurityIdentifier a_sid)
    {
        string domain;
        AccountLookup.SID_NAME_USE use;
        return AccountLookup.Get(null, a_strAccount, out domain, out use, out a_sid);
    }

    /// <summary>Splits DOMAIN\name; with no domain given, the domain is this machine.</summary>
    public static void a(string a_strAccount, out string a_strDomain, out string a_strName)
    {
        int n = a_strAccount.IndexOf('\\');
        a_strDomain = n < 0 ? Environment.MachineName : a_strAccount.Substring(0, n);
        a_strName = a_strAccount.Substring(n + 1);
    }

    /// <summary>Makes a name usable as a file name; OK once it is.</summary>
    public static WelbeTix ReplaceInvalidFileNameCharacters(ref string a_strName, bool a_bReplace)
    {
        if (string.IsNullOrEmpty(a_strName))
        {
            return WelbeTix.Fail;
        }
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            if (a_strName.IndexOf(c) >= 0)
            {
                if (!a_bReplace)
                {
                    return WelbeTix.Fail;
                }
                a_strName = a_strName.Replace(c, '_');
            }
        }
        return WelbeTix.OK;
    }

    /// <summary>Creates the folder when it is missing; OK when it is there.</summary>
    public static WelbeTix ExistDirectory(string a_strPath)
    {
        Directory.CreateDirectory(a_strPath);
        return q(a_strPath);
    }

    /// <summary>The roots of the fixed drives of this machine.</summary>
    public static void GetDriveLettersStatic(out List<string> a_vDrives)
    {
        a_vDrives = new List<string>();
        foreach (DriveInfo di in DriveInfo.GetDrives())
        {
            if (di.DriveType == DriveType.Fixed)
            {
                a_vDrives.Add(di.Name);
            }
        }
    }
}
