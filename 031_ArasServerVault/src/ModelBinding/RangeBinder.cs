/*
 * Reads the Content-Range header and converts it to a Range, reporting success only when parsing
 * succeeds and the conversion returns a non-null range.
 */
using Aras.Server.Vault.HttpMethodController;
using System.Net.Http.Headers;
using System.Web;

namespace Aras.Server.Vault.ModelBinding
{
    internal static class RangeBinder
    {
        public static bool Bind(IHttpRequest request, out Range range)
        {
            string rangeHeaderValue = request.Headers["Content-Range"];

            range = null;
            if (!ContentRangeHeaderValue.TryParse(
                rangeHeaderValue, out ContentRangeHeaderValue contentRangeHeaderValue))
            {
                return false;
            }

            range = Range.FromContentRangeHeader(contentRangeHeaderValue);
            // A header that parses but is refused by Range still returns false.
            return range != null;
        }
    }
}
