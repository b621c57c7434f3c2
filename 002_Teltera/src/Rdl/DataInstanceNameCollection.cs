/*
 * Typed ArrayList of strings that forwards every call to the base list.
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
	public class DataInstanceNameCollection : System.Collections.ArrayList 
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
		/// A null element comes back as null, since casting null to string succeeds; an index
		/// outside 0 to Count - 1 throws.
		/// </summary>
		new public string this[int index]
		{
			get {return (string) base[index];}
			set {base[index] = value;}
		}
	}
}
