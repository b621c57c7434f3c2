/*
 * Converts a report set's schedule, recipients, time zone, repeat type and email format to and
 * from JSON. The date and the time travel as separate invariant-culture strings.
 */
namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Text;
    using System.Web.Script.Serialization;
    using Teltera.AdHoc.Toolkits;

    internal static class ScheduleJsonConverter
    {
        internal static JsonObject ObjectToJson(ReportSet reportSet) {
            var scheduleObject = new JsonObject {
                {"dateString", reportSet.Schedule.ToString("yyyy-MM-dd")},
                {"timeString", reportSet.Schedule.ToString("HH:mm:ss")},
                {"recipients", reportSet.Recipients},
                {"timezoneId", reportSet.SchedulerTimeZoneId},
                {"repeat", reportSet.RepeatType.ToString()},
                {"email", reportSet.SendEmailAs}
            };

            return scheduleObject;
        }

        internal static void JsonToObject(JsonObject json, ReportSet reportSet) {
            // Without a "repeat" key, the JSON counts as carrying no schedule and the report set
            // is left untouched.
            if (!json.ContainsKey("repeat")) return;
            var dateString = json.GetString("dateString");
            // An empty date resets the schedule to DateTimeToolkit.NullDateTime. Any other text
            // must match yyyy-MM-dd exactly, or ParseExact throws FormatException.
            reportSet.Schedule = string.IsNullOrEmpty(dateString) ? DateTimeToolkit.NullDateTime
                : DateTime.ParseExact(dateString, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            var timeString = json.GetString("timeString");
            // A non-blank time is joined to the date and parsed again, replacing the date-only
            // value.
            if (timeString != null && timeString.Trim() != "") {
                reportSet.Schedule = DateTime.ParseExact(dateString + " " + timeString, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            reportSet.SchedulerTimeZoneId = json.GetString("timezoneId");
            var repeatType = json.GetString("repeat");
            if (!string.IsNullOrEmpty(repeatType))
                reportSet.RepeatType = (RepeatType)Enum.Parse(typeof(RepeatType), repeatType);
            var size = json.GetString("email");
            // The email format is taken only if SchedulerOutputTypes has an entry for it;
            // otherwise the previous SendEmailAs stays.
            if (!string.IsNullOrEmpty(size))
                if (AdHocSettings.SchedulerOutputTypes[size] != null)
                    reportSet.SendEmailAs = size;
            reportSet.Recipients = json.GetString("recipients");
        }
    }
}
