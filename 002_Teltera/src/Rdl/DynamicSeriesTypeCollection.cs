/*
 * Typed ArrayList of DynamicSeriesType; calls pass straight through to the base list, and the
 * parameterless Add supplies a default element.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of DynamicSeriesType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DynamicSeriesTypeCollection : System.Collections.ArrayList 
	{
		new public DynamicSeriesType Add(DynamicSeriesType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public DynamicSeriesType Add() // create a default object
		{
			return Add(new DynamicSeriesType());
		}

		new public void Insert(int index, DynamicSeriesType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(DynamicSeriesType obj)
		{
			base.Remove(obj);
		}

		/// <summary>
		/// The getter cast throws InvalidCastException if a different type was stored through an
		/// ArrayList or IList reference, which bypasses these typed members.
		/// </summary>
		new public DynamicSeriesType this[int index]
		{
			get {return (DynamicSeriesType) base[index];}
			set {base[index] = value;}
		}
	}
}
