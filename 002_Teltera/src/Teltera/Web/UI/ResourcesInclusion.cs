/*
 * Four resource inclusion modes, from Embedded as 0 to Combined as 3.
 */
namespace Teltera.Web.UI
{
	public enum ResourcesInclusion
	{
		Embedded,
		Referenced,
		Omitted,
        Combined
	}
}
