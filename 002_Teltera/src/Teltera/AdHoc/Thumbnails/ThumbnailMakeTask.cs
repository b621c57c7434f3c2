/*
 * Holds one queued thumbnail job, either to render and store a report image or only to delete it.
 * The caller sets the inputs through the constructor. The queueing code then adds the database
 * commands and DBMS. The background worker fills in VertSize, Thumbnail, Finished and Success, and
 * clears the references once the job is dispatched.
 */
using Teltera.AdHoc.Database;
using System.Data;
using System.Drawing;

namespace Teltera.AdHoc.Thumbnails
{
    public class ThumbnailMakeTask
    {
        /// <summary>
        /// Set by the worker: false while conversion runs and true once it ends, whatever the
        /// outcome.
        /// </summary>
        internal bool Finished = false;
        /// <summary>
        /// Height of the full-width snapshot in pixels, computed by the worker from the thumbnail's
        /// aspect ratio.
        /// </summary>
        internal int VertSize;
        /// <summary>
        /// Decides whether the worker saves the thumbnail or deletes the stored one.
        /// </summary>
        internal bool Success = false;
        internal string Html = null;
        /// <summary>
        /// Registration key of the job in the shared task table. It is removed when the job ends so
        /// the same report can be queued again.
        /// </summary>
        internal string TaskId = null;
        /// <summary>
        /// Both commands stay null unless the configuration is database-backed.
        /// </summary>
        internal IDbCommand SaveCommand = null;
        internal IDbCommand DeleteCommand = null;
        internal DBMS TargetDBMS;
        internal string SaveFileName = null;
        /// <summary>
        /// Filled by the resampler, or by a 1x1 bitmap during the save test before queueing.
        /// </summary>
        internal Bitmap Thumbnail = null;
        internal int ThumbnailWidth;
        internal int ThumbnailHeight;
        internal ReportInfo ReportInfo = null;
        internal AdHocConfig CurrentConfig = null;
        internal string InitiatorTenantId = null;
        /// <summary>
        /// Passed through unchanged for the save step.
        /// </summary>
        internal string AssumedListReportsCacheKey = "";
        /// <summary>
        /// Marks a job that skips rendering. Success then stays false, so the worker deletes the
        /// stored thumbnail.
        /// </summary>
        internal bool DeleteOnly = false;
        internal EvoPdfAzureCloudServiceConfig AzureConfig = null;

        internal ThumbnailMakeTask(string htmlData, int thumbnailWidth, int thumbnailHeight, ReportInfo reportInfo, string initiatorTenantId,
            string reportSnapshotId, AdHocConfig adhocConfig, string saveFileName, string assumedListReportsCacheKey, EvoPdfAzureCloudServiceConfig azureConfig)
        {
            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodCallNote, "ThumbnailMakeTask", "Constructor",
                LogCommand.AddBase64StringValue, "htmlData", htmlData);

            // A null input becomes an empty page. The prefix is the Internet Explorer
            // mark-of-the-web comment, placed before the HTML after network activity is flagged as
            // blocked.
            Html = "<!-- saved from url=(0014)about:internet -->" + Teltera.AdHoc.Toolkits.HtmlToolkit.AppendBlockNetworkActivityFlag(htmlData ?? "");
            ThumbnailWidth = thumbnailWidth;
            ThumbnailHeight = thumbnailHeight;
            this.ReportInfo = reportInfo;
            // These assignments change the caller's ReportInfo object itself, not a copy, so the
            // caller sees the predefined values too.
            this.ReportInfo.PredefinedConfig = adhocConfig;
            this.ReportInfo.PredefinedUseReportID = AdHocSettings.UseReportID;
            this.ReportInfo.PredefinedCategoryCharacter = AdHocSettings.CategoryCharacter;
            InitiatorTenantId = initiatorTenantId;
            TaskId = reportSnapshotId;
            CurrentConfig = adhocConfig;
            SaveFileName = saveFileName;
            AssumedListReportsCacheKey = assumedListReportsCacheKey;
            AzureConfig = azureConfig;

            Log.WriteToLog(LogArea.Thumbnails, LogCommand.AddMethodExitNote, "ThumbnailMakeTask", "Constructor");
        }
    }
}
