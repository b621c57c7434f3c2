/*
 * Typed ArrayList of DataSetType in which every member forwards to the base list.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of DataSetType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataSetTypeCollection : System.Collections.ArrayList 
	{
		new public DataSetType Add(DataSetType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends a freshly constructed DataSetType and returns it, so one call both grows the
		/// list and gives the caller the new element to configure.
		/// </summary>
		new public DataSetType Add() // create a default object
		{
			return Add(new DataSetType());
		}

		new public void Insert(int index, DataSetType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(DataSetType obj)
		{
			base.Remove(obj);
		}

		new public DataSetType this[int index]
		{
			get {return (DataSetType) base[index];}
			set {base[index] = value;}
		}
	}
}
