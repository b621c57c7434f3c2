/*
 * Typed ArrayList of ClassType that forwards every call to the base list, so ordering, growth and
 * serialization come from ArrayList.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of ClassType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class ClassTypeCollection : System.Collections.ArrayList 
	{
		new public ClassType Add(ClassType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public ClassType Add() // create a default object
		{
			return Add(new ClassType());
		}

		new public void Insert(int index, ClassType obj)
		{
			base.Insert(index, obj);
		}

		/// <summary>
		/// Removes only the first element that Equals obj; if none matches, the list is left
		/// unchanged.
		/// </summary>
		new public void Remove(ClassType obj)
		{
			base.Remove(obj);
		}

		new public ClassType this[int index]
		{
			get {return (ClassType) base[index];}
			set {base[index] = value;}
		}
	}
}
