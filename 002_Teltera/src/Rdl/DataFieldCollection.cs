/*
 * Strongly typed ArrayList of strings; all members forward to the base list and cast results back
 * to string.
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
	public class DataFieldCollection : System.Collections.ArrayList 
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

		/// <summary>
		/// String equality is by value, so the first entry with the same characters is removed; a
		/// missing value changes nothing.
		/// </summary>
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
