/*
 * Keeps a cache of report records as two parallel arrays, where index i of the info array belongs
 * with index i of the set array, so every add, replace or remove must change both arrays the same
 * way. GetChangedReports filters a raw list down to records created or modified since its previous
 * call and stores the new call time. ProcessReportsList merges incoming pairs into the cache and
 * returns the whole cache sorted. DeleteReportSet and UpdateReportSet act on the entry whose full
 * name and tenant id match, ignoring case, and Invalidate empties the cache and resets the refresh
 * time.
 */
using System;
using System.Collections.Generic;

namespace Teltera.AdHoc
{
    [Serializable]
    internal class FilteredReportListCache
    {
        /// <summary>
        /// MinValue marks the state where nothing has been refreshed yet, so the first
        /// GetChangedReports call returns every record.
        /// </summary>
        private DateTime lastRefreshTime = DateTime.MinValue;
        private ReportInfo[] reportRecordCacheInfos = new ReportInfo[0];
        private ReportSet[] reportRecordCacheValues = new ReportSet[0];

        internal ReportInfo[] GetChangedReports(ReportInfo[] rawList)
        {
            DateTime lastRefreshTime = this.lastRefreshTime;
            // The grace step is skipped while the time is still MinValue, because subtracting 5
            // seconds from MinValue would throw; for example, a stored time of 10:00:07 gives a
            // cutoff of 10:00:02.
            if (lastRefreshTime.Subtract(DateTime.MinValue).TotalSeconds > 5)
            {
                // we need a grace period to ensure every record is updated
                lastRefreshTime = lastRefreshTime.AddSeconds(-5);
            }
            // This is stored before filtering, so the next call's cutoff is the start of this
            // call.
            this.lastRefreshTime = DateTime.Now;

            List<ReportInfo> list = new List<ReportInfo>();

            for (int i = 0; i < rawList.Length; i++)
            {
                // A record qualifies if either date is at or after the cutoff, and a date exactly
                // equal to the cutoff counts.
                if (rawList[i].ModifiedDate.CompareTo(lastRefreshTime) >= 0 || rawList[i].CreatedDate.CompareTo(lastRefreshTime) >= 0)
                {
                    list.Add(rawList[i]);
                }
            }
            return list.ToArray();
        }

        internal Dictionary<ReportInfo, ReportSet> ProcessReportsList(Dictionary<ReportInfo, ReportSet> rawList)
        {
            // Items of the raw list that are not in the cache yet are appended to it
            Dictionary<ReportInfo, ReportSet> missingItems = new Dictionary<ReportInfo, ReportSet>();

            foreach (KeyValuePair<ReportInfo, ReportSet> kvp in rawList)
            {
                bool foundRaw = false;
                // The search stops at the first match; the cached key object is kept and only its
                // value is replaced.
                for (int i = 0; i < reportRecordCacheInfos.Length && !foundRaw; i++)
                {
                    if (reportRecordCacheInfos[i].FullName.ToUpperInvariant() == kvp.Key.FullName.ToUpperInvariant()
                        && reportRecordCacheInfos[i].TenantID.ToUpperInvariant() == kvp.Key.TenantID.ToUpperInvariant())
                    {
                        foundRaw = true;
                        reportRecordCacheValues[i] = kvp.Value;
                    }
                }
                if (!foundRaw)
                {
                    missingItems.Add(kvp.Key, kvp.Value);
                }
            }

            if (missingItems.Count > 0)
            {
                // Both arrays grow by the number of new items, which are appended after the old
                // entries; for example, 3 cached entries plus 2 missing ones give length 5, with
                // the new items at indexes 3 and 4.
                ReportInfo[] newInfos = new ReportInfo[reportRecordCacheInfos.Length + missingItems.Count];
                ReportSet[] newValues = new ReportSet[reportRecordCacheInfos.Length + missingItems.Count];

                reportRecordCacheInfos.CopyTo(newInfos, 0);
                reportRecordCacheValues.CopyTo(newValues, 0);

                int cursor = reportRecordCacheInfos.Length;
                foreach (KeyValuePair<ReportInfo, ReportSet> kvp in missingItems)
                {
                    newInfos[cursor] = kvp.Key;
                    newValues[cursor] = kvp.Value;
                    cursor++;
                }

                reportRecordCacheInfos = newInfos;
                reportRecordCacheValues = newValues;
            }

            List<KeyValuePair<ReportInfo, ReportSet>> resultList = new List<KeyValuePair<ReportInfo, ReportSet>>();

            // The result holds every cached entry, including entries that were not in rawList.
            for (int i = 0; i < reportRecordCacheInfos.Length; i++)
            {
                resultList.Add(new KeyValuePair<ReportInfo,ReportSet>(reportRecordCacheInfos[i], reportRecordCacheValues[i]));
            }

            // Pairs are ordered by ReportInfo.CompareTo before being copied into the returned
            // dictionary.
            resultList.Sort(delegate (KeyValuePair<ReportInfo, ReportSet> firstPair,
               KeyValuePair<ReportInfo, ReportSet> nextPair)
            {
                return firstPair.Key.CompareTo(nextPair.Key);
            }
            );

            Dictionary<ReportInfo, ReportSet> result = new Dictionary<ReportInfo, ReportSet>();
            for (int i = 0; i < resultList.Count; i++)
            {
                result.Add(resultList[i].Key, resultList[i].Value);
            }

            return result;
        }

        internal void DeleteReportSet(ReportInfo reportInfo)
        {
            bool found = false;
            for (int i = 0; i < reportRecordCacheInfos.Length && !found; i++)
            {
                if (reportRecordCacheInfos[i].FullName.ToUpperInvariant() == reportInfo.FullName.ToUpperInvariant()
                        && reportRecordCacheInfos[i].TenantID.ToUpperInvariant() == reportInfo.TenantID.ToUpperInvariant())
                {
                    found = true;
                    // The matched entry is dropped by copying the parts before and after it; for
                    // example, with length 4 and i = 1, index 0 is copied to 0, and indexes 2 and
                    // 3 are copied to 1 and 2.
                    ReportInfo[] newInfos = new ReportInfo[reportRecordCacheInfos.Length - 1];
                    ReportSet[] newValues = new ReportSet[reportRecordCacheInfos.Length - 1];
                    if (i > 0)
                    {
                        Array.Copy(reportRecordCacheInfos, 0, newInfos, 0, i);
                        Array.Copy(reportRecordCacheValues, 0, newValues, 0, i);
                    }
                    if (i < reportRecordCacheInfos.Length - 1)
                    {
                        Array.Copy(reportRecordCacheInfos, i + 1, newInfos, i, reportRecordCacheInfos.Length - i - 1);
                        Array.Copy(reportRecordCacheValues, i + 1, newValues, i, reportRecordCacheInfos.Length - i - 1);
                    }

                    reportRecordCacheInfos = newInfos;
                    reportRecordCacheValues = newValues;
                }
            }
        }

        /// <summary>
        /// The key and value are both replaced in place; if no entry matches, nothing is added.
        /// </summary>
        internal void UpdateReportSet(ReportInfo reportInfo, ReportSet reportSet)
        {
            for (int i = 0; i < reportRecordCacheInfos.Length; i++)
            {
                if (reportRecordCacheInfos[i].FullName.ToUpperInvariant() == reportInfo.FullName.ToUpperInvariant()
                        && reportRecordCacheInfos[i].TenantID.ToUpperInvariant() == reportInfo.TenantID.ToUpperInvariant())
                {
                    reportRecordCacheInfos[i] = reportInfo;
                    reportRecordCacheValues[i] = reportSet;
                    return;
                }
            }
        }

        internal void Invalidate()
        {
            // Resetting lastRefreshTime as well means the next GetChangedReports call treats every
            // record as changed.
            reportRecordCacheInfos = new ReportInfo[0];
            reportRecordCacheValues = new ReportSet[0];
            lastRefreshTime = DateTime.MinValue;
        }
    }
}
