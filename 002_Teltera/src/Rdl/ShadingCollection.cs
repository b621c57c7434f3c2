/*
 * Typed ArrayList of Shading values; members forward to the base list, boxing on the way in and
 * unboxing in the indexer.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of Shading.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class ShadingCollection : System.Collections.ArrayList 
	{
		new public Shading Add(Shading obj)
		{
			base.Add(obj);
			return obj;
		}

		new public Shading Add() // create a default object
		{
			// The default entry is Shading.None; the enum value is returned as a copy detached
			// from the stored one.
			return Add(Shading.None);
		}

		new public void Insert(int index, Shading obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(Shading obj)
		{
			base.Remove(obj);
		}

		new public Shading this[int index]
		{
			get {return (Shading) base[index];}
			set {base[index] = value;}
		}
	}
}
