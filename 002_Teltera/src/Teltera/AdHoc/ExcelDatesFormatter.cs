/*
 * Turns date and time cells into Excel serial day numbers wrapped in a div that carries an Excel
 * cell-format attribute. TimeSpans are first turned into DateTimes by their ticks. Conversion
 * applies only to non-master fields or to hierarchy grouping, only for plain, MIN, MAX, GROUP or
 * GROUP_BY_DATE fields, and only when HtmlReportRenderer returns a non-empty format. Otherwise the
 * value's ToString is returned, and null becomes DBNull.
 */
using System;
using System.Data;
using System.Drawing.Drawing2D;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Database;
using Teltera.Web.UI;

namespace Teltera.AdHoc
{
	[Serializable]
	public class ExcelDatesFormatter : BaseFormatter
	{
		private readonly DateTime _excelZeroMoment = new DateTime(1900, 1, 1, 0, 0, 0);

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			return typeof(string);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field,
		                              AdHocDataTable originalTable, Field nameField)
		{
			object value = table.Rows[rowNumber][columnNumber];
			if (value == null || Convert.IsDBNull(value)) return DBNull.Value;

			if (value is TimeSpan)
				value = new DateTime(((TimeSpan)value).Ticks);

            if (value is DateTime)
            {
                if (!field.Master || field.ParentReport.VisualGroupStyle == VisualGroupStyle.VGHierarchy)
                {
                    if (field.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.NONE, StandardAggregateFunctionKey.MIN,
                                                   StandardAggregateFunctionKey.MAX, StandardAggregateFunctionKey.GROUP,
                                                   StandardAggregateFunctionKey.GROUP_BY_DATE))
                    {
                        var colNum = columnNumber;
                        // colNum is a copy because the column is passed by ref, which keeps
                        // columnNumber itself unchanged.
                        var excelCellFormatAttribute = HtmlReportRenderer.GetExcelCellFormatAttribute(
                            "", table, null, ref colNum, rowNumber, false, ListItemType.Item);

                        if (excelCellFormatAttribute != null && !string.IsNullOrEmpty(excelCellFormatAttribute.Item2))
                        {
                            return string.Format(CurrentCulture,
                                                 "<div" + HtmlCodeAttr + " {0}=\"{1}\">{2}</div>",
                                                 excelCellFormatAttribute.Item1,
                                                 excelCellFormatAttribute.Item2,
                                                 (((DateTime) value).Subtract(_excelZeroMoment).TotalDays + 2));
                        }
                    }
                }
            }

			return value.ToString();
		}

		public override string JSFormatter()
		{
			// Client-side formatter that returns the value as-is; the extra parameters are
			// accepted but not used.
			return "function(val, d, vis, metric) { return val; }";
		}
	}
}
