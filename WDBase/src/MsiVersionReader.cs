/*
 * Reads the ProductVersion property from an MSI package through the Windows Installer COM object
 * and parses its first three dot-separated parts into a CVersionData. ReadMsiProperty opens the
 * package read-only, queries the Property table and returns null on any failure. GetMsiVersion
 * turns that result into an OK or Fail status.
 */
using System;
using WindowsInstaller;

public class MsiVersionReader
{
    public static WelbeTix GetMsiVersion(string msiPath, out CVersionData version)
    {
        version = default(CVersionData);
        WelbeTix welbetix = WelbeTix.Fail;
        try
        {
            string text = MsiVersionReader.ReadMsiProperty(msiPath, "ProductVersion");
            if (string.IsNullOrEmpty(text))
            {
                FileLogger.LogFormatted(WDLogLevel.Error, "Failed to get MSI version for File: " + msiPath, new object[0]);
            }
            else
            {
                string[] array = text.Split('.');
                // Fewer than three parts becomes an exception, so the catch below logs it like any
                // other parse error.
                if (array.Length < 3)
                {
                    throw new WDException("Unable to split version string, <3 parts: " + text);
                }
                // Example: "5.2.3790.0" gives major 5, minor 2, build 3790. A fourth part is
                // ignored, and a non-numeric part throws in Convert.ToInt32 and ends as Fail.
                version.major = Convert.ToInt32(array[0]);
                version.minor = Convert.ToInt32(array[1]);
                version.build = Convert.ToInt32(array[2]);
                welbetix = WelbeTix.OK;
            }
        }
        catch (Exception exception)
        {
            FileLogger.LogException(exception);
            welbetix = WelbeTix.Fail;
        }
        return welbetix;
    }

    private static string ReadMsiProperty(string msiPath, string propertyName)
    {
        string result = null;
        try
        {
            Type typeFromProgID = Type.GetTypeFromProgID("WindowsInstaller.Installer");
            object objectForIUnknown = Activator.CreateInstance(typeFromProgID);
            WindowsInstaller.Installer installer = objectForIUnknown as WindowsInstaller.Installer;
            WindowsInstaller.Database database = installer.OpenDatabase(msiPath, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
            string query = "SELECT Value FROM Property WHERE Property=?";
            View view = database.OpenView(query);
            // The ? placeholder is bound to field 1 of this one-field record, so the property name
            // is passed as data, not spliced into the SQL text.
            Record parameters = installer.CreateRecord(1);
            parameters.set_StringData(1, propertyName);
            view.Execute(parameters);
            Record record = view.Fetch();
            // No row means the property is absent, and null is returned.
            if (null != record)
            {
                result = record.get_StringData(1);
            }
            view.Close();
        }
        catch (Exception exception)
        {
            FileLogger.LogException(exception);
        }
        return result;
    }
}
