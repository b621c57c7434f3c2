/*
 * Exposes a group of application settings (sharing, caching, culture, report colors, charting,
 * SMTP email and toolbar flags) as static properties on the partial AdHocSettings class, mostly
 * stored through the inherited GetValue and SetValue under a key equal to the property name.
 * Nearly every setter logs first and then validates, stores or cascades. Some setters reach beyond
 * their own key: the Default*Color string setters also set a matching Color property, the
 * ChartingEngine setter rebuilds Charts, the Language setter goes through Culture and
 * DatePickerLanguage, and turning CacheSchema off invalidates the driver's schema cache. Culture
 * is built from CurrentCultureCode and optionally adjusted by the ad hoc config, and Language is
 * derived from Culture. A few cache settings are gated on the current license, and the native
 * Oracle client flag lives in a static field that LockOracleClient can freeze.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Web.UI;
using System.Web;
using System.IO;
using System.Xml.Serialization;
using System.Web.UI.HtmlControls;
using HtmlAgilityPack;
using System.Globalization;
using System.Net.Mail;
using System.Data.Common;
using System.Data.Odbc;
using Teltera.AdHoc.Geodata;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    using Teltera.AdHoc;

    public partial class AdHocSettings : Settings
    {

        /// <summary>
        /// Stored as a string array; the getter casts the stored object to string[], so any other
        /// type stored under this key throws InvalidCastException on read.
        /// </summary>
        [SettingsFormat("Security", SettingFormatParametr.Invisible)]
        public static string[] SharedWithValues
        {
            get
            {
                return (string[])GetValue("SharedWithValues");
            }
            set
            {
                // The setters in this file write their log entry before doing anything else. A
                // value that a later check rejects with an exception, or that a setter ignores,
                // still appears in the log.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SharedWithValues", LogCommand.AddStringArrayBaseDesc, "value", value, true, true);
                SetValue("SharedWithValues", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Security", SettingFormatParametr.Invisible)]
        public static bool ShowSqlEditor
        {
            get
            {
                // This is an unboxing cast. A null from GetValue throws here, so the bool and int
                // getters need the store to hold a value for their key.
                return (bool)GetValue("ShowSqlEditor");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSqlEditor", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowSqlEditor", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool AllowVirtualDataSources
        {
            get
            {
                return (bool)GetValue("AllowVirtualDataSources");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowVirtualDataSources", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowVirtualDataSources", value);
            }
        }

        [SettingDefaultValue(true)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static bool ShowAllVirtualDatasources
        {
            get
            {
                return (bool)GetValue("ShowAllVirtualDatasources");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowAllVirtualDatasources", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowAllVirtualDatasources", value);
            }
        }

        /// <summary>
        /// Stored as given, with default 3; the setter accepts zero or negative values.
        /// </summary>
        [SettingDefaultValue(3)]
        [SettingsFormat("Security")]
        public static int NumSharedDropdowns
        {
            get
            {
                return (int)GetValue("NumSharedDropdowns");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "NumSharedDropdowns", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("NumSharedDropdowns", value);
            }
        }

        /// <summary>
        /// Free text with default "None". The setter does not compare the value against any list of
        /// allowed rights.
        /// </summary>
        [SettingDefaultValue("None")]
        [SettingsFormat("Security")]
        public static string DefaultSharingRights
        {
            get
            {
                return (string)GetValue("DefaultSharingRights");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultSharingRights", LogCommand.AddStringValue, "value", value);
                SetValue("DefaultSharingRights", value);
            }
        }

        /// <summary>
        /// Unlike its neighbours this property has no SettingDefaultValue or SettingsFormat
        /// attribute; the getter returns whatever string is stored under the key.
        /// </summary>
        public static string EqualsSelectText
        {
            get
            {
                return (string)GetValue("EqualsSelectText");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EqualsSelectText", LogCommand.AddStringValue, "value", value);
                SetValue("EqualsSelectText", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Security")]
        public static bool ViewsOnly
        {
            get
            {
                return (bool)GetValue("ViewsOnly");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ViewsOnly", LogCommand.AddVariableBaseDesc, "value", value, true);
                // Turning ViewsOnly on is refused while VisibleDataSources has any entries, and
                // the old value stays stored. Setting it to false is always accepted.
                if (value && VisibleDataSources.Length > 0)
                {
                    throw new Exception("ViewsOnly=true can not be used with VisibleDataSources or VisibleTables");
                }
                SetValue("ViewsOnly", value);
            }
        }

        /// <summary>
        /// A one-way switch; nothing in this file clears oracleClientLocked. Once it has been
        /// called, later writes to UseNativeOracleClient have no effect.
        /// </summary>
        internal static void LockOracleClient()
        {
            Log.WriteToLog(LogArea.Settings, LogCommand.AddMethodCallNote, "AdHocSettings", "LockOracleClient");
            AdHocSettings.oracleClientLocked = true;
        }

        /// <summary>
        /// Reads and writes the static useNativeOracleClient field directly instead of the
        /// GetValue/SetValue store used by the other properties, so it has no per-key default
        /// attribute.
        /// </summary>
        public static bool UseNativeOracleClient
        {
            get
            {
                return useNativeOracleClient;
            }

            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseNativeOracleClient", LogCommand.AddVariableBaseDesc, "value", value, true);
                // When locked, the setter returns after logging. The attempted value shows in the
                // log, but the field keeps its earlier value.
                if (oracleClientLocked) return;
                AdHocSettings.useNativeOracleClient = value;
            }
        }

        [SettingDefaultValue(true)]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        public static bool ShowReportColor
        {
            get
            {
                return (bool)GetValue("ShowReportColor");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowReportColor", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowReportColor", value);
            }
        }

        [SettingDefaultValue(true)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static bool ShowInTimePeriod
        {
            get
            {
                return (bool)GetValue("ShowInTimePeriod");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowInTimePeriod", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowInTimePeriod", value);
            }
        }

        [SettingDefaultValue(true)]
        [SettingsFormat("Features")]
        public static bool AllowDeletingReports
        {
            get
            {
                return (bool)GetValue("AllowDeletingReports");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowDeletingReports", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("AllowDeletingReports", value);
            }
        }

        /// <summary>
        /// Default 500; the setter stores any int without a bounds check.
        /// </summary>
        [SettingDefaultValue(500)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static int EqualsSelectLimit
        {
            get
            {
                return (int)GetValue("EqualsSelectLimit");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EqualsSelectLimit", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("EqualsSelectLimit", value);
            }
        }

        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowNewButton
        {
            get
            {
                return (bool)GetValue("ShowNewButton");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowNewButton", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowNewButton", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Toolbar")]
        public static bool ShowHelpButton
        {
            get
            {
                return (bool)GetValue("ShowHelpButton");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowHelpButton", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowHelpButton", value);
            }
        }

        /// <summary>
        /// The getter returns a CultureInfo. The setter stores only a culture name in
        /// CurrentCultureCode and then notifies ManagedResources.
        /// </summary>
        public static CultureInfo Culture
        {
            get
            {
                // PickOrCreate receives the key "CultureSettingsObject" and a factory lambda. The
                // lambda below builds the culture from the stored code and returns it.
                return RequestToolkit.PickOrCreate("CultureSettingsObject", () =>
                {
                    // CurrentCultureCode must be a name CultureInfo accepts; otherwise the
                    // constructor throws CultureNotFoundException inside the factory.
                    var culture = new CultureInfo(CurrentCultureCode);
                    Teltera.AdHoc.AdHocConfig config;
                    // The config is only consulted when the storage provider is available and the
                    // call succeeds. Otherwise the culture is returned exactly as constructed from
                    // the code, with no customisation.
                    if (AdHocContext.Storage.ProviderAvailable && TryGetAdHocConfigOrCreateAndSetNewIfFailure(out config))
                    {
                        config.CustomizeCulture(culture);
                    }
                    return culture;
                });
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "Culture", LogCommand.AddVariableBaseDesc, "value", value, true);
                var culture = value;
                // Only neutral cultures whose name has no hyphen are rewritten. The name is joined
                // to itself, so "de" becomes "de-de" before being passed to CultureInfo. Specific
                // cultures, and neutral ones such as "zh-Hans", are stored unchanged.
                if (value.IsNeutralCulture && !value.Name.Contains("-"))
                {
                    // convert like fr to fr-FR
                    culture = new CultureInfo(value.Name + "-" + value.Name);
                }

                // Only the name of the possibly converted culture is kept. The CultureInfo
                // instance passed in is not stored, so the customised culture from the getter is
                // always rebuilt from this code.
                CurrentCultureCode = culture.Name;
                ManagedResources.Instance.UpdateCurrentCulture(false);
            }
        }

        /// <summary>
        /// Derived from Culture and not stored itself. The setter works by changing Culture and,
        /// where a mapping exists, DatePickerLanguage.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static AdHocLanguage Language
        {
            get
            {
                // The culture name is lower-cased before lookup, so "fr-FR" is looked up as
                // "fr-fr". Utility.CodeCulture therefore has to use lower-case keys for a match.
                string strCulture = Culture.Name.ToLower();
                if (Utility.CodeCulture.ContainsKey(strCulture))
                {
                    return Utility.CodeCulture[strCulture];
                }
                // Any culture with no entry in the map reads back as AdHocLanguage.Unknown, even
                // though Culture itself is valid.
                return AdHocLanguage.Unknown;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "Language", LogCommand.AddVariableBaseDesc, "value", value, true);
                // Assigning through the Culture setter applies its neutral-culture conversion and
                // resource update. Utility.CultureCode has to have an entry for the language
                // passed in.
                Culture = new CultureInfo(Utility.CultureCode[value]);
                // The date picker language changes only when a mapping exists. Otherwise it keeps
                // its previous value, which may then belong to a different language than Culture.
                if (Utility.DatePickerCulture.ContainsKey(value))
                {
                    DatePickerLanguage = Utility.DatePickerCulture[value];
                }
            }
        }

        /// <summary>
        /// Unlike most settings here, this value is read with GetCookieServedValue, using null as
        /// the fallback, and written with SetValueWithCookie.
        /// </summary>
        [SettingDefaultValue("en-US")]
        public static string DatePickerLanguage
        {
            get
            {
                return GetCookieServedValue<string>("DatePickerLanguage", null);
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DatePickerLanguage", LogCommand.AddStringValue, "value", value);
                // Null or empty passes straight through to storage. A non-empty value must appear
                // in Utility.CalendarLanguages, otherwise the exception lists every supported
                // language joined with commas.
                if (!String.IsNullOrEmpty(value) && !Utility.CalendarLanguages.Contains(value))
                    throw new Exception("Calendar language '" + value + "' is not supported. Try to set one of the following: " + String.Join(",", Utility.CalendarLanguages.ToArray()) + ".");

                SetValueWithCookie("DatePickerLanguage", value);
            }
        }

        /// <summary>
        /// The Default*Color string settings accept either a known color name or a hex color. Each
        /// setter also writes a paired Color property, here ItemForegroundColor, so the string and
        /// Color forms are set together.
        /// </summary>
        [SettingDefaultValue("Black")]
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string DefaultItemForegroundColor
        {
            get
            {
                return GetColor("DefaultItemForegroundColor", "Black");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultItemForegroundColor", LogCommand.AddStringValue, "value", value);
                // For a known color name, the string is stored as passed and the paired Color is
                // built from that name.
                if (Color.FromName(value).IsKnownColor)
                {
                    SetValue("DefaultItemForegroundColor", value);
                    ItemForegroundColor = Color.FromName(value);
                }
                // For a valid hex value, the stored string is "#" followed by the digits from
                // Utility.ExtractHexDigits, and the Color comes from Utility.HexStringToColor.
                // When neither check passes, neither key is written and the previous color stays.
                if (Utility.IsValidHexColor(value))
                {
                    SetValue("DefaultItemForegroundColor", "#" + Utility.ExtractHexDigits(value));
                    ItemForegroundColor = Utility.HexStringToColor(value);
                }
            }
        }

        /// <summary>
        /// Holds a Color object, and GetValue is given Color.White as the fallback. It is normally
        /// written by the DefaultHeaderForegroundColor setter. Assigning it directly leaves that
        /// string setting unchanged, so the two can then disagree.
        /// </summary>
        public static Color HeaderForegroundColor
        {
            get
            {
                return (Color)GetValue("HeaderForegroundColor", Color.White);
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "HeaderForegroundColor", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("HeaderForegroundColor", value);
            }
        }

        /// <summary>
        /// Color counterpart of DefaultItemForegroundColor, with Color.Black as the fallback in
        /// GetValue. It is written by that setter, or directly with the same caveat as
        /// HeaderForegroundColor.
        /// </summary>
        public static Color ItemForegroundColor
        {
            get
            {
                return (Color)GetValue("ItemForegroundColor", Color.Black);
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ItemForegroundColor", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ItemForegroundColor", value);
            }
        }

        [SettingDefaultValue("White")]
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string DefaultHeaderForegroundColor
        {
            get
            {
                return GetColor("DefaultHeaderForegroundColor", "White");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultHeaderForegroundColor", LogCommand.AddStringValue, "value", value);
                if (Color.FromName(value).IsKnownColor)
                {
                    SetValue("DefaultHeaderForegroundColor", value);
                    HeaderForegroundColor = Color.FromName(value);
                }
                if (Utility.IsValidHexColor(value))
                {
                    SetValue("DefaultHeaderForegroundColor", "#" + Utility.ExtractHexDigits(value));
                    HeaderForegroundColor = Utility.HexStringToColor(value);
                }
            }
        }

        /// <summary>
        /// Same name-or-hex pattern as the other color strings. The paired Color property written
        /// here is ReportItemColor.
        /// </summary>
        [SettingDefaultValue("White")]
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string DefaultReportItemColor
        {
            get
            {
                return GetColor("DefaultReportItemColor", "White");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultReportItemColor", LogCommand.AddStringValue, "value", value);
                if (Color.FromName(value).IsKnownColor)
                {
                    SetValue("DefaultReportItemColor", value);
                    ReportItemColor = Color.FromName(value);
                }
                if (Utility.IsValidHexColor(value))
                {
                    SetValue("DefaultReportItemColor", "#" + Utility.ExtractHexDigits(value));
                    ReportItemColor = Utility.HexStringToColor(value);
                }

            }
        }

        /// <summary>
        /// Shared read path for the color strings. It reads the stored string, falling back to
        /// defaultColor, and returns it only if it is a usable color. For example, a stored
        /// "notacolor" yields defaultColor.
        /// </summary>
        private static string GetColor(string settingsName, string defaultColor)
        {
            // The stored value is cast to string, so a Color object saved under one of these
            // string keys would throw here.
            string color = (string)GetValue(settingsName, defaultColor);
            var knownColor = Color.FromName(color);
            if (knownColor.IsKnownColor)
            {
                // For a known name, the Name reported by the Color built from the stored string is
                // returned, not the raw stored string.
                return knownColor.Name;
            }
            else if (Utility.IsValidHexColor(color))
            {
                // A valid hex string is returned exactly as stored, with no reformatting on read.
                return color;
            }
            return defaultColor;
        }


        /// <summary>
        /// The paired Color property for this setting is ReportAlternatingItemColor, whose name
        /// differs from the setting's own.
        /// </summary>
        [SettingDefaultValue("Gainsboro")]
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string DefaultAlternatingItemColor
        {
            get
            {
                return GetColor("DefaultAlternatingItemColor", "Gainsboro");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultAlternatingItemColor", LogCommand.AddStringValue, "value", value);
                if (Color.FromName(value).IsKnownColor)
                {
                    SetValue("DefaultAlternatingItemColor", value);
                    ReportAlternatingItemColor = Color.FromName(value);
                }
                if (Utility.IsValidHexColor(value))
                {
                    SetValue("DefaultAlternatingItemColor", "#" + Utility.ExtractHexDigits(value));
                    ReportAlternatingItemColor = Utility.HexStringToColor(value);
                }
            }
        }

        [SettingDefaultValue("Black")]
        [SettingDefaultValue(6.6f, "White")]
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string DefaultReportBorderColor
        {
            get
            {
                // The getter uses "White" as the GetColor fallback whenever the stored string is
                // missing or not a usable color.
                string defaultValue = "White";
                return GetColor("DefaultReportBorderColor", defaultValue);
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultReportBorderColor", LogCommand.AddStringValue, "value", value);
                if (Color.FromName(value).IsKnownColor)
                {
                    SetValue("DefaultReportBorderColor", value);
                    ReportBorderColor = Color.FromName(value);
                }
                if (Utility.IsValidHexColor(value))
                {
                    SetValue("DefaultReportBorderColor", "#" + Utility.ExtractHexDigits(value));
                    ReportBorderColor = Utility.HexStringToColor(value);
                }
            }
        }

        /// <summary>
        /// Default "DarkSlateBlue"; the setter writes ReportHeaderColor alongside the string.
        /// </summary>
        [SettingDefaultValue("DarkSlateBlue")]
        [SettingsFormat("Appearance (Images & CSS)")]
        public static string DefaultReportHeaderColor
        {
            get
            {
                return GetColor("DefaultReportHeaderColor", "DarkSlateBlue");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultReportHeaderColor", LogCommand.AddStringValue, "value", value);
                if (Color.FromName(value).IsKnownColor)
                {
                    SetValue("DefaultReportHeaderColor", value);
                    ReportHeaderColor = Color.FromName(value);
                }
                if (Utility.IsValidHexColor(value))
                {
                    SetValue("DefaultReportHeaderColor", "#" + Utility.ExtractHexDigits(value));
                    ReportHeaderColor = Utility.HexStringToColor(value);
                }
            }
        }

        [SettingDefaultValue(true)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static bool CacheSchema
        {
            get
            {
                return (bool)GetValue("CacheSchema");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CacheSchema", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("CacheSchema", value);
                // Only switching caching off has a side effect: the schema cache in
                // AdHocContext.Driver is invalidated after the new value is stored. Switching it
                // back on invalidates nothing.
                if (!value)
                {
                    AdHocContext.Driver.InvalidateSchemaCache();
                }
            }
        }

        #region (Data Cache Support)
        /// <summary>
        /// The getter always returns an absolute path to a folder. The stored path is used only
        /// when it is non-empty and exists on disk at read time.
        /// </summary>
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static string CacheFolder
        {
            get
            {
                string strCacheFolder = (string)GetValue("CacheFolder");
                if (string.IsNullOrEmpty(strCacheFolder) || !Directory.Exists(strCacheFolder))
                {
                    // For example, a stored path that was deleted, or never set, falls back to the
                    // system temp folder from Path.GetTempPath.
                    strCacheFolder = Path.GetTempPath();
                }
                // Path.GetFullPath resolves a relative stored path against the process's current
                // directory.
                return Path.GetFullPath(strCacheFolder);
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CacheFolder", LogCommand.AddVariableBaseDesc, "value", value, true);
                // Null or empty values are ignored, so this setter cannot clear a stored folder;
                // the getter's temp-folder fallback covers that case instead.
                if (!string.IsNullOrEmpty(value))
                    SetValue("CacheFolder", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static bool PerUserCaching
        {
            get
            {
                return (bool)GetValue("PerUserCaching");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PerUserCaching", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("PerUserCaching", value);
            }
        }

        /// <summary>
        /// CacheQueries, CacheEqualsSelect and CacheReports are plain flags. Changing them stores
        /// the value only and clears nothing, unlike CacheSchema.
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static bool CacheQueries
        {
            get
            {
                return (bool)GetValue("CacheQueries");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CacheQueries", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("CacheQueries", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static bool CacheEqualsSelect
        {
            get
            {
                return (bool)GetValue("CacheEqualsSelect");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CacheEqualsSelect", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("CacheEqualsSelect", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static bool CacheReports
        {
            get
            {
                return (bool)GetValue("CacheReports");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CacheReports", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("CacheReports", value);
            }
        }

        /// <summary>
        /// Plain feature flag with default true; the setter only logs and stores.
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        public static bool UseColumnNameForDashboardCommonFilters
        {
            get
            {
                return (bool)GetValue("UseColumnNameForDashboardCommonFilters");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseColumnNameForDashboardCommonFilters", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseColumnNameForDashboardCommonFilters", value);
            }
        }
        #endregion

        #region (Charting Support)
        /// <summary>
        /// The collection is read and written as a whole object. The ChartingEngine setter empties
        /// it and rebuilds it through PopulateCharts.
        /// </summary>
        public static ChartCollection Charts
        {
            get
            {
                return (ChartCollection)GetValue("Charts");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "Charts", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("Charts", value);
            }
        }

        /// <summary>
        /// The Scope attribute marks this as an application-scoped setting, separate from the
        /// per-property defaults.
        /// </summary>
        [Scope(Teltera.AdHoc.Scope.Application)]
        [SettingDefaultValue(Teltera.AdHoc.ChartingEngine.HtmlChart)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static ChartingEngine ChartingEngine
        {
            get
            {
                ChartingEngine value = (ChartingEngine)GetValue("ChartingEngine");
                // On Unix the stored engine is ignored and HtmlChart is always returned, whatever
                // was saved.
                if (Utility.IsUnix) value = Teltera.AdHoc.ChartingEngine.HtmlChart;
                return value;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ChartingEngine", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ChartingEngine", value);
                // Charts is reset to null through SetValueInternal before PopulateCharts runs, so
                // the rebuild starts from an empty value and not from charts of the previous
                // engine.
                SetValueInternal<object>("Charts", null);
                // The stored value is passed to PopulateCharts, not the Unix-adjusted one the
                // getter would return.
                PopulateCharts(value, true);
            }
        }
        #endregion

        [SettingsFormat("Exporting")]
        public static PdfGeneratorBase CustomPdfExporter
        {
            get
            {
                return (PdfGeneratorBase)GetValue("CustomPdfExporter");
            }
            set
            {
                // Only the setting name is logged, not the exporter object.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CustomPdfExporter");
                SetValue("CustomPdfExporter", value);
            }
        }

        /// <summary>
        /// Gets or sets the configuration data for Evo PDF generator to be used on Azure cloud environments.
        /// </summary>
        [SettingDefaultValue(null)]
        [SettingsFormat("Exporting")]
        public static EvoPdfAzureCloudServiceConfig EvoAzureServiceConfig
        {
            get
            {
                return (EvoPdfAzureCloudServiceConfig)GetValue("EvoAzureServiceConfig");
            }
            set
            {
                // As with the exporter, only the setting name is logged and the config object
                // itself is not written to the log.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EvoAzureServiceConfig");
                SetValue("EvoAzureServiceConfig", value);
            }
        }

        #region (Email Support)
        /// <summary>
        /// Holds a System.Net BindIPEndPoint delegate, default null. Only the setting name is
        /// logged because a delegate has no useful text form.
        /// </summary>
        [SettingDefaultValue(null)]
        [SettingsFormat("Email & Scheduling", SettingFormatParametr.Invisible)]
        public static BindIPEndPoint SmtpClientBindIPEndPointDelegate
        {
            get
            {
                return (BindIPEndPoint)GetValue("SmtpClientBindIPEndPointDelegate");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SmtpClientBindIPEndPointDelegate");
                SetValue("SmtpClientBindIPEndPointDelegate", value);
            }
        }

        /// <summary>
        /// Default "localhost"; any string is accepted with no host validation.
        /// </summary>
        [SettingDefaultValue("localhost")]
        [SettingsFormat("Email & Scheduling")]
        public static string SmtpServer
        {
            get
            {
                return (string)GetValue("SmtpServer");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SmtpServer", LogCommand.AddStringValue, "value", value);
                SetValue("SmtpServer", value);
            }
        }

        /// <summary>
        /// Default 25; the setter stores any int, including values outside the valid TCP port
        /// range.
        /// </summary>
        [SettingDefaultValue(25)]
        [SettingsFormat("Email & Scheduling")]
        public static int SmtpPort
        {
            get
            {
                return (int)GetValue("SmtpPort");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SmtpPort", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("SmtpPort", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Email & Scheduling")]
        public static bool SmtpSecureConnection
        {
            get
            {
                return (bool)GetValue("SmtpSecureConnection");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SmtpSecureConnection", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("SmtpSecureConnection", value);
            }
        }

        /// <summary>
        /// Default empty string; the login is logged in plain form, unlike the password below.
        /// </summary>
        [SettingDefaultValue("")]
        [SettingsFormat("Email & Scheduling")]
        public static string SmtpLogin
        {
            get
            {
                return (string)GetValue("SmtpLogin");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SmtpLogin", LogCommand.AddStringValue, "value", value);
                SetValue("SmtpLogin", value);
            }
        }

        [SettingDefaultValue("")]
        [SettingsFormat("Email & Scheduling")]
        public static string SmtpPassword
        {
            get
            {
                return (string)GetValue("SmtpPassword");
            }
            set
            {
                // The log receives Utility.ConcealString(value) instead of the password, while the
                // unmodified value is what gets stored.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SmtpPassword", LogCommand.AddStringValue, "value", Utility.ConcealString(value));
                SetValue("SmtpPassword", value);
            }
        }

        /// <summary>
        /// The setter does not check that the value is a well-formed email address.
        /// </summary>
        [SettingDefaultValue("adhoc@yourdomain.com")]
        [SettingsFormat("Email & Scheduling")]
        public static string EmailFromAddress
        {
            get
            {
                return (string)GetValue("EmailFromAddress");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EmailFromAddress", LogCommand.AddStringValue, "value", value);
                SetValue("EmailFromAddress", value);
            }
        }

        [SettingDefaultValue(false)]
        [SettingsFormat("Toolbar")]
        public static bool ShowServerEmailButton
        {
            get
            {
                return (bool)GetValue("ShowServerEmailButton");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowServerEmailButton", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowServerEmailButton", value);
            }
        }

        /// <summary>
        /// Default "Link"; any string is accepted and stored as given.
        /// </summary>
        [SettingDefaultValue("Link")]
        [SettingsFormat("Toolbar", SettingFormatParametr.Invisible)]
        public static string ServerEmailFormat
        {
            get
            {
                return (string)GetValue("ServerEmailFormat");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ServerEmailFormat", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ServerEmailFormat", value);
            }
        }

        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowClientEmailButton
        {
            get
            {
                return (bool)GetValue("ShowClientEmailButton");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowClientEmailButton", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowClientEmailButton", value);
            }
        }
        #endregion

        [DriverDefaultValue(typeof(Teltera.AdHoc.Database.MySqlDriver), "5.0", false)]
        [SettingDefaultValue(true)]
        [SettingsFormat("Features")]
        public static bool ShowArithmeticOperations
        {
            get
            {
                return (bool)GetValue("ShowArithmeticOperations");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowArithmeticOperations", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowArithmeticOperations", value);
            }
        }

        [DriverDefaultValue(typeof(Teltera.AdHoc.Database.MySqlDriver), "5.0", false)]
        [SettingDefaultValue(false)]
        [SettingsFormat("Features", "Arithmetic Operations must be turned on for this feature to work")]
        public static bool ShowArithmeticInSummary
        {
            get
            {
                return (bool)GetValue("ShowArithmeticInSummary");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowArithmeticInSummary", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowArithmeticInSummary", value);
            }
        }

        /// <summary>
        /// Has no key of its own: both accessors forward to ShowAdminButton, so the two always read
        /// the same. This property's own default attribute does not decide the value read back.
        /// </summary>
        [SettingDefaultValue(true)]
        [SettingsFormat("Toolbar")]
        public static bool ShowSettingsButton
        {
            get
            {
                return ShowAdminButton;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSettingsButton", LogCommand.AddVariableBaseDesc, "value", value, true);
                ShowAdminButton = value;
            }
        }

        /// <summary>
        /// Separate from GaugeWidth below: this key defaults to 200, that one to 250.
        /// </summary>
        [SettingDefaultValue(200)]
        [SettingsFormat("Dashboard")]
        public static int DashboardGaugeWidth
        {
            get
            {
                return (int)GetValue("DashboardGaugeWidth");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardGaugeWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DashboardGaugeWidth", value);
            }
        }

        [SettingDefaultValue(0)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static int DataCacheInterval
        {
            get
            {
                // A stored value of -1 is treated as "not yet decided" and resolved from the
                // license on first read.
                int data_cache_interval = (int)GetValue("DataCacheInterval");
                // Determine appropriate default based on license
                if (data_cache_interval == -1)
                {
                    // With FusionAllowed this becomes 12 * 60 * 60 = 43200; otherwise 0.
                    data_cache_interval = License.Current.FusionAllowed ? 12 * 60 * 60 : 0;
                    // The resolved value is written back through the setter, so later reads skip
                    // this branch. The setter's license check passes in both cases: 43200 is only
                    // chosen when FusionAllowed is true, and 0 is always accepted.
                    DataCacheInterval = data_cache_interval;
                }
                return data_cache_interval;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DataCacheInterval", LogCommand.AddVariableBaseDesc, "value", value, true);
                // Any non-zero interval needs either FusionAllowed or a trial license, otherwise
                // the exception is thrown and nothing is stored. Zero is accepted under every
                // license.
                if (value != 0 && !(License.Current.FusionAllowed || License.Current.IsTrial))
                {
                    throw new Exception("Fusion Extension Required.");
                }
                SetValue("DataCacheInterval", value);
            }
        }

        /// <summary>
        /// Default 1048576, which is 1024 * 1024.
        /// </summary>
        [SettingDefaultValue(1048576)]
        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        public static int MaximumReportSizeForCache
        {
            get
            {
                return (int)GetValue("MaximumReportSizeForCache");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "MaximumReportSizeForCache", LogCommand.AddVariableBaseDesc, "value", value, true);
                // Unlike DataCacheInterval, every value is checked here, including the default, so
                // without Fusion or a trial license this setter always throws.
                if (!(License.Current.FusionAllowed || License.Current.IsTrial))
                    throw new Exception("Fusion Extension Required.");
                SetValue("MaximumReportSizeForCache", value);
            }
        }

        /// <summary>
        /// Distinct key from DashboardGaugeWidth, with its own default of 250; the setter stores
        /// any int.
        /// </summary>
        [SettingDefaultValue(250)]
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static int GaugeWidth
        {
            get
            {
                return (int)GetValue("GaugeWidth");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "GaugeWidth", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("GaugeWidth", value);
            }
        }
    }
}
