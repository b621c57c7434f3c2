/*
 * Declares the option classes for an area chart: the top-level chart section, and the area plot,
 * marker and tooltip settings of a series. Each setting is a public field. Every class derives
 * from OptionsBase and overrides Defaults with a newly built dictionary, keyed by field names,
 * that holds the value each setting starts from. Field initializers repeat many of those values,
 * so a new instance starts at its defaults.
 */
using System.Collections.Generic;


#pragma warning disable 1591

namespace Teltera.Web.UI.HighCharts.Options
{
      public class AreaChartOptions : OptionsBase
      {
            /// <summary>
            /// Only chart starts as an object; title, plotOptions, series and both axes stay null
            /// until assigned.
            /// </summary>
            public ChartOptions chart = new ChartOptions();
            public TitleOptions title;
            public PlotOptions plotOptions;
            public SeriesOptions[] series;

            public AxisOptions xAxis;
            public AxisOptions yAxis;

            protected override Dictionary<string, object> Defaults
            {
                  get
                  {
                        // A new dictionary is built on every read, so changing it does not affect
                        // later reads; xAxis and yAxis have no entry here.
                        return new Dictionary<string, object>
			       {
				       {"chart", new ChartOptions()},
				       {"title", new TitleOptions()},
				       {"plotOptions", new PlotOptions()},

				       {"series", null},
			       };
                  }
            }
      }

      public class PlotAreaOptions : OptionsBase
      {
            public bool allowPointSelect;
            public bool animation = true;
            public string color;
            public bool connectEnds = true;
            public bool connectNulls;
            public int cropThreshold = 300;
            public string cursor;
            public string dashStyle;
            public DataLabelsOptions dataLabels;
            public string fillColor;
            public double fillOpacity = 0.75;
            public string id;
            public string lineColor;
            public int lineWidth = 2;
            public string linkedTo;
            public PlotAreaMarkerOptions marker;
            public string negativeColor;
            public string negativeFillColor;
            public int pointInterval = 1;
            public string pointPlacement;
            public int pointStart;
            public bool selected;
            /// <summary>
            /// Typed object so it can keep the false default or hold a value of another type.
            /// </summary>
            public object shadow = false;
            public bool showCheckbox;
            public bool showInLegend = true;
            public string stacking;
            public bool stickyTracking = true;
            public bool threshold = true;
            public PlotAreaTooltipOptions tooltip;
            public bool trackByArea;
            public int turboThreshold = 1000;
            public bool visible = true;
            /// <summary>
            /// Nullable, so an unset zIndex stays null, the same as its entry in Defaults.
            /// </summary>
            public int? zIndex;

            protected override Dictionary<string, object> Defaults
            {
                  get
                  {
                        // Keys spell the fields above exactly, so adding or renaming a field means
                        // doing the same to its entry here. Values such as cropThreshold 300,
                        // fillOpacity 0.75 and turboThreshold 1000 repeat the field initializers.
                        return new Dictionary<string, object>
			       {
				       {"allowPointSelect", null},
				       {"animation", true},
				       {"color", null},
				       {"connectEnds", true},
				       {"connectNulls", null},
				       {"cropThreshold", 300},
				       {"cursor", null},
				       {"dashStyle", null},
				       {"dataLabels", null},
				       {"fillColor", null},
				       {"fillOpacity", 0.75},
				       {"id", null},
				       {"lineColor", null},
				       {"lineWidth", 2},
				       {"linkedTo", null},
				       {"marker", null},
				       {"negativeColor", null},
				       {"negativeFillColor", null},
				       {"pointInterval", 1},
				       {"pointPlacement", null},
				       {"pointStart", 0},
				       {"selected", false},
				       {"shadow", false},
				       {"showCheckbox", false},
				       {"showInLegend", true},
				       {"stacking", false},
				       {"stickyTracking", true},
				       {"threshold", true},
				       {"tooltip", null},
				       {"trackByArea", false},
				       {"turboThreshold", 1000},
				       {"visible", true},
				       {"zIndex", null},
			       };
                  }
            }
      }

      public class PlotAreaMarkerOptions : OptionsBase
      {
            /// <summary>
            /// Markers start enabled with lineColor "#FFFFFF"; lineWidth and radius start at 0,
            /// matching their Defaults entries.
            /// </summary>
            public bool enabled = true;
            public string fillColor;
            public string lineColor = "#FFFFFF";
            public int lineWidth;
            public int radius;
            public string symbol;

            protected override Dictionary<string, object> Defaults
            {
                  get
                  {
                        return new Dictionary<string, object>
			       {
				       {"enabled", true},
				       {"fillColor", null},
				       {"lineColor", "#FFFFFF"},
				       {"lineWidth", 0},
				       {"radius", 0},
				       {"symbol", null}
			       };
                  }
            }
      }

      public class PlotAreaTooltipOptions : OptionsBase
      {
            /// <summary>
            /// Typed object rather than string so it can take a value of any shape.
            /// </summary>
            public object dateTimeLabelFormats;

            public bool followPointer;
            public bool followTouchMove;

            /// <summary>
            /// Typed object so it can keep the false default or hold a format string instead.
            /// </summary>
            public object footerFormat = false;

            public string headerFormat;

            /// <summary>
            /// Starts at 500, the same as its entry in Defaults.
            /// </summary>
            public int hideDelay = 500;

            public string pointFormat;
            public int valueDecimals;
            public string valuePrefix;
            public string valueSuffix;

            public string xDateFormat;

            protected override Dictionary<string, object> Defaults
            {
                  get
                  {
                        // Same key-per-field layout as the other classes, so keep the entries in
                        // step when fields change.
                        return new Dictionary<string, object>
			       {
				       {"dateTimeLabelFormats", null},
				       {"followPointer", null},
				       {"followTouchMove", null},
				       {"footerFormat", false},
				       {"headerFormat", null},
				       {"hideDelay", 500},
				       {"pointFormat", null},
				       {"valueDecimals", 0},
				       {"valuePrefix", null},
				       {"valueSuffix", null},

				       {"xDateFormat", null}
			       };
                  }
            }
      }
}
