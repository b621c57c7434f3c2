/*
 * Typed ArrayList of MatrixColumnType whose members delegate to the base list and only narrow
 * parameter and return types.
 */
using System;
using System.ComponentModel; // needed for EditorBrowseable attribute
using System.Collections;

namespace Rdl
{
	/// <summary>
	/// ArrayList of MatrixColumnType.
	/// </summary>
	[Serializable,
	EditorBrowsable(EditorBrowsableState.Advanced)]
	public class MatrixColumnTypeCollection : System.Collections.ArrayList 
	{
		new public MatrixColumnType Add(MatrixColumnType obj)
		{
			base.Add(obj);
			return obj;
		}

		new public MatrixColumnType Add() // create a default object
		{
			return Add(new MatrixColumnType());
		}

		/// <summary>
		/// Later elements shift up one place; index must be 0 to Count, where Count appends at the
		/// end.
		/// </summary>
		new public void Insert(int index, MatrixColumnType obj)
		{
			base.Insert(index, obj);
		}

		new public void Remove(MatrixColumnType obj)
		{
			base.Remove(obj);
		}

		new public MatrixColumnType this[int index]
		{
			get {return (MatrixColumnType) base[index];}
			set {base[index] = value;}
		}
	}
}
