/*
 * Renders report cells as HTML links that open a popup through Modal_ShowPopupDiv, with the popup
 * URL built from the field's Description. CustomUrlPopupFormat describes the format: it is the
 * default for no type group and rejects binary columns. It hands out a single
 * CustomUrlPopupFormatter, which does the per-cell rendering and declares a string output only for
 * HTML output that also has JavaScript.
 */
using System;
using System.Web;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using System.Drawing.Design;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    [Serializable()]
    public class CustomUrlPopupFormat : IFormat
    {
        public SqlTypeGroupCollection AllowedTypeGroups
        {
            get
            {
                return null;
            }
        }
        private SqlTypeGroupCollection disallowedTypeGroups = new SqlTypeGroupCollection();
        public SqlTypeGroupCollection DisallowedTypeGroups
        {
            get
            {
                return disallowedTypeGroups;
            }
        }

        public string Name
        {
            get
            {
                return "Custom Url(popup)";
            }
        }

        public SqlTypeGroup DefaultFor
        {
            get
            {
                return SqlTypeGroup.None;
            }
        }


        public CustomUrlPopupFormat()
        {
            // Binary is the only disallowed group, added per instance so each format owns its
            // collection.
            disallowedTypeGroups.Add(SqlTypeGroup.Binary);
        }

        public bool Visible
        {
            get
            {
                return true;
            }
        }

        public IFormatter[] CreateFormatters()
        {
            return new IFormatter[] { new CustomUrlPopupFormatter() };
        }
    }

    public class CustomUrlPopupFormatter : BaseFormatter, IJSFormatter
    {
        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            // Both flags are required; for example, Html without JavaScript yields null.
            if ((reportOutputOptions & ReportOutputOptions.Html) == 0 || (reportOutputOptions & ReportOutputOptions.JavaScript) == 0)
            {
                return null;
            }
            else
            {
                return typeof(string);
            }
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            object cell = table.Rows[rowNumber][columnNumber];

            // Null and DBNull cells render as an empty string rather than an empty link.
            if (cell == null || cell == DBNull.Value)
            {
                return "";
            }

            string element = "<a href=\"javascript:void(0);\" onclick=\"Modal_ShowPopupDiv('{0}'); return false;\">{1}</a>";
            // Description acts as a composite format string with the cell as {0}:
            // "page.aspx?id={0}" and cell 42 give "page.aspx?id=42". A malformed format string
            // makes string.Format throw FormatException.
            string popupUrl = string.Format(field.Description, cell);
            // The URL is JavaScript-string-encoded to fit the single-quoted literal, then
            // attribute-encoded because it sits inside onclick.
            string result = string.Format(element, 
                HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(popupUrl)), HttpUtility.HtmlEncode((cell).ToString()));
            
            return result;
        }

        public string JSFormatter()
        {
            // Returns the text "null", not a null reference.
            return "null";
        }
    }
}
