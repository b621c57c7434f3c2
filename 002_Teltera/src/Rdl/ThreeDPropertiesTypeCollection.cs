/*
 * Typed ArrayList of ThreeDPropertiesType whose members delegate to the base list and only narrow
 * parameter and return types.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of ThreeDPropertiesType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class ThreeDPropertiesTypeCollection : System.Collections.ArrayList 
	{
		new public ThreeDPropertiesType Add(ThreeDPropertiesType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends a new ThreeDPropertiesType and returns that reference, so setting its properties
		/// afterwards changes the element in the list.
		/// </summary>
		new public ThreeDPropertiesType Add() // create a default object
		{
			return Add(new ThreeDPropertiesType());
		}

		new public void Insert(int index, ThreeDPropertiesType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(ThreeDPropertiesType obj)
		{
			base.Remove(obj);
		}

		new public ThreeDPropertiesType this[int index]
		{
			get {return (ThreeDPropertiesType) base[index];}
			set {base[index] = value;}
		}
	}
}
