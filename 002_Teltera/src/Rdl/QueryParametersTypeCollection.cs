/*
 * Typed ArrayList of QueryParametersType; each member hides its ArrayList counterpart with new and
 * forwards to it, so only calls typed as this class use these signatures.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of QueryParametersType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class QueryParametersTypeCollection : System.Collections.ArrayList 
	{
		new public QueryParametersType Add(QueryParametersType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public QueryParametersType Add() // create a default object
		{
			return Add(new QueryParametersType());
		}

		new public void Insert(int index, QueryParametersType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(QueryParametersType obj)
		{
			base.Remove(obj);
		}

		/// <summary>
		/// Reads and writes an existing slot only; index must be 0 to Count - 1.
		/// </summary>
		new public QueryParametersType this[int index]
		{
			get {return (QueryParametersType) base[index];}
			set {base[index] = value;}
		}
	}
}
