/*
 * An assembly-level attribute that holds three values given to its constructor (an
 * assembly-and-platform string, an int licence type and a legacy-structure flag) and exposes them
 * through read-only properties, so nothing can change them after construction.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly)]
[System.Runtime.InteropServices.ComVisible(false)]
public sealed class AssemblyCollectionAttribute : Attribute
{
	private string _assemblyAndPlatformString;
	private bool _supportLegacyCustomAFStructure;
	private int _licenceType;

    /// <summary>
    /// The arguments come in the order string, int, bool, which differs from the order of the field
    /// declarations.
    /// </summary>
    public AssemblyCollectionAttribute(string aAssemblyAndPlatformString, int aLicenceType, bool aSupportLegacyCustomAFStructure)
    {
        _assemblyAndPlatformString = aAssemblyAndPlatformString;
        _licenceType = aLicenceType;
        _supportLegacyCustomAFStructure = aSupportLegacyCustomAFStructure;
    }

    public string AssemblyAndPlatformString
    {
        get {  return _assemblyAndPlatformString; }
    }

	public bool SupportLegacyCustomAFStructure
	{
		get {	return _supportLegacyCustomAFStructure; }
	}

	public int LicenceType
	{
		get {	return _licenceType; }
	}

}
