using System;

/// <summary>
/// SECURITY_ATTRIBUTES, under the name the code gives it.
/// </summary>
public struct e
{
    public uint nLength;
    public IntPtr lpSecurityDescriptor;
    public int bInheritHandle;
}
