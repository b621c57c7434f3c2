// Stands in for System.Web.Helpers.Json (ASP.NET Web Pages): JSON text of a value.
using System.Web.Script.Serialization;

namespace System.Web.Helpers
{
	public static class Json
	{
		public static string Encode(object value)
		{
			return new JavaScriptSerializer().Serialize(value);
		}
	}
}
