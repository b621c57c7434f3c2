/*
 * Abstract base for charts drawn with ZedGraph. Render(Report) reads number formats from the
 * report fields named by ChartField and creates a fresh GraphPane before handing off to the base
 * class. Render(Report, Graphics) then styles that pane, sizes it, lets OnRender fill it, and
 * draws it. That means Pane must have been created before the Graphics overload or InitPane runs.
 * The string overload wraps the bitmap as an inline PNG image for a web page.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using ZedGraph;

namespace Teltera.AdHoc
{
    [Serializable]
    public abstract class ZedGraphChart : Chart
    {
        /// <summary>
        /// Fixed palette of 13 colors, paired with UsePredefinedColors, which defaults to true.
        /// </summary>
        protected static Color[] PredefinedColors = new Color[]
			{
				Color.Blue,
				Color.Black,
				Color.Yellow,
				Color.FromArgb(162, 162, 162), // Gray
				Color.Green,
				Color.Red,
				Color.FromArgb(222, 211, 211), // Silver
				Color.Pink,
				Color.Purple,
				Color.Cyan,
				Color.LightBlue,
				Color.PaleVioletRed,
				Color.SeaGreen,
			};
        private bool usePredefinedColors = true;
        public bool UsePredefinedColors
        {
            get { return usePredefinedColors; }
            set { usePredefinedColors = value; }
        }

        protected string ValueFormat;
        protected string LabelFormat;

        [CLSCompliant(false)]
        protected GraphPane Pane;

        /// <summary>
        /// Returns the text between the first ':' and the next '}', so "{0:N2}" gives "N2". Without
        /// a colon, or without a closing brace after it, the input comes back whole, so "{0}" stays
        /// "{0}".
        /// </summary>
        public string GetFormat(string s)
        {
            if (s == null)
            {
                return null;
            }

            var result = s;
            var index = result.IndexOf(":");
            if (index == -1)
            {
                return s;
            }

            result = result.Substring(index + 1);
            index = result.IndexOf("}");
            if (index == -1)
            {
                return s;
            }

            return result.Substring(0, index);
        }

        /// <summary>
        /// The bitmap and stream are both disposed before the markup is built; only the base64
        /// bytes survive, embedded as a data URI in an img tag.
        /// </summary>
        public override Control Render(Report report, string mwSet)
        {
            byte[] bmpBytes;
            using (Bitmap bmp = Render(report))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                bmp.Save(memoryStream, ImageFormat.Png);
                bmpBytes = memoryStream.ToArray();
            }
            string imgdata = "data:image/png;base64," + Convert.ToBase64String(bmpBytes);
            return new LiteralControl("<img src=\"" + imgdata + "\" />");
        }

        public override Bitmap Render(Report report)
        {
            if (report != null)
            {
                Field chartField = null;
                Field labelField = null;
                // Fields are matched by Description, not by name; if several match, the last one
                // wins.
                foreach (Field f in report.Fields)
                {
                    if (f.Description == (string)ChartField.Value)
                    {
                        chartField = f;
                    }
                    if (f.Description == (string)ChartField.Label)
                    {
                        labelField = f;
                    }
                }
                if (chartField != null)
                {
                    ValueFormat = GetFormat(chartField.FormatString);
                }
                // A plain "{0}" has no colon, so GetFormat returns it unchanged; it is cleared
                // here to mean no explicit format.
                if (ValueFormat == "{0}")
                {
                    ValueFormat = null;
                }
                if (labelField != null)
                {
                    LabelFormat = GetFormat(labelField.FormatString);
                }
                if (LabelFormat == "{0}")
                {
                    LabelFormat = null;
                }
            }
            // A new pane on every call, so nothing from a previous render carries over into the
            // drawing.
            Pane = new GraphPane();
            return base.Render(report);
        }

        public override void Render(Report report, Graphics g)
        {
            // Order matters: the pane is styled and given its pixel size before AxisChange
            // computes the axis scales from it, and OnRender adds content before Draw paints onto
            // g.
            InitPane(Pane);
            Pane.Rect = new RectangleF(
                0,
                0,
                (float)Width.Value,
                (float)Height.Value
            );
            Pane.AxisChange(g);
            OnRender(report, Pane);
            Pane.Draw(g);
        }

        [CLSCompliant(false)]
        protected void InitPane(PaneBase pane)
        {
            // Init legend font properties
            pane.Legend.FontSpec.Family = "Arial";
            pane.Legend.FontSpec.Size = 14;
            pane.Legend.FontSpec.IsBold = true;

            // Init border properties
            pane.Legend.Border.IsVisible = false;

            // Init position properties
            pane.Legend.Position = LegendPos.Right;
            pane.Legend.IsHStack = true;

            pane.Border.IsVisible = false;

            // X axis properties
            Pane.XAxis.Color = Color.DimGray;

            Pane.Chart.Border.Color = Color.DimGray;

            // Y axis properties
            Pane.YAxis.Color = Color.DimGray;
        }

        public ZedGraphChart()
            : base()
        {
            // Each chart gets a ShowLegend checkbox property, off by default, with its label taken
            // from the resource named ShowLegend.
            Properties.Add("ShowLegend", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"]));
        }
    }
}
