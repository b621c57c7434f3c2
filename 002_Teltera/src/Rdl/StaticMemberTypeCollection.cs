/*
 * Typed ArrayList of StaticMemberType; each member delegates to the base list, which keeps
 * elements in insertion order.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of StaticMemberType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class StaticMemberTypeCollection : System.Collections.ArrayList 
	{
		new public StaticMemberType Add(StaticMemberType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public StaticMemberType Add() // create a default object
		{
			return Add(new StaticMemberType());
		}

		new public void Insert(int index, StaticMemberType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(StaticMemberType obj)
		{
			base.Remove(obj);
		}

		new public StaticMemberType this[int index]
		{
			// The cast throws InvalidCastException if an element of another type was placed in the
			// list through its ArrayList base.
			get {return (StaticMemberType) base[index];}
			set {base[index] = value;}
		}
	}
}
