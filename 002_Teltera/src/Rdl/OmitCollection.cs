/*
 * Typed ArrayList of strings; each member forwards to the base list.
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
	public class OmitCollection : System.Collections.ArrayList 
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
		/// Matching uses string value equality and removes only the first hit; an absent string
		/// leaves the list unchanged.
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
