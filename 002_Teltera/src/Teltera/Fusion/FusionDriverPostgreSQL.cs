/*
 * Presents several database and OData connections to the reporting engine as one PostgreSQL-backed
 * data source. The driver owns an ordered list of FusionConnection objects, and nearly every
 * schema, SQL-generation and data call hands `this` to FusionDriverRoutines. The explicit
 * IFusionDriverInternal members give those routines a way back into the plain PostgreSQLDriver
 * implementations, plus this driver's private state. Two derived caches, the name-part lookup and
 * the combined connection-string text, are dropped whenever the connection list, constraints or
 * schema change, so they are rebuilt on next use. The static helpers install this driver into
 * AdHocContext on first use and then add a connection, invalidate caches, fix visible datasources
 * and build categories, in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Constraint = Teltera.AdHoc.Database.Constraint;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Webservices;

namespace Teltera.Fusion
{
	/// <summary>
	/// Instances are serializable, but connectionsByNamePart is marked NonSerialized, so after
	/// deserialization it is null until the ConnectionsByNamePart getter recreates it empty.
	/// </summary>
	[Serializable]
	public class FusionDriverPostgreSQL : PostgreSQLDriver, IFusionDriverInternal, IFusionDriver
	{
		/// <summary>
		/// List order matters: DefaultConnection returns the first connection marked default,
		/// DetectVersion reads index 0, and RemoveConnection removes the last match. The add
		/// methods check aliases for duplicates case-insensitively and enforce the license cap.
		/// </summary>
		private readonly List<FusionConnection> fusionConnections = new List<FusionConnection>();
		/// <summary>
		/// Filled through FusionDriverRoutines.FusionCombinedConnectionStrings, which receives it
		/// by ref. Every add or remove sets it back to null, together with the inherited
		/// combinedConnectionStrings.
		/// </summary>
		private string fusionCombinedConnectionStrings;

		[NonSerialized]
		private Dictionary<string, List<FusionConnection>> connectionsByNamePart;

		/// <summary>
		/// Throws unless the current license allows fusion or is a trial.
		/// InitializeFromExistingDriver calls this constructor, so it fails the same way.
		/// </summary>
		public FusionDriverPostgreSQL()
		{
			if (!License.Current.FusionAllowed && !License.Current.IsTrial)
				throw new Exception("Fusion Extension Required.");
		}

		#region IFusionDriverInternal
		/// <summary>
		/// PostgreSQL quotes identifiers with double quotes, so both the opening and closing
		/// delimiters are the same character.
		/// </summary>
		string IFusionDriverInternal.NodeOpen
		{
			get { return "\""; }
		}

		string IFusionDriverInternal.NodeClose
		{
			get { return "\""; }
		}

		/// <summary>
		/// Exposes the inherited addingMultipleConstraints flag to the routines class.
		/// </summary>
		bool IFusionDriverInternal.AddingMultipleConstraints
		{
			get { return addingMultipleConstraints; }
		}

		/// <summary>
		/// Creates the dictionary on first access and hands out that single shared instance.
		/// Callers fill it, and setting the field to null elsewhere is the only way to discard its
		/// contents.
		/// </summary>
		Dictionary<string, List<FusionConnection>> IFusionDriverInternal.ConnectionsByNamePart
		{
			get
			{
				if (connectionsByNamePart == null)
				{
					connectionsByNamePart = new Dictionary<string, List<FusionConnection>>();
				}

				return connectionsByNamePart;
			}
		}

		/// <summary>
		/// The Base* members call the PostgreSQLDriver implementations directly. The public
		/// overrides of the same names forward to FusionDriverRoutines, so FusionDriverRoutines
		/// uses these members to reach the single-database behaviour rather than its own entry
		/// points.
		/// </summary>
		void IFusionDriverInternal.BaseGenerateSQL(ref Report report, bool includeParams, ref string sql,
			out IList param)
		{
			base.GenerateSQL(ref report, includeParams, ref sql, out param);
		}

		void IFusionDriverInternal.BaseGenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out IList param)
		{
			base.GenerateTotalsSQL(ref report, includeParams, ref sql, out param);
		}

		IDbCommand IFusionDriverInternal.BaseGenerateCommand(ref Report report, bool grandTotalCommand)
		{
			return base.GenerateCommand(ref report, grandTotalCommand);
		}

		IDbCommand IFusionDriverInternal.BaseGenerateTotalsCommand(ref Report report, int firstIgnored)
		{
			return base.GenerateTotalsCommand(ref report, firstIgnored);
		}

		/// <summary>
		/// Proxies give FusionDriverRoutines access to CreateDataAdapter and the static Driver
		/// helpers through the interface.
		/// </summary>
		IDbDataAdapter IFusionDriverInternal.CreateDataAdapterProxy(IDbCommand command)
		{
			return CreateDataAdapter(command);
		}

		void IFusionDriverInternal.GetClearSchemaObjectNameProxy(string obj, char wrapper, out string schema, out string name)
		{
			Driver.GetClearSchemaObjectName(obj, wrapper, out schema, out name);
		}

		void IFusionDriverInternal.SortSchemaInfoContentsProxy(ref DataBaseInfo[] schemaInfo)
		{
			Driver.SortSchemaInfoContents(ref schemaInfo);
		}

		void IFusionDriverInternal.BaseAddConstraint(string primaryColumn, string foreignColumn, DatabaseSchema schema)
		{
			base.AddConstraint(primaryColumn, foreignColumn, schema);
		}

		bool IFusionDriverInternal.BaseRemoveConstraint(string fullyQualifiedPrimaryColumn,
			string fullyQualifiedForeignColumn, DatabaseSchema schema)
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
		/// Returns the aliases in list order. The default connection added by
		/// InitializeFromExistingDriver has the empty alias "".
		/// </summary>
		string[] IFusionDriverInternal.GetAllConnectionAliases()
		{
			var list = new List<string>();
			foreach (var connection in fusionConnections)
			{
				list.Add(connection.Alias);
			}
			return list.ToArray();
		}

		List<FusionConnection> IFusionDriverInternal.PickupConnectionsByEntityNamePart(string s)
		{
			return FusionDriverRoutines.PickupConnectionsByEntityNamePart(this, s);
		}

		List<FusionConnection> IFusionDriverInternal.PickupConnections(Report report, out Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections)
		{
			return FusionDriverRoutines.PickupConnections(this, report, out datasourcesAgainstConnections);
		}

		/// <summary>
		/// Compares aliases exactly and case-sensitively, unlike the case-insensitive duplicate
		/// check in the add methods. It throws rather than returning null when no alias matches.
		/// </summary>
		FusionConnection IFusionDriverInternal.GetConnectionByAlias(string alias)
		{
			foreach (var fusionConnection in fusionConnections)
			{
				if (fusionConnection.Alias == alias) return fusionConnection;
			}

			throw new Exception("Could not find connection with alias "+alias);
		}

		/// <summary>
		/// Clears only each connection's volatile caches; the fuller schema cache is left in place.
		/// </summary>
		void IFusionDriverInternal.InvalidateConnectionSchemaIDs()
		{
			foreach (var connection in fusionConnections)
			{
				connection.InvalidateVolatileCaches();
			}
		}

		string IFusionDriverInternal.FusionCombinedConnectionStrings()
		{
			return FusionDriverRoutines.FusionCombinedConnectionStrings(this, ref fusionCombinedConnectionStrings);
		}

		/// <summary>
		/// The schema cache key is the inherited CurrentSchemaId, not derived from the fusion
		/// connections.
		/// </summary>
		string IFusionDriverInternal.SchemaCacheKey
		{
			get { return CurrentSchemaId; }
		}

		#endregion

		/// <summary>
		/// The driver's own DatabaseSchema is passed along with both flags, and
		/// FusionDriverRoutines builds the combined schema.
		/// </summary>
		public override DataBaseInfo[] GetSchemaInfo(bool useSingleDatabaseForFusionDriver, bool lazy)
		{
			return FusionDriverRoutines.GetSchemaInfo(this, DatabaseSchema, useSingleDatabaseForFusionDriver, lazy);
		}

		/// <summary>
		/// The body is empty, so the base single-connection check never runs; TestConnection checks
		/// one alias at a time instead.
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
		/// Returns the live list, so changes made through it skip the license cap, the alias checks
		/// and the cache resets that the add and remove methods perform.
		/// </summary>
		public List<FusionConnection> GetAllConnections()
		{
			return fusionConnections;
		}

		/// <summary>
		/// Returns the first connection with IsDefault set, or null when none is marked default or
		/// the list is empty.
		/// </summary>
		public FusionConnection DefaultConnection
		{
			get
			{
				foreach (var connection in fusionConnections)
				{
					if (connection.IsDefault)
						return connection;
				}

				return null;
			}
		}

		/// <summary>
		/// Drops the name-part lookup and each connection's volatile caches before the base runs,
		/// so relationship recognition after a new constraint uses fresh names.
		/// </summary>
		protected override void BeginEndAddingMultipleConstraints()
		{
			connectionsByNamePart = null; //always re-calculate buffered names for fusion relationship recognition when new relationship is added
			foreach (var fusionConnection in fusionConnections)
			{
				fusionConnection.InvalidateVolatileCaches();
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

		/// <summary>
		/// ProcessCommand returns the FusionConnection chosen for the command and outputs the SQL
		/// it produced; FusionDriverRoutines does all the work.
		/// </summary>
		public FusionConnection ProcessCommand(IDbCommand command, string reportPart, ref DataSet ds, List<DataSourceAssignation> assignations, bool generateDataSet, out string sql)
		{
			return FusionDriverRoutines.ProcessCommand(this, command, reportPart, ref ds, assignations, generateDataSet,
				out sql);
		}

		public void ProcessMultipleConnectionsCommand(IDbCommand command, IDbConnection connection, List<DataSourceAssignation> assignations, string sql)
		{
			FusionDriverRoutines.ProcessMultipleConnectionsCommand(this, command, connection, assignations, sql);
		}

		/// <summary>
		/// The two flags control how much is cleared. The static Add*Connection helpers pass
		/// (false, false), which only drops the name-part lookup and calls
		/// InvalidateSchemaCacheLocal(false). InvalidateSchemaCache passes (true, true), which also
		/// clears the data cache, each connection's schema cache and the shared FusionConnection
		/// schema cache.
		/// </summary>
		private void InvalidateFusionSchemaCache(bool cleanUpDataCache, bool cleanUpMetaDataCache)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "InvalidateFusionSchemaCache",
				LogCommand.AddVariableBaseDesc, "cleanUpDataCache", cleanUpDataCache, true
				, LogCommand.AddVariableBaseDesc, "cleanUpMetaDataCache", cleanUpMetaDataCache, true);

			connectionsByNamePart = null;

			InvalidateSchemaCacheLocal(cleanUpDataCache);
			if (cleanUpMetaDataCache)
			{
				foreach (var connection in fusionConnections)
				{
					connection.InvalidateSchemaCache();
				}
				FusionConnection.CleanupSchemaCache();
			}

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "InvalidateFusionSchemaCache");
		}

		/// <summary>
		/// When BroadcastCommand returns true, the request has gone through the server broadcast
		/// and nothing is invalidated locally here. The datasource names travel as one string
		/// joined by the control character 0x7.
		/// </summary>
		public override void InvalidateDatasourcesInSchemaCache(string[] datasources)
		{
			if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateDatasourcesInSchemaCache, string.Join(((char)0x7).ToString(), datasources)))
				return;

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "InvalidateDatasourcesInSchemaCache");

			connectionsByNamePart = null;

			// The local data cache is kept (false). Only the named datasources are invalidated in
			// each connection, followed by the shared cleanup.
			InvalidateSchemaCacheLocal(false);

			foreach (var connection in fusionConnections)
			{
				connection.InvalidateDatasourcesInSchemaCache(datasources);
			}
			FusionConnection.CleanupSchemaCache();

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "InvalidateDatasourcesInSchemaCache");
		}

		public override void InvalidateSchemaCache()
		{
			// Like the datasource variant, this defers to the broadcast when it is accepted;
			// otherwise it does a full local invalidation of both data and metadata.
			if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateSchemaCache, "1"))
				return;

			InvalidateFusionSchemaCache(true, true);
		}


		public override Table[] GetAllTables()
		{
			return FusionDriverRoutines.GetAllTables(this);
		}

		public override Constraint[] GetConstraints(DatabaseSchema schema)
		{
			return FusionDriverRoutines.GetConstraints(this, schema);
		}

		public override StoredProcedure[] GetAllStoredProcedures()
		{
			return FusionDriverRoutines.GetAllStoredProcedures(this);
		}

		/// <summary>
		/// Stored procedures are looked up by FullName, which lets the routines resolve which
		/// connection owns them.
		/// </summary>
		public override Param[] GetParams(StoredProcedure storedProcedure)
		{
			return FusionDriverRoutines.GetParams(this, storedProcedure.FullName);
		}

		public override Column[] GetColumns(StoredProcedure storedProcedure)
		{
			return FusionDriverRoutines.GetColumns(this, storedProcedure.FullName);
		}

		public override Column[] GetColumns(Table table)
		{
			return FusionDriverRoutines.GetColumns(this, table);
		}

		/// <summary>
		/// The version comes from the first connection in the list, not necessarily the default.
		/// With an empty list, indexing throws ArgumentOutOfRangeException.
		/// </summary>
		public override Version DetectVersion()
		{
			return fusionConnections[0].GetVersion();
		}

		#region INTERNAL

		/// <summary>
		/// The internal overrides send function-name parsing and metadata lookups through
		/// FusionDriverRoutines, just like the public members.
		/// </summary>
		internal override void GetFunctionSchemaAndName(string inName, out string name, out string schema)
		{
			FusionDriverRoutines.GetFunctionSchemaAndName(this, inName, out name, out schema);
		}

		internal override SqlObjectParameter[] GetFunctionMetadata(string name, out bool isScalar)
		{
			return FusionDriverRoutines.GetFunctionMetadata(this, name, out isScalar);
		}

		#endregion

		#region IFusionDriver

		/// <summary>
		/// The routines receive the date-time columns and compute the minimum and maximum dates.
		/// </summary>
		public override void GetMinMax(IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate, out DateTime maxDate)
		{
			FusionDriverRoutines.GetMinMax(this, dateTimeColumns, out minDate, out maxDate);
		}

		public override void GenerateSQL(ref Report report, bool includeParams, ref string sql, out IList param)
		{
			FusionDriverRoutines.GenerateSQL(this, ref report, includeParams, ref sql, out param);
		}

		public override void GenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out IList param)
		{
			FusionDriverRoutines.GenerateTotalsSQL(this, ref report, includeParams, ref sql, out param);
		}

		public override IDbCommand GenerateCommand(ref Report report, bool grandTotalCommand)
		{
			return FusionDriverRoutines.GenerateCommand(this, ref report, grandTotalCommand);
		}

		public override IDbCommand GenerateTotalsCommand(ref Report report, int firstIgnored)
		{
			return FusionDriverRoutines.GenerateTotalsCommand(this, ref report, firstIgnored);
		}

		public override DataSet GetDataSet(IDbCommand command, string reportPart)
		{
			return FusionDriverRoutines.GetDataSet(this, command, reportPart);
		}

		public override DataTable GetDataTable(Report report, IDbCommand command)
		{
			return FusionDriverRoutines.GetDataTable(this, report, command);
		}

		/// <summary>
		/// Matches a connection by passing alias + "/" to AliasPresents, or matches the default
		/// connection when alias is null or empty. The loop does not stop early, so the last match
		/// wins. For example, if connections 1 and 3 both match, only index 3 is removed. Nothing
		/// changes when nothing matches.
		/// </summary>
		public void RemoveConnection(string alias)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "RemoveConnection", LogCommand.AddStringValue, "alias", alias);

			int index = -1;
			for (var k = 0; k < fusionConnections.Count; k++ )
			{
				if (fusionConnections[k].AliasPresents(alias + "/") || (string.IsNullOrEmpty(alias) && fusionConnections[k].IsDefault))
				{
					index = k;
				}
			}
			if (index >= 0)
			{
				fusionConnections.RemoveAt(index);
				// Both combined connection-string caches must be rebuilt after the list shrinks.
				combinedConnectionStrings = null;
				fusionCombinedConnectionStrings = null;
			}

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "RemoveConnection");
		}

		/// <summary>
		/// The cached name-part lookup is not touched here; only the connection-string caches are
		/// reset.
		/// </summary>
		public void RemoveAllConnections()
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "RemoveAllConnections");

			fusionConnections.Clear();
			combinedConnectionStrings = null;
			fusionCombinedConnectionStrings = null;

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "RemoveAllConnections");
		}

		/// <summary>
		/// Checks run in this order: the license cap, then a case-insensitive alias clash. For
		/// example, adding "Sales" while "sales" exists throws. Either failure leaves the list
		/// unchanged.
		/// </summary>
		public void AddCustomConnection(FusionConnection customConnection)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "AddCustomConnection"
				, LogCommand.AddFusionConnectionData, "customConnection", customConnection);

			if (fusionConnections.Count >= License.Current.MaxFusionConnectionsAllowed)
				throw new Exception("Maximum allowed number of fusion connections reached.");
			foreach (var connection in fusionConnections)
			{
				if (customConnection.Alias.ToLower() == connection.Alias.ToLower())
					throw new Exception("Connection with such alias already exists.");
			}
			fusionConnections.Add(customConnection);
			combinedConnectionStrings = null;
			fusionCombinedConnectionStrings = null;

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddCustomConnection");
		}

		/// <summary>
		/// getSchemaUrl carries a connection string for the SQL types and a service URL for OData.
		/// An empty alias marks the default connection, which must be PostgreSql, and this is
		/// checked after the cap and duplicate checks. A type outside the five listed cases adds
		/// nothing and raises no error.
		/// </summary>
		public void AddConnection(string alias, FusionConnectionType fusionConnectionType, string getSchemaUrl)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "AddConnection"
				, LogCommand.AddStringValue, "alias", alias
				, LogCommand.AddVariableBaseDesc, "fusionConnectionType", fusionConnectionType, true
				, LogCommand.AddStringValue, "getSchemaUrl", Utility.ConcealString(getSchemaUrl));

			if (fusionConnections.Count >= License.Current.MaxFusionConnectionsAllowed)
				throw new Exception("Maximum allowed number of fusion connections reached.");
			foreach (var connection in fusionConnections)
			{
				if (alias.ToLower() == connection.Alias.ToLower())
					throw new Exception("Connection with such alias already exists.");
			}
			if (string.IsNullOrEmpty(alias) && fusionConnectionType != FusionConnectionType.PostgreSql)
				throw new Exception("Default connection must be PostgreSql.");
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

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddConnection");
		}

		/// <summary>
		/// Static entry point for an MS SQL connection. It first makes sure a fusion driver is
		/// installed. If the context driver is still not an IFusionDriver, it logs and returns
		/// without adding anything. The casts assume the installed driver is this class, so another
		/// IFusionDriver implementation would make them throw InvalidCastException.
		/// </summary>
		public static void AddSqlConnection(string alias, string newConnectionString)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "AddSqlConnection"
				, LogCommand.AddStringValues, new string[] { "alias", alias, "newConnectionString", Utility.ConcealString(newConnectionString) });

			// This must run first, because it may replace AdHocContext.Driver with a new
			// FusionDriverPostgreSQL that already holds the default connection.
			InitializeFromExistingDriver();
			if (!(AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddSqlConnection");
				return;
			}
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).AddConnection(alias, FusionConnectionType.MsSql, newConnectionString);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).InvalidateFusionSchemaCache(false, false);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).FixVisibleDatasources();
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).CreateDatasourcesCategories();

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddSqlConnection");
		}

		/// <summary>
		/// Same sequence as AddSqlConnection, with the Oracle connection type.
		/// </summary>
		public static void AddOracleConnection(string alias, string newConnectionString)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "AddOracleConnection"
				, LogCommand.AddStringValues, new string[] { "alias", alias, "newConnectionString", Utility.ConcealString(newConnectionString) });

			InitializeFromExistingDriver();
			if (!(AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddOracleConnection");
				return;
			}
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).AddConnection(alias, FusionConnectionType.Oracle, newConnectionString);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).InvalidateFusionSchemaCache(false, false);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).FixVisibleDatasources();
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).CreateDatasourcesCategories();

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddOracleConnection");
		}

		/// <summary>
		/// Same sequence as AddSqlConnection, with the MySql connection type.
		/// </summary>
		public static void AddMySqlConnection(string alias, string newConnectionString)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "AddMySqlConnection"
				, LogCommand.AddStringValues, new string[] { "alias", alias, "newConnectionString", Utility.ConcealString(newConnectionString) });

			InitializeFromExistingDriver();
			if (!(AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddMySqlConnection");
				return;
			}
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).AddConnection(alias, FusionConnectionType.MySql, newConnectionString);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).InvalidateFusionSchemaCache(false, false);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).FixVisibleDatasources();
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).CreateDatasourcesCategories();

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddMySqlConnection");
		}

		/// <summary>
		/// The OData service URL is passed in the getSchemaUrl slot, and AddConnection builds an
		/// ODataFusionConnection from it.
		/// </summary>
		public static void AddODataConnection(string alias, string url)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "AddODataConnection"
				, LogCommand.AddStringValues, new string[] { "alias", alias, "url", Utility.ConcealString(url) });

			InitializeFromExistingDriver();
			if (!(AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddODataConnection");
				return;
			}
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).AddConnection(alias, FusionConnectionType.OData, url);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).InvalidateFusionSchemaCache(false, false);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).FixVisibleDatasources();
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).CreateDatasourcesCategories();

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddODataConnection");
		}

		/// <summary>
		/// When PostgreSQLConnectionString is set, initialization has already added the default
		/// connection with alias "". Calling this with alias "" therefore throws "Connection with
		/// such alias already exists."
		/// </summary>
		public static void AddPostgreSqlConnection(string alias, string newConnectionString)
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "AddPostgreSqlConnection"
				, LogCommand.AddStringValues, new string[] { "alias", alias, "newConnectionString", Utility.ConcealString(newConnectionString) });

			InitializeFromExistingDriver();
			if (!(AdHocContext.Driver is IFusionDriver))
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddPostgreSqlConnection");
				return;
			}
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).AddConnection(alias, FusionConnectionType.PostgreSql, newConnectionString);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).InvalidateFusionSchemaCache(false, false);
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).FixVisibleDatasources();
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).CreateDatasourcesCategories();

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "AddPostgreSqlConnection");
		}

		/// <summary>
		/// Unlike the connection helpers, this does not call InitializeFromExistingDriver. It
		/// silently does nothing when the context driver is not a fusion driver.
		/// </summary>
		public static void AddConstraintSimple(string primaryColumn, string foreignColumn)
		{
			if (!(AdHocContext.Driver is IFusionDriver))
				return;
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).AddConstraint(primaryColumn, foreignColumn);
		}

		public static void RemoveConstraintSimple(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn)
		{
			if (!(AdHocContext.Driver is IFusionDriver))
				return;
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn);
		}

		/// <summary>
		/// The one-argument overloads apply the change to the driver's own DatabaseSchema.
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
		/// Forced left joins are recorded through FusionDriverRoutines, which can reach the base
		/// behaviour through BaseAddForcedLeftJoin.
		/// </summary>
		public override void AddForcedLeftJoin(string primaryTable, string foreignTable)
		{
			FusionDriverRoutines.AddForcedLeftJoin(this, primaryTable, foreignTable);
		}

		public override void AddForcedLeftJoin(string table)
		{
			FusionDriverRoutines.AddForcedLeftJoin(this, table);
		}
	
		#endregion

		/// <summary>
		/// Does nothing if a fusion driver is already installed. If reading
		/// AdHocSettings.AdHocConfig throws, the error is logged and handled like a null config.
		/// Only database or file-system configs continue. The new driver is placed in AdHocContext
		/// before any connection is added, so with an empty PostgreSQL connection string the
		/// context still gets a fusion driver, with no connections.
		/// </summary>
		public static void InitializeFromExistingDriver()
		{
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverPostgreSQL", "InitializeFromExistingDriver");

			if (AdHocContext.Driver is IFusionDriver)
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "InitializeFromExistingDriver");
				return;
			}
			var sqlCs = AdHocSettings.PostgreSQLConnectionString;
			AdHocConfig config;
			try
			{
				config = AdHocSettings.AdHocConfig;
			}
			catch (Exception e)
			{
				Log.WriteError(Log.AddStringValue("sqlCs", Utility.ConcealString(sqlCs)), e);
				config = null;
			}
			if(config == null)
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "InitializeFromExistingDriver", LogCommand.AddStringValue, "sqlCs", Utility.ConcealString(sqlCs)
					, LogCommand.AddVariableBaseDesc, "config", config, false);
				return;
			}
			if(!(config is DatabaseAdHocConfig) && !(config is FileSystemAdHocConfig))
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "InitializeFromExistingDriver", LogCommand.AddStringValue, "sqlCs", Utility.ConcealString(sqlCs)
					, LogCommand.AddVariableBaseDesc, "config", config, false);
				return;
			}
			var driver = new FusionDriverPostgreSQL();
			AdHocContext.Driver = driver;
			// A non-empty string becomes the default connection (alias ""), which AddConnection
			// requires to be PostgreSql.
			if(!string.IsNullOrEmpty(sqlCs))
			{
				driver.AddConnection("", FusionConnectionType.PostgreSql, sqlCs);
				// For database configs, saved reports are served by a separate plain
				// PostgreSQLDriver on the same connection string, not by the fusion driver.
				if (config is DatabaseAdHocConfig)
				{
					((DatabaseAdHocConfig) config).SavedReportsDriver = new PostgreSQLDriver(sqlCs);
				}
			}
			((FusionDriverPostgreSQL)(AdHocContext.Driver)).InvalidateFusionSchemaCache(false, false);

			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverPostgreSQL", "InitializeFromExistingDriver", LogCommand.AddStringValue, "sqlCs", Utility.ConcealString(sqlCs));
		}
	}
}
