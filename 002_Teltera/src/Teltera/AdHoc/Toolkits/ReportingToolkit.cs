/*
 * Builds and filters the report lists shown to the user, and prepares report HTML and subreports
 * for rendering. The lists are Dictionary<ReportInfo, ReportSet> maps in which a null ReportSet
 * marks a report the configuration lists but the caller did not load. AppendUnavailableReports
 * adds such entries, and GetReportReadPair treats them as read-only. Other helpers resolve
 * aliases, turn Base64 table names into a no-join-path exception, insert script tags after the
 * head tag, load subreports through a per-render cache, and look up fields by GUID.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.Linq;
using Teltera.AdHoc.Database;
using System.Data;
using System.Web;
using System.Web.Configuration;
using Teltera.Web.UI;
using System.Globalization;
using System.Text;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Reporting;

namespace Teltera.AdHoc.Toolkits
{
    internal static class ReportingToolkit
    {
        /// <summary>
        /// Matches by FullName, so a configured report whose FullName is already a key is skipped.
        /// Each missing one is added with a null ReportSet. The name set is built before the loop,
        /// so entries added here never affect the check.
        /// </summary>
        internal static void AppendUnavailableReports(Dictionary<ReportInfo, ReportSet> reportRecords)
        {
            var availableReports = new HashSet<string>(reportRecords.Keys.Select(ri => ri.FullName));
            var unavailableReportInfos = AdHocSettings.AdHocConfig.ListReports().Where(ri => !availableReports.Contains(ri.FullName));
            foreach (var ri in unavailableReportInfos)
            {
                reportRecords.Add(ri, null);
            }
        }

        /// <summary>
        /// lastBy is true only when the set has a non-empty owner other than the current user. The
        /// info flags ReadOnly, ViewOnly and IsLocked always make the report read-only. The same
        /// flags on the set count only for a non-admin and another owner. For example, set.ReadOnly
        /// true with UserName "" gives lastBy false, so the set flag is ignored.
        /// </summary>
        private static Pair<string, bool> GetReportReadPair(ReportInfo info, ReportSet reportSet)
        {
            if (reportSet == null)
                return new Pair<string, bool>(info.FullName, true);

            bool lastBy = reportSet.UserName != "" && reportSet.UserName != AdHocSettings.CurrentUserName;

            bool r = info.ReadOnly || (reportSet.ReadOnly && !AdHocSettings.CurrentUserIsAdmin && lastBy) || info.ViewOnly || (reportSet.ViewOnly && !AdHocSettings.CurrentUserIsAdmin && lastBy) || info.IsLocked || (reportSet.IsLocked && !AdHocSettings.CurrentUserIsAdmin && lastBy);
            return new Pair<string, bool>(info.FullName, r);
        }

        /// <summary>
        /// Returns one (FullName, read-only) pair per entry in dictionary order. A null map gives
        /// an empty array.
        /// </summary>
        internal static Pair<string, bool>[] GetViewableReports(Dictionary<ReportInfo, ReportSet> reports)
        {
            var result = new List<Pair<string, bool>>();
            if (reports != null)
            {
                foreach (KeyValuePair<ReportInfo, ReportSet> pair in reports)
                    result.Add(GetReportReadPair(pair.Key, pair.Value));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Categories are collected only from loaded entries (non-null value), without duplicates
        /// and in first-seen order. The category of the report named in the current request is then
        /// appended. This reads HttpContext.Current whenever reports is non-null.
        /// </summary>
        internal static Pair<string, bool>[] GetViewableReports(Dictionary<ReportInfo, ReportSet> reports, out string[] categories)
        {
            var result = new List<Pair<string, bool>>();
            var cats = new List<string>();
            if (reports != null)
            {
                foreach (KeyValuePair<ReportInfo, ReportSet> pair in reports)
                {
                    result.Add(GetReportReadPair(pair.Key, pair.Value));
                    if (pair.Value != null && !cats.Contains(pair.Key.Category))
                        cats.Add(pair.Key.Category);
                }
                string friendlyText = Utility.GetFriendlyRnValue(HttpContext.Current.Request);
                if (!string.IsNullOrEmpty(friendlyText))
                {
                    int chI = friendlyText.LastIndexOf(AdHocSettings.CategoryCharacter);
                    // A separator at index 0 or no separator (-1) leaves no category prefix, so
                    // nothing is added.
                    if (chI > 0)
                    {
                        // Trailing backslashes are stripped, then doubled backslashes are
                        // collapsed until none remain. For example, @"Sales\\\\East\\" becomes
                        // @"Sales\\\\East", then @"Sales\\East", then @"Sales\East".
                        string categoryPart = Regex.Replace(friendlyText.Substring(0, chI), @"\\+$", "");

                        while (categoryPart.Contains(@"\\"))
                            categoryPart = categoryPart.Replace(@"\\", @"\");

                        if (!cats.Contains(categoryPart))
                            cats.Add(categoryPart);
                    }
                }
            }
            categories = cats.ToArray();
            return result.ToArray();
        }

        /// <summary>
        /// Does a culture-aware, case-insensitive substring test of item within each value. Null
        /// entries are skipped, and a null list or item gives false.
        /// </summary>
        private static bool ContainsIgnoreCase(string[] values, string item, CompareInfo compareInfo)
        {
            if (item == null || values == null) return false;
            return values.Any(value => value != null && compareInfo.IndexOf(value, item, CompareOptions.IgnoreCase) >= 0);
        }

        /// <summary>
        /// Keeps an entry when the keyword occurs, ignoring case under AdHocSettings.Culture, in
        /// its full name, a used field, a used data source or a filter table. A null or empty
        /// keyword keeps every entry. The result is a new dictionary holding the same ReportSet
        /// references, and rd must not be null.
        /// </summary>
        internal static Dictionary<ReportInfo, ReportSet> FilterByKeyword(Dictionary<ReportInfo, ReportSet> rd, string keyword)
        {
            var newRd = new Dictionary<ReportInfo, ReportSet>();
            var compareInfo = AdHocSettings.Culture.CompareInfo;
            foreach (var ri in rd.Keys)
            {
                if (string.IsNullOrEmpty(keyword) ||
                    compareInfo.IndexOf(ri.FullName, keyword, CompareOptions.IgnoreCase) >= 0 ||
                    ContainsIgnoreCase(ri.FieldsUsed, keyword, compareInfo) ||
                    ContainsIgnoreCase(ri.DataSourcesUsed, keyword, compareInfo) ||
                    ContainsIgnoreCase(ri.FilterTables, keyword, compareInfo))
                {
                    newRd.Add(ri, rd[ri]);
                }
            }
            return newRd;
        }

        /// <summary>
        /// The full-name entry wins. The short name is tried only when that lookup returns null, so
        /// an empty full-name alias stops the fallback. The result is null when neither name is
        /// found.
        /// </summary>
        internal static string GetAlias(NameDistinctValueCollection aliases, string shortName, string fullName)
        {
            string alias = aliases[fullName];
            if (alias == null)
            {
                alias = aliases[shortName];
            }
            if (!string.IsNullOrEmpty(alias))
            {
                // Restores dots that were stored as the _INTERNALDOTCHAR_ placeholder.
                alias = alias.Replace("_INTERNALDOTCHAR_", ".");
            }
            return alias;
        }

        /// <summary>
        /// A name that does not parse gives null rather than an exception.
        /// </summary>
        internal static ReportSet FindSourceReportSet(string reportName)
        {
            ReportNameParts parts = StringToolkit.ParseReportName(reportName);
            if (parts.IsIncorrect)
            {
                return null;
            }
            return AdHocSettings.AdHocConfig.LoadFilteredReportSet(parts.ReportSetName);
        }

        internal static NoJoinPathException GetNoJoinPathException(JoinedTableCollection jtc)
        {
            if (jtc == null) return null;
            if (string.IsNullOrEmpty(jtc.ProblematicTablesB64)) return null;
            string problemTablesStr;
            try
            {
                problemTablesStr = Encoding.UTF8.GetString(Convert.FromBase64String(jtc.ProblematicTablesB64));
            }
            catch
            {
                problemTablesStr = null;
            }
            if (string.IsNullOrEmpty(problemTablesStr)) return null;
            var problemTables = problemTablesStr.Split(new[] { '\u0007' });
            return new NoJoinPathException("Failed to find join path for selected set of datasources. Either possibility to use INNER join, or additional constraints are "
                + "necessary for following datasources: " + string.Join(", ", problemTables));
        }

        /// <summary>
        /// Emits two inline globals holding the two paths, then the library scripts in the form
        /// chosen by resourcesMode, then the init scripts. Referenced writes one tag per script,
        /// Combined writes one tag with a comma-separated list, and Embedded inlines their
        /// contents. A mode value other than these three adds no library scripts.
        /// </summary>
        private static string GetScriptsData(ResourcesInclusion resourcesMode, string rsPathWithDelimiter, string rpPathWithDelimiter)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<script type=\"text/javascript\">" + string.Format("var responseServerWithDelimeter=\"{0}\";", rsPathWithDelimiter) + "</script>");
            sb.AppendLine("<script type=\"text/javascript\">" + string.Format("var resourcesProviderWithDelimeter=\"{0}\";", rpPathWithDelimiter) + "</script>");
            string srcFormatter = "<script src=\"" + rpPathWithDelimiter + "{0}\" type=\"text/javascript\"></script>";
            switch (resourcesMode)
            {
                case ResourcesInclusion.Referenced:
                    sb.AppendLine(string.Format(srcFormatter, "js=AdHocQuery"));
                    sb.AppendLine(string.Format(srcFormatter, "js=jQuery.jq"));
                    sb.AppendLine(string.Format(srcFormatter, "js=jQuery.jqui"));
                    sb.AppendLine(string.Format(srcFormatter, "js=ModernScripts.jquery.purl"));
                    sb.AppendLine(string.Format(srcFormatter, "js=ModernScripts.url-settings"));
                    sb.AppendLine(string.Format(srcFormatter, "js=Utility"));
                    sb.AppendLine(string.Format(srcFormatter, "js=AdHocServer"));
                    sb.AppendLine(string.Format(srcFormatter, "js=NumberFormatter"));
                    sb.AppendLine(string.Format(srcFormatter, "js=vendor.highcharts.highcharts"));
                    sb.AppendLine(string.Format(srcFormatter, "js=vendor.highcharts.highcharts-more"));
                    sb.AppendLine(string.Format(srcFormatter, "js=vendor.highcharts.modules.funnel"));

                    sb.AppendLine(string.Format(srcFormatter, "js=ReportViewer"));
                    sb.AppendLine(string.Format(srcFormatter, "js=AdHocToolbarNavigation"));
                    sb.AppendLine(string.Format(srcFormatter, "js=moment"));
                    sb.AppendLine(string.Format(srcFormatter, "js=HtmlOutputReportResults"));
                    sb.AppendLine(string.Format(srcFormatter, "js=EditorBaseControl"));
                    sb.AppendLine(string.Format(srcFormatter, "js=MultilineEditorBaseControl"));
                    sb.AppendLine(string.Format(srcFormatter, "js=GaugeControl"));
                    sb.AppendLine(string.Format(srcFormatter, "js=ReportingServices"));
                    sb.AppendLine(string.Format(srcFormatter, "js=ReportScripting"));
                    sb.AppendLine(string.Format(srcFormatter, "js=CustomScripts"));
                    // Localization is requested through js_nocache, apart from the other scripts.
                    sb.AppendLine(string.Format(srcFormatter, "js_nocache=ModernScripts.TelteraLocalization"));
                    break;
                case ResourcesInclusion.Combined:
                    sb.AppendLine(string.Format(srcFormatter, "js=AdHocQuery,jQuery.jq,jQuery.jqui,ModernScripts.jquery.purl,ModernScripts.url-settings,Utility,AdHocServer,NumberFormatter,vendor.highcharts.highcharts,vendor.highcharts.highcharts-more,vendor.highcharts.modules.funnel,ReportViewer,AdHocToolbarNavigation,moment,HtmlOutputReportResults,EditorBaseControl,MultilineEditorBaseControl,GaugeControl,ReportingServices,ReportScripting,CustomScripts"));
                    sb.AppendLine(string.Format(srcFormatter, "js_nocache=ModernScripts.TelteraLocalization"));
                    break;
                case ResourcesInclusion.Embedded:
                    sb.AppendLine("<script type=\"text/javascript\">");
                    sb.AppendLine(StaticResourceToolkit.AttachLocalizationResources(StaticResourceToolkit.GetAllJs("AdHocQuery,jQuery.jq,jQuery.jqui,ModernScripts.jquery.purl,ModernScripts.url-settings,Utility,AdHocServer,NumberFormatter,vendor.highcharts.highcharts,vendor.highcharts.highcharts-more,vendor.highcharts.modules.funnel,ReportViewer,AdHocToolbarNavigation,moment,HtmlOutputReportResults,EditorBaseControl,MultilineEditorBaseControl,GaugeControl,ReportingServices,ReportScripting,CustomScripts,ModernScripts.TelteraLocalization")));
                    sb.AppendLine("</script>");
                    break;
            }

            sb.AppendLine("<script type=\"text/javascript\">jq$(document).ready(function() {{jq$('.DashPartHeaderFull').hide();}});</script>");
            // EBC_Init receives the response-server path, Driver.QuantityOfCallsInvalidate, the
            // SQL command timeout and the resources path, in that order, after all includes above.
            sb.AppendLine(string.Format("<script type='text/javascript'>EBC_Init('{0}', '{1}', {2}, '{3}');</script>", rsPathWithDelimiter, Driver.QuantityOfCallsInvalidate, AdHocSettings.SqlCommandTimeout, rpPathWithDelimiter));
            return sb.ToString();
        }

        /// <summary>
        /// Inserts the scripts, plus the DashboardViewer stylesheet for dashboards, right after the
        /// first "&lt;head&gt;". The search is ordinal and exact, so "&lt;HEAD&gt;" or "&lt;head
        /// lang=...&gt;" is not matched and the HTML comes back unchanged. Non-empty custom page
        /// URLs replace the configured response-server and resources paths.
        /// </summary>
        internal static string AttachScripts(string reportHtml, ResourcesInclusion resourcesMode, bool isDashboard, string customRsPage, string customRpPage)
        {
            string tag = "<head>";

            int pos = reportHtml.IndexOf(tag, StringComparison.Ordinal);

            if (pos < 0)
                return reportHtml;

            var rsPathWithDelimiter = string.IsNullOrEmpty(customRsPage) ? AdHocSettings.ResponseServerWithDelimiter : RequestToolkit.AppendUrlDelimiter(customRsPage);
            var rpPathWithDelimiter = string.IsNullOrEmpty(customRpPage) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter : RequestToolkit.PrepareResourcesUrl(customRpPage);

            StringBuilder builder = new StringBuilder();
            builder.Append(reportHtml.Substring(0, pos + tag.Length));
            builder.Append(GetScriptsData(resourcesMode, rsPathWithDelimiter, rpPathWithDelimiter));
            if (isDashboard)
            {
                builder.Append(string.Format("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}css=DashboardViewer\" />", rpPathWithDelimiter));
            }
            builder.Append(reportHtml.Substring(pos + tag.Length));
            return builder.ToString();
        }

        /// <summary>
        /// reportsMet caches loaded subreports by name, so each name is loaded at most once per
        /// table. A name starting with "(AUTO)" builds a drill-down copy of the current report
        /// instead of loading the named one.
        /// </summary>
        internal static ReportSet PrepareSubreport(string name, Hashtable reportsMet)
        {
            var res = (ReportSet)reportsMet[name];
            if (res == null)
            {
                if(name.StartsWith("(AUTO)"))
                {
                    var source = AdHocContext.CurrentReportSet;
                    string currentReportName;
                    // When TryGetFullName fails, the current report is treated as "(SELF)" and
                    // copied from memory instead of reloaded.
                    if (!source.TryGetFullName(out currentReportName))
                        currentReportName = "(SELF)";
                    if (currentReportName != "(SELF)")
                    {
                        res = AdHocSettings.AdHocConfig.LoadFilteredReportSet(new ReportInfo(currentReportName));
                    }
                    else
                    {
                        // The XML round-trip yields a separate ReportSet, so the field edits below
                        // change the copy, not AdHocContext.CurrentReportSet.
                        var current = source.WriteXmlWithoutAnyChanges();
                        res = new ReportSet();
                        res.ReadXml(current);
                    }
                    var filterBy = "";
                    var detail = res.ExistingDetailOrNull;
                    if (detail != null)
                        foreach (var field in detail.Fields)
                        {
                            field.AggregateFunctionKey = StandardAggregateFunctionKey.NONE;
                            if (field.TargetReport == "(AUTO)")
                            {
                                filterBy = field.ColumnName;
                                field.Visible = false;
                                field.TargetReport = "";
                            }
                        }
                    res.DrillDownKeys[0] = filterBy;
                }
                else
                    res = AdHocSettings.AdHocConfig.LoadFilteredReportSet(name);
                reportsMet.Add(name, res);
            }
            return res;
        }

        /// <summary>
        /// Searches the collections in argument order and returns the first field whose GUID equals
        /// guidToFind by ordinal string comparison. Null arrays, collections and fields are
        /// skipped, and null is returned when nothing matches.
        /// </summary>
        internal static Field FindFieldByGuid(string guidToFind, params FieldCollection[] searchIn)
        {
            if (searchIn == null) return null;
            foreach (var fc in searchIn)
            {
                if (fc == null) continue;
                foreach (var f in fc)
                {
                    if (f == null) continue;
                    if (f.GUID == guidToFind) return f;
                }
            }
            return null;
        }
    }
}
