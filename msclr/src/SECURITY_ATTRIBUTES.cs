using System;

/// <summary>
/// The Win32 SECURITY_ATTRIBUTES structure.
/// </summary>
public struct SECURITY_ATTRIBUTES
{
    public uint nLength;
    public IntPtr lpSecurityDescriptor;
    public int bInheritHandle;
}
