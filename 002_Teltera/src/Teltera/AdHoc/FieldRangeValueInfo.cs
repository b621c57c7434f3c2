namespace Teltera.AdHoc
{
	/// <summary>
	/// The value ranges of a field ("0 to 10:Under 10;10 to 100:10-100"): each range of values is
	/// shown as its label. The parsed form is built on first use.
	/// </summary>
	public class FieldRangeValueInfo
	{
		private readonly string rangeValueDescription;
		private RangeValueDecriptionParser.ParsedRangeDescriptor[] parsedDescription;

		public FieldRangeValueInfo(string rangeValueDescription)
		{
			this.rangeValueDescription = rangeValueDescription ?? "";
		}

		public string RangeValueDescription
		{
			get { return rangeValueDescription; }
		}

		internal RangeValueDecriptionParser.ParsedRangeDescriptor[] ParsedDescription
		{
			get
			{
				if (parsedDescription == null)
					parsedDescription = RangeValueDecriptionParser.Parse(rangeValueDescription);
				return parsedDescription;
			}
		}
	}
}
