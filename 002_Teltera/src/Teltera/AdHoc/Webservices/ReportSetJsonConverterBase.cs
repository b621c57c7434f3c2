/*
 * Base for converters between a report set and JSON. Subclasses implement both directions. The
 * schedule and sharing parts delegate by default to ScheduleJsonConverter and ShareJsonConverter,
 * and a subclass can override them.
 */
namespace Teltera.AdHoc.Webservices
{
    internal abstract class ReportSetJsonConverterBase
    {
        internal abstract JsonObject ReportSetToJson(ReportSet reportSet);

        internal abstract void JsonToReportSet(JsonObject reportData, ReportSet reportSet);

        protected virtual void JsonToSchedule(ReportSet reportSet, JsonObject scheduleObject) {
            ScheduleJsonConverter.JsonToObject(scheduleObject, reportSet);
        }

        protected virtual void JsonToShare(ReportSet reportSet, JsonObject[] shareRules) {
            ShareJsonConverter.JsonToObject(shareRules, reportSet);
        }

        protected virtual JsonObject ScheduleToJson(ReportSet reportSet) {
            return ScheduleJsonConverter.ObjectToJson(reportSet);
        }

        protected virtual JsonObject[] ShareToJson(ReportSet reportSet) {
            return ShareJsonConverter.ObjectToJson(reportSet);
        }
    }
}
