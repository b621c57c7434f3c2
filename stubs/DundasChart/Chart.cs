// Stands in for Dundas Chart for ASP.NET (Dundas.Charting.WebControl.Chart, not served): a plain
// chart control that keeps the model its callers build and draws it as a simple picture.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Dundas.Charting.WebControl
{
    public class Chart : System.Web.UI.WebControls.WebControl
    {
        private readonly ChartAreaCollection chartAreas = new ChartAreaCollection();
        private readonly SeriesCollection series = new SeriesCollection();
        private readonly LegendCollection legends = new LegendCollection();
        private readonly TitleCollection titles = new TitleCollection();
        private readonly DataManipulator dataManipulator;

        public Chart()
        {
            legends.Add(new Legend("Default"));
            dataManipulator = new DataManipulator(this);
            Width = new Unit(300, UnitType.Pixel);
            Height = new Unit(300, UnitType.Pixel);
        }

        public ChartAreaCollection ChartAreas { get { return chartAreas; } }
        public SeriesCollection Series { get { return series; } }
        public LegendCollection Legends { get { return legends; } }
        public Legend Legend { get { return legends["Default"] ?? (legends.Count > 0 ? legends[0] : null); } }
        public TitleCollection Titles { get { return titles; } }
        public DataManipulator DataManipulator { get { return dataManipulator; } }
        public ChartColorPalette Palette { get; set; }
        public RenderType RenderType { get; set; }
        public string ImageUrl { get; set; }
        public bool MapEnabled { get; set; }
        public bool SoftShadows { get; set; }

        /// <summary>Gives every series and point without an own colour one from the palette.</summary>
        public void ApplyPaletteColors()
        {
            var colors = ChartPalettes.Get(Palette);
            int n = 0;
            foreach (Series s in series)
            {
                if (s.Color.IsEmpty)
                    s.Color = colors[n++ % colors.Length];
                if (s.Type == SeriesChartType.Pie || s.Type == SeriesChartType.Doughnut || s.Type == SeriesChartType.Funnel)
                {
                    int k = 0;
                    foreach (DataPoint p in s.Points)
                        if (p.Color.IsEmpty)
                            p.Color = colors[k++ % colors.Length];
                }
            }
        }

        /// <summary>Makes every series carry a point for each axis label any series has, in one order.</summary>
        public void AlignDataPointsByAxisLabel()
        {
            var labels = new System.Collections.Generic.List<string>();
            foreach (Series s in series)
                foreach (DataPoint p in s.Points)
                    if (!labels.Contains(p.AxisLabel))
                        labels.Add(p.AxisLabel);
            foreach (Series s in series)
            {
                var old = new System.Collections.Generic.List<DataPoint>(s.Points);
                s.Points.Clear();
                foreach (var label in labels)
                {
                    var p = old.Find(x => x.AxisLabel == label);
                    if (p == null)
                    {
                        p = new DataPoint(0, 0) { AxisLabel = label, Empty = true };
                    }
                    s.Points.Add(p);
                }
            }
        }

        public void Save(Stream imageStream)
        {
            Save(imageStream, ChartImageFormat.Png);
        }

        public void Save(Stream imageStream, ChartImageFormat format)
        {
            // The picture comes from ChartPainter's plain drawing, so legends, area styles, axis
            // settings and 3D set on the model do not show in the saved image as they would with
            // Dundas.
            using (var bitmap = ChartPainter.Paint(this, (int)Width.Value, (int)Height.Value))
            {
                bitmap.Save(imageStream, format == ChartImageFormat.Jpeg ? ImageFormat.Jpeg
                    : format == ChartImageFormat.Gif ? ImageFormat.Gif
                    : format == ChartImageFormat.Bmp ? ImageFormat.Bmp : ImageFormat.Png);
            }
        }

        public void Save(string imageFileName, ChartImageFormat format)
        {
            using (var fs = File.Create(imageFileName))
                Save(fs, format);
        }

        // The streamed image is served at ImageUrl; the control itself renders the <img> tag.
        protected override void Render(HtmlTextWriter writer)
        {
            // RenderType and MapEnabled are ignored: the stub always writes one img tag pointing
            // at ImageUrl and never produces the image or an image map itself, whereas Dundas
            // produces the picture for its RenderType and, with MapEnabled, renders a map of
            // tooltips and links.
            writer.AddAttribute(HtmlTextWriterAttribute.Src, ImageUrl ?? "");
            writer.AddAttribute(HtmlTextWriterAttribute.Width, ((int)Width.Value).ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Height, ((int)Height.Value).ToString());
            if (!string.IsNullOrEmpty(ID))
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            foreach (string key in Attributes.Keys)
                writer.AddAttribute(key, Attributes[key]);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
        }
    }

    public class DataManipulator
    {
        private readonly Chart chart;

        internal DataManipulator(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>Sorts the points of the named series (comma separated) by their first Y value.</summary>
        public void Sort(PointsSortOrder order, string seriesName)
        {
            foreach (var name in seriesName.Split(','))
            {
                var s = chart.Series[name.Trim()];
                if (s == null)
                    continue;
                var points = new System.Collections.Generic.List<DataPoint>(s.Points);
                points.Sort((a, b) => order == PointsSortOrder.Ascending
                    ? a.YValues[0].CompareTo(b.YValues[0]) : b.YValues[0].CompareTo(a.YValues[0]));
                s.Points.Clear();
                foreach (var p in points)
                    s.Points.Add(p);
            }
        }
    }
}
