/*
 * Renders a quarter-circle radial gauge as a bitmap. GetGauge takes the background at dashboard
 * width and draws colored arcs from PrepareColorIntervals beneath it. It then adds five scale
 * labels, the value text with an optional percentage, and a needle polygon. Constructor geometry
 * is stored once and reused on every call, with radii and center on a 200-unit scale that each
 * call multiplies by imageWidth/200. The scale spans 90 degrees, min at the top and max at the
 * right, and each call draws on clones, so the stored background is not altered.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web;
using System.Web.UI;

namespace Teltera.AdHoc.Gauge.RadialGaugeDrawers
{
    [Serializable]
    public class MultiDrawer : IGaugeDrawer
    {
        /// <summary>
        /// Suffix letters for prepareNumber, indexed by k, the number of divisions by 1000 it made.
        /// </summary>
        private static readonly string prefix = "KMB";

        /// <summary>
        /// One arc segment of the scale, drawn as a gradient from StartColor to FinishColor over
        /// the value range StartValue to FinishValue, in absolute units.
        /// </summary>
        [Serializable]
        private class ColorInterval
        {
            public double StartValue;
            public double FinishValue;
            public Color StartColor;
            public Color FinishColor;
        }

        /// <summary>
        /// Radii and center are in the 200-unit design space and are scaled per call; arrowWidth
        /// and arrowGradient are used as pixel lengths without scaling.
        /// </summary>
        private double arrowRadius;
        private double centerRadius;
        private double labelRadius;
        private double centerX;
        private double centerY;
        private double arrowWidth;
        private double arrowGradient;

        /// <summary>
        /// Shared source image; GetGauge only clones or resizes it and never draws on it.
        /// </summary>
        private Image backgroundImage;

        // Prepares array of color intervials for ColorInterval Color Type
        private ColorInterval[] PrepareColorIntervals(double min, double max, FieldHighlightInfo color)
        {
            // The result covers min to max with no gaps or overlaps, but only when at least one
            // usable range is parsed; otherwise it is empty and no arc is drawn.
            List<ColorInterval> colorIntervalList = new List<ColorInterval>();
            if (color == null)
                return colorIntervalList.ToArray();

            if (string.IsNullOrEmpty(color.HighlightDescription))
                return colorIntervalList.ToArray();

            BackgroundColorDescriptionParser.ParsedRangeColorDescriptor[] colorDescriptors;
            try
            {
                // A parse failure yields an empty list rather than an exception, so a bad
                // description just produces a gauge without arcs.
                colorDescriptors = color.ParsedHighlightDescription;
            }
            catch
            {
                return colorIntervalList.ToArray();
            }

            foreach (var colorRange in colorDescriptors)
            {
                var gaugeColorRange = new ColorInterval();
                // Ranges with a missing bound are skipped. Relative bounds are fractions of the
                // span: with min 0, max 200, a relative 0.25 becomes 50.
                if (colorRange != null && colorRange.Minimum.HasValue && colorRange.Maximum.HasValue)
                {
                    gaugeColorRange.StartValue = colorRange.Minimum.Value;
                    if (colorRange.Minimum.Type == NumberType.Relative)
                    {
                        gaugeColorRange.StartValue = min + gaugeColorRange.StartValue * (max - min);
                    }
                    gaugeColorRange.FinishValue = colorRange.Maximum.Value;
                    if (colorRange.Maximum.Type == NumberType.Relative)
                    {
                        gaugeColorRange.FinishValue = min + gaugeColorRange.FinishValue * (max - min);
                    }
                    gaugeColorRange.StartColor = colorRange.Color;
                    gaugeColorRange.FinishColor = colorRange.Color;

                    colorIntervalList.Add(gaugeColorRange);
                }
            }

            var intervals = colorIntervalList.ToArray();
            // Exchange sort by StartValue ascending; on equal starts the extra comparison may also
            // reorder the pair.
            for (int i = 0; i < intervals.Length - 1; i++)
            {
                for (int j = i + 1; j < intervals.Length; j++)
                {
                    if (intervals[i].StartValue > intervals[j].StartValue ||
                       (intervals[i].StartValue == intervals[j].StartValue && intervals[i].FinishValue > intervals[j].StartValue))
                    {
                        ColorInterval temp = intervals[j];
                        intervals[j] = intervals[i];
                        intervals[i] = temp;
                    }
                }
            }
            colorIntervalList.Clear();
            if (intervals.Length > 0)
            {
                colorIntervalList.Add(intervals[0]);
            }
            // Removes overlaps by pushing each start up to the previous kept finish. A range that
            // ends up with finish below start is dropped. With [20,40] red and [30,60] green,
            // green becomes [40,60].
            for (int i = 1; i < intervals.Length; i++)
            {
                if (intervals[i].StartValue < colorIntervalList[colorIntervalList.Count - 1].FinishValue)
                {
                    intervals[i].StartValue = colorIntervalList[colorIntervalList.Count - 1].FinishValue;
                }
                if (intervals[i].FinishValue >= intervals[i].StartValue)
                {
                    colorIntervalList.Add(intervals[i]);
                }
            }
            intervals = colorIntervalList.ToArray();

            colorIntervalList.Clear();
            // Fills the gaps. A gap before a range fades from the previous color, a fixed color at
            // first, into that range's color. A tail to max fades from the last color to a second
            // fixed color. Continuing the example on 0..100: [0,20] fade, [20,40] red, [40,60]
            // green, [60,100] fade.
            double curIntervalValue = min;
            Color curColor = Color.FromArgb(255, 108, 156, 220);
            for (int i = 0; i < intervals.Length; i++)
            {
                if (curIntervalValue < intervals[i].StartValue)
                {
                    ColorInterval pre = new ColorInterval();
                    pre.StartValue = curIntervalValue;
                    pre.FinishValue = intervals[i].StartValue;
                    pre.StartColor = curColor;
                    pre.FinishColor = intervals[i].StartColor;

                    colorIntervalList.Add(pre);
                }

                colorIntervalList.Add(intervals[i]);
                curColor = intervals[i].FinishColor;
                curIntervalValue = intervals[i].FinishValue;
            }
            if (intervals.Length > 0 && intervals[intervals.Length - 1].FinishValue < max)
            {
                ColorInterval post = new ColorInterval();
                post.StartValue = intervals[intervals.Length - 1].FinishValue;
                post.FinishValue = max;
                post.StartColor = intervals[intervals.Length - 1].FinishColor;
                post.FinishColor = Color.FromArgb(255, 230, 238, 249);

                colorIntervalList.Add(post);
            }

            intervals = colorIntervalList.ToArray();
            colorIntervalList.Clear();
            //remove all intervals with StartValue == FinishValue
            for (int i = 0; i < intervals.Length; i++)
            {
                if (intervals[i].StartValue != intervals[i].FinishValue)
                {
                    colorIntervalList.Add(intervals[i]);
                }
            }
            return colorIntervalList.ToArray();
        }

        /// <summary>
        /// Shortens round tick values. 5000 gives 5 and k 0, so "5K". 3000000 is divided twice,
        /// giving "3M". 2500 fails the 1000 test but passes the 100 test, so it is divided once and
        /// the loop stops: "2.5K". Values below 100 keep their plain ToString.
        /// </summary>
        private string prepareNumber(double value)
        {
            int k = -1;
            for (int i = 0; i < prefix.Length; i++)
            {
                if (value % 1000 == 0 && value > 999)
                {
                    k++;
                    value /= 1000;
                }
                else if (value % 100 == 0 && value > 99)
                {
                    k++;
                    value /= 1000;
                    break;
                }
            }

            string str;
            if (k > -1)
                str = value + prefix[k].ToString();
            else
                str = value.ToString();

            return str;
        }

        private Image ResizeImage(Image originalImage, int newWidth)
        {
            // Keeps the aspect ratio with integer math: 400x300 at width 200 becomes 200x150. A
            // zero-width source would throw on the division.
            int newHeight = (originalImage.Height * newWidth) / originalImage.Width;
            return originalImage.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);
        }

        public Image GetGauge(double value, double min, double max, string gaugeStyle, double sum, bool useCurrencyFormat, FieldHighlightInfo color, out string additionalAttrs, Hashtable chartProperties)
        {
            // Always returns String.Empty; callers get nothing through this out parameter.
            additionalAttrs = String.Empty;

            Image image = backgroundImage;
            int imageWidth = AdHocSettings.DashboardGaugeWidth;

            if (image.Size.Width != imageWidth)
            {
                image = ResizeImage(backgroundImage, imageWidth);
            }

            // Both clones are needed. image is painted on, while holdImage keeps the untouched
            // background to lay over the arcs later.
            image = (Image)image.Clone();
            Image holdImage = (Image)image.Clone();
            string strWtf = "";
            using (Graphics g = Graphics.FromImage(image))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                Pen bckWhite = new Pen(Color.FromArgb(255, 255, 255, 255));
                // The white fill clears the canvas first. Arcs are drawn next, and the background
                // copy is then drawn over them, so arcs show only where the background lets them
                // through.
                g.FillRectangle(bckWhite.Brush, 0, 0, image.Width, image.Height);

                double lineWidth = AdHocSettings.DashboardGaugeWidth / 20.0;

                foreach (ColorInterval colorInterval in PrepareColorIntervals(min, max, color))
                {
                    // Same ellipse box for every arc, scaled from the 200-unit layout: its center
                    // lands at (51,145) design units.
                    float startX = (float)(-88 * (imageWidth / 200.0));
                    float startY = (float)(6 * (imageWidth / 200.0));
                    float width = (float)(278 * imageWidth / 200.0);
                    float height = (float)(278 * imageWidth / 200.0);

                    Pen penArc = new Pen(
                        new LinearGradientBrush(
                        new RectangleF(startX + width / 4, startY + height / 4, width / 2, height / 2),
                        colorInterval.StartColor,
                        colorInterval.FinishColor,
                        45), (float)lineWidth);
                    
                    // GDI+ angles run clockwise from the positive x axis, so 270 is straight up
                    // and 360 is right. On 0..100, [20,50] starts at 288 degrees and sweeps 27.
                    // Equal min and max would divide by zero here.
                    int startAngle = (int)Math.Round(270 + 90 * (colorInterval.StartValue - min) / (max - min));
                    int sweepAngle = (int)Math.Round(90 * (colorInterval.FinishValue - colorInterval.StartValue) / (max - min));

                    g.DrawArc(penArc, startX, startY, width, height, startAngle, sweepAngle);
                }

                g.DrawImageUnscaled(holdImage, 0, 0);

                // Only negative ratios are clamped; values above max are handled when the needle
                // angle is set.
                double ratio = (value - min) / (max - min);
                if (ratio < 0)
                {
                    ratio = 0.0;
                }

                // Share of the total, shown as the percentage; a zero sum gives 0% instead of
                // dividing by zero.
                double percentage = sum == 0 ? 0 : value / sum;

                IFormatter formatter = null;
                string valueStr = useCurrencyFormat ? Math.Round(value, 3).ToString("C2") : Math.Round(value, 3).ToString("N");
                // A custom format applies only without currency formatting. chartProperties must
                // be non-null in that case because ContainsKey is called on it. The chosen
                // formatter, possibly null, is also reused for the tick labels.
                if (!useCurrencyFormat && chartProperties.ContainsKey("GaugeValueFormatString")
                    && chartProperties["GaugeValueFormatString"] != null)
                {
                    string formatString = chartProperties["GaugeValueFormatString"].ToString();
                    if (!string.IsNullOrEmpty(formatString))
                    {
                        IFormat format = AdHocSettings.Formats.Get(formatString);
                        if (format != null)
                        {
                            IFormatter[] formatters = format.CreateFormatters();
                            if (formatters.Length > 0)
                                formatter = formatters[0];
                        }
                        object str = FormatUtility.FormatValue(value, sum, formatter);
                        valueStr = str != null ? str.ToString() : String.Empty;
                    }
                }                

                float fontSize = imageWidth * 0.05f;

                Font labelFont = new Font("Tahoma", (int)fontSize, FontStyle.Regular, GraphicsUnit.Pixel);

                StringFormat format1 = new StringFormat();
                format1.Alignment = StringAlignment.Far;

                // Five ticks at 0, 22.5, 45, 67.5 and 90 degrees. The tick at 0 (right) shows max
                // and the one at 90 (top) shows min. On 0..100, 22.5 degrees gives 75.
                for (double i = 0d; i <= 90; i += 22.5)
                {
                    double value1 = (min + (max - min) / 90 * (90 - i));
                    // Polar position with a 0.8-degree nudge. y is mirrored against imageWidth
                    // because the math uses y up, and the image is treated as imageWidth tall.
                    double x = labelRadius * imageWidth / 200 * Math.Cos((i - 0.8) / 180 * Math.PI) + centerX * imageWidth / 200;
                    double y = imageWidth - (labelRadius * imageWidth / 200 * Math.Sin((i - 0.8) / 180 * Math.PI) + centerY * imageWidth / 200);

                    string labelText = prepareNumber(value1);
                    if (formatter != null)
                    {
                        object str = FormatUtility.FormatValue(value1, sum, formatter);
                        labelText = str != null ? str.ToString() : String.Empty;
                    }

                    g.DrawString(labelText, labelFont, Brushes.Black,
                        new PointF((float)x, (float)y), format1);
                }
                
                fontSize = imageWidth * 0.07f;

                format1.Alignment = StringAlignment.Center;

                strWtf = valueStr;
                // The value text is centered horizontally at imageWidth/1.7+10, two font heights
                // above the bottom edge. The percentage line sits just below it.
                g.DrawString(strWtf, new Font("Tahoma", (int)fontSize, FontStyle.Regular, GraphicsUnit.Pixel), Brushes.Black,
                    new PointF((float)(imageWidth / 1.7 + 10), imageWidth - 2 * fontSize + 1), format1);
                fontSize = imageWidth * 0.06f;

                if (AdHocSettings.ShowGaugePercentage)
                {
                    g.DrawString("(" + Math.Round(percentage * 100, 2) + "%)", new Font("Tahoma", (int)fontSize, FontStyle.Regular, GraphicsUnit.Pixel), new SolidBrush(Color.FromArgb(94, 94, 94)),
                        new PointF((float)(imageWidth / 1.7 + 10), imageWidth - fontSize - 1), format1);

                    strWtf += "(" + Math.Round(percentage * 100, 2) + "%)";
                }
                // draw arrow
                double angle = 90 - 90 * ratio;

                if (value > max)
                {
                    angle = -3.0;
                }

                // Tip of the needle at the scaled arrowRadius from the scaled center.
                double angleX1 = arrowRadius * imageWidth / 200 * Math.Cos(angle / 180 * Math.PI);
                double angleY1 = arrowRadius * imageWidth / 200 * Math.Sin(angle / 180 * Math.PI);

                double x1 = angleX1 + centerX * imageWidth / 200;
                double y1 = angleY1 + centerY * imageWidth / 200;

                // (d,h) is the needle direction with length arrowWidth. (h,-d) is perpendicular,
                // so ax1/ax2 are the tip moved arrowWidth to each side.
                double d = arrowWidth * angleX1 / (arrowRadius * imageWidth / 200);
                double h = arrowWidth * angleY1 / (arrowRadius * imageWidth / 200);

                double ax1 = x1 + h;
                double ay1 = y1 - d;

                double ax2 = x1 - h;
                double ay2 = y1 + d;

                // v is how far back from the tip the side lines meet the hub circle of scaled
                // centerRadius. arrowWidth must not exceed that radius, or the square root gives
                // NaN.
                double v = arrowRadius * imageWidth / 200
                    - Math.Sqrt(centerRadius * imageWidth / 200 * centerRadius * imageWidth / 200 - arrowWidth * arrowWidth);

                double vy1 = v * h / arrowWidth;
                double vx1 = v * d / arrowWidth;

                // Shifting both tip corners back by v along the needle closes the polygon as a bar
                // 2*arrowWidth wide, running from the tip to the hub.
                double cx1 = ax1 - vx1;
                double cy1 = ay1 - vy1;

                double cx2 = ax2 - vx1;
                double cy2 = ay2 - vy1;

                // Each point is flipped to image coordinates with imageWidth minus y, as for the
                // labels.
                PointF[] points = {
                            new PointF((float)ax1, (float)(imageWidth - ay1)),
                            new PointF((float)ax2, (float)(imageWidth - ay2)),
                            new PointF((float)cx2, (float)(imageWidth - cy2)),
                            new PointF((float)cx1, (float)(imageWidth - cy1))
                                   };

                // (dax,day) equals sqrt(arrowGradient) along the perpendicular. The gradient line
                // therefore spans the needle's width plus that margin on both sides, giving a
                // shaded look across the bar.
                double dax = Math.Sign(h) * Math.Sqrt(arrowGradient * h * h / (h * h + d * d));
                double day = dax * d / h;

                // At angle 0, h is 0 and day becomes 0/0, so it is forced to 0; the two gradient
                // ends still differ because ax1 and ax2 differ.
                if (double.IsNaN(day)) day = 0;

                PointF endLinePoint = new PointF((float)(ax2 - dax), (float)(imageWidth - (ay2 + day)));

                Brush brush = new LinearGradientBrush(new PointF((float)(ax1 + dax), (float)(imageWidth - (ay1 - day))),
                    endLinePoint,
                    Color.FromArgb(45, 82, 104),
                    Color.FromArgb(219, 235, 245));

                g.FillPolygon(brush, points);
            }

            return image;
        }

        /// <summary>
        /// Stores layout values only. Radii and center use the 200-unit design scale, and
        /// backgroundImage is kept as given and used by every later GetGauge call.
        /// </summary>
        public MultiDrawer(double arrowRadius, double centerRadius, double labelRadius, double centerX, double centerY,
            double arrowWidth, double arrowGradient, Image backgroundImage)
        {
            this.arrowRadius = arrowRadius;
            this.centerRadius = centerRadius;
            this.labelRadius = labelRadius;
            this.centerX = centerX;
            this.centerY = centerY;
            this.arrowWidth = arrowWidth;
            this.arrowGradient = arrowGradient;
            this.backgroundImage = backgroundImage;
        }
    }
}
