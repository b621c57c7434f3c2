/*
 * Five slider intervals, from Auto as 0 through Year as 4.
 */
namespace Teltera.Web.UI.Slider
{
    public enum TimePeriodSliderInterval
    {
        Auto,
        Day,
        Month,
        Quarter,
        Year
    }
}
