using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;

/// <summary>
/// The native layer: registry, memory and mutex calls with the shapes and return codes of their
/// Win32 namesakes. Keys are Microsoft.Win32.RegistryKey objects kept in a handle table; a
/// NativeKeyHandle* is either one of its handles or a predefined root, whose value is the number of
/// its RegistryHive member. A mutex handle is a GCHandle to a System.Threading.Mutex.
/// </summary>
public static unsafe class Module1
{
    private const int ERROR_SUCCESS = 0;
    private const int ERROR_FILE_NOT_FOUND = 2;
    private const int ERROR_INVALID_HANDLE = 6;
    private const int ERROR_MORE_DATA = 234;

    private static Dictionary<IntPtr, RegistryKey> keys = new Dictionary<IntPtr, RegistryKey>();
    private static long lastHandle = 0;

    /// <summary>
    /// The key behind a handle, or null for a handle that is not open. KEY_WOW64_32KEY (0x200) and
    /// KEY_WOW64_64KEY (0x100) choose the view of a root; a key opened from it keeps that view.
    /// </summary>
    private static RegistryKey Key(NativeKeyHandle* hKey, uint samDesired)
    {
        RegistryKey key;
        lock (keys)
        {
            if (keys.TryGetValue((IntPtr)hKey, out key))
                return key;
        }
        // Predefined roots are sign-extended 32-bit values, so the low 32 bits name the hive.
        RegistryHive hive = (RegistryHive)(int)(long)hKey;
        if (!Enum.IsDefined(typeof(RegistryHive), hive))
            return null;
        return RegistryKey.OpenBaseKey(hive, ((samDesired & 0x200u) != 0) ? RegistryView.Registry32 : ((samDesired & 0x100u) != 0) ? RegistryView.Registry64 : RegistryView.Default);
    }

    private static NativeKeyHandle* Add(RegistryKey key)
    {
        lock (keys)
        {
            lastHandle += 4;
            keys.Add((IntPtr)lastHandle, key);
            return (NativeKeyHandle*)lastHandle;
        }
    }

    /// <summary>
    /// The Win32 error that a failed registry call reports in the low word of its HRESULT.
    /// </summary>
    private static int Error(Exception e)
    {
        return e.HResult & 0xFFFF;
    }

    public static int RegOpenKeyEx(NativeKeyHandle* hKey, char* lpSubKey, uint ulOptions, uint samDesired, NativeKeyHandle** phkResult)
    {
        RegistryKey key = Key(hKey, samDesired);
        if (key == null)
            return ERROR_INVALID_HANDLE;
        try
        {
            // KEY_SET_VALUE, KEY_CREATE_SUB_KEY or DELETE asks for a writable key.
            RegistryKey subKey = key.OpenSubKey(new string(lpSubKey), (samDesired & 0x10006u) != 0);
            if (subKey == null)
                return ERROR_FILE_NOT_FOUND;
            *phkResult = Add(subKey);
            return ERROR_SUCCESS;
        }
        catch (Exception e) { return Error(e); }
    }

    public static int RegCreateKeyEx(NativeKeyHandle* hKey, char* lpSubKey, uint Reserved, char* lpClass, uint dwOptions, uint samDesired, SECURITY_ATTRIBUTES* lpSecurityAttributes, NativeKeyHandle** phkResult, uint* lpdwDisposition)
    {
        RegistryKey key = Key(hKey, samDesired);
        if (key == null)
            return ERROR_INVALID_HANDLE;
        try
        {
            string name = new string(lpSubKey);
            // REG_CREATED_NEW_KEY (1) or REG_OPENED_EXISTING_KEY (2).
            if (lpdwDisposition != null)
                using (RegistryKey existing = key.OpenSubKey(name))
                    *lpdwDisposition = (existing == null) ? 1u : 2u;
            // REG_OPTION_VOLATILE (1) has the value of RegistryOptions.Volatile.
            *phkResult = Add(key.CreateSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree, (RegistryOptions)(dwOptions & 1u)));
            return ERROR_SUCCESS;
        }
        catch (Exception e) { return Error(e); }
    }

    /// <summary>
    /// Like the Win32 call, this deletes only a key without subkeys.
    /// </summary>
    public static int RegDeleteKeyEx(NativeKeyHandle* hKey, char* lpSubKey, uint samDesired, uint Reserved)
    {
        RegistryKey key = Key(hKey, samDesired);
        if (key == null)
            return ERROR_INVALID_HANDLE;
        try
        {
            key.DeleteSubKey(new string(lpSubKey));
            return ERROR_SUCCESS;
        }
        catch (Exception e) { return Error(e); }
    }

    public static int RegSetValueEx(NativeKeyHandle* hKey, char* lpValueName, uint Reserved, uint dwType, byte* lpData, uint cbData)
    {
        RegistryKey key = Key(hKey, 0u);
        if (key == null)
            return ERROR_INVALID_HANDLE;
        try
        {
            object value;
            string text = new string((char*)lpData, 0, (int)(cbData / 2));
            switch (dwType)
            {
                case 1u: // REG_SZ, REG_EXPAND_SZ: the size counts the terminating null
                case 2u:
                    value = (text.Length > 0 && text[text.Length - 1] == '\0') ? text.Substring(0, text.Length - 1) : text;
                    break;
                case 7u: // REG_MULTI_SZ
                    value = text.TrimEnd('\0').Split('\0');
                    break;
                case 4u: // REG_DWORD
                    value = *(int*)lpData;
                    break;
                case 11u: // REG_QWORD
                    value = *(long*)lpData;
                    break;
                default:
                    byte[] bytes = new byte[cbData];
                    Marshal.Copy((IntPtr)lpData, bytes, 0, (int)cbData);
                    value = bytes;
                    break;
            }
            key.SetValue(new string(lpValueName), value, (RegistryValueKind)dwType);
            return ERROR_SUCCESS;
        }
        catch (Exception e) { return Error(e); }
    }

    /// <summary>
    /// Returns the data in its Win32 form (strings as null-terminated UTF-16); with lpData null
    /// only the type and size are asked for.
    /// </summary>
    public static int RegQueryValueEx(NativeKeyHandle* hKey, char* lpValueName, uint* lpReserved, uint* lpType, byte* lpData, uint* lpcbData)
    {
        RegistryKey key = Key(hKey, 0u);
        if (key == null)
            return ERROR_INVALID_HANDLE;
        try
        {
            string name = new string(lpValueName);
            object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            if (value == null)
                return ERROR_FILE_NOT_FOUND;
            byte[] bytes = (value is string[]) ? Encoding.Unicode.GetBytes(string.Join("\0", (string[])value) + "\0\0")
                : (value is string) ? Encoding.Unicode.GetBytes((string)value + "\0")
                : (value is int) ? BitConverter.GetBytes((int)value)
                : (value is long) ? BitConverter.GetBytes((long)value)
                : (byte[])value;
            if (lpType != null)
                *lpType = (uint)key.GetValueKind(name);
            int ret = (lpData != null && *lpcbData < bytes.Length) ? ERROR_MORE_DATA : ERROR_SUCCESS;
            if (lpData != null && ret == ERROR_SUCCESS)
                Marshal.Copy(bytes, 0, (IntPtr)lpData, bytes.Length);
            if (lpcbData != null)
                *lpcbData = (uint)bytes.Length;
            return ret;
        }
        catch (Exception e) { return Error(e); }
    }

    public static int RegFlushKey(NativeKeyHandle* hKey)
    {
        RegistryKey key = Key(hKey, 0u);
        if (key == null)
            return ERROR_INVALID_HANDLE;
        try
        {
            key.Flush();
            return ERROR_SUCCESS;
        }
        catch (Exception e) { return Error(e); }
    }

    /// <summary>
    /// Flushes the subkey lpSubKey of hKey.
    /// </summary>
    public static int RegFlushKey(NativeKeyHandle* hKey, char* lpSubKey)
    {
        RegistryKey key = Key(hKey, 0u);
        if (key == null)
            return ERROR_INVALID_HANDLE;
        try
        {
            using (RegistryKey subKey = key.OpenSubKey(new string(lpSubKey)))
            {
                if (subKey == null)
                    return ERROR_FILE_NOT_FOUND;
                subKey.Flush();
            }
            return ERROR_SUCCESS;
        }
        catch (Exception e) { return Error(e); }
    }

    /// <summary>
    /// Closing a predefined root does nothing, as in Win32.
    /// </summary>
    public static int RegCloseKey(NativeKeyHandle* hKey)
    {
        RegistryKey key;
        lock (keys)
        {
            if (!keys.TryGetValue((IntPtr)hKey, out key))
                return (Key(hKey, 0u) != null) ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
            keys.Remove((IntPtr)hKey);
        }
        key.Close();
        return ERROR_SUCCESS;
    }

    /// <summary>
    /// Loading and unloading a hive file have no RegistryKey counterpart, so these go to advapi32
    /// (Windows only). Both need the backup and restore privileges of the calling process.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int RegLoadKey(NativeKeyHandle* hKey, string lpSubKey, string lpFile);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int RegUnLoadKey(NativeKeyHandle* hKey, string lpSubKey);

    public static void* WDAlloc(ulong size)
    {
        return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
    }

    public static void WDFree(void* memory)
    {
        Marshal.FreeHGlobal((IntPtr)memory);
    }

    public static int WDStrlen(char* text)
    {
        int n = 0;
        while (text[n] != '\0')
            ++n;
        return n;
    }

    /// <summary>
    /// memset: sets count bytes at dest to value.
    /// </summary>
    public static void SetMemory(byte* dest, int value, ulong count)
    {
        for (ulong i = 0; i < count; ++i)
            dest[i] = (byte)value;
    }

    /// <summary>
    /// WAIT_OBJECT_0, WAIT_ABANDONED (0x80), WAIT_TIMEOUT (258) or WAIT_FAILED; INFINITE is -1 as an
    /// int.
    /// </summary>
    public static uint WaitForSingleObject(void* hHandle, uint dwMilliseconds)
    {
        try
        {
            return ((Mutex)GCHandle.FromIntPtr((IntPtr)hHandle).Target).WaitOne((int)dwMilliseconds) ? 0u : 258u;
        }
        catch (AbandonedMutexException) { return 0x80u; }
        catch (Exception) { return 0xFFFFFFFFu; }
    }

    /// <summary>
    /// Nonzero on success; zero when this thread does not own the mutex. The caller forgets the
    /// handle afterwards, so it is closed here.
    /// </summary>
    public static int ReleaseMutex(void* hMutex)
    {
        GCHandle handle = GCHandle.FromIntPtr((IntPtr)hMutex);
        Mutex mutex = (Mutex)handle.Target;
        try
        {
            mutex.ReleaseMutex();
            return 1;
        }
        catch (ApplicationException) { return 0; }
        finally
        {
            mutex.Close();
            handle.Free();
        }
    }
}
