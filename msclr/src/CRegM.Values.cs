using System;
using System.Collections.Generic;
using Microsoft.Win32;

public partial class CRegM
{
    /// <summary>
    /// The data of every value under subKey is overwritten through CRegN, with its wipe passes when
    /// secure delete is on, before DeleteKeyTree removes the keys. A missing key counts as success.
    /// </summary>
    private unsafe WelbeTix DeleteVolatileKey(RegistryKey hKey, string subKey)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        RegistryKey rSubKey = null;
        NativeKeyHandle* root;
        Exception e = null;

        try
        {
            rSubKey = hKey.OpenSubKey(subKey, false);
            if (rSubKey != null)
            {
                // All is read before the writes, which open and close handles of their own: on
                // Mono, closing another handle to a key breaks this one.
                string[] names = rSubKey.GetValueNames();
                string[] children = rSubKey.GetSubKeyNames();
                byte[][] blanks = new byte[names.Length][];
                for (int i = 0; i < names.Length; ++i)
                {
                    object value = rSubKey.GetValue(names[i], null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    blanks[i] = new byte[(value is byte[]) ? ((byte[])value).Length : (value.ToString().Length + 1) * sizeof(char)];
                }
                rSubKey.Close();

                GetBaseRegistryKey(hKey, &root);
                for (int i = 0; i < names.Length; ++i)
                {
                    fixed (char* s = subKey, n = names[i])
                    fixed (byte* b = blanks[i])
                    {
                        if (_n.WriteBinaryValue(root, s, n, b, (uint)blanks[i].Length, false) != WelbeTix.WD_SUCCESS)
                            result = WelbeTix.WD_REGISTRY_ERROR;
                    }
                }

                foreach (string child in children)
                {
                    if (DeleteVolatileKey(hKey, subKey + "\\" + child) != WelbeTix.WD_SUCCESS)
                        result = WelbeTix.WD_REGISTRY_ERROR;
                }
            }
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    /// <summary>
    /// Reads string data; environment references are expanded only when expand is set. Data of
    /// another type, like a missing value, is a failure and leaves pData as it was.
    /// </summary>
    private WelbeTix ReadRegistryKeyValue(RegistryKey hKey, string subKey, string valueName, ref string pData, bool expand)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;
        Exception e = null;

        try
        {
            using (RegistryKey rSubKey = hKey.OpenSubKey(subKey, false))
            {
                object value = (rSubKey == null) ? null : rSubKey.GetValue(valueName, null, expand ? RegistryValueOptions.None : RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (value is string)
                {
                    pData = (string)value;
                    result = WelbeTix.WD_SUCCESS;
                }
            }
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    /// <summary>
    /// Reads DWORD data.
    /// </summary>
    public WelbeTix ReadRegistryKeyValue(RegistryKey hKey, string subKey, string valueName, ref uint pData)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;
        Exception e = null;

        try
        {
            using (RegistryKey rSubKey = hKey.OpenSubKey(subKey, false))
            {
                object value = (rSubKey == null) ? null : rSubKey.GetValue(valueName);
                if (value is int)
                {
                    pData = (uint)(int)value;
                    result = WelbeTix.WD_SUCCESS;
                }
            }
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    /// <summary>
    /// Writes REG_SZ data through CRegN, under the root that GetBaseRegistryKey gives for hKey.
    /// </summary>
    public unsafe WelbeTix WriteRegistryKeyValueRegSZ(RegistryKey hKey, string subKey, string valueName, string pData)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;
        NativeKeyHandle* root;
        Exception e = null;

        try
        {
            GetBaseRegistryKey(hKey, &root);

            fixed (char* s = subKey, n = valueName, d = pData)
                result = _n.WriteStringValue(root, s, n, d, false);
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    /// <summary>
    /// Writes DWORD data, creating the key when it is missing.
    /// </summary>
    public WelbeTix WriteRegistryKeyValueDword(RegistryKey hKey, string subKey, string valueName, uint pData)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;
        try
        {
            using (RegistryKey rSubKey = hKey.CreateSubKey(subKey))
            {
                rSubKey.SetValue(valueName, unchecked((int)pData), RegistryValueKind.DWord);
                result = WelbeTix.WD_SUCCESS;
            }
        }
        catch (Exception ex) { FileLogger.LogException(ex); }

        return result;
    }

    /// <summary>
    /// Deletes one value; an empty name is the key's default value. A missing value counts as
    /// success.
    /// </summary>
    public WelbeTix DeleteRegistryValue(RegistryKey hKey, string subKey, string valueName)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;
        try
        {
            using (RegistryKey rSubKey = hKey.OpenSubKey(subKey, true))
            {
                if (rSubKey != null)
                    rSubKey.DeleteValue(valueName, false);
                result = WelbeTix.WD_SUCCESS;
            }
        }
        catch (Exception ex) { FileLogger.LogException(ex); }

        return result;
    }

    /// <summary>
    /// Adds the names of the subkeys of a key to the list; a missing key adds none.
    /// </summary>
    public WelbeTix EnumerateSubKeys(ref List<string> subKeys, RegistryKey hKey, string subKey)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;
        try
        {
            using (RegistryKey rSubKey = hKey.OpenSubKey(subKey, false))
            {
                if (rSubKey != null)
                    subKeys.AddRange(rSubKey.GetSubKeyNames());
                result = WelbeTix.WD_SUCCESS;
            }
        }
        catch (Exception ex) { FileLogger.LogException(ex); }

        return result;
    }

    /// <summary>
    /// Fills the loaded profile's special folders that the cleaners use from the user's shell
    /// folders, each with its Windows 7 default under %USERPROFILE% when it is not set there.
    /// </summary>
    public WelbeTix LoadUserSpecialFolders()
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        try
        {
            CSpecialFoldersUser f = userProfile.specialFolders;
            ReadUserProperty("AppData", "%USERPROFILE%\\AppData\\Roaming", ref f.AppData);
            ReadUserProperty("Local AppData", "%USERPROFILE%\\AppData\\Local", ref f.Local_AppData);
            ReadUserProperty("{A520A1A4-1780-4FF6-BD18-167343C5AF16}", "%USERPROFILE%\\AppData\\LocalLow", ref f.Local_Low);
            ReadUserProperty("Personal", "%USERPROFILE%\\Documents", ref f.Personal);
            ReadUserProperty("NetHood", "%USERPROFILE%\\AppData\\Roaming\\Microsoft\\Windows\\Network Shortcuts", ref f.Nethood);
        }
        catch (Exception ex) { result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }

        return result;
    }

    /// <summary>
    /// Loads a hive file under HKEY_USERS\name.
    /// </summary>
    private unsafe WelbeTix LoadUserHive(string name, string file)
    {
        int ret = Module1.RegLoadKey((NativeKeyHandle*)HKEY_USERS, name, file);
        if (ret != 0)
        {
            object[] o = { file, name, ret };
            FileLogger.LogFormatted(WDLogLevel.WARN, "Failed to load hive {0} as {1} result code: {2}", o);
            return WelbeTix.WD_REGISTRY_ERROR;
        }
        return WelbeTix.WD_SUCCESS;
    }

    private unsafe WelbeTix UnloadUserHive(string name)
    {
        int ret = Module1.RegUnLoadKey((NativeKeyHandle*)HKEY_USERS, name);
        if (ret != 0)
        {
            object[] o = { name, ret };
            FileLogger.LogFormatted(WDLogLevel.WARN, "Failed to unload hive {0} result code: {1}", o);
            return WelbeTix.WD_REGISTRY_ERROR;
        }
        return WelbeTix.WD_SUCCESS;
    }
}
