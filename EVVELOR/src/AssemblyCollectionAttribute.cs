/*
 * Assembly-level attribute that keeps the name, integer id and boolean flag given to its
 * constructor and exposes each through a read-only property, so none of them can change
 * afterwards.
 */
using System;
using System.Runtime.InteropServices;

[AttributeUsage(AttributeTargets.Assembly)]
[ComVisible(false)]
public sealed class AssemblyCollectionAttribute : Attribute
{
    private string name;
    private bool flag;
    private int id;

    public AssemblyCollectionAttribute(string name, int id, bool flag)
    {
        this.name = name;
        this.id = id;
        this.flag = flag;
    }

    public string Name
    {
        get { return name; }
    }

    public bool Flag
    {
        get { return flag; }
    }

    public int Id
    {
        get { return id; }
    }
}
