/*
 * Converts report visibility rules to and from a JSON array of objects, each holding a subject and
 * its right.
 */
namespace Teltera.AdHoc.Webservices
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Web.Script.Serialization;

    internal static class ShareJsonConverter
    {
        internal static JsonObject[] ObjectToJson(ReportSet reportSet) {
            var shareObject = new List<JsonObject>();
            // Each rule's key is cast to string, and its value is passed through as it is.
            foreach (System.Collections.DictionaryEntry visibility in reportSet.ReportVisibility) {
                var visibilityRule = new JsonObject();
                visibilityRule["subject"] = (string)visibility.Key;
                visibilityRule["right"] = visibility.Value;
                shareObject.Add(visibilityRule);
            }
            return shareObject.ToArray();
        }

        internal static void JsonToObject(JsonObject[] json, ReportSet reportSet) {
            // Existing rules are cleared first, so the posted array becomes the full set. An empty
            // array removes all sharing, which the dashboard converter then reports as "Full
            // Access".
            reportSet.ReportVisibility.Clear();
            foreach (var jsonRule in json) {
                reportSet.ReportVisibility.Add(jsonRule.GetString("subject"), jsonRule.GetString("right"));
            }
        }
    }
}
