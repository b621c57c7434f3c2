/*
 * Holds a size as one string, either a plain number or a percentage.
 */
using Teltera.Web.UI.HighCharts.Attributes;

namespace Teltera.Web.UI.HighCharts.Helpers
{
    public class PercentageOrPixel
    {
        public PercentageOrPixel(Number number, bool userPercentage)
        {
            // For a Number that prints as 50, Value becomes "50%" when userPercentage is true and
            // "50" otherwise.
            if (userPercentage)
                Value = number + "%";
            else
                Value = number.ToString();
        }

        private string value;
        /// <summary>
        /// Empty format, no property name and no braces, so the string is meant to be emitted as a
        /// bare value.
        /// </summary>
        [JsonFormatter("", false, false)]
        public string Value
        {
            get { return value; }
            private set { this.value = value; }
        } 
    }
}
