/*
 * Makes sure the table that stores reports has every column named by ReportTableColumn, creating
 * missing ones with a type chosen per DBMS. A static constructor fills a lookup of column type
 * strings for each database kind. EnsureAllColumnsExist walks the enum, checks each column through
 * the driver, optionally remembers positive answers in AdHocContext.Storage, and adds what is
 * missing with the driver's add-column command. Meta checks are passed straight to the driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

namespace Teltera.AdHoc.Database
{
    internal static class ReportsTableManager
    {
        /// <summary>
        /// The outer key is the database kind, the inner key the report column, and the value the
        /// type text that is placed into the add-column command.
        /// </summary>
        private static readonly Dictionary<DBMS, Dictionary<ReportTableColumn, string>> Definitions
            = new Dictionary<DBMS, Dictionary<ReportTableColumn, string>>();

        static ReportsTableManager()
        {
            // An empty inner map is created for every DBMS value first, so SetColumnDefinition can
            // index without checking; a DBMS given no definitions below keeps an empty map, and
            // GetColumnDefinition then throws KeyNotFoundException for it.
            foreach (var dbms in Enum.GetValues(typeof(DBMS)).OfType<DBMS>())
                Definitions.Add(dbms, new Dictionary<ReportTableColumn, string>());

            // Each block gives the same nine report columns for one DBMS. These strings go into
            // SQL as written, so changing one changes what newly created columns look like on that
            // server.
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.CreatedDate, "datetime");
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.Form, "nvarchar(MAX)");
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.TelteraAdHocReportsID, "int");
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.ModifiedDate, "datetime");
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.Name, "nvarchar(255)");
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.ReportSourceID, "int");
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.TenantID, "nvarchar(255)");
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.Thumbnail, "varbinary(MAX)");
            SetColumnDefinition(DBMS.MSSql, ReportTableColumn.Xml, "ntext");

            SetColumnDefinition(DBMS.MySql, ReportTableColumn.CreatedDate, "DATETIME");
            SetColumnDefinition(DBMS.MySql, ReportTableColumn.Form, "TEXT");
            SetColumnDefinition(DBMS.MySql, ReportTableColumn.TelteraAdHocReportsID, "INTEGER");
            SetColumnDefinition(DBMS.MySql, ReportTableColumn.ModifiedDate, "DATETIME");
            SetColumnDefinition(DBMS.MySql, ReportTableColumn.Name, "VARCHAR(255)");
            SetColumnDefinition(DBMS.MySql, ReportTableColumn.ReportSourceID, "INTEGER");
            SetColumnDefinition(DBMS.MySql, ReportTableColumn.TenantID, "VARCHAR(255)");
            SetColumnDefinition(DBMS.MySql, ReportTableColumn.Thumbnail, "BLOB");
            SetColumnDefinition(DBMS.MySql, ReportTableColumn.Xml, "TEXT");

            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.CreatedDate, "DATE");
            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.Form, "NCLOB");
            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.TelteraAdHocReportsID, "INTEGER");
            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.ModifiedDate, "DATE");
            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.Name, "VARCHAR(255)");
            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.ReportSourceID, "INTEGER");
            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.TenantID, "VARCHAR(255)");
            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.Thumbnail, "BLOB");
            SetColumnDefinition(DBMS.Oracle, ReportTableColumn.Xml, "NCLOB");

            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.CreatedDate, "TIMESTAMP");
            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.Form, "LONGVARCHAR");
            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.TelteraAdHocReportsID, "INTEGER");
            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.ModifiedDate, "TIMESTAMP");
            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.Name, "VARCHAR(255)");
            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.ReportSourceID, "INTEGER");
            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.TenantID, "VARCHAR(255)");
            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.Thumbnail, "LONGVARBINARY");
            SetColumnDefinition(DBMS.PervasiveSQL, ReportTableColumn.Xml, "LONGVARCHAR");

            // PostgreSQL and Redshift widen Name and TenantID to 500 characters and keep Thumbnail
            // as character data instead of a binary type.
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.CreatedDate, "timestamp");
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.Form, "text");
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.TelteraAdHocReportsID, "integer");
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.ModifiedDate, "timestamp");
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.Name, "varchar(500)");
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.ReportSourceID, "integer");
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.TenantID, "varchar(500)");
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.Thumbnail, "text");
            SetColumnDefinition(DBMS.PostgreSQL, ReportTableColumn.Xml, "text");

            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.CreatedDate, "timestamp");
            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.Form, "varchar(max)");
            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.TelteraAdHocReportsID, "integer");
            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.ModifiedDate, "timestamp");
            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.Name, "varchar(500)");
            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.ReportSourceID, "integer");
            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.TenantID, "varchar(500)");
            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.Thumbnail, "varchar(max)");
            SetColumnDefinition(DBMS.PostgreSQLRedshift, ReportTableColumn.Xml, "varchar(max)");

            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.CreatedDate, "date");
            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.Form, "varchar(max-length)");
            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.TelteraAdHocReportsID, "integer");
            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.ModifiedDate, "date");
            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.Name, "varchar(255)");
            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.ReportSourceID, "integer");
            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.TenantID, "varchar(255)");
            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.Thumbnail, "bytea");
            SetColumnDefinition(DBMS.SyBase, ReportTableColumn.Xml, "varbinary(max-length)");

            SetColumnDefinition(DBMS.Db2, ReportTableColumn.CreatedDate, "TIMESTAMP");
            SetColumnDefinition(DBMS.Db2, ReportTableColumn.Form, "CLOB");
            SetColumnDefinition(DBMS.Db2, ReportTableColumn.TelteraAdHocReportsID, "INTEGER");
            SetColumnDefinition(DBMS.Db2, ReportTableColumn.ModifiedDate, "TIMESTAMP");
            SetColumnDefinition(DBMS.Db2, ReportTableColumn.Name, "VARCHAR(255)");
            SetColumnDefinition(DBMS.Db2, ReportTableColumn.ReportSourceID, "INTEGER");
            SetColumnDefinition(DBMS.Db2, ReportTableColumn.TenantID, "VARCHAR(255)");
            SetColumnDefinition(DBMS.Db2, ReportTableColumn.Thumbnail, "BLOB");
            SetColumnDefinition(DBMS.Db2, ReportTableColumn.Xml, "CLOB");
        }

        /// <summary>
        /// Indexes both maps directly, so an unknown DBMS or column throws KeyNotFoundException
        /// instead of returning null.
        /// </summary>
        internal static string GetColumnDefinition(DBMS dbms, ReportTableColumn column)
        {
            return Definitions[dbms][column];
        }

        /// <summary>
        /// Indexer assignment overwrites an earlier definition for the same pair rather than
        /// throwing as Add would.
        /// </summary>
        private static void SetColumnDefinition(DBMS dbms, ReportTableColumn column, string definition)
        {
            Definitions[dbms][column] = definition;
        }

        /// <summary>
        /// Only a cached true ends the check early; a false or absent flag queries the database
        /// again and stores the new answer, true or false. The column's enum name is used as the
        /// database column name, so table T and column Name give the cache key CCE#T#Name.
        /// </summary>
        private static bool CheckColumnExistence(Driver driver, string table, ReportTableColumn column)
		{
            string cacheKey = "CCE#" + table + "#" + column.ToString();
            // Caching is skipped entirely when no storage provider is available.
            bool useCache = AdHocContext.Storage.ProviderAvailable;
            
            // try get from cache
            if ((useCache) && (true == global::AdHoc.DataStorage.StorageUtility.GetFlagValue(cacheKey)))
				return true;			
            
            // do check			
			bool existenceFlag = driver.ContainColumn(null, table, column.ToString());

            // write or rewrite value
            if (useCache)
                AdHocContext.Storage[cacheKey] = existenceFlag;

            return existenceFlag;
		}

        /// <summary>
        /// Builds the command from the driver's template with the table, the enum name and this
        /// DBMS's type text, then runs it through ExecuteNonQueryRW.
        /// </summary>
        private static void CreateColumn(Driver driver, string table, ReportTableColumn column)
        {
            string query = driver.AddColumnCommandTemplate(table, column.ToString(), GetColumnDefinition(driver.TargetDBMS, column));
            driver.ExecuteNonQueryRW(query);
            // Without this, the driver's schema cache would still describe the table without the
            // new column.
            driver.InvalidateSchemaCache();
        }

        /// <summary>
        /// Any failure in checking or creating is logged with the table, column and driver. It is
        /// then rethrown as a plain Exception that carries only the original message, not the
        /// original exception.
        /// </summary>
        private static void EnsureColumnExists(Driver driver, string table, ReportTableColumn column)
        {
            try
            {
                // The stored flag is not updated after creating the column, so the next check goes
                // to the database and then caches true.
                if (!CheckColumnExistence(driver, table, column))
                    CreateColumn(driver, table, column);
            }
            catch (Exception e)
            {
                Log.WriteError(Log.AddStringValue("table", table) +
                               Log.AddVariableBaseDesc("column", column, true) +
                               Log.AddVariableBaseDesc("driver", driver, false), e);

                throw new Exception(string.Format("Failed to verify or create column \"{0}\" in reports table: {1}", column.ToString(), e.Message));
            }
        }

        /// <summary>
        /// Columns are handled in enum order, and the first failure stops the loop, leaving any
        /// columns already added in place.
        /// </summary>
        internal static void EnsureAllColumnsExist(Driver driver, string table)
		{
            foreach (ReportTableColumn column in Enum.GetValues(typeof(ReportTableColumn)))
				EnsureColumnExists(driver, table, column);
		}

        /// <summary>
        /// The work is left wholly to the driver's EnsureCorrectMeta.
        /// </summary>
        internal static void EnsureCorrectMetaExist(Driver driver, string table)
        {
            driver.EnsureCorrectMeta(table);
        }
    }
}
