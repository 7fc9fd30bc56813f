/*
 * Wraps file, INI and registry access so most callers get an empty result or false instead of an
 * exception. INI reads and writes go through the Win32 private-profile functions. Whole-file reads
 * share one path, ReadAllLines to ReadAllText to ReadAllBytes, that decodes UTF-8, and
 * WriteAllText encodes UTF-8 for WriteAllBytes. Failures are logged through LogExceptions,
 * FileLogger or the event log, depending on the method.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

public static class IniFileHelper
{
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder result, int size, string fileName);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool WritePrivateProfileString(string section, string key, string value, string fileName);

    public static string ReadIniValue(string iniFile, string section, string key, int size)
    {
        // A missing file returns empty without calling the API. Otherwise a missing section or key
        // also yields empty, the default passed below.
        if (!File.Exists(iniFile))
        {
            return string.Empty;
        }
        // size is both the builder capacity and the character count given to the API, so longer
        // values come back cut off.
        StringBuilder keyValue = new StringBuilder(size);
        GetPrivateProfileString(section, key, string.Empty, keyValue, size, iniFile);
        

        return keyValue.ToString().Trim();
    }

    public static bool WriteIniValue(string iniFile, string section, string key, object value)
    {
        try
        {
            // A null value throws on ToString and, like any other exception, comes back as false.
            return WritePrivateProfileString(section, key, value.ToString(), iniFile);
        }
        catch
        {
            return false;
        }
    }

    public static string[] SplitLines(string text, bool removeEmpty)
    {
        // Each character is a separator on its own, so "a\r\nb" splits into "a", "", "b" unless
        // removeEmpty drops the empty middle entry.
        char[] array = "\r\n".ToCharArray();
        if (removeEmpty)
        {
            return text.Split(array, StringSplitOptions.RemoveEmptyEntries);
        }
        
        // Split always returns at least one line
        return text.Split(array);
    }

    public static string[] ReadAllLines(string path, bool removeEmpty)
    {
        try
        {
            return IniFileHelper.SplitLines(IniFileHelper.ReadAllText(path), removeEmpty);
        }
        catch (Exception exception)
        {
            // Any read or decode error is logged and turned into an empty array, the same result
            // as an empty file.
            IniFileHelper.LogExceptions(new object[] { exception });
            return new string[0];
        }
    }

    public static string ReadAllText(string path)
    {
        // BOM will corrupt. This method trims the BOM.
        return Encoding.UTF8.GetString(IniFileHelper.ReadAllBytes(path)).TrimStart('\uFEFF');
    }

    public static byte[] ReadAllBytes(string path)
    {
        // A missing file reads as zero bytes, which ReadAllText turns into an empty string.
        if (!File.Exists(path))
        {
            return new byte[0];
        }
        // FileShare.ReadWrite lets the file be read while another process still has it open for
        // writing.
        FileStream FileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        int len = (int)FileStream.Length;
        int offset = 0;
        byte[] bytes = new byte[len];

        // The file may stream, or anything can happen such as interruptions
        // Keep reading until we get the entire length promised to us
        while (len > 0)
        {
            int num4 = FileStream.Read(bytes, offset, len);

            // A zero-byte read means end of file; the unread tail of the array stays zero-filled.
            if (num4 == 0) break;
            
            len -= num4;
            offset += num4;
        }

        FileStream.Close();
        return bytes;
    }

    // Returns 'true' if the write succeeded
    public static bool WriteAllBytes(string path, byte[] data)
    {
        bool flag = false;
        FileStream FileStream = null;
        try
        {
            // OpenOrCreate keeps the old contents, so SetLength is what trims them: writing 40
            // bytes over a 100-byte file would otherwise leave 60 old bytes at the end.
            FileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
            FileStream.Write(data, 0, data.Length);
            FileStream.SetLength(data.Length);

            flag = true;
        }
        finally
        {
            // The stream is closed whether or not the write threw. Exceptions still propagate from
            // here, and WriteAllText is the wrapper that catches them.
            if (FileStream != null)
            {
                FileStream.Close();
            }
        }
        return flag;
    }

    public static bool WriteAllText(string path, string text)
    {
        try
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return IniFileHelper.WriteAllBytes(path, bytes);
        }
        catch (Exception ex)
        {
            EventLogger.WriteEventLogEntry(ex.Message, EventLogEntryType.Error);
            return false;
        }
    }

    public static RegistryKey OpenRegistryKey(string keyPath, bool writable)
    {
        RegistryKey baseKey = null;
        try
        {
            // Splits once at the first backslash into hive name and subkey path, e.g.
            // HKEY_CURRENT_USER\Software\X gives HKEY_CURRENT_USER and Software\X.
            string[] array = keyPath.Split(@"\".ToCharArray(), 2);
            switch (array[0])
            {
                case "HKEY_LOCAL_MACHINE":
                    baseKey = Registry.LocalMachine;
                    break;
                case "HKEY_CURRENT_USER":
                    baseKey = Registry.CurrentUser;
                    break;
            }
            // Only the two hive names above are recognised. Any other hive leaves baseKey null,
            // and a path without a backslash has no second element. Both cases throw into the
            // catch, which logs and returns null.
            return baseKey.OpenSubKey(array[1], writable);
        }
        catch (Exception exception)
        {
            IniFileHelper.LogExceptions(new object[] { exception });
        }
        return null;
    }

    public static void LogExceptions(params object[] exceptions)
    {
        // The foreach casts each item to Exception, so the params array should hold only
        // exceptions.
        foreach (Exception exception in exceptions)
        {
            FileLogger.LogException(exception);
        }
    }
}
