/*
 * Marked Obsolete, so any use raises a warning at build time; the members count from None as 0 to
 * SUM_DAYS_OLD as 21.
 */
using System;

namespace Teltera.AdHoc
{
    [Obsolete]
    public enum StandardAggregateFunctionType
	{
		None,
		SUM,
		SUM_DISTINCT,
		COUNT,
		COUNT_DISTINCT,
		AVG,
		MIN,
		MAX,
		GROUP,
		GROUP_BY_DAY,
		GROUP_BY_MONTH,
		GROUP_BY_MONTH_NAME,
		GROUP_BY_YEAR,
		GROUP_BY_DATE,
		GROUP_BY_YEAR_AND_MONTH,
		GROUP_BY_YEAR_AND_MONTH_NAME,
		GROUP_BY_WEEK,
		GROUP_BY_DAY_OF_WEEK,
		GROUP_BY_QUARTER,
		DAYS_OLD,
		AVG_DAYS_OLD,
		SUM_DAYS_OLD
	}
}
