using Teltera.AdHoc.Database;
using Teltera.Fusion;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Teltera.AdHoc.Toolkits
{
    /// <summary>
    /// A set of methods for <see cref="Database.Table"/> for exposed reports.
    /// </summary>
    static class VirtualDatasourceToolkit
    {
        /// <summary>
        /// Refreshes a <see cref="VirtualDatasource"/> including any internal dependencies if nessesary.
        /// </summary>
        /// <param name="vdsName">Name of the <see cref="VirtualDatasource"/>.</param>
        /// <param name="vdsReports">Stores info about <see cref="Report" />s as values for <see cref="VirtualDatasource" />s that should be refreshed.</param>
        /// <param name="config">Instance of <see cref="AdHocConfig" />.</param>
        /// <param name="schema">Instance of <see cref="DatabaseSchema" />.</param>
        static void RefreshVirtualDataSource(string vdsName, Dictionary<string, KeyValuePair<ReportInfo, ReportSet>> vdsReports, AdHocConfig config, DatabaseSchema schema)
        {
            KeyValuePair<ReportInfo, ReportSet> kvp;
            // A name missing from the dictionary was either never exposed or already refreshed
            // earlier in this pass, so nothing is left to do.
            if (!vdsReports.TryGetValue(vdsName, out kvp))
            {
                return;
            }
            // Removing the entry before the dependencies are refreshed ends the recursion, also
            // for reports that join each other, and keeps each data source from being refreshed
            // twice in one pass.
            vdsReports.Remove(vdsName);

            // Dependencies are refreshed first, so the tables this report joins are current before
            // its own table is saved and rebuilt.
            foreach (JoinedTable jt in kvp.Value.JoinedTables)
            {
                if (jt.DbTable.Virtual)
                {
                    RefreshVirtualDataSource(jt.DbTable.Name, vdsReports, config, schema);

                    // This action will rebuild deserialized table in JoinedTable.DbTable.
                    jt.TableName = jt.TableName;
                }
            }

            config.SaveReportSetInternal(kvp.Key, kvp.Value);

            // Remove and Add happen under one write lock, so readers never see the name missing
            // between the two steps.
            using (schema.WriteLockTables)
            {
                if (schema.Tables.Contains(vdsName))
                {
                    schema.Tables.Remove(vdsName);
                }

                schema.Tables.Add(vdsName, kvp.Value.DeserializedExposedTable);
            }
        }

        /// <summary>
        /// Synchronizes virtual data sources in the <see cref="DatabaseSchema" /> with the list of reports.
        /// </summary>
        internal static void RefreshVirtualDataSources()
        {
            AdHocConfig config = AdHocSettings.AdHocConfig;
            DatabaseSchema schema = AdHocContext.Driver.DatabaseSchema;

            // Keys are report full names, the same names that joined virtual tables use, which is
            // what lets RefreshVirtualDataSource find dependencies.
            Dictionary<string, KeyValuePair<ReportInfo, ReportSet>> vdsReports = config
                .FilteredListReportsDictionary()
                .Where(kvp => kvp.Value.ExposeAsDatasource)
                .ToDictionary(kvp => kvp.Key.FullName, kvp => kvp);

            // Each call removes at least the key it is given, so the loop ends once every exposed
            // report has been refreshed.
            while (vdsReports.Keys.Count > 0)
            {
                RefreshVirtualDataSource(vdsReports.Keys.First(), vdsReports, config, schema);
            }
        }

        /// <summary>
        /// Fills the reportSet.ExposedTable member if the report is exposed as a table.
        /// </summary>
        internal static void ConstructDatasourceFromReportSet(ReportSet rs)
        {
            if (!AdHocSettings.AllowVirtualDataSources || rs == null)
            {
                return;
            }

            Report rep = rs.ExistingDetailOrNull;
            if (!rs.ExposeAsDatasource || null == rep || rep.Fields.Count <= 0)
            {
                rs.ExposedTable = null;
                return;
            }

            // Reports that use stored procedures can't become virtual data sources, so they get no
            // exposed table.
            if (AdHocContext.Driver.GetReportStoredProcedures(rep).Count > 0)
            {
                Log.WriteError("It's prohibited to expose reports created against stored procedures, as virtual datasources, due to DBMS limitations.", null);

                rs.ExposedTable = null;
                return;
            }

            FusionConnection fc = null;
            Driver drv = AdHocContext.Driver;
            if (drv is IFusionDriverInternal)
            {
                Dictionary<string, DataSourceAssignation> connectionsMap;
                List<FusionConnection> connections = ((IFusionDriverInternal) drv).PickupConnections(rep, out connectionsMap);

                // A virtual table must come from a single query, so reports spanning connections
                // that can't share one query are not exposed.
                if (!FusionUtility.CanBeUsedInOneQuery(connections))
                {
                    rs.ExposedTable = null;
                    return;
                }

                fc = connections[0];
            }

            // Paging and both Top limits are switched off while the command is built so the table
            // covers all rows. The originals are restored on both the success and failure paths.
            int itemsPerPage = rs.ItemsPerPage;
            rs.ItemsPerPage = int.MinValue;

            int rsTop = rs.Top;
            rs.Top = int.MinValue;

            int repTop = rep.Top;
            rep.Top = int.MinValue;

            IDbCommand command;
            string serializedCommand;
            Column[] columns;

            try
            {
                AdHocSettings.AdHocConfig.PreExecuteReportSet(rs);

                // The command is built with a zero offset so the stored query doesn't embed the
                // current session's time zone. The finally block restores the offset even if
                // generation throws.
                double timeZoneOffset = AdHocSettings.TimeZoneOffset;
                AdHocSettings.TimeZoneOffset = 0;
                try { command = drv.GenerateCommand(ref rep, false); }
                finally { AdHocSettings.TimeZoneOffset = timeZoneOffset; }

                serializedCommand = SerializationToolkit.SerializeIDbCommand(command);
                drv.PrepareData(rep);
                // Pivot columns are added only for column extraction and are removed straight
                // after, so the report itself is left unchanged.
                Report.AddPivotColumnsToReport(rep, drv);
                columns = drv.ExtractColumnsFromCommand(command, rep);
                Report.RemovePivotColumnsFromReport(rep);
            }
            catch
            {
                // Cleanup is best effort. Any error here is swallowed so the settings below are
                // still restored and the method returns without a table.
                try
                {
                    Report.RemovePivotColumnsFromReport(rep);
                    drv.UnPrepareData(rep);
                    AdHocSettings.AdHocConfig.PostExecuteReportSet(rs);
                }
                catch { }

                rs.ExposedTable = null;

                rs.ItemsPerPage = itemsPerPage;
                rs.Top = rsTop;
                rep.Top = repTop;
                return;
            }

            drv.UnPrepareData(rep);
            AdHocSettings.AdHocConfig.PostExecuteReportSet(rs);

            rs.ItemsPerPage = itemsPerPage;
            rs.Top = rsTop;
            rep.Top = repTop;


            if (columns == null || columns.Length == 0)
            {
                rs.ExposedTable = null;
                return;
            }

            string exposedName = rs.ReportFullName;
            // Prefixing with the connection alias gives names such as "alias/Report", which
            // InvalidateAssociatedVirtualDatasource matches.
            if(fc != null) // report against external connection exposed to a datasource so that it can be used to build other connection dependent reports
            {
                exposedName = fc.AppendAlias(exposedName);
            }
            Table exposedTable = new Table(exposedName, AdHocSettings.VirtualDatasourceSchema, TableType.Table);

            foreach (Column c in columns)
            {
                exposedTable.RealColumns.Add(c.Name, c);
            }

            exposedTable.Virtual = true;
            exposedTable.VirtualQuery = serializedCommand;
            rs.ExposedTable = exposedTable;
            rs.DeserializedExposedTable = exposedTable;
        }

        /// <summary>
        /// Invalidates <see cref="Table"/>, based on a <see cref="ReportInfo"/> for cases, 
        /// when chached version of <see cref="Board"/> is out of date.
        /// </summary>
        /// <param name="reportInfo">Instance of <see cref="ReportInfo"/>.</param>
        internal static void InvalidateAssociatedVirtualDatasource(ReportInfo reportInfo)
        {
            Driver drv = AdHocContext.Driver;
            // Without a fusion driver, only the bare report name is matched.
            string[] possibleAliases = new[] { "" };

            if (drv is IFusionDriverInternal)
            {
                possibleAliases = ((IFusionDriverInternal)drv).GetAllConnectionAliases()
                    .Select(ca => string.IsNullOrEmpty(ca) ? "" : ca + "/").ToArray();
            }

            DatabaseSchema schema = drv.DatabaseSchema;

            string serachedReportName = reportInfo.FullName;
            string seachedReportTableName = null;

            using (schema.ReadLockTables)
            {
                foreach (Table t in schema.Tables.AllValues)
                {
                    if (!t.Virtual)
                    {
                        continue;
                    }

                    foreach (string alias in possibleAliases)
                    {
                        if (t.Name == alias + serachedReportName)
                        {
                            // If the name matches more than one virtual table, nothing is removed,
                            // because it isn't clear which one is meant.
                            if (!string.IsNullOrEmpty(seachedReportTableName))
                            {
                                return;
                            }

                            seachedReportTableName = t.FullName;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(seachedReportTableName))
            {
                // Removal uses a separate write lock after the read lock has been released.
                using (schema.WriteLockTables)
                {
                    schema.Tables.Remove(seachedReportTableName);
                }
            }
        }
    }
}
