using System;
using System.Collections;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Allows user to define custom time periods.
	/// This class holds a hashtable of custom period names and time periods.
	/// </summary>
	[Serializable()]
	public class CustomTimePeriodCollection
	{
		/// <summary>
		/// Maps names to periods. Keys are compared case-sensitively, and the key does not have to
		/// equal the period's Name.
		/// </summary>
		private Hashtable hashtable = new Hashtable();

		// methods
		public void Add( string key, CustomTimePeriod value )
		{
			if ( key == null || key == "" )
			{
				throw new ArgumentException( "Key cannot be null or empty string.", "key" );
			}
			// Hashtable.Add throws on a duplicate key. Use the indexer to replace an entry.
			this.hashtable.Add( key, value );
		}

		public Boolean ContainsKey( string key )
		{
			return hashtable.ContainsKey( key );
		}

		/// <summary>
		/// Despite its name, this searches the values with a linear scan.
		/// </summary>
		public Boolean ContainsKey( CustomTimePeriod value )
		{
			return hashtable.ContainsValue( value );
		}

		public void Clear()
		{
			hashtable.Clear();
		}

		public void Remove( string key )
		{
			if ( key == null || key == "" )
			{
				throw new ArgumentException( "Key cannot be null or empty string.", "key" );
			}
			// Removing a missing key does nothing.
			this.hashtable.Remove( key );
		}

		/// <summary>
		/// Looks up an item given its key.  Doing an operation like this: 
		/// TimePeriods[ "Blah" ] will return the CustomTimePeriod object
		/// with the name "Blah" or it will return null if "Blah" is not found.
		/// </summary>
		public CustomTimePeriod this[string key]
		{
			get
			{
				// A missing key gives null. A null key throws from Hashtable.
				return (CustomTimePeriod)hashtable[key];
			}
			set
			{
				if ( key == null || key == "" )
				{
					throw new ArgumentException( "Key cannot be null or empty string.", "key" );
				}
				// Adds or replaces the entry. A null value can be stored.
				hashtable[key] = value;
			}
		}

		public int Count
		{
			get { return this.hashtable.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			// Items are DictionaryEntry pairs in no fixed order.
			return this.hashtable.GetEnumerator();
		}

		public ICollection Keys
		{
			get { return this.hashtable.Keys; }
		}

		public ICollection Values
		{
			get { return this.hashtable.Values; }
		}
	}
}
