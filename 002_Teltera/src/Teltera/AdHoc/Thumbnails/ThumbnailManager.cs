/*
 * Answers whether a report has a thumbnail, builds the URL used to fetch it, and loads, saves or
 * deletes its PNG image. Each operation first honours a custom AdHocConfig that overrides the
 * matching method. Next it tries a list-reports cache picked or created through LrcStorage, then
 * the store behind the config: a database reached through the current driver, or a PNG file under
 * the reports path. When neither a config nor a cache can answer, a static in-memory dictionary
 * filled by SetThumbnailForNoSession is used. Loaded data is either image bytes or a one-byte
 * ThumbnailStatus marker; save and delete also refresh the cache entry.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Thumbnails
{
    internal static class ThumbnailManager
    {
        /// <summary>
        /// Fallback store keyed by ReportInfo.GetReportInfoKey(false). SetThumbnailForNoSession
        /// writes it and the NoSession helpers read it. Being a ConcurrentDictionary, it can be
        /// read and written from several threads at once.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte[]> ThumbnailsStorage = new ConcurrentDictionary<string, byte[]>();
        private static byte[] _generatingThumbnail;

        /// <summary>
        /// The root path comes from the current web request's server mapping when there is one.
        /// Outside a request it stays null and is passed on as null.
        /// </summary>
        internal static string GetThumbnailFilePath(ReportInfo reportInfo)
        {
            string rootAppPath = null;

            if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Server != null)
            {
                rootAppPath = System.Web.HttpContext.Current.Server.MapPath("~");
            }

            return GetThumbnailFilePath(reportInfo, AdHocSettings.ReportsPath, AdHocSettings.CurrentUserTenantId, rootAppPath);
        }

        /// <summary>
        /// The path is built by Utility.GetReportAuxiliaryFilePath under a Thumbnails subfolder
        /// with a png extension, from the report's category, name and tenant.
        /// </summary>
        internal static string GetThumbnailFilePath(ReportInfo reportInfo, string reportsPath, string currentUserTenantId, string rootAppPath)
        {
            return Utility.GetReportAuxiliaryFilePath(reportsPath, reportInfo.Category, reportInfo.Name, reportInfo.TenantID, "Thumbnails", "png", true, currentUserTenantId, rootAppPath);
        }

        /// <summary>
        /// ThumbnailExists also returns true when generation is disabled or in progress, so those
        /// cases still get a thumbnail command URL rather than the template image.
        /// </summary>
        internal static string GetThumbnailUrl(ReportInfo reportInfo, ReportListAuxData auxData)
        {
            if (ThumbnailExists(reportInfo, auxData))
            {
                // Global reports are addressed by the "_global_" marker instead of the user's
                // tenant. For example, tenant "A" viewing a global report sends wsarg1=_global_.
                string reportTenantOrGlobalForGlobal = auxData.Setting_CurrentUserTenantId;
                if (Utility.IsGlobalReportInfo(auxData.Setting_CurrentUserTenantId, reportInfo.TenantID))
                {
                    reportTenantOrGlobalForGlobal = "_global_";
                }

                // Placeholders: 0 is the prefix, 1 the full name, 2 the tenant or global marker, 3
                // the list key, 4 the report ID or empty, and 5 the pid parameter. Only 1 and 2
                // are URL-encoded.
                const string N = "{0}wscmd=thumbnail&wsarg0={1}&wsarg1={2}&wsarg2={3}&wsarg3={4}{5}";

                // The response server prefix is used when the custom config overrides
                // LoadThumbnail or ListReports. Otherwise the resources provider prefix is used.
                var urlPrefix = (AdHocConfig.MethodIsOverriddenInCustomConfig("LoadThumbnail", new Type[] { typeof(ReportInfo) }, auxData.AdHocConfig) ||
                                 AdHocConfig.MethodIsOverriddenInCustomConfig("ListReports", new Type[0], auxData.AdHocConfig))
                                    ? auxData.Setting_ResponseServerWithDelimiter
                                    : auxData.Setting_ResourcesProviderWithDelimiter;
                string thumbnailUrl = string.Format(N,
                                                    urlPrefix,
                                                    System.Web.HttpUtility.UrlEncode(reportInfo.FullName),
                                                    System.Web.HttpUtility.UrlEncode(reportTenantOrGlobalForGlobal),
                                                    reportInfo.ReportListKey ?? "",
                                                    auxData.Setting_UseReportID ? reportInfo.ReportID : "",
                                                    RequestToolkit.GetPidParameterWithDelimiterCached("izpid")
                                                    );
                return thumbnailUrl;
            }
            else
            {
                // With no thumbnail, the URL points at a template image that DefaultThumbnail
                // picks for this report.
                return auxData.Setting_ResourcesProviderWithDelimiter + "image=" + DefaultThumbnail.GetThumbnailTemplateImage(reportInfo) + RequestToolkit.GetPidParameterWithDelimiterCached("izpid");
            }
        }

        internal static string GetThumbnailUrl(ReportInfo reportInfo)
        {
            return GetThumbnailUrl(reportInfo, new ReportListAuxData());
        }

        /// <summary>
        /// Checks the backing store directly, bypassing the list-reports cache. The file-system
        /// branch takes its path from the global settings, not from auxData. Config types other
        /// than database or file system are treated as having a thumbnail.
        /// </summary>
        private static bool ThumbnailExistsNoLRC(ReportInfo reportInfo, ReportListAuxData auxData)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailManager", "ThumbnailExistsNoLRC",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, false
                );
            bool snapshotExists = false;

            if (auxData.AdHocConfig is FileSystemAdHocConfig)
            {
                if (File.Exists(GetThumbnailFilePath(reportInfo))) snapshotExists = true;
            }
            else if (auxData.AdHocConfig is DatabaseAdHocConfig)
            {
                string reportTenantOrGlobalForGlobal = auxData.Setting_CurrentUserTenantId;
                if (Utility.IsGlobalReportInfo(auxData.Setting_CurrentUserTenantId, reportInfo.TenantID))
                {
                    reportTenantOrGlobalForGlobal = "_global_";
                }

                try
                {
                    // The driver's VerifyThumbnail command runs on a newly opened connection,
                    // which is disposed after the scalar read. Any non-null, non-DBNull result
                    // counts as present; errors are logged and count as absent.
                    var cmd = ((DatabaseAdHocConfig)auxData.AdHocConfig).CurrentDriver.VerifyThumbnail(reportInfo.FullName, reportTenantOrGlobalForGlobal);
                    object scalarRes;
                    using (var conn = ((DatabaseAdHocConfig)auxData.AdHocConfig).CurrentDriver.ConnectionOpened)
                    {
                        cmd.Connection = conn;
                        scalarRes = cmd.ExecuteScalar();
                    }

                    if (scalarRes != null && scalarRes.GetType() != typeof(DBNull)) snapshotExists = true;
                }
                catch (Exception ex)
                {
                    Log.WriteError("e", ex);
                    snapshotExists = false;
                }
            }
            else
            {
                snapshotExists = true;
            }

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailManager", "ThumbnailExistsNoLRC",
                LogCommand.AddVariableBaseDesc, "snapshotExists", snapshotExists, true
                );
            return snapshotExists;
        }

        internal static bool ThumbnailExists(ReportInfo reportInfo, ReportListAuxData auxData)
        {
            // Returns true without checking when generation is disabled or a thumbnail is being
            // generated, so callers treat both cases as present.
            if (!auxData.Setting_GenerateThumbnails)
            {
                return true;
            }

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailManager", "ThumbnailExists",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, false
                );

            if (ThumbnailMaker.IsThumbnailGenerationInProgress(reportInfo, auxData.Setting_CurrentUserTenantId))
            {
                return true;
            }

            bool snapshotsExist = false;

            // A custom ThumbnailExists override takes priority over every other source. Its
            // exceptions are logged and leave the result false.
            if (AdHocConfig.MethodIsOverriddenInCustomConfig("ThumbnailExists", new Type[] { typeof(ReportInfo) }, auxData.AdHocConfig))
            {
                try
                {
                    snapshotsExist = auxData.AdHocConfig.ThumbnailExists(reportInfo);
                }
                catch (Exception ex)
                {
                    Log.WriteError("e", ex);
                }
            }
            else
            {
                // configDone records whether some source could answer. It starts true only when a
                // config exists, and the cache branch sets it when an LRC is found. If it is still
                // false at the end, the in-memory fallback decides. For example, with cache
                // storage active, no cached LRC and no config, ThumbnailExistsNoSession is
                // consulted.
                bool configDone = auxData.AdHocConfig != null;

                if (auxData.ReportListCacheStorageActive)
                {
                    ListReportsCache lrc = LrcStorage.PickLrc(reportInfo.ReportListKey);
                    if (lrc != null)
                    {
                        configDone = true;
                        snapshotsExist = lrc.ThumbnailExists(reportInfo);
                    }
                    else if (auxData.AdHocConfig != null)
                    {
                        // With no cached LRC for this list key, one is fetched or built for all
                        // tenants. Database configs build it from the saved-reports table through
                        // the driver, and file-system configs from the reports folder.
                        if (auxData.AdHocConfig is DatabaseAdHocConfig)
                        {
                            snapshotsExist = LrcStorage.GetOrCreateLrc(auxData.ListTenantsTrueTrue,
                                auxData.Setting_SavedReportsTable, ((DatabaseAdHocConfig)auxData.AdHocConfig).GetCurrentDriver(auxData.Driver)).ThumbnailExists(reportInfo);
                        }
                        else if (auxData.AdHocConfig is FileSystemAdHocConfig)
                        {
                            snapshotsExist = LrcStorage.GetOrCreateLrc(auxData.ListTenantsTrueTrue,
                                auxData.Setting_ReportsPath).ThumbnailExists(reportInfo);
                        }
                        else
                        {
                            snapshotsExist = true;
                        }
                    }
                }
                else if (auxData.AdHocConfig != null)
                {
                    snapshotsExist = ThumbnailExistsNoLRC(reportInfo, auxData);
                }

                if (!configDone)
                {
                    snapshotsExist = ThumbnailExistsNoSession(reportInfo);
                }
            }


            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailManager", "ThumbnailExists",
                LogCommand.AddVariableBaseDesc, "snapshotsExist", snapshotsExist, true
                );

            return snapshotsExist;
        }

        internal static bool ThumbnailExists(ReportInfo reportInfo)
        {
            return ThumbnailExists(reportInfo, new ReportListAuxData());
        }

        /// <summary>
        /// Removes the stored image through the override, the task's prepared database delete
        /// command, or the task's file. Success is false when the chosen step throws. Afterwards
        /// the cache entry is removed regardless of success, provided the task's assumed LRC is
        /// cached.
        /// </summary>
        internal static bool DeleteThumbnail(ThumbnailMakeTask task)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailManager", "DeleteThumbnail",
                LogCommand.AddVariableBaseDesc, "task.TaskId", task.TaskId, true
                );
            bool success = true;

            if (AdHocConfig.MethodIsOverriddenInCustomConfig("DeleteThumbnail", new Type[] { typeof(ReportInfo) }, task.CurrentConfig))
            {
                try
                {
                    task.CurrentConfig.DeleteThumbnail(task.ReportInfo);
                }
                catch (Exception ex)
                {
                    Log.WriteError("e", ex);
                    success = false;
                }
            }
            else
            {
                if (task.CurrentConfig is DatabaseAdHocConfig)
                {
                    try
                    {
                        task.DeleteCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError("e2", ex);
                        success = false;
                    }
                    finally
                    {
                        // Disposed in finally, so the command is released even when the delete
                        // fails.
                        if (task.DeleteCommand != null) task.DeleteCommand.Dispose();
                    }
                }
                else if (task.CurrentConfig is FileSystemAdHocConfig)
                {
                    try
                    {
                        // File.Delete does not throw for a missing file, so an absent thumbnail
                        // still counts as deleted.
                        File.Delete(task.SaveFileName);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError("e", ex);
                        success = false;
                    }
                }
            }

            var assumedLrc = LrcStorage.PickLrc(task.AssumedListReportsCacheKey);
            if (assumedLrc != null)
            {
                assumedLrc.RemoveThumbnailFromCache(task.ReportInfo);
            }

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailManager", "DeleteThumbnail",
                LogCommand.AddVariableBaseDesc, "success", success, true
                );
            return success;
        }

        /// <summary>
        /// Writes the task's bitmap as PNG through the override, the prepared database save
        /// command, or a file created or overwritten at the task's save path. The cache entry is
        /// then updated with the PNG bytes whether or not the write succeeded.
        /// </summary>
        internal static bool SaveThumbnail(ThumbnailMakeTask task)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailManager", "SaveThumbnail",
                LogCommand.AddVariableBaseDesc, "task.TaskId", task.TaskId, true
                );
            bool success = true;

            if (AdHocConfig.MethodIsOverriddenInCustomConfig("SaveThumbnail", new Type[] { typeof(ReportInfo), typeof(Bitmap) }, task.CurrentConfig))
            {
                try
                {
                    task.CurrentConfig.SaveThumbnail(task.ReportInfo, task.Thumbnail);
                }
                catch (Exception ex)
                {
                    Log.WriteError("e", ex);
                    success = false;
                }
            }
            else
            {
                if (task.CurrentConfig is DatabaseAdHocConfig)
                {
                    try
                    {
                        IDataParameter snapshotParam = task.SaveCommand.CreateParameter();
                        // SQL Server parameter names carry the @ prefix, and other databases get
                        // the bare name. PostgreSQL receives a Base64 string and the others
                        // receive raw bytes, which matches how LoadThumbnailNoLrc decodes them.
                        snapshotParam.ParameterName = task.TargetDBMS == DBMS.MSSql ? "@param0" : "param0";
                        if (task.TargetDBMS == DBMS.PostgreSQL)
                        {
                            snapshotParam.Value = Utility.BitmapToBase64String(task.Thumbnail, ImageFormat.Png);
                        }
                        else
                        {
                            snapshotParam.Value = Utility.BitmapToByteArray(task.Thumbnail, ImageFormat.Png);
                        }
                        task.SaveCommand.Parameters.Add(snapshotParam);
                        task.SaveCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError("e2", ex);
                        success = false;
                    }
                    finally
                    {
                        // Disposed in finally, so the command is released even after a failed
                        // execute.
                        if (task.SaveCommand != null) task.SaveCommand.Dispose();
                    }
                }
                else if (task.CurrentConfig is FileSystemAdHocConfig)
                {
                    try
                    {
                        using (var fs = new FileStream(task.SaveFileName, FileMode.Create))
                        {
                            task.Thumbnail.Save(fs, ImageFormat.Png);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError("e", ex);
                        success = false;
                    }

                }
            }

            var assumedLrc = LrcStorage.PickLrc(task.AssumedListReportsCacheKey);
            if (assumedLrc != null)
            {
                assumedLrc.UpdateThumbnailInCache(task.ReportInfo, Utility.BitmapToByteArray(task.Thumbnail, ImageFormat.Png));
            }

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailManager", "SaveThumbnail",
                LogCommand.AddVariableBaseDesc, "success", success, true
                );
            return success;
        }

        /// <summary>
        /// Reads straight from the backing store. Any error is logged and yields null, which
        /// LoadThumbnail turns into NotFound.
        /// </summary>
        private static byte[] LoadThumbnailNoLrc(ReportInfo reportInfo, AdHocConfig config)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailManager", "LoadThumbnailNoLrc",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, false
                );
            byte[] data = null;

            if (config is DatabaseAdHocConfig)
            {
                try
                {
                    string reportTenantOrGlobalForGlobal = AdHocSettings.CurrentUserTenantId;
                    if (Utility.IsGlobalReportInfo(AdHocSettings.CurrentUserTenantId, reportInfo.TenantID))
                    {
                        reportTenantOrGlobalForGlobal = "_global_";
                    }

                    var drv = ((DatabaseAdHocConfig)config).CurrentDriver;

                    // Only the Thumbnail column of the first row is used. An empty result, or a
                    // value that is not a byte array, leaves data null.
                    var ds = drv.GetDataSet(drv.GetReportThumbnail(reportInfo.FullName, reportTenantOrGlobalForGlobal));

                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        if (drv.TargetDBMS == DBMS.PostgreSQL)
                        {
                            data = Convert.FromBase64String(ds.Tables[0].Rows[0]["Thumbnail"].ToString());
                        }
                        else
                        {
                            data = ds.Tables[0].Rows[0]["Thumbnail"] as byte[];
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteError("e", ex);
                    data = null;
                }
            }
            else if (config is FileSystemAdHocConfig)
            {
                try
                {
                    // Uses the parameterless GetThumbnailFilePath, so the path depends on the
                    // current request and the global settings.
                    data = File.ReadAllBytes(GetThumbnailFilePath(reportInfo));
                }
                catch (Exception ex)
                {
                    Log.WriteError("e2", ex);
                    data = null;
                }
            }

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailManager", "LoadThumbnailNoLrc",
                LogCommand.AddVariableBaseDesc, "thumbnail", data, true
                );
            return data;
        }

        /// <summary>
        /// Returns image bytes or a single status byte. NotFound covers disabled generation and a
        /// missing image, and Generating is returned while a thumbnail for this report is being
        /// made. The config is used only when the storage provider is available; otherwise only a
        /// cached LRC or the in-memory fallback can answer.
        /// </summary>
        internal static byte[] LoadThumbnail(ReportInfo reportInfo)
        {
            if (!AdHocSettings.GenerateThumbnails)
            {
                return new byte[] { ThumbnailStatus.NotFound };
            }

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailManager", "LoadThumbnail",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, false
                );

            if (ThumbnailMaker.IsThumbnailGenerationInProgress(reportInfo, AdHocSettings.LatestUserTenantIdUnsafe))
            {
                return new byte[] { ThumbnailStatus.Generating };
            }

            byte[] data = null;

            bool providerAvailable = AdHocContext.Storage.ProviderAvailable;

            AdHocConfig config = providerAvailable ? (AdHocSettings.AdHocConfig) : null;

            if (providerAvailable && AdHocConfig.MethodIsOverriddenInCustomConfig("LoadThumbnail", new Type[] { typeof(ReportInfo) }, config))
            {
                try
                {
                    data = config.LoadThumbnail(reportInfo);
                }
                catch (Exception ex)
                {
                    Log.WriteError("e", ex);
                }
            }
            else
            {
                // Uses the same configDone scheme as ThumbnailExists. With no provider and no
                // cached LRC, the in-memory store answers.
                bool configDone = providerAvailable;

                if (LrcStorage.Active)
                {
                    ListReportsCache lrc = LrcStorage.PickLrc(reportInfo.ReportListKey);
                    if (lrc != null)
                    {
                        configDone = true;
                        data = lrc.GetThumbnail(reportInfo);
                    }
                    else if (providerAvailable)
                    {
                        if (config is DatabaseAdHocConfig)
                        {
                            data = LrcStorage.GetOrCreateLrc(AdHocConfig.ListTenants(true), AdHocSettings.SavedReportsTable,
                                ((DatabaseAdHocConfig)config).CurrentDriver).GetThumbnail(reportInfo);
                        }
                        else if (config is FileSystemAdHocConfig)
                        {
                            data = LrcStorage.GetOrCreateLrc(AdHocConfig.ListTenants(true), AdHocSettings.ReportsPath).GetThumbnail(reportInfo);
                        }
                        else
                        {
                            // Config types other than database or file system report NotFound.
                            data = new byte[] { ThumbnailStatus.NotFound };
                        }
                    }
                }
                else if (providerAvailable)
                {
                    data = LoadThumbnailNoLrc(reportInfo, config);
                }

                if (!configDone)
                {
                    data = LoadThumbnailNoSession(reportInfo);
                }
            }

            // Failed override calls and failed store reads arrive here as null and become
            // NotFound.
            if (data == null) data = new byte[] { ThumbnailStatus.NotFound };

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailManager", "LoadThumbnail",
                LogCommand.AddSimpleMessage, "thumbnail.Length=" + data.Length.ToString()
                );

            return data;
        }

        internal static void SetThumbnailForNoSession(ReportInfo reportInfo)
        {
            // Stores the report's current Thumbnail bytes under its key and replaces any earlier
            // entry. A null Thumbnail is stored as null.
            ThumbnailsStorage.AddOrUpdate(reportInfo.GetReportInfoKey(false), reportInfo.Thumbnail, (k, v) => { return reportInfo.Thumbnail; });
        }

        private static bool ThumbnailExistsNoSession(ReportInfo reportInfo)
        {
            byte[] thumbnail = LoadThumbnailNoSession(reportInfo);
            // Status markers are one byte long, so only a longer array counts as a real image. For
            // example, the one-byte NotFound marker gives false, as does a stored null.
            return (thumbnail != null && thumbnail.Length > 1);
        }

        /// <summary>
        /// Looks up the key built with false, then the key built with true, and returns NotFound
        /// when neither is stored.
        /// </summary>
        private static byte[] LoadThumbnailNoSession(ReportInfo reportInfo)
        {
            byte[] thumbnail;

            if (ThumbnailsStorage.TryGetValue(reportInfo.GetReportInfoKey(false), out thumbnail))
            {
                return thumbnail;
            }
            if (ThumbnailsStorage.TryGetValue(reportInfo.GetReportInfoKey(true), out thumbnail))
            {
                return thumbnail;
            }
            return new byte[] { ThumbnailStatus.NotFound };
        }
    }
}
