using System;
using System.Collections;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Represents a collection of IFormatter objects.
	/// 
	/// </summary>
	public class FormatterCollection : CollectionBase
	{
		/// <summary>Adds a FormatterCollection with the specified value to the collection.</summary>
		/// <param name="value">The FormatterCollection to add.</param>
		public void Add(FormatterCollection value)
		{
			// Formatters are added one by one in order; a null collection throws.
			foreach(IFormatter formatter in value)
				this.List.Add(formatter);
		}

		/// <summary>Adds a IFormatter with the specified value to the collection.</summary>
		/// <param name="value">The IFormatter to add.</param>
		/// <returns>The index at which the new element was inserted.</returns>
		public int Add(IFormatter value)
		{
			// Duplicates and nulls are accepted; IndexOf, Contains and Remove use the first match
			// found through Equals.
			return this.List.Add(value);
		}

		/// <summary>Gets the zero-based index of the first occurrence of a value in the collection.</summary>
		/// <param name="value">The IFormatter to locate.</param>
		/// <returns>The zero-based index of the first occurrence of the value parameter if found; otherwise, -1.</returns>
		public int IndexOf(IFormatter value)
		{
			return this.List.IndexOf(value);
		}

		/// <summary>Inserts a IFormatter at a specified position in the collection.</summary>
		/// <param name="index">The zero-based index at which the value should be inserted.</param>
		/// <param name="value">The IFormatter to insert.</param>
		public void Insert(int index, IFormatter value)
		{
			this.List.Insert(index, value);
		}

		/// <summary>Removes the first occurrence of a specific IFormatter from the collection.</summary>
		/// <param name="value">The IFormatter to remove.</param>
		/// <exception cref="ArgumentException">value was not found in the collection.</exception>
		public void Remove(IFormatter value)
		{
			// The first matching formatter is removed.
			this.List.Remove(value);
		}

		/// <summary>Gets or sets the IFormatter at the specified index.</summary>
		/// <value>The IFormatter at the specified index.</value>
		/// <param name="index">The zero-based index of the element to get or set.</param>
		/// <exception cref="ArgumentOutOfRangeException"> is not a valid index in the collection. </exception>
		public IFormatter this[int index] 
		{
			// The cast throws if a non-formatter was put in through the base list.
			get { return (IFormatter) this.List[index]; }
			set { this.List[index] = value;}
		}

		/// <summary>
		/// Determines whether a IFormatter object is in the collection.
		/// </summary>
		/// <param name="value">The IFormatter object to locate in the collection.</param>
		/// <returns>true if value is found in the collection; otherwise, false.</returns>
		public bool Contains(IFormatter value)
		{
			return this.List.Contains(value);
		}

		/// <summary>Copies the elements of an array to the end of the collection.</summary>
		/// <param name="value">An array of type IFormatter containing the objects to add to the collection.</param>
		/// <exception cref="ArgumentNullException">value is a null reference (Nothing in Visual Basic).</exception>
		public void AddRange(IFormatter[] value)
		{
			// Elements are added in array order after the existing ones; a null array throws.
			for(int i=0; i<value.Length; i++)
				this.List.Add(value[i]);
		}
	}
}
