/*
 * Base page for reporting pages, exposing static request helpers: the report id, the report set
 * and the Innovator client URL, plus an abstract AccessRights that each page must supply.
 */
using System;
using System.Web;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Security;
using Aras.IOM;
using Teltera.AdHoc;


namespace Aras.Teltera.Reporting
{
    public abstract class InnovatorPage : System.Web.UI.Page
    {
        public static string ReportId
        {
            get
            {
                // Request.Params searches the query string, form, cookies and server variables; an
                // empty "itemid" falls back to "master", which may itself be null.
                string id = HttpContext.Current.Request.Params["itemid"];
                if (String.IsNullOrEmpty(id))
                {
                    return HttpContext.Current.Request.Params["master"];
                }
                else
                {
                    return id;
                }
            }
        }

        public static ReportSet ReportSet
        {
            get
            {
                ReportSet rs = AdHocContext.CurrentReportSet;
                if (rs != null)
                {
                    return rs;
                }

                // When AdHocContext has no current report set, one is loaded through the
                // configured AdHocConfig using the ITEMID variable.
                return (AdHocSettings.AdHocConfig as AdHocConfig).LoadReportSet(Config.GetHttpVariable("ITEMID"));
            }
        }

        public static Uri InnovatorClientUrl
        {
            get
            {
                return Config.GetInnovatorClientUrl(new HttpRequestWrapper(HttpContext.Current.Request));
            }
        }

        public abstract string AccessRights { get; }
    }
}
