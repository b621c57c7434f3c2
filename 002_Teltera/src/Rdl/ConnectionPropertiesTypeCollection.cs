/*
 * Typed ArrayList of ConnectionPropertiesType; every member forwards to the base list, and the
 * parameterless Add lets callers grow the list without building the element themselves.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of ConnectionPropertiesType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class ConnectionPropertiesTypeCollection : System.Collections.ArrayList 
	{
		/// <summary>
		/// Returns obj instead of the index ArrayList.Add gives, so the added element can be used
		/// directly in the same expression.
		/// </summary>
		new public ConnectionPropertiesType Add(ConnectionPropertiesType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public ConnectionPropertiesType Add() // create a default object
		{
			return Add(new ConnectionPropertiesType());
		}

		new public void Insert(int index, ConnectionPropertiesType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(ConnectionPropertiesType obj)
		{
			base.Remove(obj);
		}

		new public ConnectionPropertiesType this[int index]
		{
			get {return (ConnectionPropertiesType) base[index];}
			set {base[index] = value;}
		}
	}
}
