/*
 * Before a report set runs, limits it to tenant data by adding hidden filters on the configured
 * tenant field; the other five lifecycle hooks do nothing. The tenant ids come from the current
 * user or, when the scheduler runs with no user, from the report set's owner tenant ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    [Serializable]
    public class TenantReportSetEventWatcher : IReportSetEventWatcher
    {
        public void PreExecuteReportSet(ReportSet reportSet)
        {
            var tenantField = AdHocSettings.TenantField;
            // With no tenant field configured, no hidden filter is added at all.
            if (string.IsNullOrEmpty(tenantField))
            {
                return;
            }

            // A HashSet drops duplicate tenant ids, for example when the report set lists the same
            // owner twice.
            var tenantIds = new HashSet<string>();
            var currentTenantId = AdHocSettings.CurrentUserTenantId;

            // A scheduled run has no user tenant, so every owner tenant id of the report set is
            // used instead.
            if (AdHocContext.SchedulerExecuting && currentTenantId == null)
            {
                foreach (var sharedTenantId in reportSet.OwnerTenantID)
                {
                    tenantIds.Add(sharedTenantId);
                }
            }
            else if (currentTenantId != null)
            {
                tenantIds.Add(currentTenantId);
            }
 
            var tenantIdsArray = tenantIds.ToArray();

            // When no id was gathered, a one-element array holding an empty string is passed, so a
            // filter is still added.
            if (tenantIdsArray == null || tenantIdsArray.Length == 0)
            {
                tenantIdsArray = new string[] { "" };
            }

            FiltersToolkit.AddHiddenFilters(reportSet, tenantField, tenantIdsArray, AdHocSettings.TenantFilterOrIsBlank);
        }
        public void PostExecuteReportSet(ReportSet reportSet)
        {

        }
        public void PreSaveReportSet(string name, ReportSet reportSet)
        {

        }
        public void PostSaveReportSet(string name, ReportSet reportSet)
        {

        }
        public void PreLoadReportSet(string name)
        {

        }
        public void PostLoadReportSet(string name, ReportSet reportSet)
        {

        }
    }
}
