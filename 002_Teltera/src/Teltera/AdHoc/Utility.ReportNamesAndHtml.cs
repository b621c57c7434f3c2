/*
 * Turns report names to and from the forms used in URLs and JavaScript, and wraps rendered report
 * HTML into complete pages. It also holds small helpers for colors, MIME types, root URLs and
 * request parameters. The main path for thumbnails is MakeDashboardThumbnail or
 * MakeReportThumbnail, then PrepareEncapsulatedReportHtml, which inlines images, fonts and iframe
 * URLs and can embed scripts through GetScriptsEmbeded. Several steps set a volatile option on the
 * ReportSet for one call only and remove it afterwards, so that the HTML generator or a later step
 * renders differently. Most helpers read AdHocSettings and the current HttpContext, so they need a
 * live request and configured settings.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;
using System.Web.UI;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Toolkits;
using System.Collections.Generic;
using System.Web.Configuration;
using System.Web.Security;
using Teltera.AdHoc.Database;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Linq;
using Teltera.AdHoc.Webservices;
using Teltera.AdHoc.Thumbnails;
using System.Drawing.Imaging;
using Teltera.AdHoc.Exceptions;

namespace Teltera.AdHoc
{
	public partial class Utility
	{
        /// <summary>
        /// Check for report with name exists
        /// </summary>
        /// <param name="reportName">Full report name. Check</param>
        /// <returns>Tuple where
        /// Item1 - flag if report exists
        /// Item2 - read-only flag of the report
        ///</returns>
        public static Tuple<bool, bool> ReportExistsIsReadOnly(string reportName)
        {
            // The viewable list is built from the filtered reports plus the unavailable ones, so a
            // report the user can see but that can't currently run is still found; the folders
            // output is not used.
            var reportList = AdHocSettings.AdHocConfig.FilteredListReportsDictionary();
            ReportingToolkit.AppendUnavailableReports(reportList);
            Pair<string, bool> viewableReport = null;
            string[] folders;
            var viewableReports = ReportingToolkit.GetViewableReports(reportList, out folders);

            // The match is an exact, case-sensitive string comparison against the full name in
            // each pair's First.
            viewableReport = viewableReports.FirstOrDefault(p => p.First == reportName);

            // When nothing matches, both items are false; Item2 can be true only for a found
            // report.
            return new Tuple<bool, bool>(viewableReport != null, viewableReport != null && viewableReport.Second);

        }

		/// <summary>
		/// Expects an upper-case extension without the dot: "PDF" gives application/pdf, but "pdf"
		/// or ".PDF" fall to application/octet-stream.
		/// </summary>
		public static string GetMIMEType(string extension)
		{
			switch (extension)
			{
				case "HTML":
				case "HTM":
					return "text/html";
				case "TXT":
					return "text/plain";
				case "DOC":
					return "application/msword";
				case "PPTX": return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
				case "XLS":
					return "application/vnd.ms-excel";
				case "PDF":
					return "application/pdf";
				case "GIF":
					return "image/gif";
				case "PNG":
					return "image/png";
				case "CSS":
					return "text/css";
				case "XML":
					return "text/xml";
				case "CSV":
					return "application/csv";
				case "SXW":
					return "application/vnd.sun.xml.writer";
				case "JSON":
					return "text/json";
				case "JS":
					return "text/javascript";
				default:
					return "application/octet-stream";
			}
		}

		/// <summary>
		/// Writes one &lt;tr&gt; per data row and one &lt;td&gt; per column in column order, with
		/// no header row built from the column names.
		/// </summary>
		public static LiteralControl ConvertToHtmlTable(DataTable table)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<table>");
			foreach (DataRow row in table.Rows)
			{
				sb.Append("<tr>");
				foreach (object cellValue in row.ItemArray)
				{
					sb.Append("<td>");
					// Each cell is HTML-encoded, so markup in data shows as text; a DBNull cell
					// renders as an empty cell because its ToString is empty.
					sb.Append(HttpUtility.HtmlEncode(cellValue.ToString()));
					sb.Append("</td>");
				}
				sb.Append("</tr>");
			}
			sb.Append("</table>");
			return new LiteralControl(sb.ToString());
		}

		/// <summary>
		/// Alpha is dropped and each channel becomes two upper-case hex digits, so Color.Red gives
		/// "#FF0000".
		/// </summary>
		public static string ConvertToHtmlColor(Color color)
		{
			return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
		}

		/// <summary>
		/// Parses "#RRGGBB" or "RRGGBB" into an opaque color, returning Color.Empty when the input
		/// doesn't yield exactly six hex digits.
		/// </summary>
		public static System.Drawing.Color HexStringToColor(string hexColor)
		{
			string hexDigits = ExtractHexDigits(hexColor);
			// Non-hex characters are already removed, so "#1A2B3C" arrives here as "1A2B3C" and
			// gives red 26, green 43, blue 60.
			if (hexDigits.Length != 6)
			{
				return Color.Empty;
			}
			string redHex = hexDigits.Substring(0, 2);
			string greenHex = hexDigits.Substring(2, 2);
			string blueHex = hexDigits.Substring(4, 2);

			try
			{
				int red = int.Parse(redHex, System.Globalization.NumberStyles.HexNumber);
				int green = int.Parse(greenHex, System.Globalization.NumberStyles.HexNumber);
				int blue = int.Parse(blueHex, System.Globalization.NumberStyles.HexNumber);

				return Color.FromArgb(red, green, blue);
			}
			catch
			{
				return Color.Empty;
			}
		}

		/// <summary>
		/// Keeps every character that is a hex digit, in order, testing one character at a time
		/// against the regex; "#ff-00-aa" becomes "ff00aa".
		/// </summary>
		public static string ExtractHexDigits(string input)
		{
			// remove any characters that are not hex digits (like #)
			Regex isHexDigit = Teltera.AdHoc.Toolkits.StringToolkit.GetRegex("[abcdefABCDEF\\d]+", RegexOptions.None, true);
			string hexDigits = "";
			foreach (char c in input)
			{
				if (isHexDigit.IsMatch(c.ToString()))
					hexDigits += c.ToString();
			}
			return hexDigits;
		}

		/// <summary>
		/// Accepts exactly "#" followed by six hex digits, or exactly six hex digits with no
		/// prefix; null or empty input is rejected.
		/// </summary>
		public static bool IsValidHexColor(string input)
		{
			if (string.IsNullOrEmpty(input))
				return false;

			// For "#12345" this check fails because the length is 6, and the next check fails too
			// because only five hex digits remain.
			if (input[0] == '#')
				if (input.Length == 7 && Teltera.AdHoc.Utility.ExtractHexDigits(input).Length == 6)
					return true;

			if (input.Length == 6 && Teltera.AdHoc.Utility.ExtractHexDigits(input).Length == 6)
				return true;

			return false; // Invalid Hex Color
		}
		
		public static string GetRootUrl()
		{
			string rootUrl;
			string serverProtocol = HttpContext.Current.Request.ServerVariables["SERVER_PROTOCOL"];
			// A secure connection wins over SERVER_PROTOCOL; otherwise a value such as "HTTP/1.1"
			// selects http, and anything else throws.
			if (HttpContext.Current.Request.IsSecureConnection)
			{
				rootUrl = "https://";
			}
			else if (serverProtocol.ToLower().StartsWith("http"))
			{
				rootUrl = "http://";
			}
			else
			{
				throw new Exception("Unknown protocol");
			}
			rootUrl = rootUrl + HttpContext.Current.Request.ServerVariables["SERVER_NAME"];
			// The port is appended for every value except this one, including the default 80 and
			// 443.
			if (HttpContext.Current.Request.ServerVariables["SERVER_PORT"] != "20000")
			{
				rootUrl += ":" + HttpContext.Current.Request.ServerVariables["SERVER_PORT"];
			}
			rootUrl += HttpContext.Current.Request.ApplicationPath;
			if (!rootUrl.EndsWith("/"))
				rootUrl += "/";
			return rootUrl;
		}

		/// <summary>
		/// Returns table-name pairs [primary, foreign] for each schema constraint whose tables are
		/// both visible to the current user, then adds pairs from the advanced constraints string
		/// that aren't already present.
		/// </summary>
		internal static string[][] GetAvailableContraints(string advancedConstraints)
		{
			var constraints = new List<string[]>();
			int numConstraints = -1;
			bool viewsOnly = AdHocSettings.ViewsOnly;
			bool allowAdhocVirtualDatasources = AdHocSettings.ShowAllVirtualDatasources;
			HashSet<string> visibleDataSources = AdHocSettings.VisibleDataSourcesDict;
			string schemaName = "";
			string tableName = "";
			var cfg = AdHocSettings.AdHocConfig as DatabaseAdHocConfig;
			if (cfg != null)
			{
				// The saved-reports table name is split into schema and table only for a database
				// configuration; otherwise both stay empty when passed to the visibility check.
				Teltera.AdHoc.Database.Driver.GetClearSchemaObjectName(cfg.SavedReportsTable, '\"', out schemaName, out tableName);
			}
			bool checkUserPermission = AdHocSettings.CheckUserPermission;
			string currentUserName = AdHocSettings.CurrentUserName;
			bool currentUserIsAdmin = AdHocSettings.CurrentUserIsAdmin;
			string[] currentUserRoles = AdHocSettings.CurrentUserRoles;
			var existedPairs = new HashSet<string>();
			Teltera.AdHoc.Database.DatabaseSchema schema = AdHocContext.Driver.DatabaseSchema;
			// The constraint collection is read under the schema's read lock, which the using
			// block releases even if a visibility check throws.
			using(schema.ReadLockConstraints)
			{
				foreach (var constraint in schema.Constraints)
				{
					bool primaryVisible = ResponseServer.IsTableVisible(constraint.PrimaryColumn.Table, visibleDataSources, null, schemaName, tableName, viewsOnly,
						allowAdhocVirtualDatasources, checkUserPermission, currentUserName, currentUserIsAdmin, currentUserRoles);
					bool foreignVisible = ResponseServer.IsTableVisible(constraint.ForeignColumn.Table, visibleDataSources, null, schemaName, tableName, viewsOnly,
						allowAdhocVirtualDatasources, checkUserPermission, currentUserName, currentUserIsAdmin, currentUserRoles);
					if (primaryVisible && foreignVisible)
					{
						// Pairs are keyed as "primary$#$foreign", so several constraints between
						// the same two tables produce a single entry, and the reverse direction
						// counts as a different pair.
						string pair = constraint.PrimaryColumn.Table.FullName + "$#$" + constraint.ForeignColumn.Table.FullName;
						if (existedPairs.Add(pair))
						{
							numConstraints++;
							constraints.Add(new string[] { constraint.PrimaryColumn.Table.FullName, constraint.ForeignColumn.Table.FullName });
						}
					}
				}
			}

			if (!string.IsNullOrEmpty(advancedConstraints))
			{
				// The string is read as alternating entries split on "#$#"; only even positions
				// are used as "A$#$B" pair keys, the odd ones are skipped, and an odd entry count
				// ignores the whole string.
				string[] entries = advancedConstraints.Split(new string[] { "#$#" }, StringSplitOptions.RemoveEmptyEntries);
				if (entries.Length > 0 && entries.Length % 2 == 0)
				{
					for (int i = 0; i < entries.Length;)
					{
						// For "A$#$B#$#x#$#C$#$D#$#y" the loop visits "A$#$B" and "C$#$D", adding
						// [A,B] and [C,D] unless the schema pass already added that key.
						if (existedPairs.Contains(entries[i]))
						{
							i += 2;
							continue;
						}
						string[] tableList = entries[i].Split(new string[] { "$#$" }, StringSplitOptions.RemoveEmptyEntries);
						constraints.Add(tableList);
						existedPairs.Add(entries[i]);
						i += 2;
					}
				}
			}
			return constraints.ToArray();
		}

		/// <summary>
		/// Reverses ReportNameToWebNameWithoutID: "\\" becomes "\", "%27" becomes an apostrophe and
		/// "+" becomes a space; null or empty input is returned unchanged.
		/// </summary>
		public static string ReportWebNameToNormal(string webName)
		{
			if (!String.IsNullOrEmpty(webName))
			{
				string normalName;
				if (!AdHocSettings.UseReportID)
				{
					normalName = webName;
				}
				else
				{
					// With report IDs on, the incoming value is first treated as an ID; if the
					// configuration returns null it is treated as a name.
					normalName = AdHocSettings.AdHocConfig.GetReportNameById(webName) ?? webName;
				}
				// The name is unified before unescaping, and the three replacements run in this
				// order.
				return StringToolkit.UnifyReportName(normalName).Replace(@"\\", @"\").Replace("%27", "\'").Replace("+", " ");
			}
			return webName;
		}
		
		/// <summary>
		/// Escapes a report name for a URL by doubling backslashes, turning apostrophes into "%27"
		/// and spaces into "+"; null or empty gives "".
		/// </summary>
		internal static string ReportNameToWebNameWithoutID(string name)
		{
			if (String.IsNullOrEmpty(name))
			{
				return "";
			}
			return StringToolkit.UnifyReportName(name).Replace(@"\", @"\\").Replace("\'", "%27").Replace(" ", "+");
		}
		
		/// <summary>
		/// With report IDs on, the result is whatever ID the configuration returns for the name,
		/// with none of the escaping.
		/// </summary>
		public static string ReportNameToWebName(AdHocConfig config, bool useReportID, string name)
		{
			if (!useReportID)
			{
				return ReportNameToWebNameWithoutID(name);
			}
			return config.GetReportIDByName(name);
		}

		/// <summary>
		/// Same conversion using the current global configuration and UseReportID setting.
		/// </summary>
		public static string ReportNameToWebName(string name)
		{
			return ReportNameToWebName(AdHocSettings.AdHocConfig, AdHocSettings.UseReportID, name);
		}
		
		/// <summary>
		/// Prefixes the category and the configured category character when a category is set, then
		/// converts the full name to its web form.
		/// </summary>
		public static string GetWebReportName(ReportSet reportSet)
		{
			string reportName = reportSet.ReportName;
			if (!string.IsNullOrEmpty(reportSet.ReportCategory))
			{
				reportName = reportSet.ReportCategory + AdHocSettings.CategoryCharacter.ToString() + reportName;
			}
			return ReportNameToWebName(reportName);
		}

		/// <summary>
		/// After web encoding, "%27" is turned into "\'" so the name can sit inside a single-quoted
		/// JavaScript string.
		/// </summary>
		public static string ReportNameToInternalJavascriptName(string name)
		{
			if (!String.IsNullOrEmpty(name))
			{
				return ReportNameToWebName(name).Replace("%27", "\\\'");
			}
			return name;
		}

		public static string ReportNameToInternalJavascriptNameWithoutID(string name)
		{
			if (!String.IsNullOrEmpty(name))
			{
				return ReportNameToWebNameWithoutID(name).Replace("%27", "\\\'");
			}
			return name;
		}

		/// <summary>
		/// Escapes a string for a JavaScript literal; doubleOuterQuotes true means the literal uses
		/// double quotes, so only '"' is escaped, and false escapes only the apostrophe.
		/// </summary>
		public static string EncodeJsString(string s, bool doubleOuterQuotes)
		{
			if (String.IsNullOrEmpty(s))
			{
				return s;
			}
			StringBuilder builder = new StringBuilder();
			foreach (char c in s)
			{
				switch (c)
				{
					// Backslashes are escaped in their own case below, so the added backslash here
					// is never doubled again.
					case '\"':
						if (doubleOuterQuotes)
						{
							builder.Append("\\\"");
						}
						else
						{
							builder.Append("\"");
						}
						break;
					case '\'':
						if (doubleOuterQuotes)
						{
							builder.Append("\'");
						}
						else
						{
							builder.Append("\\\'");
						}
						break;
					case '\\':
						builder.Append(@"\\");
						break;
					case '\b':
						builder.Append(@"\b");
						break;
					case '\f':
						builder.Append(@"\f");
						break;
					case '\n':
						builder.Append(@"\n");
						break;
					case '\r':
						builder.Append(@"\r");
						break;
					case '\t':
						builder.Append(@"\t");
						break;
					default:
						int charCode = (int)c;
						if (charCode < 32 || charCode > 127)
						{
							builder.AppendFormat(@"\u{0:X04}", charCode);
						}
						else
						{
							builder.Append(c);
						}
						break;
				}
			}
			return builder.ToString().Replace("<", "&lt;").Replace(">", "&gt;");
		}

		/// <summary>
		/// Prefers the "rnalt" value and falls back to "rn"; HttpRequest's indexer looks in the
		/// query string, form, cookies and server variables.
		/// </summary>
		internal static string GetMasterReportFromRequest(HttpRequest request)
		{
			var masterReportName = GetFriendlyAltRnValue(request);
			if (string.IsNullOrEmpty(masterReportName))
			{
				masterReportName = GetFriendlyRnValue(request);
			}
			return masterReportName;
		}

		/// <summary>
		/// Builds the "master=" URL fragment for subreports, or an empty value when no master name
		/// can be found.
		/// </summary>
		public static string MasterReport
		{
			get
			{
				// The request is consulted only when filters are inherited in subreports;
				// otherwise the current report set's full name is used.
				string masterReportName = AdHocSettings.InheritFiltersInSubreports ? GetMasterReportFromRequest(HttpContext.Current.Request) : null;
				if (string.IsNullOrEmpty(masterReportName) && !AdHocContext.CurrentReportSet.TryGetFullName(out masterReportName))
				{
					masterReportName = String.Empty;
				}
				if (!string.IsNullOrEmpty(masterReportName))
				{
					// The separator and parameter name are added before the web-name conversion,
					// so the whole fragment, not just the name, goes through ReportNameToWebName.
					masterReportName = string.Format(AdHocSettings.UrlParametersSeparator + "master={0}", masterReportName);
				}
				// With UseReportID on, the whole fragment is looked up as a name through
				// GetReportIDByName.
				return ReportNameToWebName(masterReportName);
			}
		}

		/// <summary>
		/// Unlike MasterReport, the name is placed in the "master2=" fragment without any web-name
		/// conversion.
		/// </summary>
		internal static string GetSubMasterReport(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return String.Empty;
			}
			return string.Format(AdHocSettings.UrlParametersSeparator + "master2={0}", name);
		}

		/// <summary>
		/// Appends "/" unless the path already ends in "/" or "\", so "/adhoc" gives
		/// "/adhoc/ReportViewer.aspx"; the ReportViewer and ResponseServer values set here are
		/// later read by PrepareEncapsulatedReportHtml and GetScriptsEmbeded.
		/// </summary>
		internal static void SetAllPath(string path)
		{
			if (!path.EndsWith("/") && !path.EndsWith("\\"))
			{
				path += "/";
			}
			AdHocSettings.SettingsPageUrl = string.Format("{0}{1}", path, "Settings.aspx");
			AdHocSettings.ReportDesignerUrl = string.Format("{0}{1}", path, "ReportDesigner.aspx");
			AdHocSettings.DashboardDesignerUrl = string.Format("{0}{1}", path, "DashboardDesigner.aspx");
			AdHocSettings.ReportViewer = string.Format("{0}{1}", path, "ReportViewer.aspx");
			AdHocSettings.ResponseServer = string.Format("{0}{1}", path, "rs.aspx");
		}


		internal static string GetFriendlyRnValue(HttpRequest request)
		{
			return request["rn"];
		}

		internal static string GetFriendlyAltRnValue(HttpRequest request)
		{
			return request["rnalt"];
		}

		internal static string GetFriendlyRnValueFromRef(HttpRequest request)
		{
			return request["refrn"];
		}

		/// <summary>
		/// The request argument isn't read; the referrer always comes from the current HttpContext.
		/// </summary>
		internal static string GetFriendlyReferrerRnValue(HttpRequest request)
		{
			if (HttpContext.Current.Request.UrlReferrer == null)
			{
				return "";
			}
			// The split is on the first "rn=" anywhere in the referrer's absolute URI, and the
			// text after it is kept up to the next "&".
			string[] parts = HttpContext.Current.Request.UrlReferrer.AbsoluteUri.Split(new string[] { "rn=" }, StringSplitOptions.None);
			if (parts.Length < 2)
			{
				return "";
			}
			// For a referrer ending in "?rn=Sales%5cQ1&x=1" this returns "Sales%5cQ1", still
			// URL-encoded.
			return parts[1].Split(new char[] { '&' })[0];
		}

		/// <summary>
		/// Hides a value in output: any non-empty string becomes "***", and null or empty becomes
		/// "NULL".
		/// </summary>
		internal static string ConcealString(string cs)
		{
			if (!String.IsNullOrEmpty(cs))
			{
				return "***";
			}
			return "NULL";
		}

		/// <summary>
		/// Falls back to the given value when the alias lookup for the label yields null.
		/// </summary>
		internal static string GetLabelAlias(string label, string value)
		{
			return AdHocSettings.LabelAliases[label] ?? value;
		}

		/// <summary>
		/// For example "&lt;b&gt;Total&lt;/b&gt;&amp;nbsp;5" becomes "Total 5"; null input gives
		/// null.
		/// </summary>
		internal static string HtmlToFlatString(string source)
		{
			if (source == null)
			{
				return null;
			}
			// The non-greedy pattern strips each tag separately. Only &nbsp; is decoded; other
			// entities are left as they are.
			return Regex.Replace(source, "<.*?>", string.Empty).Replace("&nbsp;", " ");
		}
        
		/// <summary>
		/// Renders the report set as HTML without the logo and with common HTML tags omitted, then
		/// wraps it as a standalone page.
		/// </summary>
		public static string PrepareEncapsulatedReportHtml(ReportSet reportSet, bool forHtml2Pdf, bool embedScripts)
		{
			var htmlGenerator = new HtmlOutputGenerator("html");
			htmlGenerator.RenderingOptions.ForHtml2PdfPrint = forHtml2Pdf;
			htmlGenerator.RenderingOptions.ShowLogo = false;
			// The option is set only for this one GenerateHtml call and removed right after, so
			// later renders of the same report set are unaffected.
			reportSet.SetVolatileOption(StandardVolatileOption.OmitCommonHtmlTags, true);// to really omit additional syling
			var reportHtml = htmlGenerator.GenerateHtml(reportSet, false, false, 0, 0);
			reportSet.RemoveVolatileOption(StandardVolatileOption.OmitCommonHtmlTags);
			return PrepareEncapsulatedReportHtml(reportHtml, embedScripts, reportSet.IsDashBoard);
		}

		/// <summary>
		/// Returns the original error unless the report is a visualization and the
		/// invalid-visualization export link is turned on.
		/// </summary>
		internal static string GetChartRenderingError(Report report, string originalError)
		{
			if (!report.IsVisualization || !AdHocSettings.ShowInvalidVizExportLink)
			{
				return originalError;
			}
			// On a dashboard the visualization's own report set name is used; otherwise it is the
			// parent report's full name.
			string vizReportName = (report.ParentReportSet.IsDashBoard ? report.VisualizationReportSet : report.ParentReportSet.ReportFullName);
			string vizReportLink = AdHocSettings.ReportViewerWithDelimiterFull + "rn=" + HttpUtility.UrlEncode(vizReportName);
			return string.IsNullOrEmpty(vizReportName) ?
				ManagedResources.Instance["VisualizationCannotBeRenderedToImage"] :
				string.Format(ManagedResources.Instance["ToViewTheInteractiveVisualizationPleaseClickThisLink"], vizReportLink);
		}
		
		/// <summary>
		/// Builds a complete HTML page around the report HTML: images and fonts are inlined,
		/// relative iframe sources are made absolute, and scripts and styles can be embedded in the
		/// head.
		/// </summary>
		public static string PrepareEncapsulatedReportHtml(string html, bool embedScripts, bool dashboard)
		{
			Log.WriteToLog(LogArea.Common, LogCommand.AddMethodCallNote, "Utility", "PrepareEncapsulatedReportHtml", LogCommand.AddStringValue, "htmlLength", html.Length.ToString(), LogCommand.AddStringValue, "embedScripts", embedScripts.ToString(), LogCommand.AddStringValue, "dashboard", dashboard.ToString());
			string path = HttpContext.Current.Request.Url.AbsoluteUri;
			int index = path.LastIndexOf("/");
			path = path.Substring(0, index) + "/";
			index = AdHocSettings.ReportViewer.LastIndexOf("/");
			if (index >= 0)
			{
				string sub = AdHocSettings.ReportViewer.Substring(0, index);
				if (sub.StartsWith("/"))
				{
					sub = sub.Substring(1);
				}
				path = path + sub + "/";
			}
			// Passing false skips the old-IE check, so images are always inlined here.
			string withInlineImages = FixImgTagUrlsForLocalhost(html, false);
			string fixedHtml = FixFontUrlsForLocalhost(withInlineImages);
			// The search restarts from the current iframe's index each time because rewriting a
			// link changes the string's length.
			int iframeIndex = fixedHtml.ToLower().IndexOf("<iframe");
			while (iframeIndex >= 0)
			{
				int tagEndIndex = fixedHtml.IndexOf(">", iframeIndex);
				int srcIndex = fixedHtml.ToLower().IndexOf("src", iframeIndex);
				int quoteIndex = fixedHtml.IndexOf("\"", srcIndex);
				// An iframe whose src or opening quote lies past the end of its tag is left alone,
				// so a "src" belonging to a later tag isn't rewritten.
				if (tagEndIndex < srcIndex || tagEndIndex < quoteIndex)
				{
					iframeIndex = fixedHtml.ToLower().IndexOf("<iframe", iframeIndex + 1);
					continue;
				}
				int linkIndex = quoteIndex + 1;
				int linkLastIndex = fixedHtml.IndexOf("\"", linkIndex) - 1;
				string link = fixedHtml.Substring(linkIndex, linkLastIndex - linkIndex + 1);
				if (!link.ToLower().StartsWith("http://") && !link.ToLower().StartsWith("https://"))
				{
					link = path + link;
					fixedHtml = fixedHtml.Substring(0, linkIndex) + link + fixedHtml.Substring(linkLastIndex + 1);
				}
				iframeIndex = fixedHtml.ToLower().IndexOf("<iframe", iframeIndex + 1);
			}
			string scriptsEmbeded = "";
			// Reports and dashboards get different lists of scripts and styles; the order of each
			// list is the order they appear in the page.
			if (embedScripts)
			{
				List<string> scriptsList = new List<string>();
				string resourcesProvider = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
				if (!dashboard)
				{
					scriptsList.Add(resourcesProvider + "js=AdHocQuery");
					scriptsList.Add(resourcesProvider + "js=jQuery.jq");
					scriptsList.Add(resourcesProvider + "js=jQuery.jqui");
					scriptsList.Add(resourcesProvider + "js=ModernScripts.jquery-3.5.1.min");
					scriptsList.Add(resourcesProvider + "js=ModernScripts.jquery-ui-1.9.2.min");
					scriptsList.Add(resourcesProvider + "js=ModernScripts.jquery.purl");
					scriptsList.Add(resourcesProvider + "js=ModernScripts.url-settings");
					scriptsList.Add(resourcesProvider + "js=Utility");
					scriptsList.Add(resourcesProvider + "js=AdHocServer");
					scriptsList.Add(resourcesProvider + "js=NumberFormatter");
					scriptsList.Add(resourcesProvider + "js=vendor.highcharts.highcharts");
					scriptsList.Add(resourcesProvider + "js=vendor.highcharts.highcharts-more");
					scriptsList.Add(resourcesProvider + "js=vendor.highcharts.modules.funnel");
					scriptsList.Add(resourcesProvider + "js=ReportViewer");
					scriptsList.Add(resourcesProvider + "js=AdHocToolbarNavigation");
					scriptsList.Add(resourcesProvider + "js=moment");
					scriptsList.Add(resourcesProvider + "js=HtmlOutputReportResults");
					scriptsList.Add(resourcesProvider + "js=EditorBaseControl");
					scriptsList.Add(resourcesProvider + "js=MultilineEditorBaseControl");
					scriptsList.Add(resourcesProvider + "js=GaugeControl");
					scriptsList.Add(resourcesProvider + "extres=js.ReportViewerFilters.js");
					scriptsList.Add(resourcesProvider + "extres=js.FieldProperties.js");
					scriptsList.Add(resourcesProvider + "js=ReportingServices");
					scriptsList.Add(resourcesProvider + "js=ReportScripting");
					scriptsList.Add(resourcesProvider + "js=CustomScripts");
					scriptsList.Add(resourcesProvider + "js_nocache=ModernScripts.TelteraLocalization");
				}
				else
				{
					scriptsList.Add(resourcesProvider + "js=jQuery.jq");
					scriptsList.Add(resourcesProvider + "js=NumberFormatter");
					scriptsList.Add(resourcesProvider + "js=vendor.highcharts.highcharts");
					scriptsList.Add(resourcesProvider + "js=vendor.highcharts.highcharts-more");
					scriptsList.Add(resourcesProvider + "js=vendor.highcharts.modules.funnel");
					scriptsList.Add(resourcesProvider + "css=ModernStyles.jquery-ui-1.8.21.custom2");
					scriptsList.Add(resourcesProvider + "css=ModernStyles.custom_dashboard");
					scriptsList.Add(resourcesProvider + "css=DashboardViewer");
					scriptsList.Add(resourcesProvider + "css=ModernStyles.jqui_modified2");
					scriptsList.Add(resourcesProvider + "extres=css.base.css");
					scriptsList.Add(resourcesProvider + "extres=css.report-list-modal.css");
					scriptsList.Add(resourcesProvider + "js=jQuery.DashboardViewer");
					scriptsList.Add(resourcesProvider + "js=jQuery.NewDashboardControls");
					scriptsList.Add(resourcesProvider + "js=ModernScripts.jquery-3.5.1.min");
					scriptsList.Add(resourcesProvider + "js=ModernScripts.jquery-ui-1.10.0.min");
					scriptsList.Add(resourcesProvider + "js=ModernScripts.jquery.blockUI");
					scriptsList.Add(resourcesProvider + "js=Utility");
					scriptsList.Add(resourcesProvider + "js=ReportingServices");
					scriptsList.Add(resourcesProvider + "js=ReportScripting");
					scriptsList.Add(resourcesProvider + "js=CustomScripts");
				}
				// Each entry is loaded and inlined as a script or style block rather than linked,
				// so the page needs no further requests for them.
				scriptsEmbeded = GetScriptsEmbeded(scriptsList);
			}

			Log.WriteToLog(LogArea.Common, LogCommand.AddMethodCallNote, "Utility", "PrepareEncapsulatedReportHtml");
			// The embedded scripts and the extra CSS go into the head, the fixed report HTML into
			// the body, and the page is then passed to HtmlToolkit to add its network-activity
			// flag.
			return HtmlToolkit.AppendBlockNetworkActivityFlag(string.Format(
			"<html>\r\n\t\t\t\t<head>\r\n\t\t\t\t\t<meta http-equiv='Content-Type' content='text/html; charset=unicode' />\r\n\t\t\t\t\t<meta http-equiv='X-UA-Compatible' content='IE=9' />\r\n\t\t\t\t\t{0}\r\n\t\t\t\t\t<style type='text/css'>\r\n\t\t\t\t\t\thtml, body, div {{{{margin: 0;padding: 0;}}}}\r\n\t\t\t\t\t</style>\r\n\t\t\t\t</head>\r\n\t\t\t\t<body style='overflow:hidden; margin: 0;'>{1}</body>\r\n\t\t\t</html>", scriptsEmbeded + dashboardsCustomRenderingCss, fixedHtml));
		}

		/// <summary>
		/// Lays out each positioned report of a dashboard as an absolutely placed tile and renders
		/// the whole layout as one thumbnail.
		/// </summary>
		internal static void MakeDashboardThumbnail(ReportInfo reportInfo, ReportSet reportSet)
		{
			if (!AdHocSettings.GenerateThumbnails) return;

			StringBuilder sb = new StringBuilder();
			int counter = 0;
			foreach (string reportFullName in reportSet.Reports)
			{
				Report report = reportSet.Reports[reportFullName];
				if (report != null && report.Position != null)
				{
					counter++;
					// Grid units become pixels at 84 per unit: position X=2, Y=1, Width=4,
					// Height=3 gives left 168, top 84, width 336, height 252.
					int x = Math.Abs(report.Position.X * 84);
					int y = Math.Abs(report.Position.Y * 84);
					int width = Math.Abs(report.Position.Width * 84);
					int height = Math.Abs(report.Position.Height * 84);
					string reportHtml = WebServiceRequestProcessor.GetReportPartPreview(true, reportSet, reportFullName, 1, false, 0, true, width, true, height, false);
					var htmlLower = reportHtml.ToLower();
					int bodyDivIndex = htmlLower.IndexOf("<body>");
					if (bodyDivIndex >= 0)
					{
						int endBodyDivIndex = htmlLower.IndexOf("</body>");
						if (endBodyDivIndex >= 0)
						{
							// Only the text between "<body>" and "</body>" is kept, found
							// case-insensitively; the 6 is the length of "<body>". If either tag
							// is missing the full preview HTML is used.
							reportHtml = reportHtml.Substring(bodyDivIndex + 6, endBodyDivIndex - (bodyDivIndex + 6)).Trim();
						}
					}

					string tileHtmlTemplate = "<div class=\"ng-scope ui-draggable ui-resizable iz-dash-tile fx-fade-down fx-speed-500 fx-trigger fx-easing-quint\" style=\"position:absolute; left:" + x.ToString() + "px; top:" + y.ToString() + "px; width:" + width.ToString() + "px; height:" + height.ToString() + "px; overflow:hidden;\">";
					tileHtmlTemplate += "<div class=\"animate-flip\">";
					tileHtmlTemplate += "<div class=\"flippy-front animated fast flipInY\">";
					tileHtmlTemplate += "<div class=\"frame\">";
					tileHtmlTemplate += "<div class=\"report\" name=\"preview_control_container\">";
					tileHtmlTemplate += "{0}";
					tileHtmlTemplate += "</div></div></div></div></div>";

					// The counter suffix makes each tile's "_ReportsDiv" identifiers distinct when
					// several previews share one page.
					sb.AppendLine(string.Format(tileHtmlTemplate, reportHtml.Replace("_ReportsDiv", "_ReportsDiv" + counter.ToString())));
				}
			}
			// With this option set, MakeReportThumbnail passes dashboard=false to
			// PrepareEncapsulatedReportHtml, so the tiles are wrapped with the report script list;
			// the option is removed once the thumbnail is made.
			reportSet.SetVolatileOption(StandardVolatileOption.NewDashboardCustomRendering, true);
			MakeReportThumbnail(sb.ToString(), reportInfo, reportSet, AdHocSettings.ThumbnailWidth, AdHocSettings.ThumbnailHeight, true);
			reportSet.RemoveVolatileOption(StandardVolatileOption.NewDashboardCustomRendering);
		}

		/// <summary>
		/// Does nothing when thumbnails are off, the report set is null, or the report is being
		/// rendered as an embedded subreport.
		/// </summary>
		public static void MakeReportThumbnail(string html, ReportInfo reportInfo, ReportSet reportSet, int thumbnailWidth, int thumbnailHeight, bool reportChanged)
		{
			if (!AdHocSettings.GenerateThumbnails ||
				reportSet == null ||
				GetBool(reportSet.GetVolatileOption(StandardVolatileOption.AsEmbeddedSubreport))) return;

			Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "Utility", "MakeHtmlSnapshot");
            // The tenant is the current user's tenant if it is one of the current report set's
            // owner tenants, otherwise "_global_".
            reportInfo.SetTenantID(Array.Find(AdHocContext.CurrentReportSet.OwnerTenantID,
                    s => s == AdHocSettings.CurrentUserTenantId) ?? "_global_");

			// An existing thumbnail is kept only when the caller says the report hasn't changed.
			if (!reportChanged && ThumbnailManager.ThumbnailExists(reportInfo))
			{
				Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "Utility", "MakeHtmlSnapshot", LogCommand.AddSimpleMessage, "Report not changed");
				return;
			}
			// HTML that contains the invalid-report message produces no thumbnail.
			if (html.Contains("The report you've designed is invalid. Please verify that everything is correct. Click for details."))
			{
				Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "Utility", "MakeHtmlSnapshot", LogCommand.AddSimpleMessage, "Report is invalid");
				return;
			}

			string lrcKey = "";
			// The storage key is built only when that storage is active, from the saved reports
			// table for a database configuration or the reports path for a file system one; any
			// other configuration gets an empty key.
			if (LrcStorage.Active)
			{
				if (AdHocSettings.AdHocConfig is DatabaseAdHocConfig)
				{
					lrcKey = LrcStorage.GetLrcKey(AdHocSettings.SavedReportsTable, AdHocConfig.ListTenants(true), ((DatabaseAdHocConfig)AdHocSettings.AdHocConfig).CurrentDriver);
				}
				else if (AdHocSettings.AdHocConfig is FileSystemAdHocConfig)
				{
					lrcKey = LrcStorage.GetLrcKey(AdHocConfig.ListTenants(true), AdHocSettings.ReportsPath);
				}
				else
				{
					lrcKey = "";  // We don't know if this is file system or database or something else, so don't handle it
				}
			}
			bool isNewDashboardCustomRendering = GetBool(reportSet.GetVolatileOption(StandardVolatileOption.NewDashboardCustomRendering));
			// Scripts are always embedded; the dashboard script list is used only for dashboards
			// not rendered through the custom tile layout.
			ThumbnailMaker.CreateThumbnail(PrepareEncapsulatedReportHtml(html, true, reportSet.IsDashBoard && !isNewDashboardCustomRendering), thumbnailWidth, thumbnailHeight, reportInfo, lrcKey);
			Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "Utility", "MakeHtmlSnapshot");
		}

		/// <summary>
		/// Finds the marker case-insensitively and returns the text after it up to the next
		/// "&amp;": "rs.aspx?js=Utility&amp;x=1" with "js=" gives "Utility". Fails when the marker
		/// is missing or nothing follows it.
		/// </summary>
		private static bool TryExtractResName(string url, string resMarker, out string resName)
		{
			int markerIndex = url.ToLowerInvariant().IndexOf(resMarker.ToLowerInvariant());
			if (markerIndex < 0)
			{
				resName = null;
				return false;
			}
			resName = url.Substring(markerIndex + resMarker.Length);
			int ampIndex = resName.IndexOf('&');
			if (ampIndex >= 0)
			{
				resName = resName.Substring(0, ampIndex);
			}
			return !String.IsNullOrEmpty(resName);
		}

		/// <summary>
		/// Loads each entry's content and concatenates script or style blocks in list order; an
		/// entry that isn't recognized, or whose loading throws, adds nothing.
		/// </summary>
		public static string GetScriptsEmbeded(List<string> scriptsList)
		{
			StringBuilder scriptsHtml = new StringBuilder();
			for (int i = 0; i < scriptsList.Count; i++)
			{
				string scriptText = "";
				try
				{
					string scriptItemLower = scriptsList[i].ToLowerInvariant();
					// Entries pointing at the response server or resource provider are resolved by
					// their first matching marker, checked in the order js=, css=, extres=.
					if (scriptItemLower.Contains(AdHocSettings.ResponseServer.ToLowerInvariant()) ||
						scriptItemLower.Contains(AdHocSettings.ResourcesProvider.ToLowerInvariant()))
					{
						string resName;
						if (TryExtractResName(scriptsList[i], "js=", out resName))
						{
							scriptText = StaticResourceToolkit.GetAllJs(resName);
							if (scriptText != null && resName.ToLowerInvariant().Contains("izendalocalization"))
							{
								scriptText = StaticResourceToolkit.AttachLocalizationResources(scriptText);
							}
							scriptText = "<" + "script type=\"text/javascript\">" + scriptText + "</script" + ">";
						}
						else if (TryExtractResName(scriptsList[i], "css=", out resName))
						{
							scriptText = StaticResourceToolkit.GetCss(resName);
							scriptText = "<style type=\"text/css\">" + scriptText + "</style>";
						}
						else if (TryExtractResName(scriptsList[i], "extres=", out resName))
						{
							string contentType;
							byte[] data = StaticResourceToolkit.GetGenericResource(resName, out contentType);
							if (contentType == "text/css")
							{
								scriptText = "<style type=\"text/css\">" + System.Text.Encoding.UTF8.GetString(data) + "</style>";
							}
							else if (contentType == "application/x-javascript")
							{
								scriptText = "<script type=\"text/javascript\">" + System.Text.Encoding.UTF8.GetString(data) + "</script>";
							}
						}

					}
					else if (scriptItemLower.StartsWith("resources/js/") && HttpContext.Current != null)
					{
						// Plain relative paths under resources/js or resources/css are read from
						// disk through Server.MapPath, which needs a current HttpContext.
						string fileName = HttpContext.Current.Server.MapPath(scriptsList[i]);
						scriptText = "<" + "script type=\"text/javascript\">" + File.ReadAllText(fileName) + "</script" + ">";
					}
					else if (scriptItemLower.StartsWith("resources/css/") && HttpContext.Current != null)
					{
						string fileName = HttpContext.Current.Server.MapPath(scriptsList[i]);
						scriptText = "<style type=\"text/css\">" + File.ReadAllText(fileName) + "</style>";
					}
				}
				catch
				{
					// A failure on one entry blanks only that entry, so the remaining scripts are
					// still embedded.
					scriptText = "";
				}
				scriptsHtml.Append(scriptText);
			}
			return scriptsHtml.ToString();
		}

		/// <summary>
		/// Replaces each CSS url(...) that carries a "font=" parameter with a base64 data URI of
		/// the font, so the page doesn't fetch fonts separately.
		/// </summary>
		public static string FixFontUrlsForLocalhost(string html)
		{
			// Group 1 captures the value after "font=" up to the optional closing quote and ")".
			Regex reFontUrl = Teltera.AdHoc.Toolkits.StringToolkit.GetRegex(@"url\([""']?.+?font=(.+?)[""']?\)", RegexOptions.IgnoreCase | RegexOptions.Multiline, false);

			return reFontUrl.Replace(html, delegate(Match match)
			{
				byte[] data = null;
				string ext = "";
				string url = match.Groups[1].Value;
				try
				{
					byte[] fontData = StaticResourceToolkit.GetInternalResource(url);
					if (fontData != null && fontData.Length != 0)
					{
						data = fontData;
					}
					ext = Path.GetExtension(url);
				}
				catch
				{
					data = null;
				}
				if (data != null)
				{
					string contentType = "";
					// The content type comes from the extension without its dot; eot, ttf, woff
					// and woff2 are mapped, and any other extension leaves an empty type, giving
					// "data:;base64,...".
					if (!string.IsNullOrEmpty(ext) && ext.Length > 1)
					{
						ext = ext.Substring(1);
						switch (ext)
						{
							case "eot":
								contentType = "application/x-font-opentype";
								break;
							case "ttf":
								contentType = "application/x-font-truetype";
								break;
							case "woff":
								contentType = "application/font-woff";
								break;
							case "woff2":
								contentType = "application/font-woff2";
								break;
						}
					}
					// When the resource can't be loaded the replacement is url('<captured
					// value>'), not the original URL.
					url = "data:" + contentType + ";base64," + Convert.ToBase64String(data);
				}
				return string.Format("url('{0}')", url);
			});
		}

		/// <summary>
		/// Variant for direct HTML rendering, in which old Internet Explorer gets the HTML
		/// unchanged.
		/// </summary>
		public static string FixImgTagUrlsForLocalhost(string html)
		{
			return FixImgTagUrlsForLocalhost(html, true);
		}

		/// <summary>
		/// Replaces each img src with a base64 data URI loaded through one shared web client;
		/// sources that already start with "data:" are kept.
		/// </summary>
		public static string FixImgTagUrlsForLocalhost(string html, bool isDirectHtmlRender)
		{
			// For direct rendering, Internet Explorer below version 9 gets the HTML unchanged.
			if (isDirectHtmlRender && HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Browser != null)
			{
				HttpBrowserCapabilities browser = HttpContext.Current.Request.Browser;
				double version = 0;
				if (browser.Type.ToLower().StartsWith("ie") && double.TryParse(browser.Version, out version) && version < 9)
				{
					return html;
				}
			}
			WebClientWithCookie client = Teltera.AdHoc.Toolkits.WebToolkit.GetVolatileWebClient("");
			// Group 1 is the tag up to the opening quote of src, group 2 the source and group 3
			// the rest of the tag, so only the source is swapped.
			Regex reImgSrc = Teltera.AdHoc.Toolkits.StringToolkit.GetRegex(@"(?s)(<img.*?src=['""])(.*?)(['""].*?>)", RegexOptions.IgnoreCase | RegexOptions.Multiline, false);

			return reImgSrc.Replace(html, delegate(Match match)
			{
				string imageSrc = match.Groups[2].Value;
				if (imageSrc.StartsWith("data:"))
				{
					return match.ToString();
				}

				string ext;
				string contentType;
				byte[] data = StaticResourceToolkit.GetImageResourceByReference(client, imageSrc, out contentType, out ext);

				if (data != null)
				{
					contentType = "data:image/" + ext + ";base64," + Convert.ToBase64String(data);
				}
				// When no data came back, the src is replaced by whatever content type the lookup
				// reported rather than the original source.
				return match.Groups[1].Value + contentType + match.Groups[3].Value;
			});
		}
	}
}
