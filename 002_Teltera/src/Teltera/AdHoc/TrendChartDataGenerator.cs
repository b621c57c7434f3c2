/*
 * Trend chart generator that declares a date label, a value and an optional separator, and
 * extracts data through the separator-aware base class. PrepareField looks at the label field and
 * records whether it is sorted and which standard aggregate function groups it. Callers read these
 * results through LabelIsSorted and FunctionKey.
 */
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Generator for trend chart.
	/// </summary>
	public class TrendChartDataGenerator : SeparatorChartDataGeneratorBase
	{
		/// <summary>
		/// Stays NONE until PrepareField sees a label field whose aggregate function is a
		/// StandardAggregateFunction.
		/// </summary>
		private StandardAggregateFunctionKey functionKey = StandardAggregateFunctionKey.NONE;
		internal StandardAggregateFunctionKey FunctionKey { get { return functionKey; } }

		/// <summary>
		///     Should be removed!!!!
		/// </summary>
		[System.Obsolete]
		public StandardAggregateFunctionType FunctionType { get { return Toolkits.TypeToolkit.ParseEnum<StandardAggregateFunctionType>((string)(BaseFunctionKey)functionKey, StandardAggregateFunctionType.None); } }

		public bool LabelIsSorted
		{
			get;
			private set;
		}


		public override ChartItemCollection CreateChartItems()
		{
			ChartItemCollection coll = new ChartItemCollection();
			ChartItem labelItem = new ChartItem(ChartField.Label, ManagedResources.Instance["Date"], "DateTime") { OrderType = OrderType.ASC, DefaultAggregateFunctionKey = StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME };
			coll.Add(labelItem);
			ChartItem valueItem = new ChartItem(ChartField.Value, ManagedResources.Instance["Value"], true) { ShouldBeFormatted = false };
			coll.Add(valueItem);
			// The separator's default aggregate is GROUP_BY_YEAR, with date-time as its default
			// advanced type group.
			ChartItem separatorItem = new ChartItem(ChartField.Separator, ManagedResources.Instance["Separator"], "NotBinary") { DefaultAggregateFunctionKey = StandardAggregateFunctionKey.GROUP_BY_YEAR,DefaultAdvancedTypeGroup = SqlTypeGroup.DateTime, ShouldBeSetted = false, ForbidAutoSelect = true, CanBeSorted = false, Advanced = true, OnClientChange = "teltera.pages.designer.ChartSeparator_OnChange" };
			coll.Add(separatorItem);
			return coll;
		}

		public override void PrepareField(Field field)
		{
			if (field == null) return;
			// if it's a field representing X-axis, then save label field settings to restriction them when separator options to be read.
			if (field.Description == ChartField.Label)
			{
				LabelIsSorted = field.OrderType != OrderType.NONE;
				// The as cast leaves fun null when the configured function is not a
				// StandardAggregateFunction, and functionKey then keeps its earlier value.
				var fun = AdHocSettings.AggregateFunctions[field.AggregateFunctionKey] as StandardAggregateFunction;

				if (fun != null)
					functionKey = fun.FunctionKey;
			}
		}
	}
}
