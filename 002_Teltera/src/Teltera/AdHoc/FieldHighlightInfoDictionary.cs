namespace Teltera.AdHoc
{
	using System;
	using System.Collections;

	/// <summary>
	/// This class works as a container for all highlight information (stored in
	/// <b>FieldHighlightInfo</b>
    /// object) of all fields of some <see cref="Report"/>.
	/// <para>Acts like <see cref="Hashtable"/> with <b>string</b> objects as a key.</para>
	/// </summary>
	[Serializable]
    public class FieldHighlightInfoDictionary
	{
		/// <summary>
		/// Keys are field names lower-cased, so lookups ignore case.
		/// </summary>
		private Hashtable values = new Hashtable();

		#region Indexer

		/// <summary>
		/// Controls the element by its key.
		/// <para>If a new value is added and there
		/// is already such a key, the existing value is changed.
		/// If there is no value with such a key, and the value
		/// isn't specified (<b>null</b>) - the exception is thrown.
		/// </para>
		/// </summary>
		public string this[string fieldName]
		{
			get
			{
			    fieldName = fieldName.ToLower();
				// Reading a field with no entry throws, because the null lookup result is cast and
				// dereferenced.
				return ((FieldHighlightInfo)this.values[fieldName]).HighlightDescription;
			}
			set
			{
				fieldName = fieldName.ToLower();
				// Setting a field with no entry creates one first; setting null keeps the entry
				// with no description.
				if (values[fieldName] == null)
				{
					values[fieldName] = new FieldHighlightInfo();					
				}

				((FieldHighlightInfo)values[fieldName]).HighlightDescription = value;
			}
		}

		#endregion Indexers


		#region Public Methods

		/// <summary>
		/// Removes an element at the specified key.
		/// </summary>
		/// <param name="fieldName">The key that corresponds to the element to remove.</param>
		public void Remove(string fieldName)
		{
		    fieldName = fieldName.ToLower();
			values.Remove(fieldName);
		}

		internal FieldHighlightInfo GetHighlightInfo(string fieldName)
		{
		    fieldName = fieldName.ToLower();
			// Returns null when the field has no entry.
			return (FieldHighlightInfo)values[fieldName];
		}

		#endregion
	}
}
