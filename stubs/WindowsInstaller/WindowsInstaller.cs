// Stand-in for the Windows Installer type library (msi.dll's COM automation interface), which
// only Windows has. It declares the members MsiVersionReader calls; the installer engine itself is
// part of the Windows host and is not rebuilt, so opening a package reports that it is missing.
using System;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    public enum MsiOpenDatabaseMode
    {
        msiOpenDatabaseModeReadOnly = 0
    }

    public interface Record
    {
        string get_StringData(int field);
        void set_StringData(int field, string value);
    }

    public interface View
    {
        void Execute(Record parameters);
        Record Fetch();
        void Close();
    }

    public interface Database
    {
        View OpenView(string sql);
    }

    public interface Installer
    {
        Database OpenDatabase(string path, MsiOpenDatabaseMode mode);
        Record CreateRecord(int count);
    }

    [ProgId("WindowsInstaller.Installer")]
    public class InstallerStandIn : Installer
    {
        public Database OpenDatabase(string path, MsiOpenDatabaseMode mode)
        {
            throw new NotSupportedException("Windows Installer is not available on this host: " + path);
        }

        public Record CreateRecord(int count)
        {
            throw new NotSupportedException("Windows Installer is not available on this host");
        }
    }
}
