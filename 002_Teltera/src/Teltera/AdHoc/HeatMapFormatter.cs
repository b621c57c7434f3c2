/*
 * Draws a numeric cell as a heat-map square whose side and shade grow with the square root of the
 * value's magnitude. PrepareFormatter fixes, once per instance, whether JavaScript output is
 * allowed. GetOutputDataType and Format both follow that flag: with it, the result is an HTML
 * table with a coloured background; without it, a bitmap wrapped in an ImageContentGenerator.
 */
using System;
using System.Drawing;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    public class HeatMapFormatter : BaseFormatter
    {
        #region private fields

        /// <summary>
        /// Set by the first PrepareFormatter call; later calls keep the first options.
        /// </summary>
        private bool _isPrepared;
        private bool _javaAllowed;
        private readonly bool _useLabel;

        /// <summary>
        /// Bitmap side in pixels, two more than MaxSize: a full 100-pixel square gets delta
        /// (102-100)/2 = 1, leaving a one-pixel margin.
        /// </summary>
        private const int Size = 102;
        private const int MaxSize = 100;
        private const string StringFormat = @"<table style='border-width: 0px;width:100%;height:100%;background:{0}'><tr><td style='border-width: 0px'>{1}</td></tr></table>";

        #endregion

        #region constructor

        public HeatMapFormatter(bool useLabel)
        {
            _useLabel = useLabel;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Blends from white toward the channel by value/100. With channel 0 and value 50,
        /// (255*50+0)/100 = 127 after integer division. Value 0 gives 255 and value 100 gives the
        /// channel itself.
        /// </summary>
        private static byte GetColor(byte color, int value)
        {
            return Convert.ToByte(Convert.ToUInt32((255 * (MaxSize - value) + color * value) / MaxSize));
        }

        #endregion

        #region public methods

        public override void PrepareFormatter(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            if (_isPrepared) return;
            _javaAllowed = (reportOutputOptions & ReportOutputOptions.JavaScript) != 0;
            _isPrepared = true;
        }

        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            if (!_isPrepared) PrepareFormatter(table, columnNumber, reportOutputOptions, field);
            return !_javaAllowed ? typeof(ImageContentGenerator) : typeof(string);
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            var value = table.Rows[rowNumber][columnNumber];
            if (value == null || Convert.IsDBNull(value)) return DBNull.Value;
            var dValue = Double.Parse(value.ToString());
            if (dValue < 0) dValue = dValue * -1;
            // Example: 2500 gives s=50 and delta=26, so a 50-pixel square is centred in the
            // 102-pixel bitmap; negative values are mirrored first.
            var s = (int)Math.Sqrt(dValue);
            if (s > MaxSize) s = MaxSize;
            var delta = (Size - s) / 2;
            var color = Color.Black;
            // The first ALL range in the field's text highlight sets the base colour; without one
            // it stays black.
            if (field.TextHighlight != null)
                foreach (var descr in field.TextHighlight.ParsedHighlightDescription)
                    if (descr.DescriptorType == RangeDescriptorType.ALL)
                    {
                        color = descr.Color;
                        break;
                    }
            var rangeColor = Color.FromArgb(GetColor(color.R, s), GetColor(color.G, s), GetColor(color.B, s));
            if (_javaAllowed) return String.Format(StringFormat, ColorTranslator.ToHtml(rangeColor), (_useLabel) ? value : "&nbsp;");
            var img = new Bitmap(Size, Size);
            using (var graph = Graphics.FromImage(img))
                using (var brush = new SolidBrush(rangeColor))
                    graph.FillRectangle(brush, delta, delta, s, s);
            // The name embeds the bitmap size and square side, so cells with the same side get the
            // same name.
            return new ImageContentGenerator(String.Format("HeatMap_{0}_{1}", Size, s), img, "Box");
        }

        #endregion
    }
}
