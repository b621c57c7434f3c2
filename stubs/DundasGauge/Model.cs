// Stands in for Dundas Gauge for ASP.NET (Dundas.Gauges.WebControl, not served): the gauge model
// (scales, pointers, ranges, frame, state indicators) as its callers set it.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Dundas.Gauges.WebControl
{
    /// <summary>
    /// Holds the gauge model as plain settable data: named collections create elements by name
    /// through a factory and look them up by name, and each new circular gauge starts with one
    /// scale, one pointer and one range, all named Default.
    /// </summary>
    public interface INamedGaugeElement
    {
        string Name { get; set; }
    }

    public class NamedCollection<T> : List<T> where T : class, INamedGaugeElement
    {
        private readonly Func<string, T> create;

        internal NamedCollection(Func<string, T> create)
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
    }

    public class GaugeSize
    {
        public float Width { get; set; }
        public float Height { get; set; }
    }

    public class GaugeLocation
    {
        public float X { get; set; }
        public float Y { get; set; }
    }

    public class CircularGauge : INamedGaugeElement
    {
        public CircularGauge(string name)
        {
            Name = name;
            Size = new GaugeSize();
            PivotPoint = new GaugeLocation();
            BackFrame = new BackFrame();
            Scales = new NamedCollection<CircularScale>(n => new CircularScale { Name = n });
            Pointers = new NamedCollection<CircularPointer>(n => new CircularPointer { Name = n, ScaleName = "Default" });
            Ranges = new NamedCollection<CircularRange>(n => new CircularRange { Name = n, ScaleName = "Default" });
            Scales.Add("Default");
            Pointers.Add("Default");
            Ranges.Add("Default");
        }

        public string Name { get; set; }
        public GaugeSize Size { get; private set; }
        public GaugeLocation PivotPoint { get; private set; }
        public BackFrame BackFrame { get; private set; }
        public NamedCollection<CircularScale> Scales { get; private set; }
        public NamedCollection<CircularPointer> Pointers { get; private set; }
        public NamedCollection<CircularRange> Ranges { get; private set; }
    }

    public class LabelStyle
    {
        public string FormatString { get; set; }
    }

    public class TickMark
    {
        public float Width { get; set; }
        public float Length { get; set; }
        public double Interval { get; set; }
        public Placement Placement { get; set; }
    }

    public class CircularScale : INamedGaugeElement
    {
        public CircularScale()
        {
            LabelStyle = new LabelStyle();
            MinorTickMark = new TickMark();
            MajorTickMark = new TickMark();
            Maximum = 100;
        }

        public string Name { get; set; }
        public LabelStyle LabelStyle { get; private set; }
        public TickMark MinorTickMark { get; private set; }
        public TickMark MajorTickMark { get; private set; }
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public float StartAngle { get; set; }
        public float SweepAngle { get; set; }
        public float Width { get; set; }
        public Color FillColor { get; set; }
        public GradientType FillGradientType { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public GaugeDashStyle BorderStyle { get; set; }
    }

    public class CircularPointer : INamedGaugeElement
    {
        public CircularPointer()
        {
            Visible = true;
        }

        public string Name { get; set; }
        public string ScaleName { get; set; }
        public double Value { get; set; }
        public bool Visible { get; set; }
        public CircularPointerType Type { get; set; }
        public float Width { get; set; }
        public Color FillColor { get; set; }
        public Color FillGradientEndColor { get; set; }
        public GradientType FillGradientType { get; set; }
        public bool CapVisible { get; set; }
        public bool CapOnTop { get; set; }
        public float CapWidth { get; set; }
        public CapStyle CapStyle { get; set; }
        public Color CapFillColor { get; set; }
        public Color CapFillGradientEndColor { get; set; }
        public GradientType CapFillGradientType { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public GaugeDashStyle BorderStyle { get; set; }
        public float ShadowOffset { get; set; }
        public MarkerStyle MarkerStyle { get; set; }
        public float MarkerLength { get; set; }
    }

    public class CircularRange : INamedGaugeElement
    {
        public string Name { get; set; }
        public string ScaleName { get; set; }
        public bool Visible { get; set; }
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public float StartWidth { get; set; }
        public float EndWidth { get; set; }
        public float DistanceFromScale { get; set; }
        public Placement Placement { get; set; }
        public Color FillColor { get; set; }
        public Color FillGradientEndColor { get; set; }
        public RangeGradientType FillGradientType { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public GaugeDashStyle BorderStyle { get; set; }
    }

    public class BackFrame
    {
        public Color FrameColor { get; set; }
        public Color FrameGradientEndColor { get; set; }
        public GradientType FrameGradientType { get; set; }
        public BackFrameStyle FrameStyle { get; set; }
        public float FrameWidth { get; set; }
        public BackFrameShape FrameShape { get; set; }
        public Color BackColor { get; set; }
        public Color BackGradientEndColor { get; set; }
        public GradientType BackGradientType { get; set; }
    }

    public class StateIndicator : INamedGaugeElement
    {
        public StateIndicator()
        {
            Location = new GaugeLocation();
            Size = new GaugeSize();
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public StateIndicatorStyle IndicatorStyle { get; set; }
        public Color FillColor { get; set; }
        public GaugeLocation Location { get; private set; }
        public GaugeSize Size { get; private set; }
    }

    public enum RenderType { ImageTag, BinaryStreaming, ImageMap }
    public enum GradientType { None, Center, DiagonalRight, HorizontalCenter, LeftRight, TopBottom }
    public enum RangeGradientType { None, LeftRight, StartToEnd }
    public enum GaugeDashStyle { NotSet, Dash, Dot, Solid }
    public enum Placement { Inside, Cross, Outside }
    public enum CircularPointerType { Needle, Marker, Bar }
    public enum CapStyle { Simple, Flattened, Pointed }
    public enum MarkerStyle { None, Triangle, Rectangle, Circle }
    public enum BackFrameStyle { None, Simple, Edged }
    public enum BackFrameShape { Circular, Rectangular, AutoShape }
    public enum StateIndicatorStyle { None, Shape1, Text }
}
