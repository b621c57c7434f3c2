/*
 * Shared regex tests for the template classes; null or empty input returns false without running
 * the regex.
 */
using System.Text.RegularExpressions;

namespace Teltera.AdHoc.Toolkits
{
    internal static class AdHocTemplateToolkit
    {
        internal static bool IsTemplateFound(string regex, string str)
        {
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, regex, RegexOptions.Singleline);
        }

        internal static bool IsStartsFromTemplate(string regex, string str)
        {
            // Prefixing ^ makes the template start the string.
            return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, "^" + regex, RegexOptions.Singleline);
        }
    }
}
