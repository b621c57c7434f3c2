/*
 * Serves one ASP.NET page that answers the report designer's background requests and renders
 * report output from query parameters rather than from markup. OnPreInit loads settings and
 * chooses whether a master page applies. OnLoad then tries a series of request handlers in a fixed
 * order: static resources, the web service layer, login, report copying, file downloads by fid,
 * and finally the switch on the p path (web grid, thumbnails, exports, commands, cache
 * maintenance, scheduler, diagnostics). Option lists come from static builders that return a
 * Hashtable of ListItemCollections keyed by option-group caption, with the empty key for the
 * ungrouped list. GetOptionsByPath turns those lists into JSON. Generated files and chart images
 * are stored through Add and fetched by a later request through Get, and the static Tasks map
 * tracks the response of each request that carries a taskId.
 */
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Webservices;
using Teltera.Controls;
using Teltera.Web.UI.HighCharts;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using AdHoc.Controls;
using ListItem = System.Web.UI.WebControls.ListItem;
using Table = Teltera.AdHoc.Database.Table;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Page whose output is built entirely in code. Theme and StyleSheetTheme are forced empty, so
	/// no theme from configuration or from code is ever applied to it.
	/// </summary>
	public class ResponseServer : Page
	{
		#region Properies

		/// <summary>
		/// Values of the p request parameter. They are compared after upper-casing with the
		/// invariant culture, so a client may send them in any case, for example "tablelist"
		/// matches TABLELIST.
		/// </summary>
		private const string PATH_FUNCTION_LIST = "FUNCTIONLIST";
		private const string PATH_FORMAT_LIST = "FORMATLIST";
		private const string PATH_PERIOD_LIST = "PERIODLIST";
		private const string PATH_OPERATOR_LIST = "OPERATORLIST";
		private const string PATH_DD_STYLE_LIST = "DRILLDOWNSTYLELIST";
		private const string PATH_EXPRESSION_TYPE_LIST = "EXPRESSIONTYPELIST";
		private const string PATH_SUBREPORT_LIST = "SUBREPORTSLIST";
		private const string PATH_TABLE_LIST = "TABLELIST";
		private const string PATH_VG_STYLE_LIST = "VGSTYLELIST";
		private const string PATH_USED_TABLE_LIST = "USEDTABLELIST";
		private const string PATH_COMBINED_COLUMN_LIST = "COMBINEDCOLUMNLIST";
		private const string PATH_EXISTENT_VALUES_LIST = "EXISTENTVALUESLIST";
		private const string PATH_EXISTENT_POPUP_VALUES_LIST = "EXISTENTPOPUPVALUESLIST";
		private const string PATH_REPORTNAME_LIST = "DASHREPORTSNAMES";
		private const string PATH_CUSTOM_CONTENT = "CUSTOMCONTENT";
		private const string PATH_WEB_GRID = "HTMLREPORT";
		private const string PATH_WEB_GRID_THUMBNAIL = "HTMLREPORTTHUMBNAIL";
		private const string PATH_NO_KEY = "NOKEY";
		private const string PATH_BLANK_CONTENT = "BLANK";
		/// <summary>
		/// Maps a client-supplied taskId to the HttpResponse of the request carrying it. OnLoad
		/// adds it with TryAdd, so a second request reusing an id keeps the first response.
		/// InvalidateTask removes the entry on most exit paths. The dictionary is static and
		/// concurrent, so all requests in the application domain share it.
		/// </summary>
		internal static ConcurrentDictionary<string, HttpResponse> Tasks = new ConcurrentDictionary<string, HttpResponse>();

        /// <summary>
        /// Prefix of the application-cache keys used by Add and Get. Both sides must agree on it,
        /// and generators stored under another prefix are not found.
        /// </summary>
        private const string ItemKeyPfx = "Teltera.AdHoc.ResponseServer.Item-";

		/// <summary>
		/// The getter always returns empty and the setter discards its value, so page theming
		/// cannot be switched on for this handler.
		/// </summary>
		public override string Theme
		{
			get { return string.Empty; }
			set
			{
			}
		}

		/// <summary>
		/// Same as Theme: the style sheet theme is always empty and assignments are ignored.
		/// </summary>
		public override string StyleSheetTheme
		{
			get { return string.Empty; }
			set
			{
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Stores a list under an upper-cased path in the LicStorage of the current provider
		/// instance, so that GetData, and through it the default branch of GetOptionsByPath, can
		/// serve it later. The storage is looked up in static shared storage first, then in the
		/// cache, and is created new when neither has one.
		/// </summary>
		public static void SetData(string path, ListItemCollection lic)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "SetData",
				LogCommand.AddVariableBaseDesc, "lic", lic, false,
				LogCommand.AddStringValue, "path", path);

			var storage = (StaticSharedStorage.Entity(AdHocContext.Storage.ProviderInstanceID) as LicStorage)
				?? (Teltera.AdHoc.Utility.FindCacheValue(AdHocContext.Storage.ProviderInstanceID) as LicStorage)
				?? new LicStorage();

			// Invariant upper-casing makes "myList" and "MYLIST" the same key. GetData applies the
			// same conversion when it reads.
			storage.SetData(path.ToUpper(CultureInfo.InvariantCulture), lic);
			// The storage is always written to application scope. If the static shared store
			// refuses it, it is also written to session scope so a later lookup through
			// FindCacheValue can still find it.
			AdHocCache.SetValue(Scope.Application, AdHocContext.Storage.ProviderInstanceID, storage);
			if (!StaticSharedStorage.TrySetEntity(AdHocContext.Storage.ProviderInstanceID, storage))
				AdHocCache.SetValue(Scope.Session, AdHocContext.Storage.ProviderInstanceID, storage);

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "SetData");
		}

		/// <summary>
		/// Returns null when there is no storage for this provider instance or no list under the
		/// path. Otherwise it wraps the list under the empty key, which WriteOptGroupsJson emits as
		/// the unnamed option group.
		/// </summary>
		public static Hashtable GetData(string path)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetData",
				LogCommand.AddStringValue, "path", path);

			var storage = (StaticSharedStorage.Entity(AdHocContext.Storage.ProviderInstanceID) as LicStorage)
				?? (Teltera.AdHoc.Utility.FindCacheValue(AdHocContext.Storage.ProviderInstanceID) as LicStorage);
			if (storage == null)
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetData",
					LogCommand.AddStringValue, "return", "null");
				return null;
			}

			ListItemCollection lic = storage.GetData(path.ToUpper(CultureInfo.InvariantCulture));
			Hashtable result = null;
			if (lic != null)
			{
				result = new Hashtable();
				result.Add(string.Empty, lic);
			}

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetData",
				LogCommand.AddVariableBaseDesc, "lic", lic, false);
			return result;
		}

		/// <summary>
		/// Registers a delegate under the upper-cased command name in the application-scoped
		/// "AdHocCommandsCache" table. ExecuteCommand reads the same table. OnLoad calls this on
		/// every request that gets past the login check, before any command is executed.
		/// </summary>
		public static void SetServerCommand(string command, SeverCommandDelegate delegat)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "SetServerCommand",
				LogCommand.AddStringValue, "command", command);

			var commandsCache =
                (Teltera.AdHoc.Utility.FindCacheValue("AdHocCommandsCache") as Hashtable)
				?? new Hashtable();
			// Indexer assignment replaces an existing entry, so registering the same name again,
			// as OnLoad does on each request, overwrites it instead of throwing.
			commandsCache[command.ToUpper(CultureInfo.InvariantCulture)] = delegat;
			
			AdHocCache.SetValue(Scope.Application, "AdHocCommandsCache", commandsCache);
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "SetServerCommand");
		}

		/// <summary>
		/// Validates the lk parameter and records the outcome only in the exit log note. A value
		/// made only of asterisks counts as success without parsing. Any other key must parse, must
		/// produce SQL from PrepareSqlCommand, and its license must not be fully expired.
		/// </summary>
		private static void TestSaveLicenseKey(NameValueCollection param)
		{
			// If lk is absent from the request, licenseKey is null and the Trim call below throws
			// a NullReferenceException.
			string licenseKey = param["lk"];
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "TestSaveLicenseKey",
				LogCommand.AddStringValue, "licenseKey", Utility.ConcealString(licenseKey));

			bool success = true;
			if (licenseKey.Trim() != "******************************")
			{
				LicenseKey lk = null;
				try
				{
					// Only ArgumentNullException and FormatException are caught. In both cases lk
					// stays null, so the SQL and expiry checks below are skipped and success stays
					// false.
					lk = LicenseKey.Parse(licenseKey);
				}
				catch (ArgumentNullException ex)
				{
					Log.WriteError("", ex);
					success = false;
				}
				catch (FormatException ex)
				{
					Log.WriteError("", ex);
					success = false;
				}

				if (lk != null)
				{
					IList _;
					string actualSql;
					// A null SQL text from PrepareSqlCommand counts as an invalid key. The list
					// output is not used.
					Driver.PrepareSqlCommand(out actualSql, out _, licenseKey);
					if (actualSql == null)
						success = false;
					else if (LicenseManager.InitializeLicensePrivate(lk).FullyExpired)
						success = false;
				}
			}

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "TestSaveLicenseKey",
				LogCommand.AddVariableBaseDesc, "success", success, true);
		}

		/// <summary>
		/// Builds a driver for the named server type and tries to connect, recording success only
		/// in the log. A missing connection string, or one made only of asterisks, is replaced by
		/// the configured string for that type. An unrecognised type leaves driver null and success
		/// false.
		/// </summary>
		private static void TestSaveConnectionString(NameValueCollection param)
		{
			string serverType = param["ServerType"];
			string connectionString = param["ConnectionString"];
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "TestSaveConnectionString",
				LogCommand.AddStringValue, "serverType", serverType,
				LogCommand.AddStringValue, "connectionString", Utility.ConcealString(connectionString));

			bool success = false;
			if (serverType != null)
			{
				Driver driver = null;
				// Only surrounding whitespace is removed. The match is case-sensitive, so
				// "sqlserver" is not recognised and leaves driver null.
				switch (serverType.Trim())
				{
					case "Db2":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.Db2ConnectionString;
						driver = new Db2Driver(connectionString);
						break;
					case "MySql":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.MySqlConnectionString;
						driver = new MySqlDriver(connectionString);
						break;
					case "Oracle":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.OracleConnectionString;
						driver = new OracleDriver(connectionString);
						break;
					case "SqlServer":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.SqlServerConnectionString;
						driver = new MSSQLDriver(connectionString);
						break;
				}

				if (driver != null)
				{
					try
					{
						driver.CheckConnection();
						success = true;
					}
					catch (Exception ex)
					{
						Log.WriteError(Log.AddStringValue("connectionString", Utility.ConcealString(connectionString)), ex);
						success = false;
					}
				}
			}
		    // When the active context driver is a fusion driver, its own connection check runs as
		    // well, and its result overwrites the result of the switch above.
		    if (AdHocContext.Driver is Teltera.Fusion.IFusionDriver)
		    {
		        try
		        {
		            AdHocContext.Driver.CheckConnection();
		            success = true;
		        }
		        catch (Exception ex)
		        {
		            Log.WriteError("", ex);
		            success = false;
		        }
		    }
		    Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "TestSaveConnectionString",
				LogCommand.AddVariableBaseDesc, "success", success, true);
		}

		/// <summary>
		/// Turns off response caching, then looks up the delegate that SetServerCommand stored
		/// under the upper-cased command name and invokes it with all request parameters. An
		/// unknown name does nothing. A missing commands table ends the method after logging.
		/// </summary>
		private static void ExecuteCommand(string command)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "ExecuteCommand",
				LogCommand.AddStringValue, "command", command);

            // Expires 0 and no-store keep browsers and proxies from reusing the output of a
            // command, which can differ on every call.
            HttpContext.Current.Response.Expires = 0;
            HttpContext.Current.Response.Cache.SetNoStore();
			
            var commandsCache = Teltera.AdHoc.Utility.FindCacheValue("AdHocCommandsCache") as Hashtable;
            if (commandsCache == null)
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "ExecuteCommand",
					LogCommand.AddStringValue, "commandsCache", "null");
				return;
			}

			var cm = commandsCache[command.ToUpper(CultureInfo.InvariantCulture)] as SeverCommandDelegate;
			if (cm!=null)
				cm(HttpContext.Current.Request.Params);
            Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "ExecuteCommand");
		}

        /// <summary>
        /// Decides whether a schema object appears in the table drop-down. The checks run in a
        /// fixed order and the first decisive one wins. Virtual tables, when all virtual sources
        /// are shown, depend only on user permissions. Plain tables are hidden in views-only mode.
        /// Stored procedures are hidden when no visible-source set exists. The saved-reports table
        /// is hidden. Any other table must be in the visible set and must not match the filter
        /// regex.
        /// </summary>
        internal static bool IsTableVisible(Table table,
            HashSet<string> visibleDatasourcesDict, string tableFilterRegex,
            string savedReportsSchemaName, string savedReportsTableName,
            bool viewsOnly, bool showAllVirtualDatasources,
            bool checkUserPermission, string currentUserName, bool currentUserIsAdmin, string[] currentUserRoles)
        {
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "IsTableVisible",
                LogCommand.AddTableData, "table", table, true);

            // This branch returns before the views-only, saved-reports and regex checks, so
            // permissions alone decide these tables.
            if (table.Virtual && showAllVirtualDatasources)
            {
                Log.WriteToLog(
                    LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "IsTableVisible",
                    LogCommand.AddStringValue, "return0", "true");

                return table.IsAvailableTo(checkUserPermission, currentUserName, currentUserIsAdmin, currentUserRoles);
            }

            if (table.Type == TableType.Table && viewsOnly)
            {
                Log.WriteToLog(
                    LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "IsTableVisible",
                    LogCommand.AddStringValue, "return1", "false");
                return false;
            }

            if (table.Type == TableType.StoredProcedure && visibleDatasourcesDict == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(savedReportsTableName))
            {
                // An empty configured schema hides every table with that name in any schema. When
                // a schema is given, both parts must match. For example, with "dbo" and "Reports"
                // configured, "sales"."Reports" stays visible.
                if ((table.Name == savedReportsTableName && string.IsNullOrEmpty(savedReportsSchemaName))
                    || (table.Name == savedReportsTableName && table.Schema == savedReportsSchemaName))
                {
                    Log.WriteToLog(
                        LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "IsTableVisible",
                        LogCommand.AddStringValue, "return2", "false");
                    return false;
                }
            }

            // Whether the table is listed in the visible set is checked against its schema, its
            // bare name and its full name.
            bool isVisible = DatabaseToolkit.ContainsTableName(
                visibleDatasourcesDict, table.Schema, table.Name, table.FullName);

            // The regex works as an exclusion list. It is matched case-insensitively against the
            // bare table name, and a match hides the table. For example, "^tmp" hides "TmpOrders".
            bool isNotTableNameFilter = string.IsNullOrEmpty(tableFilterRegex) ||
                                        !Regex.IsMatch(table.Name, tableFilterRegex, RegexOptions.IgnoreCase);

            if (isVisible && isNotTableNameFilter)
            {
                Log.WriteToLog(
                    LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "IsTableVisible",
                    LogCommand.AddStringValue, "return3", "true");
                return true;
            }

            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "IsTableVisible",
                LogCommand.AddStringValue, "return", "false");
            return false;
        }

        /// <summary>
        /// Rewrites the captions of items that share a caption into "second-to-last part.last part"
        /// of their value, so that same-named objects from different schemas can be told apart.
        /// Items whose value does not split into more than one part keep their caption.
        /// </summary>
        private static void DeDupItems(List<ListItem> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Brackets, double quotes, backticks and spaces are trimmed from both ends, then
                // the value is split on the three quoted separators. For example, "[dbo].[Orders]"
                // becomes "dbo].[Orders", which splits on "].[" into "dbo" and "Orders", giving
                // the caption "dbo.Orders".
                var splittedByEntityName = DatabaseToolkit.SplitEntityName(
                    items[i].Value.Trim(new[] { '[', ']', '"', '`', ' ' }),
                    new[] {"].[", "\".\"", "`.`"});

                if (splittedByEntityName.Length > 1)
                {
                    items[i].Text = splittedByEntityName[splittedByEntityName.Length - 2]
                        + "." + splittedByEntityName[splittedByEntityName.Length - 1];
                }
            }
        }

        /// <summary>
        /// Builds the table drop-down. It starts with a "..." item, then adds each visible table
        /// with its alias (looked up by name, then by full name) or its name, plus " (SP)" for
        /// stored procedures. Items whose captions collide are handed to DeDupItems. The result
        /// holds one list under the empty key.
        /// </summary>
        internal static Hashtable GetTableList()
        {
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetTableList");

            var dsAliases = AdHocSettings.DataSourceAliases;
            bool viewsOnly = AdHocSettings.ViewsOnly;
            HashSet<string> visibleDataSourcesDict = AdHocSettings.VisibleDataSourcesDict;
            string tableFilterRegex = AdHocSettings.TableFilterRegex;
            string savedReportsSchemaName = "", savedReportsTableName = "";
            bool showAllVds = AdHocSettings.ShowAllVirtualDatasources;

            // The saved-reports table name is only known for a database-backed config. With any
            // other config both names stay empty, so IsTableVisible hides nothing for that reason.
            if (AdHocSettings.AdHocConfig is DatabaseAdHocConfig)
            {
                Driver.GetClearSchemaObjectName(
                    (AdHocSettings.AdHocConfig as DatabaseAdHocConfig).SavedReportsTable, '"',
                    out savedReportsSchemaName, out savedReportsTableName);
            }

            IEnumerable<Table> tables;
            // The schema's table read lock is held while the visibility query is set up over all
            // tables.
            using (AdHocContext.Driver.DatabaseSchema.ReadLockTables)
            {
                tables = AdHocContext.Driver.DatabaseSchema.Tables.AllValues.Cast<Table>()
                    .Where(table => IsTableVisible(table, visibleDataSourcesDict,
                        tableFilterRegex,
                        savedReportsSchemaName, savedReportsTableName,
                        viewsOnly, showAllVds,
                        AdHocSettings.CheckUserPermission, AdHocSettings.CurrentUserName,
                        AdHocSettings.CurrentUserIsAdmin, AdHocSettings.CurrentUserRoles));
            }

            ListItemCollection lic = new ListItemCollection();
            lic.Add(new ListItem("...", "..."));

            // allItems remembers the first item for each caption. When a second item with the same
            // caption appears, a list holding both is created. Further ones are appended to that
            // list. For example, three tables captioned "Orders" produce one list of three items.
            var allItems = new Dictionary<string, ListItem>();
            var preliminaryDuplicates = new Dictionary<string, List<ListItem>>();
            foreach (Table table in tables)
            {
                ListItem li = new ListItem();
                li.Value = table.FullName;
                var name = dsAliases[table.Name]
                    ?? dsAliases[table.FullName] ?? table.Name;

                li.Text = name +
                    (table.Type == TableType.StoredProcedure
                        ? " (SP)"
                        : "");

                lic.Add(li);

                ListItem foundItem;
                if (!allItems.TryGetValue(li.Text, out foundItem))
                {
                    allItems.Add(li.Text, li);
                }
                else
                {
                    List<ListItem> duplicatedItems;
                    if (!preliminaryDuplicates.TryGetValue(li.Text, out duplicatedItems))
                    {
                        duplicatedItems = new List<ListItem>();
                        preliminaryDuplicates.Add(li.Text, duplicatedItems);
                        // The first holder of the caption is added only when the duplicate list is
                        // created, so it appears in the list exactly once.
                        duplicatedItems.Add(foundItem);
                    }

                    duplicatedItems.Add(li);
                }
            }

            // The lists hold the same ListItem objects that are in lic, so DeDupItems changes the
            // captions the client will receive.
            foreach (var entry in preliminaryDuplicates)
            {
                DeDupItems(entry.Value);
            }

            Hashtable hash = new Hashtable(1);
            hash.Add(string.Empty, lic);

            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetTableList");
            return hash;
        }

		/// <summary>
		/// Defaults for the plain column list: a leading blank item, no join-field rules, no
		/// default type group, the ShowTableNames setting, and no expression item.
		/// </summary>
		internal static Hashtable GetColumnList(string[] tableNames)
        {
            return GetColumnList(tableNames, true, false, StandardAggregateFunctionKey.NONE,
                AdHocSettings.ShowTableNames, false);
        }

        /// <summary>
        /// Returns one option group per resolved table, keyed by its caption, plus an empty-key
        /// group that holds only the optional "..." item. A table parameter may carry a suffix
        /// after '*' that separates repeated uses of the same table. Columns are dropped by the
        /// hidden-column list, the tenant field rule, and the rules of the active mode: join
        /// fields, filter list, or plain column list.
        /// </summary>
        public static Hashtable GetColumnList(string[] tableNames, bool includeBlank,
           bool joinFields, string defaultAdvancedTypeGroup, bool showTableNames, bool addExpression, bool forFilterList = false)
        {
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetColumnList",
                LogCommand.AddStringArrayBaseDesc, "tableNames", tableNames, true, true,
                LogCommand.AddVariableBaseDesc, "includeBlank", includeBlank, true,
                LogCommand.AddVariableBaseDesc, "joinFields", joinFields, true,
                LogCommand.AddVariableBaseDesc, "defaultAdvancedTypeGroup", defaultAdvancedTypeGroup, true,
                LogCommand.AddVariableBaseDesc, "showTableNames", showTableNames, true,
                LogCommand.AddVariableBaseDesc, "forFilterList", forFilterList, true);

            ListItemCollection lic = new ListItemCollection();
            Hashtable hash = new Hashtable(1);
            hash.Add(string.Empty, lic);
            bool defaultSelected = false;

            if (includeBlank)
                lic.Add(new ListItem("...", "..."));

            // With no table names, the caller gets only the empty-key group, which holds "..."
            // when includeBlank is set.
            if (tableNames == null)
                return hash;

            var dbSchema = AdHocContext.Driver.DatabaseSchema;
            List<Tuple<Table, string>> tables = new List<Tuple<Table, string>>();

            using (dbSchema.ReadLockTables)
            {
                foreach (string tableName in tableNames)
                {
                    if (!string.IsNullOrEmpty(tableName))
                    {
                        // The text before the first '*' is the schema lookup key. Names not found
                        // in the schema are skipped without any entry.
                        string name = tableName.Split(new char[] { '*' })[0];
                        Table table = dbSchema.Tables[name];
                        if (table != null)
                        {
                            tables.Add(new Tuple<Table, string>(table, tableName));
                        }
                    }
                }
            }

            AliasesCollection DataSourceAliases = AdHocSettings.DataSourceAliases;
            Hashtable hiddenColumns = AdHocSettings.HiddenColumnsLower;
            bool hideNonIndexedColumns = !AdHocSettings.ShowNonIndexedJoinFields;
            AdHocConfig adHocConfig = AdHocSettings.AdHocConfig;
            string hiddenFieldsRegEx = AdHocSettings.FieldsRegex;
            string hiddenJoinFieldsRegEx = AdHocSettings.JoinFieldRegex;
            string tenantField = AdHocSettings.TenantField;
            // Despite its name, a true value here means the tenant field is removed from the list.
            // It is true when a tenant field is configured and the settings say not to show it.
            bool includeTenantField = !AdHocSettings.ShowTenantField && !string.IsNullOrEmpty(tenantField);
            bool showDbType = AdHocSettings.ShowDatabaseTypes;
            bool needSorting = AdHocSettings.SortColumnNames;
            // Without table names only the alias, placeholder {1}, is shown. With them, the
            // configured format may also place the group caption through {0}.
            string columnFormat = AdHocSettings.ShowTableNames ? AdHocSettings.ColumnWithTableFormat : "{1}";

            foreach (var dc in tables)
            {
                Table table = dc.Item1;
                string tableName = dc.Item2;

                var ds = DataSourceAliases[table.Name] ?? DataSourceAliases[table.FullName];
                if (ds == null)
                    ds = table.Name;
                string optGroupText = ds;

                string optGroupValue = table.Name;
                // The suffix after '*' decides the group caption and value. When the parameter
                // contains the table name and the suffix parses as an integer, it is appended
                // directly: "[dbo].[Orders]*2" gives "Orders2" for both. Otherwise " - suffix" is
                // appended to the caption and the value becomes the bare suffix, for example
                // caption "Orders - o1" and value "o1".
                if (tableName.Contains("*"))
                {
                    string index = tableName.Split(new char[] { '*' })[1];
                    int intIndex;

                    if (tableName.Contains(optGroupValue) && int.TryParse(index, out intIndex))
                    {
                        optGroupText += index;
                        optGroupValue += index;
                    }
                    else
                    {
                        optGroupText += " - " + index;
                        optGroupValue = index;
                    }
                }

                lic = new ListItemCollection();
                // Hashtable.Add throws ArgumentException if two resolved tables end up with the
                // same group caption.
                hash.Add(optGroupText, lic);

                foreach (Column column in table.Columns.AllValues)
                {
                    // Computed for every column because it is used twice: to drop the column in
                    // filter-list mode and to tag the item with prohibitedInFilters in the other
                    // modes.
                    bool prohibitedInFilters = !adHocConfig.IsFieldAllowedInFilters(column.FullName, column.Name);
                    bool needToRemoveFromList = false;

                    // The hidden-columns list overrides every other rule in every mode.
                    if (Teltera.AdHoc.Utility.HashtableContainsColumnKey(hiddenColumns, column))
                    {
                        needToRemoveFromList = true;
                    }
                    else
                    {
                        if (includeTenantField)
                        {
                            if (column.Name == tenantField || column.FullName == tenantField)
                            {
                                needToRemoveFromList = true;
                                // The jump skips the mode-specific rules below, because the tenant
                                // field is removed whatever the mode.
                                goto skipColumnFiltering;
                            }
                        }

                        if (joinFields) // if it is filter for join condition
                        {
                            if (hideNonIndexedColumns
                                && !column.Indexed) // we need to hide this column
                            {
                                needToRemoveFromList = true;
                            }

                            else if (!string.IsNullOrEmpty(hiddenJoinFieldsRegEx) // we should check config set up of prohibition
                                     && Regex.IsMatch(column.Name, hiddenJoinFieldsRegEx, RegexOptions.IgnoreCase))
                            {
                                needToRemoveFromList = true;
                            }
                        }
                        else if (forFilterList)
                        {
                            if (prohibitedInFilters)
                            {
                                needToRemoveFromList = true;
                            }
                        }
                        else // if it is filter for column
                        {
                            // In plain column mode only the general field regex applies. It is
                            // matched case-insensitively against the bare column name.
                            if (!string.IsNullOrEmpty(hiddenFieldsRegEx) // hiding for all fields
                                && Regex.IsMatch(column.Name, hiddenFieldsRegEx, RegexOptions.IgnoreCase))
                            {
                                needToRemoveFromList = true;
                            }
                        }
                    }

                skipColumnFiltering:
                    if (!needToRemoveFromList)
                    {
                        // For suffixed tables the value gets "'" plus the group value appended,
                        // for example "<column full name>'Orders2". This lets the client tell
                        // which instance of a repeated table a column belongs to.
                        ListItem li = new ListItem()
                        {
                            Value = column.FullName + (tableName.Contains("*") ? "'" + optGroupValue : string.Empty)
                        };

                        li.Attributes["dataType"] = column.SqlType.ToString();
                        li.Attributes["dataTypeGroup"] = Utility.GetSqlTypeGroup(column.SqlType).ToString();
                        li.Attributes["optgroup"] = optGroupText;

                        // Only the first column, across all tables, whose type group equals
                        // defaultAdvancedTypeGroup is marked as default. defaultSelected is never
                        // reset between tables.
                        if (!defaultSelected && defaultAdvancedTypeGroup != StandardAggregateFunctionKey.NONE
                            && li.Attributes["dataTypeGroup"] == defaultAdvancedTypeGroup)
                        {
                            li.Attributes["default"] = "true";
                            defaultSelected = true;
                        }

                        // In filter-list mode the filter alias takes priority. Otherwise, or when
                        // there is no filter alias, the field alias is used. The column name is
                        // passed as its fallback.
                        string filterListAlias = FiltersToolkit.GetFilterAlias(column.Name, column.FullName);
                        string aliasFieldList = forFilterList ? filterListAlias : null;

                        aliasFieldList = aliasFieldList
                            ?? FieldsToolkit.GetFieldAlias(
                                column.Name, column.FullName, // aliases can be set for table-dependent fields, so full name is used
                                column.Name);

                        if (!string.IsNullOrEmpty(filterListAlias))
                        {
                            li.Attributes.Add("filterListAlias", filterListAlias);
                        }

                        if (prohibitedInFilters)
                        {
                            li.Attributes.Add("prohibitedInFilters", "true");
                        }

                        li.Text = string.Format(columnFormat, optGroupText, aliasFieldList);

                        if (showDbType)
                        {
                            li.Text += " (" + column.NativeType + ")";
                        }
                        // The placeholder token is turned back into a dot after formatting, so it
                        // affects the alias and the database-type suffix alike.
                        li.Text = li.Text.Replace("_INTERNALDOTCHAR_", ".");

                        lic.Add(li);
                    }
                }

                // Sorting happens per table group. The empty-key blank group is never sorted here.
                // Sort(ref) refills the same collection object, so the Hashtable entry reflects
                // the new order.
                if (needSorting)
                    Sort(ref lic);
            }
            
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetColumnList");
            return hash;
        }

        /// <summary>
        /// Lists the tables used by the designer, all in the empty-key group. The value is the
        /// table's full name, so repeated uses of a table share a value and differ only in their
        /// captions.
        /// </summary>
        public static Hashtable GetUsedTablesList(string[] tableNames)
        {
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetUsedTablesList",
                LogCommand.AddStringArrayBaseDesc, "tableNames", tableNames, true, true);
            var lic = new ListItemCollection();
            var hash = new Hashtable(1);
            hash.Add(string.Empty, lic);
            var dbSchema = AdHocContext.Driver.DatabaseSchema;
            List<Tuple<Table, string>> tables = new List<Tuple<Table, string>>();

            using (dbSchema.ReadLockTables)
            {
                foreach (string tableParam in tableNames)
                {
                    if (!string.IsNullOrEmpty(tableParam))
                    {
                        string tableName = tableParam.Split(new char[] { '*' })[0];
                        Table table = dbSchema.Tables[tableName];
                        if (table != null)
                        {
                            tables.Add(new Tuple<Table, string>(table, tableParam));
                        }
                    }
                }
            }

            foreach (var dc in tables)
            {
                Table table = dc.Item1;
                string tableParam = dc.Item2;
                var alias = AdHocSettings.DataSourceAliases[table.Name] ?? AdHocSettings.DataSourceAliases[table.FullName];
                if (alias == null)
			    {
				    alias = table.Name;
			    }
                string text = alias;
                string tableName = table.Name;
                if (tableParam.Contains("*"))
                {
                    // The suffix is appended directly only when it is a single digit right after
                    // '*'. For example, "Orders*3" gives "Orders3", while "Orders*12" gives
                    // "Orders - 12", unlike GetColumnList, where int.TryParse would give
                    // "Orders12".
                    if (tableParam.Contains(tableName) && char.IsNumber(tableParam[tableParam.Length - 1]) && (tableParam[tableParam.Length - 2] == '*'))
                    {
                        text = text + tableParam.Split(new char[] { '*' })[1];
                    }
                    else
                    {
                        text = text + " - " + tableParam.Split(new char[] { '*' })[1];
                    }
                }
                ListItem li = new ListItem();
                li.Value = table.FullName;
                li.Text = text;
                lic.Add(li);
            }
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote,
                "ResponseServer", "GetUsedTablesList");
            return hash;
        }

        /// <summary>
        /// Same as the full overload with no explicit filter collection, so filters come from the
        /// report set or from the request.
        /// </summary>
        internal static DataTable GetExistentValuesListWithPreviosFilters(string fullColumnName, int maxRowCount,
             ReportSet reportSet, Report targetReport)
        {
            return GetExistentValuesListWithPreviosFilters(fullColumnName, maxRowCount, reportSet, targetReport, null);
        }

        /// <summary>
        /// Builds a throwaway distinct report set that selects only the target column and runs it,
        /// returning the values the column still takes under the joins and the filters before it.
        /// Joins come from the passed report set, then are replaced by tblN, taN, jnN, lclmN, rclmN
        /// and aopN parameters when tbl0 names a table. Filters come from filtersConfiguration,
        /// from the report set, or from fcN, foN, fvlN and fvrN parameters. Returns null when the
        /// query fails.
        /// </summary>
        internal static DataTable GetExistentValuesListWithPreviosFilters(string fullColumnName, int maxRowCount,
            ReportSet reportSet, Report targetReport, FilterCollection filtersConfiguration)
        {
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetExistentValuesListWithPreviosFilters",
                LogCommand.AddVariableBaseDesc, "maxRowCount", maxRowCount, true, true,
                LogCommand.AddStringValue, "fullColumnName", fullColumnName,
                LogCommand.AddReportSetData, "reportSet", reportSet,
                LogCommand.AddFilterCollectionData, "filtersConfiguration", filtersConfiguration, true);

            // prepare data source
            ReportSet rs = new ReportSet();
            // Distinct makes each value appear once in the result.
            rs.Distinct = true;
            Report report = rs.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);

            bool joiningProcessed = true;
            int i = 0;

            if (reportSet != null)
            {
                // Filters are taken from the report set only when the caller gave none and the
                // request carries no fc0 filter rows. A report set of non-default type uses the
                // dashboard's common filters of the current report set.
                if (filtersConfiguration == null
                    && HttpContext.Current.Request.Params["fc0"] == null)
                {
                    FilterCollection filters = reportSet.ReportSetType != default(ReportSetType)
                         ? FiltersToolkit.GetDashboardCommonFilters(AdHocContext.CurrentReportSet) : reportSet.Filters;
                    if (filters.Count > 0)
                    {
                        filtersConfiguration = new FilterCollection();
                        // The filters are copied by writing them to XML and reading that into a
                        // new collection.
                        filtersConfiguration.ReadXml(filters.WriteXml());
                    }
                }
                // Join sources, in order of preference: the report set's own joins, then the
                // target report's joins, then, when there is no target report, those of the first
                // subreport that has any.
                JoinedTableCollection joinedTables = new JoinedTableCollection();
                if (reportSet.JoinedTables.Count > 0)
                {
                    joinedTables = reportSet.JoinedTables; // single
                }
                else if (targetReport != null)
                {
                    if (targetReport.JoinedTables.Count > 0)
                    {
                        joinedTables = targetReport.JoinedTables;
                    }
                }
                else
                {
                    // dashboard or multireports: look thru reports
                    foreach (Report subreport in reportSet.Reports.All)
                    {
                        if (subreport.JoinedTables.Count > 0)
                        {
                            joinedTables = subreport.JoinedTables;
                            break;
                        }
                    }
                }

                // Each join is rebuilt field by field into a new JoinedTable and added to the
                // temporary set.
                foreach (JoinedTable table in joinedTables)
                {
                    JoinedTable joinTable = new JoinedTable();

                    joinTable.TableName = table.TableName;
                    joinTable.JoinType = table.JoinType;
                    joinTable.LeftConditionColumn = table.LeftConditionColumn;
                    joinTable.RightConditionColumn = table.RightConditionColumn;
                    joinTable.RightConditionTable = table.RightConditionTable;
                    joinTable.Alias = table.Alias;
                    joinTable.RightAlias = table.RightAlias;
                    joinTable.AdditionalConstraints = table.AdditionalConstraints;
                    rs.JoinedTables.Add(joinTable);
                }
            }

            // join Tables if need
            if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["tbl0"])
                && HttpContext.Current.Request.Params["tbl0"] != "-1") // (-1) reports
            {
                rs.JoinedTables = new JoinedTableCollection();
            }

            // With nulls=1 or nulls=true, multi-table unions below are joined FULL_OUTER so rows
            // missing on either side still give values.
            bool allowNulls = HttpContext.Current.Request.Params["nulls"] == "1"
                || HttpContext.Current.Request.Params["nulls"] == "true";
            while (joiningProcessed)
            {
                string tableFullName = HttpContext.Current.Request.Params["tbl" + i];

                if (tableFullName != null)
                {
                    if (tableFullName != "-1") // (-1) reports
                    {
                        // A tbl parameter holding several quote-separated tables is treated as a
                        // union. The driver builds all the joins and the loop ends after this row.
                        var tables = DatabaseToolkit.SplitTablesFromDesignerParam(tableFullName, new[] { '\'' }, true, -1);
                        if (tables.Length > 1) // not main table but union
                        {
                            rs.JoinedTables = AdHocContext.Driver.CreateJoinedTablesList(tables, rs);
                            rs.JoinedTables.AllowNulls = allowNulls;
                            if (allowNulls)
                            {
                                foreach (var join in rs.JoinedTables)
                                {
                                    join.JoinType = JoinType.FULL_OUTER;
                                }
                            }

                            joiningProcessed = false;
                            continue;
                        }

                        JoinedTable joinTable = new JoinedTable();

                        // adding main table
                        joinTable.TableName = tableFullName;

                        string tableAlias = HttpContext.Current.Request.Params["ta" + i];
                        // The client may send the literal text "undefined" for a missing alias. It
                        // is stored as an empty alias.
                        if (tableAlias == "undefined") { tableAlias = ""; }
                        joinTable.Alias = tableAlias;
                        string joinType = HttpContext.Current.Request.Params["jn" + i];
                        string leftConditionColumn = HttpContext.Current.Request.Params["lclm" + i];
                        string rightConditionColumn = HttpContext.Current.Request.Params["rclm" + i];
                        string rightAlias = "";
                        if (i > 0)
                        {
                            // For joined rows, the right column may carry "'alias" after its last
                            // ']'. For example, "[dbo].[Orders].[Id]'o2" becomes the column
                            // "[dbo].[Orders].[Id]" with the right alias "o2".
                            int dlfi = rightConditionColumn.IndexOf("'", rightConditionColumn.LastIndexOf("]", StringComparison.Ordinal), StringComparison.Ordinal);

                            if (dlfi > 0)
                            {
                                rightAlias = rightConditionColumn.Substring(dlfi + 1);
                                rightConditionColumn = rightConditionColumn.Substring(0, dlfi);
                            }

                            // adding join tables
                            if (joinType != null && joinType != "...")
                            {
                                joinTable.JoinType = (JoinType)Enum.Parse(typeof(JoinType), joinType);
                                joinTable.LeftConditionColumn = leftConditionColumn;
                                if (rightConditionColumn != null)
                                {
                                    joinTable.RightConditionColumn = rightConditionColumn;
                                    joinTable.RightAlias = rightAlias;
                                    // The right-hand table is not sent by the client. It is
                                    // derived from the schema column that the right condition
                                    // names.
                                    Column rightColumn = AdHocContext.Driver.DatabaseSchema.FindColumn(rightConditionColumn);
                                    joinTable.RightConditionTable = rightColumn.Table.FullName;
                                }
                            }
                        }


                        // adding additional join constraint, if any
                        if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["aop" + i]))
                        {
                            rs.JoinedTables[rs.JoinedTables.Count - 1].AddAdditionalConstraint(
                                                leftConditionColumn,
                                                rightConditionColumn,
                                                (ConditionOperator)Enum.Parse(typeof(ConditionOperator), HttpContext.Current.Request.Params["aop" + i]));
                        }
                        else
                        {
                            rs.JoinedTables.Add(joinTable);
                        }
                    }
                    else
                    {
                        // reports
                        joiningProcessed = false;
                        // In reports mode, the named report set replaces the temporary one. Its
                        // filters and the fields of its detail part are cleared, and a detail part
                        // is created when none exists.
                        var reportName = Utility.ReportName;

                        if (!string.IsNullOrEmpty(reportName))
                        {
                            rs = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
                            if (rs != null)
                            {
                                rs.Filters.Clear();
                                Report r = rs.ExistingDetailOrNull ?? rs.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
                                r.Fields.Clear();
                            }
                        }
                    }
                }
                else
                {
                    joiningProcessed = false;
                }
                i++;
            }

            // prepare filter
            bool calcFieldDetected = false;
            if (filtersConfiguration != null)
            {
                // The row index is 1-based. Without custom filter logic only the filters above the
                // row being edited pass: forRowIndex=3 lets filters 0 and 1 through. If any filter
                // already uses the target column, every filter is considered, and the loop below
                // stops at that column.
                int filtersToPass = filtersConfiguration.Count; // the order of filters is important
                if (string.IsNullOrEmpty(filtersConfiguration.FilterLogicValue)
                    && !string.IsNullOrEmpty(HttpContext.Current.Request.Params["forRowIndex"]))
                {
                    int forRowIndex;
                    if (int.TryParse(HttpContext.Current.Request.Params["forRowIndex"], out forRowIndex))
                    {
                        forRowIndex--;
                        if (filtersConfiguration.Any(f => f.Column == fullColumnName))
                        {
                            forRowIndex = filtersConfiguration.Count; // take all possible filters
                        }
                        filtersToPass = forRowIndex;
                    }
                }

                for (int j = 0; j < filtersToPass; j++)
                {
                    report.Filters.Add(filtersConfiguration[j]);

                    if (filtersConfiguration[j].GetCalcField(rs) != null)
                        calcFieldDetected = true;

                    // The filter on the target column itself is made always true with "(1=1)" so
                    // it does not limit its own value list. Without custom logic, no later filters
                    // are added.
                    if (filtersConfiguration[j].Column == fullColumnName) // skip filter with the same column
                    {
                        filtersConfiguration[j].SqlOverride = "(1=1)";
                        if (string.IsNullOrEmpty(filtersConfiguration.FilterLogicValue)) // the order of filters is important
                            break;
                    }
                }
                report.Filters.FilterLogicValue = filtersConfiguration.FilterLogicValue;
            }
            else
            {
                // take all filter levels from the client if custom collection is not set
                i = 0;
                joiningProcessed = true;
                string logicValue = HttpContext.Current.Request.Params["filterLogic"];
                if (!string.IsNullOrEmpty(logicValue))
                {
                    report.Filters.FilterLogicValue = logicValue;
                }
                while (joiningProcessed)
                {
                    string column = HttpContext.Current.Request.Params["fc" + i];
                    if (column != null)
                    {
                        string operation = HttpContext.Current.Request.Params["fo" + i];
                        string valueL = HttpContext.Current.Request.Params["fvl" + i];
                        string valueR = HttpContext.Current.Request.Params["fvr" + i];
                        if(!string.IsNullOrEmpty(valueL))
                        {
                            // Values arrive with "&" encoded as "%26" and are decoded here.
                            valueL = valueL.Replace("%26","&");
                        }
                        if (!string.IsNullOrEmpty(valueR))
                        {
                            valueR = valueR.Replace("%26", "&");
                        }
                        Filter newFilter = new Filter();
                        // A column of the form "column'alias" is split so the filter can target a
                        // specific instance of a repeated table.
                        var split = DatabaseToolkit.SplitTablesFromDesignerParam(
                            column, new[] { '\'' }, true, 2);

                        string aliasTable = null;
                        if (split.Length > 1)
                        {
                            column = split[0];
                            aliasTable = split[1];
                        }

                        newFilter.AliasTable = aliasTable;

                        // Calc-field filters are identified by the text after the prefix, and the
                        // matching field is attached further down.
                        if (column.StartsWith(Filter.CalcFieldPrefix))
                        {
                            newFilter.CalcFieldId = column.Substring(Filter.CalcFieldPrefix.Length);
                            calcFieldDetected = true;
                        }
                        else
                        {
                            newFilter.Column = column;
                        }

                        if (operation != null)
                        {
                            // The operator text may carry a "Not" prefix and a "Field" suffix. For
                            // example, "NotEqualsField" sets Not and FieldFilter and leaves
                            // "Equals" to parse as the operator.
                            if (operation.StartsWith("Not"))
                            {
                                newFilter.Not = true;
                                operation = operation.Substring(3, operation.Length - 3);
                            }

                            if (operation.EndsWith("Field"))
                            {
                                newFilter.FieldFilter = true;
                                operation = operation.Substring(0, operation.Length - 5);
                            }

                            newFilter.Operator = (OperatorTypes)Enum.Parse(typeof(OperatorTypes), operation);
                        }

                        OperatorTypes curOperator = newFilter.Operator;
                        // curOperator only decides how the values below are read. A field-to-field
                        // Equals, GreaterThan or LessThan, when fields are offered as a drop-down,
                        // takes its value the way Equals_Select does, while newFilter.Operator
                        // keeps the parsed value.
                        if (newFilter.FieldFilter && AdHocSettings.ShowFieldAsValueDropDown)
                        {
                            if (curOperator == OperatorTypes.Equals || curOperator == OperatorTypes.GreaterThan || curOperator == OperatorTypes.LessThan)
                            {
                                curOperator = OperatorTypes.Equals_Select;
                            }
                        }

                        // Date values typed in the user's locale are converted to US form. The two
                        // calendar operators treat them as dates.
                        if (newFilter.GetExpectedValueType(rs) == typeof(DateTime))
                        {
                            bool isDate = curOperator == OperatorTypes.BetweenTwoDates || curOperator == OperatorTypes.EqualsCalendar;
                            valueL = DateTimeToolkit.DateLocToUs(valueL, isDate);
                            valueR = DateTimeToolkit.DateLocToUs(valueR, isDate);
                        }

                        // Two-value operators fill Values[0] and Values[1]. Text-area values are
                        // analysed for pasted lists. Operators not listed here leave the value
                        // unset.
                        switch (curOperator)
                        {
                            case OperatorTypes.Equals_TextArea:
                                newFilter.Value = Utility.AnalyzeForCopyPaste(valueL, newFilter.DbColumn != null && newFilter.DbColumn.SqlType == SqlType.DateTime);
                                break;
                            case OperatorTypes.Equals:
                            case OperatorTypes.EqualsCalendar:
                            case OperatorTypes.Like:
                            case OperatorTypes.BeginsWith:
                            case OperatorTypes.EndsWith:
                            case OperatorTypes.LessThan:
                            case OperatorTypes.GreaterThan:
                            case OperatorTypes.LessThanNot:
                            case OperatorTypes.GreaterThanNot:
                            case OperatorTypes.LessThan_DaysOld:
                            case OperatorTypes.GreaterThan_DaysOld:
                            case OperatorTypes.Equals_DaysOld:
                            case OperatorTypes.EqualsPopup:
                            case OperatorTypes.Equals_Autocomplete:
                                newFilter.Value = valueL;
                                break;
                            case OperatorTypes.Between:
                                newFilter.Values.SetValue(valueL, 0);
                                newFilter.Values.SetValue(valueR, 1);
                                break;
                            case OperatorTypes.Equals_Select:
                            case OperatorTypes.Equals_Multiple:
                            case OperatorTypes.Equals_CheckBoxes:
                                newFilter.Value = valueL;
                                break;
                            case OperatorTypes.InTimePeriod:
                                newFilter.Value = valueL;
                                break;
                            case OperatorTypes.BetweenTwoDates:
                                newFilter.Values.SetValue(valueL, 0);
                                newFilter.Values.SetValue(valueR, 1);
                                break;
                        }

                        // Filters on other columns and calc-field filters are kept. A filter on
                        // the target column is replaced by an always-true filter, so the report
                        // keeps one filter per client row.
                        if ((newFilter.Column != null && newFilter.Column != fullColumnName) || !string.IsNullOrEmpty(newFilter.CalcFieldId))
                        {
                            report.Filters.Add(newFilter);
                        }
                        else
                        {
                            // skip filter with the same column
                            Filter ownFilter = new Filter();
                            ownFilter.SqlOverride = "(1=1)";
                            report.Filters.Add(ownFilter);
                        }
                    }
                    else
                    {
                        joiningProcessed = false;
                    }
                    i++;
                }
            }

            // needed field
            Field field = new Field(fullColumnName);
            // Sorting ascending gives the value list a stable order. Top limits the number of rows
            // returned.
            field.OrderType = OrderType.ASC; // to be able export (index) column
            field.Description = "Value";
            report.Fields.Add(field);
            report.Top = maxRowCount;

            //Loop through filter list and find calc field filters. Pass associated calcfields for filtering only
            if (calcFieldDetected == true)
            {
                HashSet<string> calcFieldGuidsAdded = new HashSet<string>();
                foreach (var filter in report.Filters)
                {
                    if (!string.IsNullOrEmpty(filter.CalcFieldId) && filter.Column == null) //This indicates chart filter or column was not detected in the dash report
                    {
                        //Find calcField
                        bool foundCalcField = false;
                        if (reportSet != null)
                        {
                            Report targetReportX = reportSet.ExistingDetailOrNull;
                            if (targetReportX != null)
                            {
                                for (int calcFieldIdx = 0; calcFieldIdx < targetReportX.Fields.Count; calcFieldIdx++)
                                {
                                    Field calcField = targetReportX.Fields[calcFieldIdx];
                                    if (calcField.GUID == filter.CalcFieldId && calcFieldGuidsAdded.Add(calcField.GUID))
                                    {
                                        report.Fields.Add(calcField);
                                        filter.SetCalcField(report.Fields[report.Fields.Count - 1]);

                                        //Pass extra consequent functions of calcfield
                                        for (int extraFunctionIdx = calcFieldIdx + 1;
                                            extraFunctionIdx < targetReportX.Fields.Count;
                                            extraFunctionIdx++)
                                        {
                                            Field extraFunction = targetReportX.Fields[extraFunctionIdx];
                                            if (extraFunction.Operator == FieldOperator.None)
                                                break;
                                            else
                                            {
                                                report.Fields.Add(extraFunction);
                                                calcFieldGuidsAdded.Add(extraFunction.GUID);
                                            }
                                        }

                                        foundCalcField = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (!foundCalcField)
                        {
                            filter.SqlOverride = "(1=1)";
                        }
                    }
                }

                // group by fields
                if (reportSet != null)
                {
                    // If the detail part groups by any field, those fields are added too and the
                    // target field, the first one added, is grouped as well, so the query stays
                    // consistent with the grouping.
                    Report detail = reportSet.ExistingDetailOrNull;
                    if (detail != null)
                    {
                        bool groupByPresented = false;
                        foreach (Field dataField in detail.Fields)
                        {
                            if (dataField.AggregateFunction.IsGroup)
                            {
                                if (calcFieldGuidsAdded.Add(dataField.GUID))
                                {
                                    report.Fields.Add(dataField);
                                }
                                groupByPresented = true;
                            }
                        }

                        if (groupByPresented)
                        {
                            report.Fields[0].AggregateFunctionKey = StandardAggregateFunctionKey.GROUP;
                        }
                    }
                }
            }


            string possibleValue = HttpContext.Current.Request.Params["possibleValue"];
            Log.WriteToLog(LogArea.ResponseServer, LogCommand.AddStringValue, "possibleValue", possibleValue);
            // possibleValue narrows the list to values beginning with what the user typed, through
            // an extra BeginsWith filter.
            if (!string.IsNullOrEmpty(possibleValue))
            {
                Filter filter = new Filter(field.ColumnName);
                filter.Operator = OperatorTypes.BeginsWith;
                filter.Value = possibleValue;
                report.Filters.Add(filter);
            }

            // The set-level filter logic and the report's extra column are cleared for the query
            // and restored in the finally block, even when the query fails.
            string prevLogicFilterValue = rs.Filters.FilterLogicValue;
            Field prevXtraColumn = report.ExtraColumn;
            rs.Filters.FilterLogicValue = "";
            report.ExtraColumn = null;

            // The ForEqualsSelect flag marks this execution as a value-list query and is removed
            // after the post-execute watchers run.
            report.ParentReportSet.SetVolatileOption(StandardVolatileOption.ForEqualsSelect, true);   // knowing this is for EqualsSelect
            
            DataTable result;
            AdHocSettings.ReportSetEventWatchers.PreExecuteReportSet(rs);
            // Any exception leaves result null. GetExistentValuesList then has neither a table nor
            // SQL and returns just the "..." entry.
            try
            {
                var command = AdHocContext.Driver.GenerateCommand(ref report, false);
                command.CommandTimeout = AdHocSettings.EqualsSelectTimeout;
                Log.WriteToLog(
                    LogArea.ResponseServer, LogCommand.AddIDbCommandData, "cmd", command);
                AdHocContext.Driver.PrepareData(report);
                result = AdHocContext.Driver.GetDataTable(report, command);
                AdHocContext.Driver.UnPrepareData(report);
            }
            catch
            {
                result = null;
            }
            finally
            {
                rs.Filters.FilterLogicValue = prevLogicFilterValue;
                report.ExtraColumn = prevXtraColumn;
            }
            // Post-execute watchers run whether or not the query succeeded.
            AdHocSettings.ReportSetEventWatchers.PostExecuteReportSet(rs);
            report.ParentReportSet.RemoveVolatileOption(StandardVolatileOption.ForEqualsSelect);

            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetExistentValuesListWithPreviosFilters");
            return result;
        }

        /// <summary>
        /// Convenience overload with no target report and no explicit filters.
        /// </summary>
        internal static Hashtable GetExistentValuesList(string fullColumnName, int maxRowCount, ReportSet rs)
        {
            return GetExistentValuesList(fullColumnName, maxRowCount, rs, null, null);
        }

        internal static Hashtable GetExistentValuesList(string fullColumnName, int maxRowCount,
            ReportSet rs, Report targetReport)
        {
            return GetExistentValuesList(fullColumnName, maxRowCount, rs, targetReport, null);
        }

        /// <summary>
        /// Convenience overload that returns HTML list items.
        /// </summary>
        internal static Hashtable GetExistentValuesList(string fullColumnName, int maxRowCount,
            ReportSet rs, Report targetReport, FilterCollection filtersConfiguration)
        {
            return GetExistentValuesList(fullColumnName, maxRowCount, rs, targetReport, filtersConfiguration, true);
        }

        /// <summary>
        /// Builds the value list for an equals-select filter. It starts with "...", then adds
        /// either the values supplied by the config or the values queried from the database,
        /// deduplicated, and passes both lists through the config's post-processing. Two parallel
        /// lists are kept: displayed values, formatted with the AdHocSettings culture, and encoded
        /// values, formatted with the current culture and comma-escaped, which serve as option
        /// values.
        /// </summary>
        internal static Hashtable GetExistentValuesList(string fullColumnName, int maxRowCount,
            ReportSet rs, Report targetReport, FilterCollection filtersConfiguration, bool asHtmlListItems)
        {
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetExistentValuesList",
                LogCommand.AddVariableBaseDesc, "maxRowCount", maxRowCount, true, true,
                LogCommand.AddStringValue, "fullColumnName", fullColumnName,
                LogCommand.AddReportSetData, "rs", rs,
                LogCommand.AddFilterCollectionData, "filtersConfiguration", filtersConfiguration, true,
                LogCommand.AddVariableBaseDesc, "asHtmlListItems", asHtmlListItems, true);

            Hashtable hashLic = new Hashtable();
            List<string> displayedValues = new List<string>();
            List<string> encodedValues = new List<string>();

            displayedValues.Add("...");
            encodedValues.Add("...");

            // Any "'alias" suffix is removed before the schema lookup. A column that is not found
            // leaves column null.
            string columnName = DatabaseToolkit.SplitTablesFromDesignerParam(fullColumnName, new[] { '\'' }, true, 2)[0];
            Column column = AdHocContext.Driver.DatabaseSchema.FindColumn(columnName);

            Log.WriteToLog(LogArea.ResponseServer, LogCommand.AddColumnData, "dbColumn", column, true);

            bool addDefaultValuesList = true;

            ////
            //// pass values if any
            ////
            string[] valuesList = AdHocSettings.AdHocConfig.ProcessEqualsSelectList(column);
            // Any non-null array from the config, even an empty one, replaces the database query
            // completely.
            if (valuesList != null)
            {
                addDefaultValuesList = false;

                foreach (string listValue in valuesList)
                {
                    displayedValues.Add(listValue);
                    encodedValues.Add(StringToolkit.EscapeComma(listValue));
                }
            }

            if (addDefaultValuesList)
            {

                string sql = string.Empty;
                DataTable dt = null;

                // Cascading values, which respect other filters and joins, are used when a report
                // set or a real tbl0 exists and CascadeFilterValues is on. Otherwise the driver
                // builds a simple query over the column. An unknown column yields empty SQL, and
                // the list keeps only "...".
                if ((rs != null
                        || (HttpContext.Current.Request["tbl0"] != null
                            && HttpContext.Current.Request["tbl0"] != "-1"))
                    && AdHocSettings.CascadeFilterValues)
                {
                    //sets dt
                    dt = GetExistentValuesListWithPreviosFilters(fullColumnName, maxRowCount, rs, targetReport, filtersConfiguration);
                }
                else
                {
                    sql = (column == null)
                            ? "" // no loops
                            : AdHocContext.Driver.GetColumnValuesSql(column, maxRowCount, HttpContext.Current.Request.Params["possibleValue"]);
                }

                if (!string.IsNullOrEmpty(sql) || dt != null)
                {
                    if (dt == null)
                    {
                        IDbCommand command = AdHocContext.Driver.CreateCommand(sql);
                        command.CommandTimeout = AdHocSettings.EqualsSelectTimeout;
                        Log.WriteToLog(
                            LogArea.ResponseServer, LogCommand.AddIDbCommandData, "command", command);
                        try
                        {
                            // The result comes from the driver's dataset cache when
                            // CacheEqualsSelect is on.
                            dt = AdHocContext.Driver.GetDataSetCached(command,
                                AdHocSettings.CacheEqualsSelect).Tables[0];
                        }
                        catch (AdHocDatabaseException ex)
                        {
                            Log.WriteError(
                                Log.AddIDbCommandData("command", command)
                                + Log.AddStringValue("fullColumnName", fullColumnName)
                                + Log.AddFilterCollectionData("filtersConfiguration", filtersConfiguration, true)
                                + Log.AddColumnData("dbColumn", column, true), ex);
                            // A timeout is recognised by comparing the message with the localized
                            // timeout text. The method then returns a Hashtable with no entries.
                            // Other database errors are rethrown after logging.
                            if (ex.Message == ManagedResources.Instance["PreviewTimedOut"])
                            {
                                Log.WriteToLog(
                                    LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetExistentValuesList",
                                    LogCommand.AddStringValue, "return", "timeout");
                                return hashLic;
                            }
                            throw;
                        }
                    }

                    var normalCulture = AdHocSettings.Culture;
                    var currFormat = CultureInfo.CurrentCulture; // fix for dates like 1/1/2011 12:00:00.000 AM issue
                    HashSet<string> addedItems = new HashSet<string>();

                    // Rows are deduplicated by their encoded text, and the first occurrence wins.
                    // For example, two rows that format to the same text appear once.
                    foreach (DataRow row in dt.Rows)
                    {
                        var displayedValue = StringToolkit.EscapeComma(GetValue(row[0], currFormat));
                        if (addedItems.Add(displayedValue))
                        {
                            displayedValues.Add(GetValue(row[0], normalCulture));
                            encodedValues.Add(displayedValue);
                        }
                    }
                }
            }

            // The config can still change both lists, including the leading "..." entries, before
            // they are turned into items.
            AdHocSettings.AdHocConfig.PostProcessEqualsSelectList(column, displayedValues, encodedValues);

            if (asHtmlListItems)
            {
                ListItemCollection lic = new ListItemCollection();
                hashLic.Add(string.Empty, lic);

                for (int i = 0; i < displayedValues.Count; i++)
                {
                    // Text is HTML-encoded for display. The value is the comma-escaped text, and
                    // the "encoded" attribute tells the client it is in that form.
                    ListItem li = new ListItem(
                        StringToolkit.HttpUtilityHtmlEncode(displayedValues[i]),
                        encodedValues[i]);
                    li.Attributes["encoded"] = "1";
                    lic.Add(li);
                }
            }
            else
            {
                // The non-HTML form is a list of two lists: displayed values first, encoded values
                // second, with the same indexes.
                List<List<string>> list = new List<List<string>>();
                hashLic.Add(string.Empty, list);
                list.Add(displayedValues);
                list.Add(encodedValues);
            }

            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetExistentValuesList");
            return hashLic;
        }

        /// <summary>
        /// Formats one cell for the value lists. DBNull becomes "(blank)". Values that are not
        /// DateTime use their own ToString and ignore the culture argument. Dates at midnight use
        /// the short date, dates with a time use the general pattern, and dates with milliseconds
        /// use a pattern that includes them.
        /// </summary>
        private static string GetValue(object value, CultureInfo format)
        {
            if (Convert.IsDBNull(value))
                return "(blank)";

            if (!(value is DateTime))
                return value.ToString();

            var date = (DateTime)value;
            string pattern = "{0:d}";
            if (date.Hour > 0 || date.Minute > 0 || date.Second > 0)
                pattern = "{0:G}";

            if (date.Millisecond > 0)
            {
                string format1 = format.DateTimeFormat.ShortDatePattern + " "
                    + format.DateTimeFormat.LongTimePattern;
                // Milliseconds are inserted after the seconds field. For en-US, "M/d/yyyy h:mm:ss
                // tt" becomes "M/d/yyyy h:mm:ss.fff tt", so 2011-01-01 12:30:05.250 is shown as
                // "1/1/2011 12:30:05.250 PM".
                format1 = Regex.Replace(format1, "(:ss|:s)", "$1.fff");
                pattern = string.Format("{{0:{0}}}", format1);
            }
            return string.Format(format, pattern, value);
        }

		/// <summary>
		/// Lists every SqlTypeGroup name except Other, with text and value equal to the enum name,
		/// optionally after a "..." item, in the single empty-key group.
		/// </summary>
		public static Hashtable GetTypeGroupsList(bool withEmpty = true)
        {
            ListItemCollection lic = new ListItemCollection();
			if (withEmpty)
				lic.Add(new ListItem("...", "..."));

			foreach (object val in Enum.GetValues(typeof(SqlTypeGroup)))
			{
				if (val.ToString() != SqlTypeGroup.Other.ToString())
					lic.Add(new ListItem(val.ToString(), val.ToString()));
			}

            Hashtable hash = new Hashtable(1);
            hash.Add(string.Empty, lic);
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetFunctionList");
			return hash;
		}

		/// <summary>
		/// Lists the aggregate functions that fit a column. The allowed type groups are checked
		/// only when typeGroup is given, but disallowed groups are always checked. Other filters
		/// are onlyNumericResults, which requires a numeric output or numeric input, compatibility
		/// as an extra function, and includeGroup for group-by functions. forceEmptySelector keeps
		/// the NONE entry whatever the filters say.
		/// </summary>
		public static Hashtable GetFunctionList(string typeGroup, string type,
			string noneText, bool includeGroup, bool forSubtotals, bool isExtraFunction, bool onlyNumericResults, bool forceEmptySelector = false)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetFunctionList",
				LogCommand.AddStringValues, new[] { "typeGroup", typeGroup, "type", type, "noneText", noneText},
				LogCommand.AddVariableBaseDesc, "includeGroup", includeGroup, true,
				LogCommand.AddVariableBaseDesc, "forSubtotals", forSubtotals, true,
				LogCommand.AddVariableBaseDesc, "isExtraFunction", isExtraFunction, true);

			ListItemCollection lic = new ListItemCollection();
			var driver = AdHocContext.Driver;
			SqlTypeGroup sqlTypeGroup = SqlTypeGroup.Other;
			if (!string.IsNullOrEmpty(typeGroup))
				sqlTypeGroup = (SqlTypeGroup)Enum.Parse(typeof(SqlTypeGroup), typeGroup);
				
			// The type names "Text" and "Boolean" override whatever type group was passed.
			if (type == "Text")
				sqlTypeGroup = SqlTypeGroup.Binary;

			if (type == "Boolean")
				sqlTypeGroup = SqlTypeGroup.Boolean;

			// In subtotal mode the none caption is always the localized "None" in parentheses,
			// replacing the caller's text.
			if (forSubtotals)
				noneText = string.Format("({0})", ManagedResources.Instance["None"]);

			// Records each key once, so a key seen again does not add a second item.
			var keys = new Dictionary<string, int>();
			foreach (string key in AdHocSettings.AggregateFunctions.AllKeys)
            {
                IAggregateFunction fun = AdHocSettings.AggregateFunctions[key];

				if (((string.IsNullOrEmpty(typeGroup) || fun.AllowedTypeGroups == null
					|| fun.AllowedTypeGroups.Contains(sqlTypeGroup))
					&& ((fun.DisallowedTypeGroups == null
					|| !fun.DisallowedTypeGroups.Contains(sqlTypeGroup))
                    && (!onlyNumericResults || (SqlToolkit.IsNumericSqlTypeGroup(Utility.GetSqlTypeGroup(fun.OutputType)) || SqlToolkit.IsNumericSqlTypeGroup(sqlTypeGroup)))
					&& fun.CompatibilityWithFunction(isExtraFunction)))
                    || (forceEmptySelector && key == StandardAggregateFunctionKey.NONE))
				{
					if (!keys.ContainsKey(key))
					{
						keys.Add(key, 0);
						ListItem li = null;
                        if (includeGroup || !fun.IsGroup)
						{
							// The NONE function produces special items. In subtotal mode the order
							// is Default, the none item, then Expression. The none item itself
							// needs a non-null caption, and for extra functions it is offered only
							// when no type group is given.
							if (fun is StandardAggregateFunction
								&& ((StandardAggregateFunction)fun).FunctionKey == StandardAggregateFunctionKey.NONE)
							{
								if (forSubtotals)
									lic.Add(new ListItem(ManagedResources.Instance["Default"], SpecialFunctionKey.DEFAULT));
								if (noneText != null && (!isExtraFunction || string.IsNullOrEmpty(typeGroup)))
									lic.Add(li = new ListItem(noneText, key));
								if (forSubtotals)
									lic.Add(new ListItem(ManagedResources.Instance["Expression"], SpecialFunctionKey.EXPRESSION));
							}
							else
							{
								lic.Add(li = new ListItem(fun.Caption, key));
							}

						    try
						    {
						        if (li != null)
						        {
						            // The template is the function's SQL for this driver, with
						            // "{0}" in place of the column. A failure is logged and the
						            // item is kept without the template.
						            string sqlTemplate =
						                MiscToolkit.GetAggregateFunctionSql(fun, "{0}", SqlType.Unknown, false, driver);
						            li.Attributes.Add("sqlTemplate", sqlTemplate);
						        }
						    }
						    catch (Exception ex)
						    {
						        Log.WriteError(Log.AddStringValues(
                                    new[] {"typeGroup", typeGroup, "type", type, "noneText", noneText, "key", key})
                                    + Log.AddVariableBaseDesc("includeGroup", includeGroup, true)
                                    + Log.AddVariableBaseDesc("forSubtotals", forSubtotals, true)
                                    + Log.AddVariableBaseDesc("isExtraFunction", isExtraFunction, true), ex);
						    }

						    // Only items held in li get type attributes. The Default and
						    // Expression items in subtotal mode get none. The data type and group
						    // describe the function's output, not its input.
						    if (li != null)
						    {
						        li.Attributes["dataType"] = fun.OutputType.ToString();
						        li.Attributes["dataTypeGroup"] = Utility.GetSqlTypeGroup(fun.OutputType).ToString();
                                li.Attributes["isScalar"] = fun.IsScalar ? "1" : "0";
						    }
						}
					}
				}
			}			
			

			Hashtable hash = new Hashtable(1);
            hash.Add(string.Empty, lic);

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetFunctionList");
			return hash;
		}

		/// <summary>
		/// Lists each VisualGroupStyle name, captioned from resources or by Utility.Humanize when
		/// no resource exists. The analysis grid style is left out unless AllowAnalysisGrid is set.
		/// </summary>
		internal static Hashtable GetVgStyleList()
        {
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetVgStyleList");

			var hash = new Hashtable();
			var lic = new ListItemCollection();
			foreach (string key in Enum.GetNames(typeof(VisualGroupStyle)))
			{
                string caption = ManagedResources.Instance[key];
                if (string.IsNullOrEmpty(caption))
                    caption = Utility.Humanize(key);
			    if (key.ToLower() == "analysisgrid" && !AdHocSettings.AllowAnalysisGrid)
			    {
			        continue;
			    }
				lic.Add(new ListItem(caption, key));
			}
            hash.Add(string.Empty, lic);

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetVgStyleList");
			return hash;
		}

		/// <summary>
		/// Shortcut with no column and forceSimple off.
		/// </summary>
		internal static Hashtable GetFormatList(string typeGroup, bool onlySimple)
		{
		    return GetFormatList(null, typeGroup, onlySimple, false);
		}

        /// <summary>
        /// Lists display formats that fit a type group. The group comes from typeGroup or, when
        /// that is empty and the column refers to a calc field, from that field in the current
        /// detail report. Allowed groups are checked only when typeGroup is given, so a group
        /// derived from a calc field only drives the disallowed check. Formats that are not Visible
        /// are never listed.
        /// </summary>
        internal static Hashtable GetFormatList(string colFullName, string typeGroup, bool onlySimple, bool forceSimple)
        {
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetFormatList",
				LogCommand.AddStringValue, "typeGroup", typeGroup,
				LogCommand.AddVariableBaseDesc, "onlySimple", onlySimple, true);

			var hash = new Hashtable();
            var lic = new ListItemCollection();
            hash.Add(string.Empty, lic);
			SqlTypeGroup sqlTypeGroup = SqlTypeGroup.Other;

			if (!string.IsNullOrEmpty(typeGroup))
			{
				sqlTypeGroup = (SqlTypeGroup)Enum.Parse(typeof(SqlTypeGroup), typeGroup);
			}
            else if(!string.IsNullOrEmpty(colFullName) && colFullName.StartsWith(Filter.CalcFieldPrefix))
            {
                var fieldId = colFullName.Substring(Filter.CalcFieldPrefix.Length);
                var report = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
                if (report != null && report.Fields != null)
                {
                    var calcField = report.Fields.FirstOrDefault(f => f != null && f.GUID == fieldId);
                    if(calcField != null)
                    {
                        sqlTypeGroup = calcField.GetExpectedValueSqlTypeGroup(true, false);
                    }
                }
            }

			foreach (string key in AdHocSettings.Formats.AllKeys)
			{
				IFormat fo = AdHocSettings.Formats.Get(key);
				var isAllowed = fo.AllowedTypeGroups == null || fo.AllowedTypeGroups.Contains(sqlTypeGroup);
				var isDisallowed = fo.DisallowedTypeGroups != null && fo.DisallowedTypeGroups.Contains(sqlTypeGroup);

				if (fo.Visible
				    && (string.IsNullOrEmpty(typeGroup) || isAllowed)
				    && !isDisallowed)
				{
				    // Simple and do-nothing formats always qualify in simple mode. forceSimple
				    // stops there. Otherwise a fixed set of format types and custom formats that
				    // offer a JavaScript formatter are added too.
				    if (onlySimple)
				    {
			            if (fo is SimpleFormat || fo is DoNothingFormat)
			            {
			                lic.Add(new ListItem(fo.Name, key));
			                    continue;
			            }
				        if (forceSimple) continue;

					    var isCustom = !MiscToolkit.IsNativeTelteraType(fo);
                        // Formatters are created for each format checked here just to see whether
                        // any of them implements IJSFormatter.
                        var hasFrontEndSupport = fo.CreateFormatters().OfType<IJSFormatter>().Any();
				        if (fo is PercentOfGroupFormat ||
				            fo is MoneyDividedByHundredFormat ||
				            fo is DaysOldFormat ||
                            fo is TimePeriodFormat ||
				            (isCustom && hasFrontEndSupport))
				        {
						    lic.Add(new ListItem(fo.Name, key));
                        }
				    }
				    else
				    {
					    lic.Add(new ListItem(fo.Name, key));
				    }
				}
			}

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetFormatList");
			return hash;
		}

		/// <summary>
		/// Returns a new collection on each call, so callers such as GetPeriodList can add to it
		/// without affecting others. Each value doubles as its resource key.
		/// </summary>
		public static ListItemCollection GetPeriodListCollection()
		{
			return new ListItemCollection
					{
						new ListItem("...", "..."),
						new ListItem(ManagedResources.Instance["CurrentQuarter"], "CurrentQuarter"),
						new ListItem(ManagedResources.Instance["PreviousQuarter"], "PreviousQuarter"),
						new ListItem(ManagedResources.Instance["CurrentYear"], "CurrentYear"),
						new ListItem(ManagedResources.Instance["PreviousYear"], "PreviousYear"),
						new ListItem(ManagedResources.Instance["CurrentMonth"], "CurrentMonth"),
						new ListItem(ManagedResources.Instance["PreviousMonth"], "PreviousMonth"),
						new ListItem(ManagedResources.Instance["CurrentWeek"], "CurrentWeek"),
						new ListItem(ManagedResources.Instance["PreviousWeek"], "PreviousWeek"),
						new ListItem(ManagedResources.Instance["Today"], "Today"),
						new ListItem(ManagedResources.Instance["Yesterday"], "Yesterday"),
						new ListItem(ManagedResources.Instance["InTheFuture"], "InTheFuture"),
						new ListItem(ManagedResources.Instance["InThePast"], "InThePast"),
						new ListItem(ManagedResources.Instance["NextAndLast30Days"], "NextAndLast30Days"),
						new ListItem(ManagedResources.Instance["Last30Days"], "Last30Days"),
						new ListItem(ManagedResources.Instance["Last7Days"], "Last7Days"),
					};
		}

		/// <summary>
		/// Appends the custom time periods to the standard list, ordered by key. Each value is
		/// "custom" plus the key, for example key "FY" gives "customFY", and the text is the
		/// period's Name.
		/// </summary>
		internal static Hashtable GetPeriodList()
        {
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetPeriodList");
			var hash = new Hashtable();
			ListItemCollection lic = GetPeriodListCollection();
			
			hash.Add(string.Empty, lic);

			CustomTimePeriodCollection ctpc = AdHocSettings.CustomTimePeriods;
			List<string> keys = new List<string>();
			foreach (string key in ctpc.Keys)
				keys.Add(key);
			keys.Sort();

			foreach (string key in keys)
				lic.Add(new ListItem(ctpc[key].Name, "custom" + key));

            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetPeriodList");
            return hash;
        }

		/// <summary>
		/// Wraps the shared drill-down style list in the single empty-key group.
		/// </summary>
		internal static Hashtable GetDrillDownStyleList()
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetDrillDownStyleList");

			Hashtable hash = new Hashtable();
			ListItemCollection lic = Utility.GetDrilDownStyleList();
			hash.Add(string.Empty, lic);

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetDrillDownStyleList");
			return hash;
		}

        /// <summary>
        /// Expression result types are the same list as the type groups, including the "..." entry.
        /// </summary>
        internal static Hashtable GetExpressionTypeList()
        {
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetExpressionTypeList");
		    var hashtable = GetTypeGroupsList();
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetExpressionTypeList");
            return hashtable;
        }

        /// <summary>
        /// Only the list form of the reports is used. The dictionary output of Utility.GetReports
        /// is discarded.
        /// </summary>
        internal static Hashtable GetSubreports()
        {
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetSubreports");
			Hashtable result = new Hashtable();
		    Dictionary<ReportInfo, ReportSet> _;
            ListItemCollection lic;

            Utility.GetReports(out _, out lic);
            result.Add(string.Empty, lic);

            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetSubreports");
            return result;
        }

		/// <summary>
		/// The config builds the operator list, so a custom config can change which operators each
		/// type offers.
		/// </summary>
		public static Hashtable GetOperatorList(SqlType type, bool isStoredProcedureUsed, string columnFullName)
        {
            return AdHocSettings.AdHocConfig.GetOperatorListInternal(type, isStoredProcedureUsed, true, columnFullName);
        }

        /// <summary>
        /// Lists the parts of a saved report set, with "Detail" captioned as "Fields". '|' in the
        /// name is replaced by the configured category character and a leading category character
        /// is dropped before loading. Parts named in the "set@part" form are kept only when their
        /// set name equals the requested name, ignoring case, and are shown by their part name.
        /// </summary>
        private static Hashtable GetReportList(string reportSetName)
        {
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetReportList",
                LogCommand.AddStringValue, "reportSetName", reportSetName);
            Hashtable result = new Hashtable();
            ListItemCollection lic = new ListItemCollection();
            result.Add(string.Empty, lic);
            lic.Add(new ListItem("...", "..."));
            if (reportSetName != null)
            {
                string name = reportSetName.Replace('|', AdHocSettings.CategoryCharacter).Trim();
                if (name.StartsWith(AdHocSettings.CategoryCharacter.ToString()))
                {
                    name = name.Substring(1);
                }
                ReportSet report = AdHocSettings.AdHocConfig.LoadFilteredReportSet(name) as ReportSet;
                if (report != null)
                {
                    foreach (string x in report.Reports)
                    {
                        var pn = x;
                        if (x.Contains("@"))
                        {
                            var p = StringToolkit.ParseReportName(x);
                            if (p.IsIncorrect || (p.ReportSetName.ToUpperInvariant() != reportSetName.ToUpperInvariant()))
                                continue;
                            pn = p.PartName;
                        }

                        string partnName = (pn == "Detail") ? "Fields" : pn;
                        lic.Add(new ListItem(partnName, pn));
                    }
                }
            }
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetReportList");
            return result;
        }

		/// <summary>
		/// Picks the control that page content should go into. reportonly returns the page itself
		/// with caching off. Otherwise the content placeholder of a master page is used when one
		/// exists, which OnPreInit allows only for the plain web-grid path. Failing that, the page
		/// is rebuilt as an html, head, body and form skeleton and the form is returned. A
		/// thumbnail request lets the response be cached for one minute.
		/// </summary>
		private Control GetParentControl()
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetParentControl");

			bool reportonly = HttpContext.Current.Request.Params["reportonly"] == "1";
			bool thumbnail = HttpContext.Current.Request.Params["thumbnail"] == "1";

			if (reportonly)
			{
                HttpContext.Current.Response.Expires = 0;
				return this;
			}

            if (thumbnail)
            {
                HttpContext.Current.Response.Expires = 1;
            }
			Control contentControl = Utility.FindControlByType(this.Controls, typeof(ContentPlaceHolder));
			if (contentControl != null)
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetParentControl",
					LogCommand.AddVariableBaseDesc, "contentControl", contentControl, true);
				return contentControl;
			}

			var htmlNode = new HtmlNodeControl();
			
			HtmlControl head = new HtmlGenericControl("HEAD");
			HtmlControl body = new HtmlGenericControl("BODY");

			// Clearing drops every control already on the page. Content added before this call on
			// the skeleton path is lost.
			Controls.Clear();
			head.Controls.Add(new LiteralControl("<title>" + AdHocSettings.ReportViewPageTitle + "</title>"));

			Controls.Add(htmlNode);
			htmlNode.Controls.Add(head);
			htmlNode.Controls.Add(body);

			HtmlForm form1 = new HtmlForm();
			body.Controls.Add(form1);

			body.Style.Add("margin", "0");

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetParentControl",
				LogCommand.AddVariableBaseDesc, "form1", form1, true);
			return form1;
		}

		/// <summary>
		/// Returns "ok" or a localized message explaining why the key fails. A key made only of
		/// asterisks is replaced by the configured key before checking. The checks are parsing, SQL
		/// preparation and expiry.
		/// </summary>
		internal static string TestLicenseKeyServer(string licenseKey)
		{
			Log.WriteToLog(
				 LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "TestLicenseKeyServer",
				 LogCommand.AddStringValue, "licenseKey", Utility.ConcealString(licenseKey));

			string s = "";
			if (licenseKey.Trim() == "******************************")
				licenseKey = AdHocSettings.GetLicenseKey();
			LicenseKey lk = null;
			try
			{
				lk = LicenseKey.Parse(licenseKey);
			}
			catch (ArgumentNullException ex)
			{
				Log.WriteError(Log.AddStringValue("licenseKey", Utility.ConcealString(licenseKey)), ex);
				s = ManagedResources.Instance["LicenseKeyIsNotSet"];
			}
			catch (FormatException ex)
			{
				Log.WriteError(Log.AddStringValue("licenseKey", Utility.ConcealString(licenseKey)), ex);
				s = ManagedResources.Instance["InvalidLicenseKeyShort"];
			}
			if (lk != null)
			{
				IList _;
				string actualSql;
				Driver.PrepareSqlCommand(out actualSql, out _, licenseKey);
				if (actualSql == null)
					s = ManagedResources.Instance["InvalidLicenseKeyShort"];
				else if (LicenseManager.InitializeLicensePrivate(lk).FullyExpired)
					s = ManagedResources.Instance["LicenseIsExpired"];
				else
					s = "ok";
			}

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "TestLicenseKeyServer",
				LogCommand.AddStringValue, "s", s);
			return s;
		}

		/// <summary>
		/// Writes the check result as the whole response body. Response.End stops further
		/// processing of the request.
		/// </summary>
		private static void TestLicenseKey(NameValueCollection param)
		{
			string s = TestLicenseKeyServer(param["lk"]);
			var response = HttpContext.Current.Response;
			response.Output.Write(s);
			response.End();
		}
		
		/// <summary>
		/// Answers with fixed JSON so the client can confirm that its background requests reach
		/// this handler.
		/// </summary>
		private static void TestXmlHttpRequest(NameValueCollection param)
        {
            string s = "{ \"value\": \"OK\" }";
            var response = HttpContext.Current.Response;
            response.Output.Write(s);
            response.End();
        }
		
		///<summary>															 	
		///Renders the specified report as a HighChart control
		///using JPG image format and returns its relative path to Teltera resources folder
		///</summary>
		///<param name="reportName">
		///Report name without category
		///</param>
		public static string RenderHighChart(string reportSetName, string reportName)
		{
			// Renders with zero size, no postback, no query filters and no original report.
			return RenderHighChart(reportSetName, reportName, null);
		}

		public static string RenderHighChart(string reportSetName, string reportName, Report originalReport)
		{
			string html;
			// The html output is discarded, and only the id of the stored image is returned.
			return RenderHighChart(reportSetName, reportName, 0, 0, false, false, null, out html, originalReport);
		}

		///<summary>															 	
		///Renders the specified report as a HighChart control
		///using JPG image format and returns its relative path to Teltera resources folder
		///</summary>
		///<param name="reportName">
		///Report name without category
		///</param>
		public static string RenderHighChart(string reportSetName, string reportName, Unit width, Unit height, bool isPostBack
			, bool useFiltersFromQuery, NameValueCollection parameters, out string html)
		{
			// Passes the call on unchanged, adding a null original report.
			return RenderHighChart(reportSetName, reportName, width, height, isPostBack
			, useFiltersFromQuery, parameters, out html, null);
		}

		public static string RenderHighChart(string reportSetName, string reportName, Unit width, Unit height, bool isPostBack
			, bool useFiltersFromQuery, NameValueCollection parameters, out string html, Report originalReport)
		{
			// Local copies keep the ref overload from changing the caller's width and height
			// values.
			Unit pWidth = width;
			Unit pHeight = height;
			string s = RenderHighChart(reportSetName, reportName, ref pWidth, ref pHeight, isPostBack
			, useFiltersFromQuery, parameters, out html, originalReport);
			return s;
		}

		public static string RenderHighChart(string reportSetName, string reportName, ref Unit width, ref Unit height, bool isPostBack
			, bool useFiltersFromQuery, NameValueCollection parameters, out string html)
		{
			// Passes the call on unchanged, adding a null original report.
			return RenderHighChart(reportSetName, reportName, ref width, ref height, isPostBack
			, useFiltersFromQuery, parameters, out html, null);
		}

		///<summary>															 	
		///Renders the specified report as a HighChart control
		///using JPG image format and returns its relative path to Teltera resources folder
		///</summary>
		///<param name="reportName">
		///Report name without category
		///</param>
		public static string RenderHighChart(string reportSetName, string reportName, ref Unit width, ref Unit height, bool isPostBack
			, bool useFiltersFromQuery, NameValueCollection parameters, out string html, Report originalReport)
		{
			// Resolves the report set and part, then delegates to the report-level overload. A
			// named set is loaded and given the current set's filters, and the current set is used
			// if loading returns null. With an original report, the row limit and the
			// visualization settings of parts present in both sets are copied. Query filters are
			// applied on first load when requested, or when the set has none. A missing set or
			// part returns null with html null.
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "RenderHighChart",
				LogCommand.AddStringValue, "reportSetName", reportSetName,
				LogCommand.AddStringValue, "reportName", reportName,
				LogCommand.AddVariableBaseDesc, "width", width, true,
				LogCommand.AddVariableBaseDesc, "height", height, true,
				LogCommand.AddVariableBaseDesc, "isPostBack", isPostBack, true,
				LogCommand.AddVariableBaseDesc, "useFiltersFromQuery", useFiltersFromQuery, true);

			ReportSet rs = AdHocContext.CurrentReportSet;
			if (!string.IsNullOrEmpty(reportSetName))
			{
				var newRs = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportSetName);
				if (newRs != null)
				{
					newRs.Filters = rs.Filters;
					rs = newRs;
				}
			}

			if (rs == null)
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "RenderHighChart",
					LogCommand.AddStringValue, "rs", "null");
				html = null;
				return null;
			}

			if (originalReport != null && !originalReport.ParentReportSetEmpty)
			{
				rs.Top = originalReport.ParentReportSet.Top;
				foreach (string partName in rs.Reports)
				{
					if (originalReport.ParentReportSet.Reports.Contains(partName))
						rs.Reports[partName].VisualizationPropertiesValue = originalReport.ParentReportSet.Reports[partName].VisualizationPropertiesValue;
				}
			}

			if (parameters != null)
			{
				if ((!isPostBack && useFiltersFromQuery) || rs.Filters.Count == 0)
				{
					FiltersToolkit.LoadFiltersFromQuery(rs, parameters);
				}
			}

			var report = rs.Reports[reportName];

			if (report == null)
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "RenderHighChart",
					LogCommand.AddStringValue, "report", "null");
				html = null;
				return null;
			}
			return RenderHighChart(report, ref width, ref height, isPostBack, useFiltersFromQuery, parameters, out html, originalReport);
		}

        /// <summary>
        /// Returns an error text only on Unix, and null elsewhere. A saved report gets the
        /// rendering error built for it. An unsaved one, which has no full name, gets the localized
        /// message.
        /// </summary>
        private static string CheckEnvironmentForChart(Report report)
        {
            // if we are trying to render not saved report, should not try to render it within Unix
            string error = null;
            if (Teltera.AdHoc.Utility.IsUnix)
            {
                error = !string.IsNullOrEmpty(report.ParentReportSet.ReportFullName)
                    ? Utility.GetChartRenderingError(report, "")
                    : ManagedResources.Instance["FailedToRenderHtmlChartWithinUnix"];
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "CheckEnvironmentForChart",
					LogCommand.AddStringValue, "errorMessage", error);
			}
            return error;
        }

        /// <summary>
        /// Turns a rendered chart control into an image and returns the id under which Add stored
        /// it. The renderer's success callback stores the bitmap and sets fid. Its failure callback
        /// sets aborted and the message. Width and height are updated to the renderer's final size.
        /// </summary>
        private static string RenderChartToImage(Report report, Control chartControl,
            Chart chart,
            ref Unit width, ref Unit height, out string chartHtml)
        {
            string error = null;
            string fid = null;
            bool aborted = false;
            HtmlToPictureRenderer renderer = new HtmlToPictureRenderer(HttpContext.Current, (context, bitmap, currentReport) =>
            {
                var imageGenerator = new ImageContentGenerator(bitmap, System.Guid.NewGuid().ToString());
                fid = ResponseServer.Add(imageGenerator);
            }, (context, message, bitmap) =>
            {
                aborted = true;
                error = message;
                if (string.IsNullOrEmpty(error))
                {
                    error = "Unknown error in HtmlToPictureRenderer";
                }
            });

            // A null chart means the caller already has a chart control, as RenderHighChartControl
            // does. Chart types other than the two handled here throw NotSupportedException.
            if (chart == null || chart is HighChart)
            {
                if (chartControl is global::Teltera.Web.UI.HighCharts.HighChartBase)
                {
                    chartHtml = renderer.RenderHighChart(report, (global::Teltera.Web.UI.HighCharts.HighChartBase)chartControl,
                                   width, height);
                }
                else
                {
                    chartHtml = renderer.RenderHighChart(report, chartControl, width, height);
                }
            }
            else if (chart is VisualizationsRenderer)
            {
                chartHtml = renderer.RenderVisualization(report, chartControl, width, height);
            }
            else
            {
                throw new NotSupportedException();
            }

            // Polls every half second until an id arrives, the renderer aborts, or the time runs
            // out. ChartToImageTimeout is in seconds: a value of 30 allows 60 polls, about 30
            // seconds.
            for (int i = AdHocSettings.ChartToImageTimeout * 2; i > 0 && fid == null && !aborted; i--)
            {
                Thread.Sleep(500);
            }

            // On abort the error markup replaces the chart html, and width and height are left
            // unchanged.
            if (aborted)
            {
                chartHtml = Utility.GetChartRenderingError(report, error);
                return null;
            }

            // When no image has arrived, a screenshot is forced. If that triggers the success
            // callback, fid is set in time for the check that follows.
            if (string.IsNullOrEmpty(fid))
            {
                try
                {
                    renderer.CreateScreenshot();
                }
                catch (Exception ex)
                {
                    Log.WriteToLog(LogArea.Rendering, LogCommand.AddSimpleMessage, ex.Message);
                }
            }

            // Still no image: the render task is cancelled, and a timeout message becomes the
            // html. The method then returns an empty or null id.
            if (string.IsNullOrEmpty(fid))
            {
                renderer.CancelTask();
				chartHtml = Utility.GetChartRenderingError(report, "Timeout occurred in RenderChartToImage");
			}

            width = renderer.Width;
            height = renderer.Height;
            return fid;
        }

		/// <summary>
		/// Renders one chart part to an image and returns its id, or null. html carries either the
		/// chart markup or an error. Non-chart parts and parts without a chart type return at once
		/// with a short message. Charts that produce their own data first load the set's data and
		/// hand over this part's first formatted table. The ChartToPicture option is set while
		/// rendering and removed at the end.
		/// </summary>
		internal static string RenderHighChart(Report report, ref Unit width, ref Unit height, bool isPostBack
			, bool useFiltersFromQuery, NameValueCollection parameters, out string html, Report originalReport)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "RenderHighChart",
				LogCommand.AddVariableBaseDesc, "width", width, true,
				LogCommand.AddVariableBaseDesc, "height", height, true,
				LogCommand.AddVariableBaseDesc, "isPostBack", isPostBack, true,
				LogCommand.AddVariableBaseDesc, "useFiltersFromQuery", useFiltersFromQuery, true);
			
			string name = report.Name;
			ReportSet rs = report.ParentReportSet;

			if (!report.IsChart)
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "RenderHighChart",
					LogCommand.AddStringValue, "report.IsChart", "false");
				html = "Report is not Chart";
				return null;
			}

			if (string.IsNullOrEmpty(report.ChartTypeName))
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "RenderHighChart",
					LogCommand.AddStringValue, "report.ChartTypeName", "empty");
				html = "ChartTypeName is empty";
				return null;
			}

			report.IsRenderingToPicture = false;
			if (!report.ParentReportSetEmpty)
			{
				report.ParentReportSet.SetVolatileOption(StandardVolatileOption.ChartToPicture, true);
			}

			Chart chart = AdHocSettings.Charts[report.ChartTypeName];
			if (chart.DataGenerator != null)
			{
				// dashboard! single report!
				string rdlc, css;
				object customObject;
				CacheRecordOptions actualCacheRecordOptions;
				// Data is loaded for graphics, HTML and embedded output, without paging. The rdlc,
				// css and cache outputs are not used here.
				var results = rs.LoadData(ReportOutputOptions.Graphics
					| ReportOutputOptions.VisualGroups
					| ReportOutputOptions.Html
					| ReportOutputOptions.JavaScript
					| ReportOutputOptions.Links
					| ReportOutputOptions.EmbeddedReports
					, false
					, false
					, true // we should not process pages
					, false
					, out rdlc // do not use visual renderer
					, out css
					, out customObject
					, out actualCacheRecordOptions
					, null
					, null
					, false);
				AdHocDataTable data = null;

				// Results are keyed by part name. A part without formatted tables passes null data
				// to the chart.
				if (results[name].FormattedTables.Count != 0)
				{
					data = results[name].FormattedTables[0].FormattedData;
				}

				if (data != null && report.Fields.Count > 1)
				{
					// The chart data carries the sort order of the report's second field as its
					// "Sort" property.
					data.ExtendedProperties["Sort"] = report.Fields[1].OrderType;
				}
				
				chart.SetData(data, report);
			}

			// The application URL is set from the current request before rendering.
			Teltera.AdHoc.Toolkits.RequestToolkit.InitApplicationUrl(HttpContext.Current.Request);
			string error = CheckEnvironmentForChart(report);
			Control chartControl = null;

			if (string.IsNullOrEmpty(error))
			{
				// The processing flag is set only while the control renders and is reset in
				// finally even when Render throws. The exception text and stack trace become the
				// error shown instead of the chart.
				report.IsRenderingToPictureProcessing = true;
				try
				{
					chartControl = chart.Render(report, (string)null);
				}
				catch (Exception ex)
				{
					error = ex.Message + "\r\n" + ex.StackTrace;
				}
				finally
				{
					report.IsRenderingToPictureProcessing = false;
				}
			}

		    string fid = null;
		    if (string.IsNullOrEmpty(error)) //convert to picture
		    {
		        fid = RenderChartToImage(report, chartControl, chart, ref width, ref height, out html);
		    }
		    else
		    {
		        html = Utility.GetChartRenderingError(report, error);
		    }

		    if (string.IsNullOrEmpty(fid))
		    {
		        Log.WriteError(ManagedResources.Instance["ObjToImageRenderFailed"]
		                       + " "
                               + ManagedResources.Instance["PossibleCause"] + ": " + html, null);
		    }

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "RenderHighChart");

		    if (!report.ParentReportSetEmpty)
		    {
		        report.ParentReportSet.RemoveVolatileOption(StandardVolatileOption.ChartToPicture);
		    }
		    return fid;
		}

	    /// <summary>
	    /// Converts an existing chart control to an image and returns its id. Any failure,
	    /// including an environment error on Unix, is logged and thrown as an Exception carrying
	    /// the message.
	    /// </summary>
	    internal static string RenderHighChartControl(Report report, 
            global::Teltera.Web.UI.HighCharts.HighChartBase chartControl, ref Unit width, ref Unit height)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "RenderHighChartControl");
			string error = CheckEnvironmentForChart(report);

		    string fid = null;
		    if (string.IsNullOrEmpty(error)) //convert to picture
		    {
		        // The html output of RenderChartToImage lands in error. It is the chart markup on
		        // success, where it is not used, and the error markup on failure, where it becomes
		        // the exception message.
		        fid = RenderChartToImage(report, chartControl, null, ref width, ref height, out error);
		    }

		    if (string.IsNullOrEmpty(fid))
		    {
			    Log.WriteError(ManagedResources.Instance["ObjToImageRenderFailed"] + " "
                    + ManagedResources.Instance["PossibleCause"] + ": " + error,
			                   null);
			    throw new Exception(error);
		    }

		    Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "RenderHighChartControl");
			return fid;
		}

		/// <summary>
		/// Encodes the bitmap in the given format into memory and returns the bytes. The stream is
		/// disposed on return.
		/// </summary>
		internal static byte[] ToByteArray(Bitmap image, ImageFormat format)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				image.Save(ms, format);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Connection test for the settings page. It returns "ok", the exception message of the
		/// failed connection, or the localized "server type not selected" text, which is also
		/// returned for an unrecognised type. Like TestSaveConnectionString, an absent or
		/// asterisk-only string uses the configured one, but this list also accepts PostgreSQL.
		/// </summary>
		internal static string TestConnectioStringServer(string serverType, string connectionString)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "TestConnectioStringServer",
				LogCommand.AddStringValue, "serverType", serverType,
				LogCommand.AddStringValue, "connectionString", Utility.ConcealString(connectionString));

			string s = ManagedResources.Instance["ServerTypeNotSelected"];
			if (serverType != null)
			{
				Driver driver = null;
				switch (serverType.Trim())
				{
					case "Db2":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.Db2ConnectionString;
						driver = new Db2Driver(connectionString);
						break;
					case "MySql":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.MySqlConnectionString;
						driver = new MySqlDriver(connectionString);
						break;
					case "Oracle":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.OracleConnectionString;
						driver = new OracleDriver(connectionString);
						break;
					case "SqlServer":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.SqlServerConnectionString;
						driver = new MSSQLDriver(connectionString);
						break;
					case "PostgreSQL":
						if (connectionString == null || connectionString.Trim() == "******************************")
							connectionString = AdHocSettings.PostgreSQLConnectionString;
						driver = new PostgreSQLDriver(connectionString);
						break;
				}

				if (driver != null)
				{
					try
					{
						driver.CheckConnection();
						s = "ok";
					}
					catch (Exception ex)
					{
						Log.WriteError(Log.AddStringValues(new[] { "serverType", serverType, "connectionString", Utility.ConcealString(connectionString) })
						                , ex);

						s = ex.Message;
					}
				}
			}
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "TestConnectioStringServer",
				LogCommand.AddStringValue, "s", s);
			return s;
		}

		/// <summary>
		/// Writes the test result as the whole response body and ends the response.
		/// </summary>
		private static void TestConnectioString(NameValueCollection param)
		{
			string s = TestConnectioStringServer(param["ServerType"], param["ConnectionString"]);
			var response = HttpContext.Current.Response;
			response.Output.Write(s);
			response.End();
		}

		/// <summary>
		/// Null or empty ids are ignored. Removing an id that is not registered does nothing and
		/// logs nothing.
		/// </summary>
		internal static void InvalidateTask(string taskId)
		{
			if (string.IsNullOrEmpty(taskId))
				return;

			HttpResponse value;
			if (Tasks.TryRemove(taskId, out value))
				Log.WriteToLog(LogArea.ResponseServer,
				               LogCommand.AddStringValue, "Removed task with Id", taskId);
		}

		/// <summary>
		/// Writes a generator's content to the response in one of two modes. Generators without an
		/// input file write their in-memory bytes. Generators with an input file stream that file
		/// in chunks. The content type and, for named output, an attachment header are set as well.
		/// </summary>
		internal static void RenderContentToResponse(HttpResponse response, IContentGenerator contentGenerator)
		{
			if (contentGenerator.InputFileName == null)
			{
				var bytes = contentGenerator.Content;
				try
				{
					response.BinaryWrite(bytes);
				}
				catch (HttpException e)
				{
					Log.WriteError(Log.AddVariableBaseDesc("contentGenerator", contentGenerator, true), e);
					// If the binary write fails, the bytes are written as base64 characters
					// instead. Twice the byte count is more than the roughly four-thirds that
					// base64 needs.
					char[] c = new char[2*bytes.Length];
					int length = Convert.ToBase64CharArray(bytes, 0, bytes.Length, c, 0);
					response.Write(c, -100, length);
				}
			}
			response.ContentType = contentGenerator.Type;

			if (contentGenerator.OutputFileName != null)
			{
				// The file name is quoted in the Content-Disposition header.
				string disposition = string.Format("attachment; filename=\"{0}\"",contentGenerator.OutputFileName);
				response.AppendHeader("Content-Disposition", disposition);
				if (AdHocSettings.IsMVCApp)
				{
					// workaround for MVC framework, see netSearch result:
					// http://www.google.ru/search?q=with+MVC+framework+the+custom+header+added+in+response+can+get+lost+just+after+action+method+code+executed.&ie=utf-8&oe=utf-8&aq=t&rls=org.mozilla:ru:official&client=firefox-a&channel=np
					response.Charset = "MVCHACK" + disposition;
				}
			}
			
			if (contentGenerator.InputFileName != null)
			{
				int fileBufferedLength = 4096; // 4Kb
				// DeleteOnClose removes the file when the stream is disposed, so a generator
				// backed by a file can be rendered only once, and a second request with the same
				// fid fails to open it.
				using (var stream = new FileStream(
					contentGenerator.InputFileName, FileMode.Open, FileAccess.Read, FileShare.Read, fileBufferedLength,
					FileOptions.DeleteOnClose))
				{
					// Convert.ToInt32 throws OverflowException for files larger than
					// Int32.MaxValue bytes.
					var length = Convert.ToInt32(stream.Length);
					var chunkLength = length;
					// Reads are capped at MaximumFileSizeForDownloadBuffering. For example, a 10
					// MB file with a 1 MB cap is sent in 10 reads, each flushed.
					if (chunkLength > AdHocSettings.MaximumFileSizeForDownloadBuffering)
						chunkLength = AdHocSettings.MaximumFileSizeForDownloadBuffering;

					var buffer = new byte[chunkLength];
					var c = new char[chunkLength*2];
					// Streaming stops early if the client disconnects. A chunk that fails to write
					// is retried as base64 text.
					while (length > 0 && response.IsClientConnected)
					{
						var toWrite = stream.Read(buffer, 0, chunkLength);
						try
						{
							response.OutputStream.Write(buffer, 0, toWrite);
							response.Flush();
						}
						catch (Exception ex)
						{
							Log.WriteError(
								Log.AddVariableBaseDesc("contentGenerator", contentGenerator, true)
								+ Log.AddStringValue("contentGenerator.InputFileName", contentGenerator.InputFileName),
								ex);
							var charCount = Convert.ToBase64CharArray(buffer, 0, toWrite, c, 0);
							response.Write(c, -100, charCount);
							response.Flush();
						}
						length -= toWrite;
					}
				}
			}
		}

		/// <summary>
		/// Restores the full report set that the web-grid path put aside when it rendered a single
		/// part, and removes the stashed entry, so the temporary one-part set does not stay current
		/// after this request.
		/// </summary>
		protected override void OnUnload(EventArgs e)
		{
			HttpContext ctx = HttpContext.Current;
            var rs = Teltera.AdHoc.Toolkits.RequestToolkit.PickExistingOrDefault<ReportSet>("reportSetCache", ctx);
			if (rs != null)
			{
				AdHocContext.CurrentReportSet = rs;
                Teltera.AdHoc.Toolkits.RequestToolkit.Remove("reportSetCache", ctx);
			}
		}

		/// <summary>
		/// Handles each request by trying handlers in order and returning after the first that
		/// answers. The order is static resources, the web service layer, login, report copy,
		/// logoff, a report-exists check, fid download, and then the p path switch. Before the
		/// switch, most paths load the current report and set its row limit to int.MinValue. Most
		/// exits call InvalidateTask and restore the report set saved for auto-update requests.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
            // Static resource requests are answered fully and return before logging or task
            // registration.
            if (StaticResourceToolkit.ProcessResourcesRequest(Request, Response))
                return;

		    bool maintenanceEventWritingDisabled = false;
			if (Request != null && !string.IsNullOrEmpty(Request.RawUrl))
			{
				// Requests for the three maintenance-session commands are matched
				// case-insensitively in the raw URL and skip the entry log note.
				if ((Request.RawUrl.ToLower().Contains("wscmd=initiatemaintenancesession")
				     || Request.RawUrl.ToLower().Contains("wscmd=invalidatemaintenancesession")
				     || Request.RawUrl.ToLower().Contains("wscmd=maintenancesessioncmd")))
				{
					maintenanceEventWritingDisabled = true;
				}
			}
			if (!maintenanceEventWritingDisabled)
				Log.WriteToLog(LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "OnLoad",
               LogCommand.AddStringValue, "RawUrl", Request.RawUrl);
			
            base.OnLoad(e);

			HttpContext context = HttpContext.Current;

			string taskId = Request.Params["taskId"];
			// The response is registered only when the id is new, so a duplicate id does not
			// replace the first request's response.
			if (!string.IsNullOrEmpty(taskId) && Tasks.TryAdd(taskId, context.Response))
				Log.WriteToLog(LogArea.ResponseServer,
					LogCommand.AddStringValue, "Added task with Id", taskId);

            // When the web service layer handles the request, nothing else on this page runs.
            if (WebServer.ProcessRequest(Request, Response))
			{
				InvalidateTask(taskId);
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
					LogCommand.AddSimpleMessage, "pt1");
				return;
			}

			Utility.RegisterResponseServerScript("EditorBaseControl");

            bool wizTest = Request.Params["login"] == "1";

            if (wizTest)
            {
                this.GetParentControl().Controls.Add(new Teltera.Web.UI.LoginControl() );
                InvalidateTask(taskId);
                Log.WriteToLog(
                    LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
                    LogCommand.AddSimpleMessage, "pt2");
                return;
            
            }

			// Built-in commands are registered on every request before any cmd is executed further
			// down. Re-registering only overwrites the same entries.
			SetServerCommand("testConnectioString", TestConnectioString);
			SetServerCommand("testLicenseKey", TestLicenseKey);
			SetServerCommand("TestXmlHttpRequest", TestXmlHttpRequest);
		    SetServerCommand("GetOptionsByPath", GetOptionsByPath);

		    string copy = Request.Params["copy"];
			
		    // copy=1 copies every report from the file-system config to the database config, and
		    // copy=2 copies in the other direction. One HTML line is written per report with OK or
		    // the error message.
		    if (copy == "1" || copy == "2")
		    {
		        context.Response.Write(string.Format("{0}...<br>", ManagedResources.Instance["Copying"]));

				AdHocConfig inConfig, outConfig;
		        inConfig = new FileSystemAdHocConfig();
		        
				outConfig = new DatabaseAdHocConfig();
		        if (AdHocSettings.SavedReportsTable != null)
		            (outConfig as DatabaseAdHocConfig).SavedReportsTable = AdHocSettings.SavedReportsTable;
						
				if (copy == "2")
				{
					var swapBuff = inConfig;
					inConfig = outConfig;
					outConfig = swapBuff;
				}

		        foreach (ReportImportResult result in ImportReports(inConfig, outConfig))
		        {
		            context.Response.Write(string.Format("{0} - {1}<br>", result.ReportInfo.Name,
		                                                 result.Exception == null ? "OK" : result.Exception.Message));
		        }

		        context.Response.Write("complete");
				InvalidateTask(taskId);
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
					LogCommand.AddSimpleMessage, "pt3");
		        return;
		    }

			// Logging off here only writes the localized message. CompleteRequest skips the
			// remaining pipeline events.
			if (Request.Params["logoff"] == "1")
			{
				context.Response.Write(String.Format("{0}...", ManagedResources.Instance["LoggedOff"]));
				InvalidateTask(taskId);
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
					LogCommand.AddSimpleMessage, "pt4");
				context.ApplicationInstance.CompleteRequest();
				return;
			}

            // Answers "yes" or "no" as the whole response.
            string reportExistsToOtherUser = Request.Params["ReportExistsToOtherUser"];
            if (reportExistsToOtherUser != null)
            {
                var strResult = Utility.ReportExistsToOtherUser(reportExistsToOtherUser) ? "yes" : "no";
                Log.WriteToLog(LogArea.ResponseServer,
					LogCommand.AddStringValues, new[] { "reportExistsToOtherUser", reportExistsToOtherUser, "pt7", strResult });
                context.Response.Write(strResult);
				InvalidateTask(taskId);
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
					LogCommand.AddSimpleMessage, "pt7");
				context.ApplicationInstance.CompleteRequest();
				return;
            }

            // Serves content stored earlier through Add, such as redirected exports and chart
            // images. An unknown or expired id ends the request with an empty body.
            string fid = Request.Params["fid"];
			if (fid != null)
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddStringValue, "fileId", fid);
				var gen = Get(fid);
				if (gen == null)
				{
					InvalidateTask(taskId);
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
						LogCommand.AddSimpleMessage, "pt8");
					context.ApplicationInstance.CompleteRequest();
					return;
				}
				RenderContentToResponse(Response, gen);
				InvalidateTask(taskId);
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
					LogCommand.AddSimpleMessage, "pt9");
				context.ApplicationInstance.CompleteRequest();
				return;
				
			}
		    // p is derived exactly as in OnPreInit, and the two must stay in step because
		    // OnPreInit uses it to choose the master page. For example, output=PDF gives
		    // "PDFcontent", and a friendly report name alone gives the web-grid path.
		    string p = Request.Params["p"];
		    if (p == null)
		    {
		        p = "";
				var output = Request.Params["output"] ?? Request.Params["export"];
				if (output != null)
					p = output + "content";
				else if (Utility.GetFriendlyRnValue(Request) != null)
					p = PATH_WEB_GRID;
            }

			// The sleep parameter delays the request by that many seconds. A non-numeric value
			// makes Convert.ToInt32 throw.
			if (!string.IsNullOrEmpty(Request["sleep"]))
			{
				Thread.Sleep(Convert.ToInt32(Request["sleep"]) * 1000);
			}

			ReportSet rs = null;
			int? savedTop = null;
			
			// && binds tighter than ||, so the report is loaded for any non-empty path other than
			// the web grid, the combined column list and the two value lists, or whenever print=1,
			// whatever the path.
			if (!string.IsNullOrEmpty(p) && p.ToUpper(CultureInfo.InvariantCulture) != PATH_WEB_GRID
				&& p.ToUpper(CultureInfo.InvariantCulture) != PATH_COMBINED_COLUMN_LIST
				&& p.ToUpper(CultureInfo.InvariantCulture) != PATH_EXISTENT_VALUES_LIST
				&& p.ToUpper(CultureInfo.InvariantCulture) != PATH_EXISTENT_POPUP_VALUES_LIST
				|| context.Request.Params["print"] == "1")
			{
				Log.WriteToLog(LogArea.ResponseServer, LogCommand.AddStringValue, "autoupdaterequest", Request.Params["autoupdaterequest"]);
				// Auto-update requests keep a separate copy of the current set, made through XML
				// before LoadReport replaces it. rs is made current again on the exit paths below.
				if (Request.Params["autoupdaterequest"] == "1" && AdHocContext.CurrentReportSet != null)
				{
					rs = new ReportSet();
					// in the case of a html chart, it's critical to set the report full name here
					// otherwise, the report full name will be lost in the actual report set
					rs.ReadXml(AdHocContext.CurrentReportSet.WriteXmlWithoutAnyChanges());
				}
				Utility.LoadReport(this.Page);

				// The loaded set's row limit is saved and replaced by int.MinValue. Exports
				// restore it from savedTop, and print mode restores it after rendering.
				savedTop = AdHocContext.CurrentReportSet.Top;
				AdHocContext.CurrentReportSet.Top = int.MinValue;
			}
			string contentMode = "";
			// thumbnail=1 or 2 on the web-grid path switches to the thumbnail branch. contentMode
			// keeps which of the two was asked for.
			if (p.ToUpper(CultureInfo.InvariantCulture) == PATH_WEB_GRID)
			{
                var thumbMode = context.Request.Params["thumbnail"];
                if (thumbMode == "1" || thumbMode == "2")
                {
                    p = PATH_WEB_GRID_THUMBNAIL;
                    contentMode = thumbMode;
                }
			}

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddStringValue, "path", p);
			switch (p.ToUpper(CultureInfo.InvariantCulture))
		    {
				#region  WebGrid
				// Loads the user control named by the content parameter, adding ".ascx" when
				// missing. Both break and goto skipPath end in the shared cleanup after the
				// switch.
				case PATH_CUSTOM_CONTENT:
					Control parent = GetParentControl();
					string content = Request.Params["content"];
					if (!content.EndsWith(".ascx"))
						content += ".ascx";
					var control = this.LoadControl(content);
					control.ID = "ContentControl";
					parent.Controls.Add(control);
					break;
                case PATH_WEB_GRID:
                    {
                        NameValueCollection requestParams = context.Request.Params;
                        bool reportonly = requestParams["reportonly"] == "1";
                        bool printMode = requestParams["print"] == "1";
                        var newRpn = requestParams["reportPartName"];
						
                        // With reportPartName, a copy with only that part enabled becomes the
                        // current set. The full set is stashed under "reportSetCache", and
                        // OnUnload makes it current again.
                        ReportSet rsCurrent = AdHocContext.CurrentReportSet;
                        if (!string.IsNullOrEmpty(newRpn))
                        {
                            var tempRs = new ReportSet();
                            tempRs.ReadXml(rsCurrent.WriteXmlWithoutAnyChanges());
                            tempRs.ReportFullName = rsCurrent.ReportFullName;
                            Utility.EnableReports(tempRs, new[] { newRpn });
	                        Teltera.AdHoc.Toolkits.RequestToolkit.Store("reportSetCache", rsCurrent);
                            AdHocContext.CurrentReportSet = rsCurrent = tempRs;
                        }
                        var previewControl = new ReportContentRenderer();
                        previewControl.ReportPreviewControl.SubReportName = requestParams["srn"];
                        previewControl.ReportPreviewControl.AddStyles = requestParams["addstyles"] != "0";
                        previewControl.ReportPreviewControl.ReportOnly = reportonly;
                        previewControl.ReportPreviewControl.ResultsInterval = new Interval(requestParams["results"]);
                        // Print mode and the master or master2 parameters turn off JavaScript
                        // animation. Print mode also renders for print with the export row limit,
                        // without paging, and adds window.print() to the init script.
                        if (printMode || requestParams["master"] != null || requestParams["master2"] != null)
                            previewControl.ReportPreviewControl.RenderingOptions.WithoutJsAnimation = true;
                        if (printMode)
                        {
                            previewControl.ReportPreviewControl.RenderingOptions.ForPrint = true;
                            rsCurrent.Top = AdHocSettings.ExportLimit;
                            previewControl.ReportPreviewControl.AllowPaging = false;
                        }
                        // The init script gives the client script the handler URL, the query
                        // invalidation count, the SQL timeout and the resources URL.
                        var initScript = new LiteralControl(
							string.Format(
                                "<script type='text/javascript' language='JavaScript'>EBC_Init('{0}', '{1}', {2}, '{3}'); {4}</script>",
                                AdHocSettings.ResponseServerWithDelimiter, Driver.QuantityOfCallsInvalidate,
                                AdHocSettings.SqlCommandTimeout, AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter, printMode ? "window.print();" : ""));
                        var rtlStyle = new LiteralControl("<style type=\"text/css\">div{direction:rtl;}tr.VisualGroup td{text-align:right !important;}</style>");
                        // reportonly output goes straight into the page's controls, without the
                        // HTML skeleton that GetParentControl would build.
                        var parentControls = reportonly ? Controls : GetParentControl().Controls;
                        if (AdHocSettings.Culture.TextInfo.IsRightToLeft)
                            parentControls.Add(rtlStyle);
                        parentControls.Add(previewControl.ReportPreviewControl);
                        parentControls.Add(initScript);

                        if (context != null && context.Request.Params["paging"] == "0")
                            rsCurrent.PreventPagination();

                        // In print mode the row limit saved before loading is reapplied once
                        // rendering is done.
                        if (printMode && savedTop!= null)
                        {
                            rsCurrent.SetVolatileOption(StandardVolatileOption.SetTopAfterRendering, savedTop.Value);
                        }
                    }
						goto skipPath;
				case PATH_WEB_GRID_THUMBNAIL:
					var reportInfo = new ReportInfo(Utility.GetFriendlyRnValue(context.Request));
						Log.WriteToLog(
							LogArea.ResponseServer, LogCommand.AddStringValue, "thumbMode", contentMode,
							LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
						// Mode "1" renders the thumbnail and mode "2" the pad for the named
						// report. Expires -1 keeps the result out of caches.
						if (contentMode == "1")
							this.Controls.Add(Utility.RetrieveThumbnail(reportInfo));
						else if (contentMode == "2")
							this.Controls.Add(Utility.RetrievePad(reportInfo));
					context.Response.Expires = -1;
						goto skipPath;
				#endregion
				#region NO_KEY
				// Shows the localized notice that a license key is required.
				case PATH_NO_KEY:
				{
						Control noKeyParent = GetParentControl();
						noKeyParent.Controls.Add(new LiteralControl(ManagedResources.Instance["AdHocExpressEditionRequiresLicenseKey"]));
				}
						goto skipPath;
				#endregion
				#region BLANK
				// Returns an empty page with no content.
				case PATH_BLANK_CONTENT:
					goto skipPath;
				#endregion
				
				default:
				{
					// Paths ending in "CONTENT" are exports. The 7-character suffix is removed to
					// get the output type key, and "XLS" maps to "XLS(MIME)". For example,
					// "xlscontent" becomes "XLS(MIME)". An unknown key falls through to the
					// command and maintenance handling below.
					string format = p.ToUpper(CultureInfo.InvariantCulture);
					if (format.EndsWith("CONTENT"))
				{
					format = format.Substring(0, format.Length - 7);
					if (format == "XLS")
						format = "XLS(MIME)";
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddStringValue, "key", format);
					var reportGen = AdHocSettings.OutputTypes[format];
					
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddVariableBaseDesc, "reportGen", reportGen, true);
					if (reportGen != null)
					{
						// The generator starts as an empty file generator and is replaced by the
						// real output when generation succeeds.
						IContentGenerator gen = new FileContentGenerator(Guid.NewGuid().ToString(), new byte[0], "");
						try
						{
							ReportSet exportRs = AdHocContext.CurrentReportSet;
							// The export uses the export row limit, and the volatile flags below
							// tell generation it is exporting, and to Word or Excel where that
							// applies. They are removed after generation succeeds.
							exportRs.Top = AdHocSettings.ExportLimit;
							exportRs.SetVolatileOption(StandardVolatileOption.Exporting, true);
							// these are workarounds for currently missing export type info,
							if (format == "DOC")
								exportRs.SetVolatileOption(StandardVolatileOption.ExportToWord, true);
							if (format == "XLS(MIME)")
								exportRs.SetVolatileOption(StandardVolatileOption.ExportToExcel, true);
							
							// PDF, Excel, Word and the web-grid name never take filters from the
							// query string. Other formats load them when query filters are
							// enabled, or when the set has no filters.
							bool noClientQueryParams = format == PATH_WEB_GRID || format == "PDF" || format == "XLS(MIME)" || format == "DOC";
							bool useQuery = FiltersToolkit.UseFiltersFromQuery();
							if (!noClientQueryParams)
							{
								if (useQuery || exportRs.Filters.Count == 0)
								{
									NameValueCollection requestParams = context.Request.Params;
									FiltersToolkit.LoadFiltersFromQuery(exportRs, requestParams);
								}
							}

							// With rpn, only that part is exported, from an XML copy of the set
							// that keeps its full name. The current set is then set back to
							// exportRs.
							var rpn = Request.Params["rpn"];
							if (rpn != null && rpn.Trim() != "")
							{
								var partReportSet = new ReportSet();
								partReportSet.ReadXml(exportRs.WriteXmlWithoutAnyChanges());
								partReportSet.ReportFullName = exportRs.ReportFullName;
								Utility.EnableReports(partReportSet, new[] { rpn });
								gen = reportGen.GenerateOutput(partReportSet);
								AdHocContext.CurrentReportSet = exportRs;
							}
							else
								gen = reportGen.GenerateOutput(exportRs);
							exportRs.RemoveVolatileOption(StandardVolatileOption.ExportToWord);
							exportRs.RemoveVolatileOption(StandardVolatileOption.ExportToExcel);
							exportRs.RemoveVolatileOption(StandardVolatileOption.Exporting);
						}
						catch(OutOfMemoryException ex)
						{
							Log.WriteToLog(LogArea.ResponseServer, LogCommand.AddStringValue, "", "GenerateOutput error");
							Log.WriteError(
								Log.AddStringValue("key", format) + Log.AddVariableBaseDesc("reportGen", reportGen, true) +
									Log.AddReportSetData("AdHocContext.CurrentReportSet", AdHocContext.CurrentReportSet), ex);
							// Out of memory during generation answers 507 with a localized
							// message, restores the auto-update set, and ends the response.
							context.Response.StatusCode = 507;
							context.Response.StatusDescription = string.Format(ManagedResources.Instance["InsufficientSystemResourcesMessage"], format);
							InvalidateTask(taskId);
							if (rs != null)
							{
								AdHocContext.CurrentReportSet = rs;
							}
							context.Response.End();
						}
						catch (PathTooLongException ex)
						{
							Log.WriteError("Path too long exception occurred", ex);
							Response.StatusCode = 500;
							Response.StatusDescription = ManagedResources.Instance["PathTooLongErrorMessage"] + "\n"
                                                         + ex.Message;
							Response.End();
						}
						
						// With redirected exports, the content is stored through Add and the
						// browser is sent to "fid=<id>", which the fid branch of the next request
						// serves. Redirect(…, false) lets this request continue to the cleanup
						// below. If redirecting fails, the URL is written out instead.
						if (AdHocSettings.RedirectExports)
						{
							string redirectTo = AdHocSettings.ResponseServerWithDelimiter;
							redirectTo += "fid=" + ResponseServer.Add(gen);
							try
							{
								Log.WriteToLog(
									LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
									LogCommand.AddSimpleMessage, "pt10");
								context.Response.Redirect(redirectTo, false);
							}
							catch (Exception ex)
							{
								Log.WriteError("", ex);
								context.Response.Write(redirectTo.ToCharArray(), -200, redirectTo.Length);
							}
						}
						else
						{
							RenderContentToResponse(Response, gen);
						}
						InvalidateTask(taskId);
						// The auto-update set is restored when there is one. Otherwise the row
						// limit that was replaced by int.MinValue is put back.
						if (rs != null)
						{
							AdHocContext.CurrentReportSet = rs;
						}
						else if (savedTop != null)
						{
							AdHocContext.CurrentReportSet.Top = savedTop.Value;
						}
					
						Log.WriteToLog(
							LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
							LogCommand.AddSimpleMessage, "pt11");
						context.ApplicationInstance.CompleteRequest();
						return;
					}
				}
				// browsercount=1 writes the number of entries in the cached application-state
				// list, or 0 when there is none.
				bool intState = Request.Params["browsercount"] == "1";
				
				if (intState)
				{
					Control parentc = GetParentControl();
					int count = 0;
					ArrayList states = Teltera.AdHoc.Utility.FindCacheValue("IAHApplicationStateControlStatus") as ArrayList;
					if (states != null)
						count = states.Count;
					parentc.Controls.Add(new LiteralControl(count.ToString()));
				}

				// The two test commands first run their logging variants through the switch, then
				// ExecuteCommand runs the registered delegate with the same name, ignoring case.
				// For example, cmd=testLicenseKey runs TestSaveLicenseKey and then TestLicenseKey,
				// which writes the result and ends the response.
				string commandName = Request.Params["cmd"];
				if (commandName != null)
				{
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddStringValue, "commandName", commandName);
					switch (commandName.ToUpper(CultureInfo.InvariantCulture))
					{
						case "TESTLICENSEKEY":
							TestSaveLicenseKey(Request.Params);
							break;
						case "TESTCONNECTIOSTRING":
							TestSaveConnectionString(Request.Params);
							break;
					}
					ExecuteCommand(commandName);
				}

				// Writes the cache records in binary: a 4-byte count from BinaryWriter, then each
				// record's own serialized form, in order.
				string listCacheRecords = Request.Params["list_cache_records"];
				if (!string.IsNullOrEmpty(listCacheRecords))
				{
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddStringValue, "listCacheRecords", listCacheRecords);
					Teltera.AdHoc.CacheRecordInfo[] items = Teltera.AdHoc.FusionCache.Items;
					using (var bw = new BinaryWriter(context.Response.OutputStream))
					{
                        bw.Write(items.Length);
                        for (int i = 0; i<items.Length; i++)
						{
							items[i].Write(bw);
						}
					}
					context.Response.Flush();
					InvalidateTask(taskId);
					if (rs != null)
					{
						AdHocContext.CurrentReportSet = rs;
					}
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
						LogCommand.AddSimpleMessage, "pt13");
					context.ApplicationInstance.CompleteRequest();
					return;
				}

				// Refreshes one cache record and writes its result text, or "Record not found" for
				// an unknown id.
				string refreshCacheRecordId = Request.Params["refresh_cache_record"];
				if (!string.IsNullOrEmpty(refreshCacheRecordId))
				{
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddStringValue, "refreshCacheRecord", refreshCacheRecordId);
					var info = Teltera.AdHoc.FusionCache.GetItem(refreshCacheRecordId);
					if (info == null)
					{
						context.Response.Output.Write("Record not found");
						context.Response.Flush();
						InvalidateTask(taskId);
						if (rs != null)
						{
							AdHocContext.CurrentReportSet = rs;
						}
						Log.WriteToLog(
							LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
							LogCommand.AddSimpleMessage, "pt14");
						context.ApplicationInstance.CompleteRequest();
						return;
					}
					string s = info.Refresh();
					context.Response.Output.Write(s);
					context.Response.Flush();
					InvalidateTask(taskId);
					if (rs != null)
					{
						AdHocContext.CurrentReportSet = rs;
					}
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
						LogCommand.AddSimpleMessage, "pt15");
					context.ApplicationInstance.CompleteRequest();
					return;
				}
				
				// The value is how many minutes from now the scheduler may run, for example "15"
				// stops it 15 minutes later. A non-numeric value is logged and leaves the stop
				// time at now.
				string runScheduledReports = Request.Params["run_scheduled_reports"];
				if (!string.IsNullOrEmpty(runScheduledReports))
				{
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddStringValue, "runScheduledReports", runScheduledReports);
					DateTime stopScheduler = DateTime.Now;
					try
					{
						int minStopTime = Convert.ToInt32(runScheduledReports);
						stopScheduler = stopScheduler.AddMinutes(minStopTime);
					}
					catch (Exception ex)
					{
						Log.WriteError(Log.AddStringValue("runScheduledReports", runScheduledReports), ex);
					}

					AdHocScheduler.RunScheduledReports(context.Response.Output, stopScheduler);
					InvalidateTask(taskId);
					if (rs != null)
					{
						AdHocContext.CurrentReportSet = rs;
					}
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad",
						LogCommand.AddSimpleMessage, "pt16");
					context.ApplicationInstance.CompleteRequest();
					return;
				}

				// With no path, no command and no state query, the page shows system information.
				// clear=1 first invalidates the driver's schema cache, and any other request first
				// tries to run a broadcast command.
				if (p == "" && commandName == null && !wizTest && !intState)
				{
					if (Request.Params["clear"] == "1")
					{
						Log.WriteToLog(LogArea.ResponseServer, LogCommand.AddSimpleMessage, "clear=1 signal received");
						AdHocContext.Driver.InvalidateSchemaCache();
					}
					else
						Teltera.AdHoc.Toolkits.ServerToolkit.TryExecuteBroadcastedCommand(Request);

					Control info = GetParentControl();
					info.Controls.Add(new SystemInfoControl() {PassDiagnosticTests = !AdHocSettings.ShowResponseServerDetails});
					context.Response.Expires = 0;
				}
				}
				break;
		    }
		    // Shared cleanup for the switch cases: it drops the task entry and makes the
		    // auto-update set current again.
		    skipPath:
			InvalidateTask(taskId);
			if (rs != null)
			{
				AdHocContext.CurrentReportSet = rs;
			}
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnLoad");
		}

        /// <summary>
        /// Registered as the GetOptionsByPath command. It reads p, builds the matching option list,
        /// and writes it as JSON through WriteOptGroupsJson. Unknown paths fall back to lists
        /// stored with SetData. OnLoad reaches it through cmd, and because p is non-empty there,
        /// OnLoad first loads the report unless p is one of its excluded list paths.
        /// </summary>
        private void GetOptionsByPath(NameValueCollection param)
        {
            if (HttpContext.Current == null || HttpContext.Current.Request == null)
                return;

            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "GetOptionsByPath");
            Hashtable result;

            string path = HttpContext.Current.Request.Params["p"];
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddStringValue, "path", path);

            if (string.IsNullOrEmpty(path))
            {
                Log.WriteToLog(
                    LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetOptionsByPath");
                return;
            }

            try
            {
                string subPath = path.ToUpper(CultureInfo.InvariantCulture);

                switch (subPath)
                {
                    case PATH_TABLE_LIST:
                        result = GetTableList();
                        // The table list is sorted in every group, including the empty-key group
                        // that holds "...".
                        result = Sort(result);
                        break;
                    case PATH_USED_TABLE_LIST:
                        // The tables parameter is split on quotes and commas. An absent parameter
                        // is treated as empty.
                        result = GetUsedTablesList(DatabaseToolkit.SplitTablesFromDesignerParam(
                                                       Request.Params["tables"] ?? "", new[] { '\'', ',' }, false, -1));
                        break;
                    case PATH_COMBINED_COLUMN_LIST:
                        var tableNames = DatabaseToolkit.SplitTablesFromDesignerParam(
                                                       Request.Params["tables"] ?? "", new[] { '\'', ',' }, false, -1);
                        bool includeBlank = Request.Params["includeBlank"] != "false";
                        string defaultAdvancedTypeGroup = Request.Params["defaultAdvancedTypeGroup"];
                        if (string.IsNullOrEmpty(defaultAdvancedTypeGroup))
                            defaultAdvancedTypeGroup = StandardAggregateFunctionKey.NONE;
                        bool needJoin = Request.Params["joinFields"] == "true";
                        bool addExpression = Request.Params["addExpression"] == "true";

                        bool forFilterList = Request.Params["filterList"] == "true";
                        result = GetColumnList(tableNames, includeBlank, needJoin, defaultAdvancedTypeGroup,
                           AdHocSettings.ShowTableNames, addExpression, forFilterList);
                        // Items are filtered first by type group, and the expression item is added
                        // at that step if requested, then by exact data type.
                        result = FilterByDataAttribute(result, Request.Params["typeGroup"], "dataTypeGroup", addExpression);
                        result = FilterByDataAttribute(result, Request.Params["type"], "dataType", false);
                        break;
                    case PATH_FUNCTION_LIST:
                        string type = Request.Params["type"];
                        string typeGroup = Request.Params["typeGroup"];
                        // includeBlank decides whether the none entry is captioned "..." or left
                        // out, since GetFunctionList skips it for a null caption.
                        includeBlank = Request.Params["includeBlank"] != "false";
                        bool includeGroupBy = Request.Params["includeGroupBy"] != "false";
                        bool forSubtotals = Request.Params["forSubtotals"] == "true";
                        bool extraFunction = Request.Params["extraFunction"] == "true";
                        bool forceEmptySelector = Request.Params["forceEmptySelector"] == "true";
                        bool onlyNumericResults = Request.Params["onlyNumericResults"] == "true";
                        result = GetFunctionList(typeGroup, type,
                            includeBlank ? "..." : null, includeGroupBy, forSubtotals, extraFunction, onlyNumericResults, forceEmptySelector);
                        break;
                    case PATH_FORMAT_LIST:
                        bool onlySimple = Request.Params["onlySimple"] == "true";
                        bool forceSimple = Request.Params["forceSimple"] == "true";
                        typeGroup = Request.Params["typeGroup"];
                        result = GetFormatList(Request.Params["colFullName"], typeGroup, onlySimple, forceSimple);
                        break;
                    case PATH_VG_STYLE_LIST:
                        result = GetVgStyleList();
                        break;
                    case PATH_PERIOD_LIST:
                        result = GetPeriodList();
                        break;
                    case PATH_OPERATOR_LIST:
                        typeGroup = Request.Params["typeGroup"];
                        string tables = Request.Params["tables"];
                        string columnFullName = Request.Params["colFullName"];
                        bool isProc = false;
                        // isProc becomes true as soon as one named table is a stored procedure,
                        // and the loop stops there.
                        if (tables != null)
                        {
                            string[] ts = DatabaseToolkit.SplitTablesFromDesignerParam(tables, new[] { '\'' }, true, -1);
                            var dbSchema = AdHocContext.Driver.DatabaseSchema;
                            using (dbSchema.ReadLockTables)
                            {
                                for (int i = 0; i < ts.Length && !isProc; i++)
                                {
                                    Table t = dbSchema.Tables[ts[i]];
                                    isProc = t != null && t.Type == TableType.StoredProcedure;
                                }
                            }
                        }
                        result = GetOperatorList(Utility.GetTypeOrTypeGroup(typeGroup), isProc, columnFullName);
                        break;
                    case PATH_DD_STYLE_LIST:
                        result = GetDrillDownStyleList();
                        break;
                    case PATH_EXPRESSION_TYPE_LIST:
                        result = GetExpressionTypeList();
                        break;
                    case PATH_SUBREPORT_LIST:
                        result = GetSubreports();
                        break;
                    case PATH_EXISTENT_VALUES_LIST:
                        string fullColumnName = Request.Params["columnName"];
                        Log.WriteToLog(LogArea.ResponseServer, LogCommand.AddStringValue, "fullColumnName", fullColumnName);
                        // A count of -1 means the configured equals-select limit. A non-empty
                        // clear parameter detaches the current report set, so values come from a
                        // plain column query unless tbl0 names a table.
                        var count = -1;
                        if (Request.Params["count"] != null)
                            count = Int32.Parse(Request.Params["count"]);
                        bool forTree = Request.Params["forTree"] != null;
                        ReportSet currentRs = null;
                        if (string.IsNullOrEmpty(Request.Params["clear"]))
                            currentRs = AdHocContext.CurrentReportSet;
                        if (!forTree)
                            result = GetExistentValuesList(fullColumnName, count == -1 ? AdHocSettings.EqualsSelectLimit : count, currentRs);
                        else
                        {
                            // Tree values are flattened by WriteTree into "|"-joined paths, one
                            // item per leaf.
                            var tree = AdHocSettings.AdHocConfig.GetPossibleValuesAsTree(fullColumnName,
                                     count == -1 ? AdHocSettings.EqualsSelectLimit : count, currentRs);
                            var elb = new List<string>();
                            var evl = new List<string>();
                            foreach (var node in tree)
                            {
                                WriteTree(node, string.Empty, string.Empty, ref elb, ref evl);
                            }
                            result = new Hashtable();
                            var optGroupList = new ListItemCollection();
                            result.Add(string.Empty, optGroupList);
                            for (int i = 0; i < elb.Count; i++)
                            {
                                ListItem li = new ListItem(elb[i], evl[i]);
                                optGroupList.Add(li);
                            }
                        }
                        break;
                    case PATH_EXISTENT_POPUP_VALUES_LIST:
                        string fcoln = Request.Params["columnName"];
                        // A column with a custom popup page gets a small JSON object naming that
                        // page instead of a value list.
                        string customPopup = Utility.GetCustomPopupForColumn(fcoln);
                        if(!string.IsNullOrEmpty(customPopup))
                        {
                            string toRet = "{ \"userpage\": \"" + customPopup + "\"}";
                            HttpContext.Current.Response.Write(toRet);
                            Log.WriteToLog(
                                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetOptionsByPath",
                                LogCommand.AddStringValue, "toReturn", toRet);
                            return;
                        }
                        // A missing or unreadable count gives -1, which means the configured
                        // equals-select limit.
                        int cnt = Utility.GetInt(Request.Params["count"], -1);
                        ReportSet rpts = null;
                        if(string.IsNullOrEmpty(Request.Params["clear"]))
                            rpts = AdHocContext.CurrentReportSet;
                        result = GetExistentValuesList(fcoln,
                             cnt == -1 ? AdHocSettings.EqualsSelectLimit : cnt, rpts);
                        break;
                    case PATH_REPORTNAME_LIST:
                        result = GetReportList(Utility.GetFriendlyRnValue(Request));
                        break;
                    default:
                        result = GetData(subPath);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(
                    Log.AddStringValue("path", path)
                    + Log.AddNameValueCollection("param", param, true, true),
                    ex);

                // With friendly errors on, an empty table is written, which becomes "[]".
                // Otherwise a script call showing the message and the stack trace is written
                // instead of JSON.
                result = new Hashtable();
                if (!AdHocSettings.UseFriendlyErrors)
                {
                    HttpContext.Current.Response.Write(string.Format("ReportingServices.showOk('{0}')", ex.Message + "<br>" + ex.StackTrace.Replace(Environment.NewLine, "<br>")));
                    Log.WriteToLog(
                        LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetOptionsByPath",
                        LogCommand.AddStringValue, "e.Message", ex.Message);
                    return;
                }
            }
            if (result != null)
            {
                WriteOptGroupsJson(result);
            }
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "GetOptionsByPath");
        }

        /// <summary>
        /// Loads the settings once per session and decides the master page before controls are
        /// built. p is derived as in OnLoad. Only the web-grid path keeps its master page, and even
        /// then reportonly=1 or thumbnail=1 removes it.
        /// </summary>
        protected override void OnPreInit(EventArgs e)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "OnPreInit",
				LogCommand.AddStringValue, "RawUrl", Request.RawUrl);
			base.OnPreInit(e);
			// As the controls do in OnInit: the session's settings (Teltera.config) are loaded once.
			AdHocSettings.LoadOnce();
		    string path = Request.Params["p"];
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddStringValue, "path", path);
		    if (path == null)
		    {
		        path = "";
				
				var output = Request.Params["output"] ?? Request.Params["export"];
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddStringValue, "output", output);
				if (output != null)
					path = output + "content";
				else if (Utility.GetFriendlyRnValue(Request) != null)
					path = PATH_WEB_GRID;
            }

            if (path.ToUpper(CultureInfo.InvariantCulture) != PATH_WEB_GRID)
                this.MasterPageFile = null;
            else
            {
                bool thumbnail = HttpContext.Current.Request.Params["thumbnail"] == "1";
                if (HttpContext.Current.Request.Params["reportonly"] == "1" || thumbnail)
                    this.MasterPageFile = null;
            }
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "OnPreInit");
		}

		/// <summary>
		/// Filters option items by an attribute against a comma-separated list, compared
		/// case-insensitively. A leading "NOT" inverts the match, an empty list or "all" keeps
		/// everything, and "datetime" also matches "date" and "time". "..." items are always kept,
		/// and items without the attribute are treated as "unknown".
		/// </summary>
		private static Hashtable FilterByDataAttribute(Hashtable allItems, string typeList, string attrName, bool addExpression)
		{
			if (string.IsNullOrEmpty(typeList))
				return allItems;

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "FilterByDataTypeGroup",
				LogCommand.AddStringValue, "typeList", typeList,
				LogCommand.AddVariableBaseDesc, "addExpression", addExpression, true);

			bool shouldExclude = false;
			if (typeList.ToUpperInvariant().StartsWith("NOT"))
			{
				shouldExclude = true;
				// For example, "NOTdatetime" becomes "datetime", so date, datetime and time items
				// are dropped and all others kept.
				typeList = typeList.Substring(3, typeList.Length - 3);
			}

		    var types = new HashSet<string>();
		    if (typeList != null)
				foreach (string val in typeList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					types.Add(val.ToLowerInvariant());
				}
			var allItemsSelected = types.Count <= 0 || types.Contains("all");
            if(types.Contains("datetime"))
            {
                types.Add("date");
                types.Add("time");
            }

		    Hashtable hash = new Hashtable(allItems.Count);
			foreach (string key in allItems.Keys)
			{
				var hashValues = new ListItemCollection();
                var itemsByDep = (ListItemCollection) allItems[key];
                for (int i = 0; i < itemsByDep.Count; i++)
				{
                    var item = itemsByDep[i];
					if (allItemsSelected || item.Value == "...")
						hashValues.Add(item);
					else
					{
						string datatype = item.Attributes[attrName] ?? "unknown";
						bool contains = types.Contains(datatype.ToLowerInvariant());
						// In normal mode items whose type is not listed are skipped. In exclude
						// mode listed ones are skipped.
						if (shouldExclude == contains)
							continue;
						hashValues.Add(item);
					}
				}
				hash.Add(key, hashValues);

			}
			if (addExpression)
			{
				// The expression item goes into the empty-key group, once, with order "10" and a
				// string type, so later type filtering treats it as text.
				ListItemCollection blankCollection = (ListItemCollection)hash[string.Empty];
				if (blankCollection.FindByValue("-Expression-") == null)
				{
					var li = new ListItem(ManagedResources.Instance["Expression"], "-Expression-");
					li.Attributes["dataType"] = SqlType.VarChar.ToString();
					li.Attributes["dataTypeGroup"] = SqlTypeGroup.String.ToString();
					li.Attributes["optgroup"] = "";
					li.Attributes["order"] = "10";
					blankCollection.Add(li);
				}
			}
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "FilterByDataTypeGroup");
			return hash;
		}

		/// <summary>
		/// Moves the detail part's joins and filters up to the report set when the set has none of
		/// its own. Otherwise both levels are left unchanged.
		/// </summary>
		private static void ConvertReportSetV4toV5(ReportSet reportSet)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "ConvertReportSetV4toV5");

			Report detailReport = reportSet.ExistingDetailOrNull;
			if (reportSet.JoinedTables.Count == 0 && detailReport != null)
			{
				reportSet.JoinedTables.AddRange(detailReport.JoinedTables);
				detailReport.JoinedTables.Clear();
			}
			if (reportSet.Filters.Count == 0 && detailReport != null)
			{
				reportSet.Filters.AddRange(detailReport.Filters);
				detailReport.Filters.Clear();
			}

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "ConvertReportSetV4toV5");
		}

		/// <summary>
		/// Copies every report listed by inConfig into outConfig and returns one result per report,
		/// with the exception recorded for failures. Query, report and filtered-list caching are
		/// turned off during the copy, and they and the active config are restored afterwards.
		/// </summary>
		private static ReportImportResult[] ImportReports(AdHocConfig inConfig, AdHocConfig outConfig)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "ImportReports",
				LogCommand.AddVariableBaseDesc, "inConfig", inConfig, true,
				LogCommand.AddVariableBaseDesc, "outConfig", outConfig, true);

			AdHocConfig origConfig = AdHocSettings.AdHocConfig;
			outConfig._tryUseCache = false;
			bool savedQueryCache = AdHocSettings.CacheQueries;
			bool savedReportCache = AdHocSettings.CacheReports;
			bool savedFilteredCache = AdHocSettings.UseCachedFilteredLists;
			AdHocSettings.CacheQueries = false;
			AdHocSettings.CacheReports = false;
			AdHocSettings.UseCachedFilteredLists = false;

			// The active config setting is switched to the config doing the work before each load
			// and before each save.
			Settings.SetValueInternal("AdHocConfig", inConfig);
			ReportInfo[] result = inConfig.ListReports();
			// Results keep the listing order. Each entry is filled before the load is tried, so
			// failed reports still appear.
			ReportImportResult[] resultArray = new ReportImportResult[result.Length];
			int i = 0;
			foreach (ReportInfo reportInfo in result)
			{
				ReportImportResult rir = new ReportImportResult();
				rir.ReportInfo = reportInfo;
				resultArray[i] = rir;
				i++;
				try
				{
					Settings.SetValueInternal("AdHocConfig", inConfig);
					ReportSet rs = inConfig.LoadReportSetInternal(reportInfo);
					ConvertReportSetV4toV5(rs);
					Settings.SetValueInternal("AdHocConfig", outConfig);
					outConfig.SaveReportSetInternal(reportInfo, rs);
				}
				catch (Exception e)
				{
					Log.WriteError(Log.AddReportInfoData("info", reportInfo, true), e);
					rir.Exception = e;
				}
			}

			Settings.SetValueInternal("AdHocConfig", origConfig);
			AdHocSettings.CacheQueries = savedQueryCache;
			AdHocSettings.CacheReports = savedReportCache;
			AdHocSettings.UseCachedFilteredLists = savedFilteredCache;

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "ImportReports");
			return resultArray;
		}

		/// <summary>
		/// Sorts in place: the same collection object is emptied and refilled, so any reference to
		/// it, such as a Hashtable entry, sees the new order.
		/// </summary>
		internal static void Sort(ref ListItemCollection lic)
		{
			ListItem[] items = new ListItem[lic.Count];
			lic.CopyTo(items, 0);

			Array.Sort(items, new ListItemComparer());
			lic.Clear();
			lic.AddRange(items);
		}

		/// <summary>
		/// Returns a new sorted collection and leaves the passed one as it was.
		/// </summary>
		internal static ListItemCollection Sort(ListItemCollection lic)
		{
			ListItem[] items = new ListItem[lic.Count];
			lic.CopyTo(items, 0);

			Array.Sort(items, new ListItemComparer());
			lic = new ListItemCollection();
			lic.AddRange(items);
			return lic;
		}

		/// <summary>
		/// Builds a new Hashtable with a sorted copy of each group. Every value must be a
		/// ListItemCollection, or the cast throws.
		/// </summary>
		internal static Hashtable Sort(IDictionary lic)
		{
			Hashtable hash = new Hashtable(lic.Count);
			foreach (string key in lic.Keys)
			{
				hash.Add(key, Sort((ListItemCollection)lic[key]));
			}
			return hash;
		}

		/// <summary>
		/// Writes each item as an HTML option element, with its non-empty attributes as extra
		/// attributes. Value and text are written as given.
		/// </summary>
		private void WriteOptionList(ListItemCollection lic)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "WriteOptionList",
				LogCommand.AddVariableBaseDesc, "lic", lic, false);

			

			for (int i = lic.Count, j = 0; j < i; j++)
			{
				ListItem li = lic[j];
				StringBuilder sb = new StringBuilder();
				foreach (string name in li.Attributes.Keys)
				{
					string value = li.Attributes[name];
					if (!string.IsNullOrEmpty(value))
						sb.AppendFormat("{0}=\"{1}\" ", name, value);
				}
				HttpContext.Current.Response.Write(
					string.Format("<option value=\"{0}\" {2}>{1}</option>", li.Value, li.Text, sb));
			}

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "WriteOptionList");
		}

        /// <summary>
        /// Converts each item to a dictionary of its non-empty attributes plus "value" and "text".
        /// Those two are set last, so they replace any attributes with the same names.
        /// </summary>
        private List<Object> CreateOptionsJson(ListItemCollection options)
        {
            int count = options.Count;
            List<Object> json = new List<object>();
            for (int j = 0; j < count; j++)
            {
                ListItem li = options[j];
                Dictionary<string, Object> curOption = new Dictionary<string, Object>();
                foreach (string name in li.Attributes.Keys)
                {
                    string value = li.Attributes[name];
                    if (!string.IsNullOrEmpty(value))
                        curOption[name] = value;
                }
                curOption["value"] = li.Value;
                curOption["text"] = li.Text;

                json.Add(curOption);
            }

            return json;
        }

        /// <summary>
        /// Writes the groups as a JSON array of {name, options} objects, ordered by group caption.
        /// The empty caption sorts before any other, so the ungrouped list comes first. Groups
        /// without options are left out.
        /// </summary>
        private void WriteOptGroupsJson(Hashtable hashLic)
        {
            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "WriteOptionsJson",
                LogCommand.AddVariableBaseDesc, "hashLic", hashLic, false);

            var hashKeys = new string[hashLic.Count];
            int k = 0;
            foreach (string key in hashLic.Keys)
            {
                hashKeys[k] = key;
                k++;
            }

            // Array.Sort compares the captions with the current culture's string comparison.
            Array.Sort(hashKeys);

            JavaScriptSerializer jss = new JavaScriptSerializer() {MaxJsonLength = int.MaxValue - 3}; // due to wrong calculation in JavaScriptSerializer constructor

            List<Object> json = new List<object>();
            for (int i = 0; i < hashLic.Count; i++)
            {
                ListItemCollection hashedOptions = (ListItemCollection)hashLic[hashKeys[i]];
                if (hashedOptions.Count > 0)
                {
                    Dictionary<string, Object> curOptGroup = new Dictionary<string,object>();
                    curOptGroup["name"] = hashKeys[i];
                    curOptGroup["options"] = CreateOptionsJson(hashedOptions);
                    json.Add(curOptGroup);
                }
            }
            
            // The result looks like [{"name":"","options":[{"value":"...","text":"..."}]}].
            string jsonString = jss.Serialize(json);

            HttpContext.Current.Response.ContentType = "application/json";
            HttpContext.Current.Response.Write(jsonString);

            Log.WriteToLog(
                LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "WriteOptionsJson");
        }

		/// <summary>
		/// Walks the tree depth-first and emits only leaves, with each text and value prefixed by
		/// its ancestors joined with "|". For example, node "2020" with children "Q1" and "Q2"
		/// yields "2020|Q1" and "2020|Q2". A node without a value uses its text, and elb and evl
		/// stay index-aligned.
		/// </summary>
		internal static void WriteTree(ValueTreeNode node, string parentText, string parentValue, 
			ref List<string> elb, ref List<string> evl)
		{
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "WriteTree",
				LogCommand.AddStringValue, "parentText", parentText,
				LogCommand.AddStringValue, "parentValue", parentValue);

			string text = node.Text;
			if (!string.IsNullOrEmpty(parentText))
				text = parentText + "|" + text;
			string value = !string.IsNullOrEmpty(node.Value) ? node.Value : node.Text;
			if (!string.IsNullOrEmpty(parentValue))
				value = parentValue + "|" + value;

			if (node.Nodes == null || node.Nodes.Count == 0)
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "WriteTree",
					LogCommand.AddVariableBaseDesc, "node.Nodes", node.Nodes, false);

				elb.Add(text);
				evl.Add(value);
			}
			else
			{
				foreach (ValueTreeNode child in node.Nodes)
				{
					WriteTree(child, text, value, ref elb, ref evl);
				}
			}

			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "WriteTree");
		}

		///<summary>															 	
		///Add content generator and get its relative path to Teltera resources folder
		///</summary>
		public static string Add(IContentGenerator contentGenerator)
		{
			// Stores a generator and returns its ID for later retrieval by Get. Image generators
			// of exactly that type go to image storage when StoreImagesToCache is on. Everything
			// else goes to the application cache, expiring five minutes after storing. Without an
			// HttpContext nothing is stored and null is returned.
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodCallNote, "ResponseServer", "Add",
				LogCommand.AddVariableBaseDesc, "contentGenerator", contentGenerator, true);

			if (AdHocSettings.StoreImagesToCache && contentGenerator.GetType() == typeof(ImageContentGenerator))
			{
				Log.WriteToLog(
					LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "Add");
				ImageContentStorage.StoreContent((ImageContentGenerator)contentGenerator);
				return contentGenerator.ID;
			}

			HttpContext context = HttpContext.Current;
			if (context == null)
			{
				Log.WriteError("Failed to temporarily store exported report data because http context is null", null);
                return null;
			}

            ApplicationCache.Put(ItemKeyPfx + contentGenerator.ID, contentGenerator,
                                 DateTime.Now.AddMinutes(5), context, CacheItemPriority.Normal);


			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "Add",
				LogCommand.AddStringValue, "contentGenerator.ID", contentGenerator.ID);
			return contentGenerator.ID;
		}

		///<summary>															 	
		///Gets content generator by its Id
		///</summary>
		public static IContentGenerator Get(string id)
		{
			// Looks in image storage first when enabled, then in the application cache under the
			// prefixed key. It returns null when the item has expired or was never stored, or when
			// there is no HttpContext.
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "Get",
				LogCommand.AddStringValue, "id", id);
			
			if (AdHocSettings.StoreImagesToCache)
			{
				var result = ImageContentStorage.RetrieveContent(id);
				if (result != null)
				{
					Log.WriteToLog(
						LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "Get",
						LogCommand.AddVariableBaseDesc, "result", result, true);
					return result;
				}
			}

			HttpContext context = HttpContext.Current;
			if (context == null)
			{
				Log.WriteError("Failed to retrieve exported report data because http context is null", null);
                return null;
			}

		    var result2 = ApplicationCache.Get(ItemKeyPfx + id, context) as IContentGenerator;
			Log.WriteToLog(
				LogArea.ResponseServer, LogCommand.AddMethodExitNote, "ResponseServer", "Get",
				LogCommand.AddVariableBaseDesc, "result2", result2, true);
			return result2;
		}

		[Obsolete("Use ResponseServer.Add() instead")]
		public static string AddToDisk(IContentGenerator contentGenerator)
		{
			// Kept for callers of the old name. It stores through Add, in the cache, not on disk.
			return Add(contentGenerator);
		}
		#endregion

		/// <summary>
		/// html element that writes an HTML5 doctype before itself. GetParentControl uses it as the
		/// root of the page skeleton it builds.
		/// </summary>
		class HtmlNodeControl : HtmlGenericControl
		{
			public HtmlNodeControl()
                : base("HTML")
			{ }

			protected override void Render(HtmlTextWriter writer)
			{
				writer.Write("<!DOCTYPE html>");
				base.Render(writer);
			}
		}
	}
}
