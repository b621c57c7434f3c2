using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Reporting;
using Teltera.AdHoc.Toolkits;
using Teltera.Web.UI;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Formats one report column through a composite format string and emits a matching client-side
	/// number formatter for charts. Preparation state is cached per instance, so one instance
	/// should serve one column.
	/// </summary>
	[Serializable]
	public class SimpleFormatter : BaseFormatter
	{
		//Input parameters of this class.
		//FormatString - a string that has information about the concrete
		//               formatting in C# (EX.: {0:C},{0:MM.dd} ...).
		internal string FormatString { get; set; }
		/// <summary>
		/// Set once by PrepareFormatter. Later calls return early, so the Excel mode chosen for the
		/// first table sticks.
		/// </summary>
		private bool _isPrepared;
		private bool _dateTimeExcelMode;
		/// <summary>
		/// Base date for Excel serial day numbers. Format adds 2 to the day difference from this
		/// moment.
		/// </summary>
		private static readonly DateTime ExcelZeroMoment = new DateTime(1900, 1, 1, 0, 0, 0);

		public SimpleFormatter(string formatString)
		{
			FormatString = formatString;
		}

		/// <summary>
		/// Inits formatter before output generation.
		/// </summary>
		/// <param name="table">Table to prepare formatter for.</param>
		/// <param name="columnNumber">Column to prepare formatter for.</param>
		/// <param name="reportOutputOptions">Output options.</param>
		/// <param name="field">field used for the table column.</param>
		public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			// Preparation is done only once per instance. Options passed on later calls are
			// ignored.
			if (_isPrepared)
			{
				return;
			}

			// Excel mode is used only for grid reports exported to Excel when the caller did not
			// force DateTime formatting. Every link is checked before the next one is
			// dereferenced.
			_dateTimeExcelMode = field.ParentReport != null
				&& !field.ParentReport.ParentReportSetEmpty
				&& field.ParentReport.IsGrid
				&& Utility.GetBool(field.ParentReport.ParentReportSet.GetVolatileOption(StandardVolatileOption.ExportToExcel))
				&& (reportOutputOptions & ReportOutputOptions.ForceDateTimeFormatting) == 0;

			_isPrepared = true;
		}

		/// <summary>
		/// Returns type of output data.
		/// </summary>
		/// <param name="table">Table to get output data type from.</param>
		/// <param name="columnNumber">Column to get output data type from.</param>
		/// <param name="reportOutputOptions">Output options.</param>
		/// <param name="field">field used for the table column.</param>
		/// <returns>Type of output data or null if type of data is unknown at this stage.</returns>
		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			// Output is always a string, but preparing here makes sure Format sees the right Excel
			// mode even if PrepareFormatter was never called.
			if (!_isPrepared)
			{
				PrepareFormatter(table, columnNumber, reportOutputOptions, field);

			}

			return typeof(string);
		}

		/// <summary>
		/// This method transforms data before displaing it on Html (for example DateTime values
		/// will be formatted to a specified format).
		/// </summary>
		/// <param name="table">Table.</param>
		/// <param name="rowNumber">Row in the current table.</param>
		/// <param name="columnNumber">Column in the current table.</param>
		/// <param name="field">Field used for this column</param>
		/// <param name="originalTable">Original table.</param>
		/// <param name="nameField">Field used to display the name of a row.</param>
		/// <returns>New value.</returns>
		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, 
			AdHocDataTable originalTable, Field nameField)
		{
            // Null and DBNull both come back as DBNull, so callers only have to test for one empty
            // marker.
            var value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value))
			{
				return DBNull.Value;
			}

			// A TimeSpan becomes a DateTime on day one of year 1 plus its ticks, so date format
			// strings apply to it. A negative TimeSpan makes the DateTime constructor throw.
			if(value is TimeSpan)
			{
				value = new DateTime(((TimeSpan)value).Ticks);
			}

			if(_dateTimeExcelMode && value is DateTime)
			{
				// Only detail fields, or any field in hierarchy grouping, get the numeric Excel
				// value. Master fields in other group styles keep the text form.
				if (!field.Master || field.ParentReport.VisualGroupStyle == VisualGroupStyle.VGHierarchy)
				{
					// Only values that are still real dates get the serial form: no aggregate,
					// MIN, MAX or a grouping. Sums or averages of dates are formatted as text.
					if (field.HasAnyOfFunctionKeys(new BaseFunctionKey[]
                    {StandardAggregateFunctionKey.NONE, StandardAggregateFunctionKey.MIN, StandardAggregateFunctionKey.MAX, 
                     StandardAggregateFunctionKey.GROUP, StandardAggregateFunctionKey.GROUP_BY_DATE}))
					{
						// The renderer takes the column index by ref, so a copy keeps columnNumber
						// unchanged for this method.
						var columnNumberCopy = columnNumber;
						var htmlAttribute = HtmlReportRenderer.GetExcelCellFormatAttribute(string.Empty, table, null,
							ref columnNumberCopy, rowNumber, false, ListItemType.Item);

						// Without a cell format attribute Excel could not show the serial number
						// as a date, so the text form is used.
						if (htmlAttribute == null || string.IsNullOrEmpty(htmlAttribute.Item2))
						{
							return string.Format(CurrentCulture, FormatString, value);
						}
						
						// Excel counts 1900 as a leap year and numbers 1 Jan 1900 as day 1, hence
						// the +2. Example: 1900-03-01 is 59 days after the base, which gives
						// serial 61. The time of day becomes the fraction.
						return string.Format(
							CurrentCulture, 
							"<div" + HtmlCodeAttr + " {0}=\"{1}\">{2}</div>",
						    htmlAttribute.Item1, htmlAttribute.Item2, (((DateTime)value).Subtract(ExcelZeroMoment)).TotalDays + 2);
					}
				}			
			}

			return string.Format(CurrentCulture, FormatString, value);
		}

		/// <summary>
		/// Creates java script function that formats string on client side.
		/// </summary>
		/// <returns>Java script string.</returns>
		public override string JSFormatter()
		{
		    // Standard date and time format strings are handled by the base formatter. Only number
		    // formats are mapped here.
		    const string regExp = @"\{0:(?:d|t|f|g)\}";

            if (StringToolkit.GetRegex(regExp, RegexOptions.IgnoreCase, true).IsMatch(FormatString))
			{
				return base.JSFormatter();
			}

			// Known .NET number patterns map to the jQuery number format syntax. For any other
			// pattern, formatting the sample value 0 gives the text used as the pattern.
			var format = FormatString.Equals("{0}") ? "0"
				: FormatString.Equals("{0:#,0}") ? "#,###"
				: FormatString.Equals("{0:#,0.00}") ? "#,##0.00"
				: FormatString.Equals("{0:##.0}") ? "0.0"
				: FormatString.Equals("{0:##.00}") ? "0.00"
				: FormatString.Equals("{0:##.000}") ? "0.000"
                : FormatString.Equals("{0:0.##%}") ? "0.##%"
				: string.Format(CurrentCulture, FormatString, 0);

			// Any 'C', in any case, anywhere in the string is taken as a currency format. The
			// formatted sample zero becomes the pattern with thousand grouping added before the
			// culture's decimal separator, or before the end when there is none.
			if (FormatString.IndexOf("C", StringComparison.OrdinalIgnoreCase) > -1)
			{
				format = string.Format(CurrentCulture, FormatString, 0);
				var numberDecimalSeparator = CurrentCulture.NumberFormat.NumberDecimalSeparator;
				var separator = format.IndexOf(numberDecimalSeparator, StringComparison.Ordinal) > -1 ? numberDecimalSeparator : "";
				format = format.Replace("0" + separator, "#,##0" + separator);
			}

			// The .NET percent specifier multiplies by 100 itself, so the JavaScript side
			// multiplies too to keep the same output.
			var multiplayer = format.Contains("%") ? "*100" : "";

			// Empty or non-numeric values are returned unchanged. The format and culture name are
			// pasted into the script as they are, inside single quotes.
			var jsFormatter = "function(val, d, vis, metric) { return (val != null && val.toString().trim() != '' && !isNaN(val)) ? " +
				"jq$.formatNumber(val" + multiplayer + ", {format:'" + format + "', locale:'" + CurrentCulture.Name + "'}) : val;}";

			return jsFormatter;
		}
	}
}
