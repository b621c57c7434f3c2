/*
 * Two placements: On is 0 and Between is 1.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum Placement
    {
        On,
        Between
    }
}
