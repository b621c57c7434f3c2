using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Holds a single set of data
	/// </summary>
	public class BarData : IComparable
	{
		/// <summary>
		/// Parsing is deferred and cached; BarName changes after the first read are not reflected.
		/// </summary>
		private bool _isDigitalUndifined = true;
		private bool _isDigital;
		private float _digitalName;
		private bool _isMonthName;
		private bool _isMonthNameInitialized;
		private bool _isDayOfWeek;
		private bool _isDayOfWeekInitialized;

		/// <summary>
		/// Gets or sets the name of the bar.
		/// </summary>
		/// <value>The name of the bar.</value>
		public string BarName { get; set; }
		/// <summary>
		/// Gets a value indicating whether this instance is digita.
		/// </summary>
		/// <value><c>true</c> if this instance is digita; otherwise, <c>false</c>.</value>
		public bool IsDigita
		{
			get
			{
				if (_isDigitalUndifined)
				{
					// Parsing uses the current thread culture, unlike the month and day checks,
					// which use AdHocSettings.Culture.
					_isDigital = float.TryParse(BarName, out _digitalName);
					_isDigitalUndifined = false;
				}
				return _isDigital;
			}
		}
		/// <summary>
		/// Gets the name of the digital.
		/// </summary>
		/// <value>The name of the digital.</value>
		public float DigitalName
		{
			get
			{
				if (IsDigita) return _digitalName;
				// Callers must check IsDigita first; a non-numeric name throws here.
				throw new Exception("");
			}
		}
		/// <summary>
		/// Gets a value indicating whether this instance is month name.
		/// </summary>
		/// <value><c>true</c> if this instance is month name; otherwise, <c>false</c>.</value>
		public bool IsMonthName
		{
			get
			{
				if (_isMonthNameInitialized)
					return _isMonthName;

				// AbbreviatedMonthNames holds 13 entries, the last usually empty, so only the
				// first 12 are matched; MonthValue runs 1 to 12.
				var index = Array.IndexOf(AdHocSettings.Culture.DateTimeFormat.AbbreviatedMonthNames.Take(12).ToArray(), BarName);
				if (index >= 0)
				{
					_isMonthName = true;
					MonthValue = index + 1;
				}
				_isMonthNameInitialized = true;
				return _isMonthName;
			}
		}
		/// <summary>
		/// Gets the index of the month.
		/// </summary>
		/// <value>The index of the month.</value>
		public int MonthValue { get; private set; }
		/// <summary>
		/// Gets a value indicating whether this instance is day of week.
		/// </summary>
		/// <value><c>true</c> if this instance is day of week; otherwise, <c>false</c>.</value>
		public bool IsDayOfWeek
		{
			get
			{
				if (_isDayOfWeekInitialized)
					return _isDayOfWeek;
				// When no current format info is available, the result is not cached and the check
				// runs again on every call.
				if (System.Globalization.DateTimeFormatInfo.CurrentInfo == null)
					return false;

				var culture = AdHocSettings.Culture;
				var days = culture.DateTimeFormat.AbbreviatedDayNames;
				// DayOfWeekValue follows the DayOfWeek order, so Sunday is 0 regardless of the
				// culture's first day of week.
				var index = Array.IndexOf(days, BarName);
				if (index >= 0)
				{
					_isDayOfWeek = true;
					DayOfWeekValue = index;
				}
				if (!_isDayOfWeek)
				{
					// Falls back to the shortest day names when the abbreviated ones do not match.
					days = culture.DateTimeFormat.ShortestDayNames;
					index = Array.IndexOf(days, BarName);
					if (index >= 0)
					{
						_isDayOfWeek = true;
						DayOfWeekValue = index;
					}
				}
				_isDayOfWeekInitialized = true;
				return _isDayOfWeek;
			}
		}
		/// <summary>
		/// Gets the index of the day of week.
		/// </summary>
		/// <value>The index of the day of week.</value>
		public int DayOfWeekValue { get; private set; }
		/// <summary>
		/// Gets or sets the Y value.
		/// </summary>
		/// <value>The Y value.</value>
		public double[] Values { get; set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="BarData"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="values">The values.</param>
		public BarData(string name, double[] values)
		{
			BarName = name;
			Values = values;
		}

		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="obj">An object to compare with this instance.</param>
		/// <returns>
		/// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="obj"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="obj"/>. Greater than zero This instance follows <paramref name="obj"/> in the sort order.
		/// </returns>
		public int CompareTo(object obj)
		{
			// Numeric order applies only when both names parse; then month order, then weekday
			// order; otherwise an ordinal string comparison under the current culture is used.
			if (IsDigita && ((BarData)obj).IsDigita)
				return DigitalName.CompareTo(((BarData)obj).DigitalName);
			else if (IsMonthName && ((BarData)obj).IsMonthName)
				return MonthValue.CompareTo(((BarData)obj).MonthValue);
			else if (IsDayOfWeek && ((BarData)obj).IsDayOfWeek)
				return DayOfWeekValue.CompareTo(((BarData)obj).DayOfWeekValue);
			else
				return BarName.CompareTo(((BarData)obj).BarName);
		}
	}

	/// <summary>
	/// Holds set of data for plot chart.
	/// </summary>
	public class PlotData : IComparable
	{
		/// <summary>
		/// Gets the name of the plot.
		/// </summary>
		/// <value>The name of the plot.</value>
		public string PlotName { get; private set; }
		/// <summary>
		/// Gets or sets the Y values.
		/// </summary>
		/// <value>The Y values.</value>
		public double[] Y { get; set; }
		/// <summary>
		/// Gets or sets the X name values.
		/// </summary>
		/// <value>The X name values.</value>
		public object[] X { get; set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="PlotData"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		public PlotData(string name, object[] x, double[] y)
		{
			PlotName = name;
			X = x;
			Y = y;
		}
		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		/// <param name="obj">An object to compare with this instance.</param>
		/// <returns>
		/// A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="obj"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="obj"/>. Greater than zero This instance follows <paramref name="obj"/> in the sort order.
		/// </returns>
		public int CompareTo(object obj)
		{
			return PlotName.CompareTo(((PlotData)obj).PlotName);
		}
	}

	/// <summary>
	/// Base class for chart data generator
	/// </summary>
	public abstract class ChartDataGeneratorBase
	{
		/// <summary>
		/// Gets or sets a value indicating whether [contains separator].
		/// </summary>
		/// <value><c>true</c> if [contains separator]; otherwise, <c>false</c>.</value>
		public bool ContainsSeparator { get; set; }
		/// <summary>
		/// Creates the chart items.
		/// </summary>
		/// <returns></returns>
		public abstract ChartItemCollection CreateChartItems();
		/// <summary>
		/// Exctracts the data.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="report"></param>
		public abstract void ExctractData(AdHocDataTable dataTable, Report report = null);

		/// <summary>
		/// Null, DBNull and NaN values all collapse to defaultValue; other values are converted
		/// with AdHocSettings.Culture.
		/// </summary>
		internal static double ConvertObjectToDouble(object obj, double defaultValue)
		{
			if (obj == null || Convert.IsDBNull(obj) || DatabaseToolkit.IsNaN(obj))
				return defaultValue;
			return Convert.ToDouble(obj, AdHocSettings.Culture);
		}

		protected ChartDataGeneratorBase()
		{
			ContainsSeparator = false;
		}
		
		/// <summary>
		/// Prepares the specified field.
		/// </summary>
		/// <param name="field">The field.</param>
		public virtual void PrepareField(Field field)
		{
		}
	}

	/// <summary>
	/// Base class for chart data generator
	/// </summary>
	public abstract class SeparatorChartDataGeneratorBase : ChartDataGeneratorBase
	{
		/// <summary>
		/// Gets the labels.
		/// </summary>
		/// <value>The labels.</value>
		public ArrayList Labels { get; private set; }
		/// <summary>
		/// Gets or sets the bar data.
		/// </summary>
		/// <value>The bar data.</value>
		public BarData[] BarDataArray { get; set; }
		/// <summary>
		/// Exctracts the data.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="report"></param>
		public override void ExctractData(AdHocDataTable dataTable, Report report = null)
		{
			//separate.
			if (dataTable.Columns.Any(c => c.Name == ChartField.Separator))
			{
				// Rows are grouped into one bar series per distinct formatted separator value,
				// with a shared list of labels across all series.
				ContainsSeparator = true;
				var barNames = new ArrayList();
				var labels = new ArrayList();
				var valuesArray = new ArrayList();
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					object currentBarValue = dataTable.Rows[i][ChartField.Separator];
					if (report != null) {
						// Grouping uses the formatted text, so raw values that format identically
						// share one series.
						currentBarValue = FormatUtility.FormatValue(currentBarValue, report, ChartField.Separator);
					}
					string currentBarName = Convert.ToString(currentBarValue);
					int barIndex = barNames.IndexOf(currentBarName);
					ArrayList barValues;
					if (barIndex == -1)
					{
						barNames.Add(currentBarName);
						barValues = new ArrayList();
						valuesArray.Add(barValues);
					}
					else
					{
						barValues = (ArrayList)valuesArray[barIndex];
					}
					object label = dataTable.Rows[i][ChartField.Label];
					// Labels are matched with Equals on the raw values, so 1 and 1.0 of different
					// types stay distinct.
					int labelIndex = labels.IndexOf(label);
					if (labelIndex == -1)
					{
						labelIndex = labels.Add(label);
					}
					object o = dataTable.Rows[i][ChartField.Value];
					double y;
					if (o is TimeSpan)
					{
						var ts = (TimeSpan)o;
						y = ts.TotalMilliseconds;
					}
					else
					{
						y = ConvertObjectToDouble(o, 0);
					}

					// Pads this series with zeros up to the current label count so labelIndex is
					// always in range.
					if (barValues.Count < labels.Count)
					{
						int count = labels.Count - barValues.Count;
						for (int j = 0; j < count; j++)
						{
							barValues.Add(0D);
						}
					}

					// The first non-zero value for a label wins; a later duplicate replaces it
					// only while the stored value is still zero.
					if ((double)barValues[labelIndex] == 0D)
					{
						barValues[labelIndex] = y;
					}
				}
				Labels = labels;
				BarDataArray = new BarData[barNames.Count];
				for (int i = 0; i < BarDataArray.Length; i++)
				{
					var barValues = (ArrayList)valuesArray[i];
					// Series that never saw later labels are padded so every series has
					// Labels.Count values.
					if (barValues.Count < labels.Count)
					{
						int count = labels.Count - barValues.Count;
						for (int j = 0; j < count; j++)
						{
							barValues.Add(0D);
						}
					}
					BarDataArray[i] = new BarData((string)barNames[i], (double[])barValues.ToArray(typeof(double)));
				}
				// Series are ordered by their name through BarData.CompareTo, while labels keep
				// their first-seen order.
				Array.Sort<BarData>(BarDataArray);
			}
			else
			{
				ContainsSeparator = false;
				Labels = new ArrayList();
				// Without a separator there is a single unnamed series with one value per row;
				// duplicate labels are kept as separate entries.
				BarDataArray = new BarData[1];
				double[] y = new double[dataTable.Rows.Count];
				BarDataArray[0] = new BarData("", y);
				for (int i = 0; i < dataTable.Rows.Count; i++)
				{
					var label = dataTable.Rows[i][ChartField.Label];
					Labels.Add(label);
					var o = dataTable.Rows[i][ChartField.Value];
					if (o is TimeSpan)
					{
						var ts = (TimeSpan)o;
						y[i] = ts.TotalMilliseconds;
					}
					else
					{
						y[i] = ConvertObjectToDouble(o, 0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Generates data for bar chart
	/// </summary>
	public abstract class SeparatorBarChartDataGeneratorBase : ChartDataGeneratorBase
	{
		/// <summary>
		/// Gets the labels.
		/// </summary>
		/// <value>The labels.</value>
		public ArrayList Labels
		{
			get;
			private set;
		}
		private Dictionary<string, BarData[]> barData;
		/// <summary>
		/// Gets or sets the bar data.
		/// </summary>
		/// <value>The bar data.</value>
		public BarData[] BarDataArray(string name)
		{
			return barData[name];
		}
		public bool ContainsColumn(string name)
		{
			return barData.ContainsKey(name);
		}

		public bool IsMultiSeries => barData.Count > 1;

		/// <summary>
		/// Exctracts the data.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="report"></param>
		public override void ExctractData(AdHocDataTable dataTable, Report report = null)
		{
			var labels = new ArrayList();
			var separators = new List<string>();
			// The nesting is value column name, then separator index, then label index, then
			// value; missing cells stay absent and later become NaN.
			var barValues = new Dictionary<string, Dictionary<int, Dictionary<int, double>>>();

			ContainsSeparator = dataTable.Columns.Any(c => c.Name == ChartField.Separator);

			for (int rowIndex = 0; rowIndex < dataTable.Rows.Count; rowIndex++)
			{
				string currentBarName = ContainsSeparator ? Convert.ToString(dataTable.Rows[rowIndex][ChartField.Separator]) : "";
				object label = dataTable.Rows[rowIndex][ChartField.Label];

				if (!separators.Contains(currentBarName))
					separators.Add(currentBarName);
				int currentBarIndex = separators.IndexOf(currentBarName);

				int currentLabelIndex = labels.IndexOf(label);
				if (currentLabelIndex < 0)
				{
					currentLabelIndex = labels.Add(label);
				}

				// Every column other than separator and label is treated as its own value series,
				// so the same label can feed several series.
				foreach (AdHocDataColumn c in dataTable.Columns)
				{
					if (c.Name == ChartField.Separator || c.Name == ChartField.Label)
						continue;
					string barName = c.Name;
					object barValue = dataTable.Rows[rowIndex][c];
					double y;
					if (barValue is TimeSpan)
					{
						var ts = (TimeSpan)barValue;
						y = ts.TotalMilliseconds;
					}
					else
					{
						// Missing values become NaN here rather than 0, unlike the other
						// generators, so a blank cell is kept distinct from a zero.
						y = ConvertObjectToDouble(barValue, Double.NaN);  //this is a standard default value for bar report
					}

					if (!barValues.ContainsKey(barName))
						barValues.Add(barName, new Dictionary<int, Dictionary<int, double>>());
					var barNameValues = barValues[barName];

					if (!barNameValues.ContainsKey(currentBarIndex))
						barNameValues.Add(currentBarIndex, new Dictionary<int, double>());
					var barNameSeparatorValues = barNameValues[currentBarIndex];

					// Each combination of column, separator and label may appear in only one row.
					if (barNameSeparatorValues.ContainsKey(currentLabelIndex))
						throw new Exception("Chart has multiple items with identical labels. Please redesign chart.");
					barNameSeparatorValues.Add(currentLabelIndex, y);
				}
			}

			// sorting by sum
			if (ContainsSeparator && dataTable.ExtendedProperties.ContainsKey("Sort") && dataTable.ExtendedProperties["Sort"] is OrderType && (OrderType)dataTable.ExtendedProperties["Sort"] != OrderType.NONE)
			{
				// One running total per label, summed over all value columns and separators,
				// skipping NaN.
				var sums = labels.ToArray().Select(i => 0.0).ToArray();
				foreach (var barName in barValues.Keys)
				{
					for (int i = 0; i < separators.Count; i++)
					{
						if (barValues[barName] == null)
							continue;
						var barValuesArray = barValues[barName][i];
						if (barValuesArray == null)
							continue;
						for (int j = 0; j < labels.Count; j++)
						{
							if (barValuesArray.ContainsKey(j) && !double.IsNaN(barValuesArray[j]))
								sums[j] += barValuesArray[j];
						}
					}
				}

				bool isAsc = (OrderType)dataTable.ExtendedProperties["Sort"] == OrderType.ASC;
				// An exchange sort over labels; every swap also moves the matching per-label
				// values, so labels and values stay aligned.
				for (int i = 0; i < labels.Count - 1; i++)
				{
					for (int j = i + 1; j < labels.Count; j++)
					{
						if (sums[i] > sums[j] && isAsc || sums[i] < sums[j] && !isAsc)
						{
							var t = sums[i];
							sums[i] = sums[j];
							sums[j] = t;
							var ol = labels[i];
							labels[i] = labels[j];
							labels[j] = ol;

							foreach (var barName in barValues.Keys)
							{
								for (int seprIndex = 0; seprIndex < separators.Count; seprIndex++)
								{
									if (barValues[barName] == null)
										continue;
									var barValueArray = barValues[barName][seprIndex];
									if (barValueArray == null)
										continue;

									double iValue;
									bool i_contains = barValueArray.TryGetValue(i, out iValue);
									double jValue;
									bool j_contains = barValueArray.TryGetValue(j, out jValue);

									// Swaps the two label slots, removing a slot whose counterpart
									// was absent so absence moves along with the value.
									if (i_contains)
										barValueArray[j] = iValue;
									else if (barValueArray.ContainsKey(j))
										barValueArray.Remove(j);
									if (j_contains)
										barValueArray[i] = jValue;
									else if (barValueArray.ContainsKey(i))
										barValueArray.Remove(i);
								}
							}
						}
					}
				}
			}

			barData = new Dictionary<string, BarData[]>();
			foreach (var barName in barValues.Keys)
			{
				var barDataArray = new BarData[separators.Count];
				for (int sepIndex = 0; sepIndex < barDataArray.Length; sepIndex++)
				{
					var barValue = new double[labels.Count];
					for (int j = 0; j < barValue.Length; j++)
					{
						// Labels without a value for this separator are NaN.
						barValue[j] = double.NaN;
					}
					var barNameValues = barValues[barName];
					if (barNameValues != null)
					{
						var barNameSeparatorValues = barNameValues[sepIndex];
						if (barNameSeparatorValues != null)
						{
							for (int lblIndex = 0; lblIndex < barValue.Length; lblIndex++)
							{
								if (barNameSeparatorValues.ContainsKey(lblIndex))
									barValue[lblIndex] = barNameSeparatorValues[lblIndex];
							}
						}
					}
					barDataArray[sepIndex] = new BarData(separators[sepIndex], barValue);
				}
				// Separators are sorted by name only when no ChartSortFields setting is present;
				// otherwise first-seen order is kept.
				if (AdHocSettings.ChartSortFields == null)
					Array.Sort<BarData>(barDataArray);
				barData.Add(barName, barDataArray);
			}
			Labels = labels;
		}
	}

	/// <summary>
	/// Base class.
	/// </summary>
	public abstract class SeparatorPlotChartDataGenerator : ChartDataGeneratorBase
	{
		/// <summary>
		/// Gets the labels.
		/// </summary>
		/// <value>The labels.</value>
		public ArrayList Labels { get; private set; }
		/// <summary>
		/// Gets or sets the bar data.
		/// </summary>
		/// <value>The bar data.</value>
		public PlotData[] PlotData { get; private set; }
		/// <summary>
		/// Exctracts the data.
		/// </summary>
		/// <param name="dataTable">The data table.</param>
		/// <param name="report"></param>
		public override void ExctractData(AdHocDataTable dataTable, Report report = null)
		{
			Dictionary<string, List<Point>> values = new Dictionary<string, List<Point>>();

			bool containsSeparator = dataTable.Columns.Any(c => c.Name == ChartField.Separator);

			// Points are grouped per separator value, keeping row order; without a separator all
			// points share the empty key.
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				string key = "";
				if (containsSeparator)
					key = Convert.ToString(dataTable.Rows[i][ChartField.Separator]);
				if (!values.ContainsKey(key))
					values.Add(key, new List<Point>());
				var lst = values[key];

				object label = dataTable.Rows[i][ChartField.Label];
				object value = dataTable.Rows[i][ChartField.Value];
				// A row whose value cannot be converted to double is dropped silently.
				try
				{
					lst.Add(new Point()
					{
						X = Convert.IsDBNull(label) ? 0 : label,
						Y = Convert.IsDBNull(value) ? 0 : Convert.ToDouble(value)
					});
				}
				catch (Exception)
				{
				}
			}
			Labels = new ArrayList();
			this.PlotData = new PlotData[values.Count];
			int origIndex = 0;
			foreach (var key in values.Keys)
			{
				// Labels here hold the separator keys, one per plot series, in dictionary
				// enumeration order.
				Labels.Add(key);
				var vals = values[key];
				object[] xarr = new object[vals.Count];
				double[] yarr = new double[vals.Count];
				int valueIndex = 0;
				foreach (var point in vals)
				{
					xarr[valueIndex] = point.X;
					yarr[valueIndex] = point.Y;
					valueIndex++;
				}
				this.PlotData[origIndex] = new PlotData(key, xarr, yarr);
				origIndex++;
			}
		}
		private struct Point
		{
			public object X;
			public double Y;
		}
	}

	/// <summary>
	/// Generator for BarChart.
	/// </summary>
	public class BarChartDataGenerator : SeparatorBarChartDataGeneratorBase
	{
		public override ChartItemCollection CreateChartItems()
		{
			var coll = new ChartItemCollection();
			var labelItem = new ChartItem(ChartField.Label, ManagedResources.Instance["Label"], "NotBinary") {DefaultAggregateFunctionKey = StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME};
			coll.Add(labelItem);
			var barValueItem = new ChartItem(ChartField.Value, ManagedResources.Instance["Value"], true) {OrderType = OrderType.DESC, ShouldBeFormatted = false};
			coll.Add(barValueItem);
			// The separator is optional, never chosen automatically, and cannot be sorted.
			var separatorItem = new ChartItem(ChartField.Separator, ManagedResources.Instance["Separator"], "NotBinary") {ShouldBeSetted = false, ForbidAutoSelect = true, Advanced = true, OnClientChange = "teltera.pages.designer.ChartSeparator_OnChange", CanBeSorted = false};
			coll.Add(separatorItem);
			// The line value slot is offered only when AllowLineOnBar is set.
			if (AdHocSettings.AllowLineOnBar)
			{
				var lineValueItem = new ChartItem(ChartField.LineValue, ManagedResources.Instance["LineValue"], true) { CanBeSorted = false, ShouldBeSetted = false, Advanced = true, ShouldBeFormatted = false, OnClientChange = "teltera.pages.designer.ChartLine_OnChange" };
				coll.Add(lineValueItem);
			}
			return coll;
		}
	}
}
