/*
 * Gives a typed list of SqlTypeGroup values on top of CollectionBase. Every member passes straight
 * to the untyped inner List, so the indexer casts each stored item back to SqlTypeGroup.
 */
using System;
using System.Collections;

namespace Teltera.AdHoc.Database
{
	[Serializable]
	public class SqlTypeGroupCollection: CollectionBase 
	{ 
		public SqlTypeGroup this[int index] 
		{ 
			get { return (SqlTypeGroup)List[index]; } 
			set { List[index] = value; } 
		} 
		public int Add (SqlTypeGroup value) 
		{ 
			return List.Add (value); 
		} 
		/// <summary>
		/// Appends each group of the other collection in its current order. Duplicates are kept,
		/// because List.Add does not check for existing items.
		/// </summary>
		public void Add (SqlTypeGroupCollection value)
		{
			foreach(SqlTypeGroup i in value)
				List.Add(i);
		}
		public int IndexOf (SqlTypeGroup value) 
		{ 
			return List.IndexOf (value); 
		} 
		public void Insert (int index, SqlTypeGroup value) 
		{ 
			List.Insert (index, value); 
		} 
		public void Remove (SqlTypeGroup value) 
		{ 
			List.Remove (value); 
		} 
		public bool Contains (SqlTypeGroup value) 
		{ 
			return List.Contains (value); 
		}
		public SqlTypeGroupCollection(){}
	}
} // namespace Teltera.AdHoc.Database
