using System;

/// <summary>
/// Build flags. This build is the full product, not a demonstration build.
/// </summary>
public static class dk
{
    public static bool demoP()
    {
        return false;
    }
}
