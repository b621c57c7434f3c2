/*
 * Federates several named connections (direct SQL databases and OData sources) behind one
 * MySQL-derived reporting driver. The driver owns an ordered list of connections, and most schema,
 * constraint, SQL-generation and data calls are forwarded to FusionDriverRoutines with the driver
 * itself as argument. Those routines call back through the explicit IFusionDriverInternal members
 * to reach MySqlDriver behaviour, cached lookups and connections by alias. Adding or removing
 * connections resets the cached combined connection strings, and schema invalidation resets the
 * name-part lookup and per-connection caches. The static Add*Connection helpers first install a
 * driver into AdHocContext.Driver from settings, then add the connection and refresh caches,
 * visible datasources and categories in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Webservices;

namespace Teltera.Fusion
{
    [Serializable]
	public class FusionDriverMySql : MySqlDriver, IFusionDriverInternal, IFusionDriver
	{
		/// <summary>
		/// Connections in insertion order. The Add methods enforce the license count limit and
		/// case-insensitive alias uniqueness, but GetAllConnections hands out this same list, so
		/// changes made through it skip those checks and the cache resets.
		/// </summary>
		private readonly List<FusionConnection> fusionConnections = new List<FusionConnection>();

		/// <summary>
		/// Throws unless the license allows fusion or is a trial, so InitializeFromExistingDriver
		/// and any other creator of this driver can fail here.
		/// </summary>
		public FusionDriverMySql()
		{
			if (!AdHoc.License.Current.FusionAllowed && !AdHoc.License.Current.IsTrial)
			{	
                throw new Exception("Fusion Extension Required.");
			}
		}

		/// <summary>
		/// Opening and closing delimiters handed to the shared routines through the internal
		/// interface; they are fixed and do not depend on any connection's database type.
		/// </summary>
		string IFusionDriverInternal.NodeOpen
		{
			get { return "["; }
		}

		string IFusionDriverInternal.NodeClose
		{
			get { return "]"; }
		}

		/// <summary>
		/// Exposes the inherited flag so the shared routines can tell when constraints are being
		/// added in a batch.
		/// </summary>
		bool IFusionDriverInternal.AddingMultipleConstraints
		{
			get { return addingMultipleConstraints; }
		}

		/// <summary>
		/// Excluded from serialization; after deserialization it is null and the getter below
		/// recreates it empty.
		/// </summary>
		[NonSerialized]
		private Dictionary<string, List<FusionConnection>> connectionsByNamePart;

		Dictionary<string, List<FusionConnection>> IFusionDriverInternal.ConnectionsByNamePart
		{
			get
			{
				// Built lazily. Every invalidation path sets the field to null, so the next access
				// starts again from an empty dictionary.
				return connectionsByNamePart ?? (connectionsByNamePart = new Dictionary<string, List<FusionConnection>>());
			}
		}

		/// <summary>
		/// The Base* members reach MySqlDriver's own implementations. The public overrides further
		/// down forward into FusionDriverRoutines, so a routine that went through them instead of
		/// these would loop back into itself.
		/// </summary>
		void IFusionDriverInternal.BaseGenerateSQL(ref AdHoc.Report report, bool includeParams, ref string sql, out IList param)
		{
			base.GenerateSQL(ref report, includeParams, ref sql, out param);
		}

		void IFusionDriverInternal.BaseGenerateTotalsSQL(ref AdHoc.Report report, bool includeParams, ref string sql, out IList param)
		{
			base.GenerateTotalsSQL(ref report, includeParams, ref sql, out param);
		}

		IDbCommand IFusionDriverInternal.BaseGenerateCommand(ref AdHoc.Report report, bool grandTotalCommand)
		{
			return base.GenerateCommand(ref report, grandTotalCommand);
		}

		IDbCommand IFusionDriverInternal.BaseGenerateTotalsCommand(ref AdHoc.Report report, int firstIgnored)
		{
			return base.GenerateTotalsCommand(ref report, firstIgnored);
		}

		/// <summary>
		/// Proxies expose the protected adapter factory and the static Driver helpers to the
		/// routines, which receive the driver only through the internal interface.
		/// </summary>
		IDbDataAdapter IFusionDriverInternal.CreateDataAdapterProxy(IDbCommand command)
		{
			return CreateDataAdapter(command);
		}

		void IFusionDriverInternal.GetClearSchemaObjectNameProxy(string obj, char wrapper, out string schema, out string name)
		{
			AdHoc.Database.Driver.GetClearSchemaObjectName(obj, wrapper, out schema, out name);
		}

		void IFusionDriverInternal.SortSchemaInfoContentsProxy(ref DataBaseInfo[] schemaInfo)
		{
			AdHoc.Database.Driver.SortSchemaInfoContents(ref schemaInfo);
		}

		void IFusionDriverInternal.BaseAddConstraint(string primaryColumn, string foreignColumn, DatabaseSchema schema)
		{
			base.AddConstraint(primaryColumn, foreignColumn, schema);
		}

		bool IFusionDriverInternal.BaseRemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, DatabaseSchema schema)
		{
			return base.RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, schema);
		}

		void IFusionDriverInternal.BaseAddForcedLeftJoin(string primaryTable, string foreignTable)
		{
			base.AddForcedLeftJoin(primaryTable, foreignTable);
		}

		void IFusionDriverInternal.BaseAddForcedLeftJoin(string table)
		{
			base.AddForcedLeftJoin(table);
		}

		/// <summary>
		/// Aliases come back in list order; a default connection added with "" contributes an empty
		/// string.
		/// </summary>
		string[] IFusionDriverInternal.GetAllConnectionAliases()
		{
			List<string> res = new List<string>();
			foreach (var c in fusionConnections)
			{
				res.Add(c.Alias);
			}
			return res.ToArray();
		}

		List<FusionConnection> IFusionDriverInternal.PickupConnectionsByEntityNamePart(string s)
		{
			return FusionDriverRoutines.PickupConnectionsByEntityNamePart(this, s);
		}

		List<FusionConnection> IFusionDriverInternal.PickupConnections(AdHoc.Report report, out Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections)
		{
			return FusionDriverRoutines.PickupConnections(this, report, out datasourcesAgainstConnections);
		}

		/// <summary>
		/// Uses ordinal, case-sensitive equality, while the Add methods compare lowercase. With
		/// "Sales" registered, asking for "sales" still throws here.
		/// </summary>
		FusionConnection IFusionDriverInternal.GetConnectionByAlias(string alias)
		{
			foreach (var c in fusionConnections)
			{
				if (c.Alias == alias)
				{
					return c;
				}
			}
			throw new Exception("Could not find connection with alias " + alias);
		}

		/// <summary>
		/// Clears only the volatile caches; the per-connection schema caches are left untouched,
		/// unlike InvalidateFusionSchemaCache.
		/// </summary>
		void IFusionDriverInternal.InvalidateConnectionSchemaIDs()
		{
			foreach (var c in fusionConnections)
			{
				c.InvalidateVolatileCaches();
			}			
		}

		/// <summary>
		/// Cache filled by FusionDriverRoutines through the ref argument; every add or remove of a
		/// connection sets it back to null so the next call recomputes it.
		/// </summary>
		private string fusionCombinedConnectionStrings;

	    string IFusionDriverInternal.FusionCombinedConnectionStrings()
	    {
	        return FusionDriverRoutines.FusionCombinedConnectionStrings(this, ref fusionCombinedConnectionStrings);
	    }

	    /// <summary>
	    /// Reuses the inherited schema id as the cache key for the fusion routines.
	    /// </summary>
	    string IFusionDriverInternal.SchemaCacheKey
        {
            get { return CurrentSchemaId; }
        }

        /// <summary>
        /// The routines receive the inherited DatabaseSchema together with the caller's flags.
        /// </summary>
        public override DataBaseInfo[] GetSchemaInfo(bool useSingleDatabaseForFusionDriver, bool lazy)
        {
            return FusionDriverRoutines.GetSchemaInfo(this, DatabaseSchema, useSingleDatabaseForFusionDriver, lazy);
        }

        /// <summary>
        /// Empty override: calling this performs no connection check; per-connection checks go
        /// through TestConnection with an alias.
        /// </summary>
        public override void CheckConnection()
		{
		}

		public string TestConnection(string alias)
		{
			return FusionDriverRoutines.TestConnection(this, alias);
		}

		public bool HasConnections()
		{
			return fusionConnections.Count > 0;
		}

		/// <summary>
		/// Returns the live list itself, not a copy.
		/// </summary>
		public List<FusionConnection> GetAllConnections()
		{
			return fusionConnections;
		}

		/// <summary>
		/// The first connection flagged as default wins; null when there is none, including when
		/// the list is empty.
		/// </summary>
		public FusionConnection DefaultConnection
		{
			get
			{
				foreach (var c in fusionConnections)
				{
					if (c.IsDefault)
					{
						return c;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Resets the name-part lookup and each connection's volatile caches before the base logic
		/// runs, so constraint changes are not resolved against stale lookups.
		/// </summary>
		protected override void BeginEndAddingMultipleConstraints()
		{
			connectionsByNamePart = null;
			foreach (var c in fusionConnections)
			{
				c.InvalidateVolatileCaches();
			}
			base.BeginEndAddingMultipleConstraints();
		}

		public void FixVisibleDatasources()
		{
			FusionDriverRoutines.FixVisibleDatasources(this);
		}

		public void CreateDatasourcesCategories()
		{
			FusionDriverRoutines.CreateDatasourcesCategories(this);
		}

		public FusionConnection ProcessCommand(IDbCommand command, string reportPart, ref DataSet ds, List<DataSourceAssignation> assignations, bool generateDataSet, out string sql)
		{
			return FusionDriverRoutines.ProcessCommand(this, command, reportPart, ref ds, assignations, generateDataSet, out sql);
		}

		public void ProcessMultipleConnectionsCommand(IDbCommand command, IDbConnection connection, List<DataSourceAssignation> assignations, string sql)
		{
			FusionDriverRoutines.ProcessMultipleConnectionsCommand(this, command, connection, assignations, sql);
		}
		/// <summary>
		/// Always resets the name-part lookup and the local schema cache; cleanUpDataCache is
		/// passed on to InvalidateSchemaCacheLocal. Only when cleanUpMetaDataCache is true are each
		/// connection's schema cache and the shared FusionConnection cache also cleared. The
		/// Add*Connection helpers call this with (false, false); InvalidateSchemaCache uses (true,
		/// true).
		/// </summary>
		private void InvalidateFusionSchemaCache(bool cleanUpDataCache, bool cleanUpMetaDataCache)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "InvalidateFusionSchemaCache",
				LogCommand.AddVariableBaseDesc, "cleanUpDataCache", cleanUpDataCache, true,
				LogCommand.AddVariableBaseDesc, "cleanUpMetaDataCache", cleanUpMetaDataCache, true
				);

			connectionsByNamePart = null;

			InvalidateSchemaCacheLocal(cleanUpDataCache);

			if (cleanUpMetaDataCache)
			{
				foreach (var c in fusionConnections)
				{
					c.InvalidateSchemaCache();
				}
				FusionConnection.CleanupSchemaCache();
			}

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "InvalidateFusionSchemaCache"
				);
		}

		public override void InvalidateDatasourcesInSchemaCache(string[] datasources)
		{
			if (AdHoc.Toolkits.ServerToolkit.BroadcastCommand(
					AdHoc.Toolkits.ServerCommand.InvalidateDatasourcesInSchemaCache, String.Join(((char)7).ToString(), datasources)))
			{
				return;
			}
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "InvalidateDatasourcesInSchemaCache"
				);

			connectionsByNamePart = null;

			// Passes false, so the data cache survives and only the named datasources are dropped
			// from each connection's schema cache.
			InvalidateSchemaCacheLocal(false);

			foreach (var c in fusionConnections)
			{
				c.InvalidateDatasourcesInSchemaCache(datasources);
			}
			FusionConnection.CleanupSchemaCache();

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "InvalidateDatasourcesInSchemaCache"
				);
		}

		public override void InvalidateSchemaCache()
		{
			// Same broadcast rule as above, with "1" as the payload; when nothing is broadcast,
			// both data and metadata caches are cleared locally.
			if (AdHoc.Toolkits.ServerToolkit.BroadcastCommand(AdHoc.Toolkits.ServerCommand.InvalidateSchemaCache, "1"))
			{
				return;
			}
			InvalidateFusionSchemaCache(true, true);
		}

		public override Table[] GetAllTables()
		{
			return FusionDriverRoutines.GetAllTables(this);
		}

		public override AdHoc.Database.Constraint[] GetConstraints(DatabaseSchema schema)
		{
			return FusionDriverRoutines.GetConstraints(this, schema);
		}

		public override StoredProcedure[] GetAllStoredProcedures()
		{
			return FusionDriverRoutines.GetAllStoredProcedures(this);
		}

		public override Param[] GetParams(StoredProcedure storedProcedure)
		{
			return FusionDriverRoutines.GetParams(this, storedProcedure.FullName);
		}

		public override Column[] GetColumns(StoredProcedure storedProcedure)
		{
			return FusionDriverRoutines.GetColumns((IFusionDriverInternal)this, storedProcedure.FullName);
		}

		public override Column[] GetColumns(Table table)
		{
			return FusionDriverRoutines.GetColumns((IFusionDriverInternal)this, table);
		}

		public override Version DetectVersion()
		{
			// Takes the version from the first connection in the list; with no connections the
			// list indexer throws ArgumentOutOfRangeException.
			return fusionConnections[0].GetVersion();
		}

		internal override void GetFunctionSchemaAndName(string inName, out string name, out string schema)
		{
			FusionDriverRoutines.GetFunctionSchemaAndName(this, inName, out name, out schema);
		}

		internal override AdHoc.SqlObjectParameter[] GetFunctionMetadata(string name, out bool isScalar)
		{
			return FusionDriverRoutines.GetFunctionMetadata(this, name, out isScalar);
		}

		public override void GetMinMax(IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate, out DateTime maxDate)
		{
			FusionDriverRoutines.GetMinMax(this, dateTimeColumns, out minDate, out maxDate);
		}

		public override void GenerateSQL(ref AdHoc.Report report, bool includeParams, ref string sql, out IList param)
		{
			FusionDriverRoutines.GenerateSQL(this, ref report, includeParams, ref sql, out param);
		}

		public override void GenerateTotalsSQL(ref AdHoc.Report report, bool includeParams, ref string sql, out IList param)
		{
			FusionDriverRoutines.GenerateTotalsSQL(this, ref report, includeParams, ref sql, out param);
		}

		public override IDbCommand GenerateCommand(ref AdHoc.Report report, bool grandTotalCommand)
		{
			return FusionDriverRoutines.GenerateCommand(this, ref report, grandTotalCommand);
		}

		public override IDbCommand GenerateTotalsCommand(ref AdHoc.Report report, int firstIgnored)
		{
			return FusionDriverRoutines.GenerateTotalsCommand(this, ref report, firstIgnored);
		}

		public override DataSet GetDataSet(IDbCommand command, string reportPart)
		{
			return FusionDriverRoutines.GetDataSet(this, command, reportPart);
		}

	    public override DataTable GetDataTable(AdHoc.Report report, IDbCommand command)
	    {
			return FusionDriverRoutines.GetDataTable(this, report, command);
		}

		/// <summary>
		/// Matches a connection when AliasPresents accepts the alias followed by "/", or, for a
		/// null or empty alias, when it is the default. The loop does not stop at a match, so the
		/// last matching index is removed: with matches at 0 and 2, only index 2 goes. No match
		/// leaves the list and caches unchanged.
		/// </summary>
		public void RemoveConnection(string alias)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "RemoveConnection",
				LogCommand.AddStringValue, "alias", alias
				);

			int index = -1;
			for (int i = 0; i < fusionConnections.Count; i++)
			{
				if (fusionConnections[i].AliasPresents(alias + "/") ||
					(String.IsNullOrEmpty(alias) && fusionConnections[i].IsDefault))
				{
					index = i;
				}
			}
			if (index >= 0)
			{
				fusionConnections.RemoveAt(index);
				// Both combined-string caches are cleared because the set of connections they were
				// built from has changed.
				combinedConnectionStrings = null;
				fusionCombinedConnectionStrings = null;
			}

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "RemoveConnection"
				);
		}

		public void RemoveAllConnections()
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "RemoveAllConnections"
				);

			// After this the list is empty: DefaultConnection returns null, HasConnections is
			// false and DetectVersion throws.
			fusionConnections.Clear();
			combinedConnectionStrings = null;
			fusionCombinedConnectionStrings = null;

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "RemoveAllConnections"
				);
		}

		public void AddCustomConnection(FusionConnection customConnection)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "AddCustomConnection",
				LogCommand.AddFusionConnectionData, "customConnection", customConnection
				);

			// The limit is checked before the duplicate test, so a full list reports the limit
			// even for a duplicate alias. Unlike AddConnection, this path does not require a
			// default connection to be MySql.
			if (fusionConnections.Count >= AdHoc.License.Current.MaxFusionConnectionsAllowed)
			{
				throw new Exception("Maximum allowed number of fusion connections reached.");
			}
			foreach (var c in fusionConnections)
			{
				if (customConnection.Alias.ToLower() == c.Alias.ToLower())
				{
					throw new Exception("Connection with such alias already exists.");
				}
			}

			fusionConnections.Add(customConnection);
			combinedConnectionStrings = null;
			fusionCombinedConnectionStrings = null;

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddCustomConnection"
				);
		}

		/// <summary>
		/// Checks run in order: license count, case-insensitive duplicate alias, then the rule that
		/// an empty or null alias (the default connection) must be MySql. For example,
		/// AddConnection("", OData, url) throws "Default connection must be MySql." once the first
		/// two checks pass.
		/// </summary>
		public void AddConnection(string alias, FusionConnectionType fusionConnectionType, string getSchemaUrl)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "AddConnection",
				LogCommand.AddStringValue, "alias", alias,
				LogCommand.AddVariableBaseDesc, "fusionConnectionType", fusionConnectionType, true,
				LogCommand.AddStringValue, "getSchemaUrl", AdHoc.Utility.ConcealString(getSchemaUrl)
				);

			if (fusionConnections.Count >= AdHoc.License.Current.MaxFusionConnectionsAllowed)
			{
				throw new Exception("Maximum allowed number of fusion connections reached.");
			}
			foreach (var c in fusionConnections)
			{
				if (alias.ToLower() == c.Alias.ToLower())
				{
					throw new Exception("Connection with such alias already exists.");
				}
			}
			if (String.IsNullOrEmpty(alias) && fusionConnectionType != FusionConnectionType.MySql)
			{
				throw new Exception("Default connection must be MySql.");
			}
			// The four SQL database types share DirectFusionConnection and receive getSchemaUrl as
			// their connection string; OData gets its own connection type taking the URL. Any
			// other enum value adds nothing and throws nothing, and the caches stay as they were.
			switch (fusionConnectionType)
			{
				case FusionConnectionType.MsSql:
				case FusionConnectionType.Oracle:
				case FusionConnectionType.MySql:
				case FusionConnectionType.PostgreSql:
					fusionConnections.Add(new DirectFusionConnection(alias, fusionConnectionType, getSchemaUrl));
					combinedConnectionStrings = null;
					fusionCombinedConnectionStrings = null;
					break;
				case FusionConnectionType.OData:
					fusionConnections.Add(new ODataFusionConnection(alias, getSchemaUrl));
					combinedConnectionStrings = null;
					fusionCombinedConnectionStrings = null;
					break;
			}

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddConnection"
				);
		}

		/// <summary>
		/// Each static Add*Connection helper follows the same pattern: make sure a fusion driver is
		/// installed, return quietly if none could be, then add the connection and refresh caches,
		/// visible datasources and categories. The last two steps run only after the new connection
		/// is already in the list.
		/// </summary>
		public static void AddSqlConnection(string alias, string newConnectionString)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "AddSqlConnection",
				LogCommand.AddStringValues, new [] { "alias", alias, "newConnectionString", AdHoc.Utility.ConcealString(newConnectionString) }
				);

			// May leave the context driver unchanged, for example when the configuration is
			// missing or of another kind; the check below then ends the call with nothing added.
			InitializeFromExistingDriver();
			if (!(AdHoc.AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(
					LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddSqlConnection"
					);
				return;
			}

			((FusionDriverMySql)AdHoc.AdHocContext.Driver).AddConnection(alias, FusionConnectionType.MsSql, newConnectionString);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).FixVisibleDatasources();
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).CreateDatasourcesCategories();

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddSqlConnection"
				);
		}

		/// <summary>
		/// Same sequence as AddSqlConnection, registering the string as an Oracle connection.
		/// </summary>
		public static void AddOracleConnection(string alias, string newConnectionString)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "AddOracleConnection",
				LogCommand.AddStringValues, new[] { "alias", alias, "newConnectionString", AdHoc.Utility.ConcealString(newConnectionString) }
				);

			InitializeFromExistingDriver();
			if (!(AdHoc.AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(
					LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddOracleConnection"
					);
				return;
			}

			((FusionDriverMySql)AdHoc.AdHocContext.Driver).AddConnection(alias, FusionConnectionType.Oracle, newConnectionString);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).FixVisibleDatasources();
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).CreateDatasourcesCategories();

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddOracleConnection"
				);
		}

		/// <summary>
		/// Same sequence, registering a MySql connection; with an empty alias this becomes the
		/// default connection.
		/// </summary>
		public static void AddMySqlConnection(string alias, string newConnectionString)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "AddMySqlConnection",
				LogCommand.AddStringValues, new[] { "alias", alias, "newConnectionString", AdHoc.Utility.ConcealString(newConnectionString) }
				);

			InitializeFromExistingDriver();
			if (!(AdHoc.AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(
					LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddMySqlConnection"
					);
				return;
			}

			((FusionDriverMySql)AdHoc.AdHocContext.Driver).AddConnection(alias, FusionConnectionType.MySql, newConnectionString);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).FixVisibleDatasources();
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).CreateDatasourcesCategories();

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddMySqlConnection"
				);
		}

		/// <summary>
		/// Same sequence, except that the argument is a service URL passed to an OData connection.
		/// </summary>
		public static void AddODataConnection(string alias, string url)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "AddODataConnection",
				LogCommand.AddStringValues, new[] { "alias", alias, "url", AdHoc.Utility.ConcealString(url) }
				);

			InitializeFromExistingDriver();
			if (!(AdHoc.AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(
					LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddODataConnection"
					);
				return;
			}

			((FusionDriverMySql)AdHoc.AdHocContext.Driver).AddConnection(alias, FusionConnectionType.OData, url);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).FixVisibleDatasources();
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).CreateDatasourcesCategories();

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddODataConnection"
				);
		}

		/// <summary>
		/// Same sequence, registering a PostgreSql connection.
		/// </summary>
		public static void AddPostgreSqlConnection(string alias, string newConnectionString)
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "AddPostgreSqlConnection",
				LogCommand.AddStringValues, new[] { "alias", alias, "newConnectionString", AdHoc.Utility.ConcealString(newConnectionString) }
				);

			InitializeFromExistingDriver();
			if (!(AdHoc.AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(
					LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddPostgreSqlConnection"
					);
				return;
			}

			((FusionDriverMySql)AdHoc.AdHocContext.Driver).AddConnection(alias, FusionConnectionType.PostgreSql, newConnectionString);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).FixVisibleDatasources();
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).CreateDatasourcesCategories();

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "AddPostgreSqlConnection"
				);
		}

		/// <summary>
		/// Unlike the Add*Connection helpers, this does not call InitializeFromExistingDriver;
		/// without a fusion driver already installed it returns without doing anything.
		/// </summary>
		public static void AddConstraintSimple(string primaryColumn, string foreignColumn)
		{
			if (!(AdHoc.AdHocContext.Driver is IFusionDriver))
			{
				return;
			}
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).AddConstraint(primaryColumn, foreignColumn);
		}

		/// <summary>
		/// Same rule as AddConstraintSimple: it returns silently unless a fusion driver is already
		/// installed, and the removal result is discarded.
		/// </summary>
		public static void RemoveConstraintSimple(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn)
		{
			if (!(AdHoc.AdHocContext.Driver is IFusionDriver))
			{
				return;
			}
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn);
		}

		/// <summary>
		/// Overloads without a schema use the inherited DatabaseSchema and end in the schema-taking
		/// version, which forwards to the routines.
		/// </summary>
		public override void AddConstraint(string primaryColumn, string foreignColumn)
		{
			AddConstraint(primaryColumn, foreignColumn, DatabaseSchema);
		}

		public override void AddConstraint(string primaryColumn, string foreignColumn, DatabaseSchema schema)
		{
			FusionDriverRoutines.AddConstraint(this, primaryColumn, foreignColumn, schema);
		}

		public override bool RemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn)
		{
			return RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, DatabaseSchema);
		}

		public override bool RemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, DatabaseSchema schema)
		{
			return FusionDriverRoutines.RemoveConstraint(this, fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, schema);
		}

		/// <summary>
		/// The explicit cast picks the IFusionDriverInternal overload of the routine, which can
		/// then reach BaseAddForcedLeftJoin.
		/// </summary>
		public override void AddForcedLeftJoin(string primaryTable, string foreignTable)
		{
			FusionDriverRoutines.AddForcedLeftJoin((IFusionDriverInternal)this, primaryTable, foreignTable);
		}

		public override void AddForcedLeftJoin(string table)
		{
			FusionDriverRoutines.AddForcedLeftJoin((IFusionDriverInternal)this, table);
		}

		/// <summary>
		/// Returns at once when the context already holds a fusion driver, so repeated calls are
		/// harmless. Otherwise it installs a new driver only for database or file-system
		/// configurations, seeding it with the MySQL connection string from settings as the default
		/// connection.
		/// </summary>
		public static void InitializeFromExistingDriver()
		{
			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverMySql", "InitializeFromExistingDriver"
				);

			if (AdHoc.AdHocContext.Driver is IFusionDriver)
			{
				Log.WriteToLog(
					LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "InitializeFromExistingDriver"
					);
				return;
			}

			string connectionString = AdHoc.AdHocSettings.MySqlConnectionString;

			AdHoc.AdHocConfig config;
			try
			{
				// A failure while reading the configuration is logged with the connection string
				// and treated like a missing configuration, so the method returns instead of
				// throwing.
				config = AdHoc.AdHocSettings.AdHocConfig;
			}
			catch (Exception ex)
			{
				Log.WriteError(Log.AddStringValue("sqlCs", connectionString), ex);
				config = null;
			}
			if (config == null)
			{
				Log.WriteToLog(
					LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "InitializeFromExistingDriver",
					LogCommand.AddStringValue, "sqlCs", connectionString,
					LogCommand.AddVariableBaseDesc, "config", config, false
					);
				return;
			}
			if (!(config is AdHoc.DatabaseAdHocConfig) && !(config is AdHoc.FileSystemAdHocConfig))
			{
				Log.WriteToLog(
					LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "InitializeFromExistingDriver",
					LogCommand.AddStringValue, "sqlCs", connectionString,
					LogCommand.AddVariableBaseDesc, "config", config, false
					);
				return;
			}

			// The constructor's license check can throw here. The driver is installed in the
			// context before any connection is added, so it is in place even when the connection
			// string is empty and no connection follows.
			FusionDriverMySql driver = new FusionDriverMySql();
			AdHoc.AdHocContext.Driver = driver;
			if (!String.IsNullOrEmpty(connectionString))
			{
				// Registered with an empty alias so it becomes the default connection, which
				// AddConnection requires to be MySql.
				driver.AddConnection("", FusionConnectionType.MySql, connectionString);
				// For database configurations, saved reports are read through a plain MySqlDriver
				// on the same connection string rather than through the fusion driver.
				if (config is AdHoc.DatabaseAdHocConfig)
					((AdHoc.DatabaseAdHocConfig) config).SavedReportsDriver = new Teltera.AdHoc.Database.MySqlDriver(connectionString);
			}
			((FusionDriverMySql)AdHoc.AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);

			Log.WriteToLog(
				LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverMySql", "InitializeFromExistingDriver",
				LogCommand.AddStringValue, "sqlCs", connectionString
				);
		}
	}
}
