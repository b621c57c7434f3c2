/*
 * Container control designer that only forbids resizing the control on the design surface.
 */
using System.Web.UI.Design;
using System.Web.UI;

namespace Teltera.Controls.Design
{
    public class CollapsiblePanelPartDesigner : ContainerControlDesigner
    {
        public override bool AllowResize
        {
            get { return false; }
        }
    }
}
