using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of Int32.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class TimeoutCollection : System.Collections.ArrayList 
	{
		/// <summary>
		/// Returns the value added, not its index. The int is boxed when stored.
		/// </summary>
		new public int Add(int obj)
		{
			base.Add(obj);
			return obj;
		}

		new public int Add() // create a default object
		{
			// The default entry is 0.
			return Add(0);
		}

		new public void Insert(int index, int obj)
		{
			base.Insert(index, obj);
		}

		/// <summary>
		/// Removes only the first element equal to the value, using boxed Equals. Does nothing if
		/// there is no match.
		/// </summary>
		new public void Remove(int obj)
		{
			base.Remove(obj);
		}

		new public int this[int index]
		{
			// Unboxing throws InvalidCastException if the stored object is not an int.
			get {return (int) base[index];}
			set {base[index] = value;}
		}
	}
}
