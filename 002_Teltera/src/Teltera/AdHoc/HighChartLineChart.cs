/*
 * Builds a Highcharts line (trend) chart from a report's trend data and returns it as a web
 * control, or as a picture when the report is rendered to an image. Render first cleans the
 * generator's labels and values, then computes the value range, from which a tenth-of-range delta
 * is derived. That delta is used to find points from different series that crowd each other at the
 * same label. Series, axes, tooltip and legend are then written into one shared HighchartsConfig.
 * Where points crowd, their value labels are shifted apart, or hidden with a notice when too many
 * crowd.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using System.Web.UI;
using Teltera.AdHoc.Toolkits;
using Teltera.Web.UI.HighCharts;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Options;

namespace Teltera.AdHoc
{
	[Serializable]
	public class HighChartLineChart : HighChart
	{
		/// <summary>
		/// Registers the editable chart properties with their defaults; ShowLegend, LegendPosition,
		/// ShowValueLabels, Smooth, LabelTitle and ValueTitle are read back by key through
		/// GetChartProperty further down, so renaming a key here means renaming it there too.
		/// </summary>
		public HighChartLineChart()
		{
			Name = ManagedResources.Instance["Trend"];

			Properties.Add("ShowLegend", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"], true));

			// Keys are the stored values that RenderLegend switches on; the values are the
			// localized display texts.
			var legendPositionOptions = new NameValueCollection();
			legendPositionOptions.Add("Left", ManagedResources.Instance["Left"]);
			legendPositionOptions.Add("Right", ManagedResources.Instance["Right"]);
			legendPositionOptions.Add("Top", ManagedResources.Instance["Top"]);
			legendPositionOptions.Add("Bottom", ManagedResources.Instance["Bottom"]);
			Properties.Add("LegendPosition", new DropdownChartProperty("Bottom", ManagedResources.Instance["LegendPosition"], legendPositionOptions));

			Properties.Add("ShowValueLabels", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
			Properties.Add("Smooth", new CheckBoxChartProperty(false, ManagedResources.Instance["Smooth"]));

			Properties.Add("LabelTitle", new TextboxChartProperty("",
				String.Format("{0}&nbsp;(<span>{1}</span>)", ManagedResources.Instance["LabelTitle"],
					ManagedResources.Instance["Bottom"])));
			Properties.Add("ValueTitle", new TextboxChartProperty("",
				String.Format("{0}&nbsp;(<span>{1}</span>)", ManagedResources.Instance["ValueTitle"],
					ManagedResources.Instance["Left"])));
			Properties.Add("Scale", new TextboxChartProperty("", ManagedResources.Instance["ScalePercent"]));

			Properties.Add("UseSimpleStyle", new HiddenChartProperty("true", ""));
		}


		#region InitializeChart
		/// <summary>
		/// Creates the Highcharts control at the report's actual size and copies the report's chart
		/// properties and dashboard flag onto it.
		/// </summary>
		private Teltera.Web.UI.HighCharts.LineChart InitializeChart(Report report, bool useAnimation)
		{
			var width = GetActualWidth(report);
			var height = GetActualHeight(report);

			var chart = new Teltera.Web.UI.HighCharts.LineChart(width, height)
			{
				RepresentedChartProperties = report.ChartProperties,
				IsDashboard = report.ParentReportSet.IsDashBoard,
			};

			var chartOptions = chart.ChartOptions.GetChart();

			chartOptions.ForceSize = ForceSize;

			// An Animation already present on the options is kept; only a missing one is set from
			// useAnimation.
			if (chartOptions.Animation == null)
			{
				chartOptions.Animation = new Animation(useAnimation);
			}

			return chart;
		}
		#endregion

		#region Prepare Data for Rendering
		/// <summary>
		/// Rewrites every non-null label in place so that all of them become strings; null labels
		/// are left as they are for PrepareDataArray to remove.
		/// </summary>
		private void PrepareLabels(TrendChartDataGenerator dataGenerator)
		{
			for (var i = 0; i < dataGenerator.Labels.Count; i++)
			{
				var label = dataGenerator.Labels[i];
				if (label != null)
				{
					var stringLabel = label as string;
					// Strings have backslashes and apostrophes escaped and are HTML-encoded, because
					// labels end up in script and markup. Labels that are not strings are only
					// converted with ToString.
					dataGenerator.Labels[i] = stringLabel != null ? StringToolkit.XssHtmlEncode(stringLabel.Replace(@"\", @"\\").Replace("'", @"\'")) : label.ToString();
				}
			}
		}

		/// <summary>
		/// Works on the generator's arrays in place: escapes series names, merges duplicate week
		/// labels, then drops blank labels together with their value in every series, keeping each
		/// Values array aligned with Labels.
		/// </summary>
		private void PrepareDataArray(TrendChartDataGenerator trendChartDataGenerator)
		{
			var dataArray = trendChartDataGenerator.BarDataArray;
			var labels = trendChartDataGenerator.Labels;

			foreach (var barData in dataArray)
			{
				// Escapes apostrophes in series names and HTML-encodes them, for the same reason.
				barData.BarName = StringToolkit.XssHtmlEncode(barData.BarName.Replace("'", @"\'"));
			}

			// Handle group_by_week
			var labelMap = new Dictionary<object, int>();
			// With weekly grouping the same label can occur more than once; each later occurrence
			// is added into the first one's slot in every series and its label is set to null so
			// the next loop removes it. Example: labels W1, W2, W1 with values 5, 3, 4 become W1,
			// W2 with 9, 3.
			if (trendChartDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_WEEK)
			{
				for (var i = 0; i < labels.Count; i++)
				{
					var label = labels[i];
					if (!Convert.IsDBNull(label) && label != null)
					{
						if (labelMap.ContainsKey(label))
						{
							var pos = labelMap[label];
							foreach (var barData in dataArray)
							{
								barData.Values[pos] = barData.Values[pos] + barData.Values[i];
							}
							labels[i] = null;
						}
						else
						{
							labelMap.Add(label, i);
						}
					}
				}
			}

			for (var i = 0; i < labels.Count; i++)
			{
				var label = labels[i];
				// A DBNull label has already been turned into an empty string by PrepareLabels, so
				// it is caught here by the blank-string test.
				if (label == null || Convert.IsDBNull(label) || (label is string && ((string)label).Trim() == ""))
				{
					foreach (var barData in dataArray)
					{
						// Builds a copy one element shorter that skips index i; the first loop
						// copies the values before i, the second shifts the ones after i down by
						// one.
						var values = new double[barData.Values.Length - 1];
						for (var j = 0; j < i; j++)
						{
							values[j] = barData.Values[j];
						}
						for (var j = i + 1; j < labels.Count; j++)
						{
							values[j - 1] = barData.Values[j];
						}
						barData.Values = values;
					}
					labels.RemoveAt(i);
					// Steps back so the element that moved into position i is checked as well.
					i--;
				}
			}

		}

		/// <summary>
		/// Fetches the trend generator and prepares its data; it must run before TryCalculateMinMax
		/// because preparing removes labels and values.
		/// </summary>
		private TrendChartDataGenerator GetTrendChartDataGenerator()
		{
			var trendChartDataGenerator = DataGenerator as TrendChartDataGenerator;
			if (trendChartDataGenerator == null) throw new NullReferenceException();
			// The limit is checked against the raw label count, before week merging and blank
			// removal shrink it.
			if (trendChartDataGenerator.Labels.Count > AdHocSettings.ChartLimit) throw new TooManyChartItemsException();

			PrepareLabels(trendChartDataGenerator);
			PrepareDataArray(trendChartDataGenerator);
			return trendChartDataGenerator;
		}

		#endregion

		#region Rendering HighChart Options
		/// <summary>
		/// Creates one Highcharts series per entry in BarDataArray, in the same order, each point's
		/// Y taken from the matching value.
		/// </summary>
		private Teltera.Web.UI.HighCharts.Options.Series[] CreateSeriesList(TrendChartDataGenerator trendChartDataGenerator,
			Report report, bool showLabels, bool useAnimation)
		{
			var chartPropertiesSmooth = Utility.GetBool(GetChartProperty(report, "Smooth"));


			var valueLabelFormatter = FormatUtility.GetJsFormatFunction(report, ChartField.Value,
				TableCollection.Source, ReportOutputOptions.Default);

			var dataArray = trendChartDataGenerator.BarDataArray;
			var result = new Teltera.Web.UI.HighCharts.Options.Series[dataArray.Length];
			for (var i = 0; i < dataArray.Length; i++)
			{
				var series = new Teltera.Web.UI.HighCharts.Options.Series();
				var seriesName = dataArray[i].BarName;
				// A null or empty series name becomes "Default"; any other name is trimmed.
				seriesName = string.IsNullOrEmpty(seriesName) ? "Default" : seriesName.Trim(); ;
				series.Name = seriesName;
				series.Data = new Data(
					dataArray[i].Values
						.Select(value => new Teltera.Web.UI.HighCharts.Options.Point { Y = value })
						.ToArray());
				if (chartPropertiesSmooth)
				{
					// The Smooth property switches the series to spline so the line is drawn
					// curved.
					series.Type = ChartTypes.Spline;
				}

				if (showLabels)
				{
					if (series.PlotOptionsLine == null)
					{
						series.PlotOptionsLine = new PlotOptionsLine();
					}
					series.PlotOptionsLine.Animation = new Animation(useAnimation);
					series.PlotOptionsLine.DataLabels = new PlotOptionsLineDataLabels();
					series.PlotOptionsLine.DataLabels.Enabled = true;
					series.PlotOptionsLine.DataLabels.Crop = false;
					// The report's JavaScript value formatter is wrapped in a function that
					// Highcharts calls with each point's y.
					series.PlotOptionsLine.DataLabels.Formatter = string.Format("function() {{ return ({0})(this.y); }}",
						valueLabelFormatter);
					if (AdHocSettings.HighChartLabelWidth > 0)
					{
						series.PlotOptionsLine.DataLabels.Style = String.Format("width:'{0}'", AdHocSettings.HighChartLabelWidth);
					}
				}

				result[i] = series;
			}
			return result;
		}

		/// <summary>
		/// changePosition stays true only when the caller allowed it and the overlap scan succeeds;
		/// overlaps then holds the crowded label indices and overlapsIndices the count of close
		/// pairs at each label.
		/// </summary>
		private void RenderSeries(HighchartsConfig config, Report report,
						TrendChartDataGenerator trendChartDataGenerator, bool useAnimation, bool changePosition, double delta)
		{
			bool showLabels = Utility.GetBool(GetChartProperty(report, "ShowValueLabels"));

			var overlaps = new List<int>();
			var overlapsIndices = new int[trendChartDataGenerator.Labels.Count];
			changePosition = changePosition && TryCalculateOverlaps(trendChartDataGenerator, delta, ref overlaps, ref overlapsIndices);
			// When the crowding is too heavy, value labels are dropped entirely instead of
			// shifted, and a notice may be shown.
			if (changePosition && showLabels && CheckToLabelsOverlaps(overlapsIndices))
			{
				showLabels = false;
				RenderMessageIfLabelsOverlaps(config);
			}
			var seriesList = CreateSeriesList(trendChartDataGenerator, report, showLabels, useAnimation);
			// Runs after CreateSeriesList because it edits the DataLabels of the points in the
			// finished seriesList.
			if (changePosition)
			{
				CorrectOverlapPoints(overlaps, seriesList, delta);
			}
			config.SetSeries(seriesList);
		}

		/// <summary>
		/// Uses the cleaned labels as category names on the x axis, passed through the configured
		/// post-processing hook.
		/// </summary>
		private void RenderXAxis(HighchartsConfig config, Report report, TrendChartDataGenerator trendChartDataGenerator)
		{

			var labelLabelFormatter = FormatUtility.GetJsFormatFunction(report, ChartField.Label,
				TableCollection.Source, ReportOutputOptions.Default);

			var xAxis = new XAxis();
			xAxis.Title = new XAxisTitle();
			xAxis.Title.Text = Utility.EncodeJsString((string)GetChartProperty(report, "LabelTitle"), false);
			xAxis.Type = AxisTypes.Category;
			xAxis.Labels = new XAxisLabels();
			xAxis.Labels.Rotation = 0;
			xAxis.Labels.Formatter = string.Format("function() {{ return ({0})(this.value); }}", labelLabelFormatter);
			// ToArray(typeof(string)) needs every remaining label to be a string, which
			// PrepareLabels and the blank removal together ensure.
			var categories = (string[])trendChartDataGenerator.Labels.ToArray(typeof(string));
			categories = AdHocSettings.AdHocConfig.PostProcessHighChartLabels(report, categories);
			xAxis.Categories = categories;

			// Year-and-month labels are drawn vertically.
			if (trendChartDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH ||
				trendChartDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME)
			{
				xAxis.Labels.Rotation = 90;
			}

			config.SetXAxis(xAxis);
		}

		/// <summary>
		/// minVal is double.MaxValue when no value was found, in which case no axis minimum is set.
		/// </summary>
		private void RenderYAxis(HighchartsConfig config, Report report, double minVal)
		{
			var valueLabelFormatter = FormatUtility.GetJsFormatFunction(report, ChartField.Value, TableCollection.Source,
				ReportOutputOptions.Default);

			var yAxis = new YAxis();
			yAxis.Labels = new YAxisLabels();
			yAxis.Labels.Enabled = true;
			yAxis.Labels.Formatter = string.Format("function() {{ return ({0})(this.value); }}", valueLabelFormatter);
			// Decimals on the axis are turned off when a field described as "value" is formatted
			// as a whole number with "{0:#,0}".
			yAxis.AllowDecimals = !report.Fields.Any(f => string.Equals(f.Description, "value", StringComparison.InvariantCultureIgnoreCase) && f.FormatString == "{0:#,0}");
			yAxis.Title = new YAxisTitle();
			yAxis.Title.Text = Utility.EncodeJsString((string)GetChartProperty(report, "ValueTitle"), false);
			if (minVal < double.MaxValue)
			{
				yAxis.Min = minVal;
			}

			config.SetYAxis(yAxis);
		}
				
		/// <summary>
		/// The notice is shown only when the request came from a page whose path contains the
		/// report designer URL and has no "output" parameter.
		/// </summary>
		private void RenderMessageIfLabelsOverlaps(HighchartsConfig config)
		{
			if (HttpContext.Current != null &&
				HttpContext.Current.Request.UrlReferrer != null &&
				!string.IsNullOrEmpty(HttpContext.Current.Request.UrlReferrer.AbsolutePath) &&
				HttpContext.Current.Request.UrlReferrer.AbsolutePath.IndexOf(AdHocSettings.ReportDesignerUrl,
					StringComparison.InvariantCultureIgnoreCase) >= 0 &&
				HttpContext.Current.Request.Params["output"] == null)
			{
				var subTitle = new Subtitle();
				subTitle.Text = "We have detected that your data is too heavily clustered to accurately display value labels. They have been automatically hidden to prevent clutter and increase readability.";
				config.SetSubtitle(subTitle);
			}
		}

		/// <summary>
		/// Builds a shared HTML tooltip listing, under the formatted category, a colored bullet,
		/// the series name and the formatted value for every point at that x; the script body is
		/// completed by GetTooltipFormatter.
		/// </summary>
		private void RenderTooltip(HighchartsConfig config, Report report)
		{

			var labelLabelFormatter = FormatUtility.GetJsFormatFunction(report, ChartField.Label,
				TableCollection.Source, ReportOutputOptions.Default);
			var valueLabelFormatter = FormatUtility.GetJsFormatFunction(report, ChartField.Value,
				TableCollection.Source, ReportOutputOptions.Default);

			var toolTip = new Tooltip();
			toolTip.Shared = true;
			toolTip.UseHTML = true;
			var formatter =
						string.Format(
						@"
				var label = this.key;
				if (!label || label == ' ') label = ' '; /*nbsp*/
				html = ['<span style=""font - size:11px"">' + ({0})(this.x) + '</span>'];
				for(var i = 0; i < this.points.length; ++i) {{
					html.push('<span style=""color: ' + this.points[i].series.color + ';"">\u25CF</span><span style=""margin-left: 4px; margin-right: 2px;"">' + this.points[i].series.name + ':</span><b>' + ({1})(this.points[i].y) + '</b>');
				}}
			", labelLabelFormatter, valueLabelFormatter);
			toolTip.Formatter = GetTooltipFormatter(config, formatter);



			config.SetTooltip(toolTip);
		}

		/// <summary>
		/// Maps the stored LegendPosition to layout and alignment; any unknown value gets the same
		/// bottom, centered, horizontal layout as "Bottom".
		/// </summary>
		private void RenderLegend(HighchartsConfig config, Report report)
		{
			var legendPosition = (string)GetChartProperty(report,
				"LegendPosition");

			Layouts layout;
			HorizontalAligns legendAlign;
			VerticalAligns verticalAlign;
			switch (legendPosition)
			{
				case "Left":
					layout = Layouts.Vertical;
					legendAlign = HorizontalAligns.Left;
					verticalAlign = VerticalAligns.Middle;
					break;
				case "Right":
					layout = Layouts.Vertical;
					legendAlign = HorizontalAligns.Right;
					verticalAlign = VerticalAligns.Middle;
					break;
				case "Top":
					layout = Layouts.Horizontal;
					legendAlign = HorizontalAligns.Center;
					verticalAlign = VerticalAligns.Top;
					break;
				case "Bottom":
					layout = Layouts.Horizontal;
					legendAlign = HorizontalAligns.Center;
					verticalAlign = VerticalAligns.Bottom;
					break;
				default:
					layout = Layouts.Horizontal;
					legendAlign = HorizontalAligns.Center;
					verticalAlign = VerticalAligns.Bottom;
					break;
			}

			var legend = new Legend();
			// The legend is shown only when the generator reports ContainsSeparator and ShowLegend
			// is checked.
			legend.Enabled = DataGenerator.ContainsSeparator && Utility.GetBool(GetChartProperty(report, "ShowLegend"));
			legend.Layout = layout;
			legend.Align = legendAlign;
			legend.VerticalAlign = verticalAlign;

			config.SetLegend(legend);
		}
		#endregion

		#region Workaround for labels overlaps
		/// <summary>
		/// Decides the crowding is too heavy if any label has more than four close pairs, or more
		/// than two labels have more than two. Example: counts 3, 3, 3 give countIndex2 = 3, so it
		/// returns true.
		/// </summary>
		private bool CheckToLabelsOverlaps(int[] overlapsIndices)
		{
			var countIndex2 = 0;
			var countIndex5 = 0;
			foreach (int index in overlapsIndices)
			{
				if (index > 2) countIndex2++;
				if (index > 4) countIndex5++;
			}
			return countIndex5 > 0 || countIndex2 > 2;
		}

		/// <summary>
		/// For each crowded label index it takes the point of every series at that index, sorts
		/// them by Y ascending, then walks from the highest point down and moves labels apart in
		/// pixel offsets.
		/// </summary>
		private void CorrectOverlapPoints(List<int> overlaps, Teltera.Web.UI.HighCharts.Options.Series[] seriesList, double delta)
		{
			try
			{
				var series = new List<Teltera.Web.UI.HighCharts.Options.Point>();
				foreach (int i in overlaps)
				{
					series.Clear();
					foreach (var barSeries in seriesList)
					{
						series.Add(barSeries.Data.SeriesData[i]);
					}

					for (var j = 0; j < series.Count - 1; j++)
					{
						for (var h = j + 1; h < series.Count; h++)
						{
							// An in-place exchange sort; after it series[0] holds the lowest Y.
							if ((double)series[h].Y.Value < (double)series[j].Y.Value)
							{
								var p = series[h];
								series[h] = series[j];
								series[j] = p;
							}
						}
					}

					// Working copies of the Y values; they are adjusted as labels move so later
					// comparisons see where each label now sits, while the points' own Y values
					// stay unchanged.
					var overVal = new double[series.Count];
					for (int j = 0; j < series.Count; j++)
						overVal[j] = (double)series[j].Y.Value;

					for (int j = series.Count - 1; j > 0; j--)
					{
						// Very close points (gap under a third of delta) push the upper label up
						// by another 6 pixels. Example: delta 10, values 50 and 52 give a gap of
						// 2, under 3.33, so the label offset goes from -6 to -12 and the working
						// value drops to 52 - 10.1 = 41.9.
						if (Math.Abs(overVal[j] - overVal[j - 1]) < delta / 3)
						{
							if (series[j].DataLabels == null)
							{
								series[j].DataLabels = new PlotOptionsLineDataLabels { Y = -6 };
							}
							var plotOptionsLineDataLabels = (PlotOptionsLineDataLabels)series[j].DataLabels;
							plotOptionsLineDataLabels.Y = (int?)plotOptionsLineDataLabels.Y - 6;
							overVal[j] -= delta * 1.01;
						}
						else if (Math.Abs(overVal[j] - overVal[j - 1]) >= delta / 3 && Math.Abs(overVal[j] - overVal[j - 1]) < delta)
						{
							if (series[j - 1].DataLabels == null)
							{
								series[j - 1].DataLabels = new PlotOptionsLineDataLabels { Y = -6 };
							}
							var plotOptionsLineDataLabels = (PlotOptionsLineDataLabels)series[j - 1].DataLabels;
							plotOptionsLineDataLabels.Y = (int?)plotOptionsLineDataLabels.Y + 27;
							overVal[j - 1] += delta * 4.545;
						}
					}
				}
			}
			catch { }
		}
		#endregion

		#region Calculation max and min and overlaps between bars.
		/// <summary>
		/// Scans every series at every label index for the smallest and largest values; delta is a
		/// tenth of that range, e.g. min 20 and max 120 give 10.
		/// </summary>
		private bool TryCalculateMinMax(TrendChartDataGenerator trendChartDataGenerator, out double minVal, out double maxVal, out double delta)
		{
			delta = 0;
			minVal = double.MaxValue;
			maxVal = double.MinValue;
			try
			{
				for (int i = 0; i < trendChartDataGenerator.Labels.Count; i++)
				{
					foreach (BarData bar in trendChartDataGenerator.BarDataArray)
					{
						if (minVal > bar.Values[i])
						{
							minVal = bar.Values[i];
						}
						if (maxVal < bar.Values[i])
						{
							maxVal = bar.Values[i];
						}
					}
				}
				delta = (maxVal - minVal)/10;
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// For each label index it compares every pair of series and counts the pairs whose values
		/// differ by less than delta; indices with at least one such pair are added to overlaps.
		/// When all values are equal delta is 0 and no pair counts.
		/// </summary>
		private bool TryCalculateOverlaps(TrendChartDataGenerator trendChartDataGenerator, double delta, ref List<int> overlaps, ref int[] overlapsIndices)
		{
			var dataArray = trendChartDataGenerator.BarDataArray;
			try
			{
				for (int i = 0; i < overlapsIndices.Length; i++)
				{
					bool isOverlap = false;
					for (int ii = 0; ii < dataArray.Length - 1; ii++)
					{
						for (int jj = ii + 1; jj < dataArray.Length; jj++)
						{
							if (Math.Abs(dataArray[ii].Values[i] - dataArray[jj].Values[i]) < delta)
							{
								isOverlap = true;
								overlapsIndices[i] = overlapsIndices[i] + 1;
							}
						}
					}
					if (isOverlap)
					{
						overlaps.Add(i);
					}   
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		#endregion


		public override ChartDataGeneratorBase CreateDataGenerator()
		{
			return new TrendChartDataGenerator();
		}

		/// <summary>
		/// Animation is turned off for PDF output, picture rendering, or when the report set asks
		/// for charts as pictures.
		/// </summary>
		public override Control Render(Report report, string mwSet)
		{
			bool useAnimation = !report.IsPdfPrint && !report.IsRenderingToPicture &&
				(report.ParentReportSet == null ||
				!Utility.GetBool(report.ParentReportSet.GetVolatileOption(StandardVolatileOption.ChartToPicture)));
			var lineChartControl = InitializeChart(report, useAnimation);
			var baseChart = lineChartControl.ChartOptions;
			var trendChartDataGenerator = GetTrendChartDataGenerator();
			double minVal;
			double maxVal;
			double delta;
			// The success flag becomes the caller's permission to move overlapping labels in
			// RenderSeries.
			bool isCorrection = TryCalculateMinMax(trendChartDataGenerator, out minVal, out maxVal, out delta);
			RenderSeries(baseChart, report, trendChartDataGenerator, useAnimation, isCorrection, delta);
			RenderXAxis(baseChart, report, trendChartDataGenerator);
			RenderYAxis(baseChart, report, minVal);
			RenderTooltip(baseChart, report);
			RenderLegend(baseChart, report);

			// For picture output the filled control is handed to RenderAsPicture instead of being
			// returned directly.
			if (report.IsRenderingToPicture)
			{
				return RenderAsPicture(lineChartControl, report, mwSet);
			}

			return lineChartControl;
		}
	}
}
