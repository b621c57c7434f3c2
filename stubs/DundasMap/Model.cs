// Stands in for Dundas Map for ASP.NET (Dundas.Maps.WebControl, not served): the map model
// (shapes, symbols, layers, rules, legends, panels) as its callers set it.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Dundas.Maps.WebControl
{
    /// <summary>
    /// Holds the map model as settable data: named collections build elements by name through a
    /// factory and find them by name, shapes carry their outline as MapPoint arrays that start
    /// empty, and panels and legends start visible.
    /// </summary>
    public interface INamedMapElement
    {
        string Name { get; set; }
    }

    public class NamedCollection<T> : List<T> where T : class, INamedMapElement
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

    public class ShapeCollection : NamedCollection<Shape>
    {
        internal ShapeCollection() : base(n => new Shape { Name = n }) { }
    }

    public class MapPoint
    {
        public MapPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class ShapeSegment
    {
        public MapPoint PolygonCentroid { get; set; }
        public double PolygonSignedArea { get; set; }
    }

    public class ShapeData
    {
        public ShapeData()
        {
            Points = new MapPoint[0];
            Segments = new ShapeSegment[0];
        }

        public MapPoint[] Points { get; set; }
        public ShapeSegment[] Segments { get; set; }
    }

    public class Shape : INamedMapElement
    {
        public Shape()
        {
            ShapeData = new ShapeData();
        }

        public string Name { get; set; }
        /// <summary>The library's own encoded outline; kept as given (this stand-in has no decoder for it).</summary>
        public string EncodedShapeData { get; set; }
        public ShapeData ShapeData { get; private set; }
        public string Layer { get; set; }
        public string Text { get; set; }
        public TextVisibility TextVisibility { get; set; }
        public Color Color { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public GradientType GradientType { get; set; }
        public string Href { get; set; }
        public string MapAreaAttributes { get; set; }
        public string ToolTip { get; set; }
    }

    public class Symbol : INamedMapElement
    {
        public string Name { get; set; }
        public string Image { get; set; }
        public Color ImageTransColor { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public string Href { get; set; }
        public string MapAreaAttributes { get; set; }
        public string ToolTip { get; set; }

        public void SetCoordinates(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public class Layer : INamedMapElement
    {
        public string Name { get; set; }
        public float VisibleFromZoom { get; set; }
        public float VisibleToZoom { get; set; }
        public float LabelVisibleFromZoom { get; set; }
        public LayerVisibility Visibility { get; set; }
    }

    public class ShapeRule : INamedMapElement
    {
        public string Name { get; set; }
        public string ShapeField { get; set; }
        public ColoringMode ColoringMode { get; set; }
        public GradientType GradientType { get; set; }
        public DataGrouping DataGrouping { get; set; }
        public Color FromColor { get; set; }
        public Color ToColor { get; set; }
        public Color SecondaryColor { get; set; }
        public int ColorCount { get; set; }
        public bool ShowInColorSwatch { get; set; }
    }

    public class ShapeDataBindingRule : INamedMapElement
    {
        public string Name { get; set; }
        public string BindingField { get; set; }
        public object DataSource { get; set; }
    }

    public class LegendItem : INamedMapElement
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
        public LegendItemStyle ItemStyle { get; set; }
        public MapImageWrapMode ImageWrapMode { get; set; }
        public int MarkerWidth { get; set; }
        public int MarkerHeight { get; set; }
    }

    public class Location
    {
        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Panel
    {
        public Panel()
        {
            Visible = true;
            Location = new Location();
        }

        public bool Visible { get; set; }
        public Location Location { get; private set; }
        public PanelDockStyle Dock { get; set; }
        public DockAlignment DockAlignment { get; set; }
        public bool DockedInsideViewport { get; set; }
    }

    public class ColorSwatchPanel : Panel
    {
        public string Title { get; set; }
        public StringAlignment TitleAlignment { get; set; }
        public string NumericLabelFormat { get; set; }
        public LabelAlignment LabelAlignment { get; set; }
    }

    public class Legend : Panel, INamedMapElement
    {
        private SizeF sizeInPixels;

        public Legend()
        {
            Items = new NamedCollection<LegendItem>(n => new LegendItem { Name = n });
            AutoSize = true;
        }

        public string Name { get; set; }
        public string Title { get; set; }
        public StringAlignment TitleAlignment { get; set; }
        public LegendStyle LegendStyle { get; set; }
        public bool AutoSize { get; set; }
        public NamedCollection<LegendItem> Items { get; private set; }

        public void SetSizeInPixels(SizeF size)
        {
            sizeInPixels = size;
        }
    }

    public class MapLimits
    {
        public double MinimumX { get; set; }
        public double MaximumX { get; set; }
        public double MinimumY { get; set; }
        public double MaximumY { get; set; }
    }

    public class Viewport
    {
        public bool EnablePanning { get; set; }
    }

    public class GridAttributes
    {
        public bool Visible { get; set; }
        public bool ShowLabels { get; set; }
    }

    public enum RenderType { Static, Stream, InteractiveImage }
    public enum GradientType { None, LeftRight, TopBottom }
    public enum TextVisibility { Auto, Show, Hide }
    public enum LayerVisibility { Shown, Hidden, ZoomBased }
    public enum ColoringMode { DistinctColors, ColorRange, ValueBased }
    public enum DataGrouping { EqualInterval, EqualDistribution, Optimal }
    public enum LegendItemStyle { Shape, Line, Symbol, ImageAndText }
    public enum LegendStyle { Table, Row, Column }
    public enum MapImageWrapMode { Unscaled, Scaled, Tile }
    public enum PanelDockStyle { None, Top, Bottom, Left, Right }
    public enum DockAlignment { Near, Center, Far }
    public enum LabelAlignment { Near, Center, Far }
}
