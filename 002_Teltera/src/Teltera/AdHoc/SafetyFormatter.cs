using System;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    /// <summary>
    /// HTML-encodes plain string cells; strings that start with a report or link template, or with
    /// the popup link or htmlcode element that formatters write, pass through as markup.
    /// </summary>
    class SafetyFormatter : BaseFormatter
    {
        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            return typeof(object);
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            var value = table.Rows[rowNumber][columnNumber];
            // Null and DBNull are returned unchanged, unlike other formatters that turn them into
            // DBNull or null.
            if (value == null || Convert.IsDBNull(value)) return value;
            
            object result;
            var str = value as string;
            if (!String.IsNullOrEmpty(str)
                && !AdHocReportStringTemplate.IsStartsFromTemplate(str)
                && !AdHocLinkStringTemplate.IsStartsFromTemplate(str)
                && !str.StartsWith("<a href=\"javascript:void(0);\" onclick=\"Modal_ShowPopupDiv(")
                && !str.StartsWith("<div data-htmlcode=\"1\""))
            {
                // Apostrophes are also replaced so the text can sit inside single-quoted
                // attributes.
                result = StringToolkit.HttpUtilityHtmlEncode(str).Replace("'", "&#39");
            }
            else
            {
                result = value;
            }
            return result;
        }
    }
}
