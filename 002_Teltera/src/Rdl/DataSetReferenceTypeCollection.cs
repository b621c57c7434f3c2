/*
 * Typed ArrayList of DataSetReferenceType; members hide the base ones with new and delegate to
 * them, so storage and serialization behavior come from ArrayList.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of DataSetReferenceType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataSetReferenceTypeCollection : System.Collections.ArrayList 
	{
		new public DataSetReferenceType Add(DataSetReferenceType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public DataSetReferenceType Add() // create a default object
		{
			return Add(new DataSetReferenceType());
		}

		new public void Insert(int index, DataSetReferenceType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(DataSetReferenceType obj)
		{
			base.Remove(obj);
		}

		/// <summary>
		/// Returns the stored element cast back to DataSetReferenceType; indexes outside 0 to Count
		/// - 1 throw ArgumentOutOfRangeException.
		/// </summary>
		new public DataSetReferenceType this[int index]
		{
			get {return (DataSetReferenceType) base[index];}
			set {base[index] = value;}
		}
	}
}
