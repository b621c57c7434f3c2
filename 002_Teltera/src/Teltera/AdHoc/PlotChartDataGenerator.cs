/*
 * Declares the X, Y and optional separator fields offered for a plot chart; the base class turns
 * rows into PlotData series.
 */
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Generator for plot chart.
	/// </summary>
	public class PlotChartDataGenerator : SeparatorPlotChartDataGenerator
	{
		public override ChartItemCollection CreateChartItems()
		{
			var coll = new ChartItemCollection();
			var labelItem = new ChartItem(ChartField.Label, "X", "NotBinary") { DefaultAggregateFunctionKey = StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME, OrderType = OrderType.ASC };
			coll.Add(labelItem);
			var valueItem = new ChartItem(ChartField.Value, "Y", true) { CanBeSorted = false, ShouldBeFormatted = false };
			coll.Add(valueItem);
			// The separator is optional and sits among the advanced options; changing it in the
			// designer calls the named client-side handler.
			var separatorItem = new ChartItem(ChartField.Separator, ManagedResources.Instance["Separator"], "NotBinary") { ShouldBeSetted = false, ForbidAutoSelect = true, Advanced = true, OnClientChange = "teltera.pages.designer.ChartSeparator_OnChange", CanBeSorted = false };
			coll.Add(separatorItem);
			return coll;
		}
	}
}
