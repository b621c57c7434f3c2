using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml;
using AdHoc.Formats.Formats;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Settings the rest of the engine reads, in the GetValue/SetValue pattern of the other
    /// AdHocSettings parts, with the defaults of the collections (output types, formats,
    /// aggregate functions, charts).
    /// </summary>
    public partial class AdHocSettings
    {
        /// <summary>
        /// A state's short name and name (the Australian state table of EnsureMapsInitialized).
        /// </summary>
        private class StateName<TShortName, TName>
        {
            public readonly TShortName ShortName;
            public readonly TName Name;

            public StateName(TShortName shortName, TName name)
            {
                ShortName = shortName;
                Name = name;
            }
        }

        #region Licence key

        /// <summary>
        /// The configured licence key (Teltera.config or code). No key is made here.
        /// </summary>
        [Scope(Scope.Application)]
        public static string LicenseKey
        {
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "LicenseKey", LogCommand.AddStringValue, "value", String.IsNullOrEmpty(value) ? value : "******");
                SetValueInternal("LicenseKey", value);
                StaticSharedStorage.TrySetLicenseKey(value);
                LicenseManager.OnLicenseKeyChanged();
            }
        }

        /// <summary>
        /// Returns the configured key, or null. It reads the stores directly: GetValue itself asks
        /// for the key.
        /// </summary>
        public static string GetLicenseKey()
        {
            return Utility.FindCacheValue("LicenseKey") as string;
        }

        #endregion

        #region Paths and URLs

        private static string AppRoot
        {
            get
            {
                string root = HttpContext.Current != null && HttpContext.Current.Server != null ? HttpContext.Current.Server.MapPath("~") : null;
                return root ?? AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// Appends the delimiter, or the separator when the URL already has parameters.
        /// </summary>
        private static string WithDelimiter(string url)
        {
            if (url.IndexOf(UrlParametersDelimiter) != -1)
                return url + UrlParametersSeparator;
            return url + UrlParametersDelimiter;
        }

        /// <summary>
        /// "~/x" becomes the application-relative URL; anything else is kept.
        /// </summary>
        internal static string GetURL(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "";
            if (url.StartsWith("~/") && HttpContext.Current != null)
                return VirtualPathUtility.ToAbsolute(url);
            return url;
        }

        /// <summary>
        /// The reports folder (absolute); "Reports" under the application root unless set.
        /// </summary>
        public static string ReportsPath
        {
            get { return GetValue("ReportsPath") as string ?? Path.Combine(AppRoot, "Reports"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportsPath", LogCommand.AddStringValue, "value", value);
                SetValue("ReportsPath", value);
            }
        }

        /// <summary>
        /// The templates folder; "Templates" under the reports folder unless set.
        /// </summary>
        public static string TemplatesPath
        {
            get { return GetValue("TemplatesPath") as string ?? Path.Combine(ReportsPath, "Templates"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TemplatesPath", LogCommand.AddStringValue, "value", value);
                SetValue("TemplatesPath", value);
            }
        }

        /// <summary>
        /// The URL that serves the embedded resources; the response server unless set.
        /// </summary>
        public static string ResourcesProvider
        {
            get { return GetValue("ResourcesProvider") as string ?? ResponseServer; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ResourcesProvider", LogCommand.AddStringValue, "value", value);
                SetValue("ResourcesProvider", value);
            }
        }

        public static string ResourcesProviderWithDelimiter
        {
            get { return WithDelimiter(ResourcesProvider); }
        }

        /// <summary>
        /// With unique resource URLs, the resources provider URL carries the auid parameter that
        /// RequestToolkit.EnsureUrlAuidValidity checks.
        /// </summary>
        public static string ResourcesProviderUniqueUrlWithDelimiter
        {
            get
            {
                if (!ForceResourceRequestsUniqueUrls)
                    return ResourcesProviderWithDelimiter;
                return ResourcesProviderWithDelimiter + "auid=" + Utility.ResourcesAuid + UrlParametersSeparator;
            }
        }

        /// <summary>
        /// The response server URL made absolute against the current request.
        /// </summary>
        public static string ResponseServerWithDelimiterFull
        {
            get
            {
                string url = ResponseServerWithDelimiter;
                if (HttpContext.Current == null || Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    return url;
                return new Uri(HttpContext.Current.Request.Url, GetURL(url)).AbsoluteUri;
            }
        }

        public static string ResourcesRootFolder
        {
            get { return _resourcesRootFolder; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ResourcesRootFolder", LogCommand.AddStringValue, "value", value);
                _resourcesRootFolder = value;
            }
        }

        /// <summary>
        /// Resources are cached unless this was set to false.
        /// </summary>
        public static bool CacheResources
        {
            get { return !_cacheResourcesModified || _cacheResources; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CacheResources", LogCommand.AddVariableBaseDesc, "value", value, true);
                _cacheResources = value;
                _cacheResourcesModified = true;
            }
        }

        public static string ResourcesAuidSalt
        {
            get { return resourcesAuidSalt; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ResourcesAuidSalt", LogCommand.AddStringValue, "value", value);
                resourcesAuidSalt = value;
                Utility.ResetResourcesAuid();
            }
        }

        public static bool ForceResourceRequestsUniqueUrls
        {
            get { return forceResourceRequestsUniqueUrls; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ForceResourceRequestsUniqueUrls", LogCommand.AddVariableBaseDesc, "value", value, true);
                forceResourceRequestsUniqueUrls = value;
            }
        }

        public static bool CompressStaticResources
        {
            get { return compressStaticResources; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CompressStaticResources", LogCommand.AddVariableBaseDesc, "value", value, true);
                compressStaticResources = value;
            }
        }

        /// <summary>
        /// Seconds to wait for a chart rendered to an image.
        /// </summary>
        public static int ChartToImageTimeout
        {
            get { return chartToImageTimeout; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ChartToImageTimeout", LogCommand.AddVariableBaseDesc, "value", value, true);
                chartToImageTimeout = value;
            }
        }

        /// <summary>
        /// The separator of values in a filter value list.
        /// </summary>
        public static char LiteralComma
        {
            get { return literalComma; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "LiteralComma", LogCommand.AddVariableBaseDesc, "value", value, true);
                literalComma = value;
            }
        }

        #endregion

        #region Lists and objects

        public static string[] WebFarmNodesRsUrls
        {
            get { return GetValue("WebFarmNodesRsUrls") as string[] ?? new string[0]; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "WebFarmNodesRsUrls", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("WebFarmNodesRsUrls", value);
            }
        }

        /// <summary>
        /// The constraints read from the database, as "table.column=table.column" strings.
        /// </summary>
        public static string[] ExistingDatabaseConstraints
        {
            get { return GetValue("ExistingDatabaseConstraints") as string[] ?? new string[0]; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ExistingDatabaseConstraints", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ExistingDatabaseConstraints", value);
            }
        }

        public static string[] ExtendedFunctions
        {
            get { return GetValue("ExtendedFunctions") as string[] ?? new string[0]; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ExtendedFunctions", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ExtendedFunctions", value);
            }
        }

        public static string[] ExpressionFunctions
        {
            get { return GetValue("ExpressionFunctions") as string[] ?? new string[0]; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ExpressionFunctions", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ExpressionFunctions", value);
            }
        }

        public static int[] ResultsDropdownValues
        {
            get { return GetValue("ResultsDropdownValues") as int[] ?? new[] { 1, 10, 100, 1000 }; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ResultsDropdownValues", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ResultsDropdownValues", value);
            }
        }

        /// <summary>
        /// Help texts by designer tab name.
        /// </summary>
        [Scope(Scope.Application)]
        public static NameValueCollection HelpText
        {
            get { return GetValue("HelpText") as NameValueCollection ?? SetValueInternal("HelpText", new NameValueCollection()); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "HelpText", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("HelpText", value);
            }
        }

        [Scope(Scope.Application)]
        public static CustomTimePeriodCollection CustomTimePeriods
        {
            get { return GetValue("CustomTimePeriods") as CustomTimePeriodCollection ?? SetValueInternal("CustomTimePeriods", new CustomTimePeriodCollection()); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CustomTimePeriods", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("CustomTimePeriods", value);
            }
        }

        [Scope(Scope.Application)]
        public static AggregateFunctionCollection AggregateFunctions
        {
            get { return GetValue("AggregateFunctions") as AggregateFunctionCollection ?? SetValueInternal("AggregateFunctions", CreateAggregateFunctions()); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AggregateFunctions", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AggregateFunctions", value);
            }
        }

        [Scope(Scope.Application)]
        public static FormatCollection Formats
        {
            get { return GetValue("Formats") as FormatCollection ?? SetValueInternal("Formats", CreateFormats()); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "Formats", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("Formats", value);
            }
        }

        /// <summary>
        /// The drill-down formats offered for a field.
        /// </summary>
        [Scope(Scope.Application)]
        public static FormatCollection DrillDownStyle
        {
            get { return GetValue("DrillDownStyle") as FormatCollection ?? SetValueInternal("DrillDownStyle", CreateDrillDownStyles()); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DrillDownStyle", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DrillDownStyle", value);
            }
        }

        [Scope(Scope.Application)]
        public static ReportTypeCollection ReportTypes
        {
            get { return GetValue("ReportTypes") as ReportTypeCollection ?? SetValueInternal("ReportTypes", new ReportTypeCollection()); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportTypes", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ReportTypes", value);
            }
        }

        /// <summary>
        /// The field list control of the current page, if any.
        /// </summary>
        [Scope(Scope.Request)]
        public static Teltera.Web.UI.FieldList FieldList
        {
            get { return GetValue("FieldList") as Teltera.Web.UI.FieldList; }
            set { SetValueInternal("FieldList", value); }
        }

        /// <summary>
        /// The joined tables list control of the current page, if any.
        /// </summary>
        [Scope(Scope.Request)]
        public static Teltera.Web.UI.JoinedTablesList JoinedTablesList
        {
            get { return GetValue("JoinedTablesList") as Teltera.Web.UI.JoinedTablesList; }
            set { SetValueInternal("JoinedTablesList", value); }
        }

        [Scope(Scope.Application)]
        public static CustomizeChartDelegate CustomizeChartDelegate
        {
            get { return GetValue("CustomizeChartDelegate") as CustomizeChartDelegate; }
            set { SetValueInternal("CustomizeChartDelegate", value); }
        }

        [Scope(Scope.Application)]
        public static ProcessFiltersDelegate ProcessFiltersDelegate
        {
            get { return GetValue("ProcessFiltersDelegate") as ProcessFiltersDelegate; }
            set { SetValueInternal("ProcessFiltersDelegate", value); }
        }

        /// <summary>
        /// The chart size the chart fonts are designed for.
        /// </summary>
        public static Point ChartSize
        {
            get { return GetValue("ChartSize") as Point? ?? new Point(600, 400); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ChartSize", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ChartSize", value);
            }
        }

        /// <summary>
        /// Images in report cells are scaled down to fit this size.
        /// </summary>
        public static Size MaxImageSize
        {
            get { return GetValue("MaxImageSize") as Size? ?? new Size(200, 200); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "MaxImageSize", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("MaxImageSize", value);
            }
        }

        #endregion

        #region Loading and defaults

        /// <summary>
        /// Once per session: the default collections, then Teltera.config from the application
        /// root when there is one.
        /// </summary>
        public static void LoadOnce()
        {
            if (SettingsLoaded)
                return;
            SettingsLoaded = true;

            if (OutputTypes == null)
                SetValueInternal("OutputTypes", CreateOutputTypes());
            if (SchedulerOutputTypes == null)
                SetValueInternal("SchedulerOutputTypes", CreateSchedulerOutputTypes());
            if (Charts == null)
                PopulateCharts(ChartingEngine, false);

            string configFile = Path.Combine(AppRoot, "Teltera.config");
            if (File.Exists(configFile))
            {
                using (XmlReader reader = XmlReader.Create(configFile, XmlToolkit.GetSecuredXmlReaderSettings))
                {
                    Exception ex = ReadXML(reader);
                    if (ex != null)
                        _licenseKeyException = ex;
                }
            }
        }

        /// <summary>
        /// Re-reads the localized captions of the default output types.
        /// </summary>
        internal static void ReloadStrings(bool initial)
        {
            if (initial)
                return;
            ReportOutputGeneratorCollection outputTypes = OutputTypes;
            if (outputTypes == null)
                return;
            foreach (string key in outputTypes.AllKeys)
            {
                string text = ManagedResources.Instance[key];
                if (!string.IsNullOrEmpty(text))
                    outputTypes[key].Text = text;
            }
        }

        /// <summary>
        /// Notes iTextSharp when it is loaded after the settings.
        /// </summary>
        private static void AssemblyLoaded(object sender, AssemblyLoadEventArgs args)
        {
            if (args.LoadedAssembly.FullName == "iTextSharp.LGPLv2.Core, Version=3.8.1.0, Culture=neutral, PublicKeyToken=51d712e21b66ad36")
            {
                _iTextSharpDllExists = true;
                ReloadPdfGenerator();
            }
        }

        /// <summary>
        /// The "PDF" output type follows PdfPrintMode; it is removed when the mode has no
        /// generator here.
        /// </summary>
        internal static void ReloadPdfGenerator()
        {
            ReportOutputGeneratorCollection outputTypes = OutputTypes;
            if (outputTypes == null)
                return;
            ReportOutputGenerator pdf = PdfGeneratorFactory.Get(PdfPrintMode);
            if (pdf == null)
                outputTypes.Remove("PDF");
            else
                outputTypes["PDF"] = pdf;
        }

        internal static void ReloadPdfSchedulerOutput()
        {
            SchedulerOutputCollection outputs = SchedulerOutputTypes;
            if (outputs == null)
                return;
            if (OutputTypes != null && OutputTypes["PDF"] != null)
                outputs["PDF"] = new SchedulerOutput(SchedulerOutput.SchedulerOutputFormat.PDF, SchedulerOutput.SchedulerOutputType.Attachment, false);
            else
                outputs.Remove("PDF");
        }

        private static ReportOutputGeneratorCollection CreateOutputTypes()
        {
            var outputTypes = new ReportOutputGeneratorCollection();
            outputTypes["CSV"] = new CsvReportOutputGenerator { Text = "CSV", ImageName = "csv.gif" };
            outputTypes["BULKCSV"] = new BulkCsvReportOutputGenerator { Text = "CSV", ImageName = "csv.gif", Hidden = true };
            outputTypes["XLS(MIME)"] = new HtmlOutputGenerator("xls") { Text = "Excel", ImageName = "excel.gif" };
            outputTypes["DOC"] = new HtmlOutputGenerator("doc") { Text = "Word", ImageName = "word.gif" };
            outputTypes["XML"] = new XmlReportOutputGenerator { Text = "XML", ImageName = "xml.gif" };
            outputTypes["JSON"] = new JsonOutputGenerator { Text = "JSON", Hidden = true };
            outputTypes["RDL"] = new RdlReportOutputGenerator { Text = "RDL", Hidden = true };
            outputTypes["SQL"] = new SqlReportOutputGenerator { Text = "SQL", Hidden = true };
            outputTypes["HTML"] = new HtmlOutputGenerator("html") { Text = "HTML", Hidden = true };
            outputTypes["MHT"] = new MhtOutputGenerator { Text = "MHT", Hidden = true };
            ReportOutputGenerator pdf = PdfGeneratorFactory.Get(PdfPrintMode);
            if (pdf != null)
            {
                pdf.Text = "PDF";
                pdf.ImageName = "pdf.gif";
                outputTypes["PDF"] = pdf;
            }
            return outputTypes;
        }

        private static SchedulerOutputCollection CreateSchedulerOutputTypes()
        {
            var outputs = new SchedulerOutputCollection();
            outputs["HTML"] = new SchedulerOutput(SchedulerOutput.SchedulerOutputFormat.HTML, SchedulerOutput.SchedulerOutputType.Body, false);
            outputs["CSV"] = new SchedulerOutput(SchedulerOutput.SchedulerOutputFormat.CSV, SchedulerOutput.SchedulerOutputType.Attachment, false);
            outputs["XLS"] = new SchedulerOutput(SchedulerOutput.SchedulerOutputFormat.XLS, SchedulerOutput.SchedulerOutputType.Attachment, false);
            outputs["DOC"] = new SchedulerOutput(SchedulerOutput.SchedulerOutputFormat.DOC, SchedulerOutput.SchedulerOutputType.Attachment, false);
            outputs["XML"] = new SchedulerOutput(SchedulerOutput.SchedulerOutputFormat.XML, SchedulerOutput.SchedulerOutputType.Attachment, false);
            if (PdfGeneratorFactory.Get(PdfPrintMode) != null)
                outputs["PDF"] = new SchedulerOutput(SchedulerOutput.SchedulerOutputFormat.PDF, SchedulerOutput.SchedulerOutputType.Attachment, false);
            return outputs;
        }

        private static AggregateFunctionCollection CreateAggregateFunctions()
        {
            var numeric = new[] { SqlTypeGroup.Numeric, SqlTypeGroup.Real, SqlTypeGroup.Money };
            var dates = new[] { SqlTypeGroup.DateTime, SqlTypeGroup.Date };
            var functions = new AggregateFunctionCollection();
            foreach (StandardAggregateFunctionType type in Enum.GetValues(typeof(StandardAggregateFunctionType)))
            {
                string name = type.ToString();
                StandardAggregateFunctionKey key = StandardAggregateFunctionKey.Parse(name, null);
                if (key == null)
                    continue;
                bool isGroup = name.StartsWith("GROUP");
                SqlTypeGroup[] allowed = null;
                SqlType output = SqlType.Unknown;
                if (type == StandardAggregateFunctionType.SUM || type == StandardAggregateFunctionType.SUM_DISTINCT || type == StandardAggregateFunctionType.AVG)
                    allowed = numeric;
                else if (name.Contains("DAYS_OLD") || (isGroup && type != StandardAggregateFunctionType.GROUP))
                    allowed = dates;
                if (type == StandardAggregateFunctionType.COUNT || type == StandardAggregateFunctionType.COUNT_DISTINCT || name.Contains("DAYS_OLD"))
                    output = SqlType.Int32;
                string caption = ManagedResources.Instance[name] ?? name.Replace('_', ' ');
                functions[name] = new StandardAggregateFunction(key, caption, allowed, null, isGroup, output, false);
            }
            return functions;
        }

        private static FormatCollection CreateFormats()
        {
            var numeric = new[] { SqlTypeGroup.Numeric, SqlTypeGroup.Real, SqlTypeGroup.Money };
            var dates = new[] { SqlTypeGroup.DateTime, SqlTypeGroup.Date };
            var formats = new FormatCollection();
            formats.Add("{0}", new SimpleFormat("...", "{0}"));
            formats.Add("{0:N0}", new SimpleFormat("1,000", "{0:N0}", numeric));
            formats.Add("{0:N2}", new SimpleFormat("1,000.00", "{0:N2}", numeric, null, SqlTypeGroup.Real));
            formats.Add("{0:C}", new SimpleFormat("$1,000.00", "{0:C}", numeric, null, SqlTypeGroup.Money));
            formats.Add("{0:P}", new SimpleFormat("%", "{0:P}", numeric));
            formats.Add("{0:d}", new SimpleFormat("Short date", "{0:d}", dates, null, SqlTypeGroup.Date));
            formats.Add("{0:g}", new SimpleFormat("Date and time", "{0:g}", dates, null, SqlTypeGroup.DateTime));
            formats.Add("{0:t}", new SimpleFormat("Time", "{0:t}", new[] { SqlTypeGroup.DateTime, SqlTypeGroup.Time }));
            formats.Add("DivisionByZero", new DivisionByZeroFormat());
            formats.Add("DaysOld", new DaysOldFormat());
            return formats;
        }

        private static FormatCollection CreateDrillDownStyles()
        {
            var styles = new FormatCollection();
            styles.Add("DetailLinkPopup", new DetailLinkPopupFormat());
            styles.Add("EmbeddedDetail", new EmbeddedDetailFormat());
            return styles;
        }

        /// <summary>
        /// The chart types of the engine, by the chart type names the report sets store.
        /// </summary>
        internal static void PopulateCharts(ChartingEngine engine, bool force)
        {
            if (!force && Charts != null)
                return;
            var charts = new ChartCollection();
            switch (engine)
            {
                case ChartingEngine.ZedGraph:
                    charts.Add("Pie", new ZedGraphPieChart());
                    charts.Add("Bar", new ZedGraphBarChart());
                    charts.Add("Plot", new ZedGraphPlotChart());
                    charts.Add("Trend", new ZedGraphTrendChart());
                    break;
                case ChartingEngine.DundasChart:
                    charts.Add("Pie", new DundasPieChart());
                    charts.Add("Bar", new DundasBarChart());
                    charts.Add("Plot", new DundasPlotChart());
                    charts.Add("Trend", new DundasTrendChart());
                    charts.Add("Funnel", new DundasFunnelChart());
                    break;
                default:
                    charts.Add("Pie", new HighChartPieChart());
                    charts.Add("Bar", new HighChartBarChart());
                    charts.Add("Line", new HighChartLineChart());
                    charts.Add("Funnel", new HighChartFunnelChart());
                    charts.Add("Custom", new HighChartCustomChart());
                    break;
            }
            charts.Add("Visualization", new VisualizationsRenderer());
            SetValueInternal("Charts", charts);
        }

        #endregion

        [SettingDefaultValue(false)]
        public static bool AdjustSeparatorsInEqualsListValues
        {
            get { return (bool)GetValue("AdjustSeparatorsInEqualsListValues"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AdjustSeparatorsInEqualsListValues", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AdjustSeparatorsInEqualsListValues", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool AllowAnalysisGrid
        {
            get { return (bool)GetValue("AllowAnalysisGrid"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowAnalysisGrid", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowAnalysisGrid", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool AllowArchivedReportTableCreation
        {
            get { return (bool)GetValue("AllowArchivedReportTableCreation"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowArchivedReportTableCreation", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowArchivedReportTableCreation", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool AllowAutomaticSubreport
        {
            get { return (bool)GetValue("AllowAutomaticSubreport"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowAutomaticSubreport", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowAutomaticSubreport", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool AllowCreateNewCategory
        {
            get { return (bool)GetValue("AllowCreateNewCategory"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowCreateNewCategory", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowCreateNewCategory", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool AllowDataFieldsInDescription
        {
            get { return (bool)GetValue("AllowDataFieldsInDescription"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowDataFieldsInDescription", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowDataFieldsInDescription", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool AllowNewFiltersInReportViewer
        {
            get { return (bool)GetValue("AllowNewFiltersInReportViewer"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowNewFiltersInReportViewer", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowNewFiltersInReportViewer", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool AllowOverwritingReports
        {
            get { return (bool)GetValue("AllowOverwritingReports"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowOverwritingReports", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowOverwritingReports", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ApplyAntiXssToReportOutput
        {
            get { return (bool)GetValue("ApplyAntiXssToReportOutput"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ApplyAntiXssToReportOutput", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ApplyAntiXssToReportOutput", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool AutoOrForRepeatFilters
        {
            get { return (bool)GetValue("AutoOrForRepeatFilters"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AutoOrForRepeatFilters", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AutoOrForRepeatFilters", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool CascadeFilterValues
        {
            get { return (bool)GetValue("CascadeFilterValues"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CascadeFilterValues", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("CascadeFilterValues", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ClearManagedMemoryOnRender
        {
            get { return (bool)GetValue("ClearManagedMemoryOnRender"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ClearManagedMemoryOnRender", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ClearManagedMemoryOnRender", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool CollapsedFiltersInReportViewer
        {
            get { return (bool)GetValue("CollapsedFiltersInReportViewer"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CollapsedFiltersInReportViewer", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("CollapsedFiltersInReportViewer", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ConvertNullToEmptyString
        {
            get { return (bool)GetValue("ConvertNullToEmptyString"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ConvertNullToEmptyString", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ConvertNullToEmptyString", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool Distinct
        {
            get { return (bool)GetValue("Distinct"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "Distinct", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("Distinct", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool DistinctSubtotalInnerQuery
        {
            get { return (bool)GetValue("DistinctSubtotalInnerQuery"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DistinctSubtotalInnerQuery", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DistinctSubtotalInnerQuery", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool GenerateThumbnails
        {
            get { return (bool)GetValue("GenerateThumbnails"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "GenerateThumbnails", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("GenerateThumbnails", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool HideFiltersWhenLocked
        {
            get { return (bool)GetValue("HideFiltersWhenLocked"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "HideFiltersWhenLocked", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("HideFiltersWhenLocked", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool OmitUnicodeFlagForCharParameters
        {
            get { return (bool)GetValue("OmitUnicodeFlagForCharParameters"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "OmitUnicodeFlagForCharParameters", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("OmitUnicodeFlagForCharParameters", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool OpenCustomUrlInNewWindow
        {
            get { return (bool)GetValue("OpenCustomUrlInNewWindow"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "OpenCustomUrlInNewWindow", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("OpenCustomUrlInNewWindow", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool PredefineConstraintsInReportSet
        {
            get { return (bool)GetValue("PredefineConstraintsInReportSet"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PredefineConstraintsInReportSet", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("PredefineConstraintsInReportSet", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool PreventCSVInjection
        {
            get { return (bool)GetValue("PreventCSVInjection"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PreventCSVInjection", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("PreventCSVInjection", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowActualSubtotals
        {
            get { return (bool)GetValue("ShowActualSubtotals"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowActualSubtotals", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowActualSubtotals", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowAllInPreview
        {
            get { return (bool)GetValue("ShowAllInPreview"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowAllInPreview", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowAllInPreview", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowAllInResults
        {
            get { return (bool)GetValue("ShowAllInResults"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowAllInResults", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowAllInResults", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowCategoryTextboxInSaveDialog
        {
            get { return (bool)GetValue("ShowCategoryTextboxInSaveDialog"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowCategoryTextboxInSaveDialog", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowCategoryTextboxInSaveDialog", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowChartTab
        {
            get { return (bool)GetValue("ShowChartTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowChartTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowChartTab", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowDashboardFieldsTab
        {
            get { return (bool)GetValue("ShowDashboardFieldsTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDashboardFieldsTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowDashboardFieldsTab", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowDesignDashboardLink
        {
            get { return (bool)GetValue("ShowDesignDashboardLink"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDesignDashboardLink", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowDesignDashboardLink", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowDesignLinkInReportViewer
        {
            get { return (bool)GetValue("ShowDesignLinkInReportViewer"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDesignLinkInReportViewer", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowDesignLinkInReportViewer", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowFieldsTab
        {
            get { return (bool)GetValue("ShowFieldsTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowFieldsTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowFieldsTab", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowFiltersInDashboards
        {
            get { return (bool)GetValue("ShowFiltersInDashboards"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowFiltersInDashboards", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowFiltersInDashboards", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowFiltersInReportViewer
        {
            get { return (bool)GetValue("ShowFiltersInReportViewer"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowFiltersInReportViewer", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowFiltersInReportViewer", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowFiltersTab
        {
            get { return (bool)GetValue("ShowFiltersTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowFiltersTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowFiltersTab", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowGaugePercentage
        {
            get { return (bool)GetValue("ShowGaugePercentage"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowGaugePercentage", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowGaugePercentage", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowGaugeTab
        {
            get { return (bool)GetValue("ShowGaugeTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowGaugeTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowGaugeTab", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowGradientBackground
        {
            get { return (bool)GetValue("ShowGradientBackground"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowGradientBackground", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowGradientBackground", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowGroupInFunctionDropdown
        {
            get { return (bool)GetValue("ShowGroupInFunctionDropdown"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowGroupInFunctionDropdown", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowGroupInFunctionDropdown", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowHtmlAsCode
        {
            get { return (bool)GetValue("ShowHtmlAsCode"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowHtmlAsCode", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowHtmlAsCode", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowJoinAliasTextboxes
        {
            get { return (bool)GetValue("ShowJoinAliasTextboxes"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowJoinAliasTextboxes", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowJoinAliasTextboxes", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowLinkFormats
        {
            get { return (bool)GetValue("ShowLinkFormats"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowLinkFormats", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowLinkFormats", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowLogoInPdf
        {
            get { return (bool)GetValue("ShowLogoInPdf"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowLogoInPdf", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowLogoInPdf", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowMapTab
        {
            get { return (bool)GetValue("ShowMapTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowMapTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowMapTab", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowMiscTab
        {
            get { return (bool)GetValue("ShowMiscTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowMiscTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowMiscTab", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowModifiedReportMessage
        {
            get { return (bool)GetValue("ShowModifiedReportMessage"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowModifiedReportMessage", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowModifiedReportMessage", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowPreviewTab
        {
            get { return (bool)GetValue("ShowPreviewTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowPreviewTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowPreviewTab", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowReportsListAsDropDown
        {
            get { return (bool)GetValue("ShowReportsListAsDropDown"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowReportsListAsDropDown", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowReportsListAsDropDown", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowReportsTab
        {
            get { return (bool)GetValue("ShowReportsTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowReportsTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowReportsTab", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowSaveInReportViewer
        {
            get { return (bool)GetValue("ShowSaveInReportViewer"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSaveInReportViewer", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowSaveInReportViewer", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowSimpleModeViewer
        {
            get { return (bool)GetValue("ShowSimpleModeViewer"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSimpleModeViewer", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowSimpleModeViewer", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowSqlOutputIcon
        {
            get { return (bool)GetValue("ShowSqlOutputIcon"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSqlOutputIcon", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowSqlOutputIcon", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowStyleTab
        {
            get { return (bool)GetValue("ShowStyleTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowStyleTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowStyleTab", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowSummaryTab
        {
            get { return (bool)GetValue("ShowSummaryTab"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSummaryTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowSummaryTab", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ShowTableNames
        {
            get { return (bool)GetValue("ShowTableNames"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowTableNames", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowTableNames", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowVisPropertiesInDashboards
        {
            get { return (bool)GetValue("ShowVisPropertiesInDashboards"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowVisPropertiesInDashboards", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowVisPropertiesInDashboards", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool SortColumnNames
        {
            get { return (bool)GetValue("SortColumnNames"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SortColumnNames", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("SortColumnNames", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool SortGridOnServerInViewer
        {
            get { return (bool)GetValue("SortGridOnServerInViewer"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SortGridOnServerInViewer", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("SortGridOnServerInViewer", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool StoreCurrentReportSetInApplication
        {
            get { return (bool)GetValue("StoreCurrentReportSetInApplication"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "StoreCurrentReportSetInApplication", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("StoreCurrentReportSetInApplication", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool TrimSqlFilterInput
        {
            get { return (bool)GetValue("TrimSqlFilterInput"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TrimSqlFilterInput", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("TrimSqlFilterInput", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool TrimTimeInJoins
        {
            get { return (bool)GetValue("TrimTimeInJoins"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TrimTimeInJoins", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("TrimTimeInJoins", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool UseQuotesInCSV
        {
            get { return (bool)GetValue("UseQuotesInCSV"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseQuotesInCSV", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseQuotesInCSV", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool UseSafeDivisionInExpressions
        {
            get { return (bool)GetValue("UseSafeDivisionInExpressions"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseSafeDivisionInExpressions", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseSafeDivisionInExpressions", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool UseStrictDateTimeFilterParsing
        {
            get { return (bool)GetValue("UseStrictDateTimeFilterParsing"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseStrictDateTimeFilterParsing", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseStrictDateTimeFilterParsing", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ValidateBeforeSave
        {
            get { return (bool)GetValue("ValidateBeforeSave"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ValidateBeforeSave", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ValidateBeforeSave", value);
            }
        }

        [SettingDefaultValue(false)]
        public static bool ValidateExistingReportsInDesigner
        {
            get { return (bool)GetValue("ValidateExistingReportsInDesigner"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ValidateExistingReportsInDesigner", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ValidateExistingReportsInDesigner", value);
            }
        }

        [SettingDefaultValue(4)]
        public static int DashboardFieldsCount
        {
            get { return (int)GetValue("DashboardFieldsCount"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardFieldsCount", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DashboardFieldsCount", value);
            }
        }

        [SettingDefaultValue(5)]
        public static int DdkValuesMaxAmount
        {
            get { return (int)GetValue("DdkValuesMaxAmount"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DdkValuesMaxAmount", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DdkValuesMaxAmount", value);
            }
        }

        [SettingDefaultValue(1)]
        public static int EOPdfLoadWaitTime
        {
            get { return (int)GetValue("EOPdfLoadWaitTime"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EOPdfLoadWaitTime", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("EOPdfLoadWaitTime", value);
            }
        }

        [SettingDefaultValue(0)]
        public static int HighChartLabelWidth
        {
            get { return (int)GetValue("HighChartLabelWidth"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "HighChartLabelWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("HighChartLabelWidth", value);
            }
        }

        [SettingDefaultValue(10)]
        public static int RecentlyUpdatedCountAtReportList
        {
            get { return (int)GetValue("RecentlyUpdatedCountAtReportList"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "RecentlyUpdatedCountAtReportList", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("RecentlyUpdatedCountAtReportList", value);
            }
        }

        [SettingDefaultValue(180)]
        public static int ThumbnailHeight
        {
            get { return (int)GetValue("ThumbnailHeight"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ThumbnailHeight", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ThumbnailHeight", value);
            }
        }

        [SettingDefaultValue(240)]
        public static int ThumbnailWidth
        {
            get { return (int)GetValue("ThumbnailWidth"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ThumbnailWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ThumbnailWidth", value);
            }
        }

        public static string AdHocUserKey
        {
            get { return GetValue("AdHocUserKey") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AdHocUserKey", LogCommand.AddStringValue, "value", value);
                SetValue("AdHocUserKey", value);
            }
        }

        public static string DundasImagesPath
        {
            get { return GetValue("DundasImagesPath") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DundasImagesPath", LogCommand.AddStringValue, "value", value);
                SetValue("DundasImagesPath", value);
            }
        }

        public static string EmptyReportString
        {
            get { return GetValue("EmptyReportString") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EmptyReportString", LogCommand.AddStringValue, "value", value);
                SetValue("EmptyReportString", value);
            }
        }

        public static string FieldsRegex
        {
            get { return GetValue("FieldsRegex") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FieldsRegex", LogCommand.AddStringValue, "value", value);
                SetValue("FieldsRegex", value);
            }
        }

        public static string FiltersCustomPagesPath
        {
            get { return GetValue("FiltersCustomPagesPath") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FiltersCustomPagesPath", LogCommand.AddStringValue, "value", value);
                SetValue("FiltersCustomPagesPath", value);
            }
        }

        public static string FiltersRegex
        {
            get { return GetValue("FiltersRegex") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FiltersRegex", LogCommand.AddStringValue, "value", value);
                SetValue("FiltersRegex", value);
            }
        }

        public static string IdentifiersRegex
        {
            get { return GetValue("IdentifiersRegex") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "IdentifiersRegex", LogCommand.AddStringValue, "value", value);
                SetValue("IdentifiersRegex", value);
            }
        }

        public static string ImagesPath
        {
            get { return GetValue("ImagesPath") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ImagesPath", LogCommand.AddStringValue, "value", value);
                SetValue("ImagesPath", value);
            }
        }

        public static string ParentReportDesignerUrl
        {
            get { return GetValue("ParentReportDesignerUrl") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ParentReportDesignerUrl", LogCommand.AddStringValue, "value", value);
                SetValue("ParentReportDesignerUrl", value);
            }
        }

        public static string ParentReportViewerUrl
        {
            get { return GetValue("ParentReportViewerUrl") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ParentReportViewerUrl", LogCommand.AddStringValue, "value", value);
                SetValue("ParentReportViewerUrl", value);
            }
        }

        public static string ReportViewerPostHtml
        {
            get { return GetValue("ReportViewerPostHtml") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportViewerPostHtml", LogCommand.AddStringValue, "value", value);
                SetValue("ReportViewerPostHtml", value);
            }
        }

        public static string ReportViewerPreHtml
        {
            get { return GetValue("ReportViewerPreHtml") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportViewerPreHtml", LogCommand.AddStringValue, "value", value);
                SetValue("ReportViewerPreHtml", value);
            }
        }

        public static string ResourcesPath
        {
            get { return GetValue("ResourcesPath") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ResourcesPath", LogCommand.AddStringValue, "value", value);
                SetValue("ResourcesPath", value);
            }
        }

        public static string SaveReportSetNextUrl
        {
            get { return GetValue("SaveReportSetNextUrl") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SaveReportSetNextUrl", LogCommand.AddStringValue, "value", value);
                SetValue("SaveReportSetNextUrl", value);
            }
        }

        public static string SimpleFilterCssUrl
        {
            get { return GetValue("SimpleFilterCssUrl") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SimpleFilterCssUrl", LogCommand.AddStringValue, "value", value);
                SetValue("SimpleFilterCssUrl", value);
            }
        }

        public static string TableFilterRegex
        {
            get { return GetValue("TableFilterRegex") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TableFilterRegex", LogCommand.AddStringValue, "value", value);
                SetValue("TableFilterRegex", value);
            }
        }

        public static string ToolbarCssUrl
        {
            get { return GetValue("ToolbarCssUrl") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ToolbarCssUrl", LogCommand.AddStringValue, "value", value);
                SetValue("ToolbarCssUrl", value);
            }
        }

        public static string VisualizationsFolder
        {
            get { return GetValue("VisualizationsFolder") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "VisualizationsFolder", LogCommand.AddStringValue, "value", value);
                SetValue("VisualizationsFolder", value);
            }
        }

        [SettingDefaultValue("DashboardViewer.aspx")]
        public static string DashboardViewer
        {
            get { return GetValue("DashboardViewer") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardViewer", LogCommand.AddStringValue, "value", value);
                SetValue("DashboardViewer", value);
            }
        }


        public static string DashboardViewerWithDelimiter
        {
            get { return WithDelimiter(DashboardViewer); }
        }

        [SettingDefaultValue("InstantReport.aspx")]
        public static string InstantReport
        {
            get { return GetValue("InstantReport") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "InstantReport", LogCommand.AddStringValue, "value", value);
                SetValue("InstantReport", value);
            }
        }


        public static string InstantReportWithDelimiter
        {
            get { return WithDelimiter(InstantReport); }
        }

        [SettingDefaultValue("ReportDesigner.aspx")]
        public static string ReportDesignerUrl
        {
            get { return GetValue("ReportDesignerUrl") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportDesignerUrl", LogCommand.AddStringValue, "value", value);
                SetValue("ReportDesignerUrl", value);
            }
        }


        public static string ReportDesignerUrlWithDelimiter
        {
            get { return WithDelimiter(ReportDesignerUrl); }
        }

        [SettingDefaultValue("ReportList.aspx")]
        public static string ReportList
        {
            get { return GetValue("ReportList") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportList", LogCommand.AddStringValue, "value", value);
                SetValue("ReportList", value);
            }
        }


        [SettingDefaultValue("ReportViewer.aspx")]
        public static string ReportViewer
        {
            get { return GetValue("ReportViewer") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportViewer", LogCommand.AddStringValue, "value", value);
                SetValue("ReportViewer", value);
            }
        }


        public static string ReportViewerWithDelimiter
        {
            get { return WithDelimiter(ReportViewer); }
        }

        [SettingDefaultValue("rs.aspx")]
        public static string ResponseServer
        {
            get { return GetValue("ResponseServer") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ResponseServer", LogCommand.AddStringValue, "value", value);
                SetValue("ResponseServer", value);
            }
        }


        public static string ResponseServerWithDelimiter
        {
            get { return WithDelimiter(ResponseServer); }
        }

        [SettingDefaultValue("Settings.aspx")]
        public static string SettingsPageUrl
        {
            get { return GetValue("SettingsPageUrl") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SettingsPageUrl", LogCommand.AddStringValue, "value", value);
                SetValue("SettingsPageUrl", value);
            }
        }

    }
}
