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
	public class SortTargetCollection : System.Collections.ArrayList 
	{
		/// <summary>
		/// Returns the argument, not the index ArrayList.Add reports, so a caller needing the
		/// position must use Count - 1; duplicates and null are accepted.
		/// </summary>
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

		new public string this[int index]
		{
			get {return (string) base[index];}
			set {base[index] = value;}
		}
	}
}
