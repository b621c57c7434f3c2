using System;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Produces one label and one value per row in row order, with no separator and no grouping.
	/// </summary>
	public class FunnelChartDataGenerator : ChartDataGeneratorBase
	{
		/// <summary>
		/// Gets the labels.
		/// </summary>
		/// <value>The labels.</value>
		public string[] Labels { get; private set; }
		/// <summary>
		/// Gets or sets the bar data.
		/// </summary>
		/// <value>The bar data.</value>
		public double[] Values { get; private set; }


		public override ChartItemCollection CreateChartItems()
		{
			var coll = new ChartItemCollection();
			var labelItem = new ChartItem(ChartField.Label, ManagedResources.Instance["Label"], false) { DefaultAggregateFunctionKey = StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME };
			coll.Add(labelItem);
			var barValueItem = new ChartItem(ChartField.Value, ManagedResources.Instance["Value"], true) { CanBeSorted = false };
			coll.Add(barValueItem);
			return coll;
		}

		/// <summary>
		/// Exctracts the data.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="report"></param>
		public override void ExctractData(AdHocDataTable dataTable, Report report = null)
		{
			var rows = dataTable.Rows;

			int count = rows.Count;
			Labels = new string[count];
			Values = new double[count];
			for (int i = 0; i < count; i++)
			{
				var label = rows[i][ChartField.Label];
				Labels[i] = Convert.ToString(label);
				var o = rows[i][ChartField.Value];
				if (o is TimeSpan)
				{
					var ts = (TimeSpan)o;
					// TimeSpan values are charted as total milliseconds, as in the other
					// generators.
					Values[i] = ts.TotalMilliseconds;
				}
				else
				{
					// Missing or NaN values become 0.
					Values[i] = ConvertObjectToDouble(o, 0);
				}
			}
		}

	}
}
