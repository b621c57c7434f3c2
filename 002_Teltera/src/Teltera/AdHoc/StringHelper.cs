/*
 * Static helpers that remove a prefix or suffix once, comparing case-insensitively through
 * ToLower; the private constructor prevents instances.
 */
using System;
using System.Web;

namespace Teltera.AdHoc
{
    public class StringHelper
    {
        private StringHelper()
        {
        }

        public static string TrimStart(string sourceString, string trimmedString)
        {
            if (sourceString.ToLower().StartsWith(trimmedString.ToLower()))
                return sourceString.Substring(trimmedString.Length, sourceString.Length - trimmedString.Length);
            else
                return sourceString;
        }

        public static string TrimEnd(string sourceString, string trimmedString)
        {
            // For example, TrimEnd("Report.XML", ".xml") gives "Report"; with no match the source
            // comes back unchanged.
            if (sourceString.ToLower().EndsWith(trimmedString.ToLower()))
                return sourceString.Substring(0, sourceString.Length - trimmedString.Length);
            else
                return sourceString;
        }
    }
}
