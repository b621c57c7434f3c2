/*
 * Typed ArrayList of WidthSensitivity values; members forward to the base list, boxing on storage
 * and unboxing in the indexer.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of WidthSensitivity.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class WidthSensitivityCollection : System.Collections.ArrayList 
	{
		new public WidthSensitivity Add(WidthSensitivity obj)
		{
			base.Add(obj);
			return obj;
		}

		new public WidthSensitivity Add() // create a default object
		{
			// The default entry is WidthSensitivity.True; as an enum value it is returned as a
			// copy, unlinked from the stored entry.
			return Add(WidthSensitivity.True);
		}

		new public void Insert(int index, WidthSensitivity obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(WidthSensitivity obj)
		{
			base.Remove(obj);
		}

		new public WidthSensitivity this[int index]
		{
			get {return (WidthSensitivity) base[index];}
			set {base[index] = value;}
		}
	}
}
