/*
 * Loads a report set by name and returns its filters to script callers as a JSON array, each
 * filter reduced to a column name, an operator name and a value string in a FilterJson entry. If
 * no report set loads, it returns an empty JSON object instead.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.ComponentModel;

namespace Teltera.AdHoc.Webservices
{
	[WebService(Namespace = "http://teltera.com/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	[System.ComponentModel.ToolboxItem(false)]
	[ScriptService]
	public class ReportService : System.Web.Services.WebService
	{
        /// <summary>
        /// Retrieve list of filters in JSON format
        /// </summary>
        /// <param name="reportName">Name of the report to load</param>
        /// <returns>JSON list of filters</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public string GetFilterList(string reportName)
        {
            ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
            FilterJson[] filters = null;

            if (reportSet != null)
            {
                FilterCollection rFilters = reportSet.Filters;
                filters = new FilterJson[rFilters.Count];
                int i = 0;
                // Entries keep the collection's order, because ReportRenderer applies posted
                // filter values back by position.
                foreach (Filter filter in rFilters)
                {
                    filters[i] = new FilterJson();
                    // Filters without a bound database column fall back to their description.
                    filters[i].ColumnName = (filter.dbColumn == null ? filter.Description : filter.dbColumn.Name);
                    filters[i].Operator = Utility.GetOperatorName(filter.Operator, filter.Not);
                    // A null value becomes an empty string, so every Value in the JSON is a
                    // string.
                    filters[i].Value = filter.Value == null ? "" : filter.Value.ToString();

                    i++;
                }
            }

            if (filters == null) return "{}";

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // Raises the serializer's default length limit so large filter lists still serialize.
            serializer.MaxJsonLength = Int32.MaxValue - 3;
            return serializer.Serialize(filters);
        }

        /// <summary>
        /// Stores information about the filters in AJAX-friendly struct
        /// </summary>
        public struct FilterJson
        {
            public string ColumnName;
            public string Operator;
            public string Value;
        }
	}
}
