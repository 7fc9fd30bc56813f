/*
 * Plain result holder that ConfigLoader.GetOsVersion fills; Family defaults to Win2k when not
 * assigned.
 */
using System;

public class OsVersionInfo
{
    [Serializable]
    public enum WDOSFamily
    {
        Win2k,
        XP,
        Vista
    }

    public OsVersionInfo.WDOSFamily Family;
    public string Description;
    public string VersionText;
    public int Major;
    public int Minor;
}
