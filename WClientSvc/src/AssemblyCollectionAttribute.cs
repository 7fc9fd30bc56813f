/*
 * Declares an assembly-level attribute holding a collection name, a priority and a shared flag,
 * all set once by the constructor and exposed only through read-only properties.
 */
using System;

	/// <summary>
	/// Usable only on assemblies and hidden from COM.
	/// </summary>
	[AttributeUsageAttribute(AttributeTargets.Assembly), System.Runtime.InteropServices.ComVisible(false)]
	public sealed class AssemblyCollectionAttribute: Attribute 
	{
		private string collectionName;
		private bool isShared;
		private int priority;

		public AssemblyCollectionAttribute(string collectionName, int priority, bool isShared)
		{
			this.collectionName = collectionName;
			this.priority = priority;
			this.isShared = isShared;
		}

		public string CollectionName
		{
			get
			{
				return this.collectionName;
			}
		}

		public bool IsShared
		{
			get
			{
				return this.isShared;
			}
		}

		public int Priority 
		{
			get
			{
				return this.priority;
			}
		}
	}
