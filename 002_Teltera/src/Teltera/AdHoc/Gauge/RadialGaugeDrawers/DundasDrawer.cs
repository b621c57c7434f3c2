/*
 * Builds a half-circle gauge image for one value with the gauge control library and returns it as
 * a bitmap, along with attribute text describing the value. The request parameters and browser
 * decide whether the image is final or a static frame. If it is final, the needle and a text label
 * are drawn in and the attribute text is blanked. Otherwise the needle is hidden and the
 * attributes carry the value, bounds and formatted text. Optional KPI low and high thresholds from
 * the chart properties add a coloured band, a red zone and two marker pointers, all kept within
 * the scale's minimum and maximum.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using Dundas.Gauges.WebControl;
using Teltera.AdHoc.Gauge;

namespace Teltera.AdHoc.Gauge.RadialGaugeDrawers
{
    /// <summary>
    /// Gauge drawer holding no fields, so each call builds a fresh gauge container and shares no
    /// state with other calls.
    /// </summary>
    [Serializable]
    public class DundasDrawer : IGaugeDrawer
    {
        /// <summary>
        /// Uses value, min, max, sum and useCurrencyFormat plus the KPILow, KPIHigh, RedValue and
        /// GaugeValueFormatString entries of chartProperties. It needs a live HttpContext, because
        /// it reads request parameters and browser data.
        /// </summary>
        public System.Drawing.Image GetGauge(double value, double min, double max, string gaugeStyle, double sum, bool useCurrencyFormat, FieldHighlightInfo color, out string additionalAttrs, Hashtable chartProperties)
        {
            // True means a finished picture: needle shown, value label drawn and additionalAttrs
            // emptied. Any one of the four checks below can set it, and none clears it.
            var isImmediateRender = false;
            string output = HttpContext.Current.Request.Params["output"];
            if (!string.IsNullOrEmpty(output))
            {
                output = output.ToLowerInvariant();
                // Any explicit output other than html or htm, compared case-insensitively, counts
                // as a final render. For example, output=PDF sets the flag.
                if (output != "html" && output != "htm") isImmediateRender = true;
            }
            string printMode = HttpContext.Current.Request.Params["print"];
            if (!string.IsNullOrEmpty(printMode) && printMode == "1") isImmediateRender = true;
            string thumbnailGenerationRequest = HttpContext.Current.Request.Params["thumbnailGenerationRequest"];
            if (!string.IsNullOrEmpty(thumbnailGenerationRequest) && thumbnailGenerationRequest == "1") isImmediateRender = true;

            // Internet Explorer below version 9 always gets the finished image.
            if (HttpContext.Current.Request.Browser.Browser == "IE" && HttpContext.Current.Request.Browser.MajorVersion < 9) isImmediateRender = true;

            int radius = AdHocSettings.DashboardGaugeWidth;
            // True for every RedValue except "Low", including a missing key (the Hashtable gives
            // null) and "High". It picks which end gets the red zone and which way the alpha
            // gradients and marker colours run.
            var isRedLow = (chartProperties["RedValue"] as string) != "Low";

            GaugeContainer gaugeContainer = new GaugeContainer();
            gaugeContainer.RenderType = RenderType.ImageTag;
            gaugeContainer.Width = AdHocSettings.DashboardGaugeWidth;
            gaugeContainer.Height = AdHocSettings.DashboardGaugeWidth;

            CircularGauge circularGauge1 = gaugeContainer.CircularGauges.Add("CircularGauge1");
            // Integer division: a width setting of 300 gives a gauge size of 150.
            circularGauge1.Size.Width = radius/2;
            circularGauge1.Size.Height = radius/2;

            #region Scale labels formatting
            // The larger magnitude of min and max picks the scale label suffix. Each division by
            // 1000 moves one step along K, M, B, T, and the steps stop at T.
            double tmp = Math.Abs(min);
            if (tmp < Math.Abs(max)) tmp = Math.Abs(max);
            string labelValueFormat = "";
            while (tmp > 1000)
            {
                tmp /= 1000;
                // Example: max 2,500,000 goes to 2500 and "0,K", then to 2.5 and "0,,M". Each
                // comma before the end divides by 1000, so 2,000,000 shows as 2M. A magnitude of
                // exactly 1000 keeps the empty format, because the test is strictly greater than.
                if (labelValueFormat == "") labelValueFormat = "0,K";
                else if (labelValueFormat == "0,K") labelValueFormat = "0,,M";
                else if (labelValueFormat == "0,,M") labelValueFormat = "0,,,B";
                else if (labelValueFormat == "0,,,B") labelValueFormat = "0,,,,T";
            }
            circularGauge1.Scales["Default"].LabelStyle.FormatString = labelValueFormat;
            #endregion

            circularGauge1.Scales["Default"].Maximum = max;
            circularGauge1.Scales["Default"].Minimum = min;

            // Together with the sweep, this limits the scale to a 180-degree arc.
            circularGauge1.Scales["Default"].StartAngle = 90;
            circularGauge1.Scales["Default"].SweepAngle = 180;

            circularGauge1.Pointers["Default"].Value = value;

            #region gauge value label
            string formattedValue;
            IFormatter formatter = null;
            // The default text is currency with two decimals, or a number with an optional second
            // line for the percentage of sum. For example, value 25 and sum 200 give "25.00" and
            // "12.50%" under N formatting.
            formattedValue = useCurrencyFormat ? Math.Round(value, 3).ToString("C2") : Math.Round(value, 3).ToString("N") + (AdHocSettings.ShowGaugePercentage ? "\r\n" + Math.Round(100 * value / sum, 3).ToString("N") + "%" : "");
            // A named format applies only when the currency format is off. When it applies, it
            // replaces the default text.
            if (!useCurrencyFormat && chartProperties.ContainsKey("GaugeValueFormatString") && chartProperties["GaugeValueFormatString"] != null)
            {
                string formatName = chartProperties["GaugeValueFormatString"].ToString();
                if (!string.IsNullOrEmpty(formatName))
                {
                    var format = AdHocSettings.Formats.Get(formatName);
                    if (format != null)
                    {
                        IFormatter[] formatters = AdHocSettings.Formats.Get(formatName).CreateFormatters();
                        if (formatters.Length > 0)
                        {
                            // Only the first formatter the format creates is used. If the format
                            // is unknown or creates none, formatter stays null and is still passed
                            // on.
                            formatter = formatters[0];
                        }
                    }

                    object resVal = FormatUtility.FormatValue(value, sum, formatter);
                    // A null result from the formatter becomes an empty label, not the default
                    // text.
                    formattedValue = resVal == null ? "" : resVal.ToString();

                    if (format is SimpleFormat)
                    {
                        // A simple format also drives the scale labels, replacing the K/M suffix
                        // chosen earlier. "{0:N0}" becomes "N0" once the braces and prefix are
                        // removed.
                        circularGauge1.Scales["Default"].LabelStyle.FormatString = ((SimpleFormat)format).FormatString.Replace("{0:", "").Replace("}", "");
                    }
                }
            }

            // f2 gives two decimals. Min and max are read back from the scale so the attributes
            // match what was set on it.
            additionalAttrs = string.Format("dynamicGauge='1' currentValue='{0:f2}' minValue='{1:f2}' maxValue='{2:f2}' formattedCurrentValue='{3}'",
                value, circularGauge1.Scales["Default"].Minimum, circularGauge1.Scales["Default"].Maximum, formattedValue);

            if (AdHocSettings.ShowGaugePercentage) additionalAttrs += (" percentageValue='") + Math.Round(100 * value / sum, 3).ToString("N") + "%" + "'";

            if (isImmediateRender)
            {
                // A finished image carries its own value label, so no attributes are passed back.
                additionalAttrs = "";

                StateIndicator stateIndicator1 = gaugeContainer.StateIndicators.Add("label");
                stateIndicator1.Text = formattedValue;
                stateIndicator1.IndicatorStyle = StateIndicatorStyle.Shape1;
                stateIndicator1.FillColor = Color.Black;
                stateIndicator1.Location.X = radius / 6;
                stateIndicator1.Location.Y = radius / 2.5f;
                stateIndicator1.Size.Width = radius / 6;
                // Positions are fractions of the gauge width. With width 300 the label sits at 50,
                // 120, is 50 wide, and is 17 high, or 35 with the percentage line (600/17 in
                // integer maths).
                stateIndicator1.Size.Height = ((AdHocSettings.ShowGaugePercentage ? 2 : 1) * radius / 17);
            }
            #endregion

            circularGauge1.PivotPoint.Y = 60;

            circularGauge1.Pointers[0].Type = CircularPointerType.Needle;
            circularGauge1.Pointers[0].Width = 21;
            circularGauge1.Pointers[0].FillColor = Color.White;
            circularGauge1.Pointers[0].FillGradientEndColor = Color.FromArgb(0xff, 0x5f, 0x8b, 0xb4);
            circularGauge1.Pointers[0].FillGradientType = GradientType.Center;
            circularGauge1.Pointers[0].CapVisible = true;
            circularGauge1.Pointers[0].CapOnTop = true;
            circularGauge1.Pointers[0].CapWidth = 29;
            circularGauge1.Pointers[0].CapStyle = CapStyle.Pointed;
            circularGauge1.Pointers[0].CapFillColor = Color.White;
            circularGauge1.Pointers[0].CapFillGradientEndColor = Color.FromArgb(0xff, 0x6a, 0x79, 0x83);
            circularGauge1.Pointers[0].CapFillGradientType = GradientType.DiagonalRight;
            circularGauge1.Pointers[0].BorderColor = Color.FromArgb(0xff, 0x6a, 0x79, 0x83);
            circularGauge1.Pointers[0].BorderWidth = 1;
            circularGauge1.Pointers[0].BorderStyle = GaugeDashStyle.Solid;
            circularGauge1.Pointers[0].ShadowOffset = 0.0f;
            // The needle stays hidden unless the image is final. A non-final frame shows only the
            // dial, and its value goes out through additionalAttrs.
            circularGauge1.Pointers[0].Visible = false;

            if (isImmediateRender)
            {
                circularGauge1.Pointers[0].Visible = true;
            }
            circularGauge1.BackFrame.FrameColor = Color.FromArgb(0xff, 0x5f, 0x8b, 0xb4);
            circularGauge1.BackFrame.FrameGradientEndColor = Color.FromArgb(0xff, 0xc9, 0xd8, 0xe6);
            circularGauge1.BackFrame.FrameGradientType = GradientType.HorizontalCenter;
            circularGauge1.BackFrame.FrameStyle = BackFrameStyle.Simple;
            circularGauge1.BackFrame.FrameWidth = 10f;
            circularGauge1.BackFrame.BackColor = Color.White;
            circularGauge1.BackFrame.BackGradientEndColor = Color.FromArgb(0xff, 0xe7, 0xf1, 0xfc);
            circularGauge1.BackFrame.BackGradientType = GradientType.Center;
            circularGauge1.BackFrame.FrameShape = BackFrameShape.AutoShape;

            circularGauge1.Scales["Default"].Width = 10;
            circularGauge1.Scales["Default"].FillColor = Color.Transparent;
            circularGauge1.Scales["Default"].FillGradientType = GradientType.None;
            circularGauge1.Scales["Default"].BorderColor = Color.Gray;
            circularGauge1.Scales["Default"].BorderWidth = 1;
            circularGauge1.Scales["Default"].BorderStyle = GaugeDashStyle.Solid;

            circularGauge1.Scales["Default"].MinorTickMark.Width = 0.5f;
            circularGauge1.Scales["Default"].MinorTickMark.Length = 4;
            circularGauge1.Scales["Default"].MinorTickMark.Placement = Placement.Outside;
            // Tick spacing comes from max alone, not from max minus min. For example, max 100
            // gives major ticks every 25 and minor ticks every 100/12.
            circularGauge1.Scales["Default"].MinorTickMark.Interval = max / 12;

            circularGauge1.Scales["Default"].MajorTickMark.Width = 1;
            circularGauge1.Scales["Default"].MajorTickMark.Length = 8;
            circularGauge1.Scales["Default"].MajorTickMark.Placement = Placement.Outside;
            circularGauge1.Scales["Default"].MajorTickMark.Interval = max / 4;

            // The built-in range is a plain band drawn across the whole scale, under any KPI bands
            // added later.
            var gaugeRangeBlue = circularGauge1.Ranges["Default"];
            gaugeRangeBlue.Visible = true;
            gaugeRangeBlue.FillColor = Color.White;
            gaugeRangeBlue.FillGradientType = RangeGradientType.None;
            gaugeRangeBlue.StartValue = circularGauge1.Scales["Default"].Minimum;
            gaugeRangeBlue.EndValue = circularGauge1.Scales["Default"].Maximum;
            gaugeRangeBlue.BorderStyle = GaugeDashStyle.NotSet;
            gaugeRangeBlue.StartWidth = 10;
            gaugeRangeBlue.EndWidth = gaugeRangeBlue.StartWidth;
            gaugeRangeBlue.DistanceFromScale = 0;
            gaugeRangeBlue.Placement = Placement.Outside;
            gaugeRangeBlue.BorderWidth = 1;
            gaugeRangeBlue.BorderColor = Color.Gray;
            gaugeRangeBlue.BorderStyle = GaugeDashStyle.Solid;

            // MaxValue for low and MinValue for high mark a threshold as absent. A failed parse
            // resets to the marker because TryParse leaves zero.
            double kpiLow = double.MaxValue, kpiHigh = double.MinValue;
            if (chartProperties.ContainsKey("KPILow") && !double.TryParse(chartProperties["KPILow"] as string, out kpiLow)) kpiLow = double.MaxValue;
            if (chartProperties.ContainsKey("KPIHigh") && !double.TryParse(chartProperties["KPIHigh"] as string, out kpiHigh)) kpiHigh = double.MinValue;

            // Present thresholds are clamped into the scale. With min 0 and max 100, KPILow "-10"
            // becomes 0 and KPIHigh "150" becomes 100. The absent markers are left untouched so
            // the checks below still recognise them.
            if (kpiLow != double.MaxValue) if (kpiLow < circularGauge1.Scales["Default"].Minimum) kpiLow = circularGauge1.Scales["Default"].Minimum;
            if (kpiLow != double.MaxValue) if (kpiLow > circularGauge1.Scales["Default"].Maximum) kpiLow = circularGauge1.Scales["Default"].Maximum;
            if (kpiHigh != double.MinValue) if (kpiHigh < circularGauge1.Scales["Default"].Minimum) kpiHigh = circularGauge1.Scales["Default"].Minimum;
            if (kpiHigh != double.MinValue) if (kpiHigh > circularGauge1.Scales["Default"].Maximum) kpiHigh = circularGauge1.Scales["Default"].Maximum;

            // Needs both thresholds present and low below high, because an absent low (MaxValue)
            // or high (MinValue) always fails this test.
            if (kpiLow < kpiHigh)
            {
                var gaugeRangeBlueKpi = circularGauge1.Ranges.Add("Blue");
                gaugeRangeBlueKpi.ScaleName = "Default";
                gaugeRangeBlueKpi.Visible = true;
                // Alpha runs 50 to 200 left to right when isRedLow is true and 200 to 50
                // otherwise, so the band fades in the same direction as the red zone.
                gaugeRangeBlueKpi.FillColor = Color.FromArgb(isRedLow ? 50 : 200, 15, 116, 160);
                gaugeRangeBlueKpi.FillGradientEndColor = Color.FromArgb(isRedLow ? 200 : 50, 15, 116, 160);
                gaugeRangeBlueKpi.FillGradientType = RangeGradientType.LeftRight;
                gaugeRangeBlueKpi.StartValue = kpiLow;
                gaugeRangeBlueKpi.EndValue = kpiHigh;
                gaugeRangeBlueKpi.BorderStyle = GaugeDashStyle.NotSet;
                gaugeRangeBlueKpi.StartWidth = 4;
                gaugeRangeBlueKpi.EndWidth = gaugeRangeBlueKpi.StartWidth;
                gaugeRangeBlueKpi.DistanceFromScale = 0;
                gaugeRangeBlueKpi.Placement = Placement.Outside;
                gaugeRangeBlueKpi.BorderWidth = 1;
                gaugeRangeBlueKpi.BorderColor = Color.Gray;
                gaugeRangeBlueKpi.BorderStyle = GaugeDashStyle.Solid;
            }

            if (chartProperties["RedValue"] as string == "Low" || chartProperties["RedValue"] as string == "High")
            {
                // "High" sets isRedLow, so red runs from kpiHigh to max. "Low" runs red from min
                // to kpiLow. With min 0, max 100, low 30 and high 70, "High" gives 70–100 and
                // "Low" gives 0–30.
                var kpiRedFrom = isRedLow ? kpiHigh : circularGauge1.Scales["Default"].Minimum;
                var kpiRedTo = isRedLow ? circularGauge1.Scales["Default"].Maximum : kpiLow;

                // The marker checks skip the zone when the threshold it depends on is absent. An
                // empty or inverted span is skipped too.
                if ((kpiRedFrom < kpiRedTo) && (kpiRedFrom != double.MinValue) && (kpiRedTo != double.MaxValue))
                {
                    var gaugeRangeRedKpi = circularGauge1.Ranges.Add("Red");
                    gaugeRangeRedKpi.ScaleName = "Default";
                    gaugeRangeRedKpi.Visible = true;
                    gaugeRangeRedKpi.FillColor = Color.FromArgb(isRedLow ? 50 : 200, 0xc9, 0x00, 0x00);
                    gaugeRangeRedKpi.FillGradientEndColor = Color.FromArgb(isRedLow ? 200 : 50, 0xc9, 0x00, 0x00);
                    gaugeRangeRedKpi.FillGradientType = RangeGradientType.LeftRight;
                    gaugeRangeRedKpi.StartValue = kpiRedFrom;
                    gaugeRangeRedKpi.EndValue = kpiRedTo;
                    gaugeRangeRedKpi.BorderStyle = GaugeDashStyle.NotSet;
                    gaugeRangeRedKpi.StartWidth = 6;
                    gaugeRangeRedKpi.EndWidth = gaugeRangeRedKpi.StartWidth;
                    gaugeRangeRedKpi.DistanceFromScale = 0;
                    // Cross placement sets the red zone across the scale line, not outside it like
                    // the other two bands.
                    gaugeRangeRedKpi.Placement = Placement.Cross;
                    gaugeRangeRedKpi.BorderWidth = 1;
                    gaugeRangeRedKpi.BorderColor = Color.Gray;
                    gaugeRangeRedKpi.BorderStyle = GaugeDashStyle.Solid;
                }
            }

            // Each present threshold gets its own rectangle marker. The two fill colours trade
            // places depending on isRedLow.
            if (kpiLow != double.MaxValue)
            {
                var pointerKpiLow = circularGauge1.Pointers.Add("KPILow");
                pointerKpiLow.Value = kpiLow;
                pointerKpiLow.FillColor = isRedLow ? Color.FromArgb(0xff, 0x01, 0x89, 0x08) : Color.FromArgb(0xff, 0x89, 0x01, 0x08);
                pointerKpiLow.FillGradientEndColor = Color.Gray;
                pointerKpiLow.FillGradientType = GradientType.Center;
                pointerKpiLow.Type = CircularPointerType.Marker;
                pointerKpiLow.MarkerStyle = MarkerStyle.Rectangle;
                pointerKpiLow.MarkerLength = 48;
            }

            if (kpiHigh != double.MinValue)
            {
                var pointerKpiHigh = circularGauge1.Pointers.Add("KPIHigh");
                pointerKpiHigh.Value = kpiHigh;
                pointerKpiHigh.FillColor = isRedLow ? Color.FromArgb(0xff, 0x89, 0x01, 0x08) : Color.FromArgb(0xff, 0x01, 0x89, 0x08);
                pointerKpiHigh.FillGradientEndColor = Color.Gray;
                pointerKpiHigh.FillGradientType = GradientType.Center;
                pointerKpiHigh.Type = CircularPointerType.Marker;
                pointerKpiHigh.MarkerStyle = MarkerStyle.Rectangle;
                pointerKpiHigh.MarkerLength = 48;
            }

            // The stream is not disposed, because a Bitmap built from a stream needs that stream
            // to stay open while the image is in use.
            MemoryStream ms = new MemoryStream();
            gaugeContainer.SaveAsImage(ms);
            return new Bitmap(ms);
        }
    }
}
