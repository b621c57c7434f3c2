/*
 * Renders an ad hoc report set as HTML inside an ASP.NET control. CreateChildControls checks
 * filters and caps the paging interval, and OnPreRender injects styles and calls Prepare. Prepare
 * runs GenerateReportsControl, which loads data or a cached HTML string, builds one PlaceHolder
 * per report through the form, chart, map or grid renderers, and lays them out under a header and
 * footer with optional pagination. Prepare then renders that tree to _renderedReportData and
 * leaves a placeholder token in its place, which Render swaps back in before expanding image, link
 * and report templates. The grid helpers share one HtmlRenderContext, and fields such as
 * _showData, _resultFromCache, _signatureForCache and _cacheOptions carry state between the
 * stages, so the calls must run in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Table = System.Web.UI.WebControls.Table;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Represents an HTML element that renders a report.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class HtmlReportRenderer : AdHocControl
    {
        /// <summary>
        /// CSS text computed once per instance from the PDF print mode setting. GetPageBreakRow and
        /// InsertGroupHeader put it into the style attribute of rows that force a page break in
        /// printed output, so every break row in one rendering uses the same style.
        /// </summary>
        private readonly string _pageBreakStyle = PdfToolkit.GetPageBreakStyle(AdHocSettings.PdfPrintMode);
        /// <summary>
        /// Output-target flags read by almost every rendering branch: print, PDF print, Word,
        /// Excel, DHTML, cache and dashboard printing. The internal constructor replaces this
        /// default instance when a non-null options object is passed in.
        /// </summary>
        internal HtmlReportRendererOptions RenderingOptions = new HtmlReportRendererOptions();

        /// <summary>
        /// Filled by AdHocStyle.InsertStyles in OnPreRender and read by Render, which inlines them
        /// into report-only output when AddStyles is off. Both start as empty strings, so the
        /// Replace calls in Render never meet null even if OnPreRender skipped styling.
        /// </summary>
        private string _insertedStyles = "";
        private string _insertedStylesIe = "";

        /// <summary>
        /// Starts true. EnsureFiltersValidity can clear it when the filter rules are not met, and
        /// GenerateReportsControl clears it when loading returns nothing while a
        /// filters-not-specified message exists. While it is false, each report's output and
        /// finally the whole result are replaced by the parameters-required message.
        /// </summary>
        private bool _showData = true;

        /// <summary>
        /// Cached HTML string taken from LoadData on a data-cache hit. Prepare uses it as the
        /// output instead of rendering the control tree, and GenerateReportsControl sets it back to
        /// null once fresh data has been rendered and a signature is kept.
        /// </summary>
        private string _resultFromCache;
        /// <summary>
        /// Filled through the out parameter of the custom-rendering hook in RenderForm. It is reset
        /// to null at the start of each generation and again after a form is placed. Prepare treats
        /// a non-null value as the complete HTML output.
        /// </summary>
        private string _resultFromCustomRenderer;
        /// <summary>
        /// Metadata stored with a cache entry: report set XML, browsing user and tenant, filter
        /// values, and whether dashboard CSS must be registered. On a cache hit it comes from
        /// LoadData; otherwise GenerateReportsControl rebuilds it, and Prepare passes it to
        /// FusionCache.WriteToCache.
        /// </summary>
        private CacheRecordOptions _cacheOptions;
        /// <summary>
        /// Milliseconds spent in GenerateReportsControl, rounded. It stays 0 when the method
        /// returns early, for example on a cache hit or when rendering is disabled, and Prepare
        /// writes it with the cache entry.
        /// </summary>
        private int _executionTime;
        /// <summary>
        /// Report full name captured at the start of generation, so the cache write in Prepare
        /// records the name the report had when its data was loaded.
        /// </summary>
        private string _fullName;
        /// <summary>
        /// Final HTML produced by Prepare. Render puts it where the placeholder token sits in the
        /// rendered children.
        /// </summary>
        private string _renderedReportData;
        /// <summary>
        /// True when LoadData returned null. A cache hit resets it to false, and Render skips
        /// thumbnail generation while it is true.
        /// </summary>
        private bool _nullResults;
        /// <summary>
        /// The current report set, captured from AdHocContext by GenerateReportsControl. Most
        /// helpers read this field, so they only work after that method has assigned it.
        /// </summary>
        private ReportSet reportSet;

        /// <summary>
        /// Row counts of the rendered results.
        /// </summary>
        public int[] RenderedResults;

        /// <summary>
        /// Should we show data or a warning?
        /// </summary>
        [Obsolete("Use ReportSet.ShowReportParameters instead.")]
        public bool ShowDataWhenParametersBlank { get; set; }

        /// <summary>
        /// Cache signature from LoadData, kept only when data caching is on. Prepare writes
        /// rendered HTML to the cache only when this is non-empty, and a cache hit sets it to "" so
        /// the reused HTML is not written back.
        /// </summary>
        private string _signatureForCache = "";
        /// <summary>
        /// Output container created once per instance. CreateChildControls gives it an ID and mouse
        /// handlers, and Prepare puts the generated control, by then holding only the placeholder
        /// token, inside it.
        /// </summary>
        private readonly HtmlGenericControl div = new HtmlGenericControl("div");

        /// <summary>
        /// Report output options.
        /// </summary>
        public Teltera.AdHoc.ReportOutputOptions Options = ReportOutputOptions.Graphics |
                                                          ReportOutputOptions.VisualGroups |
                                                          ReportOutputOptions.Html |
                                                          ReportOutputOptions.JavaScript |
                                                          ReportOutputOptions.Links |
                                                          ReportOutputOptions.EmbeddedReports;

        /// <summary>
        /// When false, RenderHeader treats the configured header image as absent, so no image row
        /// is drawn even if the set defines an image alignment.
        /// </summary>
        internal bool ShowReportHeaderImage = true;

        /// <summary>
        /// Gets or sets the name of the sub-report within the report.
        /// </summary>
        /// <value>The name of the sub-report.</value>
        public string SubReportName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [add styles].
        /// </summary>
        /// <value><c>true</c> if [add styles]; otherwise, <c>false</c>.</value>
        public bool AddStyles { get; set; }

        /// <summary>
        /// True for any of the three print modes. It selects picture charts, removes DHTML expand
        /// and collapse images, and changes inline styles for printed output.
        /// </summary>
        private bool IsForAnyPrint
        {
            // Each flag comes from RenderingOptions, so this can change during a request, for
            // example after CreateChildControls turns on Print.
            get
            {
                return RenderingOptions.ForPrint || RenderingOptions.Print || RenderingOptions.ForHtml2PdfPrint;
            }
        }

        /// <summary>
        /// True when one named report of the set is to be rendered alone. GenerateReportsControl
        /// then ignores ReportOrder and renders only that report.
        /// </summary>
        private bool IsSubReportSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(SubReportName);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [apply item style].
        /// </summary>
        /// <value><c>true</c> if [apply item style]; otherwise, <c>false</c>.</value>
        public bool ApplyItemStyle { get; set; }

        /// <summary>
        /// Gets or sets the on mouse over script.
        /// </summary>
        /// <value>The on mouse over script.</value>
        public string OnMouseOverScript { get; set; }

        /// <summary>
        /// Gets or sets the on mouse out script.
        /// </summary>
        /// <value>The on mouse out script.</value>
        public string OnMouseOutScript { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow client sorting].
        /// </summary>
        /// <value><c>true</c> if [allow client sorting]; otherwise, false.</value>
        public bool AllowClientSorting
        {
            // Kept in RenderingOptions rather than in a field of this control, so column
            // generation and the grid, which only receive the options object, see the same value.
            get { return RenderingOptions.AllowClientSorting; }
            set { RenderingOptions.AllowClientSorting = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [report only].
        /// </summary>
        /// <value><c>true</c> if [report only]; otherwise, <c>false</c>.</value>
        public bool ReportOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [render reports].
        /// </summary>
        /// <value><c>true</c> if [render reports]; otherwise, <c>false</c>.</value>
        public bool RenderReports { get; set; }

        /// <summary>
        /// Optional override for the request parameters. Null means the live request's Params are
        /// used.
        /// </summary>
        private NameValueCollection _parameters;

        /// <summary>
        /// Gets or sets the request parameters collection.
        /// </summary>
        /// <value>The request.</value>
        public NameValueCollection Parameters
        {
            // Without an HTTP context an empty collection is returned, so callers can index it
            // without null checks. Otherwise the override wins over Request.Params, which merges
            // query string, form, cookies and server variables.
            get
            {
                if (HttpContext.Current == null)
                {
                    return new NameValueCollection();
                }
                return _parameters ?? HttpContext.Current.Request.Params;
            }
            set
            {
                _parameters = value;
            }
        }

        /// <summary>
        /// Gets or sets the results interval in rendered report (start and end).
        /// </summary>
        /// <value>The results interval.</value>
        public Interval ResultsInterval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow paging].
        /// </summary>
        /// <value><c>true</c> if [allow paging]; otherwise, <c>false</c>.</value>
        public bool AllowPaging { get; set; }

        /// <summary>
        /// Gets or sets the width of the rendered report control. 
        /// </summary>
        /// <value></value>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the rendered report control. 
        /// </summary>
        /// <value></value>
        public int Height { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is min width of the rendered report control. 
        /// </summary>
        /// <value><c>true</c> if [min width]; otherwise, <c>false</c>.</value>
        public bool MinWidth
        {
            // The checks run in a fixed order. PDF printing and instant reports never minimize, an
            // "mw" request parameter forces minimizing, and otherwise the report set's
            // MinimizeGridWidth decides. While this is true, grids and report wrapper tables are
            // not stretched to 100% width.
            get
            {
                if (RenderingOptions.ForHtml2PdfPrint)
                    return false;
                if (AdHocContext.CurrentReportSet != null && AdHocContext.CurrentReportSet.ForInstantReports)
                    return false;

                if (HttpContext.Current != null && HttpContext.Current.Request.Params["mw"] != null)
                    return true;

                return AdHocContext.CurrentReportSet != null && AdHocContext.CurrentReportSet.MinimizeGridWidth;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [auto refresh].
        /// </summary>
        /// <value><c>true</c> if [auto refresh]; otherwise, <c>false</c>.</value>
        public bool AutoRefresh { get; set; }

        /// <summary>
        /// For static targets (PDF, print, Word, Excel, no DHTML, new dashboard printing, manual
        /// print) the exception is tagged with a StaticDocument entry. The configured
        /// friendly-exception handler then turns it into a control, and can read that tag.
        /// </summary>
        internal Control CreateErrorDescriptionControl(Exception exception)
        {
            if (exception != null && (RenderingOptions.ForHtml2PdfPrint || RenderingOptions.ForPrint || RenderingOptions.ForWord || RenderingOptions.IgnoreDhtml || RenderingOptions.IsExcelRenderrer || RenderingOptions.NewDashboardPrinting || RenderingOptions.Print || RenderingOptions.PrintManual))
            {
                // Exception.Data.Add requires the key to be absent. An exception therefore passes
                // through this branch only once while a static mode is on.
                exception.Data.Add("StaticDocument", true);
            }
            return AdHocSettings.AdHocConfig.ProcessFriendlyException(exception);
        }

        /// <summary>
        /// Flattens filters into FilterEntry pairs for cache metadata: one entry for a non-empty
        /// Value and one for each non-empty item in Values. The field name is the last
        /// dot-separated part of the column with square brackets removed, so a column
        /// "[dbo].[Orders].[Status]" gives "Status".
        /// </summary>
        private static void FillValuesFromFilterCollection(FilterCollection fc, ref List<FilterEntry> valuesList)
        {
            foreach (Filter filter in fc)
            {
                // A null Value and a Value whose text is empty are both skipped, so filters
                // without a value add nothing to the cache record.
                if (filter.Value != null && !string.IsNullOrEmpty(filter.Value.ToString()))
                {
                    FilterEntry curEntry = new FilterEntry();
                    string[] labelParts = filter.Column.Split('.');
                    curEntry.Field = StringToolkit.RemoveSubstrings(labelParts[labelParts.Length - 1], new[] { "[", "]" });
                    curEntry.Value = filter.Value.ToString();
                    valuesList.Add(curEntry);
                }
                // Multi-value filters add one entry per selected value. All entries of one filter
                // repeat the same field name.
                foreach (var curVal in filter.Values)
                {
                    if (curVal != null && !string.IsNullOrEmpty(curVal.ToString()))
                    {
                        FilterEntry curEntry = new FilterEntry();
                        string[] labelParts = filter.Column.Split('.');
                        curEntry.Field = StringToolkit.RemoveSubstrings(labelParts[labelParts.Length - 1], new[] { "[", "]" });
                        curEntry.Value = curVal.ToString();
                        valuesList.Add(curEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Records what was browsed and by whom: the unmodified report set XML, the current user
        /// name, the tenant id (null becomes ""), and filter values from the set followed by those
        /// of every report.
        /// </summary>
        private static void FillCacheOptions(ref CacheRecordOptions options, ReportSet rs)
        {
            options.ReportSetXml = rs.WriteXmlWithoutAnyChanges();
            options.BrowsedByUserName = AdHocSettings.CurrentUserName;
            string tenantId = AdHocSettings.CurrentUserTenantId;
            // A missing tenant is stored as an empty string rather than null, matching the tenant
            // part of the pagination key in FillReportCacheKeys.
            if (string.IsNullOrEmpty(tenantId))
                tenantId = "";
            options.BrowsedByTenantId = tenantId;

            List<FilterEntry> filterValues = new List<FilterEntry>();
            // Set-level filters come first and each report's filters follow in report order, all
            // in one list.
            FillValuesFromFilterCollection(rs.Filters, ref filterValues);
            foreach (var curReport in rs.Reports.All)
            {
                FillValuesFromFilterCollection(curReport.Filters, ref filterValues);
            }
            options.FilterValues = filterValues.ToArray();
        }

        /// <summary>
        /// The central generation pass. It loads data, renders every report into its own
        /// PlaceHolder registered in context.ReportControls, and assembles header, layout table,
        /// footer, summary visibility and pagination into context.Result, which it returns. On a
        /// data-cache hit it returns an empty PlaceHolder and leaves the cached HTML in
        /// _resultFromCache for Prepare.
        /// </summary>
        private Control GenerateReportsControl()
        {
            // Unauthenticated users get an exception instead of output. Neither Prepare nor
            // GetDataForCache catches it, so it reaches the page.
            if (SecurityToolkit.IsUserUnauthenticated)
            {
                throw new Exception("User authentication is required.");
            }

            string sql;
            IList parameters;
            // The driver prepares a command here only so the SQL text can be checked. A null SQL
            // text is reported as an invalid license key rather than as a query problem.
            AdHocContext.Driver.PrepareSqlCommand(out sql, out parameters);
            if (sql == null)
            {
                throw new InvalidLicenseKeyException(ManagedResources.Instance["InvalidLicenseKey"]);
            }

            var context = new global::AdHoc.Controls.HtmlRenderContext();

            _executionTime = 0;
            // Start time for _executionTime, which is measured only when the method reaches its
            // end.
            DateTime renderingStart = DateTime.Now;

            reportSet = AdHocContext.CurrentReportSet;
            _fullName = reportSet.ReportFullName;

            // Collects the 1-based position and alias of every required filter that is empty.
            // EnsureFiltersValidity fills it, and GetParametersRequiredMessage lists it.
            context.EmptyRequiredFilters = new List<Pair<int, string>>();
            // Loads filter values from the request when needed and may clear _showData. This must
            // run before LoadData so the load sees the request's filter values.
            EnsureFiltersValidity(reportSet, context.EmptyRequiredFilters);
            context.EmbeddedReportSet = Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.AsEmbeddedSubreport));
            // Report-set page breaks apply only when the set is not embedded as a subreport, the
            // output is print or PDF print, and the set asks for breaks after visual groups.
            context.HasReportSetPageBreak = !context.EmbeddedReportSet && (RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint) && reportSet.PageBreakAfterVisualGroups;
            context.Result = new PlaceHolder();

            int top = reportSet.Top;
            // Top is taken from the "top" request parameter when present. A value that int.Parse
            // rejects is ignored and the set's own Top stays. Without an HTTP context the current
            // Top is used.
            string paramsTop = HttpContext.Current == null
                ? top.ToString()
                : HttpContext.Current.Request.Params["top"];
            if (paramsTop != null)
            {
                try
                {
                    top = int.Parse(paramsTop);
                }
                catch
                {
                }
            }
            // Written back so LoadData and the later Top == 0 check see the request value. A "top"
            // of 0 makes the method return before any report is rendered.
            reportSet.Top = top;

            bool invalidateInCache = true;
            string output = "";
            bool forExport = false;
            bool isLayoutPreparation = false;

            // The "output" parameter is lower-cased. Any value other than empty, "html" or "htm"
            // marks the load as an export, so "XLS" and "pdf" both set forExport.
            string queryStrinOutput = HttpContext.Current == null ? null : HttpContext.Current.Request.Params["output"];
            if (!string.IsNullOrEmpty(queryStrinOutput))
            {
                output = queryStrinOutput.ToLower();
            }

            if (!string.IsNullOrEmpty(output) && output != "html" && output != "htm")
            {
                forExport = true;
            }

            // A request whose path contains the report designer URL, compared case-insensitively,
            // is passed to LoadData as layout preparation.
            if (HttpContext.Current != null && (!string.IsNullOrEmpty(HttpContext.Current.Request.Url.AbsolutePath))
                && HttpContext.Current.Request.Url.AbsolutePath.ToLower().Contains(AdHocSettings.ReportDesignerUrl.ToLower()))
            {
                isLayoutPreparation = true;
            }

            StringBuilder paginationKey = new StringBuilder();
            StringBuilder htmlCacheKey = new StringBuilder();
            // FillReportCacheKeys fills both key builders and may switch invalidation on or off.
            // The pagination key is also the prefix of the HTML cache key, and the return value
            // says whether the HTML cache may be used.
            bool useHtmlCache = FillReportCacheKeys(ref invalidateInCache, ref output, paginationKey, htmlCacheKey);
            // The requested interval is handed to the report set as a volatile option so data
            // loading can take the requested page into account.
            reportSet.SetVolatileOption(StandardVolatileOption.ResultsInterval, ResultsInterval);

            #region Report set handling

            List<Field> linkFields = new List<Field>();
            Report detail = reportSet.ExistingDetailOrNull;
            // With template HTML and a detail report, every master flag is cleared during loading,
            // and linkFields remembers which fields had it so they can be restored right after
            // LoadData.
            if (!string.IsNullOrEmpty(reportSet.TemplateHtml) && detail != null)
            {
                foreach (Field field in detail.Fields)
                {
                    if (field.Master)
                    {
                        linkFields.Add(field);
                    }
                    field.Master = false;
                }
            }

            string cacheSignature = "";
            string cacheData = "";
            object cachedResults = null;
            _cacheOptions = null;
            ReportSetResults results = new ReportSetResults();
            // JSON output is always added to the report's options. Chart-to-picture is added for
            // every print mode and for Word output that is not Excel, so those targets get image
            // charts.
            if (_showData)
            {
                // Pagination key will be stored in cache so that we can paginate results without running the query again...
                var processingOptions =
                    (Options
                     | ReportOutputOptions.Json |
                     ((IsForAnyPrint ||
                       (RenderingOptions.ForWord && !RenderingOptions.IsExcelRenderrer)
                           ? ReportOutputOptions.Chart2Picture
                           : 0)
                         )
                    );
                // LoadData can return null and put a cached HTML string in cachedResults.
                // cacheSignature is the key under which freshly rendered HTML may be stored later,
                // and _cacheOptions receives the metadata of the cached entry.
                results = reportSet.LoadData(processingOptions, useHtmlCache, invalidateInCache, forExport, isLayoutPreparation, out cacheSignature, out cacheData, out cachedResults, out _cacheOptions, htmlCacheKey.ToString(), paginationKey.ToString(), false);

                // A null result combined with a configured filters-not-specified message becomes
                // an empty result set with data hidden. The message then appears instead of a
                // report-not-found text.
                if (results == null && !string.IsNullOrEmpty(reportSet.FiltersNotSpecifiedMsg))
                {
                    results = new ReportSetResults();
                    _showData = false;
                }
            }

            // Restores the master flags cleared before loading, so the rendering code below sees
            // the fields as designed.
            foreach (Field field in linkFields)
            {
                field.Master = true;
            }

            Report[] orderedReports;
            // A named subreport renders alone, and an unknown name gives a null entry that the
            // render loop skips. Otherwise reports follow ReportOrder: names absent from the set
            // are skipped, reports not listed are not rendered, and a repeated name is processed
            // again and replaces its earlier container.
            if (IsSubReportSpecified)
            {
                orderedReports = new[] { reportSet[SubReportName] };
            }
            else
            {
                var orderedReportsList = new List<Report>();
                for (var i = 0; i < reportSet.ReportOrder.Count; i++)
                {
                    foreach (var report in reportSet.Reports.All)
                    {
                        if (report.Name == reportSet.ReportOrder[i])
                        {
                            orderedReportsList.Add(report);
                        }
                    }
                }
                orderedReports = orderedReportsList.ToArray();
            }

            // The set-level filters are written as tab-indented XML. The text is passed to the
            // custom form renderer in RenderForm as the applied filters.
            string appliedFilters;
            using (var sw = new StringWriter())
            using (var xw = new XmlTextWriter(sw))
            {
                xw.Formatting = Formatting.Indented;
                xw.Indentation = 1;
                xw.IndentChar = '\t';
                reportSet.Filters.WriteXml(xw, true, true);
                appliedFilters = sw.ToString();
            }

            // Row counts are collected only from results with exactly one formatted table. When
            // none qualify, RenderedResults keeps whatever value it had before.
            List<int> resultsCounts = new List<int>();
            _nullResults = false;
            if (results != null)
            {
                foreach (ReportQueryExecuteResult executeResult in results.AllValues)
                {
                    if (executeResult.FormattedTables != null && executeResult.FormattedTables.Count == 1 && executeResult.FormattedTables[0] != null && executeResult.FormattedTables[0].FormattedData != null)
                        resultsCounts.Add(executeResult.FormattedTables[0].FormattedData.Rows.Count);
                }
            }
            else
            {
                _nullResults = true;
            }
            if (resultsCounts.Count > 0)
                RenderedResults = resultsCounts.ToArray();

            // Cache-hit condition: data caching is enabled, LoadData produced no results, and a
            // cached value came back.
            bool skipDataFromCache = AdHocSettings.DataCacheInterval > 0 && results == null && cachedResults != null;

            #endregion

            // Hidden filters that are not drill-down filters are removed from every report and
            // from the set, iterating backwards so RemoveAt does not shift indexes not yet
            // visited. This runs after LoadData and after appliedFilters was written, so only
            // later steps, including the cache metadata below, see the reduced filter lists.
            foreach (var report in reportSet.Reports.All)
            {
                for (int i = report.Filters.Count - 1; i >= 0; i--)
                {
                    if (report.Filters[i].Hidden && !report.Filters[i].GetIsDDFilter())
                    {
                        report.Filters.RemoveAt(i);
                    }
                }
            }
            for (int i = reportSet.Filters.Count - 1; i >= 0; i--)
            {
                if (reportSet.Filters[i].Hidden && !reportSet.Filters[i].GetIsDDFilter())
                {
                    reportSet.Filters.RemoveAt(i);
                }
            }

            _resultFromCustomRenderer = null;

            // On a cache hit no controls are built. The cached HTML goes to Prepare through
            // _resultFromCache, and emptying the signature keeps Prepare from writing the same
            // HTML back to the cache.
            if (skipDataFromCache)
            {
                _signatureForCache = "";
                _resultFromCache = (string)cachedResults;
                _nullResults = false;
                return new PlaceHolder();
            }

            // Cache metadata is rebuilt for fresh results. If building it throws, the record keeps
            // whatever was filled before the failure, with the report set XML set to an empty
            // string.
            _cacheOptions = new CacheRecordOptions();
            try
            {
                FillCacheOptions(ref _cacheOptions, reportSet);
            }
            catch
            {
                _cacheOptions.ReportSetXml = "";
            }

            // With RenderReports off or Top 0, an empty result is returned after filters and cache
            // metadata have been prepared. _executionTime stays 0 in that case.
            if (!RenderReports || reportSet.Top == 0)
            {
                return context.Result;
            }

            // Maps each report name to its output PlaceHolder. GenerateReportTable, the dashboard
            // path or the form branch later put these containers on the page.
            context.ReportControls = new Hashtable(3);
            string reportSetTitle = "";
            // A failure while expanding the title is shown as an error control at the top of the
            // result, but rendering goes on with an empty title.
            try
            {
                reportSetTitle = reportSet.ProcessedTitle;
            }
            catch (Exception ex)
            {
                context.Result.Controls.Add(CreateErrorDescriptionControl(ex));
            }

            // When a logo image is produced, it is registered with the response server and its
            // file id kept. The grid, chart, map and header renderers add a linked image tag
            // whenever LogoId is set.
            System.Drawing.Image logo = Report.GenerateLogoImage(false, reportSet.ReportSetType != ReportSetType.ReportDesigner);
            context.LogoId = null;
            if (logo != null)
            {
                context.LogoId = Teltera.AdHoc.ResponseServer.Add(new ImageContentGenerator(logo));
            }

            var interval = ResultsInterval;

            // ResultAccumulator is the 1-based position of the next result row across all reports,
            // and ProcessPagination advances it. HideSummary starts true and is cleared when a
            // summary report has rows on the requested page.
            context.ResultAccumulator = 1;
            context.HideSummary = true;

            PlaceHolder lastContainer = null;
            // Charts are rendered as pictures for non-interactive targets (no animation, print,
            // Excel, Word, PDF) and while the scheduler runs.
            reportSet.IsRenderingToPicture = RenderingOptions.WithoutJsAnimation || RenderingOptions.ForPrint || RenderingOptions.IsExcelRenderrer || RenderingOptions.ForWord || RenderingOptions.ForHtml2PdfPrint || AdHocContext.SchedulerExecuting;

            bool isFormRendered = false;
            // Sum of the known full record counts of all reports. When it is positive, it replaces
            // the accumulator as the record count for pagination.
            context.FullRecordsNumber = 0;

            // Every report that exists, is not hidden and has a result gets a fresh PlaceHolder in
            // ReportControls before any rendering branch runs. A report that ends up showing only
            // an error or a message therefore still keeps its place in the layout, unless
            // RenderChart removes it.
            foreach (Report currentReport in orderedReports)
            {
                if (currentReport != null && !currentReport.HideInRender)
                {
                    context.ProcessedReport = currentReport;
                    currentReport.IsPdfPrint = RenderingOptions.ForHtml2PdfPrint;
                    context.ExecuteResult = results[currentReport.Name];
                    if (context.ExecuteResult != null)
                    {
                        // The full record count is known only for grids: FullRowsNumber for a
                        // non-inverted grid, or the row count of the single table of an inverted
                        // grid. -1 means unknown, and ProcessPagination or RenderForm may fill it
                        // in later.
                        context.CurrentReportFullRecordsNumber = -1;
                        if (currentReport.IsGrid)
                        {
                            if (!currentReport.InvertApplied && currentReport.FullRowsNumber.HasValue)
                            {
                                context.CurrentReportFullRecordsNumber = currentReport.FullRowsNumber.Value;
                            }
                            else if (currentReport.InvertApplied && context.ExecuteResult.FormattedTables != null && context.ExecuteResult.FormattedTables.Count == 1)
                            {
                                context.CurrentReportFullRecordsNumber = context.ExecuteResult.FormattedTables[0].FormattedData.Rows.Count;
                            }
                        }
                        // Only known positive counts are added to FullRecordsNumber, so an unknown
                        // -1 or an empty report does not lower the total used for pagination.
                        if (context.CurrentReportFullRecordsNumber > 0)
                        {
                            context.FullRecordsNumber += context.CurrentReportFullRecordsNumber;
                        }
                        context.ReportOutputContainer = new PlaceHolder();
                        lastContainer = context.ReportOutputContainer;
                        // A repeated report name replaces the earlier container, because
                        // Hashtable.Add would throw on a duplicate key.
                        if (context.ReportControls.ContainsKey(currentReport.Name))
                        {
                            context.ReportControls.Remove(currentReport.Name);
                        }
                        context.ReportControls.Add(currentReport.Name, context.ReportOutputContainer);

                        // When forms are licensed, a custom renderer may take the report over
                        // completely. A rendered form skips every other branch for this report.
                        if (License.Current.FormsAllowed)
                        {
                            isFormRendered = RenderForm(context, appliedFilters);

                            if (isFormRendered)
                            {
                                continue;
                            }
                        }

                        // A failed query shows its error in the report's slot, and the report gets
                        // no chart, map or grid.
                        if (!context.ExecuteResult.IsOk)
                        {
                            context.ReportOutputContainer.Controls.Add(CreateErrorDescriptionControl(context.ExecuteResult.Exception));
                            continue;
                        }

                        // Empty detail reports get a message: the parameters-required text while
                        // data is hidden, the stored-procedure prompt when some filters are
                        // unspecified, otherwise the configured empty-report string or the default
                        // zero-results text. Execution falls through to the branches below
                        // afterwards.
                        if (context.ExecuteResult.Report.IsDetail)
                        {
                            if (context.ExecuteResult.FormattedTables.Count < 1 || context.ExecuteResult.FormattedTables[0].FormattedData.Rows.Count == 0)
                            {
                                if (!_showData)
                                {
                                    context.ReportOutputContainer.Controls.Clear();
                                    context.ReportOutputContainer.Controls.Add(new LiteralControl(GetParametersRequiredMessage(reportSet.FilterValue, context.EmptyRequiredFilters, reportSet.FiltersNotSpecifiedMsg)));
                                }
                                else
                                {
                                    context.ReportOutputContainer.Controls.Add(currentReport.SomeFiltersNotSpecified
                                        ? new LiteralControl(ManagedResources.Instance["SpecifyValuesForYourStoredProcedureParametersInTheFiltersTab"])
                                        : new LiteralControl(AdHocSettings.EmptyReportString ?? ManagedResources.Instance["ZeroGridResults"]));
                                }
                            }
                        }

                        // Dispatch order: a chart type name makes a chart, otherwise a map,
                        // otherwise a grid when at least one formatted table exists. RenderChart
                        // returns false when it has already placed a zero-results message or an
                        // error.
                        if (!string.IsNullOrEmpty(context.ExecuteResult.Report.ChartTypeName))
                        {
                            if (!RenderChart(context, results))
                                continue;
                        }
                        else if (context.ExecuteResult.Report.IsMap)
                        {
                            RenderMap(context);
                        }
                        else if (context.ExecuteResult.IsOk && context.ExecuteResult.FormattedTables.Count != 0)
                        {
                            // FilterGrid first trims tables by chart breadcrumbs for static
                            // output, then RenderGridReport builds the grid from what remains.
                            if (_showData)
                            {
                                FilterGrid(context);
                                RenderGridReport(context, interval);
                            }

                            // Grid output is wrapped in a div carrying the report's CSS class.
                            // When data is hidden, the wrapped output is replaced by the
                            // parameters-required message.
                            if (!_showData || context.ReportOutputContainer.Controls.Count > 0)
                            {
                                LiteralControl lc = new LiteralControl();
                                lc.Text = string.Format("<div class='{0}'>", Teltera.AdHoc.AdHocStyle.GetReportCssClass(currentReport));
                                context.ReportOutputContainer.Controls.AddAt(0, lc);

                                lc = new LiteralControl();
                                lc.Text = string.Format("</div>");
                                context.ReportOutputContainer.Controls.Add(lc);

                                if (!_showData)
                                {
                                    context.ReportOutputContainer.Controls.Clear();
                                    context.ReportOutputContainer.Controls.Add(new LiteralControl(GetParametersRequiredMessage(reportSet.FilterValue, context.EmptyRequiredFilters, reportSet.FiltersNotSpecifiedMsg)));
                                }
                            }
                        }
                    }
                }
            }

            // After all reports: hidden data replaces the whole result with one message, an empty
            // ReportControls gives the report-not-found text, and otherwise header, body and
            // footer are assembled.
            if (!_showData)
            {
                string message = GetParametersRequiredMessage(reportSet.FilterValue, context.EmptyRequiredFilters, reportSet.FiltersNotSpecifiedMsg);
                context.Result.Controls.Clear();
                context.Result.Controls.Add(new LiteralControl(message));
            }
            else if (context.ReportControls.Count == 0)
            {
                context.Result.Controls.Add(new LiteralControl(ManagedResources.Instance["js_ReportNotFound"]));
            }
            else
            {
                // The logo link goes into the last report's container before the header table is
                // added to the result.
                RenderHeader(context, lastContainer, reportSetTitle);

                // Non-designer sets take the dashboard path, which requires a dashboard license.
                // Designer sets use the layout table, unless the last processed report was a form;
                // then every container is added directly in Hashtable key order.
                if (reportSet.ReportSetType != ReportSetType.ReportDesigner)
                {
                    RenderLicErrorDashboardControls(context);
                }
                else if (!isFormRendered)
                {
                    context.Result.Controls.Add(GenerateReportTable(reportSet, context.ReportControls, false));
                }
                else
                {
                    foreach (var value in context.ReportControls.Keys)
                    {
                        context.Result.Controls.Add((Control)context.ReportControls[value]);
                    }
                }

                RenderFooter(context.Result);
            }

            // The logo is added only when RenderingOptions asks for it and a request exists.
            if (RenderingOptions.ShowLogo && HttpContext.Current != null)
            {
                context.Result.Controls.Add(Utility.GenerateLogo("300"));
            }

            // Record count for paging: ResultAccumulator - 1 rows were counted by
            // ProcessPagination, and FullRecordsNumber replaces that when any report knew its full
            // count. For example, an accumulator of 101 gives 100 records.
            var numberOfRecordsToPaging = context.ResultAccumulator - 1;
            if (context.FullRecordsNumber > 0)
            {
                numberOfRecordsToPaging = context.FullRecordsNumber;
            }

            // When no summary report had rows on the page, the control with ID Summary-contentRow
            // is found and its parent chain walked up to the first HtmlTableRow, which is hidden.
            // If no such row exists, nothing is hidden.
            if (context.HideSummary)
            {
                var columnWithSummaryTitle = Utility.FindControlByID(context.Result.Controls, "Summary-contentRow");
                while (columnWithSummaryTitle != null)
                {
                    if (columnWithSummaryTitle is HtmlTableRow)
                    {
                        columnWithSummaryTitle.Visible = false;
                        break;
                    }
                    columnWithSummaryTitle = columnWithSummaryTitle.Parent;
                }
            }

            // resultCount parameter is used to force the paginator to use the correct number of pages: how many results should we show on the page...
            if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Params != null)
            {
                // A "resultCount" request parameter overrides the record count computed above. A
                // value that int.Parse rejects is ignored.
                var resultsCountParameter = HttpContext.Current.Request.Params["resultCount"];
                if (resultsCountParameter != null)
                {
                    try
                    {
                        numberOfRecordsToPaging = int.Parse(resultsCountParameter);
                    }
                    catch
                    {

                    }
                }
            }

            // paginator
            if (reportSet.UsePaginationInWebView
                && !Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.PreventPagination))
                && AllowPaging
                && numberOfRecordsToPaging > reportSet.ItemsPerPageForRendering)
            {
                // Pagination controls appear only when the set uses web pagination, no volatile
                // option prevents it, paging is allowed, and there are more records than one page
                // holds. For example, 95 records at 20 per page qualify, 20 records at 20 per page
                // do not.
                RenderPaginationControls(context.Result, numberOfRecordsToPaging);
            }

            // Keeps the fresh signature so Prepare will store the rendered HTML, and clears
            // _resultFromCache so Prepare renders the new tree instead of reusing cached text.
            if (AdHocSettings.DataCacheInterval > 0 && !string.IsNullOrEmpty(cacheSignature))
            {
                _signatureForCache = cacheSignature;
                _resultFromCache = null;
            }

            // Elapsed milliseconds, rounded, from renderingStart to the end of generation.
            _executionTime = (int)Math.Round(System.DateTime.Now.Subtract(renderingStart).TotalMilliseconds);

            return context.Result;
        }

        /// <summary>
        /// Make a grid to use as a filter.
        /// </summary>
        /// <param name="context">The context.</param>
        private void FilterGrid(global::AdHoc.Controls.HtmlRenderContext context)
        {
            // Works only with the NodePath breadcrumb list that RenderChart extracts from
            // visualization properties. Without breadcrumbs the tables are left untouched.
            if (context.BreadcrumbsMask.Count == 0)
                return;

            // Trimming applies only to static targets: print, PDF print, Word and Excel.
            if (!(RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint || RenderingOptions.ForWord || RenderingOptions.IsExcelRenderrer))
                return;

            // Tables are visited backwards so RemoveAt does not shift the tables still to check.
            for (int i = context.ExecuteResult.FormattedTables.Count - 1; i >= 0; i--)
            {
                List<string> mask = new List<string>();
                List<string> removeBcsSoonMask = new List<string>();
                // Indexes of the visible fields in field order, so breadcrumb position k maps to
                // field originIndices[k]. For example, fields A (hidden), B, C give [1, 2].
                var originIndices = context.ProcessedReport.Fields.ToArray().Select((field, index) => new { Field = field, Index = index }).Where(x => x.Field.Visible).Select(t => t.Index).ToList();
                // Breadcrumb entries whose field is a master go to removeBcsSoonMask, which must
                // match the start of the table name; the others go to mask and must equal the
                // row's cell values.
                for (int k = 0; k < originIndices.Count && k < context.BreadcrumbsMask.Count; k++)
                {
                    if (context.ProcessedReport.Fields[originIndices[k]].Master)
                    {
                        removeBcsSoonMask.Add(context.BreadcrumbsMask[k]);
                    }
                    else
                    {
                        mask.Add(context.BreadcrumbsMask[k]);
                    }
                }

                var aGrid = context.ExecuteResult.FormattedTables[i];
                // The master breadcrumbs are joined with ", " and compared with the start of the
                // table's name. With no master entries the joined text is empty, and every name
                // starts with it.
                if (!aGrid.FormattedData.Name.StartsWith(string.Join(", ", removeBcsSoonMask.ToArray())))
                {
                    context.ExecuteResult.FormattedTables.RemoveAt(i);
                    continue;
                }
                for (int j = aGrid.FormattedData.Rows.Count - 1; j >= 0; j--)
                {
                    bool foundMismatch = false;
                    for (int k = 0; k < mask.Count; k++)
                    {
                        // The compared column index is shifted down by the number of master
                        // entries. For example, with visible fields at 0, 1, 2 and one master
                        // entry, mask[0] is compared with column originIndices[1] - 1 = 0.
                        if (!aGrid.FormattedData.Rows[j][originIndices[k + removeBcsSoonMask.Count] - removeBcsSoonMask.Count].Equals(mask[k]))
                        {
                            foundMismatch = true;
                            break;
                        }
                    }
                    if (foundMismatch)
                    {
                        // Rows with any mismatch are removed, iterating backwards so the remaining
                        // indexes stay valid.
                        aGrid.FormattedData.Rows.RemoveAt(j);
                    }
                }
                // A table left with no rows is dropped as well, so later rendering never sees an
                // empty grid from this filter.
                if (aGrid.FormattedData.Rows.Count == 0)
                {
                    context.ExecuteResult.FormattedTables.RemoveAt(i);
                }
            }
        }

        private void EnsureFiltersValidity(ReportSet rs, List<Pair<int, string>> missingFiltersContainer)
        {
            // Filter values are read from request parameters on the first load, or on a postback
            // when the set has no filters yet.
            if (!Utility.PageIsPostBack(Page) || rs.Filters.Count == 0)
            {
                FiltersToolkit.LoadFiltersFromQuery(rs, Parameters);
            }

            // Obsolete switch. When blank parameters should not show data and filters exist, data
            // is shown only if at least one filter converts to true.
            if (!ShowDataWhenParametersBlank && rs.Filters.Count > 0)
            {
                _showData = false;
                foreach (Filter filter in rs.Filters)
                {
                    if ((bool)filter)
                    {
                        _showData = true;
                        break;
                    }
                }
            }

            // Rules by FilterValue: All needs every filter set, AtLeastOne needs any, TheFirst and
            // TheFirstTwo need the first one or two filters set. An empty collection passes All
            // and fails the other three.
            bool filtersSatisfied = true;
            var filterCollection = rs.Filters;
            switch (rs.FilterValue)
            {
                case FilterValue.All:
                    foreach (Filter filter in filterCollection)
                    {
                        if (!(bool)filter)
                        {
                            filtersSatisfied = false;
                            break;
                        }
                    }
                    break;
                case FilterValue.AtLeastOne:
                    filtersSatisfied = false;
                    foreach (Filter filter in filterCollection)
                    {
                        if ((bool)filter)
                        {
                            filtersSatisfied = true;
                            break;
                        }
                    }
                    break;
                case FilterValue.TheFirst:
                    filtersSatisfied = filterCollection.Count > 0 && (bool)filterCollection[0];
                    break;
                case FilterValue.TheFirstTwo:
                    filtersSatisfied = filterCollection.Count > 1 && (bool)filterCollection[0] && (bool)filterCollection[1];
                    break;
                // Under None only required filters matter: each unset one fails the check and is
                // recorded with its 1-based position and top-level alias. With a null container,
                // as in the call from CreateChildControls, nothing is checked and the rule passes.
                case FilterValue.None:
                    {
                        if (missingFiltersContainer != null)
                        {
                            for (int i = 0; i < filterCollection.Count; i++)
                            {
                                Filter curFilter = filterCollection[i];
                                if (curFilter.Required && !(bool)curFilter)
                                {
                                    filtersSatisfied = false;
                                    string curName = curFilter.GetTopLevelAlias;
                                    // Position i + 1 is 1-based, so the first filter appears as
                                    // "#1" in the parameters-required message.
                                    missingFiltersContainer.Add(new Pair<int, string>(i + 1, curName));
                                }
                            }
                        }
                        break;
                    }
            }
            // A failed rule only ever clears _showData here. A passing rule leaves the value set
            // by the earlier steps.
            if (!filtersSatisfied)
            {
                _showData = false;
            }
        }

        private void RenderLicErrorDashboardControls(global::AdHoc.Controls.HtmlRenderContext context)
        {
            // Dashboard layout path for non-designer sets. Without a dashboard license it throws
            // instead of rendering.
            if (License.Current.DashboardAllowed)
            {
                Utility.RegisterStyle(this, "DashboardsCss", AdHocSettings.DashboardsCss);
                // Marks the cache record so that Prepare registers the dashboard CSS again when
                // this HTML is later served from the cache.
                _cacheOptions.RegisterDashboardCss = true;
                string expiredMessage = "";
                Bitmap expiredMessageImg = null;
                // With an expired key, an embedded image is loaded. A missing resource stream
                // leaves the image null, and then no expiry message is produced.
                if (Utility.KeyIsExpired())
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.AdExpired.png"))
                    {
                        if (stream != null)
                        {
                            expiredMessageImg = new Bitmap(stream);
                        }
                    }
                }
                string expiredMessageFid = "";
                if (expiredMessageImg != null)
                {
                    // The image is registered with the response server, and the returned file id
                    // builds the image URL.
                    expiredMessageFid = Teltera.AdHoc.ResponseServer.Add(new ImageContentGenerator(expiredMessageImg));
                }
                if (!string.IsNullOrEmpty(expiredMessageFid))
                {
                    expiredMessage = string.Format("<a href='{1}'><h1 style='color:gray;'><img border=0 src='{0}'/></h1></a>", AdHocSettings.ResponseServerWithDelimiter + "fid=" + expiredMessageFid, "http://www.reports-vendor.example/Site/Index.aspx?utm_source=FT-" + License.Current.LicenseKey.CompanyName);
                }
                if (!string.IsNullOrEmpty(expiredMessage))
                {
                    context.Result.Controls.Add(new LiteralControl(expiredMessage));
                }
                // The expiry message, when present, appears both above and below the report layout
                // table.
                context.Result.Controls.Add(GenerateReportTable(reportSet, context.ReportControls, true));

                if (!string.IsNullOrEmpty(expiredMessage))
                {
                    context.Result.Controls.Add(new LiteralControl(expiredMessage));
                }
            }
            else
            {
                throw new Exception(ManagedResources.Instance["DashboardExtensionsRequiredReport"]);
            }
        }

        private bool RenderForm(global::AdHoc.Controls.HtmlRenderContext context, string appliedFilters)
        {
            bool performedCustomRendering;
            try
            {
                // Offers the report, its result and the applied filters XML to the configured
                // custom renderer. Any exception from the hook counts as not rendered, and the
                // report then goes through the normal branches.
                performedCustomRendering = AdHocSettings.AdHocConfig.PerformCustomRendering(context.ProcessedReport, context.ExecuteResult, appliedFilters, RenderingOptions.Print, out _resultFromCustomRenderer);
                // When the record count is still unknown, it is taken from the formatted source
                // rows, so pagination also counts the rows of a custom-rendered report.
                if (context.CurrentReportFullRecordsNumber < 0 && context.ExecuteResult != null && context.ExecuteResult.FormattedTables != null && context.ExecuteResult.FormattedTables.FormattedSource != null)
                {
                    context.CurrentReportFullRecordsNumber = context.ExecuteResult.FormattedTables.FormattedSource.Rows.Count;
                    context.FullRecordsNumber += context.CurrentReportFullRecordsNumber;
                }
            }
            catch
            {
                performedCustomRendering = false;
            }
            if (performedCustomRendering)
            {
                // A page header is added only for interactive, non-exported output: the parent set
                // must exist with a page header, Print must be off and no "output" parameter may
                // be present.
                if (!context.ProcessedReport.ParentReportSetEmpty && !string.IsNullOrEmpty(context.ProcessedReport.ParentReportSet.PageHeader) && !RenderingOptions.Print && Parameters["output"] == null)
                {
                    // Time stamp is UTC shifted by the configured hour offset. Each token is
                    // replaced only in its capitalized and lower-case spellings, so "[DATE]" would
                    // stay as written. [PageNumber] becomes "1", [TotalPages] "#", and times use
                    // "HH:mm tt".
                    DateTime timestamp = DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset);
                    string headerHtml = context.ProcessedReport.ParentReportSet.PageHeader
                        .Replace("[PageNumber]", "1")
                        .Replace("[pagenumber]", "1")
                        .Replace("[Date]", timestamp.ToShortDateString())
                        .Replace("[date]", timestamp.ToShortDateString())
                        .Replace("[Time]", timestamp.ToString("HH:mm tt"))
                        .Replace("[time]", timestamp.ToString("HH:mm tt"))
                        .Replace("[totalpages]", "#")
                        .Replace("[TotalPages]", "#");
                    headerHtml = StringToolkit.ProcessResponseText(headerHtml);
                    // AddAt(0) places the header before everything already in the result,
                    // including earlier error controls.
                    context.Result.Controls.AddAt(0, new LiteralControl(headerHtml));
                }

                // Hidden data still replaces the form output with the parameters-required message,
                // as for every other report type.
                if (!_showData)
                {
                    context.ReportOutputContainer.Controls.Clear();
                    context.ReportOutputContainer.Controls.Add(new LiteralControl(GetParametersRequiredMessage(reportSet.FilterValue, context.EmptyRequiredFilters, reportSet.FiltersNotSpecifiedMsg)));
                }
                else
                {
                    // Form HTML is wrapped in a div with a fixed class so it can be styled apart
                    // from grid output.
                    context.ReportOutputContainer.Controls.Add(new LiteralControl(string.Format("<div class=\"teltera-form\">{0}</div>", _resultFromCustomRenderer)));
                }
                // Cleared so Prepare does not take this single form's HTML as the whole page
                // output.
                _resultFromCustomRenderer = null;
                return true;
            }

            return false;
        }

        private void RenderPaginationControls(PlaceHolder result, int totalRecords)
        {
            // Builds a two-row table. The first row holds record-range links with "..." gaps, and
            // the second holds item count, first and previous buttons, a page number box, "of N",
            // and next and last buttons.
            HtmlTable pagination = new HtmlTable();
            pagination.Attributes.Add("class", "horrPaginationTable");
            result.Controls.Add(pagination);

            // Pages = ceiling(total / per page); for example, 95 records at 20 per page give 5
            // pages.
            int pagesCount = (int)Math.Ceiling(totalRecords / ((double)reportSet.ItemsPerPageForRendering));
            string name = reportSet.ReportNameSafe;
            string category = reportSet.ReportCategorySafe;
            string reportCategoryDelimiter = AdHocSettings.CategoryCharacter.ToString().Replace("\\", "\\\\");
            string reportFullName = string.IsNullOrEmpty(name) ? "" : (string.IsNullOrEmpty(category) ? "" : category.Replace("\\", "\\\\") + reportCategoryDelimiter) + name;
            reportFullName = reportFullName.Replace("'", "\\'");

            HtmlTableRow numbersRow;
            pagination.Rows.Add(numbersRow = new HtmlTableRow());
            HtmlTableCell pagesArea;
            numbersRow.Cells.Add(pagesArea = new HtmlTableCell());

            // Zero-based page numbers, where -1 marks a gap that is drawn as a floating "..."
            // span.
            var pageNumbers = GetVisiblePages(pagesCount);

            for (int i = 0; i < pageNumbers.Count; i++)
            {
                int pageNum = pageNumbers[i];
                if (pageNum != -1)
                {
                    AddPageLink(pageNum, pagesArea, totalRecords, reportSet, reportFullName);
                }
                else
                {
                    HtmlGenericControl dots = new HtmlGenericControl("span");
                    dots.Style["float"] = "left";
                    dots.Style["padding-right"] = "16px";
                    dots.InnerText = "...";
                    pagesArea.Controls.Add(dots);
                }
            }

            pagination.Rows.Add(numbersRow = new HtmlTableRow());
            numbersRow.Cells.Add(pagesArea = new HtmlTableCell());

            // Zero-based current page from the interval start; for example, start 41 at 20 per
            // page gives page 2, shown as 3.
            var curPageNum = (ResultsInterval.Start - 1) / reportSet.ItemsPerPageForRendering;

            // The controls below are raw HTML strings. First and last always link, the previous
            // button's onclick is empty on the first page, and next's is empty on the last page.
            var recNum = "<span style=\"float:left; font-size:16px; font-style:italic; margin-right:10px;\">" + totalRecords.ToString() + " items</span>";
            //to first
            var toFirst = "<div class=\"iz-pagelink-direction-btn\" onclick=\"javascript:" + GetPageButtonLink(1, reportSet.ItemsPerPageForRendering, totalRecords, reportFullName, reportSet) + "\" style=\"float:left; width:22px; height:25px; cursor:pointer; font-size:9px; line-height:22px; text-align:center; margin-right:10px; background-color:#EFEFEF;\">&lt;&lt;</div>";
            //prev
            var prev = "<div class=\"iz-pagelink-direction-btn\" onclick=\"" + (curPageNum > 0 ? "javascript:" + GetPageButtonLink((curPageNum - 1) * reportSet.ItemsPerPageForRendering + 1, curPageNum * reportSet.ItemsPerPageForRendering, totalRecords, reportFullName, reportSet) : "") + "\" style=\"float:left; width:22px; height:25px; cursor:pointer; font-size:9px; line-height:22px; text-align:center; margin-right:10px; background-color:#EFEFEF;\">&lt;</div>";

            // Client script for the page box. It clamps the typed value to 1..pagesCount and turns
            // it into a record range, so 3 at 20 per page gives 41-60. The range is spliced in by
            // passing quoted JavaScript fragments as from and to, which GetPageButtonLink formats
            // into its call.
            var pageNumber = "var val = this.value; if (val < 1) {val = 1;} if (val > " + pagesCount.ToString()
                             + ") {val = " + pagesCount.ToString() + " ;} var startRecord = ((val - 1) * "
                             + reportSet.ItemsPerPageForRendering.ToString() + ") + 1;";
            pageNumber += "var finishRecord = startRecord + " + reportSet.ItemsPerPageForRendering.ToString() + " - 1;";
            pageNumber += GetPageButtonLink("' + startRecord + '", "' + finishRecord + '", totalRecords, reportFullName, reportSet);
            // Only Enter (key code 13) triggers the jump; other keys return early. Braces around
            // the script are doubled because the text passes through string.Format.
            var enterPageNumber = string.Format("<input class=\"iz-pagelink-exact-page-input\" data-pages-count=\"{2}\" data-items-per-page=\"{3}\" type=\"text\" value=\"{0}\" onkeydown=\"javascript:var kc=event.keyCode||event.which;if(kc!=13){{return;}} {1}\" style=\"float:left; width:40px; border:solid 1px #D4D4D4; height:21px; margin-right: 10px;\"/>", curPageNum + 1, pageNumber, pagesCount, reportSet.ItemsPerPageForRendering);

            //pages count
            var numOfPages = "<span style=\"float:left; font-size: 16px; margin-right:10px;\"> of " + pagesCount.ToString() + "</span>";
            //next
            var next = "<div class=\"iz-pagelink-direction-btn\" onclick=\"" + (curPageNum < pagesCount - 1 ? "javascript:" + GetPageButtonLink((curPageNum + 1) * reportSet.ItemsPerPageForRendering + 1, (curPageNum + 2) * reportSet.ItemsPerPageForRendering, totalRecords, reportFullName, reportSet) : "") + "\" style=\"float:left; width:22px; height:25px; cursor:pointer; font-size:9px; line-height:22px; text-align:center; margin-right:10px; background-color:#EFEFEF;\">&gt;</div>";
            //to last
            var toLast = "<div class=\"iz-pagelink-direction-btn\" onclick=\"javascript:" + GetPageButtonLink((pagesCount - 1) * reportSet.ItemsPerPageForRendering + 1, (pagesCount) * reportSet.ItemsPerPageForRendering, totalRecords, reportFullName, reportSet) + "\" style=\"float:left; width:22px; height:25px; cursor:pointer; font-size:9px; line-height:22px; text-align:center; margin-right:10px; background-color:#EFEFEF;\">&gt;&gt;</div>";
            // All seven pieces go into one literal in a fixed left-to-right order inside the
            // second row.
            pagesArea.Controls.Add(new LiteralControl(recNum + toFirst + prev + enterPageNumber + numOfPages + next + toLast));
        }

        private void RenderHeader(global::AdHoc.Controls.HtmlRenderContext context, PlaceHolder lastContainer, string reportSetTitle)
        {
            // The logo link is appended to the last report's container, so it shows under the
            // final report rather than above the header.
            if (context.LogoId != null && lastContainer != null)
            {
                lastContainer.Controls.Add(
                    new LiteralControl(string.Format("<a href='{1}'><h1 style='color:gray;'><img border=0 src='{0}'/></h1></a>",
                                                     AdHocSettings.ResponseServerWithDelimiter + "fid=" + context.LogoId,
                                                     "http://www.reports-vendor.example/Site/Index.aspx?utm_source=FT-" + License.Current.LicenseKey.CompanyName)));
            }

            // Header rows are built only when at least one of header text, header image, title or
            // description exists.
            var headerImage = ShowReportHeaderImage ? AdHocSettings.ReportHeaderImage : null;
            bool reportSetHasHeader = !string.IsNullOrEmpty(reportSet.Header);
            // A configured header image appears only when its alignment is something other than
            // NotSet.
            bool renderHeaderImage = headerImage != null && reportSet.HeaderImageJustificationInner != HorizontalAlign.NotSet;
            bool reportTitleNotEmpty = !string.IsNullOrEmpty(reportSet.Title);
            // ShowReportParameters alone produces a description row, even when the description
            // text is empty.
            bool reportDescriptionNotEmpty = !string.IsNullOrEmpty(reportSet.Description) || reportSet.ShowReportParameters;
            if (reportSetHasHeader || renderHeaderImage || reportTitleNotEmpty || reportDescriptionNotEmpty)
            {
                // With a "part" request parameter the header table is left out entirely, so a
                // requested report part renders without the set header.
                if (Parameters["part"] == null)
                {
                    HorizontalAlign headerJustification = reportSet.HeaderJustificationInner;
                    HorizontalAlign descriptionJustification = reportSet.DescriptionJustificationInner;
                    HorizontalAlign titleJustification = reportSet.TitleJustificationInner;
                    HorizontalAlign imageJustification = reportSet.HeaderImageJustificationInner;
                    // Excel output forces left alignment on every header row, and nowrap is added
                    // to each cell below.
                    if (RenderingOptions.IsExcelRenderrer)
                    {
                        imageJustification = titleJustification = descriptionJustification = headerJustification = HorizontalAlign.Left;
                    }

                    HtmlTable headerTable = new HtmlTable
                                            {
                                                Width = "100%",
                                            };

                    if (reportSetHasHeader)
                    {
                        HtmlTableRow headerRow = new HtmlTableRow();
                        HtmlTableCell headerCell = new HtmlTableCell();
                        headerCell.Attributes["class"] = "Header";
                        headerCell.Style["text-align"] = AlignToolkit.AlignToCssTextAlign(headerJustification);
                        if (RenderingOptions.IsExcelRenderrer)
                            headerCell.Style["white-space"] = "nowrap";
                        string headerLabel = string.Format("<span class='Header'>{0}</span><br/>", reportSet.ProcessedHeader);
                        headerCell.Controls.Add(new LiteralControl(headerLabel));
                        headerRow.Controls.Add(headerCell);
                        headerTable.Controls.Add(headerRow);
                    }
                    if (renderHeaderImage)
                    {
                        HtmlTableRow imageRow = new HtmlTableRow();
                        HtmlTableCell imageCell = new HtmlTableCell();
                        imageCell.Style["text-align"] = AlignToolkit.AlignToCssTextAlign(imageJustification);
                        // The header image is registered with the response server on each call and
                        // sized by its pixel width and height.
                        imageCell.Controls.Add(new LiteralControl(string.Format("<img width={2} height={3} src=\"{0}fid={1}\"/><br><br>", AdHocSettings.ResponseServerWithDelimiter,
                                                                                ResponseServer.Add(
                                                                                    new ImageContentGenerator(
                                                                                        headerImage, "reportHeader")),
                                                                                headerImage.Width, headerImage.Height)));
                        imageRow.Controls.Add(imageCell);
                        headerTable.Controls.Add(imageRow);
                    }
                    if (reportTitleNotEmpty)
                    {
                        HtmlTableRow titleRow = new HtmlTableRow();
                        HtmlTableCell titleCell = new HtmlTableCell();
                        titleCell.Attributes["class"] = "ReportTitle";
                        titleCell.Style["text-align"] = AlignToolkit.AlignToCssTextAlign(titleJustification);
                        if (RenderingOptions.IsExcelRenderrer)
                            titleCell.Style["white-space"] = "nowrap";
                        // Line breaks become <br/>. The title was computed earlier in
                        // GenerateReportsControl and is empty if that failed.
                        string titleLabel = string.Format("<span class='ReportTitle'>{0}</span><br/>", reportSetTitle.Replace(Environment.NewLine, "<br/>"));
                        titleCell.Controls.Add(new LiteralControl(titleLabel));
                        titleRow.Controls.Add(titleCell);
                        headerTable.Controls.Add(titleRow);
                    }
                    if (reportDescriptionNotEmpty)
                    {
                        HtmlTableRow descriptionRow = new HtmlTableRow();
                        HtmlTableCell descriptionCell = new HtmlTableCell();
                        descriptionCell.Attributes["class"] = "Description";
                        descriptionCell.Style["text-align"] = AlignToolkit.AlignToCssTextAlign(descriptionJustification);
                        if (RenderingOptions.IsExcelRenderrer)
                            descriptionCell.Style["white-space"] = "nowrap";
                        // Line breaks in the processed description become <br/>, the same as for
                        // the title.
                        string descriptionLabel = string.Format("<span class='Description'>{0}</span><br/>", reportSet.ProcessedDescription.Replace(Environment.NewLine, "<br/>"));
                        descriptionCell.Controls.Add(new LiteralControl(descriptionLabel));
                        descriptionRow.Controls.Add(descriptionCell);
                        headerTable.Controls.Add(descriptionRow);
                    }
                    context.Result.Controls.Add(headerTable);
                }
            }
        }

        private void RenderFooter(PlaceHolder result)
        {
            // Footer only when the set has footer text and the output is not PDF printing. Excel
            // output, or disabled justification display, forces left alignment.
            if (!string.IsNullOrEmpty(reportSet.Footer) && !RenderingOptions.ForHtml2PdfPrint)
            {
                var footerJustification = RenderingOptions.IsExcelRenderrer || !AdHocSettings.ShowJustification ? HorizontalAlign.Left : reportSet.FooterJustificationInner;
                HtmlTable footerTable = new HtmlTable
                                        {
                                            Width = "100%",
                                        };
                HtmlTableRow footerRow = new HtmlTableRow();
                HtmlTableCell footerCell = new HtmlTableCell();
                footerCell.Attributes["class"] = "Footer";
                footerCell.Style["text-align"] = AlignToolkit.AlignToCssTextAlign(footerJustification);
                if (RenderingOptions.IsExcelRenderrer)
                    footerCell.Style["white-space"] = "nowrap";
                string footerLabel = string.Format("<span class='Footer'>{0}</span><br/>", reportSet.ProcessedFooter);
                footerCell.Controls.Add(new LiteralControl(footerLabel));
                footerRow.Controls.Add(footerCell);
                footerTable.Controls.Add(footerRow);
                result.Controls.Add(footerTable);
            }
        }

        private bool FillReportCacheKeys(ref bool invalidateInCache, ref string output, StringBuilder paginationKey, StringBuilder htmlCacheKey)
        {
            bool useHtmlCache = false;
            // drill-down
            NameValueCollection requestParams = HttpContext.Current == null ? new NameValueCollection() : HttpContext.Current.Request.Params;
            // The drill-down key from the "ddkvalue" parameter enters the pagination key. An empty
            // value also marks a first, non-drill-down call for the cache signal below.
            string ddkValue = FiltersToolkit.GetDdkValue(requestParams, "ddkvalue", false);
            // The pagination key joins its parts with "###": top, output, drill-down key and
            // master come first, then the optional and environment parts below.
            paginationKey.Append(reportSet.Top).Append("###")
                .Append(output).Append("###")
                .Append(ddkValue).Append("###")
                .Append(requestParams["master"]);

            //contend id
            var contentId = requestParams["contentId"];
            // The content id is appended only when present, so pages without it share keys with
            // each other.
            if (!string.IsNullOrEmpty(contentId))
            {
                paginationKey.Append("###").Append(contentId);
            }

            //raw url
            var rawUrl = HttpContext.Current == null ? "" : HttpContext.Current.Request.RawUrl;
            // Only the last path segment without its query is kept; for example,
            // "/app/Report.aspx?x=1" becomes "Report.aspx".
            if (rawUrl.Contains("/"))
            {
                rawUrl = rawUrl.Substring(rawUrl.LastIndexOf("/") + 1);
            }
            if (rawUrl.Contains("?"))
            {
                rawUrl = rawUrl.Substring(0, rawUrl.IndexOf("?"));
            }
            paginationKey.Append("###").Append(rawUrl);

            var tenantId = AdHocSettings.CurrentUserTenantId;
            if (string.IsNullOrEmpty(tenantId))
                tenantId = "";
            // The tenant is always appended, as "" when unset, so different tenants get different
            // keys.
            paginationKey.Append("###").Append(tenantId);

            foreach (string visibleDataSource in AdHocSettings.VisibleDataSources)
            {
                // Each visible data source is appended with a literal "v%d%" prefix.
                paginationKey.Append("###v%d%").Append(visibleDataSource);
            }

            if (AdHocContext.DriverExists)
            {
                // The combined connection strings are part of the key, so results for different
                // databases never share a key.
                paginationKey.Append("###").Append(AdHocContext.Driver.CombinedConnectionStrings);
            }

            var agrows = requestParams["agrows"];
            if (!string.IsNullOrEmpty(agrows))
            {
                // Row visibility state from "agrows" is decoded and appended, so different expand
                // and collapse states get their own keys.
                paginationKey.Append("###").Append(StringToolkit.LZW.Decode(Uri.UnescapeDataString(agrows)));
            }

            // html caching
            if (HttpContext.Current != null && AdHocSettings.DataCacheInterval > 0 && !RenderingOptions.IgnoreCache)
            {
                // The HTML cache needs a request, a positive cache interval and no IgnoreCache
                // flag, which GetDataForCache sets.
                useHtmlCache = true;
                // Invalidation is requested by any "invalidateInCache" value containing "1". A
                // FORCEINVALIDATEINCACHE entry equal to "true", read from static shared storage or
                // else from context storage, also forces it.
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["invalidateInCache"]) 
                    && HttpContext.Current.Request.Params["invalidateInCache"].Contains("1"))
                {
                    invalidateInCache = true;
                }
                else
                {
                    invalidateInCache = false;
                }
                var forceInvalidationEntity = StaticSharedStorage.Entity("FORCEINVALIDATEINCACHE");
                if (forceInvalidationEntity == null)
                {
                    forceInvalidationEntity = AdHocContext.Storage["FORCEINVALIDATEINCACHE"];
                }
                if (forceInvalidationEntity != null && !string.IsNullOrEmpty(forceInvalidationEntity.ToString()) && forceInvalidationEntity.ToString() == "true")
                {
                    invalidateInCache = true;
                }
                // NOCACHEFORDRILLDOWN signal: it is set when invalidating, cleared on a plain
                // first call, and read back on drill-down or invalidating calls to force
                // invalidation. Every write tries static shared storage first and falls back to
                // context storage when TrySetEntity returns false.
                if (invalidateInCache && !StaticSharedStorage.TrySetEntity("###NOCACHEFORDRILLDOWN###", true))
                    AdHocContext.Storage["###NOCACHEFORDRILLDOWN###"] = true;
                if (string.IsNullOrEmpty(ddkValue) && !invalidateInCache)
                {
                    // this is a first time report call. No drill-down, reset the signal:
                    if (!StaticSharedStorage.TrySetEntity("###NOCACHEFORDRILLDOWN###", null))
                        AdHocContext.Storage["###NOCACHEFORDRILLDOWN###"] = null;
                }
                else
                {
                    // this is a drill-down request. DdkSearch will set the signal...
                    var nocacheFordrilldownEntity = StaticSharedStorage.Entity("###NOCACHEFORDRILLDOWN###");
                    // When the signal is not in static storage, context storage is consulted. Only
                    // a stored true forces invalidation.
                    if (nocacheFordrilldownEntity == null)
                    {
                        nocacheFordrilldownEntity = AdHocContext.Storage["###NOCACHEFORDRILLDOWN###"];
                    }
                    if (nocacheFordrilldownEntity != null && (bool)nocacheFordrilldownEntity)
                    {
                        invalidateInCache = true;
                    }
                }

                object forceRebuildObject = AdHocContext.Storage["FORCEREBUILD"];
                // A FORCEREBUILD entry equal to "true" disables reading the HTML cache, while the
                // HTML key is still built below.
                if (forceRebuildObject != null && !string.IsNullOrEmpty(forceRebuildObject.ToString()) && forceRebuildObject.ToString() == "true")
                {
                    // force rebuilding html; useHtmlCache should be false in this case
                    useHtmlCache = false;
                }

                // The HTML cache key extends the pagination key, so it differs whenever any
                // pagination part differs.
                htmlCacheKey.Append(paginationKey.ToString());

                //results
                var results = HttpContext.Current.Request.Params["results"];
                // The requested results range is appended, so each page has its own cached HTML.
                if (!string.IsNullOrEmpty(results))
                {
                    htmlCacheKey.Append("###").Append(results);
                }

                // Excel and Word renderings get separate entries from plain HTML through these two
                // flags.
                htmlCacheKey.Append("###" + RenderingOptions.IsExcelRenderrer);
                htmlCacheKey.Append("###" + RenderingOptions.ForWord);
            }
            return useHtmlCache;
        }

        private void RenderGridReport(global::AdHoc.Controls.HtmlRenderContext context, Interval interval)
        {
            // Each formatted table of a grid result gets its own AdHocDataGrid. Analysis grids and
            // VG hierarchies instead draw into one shared HtmlTable, context.Global, with totals
            // appended at the end for analysis grids.
            bool isAnalysisGrid = context.ProcessedReport.IsValidAnalysisGrid;
            bool isVgHierarchy = context.ProcessedReport.IsValidVGHierarchy;

            #region Initialization

            context.IsLastTable = false;
            context.IsFirstTable = true;
            context.TableIndex = -1;
            context.Global = null;

            // The shared table and its style block are added once per report for the two custom
            // layouts. CellPadding ends at 3 because the second assignment overrides the first.
            if (isAnalysisGrid || isVgHierarchy)
            {
                context.Global = new HtmlTable();
                context.Global.Attributes["class"] = "ReportTable";
                context.Global.Style["Width"] = "100%";

                context.Global.CellSpacing = context.Global.CellPadding = 0;

                context.Global.CellPadding = 3;

                context.ReportOutputContainer.Controls.Add(CreateStyleLiteralControl(context.ProcessedReport));
                context.ReportOutputContainer.Controls.Add(context.Global);
            }

            // Per-report state shared with the visual group and hierarchy renderers is reset here,
            // so headers and totals from the previous report never leak into this one.
            context.RowNumber = 1;
            context.HeaderRowNumber = 0;
            context.LastSplitLevel = -1;
            context.PrevHeaders = null;
            context.TotalRows = new List<List<HtmlTableRow>>();
            context.TotalsTrackingStack = new Stack<TableFormatResult>();
            context.NestingCount = 0;
            context.NestingLevel = 0;
            context.ExpanderAvailability = null;

            #endregion Initialization

            // Counts source rows seen across tables, plus one per field-value table, so
            // conditional colors are looked up at the right source row.
            var globalCurrentResultCounter = 0;
            for (int tableIndex = 0; tableIndex < context.ExecuteResult.FormattedTables.Count; tableIndex++)
            {
                context.FormatResult = context.ExecuteResult.FormattedTables[tableIndex];
                // The grid start is reset to 1 for each table. ProcessPagination moves it when
                // leading rows are cut.
                interval.CurrentGridStart = 1;
                AdHocDataTable data = context.FormatResult.FormattedData;
                context.TableIndex++;
                context.ReportGrid = new AdHocDataGrid(reportSet, RenderingOptions);
                // Every grid blanks "&nbsp;" cells in ItemDataBound. Only Excel output also
                // attaches ItemCreated, which sets Excel format classes.
                context.ReportGrid.ItemDataBound += OnItemDataBound;
                if (RenderingOptions.IsExcelRenderrer)
                    context.ReportGrid.ItemCreated += DgItemCreated;
                if (!MinWidth)
                    context.ReportGrid.Width = Unit.Percentage(100);
                context.ReportGrid.PlaceInCell = context.FormatResult.GridHeader;
                context.ReportGrid.Inverted = context.ProcessedReport.InvertApplied;
                bool isInvertedOrFieldValue = context.ProcessedReport.InvertApplied || context.FormatResult.FieldValue;
                // Footers are allowed only for plain grids: not analysis, not inverted, not field
                // value.
                context.ReportGrid.ShowFooter = !isAnalysisGrid && !isInvertedOrFieldValue;

                var formatContext = context.FormatResult.FormatContext;
                // Source row count of this table, or 0 without a format context.
                int count = formatContext?.SourceData.Rows.Count ?? 0;
                if (context.FormatResult.FieldValue)
                {
                    globalCurrentResultCounter++;
                }

                // A table with no rows on the requested page is skipped but still advances the
                // counter by its source row count.
                var keepDataForNextPage = ProcessPagination(context, interval, isAnalysisGrid);
                if (!keepDataForNextPage)
                {
                    globalCurrentResultCounter += count;
                    continue;
                }

                if (context.FormatResult.GridHeader)
                {
                    // A grid-header table spans the columns of the table after it, so it must be
                    // followed by another table.
                    context.ReportGrid.Colspan = context.ExecuteResult.FormattedTables[context.TableIndex + 1].FormattedData.Columns.Count;
                }

                //attributes
                context.ReportGrid.Attributes["name"] = "reportTable";
                if (context.ProcessedReport.IsGauge)
                {
                    // For gauges with a numeric AutoUpdate property, the grid carries an update
                    // period in milliseconds; "30" becomes 30000. The report name and part are
                    // added only when a full name can be found.
                    Hashtable chartProperties = context.ProcessedReport.ChartProperties;
                    if (chartProperties != null && chartProperties.ContainsKey("AutoUpdate"))
                    {
                        string refreshTimeobj = chartProperties["AutoUpdate"] as string;
                        int refreshTime;
                        if (!String.IsNullOrEmpty(refreshTimeobj) && int.TryParse(refreshTimeobj, out refreshTime))
                        {
                            context.ReportGrid.Attributes["updatePeriod"] = (refreshTime * 1000).ToString();
                            string reportName = Teltera.AdHoc.Utility.ReportName;
                            if (!string.IsNullOrEmpty(reportName) || reportSet.TryGetFullName(out reportName))
                            {
                                context.ReportGrid.Attributes["reportName"] = Utility.ReportNameToWebName(reportName);
                                context.ReportGrid.Attributes["reportPart"] = context.ProcessedReport.Name;
                                context.ReportGrid.Attributes["autoUpdate"] = "true";
                            }
                        }
                    }
                }

                #region Grid rendering

                context.ReportGrid.DataSource = data;
                // Columns are built explicitly for normal grids with one line per item. The footer
                // survives only with grand totals, on the last table, and when the source was
                // fully pulled, so this branch needs a format context.
                if (!isInvertedOrFieldValue && context.ProcessedReport.LinesPerItem == 1)
                {
                    context.ReportGrid.AutoGenerateColumns = false;
                    context.ReportGrid.ShowFooter = context.ReportGrid.ShowFooter 
                                                    && context.ProcessedReport.AddGrandTotals 
                                                    && context.IsLastTable 
                                                    && formatContext.SourceData.FullyPulled;
                    GridGenerateColumns(context);
                }
                // Field-value tables replace any generated columns with label and value pairs.
                if (context.FormatResult.FieldValue)
                {
                    context.ReportGrid.AutoGenerateColumns = false;
                    GridGenerateColumnsForFieldValue(context.ReportGrid, context.FormatResult);
                }
                // Header rows are hidden for field-value and inverted tables, whose first column
                // already carries the labels.
                context.ReportGrid.ShowHeader = !context.FormatResult.FieldValue && !context.ProcessedReport.InvertApplied;

                #region replacing dots
                // Bound fields containing a dot are renamed during DataBind, in both the data
                // column and the bound column, then restored. For example, "Orders.Total" binds as
                // "Orders##DOT##Total". Column names must be unique, because Dictionary.Add throws
                // on a duplicate.
                var columnNamesDict = new Dictionary<string, AdHocDataColumn>();
                foreach (var column in context.FormatResult.FormattedData.Columns)
                {
                    columnNamesDict.Add(column.Name, column);
                }
                var dotReplacedColumns = new List<BoundColumn>();
                var dotReplacedDataColumns = new List<AdHocDataColumn>();
                foreach (BoundColumn column in context.ReportGrid.Columns)
                {
                    if (column.DataField.Contains(".") && columnNamesDict.ContainsKey(column.DataField))
                    {
                        dotReplacedColumns.Add(column);
                        var value = columnNamesDict[column.DataField];
                        dotReplacedDataColumns.Add(value);
                        columnNamesDict[column.DataField].Name = value.Name.Replace(".", "##DOT##");
                        column.DataField = columnNamesDict[column.DataField].Name;
                    }
                }
                // Binding happens while the renamed names are in place. The loop after it puts
                // back the dotted names on both sides.
                context.ReportGrid.DataBind();
                for (int i = 0; i < dotReplacedColumns.Count; i++)
                {
                    dotReplacedDataColumns[i].Name = dotReplacedDataColumns[i].Name.Replace("##DOT##", ".");
                    dotReplacedColumns[i].DataField = dotReplacedDataColumns[i].Name;
                }
                #endregion replacing dots

                // For inverted non-gauge grids, each descriptor maps to one grid item by index,
                // and items of descriptors the user cannot see are hidden.
                if (context.ProcessedReport.InvertApplied && !context.ProcessedReport.IsGauge)
                {
                    var formatDescriptorsList = formatContext.FieldFormatDescriptors;
                    for (int i = 0; i < formatDescriptorsList.Count; i++)
                        if (!((FieldFormatDescriptor)(formatDescriptorsList[i])).UserVisible)
                            context.ReportGrid.Items[i].Visible = false;
                }

                if (formatContext != null)
                {
                    // Start is the first displayed row's position within this table's source rows.
                    // If the page begins inside this table, it is interval.Start minus the rows
                    // before; otherwise 1. For example, counter 40, count 30 and interval start 51
                    // give start 11.
                    int start = globalCurrentResultCounter + 1 < interval.Start && !(globalCurrentResultCounter + count < interval.Start)
                        ? interval.Start - globalCurrentResultCounter
                        : 1;
                    int fin = start + context.ReportGrid.Items.Count - 1;
                    ApplyBackgroundColors(context.ReportGrid, formatContext, new Interval(start, fin));
                    globalCurrentResultCounter += count;
                }
                // Consecutive tables of a detail or summary report share one HTML table. Only the
                // first writes the opening tag, and only the last table that is also flagged last
                // on the page writes the closing tag.
                if (context.ProcessedReport.IsDetail || context.ProcessedReport.IsSummary)
                {
                    if (!context.IsFirstTable && context.TableIndex != 0)
                    {
                        context.ReportGrid.WriteOpenTableTag = false;
                    }
                    else
                    {
                        context.IsFirstTable = false;
                    }
                    if (!context.IsLastTable || (context.TableIndex < context.ExecuteResult.FormattedTables.Count - 1))
                    {
                        context.ReportGrid.WriteCloseTableTag = false;
                    }
                }

                #endregion Grid rendering

                #region Visual groups rendering

                // context.Html collects the rows placed before the grid and ends up as the grid's
                // AdditionalHtml.
                context.Html = "";

                // The logo row spans the data columns for field-value tables and the visible
                // fields otherwise. For print with set page breaks, a page-break row comes first.
                if (context.LogoId != null)
                {
                    // logo
                    int logoColspan = context.FormatResult.FieldValue ? data.Columns.Count : context.ProcessedReport.Fields.CountVisible();    //for field value there is no Fields in report
                    if (context.HasReportSetPageBreak)
                        context.Html += GetPageBreakRow(logoColspan);

                    context.Html += string.Format("<tr class='VisualGroup'><td colspan={0} style='font-size:16px !important;'><a href='{2}'><h1 style='color:gray;'><img border=0 src='{1}'/></h1></a></td></tr>", logoColspan, AdHocSettings.ResponseServerWithDelimiter + "fid=" +
                        context.LogoId, "http://www.reports-vendor.example/Site/Index.aspx?utm_source=FT-" + License.Current.LicenseKey.CompanyName);
                }

                context.AgPivotGroupNum = 0;
                context.IsPivotGroup = false;

                // A first hidden title column named "-PivotsGroupColumn-" marks a pivot group.
                // AgPivotGroupNum 1 then shifts header indexes in RenderVgHierarchy.
                var titlesTableCollection = data.ExtendedProperties["HiddenTitles"] as AdHocDataTableTitle;
                if (titlesTableCollection != null && titlesTableCollection.Count > 0)
                {
                    AdHocDataTableTitlePart firstGroupColumnTitlePart = titlesTableCollection[0];
                    if (firstGroupColumnTitlePart != null && firstGroupColumnTitlePart.ColumnName == "-PivotsGroupColumn-")
                    {
                        context.AgPivotGroupNum = 1;
                        context.IsPivotGroup = true;
                    }
                }


                // The hierarchy renderer runs first and fills context.Global. RenderVisualGroups
                // then adds the title HTML, but skips flat group rows for hierarchies.
                if (isVgHierarchy)
                {
                    // VghAG Renderer
                    RenderVgHierarchy(context);
                }

                RenderVisualGroups(context, isAnalysisGrid, isVgHierarchy);

                if (!context.FormatResult.FieldValue)
                {
                    // Multi-pivot header rows are appended for non-field-value tables only.
                    AppendMultiPivots(context);
                }
                // Styling comes after binding and color formatting, so gradient classes and item
                // classes are applied to the final cells.
                SetDataGridStyle(context.ProcessedReport, context.ReportGrid, !context.ProcessedReport.InvertApplied, context.FormatResult.FieldValue, formatContext);
                // When an item spans several lines, the first LinesPerItem rows take header style,
                // then each block alternates item and alternating style. Within a block the first
                // line is bold and, above two lines, the second is italic, with inner borders
                // removed. With 2 lines, rows 0-1 are header, 2-3 item, 4-5 alternating.
                if (context.ProcessedReport.LinesPerItem != 1)
                {
                    int rowCount = 0;
                    // Assumes the grid's first child control is its Table, which holds the bound
                    // rows.
                    foreach (TableRow r in ((Table)context.ReportGrid.Controls[0]).Rows)
                    {
                        DataGridItem row = (DataGridItem)r;
                        if (rowCount < context.ProcessedReport.LinesPerItem)
                        {
                            row.ControlStyle.CopyFrom(context.ReportGrid.HeaderStyle);
                        }
                        else
                        {
                            if ((rowCount - context.ProcessedReport.LinesPerItem) / context.ProcessedReport.LinesPerItem % 2 == 0)
                            {
                                row.ControlStyle.CopyFrom(context.ReportGrid.ItemStyle);
                            }
                            else
                            {
                                row.ControlStyle.CopyFrom(context.ReportGrid.AlternatingItemStyle);
                            }
                        }
                        if (rowCount % context.ProcessedReport.LinesPerItem == 0)
                        {
                            foreach (TableCell c in row.Cells)
                            {
                                c.Style["font-weight"] = "bold";
                                c.Style["border-bottom-style"] = "none";
                            }
                        }
                        else
                        {
                            foreach (TableCell c in row.Cells)
                            {
                                c.Style["font-weight"] = "normal";
                                c.Style["border-top-style"] = "none";
                                if (context.ProcessedReport.LinesPerItem > 2) { c.Style["border-bottom-style"] = "none"; }
                            }
                        }
                        if (context.ProcessedReport.LinesPerItem > 2 && rowCount % context.ProcessedReport.LinesPerItem == 1)
                        {
                            foreach (TableCell c in row.Cells)
                            {
                                c.Style["font-style"] = "italic";
                                c.Style["border-top-style"] = "none";
                            }
                        }
                        rowCount++;
                    }
                }

                #endregion Visual groups rendering

                // Standard rendering
                if (!isAnalysisGrid)
                {
                    // Only standard grids are added to the container. Analysis grids already draw
                    // into context.Global.
                    context.ReportOutputContainer.Controls.Add(context.ReportGrid);
                }
            }

            #region Custom rendering

            // Analysis grids append totals per group level, last level first. Each block is
            // preceded by an empty header row spanning data-colspan columns when that attribute
            // parses as an integer.
            if (isAnalysisGrid && context.Global.Rows.Count > 0)
            {
                //recurse through all group levels
                for (int i = context.TotalRows.Count - 1; i >= 0; i--)
                {
                    context.Global.Rows.Add(new HtmlTableRow());
                    context.Global.Rows[context.Global.Rows.Count - 1].Attributes["class"] = "ReportHeader";
                    HtmlTableCell noName = new HtmlTableCell("td");
                    noName.InnerHtml = "&nbsp;";
                    noName.Attributes["class"] = "EmptyCell";
                    int tmpI;
                    if (int.TryParse(context.Global.Attributes["data-colspan"], out tmpI))
                    {
                        noName.ColSpan = tmpI;
                    }
                    context.Global.Rows[context.Global.Rows.Count - 1].Cells.Add(noName);
                    foreach (HtmlTableRow htr in context.TotalRows[i])
                    {
                        context.Global.Rows.Add(htr);
                    }
                }
            }

            #endregion Custom rendering
        }

        private bool ProcessPagination(global::AdHoc.Controls.HtmlRenderContext context, Interval interval, bool isAnalysisGrid)
        {
            AdHocDataTable data = context.FormatResult.FormattedData;

            // A grand totals row is not counted as a result row.
            int count = data.Rows.Count;
            if (context.ProcessedReport.AddGrandTotals)
            {
                count--;
            }
            // Gauges and empty tables are always rendered and never trimmed.
            if (count > 0 && !context.ProcessedReport.IsGauge)
            {
                if (!context.FormatResult.FieldValue)
                {
                    // A table ending before the interval or starting after it is skipped. For
                    // example, accumulator 1 with 30 rows and interval 41-60 gives 1 + 30 <= 41,
                    // so the table is skipped.
                    if (context.ResultAccumulator + count <= interval.Start
                        || context.ResultAccumulator > interval.End)
                    {
                        if (!context.FormatResult.FieldValue)
                        {
                            // Normal reports advance by the report's full count, visual-group
                            // reports by this table's count.
                            context.ResultAccumulator += !context.ProcessedReport.IsVisualGroupReport ? context.CurrentReportFullRecordsNumber : count;
                        }
                        return false; //continue;
                    }

                    // if here, there are rows present on visible pages...

                    if (context.ProcessedReport.IsSummary)
                    {
                        // A summary report with rows on the page keeps its summary row visible.
                        context.HideSummary = false;
                    }

                    // topRec is the number of rows from this table up to the interval end; botRec
                    // is the number from the interval start to the table end. With accumulator 31,
                    // count 30 and interval 41-60, topRec is 30 and botRec 20, so 10 rows are cut
                    // from the front.
                    int topRec = interval.End - context.ResultAccumulator + 1;
                    int botRec = context.ResultAccumulator + count - interval.Start;

                    // An unknown full count becomes this table's count and is added to the total
                    // used for pagination.
                    if (context.CurrentReportFullRecordsNumber < 0)
                    {
                        context.CurrentReportFullRecordsNumber = count;
                        context.FullRecordsNumber += context.CurrentReportFullRecordsNumber;
                    }

                    context.ResultAccumulator += !context.ProcessedReport.IsVisualGroupReport ? context.CurrentReportFullRecordsNumber : count;

                    interval.CurrentGridStart = topRec;
                    // Both values negative means the table lies wholly outside the interval.
                    if (topRec < 0 && botRec < 0)
                    {
                        return false; //continue;
                    }
                    // True when the last row counted so far lies inside the interval, which lets
                    // the grid close its table tag and show the footer.
                    context.IsLastTable = interval.Start <= context.ResultAccumulator - 1
                                          && !(interval.End < context.ResultAccumulator - 1);

                    int topIndex = count - topRec;
                    int botIndex = count - botRec;
                    // The page's first row inside this table, 1-based. The 30-row example above
                    // gives 11.
                    interval.CurrentGridStart = Math.Max(botIndex, 0) + 1;
                    int additionalRows = 0;
                    if (isAnalysisGrid)
                    {
                        try
                        {
                            // Analysis grids keep extra rows at the top. A missing or non-integer
                            // AddedRows property counts as 0, and shifting both bounds keeps the
                            // number of removed rows the same.
                            additionalRows = (int)data.ExtendedProperties["AddedRows"];
                        }
                        catch
                        {
                            additionalRows = 0;
                        }
                        topIndex += additionalRows;
                        botIndex += additionalRows;
                    }
                    // Rows past the interval end are removed from the bottom. A non-positive index
                    // removes nothing.
                    for (int k = additionalRows; k < topIndex; k++)
                    {
                        data.Rows.RemoveAt(data.Rows.Count - 1);
                    }
                    // Rows before the interval start are removed from the top.
                    for (int k = additionalRows; k < botIndex; k++)
                    {
                        data.Rows.RemoveAt(0);
                    }
                }
                else
                {
                    // if report has display by field value...
                    bool dontTouchRowCell = context.ResultAccumulator < interval.Start || context.ResultAccumulator > interval.End;
                    // A field-value table counts as a single result and is rendered only when its
                    // position lies inside the interval.
                    context.ResultAccumulator++;
                    if (dontTouchRowCell)
                    {
                        return false; //continue;
                    }
                    if (context.ProcessedReport.IsSummary)
                    {
                        context.HideSummary = false;
                    }
                }
            }

            return true;
        }

        private void AppendMultiPivots(global::AdHoc.Controls.HtmlRenderContext context)
        {
            // Looks for pivot columns named "label@group" whose header is the label part; for
            // example, DataField "Sales@East" with header "Sales".
            bool hasMultiPivots = false;
            for (int i = 0; i < context.ReportGrid.Columns.Count && !hasMultiPivots; i++)
            {
                if (context.ReportGrid.Columns[i] is AdvancedBoundColumn)
                {
                    var colName = (context.ReportGrid.Columns[i] as AdvancedBoundColumn).DataField;
                    var colHeader = context.ReportGrid.Columns[i].HeaderText.Replace("<div style=\"display:inline-block;\">", "").Replace("<div>", "").Replace("</div>", "");
                    hasMultiPivots = (colHeader != colName && colName.StartsWith(colHeader) && colName.Contains("@"));
                }
            }
            if (hasMultiPivots)
            {
                // The extra header row is hidden unless the report uses field-value style or
                // visual group grids are expanded.
                var TableRow = "<tr class=\"ReportHeader\" " + (context.ProcessedReport.VisualGroupStyle != VisualGroupStyle.FieldValue && !AdHocSettings.ExpandVisualGroupGrids ? "style=\"display:none;\";" : "") + ">";
                string prevRow = null;
                bool isFirstClm = true;
                int colspan = 0;

                //has last block
                for (int i = 0; i < context.ReportGrid.Columns.Count + 1; i++)
                {
                    // One extra pass after the last column uses a made-up name built from prevRow,
                    // so the last group is always written out.
                    DataGridColumn column = i < context.ReportGrid.Columns.Count ? context.ReportGrid.Columns[i] : null;
                    if (column == null || column.Visible)
                    {
                        var colName = column == null ? "a@" + (prevRow ?? "null") + "last" : (column as AdvancedBoundColumn).DataField;
                        string currRow = null;
                        // Text after the first "@" is the group. A name without "@", or starting
                        // with it, has no group (null), and its cell gets the EmptyCell class.
                        int firstDog = colName.IndexOf("@");
                        if (firstDog > 0)
                        {
                            currRow = colName.Substring(firstDog + 1);
                        }
                        // A cell is written when the group changes. Consecutive visible columns of
                        // one group share a cell with a colspan; for example, "A@X", "B@X", "C@Y"
                        // give X over 2 columns, then Y.
                        if (currRow != prevRow && !isFirstClm)
                        {
                            TableRow += string.Format("<td align=\"center\"{1}{2}>{0}</td>",
                                                        StringToolkit.ProcessResponseText(prevRow) ?? "",
                                                        colspan > 1 ? string.Format(" colspan={0}", colspan) : "",
                                                        string.IsNullOrEmpty(prevRow) ? string.Format(" class='EmptyCell'") : ""
                                                        );
                            colspan = 1;
                        }
                        else
                        {
                            isFirstClm = false;
                            colspan++;
                        }
                        prevRow = currRow;
                    }
                }

                TableRow += "</tr>";
                context.ReportGrid.AdditionalHtml += TableRow;
            }
        }

        private string GetPageBreakRow(int colspan)
        {
            // An empty row with the page-break CSS that spans colspan cells. Callers choose
            // colspan so the row crosses the whole table.
            return string.Format("<tr style='{0}'><td colspan={1}></td></tr>", _pageBreakStyle, colspan);
        }

        private bool RenderChart(global::AdHoc.Controls.HtmlRenderContext context, ReportSetResults results)
        {
            JavaScriptSerializer jserial = new JavaScriptSerializer();
            string chartType = context.ExecuteResult.Report.ChartTypeName;
            // The first "NodePath" array in the visualization properties becomes the breadcrumb
            // list that FilterGrid later reads.
            if (context.ProcessedReport.VisualizationPropertiesValue != null)
            {
                context.BreadcrumbsRegex = StringToolkit.GetRegex("\"NodePath\":(\\[.*?\\])", RegexOptions.None, true);
                MatchCollection matches = context.BreadcrumbsRegex.Matches(context.ProcessedReport.VisualizationPropertiesValue);
                if (matches.Count > 0)
                {
                    context.BreadcrumbsMask = jserial.Deserialize<List<string>>(matches[0].Groups[1].Value);
                }
            }

            Control visualControl = null;

            if (_showData)
            {
                // A non-visualization chart without rows shows a zero-results message and returns
                // false. Visualizations continue even with no rows.
                if (context.ExecuteResult.FormattedTables.Count < 1 || context.ExecuteResult.FormattedTables[0].FormattedData.Rows.Count == 0)
                {
                    if (!context.ExecuteResult.Report.IsVisualization)
                    {
                        context.ReportOutputContainer.Controls.Add(new LiteralControl(ManagedResources.Instance["ZeroChartResults"]));
                        return false; // continue;
                    }
                }

                try
                {
                    string output = "";
                    // A non-empty "mw" request parameter is passed to the chart generators as
                    // their output value.
                    if (Page != null && Page.Request != null && !string.IsNullOrEmpty(Page.Request.Params["mw"]))
                    {
                        output = Page.Request.Params["mw"];
                    }

                    if (AdHocSettings.Charts[chartType] != null)
                    {
                        var ch = AdHocSettings.Charts[chartType];
                        // The configured chart size is overridden only when both Width and Height
                        // of this control are non-zero.
                        if (Width != 0 && Height != 0)
                        {
                            ch.Width = Width;
                            ch.Height = Height;
                        }
                    }

                    if (!context.ExecuteResult.Report.IsVisualization)
                    {
                        visualControl = Utility.GenerateWebChart(chartType, context.ExecuteResult.FormattedTables, context.ProcessedReport, RenderingOptions.IsExcelRenderrer, output);
                        if (visualControl == null)
                        {
                            // When no web chart control is produced, a picture chart is rendered
                            // from the first table and served as an image.
                            var chart = Utility.GenerateChart(context.ExecuteResult.FormattedTables[0].FormattedData, chartType, context.ProcessedReport);
                            var chartFid = Teltera.AdHoc.ResponseServer.Add(chart);
                            visualControl = new LiteralControl(string.Format("<img align=\"center\" border=0 width={2} height={3} src=\"{0}fid={1}\"/>", AdHocSettings.ResponseServerWithDelimiter, chartFid, chart.Width, chart.Height));
                        }
                    }
                    else
                    {
                        // Visualizations read results through reportSet.Results, which is set only
                        // for the duration of this call.
                        reportSet.Results = results;
                        visualControl = Utility.GenerateWebChart(null, chartType, context.ProcessedReport, RenderingOptions.IsExcelRenderrer, output);
                        reportSet.Results = null;
                    }
                }
                catch (Exception ex)
                {
                    // A chart failure shows an error and returns false, so the caller skips the
                    // rest of this report.
                    context.ReportOutputContainer.Controls.Add(CreateErrorDescriptionControl(ex));
                    return false; // continue;
                }
            }
            // Chart output is wrapped in a div with the report's CSS class. With data hidden, the
            // container gets the parameters-required message instead.
            if (_showData && context.ReportOutputContainer.Controls.Count > 0)
            {
                context.ReportOutputContainer.Controls.AddAt(0, new LiteralControl(string.Format("<div class='{0}'>", Teltera.AdHoc.AdHocStyle.GetReportCssClass(context.ProcessedReport))));
                context.ReportOutputContainer.Controls.Add(new LiteralControl("</div>"));
            }
            else if (!_showData)
            {
                context.ReportOutputContainer.Controls.Clear();
                context.ReportOutputContainer.Controls.Add(new LiteralControl(GetParametersRequiredMessage(reportSet.FilterValue, context.EmptyRequiredFilters, reportSet.FiltersNotSpecifiedMsg)));
            }

            if (context.LogoId != null)
            {
                context.ReportOutputContainer.Controls.Add(new LiteralControl(string.Format("<a href='{1}'><h1 style='color:gray;'><img border=0 src='{0}'/></h1></a>",
                                                                                            AdHocSettings.ResponseServerWithDelimiter + "fid=" +
                                                                                            context.LogoId,
                                                                                            "http://www.reports-vendor.example/Site/Index.aspx?utm_source=FT-" + License.Current.LicenseKey.CompanyName)));
            }
            // The one charting engine value tested here gets its control wrapped in a centered
            // paragraph; other engines add the control directly.
            if (visualControl != null)
            {
                if (AdHocSettings.ChartingEngine != ChartingEngine.DundasChart)
                    context.ReportOutputContainer.Controls.Add(visualControl);
                else
                {
                    HtmlGenericControl pWrapper = new HtmlGenericControl("p");
                    pWrapper.Attributes.Add("align", "center");
                    pWrapper.Attributes.Add("style", "display:block;");
                    pWrapper.Attributes.Add("class", "renderedControlContainer");
                    pWrapper.Controls.Add(visualControl);
                    context.ReportOutputContainer.Controls.Add(pWrapper);
                }
            }
            else
            {
                // When no control was built, including whenever data is hidden, the report is
                // removed from ReportControls and its container emptied, so it takes no place in
                // the layout.
                context.ReportControls.Remove(context.ProcessedReport.Name);
                context.ReportOutputContainer.Controls.Clear();
            }
            return true;
        }

        private void RenderMap(global::AdHoc.Controls.HtmlRenderContext context)
        {
            if (_showData)
            {
                if (context.LogoId != null)
                {
                    context.ReportOutputContainer.Controls.Add(new LiteralControl(string.Format("<a href='{1}'><h1 style='color:gray;'><img border=0 src='{0}'/></h1></a>",
                                                                                                AdHocSettings.ResponseServerWithDelimiter + "fid=" + context.LogoId,
                                                                                                "http://www.reports-vendor.example/Site/Index.aspx?utm_source=FT-" + License.Current.LicenseKey.CompanyName)));
                }
                Control control;
                // No tables gives the empty-report text. If the first table has no rows and a
                // second exists, the second is mapped instead.
                if (context.ExecuteResult.FormattedTables.Count == 0)
                {
                    control = new LiteralControl(AdHocSettings.EmptyReportString ?? ManagedResources.Instance["ZeroGridResults"]);
                }
                else
                {
                    AdHocDataTable data = context.ExecuteResult.FormattedTables[0].FormattedData;
                    if (data.Rows.Count == 0 && context.ExecuteResult.FormattedTables.Count > 1)
                    {
                        data = context.ExecuteResult.FormattedTables[1].FormattedData;
                    }
                    try
                    {
                        control = context.ExecuteResult.FormattedTables.Count != 0 ? DundasMap.GenerateMapControl(context.ExecuteResult.Report, data) : new LiteralControl(AdHocSettings.EmptyReportString ?? ManagedResources.Instance["ZeroGridResults"]);
                    }
                    catch (Exception ex)
                    {
                        // A map failure becomes an error control in the map's place rather than
                        // stopping the report.
                        control = CreateErrorDescriptionControl(ex);
                    }
                }
                // Excel output puts the map in the first cell of a 25 by 7 table of empty cells.
                if (RenderingOptions.IsExcelRenderrer)
                {
                    HtmlTable mapTable = new HtmlTable();
                    for (int j = 0; j < 25; j++)
                    {
                        mapTable.Rows.Add(new HtmlTableRow());
                        for (int i = 0; i < 7; i++)
                            mapTable.Rows[j].Cells.Add(new HtmlTableCell());
                    }
                    mapTable.Rows[0].Cells[0].Controls.Add(control);
                    context.ReportOutputContainer.Controls.Add(mapTable);
                }
                else
                {
                    context.ReportOutputContainer.Controls.Add(control);
                }
            }
            // The map output is wrapped in a div with the report CSS class. Hidden data replaces
            // it with the parameters-required message.
            if (!_showData || context.ReportOutputContainer.Controls.Count > 0)
            {
                LiteralControl lc = new LiteralControl();
                lc.Text = string.Format("<div class='{0}'>", Teltera.AdHoc.AdHocStyle.GetReportCssClass(context.ProcessedReport));
                context.ReportOutputContainer.Controls.AddAt(0, lc);

                lc = new LiteralControl();
                lc.Text = string.Format("</div>");
                context.ReportOutputContainer.Controls.Add(lc);

                if (!_showData)
                {
                    string message = GetParametersRequiredMessage(reportSet.FilterValue, context.EmptyRequiredFilters, reportSet.FiltersNotSpecifiedMsg);
                    context.ReportOutputContainer.Controls.Clear();
                    context.ReportOutputContainer.Controls.Add(new LiteralControl(message));
                }
            }
        }

        private void RenderVisualGroups(global::AdHoc.Controls.HtmlRenderContext context, bool isAnalysisGrid, bool isVgHierarchy)
        {
            AdHocDataTable data = context.FormatResult.FormattedData;
            // A table with no name and no pending HTML gets nothing, and its AdditionalHtml is
            // left as it was.
            if (data.Name == "" && context.Html == "")
            {
                return;
            }
            if (context.ProcessedReport.VisualGroupStyle != VisualGroupStyle.FieldValue)
            {
                // Bound rows start with display:none unless visual group grids are set to be
                // expanded.
                if (!AdHocSettings.ExpandVisualGroupGrids && context.ReportGrid.Controls.Count > 0)
                {
                    foreach (DataGridItem row in context.ReportGrid.Controls[0].Controls)
                    {
                        row.Style["display"] = "none";
                    }
                }
                bool useCustomRender = false;
                bool showLabels = false;
                string delimiter = "";
                // Multi-level and analysis styles use custom rendering; comma and line styles only
                // choose a delimiter, and the label variants also show labels.
                switch (context.ProcessedReport.VisualGroupStyle)
                {
                    case VisualGroupStyle.AnalysisGrid:
                        useCustomRender = true;
                        break;
                    case VisualGroupStyle.MultiLevel:
                        useCustomRender = true;
                        break;
                    case VisualGroupStyle.MultiLevelWithLabels:
                        useCustomRender = true;
                        showLabels = true;
                        break;
                    case VisualGroupStyle.CommaDelimited:
                        delimiter = ", ";
                        break;
                    case VisualGroupStyle.LineDelimited:
                        delimiter = "<br/>";
                        break;
                    case VisualGroupStyle.CommaDelimitedWithLabels:
                        delimiter = ", ";
                        showLabels = true;
                        break;
                    case VisualGroupStyle.LineDelimitedWithLabels:
                        delimiter = "<br/>";
                        showLabels = true;
                        break;
                }
                context.Headers = AdHocDataTableToolkit.GetTableTitle(context.ExecuteResult.FormattedTables, context.FormatResult, showLabels, useCustomRender);
                if (context.Headers == null || context.Headers.Count == 0)
                {
                    // Without title parts, a plain row shows the table name. Field-value tables
                    // hold label and value pairs, so 6 columns give a colspan of 3 * (6 >> 1) - 1
                    // = 8.
                    int colspan = context.FormatResult.FieldValue ? 3 * (data.Columns.Count >> 1) - 1 : context.ProcessedReport.Fields.CountVisible();
                    if (context.HasReportSetPageBreak)
                        context.Html += GetPageBreakRow(colspan);

                    context.Html += string.Format("<tr><td colspan={0} style='font-size:16px !important;'>{1}</td></tr>", colspan, data.Name);
                }
                else
                {
                    // Records whether the shared table was still empty before this table, which
                    // RenderVisualGroup uses for pivot separators.
                    context.IsGlobalEmpty = context.Global == null || context.Global.Rows.Count == 0;
                    if (context.ProcessedReport.VisualGroupStyle == VisualGroupStyle.MultiLevel || context.ProcessedReport.VisualGroupStyle == VisualGroupStyle.MultiLevelWithLabels)
                    {
                        RenderMultiLevelVg(context);
                    }
                    else if (isAnalysisGrid)
                    {
                        RenderAnalysisGrid(context);
                    }
                    else if (!isVgHierarchy)
                    {
                        RenderVisualGroup(context, delimiter);
                    }
                }
            }
            else
            {
                // Field-value style only tracks headers and may insert a page-break marker comment
                // for print.
                context.Headers = AdHocDataTableToolkit.GetTableTitle(context.ExecuteResult.FormattedTables, context.FormatResult, false, false);
                bool printPageBreak = false;
                if (!context.EmbeddedReportSet)
                {
                    if (RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint)
                    {
                        // A break is marked when a field flagged PageBreak changes value from the
                        // previous table. delta counts only real title parts, so it indexes report
                        // fields.
                        for (int i = 0, delta = 0; i < context.Headers.Count && !printPageBreak; i++)
                        {
                            AdHocDataTableTitlePart title = context.Headers[i];
                            if (title != null && title.Title != null && !title.ColumnName.Equals("-PivotsGroupColumn-"))
                            {
                                printPageBreak = printPageBreak || (context.PrevHeaders != null && context.FormatResult.Report.Fields[delta].PageBreak && context.PrevHeaders.Count > i && !context.PrevHeaders[i].Equals(context.Headers[i]));
                                delta++;
                            }
                        }
                    }
                }
                if (context.PrevHeaders != null)
                {
                    if (RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint)
                    {
                        // Pivot groups also break when the first title part changes and the set
                        // breaks on split, except on the first table.
                        bool pivotsSeparator = context.IsPivotGroup && context.TableIndex > 0 && reportSet.PageBreakOnSplit && (context.PrevHeaders != null && !context.PrevHeaders[0].Equals(context.Headers[0]));
                        context.Html += printPageBreak || pivotsSeparator || context.HasReportSetPageBreak ? "<!-- page-break-marker -->" : "";
                    }
                }
                context.PrevHeaders = context.Headers;
            }
            // The collected HTML is emitted by the grid ahead of its bound rows.
            context.ReportGrid.AdditionalHtml = context.Html;
        }

        private void RenderVisualGroup(global::AdHoc.Controls.HtmlRenderContext context, string titleDelimiter)
        {
            // Delimiter for the raw value title, the character with code 7. It also joins values
            // in RenderMultiLevelVg.
            char delimiter = (char)7;
            StringBuilder title = new StringBuilder();
            StringBuilder valueTitle = new StringBuilder();
            bool printPageBreak = false;
            for (int i = 0, delta = 0; i < context.Headers.Count; i++)
            {
                AdHocDataTableTitlePart currentTitle = context.Headers[i];
                if (currentTitle != null && currentTitle.Title != null && !currentTitle.ColumnName.Equals("-PivotsGroupColumn-"))
                {
                    title.Append(currentTitle.Title);
                    string currentValue = currentTitle.FormattedValue;
                    // Removes each "<...>" pair from the value; an unclosed "<" stops the
                    // stripping. For example, "<b>East</b>" becomes "East".
                    while (currentValue.IndexOf('<') >= 0)
                    {
                        int tagStart = currentValue.IndexOf('<');
                        int tagEnd = currentValue.IndexOf('>', tagStart);
                        if (tagEnd < 0)
                            break;
                        currentValue = currentValue.Substring(0, tagStart) + currentValue.Substring(tagEnd + 1);
                    }
                    valueTitle.Append(currentValue);
                    // Delimiters go between parts. Line-delimited styles also end the label text
                    // with a line break.
                    if (context.Headers.Count != i + 1)
                    {
                        title.Append(titleDelimiter);
                        valueTitle.Append(delimiter);
                    }
                    else if (context.ProcessedReport.VisualGroupStyle == VisualGroupStyle.LineDelimited || context.ProcessedReport.VisualGroupStyle == VisualGroupStyle.LineDelimitedWithLabels)
                        title.Append(titleDelimiter);

                    if (!context.EmbeddedReportSet)
                    {
                        if (RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint)
                        {
                            // A print break is needed when a field flagged PageBreak changes its
                            // value compared with the previous table's headers.
                            printPageBreak = printPageBreak || (context.PrevHeaders != null && context.FormatResult.Report.Fields[delta].PageBreak && context.PrevHeaders.Count > i && !context.PrevHeaders[i].Equals(currentTitle));
                        }
                    }
                    delta++;
                }
            }
            bool pivotsSeparator = false;
            int colspan = context.FormatResult.FormattedData.Columns.Count;

            if (context.IsPivotGroup)
            {
                IList<string> pivotsGroupTitle = AdHocDataTableToolkit.GetTableSeparatorTitleParts(context.ExecuteResult.FormattedTables, context.FormatResult, true);
                if (pivotsGroupTitle.Count > 0)
                {
                    // Evaluated as (shared table not empty and the set breaks after groups) or (a
                    // title exists and the set breaks on split and this is not the first table).
                    pivotsSeparator = !context.IsGlobalEmpty && reportSet.PageBreakAfterVisualGroups || pivotsGroupTitle[0] != null && reportSet.PageBreakOnSplit && context.TableIndex > 0;

                    if (context.PrevHeaders != null)
                    {
                        if (RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint)
                        {
                            if (printPageBreak || context.HasReportSetPageBreak)
                            {
                                pivotsSeparator = true;
                            }
                        }
                    }

                    // Embedded subreports never get a pivot page break, whatever the rules above
                    // decided.
                    if (context.EmbeddedReportSet)
                    {
                        // do not force a page break for embedded reports...
                        pivotsSeparator = false;
                    }


                    if (pivotsSeparator)
                        context.Html += GetPageBreakRow(colspan);
                    // The pivot group title row spans all data columns and is drawn in bold with
                    // no wrapping.
                    context.Html += string.Format("<tr class='ReportHeader PivotsPageSeparator'><td colspan='{0}' class='EmptyCell' style='color: black;font-size: 11pt;font-weight:bold; white-space: nowrap;'>{1}</td></tr>", colspan, pivotsGroupTitle[0]);
                }
            }

            // Only trailing commas are trimmed, so a title ending in ", " keeps its space.
            string titleString = title.ToString().TrimEnd(',');
            // A spacer row with a non-breaking space comes first; print output leaves it empty.
            context.Html += string.Format("<tr><td colspan={0} style='border:none; font-size:16px !important;' {1}>{2}</td></tr>", colspan, RenderingOptions.IsExcelRenderrer ? "class=\"xls-text\"" : "", RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint ? "" : "&nbsp;");
            //For Crosstab reports using field values the Pivots will all have the same name at the top level header.
            if (!context.IsPivotGroup || context.Headers.Count != 1 || context.Headers[0].FormattedValue != null)
            {
                // The group row is skipped only for pivot groups with a single title part that has
                // no value. A page-break row comes first when a break applies and no pivot
                // separator already produced one.
                if (context.PrevHeaders != null && (context.HasReportSetPageBreak || printPageBreak) && !pivotsSeparator)
                    context.Html += GetPageBreakRow(colspan);
                // Single quotes in the raw title become &#39; because the attribute is
                // single-quoted. The row's class depends on whether groups start expanded.
                context.Html += string.Format("<tr class='{4}' header='true' data-vg-raw-title='{0}' onclick='javascript:EBC_ExpandTable(this);'><td colspan={1} style='border:none; font-size:16px !important;{5}' {3}>{2}</td></tr>",
                                              valueTitle.ToString().Replace("'", "&#39;"),
                                              colspan,
                                              titleString,
                                              RenderingOptions.IsExcelRenderrer ? "class=\"xls-text\"" : "",
                                              AdHocSettings.ExpandVisualGroupGrids ? "VisualGroup" : "VisualGroupCollapsed",
                                              IsForAnyPrint ? "background: none; padding: inherit;" : "");
            }
            context.PrevHeaders = context.Headers;
        }

        private void RenderMultiLevelVg(global::AdHoc.Controls.HtmlRenderContext context)
        {
            // Header levels start at h2: part 0 is h2, part 1 is h3, and so on.
            const int headerDeltaLevel = 2;
            for (int i = 0; i < context.Headers.Count; i++)
            {
                // The first part of a pivot group is treated as a separator and does not run the
                // field scan below.
                bool pivotsSeparator = context.IsPivotGroup && i == 0;
                bool printPageBreak = false;
                if (!context.EmbeddedReportSet && context.PrevHeaders != null)
                {
                    if (RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint)
                    {
                        if (context.Headers[i] != null && context.Headers[i].Title != null)
                        {
                            // A break applies to the first titled part after an untitled one, or
                            // to part 0, when the set breaks pages or any field from that index on
                            // has PageBreak. For pivot groups the scan starts one field earlier.
                            bool checkNextHeader = i == 0 || context.Headers[i - 1] == null || context.Headers[i - 1].Title == null;
                            printPageBreak = checkNextHeader && context.HasReportSetPageBreak;
                            if (!printPageBreak && !pivotsSeparator)
                            {
                                for (int j = context.IsPivotGroup ? i - 1 : i; j < context.Headers.Count && !printPageBreak; j++)
                                {
                                    printPageBreak = printPageBreak || (checkNextHeader && context.FormatResult.Report.Fields[j].PageBreak);
                                }
                            }
                        }
                        // Pivot groups also break at part 0 on every table after the first when
                        // the set breaks on split.
                        bool pivotsPageBreak = context.IsPivotGroup && context.TableIndex > 0 && reportSet.PageBreakOnSplit && i == 0;
                        printPageBreak |= pivotsPageBreak;
                    }
                }

                AdHocDataTable data = context.FormatResult.FormattedData;
                AdHocDataTableTitlePart header = context.Headers[i];
                if (header != null && header.Title != null)
                {
                    if (context.PrevHeaders != null)
                    {
                        for (int j = 0; j < i; j++)
                        {
                            // Parts without a value, which did not change since the previous
                            // table, take that table's part, so the raw title lists the full path.
                            if (context.Headers[j].FormattedValue == null)
                            {
                                context.Headers[j] = context.PrevHeaders[j];
                            }
                        }
                    }
                    List<string> headers = new List<string>();
                    for (int j = 0; j <= i; j++)
                    {
                        headers.Add(context.Headers[j].FormattedValue);
                    }
                    string headerStyle = "margin:0px;";
                    var colspan = context.FormatResult.FieldValue ? data.Columns.Count : context.ProcessedReport.Fields.CountVisible();    //for field value there is no Fields in report
                    if (printPageBreak)
                        context.Html += GetPageBreakRow(colspan);
                    // The raw title joins the values of parts 0..i with the character of code 7,
                    // and single quotes become &#39; for the single-quoted attribute.
                    context.Html += string.Format("<tr class='VisualGroupMulti' header='true' level='{2}' data-vg-raw-title='{3}' onclick='EBC_ExpandGroupTable(this)'><td colspan={1} {4}><h{2} style='{5}'>{0}</h{2}></td></tr>", header.Title, colspan, i + headerDeltaLevel, string.Join(((char)7).ToString(), headers.ToArray()).Replace("'", "&#39;"), RenderingOptions.IsExcelRenderrer ? "class=\"xls-text\"" : "", headerStyle);
                }
            }
            context.PrevHeaders = context.Headers;
        }

        private string RowsVisibility
        {
            get
            {
                // Decoded "agrows" request value, a string of row states in which "0" at a row's
                // offset hides that row. It is empty when DHTML is ignored or the parameter is
                // absent.
                if (RenderingOptions.IgnoreDhtml)
                {
                    return "";
                }
                string visData = "";
                if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request["agrows"] != null)
                {
                    visData = StringToolkit.LZW.Decode(Uri.UnescapeDataString(HttpContext.Current.Request["agrows"]));
                }
                return visData;
            }
        }

        internal static Tuple<string, string> GetExcelCellFormatAttribute(string initialValue, AdHocDataTable table, object rowCellValue, ref int cellIndex, int rowIndex, bool skipDateTimeData, ListItemType itemType = ListItemType.Item)
        {
            // Chooses the attribute for one Excel cell: a class name by default, or a style
            // attribute when a base64 date format decodes. In every path cellIndex advances by one
            // and wraps to 0 after the last column, so callers can walk cells in order.
            string attributeToChange = "class";
            string attributeValue = initialValue;
            DateTime dtTemp = default(DateTime);
            var colDataType = table.Columns[cellIndex].ExcelDataType;
            // A data type "custom_x" yields the class "x" directly.
            if (!string.IsNullOrEmpty(colDataType) && colDataType.StartsWith("custom_"))
            {
                attributeValue = colDataType.Substring("custom_".Length);
            }
            else
            {
                // A value that does not parse as a double counts as text.
                bool isString = rowCellValue != null && IsStringText(rowCellValue as string);
                string value = "";
                try
                {
                    // Any failure while reading the cell, such as a row index out of range, leaves
                    // the value empty.
                    value = table.Rows[rowIndex][cellIndex].ToString();
                }
                catch
                {
                }

                // Cells whose value already carries an xls- class are left alone: null is
                // returned.
                if (value.Contains("class=\"xls-"))
                {
                    cellIndex = (cellIndex + 1) % table.Columns.Count;
                    return null;
                }

                if (!AdHocReportStringTemplate.IsStartsFromTemplate(value))
                {
                    // Outside headers, numeric columns keep the attribute value that was passed
                    // in. Every other column gets xls-text or xls-l-text.
                    bool forcePlainText = itemType != ListItemType.Header && colDataType == "numeric";
                    if (!forcePlainText)
                    {
                        // A value that parses as a date in the configured culture is plain text,
                        // not left text.
                        isString = isString && !DateTime.TryParse(value, AdHocSettings.Culture, DateTimeStyles.None, out dtTemp);
                        attributeValue = isString ? "xls-l-text" : "xls-text";
                    }

                    if (itemType != ListItemType.Header && colDataType == "datetime")
                    {
                        // With skipDateTimeData set, date cells return null and keep their
                        // existing attributes.
                        if (skipDateTimeData)
                        {
                            cellIndex = (cellIndex + 1) % table.Columns.Count;
                            return null;
                        }

                        var cellFormat = table.Columns[cellIndex].ExcelFormat;
                        if (!string.IsNullOrEmpty(cellFormat))
                        {
                            // "Custom" and undecodable base64 formats give xls-text. A decodable
                            // "xlsB64_" payload becomes an inline mso-number-format with tt/TT
                            // turned into am/pm, and any other format names a class such as
                            // "xls-date-" plus the format.
                            if (cellFormat == "Custom")
                            {
                                attributeValue = "xls-text";
                            }
                            else if (cellFormat.StartsWith("xlsB64_"))
                            {
                                attributeValue = "xls-text";
                                string dataString;
                                try
                                {
                                    dataString = Encoding.UTF8.GetString(Convert.FromBase64String(cellFormat.Substring("xlsB64_".Length)));
                                }
                                catch
                                {
                                    dataString = null;
                                }
                                if (!string.IsNullOrEmpty(dataString))
                                {
                                    attributeValue = string.Format("mso-number-format:'{0}'", dataString.Replace("tt", "am/pm").Replace("TT", "AM/PM"));
                                    attributeToChange = "style";
                                }
                            }
                            else
                            {
                                attributeValue = "xls-date-" + cellFormat;
                            }
                        }
                        else
                        {
                            attributeValue = "xls-date";
                        }
                    }

                    if (itemType != ListItemType.Header && colDataType == "time")
                    {
                        attributeValue = "xls-time";
                    }

                    if (itemType != ListItemType.Header && colDataType == "percent")
                    {
                        attributeValue = "xls-percent";
                    }

                    // The chosen value is trimmed, so a leading or trailing space from the
                    // passed-in class does not reach the attribute.
                    if (!string.IsNullOrEmpty(attributeValue))
                    {
                        attributeValue = attributeValue.Trim();
                    }
                }
            }
            cellIndex = (cellIndex + 1) % table.Columns.Count;
            return new Tuple<string, string>(attributeToChange, attributeValue);
        }

        private static bool IsStringText(string str)
        {
            double dummyResult;
            // double.TryParse uses the current culture, and a null string fails to parse, so null
            // counts as text.
            return !double.TryParse(str, out dummyResult);
        }

        private bool InsertGroupHeader(global::AdHoc.Controls.HtmlRenderContext context, int partStart, int partFinishDelta, int fieldFinish, string headerCellClass)
        {
            // Adds one header row per non-empty title part from partStart up to Count -
            // partFinishDelta. The return value tells whether any part in the whole list is
            // non-empty, regardless of that range.
            IList<string> pivotsGroupTitleParts = AdHocDataTableToolkit.GetTableSeparatorTitleParts(context.ExecuteResult.FormattedTables, context.FormatResult, true);

            if (pivotsGroupTitleParts == null || pivotsGroupTitleParts.Count < 0)
            {
                return false;
            }
            for (int pivotsGroupTitlePartIndex = partStart; pivotsGroupTitlePartIndex < pivotsGroupTitleParts.Count - partFinishDelta; pivotsGroupTitlePartIndex++)
            {
                string pivotsGroupTitlePart = pivotsGroupTitleParts[pivotsGroupTitlePartIndex];
                bool currentTitlePartIsPivotGroupTitlePart = context.IsPivotGroup && pivotsGroupTitlePartIndex == 0;
                if (!String.IsNullOrEmpty(pivotsGroupTitlePart))
                {
                    string style = "color:black;font-size:11pt;font-weight:bold;";
                    string pageBreakForSeparatorStyle = "";
                    // A part begins a group when it is the first part or follows a null part.
                    bool isFirstTitlePart = pivotsGroupTitlePartIndex == 0 || (pivotsGroupTitleParts[pivotsGroupTitlePartIndex - 1] == null);

                    //separator before table: page-break-before, page-break-inside and text with margins
                    if (!context.EmbeddedReportSet && context.TableIndex > 0)
                    {
                        // Print breaks apply only when not embedded and not on the first table.
                        // They require a part that begins a group and either pivot fields with a
                        // PageBreak flag in the scanned range, or the set breaking after groups,
                        // or a pivot group breaking on split at part 0.
                        if (RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint)
                        {
                            bool printPageBreakBefore = false;
                            for (int k = context.IsPivotGroup && !currentTitlePartIsPivotGroupTitlePart ? pivotsGroupTitlePartIndex - 1 : pivotsGroupTitlePartIndex;
                                k < fieldFinish && !printPageBreakBefore;
                                k++)
                            {
                                printPageBreakBefore = printPageBreakBefore || (isFirstTitlePart && context.ProcessedReport.Fields[k].PageBreak);
                            }

                            bool arePivots = context.ProcessedReport.Fields.Any(f => f.Separator);
                            if (isFirstTitlePart)
                            {
                                if (arePivots && (printPageBreakBefore || reportSet.PageBreakAfterVisualGroups) ||
                                    context.IsPivotGroup && reportSet.PageBreakOnSplit && pivotsGroupTitlePartIndex == 0)
                                {
                                    // The break row sits in the shared table before the title row,
                                    // and its inline style removes borders and backgrounds.
                                    pageBreakForSeparatorStyle = _pageBreakStyle + "border-style: none !important;background: none !important;background-color: white !important;outline: none !important;";

                                    // break outside of the table
                                    HtmlTableRow breakRow = new HtmlTableRow();
                                    context.Global.Rows.Add(breakRow);
                                    breakRow.Attributes["style"] = pageBreakForSeparatorStyle;
                                    HtmlTableCell breakCell = new HtmlTableCell("td");
                                    breakCell.ColSpan = context.ProcessedReport.Fields.Count;
                                    breakRow.Cells.Add(breakCell);
                                }
                            }
                        }
                    }

                    HtmlTableRow pivotRow = new HtmlTableRow();
                    context.Global.Rows.Add(pivotRow);
                    pivotRow.Attributes["class"] = "ReportHeader";
                    HtmlTableCell pivotCell = new HtmlTableCell("td");
                    // headerCellClass is a format string; the part index fills any {0}
                    // placeholder, and "EmptyCell" simply ignores it.
                    pivotCell.Attributes["class"] = String.Format(headerCellClass, pivotsGroupTitlePartIndex);
                    pivotCell.Attributes["style"] = style;

                    pivotCell.ColSpan = context.ProcessedReport.Fields.Count;
                    pivotCell.InnerHtml = pivotsGroupTitlePart;
                    pivotRow.Cells.Add(pivotCell);
                }
            }
            return pivotsGroupTitleParts.Any(f => !String.IsNullOrEmpty(f));
        }

        private void RenderVgHierarchy(global::AdHoc.Controls.HtmlRenderContext context)
        {
            #region disable widths

            AdHocDataTable data = context.FormatResult.FormattedData;

            // Hidden columns are removed from both the data and the grid, iterating backwards, but
            // only when their counts match.
            if (data.Columns.Count == context.ReportGrid.Columns.Count)
            {
                for (int i = data.Columns.Count - 1; i > -1; i--)
                {
                    if (!context.ReportGrid.Columns[i].Visible)
                    {
                        data.Columns.RemoveAt(i);
                        context.ReportGrid.Columns.RemoveAt(i);
                    }
                }
            }

            #endregion disable widths

            string rowsVisibility = RowsVisibility;

            AdHocDataTableTitle headers = AdHocDataTableToolkit.GetTableTitle(context.ExecuteResult.FormattedTables, context.FormatResult, false, false);
            int chgAnalysisIndex = 0;
            // The index of the first non-master field, which is the number of leading group
            // columns. If field 0 is not a master, or all fields are masters, the value becomes
            // the field count.
            for( int i = 0; i < context.ProcessedReport.Fields.Count; i++ )
            {
                if( !context.ProcessedReport.Fields[i].Master )
                {
                    chgAnalysisIndex = i;
                    break;
                }
            }
            if( chgAnalysisIndex == 0 )
                chgAnalysisIndex = context.ProcessedReport.Fields.Count;

            HtmlTableRow tableRow;
            HtmlTableCell tempCell;

            // The grid is kept only as a source of styles and cell colors. Its own header and
            // footer are off, since rows are drawn into context.Global.
            context.ReportGrid.WriteCloseTableTag = context.ReportGrid.WriteOpenTableTag = true;
            context.ReportGrid.ShowHeader = false;
            context.ReportGrid.ShowFooter = false;

            //render pivot group row to "Separate pivots" report
            var isPivotGroupTitleRendered = InsertGroupHeader(context, 0, 0, chgAnalysisIndex, "EmptyCell");

            //render header for table
            int separatorCount = context.ProcessedReport.Fields.Count(f => f.Separator);
            // The pivot title row comes first. Header rows are then drawn once, when the shared
            // table is still empty, or again after a pivot title; columns before separatorCount
            // (fields flagged Separator) are left out.
            if (context.Global.Rows.Count == 0 || isPivotGroupTitleRendered)
            {
                bool hasMultiPivots = false;
                for (int i = 0; i < context.ReportGrid.Columns.Count && !hasMultiPivots; i++)
                {
                    if (context.ReportGrid.Columns[i] is AdvancedBoundColumn)
                    {
                        var colName = (context.ReportGrid.Columns[i] as AdvancedBoundColumn).DataField;
                        var colHeader = context.ReportGrid.Columns[i].HeaderText.Replace("<div style=\"display:inline-block;\">", "").Replace("<div>", "").Replace("</div>", "");
                        hasMultiPivots = (colHeader != colName && colName.StartsWith(colHeader) && colName.Contains("@"));
                    }
                }
                if (hasMultiPivots)
                {
                    context.Global.Rows.Add(tableRow = new HtmlTableRow());
                    tableRow.Attributes["class"] = "ReportHeader";

                    string prevRow = null;
                    bool isFirstClm = true;
                    int colspan = 0;

                    //has last block
                    for (int i = 0; i < context.ReportGrid.Columns.Count + 1; i++)
                    {
                        // Same grouping as AppendMultiPivots: a sentinel pass flushes the last
                        // group, and cells get a colspan when a group covers several columns.
                        DataGridColumn column = i < context.ReportGrid.Columns.Count ? context.ReportGrid.Columns[i] : null;
                        if (column == null || column.Visible)
                        {
                            var colName = column == null ? "a@" + (prevRow ?? "null") + "last" : (column as AdvancedBoundColumn).DataField;
                            string currRow = null;
                            int firstDog = colName.IndexOf("@");
                            if (firstDog > 0)
                            {
                                currRow = colName.Substring(firstDog + 1);
                            }
                            if (currRow != prevRow && !isFirstClm)
                            {
                                tableRow.Cells.Add(tempCell = new HtmlTableCell("td"));
                                tempCell.InnerHtml = "<nobr>" + StringToolkit.ProcessResponseText(prevRow) + "</nobr>";
                                if (string.IsNullOrEmpty(prevRow))
                                {
                                    tempCell.Attributes["class"] = "EmptyCell";
                                }
                                if (colspan > 1)
                                {
                                    tempCell.Attributes["colspan"] = colspan.ToString();
                                }
                                tempCell.Attributes["align"] = "center";
                                prevRow = currRow;
                                colspan = 1;
                            }
                            else
                            {
                                isFirstClm = false;
                                prevRow = currRow;
                                colspan++;
                            }
                        }
                    }
                }

                context.Global.Rows.Add(tableRow = new HtmlTableRow());
                tableRow.Attributes["class"] = "ReportHeader";
                int columnIndex = 0;

                foreach (AdHocDataColumn column in data.Columns)
                {
                    if (columnIndex >= separatorCount)
                    {
                        tableRow.Cells.Add(tempCell = new HtmlTableCell("td"));
                        string value = column.Name;
                        // Header text is the column name up to its first "@", so "Sales@East"
                        // shows as "Sales".
                        if (value.IndexOf("@") > 0)
                        {
                            value = value.Substring(0, value.IndexOf("@"));
                        }
                        tempCell.InnerHtml = "<nobr>" + StringToolkit.ProcessResponseText(value) + "</nobr>";
                        
                        // Label justification of the field at the same position aligns the header
                        // cell when it is set.
                        if (columnIndex < context.ProcessedReport.Fields.Count && context.ProcessedReport.Fields[columnIndex] != null && context.ProcessedReport.Fields[columnIndex].LabelJustification != HorizontalAlign.NotSet)
                        {
                            tempCell.Align = context.ProcessedReport.Fields[columnIndex].LabelJustification.ToString().ToLower();
                        }
                    }
                    columnIndex++;
                }
                // Remembers where data rows begin, so offsets into the agrows string are counted
                // from here.
                context.HeaderRowNumber = context.RowNumber;
            }


            #region rendering row cells

            int totalCols = data.Columns.Count;

            // Hold the last toggle images per column, so rows that start a new group can hide
            // images created for earlier rows.
            var imgsChg = new HtmlImage[totalCols];
            var imgsExp = new HtmlImage[totalCols];
            var canDrillDown = new bool[totalCols];
            // Created on the first table and kept across the report's tables, since
            // RenderGridReport resets it only once per report.
            if (context.ExpanderAvailability == null)
            {
                context.ExpanderAvailability = new bool[totalCols];
                for (int i = 0; i < totalCols; i++)
                {
                    context.ExpanderAvailability[i] = true;
                }
            }

            int rowNumber = -1;
            foreach (AdHocDataRow row in data.Rows)
            {
                rowNumber++;
                var i = -1;
                var cellTexts = new string[totalCols];
                for (int j = separatorCount; j < totalCols; j++)
                {
                    cellTexts[j] = row[j].ToString();

                    // determine if current group is the last group - to show "-" toggle or disable that toggle
                    if (rowNumber + 1 < context.ExecuteResult.FormattedTables[context.TableIndex].FormattedData.Rows.Count)
                    {
                        // A group column can drill down when the next row has the same value
                        // there. On a table's last row, the next table's first row is compared
                        // over all columns up to this one.
                        if (j < chgAnalysisIndex && cellTexts.Length != chgAnalysisIndex && context.ExecuteResult.FormattedTables[context.TableIndex].FormattedData.Rows[rowNumber + 1][j].ToString() == cellTexts[j])
                        {
                            canDrillDown[j] = true;
                        }
                    }
                    else
                    {
                        if (j < chgAnalysisIndex && context.TableIndex + 1 < context.ExecuteResult.FormattedTables.Count)
                        {
                            bool areEquals = true;
                            for (var k = j; k >= 0; k--)
                            {
                                if (context.ExecuteResult.FormattedTables[context.TableIndex + 1].FormattedData.Rows[0][k].ToString() !=
                                    context.ExecuteResult.FormattedTables[context.TableIndex].FormattedData.Rows[0][k].ToString())
                                {
                                    areEquals = false;
                                }
                            }
                            canDrillDown[j] = areEquals && context.ExecuteResult.FormattedTables[context.TableIndex + 1].FormattedData.Rows[0][j].ToString() ==
                                              context.ExecuteResult.FormattedTables[context.TableIndex].FormattedData.Rows[0][j].ToString();
                        }
                    }

                    // determine if group has the same value as above - to hide it
                    bool isEmptyValue = false;
                    // A group value equal to the previous row's is blanked. On a table's first row
                    // it is compared with the previous table's first row across all columns up to
                    // this one.
                    if (rowNumber > 0)
                    {
                        if (j < chgAnalysisIndex && rowNumber > 0 && context.ExecuteResult.FormattedTables[context.TableIndex].FormattedData.Rows[rowNumber - 1][j].ToString() == cellTexts[j])
                        {
                            cellTexts[j] = "";
                            isEmptyValue = true;
                        }
                    }
                    else if (j < chgAnalysisIndex && context.TableIndex > 0)
                    {
                        bool areEquals = true;
                        for (var k = j; k >= 0; k--)
                        {
                            if (context.ExecuteResult.FormattedTables[context.TableIndex - 1].FormattedData.Rows[0][k].ToString() != context.ExecuteResult.FormattedTables[context.TableIndex].FormattedData.Rows[0][k].ToString())
                            {
                                areEquals = false;
                            }
                        }
                        if (areEquals)
                        {
                            cellTexts[j] = "";
                            isEmptyValue = true;
                        }
                    }


                    // For a non-blank value, the title part at index j + AgPivotGroupNum is
                    // written into that same index of cellTexts, provided another title part
                    // follows it.
                    if (j + context.AgPivotGroupNum + 1 < headers.Count && !isEmptyValue)
                    {
                        cellTexts[j + context.AgPivotGroupNum] = headers[j + context.AgPivotGroupNum].Title;
                    }

                    // The first non-blank column is the row's level: 0 for a new top group, higher
                    // for deeper rows.
                    if (!string.IsNullOrEmpty(cellTexts[j]) && i == -1)
                    {
                        i = j;
                    }
                }
                // Rows whose cells are all blank produce no output row.
                if (i != -1)
                {
                    // Toggle images held from earlier rows at this level or deeper are made
                    // invisible, and held images for columns above this level are dropped from
                    // tracking.
                    for (int j = i; j < imgsChg.Length; j++)
                    {
                        if (imgsChg[j] != null)
                        {
                            imgsChg[j].Visible = false;
                        }
                        if (imgsExp[j] != null)
                        {
                            imgsExp[j].Visible = false;
                        }
                    }
                    for (int j = 0; j < i; j++)
                    {
                        imgsChg[j] = null;
                        imgsExp[j] = null;
                    }

                    // A level keeps its expander only when it can drill down and has text on this
                    // row.
                    for (int j = i; j < chgAnalysisIndex; j++)
                    {
                        context.ExpanderAvailability[j] = canDrillDown[j] && !string.IsNullOrEmpty(cellTexts[j]);
                    }

                    tableRow = new HtmlTableRow();

                    // Row state comes from agrows at offset RowNumber - HeaderRowNumber when the
                    // string is long enough. Otherwise rows are hidden unless groups are expanded.
                    // For example, a header at row 1 and row number 4 read character 3.
                    bool hideRow = !string.IsNullOrEmpty(rowsVisibility) && rowsVisibility.Length > context.RowNumber - context.HeaderRowNumber
                                    ? rowsVisibility[context.RowNumber - context.HeaderRowNumber] == '0'
                                    : !AdHocSettings.ExpandVisualGroupGrids;
                    // Hidden rows below the top level record in "closed" how many enclosing levels
                    // are collapsed: i minus the levels without an expander.
                    if (hideRow && i > 0)
                    {
                        // calculate minimal rows closed
                        int minClosingCount = i;
                        for (int j = 0; j < i; j++)
                        {
                            if (!context.ExpanderAvailability[j])
                            {
                                minClosingCount--;
                            }
                        }

                        tableRow.Style["display"] = "none";
                        tableRow.Attributes["closed"] = minClosingCount.ToString();
                    }

                    tableRow.Attributes["level"] = i.ToString();
                    // Row classes depend on row parity and on the level, capped at 3.
                    if (context.RowNumber % 2 == 0)
                    {
                        if (i == 0) tableRow.Attributes["class"] = "ReportItemHG0";
                        else if (i == 1) tableRow.Attributes["class"] = "ReportItemHG1";
                        else if (i == 2) tableRow.Attributes["class"] = "ReportItemHG2";
                        else if (i >= 3) tableRow.Attributes["class"] = "ReportItemHG3";
                    }
                    else
                    {
                        if (i == 0) tableRow.Attributes["class"] = "AlternatingItemHG0";
                        else if (i == 1) tableRow.Attributes["class"] = "AlternatingItemHG1";
                        else if (i == 2) tableRow.Attributes["class"] = "AlternatingItemHG2";
                        else if (i >= 3) tableRow.Attributes["class"] = "AlternatingItemHG3";
                    }
                    context.RowNumber++;
                    // With DHTML off, hidden rows are left out of the table instead of being sent
                    // with display:none.
                    if (!RenderingOptions.IgnoreDhtml || tableRow.Style["display"] != "none")
                    {
                        context.Global.Rows.Add(tableRow);
                    }

                    // Column index for Excel formatting. It starts after the separators and is
                    // advanced by GetExcelCellFormatAttribute on each call.
                    int dataPadder = separatorCount;
                    for (int j = separatorCount; j < cellTexts.Length; j++)
                    {
                        //write grid html cleared from groups
                        tempCell = new HtmlTableCell("td");

                        // Cell classes follow the row level, capped at 3. Excel output may then
                        // replace them with a format class.
                        if (i == 0) tempCell.Attributes["class"] = "GridCellHG0";
                        else if (i == 1) tempCell.Attributes["class"] = "GridCellHG1";
                        else if (i == 2) tempCell.Attributes["class"] = "GridCellHG2";
                        else if (i >= 3) tempCell.Attributes["class"] = "GridCellHG3";

                        if (RenderingOptions.IsExcelRenderrer)
                        {
                            var excelTags = GetExcelCellFormatAttribute("", data, cellTexts[j], ref dataPadder, 0, true, ListItemType.Item);
                            if (excelTags != null && string.Compare(excelTags.Item1, "class", StringComparison.OrdinalIgnoreCase) == 0 && !string.IsNullOrEmpty(excelTags.Item2))
                            {
                                tempCell.Attributes["class"] = excelTags.Item2;
                            }
                        }
                        // Assumes grid items line up with data rows by index. Without a
                        // conditional color, group columns use the alternating color and other
                        // columns the item color.
                        string bgColor = context.ReportGrid.Items[rowNumber].Cells[j].Style["background"];
                        if (string.IsNullOrEmpty(bgColor))
                        {
                            if (j < chgAnalysisIndex)
                            {
                                bgColor = ColorTranslator.ToHtml(reportSet.Style.Colors.AlternatingItemColor.Color);
                            }
                            else
                            {
                                bgColor = ColorTranslator.ToHtml(reportSet.Style.Colors.ItemColor.Color);
                            }
                        }
                        tempCell.Style.Add("background-color", bgColor);
                        // ColorTranslator.ToHtml returns an empty string for Color.Empty, which
                        // switches to the set's item text color.
                        string fgColor = ColorTranslator.ToHtml(context.ReportGrid.Items[rowNumber].Cells[j].ForeColor);
                        if (string.IsNullOrEmpty(fgColor))
                        {
                            fgColor = ColorTranslator.ToHtml(reportSet.Style.Colors.ItemForegroundColor.Color);
                        }
                        tempCell.Style.Add("color", fgColor);

                        // Field justification aligns data cells. Without it, cells are
                        // left-aligned.
                        if (j < context.ProcessedReport.Fields.Count && context.ProcessedReport.Fields[j] != null && context.ProcessedReport.Fields[j].Justification != HorizontalAlign.NotSet)
                        {
                            tempCell.Align = context.ProcessedReport.Fields[j].Justification.ToString().ToLower();
                        }
                        else
                        {
                            tempCell.Align = "left";
                        }

                        tableRow.Cells.Add(tempCell);

                        var lp = new System.Web.UI.WebControls.Panel();
                        tempCell.Controls.Add(lp);
                        lp.CssClass = "GridLabel";
                        lp.Controls.Add(new LiteralControl("<nobr>"));
                        // Toggle images are added only for group columns with text, when DHTML is
                        // on and output is not print. They are visible only where drilling down is
                        // possible; the minus image is hidden when groups start collapsed, and the
                        // plus image when they start expanded.
                        if (j < chgAnalysisIndex && !string.IsNullOrEmpty(cellTexts[j]) && !RenderingOptions.IgnoreDhtml && !IsForAnyPrint)
                        {
                            imgsChg[j] = new HtmlImage();
                            imgsChg[j].Visible = canDrillDown[j];
                            lp.Controls.Add(imgsChg[j]);
                            imgsChg[j].Src = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=minus.gif";
                            if (!AdHocSettings.ExpandVisualGroupGrids)
                            {
                                imgsChg[j].Style["display"] = "none";
                            }
                            imgsChg[j].Attributes["onclick"] = "AG_hideOrShow(event)";
                            imgsChg[j].Attributes["minus"] = "1";
                            imgsChg[j].Attributes["class"] = "ag-icon-hide";
                            imgsExp[j] = new HtmlImage();
                            imgsExp[j].Visible = canDrillDown[j];
                            lp.Controls.Add(imgsExp[j]);
                            imgsExp[j].Src = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=plus.gif";
                            if (AdHocSettings.ExpandVisualGroupGrids)
                            {
                                imgsExp[j].Style["display"] = "none";
                            }
                            imgsExp[j].Attributes["onclick"] = "AG_hideOrShow(event)";
                            imgsExp[j].Attributes["class"] = "ag-icon-show";
                            tempCell.Attributes["level"] = j.ToString();
                        }
                        // Bold and italic come from the field at the same position; columns past
                        // the field list are normal.
                        tempCell.Style["font-weight"] = j < context.ProcessedReport.Fields.Count && context.ProcessedReport.Fields[j].IsBold ? "bold" : "normal";
                        tempCell.Style["font-style"] = j < context.ProcessedReport.Fields.Count && context.ProcessedReport.Fields[j].IsItalic ? "italic" : "normal";
                        var tempString = cellTexts[j];

                        // A leading non-breaking space separates the toggle images from the text,
                        // except when DHTML is off or for print.
                        lp.Controls.Add(new LiteralControl((!RenderingOptions.IgnoreDhtml && !IsForAnyPrint ? "&nbsp;" : "") + tempString + "</nobr>"));
                    }
                }
            }

            #endregion

            HtmlTableRow TableRow2 = new HtmlTableRow();
            TableRow2.Attributes["class"] = "ReportFooter";
            //render empty tds for footer (bottom)
            bool someHasText = false;
            // The footer row is added only if some column has footer text; other cells stay empty.
            for (int i = 0; i < context.ReportGrid.Columns.Count; i++)
            {
                if (!string.IsNullOrEmpty(context.ReportGrid.Columns[i].FooterText))
                {
                    someHasText = true;
                }
                HtmlTableCell footerCell = new HtmlTableCell();
                footerCell.InnerText = StringToolkit.ProcessResponseText(context.ReportGrid.Columns[i].FooterText);
                TableRow2.Cells.Add(footerCell);
            }
            if (someHasText)
            {
                context.Global.Rows.Add(TableRow2);
            }
            // context.ReportGrid is replaced with a new, empty grid once the shared table holds
            // the rows.
            context.ReportGrid = new AdHocDataGrid(reportSet, RenderingOptions);
        }

        private void RenderAnalysisGrid(global::AdHoc.Controls.HtmlRenderContext context)
        {
            // Delegates to AnalisysGridRenderer with the print flags, the agrows row state and the
            // set's page-break settings.
            AnalisysGridRenderer generator = new AnalisysGridRenderer(context, RenderingOptions, RowsVisibility, IsForAnyPrint, reportSet.PageBreakAfterVisualGroups, reportSet.PageBreakOnSplit);
            generator.Render();
        }

        private string GetPageButtonLink(object from, object to, int totalRecords, string reportFullName, ReportSet reportSet)
        {
            // Without a contentId parameter, EnsureID runs first so this control has an ID on the
            // page.
            if (string.IsNullOrEmpty(Parameters["contentId"]))
            {
                EnsureID();
            }
            // The client call reloads the report for results=from-to. from and to may be numbers
            // or JavaScript fragments that splice in values computed on the client.
            return string.Format("GetRenderedReportSet(false,'results={0}-{1}', this)", from, to);
        }

        private List<int> GetVisiblePages(int pagesCount)
        {
            List<int> visiblePages = new List<int>();

            // Builds a zero-based page list around the current page: up to two pages before and
            // after, plus the first and last page, with -1 for a gap of more than one page.
            // Current page 5 of 10 gives 0, -1, 3, 4, 5, 6, 7, -1, 9.
            int currentPage = (ResultsInterval.Start - 1) / reportSet.ItemsPerPageForRendering;
            visiblePages.Add(currentPage);
            for (int i = currentPage - 1; i >= 0 && i >= currentPage - 2; i--)
            {
                visiblePages.Insert(0, i);
            }

            // The first page is added when the window starts after it. A gap marker is placed only
            // when at least one page is left out; for current page 3, the list starts 0, 1, 2, 3
            // with no gap.
            if (visiblePages.Count > 0 && visiblePages[0] > 0)
            {
                if (visiblePages[0] > 1)
                {
                    visiblePages.Insert(0, -1);
                }
                visiblePages.Insert(0, 0);
            }

            for (int i = currentPage + 1; i < pagesCount && i <= currentPage + 2; i++)
            {
                visiblePages.Add(i);
            }
            // Same rule at the end; for current page 1 of 10 the list ends 3, -1, 9.
            if (visiblePages.Count > 0 && visiblePages[visiblePages.Count - 1] < pagesCount - 1)
            {
                if (visiblePages[visiblePages.Count - 1] < pagesCount - 2)
                {
                    visiblePages.Add(-1);
                }
                visiblePages.Add(pagesCount - 1);
            }

            return visiblePages;
        }

        private void AddPageLink(int pageNum, HtmlTableCell cell, int totalRecords, ReportSet reportSet, string reportFullName)
        {
            // The label is the page's record range, capped at the total; page 4 at 20 per page
            // with 95 records shows 81-95.
            int pageStart = pageNum * reportSet.ItemsPerPageForRendering + 1;
            int pageEnd = (pageNum + 1) * reportSet.ItemsPerPageForRendering;
            if (pageEnd > totalRecords)
            {
                pageEnd = totalRecords;
            }
            string pageRecordsLabel = pageStart.ToString() + "-" + pageEnd.ToString();

            HtmlAnchor pageNumberLink = new HtmlAnchor();
            pageNumberLink.Style["padding-right"] = "16px";
            pageNumberLink.Attributes["class"] = "iz-pagelink";
            pageNumberLink.InnerText = pageRecordsLabel;
            cell.Controls.Add(pageNumberLink);
            // The link whose range matches the current interval exactly is bold italic, with no
            // click handler, and carries data-active-page.
            if (pageStart == ResultsInterval.Start && pageEnd == ResultsInterval.End)
            {
                pageNumberLink.Style["font-style"] = "italic";
                pageNumberLink.Style["font-weight"] = "bold";
                pageNumberLink.Attributes["data-active-page"] = pageStart + "-" + pageEnd;
            }
            else
            {
                pageNumberLink.HRef = "javascript:void(0);";
                pageNumberLink.Attributes["onclick"] = GetPageButtonLink(pageStart, pageEnd, totalRecords, reportFullName, reportSet);
            }
            pageNumberLink.Style["float"] = "left";
            // Each link's ID carries its zero-based page number.
            pageNumberLink.Attributes.Add("id", "paginationControl" + pageNum.ToString());
        }

        private static string GetParametersRequiredMessage(FilterValue fv, List<Pair<int, string>> emptyRequiredFilters, string customMessage)
        {
            // A custom message wins over everything and is wrapped in h2.
            if (!string.IsNullOrEmpty(customMessage))
            {
                return "<h2>" + customMessage + "</h2>";
            }
            string message = ManagedResources.Instance["PleaseSelectParameters"];
            // Otherwise the generic prompt is followed by one line per empty required filter
            // ("Filter #n - alias"). When none are listed, a prompt for the FilterValue rule is
            // used, and None keeps the generic prompt.
            if (emptyRequiredFilters.Count > 0)
            {
                foreach (Pair<int, string> pair in emptyRequiredFilters)
                {
                    message += string.Format("<br/>{0} #{1} - {2}", ManagedResources.Instance["Filter"], pair.First, pair.Second);
                }
            }
            else
            {
                switch (fv)
                {
                    case FilterValue.All:
                        message = ManagedResources.Instance["PleaseEnterValuesAll"];
                        break;
                    case FilterValue.AtLeastOne:
                        message = ManagedResources.Instance["PleaseEnterValuesOne"];
                        break;
                    case FilterValue.TheFirst:
                        message = ManagedResources.Instance["PleaseEnterValuesFirst"];
                        break;
                    case FilterValue.TheFirstTwo:
                        message = ManagedResources.Instance["PleaseEnterValuesTwo"];
                        break;
                }
            }

            return "<h2>" + message + "</h2>";
        }

        private HtmlTable GenerateReportTable(ReportSet reportSet, Hashtable reportControls, bool isDashBoard)
        {
            // Lays the report containers out in an HTML table by each report's Position, fixing
            // row, cell, span and width.
            HtmlTable result = new HtmlTable();
            result.Style.Add("width", "100%");
            result.Style.Add("border", "none");
            result.Style.Add("border-width", "0");
            result.Style.Add("border-spacing", "0");
            result.Style.Add("border-collapse", "collapse");

            Report detail = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
            // A detail report with more fields than the preview limit replaces the whole layout
            // with the limit message. A pivot limit line is added when the report has an extra
            // column.
            if (detail != null && detail.Fields.Count > AdHocSettings.PreviewColumnLimit)
            {
                HtmlTableRow tr = new HtmlTableRow();
                HtmlTableCell td = new HtmlTableCell();
                td.Style.Add("padding", "0");
                tr.Cells.Add(td);
                result.Rows.Add(tr);

                var control = new System.Web.UI.WebControls.PlaceHolder();
                var message = AdHocSettings.PreviewColumnLimitMessage;
                if (detail.ExtraColumn != null)
                    message += string.Format("<br/>" + ManagedResources.Instance["PivotLimitText"], AdHocSettings.PreviewColumnLimit);
                control.Controls.Add(new LiteralControl(message));
                td.Controls.Add(control);
                return result;
            }

            List<string> positions = new List<string>();

            // For new dashboard printing, positions are flattened into one column ordered by Y and
            // then X. The originals are saved as XML first and read back at the end.
            if (RenderingOptions.NewDashboardPrinting)
            {
                // Maps Y to (X to report index). A second report at the same X and Y is left out
                // of the map.
                SortedList<int, SortedList<int, int>> reportsByPosition = new SortedList<int, SortedList<int, int>>();
                for (int i = 0; i < reportSet.Reports.Count; i++)
                {
                    var curReport = reportSet.Reports[i];
                    if (curReport != null && reportControls.Contains(curReport.Name))
                    {
                        if (!reportsByPosition.ContainsKey(curReport.Position.Y))
                        {
                            reportsByPosition.Add(curReport.Position.Y, new SortedList<int, int>());
                        }
                        if (!reportsByPosition[curReport.Position.Y].ContainsKey(curReport.Position.X))
                        {
                            reportsByPosition[curReport.Position.Y].Add(curReport.Position.X, i);
                        }
                    }
                }
                for (int i = 0; i < reportSet.Reports.Count; i++)
                {
                    var curReport = reportSet.Reports[i];
                    string position = null;
                    if (curReport != null && reportControls.Contains(curReport.Name))
                    {
                        StringBuilder positionBdr = new StringBuilder();
                        using (StringWriter sw = new StringWriter(positionBdr))
                        using (XmlTextWriter xw = new XmlTextWriter(sw))
                        {
                            curReport.Position.WriteXml(xw);
                        }
                        position = positionBdr.ToString();

                        // these lines calculate the correct reposition for the reports
                        // we need them because of the change: IsVisible is now checked, not number of reports
                        int newY = 0;
                        // newY counts the reports before this one in (Y, X) order. With Y=0 at X 0
                        // and 2 and Y=1 at X 0, the report at Y=1 gets 2.
                        for (int y = 0; y < reportsByPosition.Keys.Count; y++)
                        {
                            if (reportsByPosition.Keys[y] == curReport.Position.Y)
                            {
                                for (int x = 0; x < reportsByPosition[reportsByPosition.Keys[y]].Keys.Count; x++)
                                {
                                    if (reportsByPosition[reportsByPosition.Keys[y]].Keys[x] == curReport.Position.X)
                                    {
                                        break;
                                    }
                                    newY++;
                                }
                                break;
                            }
                            else
                            {
                                newY += reportsByPosition[reportsByPosition.Keys[y]].Keys.Count;
                            }
                        }

                        // Each report becomes a full-width cell in its own row, with span 3 and
                        // its sizes cleared.
                        curReport.Position.X = 0;
                        curReport.Position.Y = newY;
                        curReport.Position.ColSpan = 3;
                        curReport.Position.DbDsgn2Height = 0;
                        curReport.Position.RowSpan = 1;
                        curReport.Position.Height = 0;
                        curReport.Position.Width = 0;
                    }
                    positions.Add(position);
                }
            }
            // Used to put a divider after every rendered report except the last.
            var visibleReportsCount = reportSet.Reports.All.Count(r => reportControls.Contains(r.Name));
            int renderedReportsCount = 0;
            foreach (Report report in reportSet.Reports.All)
            {
                if (reportControls.Contains(report.Name))
                {
                    // Dashboards outside new printing put every report at X 0, Y 0, one after
                    // another in one cell.
                    int tdX = !reportSet.IsDashBoard || RenderingOptions.NewDashboardPrinting ? report.Position.X : 0;
                    int tdY = !reportSet.IsDashBoard || RenderingOptions.NewDashboardPrinting ? report.Position.Y : 0;
                    // Rows are added until row tdY exists.
                    while (result.Rows.Count <= tdY)
                    {
                        result.Rows.Add(new HtmlTableRow());
                    }
                    bool hasPictureCharts = false;
                    try
                    {
                        // Any exception while reading the charting engine leaves the flag false.
                        hasPictureCharts = AdHocSettings.ChartingEngine == ChartingEngine.HtmlChart;
                    }
                    catch
                    {
                    }

                    // Designer sets put all reports of a row into one cell as one div per X. Other
                    // sets use one cell per X.
                    if (reportSet.ReportSetType == ReportSetType.ReportDesigner)
                    {
                        HtmlTableCell emptyTd1;
                        if (result.Rows[tdY].Cells.Count == 0)
                        {
                            emptyTd1 = new HtmlTableCell();
                            emptyTd1.Style.Add("padding", "0");
                            result.Rows[tdY].Cells.Add(emptyTd1);
                        }
                        else
                        {
                            emptyTd1 = result.Rows[tdY].Cells[0];
                        }
                        while (emptyTd1.Controls.Count <= tdX)
                        {
                            HtmlGenericControl wrapper = new HtmlGenericControl("div");
                            // Reports whose names start with "detail", compared
                            // case-insensitively, do not get the autoWide class.
                            if (!report.Name.ToLowerInvariant().StartsWith("Detail".ToLowerInvariant()))
                                wrapper.Attributes.Add("class", "autoWide");
                            string styleAttr = "";

                            // The wrapper gets width 100% except for charts when charts are not
                            // HTML charts. Picture charts rendered as images are also centered.
                            if (!report.IsChart || hasPictureCharts)
                                styleAttr += "width:100%;";
                            if (reportSet.IsRenderingToPicture && report.IsChart && !report.IsVisualization && hasPictureCharts)
                                styleAttr += "text-align:center;";

                            if (!string.IsNullOrEmpty(styleAttr))
                                wrapper.Attributes.Add("style", styleAttr);

                            emptyTd1.Controls.Add(wrapper);
                        }
                    }
                    else
                    {
                        System.Web.UI.HtmlControls.HtmlTableCell emptyTd2;
                        while (result.Rows[tdY].Cells.Count <= tdX)
                        {
                            result.Rows[tdY].Cells.Add(emptyTd2 = new HtmlTableCell());
                            emptyTd2.Style.Add("padding", "0");
                        }
                    }
                    // The target is the X-th div in the row's cell for designer sets, otherwise
                    // the X-th cell.
                    Control control = reportSet.ReportSetType == ReportSetType.ReportDesigner
                                        ? result.Rows[tdY].Cells[0].Controls[tdX]
                                        : (Control)result.Rows[tdY].Cells[tdX];

                    var controlTyped = control as HtmlControl;
                    // Each container is tagged with its report's name.
                    if (controlTyped != null)
                        controlTyped.Attributes["report"] = report.Name;

                    bool titleRendered = false;

                    if (isDashBoard)
                    {
                        if (RenderingOptions.NewDashboardPrinting)
                        {
                            // In new dashboard printing, reports after the first are separated by
                            // two line breaks before their title or description.
                            if (renderedReportsCount > 0)
                            {
                                if (!string.IsNullOrEmpty(report.Title) || !string.IsNullOrEmpty(report.Description))
                                {
                                    control.Controls.Add(new LiteralControl("<br/><br/>"));
                                }
                            }
                            if (!string.IsNullOrEmpty(report.Title))
                            {
                                control.Controls.Add(new LiteralControl(string.Format("<span class='DashboardPrintTitle'>{0}</span><br/>", report.ProcessedTitle)));
                                titleRendered = true;
                            }
                            if (!string.IsNullOrEmpty(report.Description))
                            {
                                control.Controls.Add(new LiteralControl(string.Format("<span class='DashboardPrintDescription'>{0}</span><br/>", report.Description)));
                                titleRendered = true;
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(report.Title))
                        {
                            LiteralControl lc = new LiteralControl();
                            lc.Text = string.Format("<span class='ReportTitle'>{0}</span><br>", report.ProcessedTitle);
                            if (report.ReportType == "Summary")
                            {
                                // The summary title carries the ID Summary-contentRow, which
                                // GenerateReportsControl uses to hide it when no summary rows are
                                // on the page.
                                lc.ID = "Summary-contentRow";
                            }
                            control.Controls.Add(lc);
                        }
                    }

                    if (isDashBoard && RenderingOptions.NewDashboardPrinting && !titleRendered && renderedReportsCount > 0)
                    {
                        control.Controls.Add(new LiteralControl("<br/><br/>"));
                    }

                    if (isDashBoard)
                    {
                        // Dashboard report names must contain "@". The part after the first "@" is
                        // the name used in the view and edit links.
                        string reportName = report.Name.Split('@')[1];
                        // Viewer mode is detected from a query that contains
                        // "wscmd=renderedreportpart". It adds hover handlers and a header bar with
                        // the title and buttons.
                        bool viewerMode = HttpContext.Current != null && HttpContext.Current.Request.Url.Query.Contains("wscmd=renderedreportpart");
                        // Scrolling parts get a fixed height of 250px, except for manual or PDF
                        // printing. Charts use a body class without scrolling.
                        control.Controls.Add(new LiteralControl(string.Format("<div class='{1}' style='{0}'><table style='width:100%;border:none;border-width:0;border-spacing:0;border-collapse:collapse;'><tr {2}><td style='padding: 0;'>",
                                                                                 !RenderingOptions.PrintManual && report.DashScrollBar && !RenderingOptions.ForHtml2PdfPrint ? "height:250px;" : "",
                                                                                  report.IsChart ? "DashPartBodyNoScroll" : "DashPartBody",
                                                                                  viewerMode ? "onmouseover='HORR_ShowHideReportHeaderButtons(this, true)' onmouseout='HORR_ShowHideReportHeaderButtons(this, false)'" : "")));
                        if (viewerMode)
                        {
                            var controlTitles = new LiteralControl();
                            if (AdHocSettings.ShowDesignLinks)
                            {
                                control.Controls.Add(new LiteralControl(string.Format("<td><a href='{0}{1}{2}' target='_blank' style='text-decoration:none;'><div class='ViewImage'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</div></td>", AdHocSettings.ReportViewerWithDelimiter, AdHocSettings.ReportNameParameterName, Utility.ReportNameToWebName(reportName))));
                                control.Controls.Add(new LiteralControl(string.Format("<td><a href='{0}{1}{2}' target='_blank' style='text-decoration:none'><div class='EditImage'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</div></a></td>", AdHocSettings.ReportDesignerUrlWithDelimiter, AdHocSettings.ReportNameParameterName, Utility.ReportNameToWebName(reportName))));
                                controlTitles.Text = string.Format("<td width='100%' align='center'><span class='ReportTitle'>{0}</span></a></td>", report.ProcessedTitle);
                                if (report.ReportType == "Summary")
                                {
                                    controlTitles.ID = "Summary-contentRow";
                                }
                                control.Controls.Add(controlTitles);

                                control.Controls.Add(new LiteralControl(string.Format("<td><img src='{0}image=expand.png' style='cursor:pointer;visibility:hidden;float:right;' onclick='HORR_NewShowHideReport(this)'/></td>", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter)));
                                control.Controls.Add(new LiteralControl(string.Format("<td><img style='cursor:pointer;visibility:hidden;float:right;' src='{0}image=delete-red.gif' onclick='HORR_NewCloseReport(this)'/></td>", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter)));
                            }
                            else
                            {
                                control.Controls.Add(new LiteralControl(string.Format("<a href='{0}{1}{2}' target='_blank' style='text-decoration:none'><div class='ViewImage' style='display:inline-block; float:left;'>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;</div></a>", AdHocSettings.ReportViewerWithDelimiter, AdHocSettings.ReportNameParameterName, Utility.ReportNameToWebName(reportName))));
                                controlTitles.Text = string.Format("<span class='ReportTitle'>{0}</span><br>", report.ProcessedTitle);
                                if (report.ReportType == "Summary")
                                {
                                    controlTitles.ID = "Summary-contentRow";
                                }
                                control.Controls.Add(controlTitles);
                            }
                            // The header bar's table closes here, and the report itself goes into
                            // a DashDivToHide container.
                            control.Controls.Add(new LiteralControl("</td></tr></table>"));
                            control.Controls.Add(new LiteralControl("<div class='DashDivToHide' style=''>"));
                            control.Controls.Add((Control)reportControls[report.Name]);
                            control.Controls.Add(new LiteralControl("</div></div>"));
                        }
                        else
                        {
                            control.Controls.Add((Control)reportControls[report.Name]);
                            control.Controls.Add(new LiteralControl("</td></tr></table></div>"));
                        }
                    }
                    else
                    {
                        HtmlTable tempTable = new HtmlTable();
                        // Report tables span the full width unless grids are minimized; picture
                        // charts always span it.
                        if (!MinWidth || (report.IsChart && report.ParentReportSet.IsRenderingToPicture))
                        {
                            tempTable.Style.Add("width", "100%");
                        }
                        tempTable.Style.Add("border", "none");
                        tempTable.Style.Add("border-width", "0");
                        tempTable.Style.Add("border-spacing", "0");
                        tempTable.Style.Add("border-collapse", "collapse");
                        HtmlTableRow tempTableRow = new HtmlTableRow();
                        HtmlTableCell tempTableCell = new HtmlTableCell();
                        tempTableCell.Style.Add("padding", "0");
                        if (!RenderingOptions.IsExcelRenderrer)
                        {
                            tempTableRow.Style["border"] = "none";
                            tempTableCell.Style["border"] = "none";
                        }
                        tempTableCell.Controls.Add((Control)reportControls[report.Name]);
                        tempTableRow.Cells.Add(tempTableCell);
                        tempTable.Rows.Add(tempTableRow);
                        control.Controls.Add(tempTable);
                    }

                    // adding vertical scroll divider here
                    if (!Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.AsEmbeddedSubreport)) && renderedReportsCount < visibleReportsCount - 1)
                    {
                        // A spacer table follows every report except the last and except inside
                        // embedded subreports.
                        control.Controls.Add(new LiteralControl("<table><tr><td><div><table><tr><td>&nbsp;</td></tr></table></div></td></tr></table>"));
                    }

                    if (reportSet.ReportSetType != ReportSetType.ReportDesigner)
                    {
                        // Outside the designer, each cell is top-aligned and takes its span from
                        // the report position.
                        result.Rows[tdY].Cells[tdX].VAlign = "Top";
                        result.Rows[tdY].Cells[tdX].ColSpan = report.Position.ColSpan;
                        result.Rows[tdY].Cells[tdX].RowSpan = report.Position.RowSpan;
                    }
                    renderedReportsCount++;
                }
            }
            // Rows that got no cells are removed, iterating backwards.
            for (int k = result.Rows.Count - 1; k > -1; k--)
            {
                if (result.Rows[k].Cells.Count == 0)
                {
                    result.Rows.RemoveAt(k);
                }
            }
            if (reportSet.ReportSetType != ReportSetType.ReportDesigner)
            {
                for (int rowId = result.Rows.Count - 1; rowId > -1; rowId--)
                {
                    int count = result.Rows[rowId].Cells.Count;
                    for (int cellId = result.Rows[rowId].Cells.Count - 1; cellId > -1; cellId--)
                    {
                        // Width uses integer division; three cells get 33% each.
                        result.Rows[rowId].Cells[cellId].Width = string.Format("{0}%", 100 / count);
                    }
                }
            }
            if (RenderingOptions.NewDashboardPrinting)
            {
                for (int i = 0; i < reportSet.Reports.Count; i++)
                {
                    // Saved positions are read back into the same report indexes, which undoes the
                    // flattening above.
                    if (reportSet.Reports[i] != null && !string.IsNullOrEmpty(positions[i]))
                    {
                        using (StringReader sr = new StringReader(positions[i]))
                        using (XmlTextReader xr = new XmlTextReader(sr))
                        {
                            reportSet.Reports[i].Position.ReadXml(xr);
                        }
                    }
                }
            }
            return result;
        }

        #region cell styling
        private static void ApplyBackgroundColors(System.Web.UI.WebControls.DataGrid grid, FormatContext formatContext, Interval interval)
        {
            // Gauges are skipped, because their color descriptors hold gauge properties rather
            // than cell colors.
            if (formatContext.Report != null && formatContext.Report.IsGauge)
                // gauge used BackgroundColor and BorderColor format properties as a resource of gauge properties
                return;
            // Applies background, text color and replacement text per grid item, looked up at
            // source row interval.Start + i - 1. With start 11, item 0 uses row 10.
            foreach (FieldFormatDescriptor descriptor in formatContext.FieldFormatDescriptors)
            {
                // Each descriptor's column is found by its source column name, and that index
                // addresses the grid cells.
                int sourceColumnIndex = formatContext.SourceData.Columns.IndexOf(descriptor.SourceDataColumn.Name);
                if (descriptor.BackgroundColorDescriptor != null)
                {
                    for (int i = 0; i < grid.Items.Count; i++)
                    {
                        Color bgColor = descriptor.GetBackgroundColor(interval.Start + i - 1);
                        if (bgColor != Color.Empty)
                        {
                            grid.Items[i].Cells[sourceColumnIndex].Style.Add("background", ColorTranslator.ToHtml(bgColor));
                        }
                    }
                }
                if (descriptor.TextColorDescriptor != null)
                {
                    for (int i = 0; i < grid.Items.Count; i++)
                    {
                        Color bgColor = descriptor.GetTextColor(interval.Start + i - 1);
                        if (bgColor != Color.Empty)
                        {
                            grid.Items[i].Cells[sourceColumnIndex].ForeColor = bgColor;
                        }
                    }
                }
                if (descriptor.RangeValueDescriptor != null)
                {
                    for (int i = 0; i < grid.Items.Count; i++)
                    {
                        string text = descriptor.GetRangeValue(interval.Start + i - 1);
                        if (!string.IsNullOrEmpty(text))
                        {
                            // A non-empty range value replaces the cell text.
                            grid.Items[i].Cells[sourceColumnIndex].Text = text;
                        }
                    }
                }
            }
        }

        private static string TableItemStyleToString(TableItemStyle src, bool noColor, bool useFont)
        {
            StringBuilder result = new StringBuilder();
            Type tableStyleType = typeof(TableItemStyle);
            // Maps TableItemStyle properties to CSS names, read by reflection. Empty strings,
            // empty colors, NotSet borders and empty units are skipped; a red ForeColor and a 1px
            // Width give "color:Red;width:1px;".
            string[][] names = new string[][]{
                new string[] { "BorderColor", "border-color"},
                new string[] { "BorderStyle", "border-style"},
                new string[] { "BorderWidth", "border-width"},
                new string[] { "ForeColor", "color"},
                new string[] { "Height", "height"},
                new string[] { "Width", "width"}
            };

            if (noColor)
            {
                // noColor drops the foreground color entry, so the caller can supply its own
                // color.
                names[3] = null;
            }

            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null)
                {
                    object value = tableStyleType.GetProperty(names[i][0]).GetValue(src, null);
                    if (value != null)
                    {
                        if (value.GetType() == typeof(string))
                        {
                            if (String.IsNullOrEmpty((string)value))
                            {
                                continue;
                            }
                        }
                        else if (value.GetType() == typeof(Color))
                        {
                            if ((Color)value == Color.Empty)
                            {
                                continue;
                            }
                            value = ColorTranslator.ToHtml((Color)value);
                        }
                        else if (value.GetType() == typeof(BorderStyle))
                        {
                            if ((BorderStyle)value == BorderStyle.NotSet)
                            {
                                continue;
                            }
                            value = ((BorderStyle)value).ToString().ToLowerInvariant();
                        }
                        else if (value.GetType() == typeof(Unit) && (Unit)value == Unit.Empty)
                        {
                            continue;
                        }
                        result.Append(names[i][1]).Append(':').Append(value).Append(';');
                    }
                }
            }

            // With useFont, italic and the family are added when set, and the size is always
            // added.
            if (useFont)
            {
                FontInfo font = src.Font;
                if (font.Italic)
                {
                    result.Append("font-style:italic;");
                }
                if (!string.IsNullOrEmpty(font.Name))
                {
                    result.AppendFormat("font-family:{0};", font.Name);
                }
                result.AppendFormat("font-size:{0};", font.Size);
            }
            return result.ToString();
        }

        private static LiteralControl CreateStyleLiteralControl(Report report)
        {
            // Style block for analysis grid cells. Report colors are used, with the set's colors
            // as fallback through AdHocStyle.GetColor.
            var result = new StringBuilder("<style type='text/css'>");
            result.AppendFormat("table.AnalysisGrid td.GridCell{{padding:2px 2px 2px 15px;background-color:{0};{1}}}\n",
                ColorTranslator.ToHtml(AdHocStyle.GetColor(report.Style.Colors.HeaderColor, report.ParentReportSet.Style.Colors.HeaderColor).Color),
                TableItemStyleToString(AdHocSettings.GridHeaderStyle, false, true));
            result.AppendFormat("table.AnalysisGrid td.Item{{border:solid 1px {0};font-size:8pt;color:{1};background-color:{2};{3}}}\n",
                ColorTranslator.ToHtml(AdHocStyle.GetColor(report.Style.Colors.BorderColor, report.ParentReportSet.Style.Colors.BorderColor).Color),
                ColorTranslator.ToHtml(AdHocStyle.GetColor(report.Style.Colors.ItemForegroundColor, report.ParentReportSet.Style.Colors.ItemForegroundColor).Color),
                ColorTranslator.ToHtml(AdHocStyle.GetColor(report.Style.Colors.ItemColor, report.ParentReportSet.Style.Colors.ItemColor).Color),
                TableItemStyleToString(AdHocSettings.GridItemStyle, true, false));
            result.Append("</style>");
            return new LiteralControl(result.ToString());
        }

        private void SetDataGridStyle(Report report, DataGrid dg, bool useAlternating, bool allAlternating, FormatContext formatContext)
        {
            // With ApplyItemStyle, styling is done through CSS classes. Otherwise inline borders,
            // padding and colors come from settings and report styles, with a bold footer of
            // doubled border width.
            if (ApplyItemStyle)
            {
                string cssClass = "ReportTable";
                if (report.IsSimpleGridReport && report.EnableResponsiveGrid)
                {
                    cssClass += " SimpleGrid";
                }
                dg.CssClass = cssClass;
                dg.GridLines = GridLines.None;

                // Inverted grids: the first cell of each item is a header, and the following cells
                // alternate item and alternating classes.
                if (report.InvertApplied && !report.IsGauge)
                {
                    foreach (DataGridItem item in dg.Items)
                    {
                        if (item.Cells.Count > 0)
                        {
                            item.Cells[0].CssClass = "ReportHeader";
                        }
                        for (int i = 1; i < item.Cells.Count; i++)
                        {
                            if (i % 2 == 0)
                            {
                                item.Cells[i].CssClass = "AlternatingItem";
                            }
                            else
                            {
                                item.Cells[i].CssClass = "ReportItem";
                            }
                        }
                    }
                }
                else if (report.IsGauge)
                {
                    // Gauges mark the first item as a header and all others as items.
                    for (int i = 0; i < dg.Items.Count; i++)
                    {
                        dg.Items[i].CssClass = i == 0 ? "ReportHeader" : "ReportItem";
                    }

                }
                else
                {
                    dg.HeaderStyle.CssClass = "ReportHeader";
                    dg.ItemStyle.CssClass = allAlternating ? "AlternatingItem" : "ReportItem";
                    if (useAlternating && !allAlternating)
                    {
                        dg.AlternatingItemStyle.CssClass = "AlternatingItem";
                    }
                }

                // With field-value CSS, field-value tables switch to fv classes.
                if (allAlternating && !string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl))
                {
                    dg.CssClass = dg.CssClass + " fvTable";
                    dg.ItemStyle.CssClass = "fvRow";
                    dg.AlternatingItemStyle.CssClass = "fvRow";
                }
                if (formatContext != null)
                {
                    // ex1 removes everything except digits and "-", ex2 removes a "-" that follows
                    // a digit or "-". "1,234-56" thus becomes "123456" and "-$12" becomes "-12";
                    // decimal separators go too, so "12.5" reads as 125.
                    Regex ex1 = StringToolkit.GetRegex("[^-\\d]", RegexOptions.None, true);
                    Regex ex2 = StringToolkit.GetRegex("(?<=[-\\d])-", RegexOptions.None, true);
                    foreach (FieldFormatDescriptor descriptor in formatContext.FieldFormatDescriptors)
                    {
                        if (descriptor.Field.Gradient)
                        {
                            int sourceColumnIndex = formatContext.SourceData.Columns.IndexOf(descriptor.SourceDataColumn.Name);
                            double max = double.MinValue;
                            double min = double.MaxValue;
                            bool haveNumeric = false;
                            double d;
                            foreach (DataGridItem item in dg.Items)
                            {
                                var s = ex2.Replace(ex1.Replace(item.Cells[sourceColumnIndex].Text, ""), "");
                                if (double.TryParse(s, out d))
                                {
                                    haveNumeric = true;
                                    if (min > d)
                                    {
                                        min = d;
                                    }
                                    if (max < d)
                                    {
                                        max = d;
                                    }
                                }
                            }
                            SortedList<string, int> uniqueValues = new SortedList<string, int>();
                            if (haveNumeric)
                            {
                                // Equal minimum and maximum widen the range to 1, so the scale
                                // factor below never divides by zero.
                                if (max - min < 1E-20)
                                {
                                    max = min + 1;
                                }
                                // Scales values to 0..255; values 10..60 give k = 5.1, and 35 maps
                                // to class BGG128.
                                double k = 255.0 / (max - min);
                                foreach (DataGridItem item in dg.Items)
                                {
                                    var s = ex2.Replace(ex1.Replace(item.Cells[sourceColumnIndex].Text, ""), "");
                                    if (!double.TryParse(s, out d))
                                    {
                                        d = double.NaN;
                                    }
                                    if (double.IsNaN(d))
                                    {
                                        d = uniqueValues.IndexOfKey(item.Cells[sourceColumnIndex].Text);
                                    }
                                    if (!double.IsNaN(d))
                                    {
                                        // The CSS class name carries the rounded step, so each
                                        // step has its own class.
                                        int tmpColor = (int)Math.Round(k * (d - min));
                                        item.Cells[sourceColumnIndex].CssClass = "BGG" + (tmpColor.ToString());
                                    }
                                }
                            }
                        }
                    }
                }

                // The footer class applies in every class-based branch.
                dg.FooterStyle.CssClass = "ReportFooter";
            }
            else
            {
                dg.Style.Add("border-style", "solid");
                dg.Style.Add("border-color", ColorTranslator.ToHtml(AdHocSettings.ReportBorderColor));
                dg.Style.Add("border-width", "1");
                dg.Style.Add("border-collapse", "collapse");

                dg.Style.Add("padding-left", "4");
                dg.Style.Add("padding-right", "4");
                dg.Style.Add("padding-top", "1");
                dg.Style.Add("padding-bottom", "1");

                dg.HeaderStyle.CopyFrom(AdHocSettings.GridHeaderStyle);
                dg.HeaderStyle.BorderColor = AdHocStyle.GetColor(report.Style.Colors.BorderColor, report.ParentReportSet.Style.Colors.BorderColor).Color;
                dg.HeaderStyle.BackColor = AdHocStyle.GetColor(report.Style.Colors.HeaderColor, report.ParentReportSet.Style.Colors.HeaderColor).Color;

                dg.ItemStyle.CopyFrom(AdHocSettings.GridItemStyle);
                dg.ItemStyle.BorderColor = dg.HeaderStyle.BorderColor;
                dg.ItemStyle.ForeColor = AdHocStyle.GetColor(report.Style.Colors.ItemForegroundColor, report.ParentReportSet.Style.Colors.ItemForegroundColor).Color;
                dg.ItemStyle.BackColor = AdHocStyle.GetColor(report.Style.Colors.ItemColor, report.ParentReportSet.Style.Colors.ItemColor).Color;
                dg.FooterStyle.CopyFrom(dg.ItemStyle);
                dg.FooterStyle.Font.Bold = true;
                // The footer border is twice as wide as the item border, in the same unit.
                dg.FooterStyle.BorderWidth = new Unit(dg.FooterStyle.BorderWidth.Value * 2, dg.FooterStyle.BorderWidth.Type);
            }
        }
        #endregion cell styling

        #region data grid event handlers

        private void OnItemDataBound(object sender, DataGridItemEventArgs e)
        {
            DataGridItem item = e.Item;
            ListItemType itemType = item.ItemType;
            TableCellCollection cells = item.Cells;

            // In inverted grids the header item gets the same alternating column classes as data
            // items.
            if (itemType == ListItemType.Header)
            {
                var grid = sender as AdHocDataGrid;
                if (grid != null && grid.Inverted)
                {
                    if (cells.Count > 0)
                    {
                        cells[0].CssClass = "ReportHeader";
                    }
                    for (int i = 1; i < cells.Count; i++)
                    {
                        if (i % 2 == 0)
                        {
                            cells[i].CssClass = "AlternatingItem";
                        }
                        else
                        {
                            cells[i].CssClass = "ReportItem";
                        }
                    }
                }
            }
            else if (itemType == ListItemType.Item || itemType == ListItemType.AlternatingItem)
            {
                int tableColumnsCount = -1;
                DataGridColumnCollection columns = null;

                // An item's parent is the grid's table, whose parent is the DataGrid that owns the
                // columns.
                Control itemParent = item.Parent;
                if (itemParent != null)
                {
                    DataGrid dataGrid = itemParent.Parent as DataGrid;
                    if (dataGrid != null)
                    {
                        columns = dataGrid.Columns;
                        tableColumnsCount = columns.Count;
                    }
                }

                for (int i = 0; i < cells.Count; i++)
                {
                    TableCell cell = cells[i];
                    // Cells showing only "&nbsp;" are emptied.
                    if (string.Compare((cell.Text ?? "").Trim(), "&nbsp;", StringComparison.OrdinalIgnoreCase) == 0)
                        cell.Text = "";

                    // A positive item width of the column becomes the cell's min-width.
                    if (i < tableColumnsCount)
                    {
                        Unit width = columns[i].ItemStyle.Width;
                        if (width.Value > 0)
                        {
                            cell.Style["min-width"] = width.ToString();
                        }
                    }
                }
            }
        }

        private void DgItemCreated(object sender, DataGridItemEventArgs e)
        {
            // Excel only: sets a format class on each cell through GetExcelCellFormatAttribute,
            // skipping date cells.
            if (ApplyItemStyle)
            {
                int cellIndex = 0;
                AdHocDataGrid gridControl = (AdHocDataGrid)sender;
                AdHocDataTable gridTable = (AdHocDataTable)gridControl.DataSource;
                DataRow row = null;
                DataGridItem item = e.Item;
                if (item.DataItem is DataRowView)
                {
                    row = ((DataRowView)item.DataItem).Row;
                }
                TableCellCollection cellCollection = item.Cells;
                for (int i = Math.Min(cellCollection.Count, gridControl.Columns.Count), j = 0; j < i; j++)
                {
                    TableCell cell = cellCollection[j];
                    var col = gridControl.Columns[j] as BoundColumn;
                    // Bound columns without a data field, such as spacer columns, are plain text
                    // and do not advance cellIndex.
                    if (col != null && string.IsNullOrEmpty(col.DataField))
                    {
                        cell.Attributes["class"] = "xls-text";
                    }
                    else
                    {
                        // Row values are read only when the item wraps a DataRowView; otherwise
                        // null is passed.
                        var name = row != null ? row.ItemArray[cellIndex] : null;
                        var excelTags = GetExcelCellFormatAttribute(cell.Attributes["class"], gridTable, name, ref cellIndex, item.ItemIndex, true, item.ItemType);
                        if (excelTags != null && string.Compare(excelTags.Item1, "class", StringComparison.OrdinalIgnoreCase) == 0 && !string.IsNullOrEmpty(excelTags.Item2))
                        {
                            cell.Attributes["class"] = excelTags.Item2;
                        }
                    }
                }
            }
        }
        #endregion data grid event handlers

        #region generating columns
        private void GridGenerateColumns(global::AdHoc.Controls.HtmlRenderContext context)
        {
            // Creates one AdvancedBoundColumn per field format descriptor with sorting, header,
            // footer total, alignment and width. Afterwards the grand total row is removed from
            // the data once the footers have read it.
            TableFormatResult tableFormatResult = context.FormatResult;
            bool showFooter = context.ReportGrid.ShowFooter;
            AdHocDataGrid reportGrid = context.ReportGrid;
            bool sortingOrderFound = false;
            AdHocDataTable data = tableFormatResult.FormattedData;
            int minWidthCounter = 0;
            double totalWidth = 0;
            UnitType widthType = UnitType.Pixel;
            bool enableWidth = true;
            bool serverSortable = AdHocSettings.SortGridOnServerInViewer;

            string gt = "@" + ManagedResources.Instance["Total"];
            FormatCollection formats = AdHocSettings.Formats;

            for (int i = 0; i < tableFormatResult.FormatContext.FieldFormatDescriptors.Count; i++)
            {
                FieldFormatDescriptor fieldFormatDescriptor = (FieldFormatDescriptor)tableFormatResult.FormatContext.FieldFormatDescriptors[i];
                string excelForm = null;
                if (RenderingOptions.IsExcelRenderrer)
                {
                    // Scans up to 100 rows of column i. A value that starts with "0" and has only
                    // digits, such as "007", sets AdditionalData to an apostrophe.
                    int count = Math.Min(tableFormatResult.FormattedData.Rows.Count, 100);
                    bool isStringOrDate = true;
                    for (int r = 0; r < count && isStringOrDate; r++)
                    {
                        string s = tableFormatResult.FormattedData.Rows[r][i] as string;
                        if (!string.IsNullOrEmpty(s) && s[0] == '0')
                        {
                            for (int j = 0; j < s.Length && isStringOrDate; isStringOrDate = char.IsNumber(s, j), j++)
                                ;
                            isStringOrDate = !isStringOrDate;
                        }
                    }
                    if (!isStringOrDate)
                        excelForm = "'";
                }
                AdHocDataColumn adHocDataColumn = fieldFormatDescriptor.TargetDataColumn;
                Field field = fieldFormatDescriptor.Field;

                var advancedBoundColumn = new AdvancedBoundColumn
                {
                    FieldGuid = field.GUID,
                    IsExcel = RenderingOptions.IsExcelRenderrer,
                    AdditionalData = excelForm
                };

                var expectedValueType = field.ExpectedValueType;
                if (expectedValueType == null)
                {
                    expectedValueType = typeof(string);
                }
                // Columns are sorted as strings unless the expected type is numeric or DateTime; a
                // missing type counts as string.
                advancedBoundColumn.SortAsStrings = !Utility.IsNumeric(expectedValueType) && expectedValueType != typeof(DateTime);

                // Sort buttons are written only when client sorting is allowed.
                if (!RenderingOptions.AllowClientSorting)
                {
                    // let's not write sort buttons in PDFs
                    advancedBoundColumn.showSortButtons = false;
                }
                advancedBoundColumn.ParentId = ClientID;
                advancedBoundColumn.IsMultilineHeader = field.IsMultilineHeader;
                // Extra fields are not client-sortable when grids are sorted on the server.
                bool serverSortableMode = serverSortable && field.ExtraField;
                if (RenderingOptions.AllowClientSorting && !context.ProcessedReport.AddDeltas && !serverSortableMode)
                {
                    advancedBoundColumn.CanBeSorted = true;
                    advancedBoundColumn.AdvancedSortFormat = fieldFormatDescriptor.Field.FormatString;

                    // The sort format is the field's format string, replaced by a named format's
                    // own string when one is registered.
                    var format = formats.Get(fieldFormatDescriptor.Field.FormatString);
                    if (format is BaseFormat)
                    {
                        string formatString = ((BaseFormat)format).FormatString;
                        if (!string.IsNullOrEmpty(formatString))
                        {
                            advancedBoundColumn.AdvancedSortFormat = formatString;
                        }
                    }

                    // Only the first field with an order gets a default direction, unless server
                    // sorting is on, in which case every ordered field gets one.
                    if (!sortingOrderFound || AdHocSettings.SortGridOnServerInViewer)
                    {
                        // set sorting order
                        switch (fieldFormatDescriptor.Field.OrderType)
                        {
                            case OrderType.ASC:
                                advancedBoundColumn.DefaultDirection = SortDirection.Asc;
                                sortingOrderFound = true;
                                break;
                            case OrderType.DESC:
                                advancedBoundColumn.DefaultDirection = SortDirection.Desc;
                                sortingOrderFound = true;
                                break;
                        }
                    }

                    // The footer row is not counted as a sortable row.
                    advancedBoundColumn.SortableRowsCount = data.Rows.Count - (showFooter ? 1 : 0);
                }
                // Footers on the last table show the last data row, which holds the grand totals.
                if (showFooter && data.Rows.Count > 0 && context.IsLastTable)
                {
                    object objValue = data.Rows[data.Rows.Count - 1][fieldFormatDescriptor.TargetDataColumn.Name];
                    if (!Convert.IsDBNull(objValue))
                    {
                        if (!(objValue is string) || ((string)objValue).Trim() != "")
                        {
                            // A gauge bitmap is saved as PNG, served, and shown as the footer
                            // image.
                            if (objValue.GetType() == typeof(Bitmap))
                            {
                                Bitmap gaugeBitmap = (Bitmap)objValue;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    gaugeBitmap.Save(ms, ImageFormat.Png);
                                    var gaugeFid = Teltera.AdHoc.ResponseServer.Add(new FileContentGenerator(Guid.NewGuid().ToString(), ms.ToArray(), "gauge.png", "PNG"));
                                    advancedBoundColumn.FooterText = string.Format("<img width={2} height={3} src=\"{0}fid={1}\"/>",
                                        AdHocSettings.ResponseServerWithDelimiter, gaugeFid, gaugeBitmap.Width, gaugeBitmap.Height);
                                }
                            }
                            else
                            {
                                bool isExpressionTotal = false;
                                // Totals of expression columns, named "Total" or containing "@"
                                // plus the localized total word after position 0, are italic.
                                // Other footers follow the field's italic setting.
                                if (fieldFormatDescriptor.TargetDataColumn.Name == "Total" || fieldFormatDescriptor.TargetDataColumn.Name.IndexOf(gt) > 0)
                                {
                                    if (fieldFormatDescriptor.Field != null && fieldFormatDescriptor.Field.ColumnName == "-Expression-")
                                    {
                                        advancedBoundColumn.FooterStyle.Font.Italic = true;
                                        isExpressionTotal = true;
                                    }
                                }
                                if (!isExpressionTotal && fieldFormatDescriptor.Field != null)
                                    advancedBoundColumn.FooterStyle.Font.Italic = fieldFormatDescriptor.Field.IsItalic;
                                advancedBoundColumn.FooterText = objValue.ToString();

                                #region hyperliked values in total rows

                                // A link template in the total is replaced by the template's name.
                                if (AdHocLinkStringTemplate.IsTemplateFound(advancedBoundColumn.FooterText))
                                // process subtotal row -- prepare to use @DisplayValueLink_0
                                {
                                    var ahlst = AdHocLinkStringTemplate.FindTemplates(advancedBoundColumn.FooterText).FirstOrDefault();
                                    if (ahlst != null)
                                        advancedBoundColumn.FooterText = ahlst.Name;
                                }

                                #endregion hyperliked values in total rows

                                string columnName = fieldFormatDescriptor.TargetDataColumn.Name;

                                // The footer becomes a subtotal-label span showing the raw value,
                                // with a tooltip "column (function)". With anti-XSS enabled, the
                                // column name and subtotal title are HTML-encoded twice, and the
                                // title is prefixed with a space.
                                advancedBoundColumn.FooterText =
                                    string.Format("<span class='subtotal-label' title='{1} ({2})'>{0}</span>",
                                        objValue,
                                        RequestToolkit.UseAntiXss()
                                            ? Microsoft.Security.Application.Encoder.HtmlEncode(
                                                Microsoft.Security.Application.Encoder.HtmlEncode(columnName))
                                            : columnName,
                                        StringToolkit.Capitalize(fieldFormatDescriptor.Field.GetFinalSubtotalFunction)
                                            .Replace("_", " "));

                                string subtotalTitle = fieldFormatDescriptor.Field.SubtotalTitle;
                                if (!string.IsNullOrEmpty(subtotalTitle))
                                {
                                    subtotalTitle = RequestToolkit.UseAntiXss()
                                        ? Microsoft.Security.Application.Encoder.HtmlEncode(Microsoft.Security.Application.Encoder.HtmlEncode(subtotalTitle))
                                        : subtotalTitle;
                                }
                                advancedBoundColumn.FooterText = subtotalTitle + " " + advancedBoundColumn.FooterText;
                            }
                        }
                    }
                }


                int atIndexHtml = field.Description.IndexOf("@");
                // Header text is the column name, or the description part before "@" when the
                // description has an "@" after position 0. A null processed name falls back to the
                // processed description.
                advancedBoundColumn.HeaderText = "<div style=\"display:inline-block;\">" + (atIndexHtml <= 0 ? StringToolkit.ProcessResponseText(fieldFormatDescriptor.TargetDataColumn.Name) ?? field.ProcessedDescription : StringToolkit.ProcessResponseText(field.Description.Substring(0, atIndexHtml))) + "</div>";
                advancedBoundColumn.HeaderStyle.HorizontalAlign = field.LabelJustification;

                advancedBoundColumn.DataField = adHocDataColumn.Name;
                if (field.IsItalic)
                {
                    advancedBoundColumn.ItemStyle.Font.Italic = true;
                }
                if (field.IsBold)
                {
                    advancedBoundColumn.ItemStyle.Font.Bold = true;
                }

                // Alignment is the field's justification. Otherwise numeric and bool columns align
                // right and all others left.
                advancedBoundColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Left;
                advancedBoundColumn.FooterStyle.HorizontalAlign = HorizontalAlign.Left;
                if (field.Justification != HorizontalAlign.NotSet)
                {
                    advancedBoundColumn.ItemStyle.HorizontalAlign = field.Justification;
                    advancedBoundColumn.FooterStyle.HorizontalAlign = field.Justification;
                }
                else if (Utility.IsNumeric(adHocDataColumn.DataType) || Utility.IsNumeric(fieldFormatDescriptor.SourceDataColumn.DataType) || fieldFormatDescriptor.SourceDataColumn.DataType == typeof(bool))
                {
                    advancedBoundColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Right;
                    advancedBoundColumn.FooterStyle.HorizontalAlign = HorizontalAlign.Right;
                }
                // Width comes from the field or the report default. A total is kept only while
                // every column uses the first column's absolute unit (pixel, inch, mm, cm); three
                // 100px columns give a grid width of 300px.
                var width = field.Width;
                if (width == Unit.Empty && field.ParentReport != null)
                {
                    width = field.ParentReport.ColumnsWidth;
                }
                if (width != Unit.Empty && enableWidth)
                {
                    if (i == 0)
                    {
                        switch (width.Type)
                        {
                            case UnitType.Pixel:
                            case UnitType.Inch:
                            case UnitType.Mm:
                            case UnitType.Cm:
                                widthType = width.Type;
                                break;
                            default: // point, pica, percentage, em, ex
                                enableWidth = false;
                                break;
                        }
                    }
                    else if (widthType != width.Type)
                    {
                        enableWidth = false;
                    }
                    advancedBoundColumn.ItemStyle.Width = width;
                    totalWidth += width.Value;
                    minWidthCounter++;
                }
                if (!fieldFormatDescriptor.UserVisible)
                {
                    advancedBoundColumn.Visible = false;
                }
                reportGrid.Columns.Add(advancedBoundColumn);
            }
            // The grid width is set only when every column had a width and the units agreed.
            if (reportGrid.Columns.Count == minWidthCounter && enableWidth)
            {
                reportGrid.Width = new Unit(totalWidth, widthType);
            }
            // The grand total row is removed from the data, except for analysis grids, since
            // ProcessPagination already left it out of the count.
            if (data.Rows.Count > 0 && context.ProcessedReport.AddGrandTotals && !context.ProcessedReport.IsValidAnalysisGrid)
            {
                data.Rows.RemoveAt(data.Rows.Count - 1);
            }
        }

        private void GridGenerateColumnsForFieldValue(System.Web.UI.WebControls.DataGrid reportGrid, TableFormatResult tableFormatResult)
        {
            // Field-value tables hold label and value column pairs. Labels, at even indexes, are
            // bold.
            AdHocDataTable data = tableFormatResult.FormattedData;
            int defWidth = 100;
            int spaceWidth = 0;
            int n = data.Columns.Count / 2;
            // Widths for grid-header tables with field-value CSS, by number of pairs, each add up
            // to 100%. Two pairs give 4 × 23% plus one 8% spacer, and four pairs 8 × 11% plus
            // three 4% spacers.
            switch (n)
            {
                case 1:
                    defWidth = 50;
                    spaceWidth = 0;
                    break;
                case 2:
                    defWidth = 23;
                    spaceWidth = 8;
                    break;
                case 3:
                    defWidth = 15;
                    spaceWidth = 5;
                    break;
                case 4:
                    defWidth = 11;
                    spaceWidth = 4;
                    break;
            }
            for (int i = 0; i < data.Columns.Count; i++)
            {
                AdHocDataColumn dataColumn = data.Columns[i];
                BoundColumn boundColumn = new BoundColumn();
                if (i % 2 == 0)
                {
                    boundColumn.ItemStyle.Font.Bold = true;
                }
                if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl) && !RenderingOptions.IsExcelRenderrer)
                {
                    boundColumn.ItemStyle.CssClass = boundColumn.ItemStyle.CssClass + (i % 2 == 0 ? " fvOddItem" : " fvEvenItem");
                }
                boundColumn.DataField = dataColumn.Name;
                boundColumn.ItemStyle.BorderWidth = 0;
                if (tableFormatResult.GridHeader)
                {
                    if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl))
                    {
                        boundColumn.ItemStyle.Width = Unit.Percentage(defWidth);
                    }
                    else
                    {
                        // Without field-value CSS, columns share the width equally; four columns
                        // get 25% each.
                        boundColumn.ItemStyle.Width = Unit.Percentage(100d / data.Columns.Count);
                    }
                }
                reportGrid.Columns.Add(boundColumn);
                // With field-value CSS, a blank spacer column follows every pair except the last.
                if (i % 2 != 0 && i != data.Columns.Count - 1 && !string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl))
                {
                    BoundColumn spaceColumn = new BoundColumn();
                    spaceColumn.DataField = "";
                    spaceColumn.ItemStyle.CssClass = "fvBlankItem";
                    spaceColumn.ItemStyle.Width = Unit.Percentage(spaceWidth);
                    reportGrid.Columns.Add(spaceColumn);
                }
            }
        }
        #endregion generating columns

        #region initialization
        protected override void OnInit(EventArgs e)
        {
            if (ReportOnly)
            {
                // Report-only output registers no scripts.
                RegisterSripts = false;
            }

            HttpContext context = HttpContext.Current;

            // Export requests with an "output" or "export" parameter are redirected to the
            // response server with the same query, and the response ends. The request context must
            // exist here.
            if (!string.IsNullOrEmpty(context.Request.Params["output"] ?? context.Request.Params["export"]))
            {
                var query = context.Request.Url.Query;
                if (!string.IsNullOrEmpty(query) && query[0] == '?')
                    query = query.Substring(1);
                context.Response.Redirect(AdHocSettings.ResponseServerWithDelimiter + query, true);
            }

            base.OnInit(e);
            // Child controls are created immediately, so filters and the interval are ready before
            // PreRender.
            EnsureChildControls();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlReportRenderer"/> class.
        /// </summary>
        public HtmlReportRenderer()
            : this(false, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlReportRenderer"/> class.
        /// </summary>
        /// <param name="isExcelReportRenderrer">if set to <c>true</c> [is Excel renderer].</param>
        public HtmlReportRenderer(bool isExcelReportRenderrer)
            : this(isExcelReportRenderrer, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlReportRenderer"/> class.
        /// </summary>
        /// <param name="isExcelReportRenderrer">if set to <see langword="true"/> [is Excel renderer].</param>
        /// <param name="ignoreDhtml">if set to <see langword="true"/> [ignore DHTML].</param>
        public HtmlReportRenderer(bool isExcelReportRenderrer, bool ignoreDhtml)
            : this(null)
        {
            // Excel output implies ignoring DHTML, and client sorting is allowed only with DHTML.
            RenderingOptions.IsExcelRenderrer = isExcelReportRenderrer;
            RenderingOptions.IgnoreDhtml = ignoreDhtml || RenderingOptions.IsExcelRenderrer;
            RenderingOptions.AllowClientSorting = !RenderingOptions.IgnoreDhtml;
        }

        internal HtmlReportRenderer(HtmlReportRendererOptions options)
        {
            // A null options object keeps the default instance created by the field initializer.
            if (options != null)
            {
                RenderingOptions = options;
            }

            // Defaults: blank parameters do not hide data, auto refresh and paging are on, reports
            // render, and item styles and stylesheets are applied.
            ShowDataWhenParametersBlank = true;
            AutoRefresh = true;
            AllowPaging = true;
            ResultsInterval = new Interval((string)null);

            RenderReports = true;

            ReportOnly = false;

            ApplyItemStyle = true;
            AddStyles = true;
            SubReportName = null;
        }

        protected override void CreateChildControls()
        {
            ReportSet drs = AdHocContext.CurrentReportSet;
            // Filters are checked without collecting missing ones; the collecting pass comes in
            // GenerateReportsControl.
            EnsureFiltersValidity(drs, null);

            Interval interval = ResultsInterval;
            // An open-ended interval (End of int.MaxValue) is capped to one page when paging; with
            // 20 per page, End becomes 20.
            if (AllowPaging && interval.End == int.MaxValue)
                interval.End = drs.ItemsPerPageForRendering;
            ResultsInterval = interval;

            // Report-only output stops here, before scripts, the div and the startup script.
            if (ReportOnly)
            {
                return;
            }

            Utility.RegisterCommonScripts(this);
            Utility.RegisterResponseServerScript("HtmlOutputReportResults");
            Utility.RegisterResponseServerScript("CustomScripts");

            if (HttpContext.Current != null && HttpContext.Current.Request != null)
            {
                var print = HttpContext.Current.Request.Params["print"];
                // The "print" parameter equal to "1" sets Print, and ForPrint turns on both Print
                // and PrintManual.
                if ((!string.IsNullOrEmpty(print) && print == "1") || RenderingOptions.ForPrint)
                    RenderingOptions.Print = true;
            }
            if (HttpContext.Current != null && HttpContext.Current.Request != null)
            {
                var print = HttpContext.Current.Request.Params["printmanual"];
                if ((!string.IsNullOrEmpty(print) && print == "1") || RenderingOptions.ForPrint)
                    RenderingOptions.PrintManual = true;
            }

            // Chart scripts are registered for HTML charts or when visualizations exist.
            if (AdHocSettings.ChartingEngine == ChartingEngine.HtmlChart || VisualizationsStorage.GetCategories().Length > 0)
            {
                Utility.RegisterResponseServerScript("NumberFormatter");
                Utility.RegisterResponseServerScript("vendor.highcharts.highcharts");
                Utility.RegisterResponseServerScript("vendor.highcharts.highcharts-more");
                Utility.RegisterResponseServerScript("vendor.highcharts.modules.funnel");

                if (RenderingOptions.Print)
                    Utility.RegisterResponseServerScript("ModernScripts.jquery-3.5.1.min");
            }

            // Printed dashboards embed their CSS files directly in the output.
            if (IsForAnyPrint && AdHocContext.CurrentReportSet.IsDashBoard)
            {
                List<string> embedded = new List<string>();
                string srp = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
                //Print Dash
                embedded.Add(srp + "extres=css.reset2.css");
                embedded.Add(srp + "extres=css.print.css");
                embedded.Add(srp + "extres=css.fun.css");

                embedded.Add(srp + "css=ModernStyles.jquery-ui-1.8.21.custom2");
                embedded.Add(srp + "css=ModernStyles.custom_dashboard");
                embedded.Add(srp + "css=DashboardViewer");
                embedded.Add(srp + "css=ModernStyles.jqui_modified2");

                var embeddedTemplates = Utility.GetScriptsEmbeded(embedded);

                Controls.Add(new LiteralControl(embeddedTemplates));
            }
            div.ID = ID + "_ReportsDiv";
            div.Attributes["onmouseover"] += OnMouseOverScript;
            div.Attributes["onmouseout"] += OnMouseOutScript;
            Controls.Add(div);
            // If the page's form cannot be found, the form ID passed to the client is empty.
            string formClientID = String.Empty;
            // Sometimes Page type cannot be cast into IStateFormatter interface and FindForm() cannot find the form.
            try
            {
                formClientID = Utility.FindForm(Page).ClientID;
            }
            catch (Exception)
            {
            }
            // The startup script passes client IDs, Top, the subreport, paging, the refresh
            // interval (0 when auto refresh is off), the blank-parameter flag, the currency
            // separator, the version and the upper-cased short date pattern. InvariantCulture
            // keeps the number formatting fixed.
            Utility.RegisterStartupScript(this, "HORR_Init", string.Format(CultureInfo.InvariantCulture, "<script type='text/javascript'>HORR_Init('{0}', '{1}', '{2}', {3}, '{4}', {5}, {6}, {7}, '{8}', {9}, '{10}');</script>", this.ClientID, div.ClientID, formClientID, drs.Top, SubReportName, AllowPaging ? "true" : "false", AutoRefresh ? AdHocSettings.ReportViewerRefreshInterval : 0, ShowDataWhenParametersBlank ? "true" : "false", AdHocSettings.Culture.NumberFormat.CurrencyDecimalSeparator, AdHocSettings.MaxVersion, AdHocSettings.Culture.DateTimeFormat.ShortDatePattern.ToUpper()));
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Styles go into the header placeholder of an enclosing ReportDesigner when there is
            // one, otherwise into this control.
            if (ApplyItemStyle)
            {
                var destCtrls = Controls;
                Control parentCtrl = this;
                while (parentCtrl != null && !typeof(ReportDesigner).IsAssignableFrom(parentCtrl.GetType()))
                {
                    parentCtrl = parentCtrl.Parent;
                }
                if (parentCtrl != null)
                {
                    destCtrls = ((ReportDesigner)parentCtrl).HeaderControlsPlaceHolder.Controls;
                }

                if (AddStyles)
                {
                    // Print output hides the datepicker; other output registers the UI stylesheet.
                    if (RenderingOptions.Print)
                    {
                        destCtrls.Add(new LiteralControl(string.Format("<style>{0}</style>", "#iz-ui-datepicker-div, #ui-datepicker-div {display: none;}")));
                    }
                    else
                    {
                        Utility.RegisterCss(Page, "ModernStyles.jquery-ui", this);
                    }

                    // AddStyles false still captures the style text into the fields, which Render
                    // may inline.
                    AdHocStyle.InsertStyles(AdHocContext.CurrentReportSet, destCtrls, "additionalStyle", false, out _insertedStyles, out _insertedStylesIe);
                    destCtrls.Add(new LiteralControl(string.Format("<style>{0}</style>", AdHocSettings.ReportCss)));
                    if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl))
                    {
                        destCtrls.Add(new LiteralControl(string.Format("<style>@import url({0});</style>", AdHocSettings.FieldValueCssUrl)));
                    }
                }
                else
                {
                    AdHocStyle.InsertStyles(AdHocContext.CurrentReportSet, destCtrls, "additionalStyle", true, out _insertedStyles, out _insertedStylesIe);
                }
            }

            if (RenderReports)
            {
                //this is exception for detail report-dependence
                //detail report accumulates filters
                if (AdHocSettings.InheritFiltersInSubreports && Page != null && Utility.GetFriendlyRnValue(Page.Request) != null)
                {
                    // Subreports keep the master's filters: the filters are unhidden temporarily
                    // so the serialized copy includes them, then restored. A failed read is
                    // ignored, and the copy is stored under a key built from the friendly report
                    // name.
                    var rs = ReportSet.InitializeNew();
                    var hiddenSaves = new bool[AdHocContext.CurrentReportSet.Filters.Count];
                    for (var i = 0; i < hiddenSaves.Length; i++)
                    {
                        hiddenSaves[i] = AdHocContext.CurrentReportSet.Filters[i].Hidden;
                        AdHocContext.CurrentReportSet.Filters[i].Hidden = false;
                    }
                    // Any exception while reading the copy is swallowed, and the Hidden flags are
                    // restored afterwards in either case.
                    try
                    {
                        //only hidden filters returned, so they are unhidden above
                        rs.ReadXml(AdHocContext.CurrentReportSet.WriteXmlWithoutAnyChanges());
                    }
                    catch { }
                    for (var i = 0; i < hiddenSaves.Length; i++)
                    {
                        AdHocContext.CurrentReportSet.Filters[i].Hidden = hiddenSaves[i];
                    }
                    AdHocContext.StoreReportSet(string.Format("CurrentMasterReportSet{0}", StringToolkit.UnifyReportName(Utility.GetFriendlyRnValue(Page.Request))), rs);
                }

                // base.OnPreRender runs before Prepare builds the report output.
                base.OnPreRender(e);
                Prepare();
            }

            // Tells client scripts where the response server and resources live.
            Controls.Add(new LiteralControl("<script type='text/javascript'>\r\n\tresponseServerWithDelimeter='" + AdHocSettings.ResponseServerWithDelimiter + "';\r\n\tresourcesProviderWithDelimeter='"
                + AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "';\r\n</script>"));

            if (!ReportOnly)
            {
                // For Firefox user agents, each element named reportTable has its innerHTML
                // reassigned to itself.
                Controls.Add(new LiteralControl(
@"<script type='text/javascript'>
	if (navigator.userAgent.indexOf(' Firefox/') > -1)
	{
		var tables = document.getElementsByName('reportTable');
		for (var i = 0; i < tables.length; i++)
			tables[i].innerHTML = tables[i].innerHTML;
	}
</script>"));

                // Post-render handlers are registered on postbacks while data is shown.
                if (_showData && Utility.PageIsPostBack(Page))
                {
                    Controls.Add(new LiteralControl(
@"<script type='text/javascript'>teltera.report.registerPostRenderHandlers();</script>"));
                }
            }
        }

        private string PickBestTableAlias(string colName, string currentAlias, int maxSearchInd, List<String> oldAliases, List<String> newAliases, List<Dictionary<string, int>> columns)
        {
            string bestFound = null;
            bool preserveRecentlyChedked = false;
            for (int i = 0; i < maxSearchInd; i++)
            {
                if (columns[i].ContainsKey(colName))
                {
                    if (currentAlias == oldAliases[i])
                    {
                        //means the column in renamed table; must be corresponding
                        return newAliases[i];
                    }
                    else if (!preserveRecentlyChedked)
                    {
                        if (currentAlias == newAliases[i])
                        {
                            preserveRecentlyChedked = true;
                        }
                        bestFound = newAliases[i];
                    }
                }
            }
            return bestFound;
        }

        internal string GetDataForCache()
        {
            // IgnoreCache stays set afterwards, so this control never reads or writes the HTML
            // cache after this call.
            RenderingOptions.IgnoreCache = true;
            if (Site != null && Site.DesignMode)
            {
                return "";
            }
            if (div == null)
            {
                return "";
            }
            // Returns the rendered HTML of a full generation; empty in design mode or when nothing
            // was produced.
            Control tableControl = GenerateReportsControl();
            if (tableControl == null)
            {
                return "";
            }
            var sb = new StringBuilder();
            using (StringWriter tw = new StringWriter(sb))
            using (HtmlTextWriter hw = new HtmlTextWriter(tw))
            {
                tableControl.RenderControl(hw);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Prepares this instance.
        /// </summary>
        public void Prepare()
        {
            // Produces _renderedReportData: cached HTML on a hit, otherwise the custom renderer's
            // output or the rendered control tree, passed through the configured post-processing
            // hook. Design mode and a missing div produce nothing.
            if ((Site != null && Site.DesignMode) || div == null)
            {
                return;
            }

            // New dashboard printing is turned on for print, PDF or scheduler runs reached through
            // an "anpid" parameter or targeting the new dashboard.
            if (!string.IsNullOrEmpty(RequestToolkit.GetPidParameterCached("anpid")) || RenderingOptions.TargetIsNewDashboard)
            { //get for scheduler and when from url
                if (RenderingOptions.ForPrint || RenderingOptions.ForHtml2PdfPrint || RenderingOptions.IsScheduler)
                {
                    RenderingOptions.NewDashboardPrinting = true;
                }
            }
            bool isExcelRenderrer = RenderingOptions.IsExcelRenderrer;
            bool isWorldRenderrer = RenderingOptions.ForWord;
            // An "output" starting with "xls" or "doc" counts as Excel or Word, which suppresses
            // the cache marker.
            if (Parameters != null && Parameters.Count > 0)
            {
                string output = Parameters["output"];
                if (output != null)
                {
                    output = output.ToLowerInvariant();
                    isExcelRenderrer = isExcelRenderrer || output.StartsWith("xls");
                    isWorldRenderrer = isWorldRenderrer || output.StartsWith("doc");
                }

                // Client width and height from wsarg0 and wsarg1 are stored, in static shared
                // storage first and otherwise in context storage.
                if (AdHocContext.Storage.ProviderAvailable)
                {
                    if (Parameters["wsarg0"] != null)
                    {
                        if (!StaticSharedStorage.TrySetEntity("clientwidth", Parameters["wsarg0"]))
                            AdHocContext.Storage["clientwidth"] = Parameters["wsarg0"];
                    }
                    if (Parameters["wsarg1"] != null)
                    {
                        if (!StaticSharedStorage.TrySetEntity("clientheight", Parameters["wsarg1"]))
                            AdHocContext.Storage["clientheight"] = Parameters["wsarg1"];
                    }
                }
            }

            Control tableControl = GenerateReportsControl();

            if (tableControl == null)
            {
                return;
            }
            // The hidden fromCacheMarker input is added only for interactive output.
            bool canWriteMarker = !isExcelRenderrer && !isWorldRenderrer && !AdHocContext.SchedulerExecuting;
            string markerFormat = "<input type=\"hidden\" id=\"fromCacheMarker\" value=\"{0}\">";

            if (AdHocSettings.DataCacheInterval > 0)
            {
                if (_resultFromCache == null)
                {
                    if (_resultFromCustomRenderer != null)
                    {
                        _renderedReportData = _resultFromCustomRenderer;
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        using (StringWriter tw = new StringWriter(sb))
                        using (HtmlTextWriter hw = new HtmlTextWriter(tw))
                        {
                            tableControl.RenderControl(hw);
                        }
                        _renderedReportData = sb.ToString();
                    }
                    _renderedReportData = AdHocSettings.AdHocConfig.PerformCustomRendering(_renderedReportData);

                    // Fresh HTML is written to the cache only when it fits the size limit and a
                    // signature exists.
                    if (_renderedReportData.Length <= AdHocSettings.MaximumReportSizeForCache && !string.IsNullOrEmpty(_signatureForCache))
                    {
                        FusionCache.WriteToCache(_signatureForCache, _renderedReportData, _cacheOptions, _executionTime, _fullName);
                    }
                    if (canWriteMarker)
                    {
                        _renderedReportData += string.Format(markerFormat, "hidden");
                    }
                }
                else
                {
                    _renderedReportData = _resultFromCache;
                    // A cache hit registers dashboard CSS again when the original rendering did.
                    if (_cacheOptions.RegisterDashboardCss)
                    {
                        Utility.RegisterStyle(null, "DashboardsCss", AdHocSettings.DashboardsCss);
                    }
                    if (canWriteMarker)
                    {
                        _renderedReportData += string.Format(markerFormat, "visible");
                    }
                }
            }
            else
            {
                if (_resultFromCustomRenderer != null)
                {
                    _renderedReportData = _resultFromCustomRenderer;
                }
                else
                {
                    var sb = new StringBuilder();
                    using (StringWriter tw = new StringWriter(sb))
                    using (HtmlTextWriter hw = new HtmlTextWriter(tw))
                    {
                        tableControl.RenderControl(hw);
                    }
                    _renderedReportData = sb.ToString();
                }
                _renderedReportData = AdHocSettings.AdHocConfig.PerformCustomRendering(_renderedReportData);

                if (canWriteMarker)
                {
                    _renderedReportData += string.Format(markerFormat, "hidden");
                }
            }

            // The tree is reduced to a token that Render replaces with the string, so the report
            // is not rendered twice.
            tableControl.Controls.Clear();
            tableControl.Controls.Add(new LiteralControl("##########REPORTDATA##########"));

            // Report-only output removes every child, including the div, and re-adds the div's
            // contents below.
            if (ReportOnly)
            {
                this.Controls.Clear();
            }
            else if (!this.Controls.Contains(div))
            {
                this.Controls.Add(div);
            }

            div.Controls.Add(tableControl);

            // The badge is added when the options ask for a logo, the output is not report-only,
            // and the powered-by setting is off.
            if (RenderingOptions.ShowLogo && !ReportOnly && !AdHocSettings.ShowPoweredByLogo)
            {
                HtmlGenericControl wrapper = new HtmlGenericControl("div");
                wrapper.Attributes["width"] = "100%";
                wrapper.Style["text-align"] = "center";
                HtmlImage img = new HtmlImage();
                img.Alt = "Powered By Teltera";
                img.Src = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=powerd-by-teltera-small.png";
                img.Border = 0;
                HtmlAnchor a = new HtmlAnchor();
                a.HRef = "http://www.reports-vendor.example";
                a.Controls.Add(img);
                Controls.Add(new LiteralControl("<br>"));
                Controls.Add(wrapper);
                wrapper.Controls.Add(a);
            }
            if (ReportOnly)
            {
                // The div's children are copied into an array first, because adding a control to
                // another collection removes it from the div while the loop would still be reading
                // it.
                Control[] newControls = new Control[div.Controls.Count];
                int i = 0;
                foreach (Control control in div.Controls)
                {
                    newControls[i] = control;
                    i++;
                }
                for (i = 0; i < newControls.Length; i++)
                {
                    Controls.Add(newControls[i]);
                }
            }
        }

        #endregion initialization

        #region rendering

        protected override void Render(HtmlTextWriter writer)
        {
            // Children are rendered to a string first, so the token and the templates can be
            // replaced before writing.
            StringBuilder sb = new StringBuilder();
            using (StringWriter tw = new StringWriter(sb))
            using (HtmlTextWriter hw = new HtmlTextWriter(tw))
            {
                base.Render(hw);
            }
            var allOtherCrap = sb.ToString();

            if (!AddStyles && ReportOnly && !string.IsNullOrEmpty(_renderedReportData))
            {
                // Captured styles are inserted after the first "reportStyle" div tag, with
                // newlines removed and double quotes turned into single quotes. A match at index 0
                // is ignored.
                int pos = _renderedReportData.IndexOf("div class='reportStyle");
                if (pos > 0)
                {
                    string insertedStyle = _insertedStyles;
                    _insertedStylesIe = _insertedStylesIe.Replace("\r", "").Replace("\n", "").Replace("\"", "'");
                    insertedStyle = insertedStyle.Replace("\r", "").Replace("\n", "").Replace("\"", "'");
                    if (!string.IsNullOrEmpty(insertedStyle))
                    {
                        while (pos < _renderedReportData.Length && _renderedReportData[pos] != '>')
                            pos++;
                        pos++;
                        if (pos < _renderedReportData.Length)
                        {
                            string part1 = _renderedReportData.Substring(0, pos);
                            string part2 = _renderedReportData.Substring(pos);
                            _renderedReportData = string.Format("{0} <style id=\"additionalStyle_1\" type=\"text/css\">{1}</style> <!--[if IE]><style id=\"additionalStyle_2\">{2}</style><![endif]--> {3}", part1, insertedStyle, _insertedStylesIe, part2);
                        }
                    }
                }
            }
            // The token is replaced by the HTML built in Prepare.
            allOtherCrap = allOtherCrap.Replace("##########REPORTDATA##########", _renderedReportData);
            var report = AdHocContext.CurrentReportSet;

            // A thumbnail is made when thumbnails are enabled, results were not null, and the
            // report has a full name.
            if (!RenderingOptions.WithoutThumbnails && !_nullResults)
            {
                string reportfullname = report.ReportFullName;
                if (!string.IsNullOrEmpty(reportfullname))
                {
                    Utility.MakeReportThumbnail(allOtherCrap, new ReportInfo(reportfullname), report, AdHocSettings.ThumbnailWidth, AdHocSettings.ThumbnailHeight, RenderingOptions.ForceThumbnail);
                }
            }

            // Image, link and report templates in the HTML are expanded, using a fresh grid for
            // the image and report replacements.
            AdHocDataGrid reportGrid = new AdHocDataGrid(reportSet, RenderingOptions);
            allOtherCrap = AdHocImageStringTemplate.ReplaceTemplate(
                allOtherCrap,
                info => AdHocDataGrid.GenerateAdHocImageReplacement(info, reportGrid));
            allOtherCrap = AdHocLinkStringTemplate.ReplaceTemplate(
                allOtherCrap,
                AdHocDataGrid.GenerateAdHocLinkReplacement);
            allOtherCrap = AdHocReportStringTemplate.ReplaceTemplate(
                allOtherCrap,
                info => AdHocDataGrid.GenerateAdHocReportReplacement(info, reportGrid));

            // Print output, other than PDF print, starts with a date and time stamp in UTC plus
            // the configured offset, formatted with the culture's short patterns.
            if (RenderingOptions.Print && !RenderingOptions.ForHtml2PdfPrint)
            {
                string print = "";
                if (report.ShowDateTime)
                {
                    const string format = "<div>{0} - {1}</div>";
                    DateTime timestamp = DateTime.UtcNow;
                    timestamp = timestamp.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset);
                    var date = timestamp.ToString(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern);
                    timestamp = DateTime.UtcNow;
                    timestamp = timestamp.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset);
                    print = string.Format(format, date, timestamp.ToString(AdHocSettings.Culture.DateTimeFormat.ShortTimePattern));
                }
                writer.Write(print);
            }
            writer.Write(allOtherCrap);

            // A Top value queued under SetTopAfterRendering is applied once and then removed from
            // the options.
            var topAfterRendering = report.GetVolatileOption(StandardVolatileOption.SetTopAfterRendering);
            if (topAfterRendering != null)
            {
                report.RemoveVolatileOption(StandardVolatileOption.SetTopAfterRendering);
                if (topAfterRendering is int)
                {
                    report.Top = (int)topAfterRendering;
                }
            }

            // An optional setting frees the large strings and calls the memory helper with
            // argument 5.
            if (AdHocSettings.ClearManagedMemoryOnRender)
            {
                sb = null;
                allOtherCrap = null;
                MemoryToolkit.ClearManagedMemory(5);
            }
        }
        #endregion rendering
    }
}
