/*
 * Typed ArrayList of TableColumnType that forwards each member to the base list with narrowed
 * types.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of TableColumnType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class TableColumnTypeCollection : System.Collections.ArrayList 
	{
		new public TableColumnType Add(TableColumnType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public TableColumnType Add() // create a default object
		{
			return Add(new TableColumnType());
		}

		/// <summary>
		/// Existing elements from index onward move up one; index must be 0 to Count, so Insert(0,
		/// x) puts x first.
		/// </summary>
		new public void Insert(int index, TableColumnType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(TableColumnType obj)
		{
			base.Remove(obj);
		}

		new public TableColumnType this[int index]
		{
			get {return (TableColumnType) base[index];}
			set {base[index] = value;}
		}
	}
}
