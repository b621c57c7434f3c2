namespace Teltera.AdHoc
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using System.Web;
    using Teltera.AdHoc.Toolkits;
    using Teltera.AdHoc.Map;


    /// <summary>
    /// Implements the interface to access all of the settings used by the report designer.
    /// </summary>
    public partial class AdHocSettings : Settings
    {
        #region Setting Management -----------------------------------------------------------

        /// <summary>
        /// Setting accessor for FilterTextAreaHeight -- the vertical size (in pixels) of filter SQL edit box
        /// </summary>
        [SettingDefaultValue(44)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static int FilterTextAreaHeight
        {
            // The store key is the property name: the accessor method is named
            // "get_FilterTextAreaHeight" or "set_FilterTextAreaHeight", and dropping the first 4
            // characters leaves "FilterTextAreaHeight". Renaming the property therefore renames
            // the stored setting, and values saved under the old name stop being found. Every
            // accessor below that uses this pattern follows the same rule.
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                // The change is logged before it is stored, so the log entry is written even if
                // SetValue then throws.
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for GaugeHeight -- the vertical size (in pixels) of a gauge on the grid
        /// </summary>
        [SettingDefaultValue(50)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static int GaugeHeight
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for StrictANSIOuterJoin -- whether to use the ANSI standard when converting right outer joins to left outer joins
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool StrictANSIOuterJoin
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for UseAdvancedGauge -- whether the report designer should use the advanced gauge editor or the standard editor.
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool UseAdvancedGauge
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for GaugeStyles -- the names of the available gauge styles to use.
        /// </summary>
        public static string[] GaugeStyles
        {
            // This setting has no default attribute, unlike most others here, so the getter may
            // return null until a value is set.
            get { return (string[])GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddStringArrayBaseDesc, "value", value, true, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for UseFriendlyErrors -- whether friendly errors should be turned on for this session. 
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool UseFriendlyErrors
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowStackTrace -- should stack traces be shown when unexpected errors occur
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Other")]
        public static bool ShowStackTrace
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for SubCalculationFilterRegex -- a regular expression which specifies which dynamically created calculations are allowed.
        /// </summary>
        [SettingDefaultValue("")]
        [SettingsFormat("Security")]
        public static string SubCalculationFilterRegex
        {
            get { return (string)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddStringValue, "value", value });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for DefaultPreviewResults -- how many records should be shown by default on the Preview tab
        /// </summary>
        [SettingDefaultValue(1000)]
        [SettingDefaultValue(6.6f, 100)]
        [SettingsFormat("Features")]
        public static int DefaultPreviewResults
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ReportViewerDefaultPreviewResults -- how many records should be shown by default on the Preview tab
        /// </summary>
        [SettingDefaultValue(1000)]
        [SettingDefaultValue(6.6f, 100)]
        public static int ReportViewerDefaultPreviewResults
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowNonIndexedJoinFields -- whether to show fields that are not indexed in the Joins tab
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        public static bool ShowNonIndexedJoinFields
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowAddAll -- whether to show the +All button on tabs
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool ShowAddAll
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowRemoveAll -- whether to show the -All button on tabs
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        public static bool ShowRemoveAll
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for JoinFieldRegex -- a regular expression specifying which table/field combinations are allowed for use in table joins.  For instance, in a database of a multitenant application all joins between tables would happen through the TenantID field, and joins on other fields can therefore be safely disallowed.
        /// </summary>
        [SettingDefaultValue("")]
        [SettingsFormat("Security")]
        public static string JoinFieldRegex
        {
            // Reads with "as string" rather than a cast, so a stored value that is not a string
            // comes back as null instead of throwing.
            get { return GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)) as string; }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddStringValue, "value", value });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for RDLFolder -- Where RDL Files will be stored if ReportStorageMode is set to FileSystem
        /// </summary>
        [SettingDefaultValue("RDLFiles")]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static string RDLFolder
        {
            // The stored value may be relative. For example, the default "RDLFiles" becomes an
            // absolute path under the process's current directory, so the result depends on that
            // directory at the time of the call.
            get {
                string rdlFolder = GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)) as string;
                // Null and empty values are returned unchanged, because Path.GetFullPath throws on
                // them.
                if (!string.IsNullOrEmpty(rdlFolder))
                {
                    return System.IO.Path.GetFullPath(rdlFolder);
                }
                else
                {
                    return rdlFolder;
                }
            }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddStringValue, "value", value });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for DataSourceLimit -- the maximum number of datasources that can exist in a report.  (A guard against denial-of-service attacks.)
        /// </summary>
        [SettingDefaultValue(1000)]
        [SettingsFormat("Performance")]
        public static int DataSourceLimit
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for FieldLimit -- the maximum number of fields that can exist in area of a report (not counting rows that come from the stored procedure metadata pull).  (A guard against denial-of-service attacks.)
        /// </summary>
        [SettingDefaultValue(1000)]
        [SettingsFormat("Performance")]
        public static int FieldLimit
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowFilterLogic -- whether the filter logic textbox should be shown on the Filters tab.
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.6f, true)]
        [SettingsFormat("Features")]
        public static bool ShowFilterLogic
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for SqlCommandTimeout -- the time (in seconds) for a query to execute (a security measure against denial of service attacks)
        /// </summary>
        [SettingDefaultValue(3600)]
        [SettingsFormat("Performance")]
        public static int SqlCommandTimeout
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for UltimateDbCommandTimeout -- the time that can elapse while waiting for a query in the ultimate query (the query that uses all of the tables and calculations in the report) to execute (a security measure against denial of service attacks)
        /// </summary>
        [SettingDefaultValue(-1)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static int UltimateDbCommandTimeout
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for PreviewTimeout -- how long to wait before displaying a message when report takes a long time to run
        /// </summary>
        [SettingDefaultValue(0)]
        [SettingsFormat("Performance")]
        public static int PreviewTimeout
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for AdHocConfig -- the class instance providing connections to the database and stored procedures being used in report definition.
        /// </summary>
        public static AdHocConfig AdHocConfig
        {
            get
            {
                AdHocConfig config;

                // If the first attempt fails, the setter is run with null, which installs a
                // default config for the current storage mode; the lookup is then tried once more.
                // If that second attempt also fails, config is returned exactly as the call left it.
                if (!TryGetAdHocConfigOrCreateAndSetNewIfFailure(out config))
                {
                    // theoretically, this should never happen
                    Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddMethodCallNote, "AdHocSettings", "AdHocConfig_get", LogCommand.AddStringValue, "config", "null" });
                    AdHocConfig = null;
                    TryGetAdHocConfigOrCreateAndSetNewIfFailure(out config);
                }

                return config;
            }

            set
            {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });

                // A null value is replaced by the config that matches ReportStorageMode, so a
                // stored config always exists after this setter runs.
                if (value == null)
                {
                    value = (ReportStorageMode == StorageMode.Database) ? new DatabaseAdHocConfig() : (AdHocConfig)new FileSystemAdHocConfig();
                }

                // The ListReports override is checked before the value is stored, so report-list
                // storage is switched over before any reload below can list reports.
                if (AdHocConfig.MethodIsOverriddenInCustomConfig("ListReports", new Type[0], value))
                {
                    LrcStorage.SetListReportsOverridden();
                }

                // Stored through SetValueInternal instead of SetValue, so this path does not
                // repeat SetValue's handling.
                SetValueInternal(MethodBase.GetCurrentMethod().Name.Substring(4), value);
                // Cached culture settings are dropped and SettingsLoaded is cleared before
                // LoadOnce, so the reload reads from the new config rather than returning early
                // with values from the old one.
                RequestToolkit.Remove("CultureSettingsObject");
                SettingsLoaded = false;
                LoadOnce();
                // ConfigureSettings runs after the reload, so values it sets are not overwritten
                // by the defaults that LoadOnce applies.
                value.ConfigureSettings();

                if (CurrentUserIsAdmin && AdHocContext.ConnectionStringIsBroken)
                {
                    // Passing false to Redirect does not end the response, so execution continues
                    // to the authentication check below.
                    HttpContext.Current.Response.Redirect(SettingsPageUrl, false);
                }
                
                ServerToolkit.CheckUserAuthentication();
            }
        }

        /// <summary>
        /// Setting accessor for DefaultLoadTab -- which tab to show when report is first loaded
        /// </summary>
        [SettingDefaultValue("Fields")]
        [SettingsFormat("Tabs")]
        public static string DefaultLoadTab
        {
            get { return (string)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddStringValue, "value", value });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for StripInvalidCharacters -- whether ad-hoc should reject queries that contain certain characters that are commonly used in attempting to exploit Sql-injection vulnerabilities.  In other words, allow unusual names for fields by default.
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool StripInvalidCharacters
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for LazySpMetadataPulling -- whether to initially display a dialog window for the stored procedure fields.
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool LazySpMetadataPulling
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for AllowInvalidCharacters -- allows ad-hoc to accept unsafe characters
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool AllowInvalidCharacters
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for CollationForSorting -- the sql server collation to use when alphabetizing fields.  Empty string leaves alphabetization to the database configuration.
        /// </summary>
        [SettingDefaultValue("")]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static string CollationForSorting
        {
            get { return (string)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddStringValue, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowGoButton -- whether to show the Go button, a redundant way to preview a report that is used when Save As is disabled.
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Toolbar")]
        public static bool ShowGoButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ForceNewNameOnSave -- whether to force a name change on Save As
        /// </summary>
        [SettingDefaultValue(false)]
        public static bool ForceNewNameOnSave
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowSaveAsToolbarButton -- whether the Save As button should be shown on the toolbar in the report designer
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowSaveAsToolbarButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }


        /// <summary>
        /// Setting accessor for ShowSaveRdlToolbarButton -- whether to show the RDL export button on the toolbar in the report designer
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("ReportingServices")]
        public static bool ShowSaveRdlToolbarButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }
        
        /// <summary>
        /// Setting accessor for OutputTypes -- the different report outputs that may be created (xls, pdf, rtf, etc.)
        /// </summary>
        [Scope(Scope.Application)]
        public static ReportOutputGeneratorCollection OutputTypes
        {
            get { return (ReportOutputGeneratorCollection)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }


        /// <summary>
        /// Setting accessor for MapInfoCollection -- the different countries maps available for use in the report designer
        /// </summary>
        [Scope(Scope.Application)]
        public static MapInfoCollection MapInfoCollection
        {
            get {
                MapInfoCollection mapInfos = (MapInfoCollection)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4));

                // When nothing is stored yet, four default maps are built and cached. Later reads
                // reuse this collection and do not rebuild it.
                if (mapInfos == null)
                {
                    mapInfos = new MapInfoCollection();
                    // The World entry uses NaN for every bound, so no fixed numeric extent is
                    // given for it.
                    mapInfos.Add("World", new MapInfo("World", double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN));
                    mapInfos.Add("Europe", new MapInfo("Europe", -12, 47, 47, 55, 17.5, 51));
                    mapInfos.Add("USA", new MapInfo("USA", -128, -64, 20, 50, -96, 35));
                    mapInfos.Add("Australia", new MapInfo("Australia", 112, 160, -55, -10, 136, -32.5));
                    // The defaults are stored with SetValueInternal, so filling them in does not
                    // write a setter log entry.
                    SetValueInternal(MethodBase.GetCurrentMethod().Name.Substring(4), mapInfos);
                }

                return mapInfos;
            }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for AllowFieldsAsValue -- whether to allow fields as roperty values. 
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Features")]
        public static bool AllowFieldsAsValue
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value);
            }
        }

        /// <summary>
        /// Setting accessor for AllowComparativeArithmetic -- whether to allow arithmetic comparison for nonnumeric and non-date fields
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool AllowComparativeArithmetic
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowFieldAsValueDropDown -- whether to show drop-down list for representing column names as property values
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Features")]
        public static bool ShowFieldAsValueDropDown
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for AllowInvertedGrid -- whether to show the invert summary window on the summary subtab.
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Features")]
        public static bool AllowInvertedGrid
        {
            // This property reads and writes the key "ShowInvertSummaryCheckbox", not its own
            // name, so it does not follow the name-derived key used elsewhere.
            get { return (bool)GetValue("ShowInvertSummaryCheckbox"); }
            set { 
                // The log entry names "AllowInvertedGrid", while the value itself is stored under
                // "ShowInvertSummaryCheckbox".
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue("ShowInvertSummaryCheckbox", value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowFieldValueCheckbox -- whether to show a checkbox that allows fields with no summary to be interpreted to have a given value.
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        public static bool ShowFieldValueCheckbox
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowFieldValueSummaryCheckbox -- whether to show a checkbox in the summary view that says whether a blank subreport field shows as a certain value.
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        public static bool ShowFieldValueSummaryCheckbox
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for AllowDeltas -- whether to enable the ability to create delta columns for trending (this setting is deprecated in favour of AllowSummaryDeltas)
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool AllowDeltas
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value);
            }
        }

        /// <summary>
        /// Setting accessor for ShowOpenOfficeButton -- whether to show a button for exporting to Open Office
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Toolbar")]
        public static bool ShowOpenOfficeButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowDOCButton -- whether to show a button for exporting to Microsoft Word Document
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowDOCButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowXLSButton -- whether to show a button for exporting to Excel
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowXLSButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowPDFButton -- whether to show a button for exporting to PDF
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowPDFButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowHtmlButton -- whether to show a button for viewing a report as html with no extraneous frills
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowHtmlButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowCSVButton -- whether to show a button for exporting to CSV
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowCSVButton
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for AllowSummaryDeltas -- whether to enable the ability to create delta columns in summary view for trending 
        /// </summary>
		[SettingDefaultValue(false)]
		[EditionDefaultValue(TelteraAdHocEdition.Enterprise, true)]
		[SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool AllowSummaryDeltas
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for AllowStackedBarChart -- whether to allow stacked bar charts.
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.4f, true)]
        [SettingsFormat("Features")]
        public static bool AllowStackedBarChart
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ChartLimit -- the maximum number of data points to include in a chart
        /// </summary>
        [SettingDefaultValue(500)]
        [SettingsFormat("Features")]
        public static int ChartLimit
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value);
            }
        }

        /// <summary>
        /// Setting accessor for AllowHorizontalBarChart -- whether to allow horizontal bar charts.
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.4f, true)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool AllowHorizontalBarChart
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for InvertedGridLimit -- the maximum number of records to show on inverted grid.
        /// </summary>
        [SettingDefaultValue((int)36)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static int InvertedGridLimit
        {
            get { return (int)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value);
            }
        }

        /// <summary>
        /// Setting accessor for ReportHeaderImageUrl -- where the report header image is stored
        /// </summary>
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string ReportHeaderImageUrl
        {
            get { return (GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)) as string); }
            set
            {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddStringValue, "value", value });

                string headerImageUrl = value;
                // A single leading slash is removed before the value is resolved. For example,
                // "/images/h.png" becomes "images/h.png".
                if (headerImageUrl.StartsWith("/"))
                {
                    headerImageUrl = headerImageUrl.Substring(1, headerImageUrl.Length - 1);
                }

                // validate the url
                string url = GetURL(headerImageUrl);
                // An empty resolved URL clears the cached header image instead of loading one.
                if (url != "")
                {
                    Uri uri;
                    Stream stream = null;

                    try
                    {
                        // The URL is resolved against the current request URL, so a relative value
                        // points to a location under the page being served.
                        uri = new Uri(HttpContext.Current.Request.Url, url);
                    }
                    catch (UriFormatException e)
                    {
                        Log.WriteError(Log.AddStringValue("value", value), e);
                        // The error is rethrown with "URI" replaced by "URL", to match the wording
                        // of this setting.
                        throw new Exception(e.Message.Replace("URI", "URL"));
                    }

                    url = uri.AbsoluteUri;
                    // Image URLs served by this library's own resource handlers are read locally,
                    // from a file or an embedded resource, instead of through a web request.
                    if (url.Contains("image=") && (url.Contains(ResponseServerWithDelimiter) || url.Contains(ResourcesProviderWithDelimiter)))
                    {
                        // Takes the text after "image=" up to the next "&". For example,
                        // "...?image=logo.png&x=1" gives "logo.png".
                        int imageParamIdx = url.IndexOf("image=") + "image=".Length;
                        string imageName = url.Substring(imageParamIdx);
                        if (imageName.Contains("&"))
                        {
                            imageName = imageName.Substring(0, imageName.IndexOf("&"));
                        }

                        string fileName = AdHoc.Toolkits.StaticResourceToolkit.GetDllResourcePath("Resources." + imageName, false, true);

                        // A file found on disk takes priority over the resource embedded in the
                        // assembly.
                        if (! String.IsNullOrEmpty(fileName))
                        {
                            stream = new FileStream(fileName, FileMode.Open);
                        }
                        else
                        {
                            stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources." + imageName);
                        }
                    }
                    else
                    {
                        // Any other URL is downloaded.
                        stream = AdHoc.Toolkits.WebToolkit.GetVolatileWebClient("").OpenRead(url); 
                    }

                    // A null stream leaves the previously cached image in place.
                    if (stream != null)
                    {
                        MemoryStream memory = new MemoryStream();

                        // copy the stream into a memory stream because Image.FromStream is buggy
                        bool readMore = true;
                        // The loop ends on the first read that returns 0. That final pass writes 0
                        // bytes, so nothing extra is copied.
                        while (readMore)
                        {
                            byte[] buffer = new byte[512];
                            int read = stream.Read(buffer, 0, 512);
                            memory.Write(buffer, 0, read);
                            readMore = (read > 0);
                        }

                        memory.Position = 0;
                        Image img = Image.FromStream(memory);
                        // The decoded image is cached under the separate key "ReportHeaderImage",
                        // so it does not have to be downloaded again on each use.
                        SetValueInternal("ReportHeaderImage", img);
                        stream.Close();
                    }
                }
                else
                {
                    SetValueInternal<object>("ReportHeaderImage", null);
                }

                // The value stored is GetURL of the slash-stripped input, not the absolute URI
                // built above.
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), GetURL(headerImageUrl));
            }
        }

        /// <summary>
        /// Setting accessor for AllowMultilineHeaders -- whether to allow multiple lines in headers.
        /// </summary>
        [SettingDefaultValue(false)]
        public static bool AllowMultilineHeaders
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for ShowFunctions -- whether to show the functions dialog
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Features")]
        public static bool ShowFunctions
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set { 
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Setting accessor for InvalidateSchemaOnNew -- whether a Create-New button loads it's own instance of the database schema or uses the database schema already cached in memory
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool InvalidateSchemaOnNew
        {
            get { return (bool)GetValue(MethodBase.GetCurrentMethod().Name.Substring(4)); }
            set {
                Log.WriteToLog(new object[] { LogArea.Settings, LogCommand.AddSettingSetterNote, MethodBase.GetCurrentMethod().Name.Substring(4), LogCommand.AddVariableBaseDesc, "value", value, true });
                SetValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }
        
        #endregion
    }
}
