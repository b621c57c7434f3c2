/*
 * Sorts ListItem objects by their integer "order" attribute, read through Utility.GetInt with 0 as
 * the fallback argument. Items with equal order are then sorted by trimmed, upper-cased text, and
 * "..." comes before any other text.
 */
using System.Web.UI.WebControls;
using System.Collections;

namespace Teltera.AdHoc
{
    public class ListItemComparer : IComparer
    {
        int IComparer.Compare(object x, object y)
        {
            ListItem cmp1 = (ListItem)x;
            ListItem cmp2 = (ListItem)y;
            int order_left = Utility.GetInt(cmp1.Attributes["order"], 0);
            int order_right = Utility.GetInt(cmp2.Attributes["order"], 0);
            if(order_left!= order_right)
                return order_left - order_right;

            string left = cmp1.Text.ToUpperInvariant().Trim();
            string right = cmp2.Text.ToUpperInvariant().Trim();
            if(left == right)
                return 0;

            // These checks are reached only when the texts differ, so "..." still sorts first even
            // against text that would compare lower.
            if (left == "...")
                return -1;

            if (right == "...")
                return 1;

            return string.Compare(left, right, System.StringComparison.InvariantCulture);
        }

    }
}
