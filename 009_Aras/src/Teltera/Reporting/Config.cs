/*
 * Connects the ad hoc reporting engine to an Innovator server for one OAuth user: report sets are
 * stored as SelfServiceReport items and loaded, saved, listed and deleted through an
 * InnovatorProxy. That proxy lives in the ASP.NET cache under a key built from the token and
 * session, with a sliding expiry and a removal callback that logs it out or puts it back. Before a
 * report set runs, PreExecuteReportSet rewrites it in a fixed order: localized field names first,
 * then joins for foreign properties, then hidden permission and context-item filters, then list
 * filters. Most members read HttpContext.Current, so they only work inside a web request.
 */
using Aras.IOM;
using Aras.Net;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Microsoft.Security.Application;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Xml;
using I18N = Aras.I18NUtils;

namespace Aras.Teltera.Reporting
{
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Necessary in this case.")]
  public class Config : FileSystemAdHocConfig
  {
    public const string SessionConfigKey = "ReportingInitializationConfig";

    public const string ReportItemTypeName = "SelfServiceReport";

    public const string ItemTypeModeParamName = "ITEMTYPEMODE";

    public const string ItemIdParamName = "ITEMID";

    /// <summary>
    /// Request variable holding a comma-separated list of item ids; after it passes ItemIdsPattern,
    /// PreExecuteReportSet places it inside a SQL IN clause.
    /// </summary>
    public const string ContextItemsParamName = "CONTEXT_ITEM_IDS";

    public const string ClientUrl = "CLIENTURL";

    public const string AccessToken = "access_token";

    public const string ClientDataSelectedItemTypesParamName = "client_data_selecteditemtypes";

    public const string InnovatorReportMetadataName = "InnovatorReportMetadata";

    /// <summary>
    /// Together with the token, this session value identifies the proxy in the cache and in
    /// isSameContext.
    /// </summary>
    private string _innovatorSession;

    private TokenValidationInfo _tokenValidationInfo;
    private ClientConfiguration _clientConfiguration;

    /// <summary>
    /// Taken from HttpContext.Current when the object is built, so construction needs a live
    /// request; every proxy add and remove below goes through this cache.
    /// </summary>
    private System.Web.Caching.Cache currentCache;

    /// <summary>
    /// Maps a report item id to its context item ids. PreExecuteReportSet falls back to this map
    /// when the request carries no CONTEXT_ITEM_IDS.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Design consideration.")]
    public Dictionary<string, string> ReportContextItemIds = new Dictionary<string, string>();

    /// <summary>
    /// Creates a configuration for a specific user authentication token (OAuth).
    ///  This config is not valid for WindowsAuthentication
    /// </summary>
    /// <param name="tokenValidationInfo"></param>
    /// <param name="clientConfiguration"></param>
    /// <param name="innovatorSession"></param>
    public Config(object tokenValidationInfo, object clientConfiguration, string innovatorSession)
    {
      // The casts throw InvalidCastException if the caller passes objects of any other type.
      _tokenValidationInfo = (TokenValidationInfo)tokenValidationInfo;
      _clientConfiguration = (ClientConfiguration)clientConfiguration;
      _innovatorSession = innovatorSession;
      currentCache = HttpContext.Current.Cache;
    }

    internal static InnovatorConfig InnovatorConfig
    {
      get
      {
        return InnovatorConfig.GetServerConfig();
      }
    }

    public static int MaxInactivityMinutes
    {
      get
      {
        // Read optional configuration setting from web.config:
        //   <appSettings>
        //     <add key="maxInactivityMinutes" value="10" />
        //   </appSettings>
        string s = InnovatorConfig.GetAppSetting("maxInactivityMinutes");
        // With no setting the timeout is 15 minutes; a value that is not an integer makes
        // int.Parse throw on every read.
        return string.IsNullOrEmpty(s)
          ? 15
          : int.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Runs whenever the cache drops a proxy. When the entry expired but the proxy has been idle
    /// for less than the limit, the proxy is added back for only the remaining time. Example: limit
    /// 15 minutes, idle 5 minutes, so it is re-added with a 10 minute sliding expiry. In every
    /// other case it is logged out.
    /// </summary>
    private void InnovatorProxyRemovedFromCacheCallback(string key, object innovatorProxy, CacheItemRemovedReason reason)
    {
      InnovatorProxy i = (InnovatorProxy)innovatorProxy;

      TimeSpan inactivityTimeSpan = i.InactivityTimeSpan;
      TimeSpan maxInactivityTimeSpan = TimeSpan.FromMinutes(MaxInactivityMinutes);
      
      // Any removal other than expiry, such as the explicit Remove in InnovatorProxy when the
      // locale changes, also logs the proxy out.
      if (inactivityTimeSpan >= maxInactivityTimeSpan || reason != CacheItemRemovedReason.Expired)
      {
        i.Logout();
      }
      else
      {
        if (inactivityTimeSpan < maxInactivityTimeSpan)
        {
            maxInactivityTimeSpan = maxInactivityTimeSpan.Subtract(inactivityTimeSpan);
        }
        // Adding the proxy again registers this same callback, so one proxy can cycle through
        // several expiries until it has really been idle for the whole limit.
        AddInnovatorProxyToCache(key, innovatorProxy, maxInactivityTimeSpan);
      }
    }

    internal string GetInnovatorProxyCacheKey()
    {
      // Example: token "abc" and session "s1" give the key "INNOVATOR:ABC;S1". Upper-casing the
      // key makes two spellings that differ only in case share one cache entry.
      return InnovatorUtility.FormatInvariant("innovator:{0};{1}", _tokenValidationInfo.Token, _innovatorSession).ToUpperInvariant();
    }

    /// <summary>
    /// Returns True if a supplied token and session identifier match those of this instance.
    /// </summary>
    /// <param name="tokenValidationInfo"></param>
    /// <param name="innovatorSession"></param>
    /// <returns></returns>
    internal bool isSameContext(TokenValidationInfo tokenValidationInfo, string innovatorSession)
    {
      // A null argument returns false. Both the token and the session must match under
      // EqualsInvariant.
      if (tokenValidationInfo != null && InnovatorUtility.EqualsInvariant(_tokenValidationInfo.Token, tokenValidationInfo.Token)
        && InnovatorUtility.EqualsInvariant(_innovatorSession, innovatorSession))
      {
        return true;
      }
      return false;
    }

    private void AddInnovatorProxyToCache(string key, object innovatorProxy, TimeSpan slidingExpiration)
    {
      // Cache.Add does not overwrite an existing key, so any caller replacing a proxy must remove
      // the old entry first. There is no absolute expiry and the sliding window resets on each
      // access; High priority makes the cache less likely to evict the proxy under memory
      // pressure.
      currentCache.Add(key, innovatorProxy, null, Cache.NoAbsoluteExpiration, slidingExpiration, CacheItemPriority.High, InnovatorProxyRemovedFromCacheCallback);
    }

    /// <summary>
    /// Returns the cached proxy for this token and session, creating and caching one on first use.
    /// A new proxy is also built when the request's LOCALE or TIMEZONE_NAME differs from the cached
    /// one and the request supplies a non-blank locale.
    /// </summary>
    public virtual InnovatorProxy InnovatorProxy
    {
      get
      {
        string cacheKey = GetInnovatorProxyCacheKey();
        string currentLocale = HttpContext.Current.Request["LOCALE"];
        string currentTimeZone = HttpContext.Current.Request["TIMEZONE_NAME"];
        object cachedInnovatorProxy = currentCache[cacheKey];

        InnovatorProxy result;
        if (cachedInnovatorProxy == null)
        {
          result = new InnovatorProxy(
            InnovatorConfig.GetInnovatorServerUrl(),
            _tokenValidationInfo,
            _clientConfiguration,
            _innovatorSession,
            MaxInactivityMinutes,
            currentLocale,
            currentTimeZone);
          AddInnovatorProxyToCache(cacheKey, result, TimeSpan.FromMinutes(MaxInactivityMinutes));
        }
        else
        {
          result = (InnovatorProxy)cachedInnovatorProxy;
          // string.Equals treats two nulls as equal, so a request with no LOCALE matches a proxy
          // created without one.
          if (!string.Equals(result.Locale, currentLocale) 
            || !string.Equals(result.TimeZoneName, currentTimeZone))
          {
            // When the locale is blank the cached proxy is kept even if the time zone differs.
            // Example: cached "en-US"/"UTC" with a request of ""/"CET" keeps the old proxy.
            if (!string.IsNullOrWhiteSpace(currentLocale))
            {
              // The cache may still have a proxy with the old locale.
              currentCache.Remove(cacheKey);
              result = new InnovatorProxy(
                  InnovatorConfig.GetInnovatorServerUrl(),
                  _tokenValidationInfo,
                  _clientConfiguration,
                  _innovatorSession,
                  MaxInactivityMinutes,
                  currentLocale,
                  currentTimeZone);
              AddInnovatorProxyToCache(cacheKey, result, TimeSpan.FromMinutes(MaxInactivityMinutes));
            }
          }
        }
        return result;
      }
    }

    internal virtual string GetInnovatorDbConnectionString()
    {
      // The connection string is chosen by the database named in the validated token.
      return InnovatorConfig.GetInnovatorDbConnectionString(_tokenValidationInfo.Database);
    }

    /// <summary>
    /// Serializes a value to a string containing data in JSON format.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static string SerializeToJson(object value)
    {
      if (value == null)
      {
        throw new ArgumentNullException("value");
      }
      // The runtime type is passed rather than the declared type, so members of derived types are
      // serialized too.
      return InnovatorUtility.SerializeDataToJsonString(value, value.GetType());
    }

    public static JoinedTablesClientModel GetClientJoinedTables(ReportSet rs)
    {
      if (rs == null)
      {
        throw new ArgumentNullException("rs");
      }

      JoinedTablesClientModel result = new JoinedTablesClientModel();

      // Copies each joined table in order into the client model; JoinType is sent as the enum
      // name, for example "LEFT_OUTER".
      for (int i = 0; i < rs.JoinedTables.Count; i++)
      {
        JoinedTable j = rs.JoinedTables[i];
        result.AddJoinedTable(new JoinedTableClientModel()
        {
          JoinType = j.JoinType.ToString(),
          LeftConditionColumn = j.LeftConditionColumn,
          RightAlias = j.RightAlias,
          RightConditionColumn = j.RightConditionColumn,
          RightConditionTable = j.RightConditionTable
        });
      }

      return result;
    }

    internal static Uri GetInnovatorClientUrl(HttpRequestBase currentRequest)
    {
      // The client URL is looked up in three places, in order: the CLIENTURL request value,
      // CLIENTURL in the referrer's query string, and then the part of the referrer before
      // "/Modules/".
      string innovatorClientUrl = currentRequest[ClientUrl];
      if (string.IsNullOrWhiteSpace(innovatorClientUrl) && currentRequest.UrlReferrer != null)
      {
        innovatorClientUrl = HttpUtility.ParseQueryString(currentRequest.UrlReferrer.Query)[ClientUrl];
        if (string.IsNullOrWhiteSpace(innovatorClientUrl))
        {
          // Example: a referrer of ".../Server/Modules/page" yields ".../Server". The search
          // ignores case.
          int indexStart = currentRequest.UrlReferrer.ToString().IndexOf("/Modules/", StringComparison.OrdinalIgnoreCase);
          if (indexStart >= 0)
          {
            innovatorClientUrl = currentRequest.UrlReferrer.ToString().Substring(0, indexStart);
          }
        }
      }

      // When all three sources are empty, or there is no referrer and no request value, a
      // UriFormatException is thrown instead of returning null.
      if (string.IsNullOrWhiteSpace(innovatorClientUrl))
      {
        throw new UriFormatException("Invalid URI: The URI is empty.");
      }

      // The value is URL-decoded first because it may arrive percent-encoded inside a query
      // string; a malformed result makes the Uri constructor throw.
      return new Uri(HttpUtility.UrlDecode(innovatorClientUrl));
    }

    public static string GetHttpVariable(string name)
    {
      string value = null;

      // The Request indexer searches the query string, form, cookies and server variables. A blank
      // value there moves on to the next source.
      value = HttpContext.Current.Request[name];

      if (!String.IsNullOrWhiteSpace(value))
      {
        return value;
      }

      // Second source: the same name in the referrer's query string.
      Uri uri = HttpContext.Current.Request.UrlReferrer;
      if (uri != null)
      {
        value = HttpUtility.ParseQueryString(uri.Query).Get(name);
        if (!String.IsNullOrWhiteSpace(value))
        {
          return value;
        }
      }

      // Last source: HttpContext.Items, returned as is, so the result can be null or blank. The
      // cast throws if a non-string is stored under the name.
      value = (string)HttpContext.Current.Items[name];

      return value;
    }

    /// <summary>
    /// Updates the specified <paramref name="reportSet"/> to include joined tables for foreign property filters and fields.
    /// </summary>
    /// <param name="reportSet"></param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Acceptable in this case.")]
    internal static void UpdateJoinedTablesForForeignProperties(ReportSet reportSet)
    {
      // The cached map goes from a field column name to "sourceColumn|rightConditionColumn". The
      // first part must be a column name with at least three dot-separated parts, because split[2]
      // is read below.
      Dictionary<string, string> foreignProperties = Driver.GetCacheOrCreate<Dictionary<string, string>>("ForeignProperties");
      // DbColumn is set through reflection on each foreign field so that it points to the column
      // in the joined table.
      System.Reflection.PropertyInfo propInfo = typeof(Field).GetProperty("DbColumn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

      foreach (string reportKey in reportSet.Reports)
      {
        Report report = reportSet.Reports[reportKey];

        foreach (Field f in report.Fields)
        {
          string colName = f.ColumnName;
          // Only fields named in the foreign property map are rewritten; all other fields keep
          // their SQL.
          if (foreignProperties.ContainsKey(colName))
          {
            string[] foreignPropertyValues = foreignProperties[colName].Split(new char[] { '|' });
            f.ColumnSql = foreignPropertyValues[0];
            // When the schema does not know the column, a temporary column is looked up by the
            // same name; DbColumn may still end up null.
            global::Teltera.AdHoc.Database.Column prop = AdHocContext.Driver.DatabaseSchema.FindColumn(foreignPropertyValues[0]) ?? AdHocContext.Driver.GetTemporaryColumnByName(foreignPropertyValues[0]);
            propInfo.SetValue(f, prop);

            string tableName = Driver.GetTableNameFromColumnName(foreignPropertyValues[0]);
            string lastNamePart = Driver.GetLastNamePart(tableName);
            // Example: AliasTable "T1" with last name part "USER" gives alias "T1_USER", joined
            // LEFT OUTER so that rows without a foreign match are kept.
            JoinedTable joinTable = new JoinedTable
            {
              TableName = tableName,
              Alias = f.AliasTable + "_" + lastNamePart,
              RightAlias = f.AliasTable,
              JoinType = JoinType.LEFT_OUTER,
              RightConditionColumn = foreignPropertyValues[1],
              LeftConditionColumn = tableName + ".[ID]",
            };

            // Joins are matched on table, both condition columns and right alias. Alias and
            // JoinType are not compared, so an existing join with a different alias is reused.
            List<JoinedTable> joinedTables = reportSet.JoinedTables.Where(jtable =>
                                                              jtable.TableName == joinTable.TableName &&
                                                              jtable.LeftConditionColumn == joinTable.LeftConditionColumn &&
                                                              jtable.RightConditionColumn == joinTable.RightConditionColumn &&
                                                              jtable.RightAlias == joinTable.RightAlias
                                                            ).ToList();

            // Reusing the first match keeps one join per foreign target even when several fields
            // or filters point to it.
            if (joinedTables.Count > 0)
            {
              joinTable = joinedTables[0];
            }
            else
            {
              reportSet.JoinedTables.Add(joinTable);
            }

            // A newly built alias always contains "_", so the else branch is reached only when a
            // reused join has an empty alias.
            if (!string.IsNullOrEmpty(joinTable.Alias))
            {
              string[] split = f.ColumnSql.Split(new char[] { '.' });
              f.ColumnSql = InnovatorUtility.FormatInvariant("[{0}].{1} AS '{2}'", joinTable.Alias, split[2], (f.Description ?? string.Empty).Replace("'", "''"));
            }
            else
            {
              // Quotes in the description are doubled so the text stays inside the single-quoted
              // SQL alias.
              f.ColumnSql = InnovatorUtility.FormatInvariant("{0} AS '{1}'", f.ColumnSql, (f.Description ?? string.Empty).Replace("'", "''"));
            }
          }
        }

        foreach (Filter fl in report.Filters)
        {
          string colName = fl.Column;
          // This is the text searched for in the filter SQL: "[alias].[dbcolumn]" when the filter
          // has an alias table, otherwise the raw column name. A null DbColumn throws here when
          // AliasTable is set.
          string columnName = !string.IsNullOrEmpty(fl.AliasTable) ? InnovatorUtility.FormatInvariant("[{0}].[{1}]", fl.AliasTable, fl.DbColumn.Name) : colName;

          if (foreignProperties.ContainsKey(colName))
          {
            // Filters get the same join lookup as fields but keep their own SQL; only SqlOverride
            // is set, with the local column reference replaced by the joined one.
            string tableName = Driver.GetTableNameFromColumnName(foreignProperties[colName].Split(new char[] { '|' })[0]);
            string lastNamePart = Driver.GetLastNamePart(tableName);

            JoinedTable joinTable = new JoinedTable
            {
              TableName = tableName,
              Alias = fl.AliasTable + "_" + lastNamePart,
              RightAlias = fl.AliasTable,
              JoinType = JoinType.LEFT_OUTER,
              RightConditionColumn = foreignProperties[colName].Split(new char[] { '|' })[1],
              LeftConditionColumn = tableName + ".[ID]",
            };

            List<JoinedTable> joinedTables = reportSet.JoinedTables.Where(jtable =>
                                                              jtable.TableName == joinTable.TableName &&
                                                              jtable.LeftConditionColumn == joinTable.LeftConditionColumn &&
                                                              jtable.RightConditionColumn == joinTable.RightConditionColumn &&
                                                              jtable.RightAlias == joinTable.RightAlias
                                                            ).ToList();

            if (joinedTables.Count > 0)
            {
              joinTable = joinedTables[0];
            }
            else
            {
              reportSet.JoinedTables.Add(joinTable);
            }

            if (!string.IsNullOrEmpty(joinTable.Alias))
            {
              string[] split = foreignProperties[colName].Split(new char[] { '|' })[0].Split(new char[] { '.' });
              // Example: SQL "[T1].[X] = 5" with join alias "T1_USER" and source column part
              // "[NAME]" becomes "[T1_USER].[NAME] = 5".
              fl.SqlOverride = fl.SQL.Replace(columnName, InnovatorUtility.FormatInvariant("[{0}].{1}", joinTable.Alias, split[2]));
            }
            else
            {
              // With no alias, the fully qualified source column is placed in the SQL instead.
              fl.SqlOverride = fl.SQL.Replace(columnName, foreignProperties[colName].Split(new char[] { '|' })[0]);
            }
          }
        }
      }

      // Set-level filters are rewritten the same way as each report's own filters.
      foreach (Filter fl in reportSet.Filters)
      {
        string colName = fl.Column;
        string columnName = !string.IsNullOrEmpty(fl.AliasTable) ? InnovatorUtility.FormatInvariant("[{0}].[{1}]", fl.AliasTable, fl.DbColumn.Name) : colName;

        if (foreignProperties.ContainsKey(colName))
        {
          string tableName = Driver.GetTableNameFromColumnName(foreignProperties[colName].Split(new char[] { '|' })[0]);
          string lastNamePart = Driver.GetLastNamePart(tableName);

          JoinedTable joinTable = new JoinedTable
          {
            TableName = tableName,
            Alias = fl.AliasTable + "_" + lastNamePart,
            RightAlias = fl.AliasTable,
            JoinType = JoinType.LEFT_OUTER,
            RightConditionColumn = foreignProperties[colName].Split(new char[] { '|' })[1],
            LeftConditionColumn = tableName + ".[ID]",
          };

          List<JoinedTable> joinedTables = reportSet.JoinedTables.Where(jtable =>
                                                            jtable.TableName == joinTable.TableName &&
                                                            jtable.LeftConditionColumn == joinTable.LeftConditionColumn &&
                                                            jtable.RightConditionColumn == joinTable.RightConditionColumn &&
                                                            jtable.RightAlias == joinTable.RightAlias
                                                          ).ToList();

          if (joinedTables.Count > 0)
          {
            joinTable = joinedTables[0];
          }
          else
          {
            reportSet.JoinedTables.Add(joinTable);
          }

          if (!string.IsNullOrEmpty(joinTable.Alias))
          {
            string[] split = foreignProperties[colName].Split(new char[] { '|' })[0].Split(new char[] { '.' });
            fl.SqlOverride = fl.SQL.Replace(columnName, InnovatorUtility.FormatInvariant("[{0}].{1}", joinTable.Alias, split[2]));
          }
          else
          {
            fl.SqlOverride = fl.SQL.Replace(columnName, foreignProperties[colName].Split(new char[] { '|' })[0]);
          }
        }
      }
    }

    /// <summary>
    /// Qualifies the specified join table collection's aliases by forcing a write/read operation.
    /// </summary>
    /// <param name="jtc"></param>
    internal static void UpdateJoinedTablesAliases(JoinedTableCollection jtc)
    {
      // The XML goes into a throwaway StringBuilder; only what WriteXml does to the collection
      // matters here.
      using (XmlWriter xmlWriter = XmlWriter.Create(new StringBuilder()))
      {
        jtc.WriteXml(xmlWriter);
      }
    }

    public override void PreExecuteReportSet(ReportSet reportSet)
    {
      // The base hook runs even for a null report set; only the steps after it are skipped.
      base.PreExecuteReportSet(reportSet);

      if (reportSet == null)
      {
        return;
      }

      // Both values pass through GetHttpVariable, so they may come from the request, the referrer
      // or HttpContext.Items.
      string contextItemIds = Config.GetHttpVariable(Config.ContextItemsParamName);
      string itemId = Config.GetHttpVariable(Config.ItemIdParamName);

      // The stored map is used only when the request gives no context ids but does give a known
      // item id.
      if (string.IsNullOrWhiteSpace(contextItemIds) && !string.IsNullOrEmpty(itemId) && ReportContextItemIds.ContainsKey(itemId))
      {
        contextItemIds = ReportContextItemIds[itemId];
      }

      // Anything that is not a list of 32-hex-digit ids, quoted or not, is dropped, because the
      // text is inserted straight into a SQL IN clause.
      if (!string.IsNullOrWhiteSpace(contextItemIds) && !ItemIdsPattern.IsMatch(contextItemIds))
      {
        contextItemIds = null;
      }

      // Descriptions are filled first because the foreign-property rewrite writes Description into
      // the "AS '...'" part of the column SQL.
      SetLocalizedNamesToFieldDescription(reportSet);
      UpdateJoinedTablesForForeignProperties(reportSet);
      // Permission filters are built from rs.JoinedTables, so they must come after the
      // foreign-property joins are added, or those joined tables would go unfiltered.
      GetPermissionFilters(this.InnovatorProxy, reportSet, contextItemIds);
      
      Dictionary<string, PropertyInfo> specialProps = GetSpecialProperties();
      // List filters are added to the set's filters after the foreign-property rewrite, so that
      // rewrite never touches them.
      AddListFilters(reportSet, specialProps);
    }

    internal static void GetPermissionFilters(InnovatorProxy cco, ReportSet rs, string contextItemIds)
    {
      // Keyed by "tableSqlName|alias", so the same table joined under two aliases gets two
      // separate clauses.
      Dictionary<string, string> sqls = new Dictionary<string, string>();

      // One AllowNulls value from the collection is used for every table's clause.
      bool allowNulls = rs.JoinedTables.AllowNulls;
      foreach (JoinedTable table in rs.JoinedTables)
      {
        string tableName = table.DbTable.SqlName;
        string lastNamePart = Driver.GetLastNamePart(tableName);
        string filter = GetPermissionsClause(cco, lastNamePart, allowNulls);

        string aliasTable = !string.IsNullOrEmpty(table.Alias) ? "[" + table.Alias + "]" : tableName;
        // The server clause refers to "[lastNamePart].[ID]"; this rewrites it to the join's alias.
        // Example: alias "T1_USER" turns "[USER].[ID]" into "[T1_USER].[ID]".
        sqls[tableName + "|" + table.Alias] = filter.Replace("[" + lastNamePart + "].[ID]", aliasTable + ".[ID]");
      }

      foreach (string reportKey in rs.Reports)
      {
        Report report = rs.Reports[reportKey];
        // Reports without fields get neither permission nor context filters.
        if (report.Fields.Count == 0)
        {
          continue;
        }
        List<Filter> filters = new List<Filter>();
        List<Filter> existingFilters = report.Filters.Cast<Filter>().ToList();

        foreach (KeyValuePair<string, string> kvp in sqls)
        {
          // existingFilters is a snapshot taken before anything is added, so a clause already
          // present on the report, for example from an earlier run, is not added twice.
          if (existingFilters.Any(f => !string.IsNullOrEmpty(f.SqlOverride) && InnovatorUtility.EqualsInvariant(f.SqlOverride, kvp.Value)))
          {
            continue;
          }

          // Two tables can yield identical clause text; only the first becomes a filter.
          if (filters.Any(f => InnovatorUtility.EqualsInvariant(f.SqlOverride, kvp.Value)))
          {
            continue;
          }

          // The key is split back into table name and alias to build the hidden PERMISSION_ID
          // filter.
          string[] split = kvp.Key.Split(new char[] { '|' });
          filters.Add(new Filter
          {
            Column = split[0] + ".[PERMISSION_ID]",
            AliasTable = split[1],
            SqlOverride = kvp.Value,
            Hidden = true
          });
        }

        report.Filters.AddRange(filters);

        // The context filter needs at least one joined table, since it restricts the first table's
        // ID.
        if (!string.IsNullOrWhiteSpace(contextItemIds) && rs.JoinedTables.Count > 0)
        {
          // Example: ids "'A...','B...'" on the first table give "<table>.[ID] in
          // ('A...','B...')".
          string contextItemsFilterSql = InnovatorUtility.FormatInvariant("{0}.[ID] in ({1})", rs.JoinedTables[0].TableName, contextItemIds);

          if (existingFilters.Any(f => !string.IsNullOrEmpty(f.SqlOverride) && InnovatorUtility.EqualsInvariant(f.SqlOverride, contextItemsFilterSql)))
          {
            continue;
          }

          report.Filters.Add(new Filter
          {
            Hidden = true,
            Column = InnovatorUtility.FormatInvariant("{0}.[ID]", rs.JoinedTables[0].TableName),
            SqlOverride = contextItemsFilterSql
          });
        }
      }
    }

    internal static string GetPermissionsClause(InnovatorProxy inn, string tableName, bool allowNulls)
    {
      // When allowNulls is false the allow_nulls element is left empty rather than given "false".
      string body = InnovatorUtility.FormatInvariant("<tablename>{0}</tablename><allow_nulls>{1}</allow_nulls>", tableName, allowNulls ? "true" : string.Empty);
      Item result = inn.applyMethod("GetPermissionsClause", body);
      // The server method "GetPermissionsClause" returns the SQL text in its "sql" property.
      return result.getProperty("sql");
    }

    private static void SetLocalizedNamesToFieldDescription(ReportSet reportSet)
    {
      // Fields from every report are collected into one list so that duplicate names are numbered
      // across the whole report set.
      List<Field> fields = new List<Field>();
      foreach (string reportKey in reportSet.Reports)
      {
        Report report = reportSet.Reports[reportKey];
        fields.AddRange(report.Fields.Cast<Field>());
      }
      SetLocalizedNamesToFieldDescription(fields);
    }

    //set localized names to Description property for fields that don't have description
    private static void SetLocalizedNamesToFieldDescription(IEnumerable<Field> fields)
    {
      // Counts how often each localized name has been used, so later duplicates get a number
      // appended.
      Dictionary<string, int> localizedNames = new Dictionary<string, int>();
      foreach (Field f in fields)
      {
        if (f != null)
        {
          // Only plain fields with no aggregate operator and no description get a name from the
          // custom alias table.
          if (f.Operator == FieldOperator.None && string.IsNullOrWhiteSpace(f.Description))
          {
            string localizedName = GetLocalizedName(f.ColumnName, localizedNames);
            if (!string.IsNullOrEmpty(localizedName))
            {
              f.Description = localizedName;
            }
          }
        }
      }
    }

    private static string GetLocalizedName(string columnName, Dictionary<string, int> localizedNames)
    {
      // Returns null or empty when there is no alias for the column; the field then keeps its
      // blank description.
      string localizedName = InnovatorAdHocSettings.FieldAliasesCustom[columnName];
      if (!string.IsNullOrEmpty(localizedName))
      {
        // The first use keeps the bare name; later ones get the running count. Example: "Name",
        // then "Name2", then "Name3".
        if (localizedNames.ContainsKey(localizedName))
        {
          localizedNames[localizedName]++;
          localizedName = localizedName + localizedNames[localizedName];
        }
        else
        {
          localizedNames.Add(localizedName, 1);
        }
      }
      return localizedName;
    }

    internal static void AddListFilters(ReportSet reportSet, Dictionary<string, PropertyInfo> specProps)
    {
      int valueCount = 0;                              // number of VALUE tables in the report so far

      foreach (var joinedTable in reportSet.JoinedTables)
      {
        PropertyInfo propInfo;

        // Applies only to joins whose left side is the VALUE table's VALUE column and whose right
        // column is a special property of type "list".
        if (joinedTable.LeftConditionColumn == "[innovator].[VALUE].[VALUE]"
            && specProps.TryGetValue(joinedTable.RightConditionColumn, out propInfo) && propInfo.DataType == "list")
        {
          valueCount++;

          var listFilter = new Filter
          {
            Hidden = true,
            Column = "[innovator].[VALUE].[SOURCE_ID]",
            AliasTable = !string.IsNullOrEmpty(joinedTable.Alias) ? joinedTable.Alias : valueCount > 1 ? "VALUE" + valueCount : "",
            Value = propInfo.DataSource,
            OrIsBlank = (joinedTable.JoinType != JoinType.INNER)
          };

          // The filter limits VALUE rows to the list named by the property's DataSource.
          reportSet.Filters.Add(listFilter);
        }
      }
    }

    /// <summary>Returns the special properties of item types, from the cache or else from the current database.</summary>
    /// <returns></returns>
    private static Dictionary<string, PropertyInfo> GetSpecialProperties()
    {
      Dictionary<string, PropertyInfo> specprops = Driver.GetCacheOrCreate<Dictionary<string, PropertyInfo>>("SpecialProperties");
      // An empty cached map is treated like a missing one and reloaded from the current database.
      if (specprops == null || specprops.Count == 0)
      {
        specprops = Driver.GetSpecialPropertiesOfItemTypesFromCurrentDB();
      }
      return specprops;
    }

    /// <summary>
    /// The database schema is refreshed, when needed, before the report is read from Innovator.
    /// </summary>
    public override ReportSet LoadReportSet(ReportInfo reportInfo, DatabaseSchema schema)
    {
      ((Driver)AdHocContext.Driver).RefreshDatabaseSchemaIfNeeded();
      return LoadReportSet(reportInfo);
    }

    // This entire regex is:
    // ^('?[a-fA-F0-9]{32}'?,?)+$
    public static readonly Regex ItemIdsPattern = new Regex("^('?[A-F0-9]{32}'?,?)+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
   
    private static string GetReportSetAml(string reportId, string action)
    {
      // Example: id "X" with action "get" gives <AML><Item type="SelfServiceReport" id="X"
      // action="get" /></AML>. The id is placed into the attribute as it is.
      return InnovatorUtility.FormatInvariant("<AML><Item type=\"{0}\" id=\"{1}\" action=\"{2}\" /></AML>", Config.ReportItemTypeName, reportId, action);
    }

    private static string GetReportSetAml(ReportInfo reportInfo, string action)
    {
      return GetReportSetAml(InnovatorUtility.GetReportId(reportInfo), action);
    }

    public Item LoadReportItemById(string id)
    {
      Item query = this.InnovatorProxy.newItem(ReportItemTypeName, "get");
      query.setID(id);
      Item result = query.apply();
      // Returns null for an empty result, a server error or more than one item.
      return !result.isEmpty() && !result.isError() && !result.isCollection() ? result : null;
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Exception type inherited from existing code.")]
    internal ReportSet LoadReportSet(ReportInfo reportInfo)
    {
      // A blank id raises a plain Exception rather than returning null.
      string reportId = InnovatorUtility.GetReportInfoReportId(reportInfo);
      if (string.IsNullOrWhiteSpace(reportId))
      {
        throw new Exception("Failed getting report item id");
      }

      return LoadReportSetByReportId(reportId);
    }

    private ReportSet LoadReportSetByReportId(string itemId)
    {
      Item result = this.InnovatorProxy.applyAML(GetReportSetAml(itemId, "get"));
        
      // Null also comes back for an empty result, so callers must check for null.
      if (result == null || result.isEmpty())
      {
        return null;
      }

      return LoadReportSet(result);
    }

    private static ReportSet LoadReportSet(Item item)
    {
      string reportId = item.getID();
      string reportEntry = item.getProperty("definition");

      // Null is returned when the item has no definition or its XML cannot be parsed.
      if (reportEntry == null)
      {
        return null;
      }

      ReportSet ret = new ReportSet();
      try
      {
        ret.ReadXml(reportEntry);
      }
      catch (XmlException)
      {
        return null;
      }
      // Example: title "Sales" on item "ABC" becomes "Sales (ABC)"; a title that already contains
      // the id is left as it is.
      ret.ReportName = ret.Title;
      // Report names must be distinct, so the item id is appended.
      if (ret.ReportName.IndexOf(reportId, StringComparison.OrdinalIgnoreCase) < 0)
      {
        ret.ReportName += InnovatorUtility.FormatInvariant(" ({0})", reportId);
      }
      // The category is cleared for every report loaded from Innovator.
      ret.ReportCategory = string.Empty;

      ((Driver)AdHocContext.Driver).EnsureReportSetColumnsLoaded(ret);
      // EnsureReportSetColumnsLoaded runs on each loaded set before it is returned.
      return ret;
    }

    public override void DeleteReportSet(ReportInfo reportInfo)
    {
      if (reportInfo == null)
      {
        throw new ArgumentNullException("reportInfo");
      }

      // Deleting needs only the report id from reportInfo; the server result is not checked.
      this.InnovatorProxy.applyAML(GetReportSetAml(reportInfo, "delete"));
    }

    public override void DeleteTemplate(string fullReportSetName)
    {
      //Templates (cs or vb) are not supported. 
      return;
    }

    private Item GetReportItem(string itemId)
    {
      Item reportItem = this.InnovatorProxy.newItem(ReportItemTypeName, "get");
      // Only name and locked_by_id are selected, which is enough for the lock check.
      reportItem.setAttribute("select", "name,locked_by_id");
      reportItem.setID(itemId);
      return reportItem.apply();
    }

    private bool IsItemLocked(string itemId)
    {
      // We only want to edit it if it is already locked.
      return !string.IsNullOrEmpty(GetReportItem(itemId).getProperty("locked_by_id"));
    }

    public override void DeleteThumbnail(ReportInfo reportInfo)
    {
      // Thumbnails are not stored for Innovator reports, so each thumbnail member throws.
      throw new NotSupportedException();
    }

    public override ReportInfo[] ListReports()
    {
      Item query = this.InnovatorProxy.newItem(ReportItemTypeName, "get");
      // Lists every SelfServiceReport the current user can get, without the definition.
      query.setAttribute("select", "name,created_on,modified_on");
      Item innovatorReports = query.apply();
      int len = innovatorReports.getItemCount();

      List<ReportInfo> reports = new List<ReportInfo>();

      for (int i = 0; i < len; i++)
      {
        Item innovatorReport = innovatorReports.getItemByIndex(i);
        // Dates are parsed from local time strings with a null context passed to the converter.
        DateTime created = I18N.DateTimeConverter.ParseFromLocal(null, innovatorReport.getProperty("created_on"));
        DateTime modified = I18N.DateTimeConverter.ParseFromLocal(null, innovatorReport.getProperty("modified_on"));
        string name = innovatorReport.getProperty("name");
        string id = innovatorReport.getID();
        // The id is appended the same way LoadReportSet does it, so listed names match loaded
        // ReportName values.
        if (name.IndexOf(id, StringComparison.OrdinalIgnoreCase) < 0)
        {
          name += InnovatorUtility.FormatInvariant(" ({0})", id);
        }
        // The name is HTML-encoded before it is put into ReportInfo.
        name = Microsoft.Security.Application.Encoder.HtmlEncode(name);

        ReportInfo reportInfo = new ReportInfo()
        {
          CreatedDate = created,
          Name = name,
          ModifiedDate = modified
        };

        reports.Add(reportInfo);
      }

      return reports.ToArray();
    }

    public override string LoadTemplate(string fullReportSetName)
    {
      //Templates (cs or vb) are not supported. 
      return null;
    }

    public override byte[] LoadThumbnail(ReportInfo reportInfo)
    {
      throw new NotSupportedException();
    }

    private static void AppendCData(XmlDocument xmlRequest, string nodeName, string cdata)
    {
      // The definition goes in a CDATA section, so the report's XML is sent as text instead of
      // becoming part of the AML tree.
      XmlNode n = xmlRequest.CreateNode(XmlNodeType.Element, nodeName, null);
      n.AppendChild(xmlRequest.CreateCDataSection(cdata));
      // The element is added to the first child of the root, which is the Item element of the AML
      // built by GetReportSetAml.
      xmlRequest.DocumentElement.ChildNodes[0].AppendChild(n);
    }

    public override void SaveReportSet(ReportInfo reportInfo, ReportSet reportSet)
    {
      if (reportSet == null)
      {
        throw new ArgumentNullException("reportSet");
      }

      string reportId = InnovatorUtility.GetReportId(reportInfo);
      // Nothing is saved when reportInfo does not yield a report id.
      if (string.IsNullOrEmpty(reportId))
      {
        return;
      }

      XmlDocument xmlRequest = this.InnovatorProxy.newXMLDocument();
      // An item that is already locked is sent with "update"; otherwise the action is "edit".
      XmlHelper.LoadXml(xmlRequest, Config.GetReportSetAml(reportInfo, IsItemLocked(reportId) ? "update" : "edit"));

      reportSet.ReportID = reportId;
      // ReportID is set before serializing, so the stored definition carries its own item id.
      AppendCData(xmlRequest, "definition", reportSet.WriteXml());

      this.InnovatorProxy.applyAML(xmlRequest.OuterXml);
    }

    public override void SaveTemplate(string fullReportSetName, string template)
    {
      //Templates (cs or vb) are not supported. 
      return;
    }

    public override void SaveThumbnail(ReportInfo reportInfo, Bitmap thumbnail)
    {
      throw new NotSupportedException();
    }

    public override bool ThumbnailExists(ReportInfo reportInfo)
    {
      throw new NotSupportedException();
    }

    public string GetAccessRightsByReportId(string id)
    {
      // The user's identity ids are collected, each wrapped in single quotes for the IN list
      // below.
      Item Identities = this.InnovatorProxy.newItem("Method", "GetCurrentUserIdentities");
      Identities = Identities.apply();
      List<string> ids = new List<string>();
      for (int i = 0; i < Identities.getItemCount(); i++)
      {
        string identityId = Identities.getItemByIndex(i).getID();
        ids.Add("'" + identityId + "'");
      }
      // No identities gives an empty id that matches no share.
      string aggregated_ids = ids.DefaultIfEmpty("''").Aggregate((i, j) => i + "," + j);
      // Share records for this report are read only for the user's identities.
      Item items = this.InnovatorProxy.newItem("SelfServiceReportSharedWith", "get");
      items.setAttribute("select", "related_id,access_rights");
      // Quotes in the report id are doubled so it stays inside its SQL string.
      items.setAttribute("where", InnovatorUtility.FormatInvariant("SOURCE_ID='{1}' AND RELATED_ID in ({0})", aggregated_ids, (id ?? string.Empty).Replace("'", "''")));
      Item items_result = items.apply();
      int weightValue = -1;
      // With several shares the highest-weighted right wins. Example: "viewonly" and "readonly"
      // give "readonly". If every value is unknown (weight -1), an empty string is returned.
      if (items_result != null && items_result.getItemCount() > 1)
      {
        string permission_value = string.Empty;
        for (int i = 0; i < items_result.getItemCount(); i++)
        {
          string accessRights = items_result.getItemByIndex(i).getProperty("access_rights");
          int rightWeight = getWeight(accessRights);
          if (rightWeight > weightValue)
          {
            permission_value = accessRights; weightValue = rightWeight;
          }
        }
        return permission_value;
      }
      else if (items_result.getItemCount() == 1)
      {
        // A single share is returned as it is, even if getWeight would not recognize its value.
        return items_result.getProperty("access_rights");
      }
      // With no share for any of the user's identities, full access is returned.
      return "full";
    }

    private static int getWeight(string value)
    {
      // Rights are ordered locked < viewonly < readonly < full; any other string is -1 and never
      // wins.
      switch (value)
      {
        case "locked":
          return 0;
        case "viewonly":
          return 1;
        case "readonly":
          return 2;
        case "full":
          return 3;
        default:
          return -1;
      }
    }

    internal static void SetCorrectCurrentCulture(System.Globalization.CultureInfo currentInnovatorCulture)
    {
      Thread myThread = Thread.CurrentThread;

      // Both the culture and the UI culture are set when either one differs, so they always end up
      // the same.
      if (currentInnovatorCulture.Name != myThread.CurrentCulture.Name || currentInnovatorCulture.Name != myThread.CurrentUICulture.Name)
      {
        myThread.CurrentCulture = currentInnovatorCulture;
        myThread.CurrentUICulture = currentInnovatorCulture;
      }
    }

    public override void ProcessDataSet(System.Data.DataSet ds, string reportPart)
    {
      if (ds == null)
      {
        throw new ArgumentNullException("ds");
      }

      // Requests without a report part or without a current report id are left unprocessed.
      if (string.IsNullOrWhiteSpace(reportPart) || InnovatorUtility.GetReportInfoReportId(null) == null)
      {
        // either from the builder part or a chart
        return;
      }

      Driver drv = (Driver)AdHocContext.Driver;
      Report report;

      ReportSet report_set = AdHocContext.CurrentReportSet;

      // The part must name a report in the current set, and there must be at least one table.
      if (report_set == null || (report = report_set[reportPart]) == null || ds.Tables.Count == 0)
      {
        return;
      }
      I18NSessionContext ctx = this.InnovatorProxy.getI18NSessionContext();
      // The thread culture follows the Innovator session locale, so PostProcessData formats values
      // for that user.
      SetCorrectCurrentCulture(new System.Globalization.CultureInfo(ctx.GetLocale()));

      foreach (System.Data.DataTable dt in ds.Tables)
      {
        // Every table in the data set is post-processed against the same report and session
        // context.
        drv.PostProcessData(dt, report, ctx);
      }
    }

    public override Dictionary<ReportInfo, ReportSet> FilteredListReportsDictionary()
    {
      ((Driver)AdHocContext.Driver).RefreshDatabaseSchemaIfNeeded();

      Dictionary<ReportInfo, ReportSet> dashboards = new Dictionary<ReportInfo, ReportSet>();
      // The schema is refreshed once, then each listed report is loaded in full; reports that fail
      // to load are left out.
      foreach (ReportInfo inf in ListReports())
      {
        ReportSet report = this.LoadReportSet(inf);
        if (report != null)
        {
          dashboards.Add(inf, report);
        }
      }
      return dashboards;
    }
  }
}
