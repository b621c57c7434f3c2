/*
 * Typed ArrayList of strings whose members forward to the base list without checking the strings'
 * contents.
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
	public class PaddingRightCollection : System.Collections.ArrayList 
	{
		new public string Add(string obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Index 0 puts obj first and Count appends it; any value outside 0 to Count throws.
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
