/*
 * Hooks a container control's designer into the designer's component change service, so that each
 * time a component is added on the design surface a handler runs. The handler checks that the
 * control being designed is a CollapsiblePanel and that the added component is a
 * CollapsiblePanelPart.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Drawing.Design;
using System.Security.Permissions;

namespace Teltera.Controls.Design
{
	internal class CollapsiblePanelDesigner : ContainerControlDesigner 
	{
		public override void Initialize(System.ComponentModel.IComponent component)
		{
			base.Initialize(component);
			((IComponentChangeService)GetService(typeof(IComponentChangeService))).ComponentAdding += new ComponentEventHandler(ccs_ComponentAdding);
		}

		private void ccs_ComponentAdding(object sender, ComponentEventArgs e)
		{
			CollapsiblePanel panel = this.Component as CollapsiblePanel;
			if (panel == null)
				return;

			CollapsiblePanelPart part = e.Component as CollapsiblePanelPart;
			if (part == null)
				return;
		}
	}
}
