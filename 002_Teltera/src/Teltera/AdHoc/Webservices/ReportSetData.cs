/*
 * Lists the report parts of one report set as ReportInfo entries. Initialize finds the allowed
 * report set whose full name matches the given name, ignoring case. It adds one entry per part,
 * named "set@part", with a thumbnail chosen by the part-name suffix. The set's rights and
 * hidden-column flag are copied onto each entry.
 */
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Teltera.AdHoc.Thumbnails;
using System;

namespace Teltera.AdHoc.Webservices
{

    public class ReportSetData : ResponseObject
    {
        public List<ReportInfo> Reports;

        private static string GetThumbnailPath(ReportInfo reportInfo)
        {
            // The template image is the default. A name ending in @Detail or @Summary gets the
            // grid image, @Chart to @Chart4 the chart image, @Maps the map image and @Gauge the
            // gauge image; "Sales@Chart2" yields the chart image.
            string path = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + @"image=" + DefaultThumbnail.GetThumbnailTemplateImage(reportInfo);

            var opname = reportInfo.Name;  

            if (opname.EndsWith(@"@Detail") || opname.EndsWith(@"@Summary"))
            {
                path = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + @"image=report_part-grid.png";
            }
            else if (opname.EndsWith(@"@Chart") || opname.EndsWith(@"@Chart2") || opname.EndsWith(@"@Chart3") || opname.EndsWith(@"@Chart4"))
            {
                path = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + @"image=report_part-chart.png";
            }
            else if (opname.EndsWith(@"@Maps"))
            {
                path = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + @"image=report_part-map.png";
            }
            else if (opname.EndsWith(@"@Gauge"))
            {
                path = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + @"image=report_part-gauge.png";
            }

            return path;
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="reportName">Report full name with all sub-reports</param>
        internal void Initialize(string reportName)
        {
            Reports = new List<ReportInfo>();

            foreach (var reportSetPair in AdHocSettings.AdHocConfig.FilteredListReportsDictionary())
            {
                var reportInfo = reportSetPair.Key;
                // Any run of backslashes becomes a single one, so a name with doubled separators
                // still matches; the normalized name is also used to build the part names.
                reportName = Regex.Replace(reportName, @"\\+", @"\");
                
                if (!reportInfo.FullName.ToLowerInvariant().Equals(reportName.ToLowerInvariant()))
                    continue;

                var reportSet = reportSetPair.Value;
                var rights = reportSet.GetMaxRights();
                bool usesHiddenColumns = reportSet.UsesHiddenColumns;

                foreach (var rpt in reportSet.Reports.All)
                {
                    Report detail = reportSet.ExistingDetailOrNull;
                    
                    ReportInfo reportInfoTemp = new ReportInfo(reportName + @"@" + rpt.Name) { Title = rpt.Title };
                    reportInfoTemp.ImgUrl = GetThumbnailPath(reportInfoTemp);
					
                    // Visualization charts take Top from the set's detail part, or from the set
                    // when there is no detail; other parts keep their own Top.
                    reportInfoTemp.NativeTop = rpt.IsChart && (rpt.ChartTypeName == "Visualization") ? (detail != null ? detail.Top : reportSet.Top) : rpt.Top;

                    reportInfoTemp.DesignerType = reportSet.ReportSetDesigner.ToString();

                    // Rights are compared as exact strings, so any other value leaves all three
                    // flags false.
                    reportInfoTemp.IsLocked = rights == @"Locked";
                    reportInfoTemp.ViewOnly = rights == @"View Only";
                    reportInfoTemp.ReadOnly = rights == @"Read Only";
				    reportInfoTemp.UsesHiddenColumns = usesHiddenColumns;
                    Reports.Add(reportInfoTemp);
                }
            }
        }
    }
}
