/*
 * Extension checks that treat null, and text that is empty after trimming whitespace or the given
 * characters, as blank.
 */
namespace Teltera.AdHoc.Toolkits
{
  internal static class StringExtension
  {
    internal static bool IsNullOrEmptyTrim(this string str)
    {
      if (str == null) return true;
      return str.Trim() == "";
    }

    internal static bool IsNullOrEmptyTrim(this string str, params char[] trimChars)
    {
      if (str == null) return true;
      return str.Trim(trimChars) == "";
    }
  }
}
