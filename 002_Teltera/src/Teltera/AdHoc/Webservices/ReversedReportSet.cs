/*
 * Response object whose Initialize sets ReverseResult to "OK" without reading the given report
 * set.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Reporting;

namespace Teltera.AdHoc.Webservices
{
    [Serializable]
    public class ReversedReportSet : ResponseObject
    {
        public string ReverseResult;

        internal void Initialize(ReportSet rs)
        {            
            ReverseResult = "OK";
        }
    }
}
