/*
 * Typed ArrayList of ClassesType; each member delegates to the base list and returns its own
 * argument or the element cast to ClassesType.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of ClassesType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class ClassesTypeCollection : System.Collections.ArrayList 
	{
		new public ClassesType Add(ClassesType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public ClassesType Add() // create a default object
		{
			return Add(new ClassesType());
		}

		new public void Insert(int index, ClassesType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(ClassesType obj)
		{
			base.Remove(obj);
		}

		new public ClassesType this[int index]
		{
			// The cast throws InvalidCastException when an element of another type was stored
			// through an ArrayList or IList reference.
			get {return (ClassesType) base[index];}
			set {base[index] = value;}
		}
	}
}
