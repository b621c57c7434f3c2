// Stands in for Dundas Chart for ASP.NET's renderer (not served): a plain drawing of the
// chart model with System.Drawing: titles, then pie slices or bars/lines/points per series.
using System;
using System.Drawing;

namespace Dundas.Charting.WebControl
{
    internal static class ChartPalettes
    {
        private static readonly Color[] dundas = { Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10), Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105), Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221) };
        private static readonly Color[] bright = { Color.Green, Color.Blue, Color.Purple, Color.Lime, Color.Fuchsia, Color.Teal, Color.Yellow, Color.Gray, Color.Aqua, Color.Navy, Color.Maroon, Color.Red, Color.Olive };
        private static readonly Color[] earth = { Color.FromArgb(255, 128, 0), Color.DarkGoldenrod, Color.FromArgb(192, 64, 0), Color.OliveDrab, Color.Peru, Color.FromArgb(192, 192, 0), Color.ForestGreen, Color.Chocolate, Color.Olive, Color.LightSeaGreen, Color.SandyBrown };

        internal static Color[] Get(ChartColorPalette palette)
        {
            return palette == ChartColorPalette.Bright ? bright : palette == ChartColorPalette.EarthTones ? earth : dundas;
        }
    }

    internal static class ChartPainter
    {
        /// <summary>
        /// Only titles and the series' Y values and colours are drawn; legends, chart areas, axis
        /// settings, grids, data labels, markers and 3D are not, as they are in Dundas.
        /// </summary>
        internal static Bitmap Paint(Chart chart, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            var colors = ChartPalettes.Get(chart.Palette);
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                g.Clear(Color.White);
                float top = 4;
                foreach (Title t in chart.Titles)
                {
                    if (string.IsNullOrEmpty(t.Text))
                        continue;
                    g.DrawString(t.Text, t.Font ?? font, Brushes.Black, 4, top);
                    top += (t.Font ?? font).GetHeight(g) + 2;
                }
                var plot = new RectangleF(30, top + 4, width - 40, height - top - 30);
                if (plot.Width <= 0 || plot.Height <= 0 || chart.Series.Count == 0)
                    return bitmap;

                var first = chart.Series[0];
                // When the first series is a pie, doughnut or funnel, only that series is drawn,
                // and always as a full pie; Dundas leaves a hole in a doughnut and draws a funnel
                // as a funnel.
                if (first.Type == SeriesChartType.Pie || first.Type == SeriesChartType.Doughnut || first.Type == SeriesChartType.Funnel)
                {
                    double total = 0;
                    foreach (DataPoint p in first.Points)
                        if (!p.Empty && !double.IsNaN(p.YValues[0]))
                            total += Math.Abs(p.YValues[0]);
                    float side = Math.Min(plot.Width, plot.Height);
                    var box = new RectangleF(plot.X + (plot.Width - side) / 2, plot.Y + (plot.Height - side) / 2, side, side);
                    float angle = 0;
                    int k = 0;
                    foreach (DataPoint p in first.Points)
                    {
                        if (p.Empty || double.IsNaN(p.YValues[0]) || total == 0)
                            continue;
                        float sweep = (float)(360 * Math.Abs(p.YValues[0]) / total);
                        using (var b = new SolidBrush(p.Color.IsEmpty ? colors[k % colors.Length] : p.Color))
                            g.FillPie(b, box.X, box.Y, box.Width, box.Height, angle, sweep);
                        angle += sweep;
                        k++;
                    }
                    return bitmap;
                }

                double max = 0, min = 0;
                int count = 0;
                foreach (Series s in chart.Series)
                {
                    count = Math.Max(count, s.Points.Count);
                    foreach (DataPoint p in s.Points)
                        foreach (var y in p.YValues)
                            if (!double.IsNaN(y))
                            {
                                max = Math.Max(max, y);
                                min = Math.Min(min, y);
                            }
                }
                if (count == 0 || max == min)
                    return bitmap;
                g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
                g.DrawLine(Pens.Black, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                float slot = plot.Width / count;
                Func<double, float> yOf = v => plot.Bottom - (float)((v - min) / (max - min)) * plot.Height;
                for (int i = 0; i < first.Points.Count; i++)
                    if (!string.IsNullOrEmpty(first.Points[i].AxisLabel))
                        g.DrawString(first.Points[i].AxisLabel, font, Brushes.Black, plot.Left + slot * i + slot * 0.1f, plot.Bottom + 2);
                int n = 0;
                foreach (Series s in chart.Series)
                {
                    var color = s.Color.IsEmpty ? colors[n % colors.Length] : s.Color;
                    float barWidth = slot * 0.8f / chart.Series.Count;
                    PointF? last = null;
                    for (int i = 0; i < s.Points.Count; i++)
                    {
                        var p = s.Points[i];
                        double v = p.YValues.Length > 0 ? p.YValues[0] : double.NaN;
                        if (double.IsNaN(v))
                        {
                            last = null;
                            continue;
                        }
                        float x = plot.Left + slot * i + slot * 0.1f;
                        var pc = p.Color.IsEmpty ? color : p.Color;
                        // Area and spline types are drawn as straight lines without fill, and
                        // every other type, Bar and the stacked types included, as vertical
                        // columns side by side; Dundas fills areas, curves splines, draws bars
                        // horizontally and stacks stacked series.
                        if (s.Type == SeriesChartType.Line || s.Type == SeriesChartType.Spline || s.Type == SeriesChartType.Area || s.Type == SeriesChartType.SplineArea || s.Type == SeriesChartType.Point)
                        {
                            var pt = new PointF(x + slot * 0.4f, yOf(v));
                            using (var pen = new Pen(pc, 2))
                            {
                                if (last.HasValue && s.Type != SeriesChartType.Point)
                                    g.DrawLine(pen, last.Value, pt);
                                g.DrawRectangle(pen, pt.X - 2, pt.Y - 2, 4, 4);
                            }
                            last = pt;
                        }
                        else
                        {
                            float y0 = yOf(0), y1 = yOf(v);
                            using (var b = new SolidBrush(pc))
                                g.FillRectangle(b, x + barWidth * n, Math.Min(y0, y1), barWidth, Math.Abs(y1 - y0));
                        }
                    }
                    n++;
                }
            }
            return bitmap;
        }
    }
}
