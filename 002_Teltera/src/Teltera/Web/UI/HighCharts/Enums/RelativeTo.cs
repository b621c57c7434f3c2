/*
 * Two reference frames: Plot is 0 and Chart is 1.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum RelativeTo
    {
        Plot,
        Chart
    }
}
