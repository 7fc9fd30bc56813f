/*
 * Defines an assembly-level attribute carrying a collection name, a limit and an enabled flag,
 * each set once through the constructor and read-only afterwards.
 */
using System;
using System.Runtime.InteropServices;
[ComVisible(false)]
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class AssemblyCollectionAttribute : Attribute
{
	public string CollectionName
	{
		get;
		private set;
	}
	public bool IsEnabled
	{
		get;
		private set;
	}
	public int Limit
	{
		get;
		private set;
	}
	public AssemblyCollectionAttribute(string collectionName, int limit, bool isEnabled)
	{
		this.CollectionName = collectionName;
		this.Limit = limit;
		this.IsEnabled = isEnabled;
	}
}
