/*
 * Typed ArrayList of bool values, boxed on storage and unboxed by the indexer; every member
 * forwards to the base list.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of Boolean.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class MergeTransactionsCollection : System.Collections.ArrayList 
	{
		new public bool Add(bool obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends false; the returned bool is a copy, so changing it does not alter the stored
		/// entry.
		/// </summary>
		new public bool Add() // create a default object
		{
			return Add(false);
		}

		new public void Insert(int index, bool obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(bool obj)
		{
			base.Remove(obj);
		}

		new public bool this[int index]
		{
			get {return (bool) base[index];}
			set {base[index] = value;}
		}
	}
}
