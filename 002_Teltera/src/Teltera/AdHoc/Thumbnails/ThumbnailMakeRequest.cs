/*
 * Bundles the inputs for producing one report thumbnail: HTML source, target pixel size, report
 * and tenant identifiers, configuration and output file name. The constructor also stamps the
 * passed configuration and two global AdHocSettings values onto the given ReportInfo. Cleanup
 * clears the HTML and the report reference.
 */
namespace Teltera.AdHoc.Thumbnails
{
    class ThumbnailMakeRequest
    {
        internal string HtmlData;        
        internal int ThumbnailWidth;
        internal int ThumbnailHeight;
        internal ReportInfo ReportInfo;
        internal string InitiatorTenantId;
        internal string ReportSnapshotId;
        internal AdHocConfig AdHocConfig;
        internal string SaveFileName;
        internal bool DeleteOnly;

        /// <summary>
        /// Starts as an empty string, but the constructor always overwrites it with the passed
        /// value, including null.
        /// </summary>
        internal string AssumedListReportsCacheKey = "";

        internal ThumbnailMakeRequest(string htmlData, int thumbnailWidth, int thumbnailHeight, 
            ReportInfo reportInfo, string initiatorTenantId, string reportSnapshotId, AdHocConfig adhocConfig,
            string saveFileName, 
            string assumedListReportsCacheKey)
        {
            HtmlData = htmlData;            
            ThumbnailWidth = thumbnailWidth;
            ThumbnailHeight = thumbnailHeight;
            ReportInfo = reportInfo;
            // Changes the caller's ReportInfo object in place, and throws if reportInfo is null.
            ReportInfo.PredefinedConfig = adhocConfig;
            ReportInfo.PredefinedUseReportID = AdHocSettings.UseReportID;
            ReportInfo.PredefinedCategoryCharacter = AdHocSettings.CategoryCharacter;
            InitiatorTenantId = initiatorTenantId;
            ReportSnapshotId = reportSnapshotId;
            AdHocConfig = adhocConfig;
            
            SaveFileName = saveFileName;
            AssumedListReportsCacheKey = assumedListReportsCacheKey;
        }

        /// <summary>
        /// Only HtmlData and ReportInfo are cleared; every other field keeps its value.
        /// </summary>
        internal void Cleanup()
        {
            this.HtmlData = null;
            this.ReportInfo = null;
        }
    }    
}
