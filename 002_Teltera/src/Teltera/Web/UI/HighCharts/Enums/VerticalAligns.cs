/*
 * Three vertical alignments: Top is 0, Middle is 1, Bottom is 2.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum VerticalAligns
    {
        Top,
        Middle,
        Bottom
    }
}
