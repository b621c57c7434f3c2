/*
 * Left is 0, Right is 1 and Center is 2, so Center comes last.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum HorizontalAligns { Left, Right, Center }
}
