using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Drawing;
using System.Globalization;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	/// <summary>
	/// A helper class for transforming data into custom forms.
	/// </summary>
	static class FormRenderer
	{
		//A helper method for breaces unescaping during parsing
		internal static int GetNextBracket(string source, int startIndex, string bracket)
		{
			// Recursion skips any bracket escaped by a backslash; with "a\[b[c" and "[", the match
			// at 2 is escaped, so the search resumes at 3 and returns 4.
			int i = source.IndexOf(bracket, startIndex);
			// A result below 1 is returned as is: -1 means not found, and a match at index 0 has
			// no preceding character that could escape it.
			if (i < 1 || (i > 0 && source[i - 1] != '\\')) return i;
			return GetNextBracket(source, i + 1, bracket);
		}

		//Unscape regex-ready form string into normal
		internal static string UnescapeFormString(string source)
		{
			// The lookbehind needs one character before the backslash that is not itself a
			// backslash, so "a\[x\]" becomes "a[x]", while an escape at the very start or after a
			// doubled backslash stays unchanged.
			source = Regex.Replace(source, @"(?<=[^\\])\\\]", "]");
			source = Regex.Replace(source, @"(?<=[^\\])\\\[", "[");
			return source;
		}

		/// <summary>
		/// Builds JavaScript declarations from the Detail report's single formatted table:
		/// formJsaStatus, reportTitle, xValues from the first column of each row, colNames from the
		/// remaining columns, and yValues with one array per remaining column. For columns Month,
		/// Sales, Cost and two rows, it gives two quoted months, colNames ['Sales','Cost'] and
		/// yValues [[s1,s2],[c1,c2]]. Each failed check returns a script that only sets
		/// formJsaStatus to a message, so the page can test that variable.
		/// </summary>
		public static string RenderJsArrays(ReportSet reportSet)
		{
			if (Utility.KeyIsExpired())
			{				
				return "var formJsaStatus = 'This features requires the Teltera Reports Enterprise Edition.  Your temporary key has expired.';";
			}

			ReportSetResults results = reportSet.LoadData(ReportOutputOptions.VisualGroups | ReportOutputOptions.IgnoreSafetyFormatter);

			if (results == null || reportSet.ExistingDetailOrNull == null)
				return "var formJsaStatus = 'ReportSet is incorrect, or Detail report not found';";

			ReportQueryExecuteResult res = results["Detail"];

			if (res == null || !res.IsOk) return "var formJsaStatus = 'Detail report is invalid';";

			if (res.FormattedTables.Count != 1 || res.FormattedTables[0] == null)
				return "var formJsaStatus = 'Detail report returned wrong number of tables';";

			AdHocDataTable table = res.FormattedTables[0].FormattedData;

			if (table == null || table.Columns.Count < 1)
				return "var formJsaStatus = 'Detail report returned empty table, or table with 0 columns';";

			// A table with columns but no rows yields a status script instead of empty arrays.
			if (table.Rows.Count < 1) return "var formJsaStatus = 'No results';";

			StringBuilder sb = new StringBuilder();
			sb.Append("var formJsaStatus = 'OK';");

            sb.Append("var reportTitle = '" + HttpUtility.JavaScriptStringEncode(Convert.ToString(reportSet.ProcessedTitle)) + "';");

			//Render X-axis
			sb.Append("var xValues = [");
			// Commas are written only between elements, so the literal has no trailing comma.
			for (int i = 0; i < table.Rows.Count; i++)
			{
				sb.Append("'" + HttpUtility.JavaScriptStringEncode(Convert.ToString(table.Rows[i][0])) + "'");
				if (i < table.Rows.Count - 1)
					sb.Append(",");
			}
			sb.Append("];");

            //Render column title array
            sb.Append("var colNames = [");
            for (int i = 1; i < table.Columns.Count; i++)
            {
                sb.Append("'" + HttpUtility.JavaScriptStringEncode(table.Columns[i].Name) + "'");
                if (i < table.Columns.Count - 1)
                    sb.Append(",");
            }
            sb.Append("];");

			//Render Y-axis
			sb.Append("var yValues = [");
			// yValues is column-major and starts at column 1, because column 0 already supplied
			// the x-axis labels.
			for (int i = 1; i < table.Columns.Count; i++)
			{
				sb.Append("[");
				for (int j = 0; j < table.Rows.Count; j++)
				{
					sb.Append(JsValue(table.Rows[j][i]));
					if (j < table.Rows.Count - 1)
						sb.Append(",");
				}
				sb.Append("]");
				if (i < table.Columns.Count - 1)
					sb.Append(",");
			}
			sb.Append("];");
			return sb.ToString();
		}

		//Numeric values are written as-is, anything else as a quoted JavaScript string
		private static string JsValue(object value)
		{
			string s = Convert.ToString(value);
			// Null or empty text is returned empty, leaving a hole such as [1,,3]. Text that
			// parses as a decimal with NumberStyles.Float under the invariant culture is written
			// raw, so "1.5e3" stays a number, while "1,500" is not accepted without thousands
			// separators and gets quoted.
			if (string.IsNullOrEmpty(s) || decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal d)) return s;
			return "'" + HttpUtility.JavaScriptStringEncode(s) + "'";
		}

		//Fill the field names which will be replaced in further on rendering stage		
		private static void FillFieldsList(FormBlock block)
		{   
			// The dictionary is recreated on each call, so keys from an earlier parse of this
			// block are dropped.
			block.LastValues = new Dictionary<string, string>();

			//Doubled brackets are replaced with a temporary set, so only single square brackets mark fields
			string fullBlock = block.BlockHead + block.BlockTail;
			// Only this level's head and tail are scanned; the repeater's fields are collected by
			// its own ParseForm call. An escaped bracket before a doubled one keeps it out of this
			// replacement.
			fullBlock = Regex.Replace(fullBlock, @"(?<=[^\\])\]\]", "}");
            fullBlock = Regex.Replace(fullBlock, @"(?<=[^\\])\[\[", "{");

			int i = GetNextBracket(fullBlock, 0, "[");
			// Each found token is rewritten in the local copy as #name#, and the next search
			// starts after that text, so the same brackets are never found twice; the loop ends
			// when no unescaped "[" remains or it has no closing "]".
			while (i >= 0)
			{   
				int j = GetNextBracket(fullBlock, i, "]");
				if (j > 0)
				{
                    // Keys are lowercased, so [Amount] and [amount] share one entry.
                    string unescapedFieldName = fullBlock.Substring(i + 1, j - i - 1).ToLower();

                    // Escaped brackets inside a name are stored unescaped, so the token
                    // "[qty\[1\]]" yields the key "qty[1]".
                    string escapedFieldName = unescapedFieldName.Replace(@"\[", "[").Replace(@"\]", "]");

                    if (!block.LastValues.ContainsKey(escapedFieldName))
                    {
                        // Duplicate tokens collapse into one key; every new key starts with the
                        // same fixed marker value.
                        block.LastValues.Add(escapedFieldName, "###&#INITIAL#%###");
                    }
                    
                    string escapedFieldNameWithHashTags = '#' + unescapedFieldName + '#';
					fullBlock = fullBlock.Substring(0, i) + escapedFieldNameWithHashTags + fullBlock.Substring(j + 1);
                    // j moves to the end of the inserted #name# text, since the replacement shifts
                    // all later indexes.
                    j = i + escapedFieldNameWithHashTags.Length;
					i = GetNextBracket(fullBlock, j, "[");
				}
				else
				{
					i = -1;
				}
			}
		}

		/// <summary>
		/// Removes comment delimiters left at a cut made by ParseForm, so a marker written as
		/// &lt;!--[repeater]--&gt; leaves no dangling "&lt;!--" at the end of the head or "--&gt;"
		/// at the start of the next part. For example, "&lt;p&gt;x&lt;/p&gt;&lt;!--  " becomes
		/// "&lt;p&gt;x&lt;/p&gt;". Whitespace is trimmed only on a side where a delimiter is
		/// removed.
		/// </summary>
		private static string CutComments(string src)
		{
			string s = src;
            if (s.TrimEnd().EndsWith("<!--"))
            {
                s = s.TrimEnd();
                s = s.Substring(0, s.Length - 4);                
            }
            if (s.TrimStart().StartsWith("-->"))
            {
                s = s.TrimStart().Substring(3);
            }
			return s;
		}

		/// <summary>
		/// Splits a template into a FormBlock with BlockHead, an optional Repeater and BlockTail,
		/// recursing into the repeated part with the new block as its Outer. For
		/// "A[repeater]B[/repeater]C" the head is "A", the repeater is parsed from "B" and the tail
		/// is "C". The first opening and last closing markers bound the repeated part, so any inner
		/// pair becomes the next nested level.
		/// </summary>
		internal static FormBlock ParseForm(string formHtml, FormBlock outer)
		{
            // Try to repair broken rowspace tag and its end string.
            formHtml = HtmlToolkit.NormalizeRepeaterTags(formHtml);

			// The lowercased copy is only for case-insensitive marker searches; its indexes are
			// applied to the original markup so field text keeps its case.
			string src = formHtml.ToLower();

			FormBlock result = new FormBlock();
			result.Outer = outer;

			if (!src.Contains("[repeater]"))
			{
                result.BlockHead = formHtml;
                FillFieldsList(result);
				return result;
			}

			int m1 = src.IndexOf("[repeater]");
            result.BlockHead = CutComments(formHtml.Substring(0, m1));

			int m2 = src.LastIndexOf("[/repeater]");
            // An unclosed repeater takes everything after its opening marker, and the tail stays
            // empty.
            if (m2 < 0)
			{
				result.BlockTail = "";
                formHtml = CutComments(formHtml.Substring(m1 + "[repeater]".Length));
			}
			else
			{
				// A closing marker before the first opening one, as in "[/repeater]x[repeater]",
				// fails the whole parse.
				if (m1 > m2) throw new Exception("Forms reports may only have one repeater in one level. Multiple embedded subreports may be used to support complex reports that require many repeating elements.");
                result.BlockTail = CutComments(formHtml.Substring(m2 + "[/repeater]".Length));
                formHtml = CutComments(formHtml.Substring(m1 + "[repeater]".Length, m2 - m1 - "[repeater]".Length));
			}
            
			result.Repeater = ParseForm(formHtml, result);
            
            // Runs after the recursion, so nested levels already hold their own field lists.
            FillFieldsList(result);
			return result;
		}

        /// <summary>
        /// Returns the cell text, or an empty string for a null or DBNull cell or when reading the
        /// cell throws for any reason.
        /// </summary>
        static internal string TryGetStringValue(AdHocDataRow row, string columnName)
        {
            var cellData = "";
            try
            {
                if (row[columnName] != null && !Convert.IsDBNull(row[columnName]))
                {
                    cellData = row[columnName].ToString();
                }
            }
            catch
            {
                cellData = "";
            }
            return cellData;
        }

		//Renders form block
        static internal string SubstituteData(string data, string colName, string colData)
		{
            string res = data;

			// Builds the token as templates write it: lowercase, with brackets inside the name
			// escaped, so column "Qty[1]" is searched as "[qty\[1\]]".
			string fieldToken = "[" + colName.ToLowerInvariant().Replace("[", @"\[").Replace("]", @"\]") + "]";

			// Matching is case-insensitive by lowercasing the current text on each pass; each
			// search resumes after the inserted value, so a value that contains the token is not
			// substituted again.
			int i = res.ToLower().IndexOf(fieldToken);
			while (i >= 0)
			{
				res = res.Substring(0, i) + colData + res.Substring(i + fieldToken.Length);
				i = res.ToLower().IndexOf(fieldToken, i + colData.Length);
			}
            
            return res;
		}
        /// <summary>
        /// Extracts up to three sections, each enclosed by two copies of the same comment marker:
        /// script from FORMSCRIPT, more script from VISUALISATION appended on a new line, and style
        /// from FORMSTYLE. Each found section is HTML-decoded, and html becomes only the text after
        /// its closing marker, so anything before the section is dropped too. Each later search
        /// runs on what the earlier one left; a marker without a partner stays in the markup.
        /// </summary>
        internal static void SplitHtmlAndTags(string template, out string html, out string script, out string style)
        {            
            // default values:
            script = null;
            style = null;
            html = template;

            // Render script
            string markup = "<!--FORMSCRIPT-->";
            int ptr1 = html.IndexOf(markup, StringComparison.InvariantCultureIgnoreCase);
            if (ptr1 >= 0)
            {
                int ptr2 = html.IndexOf(markup, ptr1 + markup.Length, StringComparison.InvariantCultureIgnoreCase);
                if (ptr2 >= 0)
                {
                    script = HttpUtility.HtmlDecode(html.Substring(ptr1 + markup.Length, ptr2 - ptr1 - markup.Length));
                    html = html.Substring(ptr2 + markup.Length);
                }
            }

            markup = "<!--VISUALISATION-->";
            ptr1 = html.IndexOf(markup, StringComparison.InvariantCultureIgnoreCase);
            if (ptr1 >= 0)
            {
                int ptr2 = html.IndexOf(markup, ptr1 + markup.Length, StringComparison.InvariantCultureIgnoreCase);
                if (ptr2 >= 0)
                {
                    // With no FORMSCRIPT section, script is null and the result simply starts with
                    // the line break.
                    script += "\r\n" + HttpUtility.HtmlDecode(html.Substring(ptr1 + markup.Length, ptr2 - ptr1 - markup.Length));
                    html = html.Substring(ptr2 + markup.Length);
                }
            }

            // Render style
            markup = "<!--FORMSTYLE-->";
            ptr1 = html.IndexOf(markup, StringComparison.InvariantCultureIgnoreCase);
            if (ptr1 >= 0)
            {
                int ptr2 = html.IndexOf(markup, ptr1 + markup.Length, StringComparison.InvariantCultureIgnoreCase);
                if (ptr2 >= 0)
                {
                    style = HttpUtility.HtmlDecode(html.Substring(ptr1 + markup.Length, ptr2 - ptr1 - markup.Length));
                    html = html.Substring(ptr2 + markup.Length);
                }
            }
        }

		/// <summary>
		/// The current UTC time shifted by AdHocSettings.ReportTimeStampTimeZoneOffset hours; it
		/// fills the [Date] token.
		/// </summary>
		internal static DateTime DateTimeStamp
		{
			get
			{ return DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset); }
		}

        //Render report with form template
		internal static bool PerformCustomRendering(ReportSet reportSet, ReportSetResults results, bool print, out string resultFromCustomRenderer)
		{
			// Renders every formatted table of every detail result through the template. Returns
			// false only for a missing template or null results; otherwise true, with "No Results"
			// when nothing was rendered.
			resultFromCustomRenderer = null;

			//Check for report template exist, otherwise return false
			string m = reportSet.TemplateHtml;
			if (string.IsNullOrEmpty(m) || results == null) return false;

            m = ReplacePageBreakImg(m);

            //Render header
			StringBuilder bs = new StringBuilder();
			bool includeOutsideText = true;

            // Newlines become <br/> for HTML; non-empty text is then wrapped in line breaks for
            // the [Filters] token.
            string filters = Toolkits.FiltersToolkit.StringifyFilters(reportSet).Replace(Environment.NewLine, "<br/>");

            List<Filter> filtList = new List<Filter>();
            Report detail = reportSet.ExistingDetailOrNull;
			// IsTop1 goes to RenderRecord by ref, so its value can change between records.
			bool IsTop1 = detail != null && detail.Top == 1;

            // RenderRecord receives new Filter objects rebuilt from each filter's XML, not the
            // report set's own instances; null entries are skipped.
            foreach (Filter f in reportSet.Filters)
			{
				if (f != null)
				{
					string s = f.WriteXml();
					Filter fc = new Filter();
					fc.ReadXml(s);
                    filtList.Add(fc);
				}
			}

			if (!string.IsNullOrEmpty(filters))
			{
				filters = string.Format("<br />{0}<br />", filters);
			}

            string formHtml, script, style;

            SplitHtmlAndTags(m, out formHtml, out script, out style);

            if (!string.IsNullOrEmpty(script))
            {
                // JSON mode replaces only [Date] and [Filters] in the markup, case-sensitively,
                // puts the array declarations in place of the marker, and places the script before
                // the markup.
                if (script.Contains("/*ReportJsonData*/"))
                {
                    /* Json with arrays usaging */
                    string bufferOutput = formHtml;
                    bufferOutput = bufferOutput.Replace("[Date]", DateTimeStamp.ToString("MMMM dd, yyyy"));
                    bufferOutput = bufferOutput.Replace("[Filters]", filters);

                    string args = FormRenderer.RenderJsArrays(reportSet);
                    string scriptOutput = script;
                    scriptOutput = scriptOutput.Replace("/*ReportJsonData*/", args);

                    resultFromCustomRenderer = scriptOutput + bufferOutput;

                    return true;
                }
            }
            {
                /* Full rendering */
                FormBlock block = ParseForm(formHtml, null);

                foreach (ReportQueryExecuteResult res in results.AllValues)
                {
                    if (res == null || res.FormattedTables == null || !res.Report.IsDetail) continue;

                    foreach (TableFormatResult ftbl in res.FormattedTables)
                    {
                        if (ftbl == null || ftbl.FormattedData == null) continue;
                        AdHocDataTable table = ftbl.FormattedData;
                        AdHocDataTable source = ftbl.FormatContext != null ? ftbl.FormatContext.SourceData : null;

                        // Descriptions may repeat; the first field with a given description wins.
                        Dictionary<string, Field> fieldByDescription = new Dictionary<string, Field>();
                        foreach (Field f in res.Report.Fields)
                        {
                            if (!fieldByDescription.ContainsKey(f.Description))
                            {
                                fieldByDescription.Add(f.Description, f);
                            }
                        }

                        for (int i = 0; i < table.Rows.Count; i++)
                        {
                            // i is passed by ref, so RenderRecord can move the loop past rows it
                            // consumed.
                            bs.Append(block.RenderRecord(fieldByDescription, source, table, ref i, filters, filtList, print, ref IsTop1, ref includeOutsideText));
                        }
                        // Only the first rendered table starts with includeOutsideText true.
                        includeOutsideText = false;
                    }
                }

                resultFromCustomRenderer = bs.ToString();

                if (string.IsNullOrEmpty(resultFromCustomRenderer)) resultFromCustomRenderer = "No Results";

                JavascriptToolkit.RenderReportScriptTags(script, ref resultFromCustomRenderer);

                if (!string.IsNullOrEmpty(style))
                {
                    // A style section without its own <style> tag is wrapped in one, and the style
                    // is put in front of the output.
                    if (!style.Trim().ToLower().StartsWith("<style"))
                    {
                        style = "<style type=\"text/css\">" + style + "</style>";
                    }
                    resultFromCustomRenderer = style + resultFromCustomRenderer;
                }

                return true;
            }
		}

        /// <summary>
        /// Re-runs a copy of the report to get the tables that subtotals are read from. Every field
        /// named in root.LastValues becomes a visible master field, sorted ascending when it had no
        /// order. A field matches by lowercased description or column name, or by DbColumn.Name
        /// exactly as stored. Any exception is logged and yields null, and rendering then goes on
        /// without subtotals.
        /// </summary>
        static internal TableFormatResultCollection CalculateRepeaterSubtotals(Report report, String appliedFilters, FormBlock root)
        {
            TableFormatResultCollection subtotals;
            try
            {
                Report r = new Report();
                // The XML round trip creates a separate Report object, so the field changes below
                // do not touch the report being rendered.
                r.ReadXml(report.WriteXml());
                if (!report.ParentReportSetEmpty)
                {
                    r.ParentReportSet = report.ParentReportSet;
                }
                foreach (Field f in r.Fields) {
                    if (root.LastValues.ContainsKey(f.Description.ToLower()) ||
                        root.LastValues.ContainsKey(f.ColumnName.ToLower()) ||
                       (f.DbColumn != null && root.LastValues.ContainsKey(f.DbColumn.Name)))
                    {
                        f.Master = true;
                        f.Visible = true;
                        f.OrderType = f.OrderType == OrderType.NONE ? OrderType.ASC : f.OrderType;
                    }
                }
                r.ParentReportSet.Filters.ReadXml(appliedFilters);
                subtotals = r.LoadAndFormatData(ReportOutputOptions.Graphics | ReportOutputOptions.VisualGroups | ReportOutputOptions.Html | ReportOutputOptions.JavaScript | ReportOutputOptions.Links | ReportOutputOptions.EmbeddedReports);
            }
            catch (Exception e) {
                Log.WriteError("Failed to calcualte repeater subtotals for form", e);
                subtotals = null;
            }
            return subtotals;
        }

        /// <summary>
        /// Replaces tokens such as [amount@subtotal] with that column's value in the table's last
        /// row, matching lowercased column names, first column wins. It returns at the second
        /// occurrence of a field already filled in this call, leaving it for the next subtotal
        /// table. With two [amount@subtotal] tokens and tables T0 and T1, T0 fills the first and
        /// returns true at the second, then T1 fills the second. The result tells whether anything
        /// was replaced.
        /// </summary>
        static internal bool RenderSubtotalsInternal(ref String formData, Teltera.AdHoc.AdHocDataTable table, String key)
        {
            bool hasSubtotals = false;
            Dictionary<string, int> lastValuesKeys = new Dictionary<string, int>();
            for (Int32 n = 0; n < table.Columns.Count; n++)
            {
                if (!lastValuesKeys.ContainsKey(table.Columns[n].Name.ToLower()))
                {
                    lastValuesKeys.Add(table.Columns[n].Name.ToLower(), n);
                }
            }

            Dictionary<string, int> renderedSubtotals = new Dictionary<string, int>();
            AdHocDataRow row = table.Rows[table.Rows.Count-1];

            Int32 i = FormRenderer.GetNextBracket(formData, 0, "[");
            while (i >= 0)
            {
                Int32 j = FormRenderer.GetNextBracket(formData, i, "]");
                if (j < 0) break;
                string fieldNameB = formData.Substring(i + 1, j - i - 1).ToLower();
                if (fieldNameB.Contains(key))
                {
                    // The field name is the text before the key, so "amount@subtotal" gives
                    // "amount".
                    string fieldName = fieldNameB.Substring(0, fieldNameB.IndexOf(key));

                    if (renderedSubtotals.ContainsKey(fieldName))
                    {
                        return hasSubtotals;
                    }
                    renderedSubtotals.Add(fieldName, 0);

                    // A token whose field has no column stays in place, and scanning continues
                    // after it.
                    if (lastValuesKeys.TryGetValue(fieldName.ToLower(), out Int32 fieldIndex)) {
                        hasSubtotals = true;
                        string fieldValue = (string)(row[fieldIndex] ?? "");
                        formData = formData.Substring(0, i) + fieldValue + formData.Substring(j + 1);
                        // j moves to the end of the inserted value so the next search does not
                        // look inside it.
                        j = i + fieldValue.Length;
                    }
                }
                i = FormRenderer.GetNextBracket(formData, j, "[");
            }
            return hasSubtotals;
        }

        static internal bool RenderSubtotals(ref String formData, Teltera.AdHoc.AdHocDataTable table) {
            return RenderSubtotalsInternal(ref formData, table, "@subtotal");
        }

        /// <summary>
        /// Replaces each editor page-break image, from &lt;img class="mce-pagebreak" to the next
        /// "&gt; , with an empty div carrying CSS page-break rules. The match is case-sensitive and
        /// needs class to follow img directly; it stops at the first image that has no closing
        /// "&gt;.
        /// </summary>
        static private string ReplacePageBreakImg(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            string res = s;
            while (true)
            {
                int beginIdx = res.IndexOf("<img class=\"mce-pagebreak\"");
                if (beginIdx < 0) break;
                int endIdx = res.IndexOf("\">", beginIdx);
                if (endIdx < 0) break;
                res = res.Substring(0, beginIdx) + "<div style=\"page-break-before: always; page-break-after: always;\"></div>" + res.Substring(endIdx + 2);
            }
            return res;
        }

        //Render report with form template, specified report
        internal static bool PerformCustomRendering(Report report, ReportQueryExecuteResult result, String appliedFilters, bool print, out string resultFromCustomRenderer)
        {
            // Renders one detail report's first formatted table through its template, with
            // optional grand-total subtotals and result paging. Returns false when the report,
            // result, tables or template is missing, or the result is not a detail report.
            // Otherwise it returns true, with "No Results" when nothing was appended.
            resultFromCustomRenderer = null;

            if (report == null || result == null || result.FormattedTables == null || !result.Report.IsDetail) return false;

            //Check for report template exist, otherwise return false
            string m = report.TemplateHtml;
            if (string.IsNullOrEmpty(m)) return false;

            m = ReplacePageBreakImg(m);

            //Render header
            StringBuilder bs = new StringBuilder();
            bool includeOutsideText = true;

            string filters = Toolkits.FiltersToolkit.StringifyFilters(report._parentReportSet).Replace(Environment.NewLine, "<br/>");

            List<Filter> filtList = new List<Filter>();
            // IsTop1 reads the report itself, not the set's detail report.
            bool IsTop1 = report.Top == 1;

            foreach (Filter f in report.ParentReportSet.Filters)
            {
                if (f != null)
                {
                    filtList.Add((Filter)f.Clone());
                }
            }

            if (!string.IsNullOrEmpty(filters))
            {
                filters = string.Format("<br />{0}<br />", filters);
            }

            string formHtml, script, style;

            SplitHtmlAndTags(m, out formHtml, out script, out style);

            if (!string.IsNullOrEmpty(script))
            {
                if (script.Contains("/*ReportJsonData*/"))
                {
                    /* Json with arrays usaging */
                    string bufferOutput = formHtml;
                    bufferOutput = bufferOutput.Replace("[Date]", DateTimeStamp.ToString("MMMM dd, yyyy"));
                    bufferOutput = bufferOutput.Replace("[Filters]", filters);

                    string args = FormRenderer.RenderJsArrays(report.ParentReportSet);
                    string scriptOutput = script;
                    scriptOutput = scriptOutput.Replace("/*ReportJsonData*/", args);

                    resultFromCustomRenderer = scriptOutput + bufferOutput;

                    return true;
                }
            }
            {
                /* Full rendering */
                FormBlock block = ParseForm(formHtml, null);
                // Subtotals are computed only with grand totals enabled, after ParseForm has
                // filled the field list that picks master fields.
                TableFormatResultCollection subtotals = report.AddGrandTotals ? CalculateRepeaterSubtotals(report, appliedFilters, block) : null;

                TableFormatResult ftbl = result.FormattedTables[0];
                if (ftbl != null && ftbl.FormattedData != null)
                {
                    AdHocDataTable table = ftbl.FormattedData;
                    AdHocDataTable source = ftbl.FormatContext != null ? ftbl.FormatContext.SourceData : null;

                    // For each field with a range descriptor, each row's cell is overwritten with
                    // its range text. The grand total row is skipped when present, and a cell is
                    // left alone when its range text is empty.
                    if (ftbl.FormatContext != null && ftbl.FormatContext.FieldFormatDescriptors != null)
                    {
                        //Date range mode
                        foreach (FieldFormatDescriptor f in ftbl.FormatContext.FieldFormatDescriptors)
                        {
                            if (f.RangeValueDescriptor != null)
                            {
                                // The index comes from the source data but is applied to the
                                // formatted table, so this relies on both tables sharing column
                                // order.
                                int columnIndex = ftbl.FormatContext.SourceData.Columns.IndexOf(f.SourceDataColumn.Name);
                                Int32 grandTotalsCount = ftbl.Report.AddGrandTotals ? table.Rows.Count - 1 : table.Rows.Count;
                                for (int i = 0; i < grandTotalsCount; i++)
                                {
                                    string dRangeValue = f.GetRangeValue(i);
                                    if (!string.IsNullOrEmpty(dRangeValue))
                                    {
                                        table.Rows[i][columnIndex] = dRangeValue;
                                    }
                                }
                            }
                        }
                    }

                    Dictionary<string, Field> fieldByDescription = new Dictionary<string, Field>();
                    foreach (Field f in result.Report.Fields)
                    {
                        if (!fieldByDescription.ContainsKey(f.Description))
                        {
                            fieldByDescription.Add(f.Description, f);
                        }
                    }

                    if (report.AddGrandTotals) {
                        // The grand total row is removed before rendering; subtotal tokens get
                        // their values from the separate subtotal query instead.
                        table.Rows.RemoveAt(table.Rows.Count - 1);
                    }

                    Int32 maxRow = table.Rows.Count;
                    Int32? lowerBound = null;
                    // The interval is 1-based: for Start 11 and End 20 on 50 rows, lowerBound is
                    // 10 and maxRow 20, so rows 10 to 19 are output. An End of 0, or one not below
                    // the row count, leaves maxRow at the row count.
                    if (!result.Report.ParentReportSetEmpty && result.Report.ParentReportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval) is Interval interval)
                    {
                        lowerBound = interval.Start - 1;
                        maxRow = interval.End > 0 && interval.End < maxRow ? interval.End : maxRow;
                    }

                    // j indexes the next subtotal table and carries over from one record to the
                    // next.
                    for (int i = 0, j = 0; i < maxRow; i++)
                    {
                        string line = block.RenderRecord(fieldByDescription, source, table, ref i, filters, filtList, print, ref IsTop1, ref includeOutsideText);
                        if (subtotals != null)
                        {
                            bool hasSubtotals = true;
                            // Subtotal tables are applied to the line in turn while each reports a
                            // replacement; the first one that finds no token ends the loop and is
                            // tried again on the next line.
                            while(hasSubtotals && j < subtotals.Count)
                            {
                                hasSubtotals = RenderSubtotals(ref line, subtotals[j].FormattedData);
                                if (hasSubtotals) j++;
                            }
                        }
                        // Rows before the interval start are still rendered, so j and the by-ref
                        // state advance as without paging, but their output is dropped.
                        if (!lowerBound.HasValue || i >= lowerBound.Value)
                        {
                            bs.Append(line);
                        }
                    }
                    includeOutsideText = false;
                }

                resultFromCustomRenderer = bs.ToString();

                if (string.IsNullOrEmpty(resultFromCustomRenderer)) resultFromCustomRenderer = "No Results";

                JavascriptToolkit.RenderReportScriptTags(script, ref resultFromCustomRenderer);

                if (!string.IsNullOrEmpty(style))
                {
                    if (!style.Trim().ToLower().StartsWith("<style"))
                    {
                        style = "<style type=\"text/css\">" + style + "</style>";
                    }
                    resultFromCustomRenderer = style + resultFromCustomRenderer;
                }

                return true;
            }
        }
	}
}
