/*
 * Adapts the ad hoc reporting engine's SQL Server driver to an Innovator database. It keeps its
 * cached schema in step with Innovator. RefreshDatabaseSchemaIfNeeded compares the server's item
 * type update stamp with the one kept in the HTTP runtime cache or a file, and on any difference
 * clears the special-property map, invalidates the schema and reloads item type metadata. Schema
 * extraction keeps only tables that have item type metadata, upper-cases names, adds columns for
 * foreign properties and registers property labels as field aliases. Before a query runs its text
 * is rewritten; afterwards the rows and field highlights are post-processed.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Reflection;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.IO;
using Aras.IOM;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using System.Globalization;
using Aras.I18NUtils;
using Constraint = Teltera.AdHoc.Database.Constraint;

namespace Aras.Teltera.Reporting
{
	/// <summary>
	/// Each instance keeps its own caches: a column lookup map, a lazily opened Innovator
	/// connection, the foreign-property table map and the user report settings. Only the sync-stamp
	/// lock is shared by every instance.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public class Driver : global::Teltera.AdHoc.Database.MSSQLDriver
	{
		/// <summary>
		/// Keyed per connection string, so drivers on different databases keep separate sync
		/// stamps. It reads ConnectionString, which reads config, so the instance must have been
		/// built with a Config.
		/// </summary>
		public string ssrSyncDateKeyWithConnection
		{
			get { return ssrSyncDateKey + "_" + this.ConnectionString; }
		}
	    /// <summary>
	    /// The stamp comes from the server method GetItemTypesLastUpdate. A missing stored stamp
	    /// counts as out of date, so the first call after startup with no cache entry and no file
	    /// always resyncs.
	    /// </summary>
	    public virtual void RefreshDatabaseSchemaIfNeeded()
	    {
            string itemTypesLastUpdate = config.InnovatorProxy.applyMethod("GetItemTypesLastUpdate", string.Empty).getResult();

			Object ssrLastSyncDate = GetSsrLastSyncDate();
	        // Stamps are compared as opaque strings with ordinal equality. Any difference,
	        // including an older server value, triggers a resync.
	        if (ssrLastSyncDate == null || !itemTypesLastUpdate.Equals((string)ssrLastSyncDate, StringComparison.Ordinal))
	        {
	            ResyncSsrWithInnovator(itemTypesLastUpdate);
	        }
	    }

	    /// <summary>
	    /// The schema is refreshed before the stamp is stored. If RefreshSchema throws, the stamp
	    /// is not recorded and the next call tries again.
	    /// </summary>
	    private void ResyncSsrWithInnovator(string itemTypesLastUpdate)
		{
			this.RefreshSchema();
			SetSsrLastSyncDate(itemTypesLastUpdate);
		}

		internal void SetSsrLastSyncDate(string itemTypesLastUpdate)
		{
			// Cache.Add does not overwrite an existing entry, so the old one is removed first.
			HttpRuntime.Cache.Remove(ssrSyncDateKeyWithConnection);
			// The entry has no expiration but can still be evicted under memory pressure. In that
			// case GetSsrLastSyncDate falls back to the file written below.
			HttpRuntime.Cache.Add(ssrSyncDateKeyWithConnection, itemTypesLastUpdate, null, System.Web.Caching.Cache.NoAbsoluteExpiration,
				System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.Normal, null);

			// The stamp also goes to a file in the DataCache0 temporary folder, which outlives the
			// in-memory cache.
			string telteraWebSiteTemporaryPath = GetTelteraWebsiteTemporaryFolderPath();
			var ssrLastSyncDateFile = System.IO.Path.Combine(telteraWebSiteTemporaryPath, ssrSyncDateFile);

			// A timeout of -1 waits without limit. The lock is static, so writers in every
			// instance exclude the readers in GetSsrLastSyncDate.
			readWriteLock.TryEnterWriteLock(-1);
			try
			{
				// An empty file is created and its handle closed at once, so the writer below
				// always opens an existing file.
				if (!File.Exists(ssrLastSyncDateFile))
				{
					using (File.Create(ssrLastSyncDateFile))
					{

					}
				}
				// StreamWriter(path) truncates the file, so it holds only the latest stamp plus a
				// newline. The reader's ReadLine drops the newline.
				using (TextWriter pf = new StreamWriter(ssrLastSyncDateFile))
				{
					pf.WriteLine(itemTypesLastUpdate);
				}
			}
			finally
			{
				readWriteLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Reads the web site temporary folder through reflection on a non-public static method of
		/// Teltera.AdHoc.Utility, passing true, then appends DataCache0.
		/// </summary>
		internal static string GetTelteraWebsiteTemporaryFolderPath()
		{
			Type utilityType = typeof(global::Teltera.AdHoc.Utility);

			var method = utilityType.GetMethod("WebSiteTemporaryFolder", BindingFlags.NonPublic | BindingFlags.Static);
			// Because the method is static, reflection ignores the instance passed to Invoke.
			var telteraWebSiteTemporaryPath = method.Invoke(Activator.CreateInstance(utilityType), new object[] { true });
			return System.IO.Path.Combine(telteraWebSiteTemporaryPath.ToString(), "DataCache0");
		}

		/// <summary>
		/// Returns the cached stamp when present. Otherwise it returns the first line of the stamp
		/// file read under the shared read lock, or null when the file is absent. A value read from
		/// the file is not put back into the cache, so every cache miss rereads the file.
		/// </summary>
		internal Object GetSsrLastSyncDate()
		{
			var ssrLastSyncDate = HttpRuntime.Cache.Get(ssrSyncDateKeyWithConnection);
			if (ssrLastSyncDate == null)
			{
				string telteraWebSiteTemporaryPath = GetTelteraWebsiteTemporaryFolderPath();
				string ssrLastSyncDateFile = System.IO.Path.Combine(telteraWebSiteTemporaryPath, ssrSyncDateFile);
				// The existence check runs before the lock is taken.
				if (File.Exists(ssrLastSyncDateFile))
				{
					readWriteLock.TryEnterReadLock(-1);
					try
					{
						using (TextReader pf = new StreamReader(ssrLastSyncDateFile))
						{
							ssrLastSyncDate = pf.ReadLine();
						}
					}
					finally
					{
						readWriteLock.ExitReadLock();
					}
				}
			}
			return ssrLastSyncDate;
		}

        /// <summary>
        /// Supplies the Innovator proxy used for server calls and the connection string. It is null
        /// when the parameterless constructor is used.
        /// </summary>
        private Config config;
        public const string ForeignPropsKey = "ForeignProperties";
        /// <summary>
        /// Maps a foreign property's key "[innovator].[TABLE].[PROP]" to "target column|source
        /// column" (built in AddFakeColumnsMatchingForeignProperties). ExctractSchema replaces it
        /// with the cached instance.
        /// </summary>
        private Dictionary<string, string> _foreignProperties = new Dictionary<string, string>();
        public const string SpecPropsKey = "SpecialProperties";
        /// <summary>
        /// Memoizes FindColumn by full name for the instance's lifetime. Only names that resolved
        /// to exactly one column are stored.
        /// </summary>
        private Dictionary<string, Column> columnsLocator = new Dictionary<string, global::Teltera.AdHoc.Database.Column>();
        private IDbConnection _innovatorDbConnection;
        /// <summary>
        /// Built on the first AddFakeColumnsMatchingForeignProperties call. It maps an upper-case
        /// table name to pairs of foreign property name and SQL data type.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<string, string>>> _tableWithForeignPropertiesDict;
        /// <summary>
        /// When empty, no multilingual rewriting happens in GetSqlName or
        /// ApplyWorkaroundForPaginationAndMultilingualStrings.
        /// </summary>
        private readonly string languageSuffix;
		public const string ssrSyncDateKey = "ssr_sync_date";
		public const string ssrSyncDateFile = "SsrLastSyncDate.txt";
        /// <summary>
        /// Static, so all Driver instances in the process share one lock over the stamp file.
        /// </summary>
        private static ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim();

	    /// <summary>
	    /// Leaves config and languageSuffix null.
	    /// </summary>
	    internal Driver() {}

	    public Driver(Config config, string languageSuffix)
        {
            this.config = config;
            this.languageSuffix = languageSuffix;
        }

        /// <summary>
        /// Returns the value cached under key. If it is absent, creates one with T's parameterless
        /// constructor and stores it. For example, the first
        /// GetCacheOrCreate&lt;Dictionary&lt;string,string&gt;&gt;(ForeignPropsKey) returns and
        /// stores an empty dictionary.
        /// </summary>
        public static T GetCacheOrCreate<T>(string key) where T : class
        {
            var value = (T)GetFromApplicationOrSessionCacheInDependencyOnAdHocSettings(key);
            // For a reference type default(T) is null, so this tests for a missing entry.
            if (value == default(T))
            {
                value = Activator.CreateInstance<T>();
                AddIntoApplicationOrSessionCacheInDependencyOnAdHocSettings(key, value);
            }

            return value;
        }

        /// <summary>
        /// With PerUserCaching each user's session gets its own copy; otherwise application state
        /// holds one copy for all users. Both paths need HttpContext.Current, and the per-user path
        /// also needs a session. Passing null clears the slot, as RefreshSchema does.
        /// </summary>
        private static void AddIntoApplicationOrSessionCacheInDependencyOnAdHocSettings(string key, object value)
        {
            if (!AdHocSettings.PerUserCaching)
            {
                HttpContext.Current.Application[key] = value;
            }
            else
            {
                HttpContext.Current.Session.Add(key, value);
            }
        }

        private static object GetFromApplicationOrSessionCacheInDependencyOnAdHocSettings(string key)
        {
            // Reads from the same store that
            // AddIntoApplicationOrSessionCacheInDependencyOnAdHocSettings writes to, chosen by the
            // same setting.
            return AdHocSettings.PerUserCaching ? HttpContext.Current.Session[key] : HttpContext.Current.Application[key];
        }

	    /// <summary>
	    /// Overridden with an empty body, so no connection check runs.
	    /// </summary>
	    public override void CheckConnection()
        { }
        /// <summary>
        /// Turns the ITEMTYPEMODE request variable into the allowed mode and returns an empty
        /// string when the variable is blank.
        /// </summary>
        public string CheckAllowedItemTypeMode()
        {
            string itemTypeMode = Config.GetHttpVariable("ITEMTYPEMODE");
            if (string.IsNullOrWhiteSpace(itemTypeMode))
                return string.Empty;
            // When filtering is required, any mode becomes itm_featured. For example, itm_all
            // becomes itm_featured when MustFilterAllowedItemTypes returns true and stays itm_all
            // otherwise.
            itemTypeMode = MustFilterAllowedItemTypes() && itemTypeMode != "itm_featured" ? "itm_featured" : itemTypeMode;
            // itm_advanced is always reported as itm_featured, whatever MustFilterAllowedItemTypes
            // returned.
            return itemTypeMode == "itm_advanced" ? "itm_featured" : itemTypeMode;
        }

		class UserReportSettings
		{
			internal bool HideAdvanced { get; set; }
		}

		UserReportSettings userReportSettings;
		
		/// <summary>
		/// Loads once per instance by applying the server method GetSSRSetting, then caches the
		/// result in userReportSettings.
		/// </summary>
		private UserReportSettings GetUserReportSettings()
		{
		    if (userReportSettings != null)
		        return userReportSettings;
		    Item reader = config.InnovatorProxy.newItem("Method", "GetSSRSetting").apply();
		    UserReportSettings result = new UserReportSettings();

		    // Each property that parses as a Boolean overwrites HideAdvanced, so the last parsable
		    // one in this order wins. For example, hide_advanced=true and
		    // hide_advanced_for_all=false gives false. Missing or unparsable values leave the
		    // previous value, which starts as false.
		    string[] hideAdvancedProperties = { "hide_advanced", "hide_all", "allow_excluded_properties", "hide_advanced_for_all" };
		    foreach (var property in hideAdvancedProperties)
		    {
		        bool boolValue;
		        if (Boolean.TryParse(reader.getProperty(property), out boolValue))
		            result.HideAdvanced = boolValue;
		    }

		    userReportSettings = result;
		    return result;
		}

		/// <summary>
		/// Decides whether item types must be limited to the featured set, based on the
		/// ITEMTYPEMODE request variable.
		/// </summary>
		public bool MustFilterAllowedItemTypes()
        {
            ItemTypeMode itemTypeMode;
            string mode = Config.GetHttpVariable("ITEMTYPEMODE");
			// Drops the first four characters, e.g. "itm_featured" becomes "featured". A
			// four-character value becomes empty.
			if (!string.IsNullOrWhiteSpace(mode) && mode.Length > 3)
				mode = mode.Substring(4);

	        // The mode is parsed case-insensitively. When parsing fails, itemTypeMode holds the
	        // enum's default value and result is false, and the checks below still test that
	        // value. Advanced defers to the user's HideAdvanced setting.
	        bool result = Enum.TryParse(mode, true, out itemTypeMode);
            if (itemTypeMode == ItemTypeMode.Featured)
	            result = true;
            else if (itemTypeMode == ItemTypeMode.All)
	            result = false;
            else if (itemTypeMode == ItemTypeMode.Advanced)
                result = GetUserReportSettings().HideAdvanced;
            return result;
        }

        /// <summary>
        /// Keeps the first two dot-separated parts, e.g. "a.b.c" gives "a.b". Fewer than two parts
        /// throws IndexOutOfRangeException.
        /// </summary>
        internal static string GetTableNameFromColumnName(string fullColumnName)
        {
            string[] path = fullColumnName.Split('.');
            return InnovatorUtility.FormatInvariant("{0}.{1}", path[0], path[1]);
        }

        /// <summary>
        /// For example, "[innovator].[PART].[name]" gives "NAME": the last part with its brackets
        /// removed, upper-cased.
        /// </summary>
        internal static string GetLastNamePart(string name)
        {
            string[] parts = name.Split('.');
            return parts[parts.Length - 1].Replace("[", string.Empty).Replace("]", string.Empty).ToUpperInvariant();
        }
        /// <summary>
        /// The offset is in minutes. When the session reports a corporate-to-local offset of zero,
        /// it is computed from the session's time zone through DateTimeConverter.
        /// </summary>
        private static DateTime ConvertToLocalTime(object value, I18NSessionContext ctx)
        {
            int offset = ctx.GetCorporateToLocalOffset();
            if (offset == 0)
                offset = DateTimeConverter.OffsetBetweenTimeZones(ctx.GetTimeZone(), string.Empty);
            // For example, an offset of 120 turns 10:00 into 12:00.
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture).AddMinutes(offset);
        }
        /// <summary>
        /// A field matches when the column name equals the last part of its SqlName, its configured
        /// alias or its ClearDescription. The first matching field wins.
        /// </summary>
        private static Field FindReportFieldByColumnName(IEnumerable<Field> props, string columnName)
        {
            return props.FirstOrDefault(p => InnovatorUtility.EqualsInvariant(columnName, GetLastNamePart(p.SqlName)) ||
                InnovatorUtility.EqualsInvariant(columnName, AdHocSettings.FieldAliases[p.SqlName]) ||
                InnovatorUtility.EqualsInvariant(columnName, p.ClearDescription));
        }
        /// <summary>
        /// Fetches the Value items of one data source through AML and returns a map of value to
        /// label. An empty or error result gives an empty map.
        /// </summary>
        private Dictionary<string, string> GetDataSource(string dataSourceId)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            Item dataSource = config.InnovatorProxy.applyAML(InnovatorUtility.FormatInvariant(@"<AML><Item type='Value' action='get' select='label,value'><source_id>{0}</source_id></Item></AML>", dataSourceId));
            if (!dataSource.isEmpty() && !dataSource.isError())
            {
                for (int ind = 0; ind < dataSource.getItemCount(); ind++)
                {
                    Item value = dataSource.getItemByIndex(ind);
                    string key = value.getProperty("value");
                    string label = value.getProperty("label");
                    // A duplicate value keeps the first label seen.
                    if (!result.ContainsKey(key))
                        result.Add(key, label);
                }
            }
            return result;
        }

        /// <summary>
        /// Post-processing order: pick special field groups, mark each column with a format kind,
        /// prune the marks, then rewrite the cells of the columns that are still marked.
        /// </summary>
        internal void PostProcessData(DataTable dt, Report report, I18NSessionContext ctx)
        {
            Dictionary<string, PropertyInfo> dataProcProps = GetCacheOrCreate<Dictionary<string, PropertyInfo>>(SpecPropsKey);
			IEnumerable<Field> fields = report.Fields.Cast<Field>();
            // Fields with no database column are marked so they are not formatted.
            foreach (Field field in fields.Where(f => f.DbColumn == null))
                field.ShouldBeFormatted = false;
			// Both sides are wrapped in semicolons, so "COLOR" matches only the whole token. A
			// data type of "color list" becomes ";COLOR LIST;" and is found as its own entry.
			IEnumerable<Field> colorAndColorListFields = fields.Where(f => dataProcProps.ContainsKey(f.ColumnName) && (";COLOR;COLOR LIST;".IndexOfInvariant((";" + dataProcProps[f.ColumnName].DataType + ";").ToUpperInvariant()) > -1));
			// Fields whose Url contains the image placeholder are rendered as clickable images.
			// The query is lazy, so it is re-evaluated each time it is enumerated.
			IEnumerable<Field> imageListFields = fields.Where(f => f.Url.IndexOfInvariant(imagePlaceholder) > -1);
            // One entry per data table column, holding "date", "image", "decimal", "int", "float"
            // or null for no formatting.
            string[] columnsToFormat = new string[dt.Columns.Count];
            Dictionary<string, Dictionary<string, string>> dataSources = new Dictionary<string, Dictionary<string, string>>();
            SetColumnsToFormat(dt, colorAndColorListFields, imageListFields, dataProcProps, columnsToFormat, dataSources);
            if (HasFormatable(dt, fields, columnsToFormat))
                ReformatDataTable(dt, fields, columnsToFormat, ctx);
        }

        /// <summary>
        /// Rewrites cell values in place: date cells are shifted to local time and image cells
        /// become AdHocLink expressions. Columns marked decimal, int or float have no case here and
        /// are left as they are.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object,System.Object)")]
        private static void ReformatDataTable(DataTable dt, IEnumerable<Field> fields, string[] columnsToFormat, I18NSessionContext ctx)
        {
            // When the client URL cannot be resolved, for example with no current request, baseUrl
            // stays null and image cells are left as they are.
            string baseUrl = null;
            try
            {
                baseUrl = Config.GetInnovatorClientUrl(new HttpRequestWrapper(HttpContext.Current.Request)).ToString();
            }
            catch (Exception)
            {
                //skip if it not exist
                baseUrl = null;
            }
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // Null cells are never reformatted.
                    if (dt.Rows[i][j] != DBNull.Value)
                    {
                        switch (columnsToFormat[j])
                        {
                            case "date":
                                {
                                    dt.Rows[i][j] = ConvertToLocalTime(dt.Rows[i][j], ctx);
                                    break;
                                }
                            case "image":
                                {
                                    string fileId = dt.Rows[i][j].ToString();
                                    // continue applies to the enclosing column loop, so the cell
                                    // is left untouched.
                                    if (string.IsNullOrEmpty(fileId) || string.IsNullOrEmpty(baseUrl))
                                        continue;
                                    string simIcon;
                                    if (fileId.IndexOfInvariant("vault:///?fileid=") == 0)
                                    {
                                        var fileid = fileId.Split('=')[1];
                                        simIcon = baseUrl + "/scripts/Innovator.aspx?" + imagePlaceholder + "&StartItem=File:" + fileid;
                                    }
                                    else
                                        simIcon = baseUrl + "/" + fileId + "?" + imagePlaceholder;
                                    string thumbIcon = simIcon;

                                    // The cell becomes the text of an AdHocLink call with the
                                    // original value, the icon URL and the target "_blank".
                                    dt.Rows[i][j] = string.Format("AdHocLink(\"{0}\",\"{1}\",\"{2}\")", fileId, thumbIcon, "_blank");
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks image fields through their Url and is embedded in the generated icon URLs.
        /// </summary>
        private const string imagePlaceholder = "__REPLACE_TEXT_WITH_CLICKABLE_IMAGE20x20__";

        /// <summary>
        /// Prunes columnsToFormat and reports whether any column still needs formatting.
        /// hasFormattable is taken before pruning, and the final result is recomputed after it.
        /// </summary>
        private bool HasFormatable(DataTable dt, IEnumerable<Field> fields, string[] columnsToFormat)
        {
            bool hasFormattable = columnsToFormat.Any(c => c != null);

            // The lambda always returns false, so Any visits every field with a nonzero Operator.
            // For each one bound to a Date or DateTime column, every "date" mark in the array is
            // cleared, not just that field's.
            fields.Where(f => f.Operator != 0).Any(f =>
                                                     {
                                                         var column = this.DatabaseSchema.FindColumn(f.SqlName);
                                                         if (column != null)
                                                         {
                                                             if (column.SqlType == SqlType.Date || column.SqlType == SqlType.DateTime)
                                                             {
                                                                 for (int k = 0; k < columnsToFormat.Length; k++)
                                                                 {
                                                                     if ("date".EqualsInvariant(columnsToFormat[k]))
                                                                     {
                                                                         columnsToFormat[k] = null;
                                                                     }
                                                                 }
                                                             }
                                                         }
                                                         return false;
                                                     });

            // Date and numeric columns shown through an aggregate whose caption is set and is not
            // "..." lose their mark.
            if (hasFormattable)
            {
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    if (!string.IsNullOrEmpty(columnsToFormat[j]) && "date,decimal,int,float".IndexOfInvariant(columnsToFormat[j]) >= 0)
                    {
                        var field = FindReportFieldByColumnName(fields, dt.Columns[j].ColumnName);
                        if (field != null)
                        {
                            if (field.AggregateFunction != null && !string.IsNullOrWhiteSpace(field.AggregateFunction.Caption)
                                    && !field.AggregateFunction.Caption.EqualsInvariant("..."))
                                columnsToFormat[j] = null;
                        }
                    }
                }
            }
            return columnsToFormat.Any(c => c != null);
        }

        /// <summary>
        /// Assigns a format kind to each column. Color fields get no mark, though their color list
        /// data sources are loaded. Image fields get "image". Other columns are marked by their
        /// .NET type: DateTime gives date, decimal gives decimal, short, int and long give int, and
        /// float and double give float. Any other type stays null.
        /// </summary>
        private void SetColumnsToFormat(DataTable dt, IEnumerable<Field> colorAndColorListFields, IEnumerable<Field> imageListFields, Dictionary<string, PropertyInfo> dataProcProps,
                                               string[] columnsToFormat, Dictionary<string, Dictionary<string, string>> dataSources)
        {
            for (int j = 0; j < dt.Columns.Count; j++)
            {
                Field field = FindReportFieldByColumnName(colorAndColorListFields, dt.Columns[j].ColumnName);
                if (field != null)
                {
                    PropertyInfo prop = dataProcProps[field.ColumnName];
                    string dataSourceId = prop.DataSource;
                    // The data type is compared case-sensitively. Each data source id is loaded
                    // once.
                    if ("color list".Equals(prop.DataType) && !dataSources.ContainsKey(dataSourceId))
                        dataSources.Add(dataSourceId, GetDataSource(dataSourceId));
                }
                else
                {
                    Field imageField = FindReportFieldByColumnName(imageListFields, dt.Columns[j].ColumnName);
                    if (imageField != null)
                    {
                        columnsToFormat[j] = "image";
                        // imageListFields is a lazy query on Url, so once the Url is cleared this
                        // field no longer matches later columns. Only the first column that
                        // matches it is marked as an image.
                        imageField.Url = string.Empty;
                    }
                    else
                    {
                        if (dt.Columns[j].DataType == typeof(DateTime))
                            columnsToFormat[j] = "date";
                        else if (dt.Columns[j].DataType == typeof(decimal))
                            columnsToFormat[j] = "decimal";
                        else if (dt.Columns[j].DataType == typeof(short) || dt.Columns[j].DataType == typeof(int) || dt.Columns[j].DataType == typeof(long))
                            columnsToFormat[j] = "int";
                        else if (dt.Columns[j].DataType == typeof(float) || dt.Columns[j].DataType == typeof(double))
                            columnsToFormat[j] = "float";
                    }
                }
            }
        }

        /// <summary>
        /// Indexes ml_string, color, color list and list properties by
        /// "[innovator].[ITEMTYPE].[PROP]" upper case. The map is built locally and stored in the
        /// cache only once it is complete.
        /// </summary>
        internal static Dictionary<string, PropertyInfo> GetSpecialPropertiesOfItemTypesFromCurrentDB()
        {
            // The map lists ml_string, color, color list and list properties gathered from all
            // item types.
            var dict = new Dictionary<string, PropertyInfo>();

            // Data types are matched with exact, case-sensitive equality.
            List<string> datatypes = new List<string> { "ml_string", "color", "color list", "list" };
            List<PropertyInfo> specProps = new List<PropertyInfo>();

            foreach (var itemTypeSpecProps in InnovatorAdHocSettings.ItemTypeProperties.Select(itm => itm.Value.Where(x => datatypes.Any(y => y == x.DataType))))
            {
                specProps.AddRange(itemTypeSpecProps);
            }

            foreach (PropertyInfo prop in specProps)
            {
                // Dictionary.Add throws ArgumentException if two properties produce the same
                // upper-case key.
                dict.Add(string.Format("[innovator].[{0}].[{1}]", prop.SourceItem.ToUpperInvariant(), prop.Name.ToUpperInvariant()), prop);
            }

            // Replaces whatever is cached under SpecPropsKey, so later calls in _GetDataTable and
            // GetSqlName reuse this map.
            AddIntoApplicationOrSessionCacheInDependencyOnAdHocSettings(SpecPropsKey, dict);

            return dict;
        }

        /// <summary>
        /// Clears the special-property slot, invalidates the schema cache, then reloads item type
        /// properties from config. The next _GetDataTable or GetSqlName call rebuilds the map when
        /// it finds the slot empty.
        /// </summary>
        private void RefreshSchema()
        {
            AddIntoApplicationOrSessionCacheInDependencyOnAdHocSettings(SpecPropsKey, null);
            this.InvalidateSchemaCache();
            InnovatorAdHocSettings.UpdateItemTypeProperties(config);
        }
        /// <summary>
        /// Always read from config. The setter discards assigned values, so the base class cannot
        /// change it.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                return config.GetInnovatorDbConnectionString();
            }
            set { ;}
        }
        /// <summary>
        /// Created on first use and reopened whenever it is not Open. One connection is kept per
        /// instance.
        /// </summary>
        internal virtual IDbConnection InnovatorDbConnection
        {
            get
            {
                if (_innovatorDbConnection == null)
                    _innovatorDbConnection = CreateConnection();
                if (_innovatorDbConnection.State != ConnectionState.Open)
                    _innovatorDbConnection.Open();
                return _innovatorDbConnection;
            }
        }
        /// <summary>
        /// The base enumeration runs under the secured-user and no-report scopes. The no-report
        /// scope sends GetDataSet down its direct SqlDataAdapter path. Both scopes are ended in
        /// reverse order even on failure.
        /// </summary>
        public override StoredProcedure[] GetAllStoredProcedures()
        {
            StoredProcedure[] result = null;
            InnovatorSecurity.BeginExecuteAsSecuredUser();
            InnovatorSecurity.BeginExecuteWithNoReportForGetData();
            try
            {
                result = base.GetAllStoredProcedures();
            }
            finally
            {
                InnovatorSecurity.StopExecuteWithNoReportForGetData();
                InnovatorSecurity.StopExecuteAsSecuredUser();
            }
            return result;
        }

        /// <summary>
        /// Reads SQL Server foreign keys and returns constraints whose two columns both resolve in
        /// schema. A null schema gives an empty array.
        /// </summary>
        public override Constraint[] GetConstraints(DatabaseSchema schema)
        {
            List<Constraint> result = new List<Constraint>();
            if (schema != null)
            {
                IDbCommand cmd = CreateCommand(@"
SELECT 
  ist.TABLE_SCHEMA as TABLE_SCHEMA,
  OBJECT_NAME(f.parent_object_id) AS TABLE_NAME,
  COL_NAME(fc.parent_object_id, fc.parent_column_id) AS CONSTRAINT_KEYS,
  ist.TABLE_SCHEMA as REFERENCE_SCHEMA,
  OBJECT_NAME (f.referenced_object_id) AS REFERENCE_TABLE,
  COL_NAME(fc.referenced_object_id, fc.referenced_column_id) AS REFERENCE_COLUMN
FROM 
  sys.foreign_keys AS f
INNER JOIN 
  sys.foreign_key_columns AS fc
ON 
  f.OBJECT_ID = fc.constraint_object_id
INNER JOIN 
  INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS ist
ON 
  ist.CONSTRAINT_NAME = f.name");
                cmd.CommandTimeout = CmdTimeout;
                DataSet ds = GetDataSetCached(cmd);
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // Keys take the form "[schema].[TABLE].[COLUMN]". Table and column are
                    // upper-cased; the schema is used as the query returned it.
                    string constraintkey = InnovatorUtility.FormatInvariant("[{0}].[{1}].[{2}]", row["TABLE_SCHEMA"], row["TABLE_NAME"].ToString().ToUpperInvariant(), row["CONSTRAINT_KEYS"].ToString().ToUpperInvariant());
                    string reference = InnovatorUtility.FormatInvariant("[{0}].[{1}].[{2}]", row["REFERENCE_SCHEMA"], row["REFERENCE_TABLE"].ToString().ToUpperInvariant(), row["REFERENCE_COLUMN"].ToString().ToUpperInvariant());
                    Column column = string.IsNullOrEmpty(constraintkey) ? null : FindColumn(schema, constraintkey);
                    Column refColumn = string.IsNullOrEmpty(reference) ? null : FindColumn(schema, reference);
                    // Keys that do not resolve to exactly one column are skipped.
                    if (column != null && refColumn != null)
                    {
                        result.Add(new Constraint(column, refColumn));
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// After the base invalidation, any application-state key ending in _databaseschema
        /// (case-insensitive) counts as leftover schema and causes an InvalidOperationException. It
        /// needs HttpContext.Current.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "DatabaseSchema")]
        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ApplicationState")]
        public override void InvalidateSchemaCache()
        {
            base.InvalidateSchemaCache();
            if (CheckDatabaseSchemaCache(new HttpApplicationStateWrapper(HttpContext.Current.Application)))
            {
                throw new InvalidOperationException("ApplicationState key [DatabaseSchema] is not empty");
            }
        }

        /// <summary>
        /// Returns true at the first key, scanning from the last, that ends with _databaseschema in
        /// any case.
        /// </summary>
        internal static bool CheckDatabaseSchemaCache(HttpApplicationStateBase applicationState)
        {
            for (int i = applicationState.Keys.Count - 1; i >= 0; i--)
            {
                string key = applicationState.Keys[i];
                if (key != null && key.EndsWith("_databaseschema", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Holds the application-state lock while removing every key ending with _databaseschema,
        /// and releases it even on failure.
        /// </summary>
        internal static void InvalidateDatabaseSchemaCache(HttpApplicationStateBase applicationState)
        {
            applicationState.Lock();
            try
            {
                // Iterating backwards keeps the indices of the keys not yet visited valid after
                // RemoveAt.
                for (int i = applicationState.Keys.Count - 1; i >= 0; i--)
                {
                    string key = applicationState.Keys[i];
                    if (key != null && key.EndsWith("_databaseschema", StringComparison.OrdinalIgnoreCase))
                    {
                        applicationState.RemoveAt(i);
                    }
                }
            }
            finally
            {
                applicationState.UnLock();
            }
        }

        /// <summary>
        /// Results are memoized by fullName alone, so a later call with another schema and the same
        /// name returns the cached column. Misses and ambiguous names return null and are searched
        /// again on every call.
        /// </summary>
        public Column FindColumn(DatabaseSchema schema, string fullName)
        {
            Column column = null;
            if (!columnsLocator.TryGetValue(fullName, out column))
            {
                List<Column> columns = FindColumns(schema, fullName);
                // A lookup that matched several columns (a "*" name) is not cached and returns
                // null.
                if (columns != null && columns.Count == 1)
                {
                    column = columns.FirstOrDefault();
                    columnsLocator.Add(fullName, column);
                }
            }
            return column;
        }

        /// <summary>
        /// Resolves a possibly qualified column name to columns. "[innovator].[PART].[NAME]"
        /// searches table "[innovator].[PART]" for NAME, while "[innovator].[PART].*" returns all
        /// of that table's columns.
        /// </summary>
        private static List<Column> FindColumns(DatabaseSchema schema, string fullName)
        {
            fullName = ReportArchiveConverter.ConvertColumnName(fullName);
            int pos = fullName.LastIndexOf('.');
            List<string> searchTables = new List<string>();
            // A name without a dot is searched in the tables joined in the current report set.
            // With none joined, no table is searched and the result is null.
            if (pos == -1)
            {
                JoinedTableCollection joinedTables = AdHocContext.CurrentReportSet.Detail.GetCombinedJoinedTables();
                if (joinedTables.Count != 0)
                    searchTables.AddRange(joinedTables.Cast<JoinedTable>().Select(joinedTable => joinedTable.TableName));
                else
                {
                    string[] columnNames = new string[schema.Tables.Count];
                    schema.Tables.AllKeys.CopyTo(columnNames, 0);
                }
            }
            else
                searchTables.Add(fullName.Substring(0, pos));

            foreach (Table table in searchTables.Select(tableName => schema.Tables[tableName]))
            {
                // A table name absent from the schema ends the search with null, even if later
                // tables would match.
                if (table == null)
                {
                    return null;
                }
                // With no dot, pos is -1 and the whole name is used. One pair of outer brackets is
                // trimmed.
                string columnName = fullName.Substring(pos + 1, fullName.Length - pos - 1);
                if (columnName[0] == '[')
                {
                    columnName = columnName.Substring(1, columnName.Length - 1);
                }
                if (columnName[columnName.Length - 1] == ']')
                {
                    columnName = columnName.Substring(0, columnName.Length - 1);
                }
                if (!columnName.Equals("*"))
                {
                    Column column = table.Columns[columnName];
                    if (column == null)
                    {
                        // A table without the column passes the search on to the next joined
                        // table. The first table that has it wins.
                        continue;
                    }
                    return new List<Column> { column };
                }
                Column[] result = new Column[table.Columns.Count];
                table.Columns.AllValues.CopyTo(result, 0);
                return result.ToList();
            }
            return null;
        }

        /// <summary>
        /// _foreignProperties is taken from the cache before extraction so that additions made
        /// while columns are filled land in the cached map, which is then stored back.
        /// </summary>
        public override DatabaseSchema ExctractSchema()
        {
            _foreignProperties = GetCacheOrCreate<Dictionary<string, string>>(ForeignPropsKey);
            DatabaseSchema result = BaseExctractSchema();
            EnsureSchemaItemsCorrect(result);
            AddIntoApplicationOrSessionCacheInDependencyOnAdHocSettings(ForeignPropsKey, _foreignProperties);
            return result;
        }

        /// <summary>
        /// Runs only the base extraction, without the filtering and foreign-property steps of
        /// ExctractSchema.
        /// </summary>
        internal DatabaseSchema BaseExctractSchema()
        {
            return base.ExctractSchema();
        }

        /// <summary>
        /// Only tables with item type metadata are read: the engine fills their columns through
        /// GetColumns as it reads them, which needs the metadata.
        /// </summary>
        protected override List<Table> PullTablesFromDb(List<string> toPullNoAlias, HashSet<string> addedDatasources)
        {
            var itemTypesProperties = InnovatorAdHocSettings.ItemTypeProperties;
            return base.PullTablesFromDb(toPullNoAlias, addedDatasources).Where(table => itemTypesProperties.ContainsKey(table.Name)).ToList();
        }

        /// <summary>
        /// Reloads item type properties, then walks the tables: those without metadata are removed,
        /// mixed-case names are re-added upper-cased, and the remaining tables get their columns
        /// filled.
        /// </summary>
        internal void EnsureSchemaItemsCorrect(DatabaseSchema schema)
        {
            InnovatorAdHocSettings.UpdateItemTypeProperties();
            Dictionary<string, List<PropertyInfo>> itemTypesProperties = InnovatorAdHocSettings.ItemTypeProperties;
            TableCollection tables = schema.Tables;

            int index = 0;
            while (index < tables.Count)
            {
                Table table = tables[index];

                // index is not advanced after a removal, because the next table shifts into this
                // slot.
                if (!itemTypesProperties.ContainsKey(table.Name))
                {
                    tables.Remove(index);
                    continue;
                }

                string upperCaseName = table.Name.ToUpperInvariant();
                if (!table.Name.EqualsInvariant(upperCaseName))
                {
                    tables.Remove(index);
                    table.Name = upperCaseName;
                    tables.Add(upperCaseName, table);
                    continue;
                }

                EnsureTableColumnsFilled(table);
                index++;
            }
        }

        /// <summary>
        /// Fills the columns of each distinct table joined in the report set. Tables missing from
        /// the current schema are skipped.
        /// </summary>
        internal void EnsureReportSetColumnsLoaded(ReportSet rs)
        {
            List<string> tables = new List<string>();
            foreach (JoinedTable joinedTable in rs.JoinedTables)
            {
                if (!tables.Contains(joinedTable.DbTable.SqlName))
                {
                    tables.Add(joinedTable.DbTable.SqlName);
                }
            }
            foreach (string tableSqlName in tables)
            {
                var table = DatabaseSchema.Tables[tableSqlName];
                if (table != null)
                {
                    EnsureTableColumnsFilled(table);
                }
            }
        }

        /// <summary>
        /// Virtual report tables are skipped.
        /// </summary>
        internal void EnsureTableColumnsFilled(Table table)
        {
            if (table.Type != TableType.VirtualForReport)
            {
                GetColumns(table);
            }
        }

        /// <summary>
        /// Fills table.Columns: base columns when empty, then foreign-property columns, then
        /// pruning and renaming against item type metadata. It always returns null, leaving the
        /// result in table.Columns.
        /// </summary>
        public override Column[] GetColumns(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            // Base columns are loaded only when the table has none, and are stored under
            // upper-case names.
            if (table.Columns.Count <= 0)
            {
                var columns = new List<Column>();
                columns.AddRange(base.GetColumns(table));
                foreach (Column col in columns)
                {
                    string upperCaseName = col.Name.ToUpperInvariant();
                    col.Name = upperCaseName;
                    table.Columns.Add(upperCaseName, col);
                }
            }

            var columsToAdd = new List<Column>();
            // Foreign-property columns whose names are already present are not added again.
            AddFakeColumnsMatchingForeignProperties(table, columsToAdd);
            foreach (Column col in columsToAdd)
            {
                if (!table.Columns.Contains(col.Name))
                {
                    table.Columns.Add(col.Name, col);
                }
            }

            var itemTypeProperties = InnovatorAdHocSettings.ItemTypeProperties;
            {
                var itemTypeName = table.Name;
                if (!itemTypeProperties.ContainsKey(itemTypeName) && !itemTypeProperties.ContainsKey(itemTypeName))
                    throw new InvalidOperationException("Table " + itemTypeName + " has no metadata");
            }

        	// A snapshot is iterated because the loop removes columns from the collection. Columns
        	// with no matching property (case-insensitive) are dropped.
        	foreach (Column column in table.Columns.AllValues.OfType<Column>().ToArray())
            {
                PropertyInfo propertyInfo = itemTypeProperties[table.Name].FirstOrDefault(x => string.Compare(x.Name, column.Name, StringComparison.OrdinalIgnoreCase) == 0);
                if (propertyInfo == null)
                {
                    table.Columns.Remove(column.Name);
                    continue;
                }

                if (propertyInfo.IsMultilingual())
                {
                    // A column still backed by a multilingual property raises
                    // InvalidOperationException.
                    throw new InvalidOperationException("Multilingual property " + propertyInfo.Name + " is not removed");
                }

                string upperCaseName = column.Name.ToUpperInvariant();
                if (!column.Name.EqualsInvariant(upperCaseName))
                {
                    upperCaseName = upperCaseName.ToUpperInvariant();
                }
                column.Name = upperCaseName;
                // The full name is the table's SqlName followed by the bracketed upper-case column
                // name.
                string fullName = InnovatorUtility.FormatInvariant("{0}.[{1}]", table.SqlName, upperCaseName);
                foreach (var fieldAlias in propertyInfo.Labels)
                {
                    // Each label key gets its own collection, created on first use, mapping the
                    // column's full name to the label text.
                    if (!InnovatorAdHocSettings.FieldAliasesDictionary.ContainsKey(fieldAlias.Key))
                        InnovatorAdHocSettings.FieldAliasesDictionary[fieldAlias.Key] = new NameValueCollection();
                    InnovatorAdHocSettings.FieldAliasesDictionary[fieldAlias.Key][fullName] = fieldAlias.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Appends one column to columns for each foreign property of the given table. The
        /// foreign-property list is queried from the database only on the first call per instance.
        /// </summary>
        internal void AddFakeColumnsMatchingForeignProperties(Table table, List<Column> columns)
        {
            List<KeyValuePair<string, string>> fakeColumns;

            // The query and the additions to _foreignProperties run only while the table map is
            // unbuilt. Later calls rely on the map already built.
            if (_tableWithForeignPropertiesDict == null) 
            {
                _tableWithForeignPropertiesDict = new Dictionary<string, List<KeyValuePair<string, string>>>();

                using (IDbConnection cnn = this.ConnectionOpened) 
                {
                    IDbCommand command = this.CreateCommand(@"
						select p.NAME
						,fpi.INSTANCE_DATA
						,fp.NAME as COLUMN_NAME
						,fp_src.NAME as SOURCE_COLUMN_NAME
						,c.DATA_TYPE
						,i.INSTANCE_DATA as iTABLE
						from innovator.ITEMTYPE i
						inner join innovator.PROPERTY p on p.SOURCE_ID = i.id
						inner join innovator.PROPERTY fp on fp.id = p.FOREIGN_PROPERTY
						inner join innovator.ITEMTYPE fpi on fpi.id = fp.SOURCE_ID
						inner join innovator.PROPERTY fp_src on fp_src.id = p.DATA_SOURCE
						inner join INFORMATION_SCHEMA.COLUMNS c on c.TABLE_NAME = fpi.INSTANCE_DATA and c.COLUMN_NAME = fp.NAME
					");
                    command.Connection = cnn;
                    using (IDataReader dr = command.ExecuteReader()) 
					{
                        while (dr.Read()) 
						{
                            // Names are upper-cased, so lookups by table.Name below match only
                            // upper-case table names.
                            string fullName = dr["NAME"].ToString().ToUpperInvariant();
                            string iTABLE = dr["iTABLE"].ToString().ToUpperInvariant();
                            if (!_tableWithForeignPropertiesDict.TryGetValue(iTABLE, out fakeColumns))
                                _tableWithForeignPropertiesDict.Add(iTABLE, (fakeColumns = new List<KeyValuePair<string, string>>()));
                            fakeColumns.Add(new KeyValuePair<string, string>(fullName, dr["DATA_TYPE"].ToString()));

                            string key = InnovatorUtility.FormatInvariant("[innovator].[{0}].[{1}]", iTABLE, fullName);
                            // The value pairs the foreign item type's table and column with the
                            // owning table's data source property, e.g.
                            // "[innovator].[T].[C]|[innovator].[OWNER].[SRC]". An existing key is
                            // kept.
                            if (!_foreignProperties.ContainsKey(key))
                                _foreignProperties.Add(key, InnovatorUtility.FormatInvariant("[innovator].[{0}].[{1}]|[innovator].[{2}].[{3}]", dr["INSTANCE_DATA"].ToString().ToUpperInvariant(), dr["COLUMN_NAME"].ToString().ToUpperInvariant(), iTABLE, dr["SOURCE_COLUMN_NAME"].ToString().ToUpperInvariant() ));
                        }
                    }
                }
            }

            // Each added column's SQL type comes from the target column's DATA_TYPE, and its Table
            // is set to the current table.
            if (_tableWithForeignPropertiesDict.TryGetValue(table.Name, out fakeColumns)) 
            {
                fakeColumns.ForEach(fakeColumnNameAndType => columns.Add(new Column(fakeColumnNameAndType.Key, GetSqlTypeByDbType(fakeColumnNameAndType.Value)) { Table = table }));
            }
        }

        /// <summary>
        /// Version detection runs as the secured user, and the scope is ended even on failure.
        /// </summary>
        public override Version DetectVersion()
        {
            try
            {
                InnovatorSecurity.BeginExecuteAsSecuredUser();
                return base.DetectVersion();
            }
            finally
            {
                InnovatorSecurity.StopExecuteAsSecuredUser();
            }
        }
        /// <summary>
        /// Inside the no-report scope, a new DataSet with invariant locale is filled directly over
        /// InnovatorDbConnection. Otherwise the base method runs. A null command throws
        /// ArgumentNullException.
        /// </summary>
        public override DataSet GetDataSet(IDbCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            if (InnovatorSecurity.IsExecutingWithNoReportForGetData())
            {
                DataSet ds = null;
                DataSet result = null;
                try
                {
                    ds = new DataSet();
                    ds.Locale = CultureInfo.InvariantCulture;
					command.Connection = this.InnovatorDbConnection;
					
					// The cast requires a SqlCommand; any other IDbCommand throws
					// InvalidCastException.
					using (var dataAdapter = new SqlDataAdapter((SqlCommand)command))
                    {
                        dataAdapter.Fill(ds);
                    }
                    result = ds;
                    // Once filled, the DataSet belongs to the caller. ds is set to null so the
                    // finally block disposes it only when Fill failed.
                    ds = null;
                }
                finally
                {
                    if (ds != null)
                    {
                        ds.Dispose();
                    }
                }
                return result;
            }
            return base.GetDataSet(command);
        }

        /// <summary>
        /// Runs the rewritten query through _GetDataTable, then applies color highlights to the
        /// fields. Row-count queries skip the highlight step.
        /// </summary>
        public override DataTable GetDataTable(Report report, IDbCommand command)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            var data = _GetDataTable(report, command);

            // The text is upper-cased before the prefix check, so the test ignores case.
            if (!command.CommandText.ToUpperInvariant().StartsWithInvariant("SELECT COUNT(*) FROM"))
            {
                var specialProperties = GetCacheOrCreate<Dictionary<string, PropertyInfo>>(SpecPropsKey);
                UpdateReportDefinitionOnObtainedData(data.Rows, report.Fields.Cast<Field>(), specialProperties);
                return data;
            }

            return data;
        }

        /// <summary>
        /// Prepares command text before the base query runs: permission filters become 1=1 and
        /// multilingual columns are rewritten.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private DataTable _GetDataTable(Report report, IDbCommand command)
        {
            foreach (Filter f in report.Filters)
            {
                if (string.Equals(f.DbColumn.Name, "PERMISSION_ID", StringComparison.Ordinal))
                {
                    if (!string.IsNullOrEmpty(f.AliasTable))
                    {
                        // With an alias t1 the pattern matches "(NOT([t1].[PERMISSION_ID] IS NULL
                        // OR CAST([t1].[PERMISSION_ID] AS nvarchar)=''))", and each match is
                        // replaced with 1=1.
                        Regex re = new Regex(InnovatorUtility.FormatInvariant(@"(\(NOT\({0}\.\[PERMISSION_ID\] IS NULL OR CAST\({0}\.\[PERMISSION_ID\] AS nvarchar\)=''\)\))", @"\[" + f.AliasTable + @"\]"));
                        command.CommandText = re.Replace(command.CommandText, "1=1");
                    }
                    else
                    {
                        // Without an alias, the table's full name is escaped for brackets and dots
                        // before it goes into the same pattern.
                        Regex re = new Regex(InnovatorUtility.FormatInvariant(@"(\(NOT\({0}\.\[PERMISSION_ID\] IS NULL OR CAST\({0}\.\[PERMISSION_ID\] AS nvarchar\)=''\)\))", f.DbColumn.Table.FullName.Replace("[", @"\[").Replace("]", @"\]").Replace(".", @"\.")));
                        command.CommandText = re.Replace(command.CommandText, "1=1");
                    }
                }
            }
            var fields = report.Fields.Cast<Field>();
            // The special-property map is rebuilt and cached when the slot is empty, so the
            // GetCacheOrCreate call in GetDataTable then finds a filled map.
            var specProps = (Dictionary<string, PropertyInfo>)GetFromApplicationOrSessionCacheInDependencyOnAdHocSettings(SpecPropsKey) ?? GetSpecialPropertiesOfItemTypesFromCurrentDB();
            ApplyWorkaroundForPaginationAndMultilingualStrings(fields, specProps, command, languageSuffix);
            return base.GetDataTable(report, command);
        }

        /// <summary>
        /// Assumes the i-th field matches the i-th data column, because colInd advances once per
        /// field.
        /// </summary>
        internal static void UpdateReportDefinitionOnObtainedData(DataRowCollection rows, IEnumerable<Field> fields, Dictionary<string, PropertyInfo> specialProperties)
        {
            int colInd = 0;
            foreach (var field in fields)
            {
                PropertyInfo columnProperty = specialProperties.ContainsKey(field.ColumnName) ? specialProperties[field.ColumnName] : null;
                if (columnProperty != null)
                {
                    string type = columnProperty.DataType;
                    if (type == "color" || type == "color list")
                        ProcessColorProperty(columnProperty, field, rows, colInd);
                }
                colInd++;
            }
        }

        /// <summary>
        /// Highlights from color properties are kept only when the highlight description is
        /// "${property name}" or "${field description}". The highlight is then rebuilt from the
        /// values actually present in the column.
        /// </summary>
        internal static void ProcessColorProperty(PropertyInfo columnProperty, Field field, DataRowCollection rows, int columnInd)
        {
            string descriptionAndPropsName = "${" + columnProperty.Name + "}";
            string descriptionAndFieldDescriprion = "${" + field.Description + "}";
            // Both flags are read before the highlights are cleared on the next lines.
            bool isHighlightProp = field.Highlight != null && (field.Highlight.HighlightDescription.Equals(descriptionAndPropsName) || field.Highlight.HighlightDescription.Equals(descriptionAndFieldDescriprion));
            bool isHighlightTextProp = field.TextHighlight != null && (field.TextHighlight.HighlightDescription.Equals(descriptionAndPropsName) || field.TextHighlight.HighlightDescription.Equals(descriptionAndFieldDescriprion));
            field.Highlight = null;
            field.TextHighlight = null;
            // Fields that match neither form lose both highlights.
            if (!isHighlightProp && !isHighlightTextProp)
                return;
            HashSet<string> uniqueValues = new HashSet<string>();
            for (int i = 0; i < rows.Count; i++)
            {
                var valueObj = rows[i][columnInd];
                if (valueObj != DBNull.Value)
                {
                    // Each distinct non-null value v becomes "v:v". Values Red, Blue and Red give
                    // the two entries Red:Red and Blue:Blue, joined by ";".
                    string value = InnovatorUtility.FormatInvariant("{0}:{0}", valueObj.ToString());
                    if (!uniqueValues.Contains(value))
                        uniqueValues.Add(value);
                }
            }
            string distinctValues = string.Join(";", uniqueValues);
            if (string.IsNullOrWhiteSpace(distinctValues))
                return;
            // A column of only nulls leaves the highlights cleared.
            FieldHighlightInfo highlightInfo = new FieldHighlightInfo(distinctValues);
            if (isHighlightProp)
                field.Highlight = highlightInfo;
            if (isHighlightTextProp)
                field.TextHighlight = highlightInfo;
        }

		/// <summary>
		/// Runs only with a language suffix. For each ml_string field with a table alias, every
		/// occurrence of its SqlName in the command text is replaced with the ISNULL form from
		/// GetSqlName. Fields without an alias are left unchanged.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
		internal void ApplyWorkaroundForPaginationAndMultilingualStrings(IEnumerable<Field> fields, Dictionary<string, PropertyInfo> specProps, IDbCommand command, string langSuffix)
		{
			if (string.IsNullOrEmpty(langSuffix))
				return;

			foreach (var field in fields.Where(x => specProps.Any(kvp => kvp.Value.DataType.EqualsInvariant("ml_string") && kvp.Key.EqualsInvariant(x.ColumnName))))
			{
			    if (!string.IsNullOrEmpty(field.AliasTable))
			    {
			    	command.CommandText = command.CommandText.Replace(field.SqlName, GetSqlName(field.AliasTable, field.DbColumn));
			    }
			}
		}

		/// <summary>
		/// Delegates with an empty alias, which selects the base alias-less name.
		/// </summary>
		public override string GetSqlName(Column column)
		{
			return GetSqlName(string.Empty, column);
		}

		/// <summary>
		/// Returns the base name unless a language suffix is set and the column is an ml_string
		/// property. In that case the suffix goes before the closing bracket and the plain column
		/// is the fallback. For example, "[t1].[NAME]" with suffix "_de" gives
		/// "ISNULL([t1].[NAME_DE],[t1].[NAME])".
		/// </summary>
		public override string GetSqlName(string tableAlias, Column column)
		{
			string sqlName;
			if (string.IsNullOrEmpty(tableAlias))
			{
				sqlName = base.GetSqlName(column);
			}
			else
			{
				sqlName = base.GetSqlName(tableAlias, column);
			}
			
			if (string.IsNullOrEmpty(languageSuffix))
				return sqlName;

			// The column's FullName is compared with keys of the form "[innovator].[TYPE].[PROP]".
			// The map is rebuilt and cached if the slot is empty.
			if (
				!((GetFromApplicationOrSessionCacheInDependencyOnAdHocSettings(SpecPropsKey) as Dictionary<string, PropertyInfo>) ?? GetSpecialPropertiesOfItemTypesFromCurrentDB())
				.Any(kvp => kvp.Key.EqualsInvariant(column.FullName) && kvp.Value.DataType.EqualsInvariant("ml_string")))
			{
				return sqlName;
			}

			// Requires sqlName to end with "]", which is replaced together with the upper-cased
			// suffix.
			string sqlNameWithLanguage = InnovatorUtility.FormatInvariant("{0}{1}]", sqlName.Substring(0, sqlName.Length - 1), languageSuffix.ToUpperInvariant());
			return InnovatorUtility.FormatInvariant("ISNULL({0},{1})", sqlNameWithLanguage, sqlName);
		}
	}
}
