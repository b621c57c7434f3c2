/*
 * Typed ArrayList of DataSetsType; each member delegates to the base list after narrowing argument
 * or return types.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of DataSetsType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataSetsTypeCollection : System.Collections.ArrayList 
	{
		new public DataSetsType Add(DataSetsType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public DataSetsType Add() // create a default object
		{
			return Add(new DataSetsType());
		}

		new public void Insert(int index, DataSetsType obj)
		{
			base.Insert(index, obj);
		}

		/// <summary>
		/// Only the first element equal to obj is removed; a later duplicate stays, and an absent
		/// obj leaves the list as it was.
		/// </summary>
		new public void Remove(DataSetsType obj)
		{
			base.Remove(obj);
		}

		new public DataSetsType this[int index]
		{
			get {return (DataSetsType) base[index];}
			set {base[index] = value;}
		}
	}
}
