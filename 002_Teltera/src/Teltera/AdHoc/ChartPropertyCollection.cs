/*
 * Stores chart properties under string keys on top of NameObjectCollectionBase. It exposes typed
 * get and set, lookup, removal by key or position, and the key and value arrays.
 */
namespace Teltera.AdHoc
{
	using System;
	using System.Collections.Specialized;
	using System.Runtime.Serialization;

	[Serializable]
	public class ChartPropertyCollection : NameObjectCollectionBase
	{
        public ChartPropertyCollection()
		{
		}

		/// <summary>
		/// Lets the serialization engine rebuild the collection from SerializationInfo.
		/// </summary>
		protected ChartPropertyCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ChartProperty this[String key]
		{
			get { return (ChartProperty)(BaseGet(key)); }
			set { BaseSet(key, value); }
		}

		/// <summary>
		/// A key stored with a null value reports false here, the same as an absent key.
		/// </summary>
		public bool Contains(string key)
		{
			return BaseGet(key) != null;
		}

		public String[] AllKeys
		{
			get { return BaseGetAllKeys(); }
		}

		public Array AllValues
		{
			get { return BaseGetAllValues(); }
		}

		public bool HasKeys
		{
			get { return BaseHasKeys(); }
		}

		public void Add(String key, ChartProperty value)
		{
			BaseAdd(key, value);
		}

		public void Remove(String key)
		{
			BaseRemove(key);
		}

		public void Remove(int index)
		{
			BaseRemoveAt(index);
		}

		public void Clear()
		{
			BaseClear();
		}
	}
}
