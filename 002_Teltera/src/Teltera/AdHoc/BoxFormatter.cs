/*
 * Draws a numeric cell as a square whose area tracks the absolute value, blue for non-negative
 * values and red for negative ones, centred in a 102-pixel frame. PrepareFormatter records once
 * whether JavaScript output is allowed. That flag picks between an HTML table string and a bitmap
 * wrapped in ImageContentGenerator, and GetOutputDataType reports the matching type. Format reads
 * the flag without preparing, so if nothing has prepared the formatter it produces a bitmap.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using Teltera.Controls;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    public class BoxFormatter : BaseFormatter
    {
	 	  private const int Size = 102;
	    /// <summary>
	    /// The square's side is capped two pixels below the frame, so at least a one-pixel margin
	    /// remains on each side.
	    /// </summary>
	    private const int MaxSize = Size - 2;
        private bool _isPrepared;
        private bool _javaScriptAllowed;

        /// <summary>
        /// Placeholders are {0} box side, {1} margin, {2} frame size and {3} fill colour.
        /// </summary>
        private const string BoxTemplate = @"
<table style='width: {2}px; height:{2}px; border-width: 0px;'>
	<tr style='height:{1}px;'></tr>
		<tr style='height:{0}px;'>
		<td style='border-width: 0px; width:{1}px;'></td>
		<td style='width:{0}px; background:{3};'></td>
		<td style='border-width: 0px; width:{1}px;'></td>
	</tr>
	<tr style='height:{1}px;'></tr>
</table>";

        public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            // Only the first call sets the flag; later calls with different options are ignored.
            if (_isPrepared)
                return;

            _javaScriptAllowed = ((reportOutputOptions & ReportOutputOptions.JavaScript) != 0);

            _isPrepared = true;
        }

        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            if (!_isPrepared)
                PrepareFormatter(table, columnNumber, reportOutputOptions, field);

            if (!_javaScriptAllowed)
                return typeof(ImageContentGenerator);

            return typeof(string);
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            object value = table.Rows[rowNumber][columnNumber];
            if (value == null || Convert.IsDBNull(value)) return DBNull.Value;

            // Parses the value's text form, so a non-numeric value throws.
            double number = Double.Parse(value.ToString());
            bool pos = true;
            if (number < 0)
            {
                number = -number;
                pos = false;
            }

            // The side is the truncated square root of the magnitude: 2500 gives 50, so lineWidth
            // is (102 - 50) / 2 = 26.
            Int32 boxSize = (int)Math.Sqrt(number);
            // Magnitudes of 10000 or more are capped at a side of 100, which leaves a 1-pixel
            // margin.
            if (boxSize > MaxSize)
                boxSize = MaxSize;

            int lineWidth = (Size - boxSize) / 2;

            if (_javaScriptAllowed)
                return string.Format(BoxTemplate, boxSize, lineWidth, Size, pos ? "Blue" : "Red");

            Bitmap b = new Bitmap(Size, Size);
            using (Graphics g = Graphics.FromImage(b))
            {
                using (SolidBrush B = new SolidBrush(pos ? Color.Blue : Color.Red))
                {
                    g.FillRectangle(B, lineWidth, lineWidth, boxSize, boxSize);
                }
            }
            // The name encodes frame size, side and colour, so equal boxes get the same name
            // string.
            return new ImageContentGenerator(
                string.Format("VisualSquare_{0}_{1}_{2}", Size, boxSize, (pos ? "Blue" : "Red")), b, "Box");
        }
    }
}
