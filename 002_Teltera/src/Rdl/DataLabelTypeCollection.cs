/*
 * Typed ArrayList of DataLabelType; each member forwards to the base list, so element order is
 * insertion order adjusted by Insert and Remove.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of DataLabelType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataLabelTypeCollection : System.Collections.ArrayList 
	{
		new public DataLabelType Add(DataLabelType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public DataLabelType Add() // create a default object
		{
			return Add(new DataLabelType());
		}

		/// <summary>
		/// Insert shifts later elements up by one; index 0 puts obj first and index Count appends
		/// it.
		/// </summary>
		new public void Insert(int index, DataLabelType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(DataLabelType obj)
		{
			base.Remove(obj);
		}

		new public DataLabelType this[int index]
		{
			get {return (DataLabelType) base[index];}
			set {base[index] = value;}
		}
	}
}
