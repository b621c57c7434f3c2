/*
 * Builds the report list returned to a client, optionally filtered by a keyword. Initialize takes
 * the filtered report dictionary from the configuration. It keeps every entry, or only the entries
 * matching the keyword, and records each kept report in a list sorted by modification time. It
 * then fills ReportSets with the kept reports, each with its owner name set from its report set,
 * and fills Recent with up to ten of the latest modified. Frequent is always empty, and every
 * listed report gets a thumbnail URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.AdHoc.Webservices
{
    public class ReportListData : ResponseObject
    {
        public ReportInfo[] ReportSets;

        public ReportInfo[] Recent;

        public ReportInfo[] Frequent;

        /// <summary>
        /// A null or empty keyword keeps every report. Otherwise the match is a case-sensitive
        /// String.Contains test, tried in order against the full name, then the fields used, the
        /// data sources used and the filter tables. The first match adds the report once and moves
        /// on to the next entry.
        /// </summary>
        internal void Initialize(string keyword)
        {
            Dictionary<ReportInfo, ReportSet> filtered_list = AdHocSettings.AdHocConfig.FilteredListReportsDictionary();

            // SortedList rejects duplicate keys, so each add first moves the time forward one
            // second at a time until it is free. For example, three reports all modified at
            // 10:00:00 are stored at 10:00:00, 10:00:01 and 10:00:02.
            SortedList<DateTime, ReportInfo> recent_list = new SortedList<DateTime, ReportInfo>();
            Dictionary<ReportInfo, ReportSet> searching_set = new Dictionary<ReportInfo, ReportSet>();
            if (!String.IsNullOrEmpty(keyword))
            {
                foreach (KeyValuePair<ReportInfo, ReportSet> kv in filtered_list)
                {
                    ReportInfo rep_info = kv.Key;
                    if (rep_info.FullName.Contains(keyword))
                    {
                        searching_set.Add(kv.Key, kv.Value);
                        var modified_time = rep_info.ModifiedDate;
                        while (recent_list.ContainsKey(modified_time))
                        {
                            modified_time = modified_time.AddSeconds(1);
                        }
                        recent_list.Add(modified_time, rep_info);
                        continue;
                    }
                    // This flag is reused by the three collection checks; it can only still be
                    // false when reaching the next check, because a match always leads to
                    // continue.
                    bool search_succeded = false;
                    foreach (string field in rep_info.FieldsUsed)
                    {
                        if (field.Contains(keyword))
                        {
                            search_succeded = true;
                            break;
                        }
                    }
                    if (search_succeded)
                    {
                        searching_set.Add(kv.Key, kv.Value);
                        var modified_time = rep_info.ModifiedDate;
                        while (recent_list.ContainsKey(modified_time))
                        {
                            modified_time = modified_time.AddSeconds(1);
                        }
                        recent_list.Add(modified_time, rep_info);
                        continue;
                    }
                    foreach (string ds in rep_info.DataSourcesUsed)
                    {
                        if (ds.Contains(keyword))
                        {
                            search_succeded = true;
                            break;
                        }
                    }
                    if (search_succeded)
                    {
                        searching_set.Add(kv.Key, kv.Value);
                        var modified_time = rep_info.ModifiedDate;
                        while (recent_list.ContainsKey(modified_time))
                        {
                            modified_time = modified_time.AddSeconds(1);
                        }
                        recent_list.Add(modified_time, rep_info);
                        continue;
                    }
                    foreach (string filter_table in rep_info.FilterTables)
                    {
                        if (filter_table.Contains(keyword))
                        {
                            search_succeded = true;
                            break;
                        }
                    }
                    if (search_succeded)
                    {
                        searching_set.Add(kv.Key, kv.Value);
                        var modified_time = rep_info.ModifiedDate;
                        while (recent_list.ContainsKey(modified_time))
                        {
                            modified_time = modified_time.AddSeconds(1);
                        }
                        recent_list.Add(modified_time, rep_info);
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<ReportInfo, ReportSet> kv in filtered_list)
                {
                    searching_set.Add(kv.Key, kv.Value);
                    var modified_time = kv.Key.ModifiedDate;
                    while (recent_list.ContainsKey(modified_time))
                    {
                        modified_time = modified_time.AddSeconds(1);
                    }
                    recent_list.Add(modified_time, kv.Key);
                }
            }

            // The owner name is written into the shared ReportInfo objects, so the dictionary
            // returned by the configuration sees the change too.
            foreach (var kv in searching_set)
            {
                kv.Key.OwnerName = kv.Value.Owner;
            }
            ReportSets = new ReportInfo[searching_set.Count];
            int j = 0;
            // The array follows the dictionary's enumeration order, not the order by modification
            // time.
            foreach (ReportInfo i in searching_set.Keys)
            {
                ReportSets[j] = i;
                j++;
            }

            List<ReportInfo> top_ten_recent_list = new List<ReportInfo>();
            // Reads the sorted list from its end, so Recent is newest first and holds at most ten
            // entries; with fewer kept reports it holds all of them.
            for (j = recent_list.Count - 1; j >= 0 && top_ten_recent_list.Count < 10; j--)
            {
                top_ten_recent_list.Add(recent_list.Values[j]);
            }
            Recent = top_ten_recent_list.ToArray();
            Frequent = new ReportInfo[0];
            
            // Thumbnail URLs are set only after the search, so only the reports being returned get
            // one.
            foreach (ReportInfo report in ReportSets)
            {
                report.ImgUrl = Thumbnails.ThumbnailManager.GetThumbnailUrl(report);
            }
        }
    }
}
