/*
 * Assembly-only attribute that stores a collection name, a priority and an enabled flag. All three
 * are fixed by the constructor and exposed as read-only properties. It is hidden from COM.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(false), AttributeUsage(AttributeTargets.Assembly)]
public sealed class AssemblyCollectionAttribute : Attribute
{
	// Fields
	private string collectionName;
	private bool isEnabled;
	private int priority;

	public AssemblyCollectionAttribute(string collectionName, int priority, bool isEnabled)
	{
		this.collectionName = collectionName;
		this.priority = priority;
		this.isEnabled = isEnabled;
	}

	// Properties
	public string CollectionName 
	{
		get {
			return this.collectionName;
		}
	}

	public bool IsEnabled 
	{
		get {
			return this.isEnabled;
		}
	}

	public int Priority 
	{
		get {
			return this.priority;
		}
	}
}
