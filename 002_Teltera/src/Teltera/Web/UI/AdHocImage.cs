/*
 * Renders the image through the base Image control into a buffer, then writes the markup after
 * HtmlToolkit.FixPathsAfterMvc has rewritten its paths.
 */
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
    internal class AdHocImage : Image
    {
        protected override void Render(HtmlTextWriter writer)
        {         
            var gsb = new StringBuilder();
            using (var sw = new StringWriter(gsb))
            using (var tw = new HtmlTextWriter(sw))
            {
                // The writers are disposed before the buffer is read, so all output is flushed
                // into it.
                base.Render(tw);
            }

            var content = gsb.ToString();
           
            writer.Write(HtmlToolkit.FixPathsAfterMvc(content) );
        }
    }
}
