using System;
using System.Text;

public partial class CRegN
{
    private const uint KEY_ALL_ACCESS = 0xF003F;

    /// <summary>
    /// Opens subKey under hKey, creating it when it is missing, and sets the value. With secure
    /// delete on, the wipe passes of WriteRegistry go over the value first, so the data it held is
    /// overwritten in the hive before the new data is written.
    /// </summary>
    private unsafe WelbeTix WriteRegistryKeyValue(NativeKeyHandle* hKey, char* subKey, char* valuename, uint type, byte* content, uint size, bool REG32BitPath)
    {
        WelbeTix result = WelbeTix.WD_SUCCESS;
        Exception ex = null;
        NativeKeyHandle* key = (NativeKeyHandle*)0;
        StringBuilder builder = new StringBuilder();
        int ret;

        try
        {
            if (RegCreateKeyEx(hKey, subKey, 0u, null, 0u, KEY_ALL_ACCESS, null, &key, null, REG32BitPath) != ERROR_SUCCESS)
                return WelbeTix.WD_REGISTRY_ERROR;

            if (_SECURE_REG_DELETE)
            {
                result = WriteRegistry(key, valuename, type, size, builder);
                object[] o = { new string(valuename), builder.ToString() };
                FileLogger.LogFormatted(WDLogLevel.DEBUG, "Overwrote registry value {0} {1}", o);
            }

            ret = Module1.RegSetValueEx(key, valuename, 0u, type, content, size);
            if (ret == ERROR_INVALID_HANDLE)
                CloseHandle();

            if (ret != ERROR_SUCCESS)
            {
                object[] o2 = { new string(valuename), ret };
                FileLogger.LogFormatted(WDLogLevel.WARN, "Failed to set registry value {0} result code: {1}", o2);
                result = WelbeTix.WD_REGISTRY_ERROR;
            }
        }
        catch (Exception e) { ex = e; result = WelbeTix.WD_REGISTRY_ERROR; FileLogger.LogException(ex); }
        finally
        {
            CloseRegKey(key);
        }
        return result;
    }

    /// <summary>
    /// Checks the data a query returned against its type: string data must be whole characters and
    /// a DWORD four bytes.
    /// </summary>
    private unsafe WelbeTix WriteOpenRegistryKeyValue(uint type, byte* data, uint* size)
    {
        if (((type == 1u || type == 2u || type == 7u) && (*size % 2u) != 0u) || (type == 4u && *size != 4u))
            return WelbeTix.Fail_RegistryInvalidData;
        return WelbeTix.WD_SUCCESS;
    }
}
