/*
 * Keeps report sets, templates and thumbnails as files, and keeps the report list cache
 * (ListReportsCache through LrcStorage) in step with them when it is active. Each report load,
 * save and delete first checks by reflection whether a subclass overrides the name-based overload
 * of AdHocConfig, and if so hands the call to that override with the report's FullName. Otherwise
 * loads try the cache before the file, while saves and deletes change the file first and the cache
 * after it. File paths come from Utility.GetReportAuxiliaryFilePath, fed with the report's
 * category, name and tenant, the current user's tenant and the application root.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Thumbnails;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Stores report sets as XML files under ReportPath: [~tenant/]category folders/name.xml, the
    /// layout ListReportsCache reads. Templates go under AdHocSettings.TemplatesPath, thumbnails
    /// under ReportPath/Thumbnails.
    /// </summary>
    [Serializable]
    public class FileSystemAdHocConfig : AdHocConfig
    {
        /// <summary>
        /// Stays null until set; while it is null ReportPath follows the setting, so assigning null
        /// restores that fallback.
        /// </summary>
        private string _reportPath;

        /// <summary>
        /// The reports folder; AdHocSettings.ReportsPath unless set.
        /// </summary>
        public string ReportPath
        {
            get { return _reportPath ?? AdHocSettings.ReportsPath; }
            set { _reportPath = value; }
        }

        /// <summary>
        /// Inside an HTTP request this is the mapped virtual root "~"; otherwise it is the
        /// AppDomain's base directory, so paths still resolve when no request is current.
        /// </summary>
        private static string RootAppPath
        {
            get
            {
                if (HttpContext.Current != null && HttpContext.Current.Server != null)
                    return HttpContext.Current.Server.MapPath("~");
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// The file of the report set.
        /// </summary>
        public string ReportFileName(ReportInfo reportInfo, bool forceCreateFolder)
        {
            // LoadReportSet and DeleteReportSet pass forceCreateFolder as false, and SaveReportSet
            // passes it as true.
            return Utility.GetReportAuxiliaryFilePath(ReportPath, reportInfo.Category, reportInfo.Name, reportInfo.TenantID, null, "xml",
                forceCreateFolder, AdHocSettings.CurrentUserTenantId, RootAppPath);
        }

        /// <summary>
        /// The template (form) file of the report set; with mustExist, null when there is none.
        /// </summary>
        public string ReportTemplateName(ReportInfo reportInfo, bool mustExist, string templatesPath, string currentUserTenantId, string mapPath)
        {
            // The folder flag is !mustExist, so only lookups made for writing, as in SaveTemplate,
            // pass true; a null mapPath falls back to RootAppPath.
            string fileName = Utility.GetReportAuxiliaryFilePath(templatesPath, reportInfo.Category, reportInfo.Name, reportInfo.TenantID, null, "xml",
                !mustExist, currentUserTenantId, mapPath ?? RootAppPath);
            // With mustExist, an empty path and a missing file both give null, which LoadTemplate
            // and DeleteTemplate test instead of checking the file themselves.
            if (mustExist && (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)))
                return null;
            return fileName;
        }

        public override ReportSet LoadReportSet(ReportInfo reportInfo, DatabaseSchema schema)
        {
            HttpContext context = HttpContext.Current;
            ReportListAuxData rlad;
            // A caller may park the aux data in the request under this key. It is removed once
            // taken, so it serves one load only, and a later load in the same request builds a
            // fresh one from the schema.
            if (!RequestToolkit.TryPick<ReportListAuxData>("LoadReportSet_Call_ReportListAuxData", out rlad, context))
            {
                rlad = new ReportListAuxData(schema);
            }
            else
            {
                RequestToolkit.Remove("LoadReportSet_Call_ReportListAuxData", context);
            }

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "FileSystemAdHocConfig", "LoadReportSet", LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            // GetMethod finds LoadReportSet(string); its declaring type differs from AdHocConfig
            // only when a subclass overrides it, and then that override does the loading.
            if (GetType().GetMethod("LoadReportSet", new Type[] { typeof(string) }).DeclaringType != typeof(AdHocConfig))
            {
                ReportSet retSet = LoadReportSet(reportInfo.FullName);
                // Only when no schema was given does a set exposed as a datasource have its
                // exposed table text deserialized here, with the same aux data.
                if (schema == null && retSet != null && retSet.ExposeAsDatasource && !String.IsNullOrEmpty(retSet._exposedTable))
                {
                    retSet.TryDeserializeExposedTable(retSet._exposedTable, rlad);
                }
                return retSet;
            }

            string xmlDef = null;
            // The XML comes from the cache picked by the report's list key when one exists, using
            // the aux data; otherwise it comes from the cache for the tenant list under
            // ReportPath, which is created if needed.
            if (LrcStorage.Active)
            {
                ListReportsCache lrc = LrcStorage.PickLrc(reportInfo.ReportListKey);
                xmlDef = lrc != null
                    ? lrc.GetReportXmlDef(reportInfo, rlad)
                    : LrcStorage.GetOrCreateLrc(rlad.ListTenantsTrueTrue, ReportPath).GetReportXmlDef(reportInfo);
            }

            // An empty result, as when the cache is off or lacks the report, falls back to reading
            // the file; a missing or empty file gives null.
            if (String.IsNullOrEmpty(xmlDef))
            {
                string fileName = ReportFileName(reportInfo, false);
                if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                    return null;
                xmlDef = File.ReadAllText(fileName);
                if (String.IsNullOrEmpty(xmlDef))
                    return null;
            }

            ReportSet resultSet = new ReportSet(rlad);
            try
            {
                // ReportToLoad is set on the aux data that ReadXml receives, before the read
                // starts.
                rlad.ReportToLoad = reportInfo;
                resultSet.ReadXml(xmlDef, rlad);
                resultSet.DateCreated = reportInfo.CreatedDate;
            }
            catch (Exception ex)
            {
                // A parse failure is logged with the report info and turned into null, so callers
                // see a bad file the same way as a missing one.
                Log.WriteError(Log.AddReportInfoData("reportInfo", reportInfo, true), ex);
                return null;
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "FileSystemAdHocConfig", "LoadReportSet", LogCommand.AddVariableBaseDesc, "reportSet", resultSet, false);
            return resultSet;
        }

        public override void SaveReportSet(ReportInfo reportInfo, ReportSet reportSet)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "FileSystemAdHocConfig", "SaveReportSet", LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            // This is the same override check as in LoadReportSet, made against
            // SaveReportSet(string, ReportSet).
            if (GetType().GetMethod("SaveReportSet", new Type[] { typeof(string), typeof(ReportSet) }).DeclaringType != typeof(AdHocConfig))
            {
                SaveReportSet(reportInfo.FullName, reportSet);
                return;
            }

            // The file is written before the cache is updated, so if the write throws, the cache
            // keeps the old XML.
            File.WriteAllText(ReportFileName(reportInfo, true), reportSet.WriteXml(true));

            if (LrcStorage.Active)
            {
                LrcStorage.GetOrCreateLrc(AdHocConfig.ListTenants(true), ReportPath).UpdateReportXmlDefInCache(reportInfo, reportSet);
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "FileSystemAdHocConfig", "SaveReportSet");
        }

        public override void DeleteReportSet(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "FileSystemAdHocConfig", "DeleteReportSet", LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            if (GetType().GetMethod("DeleteReportSet", new Type[] { typeof(string) }).DeclaringType != typeof(AdHocConfig))
            {
                DeleteReportSet(reportInfo.FullName);
                return;
            }

            // A missing file is not an error, and the cache entry is still removed below.
            string fileName = ReportFileName(reportInfo, false);
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                File.Delete(fileName);

            if (LrcStorage.Active)
            {
                LrcStorage.GetOrCreateLrc(AdHocConfig.ListTenants(true), ReportPath).RemoveReportXmlDefFromCache(reportInfo);
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "FileSystemAdHocConfig", "DeleteReportSet");
        }

        public override ReportInfo[] ListReports()
        {
            // Unlike loads, listing goes through the report list cache whatever the value of
            // LrcStorage.Active.
            return LrcStorage.GetOrCreateLrc(AdHocConfig.ListTenants(true), ReportPath).ListReports();
        }

        internal override string LoadTemplate(ReportInfo reportInfo, ReportListAuxData auxData)
        {
            if (GetType().GetMethod("LoadTemplate", new Type[] { typeof(string) }).DeclaringType != typeof(AdHocConfig))
            {
                return LoadTemplate(reportInfo.FullName);
            }
            // Here the aux data's ReportListCacheStorageActive decides instead of
            // LrcStorage.Active. When it is set, the form comes from the cache alone, and a null
            // from the cache is returned without reading any file.
            if (auxData.ReportListCacheStorageActive)
            {
                ListReportsCache lrc = LrcStorage.PickLrc(reportInfo.ReportListKey);
                return lrc != null
                    ? lrc.GetForm(reportInfo)
                    : LrcStorage.GetOrCreateLrc(auxData.ListTenantsTrueTrue, ReportPath).GetForm(reportInfo);
            }
            // mustExist is true, so a report without a template gives null instead of ReadAllText
            // throwing on a missing file.
            string fileName = ReportTemplateName(reportInfo, true, AdHocSettings.TemplatesPath, auxData.Setting_CurrentUserTenantId, null);
            return fileName == null ? null : File.ReadAllText(fileName);
        }

        public override void DeleteTemplate(string templateName)
        {
            // The name becomes a ReportInfo so that the template file and the cache entry are
            // found the same way as for reports, using the current user's tenant.
            var reportInfo = new ReportInfo(templateName);
            string fileName = ReportTemplateName(reportInfo, true, AdHocSettings.TemplatesPath, AdHocSettings.CurrentUserTenantId, null);
            if (fileName != null)
                File.Delete(fileName);
            if (LrcStorage.Active)
            {
                LrcStorage.GetOrCreateLrc(AdHocConfig.ListTenants(true), ReportPath).RemoveFormFromCache(reportInfo);
            }
        }

        public override void SaveTemplate(string templateName, string templateData)
        {
            var reportInfo = new ReportInfo(templateName);
            // mustExist is false so a path can be built for a file that does not exist yet;
            // WriteAllText replaces any existing template.
            File.WriteAllText(ReportTemplateName(reportInfo, false, AdHocSettings.TemplatesPath, AdHocSettings.CurrentUserTenantId, null), templateData);
            if (LrcStorage.Active)
            {
                LrcStorage.GetOrCreateLrc(AdHocConfig.ListTenants(true), ReportPath).UpdateFormInCache(reportInfo, templateData);
            }
        }

        public override byte[] LoadThumbnail(ReportInfo reportInfo)
        {
            // A missing thumbnail gives null rather than an exception.
            string fileName = ThumbnailManager.GetThumbnailFilePath(reportInfo);
            return File.Exists(fileName) ? File.ReadAllBytes(fileName) : null;
        }

        public override void SaveThumbnail(ReportInfo reportInfo, Bitmap thumbnail)
        {
            // The thumbnail is stored as PNG at the path ThumbnailManager gives for the report,
            // replacing the earlier image.
            thumbnail.Save(ThumbnailManager.GetThumbnailFilePath(reportInfo), ImageFormat.Png);
        }

        public override void DeleteThumbnail(ReportInfo reportInfo)
        {
            string fileName = ThumbnailManager.GetThumbnailFilePath(reportInfo);
            if (File.Exists(fileName))
                File.Delete(fileName);
        }

        public override bool ThumbnailExists(ReportInfo reportInfo)
        {
            return File.Exists(ThumbnailManager.GetThumbnailFilePath(reportInfo));
        }
    }
}
