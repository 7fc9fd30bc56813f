/*
 * Assembly-level attribute that stores its three constructor arguments and exposes them read-only:
 * Name returns the pair name, Enabled the cloaking flag and Level the first relative index.
 */
using System;
using System.Runtime.InteropServices;


[AttributeUsageAttribute(AttributeTargets.Assembly)
, ComVisible(false)
]
public sealed class AssemblyCollectionAttribute : Attribute
{
	private string pairName;
	private bool fileCloaking;
	private int nFirstRelativeIndex;

	public AssemblyCollectionAttribute(string in_pairName, int in_nFirstRelativeIndex, bool in_fileCloaking)
	{
		pairName = in_pairName;
		nFirstRelativeIndex = in_nFirstRelativeIndex;
		fileCloaking = in_fileCloaking;
	}

	public string Name
	{
		get { return pairName; }
	}

	public bool Enabled
	{
		get { return fileCloaking; }
	}

	public int Level
	{
		get { return nFirstRelativeIndex; }
	}
}
