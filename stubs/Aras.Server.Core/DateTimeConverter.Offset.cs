// Stand-in for the PLM server core's date converter (Aras.I18NUtils): the offset between two time zones
// that part 009 reads when a session has no corporate offset.
using System;

namespace Aras.I18NUtils
{
	public static partial class DateTimeConverter
	{
		/// <summary>Minutes to add to a time in fromZone to get it in timeZone; an empty name is UTC.</summary>
		public static int OffsetBetweenTimeZones(string timeZone, string fromZone)
		{
			var now = DateTime.UtcNow;
			return (int)(Find(timeZone).GetUtcOffset(now) - Find(fromZone).GetUtcOffset(now)).TotalMinutes;
		}
	}
}
