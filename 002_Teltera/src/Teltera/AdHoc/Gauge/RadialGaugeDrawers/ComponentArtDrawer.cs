/*
 * Turns a field's highlight description into an ordered list of colour bands covering a numeric
 * range, for a radial gauge drawer. PrepareColorIntervals builds the list in four passes: it
 * parses bands and resolves relative bounds, sorts them and trims overlaps, fills uncovered
 * stretches with fading gap bands, and drops zero-width bands. GetGauge, the IGaugeDrawer entry
 * point, returns no image and an empty attribute string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Collections;

namespace Teltera.AdHoc.Gauge.RadialGaugeDrawers
{
    /// <summary>
    /// Gauge drawer whose GetGauge produces a null image rather than a rendered gauge.
    /// </summary>
    public class ComponentArtDrawer : IGaugeDrawer
    {
        private readonly int _gaugeWidth;
        private readonly int _gaugeHeight;
        private readonly string _gaugeKind;
        private readonly string _themeKind;

        /// <summary>
        /// Stores the size and the two kind strings exactly as passed, with no range or null
        /// checks.
        /// </summary>
        public ComponentArtDrawer(int width, int height, string gaugeKnd, string themeKnd)
        {
            _gaugeWidth = width;
            _gaugeHeight = height;
            _gaugeKind = gaugeKnd;
            _themeKind = themeKnd;
        }

        /// <summary>
        /// One band of the gauge scale. Bands taken from the description have the same colour at
        /// both ends, while gap bands fade from one colour to another.
        /// </summary>
        private class ColorInterval
        {
            public double StartValue;
            public double FinishValue;
            public Color StartColor;
            public Color FinishColor;
        }

        private static IEnumerable<ColorInterval> PrepareColorIntervals(double min, double max, FieldHighlightInfo color)
        {
            var intervals = new List<ColorInterval>();

            // prepare color intervals
            if (color == null)
                return intervals.ToArray();

            // A null highlight, an empty description or a description that fails to parse all
            // produce an empty band list, not an exception.
            if (string.IsNullOrEmpty(color.HighlightDescription))
                return intervals.ToArray();

            BackgroundColorDescriptionParser.ParsedRangeColorDescriptor[] colorIntervals;

            try
            {
                // Reading the parsed description may throw, so it sits inside the try block and
                // any failure ends the method with no bands.
                colorIntervals = color.ParsedHighlightDescription;
            }
            catch
            {
                return intervals.ToArray();
            }

            foreach (var pair in colorIntervals)
            {
                var colorInterval = new ColorInterval();
                // Entries that are null or lack either bound are skipped, so only fully bounded
                // ranges become bands.
                if (pair != null && pair.Minimum.HasValue && pair.Maximum.HasValue)
                {
                    colorInterval.StartValue = pair.Minimum.Value;
                    // A relative bound is a fraction of the span. For example, with min 10, max 30
                    // and a relative 0.25, the start becomes 10 + 0.25 * 20 = 15.
                    if (pair.Minimum.Type == NumberType.Relative)
                        colorInterval.StartValue = min + colorInterval.StartValue * (max - min);

                    colorInterval.FinishValue = pair.Maximum.Value;
                    if (pair.Maximum.Type == NumberType.Relative)
                        colorInterval.FinishValue = min + colorInterval.FinishValue * (max - min);

                    colorInterval.StartColor = pair.Color;
                    colorInterval.FinishColor = pair.Color;

                    intervals.Add(colorInterval);
                }
            }

            // sort
            {
                var array = intervals.ToArray();

                // Pairwise exchange sort that orders bands by start value. For equal starts, the
                // swap also depends on the first band's finish compared with the second band's
                // start.
                for (var i = 0; i < array.Length - 1; i++)
                {
                    for (var j = i + 1; j < array.Length; j++)
                    {
                        if (array[i].StartValue > array[j].StartValue ||
                            (array[i].StartValue == array[j].StartValue && array[i].FinishValue > array[j].StartValue))
                        {
                            // reverse
                            var tmpSI = array[j];
                            array[j] = array[i];
                            array[i] = tmpSI;
                        }
                    }
                }

                intervals.Clear();

                if (array.Length > 0)
                    intervals.Add(array[0]);
                for (var i = 1; i < array.Length; i++)
                {
                    // Trims overlaps against the last kept band. For example, after [0,50], the
                    // band [40,80] becomes [50,80], while [10,30] becomes [50,30] and is dropped
                    // by the check below.
                    if (array[i].StartValue < intervals[intervals.Count - 1].FinishValue)
                        array[i].StartValue = intervals[intervals.Count - 1].FinishValue;

                    if (array[i].FinishValue >= array[i].StartValue)
                    {
                        intervals.Add(array[i]);
                    }
                }
            }

            // fill spaces
            {
                var array = intervals.ToArray();
                intervals.Clear();

                // Gaps are filled from min upwards. For example, with min 0, max 100 and bands red
                // [20,40] and blue [60,80], the result is: transparent red to red [0,20], red, red
                // to blue [40,60], blue, then blue to transparent blue [80,100].
                var prevValue = min;
                var prevColor = Color.Empty;
                for (var i = 0; i < array.Length; i++)
                {
                    if (prevValue < array[i].StartValue)
                    {
                        var gap = new ColorInterval();
                        gap.StartValue = prevValue;
                        gap.FinishValue = array[i].StartValue;
                        // Only a leading gap still has an empty previous colour, so it fades in
                        // from a fully transparent copy (alpha 0) of the first band's colour.
                        if (prevColor == Color.Empty)
                            prevColor = Color.FromArgb(0, array[i].StartColor);
                        gap.StartColor = prevColor;
                        gap.FinishColor = array[i].StartColor;

                        intervals.Add(gap);
                    }
                    intervals.Add(array[i]);

                    prevValue = array[i].FinishValue;
                    prevColor = array[i].FinishColor;
                }

                // A trailing gap up to max fades out to a transparent copy of the last colour. No
                // gap is added when there are no bands, so an empty input stays empty.
                if (array.Length > 0 && array[array.Length - 1].FinishValue < max)
                {
                    var gap = new ColorInterval();
                    gap.StartValue = array[array.Length - 1].FinishValue;
                    gap.FinishValue = max;
                    gap.StartColor = array[array.Length - 1].FinishColor;
                    gap.FinishColor = Color.FromArgb(0, array[array.Length - 1].FinishColor);

                    intervals.Add(gap);
                }
            }

            // prepare intervals
            {
                var array = intervals.ToArray();
                intervals.Clear();

                for (var i = 0; i < array.Length; i++)
                {
                    // Removes zero-width bands, such as a trimmed band whose finish equals its new
                    // start, which the trimming pass let through.
                    if (array[i].StartValue != array[i].FinishValue)
                    {
                        intervals.Add(array[i]);
                    }
                }
            }

            return intervals.ToArray();
        }

        /// <summary>
        /// Always sets additionalAttrs to an empty string and returns null, whatever the arguments.
        /// </summary>
        public Image GetGauge(double value, double min, double max, string gaugeStyle, double summValues, bool useCurrencyFormat, FieldHighlightInfo color, out string additionalAttrs, Hashtable chartProperties)
        {
            additionalAttrs = "";
            return null;
        }
    }
}
