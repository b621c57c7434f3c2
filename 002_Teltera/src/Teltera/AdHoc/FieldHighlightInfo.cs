namespace Teltera.AdHoc
{
	using System;

	/// <summary>
	/// Encapsulates all data needed to make a field highlighting.
	/// </summary>
	[Serializable]
	public class FieldHighlightInfo
	{
	    private string highlightDescription;

	    /// <summary>
	    /// The parsed form is not serialized; it is rebuilt from the description on first access.
	    /// </summary>
	    [NonSerialized]
		private BackgroundColorDescriptionParser.ParsedRangeColorDescriptor[] parsedHighlightDescription;

		#region Internal Properties

		internal BackgroundColorDescriptionParser.ParsedRangeColorDescriptor[] ParsedHighlightDescription
		{
			get
			{
				// Parses lazily and caches the result until the description changes.
				if (parsedHighlightDescription == null && this.highlightDescription != null)
				{
                    this.parsedHighlightDescription = BackgroundColorDescriptionParser.Parse(this.highlightDescription);
				}

				return parsedHighlightDescription;
			}
		}

		#endregion


		#region Public Properties

		/// <summary>
		/// String value for a highlight description.
		/// </summary>
		public string HighlightDescription
		{
			get
			{
				return this.highlightDescription;
			}
			set
			{
				// Clears the cache so the next read parses the new description.
				parsedHighlightDescription = null;
				this.highlightDescription = value;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Created an empty field highlight info.
		/// </summary>
		public FieldHighlightInfo()
		{
		}

		/// <summary>
		/// Creates an field highlight info from string.
		/// </summary>
		/// <param name="hlDescription">The string from which the object must be created.</param>
		public FieldHighlightInfo(string hlDescription)
		{
			HighlightDescription = hlDescription;
		}

		#endregion
	}
}
