/*
 * Three easing types: Linear is 0, Swing is 1, EaseOutBounce is 2.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum EasingTypes { Linear, Swing, EaseOutBounce }
}
