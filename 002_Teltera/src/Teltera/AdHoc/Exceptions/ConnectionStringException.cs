/*
 * Signals an invalid connection string using a localized resource message.
 */
using System.Web;

namespace Teltera.AdHoc.Exceptions
{
	internal class ConnectionStringException : AdHocException
	{
		internal ConnectionStringException() : base(ManagedResources.Instance["InvalidConnectionString"]) {}
	}
}
