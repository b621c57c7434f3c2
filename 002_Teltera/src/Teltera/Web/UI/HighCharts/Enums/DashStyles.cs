/*
 * Eleven dash styles, from Solid as 0 to LongDashDotDot as 10; an unset field reads Solid.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum DashStyles
    {
        Solid,
        ShortDash,
        ShortDot,
        ShortDashDot,
        ShortDashDotDot,
        Dot, 
        Dash, 
        LongDash, 
        DashDot,
        LongDashDot, 
        LongDashDotDot
    }
}
