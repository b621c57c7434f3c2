/*
 * Describes the pie chart's fields: a label grouped by month name by default, a value sorted in
 * descending order, and an optional advanced separator that cannot be sorted. After the base
 * extraction, it turns every label into a string.
 */
using System;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Generator for pie chart.
	/// </summary>
	public class PieChartDataGenerator : SeparatorChartDataGeneratorBase
	{

		public override ChartItemCollection CreateChartItems()
		{
			var coll = new ChartItemCollection();
			var labelItem = new ChartItem(ChartField.Label, ManagedResources.Instance["Label"], "NotBinary") { DefaultAggregateFunctionKey = StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME };
			coll.Add(labelItem);
			var valueItem = new ChartItem(ChartField.Value, ManagedResources.Instance["Value"], true) { OrderType = OrderType.DESC, ShouldBeFormatted = false };
			coll.Add(valueItem);
			var separatorItem = new ChartItem(ChartField.Separator, ManagedResources.Instance["Separator"], "NotBinary") { ShouldBeSetted = false, ForbidAutoSelect = true, Advanced = true, CanBeSorted = false };
			coll.Add(separatorItem);
			return coll;
		}

		/// <summary>
		/// Exctracts the data.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="report"></param>
		public override void ExctractData(AdHocDataTable dataTable, Report report = null)
		{
			// The base call fills Labels, so it must run before the loop below.
			base.ExctractData(dataTable, report);

			//ensure all Labels are strings
			for (int i = 0; i < Labels.Count; i++)
			{
				// Labels come straight from table cells and may be dates or numbers; each one is
				// replaced here with its string form.
				string label = Convert.ToString(Labels[i]);
				Labels[i] = label;
			}
		}
	}
}
