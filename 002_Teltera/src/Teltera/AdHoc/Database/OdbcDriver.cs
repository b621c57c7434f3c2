/*
 * Implements the generic ODBC database driver on top of System.Data.Odbc. It builds connections,
 * commands, adapters and parameters, and reads tables, views and columns from the ODBC schema
 * collections. Metadata comes from GetSchema on a freshly opened connection that is disposed right
 * after, while the CheckTable hook lets derived drivers filter schema rows. Stored-procedure
 * metadata is not read, and types are mapped through the base class maps that the constructor
 * fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Exceptions;

namespace Teltera.AdHoc.Database
{
    [Serializable]
    public abstract class OdbcDriver : Driver
    {
        /// <summary>
        /// No version is detected for generic ODBC, so this returns null.
        /// </summary>
        public override Version DetectVersion()
        {
            return null;
        }

        /// <summary>
        /// Object names are returned unchanged, with no quoting removed.
        /// </summary>
        protected override string GetClearSchemaObjectName(string obj)
        {
            return obj;
        }

        protected override IDbConnection CreateConnectionRW()
        {
            // When no separate read-write connection string is set, the regular connection is used
            // for writing too.
            if (string.IsNullOrEmpty(ConnectionStringRW))
            {
                return CreateConnection();
            }
            return new OdbcConnection(ConnectionStringRW);
        }

        public override IDbConnection CreateConnection()
        {
            var connStr = ConnectionString;
            if (string.IsNullOrEmpty(connStr))
            {
                   // A null or empty connection string throws, with a message looked up by key in
                   // ManagedResources.
                   throw new NullReferenceException(Teltera.AdHoc.ManagedResources.Instance["ConnectionIsNullSetConnectionStringInWebconfigOrAdHocDriverConnectionString"]);
            }
            return new OdbcConnection(connStr);
        }

        public override IDbDataAdapter CreateDataAdapter(IDbCommand command)
        {
            // The command must be an OdbcCommand, otherwise the cast throws InvalidCastException.
            return new OdbcDataAdapter((OdbcCommand)command);
        }

        public override IDbCommand CreateCommand(string sql)
        {
            OdbcCommand command = new OdbcCommand(sql);
            command.CommandTimeout = this.CmdTimeout;
            return command;
        }

        /// <summary>
        /// This is a hook for derived drivers to reject schema rows. Here every table and view row
        /// is accepted.
        /// </summary>
        protected virtual bool CheckTable(DataRow row)
        {
            return true;
        }

        protected override List<Table> PullTablesFromDb(List<string> toPullNoAlias, HashSet<String> addedDatasources)
        {
            DataTable tables;
            DataTable views;
            // The connection is only used to fetch the Tables and Views collections and is
            // disposed before processing.
            using (OdbcConnection con = (OdbcConnection)this.ConnectionOpened)
            {
                tables = con.GetSchema("Tables");
                views = con.GetSchema("Views");
            }

            List<Table> allTables = new List<Table>();

            foreach (DataRow table in tables.Rows)
            {
                if (table["TABLE_TYPE"] == null)
                {//sometimes TABLE_TYPE is empty.
                    continue;
                }
                // Rows typed "SYSTEM TABLE" are skipped. View rows below get no such filter.
                if (table["TABLE_TYPE"].ToString() == "SYSTEM TABLE")
                    continue;

                if (!CheckTable(table))
                    continue;

                Table curTable = new Table(table["TABLE_NAME"].ToString(), table["TABLE_SCHEM"].ToString());
                string fullName = curTable.FullName;
                // addedDatasources is shared with the caller and across both loops, so a name
                // already seen, even from another source, is skipped and never queried for
                // columns.
                if (addedDatasources.Contains(fullName))
                {
                    continue;
                }
                // The new table has no columns yet, so GetColumns queries the database for them.
                Column[] columns = this.GetColumns(curTable);

                foreach (Column column in columns)
                {
                    // Null entries are skipped, and each column is keyed by its name.
                    if (column != null)
                        curTable.RealColumns.Add(column.Name, column);
                }

                allTables.Add(curTable);
                addedDatasources.Add(fullName);
                
            }


            foreach (DataRow psView in views.Rows)
            {
                if (!CheckTable(psView))
                    continue;

                Table table = new Table(psView["TABLE_NAME"].ToString(), psView["TABLE_SCHEM"].ToString());
                // Views go into the same list as tables and differ only in Type.
                table.Type = TableType.View;

                string fullName = table.FullName;
                if (addedDatasources.Contains(fullName))
                {
                    continue;
                }
                Column[] columns = this.GetColumns(table);

                foreach (Column column in columns)
                {
                    if (column != null)
                        table.RealColumns.Add(column.Name, column);
                }

                allTables.Add(table);
                addedDatasources.Add(fullName);
                
            }
            return allTables;
        }

        public override bool ContainsTableName(string name)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "OdbcDriver", "ContainsTableName",
                LogCommand.AddStringValue, "name", name);
            DataTable tables;
            using (OdbcConnection con = (OdbcConnection)this.ConnectionOpened)
            {
                tables = con.GetSchema("Tables");
            }
            foreach (DataRow table in tables.Rows)
            {
                if (table["TABLE_TYPE"] == null)
                {//sometimes TABLE_TYPE is empty.
                    continue;
                }
                if (table["TABLE_TYPE"].ToString() == "SYSTEM TABLE")
                    continue;

                if (!this.CheckTable(table))
                    continue;

                // The comparison ignores case and checks only TABLE_NAME, not the schema, and
                // views are not searched.
                if (table["TABLE_NAME"].ToString().ToUpperInvariant() == name.ToUpperInvariant()){
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "OdbcDriver", "ContainsTableName",
                        LogCommand.AddStringValue, "return", "true");
                    return true;
                }
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "OdbcDriver", "ContainsTableName",
                LogCommand.AddStringValue, "return", "false");
            return false;
        }

        public override Column[] GetColumns(Table table)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "OdbcDriver", "GetColumns",
                LogCommand.AddTableData, "table", table, false);
            ArrayList toReturn = new ArrayList();

            // A table that already has columns reuses them without opening a connection.
            if (table.RealColumns.Count > 0)
            {
                toReturn.AddRange(table.RealColumns);
            }
            else
            {
                // The restrictions are catalog (any), schema and table name, so only that table's
                // columns are returned.
                string[] columnRestrictions = new string[] { null, table.Schema, table.Name };

                DataTable columns;
                using (OdbcConnection conn = (OdbcConnection)this.ConnectionOpened)
                {
                    columns = conn.GetSchema("Columns", columnRestrictions);
                }
                
                foreach (DataRow columnRow in columns.Rows)
                {
                    // Each native TYPE_NAME is mapped through GetSqlTypeByDbType, which falls back
                    // for unknown names.
                    SqlType sqlType = this.GetSqlTypeByDbType(columnRow["TYPE_NAME"].ToString());
                    Column column = new Column(columnRow["COLUMN_NAME"].ToString(), sqlType);
                    toReturn.Add(column);
                }
            }
            var result = (Column[])toReturn.ToArray(typeof(Column));
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "OdbcDriver", "GetColumns",
                LogCommand.AddArrayBaseDesc, "toReturn", result, false, false);
            return result;
        }

        public override Param[] GetParams(StoredProcedure storedProcedure)
        {
            // No parameter or column metadata is read for stored procedures, and both methods
            // return empty arrays.
            return new Param[] { };
        }

        public override Column[] GetColumns(StoredProcedure storedProcedure)
        {
            return new Column[] { };
        }

        public override SqlType GetSqlTypeByDbType(string dbType)
        {
            if (NativeToInternalTypesMap.ContainsKey(dbType))
            {
                return (SqlType)NativeToInternalTypesMap[dbType];
            }
            // Native type names missing from the map resolve to the map's fallback entry. The
            // lookup is exact, so case must match.
            return (SqlType)NativeToInternalTypesMap["fallback for a nonexistent type"];
        }

        public override string ParameterName(string name)
        {
            // ODBC uses positional "?" markers, so every name maps to the same placeholder.
            return "?";
        }

        protected override string CheckParameterName(string name)
        {
            return ParameterName(name);
        }

        public override IDataParameter CreateParameter(string name, object value)
        {
            // DbType.Object means no explicit type, so the provider infers one from the value.
            return CreateParameter(name, value, DbType.Object);
        }

        public override IDataParameter CreateParameter(string name, object value, DbType originalType)
        {
            if (name == null)
            {
                // A null name becomes a random 32-character hex string from a Guid with the dashes
                // removed.
                name = Guid.NewGuid().ToString().Replace("-", "");
            }
            if (!name.StartsWith("@"))
            {
                name = "@" + name;
            }
            switch (originalType)
            {
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.Date:
                    // For date types, a null value or one that prints as "" is sent as DBNull.
                    if (value == null || value.ToString() == "")
                    {
                        value = DBNull.Value;
                    }
                    break;
            }

            OdbcParameter toReturn = new OdbcParameter(name, value);
            // An explicit type overrides the one inferred from the value.
            if (originalType != DbType.Object)
            {
                toReturn.DbType = originalType;
            }
            if (toReturn.DbType == DbType.String || toReturn.DbType == DbType.AnsiString)
            {
                if (!(value is DBNull) && value != null)
                {
                    // A string's size is set to its current length, so "abc" gives Size 3.
                    toReturn.Size = value.ToString().Length;
                }
            }
            // for some databases like MySql, char and varchar field does not support unicode
            if (AdHocSettings.OmitUnicodeFlagForCharParameters)
            {
                // Setting DbType may leave OdbcType as NChar or NVarChar. When the setting is on,
                // these are narrowed to Char and VarChar.
                if (toReturn.OdbcType == OdbcType.NChar)
                {
                    toReturn.OdbcType = OdbcType.Char;
                }
                if (toReturn.OdbcType == OdbcType.NVarChar)
                {
                    toReturn.OdbcType = OdbcType.VarChar;
                }
            }
            return toReturn;
        }

        public override string GetConcatStringsExpression(string expression1, string expression2)
        {
            // A null expression leaves a "{0}" or "{1}" slot to fill later. For example, ("a",
            // null) gives "a + {0}", and (null, null) gives "{0} + {1}".
            if (expression1 == null && expression2 == null)
            {
                return string.Format("{0} + {1}", "{0}", "{1}");
            }
            if (expression1 == null)
            {
                return string.Format("{0} + {1}", "{0}", expression2);
            }
            if (expression2 == null)
            {
                return string.Format("{0} + {1}", expression1, "{0}");
            }
            return string.Format("{0} + {1}", expression1, expression2);
        }

        public override string AsForTables
        {
            // The table alias keyword is "AS".
            get { return "" + "AS"; }
        }

        public override IDataReader GetDataReader(IDbCommand command)
        {
            // close connection after reading is finished due to smaller max connections allowed on some DBs
            IDbConnection con = null;
            try
            {
                con = this.ConnectionOpened;
                command.Connection = con;
                command.CommandTimeout = this.CmdTimeout;
                // CloseConnection ties the connection's lifetime to the reader, so disposing the
                // reader closes the connection.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (OdbcException exc)
            {
                Log.WriteError(Log.AddIDbCommandData("command", command), exc);
                // Only OdbcException is caught here. The connection is disposed, because no reader
                // will close it, and the error is logged and rethrown as AdHocDatabaseException.
                if (con != null)
                {
                    con.Dispose();
                }
                throw new AdHocDatabaseException(exc.Message, exc);
            }
        }

        /// <summary>
        /// A null connection string is passed to the base constructor, so ConnectionString must be
        /// set later before CreateConnection is called.
        /// </summary>
        public OdbcDriver() : this(null) { }
        public OdbcDriver(string newConnectionString)
            : base(newConnectionString)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "OdbcDriver", "OdbcDriver_con",
                LogCommand.AddStringValue, "newConnectionString", Utility.ConcealString(newConnectionString));

            // CLR types map to DbType values. Decimal maps to Double, and the unsigned types map
            // to signed types: UInt16 to Int32, and both UInt32 and UInt64 to Int64.
            this.TypeToDbTypeMap = new Dictionary<Type, DbType>();
            this.TypeToDbTypeMap.Add(typeof(string), DbType.String);
            this.TypeToDbTypeMap.Add(typeof(byte[]), DbType.Binary);
            this.TypeToDbTypeMap.Add(typeof(bool), DbType.Boolean);
            this.TypeToDbTypeMap.Add(typeof(byte), DbType.Byte);
            this.TypeToDbTypeMap.Add(typeof(DateTime), DbType.DateTime);
            this.TypeToDbTypeMap.Add(typeof(double), DbType.Double);
            this.TypeToDbTypeMap.Add(typeof(float), DbType.Single);
            this.TypeToDbTypeMap.Add(typeof(Guid), DbType.Guid);
            this.TypeToDbTypeMap.Add(typeof(short), DbType.Int16);
            this.TypeToDbTypeMap.Add(typeof(int), DbType.Int32);
            this.TypeToDbTypeMap.Add(typeof(long), DbType.Int64);
            this.TypeToDbTypeMap.Add(typeof(sbyte), DbType.SByte);
            this.TypeToDbTypeMap.Add(typeof(decimal), DbType.Double);
            this.TypeToDbTypeMap.Add(typeof(UInt16), DbType.Int32);
            this.TypeToDbTypeMap.Add(typeof(UInt32), DbType.Int64);
            this.TypeToDbTypeMap.Add(typeof(UInt64), DbType.Int64);
        }
    }
}
