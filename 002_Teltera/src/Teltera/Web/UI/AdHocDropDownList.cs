/*
 * Renders a drop-down list's option elements itself, so each ListItem's custom attributes are
 * written on its option tag. Items are written in order with the value attribute, the extra
 * attributes and HTML-encoded text, and at most one item may be selected.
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
            // An empty list renders no option elements.
            if (count > 0)
            {
                for (int num1 = 0; num1 < count; num1++)
                {
                    ListItem item1 = items[num1];
                    writer.WriteBeginTag("option");
                    if (item1.Selected)
                    {
                        // A second selected item throws HttpException instead of rendering a
                        // multiple selection.
                        if (selected)
                        {
                            throw new HttpException("Cant_Multiselect_In_DropDownList");
                        }
                        selected = true;
                        writer.WriteAttribute("selected", "selected", false);
                    }
                    writer.WriteAttribute("value", item1.Value, true);
                    IEnumerator attrEnum = item1.Attributes.Keys.GetEnumerator();
                    while (attrEnum.MoveNext())
                    {
                        writer.WriteAttribute(attrEnum.Current.ToString(), item1.Attributes[attrEnum.Current.ToString()]);
                    }
                    writer.Write('>');
                    HttpUtility.HtmlEncode(item1.Text, writer);
                    writer.WriteEndTag("option");
                    writer.WriteLine();
                }
            }
        }
    }
}
