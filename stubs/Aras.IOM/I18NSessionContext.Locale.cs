// Stand-in for the PLM client API (IOM): the session's locale, language and corporate time offset
// that part 009 reads. The stand-in's corporate time is UTC (the store keeps UTC); the session's locale
// and time zone are those its connection was made with, else those of the machine the session runs on.
using System;
using System.Globalization;

namespace Aras.IOM
{
	public partial class I18NSessionContext
	{
		public string GetLocale()
		{
			var name = string.IsNullOrEmpty(_locale) ? CultureInfo.CurrentCulture.Name : _locale;
			return string.IsNullOrEmpty(name) ? "en-US" : name;
		}

		public string GetLanguageCode()
		{
			return new CultureInfo(GetLocale()).TwoLetterISOLanguageName;
		}

		/// <summary>Suffix of multilingual columns: none for the default language "en", else "_" and the code.</summary>
		public string GetLanguageSuffix()
		{
			var code = GetLanguageCode();
			return code == "en" ? string.Empty : "_" + code;
		}

		/// <summary>Minutes to add to a corporate (UTC) time to get the session's local time.</summary>
		public int GetCorporateToLocalOffset()
		{
			var zone = string.IsNullOrEmpty(_timeZone) ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(_timeZone);
			return (int)zone.GetUtcOffset(DateTime.UtcNow).TotalMinutes;
		}
	}
}
