/*
 * Collects the client-side settings for an instant report page: service URLs, date format, table
 * limit, a license flag and the default functions available for each SQL type group. The fields
 * stay null or zero until Initialize runs. TypeGroups, DefaultSTFNames and DefaultSTFValues are
 * parallel lists.
 */
using Teltera.AdHoc.Database;
using System;
using System.Collections.Generic;

namespace Teltera.AdHoc.Webservices
{
    [Obsolete("Will be removed soon")]
    public class InstantReportConfig : ResponseObject
    {
        public string ReportViewerUrl;
        public string ReportDesignerUrl;
        public string ResponseServerUrl;
        public string ResourcesProviderUrl;
        public bool VisualizationsAvailable;
        public string DateFormat;
        public bool ShowTimeInFilterPickers;
        public int AllowedMaxTables;
        public List<string> TypeGroups;

        public List<List<string>> DefaultSTFNames;
        public List<List<string>> DefaultSTFValues;

        internal void Initialize()
        {
            AllowedMaxTables = AdHocSettings.DataSourceLimit;

            ReportViewerUrl = AdHocSettings.ReportViewer;
            ReportDesignerUrl = AdHocSettings.ReportDesignerUrl;
            ResponseServerUrl = AdHocSettings.ResponseServer;
            ResourcesProviderUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
            VisualizationsAvailable = License.Current.VisionAllowed;
            // Converts the configured culture's short date pattern into a jQuery date format
            // string.
            DateFormat = Utility.DotNetToJQueryDateFormat(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern);
            ShowTimeInFilterPickers = AdHocSettings.ShowTimeInFilterPickers;
            TypeGroups = new List<string>();
            DefaultSTFNames = new List<List<string>>();
            DefaultSTFValues = new List<List<string>>();
            // The function list is queried for each type group, and only groups whose result
            // contains a "" key are included. Each included group adds an entry at the same index
            // to all three lists, so they stay aligned.
            foreach (SqlTypeGroup typeGroup in Enum.GetValues(typeof(SqlTypeGroup)))
            {
                var hs = ResponseServer.GetFunctionList(typeGroup.ToString(), "", default(string), false, true, false, false, false);

                if (hs.ContainsKey(""))
                {
                    TypeGroups.Add(typeGroup.ToString());
                    var names = new List<string>();
                    var values = new List<string>();
                    foreach (System.Web.UI.WebControls.ListItem li in (System.Web.UI.WebControls.ListItemCollection)hs[""])
                    {
                        names.Add(li.Text);
                        values.Add(li.Value);
                    }

                    DefaultSTFNames.Add(names);
                    DefaultSTFValues.Add(values);
                }
            }
        }
    }
}
