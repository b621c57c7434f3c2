/*
 * Keeps appearance and UI options for the ad hoc report designer as static properties on the
 * partial AdHocSettings class, each backed by a store entry named after the property. Reads go
 * through GetValue, and writes first log the change through Log.WriteToLog and then call SetValue.
 * Properties without a SettingDefaultValue attribute supply their own fallback: when GetValue
 * yields null they pass a built-in value to SetValueInternal and return its result. A few
 * properties read StaticSharedStorage or the session-scoped AdHocCache before the settings store.
 * Some setters also clear derived caches or rebuild a companion CSS string.
 */
using System;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc
{
    public partial class AdHocSettings : Settings
    {
        /// <summary>
        /// If true, displays the database diagram icon at the top of the page which opens a link to the SQL Server Database Diagram file.
        /// </summary>
        [SettingsFormat("Toolbar")]
        [SettingDefaultValue(true)]
        public static bool ShowDatabaseDiagramIcon
        {
            // The unboxing cast needs GetValue to yield a boxed bool; a null result would throw,
            // so the SettingDefaultValue attribute above is what supplies the value before any
            // explicit set.
            get
            {
                return (bool)GetValue("ShowDatabaseDiagramIcon");
            }
            set
            {
                // Logging runs before SetValue, so the new value is recorded even if storing it
                // fails; the same log-then-store order is used by every setter here.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDatabaseDiagramIcon", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowDatabaseDiagramIcon", value);
            }
        }

        /// <summary>
        /// The drop-down widths below have no SettingDefaultValue attribute; each getter supplies
        /// its own pixel fallback instead.
        /// </summary>
        [Scope(Scope.Application)]
        public static Unit TableDropDownWidth
        {
            // When nothing is stored, GetValue yields null, so Unit.Pixel(200) goes to
            // SetValueInternal and its result is unboxed; with nothing stored the first read gives
            // 200px.
            get { return (Unit)(GetValue("TableDropDownWidth") ?? SetValueInternal("TableDropDownWidth", Unit.Pixel(200))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TableDropDownWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("TableDropDownWidth", value);
            }
        }

        /// <summary>
        /// Same pattern as TableDropDownWidth: a 200px fallback is passed to SetValueInternal on a
        /// null read.
        /// </summary>
        [Scope(Scope.Application)]
        public static Unit FieldDropDownWidth
        {
            get
            { return (Unit)(GetValue("FieldDropDownWidth") ?? SetValueInternal("FieldDropDownWidth", Unit.Pixel(200))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FieldDropDownWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("FieldDropDownWidth", value);
            }
        }

        [Scope(Scope.Application)]
        public static Unit ColumnDropDownWidth
        {
            // The fallback is 200px, as for the table and field drop-downs.
            get { return (Unit)(GetValue("ColumnDropDownWidth") ?? SetValueInternal("ColumnDropDownWidth", Unit.Pixel(200))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ColumnDropDownWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ColumnDropDownWidth", value);
            }
        }

        [Scope(Scope.Application)]
        public static Unit JoinDropDownWidth
        {
            // The join drop-down also falls back to 200px when nothing is stored.
            get { return (Unit)(GetValue("JoinDropDownWidth") ?? SetValueInternal("JoinDropDownWidth", Unit.Pixel(200))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "JoinDropDownWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("JoinDropDownWidth", value);
            }
        }

        /// <summary>
        /// Unlike the drop-down widths above, this one also carries the "Other" settings format.
        /// </summary>
        [Scope(Scope.Application)]
        [SettingsFormat("Other")]
        public static Unit DescriptionWidth
        {
            // Falls back to 200px through SetValueInternal when GetValue returns null.
            get { return (Unit)(GetValue("DescriptionWidth") ?? SetValueInternal("DescriptionWidth", Unit.Pixel(200))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DescriptionWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DescriptionWidth", value);
            }
        }

        /// <summary>
        /// Used to make the width of the chart in chart preview. Ths is used when the page orientation when printing is 
        /// portrait. Use width in pixels.
        /// </summary>
        [SettingDefaultValue(1000)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static int ChartPortraitPrintWidth
        {
            // The int cast relies on the attribute default of 1000 being present; no fallback is
            // computed in code.
            get { return (int)GetValue("ChartPortraitPrintWidth"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ChartPortraitPrintWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ChartPortraitPrintWidth", value);
            }
        }

        /// <summary>
        /// Used to make the width of the chart in chart preview. Ths is used when the page orientation when printing is 
        /// landscape. Use width in pixels.
        /// </summary>
        [SettingDefaultValue(1400)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static int ChartLandscapePrintWidth
        {
            // Reads the landscape width, whose attribute default of 1400 is wider than the 1000
            // used for portrait.
            get { return (int)GetValue("ChartLandscapePrintWidth"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ChartLandscapePrintWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ChartLandscapePrintWidth", value);
            }
        }
        [Scope(Scope.Application)]
        public static Unit FunctionDropDownWidth
        {
            // Follows the same 200px fallback pattern as the other drop-down widths.
            get { return (Unit)(GetValue("FunctionDropDownWidth") ?? SetValueInternal("FunctionDropDownWidth", Unit.Pixel(200))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FunctionDropDownWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("FunctionDropDownWidth", value);
            }
        }

        [Scope(Scope.Application)]
        public static Unit FormatDropDownWidth
        {
            // The format drop-down also falls back to 200px.
            get { return (Unit)(GetValue("FormatDropDownWidth") ?? SetValueInternal("FormatDropDownWidth", Unit.Pixel(200))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FormatDropDownWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("FormatDropDownWidth", value);
            }
        }

        [Scope(Scope.Application)]
        public static Unit FilterParameterWidth
        {
            // The filter parameter box falls back to 300px, wider than the 200px drop-downs.
            get { return (Unit)(GetValue("FilterParameterWidth") ?? SetValueInternal("FilterParameterWidth", Unit.Pixel(300))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FilterParameterWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("FilterParameterWidth", value);
            }
        }

        [Scope(Scope.Application)]
        public static Unit SelectValueDropDownWidth
        {
            // The select-value drop-down shares the 300px fallback with the filter parameter
            // width.
            get { return (Unit)(GetValue("SelectValueDropDownWidth") ?? SetValueInternal("SelectValueDropDownWidth", Unit.Pixel(300))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SelectValueDropDownWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("SelectValueDropDownWidth", value);
            }
        }

        /// <summary>
        /// Grouped under "Performance" and, unlike its neighbours, carries no Scope attribute.
        /// </summary>
        [SettingsFormat("Performance")]
        public static Unit TimePeriodDropDownWidth
        {
            // The fallback here is 190px, passed to SetValueInternal when nothing is stored.
            get { return (Unit)(GetValue("TimePeriodDropDownWidth") ?? SetValueInternal("TimePeriodDropDownWidth", Unit.Pixel(190))); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TimePeriodDropDownWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("TimePeriodDropDownWidth", value);
            }
        }

        /// <summary>
        /// Use image descriptions
        /// </summary>
        [SettingDefaultValue(false)]
        [SettingsFormat("Performance")]
        public static bool UseImageDescriptions
        {
            // Unboxes a bool whose attribute default is false.
            get { return ((bool)GetValue("UseImageDescriptions")); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseImageDescriptions", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseImageDescriptions", value);
            }
        }

        /// <summary>
        /// The default pattern matches names that end in "id" or "guid".
        /// </summary>
        [SettingsFormat("Security")]
        [SettingDefaultValue(@"(id|guid)$")]
        public static string AddAllFilterRegex
        {
            // Returns the stored pattern string as is; no regex compilation or validation happens
            // here.
            get { return ((string)GetValue("AddAllFilterRegex")); }
            set
            {
                // String settings log with AddStringValue and omit the trailing flag that the
                // other value types pass.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AddAllFilterRegex", LogCommand.AddStringValue, "value", value);
                SetValue("AddAllFilterRegex", value);
            }
        }

        /// <summary>
        /// If true the design links above fields section of the querybuilder are visible if user has access.
        /// </summary>
        [SettingsFormat("Toolbar")]
        [SettingDefaultValue(true)]
        public static bool ShowDesignLinks
        {
            // Relies on the attribute default of true for a non-null boxed bool.
            get
            {
                return (bool)GetValue("ShowDesignLinks");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDesignLinks", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowDesignLinks", value);
            }
        }

        [SettingsFormat("ReportingServices")]
        [SettingDefaultValue(false)]
        public static bool ShowRdlOutputIcon
        {
            get
            {
                // Defaults to false, so the RDL output icon stays hidden until the setting is
                // turned on.
                return (bool)GetValue("ShowRdlOutputIcon");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowRdlOutputIcon", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowRdlOutputIcon", value);
            }
        }
        [SettingsFormat("ReportingServices")]
        [SettingDefaultValue(false)]
        public static bool ShowPublishRdlButton
        {
            get
            {
                // Also defaults to false, so the publish button stays hidden until the setting is
                // turned on.
                return (bool)GetValue("ShowPublishRdlButton");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowPublishRdlButton", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowPublishRdlButton", value);
            }
        }
        [SettingDefaultValue("http://localhost/ReportServer/ReportService2005.asmx")]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static string ReportingService2005Url
        {
            // The default endpoint comes from the attribute, and the setting is marked invisible
            // in the settings format.
            get
            {
                return (string)GetValue("ReportingService2005Url");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportingService2005Url", LogCommand.AddStringValue, "value", value);
                SetValue("ReportingService2005Url", value);
            }
        }

        /// <summary>
        /// Custom header style CSS.
        /// </summary>
        [SettingDefaultValue("font-family: verdana, arial, helvetica, sans-serif; font-size: 11px;color:black;")]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        public static string HeaderStyle
        {
            // Returns the CSS text as stored; the attribute default holds font family, size and
            // colour declarations.
            get { return ((string)GetValue("HeaderStyle")); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "HeaderStyle", LogCommand.AddStringValue, "value", value);
                SetValue("HeaderStyle", value);
            }
        }

        /// <summary>
        /// Both grid styles are built in code on first need rather than through an attribute
        /// default.
        /// </summary>
        [Scope(Scope.Application)]
        public static TableItemStyle GridItemStyle
        {
            get
            {
                // The as-cast yields null both when nothing is stored and when the stored object
                // is not a TableItemStyle; either case rebuilds the default.
                TableItemStyle result = GetValue("GridItemStyle") as TableItemStyle;
                if (result == null)
                {
                    // The default item style has a 1px solid black border, white background, black
                    // text, top vertical alignment and an 8pt font.
                    result = new System.Web.UI.WebControls.TableItemStyle();
                    result.BorderColor = System.Drawing.Color.Black;
                    result.BackColor = System.Drawing.Color.White;
                    result.ForeColor = System.Drawing.Color.Black;
                    result.BorderStyle = BorderStyle.Solid;
                    result.BorderWidth = Unit.Pixel(1);
                    result.VerticalAlign = VerticalAlign.Top;
                    result.Font.Size = System.Web.UI.WebControls.FontUnit.Point(8);
                    // The method returns the instance it built, not SetValueInternal's result, so
                    // the caller gets that same object.
                    SetValueInternal("GridItemStyle", result);
                }
                return result;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "GridItemStyle", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("GridItemStyle", value);
            }
        }

        [Scope(Scope.Application)]
        public static TableItemStyle GridHeaderStyle
        {
            get
            {
                // Uses the same as-cast and null test as GridItemStyle.
                TableItemStyle result = GetValue("GridHeaderStyle") as TableItemStyle;
                if (result == null)
                {
                    // The default header has a 1px solid black border and a 9pt bold, centred
                    // font, with colours inverted from the item style: white text on black.
                    result = new System.Web.UI.WebControls.TableItemStyle();
                    result.BorderColor = System.Drawing.Color.Black;
                    result.BorderStyle = BorderStyle.Solid;
                    result.BorderWidth = Unit.Pixel(1);
                    result.Font.Size = System.Web.UI.WebControls.FontUnit.Point(9);
                    result.Font.Bold = true;
                    result.HorizontalAlign = HorizontalAlign.Center;
                    result.BackColor = System.Drawing.Color.Black;
                    result.ForeColor = System.Drawing.Color.White;
                    SetValueInternal("GridHeaderStyle", result);
                }
                return result;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "GridHeaderStyle", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("GridHeaderStyle", value);
            }
        }

        /// <summary>
        /// The font used for export to PDF.
        /// </summary>
        [CLSCompliant(false)]
        public static TextSharpFontWrapper ExportFont
        {
            get
            {
                // Without the PDF library, the getter returns null no matter what was stored.
                if (!_iTextSharpDllExists) return null;
                // The fallback wrapper is created fresh on each read and is never passed to
                // SetValueInternal, so an unset value yields a new object every time.
                return (TextSharpFontWrapper)(GetValue("ExportFont") ?? new TextSharpFontWrapper(10, 0, System.Drawing.Color.Black));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ExportFont", LogCommand.AddVariableBaseDesc, "value", value, true);
                // The conditional operator only evaluates value.Font when the library flag is
                // true, so value must be non-null in that case; without the library, null is
                // stored.
                SetValue("ExportFont", _iTextSharpDllExists ? new TextSharpFontWrapper(value.Font) : null);
            }
        }

        /// <summary>
        /// If true save and save as buttons are displayed in the report designer.
        /// </summary>
        [SettingsFormat("Features")]
        [SettingDefaultValue(true)]
        public static bool ShowSaveControls
        {
            // Defaults to true, so the save and save-as buttons show unless they are turned off.
            get
            {
                return (bool)GetValue("ShowSaveControls");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSaveControls", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowSaveControls", value);
            }
        }

        /// <summary>
        /// A collection of hidden filters. Hidden filters are defined using the following XML syntax:
        /// <![CDATA[
        /// <filters>
        /// <filter DisplayName="Display Name" ParameterName="SomeParameter" DataType="string" Value="abcde" />
        /// <filter DisplayName="Another Filter" ParameterName="SomeOtherParameter" DataType="int" Value="55" />
        /// </filters>
        /// ]]>
        /// - DisplayName is the title of the filter.
        /// - ParameterName is accessable from the database by ? notation similar to hand written stored procedures. 
        /// - Value is the value of the filter.
        /// <para>
        /// For data stored in stored procedures use:
        /// <para><![CDATA[SomeProcedure ?SomeParameter, ?SomeOtherParameter]]></para>
        /// </para>
        /// <para>
        /// For data stored in SQL queries use:
        /// <para>[table]='?SomeParameter' and [field]=?'SomeOtherParameter'</para>  
        /// </para>
        /// 
        /// </summary>
        [Scope(Scope.Session)]
        public static HiddenFilterCollection HiddenFilters
        {
            // The collection has no setter; callers change filters by mutating the returned
            // collection.
            get
            {
                // A collection held in StaticSharedStorage takes precedence over the session
                // cache.
                HiddenFilterCollection result = StaticSharedStorage.HiddenFilters;
                if (result != null) return result;
                // On the first read in a session, an empty collection is created, and the entry is
                // read back so later reads in that session return the same cache entry.
                if (AdHocCache.GetValue(Scope.Session, "HiddenFilters") == null) AdHocCache.SetValue(Scope.Session, "HiddenFilters", new HiddenFilterCollection());
                return (HiddenFilterCollection)AdHocCache.GetValue(Scope.Session, "HiddenFilters");
            }
        }
        /// <summary>
        /// All hidden categories.
        /// </summary>
        [Scope(Scope.Application)]
        public static string[] HiddenCategories
        {
            get
            {
                // Values are kept per user in HiddenCategoriesPerUser, keyed by CurrentUserName,
                // so each user reads and writes only their own entry.
                return HiddenCategoriesPerUser[CurrentUserName];
            }
            set
            {
                // String arrays log with AddStringArrayBaseDesc and two trailing flags.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "HiddenCategories", LogCommand.AddStringArrayBaseDesc, "value", value, true, true);
                HiddenCategoriesPerUser[CurrentUserName] = value;
            }
        }

        /// <summary>
        /// A list of databases that users are allowed to access. Data Sources are in the format: {"database schema1", "database schema2".}
        /// </summary>
        [SettingsFormat("Database")]
        public static string[] VisibleDataSources
        {
            get
            {
                // A list held in StaticSharedStorage takes precedence over the settings store.
                string[] vd = StaticSharedStorage.VisibleDatasources;
                if (vd != null) return vd;
                // An unset or non-array value is replaced by an empty array passed to
                // SetValueInternal, so callers get an empty array rather than null.
                return (GetValue("VisibleDataSources") as string[]) ?? SetValueInternal("VisibleDataSources", new string[0]);
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "VisibleDataSources", LogCommand.AddStringArrayBaseDesc, "value", value, true, true);

                // Length is read here and again below, so value must not be null; a non-empty list
                // is rejected whenever ViewsOnly is on.
                if (ViewsOnly && value.Length > 0) throw new Exception("ViewsOnly=true can not be used with VisibleDataSources or VisibleTables");

                // The driver is read only when DriverExists reports one; otherwise the cache steps
                // below are skipped.
                Database.Driver driver = AdHocContext.DriverExists ? AdHocContext.Driver : null;
                // A Fusion driver has its connection schema IDs invalidated before the new list is
                // stored.
                if(driver is Teltera.Fusion.IFusionDriverInternal) ((Teltera.Fusion.IFusionDriverInternal)driver).InvalidateConnectionSchemaIDs();
                // The list goes to StaticSharedStorage when it accepts it; only when
                // TrySetVisibleDatasources returns false is it written through SetValue.
                if (!StaticSharedStorage.TrySetVisibleDatasources(value)) SetValue("VisibleDataSources", value);
                // ShowAllTables follows the list: an empty array stores true, and a list such as
                // {"db dbo"} stores false.
                SetValue("ShowAllTables", value.Length == 0);
                // The lowercase and dictionary forms derived from the list are cleared in shared
                // storage or, failing that, in the session cache, so neither keeps the old list.
                if (!StaticSharedStorage.TrySetVisibleDatasourcesLower(null)) AdHocCache.SetValue(Scope.Session, "visibleDataSourcesLower", null);
                if (!StaticSharedStorage.TrySetVisibleDatasourcesDict(null)) AdHocCache.SetValue(Scope.Session, "visibleDataSourcesDict", null);
                // Runs last, after the new list and the cleared caches are in place.
                if (driver != null) driver.EnsureSchemaCacheIntegrity();
            }
        }

        /// <summary>
        /// A list of columns that will never be displayed in available data. It is possible to define the visibility per user by
        /// using username + column instead. Colums are in the format: {"[schema1.table1.column1]", "column2", etc.}
        /// </summary>
        [SettingsFormat("Database", SettingFormatParametr.Invisible)]
        public static string[] HiddenColumns
        {
            // There is no default, so a plain cast returns null when the setting was never set;
            // callers must allow for that.
            get { return ((string[])GetValue("HiddenColumns")); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "HiddenColumns", LogCommand.AddStringArrayBaseDesc, "value", value, true, true);
                SetValue("HiddenColumns", value);
                // Clears the session's lowercase copy of the hidden columns after storing, so no
                // cached form of the previous list remains.
                AdHocCache.SetValue(Scope.Session, "hiddenColumnsLower", null);
            }
        }
        /// <summary>
        /// Show the back button in the QueryBuilder.
        /// </summary>
        [SettingsFormat("Toolbar")]
        [SettingDefaultValue(false)]
        public static bool ShowBackButton
        {
            get
            {
                // Defaults to false, so the back button is hidden unless enabled.
                return (bool)GetValue("ShowBackButton");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowBackButton", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowBackButton", value);
            }
        }

        /// <summary>
        /// This option is not for use. Use ShowNavigationPanel in AdHocContols instead.
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar", SettingFormatParametr.Invisible)]
        public static bool ShowRowButtons
        {
            get
            {
                // Defaults to true and is marked invisible in the settings format.
                return (bool)GetValue("ShowRowButtons");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowRowButtons", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowRowButtons", value);
            }
        }
        /// <summary>
        /// If true additional join conditions such as &lt;,&gt;,&lt;&gt; are displayed in the join row.
        /// </summary>
        [SettingDefaultValue(false)]
        public static bool ShowAdditionalJoinConditions
        {
            get
            {
                // Defaults to false, so only the basic join condition is offered unless enabled.
                return (bool)GetValue("ShowAdditionalJoinConditions");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowAdditionalJoinConditions", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowAdditionalJoinConditions", value);
            }
        }
        /// <summary>
        /// Use to change the page title when viewing a report. {0} will be replaced by the current report name.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static string ReportViewPageTitle
        {
            get
            {
                // No default is declared, so this returns null when unset.
                return ((string)GetValue("ReportViewPageTitle"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportViewPageTitle", LogCommand.AddStringValue, "value", value);
                SetValue("ReportViewPageTitle", value);
            }
        }
        /// <summary>
        /// The URL path to the Tabs CSS.
        /// </summary>
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string TabsCssUrl
        {
            get
            {
                // The fallback URL is ResourcesProviderUniqueUrlWithDelimiter followed by
                // "css=tabs" and is handed to SetValueInternal.
                return (GetValue("TabsCssUrl") as string) ?? SetValueInternal("TabsCssUrl", ResourcesProviderUniqueUrlWithDelimiter + "css=tabs");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TabsCssUrl", LogCommand.AddStringValue, "value", value);
                // The incoming value is passed through GetURL, and that result is what gets
                // stored.
                string rawUrl = GetURL(value);
                SetValue("TabsCssUrl", rawUrl);
                // TabsCss is updated only here, not by the getter's fallback. For example, a
                // rawUrl of "styles/tabs.css" gives "@import url(styles/tabs.css);".
                TabsCss = string.Format("@import url({0});", rawUrl);
            }
        }
        /// <summary>
        /// The URL path to the Dashboards CSS.
        /// </summary>
        [SettingsFormat("Appearance (Images & CSS)", SettingFormatParametr.Invisible)]
        public static string DashboardsCssUrl
        {
            get
            {
                // Falls back to the resource provider URL with "css=dashboard".
                return (GetValue("DashboardsCssUrl") as string) ?? SetValueInternal("DashboardsCssUrl", ResourcesProviderUniqueUrlWithDelimiter + "css=dashboard");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardsCssUrl", LogCommand.AddStringValue, "value", value);
                string rawUrl = GetURL(value);
                SetValue("DashboardsCssUrl", rawUrl);
                // Keeps DashboardsCss in step with the URL just stored, using the same @import
                // form as TabsCss.
                DashboardsCss = string.Format("@import url({0});", rawUrl);
            }
        }
        /// <summary>
        /// The URL path to the Report CSS.
        /// </summary>
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string ReportCssUrl
        {
            get
            {
                // Falls back to the resource provider URL with "css=Report".
                return (GetValue("ReportCssUrl") as string) ?? SetValueInternal("ReportCssUrl", ResourcesProviderUniqueUrlWithDelimiter + "css=Report");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportCssUrl", LogCommand.AddStringValue, "value", value);
                string rawUrl = GetURL(value);
                SetValue("ReportCssUrl", rawUrl);
                // Rebuilds ReportCss from the stored URL, as the tabs and dashboard setters do.
                ReportCss = string.Format("@import url({0});", rawUrl);
            }
        }

        /// <summary>
        /// The URL path to the FieldValue CSS.
        /// </summary>
        [SettingsFormat("Appearance (Images & CSS)")]
        [SettingsUnchanged(VersionPeriod.less, 6.6f)]
        public static string FieldValueCssUrl
        {
            get
            {
                // Falls back to the resource provider URL with "css=FieldValue".
                return (GetValue("FieldValueCssUrl") as string) ?? SetValueInternal("FieldValueCssUrl", ResourcesProviderUniqueUrlWithDelimiter + "css=FieldValue");
            }
            set
            {
                // Unlike the other CSS URL setters, this one stores only the URL and updates no
                // companion @import string.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FieldValueCssUrl", LogCommand.AddStringValue, "value", value);
                string rawUrl = GetURL(value);
                SetValue("FieldValueCssUrl", rawUrl);
            }
        }

        /// <summary>
        /// The report border color.
        /// </summary>
        public static System.Drawing.Color ReportBorderColor
        {
            get
            {
                // The is-test covers both null and a stored value of another type; an empty Color
                // is treated the same as a missing one.
                object result = GetValue("ReportBorderColor");
                // First fallback: the colour named by DefaultReportBorderColor, stored through
                // SetValueInternal.
                if (!(result is System.Drawing.Color) || ((System.Drawing.Color)result).IsEmpty) result = SetValueInternal("ReportBorderColor", System.Drawing.Color.FromName(DefaultReportBorderColor));
                // If that still gives no non-empty Color, White is stored and returned, so the
                // getter never returns an empty colour.
                if (!(result is System.Drawing.Color) || ((System.Drawing.Color)result).IsEmpty) result = SetValueInternal("ReportBorderColor", System.Drawing.Color.White);
                return (System.Drawing.Color)result;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportBorderColor", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ReportBorderColor", value);
            }
        }
        /// <summary>
        /// The report header color.
        /// </summary>
        public static System.Drawing.Color ReportHeaderColor
        {
            // Unlike the border colour, there is no type or emptiness check: only null triggers
            // the DarkSlateBlue fallback, and a stored Color.Empty is returned as is.
            get { return (System.Drawing.Color)(GetValue("ReportHeaderColor") ?? SetValueInternal("ReportHeaderColor", System.Drawing.Color.DarkSlateBlue)); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportHeaderColor", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ReportHeaderColor", value);
            }
        }
        public static System.Drawing.Color ReportItemColor
        {
            // Falls back to White when nothing is stored.
            get { return (System.Drawing.Color)(GetValue("ReportItemColor") ?? SetValueInternal("ReportItemColor", System.Drawing.Color.White)); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportItemColor", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ReportItemColor", value);
            }
        }
        public static System.Drawing.Color ReportAlternatingItemColor
        {
            // Falls back to Gainsboro, so with no stored colours, rows alternate between White and
            // Gainsboro.
            get { return (System.Drawing.Color)(GetValue("ReportAlternatingItemColor") ?? SetValueInternal("ReportAlternatingItemColor", System.Drawing.Color.Gainsboro)); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportAlternatingItemColor", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ReportAlternatingItemColor", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(false)]
        public static bool ShowJoinDropDown
        {
            get
            {
                // Defaults to false, so the join drop-down is hidden unless enabled.
                return (bool)GetValue("ShowJoinDropDown");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowJoinDropDown", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowJoinDropDown", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.6f, true)]
        public static bool ShowJustification
        {
            get
            {
                // Two SettingDefaultValue attributes are declared; this getter only unboxes
                // whatever GetValue returns.
                return (bool)GetValue("ShowJustification");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowJustification", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowJustification", value);
            }
        }

        /// <summary>
        /// This feature should ALWAYS be true if AdHoc is used otherwise users won't be able to select which data source they want to
        /// create reports from.
        /// </summary>
        [SettingsFormat("Tabs")]
        [SettingDefaultValue(true)]
        public static bool ShowDataSourcesTab
        {
            get
            {
                // Defaults to true, so the data sources tab shows unless turned off.
                return (bool)GetValue("ShowDataSourcesTab");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDataSourcesTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowDataSourcesTab", value);
            }
        }

        /// <summary>
        /// If true when clicking the excel, tiff etc. icons the user will be redirected to an export page.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool RedirectExports
        {
            get
            {
                // Defaults to true, so export icons go through the export page unless turned off.
                return (bool)GetValue("RedirectExports");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "RedirectExports", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("RedirectExports", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool ShowTimeInFilterPickers
        {
            get
            {
                // Defaults to false, so filter pickers omit the time part unless enabled.
                return (bool)GetValue("ShowTimeInFilterPickers");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowTimeInFilterPickers", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowTimeInFilterPickers", value);
            }
        }
        /// <summary>
        /// If true data sources are displayed in checkboxes instead of a list.
        /// This setting has no effect if the design is defined as reporting services.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.5f, true)]
        [SettingsUnchanged(VersionPeriod.less, 6.4f)]
        public static bool ShowDataSourcesAsCheckBoxes
        {
            get
            {
                // The stored flag is combined with a check on the current report set; because of
                // &&, that check is skipped when the stored flag is false.
                ReportSet rs = AdHocContext.CurrentReportSet;
                bool result = (bool)GetValue("ShowDataSourcesAsCheckBoxes") && Utility.CurrentReportAllowsCheckboxDataSources(rs);

                // The request parameter is read only when an HTTP context exists; outside a
                // request, the stored and report-based result stands.
                if (System.Web.HttpContext.Current != null)
                {
                    // "advanced" forces false and "checkbox" forces true, whatever the stored
                    // setting; any other value leaves the result unchanged. For example, a stored
                    // false with "checkbox" in the request returns true.
                    string modeRequest = System.Web.HttpContext.Current.Request.Params.Get("JTCS_DataSourceTabModeHF");
                    if (!String.IsNullOrEmpty(modeRequest) && modeRequest == "advanced")
                    {
                        result = false;
                    }

                    else if (!String.IsNullOrEmpty(modeRequest) && modeRequest == "checkbox")
                    {
                        result = true;
                    }

                }

                // Reading has a side effect: a true result marks the current report set as using
                // checkbox data sources. A false result never clears that mark.
                if(result)
                {
                    rs.CheckBoxDataSources = true;
                }
                return result;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDataSourcesAsCheckBoxes", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowDataSourcesAsCheckBoxes", value);
            }
        }
        /// <summary>
        /// Shown over data source selection table in use with ShowDataSourcesAsCheckBoxes.
        /// </summary>
        public static string DataSourceHeading
        {
            get
            {
                // No default is declared, so this returns null until a heading is set.
                return ((string)GetValue("DataSourceHeading"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DataSourceHeading", LogCommand.AddStringValue, "value", value);
                SetValue("DataSourceHeading", value);
            }
        }
        /// <summary>
        /// If this is not empty and valid to the database then this table is chosen as default.   Format: database schema.table
        /// </summary>
        [SettingDefaultValue("")]
        public static string DefaultTable
        {
            get
            {
                // The attribute default is an empty string, so an unset value reads as "" rather
                // than null.
                return ((string)GetValue("DefaultTable"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultTable", LogCommand.AddStringValue, "value", value);
                SetValue("DefaultTable", value);
            }
        }

        /// <summary>
        /// Adds the default visibility for reports saved by users of type "Other"/"User". Can be either "OnlyMe" or "Everyone".
        /// OnlyMe means only the user can see the report. Everyone means all users can see the report.
        /// </summary>
        [SettingsFormat("Security")]
        [SettingDefaultValue("OnlyMe")]
        public static string DefaultVisibilityForNonAdmins
        {
            get
            {
                // The setter stores any string; nothing here checks that the value is "OnlyMe" or
                // "Everyone".
                return ((string)GetValue("DefaultVisibilityForNonAdmins"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultVisibilityForNonAdmins", LogCommand.AddStringValue, "value", value);
                SetValue("DefaultVisibilityForNonAdmins", value);
            }
        }
    }
}
