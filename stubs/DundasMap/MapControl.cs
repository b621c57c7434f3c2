// Stands in for Dundas Map for ASP.NET (Dundas.Maps.WebControl.MapControl, not served): a plain map
// control that keeps the shapes, symbols and rules its callers set and draws them as a simple picture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Dundas.Maps.WebControl
{
    /// <summary>
    /// A web control that keeps map shapes, symbols, rules, legends and panels, paints shape
    /// polygons and symbol boxes into a PNG over MapLimits, and renders itself as an img tag that
    /// points at ImageUrl.
    /// </summary>
    public class MapControl : System.Web.UI.WebControls.WebControl
    {
        public MapControl()
        {
            Shapes = new ShapeCollection();
            Layers = new NamedCollection<Layer>(n => new Layer { Name = n });
            Symbols = new NamedCollection<Symbol>(n => new Symbol { Name = n });
            ShapeRules = new NamedCollection<ShapeRule>(n => new ShapeRule { Name = n });
            DataBindingRules = new NamedCollection<ShapeDataBindingRule>(n => new ShapeDataBindingRule { Name = n });
            Legends = new NamedCollection<Legend>(n => new Legend { Name = n });
            MapLimits = new MapLimits();
            ProjectionCenter = new MapPoint(0, 0);
            Viewport = new Viewport();
            ZoomPanel = new Panel();
            NavigationPanel = new Panel();
            DistanceScalePanel = new Panel();
            ColorSwatchPanel = new ColorSwatchPanel();
            Meridians = new GridAttributes();
            Parallels = new GridAttributes();
            Width = new Unit(500, UnitType.Pixel);
            Height = new Unit(350, UnitType.Pixel);
        }

        public object DataSource { get; set; }
        public ShapeCollection Shapes { get; private set; }
        public NamedCollection<Layer> Layers { get; private set; }
        public NamedCollection<Symbol> Symbols { get; private set; }
        public NamedCollection<ShapeRule> ShapeRules { get; private set; }
        public NamedCollection<ShapeDataBindingRule> DataBindingRules { get; private set; }
        public NamedCollection<Legend> Legends { get; private set; }
        public MapLimits MapLimits { get; private set; }
        public MapPoint ProjectionCenter { get; private set; }
        public Viewport Viewport { get; private set; }
        public Panel ZoomPanel { get; private set; }
        public Panel NavigationPanel { get; private set; }
        public Panel DistanceScalePanel { get; private set; }
        public ColorSwatchPanel ColorSwatchPanel { get; private set; }
        public GridAttributes Meridians { get; private set; }
        public GridAttributes Parallels { get; private set; }
        public RenderType RenderType { get; set; }
        public string ImageUrl { get; set; }

        /// <summary>Draws the shapes' outlines and the symbols inside MapLimits as a PNG.</summary>
        public void SaveAsImage(Stream stream)
        {
            int w = Math.Max(1, (int)Width.Value), h = Math.Max(1, (int)Height.Value);
            using (var bitmap = new Bitmap(w, h))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                double dx = MapLimits.MaximumX - MapLimits.MinimumX, dy = MapLimits.MaximumY - MapLimits.MinimumY;
                if (dx > 0 && dy > 0)
                {
                    // Coordinates go linearly onto pixels with MaximumY at row 0, with no
                    // projection, and rules, layers, legends and panels are not drawn, unlike
                    // Dundas Map.
                    Func<MapPoint, PointF> toPixel = p => new PointF((float)((p.X - MapLimits.MinimumX) / dx * w), (float)((MapLimits.MaximumY - p.Y) / dy * h));
                    foreach (Shape shape in Shapes)
                    {
                        var points = shape.ShapeData.Points;
                        if (points.Length < 3)
                            continue;
                        var pixels = Array.ConvertAll(points, p => toPixel(p));
                        using (var b = new SolidBrush(shape.Color.IsEmpty ? Color.LightSteelBlue : shape.Color))
                            g.FillPolygon(b, pixels);
                        using (var pen = new Pen(shape.BorderColor.IsEmpty ? Color.DarkGray : shape.BorderColor, Math.Max(1, shape.BorderWidth)))
                            g.DrawPolygon(pen, pixels);
                    }
                    foreach (Symbol symbol in Symbols)
                    {
                        var pt = toPixel(new MapPoint(symbol.X, symbol.Y));
                        // Each symbol is a filled box whose bottom centre sits on its point; its
                        // Image is not drawn, unlike in Dundas Map.
                        g.FillRectangle(Brushes.SteelBlue, pt.X - symbol.Width / 2f, pt.Y - symbol.Height, symbol.Width, symbol.Height);
                    }
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Src, ImageUrl ?? "");
            writer.AddAttribute(HtmlTextWriterAttribute.Width, ((int)Width.Value).ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Height, ((int)Height.Value).ToString());
            if (!string.IsNullOrEmpty(ID))
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            foreach (string key in Attributes.Keys)
                writer.AddAttribute(key, Attributes[key]);
            foreach (string key in Style.Keys)
                writer.AddStyleAttribute(key, Style[key]);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
        }
    }
}
