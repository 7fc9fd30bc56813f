/*
 * Assembly-level attribute, at most one per assembly and not visible to COM, holding a name, a
 * priority and an enabled flag set once by the constructor.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false), System.Runtime.InteropServices.ComVisible(false)]
public sealed class AssemblyCollectionAttribute : Attribute
{
    private string _name;
    private bool _enabled;
    private int _priority;

    /// <summary>
    /// Stores the arguments as given, with no null or range checks.
    /// </summary>
    public AssemblyCollectionAttribute(string name, int priority, bool enabled)
    {
        this._name = name;
        this._priority = priority;
        this._enabled = enabled;
    }

    public string Name
    {
        get
        {
            return _name;
        }
    }

    public bool Enabled
    {
        get
        {
            return _enabled;
        }
    }

    public int Priority
    {
        get
        {
            return _priority;
        }
    }
}
