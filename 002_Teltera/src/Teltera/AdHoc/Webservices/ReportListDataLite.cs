/*
 * Builds the lite report list sent to the client. Initialize takes the report sets the config
 * allows, narrows them by keyword and turns each into a ReportInfoLite. Along the way it keeps a
 * map back to each full ReportInfo and a list sorted by modified date. From these it fills
 * ReportSets, puts the newest entries in Recent and leaves Frequent empty. ReportSets is then
 * rebuilt around one category, and when thumbnails are enabled, matched entries get image URLs
 * from their full records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Webservices
{
    public class ReportListDataLite : ResponseObject
    {
        public ReportInfoLite[] ReportSets;
        public ReportInfoLite[] Recent;
        public ReportInfoLite[] Frequent;

        #region Initialize staff 

        /// <summary>
        /// SortedList rejects duplicate keys, so a time already present is moved forward one second
        /// at a time until it is free; two reports saved at the same time T get keys T and T plus
        /// one second.
        /// </summary>
        private DateTime GetDateTimeKey(SortedList<DateTime, ReportInfoLite> dictionary, DateTime dt)
        {
            while (dictionary.ContainsKey(dt))
                dt = dt.AddSeconds(1);

            return dt;
        }

        /// <summary>
        /// Entries with no match in liteToFull keep their ImgUrl unchanged.
        /// </summary>
        private void UpdateThumbnailUrl(Dictionary<ReportInfoLite, ReportInfo> liteToFull, ReportListAuxData auxData)
        {
            foreach (var rpt in ReportSets)
            {
                ReportInfo rptFull;

                if (liteToFull.TryGetValue(rpt, out rptFull))
                {
                    rpt.ImgUrl = Thumbnails.ThumbnailManager.GetThumbnailUrl(rptFull, auxData);
                }
            }
        }

        private static List<ReportInfoLite> GetRecentReports(SortedList<DateTime, ReportInfoLite> dateSorted, int count)
        {
            List<ReportInfoLite> list = new List<ReportInfoLite>();

            // Walks back from the latest date and stops after count items or at the start; with 5
            // entries and count 3, i runs 4, 3, 2. A count of zero or less gives an empty list.
            for (int i = dateSorted.Count - 1; i > -1 && i > dateSorted.Count - count - 1; i--)
                list.Add(dateSorted.Values[i]);
    
            return list;
        }

        // Build list for the specified category
        private static ReportInfoLite[] RecreateByCategory(ReportInfoLite[] /*IN*/ list, string category, bool splitSubcategories)
        {
            // if category is not specified use the first category
            if (string.IsNullOrEmpty(category))
                category = list[0].Category.ToLower();
            // the uncategorized name stands for the empty category
            else if (category == ManagedResources.Instance["js_Uncategorized"])
                category = "";

            var dict = new Dictionary<string, int>();
            var results = new List<ReportInfoLite>();

            // Reports in the selected category are kept as they are. For every other full
            // category, only the first report seen becomes a placeholder, so each other category
            // appears once, in input order.
            foreach (var rpt in list)
            {
                var rptCat = rpt.CategoryFull.ToLower();
                
                if (dict.ContainsKey(rptCat) && category.ToLower() != rptCat)
                    continue;
                
                ReportInfoLite occ;

                if (category.ToLower() != rptCat)
                {
                    // Without subcategory splitting, the placeholder carries no full category or
                    // subcategory list.
                    occ = new ReportInfoLite
                    {
                        Category = rpt.Category,
                        CategoryFull = splitSubcategories ? rpt.CategoryFull : null,
                        Subcategory = rpt.Subcategory,
                        Subcategories = splitSubcategories ? rpt.Subcategories : null
                    };

                    dict.Add(rptCat, 0);
                }
                else
                    occ = rpt;

                results.Add(occ);
            }

            return results.ToArray();
        }

        internal void Initialize(string keyword, string category, bool splitSubcategories, ReportListAuxData auxData)
        {
            var allowedReportSets = AdHocSettings.AdHocConfig.FilteredListReportsDictionary();
            var liteToFull = new Dictionary<ReportInfoLite, ReportInfo>();
            var dateSorted = new SortedList<DateTime, ReportInfoLite>();
            char catchar = AdHocSettings.CategoryCharacter;
            AdHocConfig config = AdHocSettings.AdHocConfig;

            foreach (var reportSetPair in ReportingToolkit.FilterByKeyword(allowedReportSets, keyword))
            {
                var reportInfo = reportSetPair.Key;
                var reportSet = reportSetPair.Value;
                
                var reportInfoLite = config.InstantiateReportInfoForReportList(catchar, reportInfo, reportSet);
                if (reportInfoLite != null)
                {
                    liteToFull.Add(reportInfoLite, reportInfo);
                    // Keying on the adjusted ModifiedDate keeps every report even when several
                    // share a time.
                    dateSorted.Add(GetDateTimeKey(dateSorted, reportInfo.ModifiedDate), reportInfoLite);
                }
            }

            ReportSets = TypeToolkit.ToArray<ReportInfoLite, ReportInfo>(liteToFull.Keys);
            Recent = GetRecentReports(dateSorted, AdHocSettings.RecentlyUpdatedCountAtReportList).ToArray();
            Frequent = new ReportInfoLite[] { };

            // if no reports to show
            if (ReportSets.Length == 0) return;
            
            // This step must run only when there is at least one report, since an empty category
            // reads list[0].
            ReportSets = RecreateByCategory(ReportSets, category, splitSubcategories);

            if (AdHocSettings.GenerateThumbnails)
            {
                if (splitSubcategories)
                {
                    // Only when subcategories are split does the loop run inside this
                    // ReportingCacheToolkit scope; the scope is disposed when the loop ends, even
                    // on an exception.
                    using (new ReportingCacheToolkit.UseSkipConsequentListReportsCalls())
                    {
                        UpdateThumbnailUrl(liteToFull, auxData);
                    }
                }
                else
                {
                    UpdateThumbnailUrl(liteToFull, auxData);
                }
            }
        }

        #endregion
    }
}
