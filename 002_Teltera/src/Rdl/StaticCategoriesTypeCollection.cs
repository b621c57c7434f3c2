/*
 * Typed ArrayList of StaticCategoriesType whose members forward to the base list and narrow
 * argument and return types.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of StaticCategoriesType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class StaticCategoriesTypeCollection : System.Collections.ArrayList 
	{
		new public StaticCategoriesType Add(StaticCategoriesType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Constructs a default StaticCategoriesType, appends it last and returns the stored
		/// reference so the caller can fill it in.
		/// </summary>
		new public StaticCategoriesType Add() // create a default object
		{
			return Add(new StaticCategoriesType());
		}

		new public void Insert(int index, StaticCategoriesType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(StaticCategoriesType obj)
		{
			base.Remove(obj);
		}

		new public StaticCategoriesType this[int index]
		{
			get {return (StaticCategoriesType) base[index];}
			set {base[index] = value;}
		}
	}
}
