/*
 * Typed ArrayList of CategoryAxisType; the members hide rather than override the base ones, so
 * they apply only when the variable's static type is this class.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of CategoryAxisType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class CategoryAxisTypeCollection : System.Collections.ArrayList 
	{
		new public CategoryAxisType Add(CategoryAxisType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public CategoryAxisType Add() // create a default object
		{
			return Add(new CategoryAxisType());
		}

		new public void Insert(int index, CategoryAxisType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(CategoryAxisType obj)
		{
			base.Remove(obj);
		}

		/// <summary>
		/// Valid indexes run from 0 to Count - 1; any other index throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		new public CategoryAxisType this[int index]
		{
			get {return (CategoryAxisType) base[index];}
			set {base[index] = value;}
		}
	}
}
