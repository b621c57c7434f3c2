/*
 * Builds drill-down links for report cells and loads the report set for the current web request,
 * alongside helpers for saving settings, report-list metadata, user-agent checks, CSS and style
 * registration, and SQL text scrubbing. GetDrillDownLink emits either the field's target report
 * name or an "(AUTO)_" name followed by GUID=value pairs, and LoadAutoDdReport strips that same
 * prefix and turns request values found by field GUID into filters. LoadReport runs at most once
 * per request through the request-scoped "ReportLoaded" cache entry, and can reuse the current set
 * when the session entry "UseCurrentReportSet" is "true". It then applies ExcludeParts,
 * query-string filters and pivots before storing the set in AdHocContext.CurrentReportSet.
 * RegisterStyle and RenderStyles share a request-scoped "styles" hashtable, so styles must be
 * registered before they are rendered.
 */
using System;
using System.Web;
using System.Xml;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using Teltera.Web.UI;

namespace Teltera.AdHoc
{
    public partial class Utility
    {
        //report == the report containing the field --  the subreport we want to jump to needs to be the report's target report name
        public static string GetDrillDownLink(Report report, Field field, Field nameField, AdHocDataTable originalTable, int rowNumber, int columnNumber, bool gauge, object valueOverride)
        {
            // When gauge is true, nameField's GaugeTargetReport replaces the field's target. With
            // no target at all, the method returns null and no link is built.
            string href = field.TargetReport;
            if (gauge)
                href = nameField.GaugeTargetReport;

            if (string.IsNullOrEmpty(href))
                return null;

            // The clicked value comes from the cell at rowNumber/columnNumber unless valueOverride
            // is given. It is formatted with en-US culture so decimals always use a dot (1234.5
            // becomes "1234.5", never "1234,5") and is then web-encoded.
            var ddkvalue = FiltersToolkit.DdkValueToWebEncoding(valueOverride == null ? ToUsString(originalTable.Rows[rowNumber][columnNumber]) : ToUsString(valueOverride));
            
            // "(AUTO)" builds a link to a generated report named "(AUTO)_<source name>", followed
            // by the separator and one filter pair or the AutoDrilldownFilters flag.
            if (href == "(AUTO)")
            {
                //automatically use reportname_filtervalue=filtervalue
                var isVisual = GetBool(report.ParentReportSet.GetVolatileOption(StandardVolatileOption.VisualizationRendering));

                string reportName;
                // On a non-visual dashboard, a report named with '@' uses the text after its first
                // '@', trimmed; "Chart @ Sales" gives "Sales". Otherwise the set's full name is
                // used.
                if (report.ParentReportSet.IsDashBoard == true && !isVisual && report.Name.Contains('@'))
                    reportName = report.Name.Split('@')[1].Trim();
                else if (!report.ParentReportSet.TryGetFullName(out reportName))
                {  
                    // An empty name sends the link down the "(SELF)" branch below.
                    reportName = "";
                }
                if (!string.IsNullOrEmpty(reportName))
                {
                    // For example, a set named "Sales" produces "(AUTO)_" + the web form of
                    // "Sales" + the separator, ready for the filter pair.
                    href += "_" + ReportNameToWebName(reportName) + AdHocSettings.UrlParametersSeparator;
                }
                else
                {
                    // "(SELF)" makes LoadAutoDdReport rebuild the current report set instead of
                    // loading one by name.
                    href += "_(SELF)" + AdHocSettings.UrlParametersSeparator;
                }
                
                // This becomes true when a grid report has any field with an aggregate that is
                // neither a group nor none. In that case no GUID=value pair is added and
                // "AutoDrilldownFilters=1" is appended instead.
                var isAgregate = false;

                if (report != null && report.IsGrid)
                {
                    foreach (var gridField in report.Fields)
                    {   
                        if(!String.IsNullOrEmpty(gridField.AggregateFunctionKey) && !StandardAggregateFunctionKey.IsGroup(gridField.AggregateFunctionKey) && !gridField.HasNoneAggregateFunction) {
                            isAgregate = true;
                            break;
                        }
                    }
                }
                // For gauges the pair is keyed by nameField's GUID. LoadAutoDdReport later reads
                // it back through FiltersToolkit.GetDdkValue using the same GUID.
                if (gauge && !isAgregate && (StandardAggregateFunctionKey.IsGroup(nameField.AggregateFunctionKey) || nameField.HasNoneAggregateFunction))
                {
                    href += HttpUtility.UrlEncode(nameField.GUID) + "=" + ddkvalue;
                }
                else if (!isAgregate && (StandardAggregateFunctionKey.IsGroup(field.AggregateFunctionKey) || field.HasNoneAggregateFunction))
                {
                    href +=  HttpUtility.UrlEncode(field.GUID) + "=" + ddkvalue;
                }
                else
                    href += "AutoDrilldownFilters=1";
            }
            else href = ReportNameToWebName(href);

            // One slot of DdkValuesMaxAmount goes to the primary value, so these arrays hold the
            // rest. With a maximum of 5, up to 4 secondary values fit.
            var secondaryKeys = new string[AdHocSettings.DdkValuesMaxAmount - 1];
            var secondaryAggrKeys = new string[AdHocSettings.DdkValuesMaxAmount - 1];
            var fldList = new Field[AdHocSettings.DdkValuesMaxAmount - 1];
            int fldCount = 0;
            // Secondary values are only collected for non-gauge links.
            if (!gauge && report != null)
            {
                for (int i = 0; i < report.Fields.Count; i++) 
                {//here we should find the tartReports of which drilldownstyle == ComboKey (only one target could posible, but...)
                    // Every field whose TargetReport matches the clicked field and whose style is
                    // "ComboKey" contributes one value, in field order. The clicked field itself
                    // is included when it has that style.
                    if (report.Fields[i].TargetReport == field.TargetReport && report.Fields[i].DrillDownStyle == "ComboKey")
                    {
                        // A fifth matching field with a maximum of 5 throws here instead of
                        // overrunning the arrays.
                        if (fldCount >= AdHocSettings.DdkValuesMaxAmount - 1) throw new Exception("Maximum allowed number of DDKs is " + AdHocSettings.DdkValuesMaxAmount);
                        fldList[fldCount] = report.Fields[i];
                        // The value is read from the same row, in the column named by the field's
                        // Description. A null or DBNull value leaves the slot null, which later
                        // prints as an empty value.
                        if (originalTable.Columns.Contains(fldList[fldCount].Description))
                        {   
                            var value = originalTable.Rows[rowNumber][fldList[fldCount].Description];
                            if (value != null && !DBNull.Value.Equals(value))
                                secondaryKeys[fldCount] = FiltersToolkit.DdkValueToWebEncoding(value.ToString());
                        }
                        else //may be it is a part of other column, look at titles
                        {
                            // When the column is absent, the "Titles" extended property is
                            // searched. Because the loop never breaks, the last matching title
                            // part wins.
                            var titles = originalTable.ExtendedProperties["Titles"] as AdHocDataTableTitle;
                            if (titles != null)
                            {
                                for (int titleIndex = 0; titleIndex < titles.Count; titleIndex++)
                                {
                                    AdHocDataTableTitlePart titlePart = titles[titleIndex];
                                    if (titlePart.ColumnName == fldList[fldCount].Description && titlePart.SourceValue != null)
                                        secondaryKeys[fldCount] = FiltersToolkit.DdkValueToWebEncoding(titlePart.SourceValue);
                                }
                            }
                        }
                        // An empty aggregate key means no secddkaggr parameter is emitted for this
                        // slot.
                        secondaryAggrKeys[fldCount] = "";
                        StandardAggregateFunction secondaryAggregate = fldList[fldCount].AggregateFunction as StandardAggregateFunction;
                        if (secondaryAggregate != null)
                            secondaryAggrKeys[fldCount] = secondaryAggregate.FunctionKey;
                        fldCount++;
                    }
                }
            }
            // The resulting query looks like
            // "&ddkvalue=v&ddkaggr=k&secddkvalue0=v0&secddkaggr0=k0...", with secondary indexes
            // counting from 0 in field order.
            string queryString = "&ddkvalue=" + ddkvalue;
            StandardAggregateFunction aggregate = field.AggregateFunction as StandardAggregateFunction;
            if (aggregate != null)
                queryString += "&ddkaggr=" + aggregate.FunctionKey;

            for (int secondaryIndex = 0; secondaryIndex < fldCount; secondaryIndex++)
            {
                if (fldList[secondaryIndex] != null) {
                    queryString += "&secddkvalue" + secondaryIndex + "=" + secondaryKeys[secondaryIndex];
                    if (!string.IsNullOrEmpty(secondaryAggrKeys[secondaryIndex]))
                        queryString += "&secddkaggr" + secondaryIndex + "=" + secondaryAggrKeys[secondaryIndex];
                }
            }

            while (href.IndexOf(@"\\") >= 0) href = href.Replace(@"\\", @"\");
            // Doubled backslashes in href and the master report text are collapsed repeatedly
            // until none remain, so "a\\\\b" ends as "a\b".
            var masterReport = MasterReport;
            while (masterReport.IndexOf(@"\\") >= 0) masterReport = masterReport.Replace(@"\\", @"\");
            // The placeholders are ordered {0}{2}{1}: the parameter name, then href, then the
            // master-report text, then the query string.
            return string.Format(AdHocSettings.ReportNameParameterName + @"{0}{2}{1}", href, queryString, masterReport + GetSubMasterReport(report.Name));
        }

        private static string ToUsString(object value)
        {
            // A fixed culture keeps numbers and dates in link values the same whatever the thread
            // culture is.
            return string.Format(CultureInfo.GetCultureInfo("en-Us"), "{0}", value);
        }

        internal static void ApplyChanges(string s)
        {
            try
            {
                // Settings XML is read through the secured reader settings. Any exception is
                // swallowed, so callers get no signal that parsing failed.
                AdHocSettings.ReadXML(XmlReader.Create(new StringReader(s), XmlToolkit.GetSecuredXmlReaderSettings));
            }
            catch
            {

            }
        }

        /// <summary>
        /// The full settings (true) are written to Teltera.config in the application root. Then
        /// the non-file settings (false) are applied in memory, and this happens even if the write
        /// failed.
        /// </summary>
        internal static void SaveSettings(Page page)
        {
            #region save configuration file
            var fileSettingsXml = GenerateXMlSettings(true, page);
            var request = HttpContext.Current.Request;
            // Without a request the file step is skipped, but the in-memory settings below are
            // still applied.
            if (request != null)
            {
                // The config file sits directly under PhysicalApplicationPath, and its directory
                // is created if missing.
                var file = new FileInfo(request.PhysicalApplicationPath + "Teltera.config");
                if (!file.Directory.Exists)
                    file.Directory.Create();

                StreamWriter sw = null;
                Exception failure = null;
                // Opening the file is tried up to three times, 10 ms apart. CreateText truncates
                // or creates the file, and only the last error is kept.
                for (int i = 0; i < 3 && sw == null; i++)
                {
                    try
                    {
                        sw = file.CreateText();
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                        Thread.Sleep(10);
                    }
                }
                if (sw != null)
                {
                    sw.Write(fileSettingsXml); sw.Close();
                }
                else if (failure != null)
                {
                    // After three failures the last message is stored under the key
                    // "FaildToSaveConfig", spelled exactly that way, for later display.
                    AdHocContext.Storage["FaildToSaveConfig"] = failure.Message;
                }
            }
            #endregion

            // The false variant is generated and applied in memory after the file step, whatever
            // that step's outcome was.
            var inMemorySettingsXml = GenerateXMlSettings(false, page);
            ApplyChanges(inMemorySettingsXml);
        }

        internal static string FriendlySqlName(string s)
        {
            // Only the last dot-separated segment is kept, with brackets stripped, so
            // "[dbo].[Orders]" and "dbo.Orders" both give "Orders".
            var parts = s.Split('.');
            return StringToolkit.RemoveSubstrings(parts[parts.Length - 1], new[] { "[", "]" });
        }

        /// <summary>
        /// Fills the given ReportInfo from the report set and returns the same instance. The name
        /// lists are lower-cased, may contain duplicates, and stay empty when
        /// DoNotBindToDatabaseSchema is active.
        /// </summary>
        internal static ReportInfo ExtendReportInfo(ReportSet reportSet, ReportInfo reportInfo, ReportListAuxData auxData)
        {
            reportInfo.Dashboard = reportSet.IsDashBoard;
            reportInfo.ReportID = reportSet.ReportID;

            var dataSources = new List<string>();
            var fields = new List<string>();
            var filterColumns = new List<string>();
            if (!reportInfo.OptionActive(ReportSetLoadOptions.DoNotBindToDatabaseSchema))
            {
                //All joined tables
                foreach (JoinedTable jt in reportSet.JoinedTables)
                {
                    var name = FriendlySqlName(jt.TableName);
                    if (!string.IsNullOrEmpty(name)) dataSources.Add(name.ToLower());
                }
                // Set-level filters add their Table while report-level filters add their Column.
                // Both go into the same FilterTables list.
                foreach(var filter in reportSet.Filters)
                {
                    if (!string.IsNullOrEmpty(filter.Table))
                        filterColumns.Add(filter.Table.ToLower());
                }
                foreach (var report in reportSet.Reports.All)
                {
                    //All report joined tables
                    foreach (JoinedTable jt in report.JoinedTables)
                    {
                        var name = FriendlySqlName(jt.TableName);
                        if (!string.IsNullOrEmpty(name)) dataSources.Add(name.ToLower());
                    }

                    //All report filter columns
                    foreach (Filter filter in report.Filters)
                    {
                        if (!string.IsNullOrEmpty(filter.Column))
                            filterColumns.Add(filter.Column.ToLower());
                    }

                    //All report fields
                    foreach (Field field in report.Fields)
                    {
                        var name = FriendlySqlName(field.ColumnName);
                        if (!string.IsNullOrEmpty(name)) fields.Add(name.ToLower());
                    }
                }
            }

            reportInfo.DataSourcesUsed = dataSources.ToArray();
            reportInfo.FieldsUsed = fields.ToArray();
            reportInfo.FilterTables = filterColumns.ToArray();
            // The URL name is built from the aux data's config and its report-ID setting rather
            // than from the global settings.
            reportInfo.UrlEncodedName = Utility.ReportNameToWebName(auxData.AdHocConfig, auxData.Setting_UseReportID, reportInfo.FullName);
            // ReadOnly is OR-ed, so an info already marked read-only stays read-only. ViewOnly and
            // IsLocked are overwritten from the set.
            reportInfo.ReadOnly = reportInfo.ReadOnly || reportSet.ReadOnly;
            reportInfo.ViewOnly = reportSet.ViewOnly;
            reportInfo.IsLocked = reportSet.IsLocked;
            return reportInfo;
        }

        #region Web user agent browser detection
        /// <summary>
        /// Throws when there is no HTTP context or request, and returns false for an empty user
        /// agent. Only agents containing "ipad", "ipod" or "iphone" count as mobile.
        /// </summary>
        internal static bool IsMobileDevice
        {
            get
            {
                if (HttpContext.Current == null || HttpContext.Current.Request == null)
                {
                    throw new Exception("Unexpected null context or request");
                }

                if (String.IsNullOrEmpty(HttpContext.Current.Request.UserAgent))
                    return false;

                var agent = HttpContext.Current.Request.UserAgent.ToLower();

                if (agent.Contains("ipad") || agent.Contains("ipod") || agent.Contains("iphone"))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns -1 when there is no context, no agent, no "MSIE" token, or the version fails to
        /// parse.
        /// </summary>
        internal static float IeVersion
        {
            get
            {
                float value = -1;
                if (HttpContext.Current != null && !string.IsNullOrEmpty(HttpContext.Current.Request.UserAgent))
                {
                    Match match = Regex.Match(HttpContext.Current.Request.UserAgent, "MSIE ([0-9]{1,}[\\.0-9]{0,})");
                    if (match.Success)
                    {
                        // Dropping the first four characters of a match such as "MSIE 8.0" leaves
                        // " 8.0", which trims to "8.0".
                        var version = match.Value.Substring(4).Trim();
                        try
                        {
                            value = float.Parse(version);
                        }
                        catch
                        {
                            value = -1;
                        }
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Order matters here: Chrome agents also contain "safari", so "chrome" is tested first,
        /// and any agent containing "firefox" wins over all the others.
        /// </summary>
        internal static BrowserFamily BrowserFamily
        {
            get
            {
                if (HttpContext.Current == null || string.IsNullOrEmpty(HttpContext.Current.Request.UserAgent))
                    return BrowserFamily.Unknown;

                var userAgent = HttpContext.Current.Request.UserAgent.ToLower();
                if (userAgent.Contains("firefox")) return BrowserFamily.Firefox; else
                if (userAgent.Contains("chrome")) return BrowserFamily.Chrome; else
                if (userAgent.Contains("safari")) return BrowserFamily.Safari; else
                if (userAgent.Contains("opera")) return BrowserFamily.Opera; else
                if (userAgent.Contains("msie")) return BrowserFamily.InternetExplorer; else
                    return BrowserFamily.Unknown;
            }
        }
        #endregion

        private static string GetPageName(string url)
        {
            int i = url.LastIndexOf("/");
            if (i != -1)
                url = url.Substring(i + 1);

            i = url.LastIndexOf("?");
            if (i != -1)
                url = url.Substring(0, i);

            return url;
        }

        /// <summary>
        /// Saving is refused only when the set is read-only, the user is not an admin, and the set
        /// has a non-empty owner different from the current user. A set with an empty owner counts
        /// as the user's own.
        /// </summary>
        internal static bool CanSaveCurrentReportSet()
        {
            var thisIsNotMyReport = (AdHocContext.CurrentReportSet.UserName != "" &&
                                     AdHocContext.CurrentReportSet.UserName != AdHocSettings.CurrentUserName);

            //simple user can't save read only report that belong to others
            if (AdHocContext.CurrentReportSet.ReadOnly && !AdHocSettings.CurrentUserIsAdmin && thisIsNotMyReport)
                return false;

            return true;
        }

        /// <summary>
        /// Returns CheckBoxDataSources only when the set or any of its reports has joined tables. A
        /// null set, a set with no reports, or a set with no joins anywhere always returns true.
        /// </summary>
        internal static bool CurrentReportAllowsCheckboxDataSources(ReportSet rs)
        {
            //if there are no data source dependencies between reports (i.e. no joins between reports), the checkbox
            //data sources must always be enabled
            if (rs == null)
                return true;
            else if (rs.JoinedTables.Count > 0)
                return rs.CheckBoxDataSources;
            else if (rs.Reports == null || rs.Reports.Count == 0)
                return true;
            else
            {
                foreach (var report in rs.Reports.All)
                {
                    if (report.JoinedTables.Count > 0)
                        return rs.CheckBoxDataSources;
                }

                return true;
            }
        }

        /// <summary>
        /// Delegates to ServerToolkit.EnsureHttpContextExists, so code outside a web request can
        /// use the HttpContext-based members.
        /// </summary>
        public static void InitFakeHttpContext(bool useStaticMemory = true)
        {
            ServerToolkit.EnsureHttpContextExists(useStaticMemory);
        }
        #region query
        /// <summary>
        /// Updates pivot settings with report of the this pivot.
        /// It allow to customize report either not available in designer or even in editable user private report.
        /// </summary>
        /// <param name="reportSet"></param>
        /// <param name="parameters"></param>
        internal static void LoadPivotsFromQuery(ReportSet reportSet, NameValueCollection parameters)
        {
            // Reads the "pivot_field" and "pivot_function" request parameters.
            string pivotFieldId = parameters["pivot_field"];
            string pivotFunction = parameters["pivot_function"];
            Report detailReport = reportSet.ExistingDetailOrNull;
            // Nothing changes unless at least one parameter is present and a detail report exists.
            // Otherwise both values are written, so a missing one overwrites the current setting
            // with null.
            if ((string.IsNullOrEmpty(pivotFieldId) && string.IsNullOrEmpty(pivotFunction)) || detailReport == null)
                return;
            //ExtraColumnValue[0] will always reside in ExtraColumn when working with pivot method as initial call.
            //ExtraColumnValue may be reinitialized due to new field or function set.
            detailReport.ExtraColumn.ColumnName = pivotFieldId;
            detailReport.ExtraColumn.AggregateFunctionKey = pivotFunction;
        }

        internal static ReportSet LoadAutoDdReport(string rn)
        {
            // Substring(7) removes the seven characters of "(AUTO)_". Callers pass only names with
            // that prefix, and a shorter string would throw.
            rn = rn.Substring(7); //cut of the (AUTO)_ part

            #region Load reportset
            ReportSet reportSet;
            // A named set is loaded through the config. An empty or "(SELF)" remainder rebuilds
            // the current set from its XML into a new ReportSet, so the edits below apply to that
            // new object.
            if (rn != "(SELF)" && !string.IsNullOrEmpty(rn))
                reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(new ReportInfo(rn));
            else
            {
                var xml = AdHocContext.PeekReportSet("CurrentReportSet").WriteXmlWithoutAnyChanges();
                reportSet = new ReportSet();
                reportSet.ReadXml(xml);
            }
            #endregion

            var detailReport = reportSet.ExistingDetailOrNull;
            if (detailReport != null)
            {
                // Extra-column values on the detail report lose their target report and aggregate,
                // just like the regular fields below.
                foreach (var field in detailReport.ExtraColumnValue)
                {
                    field.TargetReport = string.Empty;
                    field.AggregateFunctionKey = StandardAggregateFunctionKey.NONE;
                }
            }
            var usedDiscriminators = new HashSet<string>();
            foreach (Report report in reportSet.Reports.All)
            {
                //clear out all target reports -only the auto dd is important in this process
                foreach (Field field in report.Fields)
                {
                    field.TargetReport = string.Empty;
                    // The expected SQL type group is compared before and after removing the
                    // aggregate and grouping. When removing the aggregate changes the group, the
                    // old format string is replaced with the plain "{0}".
                    var oldValueSqlTypeGroup = field.GetExpectedValueSqlTypeGroup(true, true);
                    field.AggregateFunctionKey = StandardAggregateFunctionKey.NONE;
                    field.GroupBy = false;
                    var newValueSqlTypeGroup = field.GetExpectedValueSqlTypeGroup(true, true);
                    if (oldValueSqlTypeGroup != newValueSqlTypeGroup)
                        field.FormatString = "{0}";

                    // The filter value is looked up in the request parameters by field GUID,
                    // matching the GUID=value pairs GetDrillDownLink appends.
                    var filterValue = FiltersToolkit.GetDdkValue(HttpContext.Current.Request.Params, field.GUID, true);
                    if (null != filterValue)
                    { 
                        // For "(SELF)", the first existing Equals filter on the same column and
                        // alias is removed so the new value replaces it. This happens only while
                        // the field's SqlName has not been used yet.
                        if (rn == "(SELF)")
                        {
                            for (int i = 0; i < reportSet.Filters.Count; i++)
                            {
                                if
                                (
                                    reportSet.Filters[i].Column == field.ColumnName
                                    &&
                                    reportSet.Filters[i].AliasTable == field.AliasTable
                                    &&
                                    reportSet.Filters[i].Operator == OperatorTypes.Equals
                                    &&
                                    !usedDiscriminators.Contains(field.SqlName)
                                )
                                {
                                    reportSet.Filters.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        // HashSet.Add returns false for a SqlName already seen, so fields sharing
                        // a SqlName across reports produce only one filter.
                        if (usedDiscriminators.Add(field.SqlName))
                        {
                            //create filters
                            var newFilter = new Filter()
                            {
                                CalcFieldId = field.GUID,
                                AliasTable = field.AliasTable
                            };
                            // The aggregate key passed here is already NONE, because it was reset
                            // a few lines above.
                            FiltersToolkit.ApplyFilterValue(newFilter, filterValue, field.AggregateFunctionKey);
                            reportSet.Filters.Add(newFilter);
                        }
                    }
                }
            }

            // Flags the rebuilt set as an automatic drill-down target before it is returned.
            reportSet.AutoDrillDown = true;

            return reportSet;
        }

        /// <summary>
        /// Returns true when a report set was stored or when designer/viewer navigation keeps the
        /// existing one. Returns false on a repeat call in the same request, a consumed skip flag,
        /// a postback, a missing name, or a loading error.
        /// </summary>
        public static bool LoadReport(Page page)
        {
            //I have this flag in place to prevent a page event (PreRender) handler from firing
            //more than once
            if ((string)AdHocCache.GetValue(Scope.Request, "ReportLoaded") == "true")
                return false;

            // "DoNotLoadReportOnNextPageLoad" works once: it is removed on use and also marks this
            // request as loaded.
            if (AdHocContext.Storage.ProviderAvailable)
            {
                var doNotLoadReport = global::AdHoc.DataStorage.StorageUtility.GetFlagValue("DoNotLoadReportOnNextPageLoad");
                if (doNotLoadReport == true)
                {
                    AdHocContext.Storage.Remove("DoNotLoadReportOnNextPageLoad");
                    AdHocCache.SetValue(Scope.Request, "ReportLoaded", "true");
                    return false;
                }
            }

            string rn = ReportName;

            // Postbacks keep the set already held in context, so loading happens only on a fresh
            // GET with a report name.
            if (PageIsPostBack(page) || string.IsNullOrEmpty(rn))
                return false;

            #region If going to design, don't load report, I need any already loaded
            if (HttpContext.Current.Request.UrlReferrer != null)
            {
                string currentPage = GetPageName(HttpContext.Current.Request.Url.AbsoluteUri).ToLower();
                string referrerPage = GetPageName(HttpContext.Current.Request.UrlReferrer.AbsoluteUri).ToLower();

                string reportDesignerPage = GetPageName(AdHocSettings.ReportDesignerUrl).ToLower();
                string dashboardDesignerPage = GetPageName(AdHocSettings.DashboardDesignerUrl).ToLower();
                string reportViewerPage = GetPageName(AdHocSettings.ReportViewer).ToLower();
                string dashboardViewerPage = GetPageName(AdHocSettings.DashboardViewer).ToLower();
                string responseServerPage = GetPageName(AdHocSettings.ResponseServer).ToLower();

                // Opening a designer page from a viewer or response server page returns true
                // without loading, so the designer works on the set already in context. Page names
                // match by suffix, so a configured "ReportDesigner.aspx" also matches a current
                // page named "designer.aspx".
                if (reportDesignerPage.EndsWith(currentPage) || dashboardDesignerPage.EndsWith(currentPage))
                {
                    if (reportViewerPage.EndsWith(referrerPage) || dashboardViewerPage.EndsWith(referrerPage) || responseServerPage.EndsWith(referrerPage))
                    {
                        return true;
                    }
                }

                // Moving from a designer back to a viewer for the same "rn" value also keeps the
                // current set instead of reloading it.
                if (reportDesignerPage.EndsWith(referrerPage) || dashboardDesignerPage.EndsWith(referrerPage))
                {
                    if (reportViewerPage.EndsWith(currentPage) || dashboardViewerPage.EndsWith(currentPage))
                    {
                        var name = HttpUtility.ParseQueryString(HttpContext.Current.Request.UrlReferrer.Query)["rn"];
                        if (rn == name)
                            return true;
                    }
                }
            }
            #endregion

            ReportSet rs;
            string errorMessage = null;
            try
            {
                string currentPageName = GetPageName(HttpContext.Current.Request.Url.AbsoluteUri);

                bool checkCache;

                // A value containing "1" sets checkCache. Together with the session value
                // "UseCurrentReportSet" being "true", this selects reuse of
                // AdHocContext.CurrentReportSet instead of a fresh load.
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["invalidateInCache"]) 
                    && HttpContext.Current.Request.Params["invalidateInCache"].Contains("1"))
                {
                    checkCache = true;
                }
                else
                {
                    checkCache = false;
                }
                if (!checkCache && !string.Equals("true", (string)AdHocCache.GetValue(Scope.Session, "UseCurrentReportSet")))
                {
                    // Names starting with "(AUTO)_" are rebuilt by LoadAutoDdReport. All other
                    // names are loaded through the config with filtering.
                    rs = rn.StartsWith("(AUTO)_") ? LoadAutoDdReport(rn) : AdHocSettings.AdHocConfig.LoadFilteredReportSet(rn);
                }
                else rs = AdHocContext.CurrentReportSet;

                // ExcludeParts may remove or hide reports depending on the "part" request
                // parameter.
                ExcludeParts(rs, currentPageName);
            }
            catch(ElementNotAllowedException exc)
            {
                rs = ReportSet.InitializeNew();
                errorMessage = string.Format(ManagedResources.Instance["ReportLoadingError"], exc.Message);
            }

            // A not-found set is replaced by a blank one, which is stored in context before the
            // error is shown.
            if (rs == null)
            {
                rs = ReportSet.InitializeNew();
                AdHocContext.CurrentReportSet = rs;
                errorMessage = string.Format(ManagedResources.Instance["ReportLoadingErrorReportIsNotFound"], "");
            }

            if (errorMessage != null)
            {
                // The message is JavaScript-encoded and shown through ReportingServices.showOk
                // once the body loads. The method returns false without marking the request as
                // loaded.
                var script = string.Format("<script type='text/javascript'>var reportLoadError = true; document.body.onload = function(){{ReportingServices.showOk('{0}');}}</script>",
                                           HttpUtility.JavaScriptStringEncode(errorMessage));
                RegisterStartupScript(page, "ErrorLoadingReport", script);
                return false;
            }

            if (HttpContext.Current != null)
            {
                // When the friendly rn value has the "(AUTO)_" prefix, rs is rebuilt by
                // LoadAutoDdReport and replaces the set prepared above, including any ExcludeParts
                // changes.
                var requestedReportName = GetFriendlyRnValue(HttpContext.Current.Request);
                if (requestedReportName.StartsWith("(AUTO)_"))
                {
                    rs = LoadAutoDdReport(requestedReportName);
                }
                else
                {
                    // Otherwise the request parameters feed filter and pivot overrides on the
                    // loaded set.
                    var parameters = new NameValueCollection();
                    if (HttpContext.Current != null)
                        parameters = HttpContext.Current.Request.Params;
                    FiltersToolkit.LoadFiltersFromQuery(rs, parameters);
                    LoadPivotsFromQuery(rs, parameters);
                }
            }

            try
            {
                // If storing the set throws, a blank set is stored instead so the context never
                // holds a stale set from a failed assignment.
                AdHocContext.CurrentReportSet = rs;
            }
            catch (Exception)
            {
                AdHocContext.CurrentReportSet = ReportSet.InitializeNew(); //init dummy report if already exists because of simple user (full set already loaded)
            }
            // Marks this request as done and clears the session reuse flag, so the next request
            // loads fresh unless something sets that flag again.
            AdHocCache.SetValue(Scope.Request, "ReportLoaded", "true");
            AdHocCache.SetValue(Scope.Session, "UseCurrentReportSet", "false");

            return true;
        }

        internal static void ExcludeParts(ReportSet reportSet, string currentPageName)
        {
            #region Exclude parts if the rt param declares so
            // "part" is a comma-separated list of report names. Empty entries are dropped, names
            // are upper-cased, and "FIELDS" maps to "Detail".
            string part = HttpContext.Current.Request.Params["part"];
            string[] parts = null;
            if (part != null)
            {
                parts = part.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length; i++)
                {

                    var partName = parts[i].ToUpperInvariant();
                    if (partName == "FIELDS")
                            parts[i] = "Detail";
                    else
                        parts[i] = partName;
                }
            }

            var designerUrl = AdHocSettings.ReportDesignerUrl.ToUpperInvariant();

            // Parts are never applied on the report designer page, so designers always see every
            // report.
            if (!designerUrl.EndsWith(currentPageName.ToUpperInvariant()))
            {
                EnableReports(reportSet, parts);
            }
            #endregion
        }

        /// <summary>
        /// Does nothing for null or empty parts. Listed reports become visible, and the detail
        /// report stays but is hidden unless listed. For example, parts ["CHART"] over Detail,
        /// Chart and Summary keeps Chart visible, hides Detail and removes Summary.
        /// </summary>
        internal static void EnableReports(ReportSet reportSet, string[] parts)
        {
            if (parts == null || parts.Length == 0) return;
            bool sawVisualization = false;
            // Walking backwards keeps the indexes of unvisited reports valid while Remove(i)
            // deletes entries.
            for (int i = reportSet.Reports.Count - 1; i > -1; i--)
            {
                var report = reportSet.Reports[i];
                var reportName = report.Name;
                string upperName = reportName.ToUpperInvariant();
                bool remove = true;
                if(report.IsDetail)
                {
                    remove = false;
                    reportSet.Reports[reportName].Visible = false; //If code get up to here, this report will be restored from the backup if needed
                }
                foreach (var part in parts)
                {
                    // Both sides are compared upper-cased, so the mixed-case "Detail" produced by
                    // ExcludeParts still matches.
                    if (upperName == part.ToUpperInvariant())
                    {
                        remove = false;
                        reportSet.Reports[reportName].Visible = true;
                        //need to show also detail if visualization declared in part parameter
                        if (reportSet.Reports[i].ChartTypeName == "Visualization")
                        {
                            sawVisualization = true;
                        }
                        break;
                    }
                }
                if (remove) reportSet.Reports.Remove(i);
            }
            // When a listed visualization was seen and Detail was not listed, so it is still
            // hidden, Detail is removed entirely.
            if (sawVisualization && !reportSet.Reports["Detail"].Visible)
            {
                reportSet.Reports.Remove("Detail");
            }
        }
        #endregion query

        #region Report List
        /// <summary>
        /// Computed lazily from the executing assembly's major version and cached in
        /// _reportVersion. A cached value of 0 means it has not been read yet.
        /// </summary>
        public static int ReportVersion
        {
            get
            {
                if (_reportVersion == 0)
                {
                    var version = Assembly.GetExecutingAssembly().GetName().Version;
                    _reportVersion = version.Major;
                }
                return _reportVersion;
            }
        }

        /// <summary>
        /// When validation is on, the config's filtered dictionary is used as-is. Otherwise each
        /// listed report is loaded individually, and a report that throws or loads as null is
        /// silently left out.
        /// </summary>
        public static void GetReports(out Dictionary<ReportInfo, ReportSet> reports, out ListItemCollection targetReports)
        {
            if (AdHocSettings.ValidateExistingReportsInDesigner)
            {
                reports = AdHocSettings.AdHocConfig.FilteredListReportsDictionary();
            }
            else
            {
                var auxData = new ReportListAuxData();
                var config = AdHocSettings.AdHocConfig;
                var list = config.ListReports();
                reports = new Dictionary<ReportInfo, ReportSet>();
                foreach (var info in list)
                {
                    // Load options skip schema binding and template loading, which keeps this
                    // listing cheap.
                    info.LoadOptions = ReportSetLoadOptions.DoNotBindToDatabaseSchema | ReportSetLoadOptions.DoNotLoadTemplate; //not needed at this point
                    ReportSet rs;
                    try { rs = config.LoadFilteredReportSet(info, auxData); }
                    catch { rs = null; }
                    if (rs != null)
                    {
                        // An empty owner on the info is filled from the loaded set's Owner.
                        if (string.IsNullOrEmpty(info.OwnerName))
                            info.OwnerName = rs.Owner;
                        reports.Add(info, rs);
                    }
                }
            }

            // The target list starts with a not-selected entry, adds "(AUTO)" when automatic
            // subreports are allowed, then adds the full name of each report with at least one
            // non-empty drill-down key.
            targetReports = new ListItemCollection();
            targetReports.Add(new ListItem(ValueNotSelected, ""));
            if (AdHocSettings.AllowAutomaticSubreport)
                targetReports.Add(new ListItem(ManagedResources.Instance["Automatic"], "(AUTO)"));
            foreach (var item in reports)
            {
                if (item.Value.DrillDownKeys.HasNotEmptyKeys)
                    targetReports.Add(item.Key.FullName);
            }
        }

        #endregion

        /// <summary>
        /// Starts with a not-selected entry with an empty value, then adds one item per configured
        /// style key, showing the style's Name as text.
        /// </summary>
        public static ListItemCollection GetDrilDownStyleList()
        {
            var items = new ListItemCollection();

            items.Add(new ListItem(ValueNotSelected, ""));
            foreach (var styleKey in AdHocSettings.DrillDownStyle.AllKeys)
            {
                var listItem = new ListItem(AdHocSettings.DrillDownStyle.Get(styleKey).Name, styleKey);
                items.Add(listItem);
            }

            return items;
        }

        public static bool AllowModifyReport(ReportSet reportSet)
        {
            // Modification is allowed when the set is neither view-only nor locked. Admins and the
            // set's own user are always allowed.
            return (!reportSet.ViewOnly && !reportSet.IsLocked) || (AdHocSettings.CurrentUserIsAdmin || AdHocSettings.CurrentUserName == reportSet.UserName);
        }

        /// <summary>
        /// Represents the error when value is sent to the database. It is less possiable that thid date will be used in graph and calculations
        /// </summary>
        public static DateTime NullDateTime
        {
            // Delegates to DateTimeToolkit.NullDateTime.
            get { return DateTimeToolkit.NullDateTime; }
        }

        internal static PlatformType PlatformType
        {
            get
            {
                // Only agents containing "Windows NT 6.0" map to Vista, and a null agent gives
                // Other.
                if (HttpContext.Current.Request.UserAgent == null) return PlatformType.Other;
                if (HttpContext.Current.Request.UserAgent.IndexOf("Windows NT 6.0") != -1)
                    return PlatformType.Vista;
                else
                    return PlatformType.Other;
            }
        }

        internal static BrowserType BrowserType
        {
            get
            {
                // An empty or missing agent also counts as IE, as does any agent containing
                // "MSIE".
                if (string.IsNullOrEmpty(HttpContext.Current.Request.UserAgent) || HttpContext.Current.Request.UserAgent.IndexOf("MSIE") != -1)
                    return BrowserType.IE;
                else
                    return BrowserType.Other;
            }
        }

        internal static void RegisterCss(Page page, string name, Control control)
        {
            // Per-request "css" table so each stylesheet name is linked at most once per request.
            var registeredCss = RequestToolkit.PickOrCreate(
                "css",
                () => new Hashtable()
            );

            if (registeredCss[name] != null) return;

            string url = string.Format("{0}css={1}", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter, name);
            
            // The link goes into the page header unless there is no header or the app is MVC. In
            // those cases it is added to the given control instead.
            if (page.Header != null && !AdHocSettings.IsMVCApp)
                page.Header.Controls.Add(new LiteralControl(string.Format("<link href=\"{0}\" rel=\"stylesheet\" type=\"text/css\"/>", url)));
            else
                control.Controls.Add(new LiteralControl(string.Format("<link href=\"{0}\" rel=\"stylesheet\" type=\"text/css\"/>", url)));
            
            registeredCss[name] = name;
        }

        /// <summary>
        /// Create css rule if such key is not exists.
        /// The rule is rendered with RenderStyle(). If you call RenderStyle first a rule set later will not be rendered.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="key"></param>
        /// <param name="styleText"></param>
        internal static void RegisterStyle(Control control, string key, string styleText)
        {
            // Styles live in a per-request "styles" table. The first text registered for a key
            // wins, and later calls with the same key are ignored.
            var styles = RequestToolkit.PickOrCreate(
                "styles",
                () => new Hashtable()
            );

            if (styles[key] != null) return;
            
            styles.Add(key, styleText);
        }

        /// <summary>
        /// Returns rendered style tag with registered at this sesion stylesheets.
        /// </summary>
        /// <returns>A rendered &lt;style&gt; tag.</returns>
        internal static string RenderStyles()
        {
            // Returns an empty string when nothing was registered. Hashtable enumeration order is
            // not insertion order, so rules within each style tag may appear in any order.
            var result = "";
            var styles = RequestToolkit.PickExistingOrDefault<Hashtable>("styles");
            if (styles != null)
            {
                //When @import style is applied under some <style> all rules belongs to it are not applied
                StringBuilder importRules = new StringBuilder();
                StringBuilder otherRules = new StringBuilder();
                foreach (var key in styles.Keys)
                {
                    var currentStyle = styles[key].ToString();
                    // importRules collects the rules that start with "@import" and otherRules
                    // collects the rest. Each group goes into its own style tag.
                    if (currentStyle.StartsWith("@import"))
                    {
                        importRules.AppendLine().Append(currentStyle);
                    }
                    else
                    {
                        otherRules.AppendLine().Append(currentStyle);
                    }
                }

                result = string.Format("<style type=\"text/css\">\n{0}\n</style><style type=\"text/css\">\n{1}\n</style>", importRules, otherRules);
            }

            return result;
                
        }

        public static ListItem[] GetListItems(Type enumType)
        {
            // One item per enum name, with the name as the value. "None" shows the not-selected
            // text, and other names use the localized resource or, failing that, Humanize(name).
            var names = Enum.GetNames(enumType);
            var items = new ListItem[names.Length];
            int i = 0;

            foreach (var name in names)
            {
                var text = name == "None" ? ValueNotSelected : (ManagedResources.Instance[name] ?? Humanize(name));
                items[i] = new ListItem(text, name);
                i++;
            }

            return items;
        }

        #region Repeatable reports
        public static DateRef GetNextTime(DateTime date, RepeatType repeatType)
        {
            // Delegates to DateTimeToolkit.GetNextTime.
            return DateTimeToolkit.GetNextTime(date, repeatType);
        }

        [Obsolete("Use AdHocScheduler.GetScheduleAction instead")]
        public static bool CheckCondition(ReportSet reportSet)
        {
            try
            {
                // RepeatType None and any non-alert type return true. Hourly and daily alerts
                // return true only when some result that loaded OK has a formatted table with at
                // least one row.
                switch (reportSet.RepeatType)
                {
                    case RepeatType.None:
                        return true;
                    case RepeatType.AlertHourly:
                    case RepeatType.AlertDaily:
                        bool anyRows = false;
                        foreach (Database.ReportQueryExecuteResult result in reportSet.LoadData(ReportOutputOptions.Graphics | ReportOutputOptions.VisualGroups | ReportOutputOptions.Html | ReportOutputOptions.JavaScript | ReportOutputOptions.Links | ReportOutputOptions.EmbeddedReports).AllValues)
                        {
                            if (result != null && result.IsOk)
                                foreach (TableFormatResult formattedTable in result.FormattedTables)
                                    if (formattedTable.FormattedData != null && formattedTable.FormattedData.Rows.Count > 0)
                                    {
                                        anyRows = true;
                                        break;
                                    }
                            if (anyRows)
                                break;
                        }
                        return anyRows;
                    default:
                        return true;
                }
            }
            catch
            {
                // Any exception while loading data makes the condition false.
                return false;
            }
        }
        #endregion

        public static string ScrubSql(string sql)
        {
            // "--" becomes "~~", then HTML comment markers "<!--" and "-->" are restored from
            // their replaced forms.
            string scrubbedSql = sql.Replace("--", "~~").Replace("<!~~", "<!--").Replace("~~>", "-->");
            // With semicolons present, the first and last pieces must have an odd apostrophe count
            // and the middle ones an even count, as when every semicolon sits inside one quoted
            // literal. "x 'a;b;c'" passes (1, 0, 1), while "select 1; drop" throws.
            if (scrubbedSql.IndexOf(";") >= 0)
            {
                var parts = scrubbedSql.Split(';');
                for (int i = 0; i < parts.Length; i++)
                {
                    int apostropheCount = 0;
                    string part = parts[i];
                    for (int charIndex = 0; charIndex < part.Length; charIndex++) if (part[charIndex] == '\'') apostropheCount++;
                    if (i == 0 || i == parts.Length - 1)
                    {
                        if (apostropheCount % 2 == 0) throw new Exception("SQL Statement not allowed");
                    }
                    else
                    {
                        if (apostropheCount % 2 == 1) throw new Exception("SQL Statement not allowed");
                    }
                }
            }
            return scrubbedSql;
        }

        public static void MessageBox(string message)
        {
            // The message is JavaScript-encoded and written straight to the response as a script
            // that calls ReportingServices.showOk.
            string script =
                string.Format("<script type='text/javascript' language='JavaScript'>ReportingServices.showOk('{0}');</script>", HttpUtility.JavaScriptStringEncode(message));
            HttpContext.Current.Response.Write(script);
        }
    }
}
