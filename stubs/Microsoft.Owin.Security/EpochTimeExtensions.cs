// Stands in for IdentityModel's EpochTimeExtensions (the served IdentityModel packages lack
// ToDateTimeOffsetFromEpoch): seconds since the Unix epoch to a DateTimeOffset.
using System;

namespace IdentityModel
{
	public static class EpochTimeExtensions
	{
		public static DateTimeOffset ToDateTimeOffsetFromEpoch(this long epochTime)
		{
			return DateTimeOffset.FromUnixTimeSeconds(epochTime);
		}
	}
}
