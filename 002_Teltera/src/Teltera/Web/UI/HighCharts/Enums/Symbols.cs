/*
 * Five symbols, from Circle as 0 to Triangle_down as 4.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum Symbols
    {
        Circle,
        Diamond,
        Square,
        Triangle,
        Triangle_down
    }
}
