/*
 * Typed ArrayList of strings; members forward to the base list and accept any string, including
 * null.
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
	public class VerticalAlignCollection : System.Collections.ArrayList 
	{
		new public string Add(string obj)
		{
			base.Add(obj);
			return obj;
		}

		new public void Insert(int index, string obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(string obj)
		{
			base.Remove(obj);
		}

		/// <summary>
		/// The getter casts back to string, so a null entry reads as null; indexes outside 0 to
		/// Count - 1 throw.
		/// </summary>
		new public string this[int index]
		{
			get {return (string) base[index];}
			set {base[index] = value;}
		}
	}
}
