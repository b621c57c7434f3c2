/*
 * Two tick positions: Inside is 0 and Outside is 1.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum TickPositions
    {
        Inside,
        Outside
    }
}
