using System;

public partial class SpecialFolderLoader
{
    /// <summary>
    /// A CSIDL number is also the number of its Environment.SpecialFolder member.
    /// </summary>
    private static void SHGetFolderPath(int csidl, ref string path)
    {
        path = Environment.GetFolderPath((Environment.SpecialFolder)csidl);
    }
}
