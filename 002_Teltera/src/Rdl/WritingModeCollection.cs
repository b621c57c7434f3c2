/*
 * Typed ArrayList of strings; every member forwards to the base list.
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
	public class WritingModeCollection : System.Collections.ArrayList 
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
		/// Removes only the first entry equal in value to obj; if none matches the list stays the
		/// same.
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
