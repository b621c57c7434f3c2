/*
 * Converts between Windows time zone ids and Olson names using a fixed pair table, and picks the
 * Windows zones that match a browser's reported UTC offset and label. Both name lookups scan the
 * table. The nested provider also builds its zone list from the table: where the host lacks a
 * Windows id, it takes the Olson zone under the Windows id and rewrites its daylight rule as a
 * yearly floating rule. The provider comes through an interface, so the offset matching can run
 * against any supplied zone set.
 */
namespace Aras.Client.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Maps Windows time zone names to Olson (IANA) names and back, after the CLDR table of
    /// Windows zones (one Olson zone per Windows zone), and finds the Windows zones a browser's
    /// label and UTC offset fit.
    /// </summary>
    public class TimeZoneMapping
    {
        /// <summary>
        /// What the label given to GetWindowsTimeZones is: the browser's zone label (a zone name
        /// such as "Eastern Standard Time" or nothing usable), or an Olson name from the browser.
        /// </summary>
        public enum InputType
        {
            /// <summary>
            /// With Label, GetWindowsTimeZones compares the label with zone ids and with standard
            /// and daylight names; with OlsonName, the label first goes through GetWindowsTimeZone.
            /// </summary>
            Label,
            OlsonName
        }

        /// <summary>
        /// Each row pairs a Windows id with one Olson name. Row order matters: lookups return the
        /// first match, and the provider lists zones in this order, which decides the zone
        /// GetWindowsTimeZone's offset fallback picks.
        /// </summary>
        private static readonly string[,] WindowsToOlson =
        {
            { "Dateline Standard Time", "Etc/GMT+12" }, { "UTC-11", "Etc/GMT+11" }, { "Aleutian Standard Time", "America/Adak" },
            { "Hawaiian Standard Time", "Pacific/Honolulu" }, { "Marquesas Standard Time", "Pacific/Marquesas" }, { "Alaskan Standard Time", "America/Anchorage" },
            { "UTC-09", "Etc/GMT+9" }, { "Pacific Standard Time (Mexico)", "America/Tijuana" }, { "UTC-08", "Etc/GMT+8" },
            { "Pacific Standard Time", "America/Los_Angeles" }, { "US Mountain Standard Time", "America/Phoenix" }, { "Mountain Standard Time (Mexico)", "America/Mazatlan" },
            { "Mountain Standard Time", "America/Denver" }, { "Yukon Standard Time", "America/Whitehorse" }, { "Central America Standard Time", "America/Guatemala" },
            { "Central Standard Time", "America/Chicago" }, { "Easter Island Standard Time", "Pacific/Easter" }, { "Central Standard Time (Mexico)", "America/Mexico_City" },
            { "Canada Central Standard Time", "America/Regina" }, { "SA Pacific Standard Time", "America/Bogota" }, { "Eastern Standard Time (Mexico)", "America/Cancun" },
            { "Eastern Standard Time", "America/New_York" }, { "Haiti Standard Time", "America/Port-au-Prince" }, { "Cuba Standard Time", "America/Havana" },
            { "US Eastern Standard Time", "America/Indiana/Indianapolis" }, { "Turks And Caicos Standard Time", "America/Grand_Turk" }, { "Paraguay Standard Time", "America/Asuncion" },
            { "Atlantic Standard Time", "America/Halifax" }, { "Venezuela Standard Time", "America/Caracas" }, { "Central Brazilian Standard Time", "America/Cuiaba" },
            { "SA Western Standard Time", "America/La_Paz" }, { "Pacific SA Standard Time", "America/Santiago" }, { "Newfoundland Standard Time", "America/St_Johns" },
            { "Tocantins Standard Time", "America/Araguaina" }, { "E. South America Standard Time", "America/Sao_Paulo" }, { "SA Eastern Standard Time", "America/Cayenne" },
            { "Argentina Standard Time", "America/Argentina/Buenos_Aires" }, { "Greenland Standard Time", "America/Nuuk" }, { "Montevideo Standard Time", "America/Montevideo" },
            { "Magallanes Standard Time", "America/Punta_Arenas" }, { "Saint Pierre Standard Time", "America/Miquelon" }, { "Bahia Standard Time", "America/Bahia" },
            { "UTC-02", "Etc/GMT+2" }, { "Azores Standard Time", "Atlantic/Azores" }, { "Cape Verde Standard Time", "Atlantic/Cape_Verde" },
            { "UTC", "Etc/UTC" }, { "GMT Standard Time", "Europe/London" }, { "Greenwich Standard Time", "Atlantic/Reykjavik" },
            { "Sao Tome Standard Time", "Africa/Sao_Tome" }, { "Morocco Standard Time", "Africa/Casablanca" }, { "W. Europe Standard Time", "Europe/Berlin" },
            { "Central Europe Standard Time", "Europe/Budapest" }, { "Romance Standard Time", "Europe/Paris" }, { "Central European Standard Time", "Europe/Warsaw" },
            { "W. Central Africa Standard Time", "Africa/Lagos" }, { "Jordan Standard Time", "Asia/Amman" }, { "GTB Standard Time", "Europe/Bucharest" },
            { "Middle East Standard Time", "Asia/Beirut" }, { "Egypt Standard Time", "Africa/Cairo" }, { "E. Europe Standard Time", "Europe/Chisinau" },
            { "Syria Standard Time", "Asia/Damascus" }, { "West Bank Standard Time", "Asia/Hebron" }, { "South Africa Standard Time", "Africa/Johannesburg" },
            { "FLE Standard Time", "Europe/Kiev" }, { "Israel Standard Time", "Asia/Jerusalem" }, { "South Sudan Standard Time", "Africa/Juba" },
            { "Kaliningrad Standard Time", "Europe/Kaliningrad" }, { "Sudan Standard Time", "Africa/Khartoum" }, { "Libya Standard Time", "Africa/Tripoli" },
            { "Namibia Standard Time", "Africa/Windhoek" }, { "Arabic Standard Time", "Asia/Baghdad" }, { "Turkey Standard Time", "Europe/Istanbul" },
            { "Arab Standard Time", "Asia/Riyadh" }, { "Belarus Standard Time", "Europe/Minsk" }, { "Russian Standard Time", "Europe/Moscow" },
            { "E. Africa Standard Time", "Africa/Nairobi" }, { "Volgograd Standard Time", "Europe/Volgograd" }, { "Iran Standard Time", "Asia/Tehran" },
            { "Arabian Standard Time", "Asia/Dubai" }, { "Astrakhan Standard Time", "Europe/Astrakhan" }, { "Azerbaijan Standard Time", "Asia/Baku" },
            { "Russia Time Zone 3", "Europe/Samara" }, { "Mauritius Standard Time", "Indian/Mauritius" }, { "Saratov Standard Time", "Europe/Saratov" },
            { "Georgian Standard Time", "Asia/Tbilisi" }, { "Caucasus Standard Time", "Asia/Yerevan" }, { "Afghanistan Standard Time", "Asia/Kabul" },
            { "West Asia Standard Time", "Asia/Tashkent" }, { "Ekaterinburg Standard Time", "Asia/Yekaterinburg" }, { "Pakistan Standard Time", "Asia/Karachi" },
            { "Qyzylorda Standard Time", "Asia/Qyzylorda" }, { "India Standard Time", "Asia/Kolkata" }, { "Sri Lanka Standard Time", "Asia/Colombo" },
            { "Nepal Standard Time", "Asia/Kathmandu" }, { "Central Asia Standard Time", "Asia/Almaty" }, { "Bangladesh Standard Time", "Asia/Dhaka" },
            { "Omsk Standard Time", "Asia/Omsk" }, { "Myanmar Standard Time", "Asia/Yangon" }, { "SE Asia Standard Time", "Asia/Bangkok" },
            { "Altai Standard Time", "Asia/Barnaul" }, { "W. Mongolia Standard Time", "Asia/Hovd" }, { "North Asia Standard Time", "Asia/Krasnoyarsk" },
            { "N. Central Asia Standard Time", "Asia/Novosibirsk" }, { "Tomsk Standard Time", "Asia/Tomsk" }, { "China Standard Time", "Asia/Shanghai" },
            { "North Asia East Standard Time", "Asia/Irkutsk" }, { "Singapore Standard Time", "Asia/Singapore" }, { "W. Australia Standard Time", "Australia/Perth" },
            { "Taipei Standard Time", "Asia/Taipei" }, { "Ulaanbaatar Standard Time", "Asia/Ulaanbaatar" }, { "Aus Central W. Standard Time", "Australia/Eucla" },
            { "Transbaikal Standard Time", "Asia/Chita" }, { "Tokyo Standard Time", "Asia/Tokyo" }, { "North Korea Standard Time", "Asia/Pyongyang" },
            { "Korea Standard Time", "Asia/Seoul" }, { "Yakutsk Standard Time", "Asia/Yakutsk" }, { "Cen. Australia Standard Time", "Australia/Adelaide" },
            { "AUS Central Standard Time", "Australia/Darwin" }, { "E. Australia Standard Time", "Australia/Brisbane" }, { "AUS Eastern Standard Time", "Australia/Sydney" },
            { "West Pacific Standard Time", "Pacific/Port_Moresby" }, { "Tasmania Standard Time", "Australia/Hobart" }, { "Vladivostok Standard Time", "Asia/Vladivostok" },
            { "Lord Howe Standard Time", "Australia/Lord_Howe" }, { "Bougainville Standard Time", "Pacific/Bougainville" }, { "Russia Time Zone 10", "Asia/Srednekolymsk" },
            { "Magadan Standard Time", "Asia/Magadan" }, { "Norfolk Standard Time", "Pacific/Norfolk" }, { "Sakhalin Standard Time", "Asia/Sakhalin" },
            { "Central Pacific Standard Time", "Pacific/Guadalcanal" }, { "Russia Time Zone 11", "Asia/Kamchatka" }, { "New Zealand Standard Time", "Pacific/Auckland" },
            { "UTC+12", "Etc/GMT-12" }, { "Fiji Standard Time", "Pacific/Fiji" }, { "Chatham Islands Standard Time", "Pacific/Chatham" },
            { "UTC+13", "Etc/GMT-13" }, { "Tonga Standard Time", "Pacific/Tongatapu" }, { "Samoa Standard Time", "Pacific/Apia" },
            { "Line Islands Standard Time", "Pacific/Kiritimati" }
        };

        /// <summary>
        /// Supplies the zones searched by GetWindowsTimeZone's offset fallback and by
        /// GetWindowsTimeZones; it is set once in the constructor and is never null.
        /// </summary>
        private readonly ITimeZoneInfoProvider _provider;

        /// <summary>
        /// Defaults to the nested provider, which is built from the table.
        /// </summary>
        public TimeZoneMapping()
            : this(new TimeZoneInfoProvider())
        {
        }

        public TimeZoneMapping(ITimeZoneInfoProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            _provider = provider;
        }

        /// <summary>
        /// Yields the rows lazily as Windows-to-Olson pairs; each enumeration walks the whole array
        /// again, so every lookup is a linear scan of the table.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> Table
        {
            get
            {
                for (var i = 0; i < WindowsToOlson.GetLength(0); i++)
                {
                    yield return new KeyValuePair<string, string>(WindowsToOlson[i, 0], WindowsToOlson[i, 1]);
                }
            }
        }

        /// <summary>
        /// The Olson name of a Windows zone (names compared ignoring case); null for an unknown one.
        /// </summary>
        public string GetOlsonTimeZone(string windowsTimeZoneName)
        {
            // Example: "pacific standard time" matches the Pacific Standard Time row and returns
            // America/Los_Angeles; a null or unlisted name returns null.
            return Table.Where(pair => string.Equals(pair.Key, windowsTimeZoneName, StringComparison.OrdinalIgnoreCase))
                        .Select(pair => pair.Value).FirstOrDefault();
        }

        /// <summary>
        /// The Windows zone of an Olson name: the table's entry, else the first Windows zone whose
        /// zone has the same UTC offsets in January and July; null when there is none.
        /// </summary>
        public string GetWindowsTimeZone(string olsonTimeZoneName)
        {
            // Reverse lookup on the Olson column, ignoring case; the first row with that Olson
            // name wins.
            var windowsName = Table.Where(pair => string.Equals(pair.Value, olsonTimeZoneName, StringComparison.OrdinalIgnoreCase))
                                   .Select(pair => pair.Key).FirstOrDefault();
            // A table hit, or a null or empty name, ends here; only unlisted Olson names go on to
            // the offset comparison.
            if (windowsName != null || string.IsNullOrEmpty(olsonTimeZoneName))
            {
                return windowsName;
            }

            TimeZoneInfo olsonZone;
            try
            {
                // The system is asked for the Olson id directly, not through the provider, so the
                // result depends on the host knowing that id; an unknown id returns null.
                olsonZone = TimeZoneInfo.FindSystemTimeZoneById(olsonTimeZoneName);
            }
            catch (TimeZoneNotFoundException)
            {
                return null;
            }
            // Takes the first provider zone, in table order, whose January and July offsets equal
            // the Olson zone's; zones with equal offsets but different transition dates are not
            // told apart.
            var match = _provider.GetSystemTimeZones().FirstOrDefault(zone => SameOffsets(zone, olsonZone));
            return match == null ? null : match.Id;
        }

        /// <summary>
        /// The Windows zones whose UTC offset at the given local time is the given offset; of these,
        /// those the label names (by Windows name, standard or daylight name, or as an Olson name)
        /// when there are any.
        /// </summary>
        public IEnumerable<TimeZoneInfo> GetWindowsTimeZones(string label, InputType inputType, DateTime localTime, TimeSpan offsetBetweenLocalTimeAndUtcTime)
        {
            // The offset is local time minus UTC, so subtracting it from the browser's local time
            // gives the UTC instant; for example, local 14:00 with an offset of +02:00 gives 12:00
            // UTC.
            var utcTime = DateTime.SpecifyKind(localTime - offsetBetweenLocalTimeAndUtcTime, DateTimeKind.Utc);
            // A zone is a candidate when its offset at that instant equals the reported one, so
            // any daylight saving in effect at that moment counts.
            var candidates = _provider.GetSystemTimeZones().Where(zone => zone.GetUtcOffset(utcTime) == offsetBetweenLocalTimeAndUtcTime).ToList();
            if (string.IsNullOrEmpty(label))
            {
                return candidates;
            }

            List<TimeZoneInfo> named;
            if (inputType == InputType.OlsonName)
            {
                // An Olson label maps to at most one Windows id, from the table or from the offset
                // fallback; a null mapping matches no candidate.
                var windowsName = GetWindowsTimeZone(label);
                named = candidates.Where(zone => zone.Id == windowsName).ToList();
            }
            else
            {
                // A label matches a zone's id, standard name or daylight name, ignoring case, so a
                // daylight name sent by the browser in summer still finds its zone.
                named = candidates.Where(zone => string.Equals(zone.Id, label, StringComparison.OrdinalIgnoreCase)
                                                 || string.Equals(zone.StandardName, label, StringComparison.OrdinalIgnoreCase)
                                                 || string.Equals(zone.DaylightName, label, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            // A label that names none of the candidates is ignored rather than emptying the
            // result, so the offset match alone decides.
            return named.Count > 0 ? named : candidates;
        }

        private static bool SameOffsets(TimeZoneInfo first, TimeZoneInfo second)
        {
            // Offsets are compared at mid-January and mid-July of the current UTC year, one date
            // in each half of the year; two zones pass only when both pairs of offsets agree.
            var year = DateTime.UtcNow.Year;
            var january = new DateTime(year, 1, 15, 12, 0, 0, DateTimeKind.Utc);
            var july = new DateTime(year, 7, 15, 12, 0, 0, DateTimeKind.Utc);
            return first.GetUtcOffset(january) == second.GetUtcOffset(january) && first.GetUtcOffset(july) == second.GetUtcOffset(july);
        }

        /// <summary>
        /// The Windows zones of the table. Where the system knows zones by Olson names only (Linux,
        /// Mono), each is made from its Olson zone under the Windows name.
        /// </summary>
        public class TimeZoneInfoProvider : ITimeZoneInfoProvider
        {
            /// <summary>
            /// Zones are built in table order; a row that resolves neither by its Windows id nor by
            /// its Olson name is left out, so the list can be shorter than the table.
            /// </summary>
            public ReadOnlyCollection<TimeZoneInfo> GetSystemTimeZones()
            {
                var zones = new List<TimeZoneInfo>();
                foreach (var pair in Table)
                {
                    var zone = Find(pair.Key, pair.Value);
                    if (zone != null)
                    {
                        zones.Add(zone);
                    }
                }
                return zones.AsReadOnly();
            }

            /// <summary>
            /// An id outside the table gives a null Olson name, so it resolves only if the system
            /// knows that id, and otherwise throws TimeZoneNotFoundException; the key comparison
            /// here is case-sensitive, unlike in GetOlsonTimeZone.
            /// </summary>
            public TimeZoneInfo FindSystemTimeZoneById(string Id)
            {
                var olson = Table.Where(pair => pair.Key == Id).Select(pair => pair.Value).FirstOrDefault();
                var zone = Find(Id, olson);
                if (zone == null)
                {
                    throw new TimeZoneNotFoundException(Id);
                }
                return zone;
            }

            private static TimeZoneInfo Find(string windowsName, string olsonName)
            {
                try
                {
                    // Where the system knows the Windows id, its own zone is returned unchanged.
                    return TimeZoneInfo.FindSystemTimeZoneById(windowsName);
                }
                catch (TimeZoneNotFoundException)
                {
                }
                // Only a Windows id with no table row reaches this point with a null Olson name.
                if (olsonName == null)
                {
                    return null;
                }
                try
                {
                    var olson = TimeZoneInfo.FindSystemTimeZoneById(olsonName);
                    // The custom zone keeps the Olson zone's base offset and names but carries the
                    // Windows id, so callers that compare Id with Windows names find it.
                    return TimeZoneInfo.CreateCustomTimeZone(windowsName, olson.BaseUtcOffset, olson.DisplayName, olson.StandardName, olson.DaylightName, CurrentRules(olson));
                }
                catch (TimeZoneNotFoundException)
                {
                    return null;
                }
            }

            /// <summary>
            /// The zone's daylight saving rule of this year as one rule for all years (transitions on
            /// the same weekday of the same week of the month), as a Windows zone has it; Mono gives
            /// one fixed-date rule per period, which a custom zone does not take.
            /// </summary>
            private static TimeZoneInfo.AdjustmentRule[] CurrentRules(TimeZoneInfo zone)
            {
                var year = DateTime.UtcNow.Year;
                // Takes the first daylight rule that starts this year; a zone with no such rule
                // gets no rules and so becomes a fixed-offset zone.
                var rule = zone.GetAdjustmentRules().FirstOrDefault(r => r.DaylightDelta != TimeSpan.Zero && r.DateStart.Year == year);
                // A rule that already floats is kept as it is; only a fixed-date rule is
                // rewritten.
                if (rule == null || !rule.DaylightTransitionStart.IsFixedDateRule)
                {
                    return rule == null ? new TimeZoneInfo.AdjustmentRule[0] : new[] { rule };
                }
                // The rewritten rule covers all dates, so this year's transitions repeat in every
                // year of the custom zone.
                return new[]
                {
                    TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, rule.DaylightDelta,
                        Floating(rule.DaylightTransitionStart, rule.DateStart.Year), Floating(rule.DaylightTransitionEnd, rule.DateEnd.Year))
                };
            }

            private static TimeZoneInfo.TransitionTime Floating(TimeZoneInfo.TransitionTime transition, int year)
            {
                var date = new DateTime(year, transition.Month, transition.Day);
                // Week 5 means the last such weekday of the month, and a day within the last seven
                // days of the month gets it; any other day gets (day - 1) / 7 + 1. Example: the
                // 10th of a 31-day month gives week 2, and the 27th gives week 5.
                var week = date.Day + 7 > DateTime.DaysInMonth(year, transition.Month) ? 5 : (date.Day - 1) / 7 + 1;
                // The weekday is that of the transition date in the rule's year, so the floating
                // rule falls on the same date in that year.
                return TimeZoneInfo.TransitionTime.CreateFloatingDateRule(transition.TimeOfDay, transition.Month, week, date.DayOfWeek);
            }
        }
    }
}
