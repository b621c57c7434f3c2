using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Aras.Cmf.Publishing.Core;

namespace Aras.Cmf.Publishing.Xps.Model.GlobalModel
{
    /// <summary>
    /// Resolved cell look; instances are only built inside this class, either the shared default or
    /// from a CmfStyle.
    /// </summary>
    public class Style
    {
        /// <summary>
        /// Gets the default instance of <see cref="Style"/>.
        /// </summary>
        private static readonly Style DefaultStyle = new Style
        {
            BackgroundColor = Colors.White,
            BorderColor = Colors.Black,
            FontFamily = new FontFamily("Arial"),
            TextAlignment = TextAlignment.Left,
            FontSize = 12.8,
            FontWeight = FontWeights.Normal,
            TextColor = Colors.Black,
            TextDecoration = "none",
            FontStyle = FontStyles.Normal
        };

        private Style()
        {
        }

        /// <summary>
        /// Gets the backgoround color of a table cell.
        /// </summary>
        public Color BackgroundColor { get; private set; }

        /// <summary>
        /// Gets the text color of a table cell.
        /// </summary>
        public Color TextColor { get; private set; }

        /// <summary>
        /// Gets the font family of a table cell.
        /// </summary>
        public FontFamily FontFamily { get; private set; }

        /// <summary>
        /// Get the font style of a table cell.
        /// </summary>
        public FontStyle FontStyle { get; private set; }

        /// <summary>
        /// Gets the font size of a table cell.
        /// </summary>
        public double FontSize { get; private set; }

        /// <summary>
        /// Gets the font weight of a table cell.
        /// </summary>
        public FontWeight FontWeight { get; private set; }

        /// <summary>
        /// Gets the text decoration of a table cell.
        /// </summary>
        public string TextDecoration { get; private set; }

        /// <summary>
        /// Gets the text alignment of a table cell.
        /// </summary>
        public TextAlignment TextAlignment { get; private set; }

        /// <summary>
        /// Gets the border color of a table cell.
        /// </summary>
        public Color BorderColor { get; private set; }

        /// <summary>
        /// Creates an instance of <see cref="Style"/> with settings, specified in <see cref="CmfStyle"/> instance.
        /// </summary>
        /// <param name="cmfTextStyle">The source of style settings.</param>
        /// <returns>The style instance, configured with values from <see cref="CmfStyle"/> instance.</returns>
        public static Style FromTextStyle(CmfStyle cmfTextStyle)
        {
            if (cmfTextStyle == null)
            {
                // The shared default instance is returned, not a copy; it has no public setters so
                // sharing it is harmless.
                return DefaultStyle;
            }

            // Colors go through the WPF color converter, so names like "Red" and hex forms like
            // "#FF0000" work; an unknown string throws.
            Color backgroundColor = string.IsNullOrWhiteSpace(cmfTextStyle.backgroundColor)
                ? DefaultStyle.BackgroundColor
                : (Color)(ColorConverter.ConvertFromString(cmfTextStyle.backgroundColor));

            // Any non-blank weight other than "normal" counts as bold, e.g. "600" or "lighter"
            // both become bold.
            FontWeight fontWeight = string.IsNullOrWhiteSpace(cmfTextStyle.fontWeight)
                ? DefaultStyle.FontWeight
                : (string.Equals(cmfTextStyle.fontWeight, "normal", StringComparison.OrdinalIgnoreCase)
                    ? FontWeights.Normal
                    : FontWeights.Bold);

            // Unknown alignment values keep the default left alignment; matching ignores case.
            TextAlignment textAlignment = DefaultStyle.TextAlignment;
            if (string.Equals(cmfTextStyle.textAlign, "right", StringComparison.OrdinalIgnoreCase))
            {
                textAlignment = TextAlignment.Right;
            }

            if (string.Equals(cmfTextStyle.textAlign, "center", StringComparison.OrdinalIgnoreCase))
            {
                textAlignment = TextAlignment.Center;
            }

            if (string.Equals(cmfTextStyle.textAlign, "left", StringComparison.OrdinalIgnoreCase))
            {
                textAlignment = TextAlignment.Left;
            }

            // Font size must be an invariant-culture number when given; "12,5" would fail to
            // parse.
            double fontSize = string.IsNullOrWhiteSpace(cmfTextStyle.fontSize)
                ? DefaultStyle.FontSize
                : double.Parse(cmfTextStyle.fontSize, CultureInfo.InvariantCulture);

            Color borderColor = string.IsNullOrWhiteSpace(cmfTextStyle.borderColor)
                ? DefaultStyle.BorderColor
                : (Color)(ColorConverter.ConvertFromString(cmfTextStyle.borderColor));

            Color textColor = string.IsNullOrWhiteSpace(cmfTextStyle.textColor)
                ? DefaultStyle.TextColor
                : (Color)(ColorConverter.ConvertFromString(cmfTextStyle.textColor));

            // Any non-blank font style other than "normal" becomes italic, including "oblique".
            FontStyle fontStyle = string.IsNullOrWhiteSpace(cmfTextStyle.fontStyle)
                ? DefaultStyle.FontStyle
                : (string.Equals(cmfTextStyle.fontStyle, "normal", StringComparison.OrdinalIgnoreCase)
                    ? FontStyles.Normal
                    : FontStyles.Italic);

            FontFamily fontFamily = string.IsNullOrWhiteSpace(cmfTextStyle.fontFamily)
                ? DefaultStyle.FontFamily
                : new FontFamily(cmfTextStyle.fontFamily);

            return new Style
            {
                BackgroundColor = backgroundColor,
                FontWeight = fontWeight,
                TextAlignment = textAlignment,
                FontSize = fontSize,
                BorderColor = borderColor,
                TextColor = textColor,
                TextDecoration = cmfTextStyle.textDecoration,
                FontStyle = fontStyle,
                FontFamily = fontFamily
            };
        }
    }
}
