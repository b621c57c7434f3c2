/*
 * Implements a schema and data connection that reaches the database through an HTTP endpoint
 * rather than a driver. Every remote call follows one path: a BinaryWriter fills a MemoryStream,
 * usually starting with WriteEnvironmentData; GetMetaData posts it base64-encoded with a command
 * name built from format and request type; CheckResponse decodes the reply into a BinaryReader
 * behind a leading status int. Schema metadata stays in memory: EnsureSchemaActual compares a
 * hashed identity of the connection and user settings with the last one and calls the subclass's
 * RefreshSchema when it changes, and table and column lookups are derived lazily from schemaCache.
 * Report queries travel as BUILDREPORT text, and StripAliases removes this connection's alias from
 * names before they are sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Database;
using Constraint = Teltera.AdHoc.Database.Constraint;

namespace Teltera.Fusion
{
    /// <summary>
    /// Subclasses supply schema, constraint and version loading through the three abstract Refresh
    /// methods; the HTTP transport and caching live here. Because the class is serializable, the
    /// fields marked NonSerialized come back null after deserialization, and the members that use
    /// them rebuild them lazily.
    /// </summary>
    [Serializable]
    public abstract class FusionConnection
    {
        /// <summary>
        /// Static, so one lock covers the shared cache folder for every connection in the process;
        /// CleanupSchemaCache holds it while deleting files.
        /// </summary>
        private static readonly ReaderWriterLockSlim FileLocker = new ReaderWriterLockSlim();

        /// <summary>
        /// A fresh GUID for each instance, returned by GetInstance unless a subclass overrides it,
        /// so two connections never report the same default instance name.
        /// </summary>
        private readonly string defaultInstance = Guid.NewGuid().ToString();
        /// <summary>
        /// Likewise a per-instance GUID, returned by the base GetDatabase.
        /// </summary>
        private readonly string defaultDatabase = Guid.NewGuid().ToString();
        private readonly string alias;
        public const string AliasSeparator = "/";
        private readonly string getMetaDataUrl;
        internal readonly FusionConnectionType myType;

        /// <summary>
        /// Identity that schemaCache was loaded for. A computed id always starts with
        /// "FusionConnData_", so the empty value never matches one, and clearing it forces the next
        /// EnsureSchemaActual to reload.
        /// </summary>
        private string cachedSchemaId = "";
        /// <summary>
        /// Memo for CurrentSchemaId. It stays set until InvalidateVolatileCaches nulls it, so later
        /// changes to tenant, visible data sources or user name do not alter the id before that.
        /// </summary>
        private string lastSchemaIdValue = null;

        protected string currentInstance;
        protected string currentDatabase;
        protected int useFourNodesNotation;

        /// <summary>
        /// Filled by the subclass's RefreshSchema. TableByFullName and GetAllTables read it and
        /// need it non-null once EnsureSchemaActual has run.
        /// </summary>
        protected List<FusionTable> schemaCache;
        [NonSerialized]
        private Dictionary<string, FusionTable> tableByFullName;
        [NonSerialized]
        private Dictionary<string, List<Column>> columnsByTable;
        /// <summary>
        /// Null means constraints must be loaded. EnsureSchemaActual nulls it on every identity
        /// change, and GetConstraints refills it through RefreshConstraints.
        /// </summary>
        protected List<FusionConstraint> constraintCache;
        [NonSerialized]
        private List<Table> lastAllTables;

        /// <summary>
        /// Set by the subclass's RefreshVersion; GetVersion asks for a refresh only while it is
        /// null.
        /// </summary>
        protected Version versionCache = null;

        /// <summary>
        /// Only logs and stores the arguments; no network call happens until a schema or data
        /// member is used. A null or empty alias makes this the default connection, see IsDefault.
        /// </summary>
        public FusionConnection(string alias, string getMetaDataUrl, FusionConnectionType connectionType)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "FusionConnection_con",
                LogCommand.AddVariableBaseDesc, "connectionType", connectionType, true,
                LogCommand.AddStringValues, new[] { "alias", alias, "getMetaDataUrl", getMetaDataUrl });
            this.alias = alias;
            this.getMetaDataUrl = getMetaDataUrl;
            myType = connectionType;
        }

        /// <summary>
        /// EnsureSchemaActual calls this and discards the URL it returns through the out parameter.
        /// </summary>
        protected abstract void RefreshSchema(out string getDataSetUrl);
        /// <summary>
        /// Called by GetConstraints while constraintCache is null, passing on the schema
        /// GetConstraints received.
        /// </summary>
        protected abstract void RefreshConstraints(DatabaseSchema schema);
        /// <summary>
        /// Called by GetVersion each time versionCache is still null.
        /// </summary>
        protected abstract void RefreshVersion();

        /// <summary>
        /// The base getter always throws; only subclasses that own a real driver can return one.
        /// </summary>
        public virtual Driver UnderlyingDriver
        {
            get { throw new Exception("OData or other kinds of fusion connections, which interact with DB server through intermediate tier via HTTP(S) protocol, do NOT have underlying DB drivers."); }
        }

        public abstract string Test();

        /// <summary>
        /// The metadata endpoint URL stands in for a connection string on this kind of connection.
        /// </summary>
        internal string GetConnectionString()
        {
            return getMetaDataUrl;
        }

        public string Alias
        {
            get { return alias; }
        }

        /// <summary>
        /// True for a null or empty alias; such a connection also strips nothing in StripAliases
        /// and never matches in AliasPresents.
        /// </summary>
        public bool IsDefault
        {
            get { return (string.IsNullOrEmpty(alias)); }
        }

        /// <summary>
        /// Delegates to FusionUtility with this connection's alias.
        /// </summary>
        public string AppendAlias(string s)
        {
            return FusionUtility.AppendAlias(alias, s);
        }

        /// <returns>hash of fusion connection</returns>
        private string CurrentSchemaId()
        {
            // Returns the memo when present, so the string below is built and hashed once until
            // InvalidateVolatileCaches clears it.
            if (!string.IsNullOrEmpty(lastSchemaIdValue)) return lastSchemaIdValue;
            
            var type = GetType();
            // The bell character separates parts so neighbouring values cannot run together: alias
            // "ab" with URL "c" differs from alias "a" with URL "bc". Assembly and concrete type
            // name are included, so two subclasses pointing at the same URL get different ids.
            var buffer =
                type.Assembly.FullName +
                "\a" + type.FullName +
                "\a" + alias +
                "\a" + getMetaDataUrl + 
                "\a" + AdHocSettings.CurrentUserTenantId;
            // Each visible data source, in settings order, extends the key, so sessions with
            // different data source lists get separate schema identities.
            foreach (string s in AdHocSettings.VisibleDataSources)
            {
                buffer += "\a" + s;
            }
            // With per-user caching, the user name joins the key, giving each user a schema
            // identity of their own.
            if (AdHocSettings.PerUserCaching)
            {
                buffer += "\a" + AdHocSettings.CurrentUserName;
            }

            // The fixed prefix guarantees a non-empty id, which EnsureSchemaActual relies on to
            // treat an empty cachedSchemaId as stale.
            lastSchemaIdValue = "FusionConnData_" + HashingToolkit.GetLiteralHash(buffer);
            return lastSchemaIdValue;
        }

        /// <summary>
        /// Consider the value s always contains one or more aliases and small names for tables (which do not contain aliases)
        /// </summary>
        public string StripAliases(string s)
        {
            // With no alias there is nothing to strip, and the input comes back unchanged.
            if (string.IsNullOrEmpty(alias)) return s;
            // The search is case-insensitive, so "SALES/" also matches alias "Sales".
            var toFind = (alias + AliasSeparator).ToLower();
            int len = toFind.Length;
            var result = s;
            // Worked example with alias "Sales": "Sales/dbo.A JOIN xSales/dbo.B" first loses the
            // prefix at index 0, giving "dbo.A JOIN xSales/dbo.B". The next match follows 'x', so
            // it becomes a placeholder, and after the loop the text reads "dbo.A JOIN
            // xSales/dbo.B" again.
            int i = result.IndexOf(toFind, StringComparison.OrdinalIgnoreCase);
            while (i >= 0)
            {
                // Strips only at the start of the text or after a character that is not a letter
                // or digit, such as a space, '[', '.' or '('.
                if (i == 0 || !char.IsLetterOrDigit(result[i - 1]))
                {
                    result = result.Substring(0, i) + result.Substring(i + len);
                }
                else
                {
                    // An occurrence embedded in a longer word is swapped for a placeholder rather
                    // than left as is; otherwise IndexOf would find it again on every pass and the
                    // loop would never end.
                    result = result.Substring(0, i) + "##&BADALIAS&##" + result.Substring(i + len);
                }
                i = result.IndexOf(toFind, StringComparison.OrdinalIgnoreCase);
            }
            // Restores embedded occurrences using the alias's own casing, so "xSALES/" comes back
            // as "xSales/". Placeholder text that was already in the input turns into the alias as
            // well.
            result = result.Replace("##&BADALIAS&##", alias + AliasSeparator);
            return result;
        }

        /// <summary>
        /// Looks only at the first case-insensitive occurrence. With alias "Sales", "xSales/a
        /// Sales/b" gives false, because the first match follows a letter. A null or empty alias
        /// always gives false.
        /// </summary>
        public bool AliasPresents(string s)
        {
            if (string.IsNullOrEmpty(alias)) return false;
            var i = s.IndexOf(alias + AliasSeparator, StringComparison.OrdinalIgnoreCase);
            if (i < 0) return false;
            if (i == 0) return true;
            return !char.IsLetterOrDigit(s[i - 1]);
        }

        /// <summary>
        /// ProcessPostRequest method - for special processing of network request later
        /// </summary>
        /// <param name="request">may contain url stuff etc because of HttpWebRequest use</param>
        public virtual void ProcessPostRequest(HttpWebRequest request)
        {

        }

        /// <summary>
        /// The base always throws, so the out schema is never assigned here.
        /// </summary>
        public virtual string InjectDataSet(DataSet ds, IDbConnection directConnection, out string schema)
        {
            //method doesn't work for Fusion_Connection
            throw new NotSupportedException("Data set injection is not supported by this connection.");
        }

        /// <summary>
        /// The base always throws; only driver-backed subclasses can hand out a direct connection.
        /// </summary>
        public virtual IDbConnection GetDirectConnection()
        {
            throw new Exception("Direct connection is unavailable for OData or other kinds of fusion connections, which interact with DB server through intermediate tier via HTTP(S) protocol.");
        }

        /// <summary>
        /// The base returns false; subclasses may override.
        /// </summary>
        internal virtual bool UseFourNodesNotation
        {
            get { return false; }
        }

        /// <summary>
        /// Returns true when the loaded schema still belongs to the current identity, and false
        /// after a reload. GetColumns and GetAllTables treat false as a signal to drop their
        /// derived caches. ReadSchemaCacheFromDisk always returns false, so every identity change
        /// calls RefreshSchema.
        /// </summary>
        private bool EnsureSchemaActual()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "EnsureSchemaActual");
            var result = true;
            var newSchemaId = CurrentSchemaId();
            // The first call on an instance always differs, because cachedSchemaId starts empty.
            if (newSchemaId != cachedSchemaId)
            {
                // Recorded before RefreshSchema runs. If the refresh throws, later calls see
                // matching ids and return true without retrying.
                cachedSchemaId = newSchemaId;
                result = false;
                if (!ReadSchemaCacheFromDisk())
                {
                    constraintCache = null;
                    string dummy;
                    RefreshSchema(out dummy);   // this call fills schemaCache
                    WriteSchemaCacheToDisk();
                }
                // Runs whichever way the schema was obtained, so the next GetConstraints reloads
                // constraints for the new identity.
                constraintCache = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "EnsureSchemaActual");
            return result;
        }

        #region File cache
        /// <summary>
        /// cache schema data to hard disk for improving performance
        /// </summary>
        private string CacheFileName
        {
            // Creates the DataCache1 folder under the site's temporary folder on demand and names
            // the file after the current schema id. Any failure is logged and yields an empty
            // string instead of an exception.
            get
            {
                string result;
                try
                {
                    var currentFolder = Path.Combine(Teltera.AdHoc.Utility.WebSiteTemporaryFolder(true), "DataCache1");
                    if (!Directory.Exists(currentFolder))
                    {
                        Directory.CreateDirectory(currentFolder);
                    }
                    result = Path.Combine(currentFolder, cachedSchemaId);
                }
                catch (Exception ex)
                {
                    Log.WriteError("", ex);
                    result = "";
                }
                return result;
            }
        }

        /// <summary>
        /// Only logs; nothing is written.
        /// </summary>
        private void WriteSchemaCacheToDisk()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "FusionConnection.WriteSchemaCacheToDisk SKIPPED");
        }

        /// <summary>
        /// The next TableByFullName access then rebuilds the index from the current schemaCache.
        /// </summary>
        protected void InvalidateTablesDict()
        {
            tableByFullName = null;
        }

        /// <summary>
        /// Always returns false after logging, so EnsureSchemaActual falls through to a live
        /// RefreshSchema.
        /// </summary>
        private bool ReadSchemaCacheFromDisk()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "FusionConnection.ReadSchemaCacheFromDisk SKIPPED");
            return false;
        }

        /// <summary>
        /// Always returns false, so GetConstraints always falls through to RefreshConstraints.
        /// </summary>
        private bool ReadConstraintsCacheFromDisk()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "FusionConnection.ReadConstraintsCacheFromDisk SKIPPED");
            return false;
        }
        #endregion


        /// <summary>
        /// Needs schemaCache to be non-null; iterating a null list throws. When two tables share
        /// schema and name, the first one in schemaCache wins and later ones are ignored. For
        /// schema "dbo" and table "Orders" the key is "dbo", a bell character, "Orders".
        /// </summary>
        private Dictionary<string, FusionTable> TableByFullName
        {
            get
            {
                if (tableByFullName == null)
                {
                    tableByFullName = new Dictionary<string, FusionTable>();
                    foreach (var table in schemaCache)
                    {
                        var key = table.Schema + "\a" + table.Name;
                        if (!tableByFullName.ContainsKey(key))
                        {
                            tableByFullName.Add(key, table);
                        }
                    }
                }
                return tableByFullName;
            }
        }

        /// <summary>
        /// Resolves the table in schemaCache by alias-free schema and name and builds Column
        /// objects from its stored type names. With allowVolatileCache, results are kept per table
        /// until the schema identity changes or InvalidateVolatileCaches runs. Without it, the
        /// schema is still checked but nothing is cached. Unknown tables yield an empty array
        /// rather than an error.
        /// </summary>
        internal Column[] GetColumns(Table table, bool allowVolatileCache)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetColumns",
                LogCommand.AddTableData, "table", table, false);
            if (allowVolatileCache)
            {
                // Created on first volatile use, which also covers deserialization and
                // InvalidateVolatileCaches, since both leave it null.
                if (columnsByTable == null)
                {
                    columnsByTable = new Dictionary<string, List<Column>>();
                }
                // A schema reload makes every cached column list stale, so the whole dictionary is
                // replaced.
                if (!EnsureSchemaActual())
                {
                    columnsByTable = new Dictionary<string, List<Column>>();
                }
            }
            else
            {
                EnsureSchemaActual();
            }

            // The parent's schema and name take precedence when set. The alias is stripped so the
            // key matches schemaCache, for example "Sales/dbo" becomes "dbo" for alias "Sales".
            var schema = StripAliases(table.ParentSchema ?? table.Schema);
            var tableName = StripAliases(table.ParentName ?? table.Name);

            List<Column> typedColumns;

            if (allowVolatileCache)
            {
                // A hit returns a new array over the same Column objects, so repeated callers
                // share Column instances.
                if (columnsByTable.TryGetValue(schema + "@#$" + tableName, out typedColumns))
                {
                    return typedColumns.ToArray();
                }
                // The empty list is registered before the lookup and filled in place below. If the
                // table is missing, it stays empty, and later volatile calls return an empty array
                // from the cache without another lookup.
                typedColumns = new List<Column>();              
                columnsByTable.Add(schema + "@#$" + tableName, typedColumns);
            }
            else
            {
                typedColumns = new List<Column>();
            }

            FusionTable fusionTable;
            // Schema "dbo" and table "Orders" give "dbo", a bell character, "Orders", the same
            // form TableByFullName uses.
            var dictionaryKey = schema + "\a" + tableName;
            if (!TableByFullName.TryGetValue(dictionaryKey, out fusionTable))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetColumns", LogCommand.AddStringValue, "result", "not found in dictionary");
                return new Column[0];
            }
            if (fusionTable == null)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetColumns", LogCommand.AddStringValue, "result", "empty");
                return new Column[0];
            }
            foreach (var column in fusionTable.Columns)
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for any name not
                // defined in SqlType.
                var sqlType = (SqlType)Enum.Parse(typeof(SqlType), column.SqlType);
                var typedColumn = new Column(column.Name, sqlType, column.DbType);
                // Each column points back at the caller's Table object, not at an object built
                // from schemaCache.
                typedColumn.Table = table;
                if (allowVolatileCache)
                {
                    // The lowercased name is filled only in volatile mode.
                    typedColumn.NameLower = typedColumn.Name.ToLower();
                }
                typedColumns.Add(typedColumn);
            }

            var toReturn = typedColumns.ToArray();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetColumns", LogCommand.AddColumnArrayData, "toReturn", toReturn, true);
            return toReturn;
        }

        /// <summary>
        /// The next EnsureSchemaActual recomputes the identity from current settings and reloads
        /// only if the new id differs from cachedSchemaId.
        /// </summary>
        internal void InvalidateVolatileCaches()
        {
            lastSchemaIdValue = null;
            lastAllTables = null;
            columnsByTable = null;
        }

        /// <summary>
        /// Asks the endpoint to drop its own schema cache for this environment. Errors reported by
        /// the endpoint are logged, not thrown; transport failures and empty replies, which make
        /// CheckResponse throw, propagate to the caller.
        /// </summary>
        protected virtual void InvalidateClientSideSchemaCache()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "InvalidateClientSideSchemaCache");
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);
                    Exception error;
                    using (CheckResponse(GetMetaData(RequestType.InvalidateClientSideCache, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null)
                        {
                            Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "error", error);
                        }
                    }
                }
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "InvalidateClientSideSchemaCache");
        }

        protected virtual void InvalidateClientSideDatasourcesInSchemaCache(string[] datasources)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "InvalidateClientSideDatasourcesInSchemaCache");
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);
                    // After the environment block comes an int count, then each data source name
                    // as a length-prefixed string.
                    bw.Write(datasources.Length);
                    foreach (var s in datasources)
                    {
                        bw.Write(s);
                    }
                    Exception error;
                    using (CheckResponse(GetMetaData(RequestType.InvalidateClientSideDatasourcesInCache, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null)
                        {
                            Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "error", error);
                        }
                    }
                }
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "InvalidateClientSideDatasourcesInSchemaCache");
        }

        /// <summary>
        /// Deletes every file in the DataCache1 folder under the site's temporary folder while
        /// holding FileLocker, creating the folder if it is missing. The first failure ends the
        /// loop and is logged, so files after it stay in place.
        /// </summary>
        internal static void CleanupSchemaCache()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "CleanupSchemaCache");
            using (new EntityLocker(true, FileLocker))
            {
                try
                {
                    var currentFolder = Path.Combine(Teltera.AdHoc.Utility.WebSiteTemporaryFolder(true), "DataCache1");
                    if (!Directory.Exists(currentFolder))
                    {
                        Directory.CreateDirectory(currentFolder);
                    }
                    foreach (var fileName in Directory.GetFiles(currentFolder))
                    {
                        File.Delete(fileName);
                    }
                }
                catch (Exception e)
                {
                    string fld;
                    try
                    {
                        // The path is recomputed only for the log entry. If that fails too, the
                        // exception message is logged in its place.
                        fld = Path.Combine(Teltera.AdHoc.Utility.WebSiteTemporaryFolder(true), "DataCache1");
                    }
                    catch (Exception ex)
                    {
                        fld = ex.Message;
                    }
                    Log.WriteError(Log.AddStringValue("fld", fld), e);
                }
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "CleanupSchemaCache");
        }

        /// <summary>
        /// Resets every in-memory cache. The empty cachedSchemaId guarantees that the next
        /// EnsureSchemaActual reloads the schema, whatever the settings.
        /// </summary>
        private void InvalidateFusionInMemorySchemaCache()
        {
            cachedSchemaId = "";
            schemaCache = null;
            constraintCache = null;
            InvalidateTablesDict();
            InvalidateVolatileCaches();
        }

        public void InvalidateDatasourcesInSchemaCache(string[] datasources)
        {
            // Local caches are cleared before the remote call, so they stay empty even if the
            // endpoint call throws.
            InvalidateFusionInMemorySchemaCache();
            InvalidateClientSideDatasourcesInSchemaCache(datasources);
        }

        public void InvalidateSchemaCache()
        {
            // Same order as above: local state first, then the endpoint's cache.
            InvalidateFusionInMemorySchemaCache();
            InvalidateClientSideSchemaCache();
        }

        /// <summary>
        /// Keeps names without a separator, which apply to every connection, and names carrying
        /// this alias, which are then stripped. With alias "Sales", ["Orders", "Sales/dbo.T",
        /// "HR/dbo.E"] becomes ["Orders", "dbo.T"]. With no alias, only names without "/" survive.
        /// </summary>
        protected string[] FilterVdsByConnectionAlias(string[] unfiltered)
        {
            var everything =
                from s in unfiltered
                where !s.Contains(AliasSeparator) || AliasPresents(s)
                select StripAliases(s);
            return everything.ToArray();
        }

        /// <summary>
        /// Writes the block that most requests start with: an int count and the filtered data
        /// source names, then an int count and the stripped extended functions, then the tenant id.
        /// The endpoint reads these fields in this order, so they must keep it.
        /// </summary>
        protected void WriteEnvironmentData(BinaryWriter writer)
        {
            var vdsToSend = FilterVdsByConnectionAlias(AdHocSettings.VisibleDataSources);

            writer.Write(vdsToSend.Length);
            foreach (var s in vdsToSend)
            {
                writer.Write(s);
            }

            // Unlike data sources, extended functions without this alias are dropped. With an
            // empty alias none match, and a count of 0 is written.
            var eFuncToSend =
                (from s in AdHocSettings.ExtendedFunctions
                 where AliasPresents(s)
                 select s).ToArray();
            
            writer.Write(eFuncToSend.Length);
            foreach (var s in eFuncToSend)
            {
                writer.Write(StripAliases(s));
            }

            // A null tenant id goes out as the text "NULL" between two bell characters, which
            // keeps it distinct from an empty tenant id in the stream.
            writer.Write(AdHocSettings.CurrentUserTenantId ?? "\a" + "NULL" + "\a");
        }

        /// <summary>
        /// The volatile fast path needs both an unchanged schema identity and a stored list;
        /// otherwise the tables are rebuilt from schemaCache. Each call returns a fresh array, but
        /// in volatile mode the Table objects are shared between calls.
        /// </summary>
        internal Table[] GetAllTables(bool allowVolatileCache)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetAllTables");
            if (allowVolatileCache)
            {
                if (EnsureSchemaActual() && lastAllTables != null)
                {
                    return lastAllTables.ToArray();
                }
            }
            else
            {
                EnsureSchemaActual();
            }

            List<Table> tables = new List<Table>();
            // FusionUtility converts the schemaCache entries and appends them to tables, applying
            // this connection's alias.
            FusionUtility.FusionToNormalTables(schemaCache, tables, alias, allowVolatileCache);

            if (allowVolatileCache)
            {
                lastAllTables = tables;
            }

            Table[] toReturn = tables.ToArray();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetAllTables", LogCommand.AddArrayBaseDesc, "toReturn", toReturn, false, false);
            return toReturn;
        }

        /// <summary>
        /// Does not call EnsureSchemaActual, so the constraints follow whatever schema was last
        /// loaded. If RefreshConstraints leaves constraintCache null, the refresh repeats on every
        /// call.
        /// </summary>
        public Constraint[] GetConstraints(DatabaseSchema schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetConstraints", LogCommand.AddVariableBaseDesc, "schema", schema, false);
            if (constraintCache == null)
            {
                if (!ReadConstraintsCacheFromDisk())
                {
                    RefreshConstraints(schema);
                    WriteSchemaCacheToDisk();
                }
            }
            List<Constraint> constraints = new List<Constraint>();
            FusionUtility.FusionToNormalConstraints(constraintCache, constraints, this, schema);
            var toReturn = constraints.ToArray();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetConstraints", LogCommand.AddArrayBaseDesc, "toReturn", toReturn, false, false);
            return toReturn;
        }

        /// <summary>
        /// Request: the environment block. Reply: an int count, then that many procedures read by
        /// FusionUtility with this alias. On an endpoint error it returns null with error set.
        /// </summary>
        internal virtual StoredProcedure[] GetAllStoredProcedures(out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetAllStoredProcedures");
            
            StoredProcedure[] toReturn;
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);
                    using (var br = CheckResponse(GetMetaData(RequestType.AllStoredProcedures, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null)
                        {
                            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetAllStoredProcedures", LogCommand.AddStringValue, "error", error);
                            return null;
                        }
                        var itemCount = br.ReadInt32();
                        toReturn = new StoredProcedure[itemCount];
                        for (var i = 0; i < itemCount; ++i)
                        {
                            toReturn[i] = FusionUtility.DeserializeStoredProcedure(br, alias);
                        }
                    }
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetAllStoredProcedures");
            return toReturn;
        }

        /// <summary>
        /// Request: the environment block, then the procedure name as given, without StripAliases.
        /// Reply: an int count, then that many parameters. Returns null with error set on an
        /// endpoint error.
        /// </summary>
        internal virtual Param[] GetParams(string spFullName, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetParams", LogCommand.AddStringValue, "spFullName", spFullName);

            Param[] toReturn;
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);

                    bw.Write(spFullName);
                    using (var br = CheckResponse(GetMetaData(RequestType.SpParams, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null)
                        {
                            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetParams", LogCommand.AddStringValue, "error", error);
                            return null;
                        }
                        var itemCount = br.ReadInt32();
                        toReturn = new Param[itemCount];
                        for (var i = 0; i < itemCount; ++i)
                        {
                            toReturn[i] = FusionUtility.DeserializeSpParam(br);
                        }
                    }
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetParams", LogCommand.AddArrayBaseDesc, "result", toReturn, false, false);
            return toReturn;
        }

        /// <summary>
        /// Same layout as GetParams, but against the procedure-columns request; each reply item
        /// becomes a Column through FusionUtility.
        /// </summary>
        internal virtual Column[] GetColumns(string spFullName, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetColumns", LogCommand.AddStringValue, "spFullName", spFullName);

            Column[] toReturn;
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);

                    bw.Write(spFullName);
                    using (var br = CheckResponse(GetMetaData(RequestType.SpColumns, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null)
                        {
                            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetColumns", LogCommand.AddStringValue, "error", error);
                            return null;
                        }
                        var itemCount = br.ReadInt32();
                        toReturn = new Column[itemCount];
                        for (var i = 0; i < itemCount; ++i)
                        {
                            toReturn[i] = FusionUtility.DeserializeColumn(br);
                        }
                    }
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetColumns", LogCommand.AddArrayBaseDesc, "result", toReturn, false, false);
            return toReturn;
        }

        /// <summary>
        /// Non-volatile: the schema is checked, but no column list is cached.
        /// </summary>
        public Column[] GetColumns(Table table)
        {
            return GetColumns(table, false);
        }

        /// <summary>
        /// Non-volatile: the table list is always rebuilt from schemaCache.
        /// </summary>
        public Table[] GetAllTables()
        {
            return GetAllTables(false);
        }
        /// <summary>
        /// return database version, e.g. for MSSQL-2012 SP2 CU1
        /// </summary>
        /// <returns>database version</returns>
        public virtual Version GetVersion()
        {
            // If RefreshVersion leaves versionCache null, each call refreshes again.
            if (versionCache == null)
            {
                RefreshVersion();
            }
            return versionCache;
        }

        /// <summary>
        /// Unlike most requests, it sends no environment block, only the alias-stripped name. The
        /// reply holds the name, then the schema. Outs stay null on error. Exceptions are caught,
        /// logged with the request URL and returned through error instead of thrown.
        /// </summary>
        internal virtual void GetFunctionSchemaAndName(string inName, out string name, out string schema, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetFunctionSchemaAndName", LogCommand.AddStringValue, "inName", inName);

            name = null;
            schema = null;
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var bw = new BinaryWriter(ms))
                    {
                        bw.Write(StripAliases(inName));

                        using (var br = CheckResponse(GetMetaData(RequestType.FunctionSchemaAndName, RequestFormat.Base64, ms)[0], out error))
                        {
                            if (error != null)
                            {
                                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetFunctionSchemaAndName", LogCommand.AddStringValue, "error", error);
                                return;
                            }

                            name = br.ReadString();
                            schema = br.ReadString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteError(Log.AddStringValue("request", getMetaDataUrl + "?command=get_function_schema_and_name") + Log.AddStringValue("inName", inName), e);
                error = e;
                return;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetFunctionSchemaAndName",
                LogCommand.AddStringValue, "name", name, LogCommand.AddStringValue, "schema", schema);
        }

        /// <summary>
        /// Sends only the alias-stripped name. Each reply item is an int id, a name, a SqlType name
        /// and a flag string. Failures of any kind return null, with the exception in error.
        /// </summary>
        internal virtual SqlObjectParameter[] GetFunctionMetadata(string name, out bool isScalar, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetFunctionMetadata", LogCommand.AddStringValue, "name", name);
            isScalar = false;
            SqlObjectParameter[] result;
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var bw = new BinaryWriter(ms))
                    {
                        bw.Write(StripAliases(name));
                        using (var br = CheckResponse(GetMetaData(RequestType.FunctionMetadata, RequestFormat.Base64, ms)[0], out error))
                        {
                            if (error != null)
                            {
                                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetFunctionMetadata", LogCommand.AddStringValue, "error", error);
                                return null;
                            }

                            var itemCount = br.ReadInt32();
                            result = new SqlObjectParameter[itemCount];
                            for (var i = 0; i < itemCount; ++i)
                            {
                                var newItem = new SqlObjectParameter();
                                newItem.Id = br.ReadInt32();
                                newItem.Name = br.ReadString();
                                newItem.SqlDataType = (SqlType)Enum.Parse(typeof(SqlType), br.ReadString());
                                // Only the exact string "1" marks an output parameter; anything
                                // else means input.
                                newItem.IsOutput = (br.ReadString() == "1");
                                result[i] = newItem;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteError(Log.AddStringValue("request", getMetaDataUrl + "?command=get_meta_data") + Log.AddStringValue("name", name), e);
                error = e;
                return null;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetFunctionMetadata", LogCommand.AddVariableBaseDesc, "result", result, false);
            return result;
        }

        /// <summary>
        /// Method required by clients to get min-max values for dateTime columns. This works with caching-intermediate machinery
        /// and is not used when no intermediate machinery is present.
        /// </summary>
        public virtual void GetMinMax(IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate, out DateTime maxDate, out Exception error)
        {
            // Starting values are inverted, minDate at MaxValue and maxDate at MinValue, and stay
            // that way when the endpoint reports an error.
            minDate = DateTime.MaxValue;
            maxDate = DateTime.MinValue;
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    // Request: an int table count, then for each entry the stripped table name, an
                    // int column count and the stripped column names. No environment block is
                    // sent.
                    bw.Write(dateTimeColumns.Count);
                    foreach (var kv in dateTimeColumns)
                    {
                        bw.Write(StripAliases(kv.Key));
                        bw.Write(kv.Value.Count);
                        foreach (var s in kv.Value)
                        {
                            bw.Write(StripAliases(s));
                        }
                    }

                    using (var br = CheckResponse(GetMetaData(RequestType.MinMaxDate, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null) return;
                        // Each date arrives as an Int64 tick count; DateTime(long) gives it Kind
                        // Unspecified.
                        minDate = new DateTime(br.ReadInt64());
                        maxDate = new DateTime(br.ReadInt64());
                    }
                }
            }
        }

        public virtual string GetInstance()
        {
            return defaultInstance;
        }

        public virtual string GetDatabase()
        {
            return defaultDatabase;
        }

        /// <summary>
        /// Posts the stream to the metadata URL and returns the reply text. Base64 requests give a
        /// single element; other formats give one element per non-empty line. It throws when the
        /// URL is missing, and network errors from HttpWebRequest propagate.
        /// </summary>
        protected string[] GetMetaData(RequestType requestType, RequestFormat requestFormat, MemoryStream dataToSend)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetMetaData",
                LogCommand.AddVariableBaseDesc, "requestType", requestType, true);

            if (string.IsNullOrEmpty(getMetaDataUrl))
            {
                throw new Exception(string.Format("Connection url for {0} connection with alias {1} is undefined.",
                    requestFormat, string.IsNullOrEmpty(Alias) ? "(Empty)" : Alias));
            }

            // URL + "?command=get_base64_allstoredprocedures" results for RequestFormat.Base64
            // with RequestType.AllStoredProcedures; both enum names are lowercased.
            string metaDataUrl = getMetaDataUrl + "?command=get_" + requestFormat.ToString().ToLower() + "_" + requestType.ToString().ToLower();
            byte[] data = new byte[0];
            if (dataToSend != null && dataToSend.Length > 0)
            {
                // The raw bytes are base64-encoded and then sent as UTF-8. A null or empty stream
                // sends a zero-length body.
                data = Encoding.UTF8.GetBytes(Convert.ToBase64String(dataToSend.ToArray()));
            }
            var request = (HttpWebRequest)WebRequest.Create(metaDataUrl);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            // The hook runs before GetRequestStream, since request headers can no longer be
            // changed once the body is opened.
            ProcessPostRequest(request);

            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Flush();
                stream.Close();
            }

            if (requestFormat == RequestFormat.Base64)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetMetaData");
                using (var response = request.GetResponse())
                using (var responseStream = response.GetResponseStream())
                {
                    // A null response stream gives an empty array, so callers that index [0] get
                    // an IndexOutOfRangeException instead of a reply.
                    if (responseStream == null) return new string[0];
                    using (var reader = new StreamReader(responseStream))
                    {
                        return new[] { reader.ReadToEnd() };
                    }
                }
            }
            else
            {
                // Blank lines are dropped, so the count of returned elements can be lower than the
                // number of lines in the body.
                var s = "";
                var toReturn = new List<string>();
                using (var responseStream = request.GetResponse().GetResponseStream())
                {
                    if (responseStream == null) return new string[0];
                    using (var sr = new StreamReader(responseStream))
                    {
                        while (s != null)
                        {
                            s = sr.ReadLine();
                            if (!string.IsNullOrEmpty(s))
                            {
                                toReturn.Add(s);
                            }
                        }
                    }
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetMetaData", LogCommand.AddStringListBaseDesc, "lines", toReturn, false, false);
                return toReturn.ToArray();
            }
        }

        /// <summary>
        /// Cuts off anything from "&lt;html&gt;" onward, decodes the base64 text, and reads a
        /// status int. Zero means success, and the reader is left at the payload. Any other value
        /// is followed by an error message, turned into error. The reader is returned in both
        /// cases, so callers must check error before reading and must dispose it.
        /// </summary>
        private static BinaryReader CheckResponse(string base64Data, out Exception error)
        {
            error = null;
            var idx = base64Data.IndexOf("<html>", StringComparison.OrdinalIgnoreCase);
            if (idx >= 0)
            {
                base64Data = base64Data.Substring(0, idx);
            }
            if (string.IsNullOrEmpty(base64Data))
            {
                // An empty body, or one that starts with HTML, throws instead of returning an
                // error.
                throw new Exception("Error occured at MSSQL server side.");
            }
            var verb = new BinaryReader(new MemoryStream(Convert.FromBase64String(base64Data)));
            if (verb.ReadInt32() != 0)
            {
                var errorMessage = verb.ReadString();
                try
                {
                    // The message is first parsed as a serialized exception; if that fails, it
                    // becomes the text of a plain Exception.
                    var es = new global::AdHoc.Exceptions.ExceptionSerializer();
                    es.ReadXml(errorMessage);
                    error = es.GetException();
                }
                catch
                {
                    error = new Exception(errorMessage);
                }
            }
            return verb;
        }

        /// <summary>
        /// Request: the environment block and the command text. Reply: an int length and that many
        /// bytes of XML schema, then an int length and that many bytes of XML data. The schema is
        /// read first so the data loads into typed columns. Returns null with error set on an
        /// endpoint error.
        /// </summary>
        private DataSet GetDataSet(string commandText, string reportPart, out Exception error)
        {
            var ds = new DataSet();
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);
                    bw.Write(commandText);
                    using (var br = CheckResponse(GetMetaData(RequestType.DataSet, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null) return null;
                        using (var s = new MemoryStream(br.ReadBytes(br.ReadInt32())))
                        {
                            ds.ReadXmlSchema(s);
                        }
                        using (var s = new MemoryStream(br.ReadBytes(br.ReadInt32())))
                        {
                            ds.ReadXml(s);
                        }
                    }
                }
            }

            // The configuration's post-processing hook sees every successfully loaded data set,
            // along with reportPart.
            AdHocSettings.AdHocConfig.ProcessDataSet(ds, reportPart);

            return ds;
        }

        /// <summary>
        /// Strips the alias from the command and, when native SQL is allowed, wraps non-report
        /// commands with their parameters before sending. The caller's command object is changed in
        /// place. EnsureSchemaActual runs first and may call RefreshSchema even when the URL is
        /// missing.
        /// </summary>
        public virtual DataSet GetDataSet(IDbCommand command, string reportPart, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetDataSet",
                LogCommand.AddIDbCommandData, "command", command, LogCommand.AddStringValue, "reportPart", reportPart);

            EnsureSchemaActual();
            if (string.IsNullOrEmpty(getMetaDataUrl))
            {
                error = new Exception("Endpoint url is undefined");
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetDataSet", LogCommand.AddStringValue, "error", error);
                return null;
            }
            command.CommandText = StripAliases(command.CommandText);
            // Texts built by the Generate methods start with "BUILDREPORT" and pass through
            // unchanged. Other text is serialized with its parameters only when
            // AllowNativeSqlViaOData is on; otherwise only the bare command text is sent.
            if (!command.CommandText.StartsWith("BUILDREPORT"))
            {
                if (AdHocSettings.AllowNativeSqlViaOData)
                {
                    string serializedCommand = SerializationToolkit.SerializeIDbCommand(command);
                    command.CommandText = "SERIALIZEDNATIVESQLQUERY#" + serializedCommand;
                }
            }
            var toReturn = GetDataSet(command.CommandText, reportPart, out error);

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetDataSet", LogCommand.AddVariableBaseDesc, "result", toReturn, false);
            return toReturn;
        }

        /// <summary>
        /// Sends the alias-stripped command with the report name as reportPart and returns the
        /// first table. Unlike GetDataSet, it never wraps native SQL. The command object is changed
        /// in place.
        /// </summary>
        public virtual DataTable GetDataTable(Report report, IDbCommand command, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "GetDataTable",
                LogCommand.AddIDbCommandData, "command", command, LogCommand.AddReportData, "report", report);

            EnsureSchemaActual();
            if (string.IsNullOrEmpty(getMetaDataUrl))
            {
                error = new Exception("Endpoint url is undefined");
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetDataTable", LogCommand.AddStringValue, "error", error);
                return null;
            }

            command.CommandText = StripAliases(command.CommandText);
            var dataSet = GetDataSet(command.CommandText, report.Name, out error);
            var toReturn = dataSet == null ? null : dataSet.Tables[0];
            // Descriptions are restored only when the report defines fields.
            if (toReturn != null && report.Fields.Count > 0)
            {
                report.RestoreDescriptions(toReturn);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "GetDataTable", LogCommand.AddVariableBaseDesc, "toReturn", toReturn, false);
            return toReturn;
        }

        /// <summary>
        /// Fetches a table's data directly by schema and name, sending neither the environment
        /// block nor alias-stripped names. It throws when the URL is missing, while GetDataSet
        /// returns an error. The reply layout matches GetDataSet: a length-prefixed XML schema,
        /// then length-prefixed XML data.
        /// </summary>
        public virtual DataSet RetrieveDataSet(string tableSchema, string tableName, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionConnection", "RetrieveDataSet",
                LogCommand.AddStringValues, new[] { "tableSchema", tableSchema, "tableName", tableName });

            EnsureSchemaActual();
            if (string.IsNullOrEmpty(getMetaDataUrl))
            {
                throw new Exception("Endpoint url is undefined");
            }

            var ds = new DataSet();
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    bw.Write(tableSchema);
                    bw.Write(tableName);
                    using (var br = CheckResponse(GetMetaData(RequestType.RawDataSet, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null)
                        {
                            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "RetrieveDataSet", LogCommand.AddStringValue, "error", error);
                            return null;
                        }
                        using (var s = new MemoryStream(br.ReadBytes(br.ReadInt32())))
                        {
                            ds.ReadXmlSchema(s);
                        }
                        using (var s = new MemoryStream(br.ReadBytes(br.ReadInt32())))
                        {
                            ds.ReadXml(s);
                        }
                    }
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionConnection", "RetrieveDataSet", LogCommand.AddVariableBaseDesc, "data", ds, false);
            return ds;
        }

        /// <summary>
        /// When a parent report set exists, it is written unchanged and prefixed with "REPORTNAME",
        /// the name's length, "#" and the name. For name "Sales" the text starts
        /// "REPORTNAME5#Sales". A null name gives "REPORTNAME0#". The length marks where the name
        /// ends, even if it contains '#'. Without a parent set, only the report's own XML is
        /// returned.
        /// </summary>
        private static string SerializedBody(Report report)
        {
            if (!report.ParentReportSetEmpty) // Use ParentReportSet, which contains original objects
            {
                var r = report.ParentReportSet.WriteXmlWithoutAnyChanges(false, true);
                var n = "REPORTNAME";
                if (report.Name == null)
                {
                    n += "0#";
                }
                else
                {
                    n += report.Name.Length.ToString() + "#" + report.Name;
                }
                return n + r;
            }
            else
            {
                return report.WriteXml();
            }
        }

        /// <summary>
        /// Writes the user name and then the tenant id, each as length, "#", value; null counts as
        /// length 0. User "abc" with a null tenant gives "3#abc0#".
        /// </summary>
        private static string SerializedRequisites
        {
            get
            {
                var n = AdHocSettings.CurrentUserName;
                var toReturn = (n ?? "").Length.ToString() + "#" + n;
                n = AdHocSettings.CurrentUserTenantId;
                return toReturn + ((n ?? "").Length).ToString() + "#" + n;
            }
        }

        /// <summary>
        /// Nothing is compiled here: sql becomes "BUILDREPORT1", a "1" or "0" for includeParams,
        /// the requisites and the report body. param is always null. The prefix makes GetDataSet
        /// send the text unwrapped.
        /// </summary>
        public virtual void GenerateSql(ref Report report, bool includeParams, ref string sql, out IList param, out Exception error)
        {
            error = null;
            sql = "BUILDREPORT1" + (includeParams ? "1" : "0") + SerializedRequisites + SerializedBody(report);
            param = null;
        }

        public virtual void GenerateTotalsSql(ref Report report, bool includeParams, ref string sql, out IList param, out Exception error)
        {
            error = null;
            // Same layout as GenerateSql, with the "BUILDREPORT2" prefix.
            sql = "BUILDREPORT2" + (includeParams ? "1" : "0") + SerializedRequisites + SerializedBody(report);
            param = null;
        }

        public virtual IDbCommand GenerateCommand(ref Report report, bool grandTotalCommand, out Exception error)
        {
            error = null;
            // SqlCommand only carries the text here; it gets no connection. The digit after
            // "BUILDREPORT3" is "1" for a grand-total command.
            return new SqlCommand("BUILDREPORT3" + (grandTotalCommand ? "1" : "0") + SerializedRequisites + SerializedBody(report));
        }

        public virtual IDbCommand GenerateTotalsCommand(ref Report report, int firstIgnored, out Exception error)
        {
            error = null;
            // firstIgnored is written in decimal and closed by "#" because its width varies; 2
            // gives "BUILDREPORT42#" followed by the requisites and body.
            return new SqlCommand("BUILDREPORT4" + firstIgnored + "#" + SerializedRequisites + SerializedBody(report));
        }

        /// <summary>
        /// Request: the environment block and the alias-stripped text. On success sql is replaced
        /// by the string the endpoint returns. On an endpoint error sql keeps its input value.
        /// </summary>
        private void GetRealSql(ref string sql, out Exception error)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);

                    bw.Write(StripAliases(sql));
                    using (var br = CheckResponse(GetMetaData(RequestType.RealSql, RequestFormat.Base64, ms)[0], out error))
                    {
                        if (error != null) return;
                        sql = br.ReadString();
                    }
                }
            }
        }

        public virtual void RequestRealSql(ref Report report, bool includeParams, ref string sql, out IList param, out Exception error)
        {
            // Builds the BUILDREPORT text first, then asks the endpoint to expand it into real
            // SQL. param stays null.
            GenerateSql(ref report, includeParams, ref sql, out param, out error);
            if (error != null) return;
            GetRealSql(ref sql, out error);
        }

        public virtual void RequestRealTotalsSql(ref Report report, bool includeParams, ref string sql, out IList param, out Exception error)
        {
            // Same two steps as RequestRealSql, starting from the totals text.
            GenerateTotalsSql(ref report, includeParams, ref sql, out param, out error);
            if (error != null) return;
            GetRealSql(ref sql, out error);
        }
    }
}
