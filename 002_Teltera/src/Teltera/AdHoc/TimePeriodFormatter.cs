/*
 * Turns a cell holding a duration into a string of whole days plus an optional fractional day.
 * TimeSpan values are used as they are, DateTime values are measured from 1 January 1900, decimals
 * are read as days, and other values are parsed as whole days. Values that fail to parse are
 * returned unchanged. The number of fraction digits comes from
 * AdHocSettings.DateArithmeticDecimalPlaces.
 */
using System;

namespace Teltera.AdHoc
{
    [Serializable]
    public class TimePeriodFormatter : BaseFormatter
    {
        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            return typeof(string);
        }
        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            var value = table.Rows[rowNumber][columnNumber];
            if (value == null || Convert.IsDBNull(value)) return null;

            TimeSpan ts;
            if (value is TimeSpan)
                ts = (TimeSpan) value;
            else if (value is DateTime)
                ts = ((DateTime) value) - new DateTime(1900, 1, 1);
            else if (value is decimal)
            {
                // Convert.ToInt32 rounds to nearest, so 1.6 gives 2 days and a negative fraction;
                // the fraction is converted to minutes of a day.
                var days = Convert.ToInt32(value);
                var dhours = ((decimal)value-days)*24*60;
                var dminutes = Convert.ToInt32(dhours);
                var dseconds = Convert.ToInt32((dhours - dminutes) * 60);
                ts = new TimeSpan(days, 0, dminutes, dseconds);
            }
            else
            {
                int fulldays;
                if (Int32.TryParse(value.ToString(), out fulldays))
                    ts = new TimeSpan(fulldays, 0, 0, 0);
                else return value;
            }
                

            string result = ts.Days.ToString();
            
            // With zero or fewer places, only ts.Days is returned, which truncates toward zero, so
            // 1 day 20 hours gives "1".
            if (AdHocSettings.DateArithmeticDecimalPlaces <= 0) return result;

            // Time within the day over 86400 seconds gives the day fraction, so 12 hours gives
            // 0.5.
            var todsecs = Convert.ToDecimal(ts.Hours*60*60 + ts.Minutes*60 + ts.Seconds) / 86400;
            // if duration within a day then there is leading zero and we need to remove it
            string fracPart = string.Format(string.Format("{{0:f{0}}}",  AdHocSettings.DateArithmeticDecimalPlaces), todsecs);
            // Strips the leading "0" or "-0" and keeps the separator, so with two places "0.50"
            // becomes ".50" and 1 day 12 hours gives "1.50".
            string fracPartstr = fracPart[0] == '-' ? fracPart.Substring(2) : fracPart.Substring(1);
            // ts.Days is 0 for negative spans under a day, so the sign is added here; -12 hours
            // gives "-0.50".
            if (ts.Days == 0 && ts.Ticks < 0) result = "-0";
            result = string.Format("{0}{1}", result, fracPartstr);

            return result;
        }
    }
}
