using System;
using System.Collections.Specialized;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Stored procedure parameters kept by name; enumerating it gives the names.
	/// </summary>
	[Serializable]
	public class ParamCollection : NameObjectCollectionBase
	{
		public Param this[int index]
		{
			get { return (Param)BaseGet(index); }
			set { BaseSet(index, value); }
		}

		public Param this[string key]
		{
			get { return (Param)BaseGet(key); }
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

		public void Add(string key, Param value)
		{
			BaseAdd(key, value);
		}

		public void Clear()
		{
			BaseClear();
		}

		public bool Contains(string key)
		{
			return BaseGet(key) != null;
		}

		/// <summary>
		/// Replaces the content with the same Param objects as the other collection.
		/// </summary>
		public void ShallowCopyFrom(ParamCollection other)
		{
			BaseClear();
			for (int i = 0; i < other.Count; i++)
				BaseAdd(other.BaseGetKey(i), other[i]);
		}
	}
}
