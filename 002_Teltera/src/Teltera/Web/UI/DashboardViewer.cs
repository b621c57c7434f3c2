/*
 * Report viewer that turns on dashboard mode when constructed, and at pre-render hides itself
 * unless AdHocContext allows dashboards.
 */
using System;
using Teltera.AdHoc;

namespace Teltera.Web.UI {
    /// <summary>
    /// Dashboard viewer.
    /// </summary>
    [Obsolete("Not maintained, switch to modern new html/js dash.aspx")]
    public class DashboardViewer : ReportViewer {
        public DashboardViewer() {
            DashboardMode = true;
        }

        protected override void OnPreRender(EventArgs e) {
            if (AdHocContext.DashboardsAllowed)
                base.OnPreRender(e);
            else
                Visible = false;
        }
    }
}
