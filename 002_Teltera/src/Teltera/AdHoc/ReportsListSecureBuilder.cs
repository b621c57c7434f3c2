using System.Collections;
using System.Collections.Generic;

namespace Teltera.AdHoc
{
    /// <summary>
    /// This class used in ReportManager.Process(List ...) method.
    /// Class purpose is securely build ReportInfo[] array.
    /// </summary>
    internal class ReportsListSecureBuilder
    {
        /// <summary>
        /// Keyed by report FullName, exact case; holds the TenantID of the header currently kept in
        /// _riByRn, so the two dictionaries always share the same keys.
        /// </summary>
        private readonly Dictionary<string, string> _tenantByRn;

        private readonly Dictionary<string, ReportInfo> _riByRn;

        private readonly Hashtable _hiddenCategories;

        private readonly string _currentUserTenantId;

        private readonly bool _currentUserTenantGlobal;

        /// <summary>
        /// Appends report info to secure report builder, if headers
        /// apsent prefered will be specified header with correct 
        /// tenant id.
        /// </summary>
        /// <param name="info">Report info header.</param>
        internal void PushReportInfo(ReportInfo info)
        {
            if (info == null)
                return; //that's usually means server was fauled during default reports generation.

            // Category must not be null here; hidden categories are stored lower-cased, so this
            // match ignores case.
            if (_hiddenCategories.Contains(info.Category.ToLower()))
                return; // Don't process reports that are hidden by category

            bool isGlobalHeader = string.IsNullOrEmpty(info.TenantID) || info.TenantID == "_global_";
            string headerTenantId = info.TenantID;
            if (!string.IsNullOrEmpty(headerTenantId))
                headerTenantId = headerTenantId.ToLower();

            // A tenant header survives only when the user has a specific tenant equal to it after
            // lower-casing; global users see global headers only.
            if (!isGlobalHeader)
                if (_currentUserTenantGlobal || (headerTenantId != _currentUserTenantId))
                    return; //current user tenant id issomething specified being by config
            //and user is able to pick up this report.
            //Case: find report info in local tenant user.

            //lookup at table relomg tenantid and report name, 
            //becase report name could have various headers with different
            //tenantid. ( note that this table should have different name
            //but other scope then _riByRn ).
            string prevTenantId;
            // First header for a name is kept as is, whether global or tenant.
            if (!_tenantByRn.TryGetValue(info.FullName, out prevTenantId))
            {
                _tenantByRn.Add(info.FullName, info.TenantID);
                _riByRn.Add(info.FullName, info);
                return;
            }

            bool prevIsGlobal = false;
            // Empty or "_global_" tenant counts as global, matching the isGlobalHeader test above.
            if (string.IsNullOrEmpty(prevTenantId) || prevTenantId == "_global_")
                prevIsGlobal = true;

            //Case: only a tenant header may replace a global one.
            if (_currentUserTenantGlobal || !prevIsGlobal || isGlobalHeader)
                return;


            //This block deals with prefer option.
            //currenty current tenant follow defalt tenant.
            _tenantByRn[info.FullName] = info.TenantID;
            // Replaces a global header with the user's own tenant header, whichever arrived first;
            // a second tenant header for the same name never replaces the first.
            _riByRn[info.FullName] = info;
        }


        /// <summary>
        /// Returns ready to get value secure reports info array.
        /// </summary>
        /// <returns></returns>
        internal ReportInfo[] PullReportInfoArray()
        {
            // Order follows dictionary enumeration, not push order or any sort.
            var result = new List<ReportInfo>();
            foreach (var ri in _riByRn)
            {
                result.Add(ri.Value);
            }

            return result.ToArray();
        }


        internal ReportsListSecureBuilder()
        {
            _tenantByRn = new Dictionary<string, string>();
            _riByRn = new Dictionary<string, ReportInfo>();

            _hiddenCategories = new Hashtable();
            // Users with no entry add no hidden categories; duplicate category names differing
            // only in case make Hashtable.Add throw.
            if (AdHocSettings.HiddenCategoriesPerUser[AdHocSettings.CurrentUserName] != null)
            {
                foreach (string category in AdHocSettings.HiddenCategoriesPerUser[AdHocSettings.CurrentUserName])
                {
                    _hiddenCategories.Add(category.ToLower(), null);
                }
            }

            _currentUserTenantId = AdHocSettings.CurrentUserTenantId;
            if (!string.IsNullOrEmpty(_currentUserTenantId))
                _currentUserTenantId = _currentUserTenantId.ToLower();

            _currentUserTenantGlobal = false;
            // Null, empty or "_global_" tenant id makes the user global, and such users only ever
            // see global headers.
            if (string.IsNullOrEmpty(_currentUserTenantId) || _currentUserTenantId == "_global_")
                _currentUserTenantGlobal = true;
        }
    }
}
