/*
 * Fills a CSpecialFoldersMachine with folder paths. Two paths come from .NET special folders and
 * two from SHGetFolderPath, and TEMP and TMP are read through the supplied CRegM from the system
 * environment key under HKEY_LOCAL_MACHINE.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;

public partial class SpecialFolderLoader
{
    public static WelbeTix LoadSpecialFolders(CRegM _RegRoutines, ref CSpecialFoldersMachine _SpecialFoldersMachine)
    {

        WelbeTix result = WelbeTix.WD_SUCCESS;

        _SpecialFoldersMachine.CommonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        _SpecialFoldersMachine.LocalApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        SHGetFolderPath(38, ref _SpecialFoldersMachine.ProgramFiles);
        SHGetFolderPath(42, ref _SpecialFoldersMachine.ProgramFilesx86);

        // A failed TEMP or TMP read throws instead of returning, so a normal return always carries
        // WD_SUCCESS.
        result = _RegRoutines.ReadStringValue(Registry.LocalMachine, "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment", "TEMP", ref _SpecialFoldersMachine.Temp);
        if (result != WelbeTix.WD_SUCCESS)
            throw new WDException("Failed to read system TEMP folder");

        result = _RegRoutines.ReadStringValue(Registry.LocalMachine, "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment", "TMP", ref _SpecialFoldersMachine.Tmp);
        if (result != WelbeTix.WD_SUCCESS)
            throw new WDException("Failed to read system TMP folder");

        return result;
    }

}  // SpecialFolderLoader
