/*
 * Exposes report settings as static properties over a keyed store inherited from Settings. Most
 * getters call GetValue with a key equal to the property name and cast the result. Each setter
 * first records the incoming value through Log.WriteToLog and then writes it. Collection-valued
 * settings are built lazily and saved with SetValueInternal when nothing usable is stored. User
 * identity settings check StaticSharedStorage before the keyed store. The connection-string,
 * schema-cache and saved-reports-table settings bypass the store and act on AdHocContext.Driver or
 * AdHocConfig instead.
 */
using System;
using System.Web.UI.WebControls;
using System.Globalization;
using Teltera.AdHoc.Database;
using System.Collections.Specialized;

namespace Teltera.AdHoc
{
    public partial class AdHocSettings : Settings
    {
        #region Settings property defintions
        /// <summary>
        /// The getter unboxes with a cast, so the stored object must be a boxed bool. A null makes
        /// the cast throw NullReferenceException and any other type throws InvalidCastException.
        /// The same holds for the other bool and int getters below.
        /// </summary>
        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool GenerateParameterizedSql
        {
            get
            {
                return (bool)GetValue("GenerateParameterizedSql");
            }
            set
            {
                // Logging runs before SetValue, so a value is logged even when the write that
                // follows fails.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "GenerateParameterizedSql", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("GenerateParameterizedSql", value);
            }
        }

        [SettingsFormat("Performance")]
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.6f, true)]
        [SettingDefaultValue(LicenseParameters.Fusion, true)]
        public static bool UseNoLock
        {
            get
            {
                return (bool)GetValue("UseNoLock");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseNoLock", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseNoLock", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool UseNonPostbackExport
        {
            get
            {
                // IsMVCApp short-circuits the OR. When it is true the getter returns true without
                // reading the store, so a stored false only takes effect outside MVC apps. The
                // setter still stores the value in both cases.
                return (IsMVCApp || (bool)GetValue("UseNonPostbackExport"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseNonPostbackExport", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseNonPostbackExport", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.6f, true)]
        public static bool UseNonPostbackPreview
        {
            get
            {
                // Same MVC override as UseNonPostbackExport. In other apps the stored value
                // decides, and it defaults to false here rather than true.
                return (IsMVCApp || (bool)GetValue("UseNonPostbackPreview"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseNonPostbackPreview", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseNonPostbackPreview", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool UseNonPostbackDeleting
        {
            get
            {
                // MVC apps always get true. Elsewhere the stored value, default true, is returned.
                return (IsMVCApp || (bool)GetValue("UseNonPostbackDeleting"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseNonPostbackDeleting", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseNonPostbackDeleting", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool UseNonPostbackServerEmailing
        {
            get
            {
                // MVC apps always get true. Elsewhere the stored value, default true, is returned.
                return (IsMVCApp || (bool)GetValue("UseNonPostbackServerEmailing"));
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "UseNonPostbackServerEmailing", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("UseNonPostbackServerEmailing", value);
            }
        }

        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool ShowMultiLineControls
        {
            get
            {
                return (bool)GetValue("ShowMultiLineControls");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowMultiLineControls", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowMultiLineControls", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(1)]
        public static int DefaultLinesPerItem
        {
            get
            {
                // The setter does no range check, so zero or negative counts are stored as given.
                return (int)GetValue("DefaultLinesPerItem");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultLinesPerItem", LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("DefaultLinesPerItem", value);
            }
        }

        /// <summary>
        /// Carries no SettingsFormat or default attribute. The getter supplies its own default
        /// collection instead.
        /// </summary>
        public static ReportSetEventWatcherCollection ReportSetEventWatchers
        {
            get
            {
                ReportSetEventWatcherCollection result;
                // The try covers only the first read. A failure there is logged as a
                // deserialization error and then handled like an absent value.
                try
                {
                    // The as cast also turns a stored object of another type into null, so that
                    // value is replaced by the defaults instead of throwing.
                    result = GetValue("ReportSetEventWatchers") as ReportSetEventWatcherCollection;
                }
                catch (Exception e)
                {
                    Log.WriteError("Failed to deserialize ReportSetEventWatcherCollection", e);
                    result = null;
                }
                if (result == null)
                {
                    // The default collection holds two watchers, the security watcher added before
                    // the tenant watcher.
                    var defaultEventWatchers = new ReportSetEventWatcherCollection();
                    defaultEventWatchers.Add(new SecurityReportSetEventWatcher());
                    defaultEventWatchers.Add(new TenantReportSetEventWatcher());
                    // SetValueInternal stores the default without going through the public setter,
                    // so no setter log entry is written for it.
                    SetValueInternal("ReportSetEventWatchers", defaultEventWatchers);
                }
                // The store is read again instead of returning defaultEventWatchers, so the caller
                // gets what the store holds after the write. This read sits outside the try, so an
                // exception here reaches the caller.
                return (ReportSetEventWatcherCollection)GetValue("ReportSetEventWatchers");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ReportSetEventWatchers", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ReportSetEventWatchers", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static StringCollection DefaultReportOrder
        {
            get
            {
                // A missing value or one of another type gives null here and is replaced by the
                // default list below.
                StringCollection result = GetValue("DefaultReportOrder") as StringCollection;

                if (result == null)
                {
                    // The default order lists Chart to Chart4 first, then Gauges, Summary, Detail
                    // and Maps, in the order of the Add calls.
                    result = new StringCollection();
                    result.Add("Chart");
                    result.Add("Chart2");
                    result.Add("Chart3");
                    result.Add("Chart4");
                    result.Add("Gauges");
                    result.Add("Summary");
                    result.Add("Detail");
                    result.Add("Maps");

                    // Storing the default means later reads find it and skip rebuilding the list.
                    SetValueInternal("DefaultReportOrder", result);
                }
                return result;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultReportOrder", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DefaultReportOrder", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ExpandVisualGroupGrids
        {
            get
            {
                return (bool)GetValue("ExpandVisualGroupGrids");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ExpandVisualGroupGrids", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ExpandVisualGroupGrids", value);
            }
        }

        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool ShowReportClassifiers
        {
            get
            {
                return (bool)GetValue("ShowReportClassifiers");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowReportClassifiers", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowReportClassifiers", value);
            }
        }

        [SettingsFormat("Security")]
        [SettingDefaultValue(false)]
        public static bool RequireLogin
        {
            get
            {
                return (bool)GetValue("RequireLogin");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "RequireLogin", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("RequireLogin", value);
            }
        }

        [SettingsFormat("Security")]
        [SettingDefaultValue("Login.aspx")]
        public static string LoginUrl
        {
            get
            {
                // The as cast yields null for a missing or non-string value instead of throwing.
                return GetValue("LoginUrl") as string;
            }
            set
            {
                // String settings are logged with AddStringValue and without the trailing flag the
                // bool and int setters pass.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "LoginUrl", LogCommand.AddStringValue, "value", value);
                SetValue("LoginUrl", value);
            }
        }

        [SettingsFormat("Security", SettingFormatParametr.Invisible)]
        public static string CurrentUserName
        {
            get
            {
                // A non-null name from StaticSharedStorage takes precedence over anything in the
                // keyed store.
                string staticSharedValue = StaticSharedStorage.UserName;
                if (staticSharedValue != null) { return staticSharedValue; }
                // When neither source has a name, the current DefaultUserName is stored under
                // CurrentUserName, and what SetValueInternal returns becomes the result. Example:
                // with nothing set, the first read stores and returns "DefaultAdministrator". A
                // later change to DefaultUserName then no longer changes this value.
                return GetValue("CurrentUserName") as string ?? SetValueInternal("CurrentUserName", DefaultUserName);
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CurrentUserName", LogCommand.AddStringValue, "value", value);
                // The name is written to only one place: shared storage when TrySetUserName
                // accepts it, and the keyed store only when it returns false.
                if (!StaticSharedStorage.TrySetUserName(value))
                {
                    SetValue("CurrentUserName", value);
                }
            }
        }

        [SettingsFormat("Security", SettingFormatParametr.Invisible)]
        public static string[] CurrentUserRoles
        {
            get
            {
                string[] staticSharedValue = StaticSharedStorage.UserRoles;
                if (staticSharedValue != null) { return staticSharedValue; }
                // When neither source has roles, an empty array is stored and returned instead of
                // null.
                return GetValue("CurrentUserRoles") as string[] ?? SetValueInternal("CurrentUserRoles", new string[0]);
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CurrentUserRoles", LogCommand.AddStringArrayBaseDesc, "value", value, true, true);
                // As with the user name, the keyed store is written only when shared storage
                // declines the roles.
                if (!StaticSharedStorage.TrySetUserRoles(value))
                {
                    SetValue("CurrentUserRoles", value);
                }
            }
        }

        [SettingsFormat("Security")]
        [SettingDefaultValue("DefaultAdministrator")]
        public static string DefaultUserName
        {
            get
            {
                // The direct string cast lets null through but throws InvalidCastException for a
                // stored value of another type.
                return (string)GetValue("DefaultUserName");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultUserName", LogCommand.AddStringValue, "value", value);
                SetValue("DefaultUserName", value);
            }
        }

        [SettingsFormat("Security", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool CurrentUserIsAdmin
        {
            get
            {
                bool staticSharedValue;
                // Shared storage is asked first. Only when TryGetUserIsAdmin reports false is the
                // keyed value read, and that defaults to true. So with nothing configured in
                // either place this property reads true.
                if (StaticSharedStorage.TryGetUserIsAdmin(out staticSharedValue))
                {
                    return staticSharedValue;
                }
                return (bool)GetValue("CurrentUserIsAdmin");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "CurrentUserIsAdmin", LogCommand.AddVariableBaseDesc, "value", value, true);
                // The keyed store is written only when shared storage declines the flag.
                if (!StaticSharedStorage.TrySetUserIsAdmin(value))
                {
                    SetValue("CurrentUserIsAdmin", value);
                }
            }
        }

        [SettingsFormat("Database", SettingFormatParametr.Password)]
        public static string PostgreSQLConnectionString
        {
            get
            {
                // Nothing is kept in the settings store. The value comes from the active driver,
                // and the getter returns null while a driver of any other type is active.
                Driver driver = AdHocContext.Driver;
                if (!(driver is PostgreSQLDriver)) return null;
                return driver.ConnectionString;
            }
            set
            {
                // The output of Utility.ConcealString is logged here rather than the raw
                // connection string.
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PostgreSQLConnectionString", LogCommand.AddStringValue, "value", Utility.ConcealString(value));
                //we want to return, so that that we and insert_SqlServerConnectionString for setup.exe
                if (value.ToUpper(CultureInfo.InvariantCulture).StartsWith("INSERT_")) { return; }
                // DriverExists is checked first so Driver is not read when none exists. An active
                // driver of another type is replaced by a new PostgreSQLDriver. A PostgreSQL
                // driver already in place keeps its object and only has its ConnectionString
                // changed. Example: after setting SqlServerConnectionString and then this
                // property, Driver is a PostgreSQLDriver and SqlServerConnectionString reads null.
                if (!AdHocContext.DriverExists || !(AdHocContext.Driver is PostgreSQLDriver))
                {
                    AdHocContext.Driver = new PostgreSQLDriver(value);
                }
                else
                {
                    AdHocContext.Driver.ConnectionString = value;
                }
            }
        }

        [SettingsFormat("Database", SettingFormatParametr.Password)]
        public static string SqlServerConnectionString
        {
            get
            {
                // The getter returns null unless the active driver is an MSSQLDriver.
                Driver driver = AdHocContext.Driver;
                if (!(driver is MSSQLDriver)) return null;
                return driver.ConnectionString;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SqlServerConnectionString", LogCommand.AddStringValue, "value", Utility.ConcealString(value));
                //we want to return, so that that we and insert_SqlServerConnectionString for setup.exe
                if (value.ToUpper(CultureInfo.InvariantCulture).StartsWith("INSERT_")) { return; }
                // Setting this replaces any non-MSSQL driver, so the most recently set
                // connection-string property decides the active database type.
                if (!AdHocContext.DriverExists || !(AdHocContext.Driver is MSSQLDriver))
                {
                    AdHocContext.Driver = new MSSQLDriver(value);
                }
                else
                {
                    AdHocContext.Driver.ConnectionString = value;
                }
            }
        }

        [SettingsFormat("Database", SettingFormatParametr.Password)]
        public static string OracleConnectionString
        {
            get
            {
                // The getter returns null unless the active driver is an OracleDriver.
                Driver driver = AdHocContext.Driver;
                if (!(driver is OracleDriver)) return null;
                return driver.ConnectionString;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "OracleConnectionString", LogCommand.AddStringValue, "value", Utility.ConcealString(value));
                //we want to return, so that that we and insert_SqlServerConnectionString for setup.exe
                if (value.ToUpper(CultureInfo.InvariantCulture).StartsWith("INSERT_")) { return; }
                // An active driver of another type is swapped for a new OracleDriver. An existing
                // Oracle driver is updated in place.
                if (!AdHocContext.DriverExists || !(AdHocContext.Driver is OracleDriver))
                {
                    AdHocContext.Driver = new OracleDriver(value);
                }
                else
                {
                    AdHocContext.Driver.ConnectionString = value;
                }
            }
        }

        [SettingsFormat("Database", SettingFormatParametr.Password)]
        public static string MySqlConnectionString
        {
            get
            {
                // The getter returns null unless the active driver is a MySqlDriver.
                Driver driver = AdHocContext.Driver;
                if (!(driver is MySqlDriver)) return null;
                return driver.ConnectionString;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "MySqlConnectionString", LogCommand.AddStringValue, "value", Utility.ConcealString(value));
                //we want to return, so that that we and insert_SqlServerConnectionString for setup.exe
                if (value.ToUpper(CultureInfo.InvariantCulture).StartsWith("INSERT_")) { return; }
                // An active driver of another type is swapped for a new MySqlDriver. An existing
                // MySQL driver is updated in place.
                if (!AdHocContext.DriverExists || !(AdHocContext.Driver is MySqlDriver))
                {
                    AdHocContext.Driver = new MySqlDriver(value);
                }
                else
                {
                    AdHocContext.Driver.ConnectionString = value;
                }
            }
        }

        [SettingsFormat("Database", SettingFormatParametr.Password)]
        public static string Db2ConnectionString
        {
            get
            {
                // The getter returns null unless the active driver is a Db2Driver.
                Driver driver = AdHocContext.Driver;
                if (!(driver is Db2Driver)) return null;
                return driver.ConnectionString;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "Db2ConnectionString", LogCommand.AddStringValue, "value", Utility.ConcealString(value));
                //we want to return, so that that we and insert_Db2ConnectionString for setup.exe
                if (value.ToUpper(CultureInfo.InvariantCulture).StartsWith("INSERT_")) { return; }
                // An active driver of another type is swapped for a new Db2Driver. An existing Db2
                // driver is updated in place.
                if (!AdHocContext.DriverExists || !(AdHocContext.Driver is Db2Driver))
                {
                    AdHocContext.Driver = new Db2Driver(value);
                }
                else
                {
                    AdHocContext.Driver.ConnectionString = value;
                }
            }
        }

        [SettingDefaultValue(true)]
        public static bool ShowBetweenDateCalendar
        {
            get
            {
                return (bool)GetValue("ShowBetweenDateCalendar");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowBetweenDateCalendar", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowBetweenDateCalendar", value);
            }
        }

        public static string NoDataSourcePage
        {
            get
            {
                // When nothing is stored, SettingsPageUrl is returned but not saved, so this
                // fallback follows later changes to SettingsPageUrl.
                if (GetValue("NoDataSourcePage") == null)
                {
                    return SettingsPageUrl;
                }
                return (string)GetValue("NoDataSourcePage");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "NoDataSourcePage", LogCommand.AddStringValue, "value", value);
                SetValue("NoDataSourcePage", value);
            }
        }

        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool ShowSaveControlsInReportsTab
        {
            get
            {
                return (bool)GetValue("ShowSaveControlsInReportsTab");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowSaveControlsInReportsTab", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowSaveControlsInReportsTab", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(true)]
        public static bool ShowTopInFields
        {
            get
            {
                return (bool)GetValue("ShowTopInFields");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowTopInFields", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowTopInFields", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(true)]
        public static bool ShowTopInSummary
        {
            get
            {
                return (bool)GetValue("ShowTopInSummary");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowTopInSummary", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowTopInSummary", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(true)]
        public static bool ShowPivot
        {
            get
            {
                return (bool)GetValue("ShowPivot");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowPivot", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowPivot", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(100)]
        public static int PivotFieldLimit
        {
            get
            {
                return (int)GetValue("PivotFieldLimit");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "PivotFieldLimit", LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("PivotFieldLimit", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(false)]
        public static bool ShowPoweredByLogo
        {
            get
            {
                // The license flag overrides the stored value: under a license that hides the logo
                // this reads false whatever was set.
                if (License.Current.HidePoweredByLogo)
                {
                    return false;
                }
                return (bool)GetValue("ShowPoweredByLogo");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowPoweredByLogo", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowPoweredByLogo", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(true)]
        public static bool AllowClientSorting
        {
            get
            {
                return (bool)GetValue("AllowClientSorting");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "AllowClientSorting", LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("AllowClientSorting", value);
            }
        }

        [SettingsFormat("Performance", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(60)]
        public static int EqualsSelectTimeout
        {
            get
            {
                return (int)GetValue("EqualsSelectTimeout");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EqualsSelectTimeout", LogCommand.AddVariableBaseDesc, "value", value, true);
                Settings.SetValue("EqualsSelectTimeout", value);
            }
        }

        [SettingsFormat("Appearance (Images & CSS)")]
        public static string DatabaseDiagramImageUrl
        {
            get
            {
                return GetValue("DatabaseDiagramImageUrl") as string;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DatabaseDiagramImageUrl", LogCommand.AddStringValue, "value", value);
                // GetURL transforms the value before it is stored, while the log records the raw
                // input, so the log can differ from what the getter later returns.
                string url = GetURL(value);
                SetValue("DatabaseDiagramImageUrl", url);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(10000)]
        public static int DefaultItemsPerPage
        {
            get
            {
                return (int)GetValue("DefaultItemsPerPage");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DefaultItemsPerPage", LogCommand.AddVariableBaseDesc, "value", value, true);
                // The check runs after logging, so rejected values still appear in the log.
                // Example: 9 throws and leaves the stored value unchanged, while 10 is stored.
                if (value < 10) throw new Exception("DefaultItemsPerPage can not be less then 10.");
                SetValue("DefaultItemsPerPage", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue("TelteraAdHocReports")]
        public static string SavedReportsTable
        {
            get
            {
                // The name is read from AdHocConfig, not the keyed store. GetValue is never called
                // here, so the getter does not use the declared default attribute. It returns null
                // unless the config is a DatabaseAdHocConfig with a non-empty table name.
                if (AdHocConfig is DatabaseAdHocConfig && !string.IsNullOrEmpty(((DatabaseAdHocConfig)AdHocConfig).SavedReportsTable))
                {
                    return ((DatabaseAdHocConfig)AdHocConfig).SavedReportsTable;
                }
                return null;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SavedReportsTable", LogCommand.AddStringValue, "value", value);
                // Null returns before CheckSetEdition, so assigning null changes nothing and skips
                // the edition check.
                if (value == null) { return; }
                CheckSetEdition("SavedReportsTable");
                // The name is written into the config object. Any case outside this condition
                // throws with the explanatory message below.
                if (AdHocConfig is DatabaseAdHocConfig || ReportStorageMode == StorageMode.Database)
                {
                    ((DatabaseAdHocConfig)AdHocConfig).SavedReportsTable = value;
                }
                else
                {
                    throw new Exception("SavedReportsTable sets the name of the table reports will be saved to if you are in database mode.  To use this setting you must be in database mode and have DatabaseAdHocConfig as your base class for your custom AdHocConfig.");
                }
            }
        }

        [SettingsFormat("Email & Scheduling")]
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.6f, true)]
        public static bool ShowScheduleControls
        {
            get
            {
                return (bool)GetValue("ShowScheduleControls");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowScheduleControls", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowScheduleControls", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool ShowInvalidVizExportLink
        {
            get
            {
                return (bool)GetValue("ShowInvalidVizExportLink");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowInvalidVizExportLink", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowInvalidVizExportLink", value);
            }
        }

        [SettingsFormat("Features", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(false)]
        public static bool ShowCustomFormatType
        {
            get
            {
                return (bool)GetValue("ShowCustomFormatType");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowCustomFormatType", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowCustomFormatType", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool ShowWaterMarks
        {
            get
            {
                return (bool)GetValue("ShowWaterMarks");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowWaterMarks", LogCommand.AddVariableBaseDesc, "value", value, true);
                // The value is stored only while ShowPoweredByLogo reads false. Otherwise the
                // assignment is logged and then dropped. ShowPoweredByLogo reads false under a
                // license that hides the logo, so under such a license this setter always stores.
                if (!ShowPoweredByLogo)
                {
                    SetValue("ShowWaterMarks", value);
                }
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        [SettingDefaultValue(true)]
        public static bool ShowWatermarkedExports
        {
            get
            {
                return (bool)GetValue("ShowWatermarkedExports");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowWatermarkedExports", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowWatermarkedExports", value);
            }
        }

        [SettingDefaultValue(true)]
        public static bool ExpandCategorizedReports
        {
            get
            {
                return (bool)GetValue("ExpandCategorizedReports");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ExpandCategorizedReports", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ExpandCategorizedReports", value);
            }
        }

        [SettingsFormat("Performance")]
        public static TimeSpan SchemaCacheTimeout
        {
            get
            {
                // The timeout lives on the active driver rather than in the store, so a driver
                // must already be set. A connection-string setter that creates a new driver drops
                // a timeout set on the old one, so set this after the connection string.
                return AdHocContext.Driver.SchemaCachingTime;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "SchemaCacheTimeout", LogCommand.AddVariableBaseDesc, "value", value, true);
                if (value.Equals(null)) { return; }
                // The edition check runs after the null test and before the driver is changed.
                CheckSetEdition("SchemaCacheTimeout");
                AdHocContext.Driver.SchemaCachingTime = value;
            }
        }

        [SettingsFormat("Dashboard")]
        [SettingDefaultValue("DashboardDesigner.aspx")]
        public static string DashboardDesignerUrl
        {
            get
            {
                return GetValue("DashboardDesignerUrl") as string;
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DashboardDesignerUrl", LogCommand.AddStringValue, "value", value);
                SetValue("DashboardDesignerUrl", value);
            }
        }

        [SettingsFormat("Dashboard")]
        public static string DashboardDesignerUrlWithDelimiter
        {
            get
            {
                // This read-only value is built from DashboardDesignerUrl on each read. A URL that
                // already contains UrlParametersDelimiter gets UrlParametersSeparator appended,
                // and any other URL gets the delimiter appended, so further parameters can be
                // added directly after it.
                string designerUrl = DashboardDesignerUrl;
                if (designerUrl.IndexOf(UrlParametersDelimiter) != -1)
                {
                    return designerUrl + UrlParametersSeparator;
                }
                return designerUrl + UrlParametersDelimiter;
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static AliasesCollection DataSourceAliases
        {
            get
            {
                // When nothing of this type is stored, a new empty AliasesCollection is stored and
                // what SetValueInternal returns becomes the result.
                return GetValue("DataSourceAliases") as AliasesCollection ?? 
                    SetValueInternal("DataSourceAliases", new AliasesCollection());
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "DataSourceAliases", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("DataSourceAliases", value);
                // After the new aliases are stored, the entry under dataSourceAliasesLower is
                // reset to null. It is reset in shared storage when TrySetEntity accepts it, and
                // in the session-scoped AdHocCache otherwise, so nothing cached there outlives the
                // replaced aliases.
                if (!StaticSharedStorage.TrySetEntity("dataSourceAliasesLower", null))
                {
                    AdHocCache.SetValue(Scope.Session, "dataSourceAliasesLower", null);
                }
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static NameDistinctValueCollection FieldAliases
        {
            get
            {
                // When nothing of this type is stored, an empty collection is stored and returned
                // through SetValueInternal.
                return GetValue("FieldAliases") as NameDistinctValueCollection ?? 
                    SetValueInternal("FieldAliases", new NameDistinctValueCollection());
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FieldAliases", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("FieldAliases", value);
            }
        }

        [SettingsFormat("Other", SettingFormatParametr.Invisible)]
        public static NameDistinctValueCollection FilterAliases
        {
            get
            {
                // When nothing of this type is stored, an empty collection is stored and returned
                // through SetValueInternal.
                return GetValue("FilterAliases") as NameDistinctValueCollection ?? 
                    SetValueInternal("FilterAliases", new NameDistinctValueCollection());
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "FilterAliases", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("FilterAliases", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(false)]
        public static bool ShowDatabaseTypes
        {
            get
            {
                return (bool)GetValue("ShowDatabaseTypes");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDatabaseTypes", LogCommand.AddVariableBaseDesc, "value", value, true);
                // Each assignment of true widens FieldDropDownWidth by 100 pixels when that width
                // is in pixels, even if the setting was already true. Example: 200px becomes
                // 300px, and a second true makes it 400px. Assigning false does not shrink it, and
                // non-pixel widths are left alone.
                if (value)
                {
                    if (FieldDropDownWidth.Type == UnitType.Pixel)
                    {
                        // The int cast drops any fractional part of the current width before the
                        // 100 is added.
                        FieldDropDownWidth = Unit.Pixel((int)FieldDropDownWidth.Value + 100);
                    }
                }
                SetValue("ShowDatabaseTypes", value);
            }
        }

        [SettingsFormat("Features")]
        [SettingDefaultValue(false)]
        [SettingDefaultValue(6.5f, true)]
        public static bool ShowDistinct
        {
            get
            {
                return (bool)GetValue("ShowDistinct");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ShowDistinct", LogCommand.AddVariableBaseDesc, "value", value, true);
                SetValue("ShowDistinct", value);
            }
        }

        [SettingsFormat("Other")]
        [SettingDefaultValue("Teltera")]
        public static string ErrorTelteraReplacement
        {
            get
            {
                return (string)GetValue("ErrorTelteraReplacement");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "ErrorTelteraReplacement", LogCommand.AddStringValue, "value", value);
                SetValue("ErrorTelteraReplacement", value);
            }
        }

        [SettingsFormat("Email & Scheduling")]
        [SettingDefaultValue("{0}")]
        public static string EmailSubjectFormatString
        {
            get
            {
                return (string)GetValue("EmailSubjectFormatString");
            }
            set
            {
                Log.WriteToLog(LogArea.Settings, LogCommand.AddSettingSetterNote, "EmailSubjectFormatString", LogCommand.AddStringValue, "value", value);
                SetValue("EmailSubjectFormatString", value);
            }
        }

        #endregion
    }
}
