/*
 * Wraps a new HtmlReportRenderer used for report preview. When AdHocContext has no custom report
 * set container, it installs a SimpleReportSetContainer and clears it when the control unloads. A
 * container supplied elsewhere is left untouched.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using Teltera.Web.UI;

namespace Teltera.AdHoc
{
    internal class ReportContentRenderer
    {
        public HtmlReportRenderer ReportPreviewControl { get { return this.reportPreviewControl; } }

        private HtmlReportRenderer reportPreviewControl;

        private void result_Unload(object sender, EventArgs e)
        {
            AdHocContext.CustomReportSetContainer = null;
        }

        public ReportContentRenderer()
        {
            var result = new HtmlReportRenderer();
            this.reportPreviewControl = result;
            if (AdHocContext.CustomReportSetContainer == null)
            {
                AdHocContext.CustomReportSetContainer = new SimpleReportSetContainer();
                result.Unload += result_Unload;
            }
        }
    }
}
