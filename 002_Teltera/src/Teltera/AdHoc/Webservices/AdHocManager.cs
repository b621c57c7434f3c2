using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;

namespace Teltera.AdHoc.Webservices
{
    /// <summary>
    /// The AdHocManager.asmx service: schema tree, data source list, sample users and the
    /// visibility of data sources and fields, over the data classes of AdHocManager.asmx.cs.
    /// </summary>
    [WebService(Namespace = "http://teltera.com/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class AdHocManager : WebService
    {
        /// <summary>
        /// The session's settings (Teltera.config: connection string, driver) come first.
        /// </summary>
        public AdHocManager()
        {
            AdHocSettings.LoadOnce();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public SchemaBranchData GetSchemaBranch(string parentId)
        {
            SchemaBranchData data = new SchemaBranchData();
            data.Initialize(parentId);
            return data;
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public FullDatasourcesData GetFullDatasources()
        {
            FullDatasourcesData data = new FullDatasourcesData();
            data.FullData = AdHocContext.Driver.GetSchemaInfo(true);
            return data;
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public UsersRolesData GetUsersRoles()
        {
            UsersRolesData data = new UsersRolesData();
            data.Initialize();
            return data;
        }

        /// <summary>
        /// visibilityJson: a JSON array of {"Id": .., "Vi": 0|1}; data sources when forFields is
        /// false, fields otherwise.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public ResultStatus UpdateVisibility(string visibilityJson, bool forFields)
        {
            object[] visibilityData = (object[])new JavaScriptSerializer().DeserializeObject(visibilityJson);
            if (forFields)
                VisibilityUpdater.UpdateFields(visibilityData);
            else
                VisibilityUpdater.UpdateDataSources(visibilityData);
            return new ResultStatus("OK");
        }
    }
}
