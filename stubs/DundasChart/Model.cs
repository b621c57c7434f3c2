// Stands in for Dundas Chart for ASP.NET (Dundas.Charting.WebControl, not served): the chart
// model (areas, axes, series, points, legends, titles) as its callers set it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Dundas.Charting.WebControl
{
    public interface INamedChartElement
    {
        string Name { get; set; }
    }

    public class NamedElementCollection<T> : List<T> where T : class, INamedChartElement
    {
        private readonly Func<string, T> create;

        internal NamedElementCollection(Func<string, T> create)
        {
            this.create = create;
        }

        public T this[string name]
        {
            get { return Find(x => x.Name == name); }
        }

        public T Add(string name)
        {
            var item = create(name);
            Add(item);
            return item;
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        public int GetIndex(string name)
        {
            return FindIndex(x => x.Name == name);
        }
    }

    public class ChartAreaCollection : NamedElementCollection<ChartArea>
    {
        internal ChartAreaCollection() : base(n => new ChartArea(n)) { }
    }

    public class SeriesCollection : NamedElementCollection<Series>
    {
        internal SeriesCollection() : base(n => new Series(n)) { }
    }

    public class LegendCollection : NamedElementCollection<Legend>
    {
        internal LegendCollection() : base(n => new Legend(n)) { }
    }

    public class TitleCollection : NamedElementCollection<Title>
    {
        internal TitleCollection() : base(n => new Title(n)) { }
    }

    public class ElementPosition
    {
        public ElementPosition()
        {
            Auto = true;
        }

        public bool Auto { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
    }

    /// <summary>
    /// The painter reads none of these settings: every series goes into one plot box whatever its
    /// ChartArea names, with no back colour, border, 3D or placement from Position, unlike Dundas,
    /// which draws each area with its own settings.
    /// </summary>
    public class ChartArea : INamedChartElement
    {
        public ChartArea() : this("Default") { }

        public ChartArea(string name)
        {
            Name = name;
            AxisX = new Axis();
            AxisY = new Axis();
            AxisX2 = new Axis();
            AxisY2 = new Axis();
            Area3DStyle = new ChartArea3DStyle();
            Position = new ElementPosition();
            InnerPlotPosition = new ElementPosition();
        }

        public string Name { get; set; }
        public Axis AxisX { get; private set; }
        public Axis AxisY { get; private set; }
        public Axis AxisX2 { get; private set; }
        public Axis AxisY2 { get; private set; }
        public ChartArea3DStyle Area3DStyle { get; private set; }
        public ElementPosition Position { get; private set; }
        public ElementPosition InnerPlotPosition { get; private set; }
        public Color BackColor { get; set; }
        public GradientType BackGradientType { get; set; }
        public Color BackGradientEndColor { get; set; }
        public Color ShadowColor { get; set; }
        public Color BorderColor { get; set; }
        public ChartDashStyle BorderStyle { get; set; }
        public int BorderWidth { get; set; }
    }

    public class ChartArea3DStyle
    {
        public bool Enable3D { get; set; }
        public bool Clustered { get; set; }
        public int Perspective { get; set; }
        public int XAngle { get; set; }
        public int YAngle { get; set; }
        public int WallWidth { get; set; }
        public int PointGapDepth { get; set; }
        public int PointDepth { get; set; }
        public bool RightAngleAxes { get; set; }
        public LightStyle Light { get; set; }
    }

    /// <summary>
    /// Axis settings are only stored: the painter scales Y from the data's own lowest and highest
    /// values, always taking in zero, and draws no grid, tick marks, axis title or label format;
    /// Dundas honours Minimum, Maximum, Interval and these styles.
    /// </summary>
    public class Axis
    {
        public Axis()
        {
            LabelStyle = new LabelStyle();
            MajorGrid = new Grid();
            MinorGrid = new Grid();
            MajorTickMark = new TickMark();
            StartFromZero = true;
            MarksNextToAxis = true;
            Minimum = double.NaN;
            Maximum = double.NaN;
        }

        public LabelStyle LabelStyle { get; private set; }
        public Grid MajorGrid { get; private set; }
        public Grid MinorGrid { get; private set; }
        public TickMark MajorTickMark { get; private set; }
        public bool StartFromZero { get; set; }
        public bool MarksNextToAxis { get; set; }
        public Color InterlacedColor { get; set; }
        public string Title { get; set; }
        public Font TitleFont { get; set; }
        public double Interval { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public Color LineColor { get; set; }
        public bool Margin { get; set; }
    }

    public class LabelStyle
    {
        public string Format { get; set; }
        public int FontAngle { get; set; }
        public bool ShowEndLabels { get; set; }
        public Font Font { get; set; }
        public bool Enabled { get; set; }
        public double Interval { get; set; }
    }

    public class TickMark
    {
        public bool Enabled { get; set; }
    }

    public class Grid
    {
        public Color LineColor { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>Attributes a series shares with its points; the indexer holds custom attributes.</summary>
    public class DataPointAttributes
    {
        private readonly Dictionary<string, string> custom = new Dictionary<string, string>();

        public string this[string name]
        {
            get { string v; return custom.TryGetValue(name, out v) ? v : null; }
            set { custom[name] = value; }
        }

        public string CustomAttributes
        {
            get
            {
                var parts = new List<string>();
                foreach (var kv in custom)
                    parts.Add(kv.Key + "=" + kv.Value);
                return string.Join(", ", parts.ToArray());
            }
            set
            {
                custom.Clear();
                foreach (var part in (value ?? "").Split(','))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0)
                        custom[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Of these attributes the painter reads only Color; Label, ToolTip, Href, the marker
        /// settings and the map-area text are kept but never drawn or written, whereas Dundas shows
        /// labels and markers and links points through an image map.
        /// </summary>
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public ChartDashStyle BorderStyle { get; set; }
        public int BorderWidth { get; set; }
        public Color BackGradientEndColor { get; set; }
        public GradientType BackGradientType { get; set; }
        public MarkerStyle MarkerStyle { get; set; }
        public Color MarkerColor { get; set; }
        public Color MarkerBorderColor { get; set; }
        public int MarkerSize { get; set; }
        public string Label { get; set; }
        public string LabelFormat { get; set; }
        public Color LabelBackColor { get; set; }
        public string LegendText { get; set; }
        public string ToolTip { get; set; }
        public string Href { get; set; }
        public string LabelHref { get; set; }
        public string LegendHref { get; set; }
        public string MapAreaAttributes { get; set; }
        public string LegendMapAreaAttributes { get; set; }
        public string LabelMapAreaAttributes { get; set; }
        public bool ShowLabelAsValue { get; set; }
        public Font Font { get; set; }
    }

    public class Series : DataPointAttributes, INamedChartElement
    {
        public Series() : this("Default") { }

        public Series(string name)
        {
            Name = name;
            Points = new DataPointCollection();
            EmptyPointStyle = new DataPointAttributes();
            SmartLabels = new SmartLabelsStyle();
            ShowInLegend = true;
            ChartArea = "Default";
            Type = SeriesChartType.Column;
            Font = new Font(FontFamily.GenericSansSerif, 8f);
        }

        public string Name { get; set; }
        public DataPointCollection Points { get; private set; }
        /// <summary>
        /// EmptyPointStyle is stored but never used by the painter, while Dundas draws empty points
        /// with this style.
        /// </summary>
        public DataPointAttributes EmptyPointStyle { get; private set; }
        public SmartLabelsStyle SmartLabels { get; private set; }
        public SeriesChartType Type { get; set; }
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public bool ShowInLegend { get; set; }
        public bool XValueIndexed { get; set; }
        public AxisType YAxisType { get; set; }
        public AxisType XAxisType { get; set; }
        public Color ShadowColor { get; set; }
        public int ShadowOffset { get; set; }
    }

    public class SmartLabelsStyle
    {
        public bool Enabled { get; set; }
        public bool HideOverlapped { get; set; }
        public LabelCalloutStyle CalloutStyle { get; set; }
        public LabelOutsidePlotAreaStyle AllowOutsidePlotArea { get; set; }
        public Color CalloutBackColor { get; set; }
    }

    public class DataPoint : DataPointAttributes
    {
        public DataPoint()
        {
            YValues = new double[1];
        }

        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
        public string AxisLabel { get; set; }
        public bool Empty { get; set; }
    }

    public class DataPointCollection : List<DataPoint>
    {
        /// <summary>Adds a point for each X value with the Y values at the same index; a NaN Y is an empty point.</summary>
        public void DataBindXY(IEnumerable xValue, params IEnumerable[] yValues)
        {
            Clear();
            var ys = new List<List<object>>();
            foreach (var y in yValues)
            {
                var list = new List<object>();
                foreach (var o in y)
                    list.Add(o);
                ys.Add(list);
            }
            int i = 0;
            foreach (var x in xValue)
            {
                var p = new DataPoint { YValues = new double[ys.Count] };
                for (int k = 0; k < ys.Count; k++)
                    p.YValues[k] = i < ys[k].Count && ys[k][i] != null ? Convert.ToDouble(ys[k][i]) : double.NaN;
                if (x is string || x == null)
                {
                    p.AxisLabel = (string)x;
                    p.XValue = i + 1;
                }
                else
                {
                    p.XValue = x is DateTime ? ((DateTime)x).ToOADate() : Convert.ToDouble(x);
                }
                p.Empty = p.YValues.Length > 0 && double.IsNaN(p.YValues[0]);
                Add(p);
                i++;
            }
        }

        public int AddXY(object xValue, params object[] yValue)
        {
            var p = new DataPoint { YValues = new double[yValue.Length] };
            for (int k = 0; k < yValue.Length; k++)
                p.YValues[k] = yValue[k] == null ? double.NaN : Convert.ToDouble(yValue[k]);
            if (xValue is string || xValue == null)
            {
                p.AxisLabel = (string)xValue;
                p.XValue = Count + 1;
            }
            else
            {
                p.XValue = xValue is DateTime ? ((DateTime)xValue).ToOADate() : Convert.ToDouble(xValue);
            }
            Add(p);
            return Count - 1;
        }

        public void Add(params double[] y)
        {
            Add(new DataPoint { XValue = Count + 1, YValues = y });
        }

        public int AddY(params object[] yValue)
        {
            return AddXY(null, yValue);
        }
    }

    /// <summary>
    /// No legend is ever drawn, whatever Enabled, Docking or Font say; Dundas draws an enabled
    /// legend at its docking side.
    /// </summary>
    public class Legend : INamedChartElement
    {
        public Legend() : this("Default") { }

        public Legend(string name)
        {
            Name = name;
            Enabled = true;
            Docking = LegendDocking.Right;
            Position = new ElementPosition();
        }

        public string Name { get; set; }
        public bool Enabled { get; set; }
        public LegendDocking Docking { get; set; }
        public StringAlignment Alignment { get; set; }
        public Color BackColor { get; set; }
        public Color BorderColor { get; set; }
        public Font Font { get; set; }
        public ElementPosition Position { get; private set; }
        public string DockToChartArea { get; set; }
        public bool DockInsideChartArea { get; set; }
    }

    /// <summary>
    /// The painter draws each non-empty title in black at the left edge, stacked from the top,
    /// ignoring Color, Alignment, Docking and Position; Dundas places titles by these settings,
    /// centred by default.
    /// </summary>
    public class Title : INamedChartElement
    {
        public Title() : this("") { }

        public Title(string text)
        {
            Text = text;
            Name = text;
            Position = new ElementPosition();
            Docking = Docking.Top;
            Alignment = ContentAlignment.MiddleCenter;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public Font Font { get; set; }
        public Color Color { get; set; }
        public ElementPosition Position { get; private set; }
        public ContentAlignment Alignment { get; set; }
        public Docking Docking { get; set; }
        public string DockToChartArea { get; set; }
        public bool DockInsideChartArea { get; set; }
    }

    public enum SeriesChartType { Point, Line, Spline, Bar, Column, Area, SplineArea, StackedBar, StackedColumn, Pie, Doughnut, Funnel }
    public enum GradientType { None, LeftRight, TopBottom }
    public enum LegendDocking { Top, Right, Bottom, Left }
    public enum Docking { Top, Right, Bottom, Left }
    public enum MarkerStyle { None, Square, Circle, Diamond, Triangle, Cross }
    public enum ChartDashStyle { NotSet, Dash, DashDot, DashDotDot, Dot, Solid }
    public enum ChartColorPalette { None, Dundas, Bright, EarthTones }
    public enum AxisType { Primary, Secondary }
    public enum LightStyle { None, Simplistic, Realistic }
    public enum DateTimeIntervalType { Auto, Number, Years, Months, Weeks, Days, Hours, Minutes, Seconds }
    public enum PointsSortOrder { Ascending, Descending }
    public enum LabelCalloutStyle { None, Underlined, Box }
    public enum LabelOutsidePlotAreaStyle { Yes, No, Partial }
    public enum ChartImageFormat { Png, Jpeg, Gif, Bmp }
    public enum RenderType { ImageTag, BinaryStreaming, ImageMap }
}
