/*
 * Axis title alignment: High is 0, Middle is 1, Low is 2.
 */
using System.Web.UI.Design;

namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum AxisTitleAligns
    {
        High,
        Middle,
        Low
    }
}
