/*
 * Shows a numeric cell as a weekday name for the current culture. It falls back to the value's
 * text when the value does not parse as an integer or lies outside the handled range.
 */
using System;

namespace Teltera.AdHoc
{
    [Serializable]
    public class WeekNameFormater : BaseFormatter
    {
        public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
        {
            return typeof(string);
        }

        public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
        {
            var value = table.Rows[rowNumber][columnNumber];
            if (value == null || Convert.IsDBNull(value)) return null;
            try
            {
                int day = int.Parse(value.ToString());
                // Reduces values above 7 by sevens into 1..7, so 15 becomes 8 and then 1; zero and
                // negative values stay as they are.
                for (; day > 7; day-=7) { }
                if (day >= 0  && day < 8)
                    return Teltera.AdHoc.Toolkits.DateTimeToolkit.GetWeekDayName(day, CurrentCulture);
            }
            catch { }
            return value.ToString();
        }
    }
}
