/*
 * Wraps native registry calls for the secure-delete path, adding a 32-bit or 64-bit registry view
 * flag to each open, create and delete and turning Win32 codes into WelbeTix results.
 * WriteRegistry overwrites one value with the pattern sequence of the configured mode, once per
 * configured repetition, flushing after every write. Any call that returns ERROR_INVALID_HANDLE
 * goes to CloseHandle, which sets the stop flag and throws. Methods that wrap their work in a try
 * block catch that exception and return WD_REGISTRY_ERROR, while the private Reg*Ex wrappers let
 * it propagate to their callers.
 */
using System;
using System.Text;
using System.Security.Permissions;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip.Compression;
using System.Management;

[Serializable]
public partial class CRegN
{
    private static string _str32 = "(32 bit)";

    /// <summary>
    /// Win32 result codes checked against native returns; ERROR_MORE_DATA means the supplied buffer
    /// was too small for the value.
    /// </summary>
    private const int ERROR_SUCCESS = 0;
    private const int ERROR_INVALID_HANDLE = 6;
    private const int ERROR_MORE_DATA = 234;
    /// <summary>
    /// Access flags that select the 64-bit or 32-bit registry view. One of them is ORed into every
    /// open and create and passed as the view for deletes.
    /// </summary>
    private const uint KEY_WOW64_64KEY = 0x0100;
    private const uint KEY_WOW64_32KEY = 0x0200;

    private CStop _stop;

    private bool _SECURE_REG_DELETE = false;
    private int _SECURE_MODE = 0;
    /// <summary>
    /// _SECURE_MODE sets the number of pattern pieces per pass and _SECURE_REPETITIONS sets the
    /// number of passes; see WriteRegistry.
    /// </summary>
    private int _SECURE_REPETITIONS = 0;

    private static string _invalidHandleWarningStr = "The registry connection used by this application has been disconnected by another application or the system";

    /// <summary>
    /// Applies the same repetition check as CRegM, so a CRegN built directly also rejects secure
    /// delete with fewer than one pass.
    /// </summary>
    public unsafe CRegN(bool SECURE_REG_DELETE, int SECURE_MODE, int SECURE_REPETITIONS, ref CStop stop)
    {
        _stop = stop;

        // Error check - just in case this object is destoyed we do not want to take the system down

        if ((SECURE_REG_DELETE == true) && (SECURE_REPETITIONS < 1))
            throw new WDException("Repetitions < 1, invalid setting");

        _SECURE_REG_DELETE = SECURE_REG_DELETE;
        _SECURE_MODE = SECURE_MODE;
        _SECURE_REPETITIONS = SECURE_REPETITIONS;
    }

    /// <summary>
    /// Always throws, so only the parameterised constructor gives a usable CRegN.
    /// </summary>
    public CRegN()
    {
        throw new WDException("Invalid CTOR CREGN");
    }


    /******************************************************************************

    Overwrites a registry value with the wipe patterns of the configured mode,
    once per configured pass, flushing the key after each write

     *****************************************************************************/
    private unsafe WelbeTix WriteRegistry(NativeKeyHandle* hKey, char* valuename, uint dwType, uint size, System.Text.StringBuilder builder)
    {

        int ret;
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception e = null;

        byte* buff = (byte*)0;
        int r, t;
        int type;
        bool doOneCompl;

        try
        {
            // The buffer is exactly the value's size, is refilled for every piece, and is freed in
            // finally even when an invalid handle throws.
            buff = (byte*)Module1.WDAlloc((ulong)size);

            type = _SECURE_MODE;
            doOneCompl = false;

            // Mode 3 runs as mode 1 with doOneCompl set. The inner loop runs type + 1 pieces per
            // pass, so mode 3 with two repetitions gives 2 x 2 = 4 writes and 4 flushes, and mode
            // 0 with one repetition writes once.
            if (type == 3)
            {
                type = 1;
                doOneCompl = true;
            }

            // for each pass

            for (r = 1; r <= _SECURE_REPETITIONS; ++r)
            {
                // and each piece in the pass pattern

                builder.AppendFormat("[PASS {0}]", r);

                for (t = 0; t <= type; ++t)
                {
                    // fill the buffer according to the current block pattern

                    OverwriteHelper.OverwriteBuffer(t, doOneCompl, buff, (int)size);
                    // The builder gets one mode tag per piece after each pass marker.
                    OverwriteHelper.AppendModeTag(t, doOneCompl, builder);

                    // overwrite the data

                    ret = Module1.RegSetValueEx(hKey, valuename, 0u, dwType, buff, size);
                    // An invalid handle throws from CloseHandle and ends all remaining passes at
                    // once; the catch then reports WD_REGISTRY_ERROR.
                    if (ret == ERROR_INVALID_HANDLE)
                        CloseHandle();

                    // Any other failed write is logged and the result becomes WD_REGISTRY_ERROR.
                    // The loop goes on.
                    if (ret != ERROR_SUCCESS)
                    {
                        result = WelbeTix.WD_REGISTRY_ERROR;
                        object[] o2 = {
                        new string (valuename),
                        ret
                    };
                        FileLogger.LogFormatted(WDLogLevel.WARN, "Failed to set registry value {0} result code: {1}", o2);
                    }

                    // A failed flush is only logged and does not change the result.
                    ret = Module1.RegFlushKey(hKey);
                    if (ret == ERROR_INVALID_HANDLE)
                        CloseHandle();

                    if (ret != ERROR_SUCCESS)
                    {
                        object[] o2 = {
                        new string (valuename),
                        ret
                    };
                        FileLogger.LogFormatted(WDLogLevel.WARN, "Failed to flush registry key for value {0} result code: {1}", o2);
                    }
                }
            }

        }
        catch (Exception ex) { e = ex; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(e); }
        finally
        {
            if (buff != (byte*)0)
                Module1.WDFree(buff);
        }

        return result;
    }

    /// <summary>
    /// Deletes the named subkey in the chosen view. Any non-zero code, which RegDeleteKeyEx has
    /// already logged, becomes WD_REGISTRY_ERROR.
    /// </summary>
    public unsafe WelbeTix DeleteKey(NativeKeyHandle* hKey, char* pszValueName, bool REG32BitPath)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception ex = null;

        try
        {
            if (RegDeleteKeyEx(hKey, pszValueName, REG32BitPath) == ERROR_SUCCESS)
                result = WelbeTix.WD_SUCCESS;
            else
                result = WelbeTix.WD_REGISTRY_ERROR;

        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }
        return result;
    }


    /// <summary>
    /// An invalid handle throws from CloseHandle after the stop flag is set, and the catch here
    /// turns that into WD_REGISTRY_ERROR.
    /// </summary>
    public unsafe WelbeTix FlushKey(NativeKeyHandle* hKey, char* pszSubkey)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception ex = null;

        try
        {
            uint ret = (uint)Module1.RegFlushKey(hKey, pszSubkey);
            if (ret == ERROR_INVALID_HANDLE)
                CloseHandle();

            if (ret != ERROR_SUCCESS)
                result = WelbeTix.WD_REGISTRY_ERROR;
        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }
        return result;
    }


    public unsafe WelbeTix WriteStringValue(NativeKeyHandle* hKey, char* subKey, char* valuename, char* content, bool REG32BitPath)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception ex = null;

        try
        {
            // The byte size covers the terminating null in two-byte chars: if WDStrlen gives 3,
            // the size is (3 + 1) x 2 = 8 bytes.
            uint size = (uint)(((Module1.WDStrlen(content) + 1) * sizeof(char)));

            result = WriteRegistryKeyValue(hKey, subKey, valuename, 1u, (byte*)content, size, REG32BitPath);
        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }
        return result;
    }


    public unsafe WelbeTix WriteExpandStringValue(NativeKeyHandle* hKey, char* subKey, char* valuename, char* content, bool REG32BitPath)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception ex = null;

        try
        {
            // Same size rule as WriteStringValue; only the value type passed on differs.
            uint size = (uint)(((Module1.WDStrlen(content) + 1) * sizeof(char)));

            result = WriteRegistryKeyValue(hKey, subKey, valuename, 2u, (byte*)content, size, REG32BitPath);
        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }
        return result;
    }


    /// <summary>
    /// size is passed on unchanged, since binary data has no terminator to add.
    /// </summary>
    public unsafe WelbeTix WriteBinaryValue(NativeKeyHandle* hKey, char* subKey, char* valuename, byte* content, uint size, bool REG32BitPath)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception ex = null;

        try
        {
            result = WriteRegistryKeyValue(hKey, subKey, valuename, 3u, content, size, REG32BitPath);
        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }
        return result;
    }

    /// <summary>
    /// Reads one value into the caller's buffer. On success the type, data and size go on to
    /// WriteOpenRegistryKeyValue, and its result is returned.
    /// </summary>
    private unsafe WelbeTix QueryRegistryKeyValue(NativeKeyHandle* hKey, char* valuename, uint* lpType, byte* data, uint* size)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        uint ret = 0, queryResult;
        Exception ex = null;

        try
        {
            ret = (uint)Module1.RegQueryValueEx(hKey, valuename, null, lpType, data, size);
            if (ret == ERROR_INVALID_HANDLE)
                CloseHandle();

            queryResult = ret;
            switch (queryResult)
            {
                case ERROR_SUCCESS:
                    result = WriteOpenRegistryKeyValue(*lpType, data, size);
                    break;
                // The value is larger than *size, so nothing is passed on and the caller gets
                // WD_REGISTRY_KEYOVERSIZED.
                case ERROR_MORE_DATA:
                    {
                        object[] o = new object[0];
                        FileLogger.LogFormatted(WDLogLevel.WARN, "Oversized registry data exists", o);

                        result = WelbeTix.WD_REGISTRY_KEYOVERSIZED;
                    }
                    break;
                default:
                    {
                        result = WelbeTix.WD_REGISTRY_ERROR;
                    }
                    break;
            }
        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }
        return result;
    }


    /// <summary>
    /// Never returns normally: it sets Flag on the stored CStop and then always throws with the
    /// disconnect message.
    /// </summary>
    private WelbeTix CloseHandle()
    {
        _stop.Flag = true;
        throw new WDException(_invalidHandleWarningStr);
    }


    /******************************************************************************

    CloseRegKey - Closes an open key handle

    *****************************************************************************/
    private unsafe WelbeTix CloseRegKey(NativeKeyHandle* hKey)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception ex = null;

        try
        {
            // A zero handle is skipped, and a failed close is only logged.
            if (hKey != (NativeKeyHandle*)0)
            {
                Int32 res = Module1.RegCloseKey(hKey);
                if (res == ERROR_INVALID_HANDLE)
                    CloseHandle();

                if (res != ERROR_SUCCESS)
                {
                    object[] o = new object[1];

                    o[0] = res;
                    FileLogger.LogFormatted(WDLogLevel.WARN, "RegCloseKey failed {0}", o);
                }
                else
                {
                    hKey = (NativeKeyHandle*)0;
                }
            }
        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }

        return result;
    }

    /// <summary>
    /// Adds KEY_WOW64_32KEY or KEY_WOW64_64KEY to samDesired, so the open targets that registry
    /// view whatever the process bitness.
    /// </summary>
    private unsafe int RegOpenKeyEx(NativeKeyHandle* hKey, char* subKey, uint options, uint samDesired, NativeKeyHandle** phkResult, bool REG32BitPath)
    {
        int response;

        if (REG32BitPath == true)
            response = Module1.RegOpenKeyEx(hKey, subKey, options, (samDesired | KEY_WOW64_32KEY), phkResult);
        else
            response = Module1.RegOpenKeyEx(hKey, subKey, options, (samDesired | KEY_WOW64_64KEY), phkResult);

        if (response == ERROR_INVALID_HANDLE)
            CloseHandle();

        return ((int)response);
    }

    private unsafe int RegCreateKeyEx(NativeKeyHandle* hKey, char* lpSubKey, uint dwOptions, char* lpClass, uint options, uint samDesired, SECURITY_ATTRIBUTES* lpSecurityAttributes, NativeKeyHandle** phkResult, uint* lpdwDisposition, bool REG32BitPath)
    {
        int response;

        if (REG32BitPath == true)
            response = Module1.RegCreateKeyEx(hKey, lpSubKey, dwOptions, lpClass, options, (samDesired | KEY_WOW64_32KEY), lpSecurityAttributes, phkResult, lpdwDisposition);
        else
            response = Module1.RegCreateKeyEx(hKey, lpSubKey, dwOptions, lpClass, options, (samDesired | KEY_WOW64_64KEY), lpSecurityAttributes, phkResult, lpdwDisposition);

        // The failure is logged before the invalid-handle check, so even the case that then throws
        // leaves a log entry.
        if (response != ERROR_SUCCESS)
        {
            object[] o = new object[2];

            o[0] = new string(lpSubKey);
            o[1] = response;

            FileLogger.LogFormatted(WDLogLevel.WARN, "Failed to create key: {0} Error: {1}", o);
        }

        if (response == ERROR_INVALID_HANDLE)
            CloseHandle();

        return ((int)response);
    }

    /// <summary>
    /// The view flag is passed as the delete's access mask, and the trailing zero fills the
    /// reserved argument.
    /// </summary>
    private unsafe int RegDeleteKeyEx(NativeKeyHandle* hKey, char* lpSubKey, bool REG32BitPath)
    {
        int response;

        if (REG32BitPath == true)
            response = Module1.RegDeleteKeyEx(hKey, lpSubKey, KEY_WOW64_32KEY, 0u);
        else
            response = Module1.RegDeleteKeyEx(hKey, lpSubKey, KEY_WOW64_64KEY, 0u);

        if (response != ERROR_SUCCESS)
        {
            object[] o = new object[2];

            o[0] = new string(lpSubKey);
            o[1] = response;
            FileLogger.LogFormatted(WDLogLevel.WARN, "Failed to delete key: {0} Error: {1}", o);
        }

        if (response == ERROR_INVALID_HANDLE)
            CloseHandle();

        return ((int)response);
    }
}
