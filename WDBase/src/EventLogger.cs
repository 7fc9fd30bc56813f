using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using Microsoft.Win32;

/// <summary>
/// Path, event-log, account and copy utilities shared by every part. The one-letter members are
/// the date and activation-page helpers of the licence code, which keep the names it calls.
/// </summary>
public static class EventLogger
{
    /// <summary>Joins two path parts.</summary>
    public static string CombinePath(string a_strPath, string a_strPart)
    {
        return Path.Combine(a_strPath, a_strPart);
    }

    /// <summary>The terminal services session of this process.</summary>
    public static int GetCurrentSessionId()
    {
        return Process.GetCurrentProcess().SessionId;
    }

    /// <summary>OK when the folder exists.</summary>
    public static WelbeTix DirectoryExists(string a_strPath)
    {
        return Directory.Exists(a_strPath) ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>The folder this program was installed in.</summary>
    public static string GetInstallFolder()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>The text of the last Win32 error.</summary>
    public static string GetLastWin32ErrorMessage()
    {
        return new Win32Exception(Marshal.GetLastWin32Error()).Message;
    }

    /// <summary>Writes a message to the Windows application event log.</summary>
    public static void WriteEventLogEntry(string a_strMessage, EventLogEntryType a_type)
    {
        EventLog.WriteEntry("Windisk", a_strMessage, a_type);
    }

    /// <summary>An exception with its inner exceptions, as log text.</summary>
    public static string GetExceptionLogText(Exception a_e)
    {
        StringBuilder sb = new StringBuilder();
        for (Exception e = a_e; e != null; e = e.InnerException)
        {
            sb.AppendFormat("{0}: {1}\r\n{2}\r\n", e.GetType().FullName, e.Message, e.StackTrace);
        }
        return sb.ToString();
    }

    /// <summary>A stack trace as log text, from the given frame on.</summary>
    public static string GetStackTraceLogText(StackTrace a_st, int a_iFirstFrame)
    {
        StringBuilder sb = new StringBuilder();
        for (int n = a_iFirstFrame; n < a_st.FrameCount; n++)
        {
            sb.AppendLine("   at " + a_st.GetFrame(n).GetMethod());
        }
        return sb.ToString();
    }

    /// <summary>Lists the files of a folder that match a pattern; a missing folder lists none.</summary>
    public static WelbeTix GetMatchingFiles(out List<string> a_vFiles, string a_strDir, string a_strPattern, bool a_bRecurse)
    {
        a_vFiles = new List<string>();
        if (!Directory.Exists(a_strDir))
        {
            return WelbeTix.Fail_File_NotExist;
        }
        a_vFiles.AddRange(Directory.GetFiles(a_strDir, a_strPattern, a_bRecurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
        return WelbeTix.OK;
    }

    /// <summary>The pairs of a sorted int list, in key order.</summary>
    public static WelbeTix GetPairsInKeyOrder(WD_HASH_II a_hash, out List<CPairII> a_vPairs)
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
    public static void DeleteFile(string a_strFile)
    {
        File.Delete(a_strFile);
    }

    /// <summary>The domain of this machine, or the machine name when it has none.</summary>
    public static string GetDomainOrMachineName()
    {
        string domain;
        if (NetworkChecker.GetDomainName(out domain) != WelbeTix.OK || string.IsNullOrEmpty(domain))
        {
            domain = Environment.MachineName;
        }
        return domain;
    }

    /// <summary>A deep copy through binary serialisation.</summary>
    public static void DeepCopy<T>(T a_source, out T a_copy)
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
    public static void WriteStreamToFile(MemoryStream a_ms, string a_strFile)
    {
        File.WriteAllBytes(a_strFile, a_ms.ToArray());
    }

    /// <summary>A local SID as DOMAIN\name.</summary>
    public static WelbeTix TranslateSidToAccountName(SecurityIdentifier a_sid, out string a_strAccount)
    {
        string name, domain;
        WelbeTix r = AccountLookup.Get(a_sid, out name, out domain);
        a_strAccount = r == WelbeTix.OK ? domain + "\\" + name : null;
        return r;
    }

    /// <summary>Strips the DOMAIN\ prefix from an account name.</summary>
    public static void StripDomainFromAccountName(ref string a_strAccount)
    {
        a_strAccount = a_strAccount.Substring(a_strAccount.IndexOf('\\') + 1);
    }

    /// <summary>SID bytes as the escaped hex an LDAP filter takes.</summary>
    public static void FormatSidBytesForLdapFilter(byte[] a_bytes, out string a_strHex)
    {
        StringBuilder sb = new StringBuilder();
        foreach (byte b in a_bytes)
        {
            sb.AppendFormat("\\{0:x2}", b);
        }
        a_strHex = sb.ToString();
    }

    /// <summary>OK when the account belongs to a domain other than this machine.</summary>
    public static WelbeTix IsDomainAccount(string a_strAccount)
    {
        string domain, name;
        SplitAccountName(a_strAccount, out domain, out name);
        return !string.IsNullOrEmpty(domain) && !string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>A local account name as its SID.</summary>
    public static WelbeTix TranslateAccountNameToSid(string a_strAccount, out SecurityIdentifier a_sid)
    {
        string domain;
        AccountLookup.SID_NAME_USE use;
        return AccountLookup.Get(null, a_strAccount, out domain, out use, out a_sid);
    }

    /// <summary>Splits DOMAIN\name; with no domain given, the domain is this machine.</summary>
    public static void SplitAccountName(string a_strAccount, out string a_strDomain, out string a_strName)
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
        return DirectoryExists(a_strPath);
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

    /// <summary>The account this program runs under, as DOMAIN\name.</summary>
    public static string GetCurrentAccountName()
    {
        return WindowsIdentity.GetCurrent().Name;
    }

    /// <summary>OK when the Windows service of that name is running.</summary>
    public static WelbeTix IsServiceRunning(string a_strServiceName)
    {
        try
        {
            using (ServiceController sc = new ServiceController(a_strServiceName))
            {
                return sc.Status == ServiceControllerStatus.Running ? WelbeTix.OK : WelbeTix.Fail;
            }
        }
        catch (NotImplementedException)
        {
            // Mono has no service manager: the service runs as its program, mono WClientSvc.exe.
            foreach (string process in Directory.GetDirectories("/proc"))
            {
                try
                {
                    if (File.ReadAllText(Path.Combine(process, "cmdline")).Contains("WClientSvc.exe"))
                        return WelbeTix.OK;
                }
                catch (IOException)
                {
                }
            }
            return WelbeTix.Fail;
        }
        catch (InvalidOperationException)
        {
            return WelbeTix.Fail;
        }
    }

    /// <summary>OK when the file exists.</summary>
    public static WelbeTix FileExists(string a_strPath)
    {
        return File.Exists(a_strPath) ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>Makes a file removable: read-only, hidden and system attributes are cleared.</summary>
    public static WelbeTix MakeFileRemovable(string a_strPath)
    {
        File.SetAttributes(a_strPath, File.GetAttributes(a_strPath) & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System));
        return WelbeTix.OK;
    }

    /// <summary>Creates a folder.</summary>
    public static WelbeTix CreateDirectory(string a_strPath)
    {
        Directory.CreateDirectory(a_strPath);
        return DirectoryExists(a_strPath);
    }

    /// <summary>Adds the subfolders of a folder to the list.</summary>
    public static WelbeTix AddSubfolders(ref List<CDirectory> a_vDirs, string a_strPath)
    {
        foreach (string dir in Directory.GetDirectories(a_strPath))
        {
            CDirectory cd = new CDirectory();
            cd.name = Path.GetFileName(dir);
            cd.fullPath = dir;
            cd.hasChildren = Directory.GetFileSystemEntries(dir).Length > 0;
            a_vDirs.Add(cd);
        }
        return WelbeTix.OK;
    }

    /// <summary>The names of the subfolders of a folder; Fail when the folder is missing.</summary>
    public static WelbeTix GetSubfolderNames(string a_strPath, out List<string> a_vNames)
    {
        a_vNames = new List<string>();
        if (!Directory.Exists(a_strPath))
        {
            return WelbeTix.Fail;
        }
        foreach (string dir in Directory.GetDirectories(a_strPath))
        {
            a_vNames.Add(Path.GetFileName(dir));
        }
        return WelbeTix.OK;
    }

    /// <summary>Adds the subfolders and the files of a folder to the lists.</summary>
    public static WelbeTix AddSubfoldersAndFiles(ref List<CDirectory> a_vDirs, ref List<CFile> a_vFiles, string a_strPath)
    {
        foreach (string file in Directory.GetFiles(a_strPath))
        {
            FileInfo fi = new FileInfo(file);
            CFile cf = new CFile();
            cf.name = fi.Name;
            cf.fullPath = fi.FullName;
            cf.bytes = fi.Length;
            cf.lastModified = fi.LastWriteTime;
            a_vFiles.Add(cf);
        }
        return AddSubfolders(ref a_vDirs, a_strPath);
    }

    /// <summary>The drives of this machine: the fixed ones only, or all that are ready.</summary>
    public static void GetDrives(out List<CDrive> a_vDrives, bool a_bFixedOnly)
    {
        a_vDrives = new List<CDrive>();
        foreach (DriveInfo di in DriveInfo.GetDrives())
        {
            if (di.IsReady && (!a_bFixedOnly || di.DriveType == DriveType.Fixed))
            {
                CDrive cd = new CDrive();
                cd.threeChars = di.Name;
                cd.volumeLabel = di.VolumeLabel;
                cd.driveType = di.DriveType;
                cd.hasChildren = true;
                a_vDrives.Add(cd);
            }
        }
    }

    /// <summary>OK when the drive of the folder has room to work in (100 MB or more free).</summary>
    public static WelbeTix HasEnoughFreeSpace(string a_strPath)
    {
        return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(a_strPath))).AvailableFreeSpace >= 100L * 1024 * 1024 ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>Opens a registry key given as "HKEY_...\path".</summary>
    public static WelbeTix OpenRegistryKey(string a_strKeyPath, out RegistryKey a_key)
    {
        a_key = IniFileHelper.OpenRegistryKey(a_strKeyPath, false);
        return a_key != null ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>Lists the subkeys of a key into a listing command.</summary>
    public static void ListRegistrySubkeys(CCommand a_command, RegistryKey a_key)
    {
        foreach (string name in a_key.GetSubKeyNames())
        {
            CDirectory cd = new CDirectory();
            cd.name = name;
            cd.fullPath = CombinePath(a_command.getListing.pathRequested, name);
            using (RegistryKey sub = a_key.OpenSubKey(name))
            {
                cd.hasChildren = sub != null && sub.SubKeyCount > 0;
            }
            a_command.getListing.regKeys.Add(cd);
        }
    }

    /// <summary>Lists the values of a key into a listing command.</summary>
    public static void ListRegistryValues(CCommand a_command, RegistryKey a_key)
    {
        foreach (string name in a_key.GetValueNames())
        {
            CRegValue rv = new CRegValue();
            rv.name = name;
            rv.type = a_key.GetValueKind(name).ToString();
            rv.value = Convert.ToString(a_key.GetValue(name));
            a_command.getListing.regValues.Add(rv);
        }
    }

    /// <summary>Splits "HKEY_...\path" into its root key and the path below it.</summary>
    public static WelbeTix SeparateRootKeyAndPath(string a_strKeyPath, out RegistryKey a_root, out string a_strPath)
    {
        int n = a_strKeyPath.IndexOf('\\');
        string root = n < 0 ? a_strKeyPath : a_strKeyPath.Substring(0, n);
        a_strPath = n < 0 ? string.Empty : a_strKeyPath.Substring(n + 1);
        a_root = root == "HKEY_LOCAL_MACHINE" ? Registry.LocalMachine : root == "HKEY_CURRENT_USER" ? Registry.CurrentUser : root == "HKEY_USERS" ? Registry.Users : null;
        return a_root != null ? WelbeTix.OK : WelbeTix.Fail;
    }

    /// <summary>Deletes what a folder holds, and the folder itself when asked; stops when the flag is raised.</summary>
    public static WelbeTix DeleteFolderContents(string a_strPath, bool a_bDeleteSelf, ref CStop a_stop)
    {
        foreach (string entry in Directory.GetFileSystemEntries(a_strPath))
        {
            if (a_stop != null && a_stop.Flag)
            {
                return WelbeTix.Stopped_By_StopFlag;
            }
            if (Directory.Exists(entry))
            {
                Directory.Delete(entry, true);
            }
            else
            {
                File.Delete(entry);
            }
        }
        if (a_bDeleteSelf)
        {
            Directory.Delete(a_strPath);
        }
        return WelbeTix.OK;
    }

    /// <summary>Splits a full path into its root, folder and file.</summary>
    public static WelbeTix SplitPath(string a_strPath, out PathInfo a_info)
    {
        a_info = new PathInfo();
        a_info.fullPath = a_strPath;
        a_info.isRooted = Path.IsPathRooted(a_strPath);
        a_info.pathRoot = Path.GetPathRoot(a_strPath);
        a_info.remainderAboveRoot = a_strPath.Substring(a_info.pathRoot.Length).ToLower();
        a_info.dir = (Path.GetDirectoryName(a_strPath) ?? a_info.pathRoot).Substring(a_info.pathRoot.Length).ToLower();
        a_info.file = Path.GetFileName(a_strPath);
        return a_info.isRooted ? WelbeTix.OK : WelbeTix.Fail;
    }

    private static readonly Random random = new Random();

    /// <summary>A random name of the given length: letters and digits, or letters only.</summary>
    public static void GenerateRandomName(int a_iLength, bool a_bLettersOnly, ref string a_strName)
    {
        string chars = a_bLettersOnly ? "abcdefghijklmnopqrstuvwxyz" : "abcdefghijklmnopqrstuvwxyz0123456789";
        StringBuilder sb = new StringBuilder();
        lock (random)
        {
            while (sb.Length < a_iLength)
            {
                sb.Append(chars[random.Next(chars.Length)]);
            }
        }
        a_strName = sb.ToString();
    }

    /// <summary>Writes an object to a file through binary serialisation.</summary>
    public static WelbeTix vObjectByWriteToFile<T>(T a_object, string a_strFile)
    {
        using (FileStream fs = new FileStream(a_strFile, FileMode.Create))
        {
            new BinaryFormatter().Serialize(fs, a_object);
        }
        return WelbeTix.OK;
    }

    /// <summary>Reads an object written by vObjectByWriteToFile.</summary>
    public static WelbeTix vObjectByReadFromFile<T>(out T a_object, string a_strFile)
    {
        using (FileStream fs = new FileStream(a_strFile, FileMode.Open))
        {
            a_object = (T)new BinaryFormatter().Deserialize(fs);
        }
        return WelbeTix.OK;
    }

    /// <summary>Makes the install folder the current folder, so relative paths resolve there.</summary>
    public static void SetCurrentDirectoryToInstallFolder()
    {
        Environment.CurrentDirectory = GetInstallFolder();
    }

    /// <summary>A date as OLE automation days, the unit of licence dates.</summary>
    public static double a(DateTime a_date)
    {
        return a_date.ToOADate();
    }

    /// <summary>OLE automation days as a date.</summary>
    public static DateTime a(double a_days)
    {
        return DateTime.FromOADate(a_days);
    }

    /// <summary>Today as OLE automation days.</summary>
    public static double h()
    {
        return DateTime.Today.ToOADate();
    }

    /// <summary>The page where a licence with this key code is activated.</summary>
    public static string i(string a_strKeyCode)
    {
        return Constants.ServiceStrings.BuyNowUrl + "?keycode=" + Uri.EscapeDataString(a_strKeyCode ?? string.Empty);
    }

    /// <summary>Returns freed memory to the system between cleaning passes.</summary>
    public static void CleanMemory()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }

    /// <summary>Puts a folder in place of the macro at the start of a path.</summary>
    public static string TranslatePathWithPossibleSubstitutions(string a_strFolder, string a_strPath)
    {
        return CombinePath(a_strFolder, a_strPath.TrimStart('\\', '/'));
    }

    /// <summary>The per-user folder of this product under the user's application data.</summary>
    public static string GetWShieldFolderInCurrentUserAppData()
    {
        return CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.ProductNames.ProductName);
    }

    /// <summary>Reads a "HH:mm" time.</summary>
    public static void ParseTime(string a_strTime, out int a_iHour, out int a_iMinute)
    {
        string[] parts = a_strTime.Split(':');
        a_iHour = int.Parse(parts[0]);
        a_iMinute = int.Parse(parts[1]);
    }

    /// <summary>Ends this product's programs in the user sessions (notifier, control panel).</summary>
    public static void KillClientUserTasks(bool a_bIncludeThisProcess)
    {
        int self = Process.GetCurrentProcess().Id;
        foreach (string exe in new string[] { "WNotify", "WControlPanel" })
        {
            foreach (Process p in Process.GetProcessesByName(exe))
            {
                if (a_bIncludeThisProcess || p.Id != self)
                {
                    p.Kill();
                }
            }
        }
    }
}
