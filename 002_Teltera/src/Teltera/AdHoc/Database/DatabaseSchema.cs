/*
 * Holds a database's tables, stored procedures and foreign-key constraints, and saves or restores
 * them as one binary blob through ISerializable. Each of the three collections has its own
 * ReaderWriterLockSlim, handed out as EntityLocker objects that callers wrap in using blocks.
 * GetObjectData writes tables, procedures and constraints in that order into the "schemadata"
 * value, and the serialization constructor reads them back in the same order. Constraints are
 * stored only as pairs of column names, so they are rebuilt through FindColumn after the tables
 * are loaded. FindColumns caches its results and drops the cache whenever the set of table keys
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Concurrent;
using System.Threading;
using Teltera.AdHoc.Toolkits;
using System.Web;

namespace Teltera.AdHoc.Database
{
    /// <summary>
    /// The database schema for a database.
    /// </summary>
    [Serializable]
    public class DatabaseSchema : ISerializable
    {
        /// <summary>
        /// Database schema constructor.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public DatabaseSchema(SerializationInfo info, StreamingContext context)
        {
            // Makes sure the non-serialized locks and caches exist before the Deserialize methods
            // below take locks and touch the column cache.
            if (tablesLocker == null) tablesLocker = new ReaderWriterLockSlim();
            if (spLocker == null) spLocker = new ReaderWriterLockSlim();
            if (constraintsLocker == null) constraintsLocker = new ReaderWriterLockSlim();
            if (metSessionIds == null) metSessionIds = new ConcurrentDictionary<string, int>();
            if (columnsCache == null) columnsCache = new ConcurrentDictionary<string, Column[]>();

            // This key must match the name used in GetObjectData.
            byte[] schemaData = (byte[])info.GetValue("schemadata", typeof(byte[]));

            using (MemoryStream ms = new MemoryStream(schemaData))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    // The read order must match the write order in GetObjectData. Constraints come
                    // last because they resolve column names against the tables already read here.
                    DeserializeTables(br);
                    DeserializeSProcs(br);
                    DeserializeConstraints(br);
                }
            }
        }

        /// <summary>
        /// Database schema default constructor.
        /// </summary>
        public DatabaseSchema()
        { }

                

        /// <summary>
        /// Gets a read lock for tables.
        /// </summary>
        public EntityLocker ReadLockTables { get { return new EntityLocker(false, tablesLocker); } }

        /// <summary>
        /// Gets a write lock for tables.
        /// </summary>
        public EntityLocker WriteLockTables { get { return new EntityLocker(true, tablesLocker); } }

        /// <summary>
        /// Gets a read lock for procedures.
        /// </summary>
        public EntityLocker ReadLockStoredProcs { get { return new EntityLocker(false, spLocker); } }

        /// <summary>
        /// Gets a write lock for procedures.
        /// </summary>
        public EntityLocker WriteLockStoredProcs { get { return new EntityLocker(true, spLocker); } }

        /// <summary>
        /// Gets a read lock for constraints.
        /// </summary>
        public EntityLocker ReadLockConstraints { get { return new EntityLocker(false, constraintsLocker); } }

        /// <summary>
        /// Gets a write lock for constraints.
        /// </summary>
        public EntityLocker WriteLockConstraints { get { return new EntityLocker(true, constraintsLocker); } }

        /// <summary>
        /// There is one lock per collection, so table readers do not block stored-procedure or
        /// constraint writers. The locks are kept out of the serialized data and are recreated on
        /// load.
        /// </summary>
        [NonSerialized]
        private readonly ReaderWriterLockSlim tablesLocker = new ReaderWriterLockSlim();
        [NonSerialized]
        private readonly ReaderWriterLockSlim spLocker = new ReaderWriterLockSlim();
        [NonSerialized]
        private readonly ReaderWriterLockSlim constraintsLocker = new ReaderWriterLockSlim();

        /// <summary>
        /// The session ids for sessions that were alive when schema was loaded.
        /// </summary>
        [NonSerialized]
        private readonly ConcurrentDictionary<string, int> metSessionIds = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Assures that schema is refreshed for new session.
        /// </summary>
        /// <param name="drv">The driver used to check the schema cache.</param>
        /// <param name="extracted">Whether the schema was just extracted, so no check is needed.</param>
        internal void EnsureSessionMet(Driver drv, bool extracted)
        {
            // Without an HTTP context or session the id stays null. In that case no id is
            // recorded, and the integrity check runs on every call unless the schema was just
            // extracted.
            string sessionId = null;
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                sessionId = HttpContext.Current.Session.SessionID;
            }
            // The dictionary serves as a set, and its int value is only a placeholder. An empty id
            // never counts as met, so it also re-checks on every call.
            if (string.IsNullOrEmpty(sessionId) || !metSessionIds.ContainsKey(sessionId))
            {
                // The session is recorded even when extracted is true, so a freshly extracted
                // schema also skips the check on that session's later calls.
                if (sessionId != null) metSessionIds.TryAdd(sessionId, 0);
                if (!extracted) drv.EnsureSchemaCacheIntegrity(this);
            }
        }

        /// <summary>
        /// The Tables.
        /// </summary>
        private readonly TableCollection tables = new TableCollection();
        /// <summary>
        /// Gets the tables.
        /// </summary>
        public TableCollection Tables { get { return tables; } }

        /// <summary>
        /// The store procedure collection.
        /// </summary>
        private readonly StoredProcedureCollection storedProcedureCollection = new StoredProcedureCollection();
        /// <summary>
        /// Gets the store procedure collection.
        /// </summary>
        public StoredProcedureCollection StoredProcedureCollection { get { return storedProcedureCollection; } }

        /// <summary>
        /// The constraints.
        /// </summary>
        private readonly ConstraintCollection constraints = new ConstraintCollection();
        /// <summary>
        /// Gets the constraints.
        /// </summary>
        public ConstraintCollection Constraints { get { return constraints; } }

        /// <summary>
        /// Maps a cache key (the raw name plus candidate table keys, separated by character 7) to
        /// the matching columns. tablesKey holds the joined table keys seen on the last call and
        /// decides when this cache is cleared.
        /// </summary>
        [NonSerialized]
        private readonly ConcurrentDictionary<string, Column[]> columnsCache = new ConcurrentDictionary<string, Column[]>();
        [NonSerialized]
        private string tablesKey;

        /// <summary>
        /// Finds the columns which match a given name such that columns are taken from tables which are in "rawFullName".
        /// </summary>
        /// <param name="rawFullName">A name with "." as a delimiter which defines tables of the column and the cole name itself.</param>
        /// <returns>An Array of columns.</returns>
        public Column[] FindColumns(string rawFullName)
        {
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodCallNote, "DatabaseSchema", "FindColumns",
                LogCommand.AddStringValue, "rawFullName", rawFullName);

            // A null or empty name yields an empty array, not null, so callers such as FindColumn
            // can read Length safely.
            if (string.IsNullOrEmpty(rawFullName))
                return new Column[0];

            string key;
            using (var tblLocker = ReadLockTables)
            {
                // Joins every table key with control character 7 into a fingerprint of the current
                // table set.
                key = string.Join(((char)7).ToString(), Tables.AllKeys);
            }
            // If any table was added, removed or renamed since the last call, the fingerprint
            // differs and all cached results are dropped.
            if (string.Compare(tablesKey, key, StringComparison.Ordinal) != 0)
            {
                tablesKey = key;
                columnsCache.Clear();
            }

            // Matching uses the converted name, while the cache key below uses the raw name.
            string fullName = ReportArchiveConverter.ConvertColumnName(rawFullName);
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddStringValue, "fullName", fullName);

            // The last dot separates the table qualifier from the column. For a converted name
            // "A.B.C", the only candidate table key is "A.B".
            int index = fullName.LastIndexOf('.');

            string[] tableKeys;
            // An unqualified name is searched in the current report's joined tables. If there is
            // no report, or it has no joined tables, all schema tables are searched.
            if (index == -1)
            {
                //The columnname is not qualified with a tablename.  Use the tables from the current report set.
                var rpt = AdHocContext.CurrentReportSetNoLoadInside.ExistingDetailOrNull;
                if (rpt == null)
                {
                    using (var tblLocker = ReadLockTables)
                    {
                        tableKeys = new string[Tables.Count];
                        Tables.AllKeys.CopyTo(tableKeys, 0);
                    }
                }
                else
                {
                    var allTables = rpt.GetCombinedJoinedTables();
                    if (allTables != null && allTables.Count > 0)
                    {
                        ArrayList aList = new ArrayList(allTables.Count);
                        foreach (JoinedTable joinedTable in allTables)
                        {
                            aList.Add(joinedTable.TableName);
                        }
                        // The joined tables' TableName values are used as keys into Tables.
                        tableKeys = (string[])aList.ToArray(typeof(string));
                    }
                    else
                    {
                        using (var tblLocker = ReadLockTables)
                        {
                            tableKeys = new string[Tables.Count];
                            Tables.AllKeys.CopyTo(tableKeys, 0);
                        }
                    }
                }
            }
            else
            {
                //The column name is qualified.  Look only in the qualified table.
                tableKeys = new string[] { fullName.Substring(0, index) };
            }
            // The cache key includes the candidate tables, so the same unqualified name gives
            // separate entries for different report joins.
            string ckcKey = rawFullName + ((char)7) + string.Join(((char)7).ToString(), tableKeys);
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddStringValue, "ckcKey", ckcKey);

            Column[] result;
            // A cache hit returns the same array instance that was stored earlier.
            if (columnsCache.TryGetValue(ckcKey, out result))
            {
                Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "DatabaseSchema", "FindColumns",
                    LogCommand.AddArrayBaseDesc, "result1", result, false, false);
                return result;
            }

            var tables = new List<Table>();
            using (var tblLocker = ReadLockTables)
            {
                foreach (string tableKey in tableKeys)
                {
                    var tbl = Tables[tableKey];
                    // Keys with no table in the schema are skipped, so a qualifier that names no
                    // known table leaves the list empty.
                    if (tbl != null) tables.Add(tbl);
                }
            }

            result = DatabaseToolkit.FindMatchingColumns(fullName, tables);

            // If another thread cached the same key first, TryAdd keeps that entry, and this call
            // still returns its own result.
            columnsCache.TryAdd(ckcKey, result);
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "DatabaseSchema", "FindColumns",
                LogCommand.AddArrayBaseDesc, "result2", result, false, false);
            return result;
        }

        /// <summary>
        /// Finds the column which matches a given full name.  If there is more than one column which
        /// matches the name, null is returned.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <returns>A column.</returns>
        public Column FindColumn(string fullName)
        {
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodCallNote, "DatabaseSchema", "FindColumn",
                LogCommand.AddStringValue, "fullName", fullName);
            // Zero matches and more than one match both lead to null, so a caller cannot tell a
            // missing column from an ambiguous one.
            Column[] columns = this.FindColumns(fullName);
            if (columns.Length == 1)
            {
                Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "DatabaseSchema", "FindColumn",
                    LogCommand.AddVariableBaseDesc, "columns[0]", columns[0], true);
                return columns[0];
            }
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "DatabaseSchema", "FindColumn",
                LogCommand.AddSimpleMessage, "return null, columns.Length=" + columns.Length);
            return null;
        }
        
        /// <summary>
        /// Obsolete; does nothing.
        /// </summary>
        [Obsolete("Method removed")]
        public void UpdateConstraints()
        {
        }

        /// <summary>
        /// Finds a table with a name that exactly matches the given name.
        /// </summary>
        /// <param name="fullName">A name with "." as a delimiter in which the last element is the table name and all preceding elements define the schema.</param>
        /// <returns>A table.</returns>
        internal Table FindTable(string fullName)
        {
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodCallNote, "DatabaseSchema", "FindTable",
                LogCommand.AddStringValue, "fullName", fullName);
            using (this.ReadLockTables)
            {
                // This is a linear scan with an exact, case-sensitive comparison of FullName,
                // returning the first hit.
                foreach (Table table in this.Tables.AllValues)
                {
                    if (table.FullName == fullName)
                    {
                        Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "DatabaseSchema", "FindTable",
                            LogCommand.AddVariableBaseDesc, "table", table, true);
                        return table;
                    }
                }
            }
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "DatabaseSchema", "FindTable");
            return null;
        }

        /// <summary>
        /// Finds a table with a name that exactly matches the given names.  If there is more than one table
        /// that matches, only one is returned.
        /// </summary>
        /// <param name="fullSchemaName">The full schema name of the table.</param>
        /// <param name="tableName">The full name of the table.</param>
        /// <returns>A table.</returns>
        internal Table FindFirstTableMatch(string fullSchemaName, string tableName)
        {
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodCallNote, "DatabaseSchema", "FindFirstTableMatch",
                LogCommand.AddStringValue, "fullSchemaName", fullSchemaName, LogCommand.AddStringValue, "tableName", tableName);

            // For fullSchemaName "S" and tableName "T", the name compared with each FullName is
            // "S[T]".
            string fullName = fullSchemaName + "[" + tableName + "]";

            Table match = null;
            using (this.ReadLockTables)
            {
                foreach (Table table in this.Tables.AllValues)
                {
                    // The comparison ignores case. When no schema is given, a table also matches
                    // on its bare Name, so with several schemas the first table enumerated wins.
                    if (table.FullName.ToUpperInvariant() == fullName.ToUpperInvariant() || (string.IsNullOrEmpty(fullSchemaName) && table.Name.ToUpperInvariant() == tableName.ToUpperInvariant()))
                    {
                        match = table;
                        break;
                    }
                }
            }
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "DatabaseSchema", "FindFirstTableMatch",
                LogCommand.AddVariableBaseDesc, "table", match, true);
            return match;
        }

        private void SerializeTables(BinaryWriter bw)
        {
            using (this.ReadLockTables)
            {
                // Layout per table: key, parent name, parent schema, name, schema, package, type
                // name, then a column count and, for each column, key, SqlType name, name, native
                // type and indexed flag. Null parent and package values are written as "".
                bw.Write(Tables.Count);
                foreach (string ownerKey in Tables.AllKeys)
                {
                    Table table = Tables[ownerKey];
                    bw.Write(ownerKey);
                    bw.Write(table.ParentName ?? "");
                    bw.Write(table.ParentSchema ?? "");
                    bw.Write(table.Name);
                    // Name, Schema and, below, NativeType are written without a "" substitute, so
                    // they must be non-null here.
                    bw.Write(table.Schema);
                    bw.Write(table.Package ?? "");
                    // The enum is stored by name, so DeserializeTables parses it with Enum.Parse.
                    // Renaming a TableType member breaks reading older data.
                    bw.Write(table.Type.ToString());

                    bw.Write(table.RealColumns.Count);
                    foreach (string ownerKey2 in table.RealColumns.AllKeys)
                    {
                        Column column = table.RealColumns[ownerKey2];
                        bw.Write(ownerKey2);
                        bw.Write(column.SqlType.ToString());
                        bw.Write(column.Name);
                        bw.Write(column.NativeType);
                        bw.Write(column.Indexed);
                    }
                }
            }
        }

        private void DeserializeTables(BinaryReader br)
        {
            // The count is read before the write lock is taken. Tables are added to the existing
            // collection, not to a cleared one.
            int count = br.ReadInt32();
            using (this.WriteLockTables)
            {
                for (int i = 0; i < count; i++)
                {
                    string ownerKey = br.ReadString();
                    string parentName = br.ReadString();
                    string parentSchema = br.ReadString();
                    string name = br.ReadString();
                    string schema = br.ReadString();
                    string package = br.ReadString();
                    TableType ttype = (TableType)Enum.Parse(typeof(TableType), br.ReadString());
                    Table table = new Table(name, schema, ttype);
                    // Values saved from null come back as "". For example, a table with no
                    // ParentName reloads with ParentName equal to "".
                    table.ParentName = parentName;
                    table.ParentSchema = parentSchema;
                    table.Package = package;
                    // Tables.Add receives the same key that was written, so cached keys and
                    // lookups stay the same after a round trip.
                    Tables.Add(ownerKey, table);

                    int propertyCount = br.ReadInt32();
                    for (int j = 0; j < propertyCount; j++)
                    {
                        string propKey = br.ReadString();
                        SqlType drvType = (SqlType)Enum.Parse(typeof(SqlType), br.ReadString());
                        string colName = br.ReadString();
                        string nativeType = br.ReadString();
                        Column prop = new Column(colName, drvType, nativeType);
                        // The indexed flag is read last, matching its position in SerializeTables.
                        prop.Indexed = br.ReadBoolean();
                        table.RealColumns.Add(propKey, prop);
                    }
                }
            }
        }

        private void SerializeSProcs(BinaryWriter bw)
        {
            using (this.ReadLockStoredProcs)
            {
                // Layout per procedure: key, name, schema, package, creation date as an Int64, its
                // columns in the same format as table columns, then its parameters.
                bw.Write(storedProcedureCollection.Count);
                foreach (string ownerKey in storedProcedureCollection.AllKeys)
                {
                    StoredProcedure sp = storedProcedureCollection[ownerKey];
                    bw.Write(ownerKey);

                    bw.Write(sp.Name);
                    bw.Write(sp.Schema);
                    bw.Write(sp.Package ?? "");
                    // ToBinary keeps the DateTime Kind, which FromBinary restores in
                    // DeserializeSProcs.
                    bw.Write(sp.CreatedDate.ToBinary());

                    bw.Write(sp.Columns.Count);
                    foreach (string colKey in sp.Columns.AllKeys)
                    {
                        Column column = sp.Columns[colKey];
                        bw.Write(colKey);
                        bw.Write(column.SqlType.ToString());
                        bw.Write(column.Name);
                        bw.Write(column.NativeType);
                        bw.Write(column.Indexed);
                    }

                    bw.Write(sp.Params.Count);
                    foreach (string paramKey in sp.Params.AllKeys)
                    {
                        Param param = sp.Params[paramKey];
                        bw.Write(paramKey);
                        bw.Write(param.Name);
                        bw.Write(param.DBColumnType);
                        bw.Write(param.IsOut);
                        // Parameter fields are written in the order key, name, DBColumnType,
                        // IsOut, SqlType name, and DeserializeSProcs must read them in exactly
                        // that order.
                        bw.Write(param.SqlType.ToString());
                    }
                }
            }
        }

        private void DeserializeSProcs(BinaryReader br)
        {
            int count = br.ReadInt32();
            using (this.WriteLockStoredProcs)
            {
                for (int i = 0; i < count; i++)
                {
                    string ownerKey = br.ReadString();
                    string name = br.ReadString();
                    string schema = br.ReadString();
                    string package = br.ReadString();
                    DateTime createDate = DateTime.FromBinary(br.ReadInt64());

                    StoredProcedure sp = new StoredProcedure(name, schema, package, createDate);
                    this.storedProcedureCollection.Add(ownerKey, sp);

                    int colCount = br.ReadInt32();
                    for (int j = 0; j < colCount; j++)
                    {
                        string colKey = br.ReadString();
                        SqlType drvType = (SqlType)Enum.Parse(typeof(SqlType), br.ReadString());
                        string colName = br.ReadString();
                        string nativeName = br.ReadString();
                        Column column = new Column(colName, drvType, nativeName);
                        column.Indexed = br.ReadBoolean();
                        sp.Columns.Add(colKey, column);
                    }

                    int paramCount = br.ReadInt32();
                    for (int k = 0; k < paramCount; k++)
                    {
                        string paramKey = br.ReadString();
                        string paramName = br.ReadString();
                        string colTypeName = br.ReadString();
                        bool isOut = br.ReadBoolean();
                        SqlType drvType = (SqlType)Enum.Parse(typeof(SqlType), br.ReadString());
                        // The constructor takes its arguments in a different order from the
                        // stream: name, isOut, type, column type name.
                        Param param = new Param(paramName, isOut, drvType, colTypeName);
                        sp.Params.Add(paramKey, param);
                    }
                }
            }
        }

        private void SerializeConstraints(BinaryWriter bw)
        {
            using (this.ReadLockConstraints)
            {
                bw.Write(constraints.Count);
                for (int i = 0; i < constraints.Count; i++)
                {
                    Constraint constraint = constraints[i];
                    // A constraint is saved as the full names of its primary and foreign columns,
                    // not as column data.
                    bw.Write(constraint.PrimaryColumn.FullName);
                    bw.Write(constraint.ForeignColumn.FullName);
                }
            }
        }

        private void DeserializeConstraints(BinaryReader br)
        {
            // The constraints lock is taken for writing while FindColumn takes the tables read
            // lock, so the tables must already be loaded.
            int count = br.ReadInt32();
            using (this.WriteLockConstraints)
            {
                for (int i = 0; i < count; i++)
                {
                    string primaryFullName = br.ReadString();
                    string foreignFullName = br.ReadString();
                    // Names are resolved through FindColumn, which also depends on the current
                    // report set for unqualified names.
                    Column primary = this.FindColumn(primaryFullName);
                    Column foreign = this.FindColumn(foreignFullName);
                    // A pair is dropped when either name matches no column or more than one, so a
                    // reloaded schema can have fewer constraints than were saved.
                    if (primary != null && foreign != null)
                    {
                        Constraint constraint = new Constraint(primary, foreign);
                        constraints.Add(constraint);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the serialization info for this schema.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    SerializeTables(bw);
                    SerializeSProcs(bw);
                    SerializeConstraints(bw);
                    // The bytes are copied out while the stream is still open. Each Serialize
                    // method takes its own read lock, so the three sections are not captured under
                    // one lock.
                    data = ms.ToArray();
                }
            }

            info.AddValue("schemadata", data);
        }
    }
} // Teltera.AdHoc.Database
