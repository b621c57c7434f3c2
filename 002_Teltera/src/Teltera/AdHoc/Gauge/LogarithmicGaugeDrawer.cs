/*
 * Renders a horizontal gauge bitmap whose bar length grows with the base-10 logarithm of a value,
 * with decade ticks, minor ticks and K/M/B/T labels. GetGauge lays out the strip from
 * AdHocSettings and works out the decades between min and max. It then asks PrepareColorIntervals
 * for colour bands in strip pixels, passing a closure that maps data values to those pixels. The
 * bands are painted as gradients onto an offscreen strip, and only the slice under the bar is
 * copied onto the gauge, so the bar takes the colours of the scale positions it covers. Negative
 * ranges are drawn either mirrored around a central zero or measured leftward from the right end,
 * and when the advanced gauge setting is off a plain proportional bar is drawn instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Teltera.AdHoc.Gauge
{
    /// <summary>
    /// Holds no fields, so every GetGauge call builds a new bitmap from its arguments and the
    /// global settings alone.
    /// </summary>
    [Serializable]
    public class LogarithmicGaugeDrawer : IGaugeDrawer
    {
        /// <summary>
        /// One horizontal gradient band of the gauge strip, running from StartValue to FinishValue
        /// in strip pixels with its colour fading from StartColor to FinishColor; bands built from
        /// highlight descriptors use one colour at both ends, while gap bands blend their
        /// neighbours.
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
        /// Builds ordered, non-overlapping colour bands covering min to max from the highlight
        /// settings. Missing, empty or unparsable settings return an empty array, which the caller
        /// replaces with a default gradient. Absolute bounds are data values, placed by toPosition.
        /// </summary>
        private ColorInterval[] PrepareColorIntervals(double min, double max, FieldHighlightInfo color, Func<double, double> toPosition)
        {
            List<ColorInterval> intervals = new List<ColorInterval>();

            if (color == null)
            {
                return intervals.ToArray();
            }

            if (string.IsNullOrEmpty(color.HighlightDescription))
            {
                return intervals.ToArray();
            }

            BackgroundColorDescriptionParser.ParsedRangeColorDescriptor[] descriptors;
            // A description whose parsing throws is treated like a missing one, so a bad highlight
            // string falls back to the default gradient instead of failing the render.
            try
            {
                descriptors = color.ParsedHighlightDescription;
            }
            catch
            {
                return intervals.ToArray();
            }

            foreach (BackgroundColorDescriptionParser.ParsedRangeColorDescriptor descriptor in descriptors)
            {
                ColorInterval interval = new ColorInterval();

                // Descriptors missing either bound are skipped. A relative bound is a fraction of
                // the range, so with min 0 and max 200 a relative 0.25 becomes 50; an absolute
                // bound goes through toPosition, whose result is overwritten when the bound is
                // relative.
                if (descriptor != null && descriptor.Minimum.HasValue && descriptor.Maximum.HasValue)
                {
                    interval.StartValue = toPosition(descriptor.Minimum.Value);
                    if (descriptor.Minimum.Type == NumberType.Relative)
                    {
                        interval.StartValue = min + descriptor.Minimum.Value * (max - min);
                    }
                    interval.FinishValue = toPosition(descriptor.Maximum.Value);
                    if (descriptor.Maximum.Type == NumberType.Relative)
                    {
                        interval.FinishValue = min + descriptor.Maximum.Value * (max - min);
                    }
                    interval.StartColor = descriptor.Color;
                    interval.FinishColor = descriptor.Color;

                    intervals.Add(interval);
                }
            }

            ColorInterval[] intervalArray = intervals.ToArray();

            // Sort intervals
            for (int i = 0; i < intervalArray.Length - 1; i++)
            {
                for (int j = i + 1; j < intervalArray.Length; j++)
                {
                    // Exchange sort into ascending StartValue order, so the overlap pass below
                    // only has to compare each band with the last one kept.
                    if (intervalArray[i].StartValue > intervalArray[j].StartValue
                        || intervalArray[i].StartValue == intervalArray[j].StartValue && intervalArray[i].FinishValue > intervalArray[j].StartValue)
                    {
                        ColorInterval tmp = intervalArray[j];
                        intervalArray[j] = intervalArray[i];
                        intervalArray[i] = tmp;
                    }
                }
            }

            // Remove overlaps
            intervals.Clear();
            // The first band in start order is kept unchanged, and each later band is measured
            // against the last one kept.
            if (intervalArray.Length > 0)
            {
                intervals.Add(intervalArray[0]);

            }
            for (int i = 1; i < intervalArray.Length; i++)
            {
                // An interval overlapping the last one kept is trimmed to start where that one
                // ends; it is dropped if trimming leaves it reversed.
                if (intervalArray[i].StartValue < intervals[intervals.Count - 1].FinishValue)
                {
                    intervalArray[i].StartValue = intervals[intervals.Count - 1].FinishValue;
                }
                // A band whose start equals its finish passes here and is only removed by the
                // zero-width pass at the end.
                if (intervalArray[i].FinishValue >= intervalArray[i].StartValue)
                {
                    intervals.Add(intervalArray[i]);
                }
            }

            // Fill gaps
            intervalArray = intervals.ToArray();
            intervals.Clear();
            // value tracks where the last band ended and color2 its closing colour, and a leading
            // gap starts at min in a fixed blue. With min 0, max 200 and bands red 20–50 and green
            // 80–100, the gaps become 0–20 blue to red, 50–80 red to green, then 100–200 green to
            // a pale end colour.
            double value = min;
            Color color2 = Color.FromArgb(255, 108, 156, 220);
            for (int i = 0; i < intervalArray.Length; i++)
            {
                if (value < intervalArray[i].StartValue)
                {
                    ColorInterval interval = new ColorInterval();
                    interval.StartValue = value;
                    interval.FinishValue = intervalArray[i].StartValue;
                    interval.StartColor = color2;
                    interval.FinishColor = intervalArray[i].StartColor;
                    intervals.Add(interval);
                }
                intervals.Add(intervalArray[i]);
                value = intervalArray[i].FinishValue;
                color2 = intervalArray[i].FinishColor;
            }
            // The trailing gap fades the last band's colour to a pale fixed colour up to max; with
            // no bands at all nothing is added, so the caller still gets an empty array.
            if (intervalArray.Length > 0 && intervalArray[intervalArray.Length - 1].FinishValue < max)
            {
                ColorInterval interval = new ColorInterval();
                interval.StartValue = intervalArray[intervalArray.Length - 1].FinishValue;
                interval.FinishValue = max;
                interval.StartColor = intervalArray[intervalArray.Length - 1].FinishColor;
                interval.FinishColor = Color.FromArgb(255, 230, 238, 249);
                intervals.Add(interval);
            }

            // Remove intervals with zero width
            intervalArray = intervals.ToArray();
            intervals.Clear();
            for (int i = 0; i < intervalArray.Length; i++)
            {
                // Bands emptied by trimming, and bands from descriptors whose two bounds coincide,
                // are dropped here so no zero-width rectangle is painted.
                if (intervalArray[i].StartValue != intervalArray[i].FinishValue)
                {
                    intervals.Add(intervalArray[i]);
                }
            }

            return intervals.ToArray();
        }

        #region IGaugeDrawer Members

        /// <summary>
        /// Returns a new bitmap of the configured gauge size for the caller to own, and
        /// additionalAttrs is always set to an empty string. In advanced mode value is placed on a
        /// log scale between min and max; otherwise it is treated as a fraction of the gauge width.
        /// </summary>
        public Image GetGauge(double value, double min, double max, string gaugeStyle, double sum, bool useCurrencyFormat, FieldHighlightInfo color, out string additionalAttrs, Hashtable chartProperties)
        {
            additionalAttrs = "";

            // A negative min means the range crosses zero, so both ends become magnitudes and the
            // scale is mirrored around a central zero. A negative max means the whole range is
            // negative: the mirrored flag is cleared and the magnitudes are swapped if needed, so
            // min -1000 and max -10 give a 10 to 1000 scale drawn leftward.
            bool isNegative = false;
            bool onlyNegative = false;
            if (min < 0)
            {
                isNegative = true;
                min = Math.Abs(min);
            }
            if (max < 0)
            {
                onlyNegative = true;
                isNegative = false;
                max = Math.Abs(max);
                if (min > max)
                {
                    double swap = min;
                    min = max;
                    max = swap;
                }
            }

            Bitmap bmp = new Bitmap(AdHocSettings.GaugeWidth, AdHocSettings.GaugeHeight);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                g.FillRectangle(Brushes.Transparent, new Rectangle(0, 0, AdHocSettings.GaugeWidth, AdHocSettings.GaugeHeight));
                if (AdHocSettings.UseAdvancedGauge == true)
                {
                    StringFormat sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    // The bar occupies the middle third of the height, labels sit just below it at
                    // scaleY, and the strip spans 90% of the width less a 10-pixel margin each
                    // side; in the mixed-sign layout each side of zero gets half that width.
                    double scaleMargin = 10;
                    double gaugeHeight = AdHocSettings.GaugeHeight * 0.33;
                    double gaugeY = AdHocSettings.GaugeHeight * 0.33;
                    int scaleY = (int)gaugeY + (int)gaugeHeight;
                    double gaugeX = AdHocSettings.GaugeWidth * 0.05 + scaleMargin;
                    double gaugeWidth = AdHocSettings.GaugeWidth * 0.9 - scaleMargin * 2;
                    if (isNegative == true)
                    {
                        gaugeWidth /= 2;
                    }
                    int separatorCount = 1;
                    double tmp = min;
                    // Counts decade ticks: with min 10 and max 1000, tmp goes 10, 100, 1000 and
                    // separatorCount ends at 3, giving two decades. The 0.999 factor keeps
                    // rounding error from adding an extra decade. A min of zero or below never
                    // grows, so the loop stops at once in that case.
                    while(tmp > 0 && tmp < max * 0.999)
                    {
                        tmp *= 10;
                        separatorCount++;
                    }
                    // Each decade gets an equal share of the strip, so with gaugeWidth 200 and
                    // separatorCount 3 a decade is 100 pixels.
                    double separatorWidth = gaugeWidth / (separatorCount - 1);
                    // The bar length is the value's decade distance from min: with min 10 and
                    // separatorWidth 100, a value of 100 gives 100 pixels and 50 gives about 70.
                    // The magnitude is used so negative values measure the same way, and any
                    // result under 0.1 pixels, such as for a value at or below min, is raised to
                    // 0.1.
                    double cutWidth = separatorWidth * (Math.Log(Math.Abs(value), 10) - Math.Log(min, 10));
                    if(cutWidth < 0.1)
                    {
                        cutWidth = 0.1;
                    }

                    // barBeginX is where the bar starts within the strip: at the left edge for an
                    // all-positive range, ending at the right edge for an all-negative one, and
                    // for a mixed range starting at the centre and growing right for values of
                    // zero or more, or ending at the centre and growing left for negative values.
                    double barBeginX = 0;
                    if (isNegative == false)
                    {
                        if (onlyNegative == false)
                        {
                            barBeginX = 0;
                        }
                        else
                        {
                            barBeginX = gaugeWidth - cutWidth;
                        }
                    }
                    else
                    {
                        if (value >= 0)
                        {
                            barBeginX = gaugeWidth;
                        }
                        else
                        {
                            barBeginX = gaugeWidth - cutWidth;
                        }
                    }
                    Rectangle rect;

                    // preparing color intervals; an absolute bound is measured on the log scale
                    // like the bar, and placed from the same edge or centre as a bar of that value
                    Func<double, double> toPosition = bound =>
                    {
                        double boundWidth = Math.Max(0, separatorWidth * (Math.Log(Math.Abs(bound), 10) - Math.Log(min, 10)));
                        return onlyNegative ? gaugeWidth - boundWidth : isNegative ? gaugeWidth + (bound < 0 ? -boundWidth : boundWidth) : boundWidth;
                    };
                    // The band range is the whole strip in pixels, twice gaugeWidth when mirrored,
                    // so relative bounds are fractions of the full strip and absolute bounds
                    // arrive already converted by toPosition.
                    ColorInterval[] intervals = PrepareColorIntervals(0, (isNegative ? 2 : 1) * gaugeWidth, color, toPosition);

                    // if no color intervals are specified draw a default interval
                    if(intervals.Length == 0)
                    {
                        ColorInterval autoInterval = new ColorInterval();
                        autoInterval.FinishColor = Color.FromArgb(255, 100, 149, 237);
                        autoInterval.FinishValue = (isNegative ? 2 : 1) * gaugeWidth;
                        autoInterval.StartColor = Color.FromArgb(255, 28, 78, 137);
                        autoInterval.StartValue = 0;
                        intervals = new ColorInterval[] { autoInterval };
                    }

                    // drawing gauge with colors
                    using (Image img = new Bitmap((int)Math.Ceiling((isNegative ? 2 : 1) * gaugeWidth), (int)Math.Ceiling(gaugeHeight)))
                    {
                        // The full strip is painted offscreen with each band as a left-to-right
                        // gradient over its own rectangle. Then only the slice from barBeginX of
                        // cutWidth pixels is copied to the gauge at gaugeX, so a bar shows the
                        // colours of the stretch of scale it covers rather than the whole gradient
                        // squeezed into its length.
                        using (Graphics igraphics = Graphics.FromImage(img))
                        {
                            foreach (ColorInterval interval in intervals)
                            {
                                rect = new Rectangle((int)Math.Ceiling(interval.StartValue), 0, (int)Math.Ceiling(interval.FinishValue - interval.StartValue), (int)Math.Ceiling(gaugeHeight));
                                igraphics.FillRectangle(new LinearGradientBrush(rect, interval.StartColor, interval.FinishColor, 0f), rect);
                            }
                            // The copied bar is shifted one pixel right when it grows rightward
                            // and one pixel left in the all-negative layout; a negative bar in the
                            // mixed layout is not shifted.
                            int fixX = 0;
                            if (isNegative == false)
                            {
                                if (onlyNegative == false)
                                {
                                    fixX = 1;
                                }
                                else
                                {
                                    fixX = -1;
                                }
                            }
                            else
                            {
                                if (value >= 0)
                                {
                                    fixX = 1;
                                }
                            }
                            Rectangle targetRect = new Rectangle((int)Math.Ceiling(barBeginX + gaugeX + fixX), (int)Math.Ceiling(gaugeY), (int)Math.Ceiling(cutWidth), (int)Math.Ceiling(gaugeHeight));
                            Rectangle sourceRect = new Rectangle((int)Math.Ceiling(barBeginX), 0, (int)Math.Ceiling(cutWidth), (int)Math.Ceiling(gaugeHeight));
                            g.DrawImage(img, targetRect, sourceRect, GraphicsUnit.Pixel);
                        }
                    }


                    // Tick i sits i decades from the origin and is labelled min times 10 to the
                    // power i. In the mixed layout the origin is the centre, labelled 0 with its
                    // own tick, so the loop starts at 1 and currentValue is advanced one decade
                    // beforehand.
                    double scaleBeginX = 0;
                    double currentValue = min;
                    if (isNegative == true)
                    {
                        scaleBeginX = gaugeWidth;
                        currentValue *= 10;

                        rect = new Rectangle((int)Math.Ceiling(gaugeX + scaleBeginX - 1), (int)Math.Ceiling(gaugeY - 2), 3, (int)Math.Ceiling(gaugeHeight + 4));
                        g.FillRectangle(new SolidBrush(Color.FromArgb(128, 119, 158, 206)), rect);
                        g.DrawString("0", new Font("Tahoma", (int)gaugeHeight, GraphicsUnit.Pixel), Brushes.Black, new PointF((float)(gaugeX + scaleBeginX + 1), (float)(scaleY + 1)), sf);
                    }
                    // For min 10 and max 1000 the ticks are labelled 10, 100 and 1000; in the
                    // mixed layout 100 and 1000 appear on the right with -100 and -1000 mirrored
                    // on the left.
                    for (int i = (isNegative ? 1 : 0); i < separatorCount; i++)
                    {
                        if (onlyNegative == false)
                        {
                            rect = new Rectangle((int)Math.Ceiling(gaugeX + scaleBeginX + i * separatorWidth - 1), (int)Math.Ceiling(gaugeY - 2), 3, (int)Math.Ceiling(gaugeHeight + 4));
                            g.FillRectangle(new SolidBrush(Color.FromArgb(128, 119, 158, 206)), rect);
                            if (isNegative == true)
                            {
                                rect = new Rectangle((int)Math.Ceiling(gaugeX + scaleBeginX - i * separatorWidth - 1), (int)Math.Ceiling(gaugeY - 2), 3, (int)Math.Ceiling(gaugeHeight + 4));
                                g.FillRectangle(new SolidBrush(Color.FromArgb(128, 119, 158, 206)), rect);
                            }
                        }
                        else
                        {
                            // In the all-negative layout positions are measured leftward from the
                            // strip's right end, and the 3-pixel tick is drawn just left of its
                            // position instead of centred on it.
                            rect = new Rectangle((int)Math.Ceiling(gaugeX + gaugeWidth - (scaleBeginX + i * separatorWidth) - 3), (int)Math.Ceiling(gaugeY - 2), 3, (int)Math.Ceiling(gaugeHeight + 4));
                            g.FillRectangle(new SolidBrush(Color.FromArgb(128, 119, 158, 206)), rect);
                        }
                        
                        string s;

                        // Labels of 1000 or more are divided down and rounded to a whole number
                        // with a suffix, so 25000 becomes 25K and 3000000 becomes 3M.
                        if (Math.Abs(currentValue) < 1000)
                        {
                            s = currentValue.ToString();
                        }
                        else if (Math.Abs(currentValue) < 1000000)
                        {
                            int value2 = (int)Math.Round(currentValue / 1000);
                            s = value2.ToString() + "K";
                        }
                        else if (Math.Abs(currentValue) < 1000000000)
                        {
                            int value2 = (int)Math.Round(currentValue / 1000000);
                            s = value2.ToString() + "M";
                        }
                        else if (Math.Abs(currentValue) < 1000000000000)
                        {
                            int value2 = (int)Math.Round(currentValue / 1000000000);
                            s = value2.ToString() + "B";
                        }
                        else
                        {
                            int value2 = (int)Math.Round(currentValue / 1000000000000);
                            s = value2.ToString() + "T";
                        }

                        if (onlyNegative == false)
                        {
                            // The StringFormat centres each label on its tick, one pixel below the
                            // bar, in a font as many pixels high as the bar.
                            g.DrawString(s, new Font("Tahoma", (int)gaugeHeight, GraphicsUnit.Pixel), Brushes.Black, new PointF((float)(gaugeX + scaleBeginX + i * separatorWidth + 1), (float)(scaleY + 1)), sf);
                            if (isNegative == true && i > 0)
                            {
                                g.DrawString("-" + s, new Font("Tahoma", (int)gaugeHeight, GraphicsUnit.Pixel), Brushes.Black, new PointF((float)(gaugeX + scaleBeginX - i * separatorWidth + 1), (float)(scaleY + 1)), sf);
                            }
                        }
                        else
                        {
                            g.DrawString("-" + s, new Font("Tahoma", (int)gaugeHeight, GraphicsUnit.Pixel), Brushes.Black, new PointF((float)(gaugeX + gaugeWidth - (scaleBeginX + i * separatorWidth) + 1), (float)(scaleY + 1)), sf);
                        }

                        if(i > 0)
                        {
                            // Minor ticks fill the decade just ended at multiples 2 to 9 of its
                            // start, so for the tick labelled 100 they fall at 20, 30 and so on up
                            // to 90. Each is placed by the same log formula as the bar and spans
                            // the middle 60% of the bar's height.
                            double minorValue = currentValue / 10;
                            double minorTmp = minorValue;
                            for (int j = 1; j <= 8; j++)
                            {
                                minorTmp += minorValue;
                                if(onlyNegative == false)
                                {
                                    g.DrawLine(new Pen(Color.FromArgb(128, 179, 187, 192), 1), (int)(gaugeX + scaleBeginX + separatorWidth * (Math.Log(minorTmp, 10) - Math.Log(min, 10))), (int)(gaugeY + 0.2 * gaugeHeight), (int)(gaugeX + scaleBeginX + separatorWidth * (Math.Log(minorTmp, 10) - Math.Log(min, 10))), (int)(scaleY - 0.2 * gaugeHeight));
                                    if (isNegative == true)
                                    {
                                        g.DrawLine(new Pen(Color.FromArgb(128, 179, 187, 192), 1), (int)(gaugeX + scaleBeginX - separatorWidth * (Math.Log(minorTmp, 10) - Math.Log(min, 10))), (int)(gaugeY + 0.2 * gaugeHeight), (int)(gaugeX + scaleBeginX - separatorWidth * (Math.Log(minorTmp, 10) - Math.Log(min, 10))), (int)(scaleY - 0.2 * gaugeHeight));
                                    }
                                }
                                else
                                {
                                    g.DrawLine(new Pen(Color.FromArgb(128, 179, 187, 192), 1), (int)(gaugeX + gaugeWidth - (scaleBeginX + separatorWidth * (Math.Log(minorTmp, 10) - Math.Log(min, 10)))), (int)(gaugeY + 0.2 * gaugeHeight), (int)(gaugeX + gaugeWidth - (scaleBeginX + separatorWidth * (Math.Log(minorTmp, 10) - Math.Log(min, 10)))), (int)(scaleY - 0.2 * gaugeHeight));
                                }
                            }
                        }
                        currentValue *= 10;
                    }
                }
                else
                {
                    // In plain mode value is a fraction of the full bitmap width, so 0.5 on a
                    // 200-pixel gauge fills 100 pixels in the report's header colour; min, max and
                    // the colour bands play no part.
                    int gaugeValue = (int)Math.Ceiling(value * AdHocSettings.GaugeWidth);
                    g.FillRectangle(new SolidBrush(AdHocContext.CurrentReportSet.Style.Colors.HeaderColor.Color), new Rectangle(0, 0, gaugeValue, AdHocSettings.GaugeHeight));
                }
            }
            // Only the Graphics used for drawing is released here; the bitmap itself goes back to
            // the caller undisposed.
            return bmp;
        }

        #endregion
    }
}
