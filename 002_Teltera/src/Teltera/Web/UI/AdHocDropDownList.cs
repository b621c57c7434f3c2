/*
 * Writes the option elements of a DropDownList directly. Each item's value is encoded, its custom
 * Attributes are copied onto the tag and its text is HTML-encoded. Rendering throws if more than
 * one item is selected.
 */
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Teltera.Web.UI
{		
    public class AdHocDropDownList : DropDownList
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            ListItemCollection items = Items;
            int count = Items.Count;
            bool selected = false;
            // An empty list writes no options at all.
            if (count > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    ListItem item = items[index];
                    writer.WriteBeginTag("option");
                    if (item.Selected)
                    {
                        // A second selected item aborts rendering with an HttpException, after the
                        // options before it have already been written.
                        if (selected)
                        {
                            throw new HttpException("Cant_Multiselect_In_DropDownList");
                        }
                        selected = true;
                        writer.WriteAttribute("selected", "selected", false);
                    }
                    writer.WriteAttribute("value", item.Value, true);
                    // Custom attributes are emitted in the enumeration order of the item's
                    // attribute keys, after the value attribute.
                    IEnumerator attrEnum = item.Attributes.Keys.GetEnumerator();
                    while (attrEnum.MoveNext())
                    {
                        writer.WriteAttribute(attrEnum.Current.ToString(), item.Attributes[attrEnum.Current.ToString()]);
                    }
                    writer.Write('>');
                    HttpUtility.HtmlEncode(item.Text, writer);
                    writer.WriteEndTag("option");
                    writer.WriteLine();
                }
            }
        }
    }
}
