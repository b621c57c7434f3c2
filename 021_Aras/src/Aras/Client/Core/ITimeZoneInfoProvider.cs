/*
 * Puts listing the system time zones and finding one by id behind an interface.
 */
using System.Collections.ObjectModel;
using System;

namespace Aras.Client.Core
{
    public interface ITimeZoneInfoProvider
    {
        ReadOnlyCollection<TimeZoneInfo> GetSystemTimeZones();
        TimeZoneInfo FindSystemTimeZoneById(string Id);
    }
}
