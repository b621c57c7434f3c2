// Stand-in for the PLM client API (IOM): the session's locale context that part 006 reads the time zone from.
using System;

namespace Aras.IOM
{
	public partial class Innovator
	{
		public I18NSessionContext getI18NSessionContext()
		{
			return new I18NSessionContext();
		}
	}

	/// <summary>The session's time zone: the time zone of the machine the session runs on.</summary>
	public partial class I18NSessionContext
	{
		public string GetTimeZone()
		{
			return TimeZoneInfo.Local.Id;
		}
	}
}
