/*
 * Plain data holder pairing a profile name, native handle, SID and flag bits.
 */
using System;
using Microsoft.Win32;
using System.Security.Principal;

public class ProfileRecord
{
    public string ProfileName;
    public unsafe void* Handle;
    public SecurityIdentifier Sid;
    public uint Flags;
}  // ProfileRecord
