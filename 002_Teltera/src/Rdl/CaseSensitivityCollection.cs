/*
 * Typed ArrayList of CaseSensitivity values; each member forwards to the base list, and values are
 * boxed on the way in and unboxed by the indexer.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of CaseSensitivity.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class CaseSensitivityCollection : System.Collections.ArrayList 
	{
		new public CaseSensitivity Add(CaseSensitivity obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// The default entry is CaseSensitivity.True; being a value type, the returned copy is
		/// detached from the stored element.
		/// </summary>
		new public CaseSensitivity Add() // create a default object
		{
			return Add(CaseSensitivity.True);
		}

		new public void Insert(int index, CaseSensitivity obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(CaseSensitivity obj)
		{
			base.Remove(obj);
		}

		new public CaseSensitivity this[int index]
		{
			get {return (CaseSensitivity) base[index];}
			set {base[index] = value;}
		}
	}
}
