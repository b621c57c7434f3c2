/*
 * Typed ArrayList of CustomPropertiesType; calls pass straight to the base list, which keeps
 * insertion order and allows null and duplicate entries.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of CustomPropertiesType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class CustomPropertiesTypeCollection : System.Collections.ArrayList 
	{
		new public CustomPropertiesType Add(CustomPropertiesType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public CustomPropertiesType Add() // create a default object
		{
			return Add(new CustomPropertiesType());
		}

		new public void Insert(int index, CustomPropertiesType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(CustomPropertiesType obj)
		{
			base.Remove(obj);
		}

		/// <summary>
		/// The setter replaces an existing slot only; index must lie in 0 to Count - 1, so it
		/// cannot append.
		/// </summary>
		new public CustomPropertiesType this[int index]
		{
			get {return (CustomPropertiesType) base[index];}
			set {base[index] = value;}
		}
	}
}
