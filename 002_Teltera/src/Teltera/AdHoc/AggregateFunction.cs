/*
 * Names the available aggregate operations; None is 0, the default value.
 */
namespace Teltera.AdHoc
{
	public enum AggregateFunction
	{
		None,
		SUM,
		COUNT,
		COUNT_DISTINCT,
		AVG,
		MIN,
		MAX,
		GROUP
	}
}
