// Stand-in for the PLM client API (IOM): the session's locale context that part 006 reads the time zone from.
using System;

namespace Aras.IOM
{
	public partial class Innovator
	{
		/// <summary>The context of the session: the locale and time zone its connection was made with.</summary>
		public I18NSessionContext getI18NSessionContext()
		{
			var connection = _connection as HttpServerConnection;
			return new I18NSessionContext(connection?.Locale, connection?.TimeZoneName);
		}
	}

	/// <summary>The session's time zone: the one its connection was made with, else the time zone of the machine the session runs on.</summary>
	public partial class I18NSessionContext
	{
		private readonly string _locale;
		private readonly string _timeZone;

		internal I18NSessionContext(string locale, string timeZone)
		{
			_locale = locale;
			_timeZone = timeZone;
		}

		public string GetTimeZone()
		{
			return string.IsNullOrEmpty(_timeZone) ? TimeZoneInfo.Local.Id : _timeZone;
		}
	}
}
