using System;
using System.Collections.Specialized;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Tables kept by name, with access by key or by index.
	/// </summary>
	[Serializable]
	public class TableCollection: NameObjectCollectionBase
	{
		/// <summary>
		/// Gets or sets a table at the specified index.
		/// </summary>
		public Table this[int index] 
		{
			get 
			{   
				return  (Table)BaseGet(index);
			}

			set 
			{ 
				BaseSet(index, value);
			}
		}
		
		/// <summary>
		/// Gets or sets a table with the specified key.
		/// </summary>
		public Table this[string key] 
		{
			get 
			{   
				var result = (Table)BaseGet(key);
				if(result != null)
					return result;

				// On a miss the brackets and spaces are trimmed and "[dbo]." is put in front. For
				// "Orders" or "[Orders]" the second lookup is "[dbo].Orders", not
				// "[dbo].[Orders]".
				var keyFix = key.Trim('[', ']', ' ');
				return string.IsNullOrEmpty(keyFix) ? null : (Table)BaseGet($"[dbo].{keyFix}");
			}

			set 
			{ 
				BaseSet(key, value);
			}
		}

		public string[] AllKeys
		{
			get { return BaseGetAllKeys(); }
		}

		public Table[] AllValues
		{
			get { return (Table[])BaseGetAllValues(typeof(Table)); }
		}

		public bool HasKeys
		{
			get { return BaseHasKeys(); }
		}

		public void Add(string key, Table value)
		{
			BaseAdd(key, value);
		}

		public void Remove(string key)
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

		/// <summary>
		/// A key added with a null value counts as not contained.
		/// </summary>
		public bool Contains(string key)
		{
			return BaseGet(key) != null;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:TableCollection"></see> class.
		/// </summary>
		public TableCollection(){}
	} // class TableCollection
}
