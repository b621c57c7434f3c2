/*
 * Typed ArrayList of strings whose members forward to the base list; no parsing or checking of the
 * text happens here.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of String.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class WidthCollection : System.Collections.ArrayList 
	{
		new public string Add(string obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Index must be 0 to Count; with two items, Insert(2, s) appends and Insert(3, s) throws.
		/// </summary>
		new public void Insert(int index, string obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(string obj)
		{
			base.Remove(obj);
		}

		new public string this[int index]
		{
			get {return (string) base[index];}
			set {base[index] = value;}
		}
	}
}
