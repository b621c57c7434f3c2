/*
 * A name-keyed collection of StoredProcedure objects on NameObjectCollectionBase, readable and
 * writable by position or by key.
 */
using System;
using System.Collections.Specialized;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Stored procedures kept by full name.
	/// </summary>
	[Serializable]
	public class StoredProcedureCollection : NameObjectCollectionBase
	{
		public StoredProcedure this[int index]
		{
			get { return (StoredProcedure)BaseGet(index); }
			set { BaseSet(index, value); }
		}

		public StoredProcedure this[string key]
		{
			get { return (StoredProcedure)BaseGet(key); }
			// Setting by key replaces the first entry with that key, or adds one if none exists.
			set { BaseSet(key, value); }
		}

		public string[] AllKeys
		{
			get { return BaseGetAllKeys(); }
		}

		public Array AllValues
		{
			get { return BaseGetAllValues(); }
		}

		public void Add(string key, StoredProcedure value)
		{
			// BaseAdd does not reject an existing key, so duplicates can coexist, and lookup by
			// key returns the first.
			BaseAdd(key, value);
		}

		public void Remove(string key)
		{
			BaseRemove(key);
		}

		public void Clear()
		{
			BaseClear();
		}

		public bool Contains(string key)
		{
			// A key stored with a null value reports false.
			return BaseGet(key) != null;
		}
	}
}
