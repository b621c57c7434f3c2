using Teltera.Web.UI.HighCharts.Attributes;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;

namespace Teltera.Web.UI.HighCharts.Options
{
    /// <summary>
    /// Option sections written by HighchartsConfig.GetOptions. A property left null is not
    /// written. Properties holding script (formatters, handlers) are written as is; Style holds
    /// the body of a style object ("fontSize: '12px'").
    /// </summary>
    public class Chart
    {
        public string RenderTo { get; set; }
        public ChartTypes? Type { get; set; }
        public Number? Width { get; set; }
        public Number? Height { get; set; }
        public Number? MarginLeft { get; set; }
        public Number? MarginRight { get; set; }
        public Animation Animation { get; set; }
        public bool? ForceSize { get; set; }
    }

    public class Title
    {
        public string Text { get; set; }
        public Number? X { get; set; }
        public Number? Y { get; set; }
    }

    public class Subtitle
    {
        public string Text { get; set; }
        public Number? X { get; set; }
        public Number? Y { get; set; }
    }

    public class Tooltip
    {
        public bool? Shared { get; set; }
        public bool? UseHTML { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string Formatter { get; set; }
    }

    public class Legend
    {
        public bool? Enabled { get; set; }
        public Layouts? Layout { get; set; }
        public HorizontalAligns? Align { get; set; }
        public VerticalAligns? VerticalAlign { get; set; }
        public Number? X { get; set; }
        public Number? Y { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string LabelFormatter { get; set; }
    }

    public class XAxis
    {
        public AxisTypes? Type { get; set; }
        public XAxisTitle Title { get; set; }
        public XAxisLabels Labels { get; set; }
        public string[] Categories { get; set; }
    }

    public class XAxisTitle
    {
        public string Text { get; set; }
    }

    public class XAxisLabels
    {
        public bool? Enabled { get; set; }
        public Number? Rotation { get; set; }
        public Number? MaxStaggerLines { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string Formatter { get; set; }
    }

    public class YAxis
    {
        public YAxisTitle Title { get; set; }
        public YAxisLabels Labels { get; set; }
        public bool? Opposite { get; set; }
        public bool? AllowDecimals { get; set; }
        public Number? Min { get; set; }
    }

    public class YAxisTitle
    {
        public string Text { get; set; }
    }

    public class YAxisLabels
    {
        public bool? Enabled { get; set; }
        public string Format { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string Formatter { get; set; }
    }

    /// <summary>
    /// One series. YAxis holds the axis index as script ("1"). The PlotOptions* properties are
    /// written into the series object itself.
    /// </summary>
    public class Series
    {
        public string Name { get; set; }
        public ChartTypes? Type { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string YAxis { get; set; }

        public Data Data { get; set; }

        [JsonFormatter("", false, false)]
        public PlotOptionsBar PlotOptionsBar { get; set; }

        [JsonFormatter("", false, false)]
        public PlotOptionsLine PlotOptionsLine { get; set; }

        [JsonFormatter("", false, false)]
        public PlotOptionsSpline PlotOptionsSpline { get; set; }
    }

    /// <summary>
    /// One data point. Color holds a script expression; DataLabels is label text or a data label
    /// options object.
    /// </summary>
    public class Point
    {
        public string Name { get; set; }
        public Number? Y { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string Color { get; set; }

        public bool? Sliced { get; set; }
        public object DataLabels { get; set; }
    }

    /// <summary>
    /// Global chart settings of GlobalOptions; no setting is used by the charts.
    /// </summary>
    public class Global
    {
        public bool? UseUTC { get; set; }
    }

    /// <summary>
    /// Language texts of GlobalOptions; no text is used by the charts.
    /// </summary>
    public class Lang
    {
        public string Loading { get; set; }
    }
}
