/*
 * Gives design-time tools a fixed placeholder table instead of rendering the real control.
 */
using System.Web.UI.Design;

namespace Teltera.Web.UI
{
    internal class ReportDesignerDesigner : ControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
            return "<table><tr><td align=center style=\"width=780px;height=500px\">Teltera Ad Hoc</td></tr></table>";
        }
    }
}
