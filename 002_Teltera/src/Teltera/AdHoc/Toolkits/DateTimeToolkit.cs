/*
 * Converts date strings between the fixed US form MM/dd/yyyy (optionally followed by " HH:mm:ss")
 * and the short date pattern of AdHocSettings.Culture, turns arbitrary objects into DateTime
 * values, computes the next run time for a RepeatType, and maps week and month numbers to names
 * and back. DateUsToLoc and DateLocToUs mirror each other: both decide whether to carry a time
 * part from a ':' in the input or, for pickers, from ShowTimeInFilterPickers, and both return the
 * input unchanged when parsing fails. GetMonthNumber memoises its lookups in a static dictionary
 * shared by all callers under a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using AdHoc.Test;

namespace Teltera.AdHoc.Toolkits
{
    internal static class DateTimeToolkit
    {
        private const string UsDateFmt = "MM/dd/yyyy";
        private const string TimeFmtSuffix = " HH:mm:ss"; // Suffixed with a space + HH:mm:ss

        /// <summary>
        /// DateTime.MinValue marks a missing date; GetDateTime returns it for null or unparsable
        /// input.
        /// </summary>
        internal static DateTime NullDateTime { get { return DateTime.MinValue; } }

        internal static DateTime GetDateTime(object o)
        {
            if (o == null) return NullDateTime;
            if (o is DateTime) return ((DateTime)o);
            DateTime dt;
            // Non-DateTime values go through ToString and the current thread culture, so the
            // result depends on that culture's date order.
            if (!DateTime.TryParse(o.ToString(), out dt)) return NullDateTime;
            return dt;
        }

        [Tested]
        internal static string DateUsToLoc(string date, bool forPicker)
        {
            if (string.IsNullOrEmpty(date)) return date;
            // The time suffix is used outside pickers only when the string already holds a ':',
            // and in pickers only by setting; e.g. "03/15/2024 14:05:00" parses with "MM/dd/yyyy
            // HH:mm:ss".
            var dateParse = (!forPicker && date.Contains(":")) || (forPicker && AdHocSettings.ShowTimeInFilterPickers)
                                ? TimeFmtSuffix
                                : "";
            DateTime dt;
            try
            {
                dt = DateTime.ParseExact(date,
                                         UsDateFmt + dateParse,
                                         CultureInfo.CreateSpecificCulture("en-US"),
                                         DateTimeStyles.None);
            }
            catch
            {
                // Any mismatch, such as "03/15/2024 14:05" lacking seconds, leaves the original
                // string untouched.
                return date;
            }
            // The same suffix is appended to the local pattern, so times are always printed as
            // 24-hour HH:mm:ss.
            var dateToString = AdHocSettings.Culture.DateTimeFormat.ShortDatePattern + dateParse;
            return dt.ToString(
                dateToString,
                AdHocSettings.Culture);
        }

        [Tested]
        internal static string DateLocToUs(string date, bool forPicker)
        {
            if (string.IsNullOrEmpty(date)) return date;
            DateTime dt;
            try
            {
                // Lenient parsing accepts any form the culture recognises, while strict parsing
                // demands exactly the short date pattern, so a string with a time part fails there
                // and is returned as is.
                if (!AdHocSettings.UseStrictDateTimeFilterParsing)
                {
                    dt = DateTime.Parse(date, AdHocSettings.Culture);
                }
                else
                {
                    dt = DateTime.ParseExact(date,
                                             AdHocSettings.Culture.DateTimeFormat.ShortDatePattern,
                                             AdHocSettings.Culture);
                }
            }
            catch
            {
                return date;
            }
            // The suffix is chosen after parsing, so a parsed time is dropped when the suffix is
            // empty.
            var dateParse = (!forPicker && date.Contains(":")) || (forPicker && AdHocSettings.ShowTimeInFilterPickers)
                                ? TimeFmtSuffix
                                : "";
            return dt.ToString(UsDateFmt + dateParse,
                               CultureInfo.CreateSpecificCulture("en-US"));
        }

        [Tested]
        internal static Utility.DateRef GetNextTime(DateTime date, RepeatType repeatType)
        {
            // Only whole seconds are cleared; milliseconds and smaller ticks are kept.
            date = date.AddSeconds(-date.Second);    // force second to zero so it will be consistent
            switch (repeatType)
            {
                case RepeatType.EveryDay:
                    return new Utility.DateRef(date.AddDays(1));
                case RepeatType.EveryWeekday:
                    {
                        DateTime nextDate = date.AddDays(1);
                        // Weekends are skipped one day at a time, e.g. from Friday the loop steps
                        // past Saturday and Sunday to Monday.
                        while(nextDate.DayOfWeek == DayOfWeek.Sunday || nextDate.DayOfWeek == DayOfWeek.Saturday)
                        {
                            nextDate = nextDate.AddDays(1);
                        }

                        return new Utility.DateRef(nextDate);
                    }
                case RepeatType.EveryWeek:
                    return new Utility.DateRef(date.AddDays(7));
                case RepeatType.EveryTwoWeeks:
                    return new Utility.DateRef(date.AddDays(14));
                case RepeatType.EveryMonth:
                    return new Utility.DateRef(date.AddMonths(1));
                case RepeatType.EveryQuarter:
                    return new Utility.DateRef(date.AddMonths(3));
                case RepeatType.AlertHourly:
                    return new Utility.DateRef(date.AddHours(1));
                case RepeatType.AlertDaily:
                    return new Utility.DateRef(date.AddDays(1));
                default:
                    return new Utility.DateRef(DateTime.MaxValue.AddDays(-42)); // Return future date
            }
        }

        #region Date Helpers

        /// <summary>
        /// Keyed by culture name plus month name; GetMonthNumber locks it because the dictionary is
        /// static and shared.
        /// </summary>
        private static readonly Dictionary<string, int> MonthNumbers = new Dictionary<string, int>();

        internal static DateTime GetFirstDayOfWeek(DateTime day, CultureInfo ci)
        {
            var firstDayOfWeek = (int)ci.DateTimeFormat.FirstDayOfWeek;
            // Counts days back to the culture's first weekday; with Monday first and a Sunday
            // input, i = 0 - 1 = -1, wrapped to 6, giving the previous Monday.
            var i = (int)day.DayOfWeek - firstDayOfWeek;
            if (i < 0) i += 7;

            return day.AddDays(-i);
        }

        internal static DateTime FirstDateOfWeek(int year, int weekOfYear, CultureInfo ci)
        {
            DateTime jan1 = new DateTime(year, 1, 1);
            // Moves to the Thursday of the Sunday-based week holding 1 January, since week 1 under
            // FirstFourDayWeek contains the year's first Thursday; if 1 January is a Saturday, the
            // offset is -2, which gives 30 December.
            int daysOffset = (int)DayOfWeek.Thursday - (int)jan1.DayOfWeek;
            DateTime firstWeekDay = jan1.AddDays(daysOffset);
            int firstWeek = ci.Calendar.GetWeekOfYear(firstWeekDay, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
            // When that Thursday already counts as week 1 of this year, the week number is reduced
            // so that week 1 adds no days.
            if (firstWeek <= 1)
            {
                weekOfYear -= 1;
            }

            // Shifts from the Thursday to the culture's first weekday: -3 days for Monday, -4 for
            // Sunday.
            return firstWeekDay.AddDays(weekOfYear * 7).AddDays((int)ci.DateTimeFormat.FirstDayOfWeek - 4);
        }

        internal static string GetWeekDayName(int dayNum, CultureInfo ci)
        {
            // dayNum is 1-based, with 1 meaning Sunday; values outside 1 to 7 throw.
            return ci.DateTimeFormat.ShortestDayNames[dayNum - 1];
        }

        internal static string GetMonthName(int monthNum, CultureInfo ci)
        {
            // monthNum is 1-based; the array has 13 entries, so 13 is also a valid index.
            return ci.DateTimeFormat.AbbreviatedMonthNames[monthNum - 1];
        }

        internal static int GetMonthNumber(string monthName, CultureInfo ci)
        {
            var key = ci.Name + "\u0007" + monthName;
            int monthNumber;
            lock (MonthNumbers)
            if (!MonthNumbers.TryGetValue(key, out monthNumber))
            {
                var abbreviatedMonthNames = ci.DateTimeFormat.AbbreviatedMonthNames;
                // An unmatched name leaves monthNumber at the array length, so the cached result
                // becomes length + 1, for example 14.
                for (monthNumber = 0; monthNumber < abbreviatedMonthNames.Length; monthNumber++)
                {
                    if (abbreviatedMonthNames[monthNumber] == monthName)
                    {
                        break;
                    }
                }
                // The pre-increment turns the zero-based index into a month number, e.g. index 2
                // becomes 3, and misses are cached too.
                MonthNumbers.Add(key, ++monthNumber);
            }
            return monthNumber;
        }

        #endregion Date Helpers
    }
}
