/*
 * Defines an assembly-level attribute, hidden from COM, that holds a collection name, an enabled
 * flag and a priority, all fixed when it is constructed and read back through read-only
 * properties.
 */
using System;
using System.Runtime.InteropServices;

[AttributeUsage(AttributeTargets.Assembly), ComVisible(false)]
public sealed class AssemblyCollectionAttribute : Attribute
{
    private string collectionName;
    private bool isEnabled;
    private int priority;

    /// <summary>
    /// The second argument sets Priority and the third sets IsEnabled, so callers pass name,
    /// priority, then flag.
    /// </summary>
    public AssemblyCollectionAttribute(string a, int c, bool b)
    {
        this.collectionName = a;
        this.priority = c;
        this.isEnabled = b;
    }

    public string CollectionName
    {
        get { return this.collectionName; }
    }

    public bool IsEnabled
    {
        get { return this.isEnabled; }
    }

    public int Priority
    {
        get { return this.priority; }
    }
}
