namespace Teltera.AdHoc
{
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web.UI.WebControls;
using Collections;
using Toolkits;

public partial class AdHocSettings : Settings
{
    /// <summary>
    /// SettingsFormat attribute indicates that settings must be rendered as settings on the web admin panel
    /// </summary>
    [SettingsFormat("Features")]
    [SettingDefaultValue(false)]
    public static bool ShowSideHelp
    {
        get { return (bool)GetValue("ShowSideHelp"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSideHelp",
                           LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowSideHelp", value);
        }
    }

    /// <summary>
    /// The number of Checkboxes on the menu
    /// </summary>
    [SettingsFormat("Features")]
    [SettingDefaultValue(2)]
    public static int CheckBoxListColumns
    {
        get { return (int)GetValue("CheckBoxListColumns"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CheckBoxListColumns", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("CheckBoxListColumns", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(false)]
    public static bool ShowSettingsButtonForNonAdmins
    {
        get { return (bool)GetValue("ShowSettingsButtonForNonAdmins"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSettingsButtonForNonAdmins", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowSettingsButtonForNonAdmins", value);
        }
    }

    /// <summary>
    /// This specifies the number of chart tabs to display (1-6)
    /// </summary>
    [SettingsFormat("Tabs", @"From 1 to 6")]
    [SettingDefaultValue(1)]
    [SettingDefaultValue(LicenseParameters.Dash, 2)]
    public static int NumChartTabs
    {
        get { return (int)GetValue("NumChartTabs"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "NumChartTabs", LogCommand.AddVariableBaseDesc, "value", value, true);

            int realValue = value;
            if (realValue < 1) realValue = 1;
            else if (realValue > 6) realValue = 6;
            SetValue("NumChartTabs", realValue);
        }
    }

    /// <summary>
    /// The number of charts per row
    /// </summary>
    [SettingsFormat("Tabs", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(2)]
    public static int NumChartPerRow
    {
        get { return (int)GetValue("NumChartPerRow"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "NumChartPerRow", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("NumChartPerRow", value);
        }
    }

    /// <summary>
    /// Pass phrase preventing unauthirized access to Teltera settings 
    /// </summary>
    [SettingsFormat("Security", SettingFormatParametr.Password)]
    [SettingDefaultValue("")]
    public static string SettingsKey
    {
        get { return (string)GetValue("SettingsKey"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SettingsKey", LogCommand.AddStringValue, "value", String.IsNullOrEmpty(value) ? value : "******");

            SetValue("SettingsKey", value);
        }
    }

    /// <summary>
    /// Scheduler output types driving the output options in the Scheduler UI.
    /// </summary>
    [SettingsFormat("Features")]
    public static SchedulerOutputCollection SchedulerOutputTypes
    {
        get { return (SchedulerOutputCollection) GetValue("SchedulerOutputTypes"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SchedulerOutputTypes", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("SchedulerOutputTypes", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static char CategoryCharacter
    {
        get { return categoryCharacter; }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CategoryCharacter", LogCommand.AddVariableBaseDesc, "value", value, true);

            switch (value)
            {
                case '#':
                case '?':
                case '&':
                case '%':
                    throw new Exception("Unsupported category separator '" + value + "'");
            }

            categoryCharacter = value;
        }
    }

    /// <summary>
    /// Minimum font size for PDF exported reports.
    /// </summary>
    public static Unit MinPdfFontSize
    {
        get
        {
            object minPdfFontSize = GetValue("MinPdfFontSize");
            if (minPdfFontSize == null)
            {
                minPdfFontSize = SetValueInternal("MinPdfFontSize", Unit.Point(10));
            }
            return (Unit)minPdfFontSize;
        }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "MinPdfFontSize", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("MinPdfFontSize", value);
        }
    }

    /// <summary>
    /// Data Source Categories
    /// Key/Value pair collection of category description/Comma separated list of Data Source names
    /// </summary>
    public static NameStringsCollection DataSourceCategories
    {
        get
        {
            var categories = GetValue("DataSourceCategories") as NameStringsCollection ??
                (NameStringsCollection) SetValueInternal("DataSourceCategories", new NameStringsCollection());

            if (categories != null)
            {
                var seenDatasources = new Dictionary<string, int>();

                foreach (string[] datasourcesInCategory in categories.Values)
                {
                    foreach (var datasourceInCategory in datasourcesInCategory)
                    {
                        if (!seenDatasources.ContainsKey(datasourceInCategory))
                        {
                            seenDatasources.Add(datasourceInCategory, 0);
                        }
                        else
                        {
                            throw new Exception("Datasource '" + datasourceInCategory + "' " + "is added to datasources categories two or more times, which is not supported.");
                        }
                    }
                }
            }

            return categories;
        }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DataSourceCategories", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("DataSourceCategories", value);
        }
    }

    /// <summary>
    /// Tenant Field
    /// </summary>
    public static string TenantField
    {
        get { return (string)GetValue("TenantField"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TenantField", LogCommand.AddStringValue, "value", value);

            SetValue("TenantField", value);
        }
    }

    /// <summary>
    /// When this setting is set to true, 
    /// then the tenant field filter will return all records that match the tenant OR with where the Tenant field is null.
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(false)]
    public static bool TenantFilterOrIsBlank
    {
        get { return (bool)GetValue("TenantFilterOrIsBlank"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TenantFilterOrIsBlank", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("TenantFilterOrIsBlank", value);
        }
    }
    internal static string LatestUserTenantIdUnsafe
    {
        get
        {
            string latestTenantId = CurrentUserTenantId;
            if (latestTenantId == null && !AdHocContext.Storage.ProviderAvailable)
            {
                var cookieValue = RequestToolkit.GetCookie("izscCurrentUserTenantId");
                if (!String.IsNullOrEmpty(cookieValue))
                    latestTenantId = cookieValue;
            }
            return latestTenantId;
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static string CurrentUserTenantId
    {
        get
        {
            // static shared storage must override other storages - as it may be specified on app_start
            string result = StaticSharedStorage.UserTenantId;
            if (result == null && AdHocContext.Storage.ProviderAvailable)
            {
                result = (string)GetValue(currentUserTenantIdSName);
            }

            // ensure very latest user tenant is replicated to cookie, if its security scope is user, as test may switch thread to cookie storage temporarily,
            // or it might be the case when cookies are disabled, and cookie storage is used, but value should be delayed until the request end. 
            // - in this case we may trigger the cookie initialization here.
            if (result != null)
                RequestToolkit.SetCookie("izscCurrentUserTenantId", result, DateTime.Now.AddHours(12309));

            return result;
        }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, currentUserTenantIdSName, LogCommand.AddStringValue, "value", value);

            //there is no way to store TenantId in a database we use cookies instead
            // try update shared storage for entire domain
            if (StaticSharedStorage.TrySetUserTenantId(value))
            {
                // because user storage is yet not initialized write it to cookie storage
                RequestToolkit.SetCookie("izscCurrentUserTenantId", value, DateTime.Now.AddHours(12309));
                return;
            }
            // shared storage is disabled -> write to cookie storage
            SetValueWithCookie(currentUserTenantIdSName, value);
        }
    }

    /// <summary>
    /// Include Tenant fields in reports
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(true)]
    public static bool ShowTenantField
    {
        get { return (bool)GetValue("ShowTenantField"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowTenantField", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowTenantField", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(true)]
    public static bool CheckUserPermission
    {
        get { return (bool)GetValue("CheckUserPermission"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CheckUserPermission", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("CheckUserPermission", value);
        }

    }

    /// <summary>
    /// Indicates if Response.Server info is shown on the error page
    /// </summary>
    [SettingsFormat("Features")]
    [SettingDefaultValue(true)]
    public static bool ShowResponseServerDetails
    {
        get { return (bool)GetValue("ShowResponseServerDetails"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowResponseServerDetails", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowResponseServerDetails", value);
        }
    }

    [SettingDefaultValue(20)]
    public static int QuickAddMinElementsInColumn
    {
        get { return (int)GetValue("QuickAddMinElementsInColumn"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "QuickAddMinElementsInColumn", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("QuickAddMinElementsInColumn", value);
        }
    }

    [SettingDefaultValue(20)]
    public static int QuickAddFieldWidth
    {
        get { return (int)GetValue("QuickAddFieldWidth"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "QuickAddFieldWidth", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("QuickAddFieldWidth", value);
        }
    }

    /// <summary>
    /// Size limit for CSV, TEXT, XLS exports
    /// </summary>
    [SettingsFormat("Performance")]
    [SettingDefaultValue(100000)]
    public static int ExportLimit
    {
        get { return (int)GetValue("ExportLimit"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ExportLimit", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ExportLimit", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static Encoding ExportEncoding
    {
        get
        {
            var result = Encoding.UTF8;
            if (GetValue("ExportEncoding") is Encoding)
                result = (Encoding)GetValue("ExportEncoding");
            return result;
        }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ExportEncoding", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ExportEncoding", value);
        }
    }

    /// <summary>
    /// Limit in the number of fields in a report
    /// </summary>
    [SettingsFormat("Performance")]
    [SettingDefaultValue(100)]
    public static int PreviewColumnLimit
    {
        get { return (int)GetValue("PreviewColumnLimit"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PreviewColumnLimit", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("PreviewColumnLimit", value);
        }
    }

    /// <summary>
    /// Message to be displayed when the report field limit is exceeded
    /// </summary>
    public static String PreviewColumnLimitMessage
    {
        get
        {
            string msg = GetValue("PreviewColumnLimitMessage") == null ? "" : GetValue("PreviewColumnLimitMessage").ToString();
            if (msg.Length == 0)
            {
                return string.Format("Reports with more than {0} fields must be exported to CSV.  Please check CSV Export to view data.", PreviewColumnLimit);
            }

            return msg;
        }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PreviewColumnLimitMessage", LogCommand.AddStringValue, "value", value);

            SetValue("PreviewColumnLimitMessage", value);
        }
    } 

    /// <summary>
    /// Determines if the chart legend is shown on the report preview page
    /// </summary>
    [SettingDefaultValue(false)]
    [SettingDefaultValue(6.4f, true)]
    public static bool ShowChartLegend
    {
        get { return (bool)GetValue("ShowChartLegend"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowChartLegend", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowChartLegend", value);
        }
    }

    [SettingDefaultValue(true)]
    public static bool ShowAdvancedChartingButton
    {
        get { return (bool)GetValue("ShowAdvancedChartingButton"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowAdvancedChartingButton", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowAdvancedChartingButton", value);
        }
    }

    [SettingDefaultValue(true)]
    public static bool ShowContinueLinks
    {
        get { return (bool)GetValue("ShowContinueLinks"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowContinueLinks", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowContinueLinks", value);
        }
    }

    
    [SettingDefaultValue(false)]
    [SettingDefaultValue(6.5f, true)]
    [SettingsFormat("Performance")]
    public static bool UseBulkCSV
    {
        get { return (bool)GetValue("UseBulkCSV"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseBulkCSV", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("UseBulkCSV", value);

            OutputTypes["csv"].Hidden = value;
            OutputTypes["bulkcsv"].Hidden = !value;

            if (SchedulerOutputTypes["CSV"] != null)
                SchedulerOutputTypes["CSV"] = new SchedulerOutput(SchedulerOutput.SchedulerOutputFormat.CSV, SchedulerOutput.SchedulerOutputType.Attachment, false);
        }
    }

    [SettingDefaultValue(true)]
    public static bool ShowSharingControl
    {
        get { return (bool)GetValue("ShowSharingControl"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSharingControl", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowSharingControl", value);
        }

    }

    [SettingDefaultValue(false)]
    [SettingDefaultValue(7f, true)]
    [SettingsUnchanged(VersionPeriod.less, 7f)]
    public static bool AllowDomainJoin
    {
        get { return (bool)GetValue("AllowDomainJoin"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowDomainJoin", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("AllowDomainJoin", value);
        }
    }

    /// <summary>
    /// Stores the Temp File path when using a Share Drive
    /// </summary>
    [SettingDefaultValue("TempFiles")]
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static string TempFiles
    {
        get
        {
            var dir = GetValue("TempFiles") as string;
            if (!String.IsNullOrEmpty(dir))
            {

                dir = Path.GetFullPath(dir);
            }

            return dir;
        }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TempFiles", LogCommand.AddStringValue, "value", value);

            SetValue("TempFiles", value);
        }
    }

    [SettingsFormat("Performance")]
    [SettingDefaultValue(true)]
    public static bool AutoPostBackOnFilterChange
    {
        get { return (bool)GetValue("AutoPostBackOnFilterChange"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AutoPostBackOnFilterChange", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("AutoPostBackOnFilterChange", value);
        }
    }

    /// <summary>
    /// Set AllowLineOnBar to true to allow for the user to display a line across bar charts, which is helpful to see trends
    /// </summary> 
    [SettingsFormat("Other")]
    [SettingDefaultValue(false)]
    [SettingDefaultValue(6.4f, true)]
    public static bool AllowLineOnBar
    {
        get { return (bool)GetValue("AllowLineOnBar"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowLineOnBar", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("AllowLineOnBar", value);
        }
    }

    /// <summary>
    /// Allows chart sorting on summary fields
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static string[] ChartSortFields
    {
        get { return (string[])GetValue("ChartSortFields "); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ChartSortFields", LogCommand.AddStringArrayBaseDesc, "value", value, true, true);

            SetValue("ChartSortFields ", value);
        }
    }

    /// <summary>
    /// GeoData table used for longitude and latitude values for columns with SemanticOverride set to COUNTRYCODE
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static string GeoDataTable
    {
        get { return (string)GetValue("GeoDataTable"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "GeoDataTable", LogCommand.AddStringValue, "value", value);

            SetValue("GeoDataTable", value);
        }
    }

    /// <summary>
    /// DataCacheExpiration
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static DateTime DataCacheExpiration
    {
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DataCacheExpiration", LogCommand.AddVariableBaseDesc, "value", value, true);

            if (License.Current.FusionAllowed == false && License.Current.IsTrial == false)
            {
                throw new Exception("Fusion Extension Required.");
            }
            var minutes = (int)Math.Round(value.Subtract(DateTime.Now).TotalMinutes);
            if (minutes <= 0)
                return;
            DataCacheInterval = minutes;
        }
    }

    /// <summary>
    /// Indicates if source images should be stored to cache and read back
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(true)]
    public static bool StoreImagesToCache
    {
        get { return (bool)GetValue("StoreImagesToCache"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "StoreImagesToCache", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("StoreImagesToCache", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(0d)]
    public static double TimeZoneOffset
    {
        get { return (double)GetValue("TimeZoneOffset"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "TimeZoneOffset", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("TimeZoneOffset", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(0d)]
    public static double ReportTimeStampTimeZoneOffset
    {
        get { return (double)GetValue("ReportTimeStampTimeZoneOffset"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportTimeStampTimeZoneOffset", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ReportTimeStampTimeZoneOffset", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(false)]
    public static bool AllowEqualsSelectForStoredProcedures
    {
        get { return (bool)GetValue("AllowEqualsSelectForStoredProcedures"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowEqualsSelectForStoredProcedures", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("AllowEqualsSelectForStoredProcedures", value);
        }
    }

    [SettingDefaultValue(PdfMode.EOPDF)]
    public static PdfMode PdfPrintMode
    {
        get { return (PdfMode)GetValue("PdfPrintMode"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PdfPrintMode", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("PdfPrintMode", value);
            
            // just ensure PDF generator available for the new mode...
            ReloadPdfGenerator();
            ReloadPdfSchedulerOutput();
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static PdfPageSize PdfPageSize
    {
        get { return GetValue("PdfPageSize") as PdfPageSize ?? (PdfPageSize)SetValueInternal("PdfPageSize", PdfPageSize.A4); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PdfPageSize", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("PdfPageSize", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static PdfPageMargin PdfPageMargin
    {
        get { return GetValue("PdfPageMargin") as PdfPageMargin ?? (PdfPageMargin)SetValueInternal("PdfPageMargin", new PdfPageMargin(30, 30, 30, 30)); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PdfPageMargin", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("PdfPageMargin", value);
        }
    }

    public static string CustomEoPdfLicenseKey
    {
        internal get { return customEoPdfLicenseKey; }
        set
        {
            customEoPdfLicenseKey = value;
        }
    }

    /// <summary>
    /// The number of decimal points in the results from Date Arithmetic
    /// </summary>
    [SettingsFormat("Other")]
    [SettingDefaultValue(0)]
    public static int DateArithmeticDecimalPlaces
    {
        get { return (int)GetValue("DateArithmeticDecimalPlaces"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DateArithmeticDecimalPlaces", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("DateArithmeticDecimalPlaces", value < 0 ? 0 : value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(false)]
    [SettingDefaultValue(6.4f, false)]
    [SettingsUnchanged(VersionPeriod.less, 6.4f)]
    public static bool LockViewer
    {
        get { return (bool)GetValue("LockViewer"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "LockViewer", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("LockViewer", value);
        }
    }


    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(true)]
    public static bool ShowDashboardPartViewerLinks
    {
        get { return (bool)GetValue("ShowDashboardPartViewerLinks"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDashboardPartViewerLinks", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowDashboardPartViewerLinks", value);
        }

    }



    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static NameValueCollection LabelAliases
    {
        get
        {
            return GetValue("LabelAliases") as NameValueCollection ?? (NameValueCollection)SetValueInternal("LabelAliases", new NameValueCollection());
        }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "LabelAliases", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("LabelAliases", value);
        }
    }

    /// <summary>
    /// Report filters/sorts/order by automatically propogate to its subreports when rendering
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(false)]
    [SettingDefaultValue(6.6f, true)]
    public static bool InheritFiltersInSubreports
    {
        get { return (bool)GetValue("InheritFiltersInSubreports"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "InheritFiltersInSubreports", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("InheritFiltersInSubreports", value);
        }
    }

    /// <summary>
    /// Does the report show the time zone (user) or server time zone
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(false)]
    [SettingDefaultValue(6.4f, true)]
    public static bool ShowTimeZoneDropdown
    {
        get { return (bool)GetValue("ShowTimeZoneDropdown"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowTimeZoneDropdown", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowTimeZoneDropdown", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(false)]
    public static bool UseReportID
    {
        get { return (bool)GetValue("UseReportID"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseReportID", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("UseReportID", value);
        }
    }

    private static float AssemblyVersion
    {
        get
        {
            if (_assemblyVersion == -1)
            {
                Version assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                _assemblyVersion = (float)assemblyVersion.Major + (float)assemblyVersion.Minor / 10.0f;
            }

            return _assemblyVersion;
        }
    }

    [ScopeAttribute(Scope.Session)]
    public static float MaxVersion
    {
        get
        {
            float licensed = LicenseManager.Current.License.LicenseKeyVersion;
            float result = Math.Max(AssemblyVersion, licensed);
            return result;
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(true)]
    public static bool ShowRecentDatasources
    {
        get { return (bool)GetValue("ShowRecentDatasources"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowRecentDatasources", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ShowRecentDatasources", value);
        }
    }

    /// <summary>
    /// Date Slider Dropdown for Viewing Dashboard
    /// </summary>
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(DashboardDateSliderMode.None)]
    [SettingDefaultValue(6.6f, DashboardDateSliderMode.Auto)]
    public static DashboardDateSliderMode DashboardDateSliderMode
    {
        get { return (DashboardDateSliderMode)GetValue("DashboardDateSliderMode"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardDateSliderMode", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("DashboardDateSliderMode", value);
        }
    }
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    public static Dictionary<string, string[]> EqualsPopupDestinations {
        get {
            return GetValue("EqualsPopupDestinations") as Dictionary<string, string[]> ?? (Dictionary<string, string[]>)SetValueInternal("EqualsPopupDestinations", new Dictionary<string, string[]>());
        }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EqualsPopupDestinations", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("EqualsPopupDestinations", value);
        }
    }

    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue(false)]
    public static bool ChangParentUrlWhenRedirect
    {
        get { return (bool)GetValue("ChangParentUrlWhenRedirect"); }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ChangParentUrlWhenRedirect", LogCommand.AddVariableBaseDesc, "value", value, true);

            SetValue("ChangParentUrlWhenRedirect", value);
        }
    }
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue("")]
    public static string ParentReportListUrl
    {
        get { return GetValue("ParentReportListUrl") as string; }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ParentReportListUrl", LogCommand.AddStringValue, "value", value);

            SetValue("ParentReportListUrl", value);
        }
    }
    [SettingsFormat("Other", SettingFormatParametr.Invisible)]
    [SettingDefaultValue("")]
    public static string ParentSettingsUrl
    {
        get { return GetValue("ParentSettingsUrl") as string; }
        set
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ParentSettingsUrl", LogCommand.AddStringValue, "value", value);

            SetValue("ParentSettingsUrl", value);
        }
    }
}
}
