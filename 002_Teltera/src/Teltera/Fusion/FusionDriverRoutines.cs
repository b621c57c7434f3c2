using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Webservices;
using Constraint = Teltera.AdHoc.Database.Constraint;

namespace Teltera.Fusion
{
    /// <summary>
    /// Contains fusion driver implementation methods
    /// </summary>
    internal static class FusionDriverRoutines
    {
        /// <summary>
        /// Marker put in front of a command text whose remainder is a Base64 BinaryWriter payload
        /// holding SQL and data source assignations. ProcessCommand and GetDataTable test for it
        /// with StartsWith to tell a virtual join from plain SQL, so the writer and the readers
        /// must use this same constant.
        /// </summary>
        private const string virtualJoinHeader = "#####SERIALIZEDVIRTUALJOIN#####";

        /// <summary>
        /// Returns every connection whose AliasPresents accepts s, in GetAllConnections order.
        /// While AddingMultipleConstraints is true the list is kept in the driver's
        /// ConnectionsByNamePart cache keyed by s, so repeated lookups during a batch of constraint
        /// additions skip the scan. In that mode the returned list is the cached instance itself,
        /// so anything a caller does to it is seen by later lookups with the same s.
        /// </summary>
        internal static List<FusionConnection> PickupConnectionsByEntityNamePart(IFusionDriverInternal driver, string s)
        {
            List<FusionConnection> result;
            if (driver.AddingMultipleConstraints)
            {
                var constraintsCache = driver.ConnectionsByNamePart;
                // A cache hit returns the earlier result for exactly this string; the lookup is
                // case-sensitive as far as the dictionary's default comparer goes.
                if (constraintsCache.TryGetValue(s, out result))
                {
                    return result;
                }
                // The empty list is registered in the cache before the loop fills it; because the
                // loop adds to this same instance, the cache ends up holding the complete result.
                result = new List<FusionConnection>();
                constraintsCache.Add(s, result);
            } else
            {
                result = new List<FusionConnection>();
            }

            // With AddingMultipleConstraints false nothing is cached and each call scans all
            // connections afresh.
            foreach (FusionConnection fc in driver.GetAllConnections())
            {
                if (fc.AliasPresents(s))
                {
                    result.Add(fc);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets FusionConnection by table name
        /// </summary>
        /// <param name="driver">FusionDriver or FusionDriverWCF</param>
        /// <param name="schema">A schema of table</param>
        /// <param name="table">A name of table</param>
        /// <param name="fixedSchema">A fixed schema of table</param>
        /// <returns>FusionConnection instance</returns>
        
        private static FusionConnection PickupConnectionByTableName(IFusionDriverInternal driver, string schema, string table, out string fixedSchema)
        {
            // Resolution runs in two stages: first by a connection alias present in the table
            // name, then, only if no alias matched, by comparing the name against every table of
            // every connection.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "PickupConnectionByTableName", LogCommand.AddStringValue, "schema", schema, LogCommand.AddStringValue, "table", table);
            
            // A copy is taken because the second stage appends to connectionsFound, and the list
            // returned by PickupConnectionsByEntityNamePart may be the cached instance.
            List<FusionConnection> connectionsFound = new List<FusionConnection>(PickupConnectionsByEntityNamePart(driver, table));

            // Runs parallel to connectionsFound during the second stage: schemes[i] is the schema
            // of the table that caused connection i to be added, so the default-connection pick
            // below can return the matching schema. The two lists start aligned because the second
            // stage is only reached with connectionsFound empty.
            List<string> schemes = new List<string>();

            // Exactly one alias match settles the connection, and the caller's schema is passed
            // back unchanged.
            if (connectionsFound.Count == 1)
            {
                fixedSchema = schema;

                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "PickupConnectionByTableName", LogCommand.AddFusionConnectionData, "result0", connectionsFound[0]);
                return connectionsFound[0];
            }
            // Several connections whose aliases match the same table name are treated as ambiguous
            // at once, with no default-connection tie break at this stage.
            if (connectionsFound.Count > 1)
            {
                throw new Exception("Connections conflict for table: " + table);
            }
            // No alias matched, so tables are compared by name with aliases stripped,
            // case-insensitively.
            string schemaLower = schema.ToLower();
            string tableLower = table.ToLower();
            foreach (FusionConnection fc in driver.GetAllConnections())
            {
                foreach (Table t in fc.GetAllTables(driver.AddingMultipleConstraints))
                {
                    // A stored schema may be compound, written with ].[ or with the driver's
                    // NodeClose + "." + NodeOpen; it is split so a requested schema can match its
                    // last part. For example a t.Schema of "sales].[dbo" gives parts "sales" and
                    // "dbo", and a requested schema "dbo" matches.
                    string[] parts = new[] {t.Schema};
                    if (t.Schema.Contains("].["))
                    {
                        parts = t.Schema.Split(new[] {"].["}, StringSplitOptions.RemoveEmptyEntries);
                    } else if (t.Schema.Contains(driver.NodeClose + "." + driver.NodeOpen))
                    {
                        parts = t.Schema.Split(new[] { driver.NodeClose + "." + driver.NodeOpen }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    if (tableLower == fc.StripAliases(t.Name).ToLower())
                    {
                        // An empty requested schema matches any table schema; otherwise it must
                        // equal the last schema part or the whole schema. A connection holding
                        // several matching tables is added once per table, so it counts as several
                        // candidates below.
                        if (string.IsNullOrEmpty(schemaLower) ||
                            schemaLower == parts[parts.Length - 1].ToLower() ||
                            schemaLower == t.Schema.ToLower())
                        {
                            connectionsFound.Add(fc);
                            schemes.Add(t.Schema);
                        }
                    }
                }
            }

            // A single table-based match returns that table's own schema in fixedSchema, replacing
            // what the caller passed; a caller that gave no schema gets it filled in.
            if (connectionsFound.Count == 1)
            {
                fixedSchema = schemes[0];

                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "PickupConnectionByTableName", LogCommand.AddFusionConnectionData, "result1", connectionsFound[0], LogCommand.AddStringValue, "fixedSchema", fixedSchema);
                return connectionsFound[0];
            }
            // Several matches are settled by taking the first candidate from the default
            // connection together with its schema; with no default candidate the table is
            // ambiguous and an exception is raised.
            if (connectionsFound.Count > 1)
            {
                for (int i = 0; i < connectionsFound.Count; i++)
                {
                    FusionConnection c = connectionsFound[i];
                    if (c.IsDefault)
                    {
                        fixedSchema = schemes[i];
                        return c;
                    }
                }
                throw new Exception("Connections conflict for table: " + table);
            }

            // No match at all yields null with an empty fixedSchema; callers treat null as not
            // found rather than as an error.
            fixedSchema = "";
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "PickupConnectionByTableName", LogCommand.AddStringValue, "",
                           "Connection not found");
            return null;
        }

        /// <summary>
        /// Pick ups FusionConnection by entity name
        /// </summary>
        /// <param name="driver">FusionDriver of FusionDriverWCF</param>
        /// <param name="name">An entity name</param>
        /// <param name="fixedEntityName">A fixed entity name or empty string </param>
        /// <returns>FusionConnection instance</returns>
        
        private static FusionConnection PickupConnectionByEntityName(IFusionDriverInternal driver, string name, out string fixedEntityName)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "PickupConnectionByEntityName", LogCommand.AddStringValue, "name", name);
            
            // Starts as the input, so an alias match or a failed lookup leaves the caller's name
            // untouched; only a table-based match below rewrites it.
            fixedEntityName = name;
            string schema;
            // This method only reads the list, so no copy is taken here.
            List<FusionConnection> connectionsFound = PickupConnectionsByEntityNamePart(driver, name);

            if (connectionsFound.Count == 1)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "PickupConnectionByEntityName", LogCommand.AddFusionConnectionData, "connectionsFound[0]", connectionsFound[0]);
                return connectionsFound[0];
            }
            if (connectionsFound.Count > 1)
            {
                // Several alias matches make the entity ambiguous and stop the lookup before any
                // name splitting.
                throw new Exception("Connections conflict for entity: " + name);
            }
            
            FusionConnection result = null;
            // The lower-cased name is split on both the bracketed and the driver-quoted
            // separators, and each part then loses its [ ] " and ` characters, so the parts and
            // the name rebuilt from them are bare lower-case identifiers.
            string[] entityNameParts = DatabaseToolkit.SplitEntityName(name.ToLower(), new[]{"].[", driver.NodeClose + "." + driver.NodeOpen});
            for (int i = 0; i < entityNameParts.Length; i++) {
                entityNameParts[i] = StringToolkit.RemoveSubstrings(entityNameParts[i], new[] {"[", "]", "\"", "`"});
            }
            // dbSchema, tableName and tableSchema hold the parts by position: a leading schema,
            // the table, and a trailing part after the table.
            string dbSchema = "";
            string tableSchema = "";
            string tableName = "";
            // The part count decides the reading: one part is a bare table; two are schema.table,
            // retried as table.trailing if that finds nothing; three are schema.table.trailing;
            // four treat the first two parts as a compound schema. Any other count leaves result
            // null.
            if (entityNameParts.Length == 1){
                tableName = entityNameParts[0];
                result = PickupConnectionByTableName(driver, dbSchema, tableName, out schema);
            }
            else if (entityNameParts.Length == 2){
                dbSchema = entityNameParts[0];
                tableName = entityNameParts[1];
                result = PickupConnectionByTableName(driver, dbSchema, tableName, out schema);
                // When schema.table finds nothing, the parts are reread as table.trailing, such as
                // a table and a column, and searched with no schema. For "orders.id" the first try
                // looks for a table "id" in schema "orders"; the retry looks for table "orders"
                // and keeps "id" as the trailing part, with dbSchema taking whatever schema that
                // search found.
                if (result == null){
                    tableSchema = tableName;
                    tableName = dbSchema;
                    dbSchema = "";
                    result = PickupConnectionByTableName(driver, dbSchema, tableName, out schema);
                    dbSchema = schema;
                }
            }
            else if (entityNameParts.Length == 3){
                tableSchema = entityNameParts[2];
                tableName = entityNameParts[1];
                dbSchema = entityNameParts[0];
                result = PickupConnectionByTableName(driver, dbSchema, tableName, out schema);
            }
            else if (entityNameParts.Length == 4){
                tableSchema = entityNameParts[3];
                tableName = entityNameParts[2];
                // The compound schema is rejoined with ].[ so it can equal a t.Schema stored in
                // that form when PickupConnectionByTableName compares whole schemas.
                dbSchema = entityNameParts[0] + "].[" + entityNameParts[1];
                result = PickupConnectionByTableName(driver, dbSchema, tableName, out schema);
            }

            // On success the name is rebuilt in the driver's quoting, with the connection's alias
            // applied to the table part by AppendAlias. With brackets and parts "dbo", "orders",
            // "id" the result is "[dbo].[" + AppendAlias("orders") + "].[id]".
            if (result != null)
            {
                string prefixedTableName = result.AppendAlias(tableName);
                // The table part is wrapped in NodeOpen and NodeClose only when a schema or
                // trailing part surrounds it; a lone table name stays unquoted.
                if (!string.IsNullOrEmpty(dbSchema) || !string.IsNullOrEmpty(tableSchema))
                {
                    prefixedTableName = driver.NodeOpen + prefixedTableName + driver.NodeClose;
                }
                string prefix = "";
                if (!string.IsNullOrEmpty(dbSchema))
                {
                    prefix = driver.NodeOpen + dbSchema + driver.NodeClose + ".";
                }
                prefix += prefixedTableName;
                if (!string.IsNullOrEmpty(tableSchema))
                {
                    prefix += "." + driver.NodeOpen + tableSchema + driver.NodeClose;
                }
                fixedEntityName = prefix;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "PickupConnectionByEntityName", LogCommand.AddFusionConnectionData, "connectionFound", result);
            return result;
        }

        /// <summary>
        /// Picks up a list of connections used in report
        /// </summary>
        /// <param name="driver">FusionDriver or FusionDriverWCF</param>
        /// <param name="report">A report</param>
        /// <param name="datasourcesAgainstConnections">Check whether ALL datasources of the report belong targetDatabases connections except default connection. If so, we must create virtual join</param>
        /// <returns>A list of connections</returns>
        internal static List<FusionConnection> PickupConnections(IFusionDriverInternal driver, Report report,
                                                                     out Dictionary<string, DataSourceAssignation>
                                                                         datasourcesAgainstConnections)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "PickupConnections", LogCommand.AddReportData, "report", report);
            
            datasourcesAgainstConnections = new Dictionary<string, DataSourceAssignation>();
            string schema;

            // Connections are collected by Alias so each appears once however many of the report's
            // tables it owns; tables that no connection claims are skipped silently.
            Dictionary<string, FusionConnection> result = new Dictionary<string, FusionConnection>();
            foreach (JoinedTable jt in report.JoinedTables)
            {
                FusionConnection fusionConnection = PickupConnectionByTableName(driver, jt.DbTable.Schema,
                                                                                jt.DbTable.Name, out schema);
                if (fusionConnection != null)
                {
                    if (!result.ContainsKey(fusionConnection.Alias))
                    {
                        result.Add(fusionConnection.Alias, fusionConnection);
                    }

                    // Each table's FullName maps to one assignation, first occurrence winning.
                    // Assignations start inactive; PrepareTemporaryTables marks them active once
                    // their data has been copied to the default connection.
                    if (!datasourcesAgainstConnections.ContainsKey(jt.DbTable.FullName))
                    {
                        datasourcesAgainstConnections.Add(jt.DbTable.FullName,
                                                          new DataSourceAssignation(fusionConnection.Alias, jt.DbTable.Schema, jt.DbTable.Name, false));
                    }
                }
            }
            // The parent report set's joined tables are resolved the same way and merged into the
            // same two maps, so a table already seen through the report keeps its first
            // assignation.
            if (!report.ParentReportSetEmpty)
            {
                foreach (JoinedTable jt in report.ParentReportSet.JoinedTables)
                {
                    FusionConnection fusionConnection = PickupConnectionByTableName(driver, jt.DbTable.Schema,
                                                                                    jt.DbTable.Name, out schema);
                    if (fusionConnection != null)
                    {
                        if (!result.ContainsKey(fusionConnection.Alias))
                        {
                            result.Add(fusionConnection.Alias, fusionConnection);
                        }

                        if (!datasourcesAgainstConnections.ContainsKey(jt.DbTable.FullName))
                        {
                            datasourcesAgainstConnections.Add(jt.DbTable.FullName,
                                                              new DataSourceAssignation(fusionConnection.Alias, jt.DbTable.Schema, jt.DbTable.Name, false));
                        }
                    }
                }
            }
            // The generators that call this delegate to element 0, so the first connection
            // collected here is the one that generates SQL when a single query is possible.
            List<FusionConnection> resultList = new List<FusionConnection>();
            foreach(FusionConnection conn in result.Values){
                resultList.Add(conn);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "PickupConnections", LogCommand.AddFusionConnectionListData, "result", resultList);
            return resultList;
        }
        
        /// <summary>
        /// Lists the FullName of every table matching table and schema or, when nameField is given,
        /// of every column with that name in those tables. nameField is compared with lower-case
        /// column names without being lowered here, so it must already be lower case, as
        /// GetPossibleFixedNamesByColumnName supplies it. When several names are found and one came
        /// from the default connection, only that one is returned; otherwise all are returned for
        /// the caller to judge.
        /// </summary>
        private static List<string> GetPossibleFixedNamesByTableName(IFusionDriverInternal driver, string schema, string table, string nameField)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetPossibleFixedNamesByTableName", LogCommand.AddStringValues, new [] {"schema", schema,
                                                                                                                                        "table", table,
                                                                                                                                        "nameField", nameField});
            List <string> result = new List<string>();

            List<FusionConnection> connectionsFound = PickupConnectionsByEntityNamePart(driver, table);
            // Several alias matches are an error here too.
            if (connectionsFound.Count > 1)
            {
                throw new Exception("Connections conflict for table: " + table);
            }

            // Unlike PickupConnectionByTableName, a single alias match only narrows the search to
            // that connection, since the matching table or column still has to be found in it.
            List<FusionConnection> connections = connectionsFound.Count == 1 ? connectionsFound : driver.GetAllConnections();

            string schemaLower = schema.ToLower();
            string tableLower = table.ToLower();
            // Index in result of the latest entry from the default connection; -1 means none was
            // found.
            int defaultId = -1;
            foreach (FusionConnection fc in connections)
            {
                // Each connection strips its own aliases from the requested name, so the same
                // input may compare differently per connection.
                string fixedWord = fc.StripAliases(tableLower);
                // Both branches apply the same schema and name tests; the first reads the
                // lower-case properties SchemaLower, NameWithoutAliasLower and NameLower, the
                // second derives comparable values with StripAliases and ToLower on every
                // comparison.
                if (driver.AddingMultipleConstraints)
                {
                    
                    foreach (Table t in fc.GetAllTables(driver.AddingMultipleConstraints))
                    {
                        // Same compound-schema split as in PickupConnectionByTableName, applied to
                        // the lower-case schema.
                        string[] schemaParts = new[] { t.SchemaLower };
                        if (t.SchemaLower.Contains("].["))
                        {
                            schemaParts = t.SchemaLower.Split(new[] {"].["}, StringSplitOptions.RemoveEmptyEntries);
                        } else if (t.SchemaLower.Contains(driver.NodeClose + "." + driver.NodeOpen))
                        {
                            schemaParts = t.SchemaLower.Split(new[] { driver.NodeClose + "." + driver.NodeOpen }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        if (fixedWord == t.NameWithoutAliasLower)
                        {
                            if (string.IsNullOrEmpty(schemaLower) ||
                                schemaLower == schemaParts[schemaParts.Length - 1] ||
                                schemaLower == t.SchemaLower)
                            {
                                // With no column filter the table itself is the candidate; with
                                // one, every column of the table whose name equals nameField is a
                                // candidate, and the column is attached to its table before its
                                // FullName is taken.
                                if (string.IsNullOrEmpty(nameField))
                                {
                                    result.Add(t.FullName);
                                    if (fc.IsDefault)
                                    {
                                        defaultId = result.Count - 1;
                                    }
                                }
                                else
                                {
                                    foreach (Column c in fc.GetColumns(t, driver.AddingMultipleConstraints))
                                    {
                                        if (c.NameLower == nameField)
                                        {
                                            c.Table = t;
                                            result.Add(c.FullName);
                                            if (fc.IsDefault)
                                            {
                                                defaultId = result.Count - 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }                    
                } else
                {
                    foreach (Table t in fc.GetAllTables(driver.AddingMultipleConstraints))
                    {
                        string[] parts = new[] { t.Schema };
                        if (t.Schema.Contains("].["))
                        {
                            parts = t.Schema.Split(new[] { "].[" }, StringSplitOptions.RemoveEmptyEntries);
                        } else if (t.Schema.Contains(driver.NodeClose + "." + driver.NodeOpen))
                        {
                            parts = t.Schema.Split(new[] { driver.NodeClose + "." + driver.NodeOpen }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        // Same test as the branch above, computed from the raw table name and
                        // schema.
                        if (fixedWord == fc.StripAliases(t.Name).ToLower())
                        {
                            if (string.IsNullOrEmpty(schemaLower) ||
                                schemaLower == parts[parts.Length - 1].ToLower() ||
                                schemaLower == t.Schema.ToLower())
                            {
                                if (string.IsNullOrEmpty(nameField))
                                {
                                    result.Add(t.FullName);
                                    if (fc.IsDefault)
                                    {
                                        defaultId = result.Count - 1;
                                    }
                                }
                                else
                                {
                                    foreach (Column c in fc.GetColumns(t, driver.AddingMultipleConstraints))
                                    {
                                        if (c.Name.ToLower() == nameField)
                                        {
                                            c.Table = t;
                                            result.Add(c.FullName);
                                            if (fc.IsDefault)
                                            {
                                                defaultId = result.Count - 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }                    
                }
            }

            // A single result is returned as it is. For example a bare table name found in three
            // connections, one of them default, gives three names and is cut to the default one;
            // the same name found in two non-default connections stays at two entries and the
            // caller rejects it.
            if (result.Count > 1 && defaultId >= 0)
            {
                string defaultAnswer = result[defaultId];
                result = new List<string> {defaultAnswer};
            }
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetPossibleFixedNamesByTableName", LogCommand.AddStringListBaseDesc, "result", result, true, true);
            return result;
        }
        
        /// <summary>
        /// Splits a table reference into schema and table by its part count and passes them to the
        /// four-argument overload with no column filter; resultCache merges the results and drops
        /// duplicates.
        /// </summary>
        private static List<string> GetPossibleFixedNamesByTableName(IFusionDriverInternal driver, string name)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetPossibleFixedNamesByTableName", LogCommand.AddStringValue, "name", name);
            
            Dictionary<string, int> resultCache = new Dictionary<string, int>();
            
            string nameLower = name.ToLower();
            string schema = "";
            string tableName = "";
            string[] entityNameParts = DatabaseToolkit.SplitEntityName(nameLower,new [] {"].[", driver.NodeClose + "." + driver.NodeOpen});
            // A bare table is looked up at once and tableName is then cleared, so the shared
            // lookup after the if chain runs with schema and table both empty.
            if (entityNameParts.Length == 1)
            {
                tableName = entityNameParts[0].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                foreach (string s in GetPossibleFixedNamesByTableName(driver, schema, tableName, ""))
                {
                    if (!resultCache.ContainsKey(s))
                    {
                        resultCache.Add(s, 0);
                    }
                }
                tableName = "";
            }
            else if (entityNameParts.Length == 2)
            {
                // NodeOpen and NodeClose are removed from each part before lookup, so the
                // comparisons see bare names.
                schema = entityNameParts[0].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                tableName = entityNameParts[1].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
            }
            else if (entityNameParts.Length == 3)
            {
                // Three parts form a compound schema joined with NodeClose + "." + NodeOpen so it
                // can equal a table's whole schema. With brackets, parts "db", "dbo" and "orders"
                // give schema "db].[dbo" and table "orders". Four or more parts set nothing and
                // leave the lookup with empty values.
                schema = entityNameParts[0].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "") + driver.NodeClose +
                         "." + driver.NodeOpen + entityNameParts[1].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                tableName = entityNameParts[2].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
            }
            foreach (string s in GetPossibleFixedNamesByTableName(driver, schema, tableName, ""))
            {
                if (!resultCache.ContainsKey(s))
                {
                    resultCache.Add(s, 0);
                }
            }
            List<string> result = new List<string>();
            foreach (string key in resultCache.Keys)
            {
                result.Add(key);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetPossibleFixedNamesByTableName", LogCommand.AddStringListBaseDesc, "output", result, true, true);
            return result;
        }
        
        /// <summary>
        /// Same shape as the table overload, but the last part is a column name, so each result is
        /// a column FullName. Two parts read as table.column, three as schema.table.column, four as
        /// a compound schema, a table and a column.
        /// </summary>
        private static List<string> GetPossibleFixedNamesByColumnName(IFusionDriverInternal driver, string name)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetPossibleFixedNamesByColumnName", LogCommand.AddStringValue, "name", name);
            
            Dictionary<string, int> resultCache = new Dictionary<string, int>();
            
            string nameLower = name.ToLower();
            string schema = "";
            string tableName = "";
            string columnName = "";
            string[] entityNameParts = DatabaseToolkit.SplitEntityName(nameLower,new [] {"].[", driver.NodeClose + "." + driver.NodeOpen});

            // table.column is looked up at once and its fields are cleared, so the shared lookup
            // below then runs with empty table and column.
            if (entityNameParts.Length == 2)
            {
                tableName = entityNameParts[0].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                columnName = entityNameParts[1].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                // check for table.column
                foreach (string s in GetPossibleFixedNamesByTableName(driver, schema, tableName, columnName))
                {
                    if (!resultCache.ContainsKey(s))
                    {
                        resultCache.Add(s, 0);
                    }
                }
                columnName = "";
                tableName = "";
            }
            else if (entityNameParts.Length == 3)
            {
                // For three parts the first is taken as the schema and compared against the last
                // schema part or the whole schema of each table.
                schema = entityNameParts[0].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                tableName = entityNameParts[1].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                columnName = entityNameParts[2].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
            }
            else if (entityNameParts.Length == 4)
            {
                // Four parts rebuild a compound schema in the driver's quoting, as the three-part
                // table form does.
                schema = entityNameParts[0].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "") + driver.NodeClose +
                         "." + driver.NodeOpen + entityNameParts[1].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                tableName = entityNameParts[2].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
                columnName = entityNameParts[3].Replace(driver.NodeOpen, "").Replace(driver.NodeClose, "");
            }
            foreach (string s in GetPossibleFixedNamesByTableName(driver, schema, tableName, columnName))
            {
                if (!resultCache.ContainsKey(s))
                {
                    resultCache.Add(s, 0);
                }
            }
            List<string> result = new List<string>();
            foreach (string key in resultCache.Keys)
            {
                result.Add(key);
            }
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetPossibleFixedNamesByColumnName", LogCommand.AddStringListBaseDesc, "output", result, true, true);
            return result;
        }

        /// <summary>
        /// Writes the SQL, the count, then each assignation's alias, schema, name and Active flag
        /// with BinaryWriter, Base64-encodes the bytes and prefixes virtualJoinHeader.
        /// ProcessCommand reads the same fields in the same order: a string, an Int32, then three
        /// strings and a bool per entry, so both sides must change together.
        /// BinaryWriter.Write(string) does not accept null, so every alias, schema and name must be
        /// set.
        /// </summary>
        private static string SerializeDatasourcesAssignation(string sql, Dictionary<string, DataSourceAssignation> assignations)
        {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(sql);
                w.Write(assignations.Count);
                foreach (DataSourceAssignation dsa in assignations.Values)
                {
                    w.Write(dsa.ConnectionAlias);
                    w.Write(dsa.TableSchema);
                    w.Write(dsa.TableName);
                    w.Write(dsa.Active);
                }
                w.Close();
                ms.Close();
            }
            // ToArray is taken after the stream was closed; MemoryStream still returns its
            // contents after closing.
            return virtualJoinHeader + Convert.ToBase64String(ms.ToArray());
        }
        
        /// <summary>
        /// For each assignation whose connection is not the default, the whole table is read into a
        /// DataSet through its own connection and injected into the default connection over
        /// directConnection. The temporary table's name and schema are recorded and the assignation
        /// is marked active. Tables that already live on the default connection stay inactive and
        /// are queried in place.
        /// </summary>
        private static void PrepareTemporaryTables(IFusionDriverInternal driver, List<DataSourceAssignation> assignations, IDbConnection directConnection)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "PrepareTemporaryTables", LogCommand.AddDataSourceAssignationListData, "assignations", assignations, LogCommand.AddIDbCommandData, "directConnection", directConnection);

            foreach (DataSourceAssignation datasourceAssignation in assignations)
            {
                FusionConnection conn = driver.GetConnectionByAlias(datasourceAssignation.ConnectionAlias);
                if (!conn.IsDefault)
                {
                    Exception exStoredInvalid;
                    // The connection is asked for the table by its stored schema and its name with
                    // aliases stripped, and reports failure through exStoredInvalid instead of
                    // throwing.
                    DataSet ds = conn.RetrieveDataSet(datasourceAssignation.TableSchema, conn.StripAliases(datasourceAssignation.TableName), out exStoredInvalid);
                    // A failed retrieval stops the whole preparation; assignations handled earlier
                    // in the loop keep their temporary table values.
                    if (exStoredInvalid != null)
                    {
                        throw exStoredInvalid;
                    }

                    string tableSchema;
                    // InjectDataSet returns the temporary table's name and, through the out
                    // parameter, its schema; both are used by ProcessMultipleConnectionsCommand to
                    // rewrite the SQL.
                    datasourceAssignation.LocalTmpTableName = driver.DefaultConnection.InjectDataSet(ds,
                                                                                        directConnection,
                                                                                        out tableSchema);
                    datasourceAssignation.LocalTmpTableSchema = tableSchema;
                    datasourceAssignation.Active = true;
                }
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "PrepareTemporaryTables");
        }
        
        /// <summary>
        /// Plain SQL is routed by the aliases in its text: none sends it to the default connection,
        /// one runs it on that connection, and several run it on the first when CanBeUsedInOneQuery
        /// allows; each of these sets ds and returns that connection. A command carrying
        /// virtualJoinHeader is instead unpacked into sql and assignations and null is returned.
        /// With generateDataSet false no query runs, ds becomes null, and only the return value
        /// shows which path applied.
        /// </summary>
        internal static FusionConnection ProcessCommand(IFusionDriverInternal driver, IDbCommand command, string reportPart, ref DataSet ds, List<DataSourceAssignation> assignations, bool generateDataSet, out string sql)
        {
            sql = "";
            if (!command.CommandText.StartsWith(virtualJoinHeader))
            {
                Exception ex = null;
                List<FusionConnection> connectionsFound = PickupConnectionsByEntityNamePart(driver, command.CommandText);
                // No alias in the text means the SQL targets the default connection; without one
                // there is nothing to run it on.
                if (connectionsFound.Count == 0){                    
                    if (driver.DefaultConnection == null)
                    {
                        throw new Exception("Could not pickup appropriate connection");
                    }
                    connectionsFound.Add(driver.DefaultConnection);
                }
                if (connectionsFound.Count == 1)
                {
                    // Aliases are removed from the command text in place, so the caller's command
                    // carries the stripped SQL afterwards.
                    command.CommandText = connectionsFound[0].StripAliases(command.CommandText);
                    DataSet dataSet = generateDataSet ? connectionsFound[0].GetDataSet(command, reportPart, out ex) : null;
                    if (ex != null)
                    {
                        throw ex;
                    }
                    // Oracle results are marked case-sensitive, so string comparisons inside the
                    // returned DataSet respect case.
                    if (dataSet != null && connectionsFound[0].myType == FusionConnectionType.Oracle)
                    {
                        dataSet.CaseSensitive = true;
                    }

                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "ProcessCommand", LogCommand.AddVariableBaseDesc, "ds3", dataSet, false);
                    ds = dataSet;
                    return connectionsFound[0];
                }
                // Several connections that can share one query have each alias stripped in turn,
                // and the single query then runs on connectionsFound[0].
                if (FusionUtility.CanBeUsedInOneQuery(connectionsFound))
                {
                    foreach(FusionConnection fc in connectionsFound){
                        command.CommandText = fc.StripAliases(command.CommandText);
                    }
                    DataSet dataSet = generateDataSet ? connectionsFound[0].GetDataSet(command, reportPart, out ex) : null;
                    if (ex != null)
                    {
                        throw ex;
                    }

                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "ProcessCommand", LogCommand.AddVariableBaseDesc, "ds2", dataSet, false);
                    ds = dataSet;
                    return connectionsFound[0];
                }
            }
            // Virtual joining runs everything on the default connection, so it is required before
            // the payload is even decoded.
            if (driver.DefaultConnection == null)
            {
                throw new Exception("Default connection must exist for virtual joining functionality");
            }
            // The payload after the header is read in the order SerializeDatasourcesAssignation
            // wrote it; decoded assignations are appended to the caller's list, so the list should
            // arrive empty.
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(command.CommandText.Substring(virtualJoinHeader.Length))))
            using (BinaryReader r = new BinaryReader(ms))
            {
                sql = r.ReadString();
                int assignationsCount = r.ReadInt32();
                for (int i = 0; i < assignationsCount; i++)
                {
                    assignations.Add(new DataSourceAssignation(r.ReadString(), r.ReadString(), r.ReadString(), r.ReadBoolean()));
                }
                r.Close();
                ms.Close();
            }
            // Null tells the caller that ds was not filled and that sql and assignations now hold
            // the virtual join to run.
            return null;
        }

        /// <summary>
        /// Copies remote tables to the default connection, rewrites each quoted schema.table
        /// reference of an active assignation to its temporary table, and points the command at
        /// connection. With brackets, "[dbo].[orders]" becomes "[" + LocalTmpTableSchema + "].[" +
        /// LocalTmpTableName + "]", or just the bracketed temporary name when no temporary schema
        /// was returned.
        /// </summary>
        internal static void ProcessMultipleConnectionsCommand(IFusionDriverInternal driver, IDbCommand command, IDbConnection connection, List<DataSourceAssignation> assignations, string sql)
        {
            // Must run before the replacement loop, which reads the Active flag and temporary
            // names that PrepareTemporaryTables sets.
            PrepareTemporaryTables(driver, assignations, connection);
            foreach (DataSourceAssignation assignation in assignations)
            {
                if (assignation.Active)
                {
                    string prefix = driver.NodeOpen + assignation.LocalTmpTableName + driver.NodeClose;
                    if (!string.IsNullOrEmpty(assignation.LocalTmpTableSchema))
                    {
                        prefix = driver.NodeOpen + assignation.LocalTmpTableSchema + driver.NodeClose + "." + prefix;
                    }
                    // The replacement is an exact, case-sensitive string match, so only references
                    // written exactly as NodeOpen schema NodeClose "." NodeOpen name NodeClose are
                    // redirected; inactive assignations leave their references untouched.
                    sql = sql.Replace(driver.NodeOpen + assignation.TableSchema + driver.NodeClose + "." + driver.NodeOpen + assignation.TableName + driver.NodeClose, prefix);
                }
            }
            // The rewritten SQL runs on the supplied connection, which GetDataSet opens from the
            // default connection.
            command.CommandText = sql;
            command.Connection = connection;
            // To make newly generated sql statement work for PostgreSQL, we need to convert '_INTERNALDOTCHAR_' back to '.'.
            command.CommandText = command.CommandText.Replace("_INTERNALDOTCHAR_", ".");
        }
        
        /// <summary>
        /// Removes each occurrence of aliasToStrip followed by aliasSeparator, matched
        /// case-insensitively, where it starts the string or follows a non-alphanumeric character.
        /// An occurrence preceded by a letter or digit is part of a longer word and is kept. With
        /// alias "crm" and separator "/", "crm/orders join xcrm/t" becomes "orders join xcrm/t".
        /// </summary>
        private static string StripAlias(string s, string aliasToStrip, string aliasSeparator)
        {
            // An empty alias returns s unchanged; otherwise the separator alone would be searched
            // for and removed.
            if (string.IsNullOrEmpty(aliasToStrip)) return s;
            string beforeStr = s;
            // Matching is ordinal on lower-cased copies of both the alias with its separator and
            // the string.
            string aliasToStripLower = (aliasToStrip + aliasSeparator).ToLower();
            int idx = beforeStr.ToLower().IndexOf(aliasToStripLower, StringComparison.Ordinal);
            int aliasStripLength = aliasToStripLower.Length;
            while (idx >= 0)
            {
                // A match at the start or after a character such as a space, dot or bracket is a
                // real alias prefix and is cut out.
                if (idx == 0 || !char.IsLetterOrDigit(beforeStr[idx - 1]))
                {
                    beforeStr = beforeStr.Substring(0, idx) + beforeStr.Substring(idx + aliasStripLength);
                }
                else
                {
                    // A match inside a longer word is swapped for the ##&BADALIAS&## marker so the
                    // next IndexOf, which restarts from the beginning, does not find it again.
                    beforeStr = beforeStr.Substring(0, idx) + "##&BADALIAS&##" + beforeStr.Substring(idx + aliasStripLength);
                }
                idx = beforeStr.ToLower().IndexOf(aliasToStripLower, StringComparison.Ordinal);
            }
            // Markers are turned back into the alias, in the casing given by aliasToStrip, once no
            // further occurrence is left.
            beforeStr = beforeStr.Replace("##&BADALIAS&##", aliasToStrip + aliasSeparator);
            return beforeStr;
        }
        
        /// <summary>
        /// Strips every alias in otherAliases and then myAlias. When myAlias also appears among
        /// otherAliases it has already been stripped in that loop, so the final pass is skipped; a
        /// null otherAliases leaves only myAlias to strip.
        /// </summary>
        internal static string StripAliases(string s, string myAlias, string[] otherAliases, string aliasSeparator)
        {
            string result = s;
            bool conflictWithDefaultConnection = false;
            if (otherAliases != null)
            {
                foreach (string s1 in otherAliases)
                {
                    if (s1 == myAlias)
                    {
                        conflictWithDefaultConnection = true;
                    }
                    result = StripAlias(result, s1, aliasSeparator);
                }
            }
            if (!conflictWithDefaultConnection)
            {
                result = StripAlias(result, myAlias, aliasSeparator);
            }
            return result;
        }
        
        /// <summary>
        /// An empty alias tests the default connection; otherwise alias + "/" is matched with
        /// AliasPresents, and anything but exactly one match reports that the connection could not
        /// be found. A found connection's Test result is returned unchanged.
        /// </summary>
        internal static string TestConnection(IFusionDriverInternal driver, string alias)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "TestConnection", LogCommand.AddStringValue, "alias", alias);
            
            FusionConnection fc = null;
            if (string.IsNullOrEmpty(alias))
            {
                fc = driver.DefaultConnection;
            }
            else
            {
                List<FusionConnection> found = PickupConnectionsByEntityNamePart(driver, alias + "/");
                if (found.Count == 1)
                {
                    fc = found[0];
                }
            }
            if (fc == null)
            {

                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "TestConnection", LogCommand.AddStringValue, "connection", "not found");
                return "Could not find connection";
            }

            string toReturn = fc.Test();
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "TestConnection", LogCommand.AddStringValue, "toReturn", toReturn);
            return toReturn;
        }

        /// <summary>
        /// Rewrites AdHocSettings.VisibleDataSources so its entries name alias-qualified sources.
        /// Each entry is lower-cased, unquoted and stripped of every connection's alias. If some
        /// connection's alias appeared in it, only the last such connection gets its alias applied
        /// back; otherwise the bare name is kept and a copy qualified by each connection's alias is
        /// added. For "dbo.orders" with connections A and B the list keeps "dbo.orders" plus "dbo."
        /// with A's AppendAlias("orders") and "dbo." with B's.
        /// </summary>
        internal static void FixVisibleDatasources(IFusionDriverInternal driver)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "FixVisibleDatasources");
            
            // Its keys collect the new entries and collapse duplicates coming from different
            // original entries.
            Dictionary<string, int> temp = new Dictionary<string, int>();
            foreach (string ds in AdHocSettings.VisibleDataSources)
            {
                string s = StringToolkit.RemoveSubstrings(ds.ToLower(), new[] { "[", "]", "\"", "`" });
                FusionConnection used = null;
                foreach (FusionConnection fc in driver.GetAllConnections())
                {
                    // Each match overwrites used, so with several matching aliases the last
                    // connection in GetAllConnections order wins.
                    if (fc.AliasPresents(s))
                    {
                        used = fc;
                    }
                    // Stripping runs for every connection, matched or not, so later connections
                    // test AliasPresents on the already stripped text.
                    s = fc.StripAliases(s);
                }
                // The bare, alias-free name is kept only for entries that named no connection.
                if (used == null && !temp.ContainsKey(s))
                {
                    temp.Add(s, 0);
                }

                string schema = "";
                // Everything up to and including the last dot becomes the schema prefix:
                // "db.dbo.orders" gives "db.dbo." and "orders".
                if (s.Contains("."))
                {
                    int last = s.LastIndexOf(".", StringComparison.Ordinal) + 1;
                    schema = s.Substring(0, last);
                    s = s.Substring(last);
                }
                if (used == null)
                {
                    foreach (FusionConnection fc in driver.GetAllConnections())
                    {
                        string originalSource = schema + fc.AppendAlias(s);
                        if (!temp.ContainsKey(originalSource))
                        {
                            temp.Add(originalSource, 0);
                        }
                    }
                }
                else
                {
                    string originalSource = schema + used.AppendAlias(s);
                    if (!temp.ContainsKey(originalSource))
                    {
                        temp.Add(originalSource, 0);
                    }
                }
            }
            List<string> toAdd = new List<string>();
            foreach (string s in temp.Keys)
            {
                toAdd.Add(s);
            }
            // The setting is replaced wholesale with the collected keys.
            AdHocSettings.VisibleDataSources = toAdd.ToArray();
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "FixVisibleDatasources");
        }

        /// <summary>
        /// Rebuilds DataSourceCategories from scratch with one category per connection listing the
        /// FullName of each of its tables.
        /// </summary>
        internal static void CreateDatasourcesCategories(IFusionDriverInternal driver)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "CreateDatasourcesCategories");

            AdHocSettings.DataSourceCategories.InnerValues.Clear();
            
            foreach (FusionConnection fc in driver.GetAllConnections())
            {
                List<string> tableNames = new List<string>();
                foreach (Table t in fc.GetAllTables(driver.AddingMultipleConstraints))
                {
                    tableNames.Add(t.FullName);
                }
                string key = fc.Alias;
                // An empty alias becomes "Default". A taken key gets "_1" appended until it is
                // free, so two empty aliases give "Default" and "Default_1", and a third gives
                // "Default_1_1".
                if (string.IsNullOrEmpty(key))
                {
                    key = "Default";
                }
                while (AdHocSettings.DataSourceCategories.InnerValues.ContainsKey(key))
                {
                    key += "_1";
                }
                AdHocSettings.DataSourceCategories.InnerValues.Add(key, tableNames.ToArray());
            }
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "CreateDatasourcesCategories");
        }
        
        /// <summary>
        /// Builds an array of DataBaseInfo categories, each holding the visible data sources that
        /// fall into it and, unless lazy, their fields. Columns that take part in any constraint
        /// are gathered first by lower-cased FullName so their fields can be flagged. Connections
        /// are walked in alias order through a SortedList, whose Add throws on a duplicate or null
        /// key, so aliases must be distinct and non-null.
        /// </summary>
        internal static DataBaseInfo[] GetSchemaInfo(IFusionDriverInternal driver, DatabaseSchema schema, bool useSingleDatabaseForFusionDriver, bool lazy)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetSchemaInfo", LogCommand.AddVariableBaseDesc, "useSingleDatabaseForFusionDriver", useSingleDatabaseForFusionDriver, true);
            
            Dictionary<string, int> constraintTargets = new Dictionary<string, int>();
            foreach (Constraint constraint in GetConstraints(driver, schema))
            {
                if (!constraintTargets.ContainsKey(constraint.ForeignColumn.FullName.ToLower()))
                {
                    constraintTargets.Add(constraint.ForeignColumn.FullName.ToLower(), 0);
                }
                if (!constraintTargets.ContainsKey(constraint.PrimaryColumn.FullName.ToLower()))
                {
                    constraintTargets.Add(constraint.PrimaryColumn.FullName.ToLower(), 0);
                }
            }

            SortedList<string, FusionConnection> connections = new SortedList<string, FusionConnection>();
            foreach (FusionConnection connection in driver.GetAllConnections())
            {
                connections.Add(connection.Alias, connection);
            }
            
            bool viewsOnly = AdHocSettings.ViewsOnly;
            HashSet<string> visibleDataSources = AdHocSettings.VisibleDataSourcesDict;
            string regexToApply = AdHocSettings.TableFilterRegex;
            string savedReportsSchema = "";
            string savedReportsTableName = "";
            bool showAllVirtualDatasources = AdHocSettings.ShowAllVirtualDatasources;
            // The saved-reports table name is split into schema and name so IsTableVisible can
            // compare tables against it; with a different config type both stay empty.
            if (AdHocSettings.AdHocConfig is DatabaseAdHocConfig)
            {
                driver.GetClearSchemaObjectNameProxy(((DatabaseAdHocConfig)AdHocSettings.AdHocConfig).SavedReportsTable, '"', out savedReportsSchema, out savedReportsTableName);
            }
            NameDistinctValueCollection dataSourceAliases = AdHocSettings.DataSourceAliases;
            Dictionary<string, string> datasourcesCategories;
            // Categories are read from schema.Tables under its read lock; the resulting map from
            // table FullName to category is used after the lock is released.
            using (schema.ReadLockTables)
            {
                datasourcesCategories = DatabaseToolkit.GetDatasourcesCategories(schema.Tables.AllValues);
            }
            Dictionary<string, List<DataSourceInfo>> intermediateResult = new Dictionary<string, List<DataSourceInfo>>();
            // The user's permission settings are read once and passed to IsTableVisible for every
            // table.
            bool pickUp = AdHocSettings.CheckUserPermission;
            string userName = AdHocSettings.CurrentUserName;
            bool isAdmin = AdHocSettings.CurrentUserIsAdmin;
            string[] roles = AdHocSettings.CurrentUserRoles;
            foreach (FusionConnection connection in connections.Values)
            {
                // Tables without an explicit category go to one named after their connection's
                // alias, or "Default Database" for an empty alias; same-named categories from
                // different connections merge into one list.
                string defaultCategory = string.IsNullOrEmpty(connection.Alias) ? "Default Database" : connection.Alias;
                foreach (Table t in connection.GetAllTables(driver.AddingMultipleConstraints))
                {
                    // here is condition of table visibility
                    if (ResponseServer.IsTableVisible(t, visibleDataSources, regexToApply,
                                                      savedReportsSchema, savedReportsTableName,
                                                      viewsOnly, showAllVirtualDatasources, pickUp, userName, isAdmin, roles))
                    {
                        string category;
                        if (!datasourcesCategories.TryGetValue(t.FullName, out category))
                        {
                            category = defaultCategory;
                        }
                        List<DataSourceInfo> t2 = null;
                        if (!intermediateResult.TryGetValue(category, out t2))
                        {
                            t2 = new List<DataSourceInfo>();
                            intermediateResult.Add(category, t2);
                        }
                        // The Na value comes from the DataSourceAliases entry for the short name,
                        // then for the full name, then the table's own Name.
                        DataSourceInfo t1 = new DataSourceInfo
                                                    {
                                                        Id = t.FullName,
                                                        Na = dataSourceAliases[t.Name] ?? dataSourceAliases[t.FullName] ?? t.Name
                                                    };
                        if (t.Type == TableType.StoredProcedure)
                        {
                            t1.Ty = "sp";
                            t1.In = "sp.gif";
                        }
                        t2.Add(t1);
                        // When lazy, no columns are fetched and Fs stays null, which saves one
                        // GetColumns call per visible table.
                        if (!lazy)
                        {
                            // get fields
                            Column[] columns = connection.GetColumns(t, driver.AddingMultipleConstraints);
                            t1.Fs = new FieldInfo[columns.Length];
                            int i1 = 0;
                            foreach (Column c in columns)
                            {
                                c.Table = t;
                                t1.Fs[i1] = new FieldInfo();
                                // The constraint set was keyed by lower-cased FullName, so the
                                // lookup lower-cases the column's FullName too.
                                if (constraintTargets.ContainsKey(c.FullName.ToLower()))
                                {
                                    t1.Fs[i1].Cf = true;
                                }
                                t1.Fs[i1].Id = c.FullName;
                                // The internal dot placeholder in column names is turned back into
                                // ".", the same substitution ProcessMultipleConnectionsCommand
                                // makes on SQL.
                                t1.Fs[i1].Na = c.Name.Replace("_INTERNALDOTCHAR_", ".");
                                t1.Fs[i1].Stg = (int)Utility.GetSqlTypeGroup(c.SqlType);
                                i1++;
                            }
                        }
                        else
                        {
                            t1.Fs = null;
                        }
                    }
                }
            }
            // Each category becomes one DataBaseInfo whose Id and Na are both the category name.
            DataBaseInfo[] resultContent = new DataBaseInfo[intermediateResult.Count];
            int i = 0;
            foreach (KeyValuePair<string, List<DataSourceInfo>> de in intermediateResult)
            {
                DataBaseInfo c = new DataBaseInfo
                                     {
                                         Id = de.Key,
                                         Na = de.Key,
                                         Ds = de.Value.ToArray()
                                     };
                resultContent[i] = c;
                i++;
            }

            // revert to original datasource names in DataBaseInfo objects
            foreach (DataBaseInfo dbInfo in resultContent)
            {
                // Within a category, entries whose Na values collide are collected into l: the
                // first holder of a name is added when the second appears and its slot in t is set
                // to null so it is added only once, and every later holder is added directly.
                // Entries with unique names are left alone.
                Dictionary<string, DataSourceInfo> t = new Dictionary<string, DataSourceInfo>();
                List<DataSourceInfo> l = new List<DataSourceInfo>();
                foreach (DataSourceInfo ds in dbInfo.Ds)
                {
                    DataSourceInfo c;
                    if (!t.TryGetValue(ds.Na, out c))
                    {
                        t.Add(ds.Na, ds);
                    } else
                    {
                        if (c != null)
                        {
                            l.Add(c);
                            t[ds.Na] = null;
                        }
                        l.Add(ds);
                    }
                }
                foreach (DataSourceInfo ds in l)
                {
                    // The Id is trimmed of quote characters and spaces and split on the three
                    // quoted separators; the last two parts are joined with a dot. For example Ids
                    // "[dbo].[Orders]" and "[crm].[Orders]" would show as "dbo.Orders" and
                    // "crm.Orders".
                    string[] parts = DatabaseToolkit.SplitEntityName(ds.Id.Trim('[', ']', '"', '`', ' '), new []{"].[", "\".\"", "`.`"});
                    if (parts.Length > 1){
                        ds.Na = parts[parts.Length-2] + "." + parts[parts.Length - 1];
                    }
                }
            }
            // Sorting happens after the names are final, so it sees the disambiguated values.
            driver.SortSchemaInfoContentsProxy(ref resultContent);

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetSchemaInfo", LogCommand.AddArrayBaseDesc, "result", resultContent, false, false);
            return resultContent;
        }
        
        /// <summary>
        /// Builds the combined string once and stores it through the ref parameter, so later calls
        /// with a non-empty value return it without rebuilding.
        /// </summary>
        internal static string FusionCombinedConnectionStrings(IFusionDriverInternal driver, ref string fusionCombinedConnectionStrings)
        {
            if (string.IsNullOrEmpty(fusionCombinedConnectionStrings))
            {
                foreach (FusionConnection connection in driver.GetAllConnections())
                {
                    // Each connection adds the '\a' character, its connection string, '\a' again
                    // and its alias; a closing '\a' follows the last one. Two connections give
                    // "\a" + cs1 + "\a" + alias1 + "\a" + cs2 + "\a" + alias2 + "\a".
                    fusionCombinedConnectionStrings += string.Format("{0}{1}{0}{2}", '\a', connection.GetConnectionString(), connection.Alias);
                }
                fusionCombinedConnectionStrings += '\a';
            }
            return fusionCombinedConnectionStrings;
        }
        
        /// <summary>
        /// Collects all tables of all connections, fills each table's RealColumns, and maintains
        /// DataSourceAliases by alias-stripped, lower-cased short name. A short name seen for the
        /// first time gives its table that stripped name as alias unless one is already set. A
        /// short name seen again removes every alias whose value equals it.
        /// </summary>
        internal static Table[] GetAllTables(IFusionDriverInternal driver)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetTables");
            
            List<Table> tables = new List<Table>();
            Dictionary<string, string> tempAliasesDictionary = new Dictionary<string, string>();
            NameDistinctValueCollection dataSourceAliases = AdHocSettings.DataSourceAliases;
            
            foreach (FusionConnection fc in driver.GetAllConnections())
            {
                foreach (Table t in fc.GetAllTables(driver.AddingMultipleConstraints))
                {
                    // Columns are read through the driver cast to Driver, so the object passed
                    // here must also be a Driver; null columns are skipped.
                    foreach (Column col in ((Driver)driver).GetColumns(t)) {
                        if (col != null) {
                            // this is dirty, but still brings the benefit of pre-populating column names
                            t.RealColumns.Add(col.Name, col);
                        }
                    }
                    tables.Add(t);
                    string key = fc.StripAliases(t.Name).ToLower();
                    if (!tempAliasesDictionary.ContainsKey(key))
                    {
                        tempAliasesDictionary.Add(key, t.FullName);
                        // The stripped name is added only when no alias is set for the full name,
                        // so a configured alias is not overwritten by this step.
                        if (string.IsNullOrEmpty(dataSourceAliases[t.FullName]))
                        {
                            dataSourceAliases.Add(t.FullName, fc.StripAliases(t.Name));
                        }
                    } else
                    {
                        // Nothing is added back after the removal, and because the short name
                        // stays in tempAliasesDictionary any further table with that name repeats
                        // the removal.
                        List<string> toRemove = new List<string>();
                        foreach (string s in dataSourceAliases.AllKeys)
                        {
                            if (dataSourceAliases[s].ToLower() == key)
                            {
                                toRemove.Add(s);
                            }
                        }
                        foreach (string s in toRemove)
                        {
                            dataSourceAliases.Remove(s);
                        }
                    }
                }
            }

            Table[] result = tables.ToArray();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetTables", LogCommand.AddArrayBaseDesc, "toReturn", result, false, false);
            return result;
        }

        /// <summary>
        /// Asks each connection in turn for the table's columns and returns the first non-empty
        /// array.
        /// </summary>
        internal static Column[] GetColumns(IFusionDriverInternal driver, Table table)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetColumns", LogCommand.AddTableData, "table", table, false);

            foreach (FusionConnection fc in driver.GetAllConnections())
            {
                Column[] result = fc.GetColumns(table, driver.AddingMultipleConstraints);
                foreach (var val in result)
                {
                    // A column whose name starts with PARAM_ and has no field alias gets one built
                    // from the rest of the name plus "(Param)": "PARAM_total" gets "total(Param)".
                    if (val.Name.StartsWith("PARAM_") && string.IsNullOrEmpty(AdHocSettings.FieldAliases[val.Name]))
                    {
                        // for OpenEdge stored procedure return params
                        AdHocSettings.FieldAliases[val.Name] = val.Name.Replace("PARAM_","") + "(Param)";
                    }
                }
                if (result.Length != 0)
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetColumns", LogCommand.AddArrayBaseDesc, "columns", result, false, false);
                    return result;
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetColumns", LogCommand.AddStringValue, "return", "empty");
            // An empty array, not null, is returned when no connection knows the table.
            return new Column[0];
        }
        
        /// <summary>
        /// Concatenates every connection's constraints for the schema in connection order, keeping
        /// any duplicates.
        /// </summary>
        internal static Constraint[] GetConstraints(IFusionDriverInternal driver, DatabaseSchema schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetConstraints", LogCommand.AddVariableBaseDesc, "schema", schema, false);

            List<Constraint> l = new List<Constraint>();
            foreach (FusionConnection fc in driver.GetAllConnections())
            {
                l.AddRange(fc.GetConstraints(schema));
            }
            Constraint[] result = l.ToArray();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetConstraints", LogCommand.AddArrayBaseDesc, "toReturn", result, false, false);
            return result;
        }

        internal static StoredProcedure[] GetAllStoredProcedures(IFusionDriverInternal driver)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetStoredProcedures");
            
            List<StoredProcedure> spsToReturn = new List<StoredProcedure>();
            foreach (FusionConnection fc in driver.GetAllConnections())
            {
                Exception exStoredInvalid;
                StoredProcedure[] sps = fc.GetAllStoredProcedures(out exStoredInvalid);
                // The first connection that reports an error aborts the whole call, and procedures
                // already gathered are discarded.
                if (exStoredInvalid != null)
                {
                    throw exStoredInvalid;
                }
                spsToReturn.AddRange(sps);
            }
            StoredProcedure[] result = spsToReturn.ToArray();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetStoredProcedures", LogCommand.AddArrayBaseDesc, "toReturn", result, false, false);
            return result;
        }

        /// <summary>
        /// The connection is chosen from the full procedure name, and the procedure is then
        /// requested from it with that connection's aliases stripped.
        /// </summary>
        internal static Param[] GetParams(IFusionDriverInternal driver, string spFullName)
        {
            string spName;
            FusionConnection fc = PickupConnectionByEntityName(driver, spFullName, out spName);
            if (fc == null)
            {
                throw new Exception(string.Format("Failed to pick fusion connection for {0} to get params list.", spFullName));
            }
            Exception ex;
            Param[] result = fc.GetParams(fc.StripAliases(spFullName), out ex);
            if (ex != null)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Same resolution as GetParams; the connection reports column lookup errors through ex,
        /// which is rethrown.
        /// </summary>
        internal static Column[] GetColumns(IFusionDriverInternal driver, string spFullName)
        {
            string spName;
            FusionConnection fc = PickupConnectionByEntityName(driver, spFullName, out spName);
            if (fc == null)
            {
                throw new Exception(string.Format("Failed to pick fusion connection for {0} to get columns list.", spFullName));
            }
            Exception ex;
            Column[] result = fc.GetColumns(fc.StripAliases(spFullName), out ex);
            if (ex != null)
            {
                throw ex;
            }
            return result;
        }
        
        /// <summary>
        /// Runs only when the tables in dateTimeColumns that resolve to a connection all belong to
        /// one; unresolved tables are ignored. With zero or several connections the method returns
        /// with minDate at DateTime.MaxValue and maxDate at DateTime.MinValue, so minDate greater
        /// than maxDate signals that nothing was computed.
        /// </summary>
        internal static void GetMinMax(IFusionDriverInternal driver, IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate, out DateTime maxDate)
        {
            maxDate = DateTime.MinValue;
            minDate = DateTime.MaxValue;
            // Keyed by alias so several tables from one connection count once.
            Dictionary<string, FusionConnection> targetDatabases = new Dictionary<string, FusionConnection>();
            foreach (string table in dateTimeColumns.Keys)
            {
                string name;
                FusionConnection fc = PickupConnectionByEntityName(driver, table, out name);
                if (fc != null)
                {
                    if (!targetDatabases.ContainsKey(fc.Alias))
                    {
                        targetDatabases.Add(fc.Alias, fc);
                    }
                }
            }
            // if not just one connection, we have no chance to execute query
            if (targetDatabases.Count != 1)
            {
                return;
            }
            // Only one connection can be here, so its values go straight into the out parameters.
            foreach (FusionConnection fc in targetDatabases.Values)
            {
                Exception ex;
                fc.GetMinMax(dateTimeColumns, out minDate, out maxDate, out ex);
                if (ex != null)
                {
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// A name with "/" must match exactly one connection by alias; a name without it goes to
        /// the default connection, and no match or several raise an error. The connection resolves
        /// the alias-free name, and the name returned to the caller gets the alias applied again
        /// through AppendAlias.
        /// </summary>
        internal static void GetFunctionSchemaAndName(IFusionDriverInternal driver, string inName, out string name, out string schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetFunctionSchemaAndName", LogCommand.AddStringValue, "inName", inName);
            
            List<FusionConnection> targetDatabases = new List<FusionConnection>();
            if (inName.Contains("/"))
            {
                targetDatabases = PickupConnectionsByEntityNamePart(driver, inName);
            } else if (driver.DefaultConnection != null)
            {
                targetDatabases.Add(driver.DefaultConnection);
            }

            if (targetDatabases.Count != 1)
            {
                throw new Exception("Failed to find appropriate connection. When FusionDriver is used, extended function name must be specified with connection alias, for example MyConn/Abs unless it is in default connection");
            }
            Exception ex;
            targetDatabases[0].GetFunctionSchemaAndName(targetDatabases[0].StripAliases(inName), out name, out schema, out ex);
            if (ex != null)
            {
                throw ex;
            }
            name = targetDatabases[0].AppendAlias(name);
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetFunctionSchemaAndName", LogCommand.AddStringValue, "name", name, LogCommand.AddStringValue, "schema", schema);
        }

        /// <summary>
        /// Chooses the connection exactly as GetFunctionSchemaAndName does and asks it for the
        /// function's parameters with aliases stripped; isScalar comes straight from that
        /// connection.
        /// </summary>
        internal static SqlObjectParameter[] GetFunctionMetadata(IFusionDriverInternal driver, string name, out bool isScalar) {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetFunctionMetadata", LogCommand.AddStringValue, "name", name);
            
            List<FusionConnection> targetDatabases = new List<FusionConnection>();
            if (name.Contains("/"))
            {
                targetDatabases = PickupConnectionsByEntityNamePart(driver, name);
            } else if (driver.DefaultConnection != null)
            {
                targetDatabases.Add(driver.DefaultConnection);
            }

            if (targetDatabases.Count != 1)
            {
                throw new Exception("Failed to find appropriate connection. When FusionDriver is used, extended function name must be specified with connection alias, for example MyConn/Abs unless it is in default connection: " + name);
            }
            Exception ex;
            SqlObjectParameter[] result = targetDatabases[0].GetFunctionMetadata(targetDatabases[0].StripAliases(name), out isScalar, out ex);
            if (ex != null)
            {
                throw ex;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetFunctionMetadata", LogCommand.AddVariableBaseDesc, "result", result, false);
            return result;
        }

        /// <summary>
        /// Parameterized SQL is required. When the report's tables resolve to one connection, or to
        /// several that CanBeUsedInOneQuery accepts, that first connection builds the SQL:
        /// GenerateSql without parameters, RequestRealSql with them. Otherwise the default
        /// connection must exist and the driver's base generator runs; without parameters its
        /// output is wrapped by SerializeDatasourcesAssignation for GetDataSet to run as a virtual
        /// join, while with parameters the SQL is returned unwrapped.
        /// </summary>
        internal static void GenerateSQL(IFusionDriverInternal driver, ref Report report, bool includeParams, ref string sql, out IList param)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GenerateSQL");
                        
            if (!AdHocSettings.GenerateParameterizedSql)
            {
                throw new Exception("Fusion is incompatible with non-parameterized sql generation.");
            }
            Exception ex;

            Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections;
            // The assignation map filled here is only used when the SQL has to be wrapped for a
            // virtual join.
            List<FusionConnection> targetDatabases = PickupConnections(driver, report, out datasourcesAgainstConnections);
            if (targetDatabases.Count == 1)
            {
                if (!includeParams)
                {
                    targetDatabases[0].GenerateSql(ref report, includeParams, ref sql, out param, out ex);
                } else
                {
                    targetDatabases[0].RequestRealSql(ref report, includeParams, ref sql, out param, out ex);
                }
                if (ex != null)
                {
                    throw ex;
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateSQL", LogCommand.AddStringValue, "", "exit1");
                return;
            }
            if (FusionUtility.CanBeUsedInOneQuery(targetDatabases))
            {
                if (!includeParams)
                {
                    targetDatabases[0].GenerateSql(ref report, includeParams, ref sql, out param, out ex);
                } else
                {
                    targetDatabases[0].RequestRealSql(ref report, includeParams, ref sql, out param, out ex);
                }
                if (ex != null)
                {
                    throw ex;
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateSQL", LogCommand.AddStringValue, "", "exit2");
                return;
            }
            if (driver.DefaultConnection == null)
            {
                throw new Exception("Default connection must exist for virtual joining functionality");
            }           

            if (includeParams)
            {
                driver.BaseGenerateSQL( ref report, includeParams, ref sql, out param);
            }
            else
            {
                // The base generator writes into temp, and only the wrapped form is stored back in
                // sql.
                string temp = sql;
                driver.BaseGenerateSQL( ref report, includeParams, ref temp, out param);
                sql = SerializeDatasourcesAssignation(temp, datasourcesAgainstConnections);
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateSQL");
        }
        
        /// <summary>
        /// Same routing as GenerateSQL, using the totals variants GenerateTotalsSql and
        /// RequestRealTotalsSql on the chosen connection and BaseGenerateTotalsSQL for a virtual
        /// join.
        /// </summary>
        internal static void GenerateTotalsSQL(IFusionDriverInternal driver, ref Report report, bool includeParams, ref string sql, out IList param)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GenerateTotalsSQL");
            
            if (!AdHocSettings.GenerateParameterizedSql)
            {
                throw new Exception("Fusion is incompatible with non-parameterized sql generation.");
            }
            Exception ex;

            Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections;
            List<FusionConnection> targetDatabases = PickupConnections(driver, report, out datasourcesAgainstConnections);
            if (targetDatabases.Count == 1)
            {
                if (!includeParams)
                {
                    targetDatabases[0].GenerateTotalsSql(ref report, includeParams,ref sql, out param, out ex);
                } else
                {
                    targetDatabases[0].RequestRealTotalsSql(ref report, includeParams, ref sql, out param, out ex);
                }
                if (ex != null)
                {
                    throw ex;
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateTotalsSQL", LogCommand.AddStringValue, "", "exit1");
                return;
            }
            if (FusionUtility.CanBeUsedInOneQuery(targetDatabases))
            {
                if (!includeParams)
                {
                    targetDatabases[0].GenerateTotalsSql(ref report, includeParams,ref sql, out param, out ex);
                } else
                {
                    targetDatabases[0].RequestRealTotalsSql(ref report, includeParams, ref sql, out param, out ex);
                }
                if (ex != null)
                {
                    throw ex;
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateTotalsSQL", LogCommand.AddStringValue, "", "exit2");
                return;
            }
            // As in GenerateSQL, only the parameterless result is wrapped with the assignation
            // map.
            if (driver.DefaultConnection == null)
            {
                throw new Exception("Default connection must exist for virtual joining functionality");
            }

            if (includeParams)
            {
                driver.BaseGenerateTotalsSQL( ref report, includeParams, ref sql, out param);
            }
            else
            {
                string temp = sql;
                driver.BaseGenerateTotalsSQL( ref report, includeParams, ref temp, out param);
                sql = SerializeDatasourcesAssignation(temp, datasourcesAgainstConnections);
            }
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateTotalsSQL");
        }

        /// <summary>
        /// Same routing as GenerateSQL, but a command produced by the base generator always has its
        /// text wrapped for a virtual join; grandTotalCommand is passed through unchanged. A
        /// wrapped command can only be run through GetDataSet or GetDataTable, which recognise the
        /// header.
        /// </summary>
        internal static IDbCommand GenerateCommand(IFusionDriverInternal driver, ref Report report, bool grandTotalCommand)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GenerateCommand");
             
            if (!AdHocSettings.GenerateParameterizedSql)
            {
                throw new Exception("Fusion is incompatible with non-parameterized sql generation.");
            }
            Exception ex;

            Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections;
            List<FusionConnection> targetDatabases = PickupConnections(driver, report, out datasourcesAgainstConnections);
            if (targetDatabases.Count == 1)
            {
                IDbCommand result = targetDatabases[0].GenerateCommand(ref report, grandTotalCommand, out ex);
                if (ex != null)
                {
                    throw ex;
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateCommand", LogCommand.AddStringValue, "", "exit1");
                return result;
            }
            if (FusionUtility.CanBeUsedInOneQuery(targetDatabases))
            {
                IDbCommand result = targetDatabases[0].GenerateCommand(ref report, grandTotalCommand, out ex);
                if (ex != null)
                {
                    throw ex;
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateCommand", LogCommand.AddStringValue, "", "exit2");
                return result;
            }
            if (driver.DefaultConnection == null)
            {
                throw new Exception("Default connection must exist for virtual joining functionality");
            }

            IDbCommand toReturn = driver.BaseGenerateCommand(ref report, grandTotalCommand);
            // Only the CommandText is replaced; the command's other settings from the base
            // generator are kept.
            toReturn.CommandText = SerializeDatasourcesAssignation(toReturn.CommandText, datasourcesAgainstConnections);

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateCommand", LogCommand.AddStringValue, "", "exit3");
            return toReturn;
        }

        /// <summary>
        /// Same routing as GenerateCommand for totals commands, with firstIgnored passed through to
        /// whichever generator runs.
        /// </summary>
        internal static IDbCommand GenerateTotalsCommand(IFusionDriverInternal driver, ref Report report, int firstIgnored)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GenerateTotalsCommand");
            
            if (!AdHocSettings.GenerateParameterizedSql)
            {
                throw new Exception("Fusion is incompatible with non-parameterized sql generation.");
            }
            Exception ex;

            Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections;
            List<FusionConnection> targetDatabases = PickupConnections(driver, report, out datasourcesAgainstConnections);
            if (targetDatabases.Count == 1)
            {
                IDbCommand result = targetDatabases[0].GenerateTotalsCommand(ref report, firstIgnored, out ex);
                if (ex != null)
                {
                    throw ex;
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateTotalsCommand", LogCommand.AddStringValue, "", "exit1");
                return result;
            }
            if (FusionUtility.CanBeUsedInOneQuery(targetDatabases))
            {
                IDbCommand result = targetDatabases[0].GenerateTotalsCommand(ref report, firstIgnored, out ex);
                if (ex != null)
                {
                    throw ex;
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateTotalsCommand", LogCommand.AddStringValue, "", "exit2");
                return result;
            }
            if (driver.DefaultConnection == null)
            {
                throw new Exception("Default connection must exist for virtual joining functionality");
            }

            IDbCommand toReturn = driver.BaseGenerateTotalsCommand(ref report, firstIgnored);
            toReturn.CommandText = SerializeDatasourcesAssignation(toReturn.CommandText, datasourcesAgainstConnections);
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GenerateTotalsCommand");
            return toReturn;
        }
       
        /// <summary>
        /// ProcessCommand either runs the command on one connection and fills ds, or leaves ds null
        /// after unpacking a virtual join into sql and assignations. In the second case a direct
        /// connection to the default database is opened, remote tables are copied into it, the SQL
        /// is rewritten and executed there, descriptions are restored for the report part, and the
        /// config post-processes the result.
        /// </summary>
        internal static DataSet GetDataSet(IFusionDriverInternal driver, IDbCommand command, string reportPart)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetDataSet", LogCommand.AddStringValue, "reportPart", reportPart, LogCommand.AddIDbCommandData,"command", command);

            DataSet ds = null;

            List<DataSourceAssignation> assignations = new List<DataSourceAssignation>();
            string sql;
            ProcessCommand(driver, command, reportPart, ref ds, assignations, true, out sql);
            // A DataSet filled by a single connection is returned directly, without the
            // description restore and ProcessDataSet steps applied below.
            if (ds != null)
            {
                return ds;
            }

            ds = new DataSet();
            // The direct connection stays open across table injection and the query, so the
            // temporary tables created by PrepareTemporaryTables are used on that same connection.
            using (IDbConnection directConnection = driver.DefaultConnection.GetDirectConnection())
            {
                directConnection.Open();
                
                ProcessMultipleConnectionsCommand(driver, command, directConnection, assignations, sql);

                SqlToolkit.FillAndDispose(driver.CreateDataAdapterProxy(command), ds);
                directConnection.Close();

                // Descriptions are restored only when a table came back and the current report set
                // holds the named report with at least one field.
                if (ds.Tables.Count > 0 && AdHocContext.CurrentReportSet != null && AdHocContext.CurrentReportSet.Reports[reportPart] != null && AdHocContext.CurrentReportSet.Reports[reportPart].Fields.Count > 0)
                {
                    AdHocContext.CurrentReportSet.Reports[reportPart].RestoreDescriptions(ds.Tables[0]);
                }

                AdHocSettings.AdHocConfig.ProcessDataSet(ds, reportPart);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetDataSet", LogCommand.AddVariableBaseDesc, "ds", ds, false);
            return ds;
        }
        
        /// <summary>
        /// Repeats ProcessCommand's plain-SQL routing so a single connection can build the table
        /// with its own GetDataTable, which receives the report. Any other command goes through
        /// GetDataSet with the report's name, or an empty part name when report is null, and the
        /// first table of the result is returned.
        /// </summary>
        internal static DataTable GetDataTable(IFusionDriverInternal driver, Report report, IDbCommand command)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "GetDataTable", LogCommand.AddIDbCommandData, "command", command, LogCommand.AddReportData, "report", report);
            
            if (!command.CommandText.StartsWith(virtualJoinHeader))
            {
                List<FusionConnection> connectionsFound = PickupConnectionsByEntityNamePart(driver, command.CommandText);
                if (connectionsFound.Count == 0)
                {
                    if (driver.DefaultConnection == null)
                    {
                        throw new Exception("Could not pickup appropriate connection");
                    }
                    connectionsFound.Add(driver.DefaultConnection);
                }
                if (connectionsFound.Count == 1)
                {
                    // As in ProcessCommand, aliases are removed from the caller's command text in
                    // place.
                    command.CommandText = connectionsFound[0].StripAliases(command.CommandText);
                    Exception ex;
                    DataTable dataTable = connectionsFound[0].GetDataTable(report, command, out ex);
                    if (ex != null)
                    {
                        throw ex;
                    }
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetDataTable", LogCommand.AddVariableBaseDesc, "dt3", dataTable, false);
                    return dataTable;
                }
                if (FusionUtility.CanBeUsedInOneQuery(connectionsFound))
                {
                    foreach(FusionConnection fc in connectionsFound){
                        command.CommandText = fc.StripAliases(command.CommandText);
                    }
                    Exception ex;
                    DataTable dataTable = connectionsFound[0].GetDataTable(report, command, out ex);
                    if (ex != null)
                    {
                        throw ex;
                    }
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetDataTable", LogCommand.AddVariableBaseDesc, "dt2", dataTable, false);
                    return dataTable;
                }
            }

            // GetDataSet repeats the header test itself, so a virtual-join command reaches
            // PrepareTemporaryTables through it.
            DataTable result = GetDataSet(driver, command, report == null ? "" : report.Name).Tables[0];

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "GetDataTable", LogCommand.AddVariableBaseDesc, "dt", result, false);
            return result;
        }
        
        /// <summary>
        /// Both columns must resolve to a connection. Each name rebuilt by
        /// PickupConnectionByEntityName is then reduced to exactly one qualified column by
        /// GetPossibleFixedNamesByColumnName, unless it contains "*", in which case it is passed on
        /// as is. Zero or several candidates raise an error asking for a fully qualified name. For
        /// example "orders.id" matching tables in two non-default connections is rejected, while a
        /// match that includes the default connection keeps only that one.
        /// </summary>
        internal static void AddConstraint(IFusionDriverInternal driver, string primaryColumn, string foreignColumn, DatabaseSchema schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "AddConstraint", LogCommand.AddStringValues, new [] {"primaryColumn", primaryColumn, "foreignColumn", foreignColumn});

            string primaryName;
            FusionConnection primaryConnection = PickupConnectionByEntityName(driver, primaryColumn, out primaryName);
            string foreignName;
            FusionConnection foreignConnection = PickupConnectionByEntityName(driver, foreignColumn, out foreignName);
            if (primaryConnection == null)
            {
                throw new Exception("Could not find connection for \"" + primaryColumn + "\"" );
            }
            if (foreignConnection == null)
            {
                throw new Exception("Could not find connection for \"" + foreignColumn + "\"");
            }

            List<string> primaryVariants = new List<string>();
            if (!primaryName.Contains("*"))
            {
                primaryVariants = GetPossibleFixedNamesByColumnName(driver, primaryName);
            } else
            {
                primaryVariants.Add(primaryName);
            }
            if (primaryVariants.Count != 1)
            {
                throw new Exception("Could not recognize " + primaryColumn + ". Use fully qualified name for it.");
            }

            List<string> foreignVariants = new List<string>();
            if (!foreignName.Contains("*"))
            {
                foreignVariants = GetPossibleFixedNamesByColumnName(driver, foreignName);
            } else
            {
                foreignVariants.Add(foreignName);
            }
            if (foreignVariants.Count != 1)
            {
                throw new Exception("Could not recognize " + foreignColumn + ". Use fully qualified name for it.");
            }

            // The base method receives the resolved, fully qualified names rather than the
            // caller's strings.
            driver.BaseAddConstraint(primaryVariants[0], foreignVariants[0], schema);
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "AddConstraint", LogCommand.AddStringValues, new [] {"primaryVariants0", primaryVariants[0], "foreignVariants0", foreignVariants[0]});
        }
        
        /// <summary>
        /// Same resolution as AddConstraint, except that the "*" test looks at the caller's
        /// original strings and such a string is passed on unchanged instead of the rebuilt name.
        /// The result is whatever BaseRemoveConstraint returns.
        /// </summary>
        internal static bool RemoveConstraint(IFusionDriverInternal driver, string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, DatabaseSchema schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "RemoveConstraint", LogCommand.AddStringValues, new [] {"fullyQualifiedPrimaryColumn", fullyQualifiedPrimaryColumn, "fullyQualifiedForeignColumn", fullyQualifiedForeignColumn});

            string primaryName;
            FusionConnection primaryConnection = PickupConnectionByEntityName(driver, fullyQualifiedPrimaryColumn, out primaryName);
            string foreignName;
            FusionConnection foreignConnection = PickupConnectionByEntityName(driver, fullyQualifiedForeignColumn, out foreignName);
            if (primaryConnection == null)
            {
                throw new Exception("Could not find connection for \"" + fullyQualifiedPrimaryColumn + "\"");
            }
            if (foreignConnection == null)
            {
                throw new Exception("Could not find connection for \"" + fullyQualifiedForeignColumn + "\"");
            }
            
            List<string> primaryVariants = new List<string>();
            if (!fullyQualifiedPrimaryColumn.Contains("*"))
            {
                primaryVariants = GetPossibleFixedNamesByColumnName(driver, primaryName);
            } else
            {
                primaryVariants.Add(fullyQualifiedPrimaryColumn);
            }
            if (primaryVariants.Count != 1)
            {
                throw new Exception("Could not recognize " + fullyQualifiedPrimaryColumn + ". Use fully qualified name for it.");
            }

            List<string> foreignVariants = new List<string>();
            if (!fullyQualifiedForeignColumn.Contains("*"))
            {
                foreignVariants = GetPossibleFixedNamesByColumnName(driver, foreignName);
            } else
            {
                foreignVariants.Add(fullyQualifiedForeignColumn);
            }
            if (foreignVariants.Count != 1)
            {
                throw new Exception("Could not recognize " + fullyQualifiedForeignColumn + ". Use fully qualified name for it.");
            }
            bool toReturn = driver.BaseRemoveConstraint(primaryVariants[0], foreignVariants[0], schema);
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "RemoveConstraint", LogCommand.AddStringValues, new [] {"primaryVariants0", primaryVariants[0], "foreignVariants0", foreignVariants[0]}, LogCommand.AddVariableBaseDesc, "toReturn", toReturn, true);
            return toReturn;
        }
        
        /// <summary>
        /// Resolves each table to a connection, then to exactly one qualified table name through
        /// GetPossibleFixedNamesByTableName, with no "*" shortcut, before passing both names to
        /// BaseAddForcedLeftJoin.
        /// </summary>
        internal static void AddForcedLeftJoin(IFusionDriverInternal driver, string primaryTable, string foreignTable)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "AddForcedLeftJoin", LogCommand.AddStringValues, new [] {"primaryTable", primaryTable, "foreignTable", foreignTable});
            
            string primaryName;
            FusionConnection primaryConnection = PickupConnectionByEntityName(driver, primaryTable, out primaryName);
            string foreignName;
            FusionConnection foreignConnection = PickupConnectionByEntityName(driver, foreignTable, out foreignName);
            if (primaryConnection == null)
            {
                throw new Exception("Could not find connection for \"" + primaryTable + "\"");
            }
            if (foreignConnection == null)
            {
                throw new Exception("Could not find connection for \"" + foreignTable + "\"");
            }           

            // The rebuilt name from PickupConnectionByEntityName is split again by part count;
            // zero or several variants are rejected with a request for a fully qualified name.
            List<string> primaryVariants = GetPossibleFixedNamesByTableName(driver, primaryName);
            if (primaryVariants.Count != 1)
            {
                throw new Exception("Could not recognize " + primaryTable + ". Use fully qualified name for it.");
            }
            List<string> foreignVariants = GetPossibleFixedNamesByTableName(driver, foreignName);
            if (foreignVariants.Count != 1)
            {
                throw new Exception("Could not recognize " + foreignTable + ". Use fully qualified name for it.");
            }

            driver.BaseAddForcedLeftJoin(primaryVariants[0], foreignVariants[0]);
            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "AddForcedLeftJoin", LogCommand.AddStringValues, new [] {"primaryVariants0", primaryVariants[0], "foreignVariants0", foreignVariants[0]});
        }
        
        /// <summary>
        /// Single-table form of the forced left join, resolving the one name the same way as the
        /// two-table overload.
        /// </summary>
        internal static void AddForcedLeftJoin(IFusionDriverInternal driver, string table)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriverRoutines", "AddForcedLeftJoin", LogCommand.AddStringValues, new [] {"table", table});

            string name;
            FusionConnection connection = PickupConnectionByEntityName(driver, table, out name);
            if (connection == null)
            {
                throw new Exception("Could not find connection for \"" + table + "\"");
            }

            List<string> variants = GetPossibleFixedNamesByTableName(driver, name);
            if (variants.Count != 1)
            {
                throw new Exception("Could not recognize " + table + ". Use fully qualified name for it.");
            }

            driver.BaseAddForcedLeftJoin(variants[0]);

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriverRoutines", "AddForcedLeftJoin", LogCommand.AddStringValues, new [] {"variants0", variants[0]});
        }
    }
}
