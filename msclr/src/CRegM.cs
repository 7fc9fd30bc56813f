/*
 * Manages registry work for one user profile on top of a CRegN, which receives the secure-delete
 * settings passed to the constructor. A caller first calls LoadUserProfile to read the profile's
 * SID, image path, roaming flag and reference count from the ProfileList key. Most other members
 * dereference userProfile, so they fail or throw if it was never loaded. The user's NTUSER.DAT can
 * be loaded under the SID, or copied to a work folder on the drive the executable runs from and
 * loaded under a random name, which DeleteTempHive later unloads and deletes. Paths read from the
 * hive have %USERPROFILE% replaced by the profile's image path, and Dispose releases the CRegN,
 * the profile and any impersonated user key handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Security.Permissions;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip.Compression;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Security;

[Serializable]
public partial class CRegM : IDisposable
{
    /// <summary>
    /// Predefined root key handle values written as signed numbers; GetBaseRegistryKey casts them
    /// to pointers so a native call receives the root that matches each static Registry field.
    /// </summary>
    private const long HKEY_CURRENT_USER = -2147483647L;
    private const long HKEY_LOCAL_MACHINE = -2147483646L;
    private const long HKEY_USERS = -2147483645L;
    private const long HKEY_PERFORMANCE_DATA = -2147483644L;
    private const long HKEY_CURRENT_CONFIG = -2147483643L;
    private const long HKEY_DYN_DATA = -2147483642L;

    /// <summary>
    /// Native key handle for an impersonated user's root, where zero means none is open.
    /// CleanupProfile closes it and resets it to zero, and GetBaseRegistryKey prefers it over the
    /// predefined current-user root whenever it is set.
    /// </summary>
    private unsafe NativeKeyHandle* _impersonatedUserHKEY;

    /// <summary>
    /// Random load name of the copied hive, set by CreateTempHiveCopy and cleared by DeleteTempHive
    /// only after unloading and every file deletion succeed.
    /// </summary>
    private string _WDTempSIDName = null;

    /// <summary>
    /// Full path of the copied NTUSER.DAT on disk; DeleteTempHive deletes it together with the same
    /// path plus ".LOG".
    /// </summary>
    private string _WDHiveCopyFileName = null;

    private CStop _stop;
    /// <summary>
    /// Replaced on each LoadUserProfile call and null until the first one; most members here
    /// dereference it without a null check.
    /// </summary>
    public CUserProfile userProfile;
    private CRegN _n;
    /// <summary>
    /// When true, a request for the current-user root throws unless an impersonated handle is
    /// already open, instead of falling back to the process's own HKEY_CURRENT_USER.
    /// </summary>
    private bool _usersMustImpersonate;
    private bool _disposed;

    /// <summary>
    /// Rejects secure delete with fewer than one repetition before anything is created, so no CRegN
    /// is built from an invalid setting.
    /// </summary>
    public unsafe CRegM(bool SECURE_REG_DELETE, int SECURE_MODE, int SECURE_REPETITIONS, bool usersMustImpersonate, ref CStop stop)
    {
        // Error check - just in case this object is destoyed we do not want to take the system down

        if ((SECURE_REG_DELETE == true) && (SECURE_REPETITIONS < 1))
            throw new WDException("Repetitions < 1, invalid setting");

        _impersonatedUserHKEY = (NativeKeyHandle*)0;

        // The CRegN gets the same secure-delete settings and stop object, and its own constructor
        // repeats the repetition check.
        _n = new CRegN(SECURE_REG_DELETE, SECURE_MODE, SECURE_REPETITIONS, ref stop);

        _usersMustImpersonate = usersMustImpersonate;

        _disposed = false;

        _stop = stop;
    }

    public CRegM()
    {
        // Only the parameterised constructor is usable; this one always throws, so a CRegM cannot
        // exist without secure-delete settings and a stop object.
        throw new WDException("Invalid CTOR CREGM");
    }

    /// <summary>
    /// Managed dispose path: it marks the object disposed first so a repeated call does nothing,
    /// disposes the CRegN and the user profile when they implement IDisposable, and then closes the
    /// impersonated key handle.
    /// </summary>
    private void DisposeCore()
    {
        // Check to see if Dispose has already been called.
        if (!_disposed)
        {
            // Dispose managed resources.
            _disposed = true;

            IDisposable _nd = _n as IDisposable;
            if (_nd != null)
            {
                _nd.Dispose();
            }

            IDisposable _od = userProfile as IDisposable;
            if (_od != null)
            {
                _od.Dispose();
            }

            // Call the appropriate methods to clean up 
            // unmanaged resources here.
            CleanupProfile();

        }
    }

    /// <summary>
    /// Finalization path: it touches no other managed objects, only logs and closes the native
    /// impersonated key handle, and does nothing if DisposeCore already ran.
    /// </summary>
    private void FinalizerCode()
    {
        if (!_disposed)
        {
            object[] o = new object[0];

            FileLogger.LogFormatted(WDLogLevel.DEBUG, "RegM FZR", o);

            _disposed = true;
            CleanupProfile();
        }
    }


    /// <summary>
    /// Two-step removal: the whole tree is deleted only when DeleteVolatileKey returns WD_SUCCESS;
    /// otherwise that code is returned and the key is left in place.
    /// </summary>
    public WelbeTix RemoveSubKey(RegistryKey hKey, string subKey)
    {
        WelbeTix result = DeleteVolatileKey(hKey, subKey);

        if (result == WelbeTix.WD_SUCCESS)
            result = DeleteKeyTree(hKey, subKey);

        return result;
    }

    /******************************************************************************

    Complete key deletion

    *****************************************************************************/
    public WelbeTix DeleteKeyTree(RegistryKey hKey, string subKey)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        RegistryKey rSubKey = null;
        Exception e = null;

        try // for possible registry exceptions
        {
            // The subkey is opened read-only just to test that it exists; a missing subkey leaves
            // the result at WD_SUCCESS and deletes nothing.
            rSubKey = hKey.OpenSubKey(subKey, false);
            if (rSubKey != null)
            {
                // The probe handle is closed before DeleteSubKeyTree, so this method holds no open
                // handle on the key it removes.
                rSubKey.Close();
                hKey.DeleteSubKeyTree(subKey);
            }
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }



    public WelbeTix ReadStringValue(RegistryKey hKey, string subKey, string valueName, ref string pData)
    {
        WelbeTix result = ReadRegistryKeyValue(hKey, subKey, valueName, ref pData, false);

        return result;
    }

    public WelbeTix LoadValuesFromKey(
                                            ref WD_HASH_SS hashTable,
        RegistryKey hKey, string subKey)
    {
        int i;
        RegistryKey rSubKey = null;
        string hValueName = null;
        string[] table = null;
        string pData = null;
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception e = null;

        try
        {
            // The table is cleared before anything else, so a missing key, an empty key or an
            // exception gives the caller an empty or partial table and never stale entries from an
            // earlier load.
            hashTable.Clear();

            rSubKey = hKey.OpenSubKey(subKey, false);
            if (rSubKey != null)
            {
                // Only the value names come from this handle. It is closed before the loop, and
                // each value is then read through ReadStringValue.
                table = rSubKey.GetValueNames();

                rSubKey.Close();

                for (i = 0; i < table.Length; ++i)
                {
                    hValueName = table[i].ToString();

                    // The key is reopened once per value. A value that cannot be read as a string
                    // is left out of the table and the result becomes WD_REGISTRY_ERROR.
                    if (ReadStringValue(hKey, subKey, hValueName, ref pData) != WelbeTix.WD_SUCCESS)
                    {
                        result = WelbeTix.WD_REGISTRY_ERROR;
                        continue;
                    }
                    hashTable[hValueName] = pData;
                }
            }
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    public WelbeTix SaveValuesToKey(
                                        WD_HASH_SS hashTable,
        RegistryKey hKey, string subKey)
    {
        Exception e = null;
        WelbeTix result = WelbeTix.WD_SUCCESS;

        try
        {
            // The whole key tree is removed first, so values and subkeys absent from hashTable are
            // gone afterwards; with an empty table the key is deleted and the loop writes nothing.
            DeleteKeyTree(hKey, subKey);

            // The return codes of the delete and of each write are not checked here; only an
            // exception that escapes them turns the result into WD_REGISTRY_ERROR.
            foreach (KeyValuePair<string, string> value in hashTable) // iterate to save off values
            {
                WriteRegistryKeyValueRegSZ(hKey, subKey, value.Key, value.Value);
            }
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    /// <summary>
    /// Needs userProfile from LoadUserProfile. The translated name is written straight into
    /// userProfile.accountName, and the translator's code is returned.
    /// </summary>
    public WelbeTix ResolveAccountName()
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;
        result = AccountResolver.TranslateSidToAccountName(userProfile.SID, out userProfile.accountName, WDLogLevel.INFO);
        return result;

    }


    public WelbeTix LoadUserProfile(SecurityIdentifier SID)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        string path = null;
        Exception e = null;
        string hValue = null;

        try
        {
            // A fresh CUserProfile replaces any earlier one before reading, so a failed load still
            // leaves userProfile set, holding only the fields read so far.
            userProfile = new CUserProfile();

            userProfile.SID = SID;

            // Per-user profile settings sit under the ProfileList subkey named by the SID's string
            // form.
            path = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + SID;

            // Extract values

            if ((ReadStringValue(Registry.LocalMachine, path, "CentralProfile", ref hValue) == WelbeTix.WD_SUCCESS) && (!string.IsNullOrEmpty(hValue)))
                userProfile.isRoaming = true;

            // CentralProfile is optional, and isRoaming is set only when it reads successfully
            // with a non-empty value. ProfileImagePath is mandatory: a failed read or an empty
            // value throws, and the catch below turns that into WD_REGISTRY_ERROR.
            if (ReadStringValue(Registry.LocalMachine, path, "ProfileImagePath", ref userProfile.profileImagePath) != WelbeTix.WD_SUCCESS)
                throw new WDException("Null or empty profile image path");

            if (string.IsNullOrEmpty(userProfile.profileImagePath))
                throw new WDException("Null or empty profile image path");


            // refcount might not always be here
            ReadRegistryKeyValue(Registry.LocalMachine, path, "RefCount", ref userProfile.refCount);
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    // Windisk Loads NTUSER into a taregt

    public WelbeTix LoadUserHive()
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception e = null;
        string NTUSERPath = null;

        try
        {
            // For example, an image path of C:\Users\name gives C:\Users\name\NTUSER.DAT, which is
            // passed with the SID string to the two-argument LoadUserHive.
            NTUSERPath = userProfile.profileImagePath + "\\NTUSER.DAT";

            result = LoadUserHive(userProfile.SID.ToString(), NTUSERPath);
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    /// <summary>
    /// Copies the profile's NTUSER.DAT to a work folder and loads the copy under a random name,
    /// keeping both the name and the path in fields for DeleteTempHive.
    /// </summary>
    public WelbeTix CreateTempHiveCopy()
    {
        Exception e = null;
        WelbeTix result = WelbeTix.WD_SUCCESS;
        string randomId, targetDrive, targetPath;

        string hivePath = null;

        try
        {
            string WDTarget = "Windisk Data 1";

            randomId = "";
            hivePath = Application.ExecutablePath;
            // The first three characters of the executable path serve as the drive root; for
            // example, D:\Tools\app.exe gives D:\, and the copy goes into the "Windisk Data 1"
            // folder there.
            targetDrive = hivePath.Substring(0, 3);

            OverwriteHelper.CreateWorkFolders(targetDrive);

            targetPath = EventLogger.CombinePath(targetDrive, WDTarget);

            // random id name for the temp lookup key

            EventLogger.GenerateRandomName(10, false, ref randomId);
            // The same generated name is used as the hive's load name and as the prefix of the
            // copy file, which is that name followed by _TEMP_NTUSER.DAT.
            _WDTempSIDName = "Windisk" + randomId;

            _WDHiveCopyFileName = EventLogger.CombinePath(targetPath, _WDTempSIDName + "_TEMP_NTUSER.DAT");

            // A leftover file with the same name is removed first, because File.Copy without an
            // overwrite flag throws when the target exists. If this delete fails it is only
            // logged, and the copy below then fails into WD_REGISTRY_ERROR.
            if (EventLogger.FileExists(_WDHiveCopyFileName) == WelbeTix.WD_SUCCESS)
            {
                try
                {
                    File.Delete(_WDHiveCopyFileName);
                }
                catch (Exception ex) { e = ex; object[] o = { _WDHiveCopyFileName, e.Message }; FileLogger.LogFormatted(WDLogLevel.DEBUG, "Failed to delete copy hive: {0} because: {1}", o); }
            }

            File.Copy(EventLogger.CombinePath(userProfile.profileImagePath, "NTUSER.DAT"), _WDHiveCopyFileName);
            result = LoadUserHive(_WDTempSIDName, _WDHiveCopyFileName);
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }


    /// <summary>
    /// Reads the user's TEMP and TMP values from the Environment key of the current-user root and
    /// substitutes %USERPROFILE% in each. A failed read throws and is not caught here, so a normal
    /// return always carries WD_SUCCESS.
    /// </summary>
    private WelbeTix ReadTemporaryDirProp(ref string _userTempPath, ref string _userTmpPath)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;

        result = ReadStringValue(Registry.CurrentUser, "Environment", "TEMP", ref _userTempPath);
        if (result != WelbeTix.WD_SUCCESS)
            throw new WDException("Failed to load TEMP environment variable for this user");

        MapEnvironmentValue(ref _userTempPath);


        result = ReadStringValue(Registry.CurrentUser, "Environment", "TMP", ref _userTmpPath);
        if (result != WelbeTix.WD_SUCCESS)
            throw new WDException("Failed to load TMP environment variable for this user");

        MapEnvironmentValue(ref _userTmpPath);

        return result;
    }


    // Here we retrieve and decode target user folder property

    private WelbeTix ReadUserProperty(string ValueName, string DefaultFolder, ref string UserDir)
    {
        // The read value is used only when the read succeeds, the value is non-empty and it
        // contains %USERPROFILE%; anything else, such as an absolute D:\Docs, is replaced by
        // DefaultFolder. The returned code is the read's own, so a fallback after a failed read
        // still returns an error while UserDir holds the expanded default.
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;

        result = ReadStringValue(Registry.CurrentUser, "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\User Shell Folders", ValueName, ref UserDir);

        if (result != WelbeTix.WD_SUCCESS || string.IsNullOrEmpty(UserDir) || !UserDir.Contains("%USERPROFILE%"))
        {
            object[] o = new object[0];
            FileLogger.LogFormatted(WDLogLevel.DEBUG, "Failed to load user shell folder: " + ValueName + " for this profile. Reverting to default settings", o);
            UserDir = DefaultFolder;
        }

        // A failed expansion, for example of a null DefaultFolder, is thrown rather than returned.
        if (MapEnvironmentValue(ref UserDir) != WelbeTix.WD_SUCCESS)
            throw new WDException("Failed to expand system folder path: " + ValueName + " : " + UserDir);

        return result;
    }

    /// <summary>
    /// Replaces only the literal, case-sensitive token %USERPROFILE% with the profile image path
    /// and leaves other variables untouched. For example, %USERPROFILE%\AppData\Local\Temp with
    /// image path C:\Users\name becomes C:\Users\name\AppData\Local\Temp. A null target or a
    /// missing userProfile ends in WD_REGISTRY_ERROR through the catch.
    /// </summary>
    private WelbeTix MapEnvironmentValue(ref string target)
    {
        string keyword = null;
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception e = null;

        try
        {
            keyword = "%USERPROFILE%";

            if (target.Contains(keyword))
            {
                // Make substitution

                target = target.Replace(keyword, userProfile.profileImagePath);
            }
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }


    /// <summary>
    /// A hive counts as loaded when a subkey named by the profile's SID string exists under
    /// HKEY_USERS.
    /// </summary>
    public WelbeTix IsHiveLoaded()
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;

        result = IsHiveLoaded(userProfile.SID.ToString());

        return result;
    }


    private WelbeTix IsHiveLoaded(string SID)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;

        result = KeyExists(Registry.Users, SID);

        return result;
    }

    /// <summary>
    /// Returns success only when the subkey opens. A missing key returns WD_REGISTRY_ERROR without
    /// logging, while an exception is also logged.
    /// </summary>
    private WelbeTix KeyExists(RegistryKey loadKey, string SID)
    {
        WelbeTix result = WelbeTix.WD_REGISTRY_ERROR;
        RegistryKey sk = null;
        Exception e = null;

        try
        {
            sk = loadKey.OpenSubKey(SID, false);
            if (sk != null)
            {
                sk.Close();
                result = WelbeTix.WD_SUCCESS;
            }
        }
        catch (Exception lex) { e = lex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }


    /******************************************************************************

    User hive unloading

    *****************************************************************************/
    public WelbeTix UnloadUserHive()
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception e = null;

        try
        {
            // The code returned by the SID-based UnloadUserHive is discarded; only an exception
            // turns the result into WD_REGISTRY_ERROR.
            UnloadUserHive(userProfile.SID.ToString());
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    public WelbeTix DeleteTempHive()
    {
        Exception e = null;
        WelbeTix result = WelbeTix.WD_SUCCESS;

        try
        {
            // The hive is unloaded before its file is deleted, because the system holds a loaded
            // hive file open. The fields are cleared only after every step succeeds, so a failure
            // leaves them set for another attempt; if this runs before CreateTempHiveCopy, the
            // null file name makes File.Delete throw.
            UnloadUserHive(_WDTempSIDName);
            File.Delete(_WDHiveCopyFileName);
            File.Delete(_WDHiveCopyFileName + ".LOG");

            _WDTempSIDName = null;
            _WDHiveCopyFileName = null;
        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }

        return result;
    }

    private unsafe WelbeTix CleanupProfile()
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;

        Exception ex = null;
        try
        {
            // Zeroing the handle after the close makes a second call, from either dispose path, do
            // nothing.
            if (_impersonatedUserHKEY != ((NativeKeyHandle*)0))
            {
                Module1.RegCloseKey(_impersonatedUserHKEY);
                _impersonatedUserHKEY = (NativeKeyHandle*)0;
            }
        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }

        return result;
    }


    /// <summary>
    /// Translates a managed root key into the native handle to use by comparing references against
    /// the static Registry fields, so an opened subkey of any root is rejected with an exception.
    /// </summary>
    private unsafe void GetBaseRegistryKey(RegistryKey targetRoot, NativeKeyHandle** baseRootHKEY)
    {
        if (targetRoot == Registry.CurrentUser)
        {
            if (_impersonatedUserHKEY != (NativeKeyHandle*)0)
                *baseRootHKEY = _impersonatedUserHKEY; // ever impersonated
            else if (_usersMustImpersonate == true)
                throw new WDException("User must impersonate");
            else
                *baseRootHKEY = (NativeKeyHandle*)HKEY_CURRENT_USER; // machine scan

        }
        else if (targetRoot == Registry.LocalMachine)
            *baseRootHKEY = (NativeKeyHandle*)HKEY_LOCAL_MACHINE;
        else if (targetRoot == Registry.Users)
            *baseRootHKEY = (NativeKeyHandle*)HKEY_USERS;
        else if (targetRoot == Registry.DynData)
            *baseRootHKEY = (NativeKeyHandle*)HKEY_DYN_DATA;
        else if (targetRoot == Registry.CurrentConfig)
            *baseRootHKEY = (NativeKeyHandle*)HKEY_CURRENT_CONFIG;
        else if (targetRoot == Registry.PerformanceData)
            *baseRootHKEY = (NativeKeyHandle*)HKEY_PERFORMANCE_DATA;
        else
            throw new WDException("Invalid root registry key");
    }

    /// <summary>
    /// true comes from Dispose and runs the full cleanup; false runs only the native cleanup in
    /// FinalizerCode.
    /// </summary>
    protected virtual void Dispose2(bool disposing) { if (disposing) { DisposeCore(); } else { FinalizerCode(); } }

    /// <summary>
    /// Finalization is suppressed because DisposeCore has already closed the native handle.
    /// </summary>
    public void Dispose() { Dispose2(true); GC.SuppressFinalize(this); }
}
