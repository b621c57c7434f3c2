/*
 * String helpers for header values: one removes a surrounding pair of double quotes, and the other
 * removes CR, LF and their percent-encoded forms.
 */
using System.Diagnostics.CodeAnalysis;
using Veracode.Attributes;

namespace Aras.Server.Vault.Utils
{
	internal static class HeaderUtilities
	{
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		public static string RemoveQuotes(string input)
		{
			// Length of at least 2 is required, so a lone '"' comes back unchanged. "\"a\""
			// becomes "a", and only the outermost pair is removed.
			if (!string.IsNullOrEmpty(input) && input.Length >= 2 &&
				input[0] == '\"' && input[input.Length - 1] == '\"')
			{
				input = input.Substring(1, input.Length - 2);
			}

			return input;
		}

		/// <summary>
		/// Removes carriage return (CR), line break (LF), "&#37;0d", "&#37;0a", "&#37;0D", "&#37;0A" from string
		/// </summary>
		[CRLFCleanser()]
		public static string RemoveCrLf(string input)
		{
			if (!string.IsNullOrEmpty(input))
			{
				// Each pattern is replaced in one pass, in this order. Null or empty input is
				// returned as is.
				return input
					.Replace("\r", string.Empty)
					.Replace("\n", string.Empty)
					.Replace("%0d", string.Empty)
					.Replace("%0a", string.Empty)
					.Replace("%0D", string.Empty)
					.Replace("%0A", string.Empty);
			}

			return input;
		}
	}
}
