/*
 * Reads a whole MySQL table into a DataSet over ODBC, and writes a DataSet back as a temporary
 * table. RetrieveDataSet first looks the table up in INFORMATION_SCHEMA.TABLES to get the stored
 * spelling of its name and schema. It then selects every row using those names in backtick quotes.
 * InjectDataSet creates a temporary table with a GUID-based name and column types from
 * GetMySqlType, then inserts the rows with one parameterised INSERT each. Both methods log on
 * entry and exit. Failures come back as false with an out error, or as an empty name, and are not
 * thrown.
 */
using System;
using System.Data;
using System.Data.Odbc;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Fusion
{
    /// <summary>
    /// Base class for all MySql extractors
    /// </summary>
    [Serializable]
    public class MySqlDataExtractor : DataExtractor
    {
        public override bool RetrieveDataSet(string tableSchema, string tableName, out DataSet dataSet, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "MySqlDataExtractor", "RetrieveDataSet",
                LogCommand.AddStringValues, new []{ "tableSchema", tableSchema, "tableName", tableName });
            error = null;
            dataSet = new DataSet();
            
            // If either part is missing, the method returns false with an "Empty table name" error
            // before any connection opens; dataSet is then an empty DataSet, not null.
            if (string.IsNullOrEmpty(tableSchema) || string.IsNullOrEmpty(tableName))
            {
                error = new Exception("Empty table name");
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "MySqlDataExtractor", "RetrieveDataSet",
                    LogCommand.AddStringValue, "error", error);
                return false;
            }

            var result = true;
            try
            {
                var driver = UnderlyingOrContextDriver;
                // The cast needs the driver to produce an OdbcConnection; any other type throws
                // InvalidCastException, which the catch below turns into a false result.
                using (var connection = (OdbcConnection)driver.CreateConnection())
                {
                    connection.Open();

                    var tableSchemaCommand = connection.CreateCommand();
                    tableSchemaCommand.CommandText =
                        "select TABLE_NAME,TABLE_SCHEMA from INFORMATION_SCHEMA.TABLES where TABLE_NAME=? and TABLE_TYPE = 'BASE TABLE' and TABLE_SCHEMA = ?";
                    tableSchemaCommand.Parameters.Add(driver.CreateParameter("@p1", tableName, DbType.Object));
                    // The lookup uses the schema with its database node removed. The markers are
                    // positional '?' marks, so p1 (name) and then p2 (schema) must stay in the
                    // order of the WHERE clause.
                    var strippedTableSchema = StringToolkit.StripDatabaseNodeFromSchema(tableSchema);
                    tableSchemaCommand.Parameters.Add(driver.CreateParameter("@p2", strippedTableSchema, DbType.Object));
                    using (var adapter = new OdbcDataAdapter(tableSchemaCommand))
                    {
                        adapter.Fill(dataSet);
                    }

                    // Views are left out by the TABLE_TYPE filter, so a view ends in the catch
                    // with a not-found message that has brackets and backticks removed. When
                    // several rows match, only the first is used.
                    if (dataSet.Tables.Count < 1 || dataSet.Tables[0].Rows.Count < 1)
                        throw new Exception("Table " + StringToolkit.RemoveSubstrings(tableSchema + "." + tableName, new[] { "[", "]", "`" }) + " was not found");

                    var realTableName = dataSet.Tables[0].Rows[0][0].ToString();
                    var realTableSchema = dataSet.Tables[0].Rows[0][1].ToString();
                    

                    // Starts a fresh DataSet so the lookup rows are not returned along with the
                    // table data.
                    dataSet = new DataSet();

                    // Backticks inside names are doubled so the quoted identifier stays whole; for
                    // example, schema s and table a`b give `s`.`a``b`.
                    var command = connection.CreateCommand();
                    // make sure the table schema has the correct case before querying it
                    command.CommandText = "select * from `" + realTableSchema.Replace("`", "``") + "`.`" + realTableName.Replace("`", "``") + "`";

                    using (var adapter = new OdbcDataAdapter(command))
                    {
                        adapter.Fill(dataSet);
                    }

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(Log.AddStringValues(new[] {"tableSchema", tableSchema, "tableName", tableName}), ex);
                error = ex;
                result = false;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "MySqlDataExtractor", "RetrieveDataSet", LogCommand.AddVariableBaseDesc, "result", result, true);
            return result;
        }

        /// <summary>
        /// Copies the first table of ds into a new temporary table on the connection and returns
        /// its name; "" when the copy fails.
        /// </summary>
        public override string InjectDataSet(DataSet ds, IDbConnection directConnection, out string schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "MySqlDataExtractor", "InjectDataSet",
                LogCommand.AddVariableBaseDesc, "ds", ds, false, LogCommand.AddIdbConnectionData, "directConnection", directConnection);
            // schema is always "" here, so callers get a temporary table name with no schema part.
            schema = "";
            string result;
            try
            {
                // When no connection is passed in, one is obtained from GetDirectConnection and
                // opened here.
                if (directConnection == null)
                {
                    directConnection = GetDirectConnection();
                    directConnection.Open();
                }
                // Format "N" gives 32 hex digits without hyphens, so the name is "tmp_" followed
                // by 32 characters, 36 in all.
                result = "tmp_" + Guid.NewGuid().ToString("N");
                // Only the first table of ds is copied; a DataSet with no tables throws here, and
                // the method returns "".
                DataTable table = ds.Tables[0];
                var columns = new System.Collections.Generic.List<string>();
                var values = new System.Collections.Generic.List<string>();
                foreach (DataColumn column in table.Columns)
                {
                    columns.Add("`" + column.ColumnName.Replace("`", "``") + "` " + GetMySqlType(column.DataType));
                    // Placeholders are numbered by column position (@p0, @p1, ...), matching the
                    // parameter names the row loop gives to each value.
                    values.Add("@p" + values.Count);
                }
                var command = directConnection.CreateCommand();
                command.CommandText = "CREATE TEMPORARY TABLE `" + result + "` (" + string.Join(", ", columns) + ")";
                command.ExecuteNonQuery();
                // Runs one INSERT command per row: three rows of two columns mean three statements
                // with two parameters each.
                foreach (DataRow row in table.Rows)
                {
                    var insert = directConnection.CreateCommand();
                    insert.CommandText = "INSERT INTO `" + result + "` VALUES (" + string.Join(", ", values) + ")";
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        var parameter = insert.CreateParameter();
                        parameter.ParameterName = "@p" + i;
                        parameter.Value = row[i];
                        insert.Parameters.Add(parameter);
                    }
                    insert.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(Log.AddVariableBaseDesc("directConnection", directConnection, false), ex);
                // Any failure, even one partway through the inserts, returns "", while a table
                // created earlier stays in place.
                result = "";
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "MySqlDataExtractor", "InjectDataSet",
                LogCommand.AddStringValues, new []{ "result", result, "schema", schema });
            return result;
        }

        /// <summary>
        /// Maps a CLR column type to a MySQL type by TypeCode. Int32 fits INT but UInt32 needs
        /// BIGINT. byte[] has TypeCode Object, so it falls past the switch and becomes LONGBLOB.
        /// Any other unmapped type, such as string or Guid, becomes LONGTEXT.
        /// </summary>
        private static string GetMySqlType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return "BOOL";
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32: return "INT";
                case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: return "BIGINT";
                case TypeCode.Single: case TypeCode.Double: return "DOUBLE";
                case TypeCode.Decimal: return "DECIMAL(38, 10)";
                case TypeCode.DateTime: return "DATETIME";
            }
            return type == typeof(byte[]) ? "LONGBLOB" : "LONGTEXT";
        }

        #region Initialization

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="directFusionDriver"></param>
        public MySqlDataExtractor(MySqlFusionDriver directFusionDriver)
        {
            // Stores the MySQL driver as this extractor's underlying driver.
            underlyingDriver = directFusionDriver;
        }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        public MySqlDataExtractor() { }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="connectionString"></param>
        [Obsolete("Continued usage of this constructor can cause significant problems. Use constructor which accepts MySqlFusionDriver instance.")]
        public MySqlDataExtractor(string connectionString) :
            this(new MySqlFusionDriver(HashingToolkit.GetLiteralHash(connectionString), "/", connectionString))
        {
        }

        #endregion
    }
}
