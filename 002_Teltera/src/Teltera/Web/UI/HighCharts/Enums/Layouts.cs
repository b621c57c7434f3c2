/*
 * Two layouts: Horizontal is 0 and Vertical is 1.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum Layouts
    {
        Horizontal,
        Vertical
    }
}
