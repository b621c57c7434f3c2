/*
 * Four axis types, from Linear as 0 to Category as 3.
 */
namespace Teltera.Web.UI.HighCharts.Enums
{
    public enum AxisTypes
	{
        Linear,
        Logarithmic,
        Datetime,
        Category
	}
}
