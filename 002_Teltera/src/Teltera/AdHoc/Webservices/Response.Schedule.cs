/*
 * Prepares the scheduling dialog data for a report set: the scheduled time as text, the
 * recipients, and choice lists for time zone, repeat type and e-mail output format, each with the
 * saved value preselected.
 */
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc.Webservices
{
    public class ScheduleData : ResponseObject
    {
        public string DateString;
        public ListItemCollection TimeZones;
        public ListItemCollection RepeatTypes;
        public ListItemCollection SendEmailList;
        public string Recipients;
        
        public void Initialize(ReportSet reportSet, int clientTimezoneOffset)
        {
            DateString = reportSet.Schedule.ToString("yyyy-MM-dd HH:mm:ss");
            Recipients = reportSet.Recipients;
            TimeZones = CreateTimezoneCollection(reportSet, clientTimezoneOffset);

            RepeatTypes = new ListItemCollection();
            RepeatTypes.AddRange(Utility.GetListItems(typeof(RepeatType)));
            // An item is selected when its value equals the ToString text of the saved RepeatType.
            foreach (ListItem li in RepeatTypes)
                if (li.Value == reportSet.RepeatType.ToString())
                    li.Selected = true;

            SendEmailList = new ListItemCollection();
            // Only outputs that exist and are visible are offered. The item value is the
            // configuration key, which is what SendEmailAs is compared against.
            foreach (string outputKey in AdHocSettings.SchedulerOutputTypes.AllKeys)
            {
                ISchedulerOutput output = AdHocSettings.SchedulerOutputTypes[outputKey];
                if (output != null && output.Visible)
                {
                    string name = output.Name;
                    // The XLS(MIME) output is shown under the label Excel(XLS); its value is
                    // unchanged.
                    if (name == "XLS(MIME)")
                        name = "Excel(XLS)";
                    ListItem li = new ListItem(name, outputKey);
                    if (outputKey == reportSet.SendEmailAs)
                    {
                        li.Selected = true;
                    }
                    SendEmailList.Add(li);
                }

            }
        }
        /// <summary>
        /// Lists every time zone from TimeZoneResolver as an enabled item, with the display name as
        /// text and the id as value. An unscheduled report set (Schedule equals
        /// Utility.NullDateTime) preselects the zone implied by the client's UTC offset in minutes.
        /// A scheduled one preselects its saved SchedulerTimeZoneId. If no zone has the chosen id,
        /// nothing is selected.
        /// </summary>
        public ListItemCollection CreateTimezoneCollection(ReportSet reportSet, int clientTimezoneUtcMinutesOffset)
        {
            var tzId =
                (reportSet.Schedule == Utility.NullDateTime)
                ? TimeZoneResolver.GetImpliedTimeZoneInfoForOffset(clientTimezoneUtcMinutesOffset).Id
                : reportSet.SchedulerTimeZoneId;
            
            var timeZones = new ListItemCollection();
            foreach (var tzi in TimeZoneResolver.TimeZoneInfos)
            {
                var li = new ListItem(tzi.DisplayName, tzi.Id, true);
                if (tzi.Id == tzId)
                    li.Selected = true;
                timeZones.Add(li);
            }
            return timeZones;
        }
    }

}
