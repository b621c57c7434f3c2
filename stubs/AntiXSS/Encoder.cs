// Stands in for the AntiXSS library's Microsoft.Security.Application.Encoder (not served);
// only the members the callers use, over System.Web.HttpUtility.
using System.Web;

namespace Microsoft.Security.Application
{
    public static class Encoder
    {
        public static string HtmlEncode(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            return HttpUtility.HtmlEncode(input).Replace("'", "&#39;");
        }

        public static string HtmlAttributeEncode(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            return HttpUtility.HtmlAttributeEncode(input).Replace("'", "&#39;").Replace(">", "&gt;");
        }

        public static string UrlEncode(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            // AntiXSS writes a space as %20, never as '+' (a literal '+' is already %2b here)
            return HttpUtility.UrlEncode(input).Replace("+", "%20");
        }
    }
}
