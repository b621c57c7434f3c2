/*
 * Typed ArrayList of bool values; each member forwards to the base list, with the indexer unboxing
 * entries back to bool.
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
	public class TransactionCollection : System.Collections.ArrayList 
	{
		new public bool Add(bool obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends false and returns it; the result is a copy, not a link to the stored entry.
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
