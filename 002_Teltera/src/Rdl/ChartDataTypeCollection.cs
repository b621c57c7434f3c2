/*
 * Typed ArrayList of ChartDataType in which each member forwards to the base list after narrowing
 * the parameter type.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of ChartDataType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class ChartDataTypeCollection : System.Collections.ArrayList 
	{
		new public ChartDataType Add(ChartDataType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public ChartDataType Add() // create a default object
		{
			return Add(new ChartDataType());
		}

		/// <summary>
		/// Index may range from 0 to Count: with two items a and b, Insert(1, x) gives a, x, b and
		/// Insert(2, x) appends.
		/// </summary>
		new public void Insert(int index, ChartDataType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(ChartDataType obj)
		{
			base.Remove(obj);
		}

		new public ChartDataType this[int index]
		{
			get {return (ChartDataType) base[index];}
			set {base[index] = value;}
		}
	}
}
