/*
 * Shows a date column as the number of whole days between each cell's date and the current local
 * time, so the output column is always Int32.
 */
using System;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for DaysOldFormater.
	/// </summary>
	[Serializable]
	public class DaysOldFormater : BaseFormatter
	{
		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			return typeof (Int32);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			// Null or DBNull cells stay null and are never parsed.
			if (value == null || Convert.IsDBNull(value))
				return null;

			int days = 0;
			try
			{
				// The value is parsed from its string form, and any value that fails to parse
				// gives 0 instead of an error.
				DateTime dt = DateTime.Parse(value.ToString());
				// TimeSpan.Days truncates, so 36 hours gives 1, and a future date gives a negative
				// count.
				days = DateTime.Now.Subtract(dt).Days;
			}
			catch
			{
				days = 0;
			}

			return days;
		}
		/// <summary>
		/// Initializes a new instance of the DaysOldFormater class.
		/// </summary>
		public DaysOldFormater()
		{	
		}
	}
}
