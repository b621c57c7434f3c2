/*
 * Turns the chart option objects into JavaScript object literal text by reflection. WriteValue
 * picks a form from the runtime type of a value and, for plain option objects, calls WriteMembers.
 * WriteMembers calls WriteValue, or WriteFormatted when a property has a formatter, on each
 * property, so nested sections are written recursively. WriteFormatted can call WriteMembers back
 * to merge an object into its owner. The class holds no state between calls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Teltera.Web.UI.HighCharts.Attributes;
using Teltera.Web.UI.HighCharts.Enums;

namespace Teltera.Web.UI.HighCharts.Helpers
{
    /// <summary>
    /// Writes the option objects as a JavaScript object literal. Each non-null public property
    /// becomes "name: value"; the name is the Name attribute or the property name with a lower
    /// case first letter. A JsonFormatter attribute writes the value through its format (used for
    /// script functions); with AddPropertyName false the property stands for its owner's value.
    /// </summary>
    internal static class OptionsWriter
    {
        /// <summary>
        /// Returns the members joined by ", " without braces, which callers add. Properties come in
        /// the order reflection returns them, and an object with nothing set gives an empty string.
        /// </summary>
        public static string WriteMembers(object obj)
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (PropertyInfo property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // GetValue with no index arguments cannot read an indexed property, so indexers
                // are skipped.
                if (property.GetIndexParameters().Length > 0)
                    continue;
                object value = property.GetValue(obj, null);
                // An unset nullable property such as Number? or bool? boxes to null and is
                // skipped; a color equal to Color.Empty is skipped too, so default colors never
                // reach the output.
                if (value == null || (value is Color && ((Color)value).IsEmpty))
                    continue;
                var nameAttribute = (NameAttribute)Attribute.GetCustomAttribute(property, typeof(NameAttribute));
                // Without a Name attribute only the first letter is lowered, so MarginLeft becomes
                // marginLeft and UseHTML becomes useHTML.
                string name = nameAttribute != null ? nameAttribute.Name : char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1);
                var formatter = (JsonFormatterAttribute)Attribute.GetCustomAttribute(property, typeof(JsonFormatterAttribute));
                string text = formatter != null ? WriteFormatted(value, formatter.JsonFormatter) : WriteValue(value);
                if (formatter != null && !formatter.JsonFormatter.AddPropertyName)
                {
                    // Merged text that came out empty, such as a nested object with nothing set,
                    // is dropped so the join leaves no stray separator.
                    if (text.Length > 0)
                        parts.Add(text);
                }
                else
                {
                    parts.Add(name + ": " + text);
                }
            }
            return string.Join(", ", parts.ToArray());
        }

        /// <summary>
        /// With no format, an object value is written with braces when UseCurlyBracketsForObject
        /// is set, else its members are written into the owner (Series.PlotOptionsBar).
        /// </summary>
        private static string WriteFormatted(object value, JsonFormatter formatter)
        {
            if (string.IsNullOrEmpty(formatter.JsonValueFormat))
            {
                if (IsSimple(value))
                    return WriteValue(value);
                return formatter.UseCurlyBracketsForObject ? "{ " + WriteMembers(value) + " }" : WriteMembers(value);
            }
            // The value goes into the format as is, without quotes, so a format of {0} writes a
            // script string such as function() { return this.y; } unquoted.
            return string.Format(formatter.JsonValueFormat, value);
        }

        /// <summary>
        /// One-of holders (Data, Animation, PointStart, PercentageOrPixel, BackColorOrGradient) mark
        /// all their properties with Name or with a JsonFormatter that adds no name: the first value
        /// set is the holder's value.
        /// </summary>
        private static bool IsValueHolder(Type type)
        {
            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            return properties.Length > 0 && properties.All(p =>
                Attribute.IsDefined(p, typeof(NameAttribute)) ||
                (Attribute.GetCustomAttribute(p, typeof(JsonFormatterAttribute)) is JsonFormatterAttribute f && !f.JsonFormatter.AddPropertyName));
        }

        /// <summary>
        /// The order of the checks matters. String, DateTime and enums are taken before
        /// IFormattable and IEnumerable, which they also satisfy, and IDictionary before
        /// IEnumerable. Otherwise a string would be written as a list of characters, a date as date
        /// text and a dictionary as a list of entries.
        /// </summary>
        public static string WriteValue(object value)
        {
            if (value == null)
                return "null";
            if (value is string)
                return "'" + value + "'";
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is Number)
                return value.ToString();
            if (value is Color)
                return WriteColor((Color)value);
            if (value is DateTime)
                return Tools.GetTotalMilliseconds((DateTime)value).ToString(CultureInfo.InvariantCulture);
            if (value is Enum)
                return "'" + WriteEnum((Enum)value) + "'";
            if (value is IFormattable)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            if (value is IDictionary)
            {
                var entries = new System.Collections.Generic.List<string>();
                foreach (DictionaryEntry entry in (IDictionary)value)
                    entries.Add(entry.Key + ": " + WriteValue(entry.Value));
                return "{ " + string.Join(", ", entries.ToArray()) + " }";
            }
            if (value is IEnumerable)
            {
                var items = new System.Collections.Generic.List<string>();
                foreach (object item in (IEnumerable)value)
                    items.Add(WriteValue(item));
                return "[" + string.Join(", ", items.ToArray()) + "]";
            }
            Type type = value.GetType();
            // For a one-of holder only the first non-null property in reflection order is written,
            // through its formatter if it has one; with none set the holder is written as null.
            if (IsValueHolder(type))
            {
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    object inner = property.GetValue(value, null);
                    if (inner == null)
                        continue;
                    var formatter = (JsonFormatterAttribute)Attribute.GetCustomAttribute(property, typeof(JsonFormatterAttribute));
                    return formatter != null ? WriteFormatted(inner, formatter.JsonFormatter) : WriteValue(inner);
                }
                return "null";
            }
            return "{ " + WriteMembers(value) + " }";
        }

        /// <summary>
        /// Tells WriteFormatted whether a value with no format is written directly or has its
        /// members written; IEnumerable is included so collections become arrays.
        /// </summary>
        private static bool IsSimple(object value)
        {
            return value is string || value is bool || value is Number || value is Color || value is DateTime || value is Enum || value is IFormattable || value is IEnumerable;
        }

        private static string WriteEnum(Enum value)
        {
            string name = value.ToString();
            // DashStyles names keep their case; any other enum is lowered with underscores turned
            // to hyphens, so a member named Some_Name would become some-name.
            if (value is DashStyles)
                return name;
            return name.ToLowerInvariant().Replace('_', '-');
        }

        private static string WriteColor(Color color)
        {
            // An opaque color is written as hex, so Color.FromArgb(255, 10, 200, 255) gives
            // '#0AC8FF'.
            if (color.A == 255)
                return string.Format("'#{0:X2}{1:X2}{2:X2}'", color.R, color.G, color.B);
            // Otherwise alpha is scaled to 0..1 and rounded to two places: an alpha of 128 gives
            // 128 / 255 = 0.502, written as rgba(r, g, b, 0.5).
            return string.Format(CultureInfo.InvariantCulture, "'rgba({0}, {1}, {2}, {3})'", color.R, color.G, color.B, Math.Round(color.A / 255d, 2));
        }
    }
}
