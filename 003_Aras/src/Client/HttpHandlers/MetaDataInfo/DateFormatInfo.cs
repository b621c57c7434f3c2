/*
 * Builds, for one locale, a data-contract object whose serialized member names are the keys of
 * dojo's CLDR gregorian.js bundle, and fills part of it from the .NET DateTimeFormatInfo of that
 * culture. The constructor hands the locale to the base class first. It then copies day names,
 * month names and AM/PM designators straight across, and passes the short and long date and time
 * patterns through convertToCLDR. convertToCLDR rewrites .NET pattern letters into CLDR letters
 * using the static FormatCharMappingStorage table, and leaves quoted literals untouched. The two
 * overridden properties point the base class at gregorian.js inside the dojo cldr nls folder of
 * the running web application.
 */
namespace Aras.Client.HttpHandlers.MetaDataInfo
{
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Web;

	/// <summary>
	/// Container for collecting Date data for the
	/// client site configuration initialization, based on calling .NET culture information.
	/// </summary>
	[DataContract]
	public class DateFormatInfo : AFormatInfo
	{
		#region Format Char Mapping

		/// <summary>
		/// Maps .NET custom date and time pattern letters to their CLDR counterparts. A letter that
		/// is not a key here, such as "d", "M" or "y", is written the same way in both and passes
		/// through unchanged. The list is keyed with the default string comparer, which orders
		/// these keys as ddd, dddd, f, g, K, t, tt, z, and convertToCLDR relies on the reverse of
		/// that order. A new key that overlaps another, as a prefix or inside some value, needs the
		/// same ordering check, or the replacements will overwrite each other. The table is static
		/// and shared by every instance; the code here only reads it.
		/// </summary>
		private static SortedList <string, string> FormatCharMappingStorage =
		new SortedList <string, string>
		{
			{"ddd", "EEE"},
			{"dddd", "EEEE"},
			{"t", "a"},
			{"tt", "a"},
			{"g", "G"},
			{"K", "vz"},
			{"f", "S"},
			{"z", "Z"}
		};

		#endregion

		#region The gregorian.js parameters (ordered according to the source file)

		/// <summary>
		/// Each field in this region exists only to be serialized, and DataMember is what makes a
		/// private field part of the contract. The key written out is the DataMember Name, not the
		/// field name, so renaming a field changes nothing for the client, while changing a Name
		/// changes the key the client receives. The analyzer suppression is there because most of
		/// these fields are written by no code in this class. The constructor assigns nineteen of
		/// them, and nothing in this class assigns the rest.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Minute")]
		private string _dateTimeFormats_AppendItem_Minute;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Month")]
		private string _dateTimeFormats_AppendItem_Month;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Quarter")]
		private string _dateTimeFormat_sAppendItem_Quarter;

		/// <summary>
		/// Set by the constructor from AbbreviatedDayNames, the same source as days-format-abbr, so
		/// these two keys carry equal arrays.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "days-format-narrow")]
		private string[] _days_format_narrow;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "eraNames")]
		private string[] _eraNames;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Hour")]
		private string _dateTimeFormatsAppendItemHour;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Year")]
		private string _dateTimeFormatsAppendItemYear;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Day")]
		private string _dateTimeFormats_appendItem_Day;

		/// <summary>
		/// None of the dateTimeFormat-* keys, whether full, long, medium or short, is assigned by
		/// the constructor.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormat-full")]
		private string _dateTimeFormat_full;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Week")]
		private string _dateTimeFormats_appendItem_Week;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Era")]
		private string _dateTimeFormats_appendItem_Era;

		/// <summary>
		/// None of the dateFormatItem-* fields in this region is assigned in this class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yM")]
		private string _dateFormatItem_yM;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Second")]
		private string _dateTimeFormats_appendItem_Second;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Day-Of-Week")]
		private string _dateTimeFormats_appendItem_Day_Of_Week;

		/// <summary>
		/// Set by the constructor from ShortestDayNames, like days-standAlone-narrow and
		/// days-format-short, so all three carry the same names in .NET order, Sunday first.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "days-standAlone-short")]
		private string[] _days_standAlone_short;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "months-format-narrow")]
		private string[] _months_format_narrow;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "quarters-standAlone-narrow")]
		private string[] _quarters_standAlone_narrow;

		/// <summary>
		/// The field-* entries, including the relative ones, are likewise not assigned in this
		/// class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-weekday")]
		private string _field_weekday;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yQQQ")]
		private string _dateFormatItem_yQQQ;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMEd")]
		private string _dateFormatItem_yMEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-GyMMMEd")]
		private string _dateFormatItem_GyMMMEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMMEd")]
		private string _dateFormatItem_MMMEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "eraNarrow")]
		private string[] _eraNarrow;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMM")]
		private string _dateFormatItem_yMM;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "days-format-short")]
		private string[] _days_format_short;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormat-long")]
		private string _dateFormat_long;

		/// <summary>
		/// Set from MonthGenitiveNames, the form .NET uses when a month name stands next to a day
		/// number. For a culture with no separate genitive form, it holds the same names as
		/// MonthNames.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "months-format-wide")]
		private string[] _months_format_wide;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormat-medium")]
		private string _dateTimeFormat_medium;

		/// <summary>
		/// Set by the constructor from PMDesignator. Only the wide am and pm pair is filled; the
		/// abbreviated, narrow and stand-alone variants are not assigned in this class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-pm")]
		private string _dayPeriods_format_wide_pm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormat-full")]
		private string _dateFormat_full;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-Md")]
		private string dateFormatItem_Md;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-abbr-am")]
		private string _dayPeriods_format_abbr_am;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMd")]
		private string _dateFormatItem_yMd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-era")]
		private string _field_era;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "months-standAlone-wide")]
		private string[] _months_standAlone_wide;

		/// <summary>
		/// This is one of only four pattern keys the constructor fills, each passed through
		/// convertToCLDR. The medium and full date and time patterns are not assigned here.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "timeFormat-short")]
		private string _timeFormat_short;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "quarters-format-wide")]
		private string[] _quarters_format_wide;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "timeFormat-long")]
		private string _timeFormat_long;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMM")]
		private string _dateFormatItem_yMMM;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yQQQQ")]
		private string _dateFormatItem_yQQQQ;

		/// <summary>
		/// Unlike its neighbours, this field is internal, so other code in the same assembly can
		/// read or assign it directly. Its serialized key is still the DataMember Name.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-year")]
		internal string _field_year;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMdd")]
		private string _dateFormatItem_MMdd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-hour")]
		private string _field_hour;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "months-format-abbr")]
		private string[] _months_format_abbr;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "timeFormat-full")]
		private string _timeFormat_full;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-E")]
		private string _dateFormatItem_E;

		/// <summary>
		/// The relative keys carry '+' and '-' in their names, which a field name cannot. The
		/// DataMember Name alone supplies the key, and the matching fields spell the sign out in
		/// words.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-day-relative+0")]
		private string _field_day_relative_plus_0;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-day-relative+1")]
		private string _field_day_relative_plus_1;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-GyMMMd")]
		private string _dateFormatItem_GyMMMd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-day-relative+2")]
		private string _field_day_relative_plus_2;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-H")]
		private string _dateFormatItem_H;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "months-standAlone-abbr")]
		private string[] _months_standAlone_abbr;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "quarters-format-abbr")]
		private string[] _quarters_format_abbr;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "quarters-standAlone-wide")]
		private string[] _quarters_standAlone_wide;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-Gy")]
		private string _dateFormatItemGy;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-M")]
		private string _dateFormatItem_M;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "days-standAlone-wide")]
		private string[] _days_standAlone_wide;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yLLLL")]
		private string _dateFormatItem_yLLLL;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "timeFormat-medium")]
		private string _timeFormat_medium;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-Hm")]
		private string _dateFormatItem_Hm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "quarters-standAlone-abbr")]
		private string[] _quarters_standAlone_abbr;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "eraAbbr")]
		private string[] _eraAbbr;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-minute")]
		private string _field_minute;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-dayperiod")]
		private string _field_dayperiod;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "days-standAlone-abbr")]
		private string[] _days_standAlone_abbr;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-d")]
		private string _dateFormatItem_d;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-ms")]
		private string _dateFormatItem_ms;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "quarters-format-narrow")]
		private string[] _quarters_format_narrow;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-day-relative+-1")]
		private string _field_day_relative_plus_minus_1;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-h")]
		private string _dateFormatItem_h;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormat-long")]
		private string _dateTimeFormat_long;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-am")]
		private string _dayPeriods_format_narrow_am;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-day-relative+-2")]
		private string _field_day_relative_plus_minul_2;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMMd")]
		private string _dateFormatItem_MMMd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MEd")]
		private string _dateFormatItem_MEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMMM")]
		private string _dateFormatItem_yMMMM;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-day")]
		private string _field_day;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "days-format-wide")]
		private string[] _days_format_wide;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-zone")]
		private string _field_zone;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-y")]
		private string _dateFormatItem_y;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "months-standAlone-narrow")]
		private string[] _months_standAlone_narrow;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-year-relative+-1")]
		private string _field_year_relative_plus_minus_1;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-month-relative+-1")]
		private string _field_month_relative_plus_minus_1;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-hm")]
		private string _dateFormatItem_hm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-abbr-pm")]
		private string _dayPeriods_format_abbr_pm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "days-format-abbr")]
		private string[] _days_format_abbr;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMMd")]
		private string _dateFormatItem_yMMMd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "days-standAlone-narrow")]
		private string[] _days_standAlone_narrow;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMM")]
		private string _dateFormatItem_MMM;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-month")]
		private string _field_month;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-am")]
		private string _dayPeriods_format_wide_am;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormat-short")]
		private string _dateFormat_short;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-second")]
		private string _field_second;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMMEd")]
		private string _dateFormatItem_yMMMEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-month-relative+0")]
		private string _field_month_relative_plus_0;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-month-relative+1")]
		private string _field_month_relative_plus_1;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-Ed")]
		private string _dateFormatItem_Ed;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormats-appendItem-Timezone")]
		private string _dateTimeFormats_appendItem_Timezone;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-week")]
		private string _field_week;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormat-medium")]
		private string _dateFormat_medium;
		
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-year-relative+0")]
		private string _field_year_relative_plus_0;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-week-relative+-1")]
		private string _field_week_relative_plus_minus_1;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-year-relative+1")]
		private string _field_year_relative_plus_1;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-pm")]
		private string _dayPeriods_format_narrow_pm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateTimeFormat-short")]
		private string _dateTimeFormat_short;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-Hms")]
		private string _dateFormatItem_Hms;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-hms")]
		private string _dateFormatItem_hms;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-GyMMM")]
		private string _dateFormatItem_GyMMM;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-week-relative+0")]
		private string _field_week_relative_plus_0;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "field-week-relative+1")]
		private string _field_week_relative_plus_1;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMMMd")]
		private string _dateFormatItem_MMMMd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMMMEd")]
		private string _dateFormatItem_MMMMEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-mmss")]
		private string _dateFormatItem_mmss;

		/// <summary>
		/// DateTimeFormatInfo offers only AM and PM designators, so the noon, morning, evening,
		/// night and similar day-period keys have no source there and the constructor leaves them
		/// unset.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-noon")]
		private string _dayPeriods_format_wide_noon;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-abbr-noon")]
		private string _dayPeriods_format_abbr_noon;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-noon")]
		private string _dayPeriods_format_narrow_noon;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-earlyMorning")]
		private string _dayPeriods_format_wide_earlyMorning;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-morning")]
		private string _dayPeriods_format_wide_morning;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-evening")]
		private string _dayPeriods_format_wide_evening;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMdd")]
		private string _dateFormatItem_yMMdd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-night")]
		private string _dayPeriods_format_wide_night;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMMMdd")]
		private string _dateFormatItem_MMMMdd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMd")]
		private string _dateFormatItem_MMd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-afternoon")]
		private string _dayPeriods_format_wide_afternoon;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-HHmmss")]
		private string _dateFormatItem_HHmmss;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-HHmm")]
		private string _dateFormatItem_HHmm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-Ehm")]
		private string _dateFormatItem_Ehm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-EHm")]
		private string _dateFormatItem_EHm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-EHms")]
		private string _dateFormatItem_EHms;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-Ehms")]
		private string _dateFormatItem_Ehms;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMMdd")]
		private string _dateFormatItem_MMMdd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-standAlone-wide-pm")]
		private string _dayPeriods_standAlone_wide_pm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMMMccccd")]
		private string _dateFormatItem_yMMMMccccd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-standAlone-wide-am")]
		private string _dayPeriods_standAlone_wide_am;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-morning")]
		private string _dayPeriods_format_narrow_morning;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-night")]
		private string _dayPeriods_format_narrow_night;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MEEEEd")]
		private string _dateFormatItem_MEEEEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMEEEEd")]
		private string _dateFormatItem_yMEEEEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMMEEEEd")]
		private string _dateFormatItem_yMMMEEEEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-EEEEd")]
		private string _dateFormatItem_EEEEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-GyMMMEEEEd")]
		private string _dateFormatItem_GyMMMEEEEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-MMMEEEEd")]
		private string _dateFormatItem_MMMEEEEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-lateMorning")]
		private string _dayPeriods_format_wide_lateMorning;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-standAlone-abbr-pm")]
		private string _dayPeriods_standAlone_abbr_pm;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-standAlone-abbr-am")]
		private string _dayPeriods_standAlone_abbr_am;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMMMEd")]
		private string _dateFormatItem_yMMMMEd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dateFormatItem-yMMMMd")]
		private string _dateFormatItem_yMMMMd;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-midDay")]
		private string _dayPeriods_format_narrow_midDay;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-midDay")]
		private string _dayPeriods_format_wide_midDay;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-weeHours")]
		private string _dayPeriods_format_narrow_weeHours;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-earlyMorning")]
		private string _dayPeriods_format_narrow_earlyMorning;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-wide-weeHours")]
		private string _dayPeriods_format_wide_weeHours;

		[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		[DataMember(Name = "dayPeriods-format-narrow-afternoon")]
		private string _dayPeriods_format_narrow_afternoon;

		#endregion

		/// <summary>
		/// Gets the full source directory path.
		/// </summary>
		protected override string SourceDirectoryPath
		{
			// Resolves the app-relative dojo cldr nls folder to a physical path through the
			// current request's server utility. It therefore works only while HttpContext.Current
			// is set, that is, on a thread serving an ASP.NET request; anywhere else
			// HttpContext.Current is null and this getter throws.
			get { return HttpContext.Current.Server.MapPath("~/javascript/dojo/cldr/nls"); }
		}

		/// <summary>
		/// Gets the source file name.
		/// </summary>
		protected override string SourceFileName
		{
			// Together with SourceDirectoryPath, this names gregorian.js under the dojo cldr nls
			// folder, the bundle whose keys the DataMember names mirror.
			get { return "gregorian.js"; }
		}

		/// <summary>
		/// The locale goes to the base constructor before anything here runs. It is then resolved
		/// with CultureInfo.GetCultureInfo, which throws CultureNotFoundException for a name .NET
		/// does not recognise, so no object is produced for such input. For example, "en-US" yields
		/// a LongDatePattern of "dddd, MMMM d, yyyy", which is stored as "EEEE, MMMM d, yyyy".
		/// </summary>
		public DateFormatInfo(string locale)
		: base(locale)
		{
			// GetCultureInfo returns a cached read-only culture, so this DateTimeFormat is shared.
			// The constructor only reads from it.
			var dateTimeFormat = CultureInfo.GetCultureInfo(locale).DateTimeFormat;

			// The day arrays have seven entries in .NET order, Sunday first. The stand-alone
			// short, stand-alone narrow and format short keys all take ShortestDayNames, both wide
			// keys take DayNames, and format abbr and format narrow take AbbreviatedDayNames.
			this._days_standAlone_short = dateTimeFormat.ShortestDayNames;
			this._days_standAlone_narrow = dateTimeFormat.ShortestDayNames;
			this._days_standAlone_wide = dateTimeFormat.DayNames;
			this._days_format_wide = dateTimeFormat.DayNames;
			this._days_format_short = dateTimeFormat.ShortestDayNames;
			this._days_format_abbr = dateTimeFormat.AbbreviatedDayNames;
			this._days_format_narrow = dateTimeFormat.AbbreviatedDayNames;
			// Format-context month keys take the genitive arrays, and stand-alone keys take the
			// nominative ones. In each context the narrow key reuses the abbreviated array. Each
			// .NET month array has 13 entries, the last one empty for a 12-month calendar, and it
			// is stored at that length.
			this._months_format_wide = dateTimeFormat.MonthGenitiveNames;
			this._months_format_abbr = dateTimeFormat.AbbreviatedMonthGenitiveNames;
			this._months_format_narrow = dateTimeFormat.AbbreviatedMonthGenitiveNames;
			this._months_standAlone_wide = dateTimeFormat.MonthNames;
			this._months_standAlone_abbr = dateTimeFormat.AbbreviatedMonthNames;
			this._months_standAlone_narrow = dateTimeFormat.AbbreviatedMonthNames;
			// Each of these patterns is rewritten by convertToCLDR. For en-US, ShortTimePattern
			// "h:mm tt" becomes "h:mm a" and LongTimePattern "h:mm:ss tt" becomes "h:mm:ss a".
			// ShortDatePattern "M/d/yyyy" comes out unchanged, because none of its letters is a
			// mapping key.
			this._timeFormat_short = convertToCLDR(dateTimeFormat.ShortTimePattern);
			this._timeFormat_long = convertToCLDR(dateTimeFormat.LongTimePattern);
			this._dateFormat_short = convertToCLDR(dateTimeFormat.ShortDatePattern);
			this._dateFormat_long = convertToCLDR(dateTimeFormat.LongDatePattern);
			// The AM and PM designators go only to the wide format keys; for en-US they are "AM"
			// and "PM".
			this._dayPeriods_format_wide_am = dateTimeFormat.AMDesignator;
			this._dayPeriods_format_wide_pm = dateTimeFormat.PMDesignator;
		}

		#region Service Logic

		#region Helper methods

		/// <summary>
		/// Turns a .NET custom date and time pattern into a CLDR pattern by plain substring
		/// replacement. The pattern is split at each single quote, each even-indexed segment has
		/// every table key replaced by its value, and the segments are joined back with the same
		/// quotes. An empty pattern splits into one empty segment and comes back empty.
		/// </summary>
		private static string convertToCLDR(string format)
		{
			// The list is walked in descending key order, and that order matters. A key that is a
			// prefix of another sorts before it, so reversing puts "dddd" ahead of "ddd" and "tt"
			// ahead of "t". Walking forward would turn "dddd" into "EEEd" and "tt" into "aa". The
			// order also runs "z" before "K", so the "z" inside K's output "vz" is not rewritten
			// again to "Z".
			// Text between single quotes is a literal, so only the even segments are rewritten.
			string[] segments = format.Split('\'');
			// The index steps by two because Split produces segments that alternate between
			// outside and inside quotes, starting outside at 0. For "h:mm tt 'at'" the segments
			// are "h:mm tt ", "at" and "", so only indices 0 and 2 are rewritten, giving "h:mm a
			// 'at'" with the literal keeping its t. A doubled quote yields an empty segment that
			// keeps the parity right. An unclosed quote leaves all text after it in an odd
			// segment, which is never rewritten.
			for (int index = 0; index < segments.Length; index += 2)
			{
				// Every key is applied to the segment in turn, so each later key sees the output
				// of the earlier ones. Tracing "dddd": z, tt, t, K, g and f find nothing, dddd
				// turns it into "EEEE", and ddd then finds no d left.
				foreach (KeyValuePair <string, string> pair in FormatCharMappingStorage.Reverse())
				{
					// string.Replace with string arguments is ordinal and case-sensitive, so "K"
					// matches only a capital K and the "Z" produced for "z" is never matched
					// again. Every occurrence is replaced, so "fff" becomes "SSS" and "zzz"
					// becomes "ZZZ".
					segments[index] = segments[index].Replace(pair.Key, pair.Value);
				}
			}

			// Joining with the same quote character restores each literal's delimiters, so the
			// output has exactly as many quotes as the input, in the same places relative to the
			// segments.
			return string.Join("'", segments);
		}

		#endregion

		#endregion
	}
}
