/*
 * Typed ArrayList of CustomReportItemType; each member hides its base counterpart with new and
 * forwards to it, so calls made through an ArrayList reference skip these signatures.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of CustomReportItemType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class CustomReportItemTypeCollection : System.Collections.ArrayList 
	{
		new public CustomReportItemType Add(CustomReportItemType obj)
		{
			base.Add(obj);
			return obj;
		}

		/// <summary>
		/// Appends a new default CustomReportItemType and hands back the stored reference so its
		/// properties can be set in place.
		/// </summary>
		new public CustomReportItemType Add() // create a default object
		{
			return Add(new CustomReportItemType());
		}

		new public void Insert(int index, CustomReportItemType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(CustomReportItemType obj)
		{
			base.Remove(obj);
		}

		new public CustomReportItemType this[int index]
		{
			get {return (CustomReportItemType) base[index];}
			set {base[index] = value;}
		}
	}
}
