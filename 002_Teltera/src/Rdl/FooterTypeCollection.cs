/*
 * Typed ArrayList of FooterType that forwards each member to the base list with narrowed types.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of FooterType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class FooterTypeCollection : System.Collections.ArrayList 
	{
		new public FooterType Add(FooterType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends a new FooterType and returns that same reference, so edits made through it
		/// change the stored element.
		/// </summary>
		new public FooterType Add() // create a default object
		{
			return Add(new FooterType());
		}

		new public void Insert(int index, FooterType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(FooterType obj)
		{
			base.Remove(obj);
		}

		new public FooterType this[int index]
		{
			get {return (FooterType) base[index];}
			set {base[index] = value;}
		}
	}
}
