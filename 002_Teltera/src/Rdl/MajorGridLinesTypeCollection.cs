/*
 * Typed ArrayList of MajorGridLinesType; each member forwards to the base list, so indexing,
 * growth and serialization behave as in ArrayList.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of MajorGridLinesType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class MajorGridLinesTypeCollection : System.Collections.ArrayList 
	{
		new public MajorGridLinesType Add(MajorGridLinesType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public MajorGridLinesType Add() // create a default object
		{
			return Add(new MajorGridLinesType());
		}

		new public void Insert(int index, MajorGridLinesType obj)
		{
			base.Insert(index, obj);
		}

		/// <summary>
		/// Removes just the first element that Equals obj; calling it with an absent item does
		/// nothing and throws nothing.
		/// </summary>
		new public void Remove(MajorGridLinesType obj)
		{
			base.Remove(obj);
		}

		new public MajorGridLinesType this[int index]
		{
			get {return (MajorGridLinesType) base[index];}
			set {base[index] = value;}
		}
	}
}
