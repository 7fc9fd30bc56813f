/*
 * Declares an assembly-level attribute that keeps the string, int and bool given to its
 * constructor and returns them unchanged through the read-only properties Label, Level and
 * Enabled.
 */
using System;
using System.Runtime.InteropServices;
using BrowserData.Shell32;
using BrowserData.Kernel32;
using BrowserData.IUrlHistory;

[AttributeUsage(AttributeTargets.Assembly)]
[ComVisible(false)]
public sealed class AssemblyCollectionAttribute : Attribute
{
    private string _projectName;
    private bool _useDenyAll;
    private int _allowBlockCount;
    public AssemblyCollectionAttribute(string projectInid, int allowBlockCount, bool usageDenyAll)
    {
        this._projectName = projectInid;
        this._useDenyAll = usageDenyAll;
        this._allowBlockCount = allowBlockCount;
    }
    public string Label { get { return _projectName; } }
    public bool Enabled { get { return _useDenyAll; } }
    public int Level{get { return _allowBlockCount; }}
}
