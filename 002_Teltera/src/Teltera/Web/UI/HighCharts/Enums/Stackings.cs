/*
 * Two stacking modes: Normal is 0 and Percent is 1.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum Stackings
    {
        Normal,
        Percent
    }
}
