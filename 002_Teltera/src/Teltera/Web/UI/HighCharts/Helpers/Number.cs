using System;
using System.Globalization;

namespace Teltera.Web.UI.HighCharts.Helpers
{
    /// <summary>
    /// A number written into the chart options. It keeps either a numeric value or, when built
    /// from text that is not a number (such as "null"), that text, which is written as is.
    /// </summary>
    [Serializable]
    public struct Number
    {
        private readonly double? value;
        private readonly string text;

        private Number(double? value, string text)
        {
            this.value = value;
            this.text = text;
        }

        /// <summary>
        /// False when the number was built from text that is not a number.
        /// </summary>
        public bool GetValueAsDouble(out double result)
        {
            result = value ?? 0;
            return value.HasValue;
        }

        public override string ToString()
        {
            if (value.HasValue)
                return value.Value.ToString(CultureInfo.InvariantCulture);
            return text ?? "null";
        }

        public static implicit operator Number(int value) { return new Number(value, null); }
        public static implicit operator Number(long value) { return new Number(value, null); }
        public static implicit operator Number(double value) { return new Number(value, null); }
        public static implicit operator Number(float value) { return new Number(value, null); }
        public static implicit operator Number(decimal value) { return new Number((double)value, null); }

        public static explicit operator Number(string value)
        {
            double parsed;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                return new Number(parsed, null);
            return new Number(null, value);
        }

        public static explicit operator int?(Number number)
        {
            return number.value.HasValue ? (int?)Convert.ToInt32(number.value.Value) : null;
        }

        public static explicit operator double?(Number number)
        {
            return number.value;
        }
    }
}
