// Stands in for Dundas Gauge for ASP.NET (Dundas.Gauges.WebControl, not served): a gauge container
// that keeps the circular gauges and state indicators its callers set and draws them plainly.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI.WebControls;

namespace Dundas.Gauges.WebControl
{
    /// <summary>
    /// Paints named circular gauges and state indicators into a PNG: each gauge's first scale maps
    /// values onto an upper half circle, with visible ranges as arcs, visible pointers as needles
    /// or squares, and indicator text.
    /// </summary>
    public class GaugeContainer : System.Web.UI.WebControls.WebControl
    {
        public GaugeContainer()
        {
            CircularGauges = new NamedCollection<CircularGauge>(n => new CircularGauge(n));
            StateIndicators = new NamedCollection<StateIndicator>(n => new StateIndicator { Name = n });
            Width = new Unit(250, UnitType.Pixel);
            Height = new Unit(250, UnitType.Pixel);
        }

        public NamedCollection<CircularGauge> CircularGauges { get; private set; }
        public NamedCollection<StateIndicator> StateIndicators { get; private set; }
        public RenderType RenderType { get; set; }

        /// <summary>Draws each circular gauge as a half dial (ranges, visible pointers) and the indicators' text, as a PNG.</summary>
        public void SaveAsImage(Stream stream)
        {
            int w = Math.Max(1, (int)Width.Value), h = Math.Max(1, (int)Height.Value);
            using (var bitmap = new Bitmap(w, h))
            using (var g = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 8f))
            {
                g.Clear(Color.White);
                foreach (CircularGauge gauge in CircularGauges)
                {
                    var scale = gauge.Scales.Count > 0 ? gauge.Scales[0] : null;
                    if (scale == null || !(scale.Maximum > scale.Minimum))
                        continue;
                    float r = Math.Min(w, h) * 0.45f, cx = w / 2f, cy = h * 0.6f;
                    // StartAngle, SweepAngle, ticks, labels and frame go unread, so each dial
                    // spans 180 to 360 degrees; Dundas Gauge draws the scale over its own angles.
                    Func<double, float> angleOf = v => (float)(180 + 180 * (Math.Min(Math.Max(v, scale.Minimum), scale.Maximum) - scale.Minimum) / (scale.Maximum - scale.Minimum));
                    using (var pen = new Pen(scale.BorderColor.IsEmpty ? Color.Gray : scale.BorderColor, 1))
                        g.DrawArc(pen, cx - r, cy - r, 2 * r, 2 * r, 180, 180);
                    foreach (CircularRange range in gauge.Ranges)
                    {
                        if (!range.Visible || !(range.EndValue > range.StartValue))
                            continue;
                        float a0 = angleOf(range.StartValue), a1 = angleOf(range.EndValue);
                        using (var pen = new Pen(range.FillColor.IsEmpty ? Color.LightGray : range.FillColor, Math.Max(1, range.StartWidth)))
                            g.DrawArc(pen, cx - r, cy - r, 2 * r, 2 * r, a0, a1 - a0);
                    }
                    foreach (CircularPointer pointer in gauge.Pointers)
                    {
                        if (!pointer.Visible)
                            continue;
                        double rad = angleOf(pointer.Value) * Math.PI / 180;
                        var tip = new PointF(cx + (float)(r * Math.Cos(rad)), cy + (float)(r * Math.Sin(rad)));
                        using (var pen = new Pen(pointer.FillGradientEndColor.IsEmpty ? Color.Black : pointer.FillGradientEndColor, 2))
                        {
                            if (pointer.Type == CircularPointerType.Needle)
                                g.DrawLine(pen, cx, cy, tip.X, tip.Y);
                            else
                                g.DrawRectangle(pen, tip.X - 3, tip.Y - 3, 6, 6);
                        }
                    }
                }
                foreach (StateIndicator indicator in StateIndicators)
                    if (!string.IsNullOrEmpty(indicator.Text))
                        using (var b = new SolidBrush(indicator.FillColor.IsEmpty ? Color.Black : indicator.FillColor))
                            g.DrawString(indicator.Text, font, b, indicator.Location.X, indicator.Location.Y);
                bitmap.Save(stream, ImageFormat.Png);
            }
        }
    }
}
