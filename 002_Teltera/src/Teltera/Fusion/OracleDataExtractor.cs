/*
 * Copies a whole Oracle table into a DataSet, and writes the first table of a DataSet into a newly
 * created Oracle table. RetrieveDataSet first looks the table up in ALL_TABLES to get its stored
 * name and owner, then selects every row using those exact, quoted identifiers, and converts
 * column types afterwards when the driver asks for manual conversion. InjectDataSet creates a
 * table with a generated name under owner, then inserts each row through one parameterized command
 * that is reused. owner comes from the User ID of the connection string when a driver is passed
 * in, and otherwise stays "ADMIN". Both methods log entry and exit and report failure through
 * their results instead of throwing.
 */
using System;
using System.Data;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Fusion
{
    /// <summary>
    /// Base class for all Oracle extractors
    /// </summary>
    [Serializable]
    public class OracleDataExtractor : DataExtractor
    {
        /// <summary>
        /// Schema under which InjectDataSet creates tables, and the schema it reports back to the
        /// caller.
        /// </summary>
        private readonly string owner = "ADMIN";

        public override bool RetrieveDataSet(string tableSchema, string tableName, out DataSet dataSet, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "OracleDataExtractor", "RetrieveDataSet",
                LogCommand.AddStringValues, new []{ "tableSchema", tableSchema, "tableName", tableName });
            error = null;
            // Callers always get a non-null DataSet, which is empty when the method fails.
            dataSet = new DataSet();

            // A missing schema or name returns false before any connection is opened.
            if (string.IsNullOrEmpty(tableSchema) || string.IsNullOrEmpty(tableName))
            {
                error = new Exception("Empty table name");
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "OracleDataExtractor", "RetrieveDataSet",
                               LogCommand.AddStringValue, "error", error);
                return false;
            }

            var result = true;
            try
            {
                var driver = UnderlyingOrContextDriver;
                using (var connection = driver.CreateConnection())
                {
                    connection.Open();

                    //we need to queue like ALL_TABLES because of usual condition of table scheme (for oracle it's schema of attached user -- system)
                    var tableSchemaCommand = OracleClassesFactory.InstantiateOracleCommand(connection);
                    // TABLE_NAME and p1 are both upper-cased, so the name matches in any case;
                    // OWNER is compared as given.
                    tableSchemaCommand.CommandText = "SELECT TABLE_NAME,OWNER FROM ALL_TABLES WHERE UPPER(TABLE_NAME)=:p1 AND OWNER=:p2";
                    tableSchemaCommand.Parameters.Add(driver.CreateParameter("p1", tableName.ToUpperInvariant(), DbType.Object));
                    var strippedTableSchema = StringToolkit.StripDatabaseNodeFromSchema(tableSchema);
                    tableSchemaCommand.Parameters.Add(driver.CreateParameter("p2", strippedTableSchema, DbType.Object));
                    SqlToolkit.FillAndDispose(OracleClassesFactory.InstantiateOracleDataAdapter(tableSchemaCommand, false), dataSet);

                    // A lookup with no rows throws here, so the catch below sets error and returns
                    // false.
                    if (dataSet.Tables.Count < 1 || dataSet.Tables[0].Rows.Count < 1)
                        throw new Exception("Table " + StringToolkit.RemoveSubstrings(tableSchema + "." + tableName, new[] { "[", "]", "\"" }) + " was not found");
                    
                    
                    // Only the first matching row is used. The values keep Oracle's stored case,
                    // so a request for "orders" reads back ORDERS.
                    var realTableName = dataSet.Tables[0].Rows[0][0].ToString();
                    var realTableSchema = dataSet.Tables[0].Rows[0][1].ToString();

                    // A fresh DataSet keeps the lookup result from sitting at Tables[0] ahead of
                    // the table data.
                    dataSet = new DataSet();

                    // Embedded double quotes are doubled and both names are quoted, so Oracle uses
                    // them exactly as stored instead of upper-casing them.
                    var command = OracleClassesFactory.InstantiateOracleCommand(connection);
                    // make sure the table schema has the correct case before querying it
                    command.CommandText = "select * from \"" + realTableSchema.Replace("\"", "\"\"") + "\".\"" + realTableName.Replace("\"", "\"\"") + "\"";
                    
                    // The driver is cast to OracleDriver. A failed cast is caught below like any
                    // other error.
                    var driverManualConversion = ((OracleDriver)driver).ManuallyConvertTypes;
                    SqlToolkit.FillAndDispose(OracleClassesFactory.InstantiateOracleDataAdapter(command, driverManualConversion), dataSet);
                    // The converted DataSet replaces the one that was filled.
                    if (driverManualConversion)
                        dataSet = DataSetTypesConverter.ConvertDataSet(dataSet);

                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors from opening the connection, the lookup or the select all end up here and
                // are handed back through error.
                Log.WriteError(Log.AddStringValues(new[] {"tableSchema", tableSchema, "tableName", tableName}), ex);
                error = ex;
                result = false;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "OracleDataExtractor", "RetrieveDataSet",
                LogCommand.AddVariableBaseDesc, "result", result, true);
            return result;
        }

        public override string InjectDataSet(DataSet ds, IDbConnection directConnection, out string schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "OracleDataExtractor", "InjectDataSet", 
                LogCommand.AddVariableBaseDesc, "ds", ds, false, LogCommand.AddIdbConnectionData, "directConnection", directConnection);
            // Set before the try, so the caller receives owner even when creation fails.
            schema = owner;
            string result;
            //schema needs to be set to databaseSchema, which is from the connection string
            try
            {
                // A GUID without dashes has 32 hex digits. Dropping the first two leaves 30, which
                // fits Oracle's classic 30-character identifier limit.
                result = System.Guid.NewGuid().ToString().Replace("-", "").Substring(2);
                // An unquoted Oracle identifier must start with a letter, so "3fa9…" becomes
                // "zfa9…" and keeps its length.
                if (!char.IsLetter(result[0]))
                {
                    result = "z" + result.Substring(1);
                }

                string token;
                // The out value token becomes the text of the insert command below.
                var sql = OracleTableCreator.GetCreateSqlFromDataTable(owner, result, ds.Tables[0], out token);

                var createTableCommand = OracleClassesFactory.InstantiateOracleCommand(directConnection);
                createTableCommand.CommandText = sql;
                createTableCommand.ExecuteNonQuery();

                var sqlInsert = OracleClassesFactory.InstantiateOracleCommand(directConnection);
                sqlInsert.CommandText = token;
                // One parameter per column, named p0, p1 and so on, is created once. Each row then
                // only sets the values and runs the same command again.
                var parameters = new IDataParameter[ds.Tables[0].Columns.Count];

                for (var i = 0; i < ds.Tables[0].Columns.Count; i++)
                {
                    parameters[i] = OracleClassesFactory.InstantiateOracleParameter();
                    parameters[i].ParameterName = "p" + i;
                    sqlInsert.Parameters.Add(parameters[i]);
                }
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    for (var i = 0; i < ds.Tables[0].Columns.Count; i++)
                    {
                        // Values are taken by column position, so parameter pN always receives
                        // column N.
                        parameters[i].Value = row[i];
                    }
                    sqlInsert.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(Log.AddVariableBaseDesc("directConnection", directConnection, false), ex);
                // An empty string tells the caller that injection failed.
                result = "";
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "OracleDataExtractor", "InjectDataSet",
                LogCommand.AddStringValues, new []{ "result", result, "schema", schema });
            return result;
        }

        #region Initialization

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="directFusionDriver"></param>
        public OracleDataExtractor(OracleFusionDriver directFusionDriver)
        {
            // Assigned before the connection string is read through UnderlyingOrContextDriver.
            underlyingDriver = directFusionDriver;

            var connStr = UnderlyingOrContextDriver.ConnectionString;
            // Adding 8 skips the length of "User ID=". For example, "Data Source=x;User
            // ID=scott;Password=y" yields "SCOTT" once it is upper-cased.
            var startOwner = connStr.IndexOf("User ID=", StringComparison.InvariantCultureIgnoreCase) + 8;
            var end = connStr.IndexOf(";", startOwner, StringComparison.Ordinal);
            // With no semicolon after the user, the value runs to the end of the string.
            if (end < 0)
                end = connStr.Length;
            owner = connStr.Substring(startOwner, end - startOwner).ToUpper();
        }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        public OracleDataExtractor() { }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="connectionString"></param>
        [Obsolete("Continued usage of this constructor can cause significant problems. Use constructor which accepts OracleFusionDriver instance.")]
        public OracleDataExtractor(string connectionString) :
            this(new OracleFusionDriver(HashingToolkit.GetLiteralHash(connectionString), "/", connectionString))
        {
        }

        /// <summary>
        /// Creates new DataExtractor
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="directFusionDriver"></param>
        [Obsolete("Continued usage of this constructor can cause significant problems. Use constructor which accepts OracleFusionDriver instance.")]
        public OracleDataExtractor(string connectionString, OracleFusionDriver directFusionDriver) : this(directFusionDriver) { }
        #endregion
    }
}
