/*
 * Response object that copies the dashboard designer URL, the response server URL and the
 * resources provider URL from AdHocSettings when Initialize runs; the fields stay null until then.
 */
namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Xml.Schema;

    [Obsolete("Will be removed soon")]
    [Serializable]
    internal class DashboardViewerConfig : ResponseObject
    {
        public string DashboardDesignerUrl;
        public string ResponseServerUrl;
        public string ResourcesProviderUrl;

        internal void Initialize()
        {
            DashboardDesignerUrl = AdHocSettings.DashboardDesignerUrl;
            ResponseServerUrl = AdHocSettings.ResponseServer;
            ResourcesProviderUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
        }
    }
}
