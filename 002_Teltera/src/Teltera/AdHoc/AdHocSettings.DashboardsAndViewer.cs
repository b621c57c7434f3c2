using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Resources;

using System.Web;
using System.Web.Security;

using Teltera.AdHoc.Database;

using HTML = System.Web.UI.HtmlTextWriter;
using Teltera.AdHoc.Reporting;
using Teltera.Web.UI;
using log4net;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Static settings for the <see cref="T:Teltera.AdHoc.ReportEngine"/>.
    /// </summary>
    public partial class AdHocSettings: Settings
    {
        /// <summary>
        /// The field highlight rules applied to report columns.
        /// </summary>
        [Obsolete("Use Cell Highlight in report designer for each column instead")]
        [ScopeAttribute(Scope.Application)]
        internal static FieldHighlightInfoDictionary Highlight
        {
            // On first access an empty dictionary is stored and returned, so callers always get a
            // non-null instance they can add rules to.
            get { return GetValue("Highlight") as FieldHighlightInfoDictionary ?? SetValueInternal("Highlight", new FieldHighlightInfoDictionary()); }
        }

        /// <summary>
        /// Gets or sets the list of database tables and views whose features are available in adhoc reporting components.
        /// </summary>
        /// <value>The list of database tables and views whose features are made available in adhoc reporting components.</value>
        [Obsolete("Use VisibleDataSources instead.")]
        [SettingsFormat("Database", SettingFormatParametr.Invisible)]
        public static string[] VisibleTables
        {
            get
            {
                // This forwards to VisibleDataSources, so reading and writing here use the same
                // storage as the newer setting.
                return VisibleDataSources;
            }
            set
            {
                // The change is logged under the old name before it is forwarded, so the log shows
                // which name the caller used.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "VisibleTables",
                    LogCommand.AddStringArrayBaseDesc, "value", value, true, true);
                VisibleDataSources = value;
            }
        }

        /// <summary>
        /// This setting no longer exists.  By default, all tables will be shown.
        /// </summary>
        /// <value>The list of database tables and views whose features are made available in adhoc reporting components.</value>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        [Obsolete("All tables will be shown by default. Use VisibleDataSources to pick individual tables to show")]
        public static bool ShowAllTables
        {
            // The setter only logs; the stored value never changes, so this always returns the
            // stored default of true.
            get { return (bool)Settings.GetValue("ShowAllTables"); }
            set
            {
                // Nothing is stored here; the value is written to the log only.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowAllTables",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
            }
        }

        /// <summary>
        /// CSS rules for the tab buttons in the designer
        /// </summary>
        [Obsolete]
        [SettingsFormat("Appearance (Images & CSS)", SettingFormatParametr.Invisible)]
        public static string TabsCss
        {
            // On first read the default import rule is built from TabsCssUrl and stored, so later
            // changes to TabsCssUrl do not alter the stored value.
            get { return (GetValue("TabsCss") as string) ?? SetValueInternal("TabsCss", string.Format("@import url({0});", TabsCssUrl)); }
            set 
            { 
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TabsCss", LogCommand.AddStringValue, "value", value); 
                SetValue("TabsCss", value); 
            }
        }

        /// <summary>
        /// CSS rules for the button on the dashboards tab
        /// </summary>
        [Obsolete("UseDashboardsCssUrl instead")]
        [SettingsFormat("Appearance (Images & CSS)", SettingFormatParametr.Invisible)]
        public static string DashboardsCss
        {
            get
            {
                // As with TabsCss, the default is derived from DashboardsCssUrl once, on first
                // read, and stored from then on.
                return (GetValue("DashboardsCss") as string) ?? SetValueInternal("DashboardsCss", string.Format("@import url({0});", DashboardsCssUrl));
            }
            set 
            { 
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardsCss", LogCommand.AddStringValue, "value", value); 
                SetValue("DashboardsCss", value); 
            }
        }

        /// <summary>
        /// The report css. Must contain a (single) @import statement for the report-generated CSS rules
        /// </summary>
        [Obsolete("Use ReportCSSUrl instead.")]
        [SettingsFormat("Appearance (Images & CSS)", SettingFormatParametr.Invisible)]
        public static string ReportCss
        {
            get
            {
                // A stored null means no CSS has been set yet, so the default built from
                // ReportCssUrl is stored and returned.
                var reportCss = GetValue("ReportCss") as string;
                if (reportCss == null)
                    reportCss = SetValueInternal("ReportCss", string.Format("@import url({0});", ReportCssUrl ?? ""));
                return reportCss;
            }
            set 
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportCss", LogCommand.AddStringValue, "value", value); 
                // A value without "@import" is logged but silently ignored, which keeps the stored
                // CSS holding the import the report-generated rules rely on. A null value throws
                // here, after it has been logged.
                if (value.Contains("@import"))
                    SetValue("ReportCss", value);
            }
        }

        /// <summary>
        /// Show the add dropdown on the dashboard.
        /// </summary>
        [Obsolete]
        [SettingsFormat("Dashboard")]
        [SettingDefaultValue(false)]
        public static bool ShowDashboardAddDropDown
        {
            // The direct unboxing cast assumes the store holds a bool, here filled from
            // SettingDefaultValue; a null or a value of another type would throw.
            get { return (bool)Settings.GetValue("ShowDashboardAddDropDown"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDashboardAddDropDown",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowDashboardAddDropDown", value);
            }
        }

        /// <summary>
        /// Show the dashboard settings.
        /// </summary>
        [Obsolete]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool ShowDashboardSettings
        {
            get { return (bool)Settings.GetValue("ShowDashboardSettings"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDashboardSettings",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowDashboardSettings", value);
            }
        }

        /// <summary>
        /// Show the Reporting Services settings.
        /// </summary>
        [Obsolete("The ReportingServices product is no longer supported.")]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool ShowReportingServicesSettings
        {
            get { return (bool)Settings.GetValue("ShowReportingServicesSettings"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowReportingServicesSettings",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowReportingServicesSettings", value);
            }
        }

        /// <summary>
        /// Show the Width textbox.
        /// </summary>
        [Obsolete("The Width textbox is always available by default.")]
        [SettingsFormat("Features")]
        [SettingDefaultValue(false)]
        public static bool ShowWidth
        {
            get { return (bool)Settings.GetValue("ShowWidth"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowWidth",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowWidth", value);
            }
        }

        /// <summary>
        /// Show the invisible option.
        /// </summary>
        [Obsolete]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool ShowInvisible
        {
            get { return (bool)Settings.GetValue("ShowInvisible"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowInvisible",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowInvisible", value);
            }
        }

        /// <summary>
        /// Use database constraints for joins.
        /// </summary>
        [Obsolete]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool UseConstraintsForJoins
        {
            get { return (bool)Settings.GetValue("UseConstraintsForJoins"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseConstraintsForJoins",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("UseConstraintsForJoins", value);
            }
        }

        /// <summary>
        /// The date format used in the equals select.
        /// </summary>
        [Obsolete]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue("MM/dd/yyyy")]
        public static string EqualsSelectDateFormat
        {
            get { return (string)Settings.GetValue("EqualsSelectDateFormat"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EqualsSelectDateFormat",
                    LogCommand.AddStringValue, "value", value);
                Settings.SetValue("EqualsSelectDateFormat", value);
            }
        }

        /// <summary>
        /// The tenant ID used by the scheduler.
        /// </summary>
        [Obsolete]
        [SettingsFormat("Email & Scheduling")]
        [SettingDefaultValue("")]
        public static string SchedulerTenantID
        {
            get { return (string)Settings.GetValue("SchedulerTenantID"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SchedulerTenantID",
                    LogCommand.AddStringValue, "value", value);
                Settings.SetValue("SchedulerTenantID", value);
            }
        }

        /// <summary>
        /// The maximum number of records retrieved when a specific value is selected (such as ID = 1)
        /// </summary>
        [Obsolete("Use EqualsSelectLimit instead.")]
        [SettingsFormat("Performance")]
        [SettingDefaultValue(2000)]
        public static int EqualsDropDownLimit
        {
            // There is no separate storage; the value is shared with EqualsSelectLimit.
            get { return EqualsSelectLimit; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EqualsDropDownLimit",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                EqualsSelectLimit = value;
            }
        }

        /// <summary>
        /// Allow visual groups in reports.
        /// </summary>
        [Obsolete("Visual groups are always allowed by default")]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool AllowVisualGroups
        {
            get { return (bool)Settings.GetValue("AllowVisualGroups"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowVisualGroups",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("AllowVisualGroups", value);
            }
        }

        /// <summary>
        /// Show labels for visual groups.
        /// </summary>
        [Obsolete("Use the visual group style dropdown to set whether labels are shown")]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool ShowVisualGroupLabels
        {
            get { return (bool)Settings.GetValue("ShowVisualGroupLabels"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowVisualGroupLabels",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowVisualGroupLabels", value);
            }
        }

        /// <summary>
        /// Check for updates.
        /// </summary>
        [Obsolete]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool CheckForUpdates { get; set; }

        /// <summary>
        /// Show button to enter Settings mode
        /// </summary>
        [Obsolete("Use ShowSettingsButton instead.")]
        [SettingsFormat("Toolbar", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool ShowAdminButton
        {
            get { return (bool)Settings.GetValue("ShowAdminButton"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowAdminButton",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowAdminButton", value);
            }
        }

        /// <summary>
        /// Show the add field button in the in the report viewer
        /// </summary>
        [SettingsFormat("Viewer")]
        [SettingDefaultValue(true)]
        [Obsolete]
        public static bool ShowAddFieldInReportViewer
        {
            get => (bool)Settings.GetValue("ShowAddFieldInReportViewer");
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowAddFieldInReportViewer", 
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowAddFieldInReportViewer", value);
            }
        }

        /// <summary>
        /// Show the remove field button in the report viewer
        /// </summary>
        [SettingsFormat("Viewer")]
        [SettingDefaultValue(true)]
        [Obsolete]
        public static bool ShowRemoveFieldInReportViewer
        {
            get => (bool)Settings.GetValue("ShowRemoveFieldInReportViewer");
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowRemoveFieldInReportViewer", 
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowRemoveFieldInReportViewer", value);
            }
        }

        /// <summary>
        /// The minimum value shown in the dashboard gauge control.
        /// </summary>
        /// <value>The gauge minimum value.</value>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(double.MinValue)]
        [Obsolete]
        public static double DashboardGaugeMin
        {
            // The default is double.MinValue, so with the default range the gauge bounds cover the
            // whole range of double.
            get { return (double)Settings.GetValue("DashboardGaugeMin"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardGaugeMin", 
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("DashboardGaugeMin", value);
            }
        }

        /// <summary>
        /// The maximum value shown in the dashboard gauge control.
        /// </summary>
        /// <value>The gauge maximum value.</value>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(double.MaxValue)]
        [Obsolete]
        public static double DashboardGaugeMax
        {
            get { return (double)Settings.GetValue("DashboardGaugeMax"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardGaugeMax", 
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("DashboardGaugeMax", value);
            }
        }

        /// <summary>
        /// The default minimum value shown on the Gauge control
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(0d)]
        [Obsolete]
        public static double GaugeMinimum
        {
            get { return (double)Settings.GetValue("GaugeMinimum"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "GaugeMinimum", 
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("GaugeMinimum", value);
            }
        }

        /// <summary>
        /// The default maximum value on the Gauge control
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(1.0)]
        [Obsolete]
        public static double GaugeMaximum
        {
            get { return (double)Settings.GetValue("GaugeMaximum"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "GaugeMaximum", 
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("GaugeMaximum", value);
            }
        }

        /// <summary>
        /// Show filter functions in the designer.  Always enabled.
        /// </summary>
        [Obsolete("As of AdHoc 6, filter functions are always enabled by default")]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool ShowFilterFunctions
        {
            // This is fixed at true, whatever has been assigned.
            get { return true; }
            set
            {
                // The assigned value is logged and then discarded.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowFilterFunctions",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
            }
        }

        /// <summary>
        /// The storage mode the report engine will use to save and load custom reports.  (Filesystem or Datatable.)
        /// </summary>
        [SettingsFormat("Database", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(StorageMode.Filesystem)]
        [Obsolete("The storage mode is set via your CustomAdHocConfig class inheriting from either FileSystemAdHocConfig or DatabaseAdHocConfig")]
        public static StorageMode ReportStorageMode
        {
            // This is an unboxing cast to the enum; the stored value must be a StorageMode.
            get { return (StorageMode)Settings.GetValue("ReportStorageMode"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportStorageMode",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                // The stored mode is read before writing so that setting the same value again
                // leaves the current AdHocConfig untouched; only a real change can replace it.
                var reportStorageMode = (StorageMode)(Settings.GetValue("ReportStorageMode"));
                if (reportStorageMode != value)
                {
                    // The new mode is stored before the config is rebuilt, so the mode is recorded
                    // even when the config is left as it is.
                    Settings.SetValue("ReportStorageMode", value);
#pragma warning disable 612
                    // The config is swapped only when it is exactly one of the two built-in types.
                    // A custom subclass fails this exact type test, so a custom config is never
                    // replaced by a mode change.
                    if (AdHocConfig.GetType() == typeof(FileSystemAdHocConfig) || AdHocConfig.GetType() == typeof(DatabaseAdHocConfig))
#pragma warning restore 612
                    {
#pragma warning disable 612
                        // Database selects the database-backed config; every other mode,
                        // including Filesystem, falls back to the file-system config.
                        if (value == StorageMode.Database)
                        {
                            AdHocConfig = new DatabaseAdHocConfig();
                        }
                        else
                        {
                            AdHocConfig = new FileSystemAdHocConfig();
                        }
#pragma warning restore 612
                    }
                }
            }
        }

        /// <summary>
        /// This setting is no longer used.  Instead, you should specify the dashboard as an individual web control.
        /// </summary>
        [SettingsFormat("Dashboard")]
        [SettingDefaultValue(false)]
        [Obsolete("Use Teltera.Web.UI.DashboardDesigner instead.")]
        public static bool DashboardMode
        {
            get { return (bool)Settings.GetValue("DashboardMode"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardMode",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("DashboardMode", value);
            }
        }

        /// <summary>
        /// Set whether or not the checkbox for inverted rows and columns should show.  (For grids)
        /// </summary>
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        [Obsolete("Use AllowInvertedGrid instead.")]
        public static bool ShowInvertSummaryCheckbox
        {
            get { return (bool)Settings.GetValue("ShowInvertSummaryCheckbox"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowInvertSummaryCheckbox",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowInvertSummaryCheckbox", value);
            }
        }

        /// <summary>
        /// Indicates whether to display the export to Open Office button.
        /// </summary>
        [SettingsFormat("Toolbar", SettingFormatParametr.Invisible)] 
        [SettingDefaultValue(false)]
        [Obsolete("Use ShowOpenOfficeButton instead.")]
        public static bool ShowODTButton
        {
            // The button counts as shown exactly when an "odt" entry exists in OutputTypes; no
            // separate flag is stored, so the getter always reflects the current collection.
            get { return AdHocSettings.OutputTypes["odt"] != null; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowODTButton",
                    LogCommand.AddVariableBaseDesc, "value", value, true);

                // The current state is read from OutputTypes, so setting true when "odt" is
                // already present, or false when it is absent, changes nothing.
                var oldODT = ShowODTButton;
                
                if (value != oldODT)
                {
                    if (value)
                    {
                        // This repeats the presence check so an "odt" generator already in
                        // OutputTypes is never overwritten, leaving any settings it carries
                        // intact.
                        if (AdHocSettings.OutputTypes["odt"] == null)
                        {
#pragma warning disable CS0612 // Type or member is obsolete
                            // The generator is registered under the key "odt" but built with
                            // "sxw"; the key, not the constructor argument, is what the getter and
                            // the removal test look up.
                            AdHocSettings.OutputTypes["odt"] = new HtmlOutputGenerator("sxw");
#pragma warning restore CS0612 // Type or member is obsolete
                            // The image, tooltip and text are set after the entry is added, so
                            // each line reads the generator back from the collection by its key.
                            AdHocSettings.OutputTypes["odt"].ImageName = "oo.gif";
                            // Tooltip and caption come from ManagedResources at the moment the
                            // entry is added, so they follow the resources in effect when the
                            // setter runs, not when the page renders.
                            AdHocSettings.OutputTypes["odt"].ToolTip = ManagedResources.Instance["OpenOfficeExportReportAsAOpenOfficeDocument"];
                            AdHocSettings.OutputTypes["odt"].Text = ManagedResources.Instance["OpenOffice"];
                        }
                    }
                    else
                    {
                        if (AdHocSettings.OutputTypes["odt"] != null)
                        {
                            // Removing the entry is what turns the button off; after this the
                            // getter reports false.
                            AdHocSettings.OutputTypes.Remove("odt");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Indicates whether bulk export to CSV is used or whether it warns the user before downloading a large CSV.
        /// </summary>
        [SettingsFormat("Toolbar", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        [Obsolete("Use AdHocSettings.UseBulkCSV instead")]
        public static bool ShowBulkCSVButton
        {
            // This is fixed at false; assigned values are logged only and never stored.
            get { return false; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowBulkCSVButton",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
            }
        }

        /// <summary>
        /// The Url of the report header image
        /// </summary>
        [Obsolete("Use AdHocSettings.ReportHeaderImageUrl instead")]
        public static Image ReportHeaderImage
        {
            // The "as" cast returns null both when nothing is stored and when the stored value is
            // not an Image.
            get { return GetValue("ReportHeaderImage") as Image; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportHeaderImage",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ReportHeaderImage", value);
            }
        }

        #region Obsolete Items

        /// <summary>
        /// Indicates whether the summary line is shown.
        /// </summary>
        [Obsolete]
        [DriverDefaultValue(typeof(MySqlDriver), "5.0", false)]
        [SettingsFormat("Features")]
        [SettingDefaultValue(true)]
        public static bool ShowSummaryLine
        {
            // DriverDefaultValue gives a default of false when the driver is MySqlDriver version
            // 5.0, in place of the general default of true.
            get { return (bool)Settings.GetValue("ShowSummaryLine"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSummaryLine",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowSummaryLine", value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if reports should auto-join based on where the rendered rows are located rather than the report structure.
        /// </summary>
        /// <value><c>true</c> if the report should auto-join based on where the rendered rows are located; <c>false</c> if the rows will render at the level of the first selected field in the report.</value>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        [Obsolete("As of Teltera 6, this setting is no longer supported")]
        public static bool AutoJoinOnRenderedRows
        {
            get { return (bool)Settings.GetValue("AutoJoinOnRenderedRows"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AutoJoinOnRenderedRows",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("AutoJoinOnRenderedRows", value);
            }
        }

        /// <summary>
        /// Show the detail format extra panel in the AdHoc designer.
        /// </summary>
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        [Obsolete("The Detail Link format has been moved to the drilldown style menu.")]
        public static bool ShowDetailFormat
        {
            get { return (bool)Settings.GetValue("ShowDetailFormat"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDetailFormat",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowDetailFormat", value);
            }
        }

        /// <summary>
        /// Used to define additional formatting for detail links in collection column descriptors
        /// </summary>
        /// <example>
        /// <code>
        /// AdHocSettings.DetailReportFormatString.Add("100", "{0}=BGRColor(#FFCCCC)");
        /// </code>
        /// Assuming a 'ProductName' column is selected, the inserted text will apply the color #FFCCCC
        /// as a font.color detail parameter for a link using the CollectionColumnDescriptor type to the 
        /// product name column.
        /// </example>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [Obsolete("The detail link formatter no longer supports extended link formats.")]
        public static NameValueCollection DetailReportFormatString
        {
            // When no collection is stored, an empty one is stored and returned, so the getter
            // never returns null, and entries added to the returned collection are the ones kept
            // in the setting.
            get { return GetValue("DetailReportFormatString") as NameValueCollection ?? SetValueInternal("DetailReportFormatString", new NameValueCollection()); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DetailReportFormatString",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DetailReportFormatString", value);
            }
        }

        /// <summary>
        /// The number of seconds the application waits before timing out when the designer queries the equals dropdowns.
        /// </summary>
        [Obsolete("Use EqualsSelectTimeout insted")]
        [SettingsFormat("Performance")]
        [SettingDefaultValue(10)]
        public static int EqualsDropDownTimeout
        {
            // There is no separate storage; the value is shared with EqualsSelectTimeout.
            get { return EqualsSelectTimeout; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EqualsDropDownTimeout",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                EqualsSelectTimeout = value;
            }
        }

        /// <summary>
        /// Denotes the option that controls how often the ReportList is refreshed.
        /// </summary>
        [Obsolete("As of AdHoc 6.7 this setting is no longer available")]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(ReportListSettings.HideAll)]
        public static ReportListSettings ReportListSettings
        {
            get { return (ReportListSettings)Settings.GetValue("ReportListSettings"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportListSettings",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ReportListSettings", value);
            }
        }

        /// <summary>
        /// Sets the default number of seconds to wait on a client between refreshes of the report in the Report Viewer.
        /// </summary>
        [Obsolete("Override GetAutoRefreshIntervals in your CustomAdHocConfig instead.")]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(0)]
        public static int ReportViewerRefreshInterval
        {
            get { return (int)Settings.GetValue("ReportViewerRefreshInterval"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportViewerRefreshInterval",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ReportViewerRefreshInterval", value);
            }
        }

        /// <summary>
        /// The aliases of the data sources.
        /// </summary>
        [Obsolete("Use DataSourceAliases instead.")]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static AliasesCollection TableAliases
        {
            get
            {
                // There is no separate storage; the value is shared with DataSourceAliases.
                return DataSourceAliases;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TableAliases",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                DataSourceAliases = value;
            }
        }

        /// <summary>
        /// If True, when reports are run from the designer, if there are
        /// parameters that are not populated, the query will display a warning
        /// and will not display any data.  If False, the query will still display and
        /// not apply the parameter.
        /// </summary>
        [SettingsFormat("Features")]
        [SettingDefaultValue(true)]
        [Obsolete("Use the \"Require Parameters in Viewer\" feature on the style tab instead.")]
        public static bool ShowDataWhenParametersBlank
        {
            get { return (bool)Settings.GetValue("ShowDataWhenParametersBlank"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDataWhenParametersBlank",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowDataWhenParametersBlank", value);
            }
        }

        /// <summary>
        /// Setting which controls whether a loading message shows in the designer upon initial load and
        /// thereafter every time it's hidden and reshown.
        /// </summary>
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        [Obsolete("As of AdHoc 6 this setting is no longer supported.")]
        public static bool ShowLoadingOnDesignerLoad
        {
            get
            {
                // A null stored value reads as false instead of throwing on the unboxing cast.
                object nullableReportListSettings = Settings.GetValue("ShowLoadingOnDesignerLoad");
                return nullableReportListSettings != null && (bool)nullableReportListSettings;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowLoadingOnDesignerLoad",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowLoadingOnDesignerLoad", value);
            }
        }

        /// <summary>
        /// Determines whether or not the Loading screen is shown when the Adhoc Designer page showing the report is rendered.
        /// You can normally expect to always see the Loading screen except for when navigating back from the Reporting Viewer.
        /// </summary>
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        [Obsolete("As of AdHoc 6 this setting is no longer supported.")]
        public static bool ShowLoadingForDesigner
        {
            get
            {
                // A null stored value reads as false instead of throwing on the unboxing cast.
                object nullableBool = Settings.GetValue("ShowLoadingForDesigner");
                return nullableBool != null && (bool)nullableBool;

            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowLoadingForDesigner",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowLoadingForDesigner", value);
            }
        }

        /// <summary>
        /// Render/Hide the toolbar as a single line in the report viewer.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        [Obsolete("The Report Viewer toolbar can be defined by editing its HTML resource.")]
        public static bool SingleLineViewerToolbar
        {
            get { return (bool)Settings.GetValue("SingleLineViewerToolbar"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SingleLineViewerToolbar",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("SingleLineViewerToolbar", value);
            }
        }

        /// <summary>
        /// Manage the visibility of the Menu in the Report Viewer (new, edit, delete, etc.)
        /// </summary>
        /// <value><c>true</c> if [show menu in report viewer]; otherwise, <c>false</c>.</value>
        [SettingsFormat("Viewer")]
        [SettingDefaultValue(false)]
        [Obsolete("As of AdHoc 6.7 the menu is enabled across all reporting pages by default.")]
        public static bool ShowMenuInReportViewer
        {
            get
            {
                return (bool)Settings.GetValue("ShowMenuInReportViewer");
            }

            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowMenuInReportViewer",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowMenuInReportViewer", value);
            }
        }

        /// <summary>
        /// Determines whether visual groups in the report viewer can be expanded completely (including past the 
        /// first nested level) or only to the first level.
        /// </summary>
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        [Obsolete("Visual Groups are always expandable to their deepest level by default.")]
        public static bool MultiLevelVisualGrouping
        {
            get { return (bool)Settings.GetValue("MultiLevelVisualGrouping"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "MultiLevelVisualGrouping",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("MultiLevelVisualGrouping", value);
            }
        }

        /// <summary>
        /// Determines whether visual groups in the report viewer render comma-delimited text or links.
        /// </summary>
        [Obsolete]
        [SettingDefaultValue(VisualGroupStyle.CommaDelimited)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static VisualGroupStyle VisualGroupStyle
        {
            get { return (VisualGroupStyle)Settings.GetValue("VisualGroupStyle"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "VisualGroupStyle",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("VisualGroupStyle", value);
            }
        }

        /// <summary>
        /// Show the 'Month (Date)' function in the report designer for the group criteria and column criteria.
        /// </summary>
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        [Obsolete("Use the AggregateFunctions collection to add or remove aggregate functions.")]
        public static bool ShowGroupMonth
        {
            get { return (bool)Settings.GetValue("ShowGroupMonth"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowGroupMonth",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ShowGroupMonth", value);
            }
        }

        /// <summary>
        /// If the dashboard width is less than the value set with this option, the report names, descriptions,
        /// etc. will not be visible, although their title attributes will be shown to reveal the hidden information. 
        /// </summary>
        [Obsolete("The minimum width for the dashboards page can be set via styling.")]
        [SettingsFormat("Tabs", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(1000)]
        public static int DashboardMinimumWidth
        {
            get { return (int)Settings.GetValue("DashboardMinimumWidth"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardMinimumWidth",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("DashboardMinimumWidth", value);
            }
        }

        /// <summary>
        /// Show the HtmlOutput checkboxes in the email dialog while scheduling reports.
        /// </summary>
        [SettingsFormat("Features")]
        [SettingDefaultValue(true)]
        [Obsolete("Use SchedulerOutputTypes instead.")]
        public static bool AllowHtmlOutputsInScheduledReports
        {
            // This is fixed at true, and the setter discards values without logging them.
            get { return true; }
            set { }
        }

        /// <summary>
        /// Returns true if the user is a global administrator (determined by whether
        /// the name of the role is the same as the value of Teltera.AdHoc.AdHocSettings.GlobalOrgName).
        /// This value will be determined when a user logs in.
        /// </summary>
        [Obsolete("Use CurrentUserIsAdmin instead.")]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool CurrentUserIsGlobalAdministrator
        {
            // This is only what was stored; the getter performs no role check of its own.
            get { return (bool)Settings.GetValue("CurrentUserIsGlobalAdministrator"); }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CurrentUserIsGlobalAdministrator",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("CurrentUserIsGlobalAdministrator", value);
            }
        }

        /// <summary>
        /// Setting which, when set to true, indicates whether the service is running in order to allow the scheduler to run without a user being signed in.
        /// </summary>
        [Obsolete("Use AdHocContext.SchedulerExecuting instead")]
        [SettingDefaultValue(false)]
        public static bool ServiceMode
        {
            get
            {
                return (bool)Settings.GetValue("ServiceMode");
            }

            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ServiceMode",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("ServiceMode", value);
            }
        }

        /// <summary>
        /// Setting which, when set, replaces the "Uncategorized Reports" category the ReportList control shows when
        /// viewing a category of reports which haven't had a category assigned (actual reports) (ReportList.ascx).
        /// </summary>
        [Obsolete("As of AdHoc 6.7 this must be set manually in the ReportList javascript file.")]
        public static string UnCategorizedReportsMenuItemTitle
        {
            // This returns null when nothing is stored, since no default is declared.
            get { return GetValue("UnCategorizedReportsMenuItemTitle") as string; }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UnCategorizedReportsMenuItemTitle",
                    LogCommand.AddStringValue, "value", value);
                Settings.SetValue("UnCategorizedReportsMenuItemTitle", value);
            }
        }

        /// <summary>
        /// Setting which, when true, indicates whether to show a "Shared" checkbox
        /// (FilteredEditor.ascx, SaveReportAdvanced.ascx).
        /// </summary>
        /// <remarks>
        /// If the current user is an administrator, the "Shared" checkbox will
        /// always be shown.  If the current user is not an administrator, and this
        /// setting is false, their reports will always be marked as unshared.
        /// </remarks>
        [Obsolete("Setting no longer available.  Use ShowSharingControl instead.")]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool ShowSharedCheckbox
        {
            get
            {
                // There is no separate storage; the value is shared with ShowSharingControl.
                return ShowSharingControl;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSharedCheckbox",
                    LogCommand.AddVariableBaseDesc, "value", value, true);
                ShowSharingControl = value;
            }
        }

        #endregion
    }
}
