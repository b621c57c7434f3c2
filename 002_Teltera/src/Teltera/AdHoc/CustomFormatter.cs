/*
 * Formats a cell by inserting its value into the field's Description, used as a composite format
 * string, then passing the result through StringToolkit.ProcessResponseText; null or DBNull cells
 * give an empty string.
 */
namespace Teltera.AdHoc
{
	using System;
	using Teltera.AdHoc.Database;
	using Teltera.AdHoc.Toolkits;

    public class CustomFormatter : BaseFormatter
	{
		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			return typeof(String);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value)) return "";

			return StringToolkit.ProcessResponseText(String.Format(field.Description, value));
		}
	}
}
