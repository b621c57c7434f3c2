/*
 * Typed ArrayList of DataRowType whose members forward to the base list and narrow the types only.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of DataRowType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataRowTypeCollection : System.Collections.ArrayList 
	{
		/// <summary>
		/// Adds obj at the end and returns obj itself rather than its index; null is accepted and
		/// stored.
		/// </summary>
		new public DataRowType Add(DataRowType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public DataRowType Add() // create a default object
		{
			return Add(new DataRowType());
		}

		new public void Insert(int index, DataRowType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(DataRowType obj)
		{
			base.Remove(obj);
		}

		new public DataRowType this[int index]
		{
			get {return (DataRowType) base[index];}
			set {base[index] = value;}
		}
	}
}
