/*
 * Loads a named report's visualization settings from the current report set into a hashtable for
 * the client.
 */
using System;
using System.Collections;
using System.Web.Script.Serialization;

namespace Teltera.AdHoc.Webservices
{
    public class ReportVisulizationData : ResponseObject
    {
        public Hashtable Properties;

        /// <summary>
        /// Properties stays null unless the report exists, its chart type is exactly
        /// "Visualization" and it has a non-empty property string. That string is parsed as JSON by
        /// JavaScriptSerializer.
        /// </summary>
        internal void Initialize(string report)
        {
            var serializer = new JavaScriptSerializer();
            var rs = AdHocContext.CurrentReportSet;
            if (rs.Reports.Contains(report) &&
                rs.Reports[report].ChartTypeName == "Visualization")
            {
                var strVisualizationProperties = rs.Reports[report].VisualizationPropertiesValue;
                Properties = String.IsNullOrEmpty(strVisualizationProperties)
                    ? null
                    : serializer.Deserialize<Hashtable>(strVisualizationProperties);
            }
        }
    }
}
