/*
 * Typed list of BackgroundImageType built on ArrayList; every member just forwards to the base
 * list, narrowing argument and return types so callers avoid casts.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of BackgroundImageType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class BackgroundImageTypeCollection : System.Collections.ArrayList 
	{
		new public BackgroundImageType Add(BackgroundImageType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends a newly constructed BackgroundImageType and returns that same reference, so the
		/// caller configures the element already stored.
		/// </summary>
		new public BackgroundImageType Add() // create a default object
		{
			return Add(new BackgroundImageType());
		}

		new public void Insert(int index, BackgroundImageType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(BackgroundImageType obj)
		{
			base.Remove(obj);
		}

		new public BackgroundImageType this[int index]
		{
			get {return (BackgroundImageType) base[index];}
			set {base[index] = value;}
		}
	}
}
