namespace Teltera.AdHoc
{
    using System;
    using System.Drawing;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Globalization;
    using Teltera.AdHoc.Toolkits;

    /// <summary>
    /// Impliments the logic for parsing highlight description into 
    /// an array of ranged color descriptors.
    /// </summary>
    class BackgroundColorDescriptionParser
    {
        #region Parsed Highlight Description

        /// <summary>
        /// The class contains all the parsed (but not translated) data
        /// from the highlight description part.
        /// </summary>
        public class ParsedRangeColorDescriptor
        {
            // min and max values of a range
            RefNumber MinValue;
            RefNumber MaxValue;

            // the word value (if the descriptor type is WORD)
            string WordValue;

            // color component
            internal Color Color;

            // type of a descriptor
            public readonly RangeDescriptorType DescriptorType;


            /// <summary>
            /// Creates a range color descriptor.
            /// </summary>
            /// <param name="minValue">Minimum value of the descriptor's range.</param>
            /// <param name="maxValue">Maximum value of the descriptor's range.</param>
            /// <param name="color">Color for the range.</param>
            public ParsedRangeColorDescriptor(RefNumber minValue, RefNumber maxValue, Color color)
            {
                this.DescriptorType = RangeDescriptorType.RANGE;

                this.MinValue = minValue;
                this.MaxValue = maxValue;
                this.Color = color;
            }

            /// <summary>
            /// Creates a color descriptor that applies to all the values in a field.
            /// </summary>
            /// <param name="color">Color component to be applied.</param>
            public ParsedRangeColorDescriptor(Color color)
            {
                this.DescriptorType = RangeDescriptorType.ALL;
                this.Color = color;
            }


            /// <summary>
            /// Creates a color descirptor that applies to a specified word in a field.
            /// </summary>
            /// <param name="word">The word to match.</param>
            /// <param name="color">Color to apply.</param>
            public ParsedRangeColorDescriptor(string word, Color color)
            {
                this.DescriptorType = RangeDescriptorType.WORD;

                this.WordValue = word;
                this.Color = color;
            }


            /// <summary>
            /// Minimum value of the range.
            /// </summary>
            public RefNumber Minimum
            {
                get
                {
                    return this.MinValue;
                }
            }


            /// <summary>
            /// Maximum value of the range.
            /// </summary>
            public RefNumber Maximum
            {
                get
                {
                    return this.MaxValue;
                }
            }


            /// <summary>
            /// Converts this pasrsed color descriptor to range color descriptor
            /// using the minimum and maximum value of all the values in a field.
            /// </summary>
            /// <param name="min">Minimum value in a field.</param>
            /// <param name="max">Maximum value in a field.</param>
            /// <returns></returns>
            public BackgroundColorDescriptor.RangeColorDescriptor ToRangeColorDescriptor(double min, double max)
            {
                return new BackgroundColorDescriptor.RangeColorDescriptor
                    (
                        ConvertToDouble(this.MinValue, min, max),
                        ConvertToDouble(this.MaxValue, min, max),
                        this.Color
                    );
            }


            /// <summary>
            /// Converts this parsed color descriptor to a range color descriptor.
            /// </summary>
            /// <returns></returns>
            public BackgroundColorDescriptor.RangeColorDescriptor  ToRangeColorDescriptor()
            {
                switch (this.DescriptorType)
                {
                    case RangeDescriptorType.ALL:
                        return new BackgroundColorDescriptor.RangeColorDescriptor(this.Color);

                    case RangeDescriptorType.WORD:
                        return new BackgroundColorDescriptor.RangeColorDescriptor(this.WordValue, this.Color);

                    default: return null;
                }
            }

            /// <summary>
            /// Translates a Reference number to be a value relative to min, max(if needed).
            /// </summary>
            /// <param name="number">Reference number to translate.</param>
            /// <param name="min">Min value.</param>
            /// <param name="max">Max value.</param>
            /// <returns>Translated number.</returns>
            static RefDouble ConvertToDouble(RefNumber number, double min, double max)
            {
                if (!number.HasValue || min == double.NaN)
                {
                    return new RefDouble();
                }
                else if (number.Type == NumberType.Absolute)
                {
                    return new RefDouble(number.Value);
                }
                else
                {
                    return new RefDouble((max - min) * number.Value + min);
                }
            }
        }

        #endregion


        /// <summary>
        /// Parses hightlight description in the specified format into array of 
        /// <see cref="ParsedRangeColorDescriptor"/>.
        /// </summary>
        /// <param name="format">Highlight description in a valid format.</param>
        /// <returns>Array of color descriptors.</returns>
        public static ParsedRangeColorDescriptor[] Parse(string format)
        {
            // Text beginning with "example:" (any case) is treated as sample text and yields no
            // descriptors.
            if (format == null || format.ToLower().StartsWith("example:"))
            {
                return new ParsedRangeColorDescriptor[0];
            }

            Dictionary<string, string> vocabulary;
            // Quoted words are swapped for placeholders first so the '|', ';', ':' and '-' inside
            // them are not taken as syntax.
            format = ExcludeQuotedStrings(format, out vocabulary);

            // Descriptors are separated by either '|' or ';'; a part with no ':' is a colour for
            // every value.
            string[] descriptors = format.Split('|', ';');
            List<ParsedRangeColorDescriptor> parsedDescriptors = 
                new List<ParsedRangeColorDescriptor>();
            foreach (string descriptorString in descriptors)
            {
                string minValue = "*", maxValue = "*", color;

                // splitting value part and color part
                string[] parts = descriptorString.Split(':');
                if (parts.Length > 1)
                {
                    bool removeQuotes = false;
                    // color part found
                    color = parts[1];
                    string valuePart = parts[0];
                    // When no "to" separator is found, one dash becomes "to"; e.g. "10-20" turns
                    // into "10to20".
                    if (!CanBeSplitted(valuePart))
                    {
                        int dashCount = 0;
                        for (int i = 0; i < valuePart.Length; i++)
                        {
                            if (valuePart[i] == '-')
                                dashCount++;
                        }
                        if (dashCount == 1)
                        {
                            valuePart = valuePart.Replace("-", "to");
                        }
                        else if (dashCount == 2)
                        {
                            string normalString = "";
                            foreach (char ch in valuePart)
                                if (ch != ' ')
                                    normalString += ch;
                            int pos;
                            // With two dashes, "--" (spaces ignored) means the second number is
                            // negative, so the first dash splits, as in "5 - -3"; otherwise the
                            // first number is negative and the second dash splits, as in "-5-3".
                            if (normalString.Contains("--"))
                            {
                                pos = valuePart.IndexOf("-");
                            }
                            else
                            {
                                pos = valuePart.IndexOf("-");
                                pos = valuePart.IndexOf("-", pos + 1);
                            }
                            StringBuilder sb = new StringBuilder(valuePart);
                            sb[pos] = '\0';
                            valuePart = sb.ToString();
                            valuePart = valuePart.Replace("\0", "to");
                        }
                        else if (dashCount == 3)
                        {
                            int pos = valuePart.IndexOf("-");
                            pos = valuePart.IndexOf("-", pos + 1);
                            StringBuilder sb = new StringBuilder(valuePart);
                            sb[pos] = '\0';
                            valuePart = sb.ToString();
                            valuePart = valuePart.Replace("\0", "to");
                        }
                    }

                    string[] valueParts = SplitByTo(valuePart);
                    if (valueParts != null && valueParts.Length == 2)
                    {
                        // minimum and maximum range values found
                        minValue = valueParts[0].Trim();
                        maxValue = valueParts[1].Trim();
                        removeQuotes = true;
                    }
                    else
                    {
                        // pattern 'X to Y' not detected
                        // try parsing 'X'
                        try
                        {
                            // A single value is tried as both bounds, giving a one-value range; a
                            // parse failure makes it a word rule.
                            BackgroundColorDescriptionParser.ParseValue(parts[0]);
                            minValue = parts[0];
                            maxValue = parts[0];
                            removeQuotes = true;
                        }
                        catch
                        {
                            removeQuotes = false;
                        }
                    }

                    if (removeQuotes)
                    {
                        string sMinValue = minValue != null ? minValue.Replace(@"%", @"") : null;
                        string sMaxValue = maxValue != null ? maxValue.Replace(@"%", @"") : null;
                        double dbl;
                        DateTime dtm1, dtm2;
                        // Percent signs are removed only for this numeric test; ParseValue still
                        // sees them to mark relative bounds.
                        if (Double.TryParse(sMinValue, out dbl)
                            && Double.TryParse(sMaxValue, out dbl))
                        {
                            RefNumber refMin = ParseValue(minValue);
                            RefNumber refMax = ParseValue(maxValue);

                            // adding range color descritor
                            parsedDescriptors.Add(
                                new ParsedRangeColorDescriptor(
                                    refMin.Value <= refMax.Value ? refMin : refMax,
                                    refMin.Value >= refMax.Value ? refMin : refMax,
                                    ParseColor(color)));
                        }
                        else if (DateTime.TryParse(minValue, out dtm1)
                            && DateTime.TryParse(maxValue, out dtm2))
                        {
                            // Date bounds are compared as ticks, matching how cell dates are
                            // converted when checked.
                            RefNumber refMin = new RefNumber(dtm1.Ticks, NumberType.Absolute);
                            RefNumber refMax = new RefNumber(dtm2.Ticks, NumberType.Absolute);

                            parsedDescriptors.Add(
                                new ParsedRangeColorDescriptor(
                                    refMin.Value <= refMax.Value ? refMin : refMax,
                                    refMin.Value >= refMax.Value ? refMin : refMax,
                                    ParseColor(color)));
                        }
                        else
                        {
                            removeQuotes = false;
                        }
                    }

                    if (!removeQuotes)
                    {
                        string word;
                        // A quoted word is put back from the vocabulary before use as a word rule.
                        if (vocabulary.TryGetValue(parts[0].Trim(), out word))
                            parts[0] = word;

                        // make world value from the first part
                        parsedDescriptors.Add(
                            new ParsedRangeColorDescriptor(
                                StringToolkit.UnQuoteString(parts[0]),
                                ParseColor(color)));
                    }

                }
                else
                {
                    color = parts[0];

                    // making all values color descriptor
                    parsedDescriptors.Add(new ParsedRangeColorDescriptor(ParseColor(color)));
                }
            }

            return parsedDescriptors.ToArray();
        }


        /// <summary>
        /// Parses a reference number from a string value.
        /// </summary>
        /// <param name="value">The string to parse from.</param>
        /// <returns></returns>
        private static RefNumber ParseValue(string value)
        {
            if (value.Equals("*")) return new RefNumber();

            // A trailing '%' marks the number as relative to the field's min and max.
            Match match = Regex.Match(value, @"(?'number'.*?)(?'units'\%)?$");

            if (!match.Success)
            {
                throw new FormatException(
                    string.Format("Error parsing '{0}'.", value));
            }

            double number = double.Parse(match.Groups["number"].Value, NumberStyles.Any);
            NumberType type = match.Groups["units"].Success
                ? NumberType.Relative : NumberType.Absolute;

            if (type == NumberType.Relative)
            {
                // Percent becomes a fraction, e.g. "25%" gives 0.25.
                number *= 0.01;
            }

            return new RefNumber(number, type);
        }


        /// <summary>
        /// Parses a color from a string value.
        /// </summary>
        /// <param name="value">String value to parse from.</param>
        /// <returns></returns>
        private static Color ParseColor(string value)
        {
            // "#RRGGBB" gives an opaque RGB colour; anything else is looked up by colour name.
            if (value != null) value = value.Trim();
            if (!string.IsNullOrEmpty(value) && value[0] == '#')
            {
                Match match = Regex.Match(value.Substring(1),
                    @"(?'RED'\w{2})(?'GREEN'\w{2})(?'BLUE'\w{2})");

                if (!match.Success)
                {
                    throw new FormatException(
                        string.Format("Error parsing '{0}'.", value));
                }

                return Color.FromArgb(
                    255,
                    int.Parse(match.Groups["RED"].Value, NumberStyles.HexNumber),
                    int.Parse(match.Groups["GREEN"].Value, NumberStyles.HexNumber),
                    int.Parse(match.Groups["BLUE"].Value, NumberStyles.HexNumber));

            }
            else if (!string.IsNullOrEmpty(value))
            {
                return Color.FromName(value.Trim());
            }
            else
            {
                return Color.FromName(value);
            }
        }


        /// <summary>
        /// Determines if a format string has a word splitter.
        /// </summary>
        /// <param name="str">The format string.</param>
        /// <returns></returns>
        static bool CanBeSplitted(string str)
        {
            // True only when the text splits into exactly two pieces around "to" with a digit on
            // each side; a leading minus on the second number is allowed.
            string[] ss = str.ToLowerInvariant().Split(
                new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

            if (ss.Length != 2) return false;

            string v1 = ss[0].Trim();
            string v2 = ss[1].Trim().TrimStart('-').Trim();
            return v1.Length > 0 &&
                v2.Length > 0 &&
                Char.IsDigit(v1[v1.Length - 1]) &&
                Char.IsDigit(v2[0]);
        }


        /// <summary>
        /// Splits a string by the word separator: 0 to 1.
        /// </summary>
        /// <param name="str">SThe format string.</param>
        /// <returns></returns>
        static string[] SplitByTo(string str)
        {
            int pos = str.ToLowerInvariant().IndexOf("to");
            // Returns null when "to" is missing or has fewer than one character after it.
            if (pos < 0 || pos > (str.Length - 3)) return null;
            return new string[] { str.Substring(0, pos), str.Substring(pos + 2) };
        }


        /// <summary>
        /// Replaces all escaped quotes in a string to avoid quotes analisys during 
        /// vocabulary making. 
        /// </summary>
        /// <param name="s"> The string with escaped quotes. </param>
        /// <returns> Replaced string. </returns>
        static string ExcludeEscapedQuotes(string s)
        {
            // Escaped quotes become a marker so the quote scan below skips them; they are restored
            // afterwards.
            return s.Replace(@"\""", "\u0007BS\u0007");
        }


        /// <summary>
        /// Replaces a delegate for escaped quote with the escaped quote into 
        /// the string.
        /// </summary>
        /// <param name="s"> String to process. </param>
        /// <returns> Replaced string. </returns>
        static string RestoreEscapedQuotes(string s)
        {
            return s.Replace("\u0007BS\u0007", "\"");
        }


        /// <summary>
        /// Replaces all text that is between not escaped quotes into the string with
        /// delegates. Text between every such a quotes is considered as a value 
        /// and "word" descriptor.
        /// </summary>
        /// <param name="s"> String to process </param>
        /// <param name="vocabulary"> Delegates dictionary. </param>
        /// <returns> Replaced string. </returns>
        static string ExcludeQuotedStrings(string s, out Dictionary<string, string> vocabulary)
        {
            vocabulary = new Dictionary<string, string>();

            s = ExcludeEscapedQuotes(s);

            int pos1 = s.IndexOf('\"');
            // A quoted span is replaced only when it starts a descriptor (just spaces before it
            // back to ';', '|' or the start) and is followed, after spaces, by ':'.
            while (pos1 >= 0 && pos1 < (s.Length - 1))
            {
                int pos2 = s.IndexOf('\"', pos1 + 1);
                if (pos2 < 0) break;

                bool colon = true;
                for (int i = pos1 - 1; colon && i >= 0 && s[i] != ';' && s[i] != '|'; i--)
                {
                    colon = (s[i] == ' ');
                }
                if (!colon)
                {
                    pos1 = pos2;
                    continue;
                }

                colon = false;
                for (int i = pos2 + 1; i < s.Length && (s[i] == ' ' || s[i] == ':') && !colon; i++)
                {
                    colon = (s[i] == ':');
                }
                if (!colon)
                {
                    pos1 = pos2;
                    continue;
                }

                // Placeholders are numbered in order found, so each key is unique within one
                // description.
                string word = "\u0007" + vocabulary.Count + "\u0007";
                vocabulary.Add(word, RestoreEscapedQuotes(s.Substring(pos1 + 1, pos2 - pos1 - 1)));
                s = s.Substring(0, pos1) + word + s.Substring(pos2 + 1);
            }

            return RestoreEscapedQuotes(s);
        }
    }
}
