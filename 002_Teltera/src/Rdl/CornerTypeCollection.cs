/*
 * Typed ArrayList of CornerType whose members delegate to the base list and only narrow argument
 * and return types.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of CornerType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class CornerTypeCollection : System.Collections.ArrayList 
	{
		new public CornerType Add(CornerType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Each call constructs a separate CornerType, appends it last and returns it for further
		/// setup.
		/// </summary>
		new public CornerType Add() // create a default object
		{
			return Add(new CornerType());
		}

		new public void Insert(int index, CornerType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(CornerType obj)
		{
			base.Remove(obj);
		}

		new public CornerType this[int index]
		{
			get {return (CornerType) base[index];}
			set {base[index] = value;}
		}
	}
}
