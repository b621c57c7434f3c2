/*
 * Renders a horizontal gauge bitmap for a value within [min, max]. GetGauge normalizes and clamps
 * the value, then either fills a plain bar in the report header color or, when the advanced gauge
 * setting is on, draws a scale with a colored slider, tick marks and labels. For the advanced
 * form, PrepareColorIntervals turns the field's highlight description into sorted, non-overlapping
 * color bands joined by gradient gaps. The bands are painted across a scratch bitmap, and only the
 * slice the value covers is copied onto the gauge. prepareNumber shortens the numbers printed
 * under the major ticks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Collections;

namespace Teltera.AdHoc.Gauge
{
    /// <summary>
    /// Implements IGaugeDrawer by drawing a linear gauge. Each GetGauge call returns a new Bitmap
    /// that the caller owns.
    /// </summary>
    [Serializable]
    public class LinearGaugeDrawer : IGaugeDrawer
    {
        /// <summary>
        /// One colored stretch of the scale in data units, painted as a horizontal gradient from
        /// StartColor at StartValue to FinishColor at FinishValue.
        /// </summary>
        private class ColorInterval
        {
            public double StartValue;
            public double FinishValue;
            public Color StartColor;
            public Color FinishColor;
        }

        /// <summary>
        /// Builds the color bands that cover [min, max]. It returns an empty array when there is no
        /// highlight description or parsing it throws. GetGauge then draws a default gradient.
        /// Example: min 0, max 100 and one relative range 0.2–0.5 in red gives [0,20] blue to red,
        /// [20,50] solid red and [50,100] red to pale blue.
        /// </summary>
        private ColorInterval[] PrepareColorIntervals(double min, double max, FieldHighlightInfo color)
        {
            List<ColorInterval> ranges0 = new List<ColorInterval>();
            if (color == null)
                return ranges0.ToArray();
            if (String.IsNullOrEmpty(color.HighlightDescription))
                return ranges0.ToArray();
            BackgroundColorDescriptionParser.ParsedRangeColorDescriptor[] ranges;
            try
            {
                ranges = color.ParsedHighlightDescription;
            }
            catch
            {
                return ranges0.ToArray();
            }
            // Ranges missing either bound are skipped. A relative bound is a fraction of the span,
            // so with min 0, max 200 a relative 0.25 becomes 50.
            foreach (BackgroundColorDescriptionParser.ParsedRangeColorDescriptor range in ranges)
            {
                ColorInterval rangeEl = new ColorInterval();
                if (range != null && range.Minimum.HasValue && range.Maximum.HasValue)
                {
                    rangeEl.StartValue = range.Minimum.Value;
                    if (range.Minimum.Type == NumberType.Relative)
                        rangeEl.StartValue = min + rangeEl.StartValue * (max - min);
                    rangeEl.FinishValue = range.Maximum.Value;
                    if (range.Maximum.Type == NumberType.Relative)
                        rangeEl.FinishValue = min + rangeEl.FinishValue * (max - min);
                    rangeEl.StartColor = range.Color;
                    rangeEl.FinishColor = range.Color;
                    ranges0.Add(rangeEl);
                }
            }
            var ranges1 = ranges0.ToArray();
            // Exchange sort that leaves the bands in ascending StartValue order, which the overlap
            // trimming below depends on.
            for (var i = 0; i < ranges1.Length - 1; i++)
            {
                for (var j = i + 1; j < ranges1.Length; j++)
                {
                    if (ranges1[i].StartValue > ranges1[j].StartValue || 
                        (ranges1[i].StartValue == ranges1[j].StartValue && ranges1[i].FinishValue > ranges1[j].StartValue))
                    {
                        var temp = ranges1[j]; 
                        ranges1[j] = ranges1[i];
                        ranges1[i] = temp;
                    }
                }
            }
            ranges0.Clear();
            if (ranges1.Length > 0)
            {
                ranges0.Add(ranges1[0]);
            }

            for (var i = 1; i < ranges1.Length; i++)
            {
                // A band that overlaps the last band kept is cut to start where that one ends. It
                // is dropped if nothing is left, e.g. [0,50] then [30,40] becomes [50,40] and is
                // dropped.
                if (ranges1[i].StartValue < ranges0[ranges0.Count - 1].FinishValue)
                    ranges1[i].StartValue = ranges0[ranges0.Count - 1].FinishValue;
                if (ranges1[i].FinishValue >= ranges1[i].StartValue)
                    ranges0.Add(ranges1[i]);
            }

            // Fills the gaps between bands with gradients, so colors blend from one band into the
            // next. The first gap starts at min in a fixed blue.
            ranges1 = ranges0.ToArray();
            ranges0.Clear();
            var startValue = min;
            var startColor = Color.FromArgb(255, 108, 156, 220);
            for (var i = 0; i < ranges1.Length; i++)
            {
                if (startValue < ranges1[i].StartValue)
                {
                    ColorInterval rangeEl = new ColorInterval();
                    rangeEl.StartValue = startValue;
                    rangeEl.FinishValue = ranges1[i].StartValue;
                    rangeEl.StartColor = startColor;
                    rangeEl.FinishColor = ranges1[i].StartColor;
                    ranges0.Add(rangeEl);
                }
                ranges0.Add(ranges1[i]);
                startValue = ranges1[i].FinishValue;
                startColor = ranges1[i].FinishColor;
            }
            // Adds a tail from the last band's end to max, fading to a pale blue. When no band
            // survived, nothing is added and the result stays empty.
            if (ranges1.Length > 0 && ranges1[ranges1.Length - 1].FinishValue < max)
            {
                ColorInterval rangeEl = new ColorInterval();
                rangeEl.StartValue = ranges1[ranges1.Length - 1].FinishValue;
                rangeEl.FinishValue = max;
                rangeEl.StartColor = ranges1[ranges1.Length - 1].FinishColor;
                rangeEl.FinishColor = Color.FromArgb(255, 230, 238, 249);
                ranges0.Add(rangeEl);
            }
            ranges1 = ranges0.ToArray();
            ranges0.Clear();
            // Drops zero-width bands, such as a gap whose neighbours touch exactly or a trimmed
            // band that ends where it starts.
            for (var i=0; i<ranges1.Length;i++)
            {
                if (ranges1[i].StartValue!=ranges1[i].FinishValue)
                    ranges0.Add(ranges1[i]);
            }
            return ranges0.ToArray();
        }

        /// <summary>
        /// Shortens a label by dividing by 1000 up to three times and appending K, M or B from
        /// prefix. A multiple of 1000 moves one prefix up and the loop goes on. A multiple of 100
        /// moves one prefix up and stops. Examples: 5000000 gives "5M", 2500 gives "2.5K" and 300
        /// gives "0.3K". Zero stays "0" because the index is stepped back when the quotient drops
        /// below 1. The three-pass limit keeps the index at 2 or below, so 10^12 becomes "1000B".
        /// </summary>
        private string prepareNumber(double value)
        {
            var pfIndex = -1;

            for (var i = 0; i < prefix.Length; i++)
            {
                if ((value % 1000) == 0)
                {
                    pfIndex++;
                    value = value / 1000;
                    if (Math.Abs(value) < 1)
                        pfIndex--;
                    continue;
                }
                else
                    if ((value % 100) == 0)
                    {
                        pfIndex++;
                        value = value / 1000;
                        break;
                    }
            }

            // Formatting uses the current culture's ToString.
            value = Math.Round(value, 3);
            string res;
            if (pfIndex > -1)
                res = value.ToString() + prefix[pfIndex];
            else
                res = value.ToString();

            return res;
        }

        static readonly String prefix = "KMB";

        /// <summary>
        /// Returns a GaugeWidth by GaugeHeight image. The value is first turned into a fraction of
        /// the span and clamped to [0, 1]. A zero span gives 0. Example: value 20, min -50, max 50
        /// gives 0.7.
        /// </summary>
        public Image GetGauge(double value, double min, double max, string gaugeStyle, double sum, bool useCurrencyFormat, FieldHighlightInfo color, out string additionalAttrs, Hashtable chartProperties)
        {
            additionalAttrs = "";
            if(max==min)
            {
                value = 0;
            }
            else
            {
                value = (value - min) / (max - min);
            }
            Color headerColor = AdHocContext.CurrentReportSet.Style.Colors.HeaderColor.Color;
            Color borderColor = AdHocContext.CurrentReportSet.Style.Colors.BorderColor.Color;
            

            Bitmap gaugeImage = new Bitmap(AdHocSettings.GaugeWidth, AdHocSettings.GaugeHeight);
            if (value < 0)
                value = 0;
            if (value > 1)
                value = 1;
            using (Graphics graph = Graphics.FromImage(gaugeImage))
            {
                graph.SmoothingMode = SmoothingMode.HighQuality;
                graph.TextRenderingHint = TextRenderingHint.AntiAlias;

                graph.FillRectangle(Brushes.Transparent, new Rectangle(0, 0, AdHocSettings.GaugeWidth, AdHocSettings.GaugeHeight));
                
                // The advanced layout splits the height into a top strip, the slider band starting
                // at textSize, and the label row at scaleYOffset. Each part is a third of the
                // height. The scale starts leftOffset plus 5% of the width from the left and is
                // 90% of the width minus 20 pixels long.
                if (AdHocSettings.UseAdvancedGauge == true)
                {
                    double markersHeightPercent = 0.33;

                    double sliderSize = AdHocSettings.GaugeHeight * markersHeightPercent;
                    double textSize = AdHocSettings.GaugeHeight * markersHeightPercent;


                    var leftOffset = 10d;
                    var scaleXOffset = leftOffset + AdHocSettings.GaugeWidth * 0.05;
                    var gaugeLength = AdHocSettings.GaugeWidth * 0.9;

                    double scaleWidth = gaugeLength - leftOffset * 2;

                    int scaleYOffset = ((int)textSize + (int)sliderSize);



                    // sliderXOffset and sliderWidth are the start and end of the filled part as
                    // distances along the scale. With non-negative bounds the bar grows from the
                    // left end. With negative bounds it runs from the value to the right end. With
                    // mixed signs it spans between the zero point and the value. Example: -50..50
                    // at fraction 0.7 runs from 0.5 to 0.7 of scaleWidth.
                    double sliderXOffset = 0;
                    double sliderWidth = 0;
                    if (min >= 0 && max >= 0)
                    {
                        sliderXOffset = 0;
                        sliderWidth = scaleWidth * value;
                    }

                    if (min < 0 && max < 0)
                    {
                        sliderXOffset = scaleWidth * value;
                        sliderWidth = scaleWidth;
                    }

                    if (min < 0 && max >= 0)
                    {
                        if (value >= (0 - min) / (max - min))
                        {
                            sliderXOffset = scaleWidth * (0 - min) / (max - min);
                            sliderWidth = scaleWidth * value;
                        }
                        else
                        {
                            sliderXOffset = scaleWidth * value;
                            sliderWidth = scaleWidth * (0 - min) / (max - min);
                        }

                    }
                    // Length of the bar. A near-zero length becomes 1 pixel in its direction, and
                    // exactly zero becomes 0.1, which Math.Ceiling later turns into one pixel, so
                    // the bar stays visible.
                    var sliderWidthDouble = sliderWidth - sliderXOffset;
                    if (Math.Abs(sliderWidthDouble) < 0.001)
                        sliderWidthDouble = Math.Sign(sliderWidthDouble);
                    if (Math.Abs(sliderWidthDouble) < 0.001)
                        sliderWidthDouble = 0.1;
                    // rectWidthOrigin keeps the bar's start within the band bitmap. sliderXOffset
                    // is then shifted into gauge coordinates by the scale's left margin plus one
                    // pixel.
                    var rectWidthOrigin = sliderXOffset;
                    sliderXOffset = sliderXOffset + leftOffset + AdHocSettings.GaugeWidth * 0.05 + 1;

                    var intervals = PrepareColorIntervals(min, max, color);
                    // Without usable highlight bands, the whole scale becomes one dark-to-light
                    // blue gradient.
                    if(intervals.Length==0)
                    {
                        var interval = new ColorInterval();
                        interval.FinishColor = Color.FromArgb(255, 100, 149, 237);
                        interval.FinishValue = max;
                        interval.StartColor = Color.FromArgb(255, 28, 78, 137);
                        interval.StartValue = min;
                        intervals = new ColorInterval[] { interval };
                    }

                    #region Range Rendering
                    // Every band is painted across a scratch bitmap as wide as the whole scale.
                    // Only the slice from rectWidthOrigin, as long as the bar, is copied to the
                    // slider row. This way the bar shows the colors of the values it covers.
                    using (var bmp = new Bitmap((int)Math.Ceiling(scaleWidth), (int)Math.Ceiling(sliderSize)))
                    {
                        using (var flGraph = Graphics.FromImage(bmp))
                        {
                            foreach(var color2 in intervals)
                            {
                                // A zero span would divide by zero in the offsets, so the bitmap
                                // is left blank.
                                if (max == min)
                                    break;
                                var offset=(color2.StartValue-min)*scaleWidth/(max-min);
                                var offset2 = (color2.FinishValue - min) * scaleWidth / (max - min);

                                Rectangle rect5 = new Rectangle((int)Math.Ceiling(offset), 0, (int)Math.Ceiling(offset2-offset), (int)Math.Ceiling(sliderSize));
                                flGraph.FillRectangle(new LinearGradientBrush(rect5, color2.StartColor, color2.FinishColor, 0f), rect5);
                            }
                            

                            Rectangle rect2 = new Rectangle((int)Math.Ceiling(sliderXOffset), (int)Math.Ceiling(textSize), (int)Math.Ceiling(sliderWidthDouble), (int)Math.Ceiling(sliderSize));
                            Rectangle rect3 = new Rectangle((int)Math.Ceiling(rectWidthOrigin), 0, (int)Math.Ceiling(sliderWidthDouble), (int)Math.Ceiling(sliderSize));
                            graph.DrawImage(bmp, rect2, rect3, GraphicsUnit.Pixel);
                        }
                    }
                    #endregion

                    #region Value Indicator Rendering
                    // Draws six major ticks at fifths of the scale, each labelled min plus i times
                    // step. Labels above 100 are rounded to the nearest hundred before shortening.
                    // Example: 0..1234 gives step 246.8, which is rounded to 200 and printed as
                    // "0.2K".
                    var markOffset = scaleWidth / 5;
                    var s = new StringFormat();
                    s.Alignment = StringAlignment.Center;
                    var step = Math.Round((max - min) / 5, 3);
                    for (var i = 0; i <= 5; i++)
                    {
                        Rectangle markRect = new Rectangle((int)Math.Ceiling(scaleXOffset + i * markOffset - 1), (int)Math.Ceiling(textSize - 2), 3, (int)Math.Ceiling(sliderSize + 4));
                        graph.FillRectangle(new SolidBrush(Color.FromArgb(128, 119, 158, 206)), markRect);

                        double stringValue = min + i * step;
                        if (stringValue > 100)
                        {
                            stringValue = (Math.Round(stringValue / 100, 0)) * 100;
                        }
                        var stringToPrint = prepareNumber(stringValue);
                        graph.DrawString(stringToPrint, new Font("Tahoma", (int)sliderSize, GraphicsUnit.Pixel), Brushes.Black,
                            new PointF((float)(scaleXOffset + i * markOffset + 1), scaleYOffset + 1), s);
                    }
                    #endregion

                    #region Populated Marks Rendering
                    // Minor ticks sit at fiftieths of the scale inside the slider band. Every
                    // tenth position is skipped because a major tick is drawn there, which leaves
                    // 40 lines.
                    double spaceMarkOffset = scaleWidth / 50;

                    for (var i = 0; i <= 50; i++)
                    {
                        if (i % 10 != 0)
                            graph.DrawLine(new Pen(Color.FromArgb(128, 179, 187, 192), 1), (int)(scaleXOffset + i * spaceMarkOffset + 2), (int)(textSize + 0.2 * sliderSize), (int)(scaleXOffset + i * spaceMarkOffset + 2), (int)(scaleYOffset - 0.2 * sliderSize));
                    }

                    #endregion
                }
                else
                {
                    // Plain gauge: a bar in the header color spanning the value's fraction of the
                    // full width and the full height.
                    int rectContractWidth = (int)Math.Ceiling(((value) * AdHocSettings.GaugeWidth));

                    graph.FillRectangle(new SolidBrush(headerColor), new Rectangle(0, 0, rectContractWidth, AdHocSettings.GaugeHeight));
                }
            }

            return gaugeImage;
        }
    }
}
