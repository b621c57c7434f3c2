/*
 * Resolves time zones from the host system's list and converts dates between UTC and local time.
 * Both conversion methods try a time zone id first and fall back to a fixed minute offset, where
 * -1 means no shift. Utility.NullDateTime passes through unchanged, and an offset that pushes a
 * date out of range yields it as well. GetUtcDateTime handles local times that fall in a
 * daylight-saving gap by first moving them forward with GetTransitionTimeDateTime. Every lookup
 * reads the same cached zone list.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;


namespace Teltera.AdHoc
{
    internal static class TimeZoneResolver
    {
        /// <summary>
        /// Cache for the system zone list; stays null until TimeZoneInfos is first read.
        /// </summary>
        private static ReadOnlyCollection<TimeZoneInfo> timeZoneInfos;

        /// <summary>
        /// Loads TimeZoneInfo.GetSystemTimeZones once on first access and returns that same
        /// collection on every later call.
        /// </summary>
        internal static ReadOnlyCollection<TimeZoneInfo> TimeZoneInfos
        {
            get
            {
                if (timeZoneInfos == null)
                {
                    timeZoneInfos = TimeZoneInfo.GetSystemTimeZones();
                }

                return timeZoneInfos;
            }
        }

        /// <summary>
        /// Converts a UTC date to local time, using the named zone if it exists and otherwise the
        /// offset.
        /// </summary>
        public static DateTime GetLocalDateTime(DateTime source, int offsetInMinutes, string timezoneId)
        {
            if (source == Utility.NullDateTime)
            {
                return source;
            }

            if (!string.IsNullOrEmpty(timezoneId))
            {
                // Id matching is exact and case-sensitive; an unknown id falls through to the
                // offset path instead of failing.
                var tz = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == timezoneId);

                if (tz != null)
                {
                    return TimeZoneInfo.ConvertTimeFromUtc(source, tz);
                }
            }

            try
            {
                // AddMinutes throws when the result leaves the DateTime range; the catch turns
                // that into NullDateTime.
                return offsetInMinutes == -1 ? source : source.AddMinutes(offsetInMinutes);
            }
            catch
            {
                return Utility.NullDateTime;
            }
        }

        private static DateTime GetTransitionTimeDateTime(int year, TimeZoneInfo.TransitionTime ttMoment)
        {
            DateTime firstMoment;
            DateTime firstOfMonth = new DateTime(year, ttMoment.Month, 1);
            firstMoment = firstOfMonth.AddTicks(ttMoment.TimeOfDay.Ticks);
            if (!ttMoment.IsFixedDateRule)
            {
                // Week is 1-based. When the weekday falls before day 1's weekday, one week is
                // taken back and 7 days added, so the first match is found. Example: day 1 is
                // Friday, rule wants Sunday of week 2, so weeksToAdd = 0, daysToAdd = 2, result day 3.
                int weeksToAdd = ttMoment.Week - 1;
                int daysToAdd = (int)(ttMoment.DayOfWeek - firstMoment.DayOfWeek);
                if (daysToAdd < 0)
                {
                    weeksToAdd--;
                    daysToAdd += 7;
                }
                return firstMoment.AddDays(weeksToAdd * 7 + daysToAdd);
            }
            // A fixed-date rule names the day of the month directly, so day 15 adds 14 days to the
            // first.
            return firstMoment.AddDays(ttMoment.Day - 1);
        }

        /// <summary>
        /// Reverse of GetLocalDateTime: converts a local date to UTC through the named zone or by
        /// subtracting the offset.
        /// </summary>
        public static DateTime GetUtcDateTime(DateTime source, int offsetInMinutes, string timezoneId)
        {
            if (source == Utility.NullDateTime)
            {
                return source;
            }

            if (!string.IsNullOrEmpty(timezoneId))
            {
                var tz = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == timezoneId);

                if (tz != null)
                {
                    // An invalid time is one skipped when clocks go forward; ConvertTimeToUtc
                    // rejects it with an exception. The first adjustment rule whose daylight
                    // window in that year contains the time moves it forward by the rule's delta,
                    // so 02:30 with a one-hour delta becomes 03:30.
                    if (tz.IsInvalidTime(source))
                    {
                        foreach (var rule in tz.GetAdjustmentRules())
                        {
                            // Transitions are computed for the source's year, so the shift
                            // matches dates inside that year's DST window.
                            DateTime now = source;
                            DateTime StartTime = GetTransitionTimeDateTime(now.Year, rule.DaylightTransitionStart);
                            DateTime EndTime = GetTransitionTimeDateTime(now.Year, rule.DaylightTransitionEnd);
                            if (source >= StartTime && source <= EndTime)
                            {
                                source = source.Add(rule.DaylightDelta);
                                break;
                            }
                        }
                    }

                    return TimeZoneInfo.ConvertTimeToUtc(source, tz);
                }
            }

            try
            {
                return (offsetInMinutes == -1) ? source : source.AddMinutes(-1 * offsetInMinutes);
            }
            catch
            {
                return Utility.NullDateTime;
            }
        }

        /// <summary>
        /// Compares only BaseUtcOffset, so daylight saving is ignored, and the first zone in system
        /// order wins when several share an offset. With no match the result is UTC.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneForOffset(int offsetInMinutes)
        {
            return TimeZoneInfos.FirstOrDefault(tzi => tzi.BaseUtcOffset.TotalMinutes == offsetInMinutes) ?? TimeZoneInfo.Utc;
        }

        /// <summary>
        /// A null or unknown id gives UTC rather than null.
        /// </summary>
        public static TimeZoneInfo GetTimeZoneFromId(string timeZoneId)
        {
            return TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == timeZoneId) ?? TimeZoneInfo.Utc;
        }

        /// <summary>
        /// Maps an offset to a fixed representative zone for its whole hour.
        /// </summary>
        public static TimeZoneInfo GetImpliedTimeZoneInfoForOffset(int offsetInMinutes)
        {
            TimeZoneInfo timeZoneInfo = null;

            // Integer division truncates toward zero, so -330 minutes gives -5 (Eastern) and 330
            // gives 5 (Pakistan). Hours outside -12 to 13 match no case.
            switch (offsetInMinutes / 60)
            {
                case -12:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Dateline Standard Time"); //dateline
                    break;
                case -11:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Samoa Standard Time"); //Samoa
                    break;
                case -10:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Hawaiian Standard Time"); //hawaiian
                    break;
                case -9:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Alaskan Standard Time"); //alaskan
                    break;
                case -8:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Pacific Standard Time"); //pacific
                    break;
                case -7:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "US Mountain Standard Time"); //mountain
                    break;
                case -6:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Central America Standard Time"); //Central America
                    break;
                case -5:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Eastern Standard Time"); //Eastern
                    break;
                case -4:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Atlantic Standard Time"); //atlantic
                    break;
                case -3:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Argentina Standard Time"); //Argentina
                    break;
                case -2:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Mid-Atlantic Standard Time"); //Mid-Atlantic
                    break;
                case -1:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Azores Standard Time"); //Azores
                    break;
                case 0:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "GMT Standard Time"); // GMT / London
                    break;
                case 1:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "W. Europe Standard Time"); //europe
                    break;
                case 2:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "GTB Standard Time"); //east Europe
                    break;
                case 3:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Russian Standard Time"); //Russia
                    break;
                case 4:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Arabian Standard Time"); //Arabian
                    break;
                case 5:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Pakistan Standard Time"); //Pakistan
                    break;
                case 6:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Central Asia Standard Time"); //Central Asia
                    break;
                case 7:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "SE Asia Standard Time"); //SE Asia
                    break;
                case 8:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "China Standard Time"); //China
                    break;
                case 9:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Tokyo Standard Time"); //Tokyo
                    break;
                case 10:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "AUS Eastern Standard Time"); //AUS Eastern
                    break;
                case 11:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Central Pacific Standard Time"); //Central Pacific
                    break;
                case 12:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Fiji Standard Time"); //Fiji
                    break;
                case 13:
                    timeZoneInfo = TimeZoneInfos.FirstOrDefault(tzi => tzi.Id == "Tonga Standard Time"); //Tonga
                    break;
            }

            // Used when the hour has no case or the named zone is absent from the system list;
            // that lookup needs an exact base offset match, else UTC.
            return timeZoneInfo ?? GetTimeZoneForOffset(offsetInMinutes);
        }
    }
}
