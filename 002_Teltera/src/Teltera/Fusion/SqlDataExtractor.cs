/*
 * Reads a whole SQL Server table into a DataSet, and loads a DataSet into a new # temporary table.
 * RetrieveDataSet checks the table exists in INFORMATION_SCHEMA.TABLES and takes the stored name
 * and schema from the first matching row. It then selects every row through bracket-quoted
 * identifiers. InjectDataSet creates the table from SqlTableCreator's SQL on the caller's
 * connection and bulk-copies the first DataTable into it. Both methods log on entry and exit and
 * report failures as false with an out error, or as an empty name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Fusion
{
    /// <summary>
    /// Base class for all Sql extractors
    /// </summary>
    [Serializable]
    public class SqlDataExtractor : DataExtractor
    {
        public override bool RetrieveDataSet(string tableSchema, string tableName, out DataSet dataSet, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "SqlDataExtractor", "RetrieveDataSet",
                LogCommand.AddStringValues, new []{ "tableSchema", tableSchema, "tableName", tableName });
            error = null;
            dataSet = new DataSet();
            
            // If either part is missing, the method returns false with an "Empty table name" error
            // before any connection opens.
            if (string.IsNullOrEmpty(tableSchema) || string.IsNullOrEmpty(tableName))
            {
                error = new Exception("Empty table name");
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "SqlDataExtractor", "RetrieveDataSet",
                               LogCommand.AddStringValue, "error", error);
                return false;
            }

            var result = true;
            try
            {
                var driver = UnderlyingOrContextDriver;
                // The driver must produce a SqlConnection; any other type throws
                // InvalidCastException, which the catch turns into false.
                using (var connection = (SqlConnection)driver.CreateConnection())
                {
                    connection.Open();

                    var tableSchemaCommand = connection.CreateCommand();
                    // Plain equality is used, so whether case matters depends on the server's
                    // collation.
                    tableSchemaCommand.CommandText =
                        "SELECT TABLE_NAME,TABLE_SCHEMA FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@p1 AND TABLE_SCHEMA=@p2";
                    tableSchemaCommand.Parameters.Add(driver.CreateParameter("@p1", tableName, DbType.Object));
                    var strippedTableSchema = StringToolkit.StripDatabaseNodeFromSchema(tableSchema);
                    tableSchemaCommand.Parameters.Add(driver.CreateParameter("@p2", strippedTableSchema, DbType.Object));
                    using (var adapter = new SqlDataAdapter(tableSchemaCommand))
                    {
                        adapter.Fill(dataSet);
                    }

                    // Unlike the other extractors, this not-found message keeps the names exactly
                    // as passed in, brackets included.
                    if (dataSet.Tables.Count < 1 || dataSet.Tables[0].Rows.Count < 1)
                        throw new Exception("Table " + tableSchema + "." + tableName + " was not found");

                    var realTableName = dataSet.Tables[0].Rows[0][0].ToString();
                    var realTableSchema = dataSet.Tables[0].Rows[0][1].ToString();
                    

                    // Starts a fresh DataSet so the lookup rows are not returned along with the
                    // table data.
                    dataSet = new DataSet();

                    // Closing brackets inside names are doubled; for example, schema dbo and table
                    // a]b give [dbo].[a]]b].
                    var command = connection.CreateCommand();
                    // make sure the table schema has the correct case before querying it
                    command.CommandText = "select * from [" + realTableSchema.Replace("]", "]]") + "].[" + realTableName.Replace("]", "]]") + "]";

                    using (var adapter = new SqlDataAdapter(command))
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
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "SqlDataExtractor", "RetrieveDataSet",
                LogCommand.AddVariableBaseDesc, "result", result, true);
            return result;
        }

        public override string InjectDataSet(DataSet ds, IDbConnection directConnection, out string schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "SqlDataExtractor", "InjectDataSet", 
                LogCommand.AddVariableBaseDesc, "ds", ds, false, LogCommand.AddIdbConnectionData, "directConnection", directConnection);
            // schema is always "" here, so callers get a temporary table name with no schema part.
            schema = "";
            string result;
            try
            {
                // The '#' prefix makes SQL Server create a local temporary table, seen only by
                // this connection's session, so later use must go through the same
                // directConnection. The name has 37 characters.
                result = "#" + System.Guid.NewGuid().ToString().Replace("-", "_");
                var sql = SqlTableCreator.GetCreateSqlFromDataTable(result, ds.Tables[0]);

                // directConnection must be a SqlConnection; another type, or null, throws inside
                // the try and the method returns "".
                var command = ((SqlConnection)directConnection).CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
                
                // With UseInternalTransaction each batch commits on its own, so a failure rolls
                // back only the current batch. With no column mappings, columns are matched by
                // position, so the DataTable's column order must match the created table.
                var sqlBulkCopy = new SqlBulkCopy((SqlConnection) directConnection, SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.FireTriggers | SqlBulkCopyOptions.UseInternalTransaction, null) { DestinationTableName = "[" + result + "]" };
                sqlBulkCopy.WriteToServer(ds.Tables[0]);
            }
            catch (Exception ex)
            {
                Log.WriteError(Log.AddVariableBaseDesc("directConnection", directConnection, false), ex);
                // Any failure, in creation or in the bulk copy, returns "", while a table created
                // before the failure stays in place.
                result = "";
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "SqlDataExtractor", "InjectDataSet",
                LogCommand.AddStringValues, new []{ "result", result, "schema", schema });
            return result;
        }

        #region Initialization

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="directFusionDriver"></param>
        public SqlDataExtractor(SqlFusionDriver directFusionDriver)
        {
            // Stores the SQL Server driver as this extractor's underlying driver.
            underlyingDriver = directFusionDriver;
        }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        public SqlDataExtractor() { }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="connectionString"></param>
        [Obsolete("Continued usage of this constructor can cause significant problems. Use constructor which accepts SqlFusionDriver instance.")]
        public SqlDataExtractor(string connectionString)
            : this(new SqlFusionDriver(HashingToolkit.GetLiteralHash(connectionString), "/", connectionString))
        {
        }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="directFusionDriver"></param>
        [Obsolete("Continued usage of this constructor can cause significant problems. Use constructor which accepts SqlFusionDriver instance.")]
        public SqlDataExtractor(string connectionString, SqlFusionDriver directFusionDriver) : this(directFusionDriver) { }

        #endregion
    }
}
