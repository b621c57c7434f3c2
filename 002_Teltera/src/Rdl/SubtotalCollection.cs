/*
 * Typed ArrayList of bool values; members forward to the base list, boxing each value when stored.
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
	public class SubtotalCollection : System.Collections.ArrayList 
	{
		new public bool Add(bool obj)
		{
			base.Add(obj);
			return obj;
		}

		new public bool Add() // create a default object
		{
			return Add(false);
		}

		new public void Insert(int index, bool obj)
		{
			base.Insert(index, obj);
		}

		/// <summary>
		/// Removes the first entry whose boxed value equals obj, so Remove(true) drops one true and
		/// keeps any others.
		/// </summary>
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
