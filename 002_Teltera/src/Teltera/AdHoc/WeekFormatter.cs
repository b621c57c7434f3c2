/*
 * Renders a 'year:week' cell value, such as '2020:5', as the first and last day of that week in
 * 'MMM dd' form, with the year in parentheses when IncludeYear is set.
 */
namespace Teltera.AdHoc
{
    using System;
	using Teltera.AdHoc.Database;
	using Teltera.AdHoc.Toolkits;

    [Serializable]
    public class WeekFormatter : BaseFormatter
	{
        public bool IncludeYear { get; set; }

		public override Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field)
		{
			return typeof(String);
		}

		public override object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField)
		{
            object value = table.Rows[rowNumber][columnNumber];
            if (value == null || Convert.IsDBNull(value)) return null;
            string adHocHashedWeekYear = value.ToString();

            // An empty value or a lone ':' gives an empty string, while null or DBNull gives null.
            if (string.IsNullOrEmpty(adHocHashedWeekYear) || adHocHashedWeekYear.Trim() == ":")
                return string.Empty;
            string[] weekYear = adHocHashedWeekYear.Split(':');
            int year = int.Parse(weekYear[0]);
            int week = int.Parse(weekYear[1]);
            // The first day comes from DateTimeToolkit.FirstDateOfWeek using the current culture,
            // and the last day is six days later.
            DateTime firstDateOfWeek = DateTimeToolkit.FirstDateOfWeek(year, week, CurrentCulture);
            DateTime lastDateOfWeek = firstDateOfWeek.AddDays(6);

            string firstDateOfWeekStr = firstDateOfWeek.ToString("MMM dd", CurrentCulture);
            string lastDateOfWeekStr = lastDateOfWeek.ToString("MMM dd", CurrentCulture);

            if (IncludeYear)
                return string.Format("{0} - {1} ({2})", firstDateOfWeekStr, lastDateOfWeekStr, year);
            return string.Format("{0} - {1}", firstDateOfWeekStr, lastDateOfWeekStr);
		}
	}

}
