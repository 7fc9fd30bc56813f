using System;

/// <summary>
/// The platform of this machine: 1 for a 64-bit Windows, 0 for 32-bit.
/// </summary>
public static class ArchitectureHelper
{
    public static int GetPlatform()
    {
        return Environment.Is64BitOperatingSystem ? 1 : 0;
    }
}
