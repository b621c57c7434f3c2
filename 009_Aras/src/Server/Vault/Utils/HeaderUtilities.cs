using System;
using System.Diagnostics.CodeAnalysis;
using Veracode.Attributes;

namespace Aras.Server.Vault.Utils
{
    internal static class HeaderUtilities
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public static string RemoveQuotes(string input)
        {
            // Don't throw. These are just utility methods.
            if (!string.IsNullOrEmpty(input) && input.Length >= 2 && input[0] == '"' && input[input.Length -1] == '"')
            {
                // remove beginning and end quotes
                input = input.Substring(1, input.Length - 2);
            }

            return input;
        }

        /// <summary>
        /// Removes CR and LF from text in the header value
        /// </summary>
        /// <param name="input">input to remove CR LF from</param>
        /// <returns></returns>
        [CRLFCleanser]
        public static string RemoveCrLf(string input)
        {
            if (!String.IsNullOrEmpty(input))
            {
                // Removes raw and percent-encoded CR and LF, upper and lower case, so header
                // values cannot start a new line.
                return (input
                    .Replace("\r", String.Empty)
                    .Replace("\n", String.Empty)
                    .Replace("%0d", String.Empty)
                    .Replace("%0a", String.Empty)
                    .Replace("%0D", String.Empty)
                    .Replace("%0A", String.Empty));
            }
            // Null and empty input come back unchanged.
            return input;
        }
    }
}
