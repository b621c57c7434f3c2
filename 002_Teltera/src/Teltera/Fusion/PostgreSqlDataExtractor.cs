/*
 * Reads a whole PostgreSQL table into a DataSet through Npgsql, and creates a table with a
 * generated name from a DataSet's first table. RetrieveDataSet matches the requested name and
 * schema against INFORMATION_SCHEMA.TABLES without regard to case, to get their stored spelling.
 * It then selects every row through double-quoted identifiers. InjectDataSet runs the CREATE
 * statement built by SqlTableCreator on the caller's connection and returns the generated name.
 * Both methods log on entry and exit and report failures as false with an out error, or as "".
 */
using System;
using System.Data;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using Npgsql;

namespace Teltera.Fusion
{
    /// <summary>
    /// Base class for all PostgreSql extractors
    /// </summary>
    [Serializable]
    public class PostgreSqlDataExtractor : DataExtractor
    {
        public override bool RetrieveDataSet(string tableSchema, string tableName, out DataSet dataSet, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PostgreSqlDataExtractor", "RetrieveDataSet",
                LogCommand.AddStringValues, new []{ "tableSchema", tableSchema, "tableName", tableName });
            error = null;
            dataSet = new DataSet();
            
            // If either part is missing, the method returns false with an "Empty table name" error
            // before any connection opens.
            if (string.IsNullOrEmpty(tableSchema) || string.IsNullOrEmpty(tableName))
            {
                error = new Exception("Empty table name");
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PostgreSqlDataExtractor", "RetrieveDataSet",
                               LogCommand.AddStringValue, "error", error);
                return false;
            }

            var result = true;
            try
            {
                var driver = UnderlyingOrContextDriver;
                // The driver must produce an NpgsqlConnection; any other type throws
                // InvalidCastException, which is caught below and gives false.
                using (var connection = (NpgsqlConnection)driver.CreateConnection())
                {
                    connection.Open();

                    var tableSchemaCommand = connection.CreateCommand();
                    // Both sides are lower-cased, so a request for orders in sales finds "Orders"
                    // in "Sales". No TABLE_TYPE filter is applied, so views match too.
                    tableSchemaCommand.CommandText =
                        "SELECT TABLE_NAME,TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES WHERE lower(TABLE_NAME) = lower(@p1) AND lower(TABLE_SCHEMA) = lower(@p2)";
                    tableSchemaCommand.Parameters.Add(driver.CreateParameter("p1", tableName, DbType.Object));
                    var strippedTableSchema = StringToolkit.StripDatabaseNodeFromSchema(tableSchema);
                    tableSchemaCommand.Parameters.Add(driver.CreateParameter("p2", strippedTableSchema, DbType.Object));
                    using (var adapter = new NpgsqlDataAdapter(tableSchemaCommand))
                    {
                        adapter.Fill(dataSet);
                    }

                    // If nothing matches, the catch receives a not-found message; if several names
                    // differ only in case, the first row returned is used.
                    if (dataSet.Tables.Count < 1 || dataSet.Tables[0].Rows.Count < 1)
                        throw new Exception("Table " + StringToolkit.RemoveSubstrings(tableSchema + "." + tableName, new[] { "[", "]", "\"" }) + " was not found");

                    var realTableName = dataSet.Tables[0].Rows[0][0].ToString();
                    var realTableSchema = dataSet.Tables[0].Rows[0][1].ToString();
                    

                    // Starts a fresh DataSet so the lookup rows are not returned along with the
                    // table data.
                    dataSet = new DataSet();

                    // PostgreSQL folds unquoted identifiers to lower case, so quoting is needed:
                    // "Sales"."Orders" keeps mixed case, while Sales.Orders unquoted would mean
                    // sales.orders.
                    var command = connection.CreateCommand();
                    // make sure the table schema has the correct case before querying it
                    command.CommandText = "select * from \"" + realTableSchema.Replace("\"", "\"\"") + "\".\"" + realTableName.Replace("\"", "\"\"") + "\"";

                    using (var adapter = new NpgsqlDataAdapter(command))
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
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PostgreSqlDataExtractor", "RetrieveDataSet",
                LogCommand.AddVariableBaseDesc, "result", result, true);
            return result;
        }

        public override string InjectDataSet(DataSet ds, IDbConnection directConnection, out string schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PostgreSqlDataExtractor", "InjectDataSet", 
                LogCommand.AddVariableBaseDesc, "ds", ds, false, LogCommand.AddIdbConnectionData, "directConnection", directConnection);
            // schema is always "" here, so callers get a name with no schema part.
            schema = "";
            string result;
            try
            {
                // The name is "#" followed by the 36-character GUID with its hyphens turned into
                // underscores, 37 characters in all.
                result = "#" + System.Guid.NewGuid().ToString().Replace("-", "_");
                var sql = SqlTableCreator.GetCreateSqlFromDataTable(result, ds.Tables[0]);

                // directConnection must be an NpgsqlConnection; another type, or null, throws
                // inside the try and the method returns "".
                var command = (NpgsqlCommand)((NpgsqlConnection)directConnection).CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.WriteError(Log.AddVariableBaseDesc("directConnection", directConnection, false), ex);
                // Any failure is logged and returned as "", so callers check for an empty name and
                // not for an exception.
                result = "";
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PostgreSqlDataExtractor", "InjectDataSet",
                LogCommand.AddStringValues, new []{ "result", result, "schema", schema });
            return result;
        }

        #region Initialization

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="directFusionDriver"></param>
        public PostgreSqlDataExtractor(PostgreSqlFusionDriver directFusionDriver)
        {
            // Stores the PostgreSQL driver as this extractor's underlying driver.
            underlyingDriver = directFusionDriver;
        }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        public PostgreSqlDataExtractor() { }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="connectionString"></param>
        [Obsolete("Continued usage of this constructor can cause significant problems. Use constructor which accepts PostgreSqlFusionDriver instance.")]
        public PostgreSqlDataExtractor(string connectionString) :
            this(new PostgreSqlFusionDriver(HashingToolkit.GetLiteralHash(connectionString), "/", connectionString))
        {
        }

        #endregion
    }
}
