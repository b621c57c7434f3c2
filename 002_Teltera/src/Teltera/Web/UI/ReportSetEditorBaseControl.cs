/*
 * Editor controls built on this base keep a report set in step with their form fields: on postback
 * the subclass reads posted values into the model during init, and during prerender it refreshes
 * its own controls from that model.
 */
namespace Teltera.Web.UI
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using Teltera.AdHoc;

    public abstract class ReportSetEditorBaseControl : MultilineEditorBaseControl
    {
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // read data from controls to cache
            if (AdHoc.Utility.PageIsPostBack(Page))
            {
                // The hidden field is posted only if this control's prerender registered it on the
                // page that was last sent, so a control not rendered then skips the update.
                if (Page.Request.Params[ID + "_ControlVisible"] != null)
                {
                    UpdateReportSet();
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            AdHoc.Utility.RegisterHiddenField(this, ID + "_ControlVisible", "true");
            UpdateControlState();
            base.OnPreRender(e);
        }

        public abstract void UpdateReportSet();
        public abstract void UpdateControlState();
    }
}
