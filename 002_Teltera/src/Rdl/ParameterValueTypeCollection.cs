/*
 * Typed ArrayList of ParameterValueType; all members delegate to the base list, narrowing types so
 * callers read elements without casting.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of ParameterValueType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class ParameterValueTypeCollection : System.Collections.ArrayList 
	{
		new public ParameterValueType Add(ParameterValueType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends a newly built ParameterValueType and returns it, letting the caller set its
		/// values on the element already stored in the list.
		/// </summary>
		new public ParameterValueType Add() // create a default object
		{
			return Add(new ParameterValueType());
		}

		new public void Insert(int index, ParameterValueType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(ParameterValueType obj)
		{
			base.Remove(obj);
		}

		new public ParameterValueType this[int index]
		{
			get {return (ParameterValueType) base[index];}
			set {base[index] = value;}
		}
	}
}
