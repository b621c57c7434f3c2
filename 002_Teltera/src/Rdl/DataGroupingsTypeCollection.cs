/*
 * Typed ArrayList of DataGroupingsType; the members only forward to the base list, narrowing
 * parameter and return types so no casts are needed at call sites.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of DataGroupingsType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataGroupingsTypeCollection : System.Collections.ArrayList 
	{
		new public DataGroupingsType Add(DataGroupingsType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Builds a default DataGroupingsType, appends it last and returns it so the caller fills
		/// in the element already in the list.
		/// </summary>
		new public DataGroupingsType Add() // create a default object
		{
			return Add(new DataGroupingsType());
		}

		new public void Insert(int index, DataGroupingsType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(DataGroupingsType obj)
		{
			base.Remove(obj);
		}

		new public DataGroupingsType this[int index]
		{
			get {return (DataGroupingsType) base[index];}
			set {base[index] = value;}
		}
	}
}
