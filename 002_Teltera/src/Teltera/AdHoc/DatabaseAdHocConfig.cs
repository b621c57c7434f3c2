/*
 * Stores ad hoc report definitions and report templates in a database table reached through a
 * Driver, as one AdHocConfig implementation. Most load, save and delete methods first use
 * reflection to check whether a subclass overrides the older name-based overload, and if so they
 * hand the call to it. Otherwise loads try the list-reports cache (LrcStorage) before issuing a
 * driver query. Each write that is not handed off goes to the database first and is then mirrored
 * into the cache when cache storage is active. The driver is SavedReportsDriver when one is set,
 * else the driver from the request's aux data or from AdHocContext.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Web;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.Fusion;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Marked serializable; the table name and saved-reports driver below are part of its
    /// serialized state.
    /// </summary>
    [Serializable]
    public class DatabaseAdHocConfig : AdHocConfig
    {
        /// <summary>
        /// Name of the table holding saved reports. It is set by the constructors, with
        /// "TelteraAdHocReports" as the default, and is passed to the report-set commands built
        /// here.
        /// </summary>
        private string _savedReportsTable;
        /// <summary>
        /// Optional driver for saved reports; when non-null it takes precedence over every other
        /// driver in GetCurrentDriver.
        /// </summary>
        private Driver _savedReportsDriver;

        /// <summary>
        /// Returns the ReportSet named by reportInfo, or null when it is not found, has no XML or
        /// fails to parse; errors are logged and swallowed rather than thrown.
        /// </summary>
        public override ReportSet LoadReportSet(ReportInfo reportInfo, DatabaseSchema schema)
        {
            HttpContext context = HttpContext.Current;
            ReportListAuxData rlad;
            // A ReportListAuxData stashed in the current request under this key is used once and
            // then removed, so a later call in the same request builds a fresh one from schema.
            if (!RequestToolkit.TryPick<ReportListAuxData>("LoadReportSet_Call_ReportListAuxData", out rlad, context))
            {
                rlad = new ReportListAuxData(schema);
            }
            else
            {
                RequestToolkit.Remove("LoadReportSet_Call_ReportListAuxData", context);
            }

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "DatabaseAdHocConfig", "LoadReportSet", LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            // GetMethod finds the most derived public LoadReportSet(string). If its declaring type
            // isn't AdHocConfig, a subclass has overridden the name-based overload, and that
            // override is used instead of the database path.
            if (GetType().GetMethod("LoadReportSet", new Type[] { typeof(string) }).DeclaringType != typeof(AdHocConfig))
            {
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "LoadReportSet", LogCommand.AddSimpleMessage, "Method is overriden");
                ReportSet retSet = LoadReportSet(reportInfo.FullName);
                // When called without a schema, a set exposed as a data source re-reads its stored
                // exposed table using the aux data.
                if (schema == null && retSet != null && retSet.ExposeAsDatasource && !String.IsNullOrEmpty(retSet._exposedTable))
                {
                    retSet.TryDeserializeExposedTable(retSet._exposedTable, rlad);
                }

                return retSet;
            }

            string xmlDef = null;
            // With cache storage on, the XML comes from the cache picked by the report's list key.
            // When none is picked, it comes from a cache obtained for the tenant list, the
            // saved-reports table setting and the current driver. Only the picked cache receives
            // rlad.
            if (LrcStorage.Active)
            {
                ListReportsCache lrc = LrcStorage.PickLrc(reportInfo.ReportListKey);
                if (lrc != null)
                {
                    xmlDef = lrc.GetReportXmlDef(reportInfo, rlad);
                }
                else
                {
                    xmlDef = LrcStorage.GetOrCreateLrc(
                        rlad.ListTenantsTrueTrue,
                        rlad.Setting_SavedReportsTable,
                        GetCurrentDriver(rlad.Driver)).GetReportXmlDef(reportInfo);
                }
            }

            // Falls back to a direct query when the cache is off or gave nothing; any exception in
            // this block ends the load with null.
            if (String.IsNullOrEmpty(xmlDef))
            {
                try
                {
                    Driver currDriver = GetCurrentDriver(rlad.Driver);
                    // Queries by full name and tenant; only the first returned row is used.
                    IDbCommand cmd = currDriver.GetLoadReportSetCommand(_savedReportsTable, reportInfo.FullName, reportInfo.TenantID);
                    Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddIDbCommandData, "command", cmd);
                    var resultTable = currDriver.GetDataTable(cmd, false);
                    if (resultTable.Rows.Count <= 0)
                        return null;


                    DataRow retRow = resultTable.Rows[0];

                    // If the row has no readable TenantID column, the error is logged and only a
                    // report requested for tenant "_global_" goes on; any other tenant gets null.
                    try
                    {
                        string rowTenant = retRow["TenantID"].ToString();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError(Log.AddRowData("row", retRow, true, true), ex);
                        if (reportInfo.TenantID != "_global_")
                        {
                            return null;
                        }
                    }
                    object xmlObj = retRow["Xml"];
                    // CreatedDate is cast to DateTime inside the outer try, so a DBNull or
                    // non-date value there also ends the load with null.
                    DateTime expires = (DateTime)retRow["CreatedDate"];

                    // A null or DBNull Xml column means there is no definition.
                    if (xmlObj == null || Convert.IsDBNull(xmlObj))
                        return null;

                    xmlDef = xmlObj.ToString();
                }
                catch (Exception ex)
                {
                    Log.WriteError(Log.AddReportInfoData("reportInfo", reportInfo, true), ex);
                    Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "LoadReportSet", LogCommand.AddStringValue, "return", "null");
                    return null;
                }
            }

            // The set is built with the same aux data that supplied the XML, and ReportToLoad is
            // assigned before ReadXml receives that aux data.
            ReportSet resultSet = new ReportSet(rlad);
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddStringValue, "xml", xmlDef);
            try
            {
                rlad.ReportToLoad = reportInfo;
                resultSet.ReadXml(xmlDef, rlad);
                // DateCreated comes from reportInfo, not from the stored row.
                resultSet.DateCreated = reportInfo.CreatedDate;
            }
            catch (Exception ex)
            {
                Log.WriteError(Log.AddReportInfoData("reportInfo", reportInfo, true), ex);
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "LoadReportSet", LogCommand.AddStringValue, "return2", "null");
                return null;
            }

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "LoadReportSet", LogCommand.AddVariableBaseDesc, "reportSet", resultSet, false);
            return resultSet;
        }


        /// <summary>
        /// Writes reportSet as XML under reportInfo's trimmed full name and tenant, then refreshes
        /// the cache entry.
        /// </summary>
        public override void SaveReportSet(ReportInfo reportInfo, ReportSet reportSet)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "DatabaseAdHocConfig", "SaveReportSet", LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            if (GetType().GetMethod("SaveReportSet", new Type[] { typeof(string), typeof(ReportSet) }).DeclaringType != typeof(AdHocConfig))
            {
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "SaveReportSet", LogCommand.AddSimpleMessage, "Method is overriden");
                SaveReportSet(reportInfo.FullName, reportSet);
                return;
            }

            // A null from LoadReportSetInternal selects the create command, and a found set
            // selects update. WriteXml(true) runs only in the branch that is chosen.
            var cmd = LoadReportSetInternal(reportInfo) == null
                ? CurrentDriver.GetCreateReportCommand(_savedReportsTable, reportInfo.FullName.Trim(), reportInfo.TenantID, reportSet.WriteXml(true))
                : CurrentDriver.GetUpdateReportCommand(_savedReportsTable, reportInfo.FullName.Trim(), reportInfo.TenantID, reportSet.WriteXml(true));

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddIDbCommandData, "command", cmd);
            CurrentDriver.ExecuteNonQueryRW(cmd);

            // The cache is touched only after the database command returns, since an exception
            // from ExecuteNonQueryRW skips this block.
            if (LrcStorage.Active)
            {
                LrcStorage.GetOrCreateLrc(
                    AdHocConfig.ListTenants(true),
                    SavedReportsTable,
                    CurrentDriver).UpdateReportXmlDefInCache(reportInfo, reportSet);
            }

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "SaveReportSet");
        }

        /// <summary>
        /// Deletes the row for the trimmed full name and tenant, then drops the matching cached
        /// XML.
        /// </summary>
        public override void DeleteReportSet(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "DatabaseAdHocConfig", "DeleteReportSet", LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            if (GetType().GetMethod("DeleteReportSet", new Type[] { typeof(string) }).DeclaringType != typeof(AdHocConfig))
            {
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "DeleteReportSet", LogCommand.AddSimpleMessage, "Method is overriden");
                DeleteReportSet(reportInfo.FullName);
                return;
            }

            IDbCommand cmd = CurrentDriver.GetDeleteReportSetCommand(_savedReportsTable, reportInfo.FullName.Trim(), reportInfo.TenantID);
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddIDbCommandData, "command", cmd);
            CurrentDriver.ExecuteNonQueryRW(cmd);

            if (LrcStorage.Active)
            {
                LrcStorage.GetOrCreateLrc(
                    AdHocConfig.ListTenants(true),
                    SavedReportsTable,
                    CurrentDriver).RemoveReportXmlDefFromCache(reportInfo);
            }

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "DeleteReportSet");
        }

        /// <summary>
        /// Always lists through the cache obtained for all tenants, the table and the current
        /// driver, whether or not LrcStorage.Active is set.
        /// </summary>
        public override ReportInfo[] ListReports()
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "DatabaseAdHocConfig", "ListReports");
            Driver currDriver = CurrentDriver;
            ReportInfo[] retInfo = LrcStorage.GetOrCreateLrc(
                    AdHocConfig.ListTenants(true),
                    SavedReportsTable,
                    currDriver).ListReports(currDriver);
            // Logs only the number of reports returned.
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "ListReports", LogCommand.AddStringValue, "result.Count", retInfo.Length.ToString());
            return retInfo;
        }

        public string SavedReportsTable
        {
            get { return _savedReportsTable; }
            set { _savedReportsTable = value; }
        }

        public Driver SavedReportsDriver
        {
            get { return _savedReportsDriver; }
            set { _savedReportsDriver = value; }
        }

        /// <summary>
        /// Precedence is SavedReportsDriver first, then the passed default, which may itself be
        /// null.
        /// </summary>
        internal Driver GetCurrentDriver(Driver defaultDriver)
        {
            if (_savedReportsDriver != null)
                return _savedReportsDriver;
            return defaultDriver;
        }

        /// <summary>
        /// Falls back to AdHocContext.Driver; methods that have aux data call GetCurrentDriver with
        /// the aux driver instead.
        /// </summary>
        internal Driver CurrentDriver
        {
            get 
            {
                return this.GetCurrentDriver(AdHocContext.Driver);
            }
        }

        /// <summary>
        /// This method returns a value indicating whether the table with the name defined by the property SavedReportsTable exists or not.
        /// If SavedReportsDriver is FusionDriver, then exception is raised.
        /// </summary>
        public bool IsArchiveTableExists()
        {
            if (CurrentDriver is IFusionDriver)
                throw new Exception("Please use FileSystemAdHocConfig or specify SavedReportDriver property with MSSQLDriver or OracleDriver.");

            return CurrentDriver.ContainsTableName(this._savedReportsTable);
        }

        /// <summary>
        /// Deletes the template for the current user's tenant, then removes the form from the
        /// cache. Unlike the report-set methods it has no override hand-off and uses the name as
        /// given, without trimming.
        /// </summary>
        public override void DeleteTemplate(string fullReportSetName)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "DatabaseAdHocConfig", "DeleteTemplate", LogCommand.AddReportInfoData, "reportInfo", new ReportInfo(fullReportSetName), false);
            IDbCommand iCmd = CurrentDriver.DeleteReportTemplate(fullReportSetName, AdHocSettings.CurrentUserTenantId);
            CurrentDriver.ExecuteNonQueryRW(iCmd);

            if (LrcStorage.Active)
            {
                LrcStorage.GetOrCreateLrc(
                    AdHocConfig.ListTenants(true),
                    SavedReportsTable,
                    CurrentDriver).RemoveFormFromCache(new ReportInfo(fullReportSetName));
            }

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "DeleteTemplate");
        }

        /// <summary>
        /// Returns the stored form text for the report, or null. Here the cache switch comes from
        /// auxData rather than from LrcStorage.Active.
        /// </summary>
        internal override string LoadTemplate(ReportInfo reportInfo, ReportListAuxData auxData)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "DatabaseAdHocConfig", "LoadTemplate", LogCommand.AddReportInfoData, "reportInfo", reportInfo, false);
            if (GetType().GetMethod("LoadTemplate", new Type[] { typeof(string) }).DeclaringType != typeof(AdHocConfig))
            {
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "LoadTemplate", LogCommand.AddSimpleMessage, "Method is overriden");
                return LoadTemplate(reportInfo.FullName);
            }

            string template;
            if (auxData.ReportListCacheStorageActive)
            {
                ListReportsCache lrc = LrcStorage.PickLrc(reportInfo.ReportListKey);
                if (lrc != null)
                {
                    template = lrc.GetForm(reportInfo);
                }
                else
                {
                    // When no cache is picked by list key, one is obtained from the aux tenant
                    // list, this table and the aux-based driver.
                    template = LrcStorage.GetOrCreateLrc(auxData.ListTenantsTrueTrue, this.SavedReportsTable, GetCurrentDriver(auxData.Driver)).GetForm(reportInfo);
                }
            }
            else
            {
                Driver currDriver = GetCurrentDriver(auxData.Driver);
                // Without the cache, the form is the "Form" column of the first row of the first
                // table; an empty or missing result gives null.
                IDbCommand cmd = currDriver.GetReportTemplate(reportInfo.FullName, auxData.Setting_CurrentUserTenantId);
                DataSet ds = currDriver.GetDataSet(cmd);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    template = ds.Tables[0].Rows[0]["Form"].ToString();
                }
                else
                {
                    template = null;
                }
            }

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "LoadTemplate", LogCommand.AddStringValue, "template", template);
            return template;
        }

        public override void SaveTemplate(string fullReportSetName, string template)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "DatabaseAdHocConfig", "SaveTemplate", LogCommand.AddReportInfoData, "reportInfo", new ReportInfo(fullReportSetName), false, LogCommand.AddStringValue, "template", template);
            // The driver writes the form for the current user's tenant, and the same text is then
            // mirrored into the cache when it is active.
            CurrentDriver.UpdateForm(SavedReportsTable, fullReportSetName, template, AdHocSettings.CurrentUserTenantId);


            if (LrcStorage.Active)
            {
                LrcStorage.GetOrCreateLrc(
                    AdHocConfig.ListTenants(true),
                    SavedReportsTable,
                    CurrentDriver).UpdateFormInCache(new ReportInfo(fullReportSetName), template);
            }

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "DatabaseAdHocConfig", "SaveTemplate");
        }

        public override byte[] LoadThumbnail(ReportInfo reportInfo)
        {
            throw new NotImplementedException();
        }

        public override void DeleteThumbnail(ReportInfo reportInfo)
        {
            throw new NotImplementedException();
        }

        public override void SaveThumbnail(ReportInfo reportInfo, Bitmap thumbnail)
        {
            throw new NotImplementedException();
        }

        public override bool ThumbnailExists(ReportInfo reportInfo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The default table name is "TelteraAdHocReports".
        /// </summary>
        public DatabaseAdHocConfig() : this("TelteraAdHocReports") { }
        /// <summary>
        /// Sets only the table name; SavedReportsDriver stays null, so the context or aux driver is
        /// used until it is assigned.
        /// </summary>
        public DatabaseAdHocConfig(string savedReportsTable)
        {
            _savedReportsTable = savedReportsTable;
        }
    }
}
