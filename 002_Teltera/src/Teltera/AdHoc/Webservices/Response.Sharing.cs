/*
 * Gathers the sharing dialog data: the owner, the rights choices, the targets a report can be
 * shared with, and the report set's current visibility settings, limited to those targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc.Webservices
{
    public class ShareData : ResponseObject
    {
        public ListItemCollection Rights;
        public ListItemCollection ShareWith;
        public Dictionary<string, string> ReportVisibility;
        public string DefaultSharingRights;
        public bool IsOwner;
        public string Owner;

        public void Initialize(ReportSet reportSet)
        {
            // Owner is read from AdHocContext.CurrentReportSet, while the visibility below comes
            // from the reportSet argument.
            Owner = AdHocContext.CurrentReportSet.UserName;
            IsOwner = Owner == AdHocSettings.CurrentUserName;
            DefaultSharingRights = AdHocSettings.DefaultSharingRights;

            // Item text is localized through ManagedResources, while values stay fixed strings
            // such as "Full Access".
            Rights = new ListItemCollection
            {
                new ListItem(ManagedResources.Instance["None"], "None"),
                new ListItem(ManagedResources.Instance["FullAccess"], "Full Access"),
                new ListItem(ManagedResources.Instance["ReadOnly"], "Read Only"),
                new ListItem(ManagedResources.Instance["ViewOnly"], "View Only"),
                new ListItem(ManagedResources.Instance["Locked"], "Locked")
            };
            ShareWith = new ListItemCollection
            {
                new ListItem(ManagedResources.Instance["Everyone"], "Everyone") {Selected = true}
            };
            // Everyone always comes first and starts selected. Configured SharedWithValues follow,
            // each with text equal to value.
            if (AdHocSettings.SharedWithValues != null)
            {
                ShareWith.AddRange(AdHocSettings.SharedWithValues
                    .Select(user => new ListItem(user, user))
                    .ToArray());
            }
            var possibleKeys = new List<string> { "Everyone" };
            if (AdHocSettings.SharedWithValues != null)
            {
                possibleKeys.AddRange(AdHocSettings.SharedWithValues);
            }
            ReportVisibility = new Dictionary<string, string>();
            // When SharedWithValues is set, entries whose key is neither Everyone nor a configured
            // value are dropped. When it is null, every entry is copied. Keys and values are cast
            // to string.
            foreach (System.Collections.DictionaryEntry de in reportSet.ReportVisibility)
            {
                string key = (string)de.Key;
                if (AdHocSettings.SharedWithValues == null || possibleKeys.IndexOf(key) >= 0)
                {
                    ReportVisibility.Add(key, (string)de.Value);
                }
            }
        }
    }
}
