/*
 * An assembly-level attribute that records a name, a depth and an enabled flag given at
 * construction and exposes them through get-only properties; it is hidden from COM and may appear
 * on an assembly.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false)]
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class AssemblyCollectionAttribute : Attribute
{
    #region Constructors

    public AssemblyCollectionAttribute(string name, int depth,
        bool enabled)
    {
        m_strName = name;
        m_iDepth = depth;
        m_bEnabled = enabled;
    }

    #endregion

    #region Properties

    public string Name
    {
        get { return m_strName; }
    }

    public bool Enabled
    {
        get { return m_bEnabled; }
    }

    public int Depth
    {
        get { return m_iDepth; }
    }

    #endregion

    #region Private instance variables

    /// <summary>
    /// These fields are assigned only in the constructor, so an instance never changes afterward.
    /// </summary>
    private string m_strName;
    private bool m_bEnabled;
    private int m_iDepth;

    #endregion
}
