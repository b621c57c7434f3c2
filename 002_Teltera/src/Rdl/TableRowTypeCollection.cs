/*
 * Typed ArrayList of TableRowType; every member forwards to the base list, and the parameterless
 * Add supplies a newly constructed element.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of TableRowType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class TableRowTypeCollection : System.Collections.ArrayList 
	{
		/// <summary>
		/// Returns obj itself rather than its index; null is appended like any other value.
		/// </summary>
		new public TableRowType Add(TableRowType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public TableRowType Add() // create a default object
		{
			return Add(new TableRowType());
		}

		new public void Insert(int index, TableRowType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(TableRowType obj)
		{
			base.Remove(obj);
		}

		new public TableRowType this[int index]
		{
			get {return (TableRowType) base[index];}
			set {base[index] = value;}
		}
	}
}
