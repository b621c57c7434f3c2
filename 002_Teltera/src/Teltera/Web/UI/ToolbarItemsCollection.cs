/*
 * A keyed store of toolbar items that mirrors Add, Insert and Remove into ParentToolbar, which
 * must be set before those calls. Add and Insert set each item's ID to its key.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;

namespace Teltera.Web.UI
{
	public class ToolbarItemsCollection : NameObjectCollectionBase
	{
		DictionaryEntry _de = new DictionaryEntry();
		private Toolbar parentToolbar;
		public Toolbar ParentToolbar
		{
			get { return parentToolbar; }
			set { parentToolbar = value; }
		}

		public ToolbarItemsCollection() { }

		/// <summary>
		/// Returns a struct copy, so reusing the _de field does not change entries returned
		/// earlier.
		/// </summary>
		public DictionaryEntry this[int index]
		{
			get
			{
				_de.Key = BaseGetKey(index);
				_de.Value = BaseGet(index);
				return (_de);
			}
		}

		 
		public ToolbarItem this[string key]
		{
			get { return (ToolbarItem)BaseGet(key); }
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

		public bool HasKeys
		{
			get { return BaseHasKeys(); }
		}

		public void Add(string key, ToolbarItem value)
		{
			value.ID = key;
			ParentToolbar.AddItem(value);

			BaseAdd(key, value);
		}

		/// <summary>
		/// Accepts indexes from 0 through Count. The collection is rebuilt in the new order, so
		/// keys a,b with Insert(1, "x") become a,x,b, and every ID is reset to its key.
		/// </summary>
		public void Insert(int index, string key, ToolbarItem value)
		{
			int count = AllKeys.Length;
			if(index < 0 || index > count)
				throw new ArgumentOutOfRangeException("index");



			List<string> newKeysSet = new List<string>(AllKeys);
			List<ToolbarItem> newValuesSet = new List<ToolbarItem>();
			foreach(ToolbarItem item in AllValues)
				newValuesSet.Add(item);

			newKeysSet.Insert(index, key);
			newValuesSet.Insert(index, value);

			Clear();

			for(int i = 0; i <= count; i++)
			{
				newValuesSet[i].ID = newKeysSet[i];
				BaseAdd(newKeysSet[i], newValuesSet[i]);
			}

			value.ID = key;
			this.ParentToolbar.AddItem(value, index);
		}

		public void Remove(string key)
		{
			ParentToolbar.RemoveItem(key);
			BaseRemove(key);
		}

		/// <summary>
		/// Compares keys with == and returns -1 when no key matches.
		/// </summary>
		public int IndexOf(string key)
		{
			for(int i = 0; i < Count; i++)
			{
				if(((string)this[i].Key) == key)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Does not notify ParentToolbar, which lets Insert rebuild the collection without touching
		/// the toolbar.
		/// </summary>
		public void Clear()
		{
			BaseClear();
		}
	}
}
