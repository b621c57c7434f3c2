/*
 * Adds no logic of its own. Results, null handling and exceptions are those of StringToolkit,
 * TypeToolkit, DateTimeToolkit, JavascriptToolkit, AdHocImageStringTemplate and Utility, so any
 * change of behaviour belongs in those classes. Being internal, these methods serve the engine
 * and, through InternalsVisibleTo, its tests.
 */
namespace Teltera.AdHoc
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Text.RegularExpressions;
	using System.Xml;
	using Teltera.AdHoc.Database;
	using Teltera.AdHoc.Toolkits;

	/// <summary>
	/// The toolkit helpers that callers write in extension form (value.QuoteString()). Each one
	/// hands over to the toolkit method of the same name.
	/// </summary>
	internal static class ToolkitExtensions
	{
		internal static string QuoteString(this string value)
		{
			return StringToolkit.QuoteString(value);
		}

		/// <summary>
		/// A call with a single bool binds here; a call with two bools binds to the next overload,
		/// where multiline comes first.
		/// </summary>
		internal static string QuoteString(this string value, bool singleQuotes)
		{
			return StringToolkit.QuoteString(value, singleQuotes);
		}

		internal static string QuoteString(this string value, bool multiline, bool singleQuotes)
		{
			return StringToolkit.QuoteString(value, multiline, singleQuotes);
		}

		internal static string EscapeString(this string value)
		{
			return StringToolkit.EscapeString(value);
		}

		internal static string EscapeBraces(this string value)
		{
			return StringToolkit.EscapeBraces(value);
		}

		internal static string XssHtmlEncode(this string value)
		{
			return StringToolkit.XssHtmlEncode(value);
		}

		internal static Regex GetRegex(this string pattern)
		{
			return StringToolkit.GetRegex(pattern);
		}

		internal static Regex GetRegex(this string pattern, RegexOptions options)
		{
			return StringToolkit.GetRegex(pattern, options);
		}

		/// <summary>
		/// This is the one method that calls the framework directly. Like any extension method it
		/// can be called on a null string, and it then returns true.
		/// </summary>
		internal static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// The constraint admits enum types, since they are structs that implement IConvertible;
		/// the default is handed to the toolkit unchanged.
		/// </summary>
		internal static T ParseEnum<T>(this string value, T @default) where T : struct, IConvertible
		{
			return TypeToolkit.ParseEnum(value, @default);
		}

		internal static bool IsAboutZero(this double value)
		{
			return TypeToolkit.IsAboutZero(value);
		}

		internal static string GetMonthName(this int monthNum, CultureInfo ci)
		{
			return DateTimeToolkit.GetMonthName(monthNum, ci);
		}

		internal static string DateLocToUs(this string date, bool forPicker)
		{
			return DateTimeToolkit.DateLocToUs(date, forPicker);
		}

		internal static string CreateTemplateString(this string fId)
		{
			return AdHocImageStringTemplate.CreateTemplateString(fId);
		}

		internal static string GetJsString(this object value)
		{
			return JavascriptToolkit.GetJsString(value);
		}

		internal static string GetJsBool(this bool value)
		{
			return JavascriptToolkit.GetJsBool(value);
		}

		internal static string GetJsFunction(this string value)
		{
			return JavascriptToolkit.GetJsFunction(value);
		}

		internal static bool GetBool(this object value)
		{
			return Utility.GetBool(value);
		}

		internal static string AnalyzeForCopyPaste(this string value, bool isDateTime)
		{
			return Utility.AnalyzeForCopyPaste(value, isDateTime);
		}

		/// <summary>
		/// The two overloads let callers test a Hashtable of columns either by Column object or by
		/// column name.
		/// </summary>
		internal static bool HashtableContainsColumnKey(this Hashtable columns, Column column)
		{
			return Utility.HashtableContainsColumnKey(columns, column);
		}

		internal static bool HashtableContainsColumnKey(this Hashtable columns, string columnName)
		{
			return Utility.HashtableContainsColumnKey(columns, columnName);
		}

		internal static void ReadWhitespaceXmlElement(this XmlReader reader)
		{
			Utility.ReadWhitespaceXmlElement(reader);
		}
	}
}
