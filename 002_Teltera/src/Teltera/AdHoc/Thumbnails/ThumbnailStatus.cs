/*
 * Handles stored thumbnail data that may be a one-byte status marker instead of an image. A marker
 * for "generating" or "not found" is swapped for a built-in SVG with a matching content type, and
 * other data passes through untouched. A separate class picks a placeholder image name for a
 * report by reading its report-set XML and classifying which parts it contains.
 */
using Teltera.AdHoc.Toolkits;
using System;
using System.Linq;

namespace Teltera.AdHoc.Thumbnails
{
    internal static class ThumbnailStatus
    {
        /// <summary>
        /// A one-byte array holding 1 marks a missing thumbnail, and 2 marks one still being
        /// generated.
        /// </summary>
        internal static byte NotFound = 1;
        internal static byte Generating = 2;
        /// <summary>
        /// Only arrays of length exactly one are treated as markers. Null, empty or longer data,
        /// and single bytes other than 1 or 2, are returned unchanged with contentType left as it
        /// was.
        /// </summary>
        internal static byte[] GetThumbnailDataIfStatusBitmap(byte[] thumbnailDataToCheck, ref string contentType)
        {
            if (thumbnailDataToCheck == null || thumbnailDataToCheck.Length != 1) return thumbnailDataToCheck;
            if (thumbnailDataToCheck[0] == Generating)
            {
                contentType = "image/svg+xml";
                return Teltera.AdHoc.Toolkits.StaticResourceToolkit.GetInternalResource("thumb_gen.svg");
            }
            if (thumbnailDataToCheck[0] == NotFound)
            {
                contentType = "image/svg+xml";
                return Teltera.AdHoc.Toolkits.StaticResourceToolkit.GetInternalResource("thumb_no.svg");
            }
            return thumbnailDataToCheck;
        }
        internal static bool IsThumbnailDataOrGeneratingStatus(byte[] thumbnailData)
        {
            // Returns true for real image data or the generating marker. Returns false for null,
            // empty data, the not-found marker, or any other single byte.
            if (thumbnailData == null || thumbnailData.Length<1) return false;
            return thumbnailData.Length > 1 || thumbnailData[0] == Generating;
        }
    }

    internal class DefaultThumbnail
    {
        enum ReportTypes { None = 0, Grid, Chart, Gauge, Map, GridAndChart, GridAndGauge, GridAndMap, ChartAndGauge, ChartAndMap, GaugeAndMap, Charts, GridAndCharts };

        /// <summary>
        /// Chooses a placeholder image name. Dashboards get their own image; otherwise the report
        /// types named in ReportSetXml decide, falling back to "thumb_no.svg".
        /// </summary>
        public static string GetThumbnailTemplateImage(ReportInfo reportInfo)
        {
            string defImage = "thumb_no.svg"; /*default report thumbnail */
            if (reportInfo.Dashboard) return "NotAvailable_Dashboard.png";
            if (!string.IsNullOrEmpty(reportInfo.ReportSetXml))
            {
                try
                {
                    var reportType = ReportTypes.None;
                    // Captures the Name attribute of each Report element.
                    var repNameCol = StringToolkit.GetRegex("<Report .*?Name\\=\"([^\"]*?)\".*?>", System.Text.RegularExpressions.RegexOptions.None, true);
                    // Digits are stripped so numbered names match their base, for example "Chart2"
                    // becomes "Chart".
                    var reps = repNameCol.Matches(reportInfo.ReportSetXml).Cast<System.Text.RegularExpressions.Match>().Select(m => System.Text.RegularExpressions.Regex.Replace(m.Groups[1].Value, @"\d", "")).ToList();
                    var hasGrid = reps.Contains("Detail");
                    var hasMap = reps.Contains("Maps");
                    var hasGauge = reps.Contains("Gauges");
                    int chartsCount = reps.Count(t => t == "Chart");
                    // Checks run from most to least specific, and the first match wins. For
                    // example, a grid plus one chart, a gauge and a map gives GridAndChart, and a
                    // grid with a gauge and a map gives GridAndGauge.
                    if (hasGrid && chartsCount > 1) reportType = ReportTypes.GridAndCharts;
                    else if (hasGrid && chartsCount == 1) reportType = ReportTypes.GridAndChart;
                    else if (hasGrid && hasGauge) reportType = ReportTypes.GridAndGauge;
                    else if (hasGrid && hasMap) reportType = ReportTypes.GridAndMap;
                    else if (hasGrid) reportType = ReportTypes.Grid;
                    else if (chartsCount > 1) reportType = ReportTypes.Charts;
                    else if (chartsCount == 1 && hasGauge) reportType = ReportTypes.ChartAndGauge;
                    else if (chartsCount == 1 && hasMap) reportType = ReportTypes.ChartAndMap;
                    else if (chartsCount == 1) reportType = ReportTypes.Chart;
                    else if (hasGauge && hasMap) reportType = ReportTypes.GaugeAndMap;
                    else if (hasGauge) reportType = ReportTypes.Gauge;
                    else if (hasMap) reportType = ReportTypes.Map;
                    if (reportType != ReportTypes.None)
                    {
                        // Uses the enum name in the file name. For example, GridAndCharts gives
                        // "NotAvailable_GridAndCharts.png".
                        defImage = string.Format("NotAvailable_{0}.png", reportType);
                    }
                }
                catch (Exception ex)
                {
                    // Malformed XML is logged and the default image is kept.
                    Log.WriteError("Can't parse ReportSet structure.", ex);
                }
            }
            return defImage;
        }
    }
}
