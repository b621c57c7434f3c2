/*
 * Typed ArrayList of DataSourceType whose members forward to the base list, keeping insertion
 * order and permitting duplicates and null.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of DataSourceType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataSourceTypeCollection : System.Collections.ArrayList 
	{
		new public DataSourceType Add(DataSourceType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public DataSourceType Add() // create a default object
		{
			return Add(new DataSourceType());
		}

		/// <summary>
		/// Valid indexes are 0 to Count; with three items, Insert(3, x) appends and Insert(4, x)
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		new public void Insert(int index, DataSourceType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(DataSourceType obj)
		{
			base.Remove(obj);
		}

		new public DataSourceType this[int index]
		{
			get {return (DataSourceType) base[index];}
			set {base[index] = value;}
		}
	}
}
