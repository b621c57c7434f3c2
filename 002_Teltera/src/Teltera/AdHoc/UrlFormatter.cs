/*
 * Builds a link template for each cell from a URL pattern given to the constructor. In the
 * pattern, {Column} becomes the field description, {0} is the current cell, and {1} to {count} are
 * the row's columns in order. A [Name] marker is replaced with the value of the named column.
 * String cells have earlier link templates and anchor tags reduced to their display text before
 * being URL-encoded. PrepareFormatter runs once per instance and decides whether the URL goes
 * through RequestToolkit.ResolveRelativeUrl for export.
 */
namespace Teltera.AdHoc
{
    using System;
    using System.Collections;
    using System.Text.RegularExpressions;
    using Teltera.AdHoc.Database;
    using Teltera.AdHoc.Toolkits;
    using System.Web;

	public class UrlFormatter : BaseFormatter
	{
		private string _url;
		private bool _isExport = false;
		private bool _isPrepared = false;
		private MatchEvaluator _hRefEvaluator;

		public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			// Because of _isPrepared, this runs once per instance, and later calls keep the export
			// decision made for the first field.
			if (_isPrepared) return;

			_isExport = field.ParentReport != null
					&& !field.ParentReport.ParentReportSetEmpty
					&& field.ParentReport.IsGrid
					&& (Utility.GetBool(field.ParentReport.ParentReportSet.GetVolatileOption(StandardVolatileOption.ExportToExcel))
					|| Utility.GetBool(field.ParentReport.ParentReportSet.GetVolatileOption(StandardVolatileOption.ExportToWord))
					|| Utility.GetBool(field.ParentReport.ParentReportSet.GetVolatileOption(StandardVolatileOption.Exporting)));

			_isPrepared = true;
		}

		public UrlFormatter(string url)
		{
			// {Column} is swapped for the marker _pvt_ before HTML-attribute processing because
			// String.Format and CheckLocation would reject it as a placeholder; Format later
			// replaces _pvt_ with the URL-encoded description.
			if (url != null) url = url.Replace("{Column}", "_pvt_").Replace("{column}", "_pvt_");
			_url = StringToolkit.ProcessResponseHtmlAttribute(url);
			_hRefEvaluator = HRefEvaluator;
		}

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			if (!this._isPrepared)
				this.PrepareFormatter(table, columnNumber, reportOutputOptions, field);

			// Only output with the Links flag gets a string column; for any other options null is
			// returned.
			if ((reportOutputOptions & ReportOutputOptions.Links) != 0)
				return typeof (string);

			return null;
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
			String urlCopy = this._url;

			// Get parameter description if exists
			string description = field.Description;
			// Only the text after the first '@' is used, so 'Sales@Region' gives 'Region'.
			if (description.Contains("@")) description = description.Substring(description.IndexOf("@") + 1);

			object value = table.Rows[rowNumber][columnNumber];

			// Throws when a {n} placeholder points past the last column, e.g. {5} with four
			// columns; {0} to {count} are valid because values has count + 1 slots.
			CheckLocation(urlCopy, table.Columns.Count);

            ArrayList visibilityColumns = new ArrayList();
            int startIndex = 0;
            // Collects each name between a '[' and the next ']', in order; startIndex moves to
            // that ']' so the scan continues after it.
            while (urlCopy.IndexOf('[', startIndex) != -1)
            {
                int start = urlCopy.IndexOf('[', startIndex);
                int end = urlCopy.IndexOf(']', start);
                string visibilityColumn = urlCopy.Substring(start + 1, end - start - 1);
                visibilityColumns.Add(visibilityColumn);
                startIndex = end;
            }

			object[] values = new object[table.Columns.Count + 1];
		    values[0] = table.Rows[rowNumber][columnNumber];
            string firstText = values[0] as string;
            if (firstText != null)
                values[0] = this.CheckAdHocLink(firstText);
            // For a string cell whose column is named in a [Name] marker, the marker becomes
            // {i+1}, so it later receives the cleaned, URL-encoded cell value instead of the raw
            // text.
            for (int i = 0; i < table.Columns.Count; i++)
			{
				values[i + 1] = table.Rows[rowNumber][i];
				string cellText = values[i + 1] as string;
				if (cellText != null)
				{
					values[i + 1] = this.CheckAdHocLink(cellText);

					//engage hide cell functionality
					if (visibilityColumns.Contains(table.Columns[i].Name))
						urlCopy = urlCopy.Replace("[" + table.Columns[i].Name + "]", "{" + (i + 1).ToString() + "}");
				}
			}

			if (value == null || Convert.IsDBNull(value)) return null;
			value = StringToolkit.EscapeString(value.ToString(), false);
			 
			string target = AdHocSettings.OpenCustomUrlInNewWindow ? "_blank" : "_self";

            var valueString = value as string;
		    if (String.IsNullOrEmpty(valueString))
		        return null;

            // A value that already holds a link template is returned unchanged, so links are not
            // nested.
            if (AdHocLinkStringTemplate.IsTemplateFound(valueString)) // has been processed before
                return value;

            foreach (string visibilityColumn in visibilityColumns)
            {
                if (table.Columns.Contains(visibilityColumn))
                {
                    // Markers still left here belong to non-string cells and get the raw value
                    // with no URL encoding.
                    urlCopy = urlCopy.Replace("[" + visibilityColumn + "]", table.Rows[rowNumber][visibilityColumn].ToString());
                }
            }

			urlCopy = urlCopy.Replace("_pvt_", HttpUtility.UrlEncode(description));

            // Every non-null value is URL-encoded before String.Format, so the {n} placeholders
            // receive encoded text; null entries format as empty.
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != null)
                    values[i] = HttpUtility.UrlEncode(values[i].ToString());
            }

			urlCopy = String.Format(urlCopy, values);

			// The escaped but unencoded cell text is the link text; in export mode the URL goes
			// through RequestToolkit.ResolveRelativeUrl.
			return AdHocLinkStringTemplate.CreateTemplateString(
				new AdHocLinkStringTemplateData(valueString, _isExport ? RequestToolkit.ResolveRelativeUrl(urlCopy) : urlCopy, target, null));
		}

        static void CheckLocation(string url, int columncount)
        {
            string[] brackets = url.Split('{');
            if (brackets.Length == 0)
                return;
            for (int i = 1; i < brackets.Length; i++)
            {
                // The text before the first '}' after each '{' must be an integer, or int.Parse
                // throws; segment 0 comes before any '{' and is skipped.
                int id = int.Parse(brackets[i].Substring(0, brackets[i].IndexOf('}')));
                if (id > columncount)
                    throw new Exception(string.Format("URL: Field at location {1}{0}{2} cannot be null",
                        int.Parse(brackets[i].Substring(0, brackets[i].IndexOf('}'))),
                        @"{", @"}"));
            }
        }
		#region AdHocLink stuff

		private string CheckAdHocLink(string value)
		{
			if (value == null) return null;

			// Link and report templates are reduced to their name or first parameter, then anchor
			// tags are replaced by HRefEvaluator with their inner text.
			value = AdHocLinkStringTemplate.ReplaceTemplate(value, data => data.Name);
            value = AdHocReportStringTemplate.ReplaceTemplate(value, data => data.FirstDdkParameter);
			value = Regex.Replace(value, @"(<a.*href=\"").*?(\"" >).*?(</a>)", _hRefEvaluator, RegexOptions.IgnoreCase);

			return value;
		}

        private static string HRefEvaluator(Match match)
		{
			string matchString = match.Value;
			// Extracts the text between the '" >' that closes the opening tag and the optional
			// '</a>'; when there is no match, the original text is kept.
			Match innerMatch = Regex.Match(matchString, @"^(<a.*href=\"").*?(\"" >)(?'NAME'.+?)(</a>)?$", RegexOptions.IgnoreCase);

			if (innerMatch.Success)
			{
				return innerMatch.Groups["NAME"].Value;
			}
			else
			{
				return matchString;
			}
		}

		#endregion
	}
}
