/*
 * Helpers for turning text into escaped string literals, HTML, CSV cells and regex-driven
 * indentation edits, plus an LZW codec and a few data-access and WinForms helpers. The indentation
 * helpers build their patterns through GetRegex, so repeated patterns share one Regex instance
 * looked up through RequestToolkit. SqlToolkit builds IDbCommand objects from a Database.Driver,
 * taking either SqlParam pairs that it filters or ready-made IDataParameter objects.
 * ConvertNamedParametersToPositionalParameters rewrites a finished command in place and creates
 * its new parameters through AdHocContext.Driver rather than a driver argument. ControlToolkit
 * runs a delegate on the thread that owns a control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using Teltera.AdHoc.Database;
using Microsoft.Security.Application;
using Teltera.AdHoc.Reporting;

namespace Teltera.AdHoc.Toolkits
{
    /// <summary>
    /// Local helper class; has a subset of Toolkit-methods
    /// </summary>
    static class StringToolkit
    {
        /// <summary>
        /// Used to separate items in an array-of-strings-represented-in-a-single-string.
        /// </summary>
        internal const char GenericSeparator = '\u0007';

        internal const string OneSpace = " ";

        /// <summary>
        /// Governs value(string) representation of NULL values in data
        /// </summary>
        internal const string NullStub = "(NULL)";

        // Since comma is used as separator in session, it's necessary to provide replacement for it in strings that contain it.
        internal const string CommaReplacement = "#||#";
        internal const string NullStringLabel = "(blank)";
        internal const string BrowserSecutiryDisableTag = "<!-- saved from url=(0014)about:internet -->";
        internal const string AutoDrillDown = "(AUTO)";
        internal const string AutoDrillDownCrs = "(SELF)";

        /// <summary>
        /// Any comma, not only a separator, becomes CommaReplacement; UnEscapeComma reverses it for
        /// text read back from the session.
        /// </summary>
        internal static string EscapeComma(string s)
        {
            return s.Replace(",", CommaReplacement);
        }

        internal static string UnEscapeComma(string s)
        {
            return s.Replace(CommaReplacement, ",");
        }

        /// <summary>
        /// Each substring is removed in one non-overlapping pass, in the order given, so the result
        /// can still contain it: "aabb".RemoveSubstrings("ab") gives "ab".
        /// </summary>
        internal static string RemoveSubstrings(this string value, params string[] substrings)
        {
            foreach (string s in substrings)
            {
                value = value.Replace(s, "");
            }
            return value;
        }

        /// <summary>
        /// Attempts to detect and remove leading and trailing indentation and empty lines from the value string.
        /// The method is aware about various EOL characters and EOT and returns the value with original EOL symbols.
        /// </summary>
        /// <param name="value">Expression to operate on</param>
        /// <returns>Expression without indentation and blank lines in the beginning and end</returns>
        internal static string RemoveIndentation(string value)
        {
            // remove empty lines in the beginning and trailing end of the string.

            value = Regex.Replace(value, @"^((\r\n?|\n)\s*)(\r\n?|\n)|(\r\n?|\n|\s*)$", "");

            // The following regular expression detects the indentation in the first line of the code that has some useful content.
            // Named group 'indent' will contain indentation
            // The indentation is anything we've just skipped (any sequence of \s characters) as soon as some visible character is met.

            Match m = GetRegex(@"(?<indent>\s*)\S", RegexOptions.None, true).Match(value);
            if (m.Success)
            {
                // The captured indent is placed into the pattern unchanged and removed only where
                // a line starts with exactly that text: for "    a\n      b" the indent is four
                // spaces and the result is "a\n  b"; lines indented less keep their whitespace.
                value = Regex.Replace(value, @"^" + m.Groups["indent"].Value, "", RegexOptions.Multiline);
            }

            return value;
        }



        /// <summary>
        /// Inserts indentation at the beginning of every line of the <paramref name="text"/>. 
        /// Aware about EOLs.
        /// The text is separated into lines using <see cref="Regex"/> "^" pattern queried with <see cref="RegexOptions.Multiline"/>.
        /// The first line will be indented.
        /// </summary>
        /// <param name="text">Lines of code to ident</param>
        /// <param name="indent">Indent</param>
        /// <returns>Indented fragment</returns>
        internal static string Indent(string text, string indent)
        {
            return Indent(text, indent, false);
        }

        /// <summary>
        /// Inserts indentation at the beginning of every line of the <paramref name="text"/>. 
        /// Aware about EOLs.
        /// The text is separated into lines using <see cref="Regex"/> "^" pattern queried with <see cref="RegexOptions.Multiline"/>.
        /// </summary>
        /// <param name="text">Lines of code to ident</param>
        /// <param name="indent">Indent</param>
        /// <param name="ignoreFirst">If true, the first line will be ignored and not indented. Otherwise, it will be indented and thus uncertainty about newline in the beginning.</param>
        /// <returns>Indented fragment</returns>
        internal static string Indent(string text, string indent, bool ignoreFirst)
        {
            // In multiline mode "^" matches at the start of the string and after every line break,
            // so each match is a line start.
            Regex reg = GetRegex("^", RegexOptions.Multiline, true);

            if (!ignoreFirst)
            {
                return reg.Replace(text, indent);
            }
        
            // The counter is captured by the lambda, so only the first match, the start of the
            // string, gets an empty string: Indent("a\nb", "  ", true) gives "a\n  b".
            int i = 0;
            return reg.Replace(text, m => i++ == 0 ? "" : indent);
        }

        /// <summary>
        /// Replaces every ordinal occurrence of pattern with replacement, giving each line after
        /// the first in replacement the leading whitespace of the line where the occurrence sits.
        /// For "    x = P;" with pattern "P" and replacement "a\nb" the result is "    x = a\n
        /// b;".
        /// </summary>
        internal static string ReplaceWithIndentation(string value, string pattern, string replacement)
        {
            const string indent = "indent";
            // The indent group matches only horizontal whitespace on the line that holds the
            // pattern; the regex is matched from the start of the line holding the occurrence
            // IndexOf finds.
            Regex reg = GetRegex(@"^(?<" + indent + @">[^\S(\r\n?|\n)]*).*" + pattern, RegexOptions.Multiline, true);

            int patternIndex;
            int start = 0;
            // Each search starts after the previous replacement, so text inserted by a replacement
            // is not searched again.
            while ((patternIndex = value.IndexOf(pattern, start, StringComparison.Ordinal)) > -1)
            {
                // LastIndexOf returns -1 when the occurrence is on the first line, so the match
                // starts at index 0; otherwise it starts just after the preceding '\n'.
                Match m = reg.Match(value, value.LastIndexOf('\n', patternIndex) + 1);
                // If the line regex does not match, the replacement is inserted without extra
                // indentation.
                string indentation = m.Success ? m.Groups[indent].Value : "";
                string indented = Indent(replacement, indentation, true);
                value = value.Substring(0, patternIndex) + indented + value.Substring(patternIndex + pattern.Length);
                start = patternIndex + indented.Length;
            }

            return value;
        }

        internal static string ProcessResponseText(string input)
        {
            // Encoding depends on RequestToolkit.UseAntiXss; when it is off, the text reaches the
            // response exactly as given.
            if (!RequestToolkit.UseAntiXss())
            {
                return input;
            }

            return Microsoft.Security.Application.Encoder.HtmlEncode(input);
        }

        internal static string ProcessResponseHtmlAttribute(string input)
        {
            if (!RequestToolkit.UseAntiXss())
            {
                return input;
            }

            // Attribute encoding, unlike ProcessResponseText, is meant for text placed inside an
            // HTML attribute value.
            return Microsoft.Security.Application.Encoder.HtmlAttributeEncode(input);
        }

        /// <summary>
        /// Doubling braces lets the value be used as a String.Format format string and come out
        /// literally: "{x}" becomes "{{x}}", which formats back to "{x}". Null and empty values are
        /// returned as they are.
        /// </summary>
        internal static string EscapeBraces(string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Replace("{", "{{").Replace("}", "}}");
        }

        /// <summary>
        /// Makes the first letter of the specified value an upper case one. Applicable only to strings with alphabetical characters, e.g. strings consisting of Chinese characters will be kept unchanged.
        /// </summary>
        /// <param name="value">String to process</param>
        /// <returns>Processed string</returns>
        internal static string Capitalize(this string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Char.ToUpper and String.ToUpper use the current culture; a one-character string goes
            // through String.ToUpper.
            if (value.Length > 1) return Char.ToUpper(value[0]) + value.Substring(1);
            return value.ToUpper();
        }

        /// <summary>
        /// Produces the body of a backslash-escaped string literal, without surrounding quotes.
        /// </summary>
        internal static string EscapeString(string value)
        {
            return EscapeString(value, false);
        }

        internal static string EscapeString(string value, bool multiline)
        {
            // Null and empty input both yield an empty string, never null.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            int len = value.Length;
            bool needEscape = false;
            char c;
            // The first pass only decides whether any character needs escaping; if none does, the
            // original instance is returned without building a new string.
            for (int i = 0; i < len; ++i)
            {
                c = value[i];
                if (c <= '\u001f' || c == '"' || c == '\'' || c == '<' || c == '>' || c == '\\')
                {
                    needEscape = true;
                    break;
                }
            }
            if (!needEscape)
            {
                return value;
            }
            var sb = new StringBuilder();
            for (int i = 0; i < len; ++i)
            {
                c = value[i];
                if (c >= '\0' && c <= '\u0007' || c == '\u000b' || c >= '\u000e' && c <= '\u001f'
                    || c == '\''
                    || c == '<' || c == '>')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                    continue;
                    
                }
                switch (c)
                {
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\n':
                        // In multiline mode a line break becomes "\n" followed by a backslash and
                        // a real line break, so the literal continues on the next source line
                        // while still holding the newline character.
                        sb.Append(multiline ? "\\n\\\n" : "\\n");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        internal static string QuoteString(string value)
        {
            return QuoteString(value, false, false);
        }
        internal static string QuoteString(string value, bool singleQuotes)
        {
            return QuoteString(value, false, singleQuotes);
        }
        internal static string QuoteString(string value, bool multiline, bool singleQuotes)
        {
            return String.Format(singleQuotes ? "'{0}'" : "\"{0}\"", EscapeString(value, multiline));
        }

        /// <summary>
        /// Only double quotes are recognised, and escapes inside them are left untouched. The value
        /// is trimmed for the check, but if it is not quoted the original untrimmed value is
        /// returned; " \"x\" " yields x.
        /// </summary>
        internal static string UnQuoteString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string s = value.Trim();
            return s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : value;
        }

        internal static string RemoveFirstChar(string input)
        {
            // The input must not be null. The trimmed text is what loses its first character; if
            // trimming leaves nothing, the original whitespace string is returned.
            string s = input.Trim();
            if (s.Length > 0)
            {
                s = s.Remove(0, 1);
                return s;
            }
            return input;
        }

        internal static string RemoveLastChar(string input)
        {
            // Mirrors RemoveFirstChar: the trimmed text loses its last character, and an
            // all-whitespace input comes back unchanged.
            string s = input.Trim();
            if (s.Length > 0)
            {
                s = s.Remove(s.Length - 1);
                return s;
            }
            return input;
        }

        internal static string XssHtmlEncode(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                value = Microsoft.Security.Application.Encoder.HtmlEncode(value);
                // The &#39; entity produced by encoding is turned back into a literal apostrophe;
                // other entities stay encoded.
                value = value.Replace("&#39;", "'");
                return value;
            }
            return value;
        }

        internal static string HttpUtilityHtmlEncode(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                value = HttpUtility.HtmlEncode(value);
                // Same apostrophe handling as XssHtmlEncode, but using the System.Web encoder.
                value = value.Replace("&#39;", "'");
                return value;
            }
            return value;
        }

        /// <summary>
        /// CSV escapes a double quote by doubling it: a"b becomes a""b.
        /// </summary>
        private static string EscapeCSVDoubleQuote(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return value.Replace("\"", "\"\"");
            }
            return value;
        }

        /// <summary>
        /// The cell is always wrapped in quotes, and an empty or null value becomes "" so the
        /// column still exists.
        /// </summary>
        internal static string QuoteCSVString(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return string.Format("\"{0}\"", EscapeCSVDoubleQuote(value));
            }
            return "\"\"";
        }

        /// <summary>
        /// Spreadsheet programs treat a cell starting with =, +, - or @ as a formula. Such values
        /// are wrapped as a formula returning a quoted string, so "-5" becomes ="-5" and "=SUM(A1)"
        /// becomes ="=SUM(A1)", and the original text is shown. Other values are returned unquoted.
        /// </summary>
        internal static string PreventCSVInjection(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var valFirst = value[0];

            if (valFirst == '=' || valFirst == '+' || valFirst == '-' || valFirst == '@')
            {
                return String.Format("={0}", QuoteCSVString(value));
            }

            return value;
        }

        internal static string UnifyReportName(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }

            // Replacing in a loop collapses any run of backslashes to one: four become two after
            // one pass and one after the next. Spaces then become '+'.
            while (s.Contains("\\\\"))
            {
                s = s.Replace("\\\\", "\\");
            }
            s = s.Replace(" ", "+");
            return s;
        }

        internal static ReportNameParts ParseReportName(string reportPartFullName)
        {
            // A name needs '@' after at least one character; null, empty, no '@' or a leading '@'
            // all give IsIncorrect.
            if (String.IsNullOrEmpty(reportPartFullName) || reportPartFullName.IndexOf('@') <= 0)
            {
                return new ReportNameParts { IsIncorrect = true };
            }
            // Only the first two segments are used: "Chart@Sales" gives PartName "Chart" and
            // ReportSetName "Sales", and "Chart@" gives an empty ReportSetName.
            var parts = reportPartFullName.Split('@');
            return new ReportNameParts { PartName = parts[0], ReportSetName = parts[1] };
        }

        /// <summary>
        /// In some situations the app-domain where re-compile-prone operations are being performed is getting a memory leak. 
        /// The direct strings cannot be compared like 'a == b' and each string is different. These situations are an indicator for the underlying memory leak problem.
        /// </summary>
        /// <param name="pattern">Direct .NET pattern  string</param>
        /// <param name="options">Options</param>
        /// <param name="cached">Marks that the pick-or-create strategy shall be applied.</param>
        /// <returns>.NET regex instance</returns>
        internal static Regex GetRegex(string pattern, RegexOptions options = RegexOptions.None, bool cached = true)
        {
            // The cache key joins the pattern and the numeric options, so the same pattern with
            // different options gets separate instances: "^" with Multiline (value 2) is keyed as
            // "^", the separator, then "2". With cached false a new Regex is built on every call.
            return !cached ? new Regex(pattern, options) : RequestToolkit.PickOrCreate(pattern + GenericSeparator + ((int)options).ToString(), () => new Regex(pattern, options));
        }

        internal static bool IsBlankCellValue(string cellValue)
        {
            // Null, empty and whitespace-only values count as blank, as does the exact text
            // NullStub; a padded " (NULL) " does not.
            return string.IsNullOrEmpty((cellValue ?? "").Trim()) || cellValue == NullStub;
        }

        internal static string ToStringOrDefault(object value, string defaultValue = "")
        {
            return (value != null) ? value.ToString() : defaultValue;
        }

        /// <summary>
        /// Everything after the first "].[" is kept, so "[db].[dbo].[t]" becomes "dbo].[t]"; a
        /// schema without that sequence is returned unchanged.
        /// </summary>
        internal static string StripDatabaseNodeFromSchema(string schema)
        {
            if (string.IsNullOrEmpty(schema)) return schema;
            var index = schema.IndexOf("].[", StringComparison.Ordinal);
            return index < 0 ? schema : schema.Substring(index + 3);
        }

        /// <summary>
        /// Codes for multi-character sequences are chars starting at 256, so a compressed string
        /// mixes literal characters below 256 with table codes. Both sides build the same table in
        /// the same order, so no table is stored with the output.
        /// </summary>
        internal static class LZW
        {
            public static string Encode(string s)
            {
                if (string.IsNullOrEmpty(s))
                    return s;
                Dictionary<string, string> table = new Dictionary<string, string>();
                char[] characters = s.ToCharArray();
                List<string> retval = new List<string>();
                // word is the longest prefix already in the table; it is emitted, and a new entry
                // is added, only when extending it by the next character fails.
                string word = characters[0].ToString();
                char code = (char)(Byte.MaxValue + 1);
                for (int i = 1; i < characters.Length; i++)
                {
                    char c = characters[i];
                    if (table.ContainsKey(word + c.ToString()))
                    {
                        word += c.ToString();
                    }
                    else
                    {
                        // A single character is emitted as itself; longer words are emitted as
                        // their code. Trace for "ABAB": emits "A" and adds "AB"=256, emits "B" and
                        // adds "BA"=257, then "AB" is found and emitted as code 256 at the end,
                        // giving three characters.
                        retval.Add(word.Length > 1 ? table[word] : word[0].ToString());
                        // Add new word to the list
                        table[word + c.ToString()] = code.ToString();
                        code++;
                        word = c.ToString();
                    }
                }
                retval.Add(word.Length > 1 ? table[word] : word[0].ToString());

                return string.Join("", retval.ToArray());
            }

            internal static string Decode(string s)
            {
                if (string.IsNullOrEmpty(s))
                    return s;
                Dictionary<string, string> table = new Dictionary<string, string>();
                
                char[] characters = s.ToCharArray();
                char c = characters[0];
                string word = c.ToString();
                List<string> retval = new List<string>(new string[] { c.ToString() });
                char code = (char) (Byte.MaxValue + 1);
                for (int i = 1; i < characters.Length; i++)
                {
                    char ch = characters[i];
                    // Chars below 256 are literals and others are table codes. A code not yet in
                    // the table can only be the one about to be added, which is the previous word
                    // plus its own first character; c still holds that character, since it equals
                    // the first character of word.
                    string entry = (ch < (Byte.MaxValue + 1)) ? characters[i].ToString() : (table.ContainsKey(ch.ToString()) ? table[ch.ToString()] : (word + c.ToString()));
                    retval.Add(entry);
                    c = entry[0];

                    // Add new word to the list
                    table[code.ToString()] = word + c.ToString();
                    code++;
                    word = entry;
                }

                return string.Join("", retval.ToArray());
            }
        }
    }

    /// <summary>
    /// A named value for SqlToolkit.CreateCommand; Name and Value are aliases for the Pair slots,
    /// and IgnoreEmpty lets the command builder drop the parameter when its value is empty.
    /// </summary>
    internal class SqlParam : Pair<string, object>
    {
        public SqlParam(string key, object value) : this(key, value, false)
        {
        }

        public SqlParam(string key, object value, bool ignoreEmpty)
            : base(key, value)
        {
            IgnoreEmpty = ignoreEmpty;
        }

        internal string Name
        {
            get { return First; }
            set { First = value; }
        }
        internal object Value
        {
            get { return Second; }
            set { Second = value; }
        }
        internal bool IgnoreEmpty { get; set; }

    }

    /// <summary>
    /// Local helper class; has a subset of Toolkit-methods
    /// </summary>
    static class ControlToolkit
    {
        internal delegate void Action();

        /// <summary>
        /// When the control belongs to another thread, Invoke runs the action on that thread and
        /// blocks until it returns. With a null control, or on the owning thread, the action runs
        /// directly, and a null action is then skipped.
        /// </summary>
        internal static void InvokeSafe<T>(T c, Action action) where T : Control
        {
            if (c != null && c.InvokeRequired)
            {
                c.Invoke(new MethodInvoker(action));
                return;
            }
            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// As the other overload, but the action receives the control, which may be null when no
        /// control was given.
        /// </summary>
        internal static void InvokeSafe<T>(T c, Action<T> action) where T : Control
        {
            if (c != null && c.InvokeRequired)
            {
                c.Invoke(new MethodInvoker(() => action(c)));
                return;
            }
            if (action != null)
            {
                action(c);
            }
        }
    }

    /// <summary>
    /// Local helper class; has a subset of Toolkit-methods
    /// </summary>
    static class SqlToolkit
    {
        /// <summary>
        /// TimeStamp is counted among the date and time types here, unlike in
        /// IsDateTimeSqlTypeGroup.
        /// </summary>
        private static readonly SqlType[] DateTimeTypes = new[] { SqlType.DateTime, SqlType.Date, SqlType.SmallDateTime, SqlType.Time, SqlType.TimeStamp };

        internal static IDbCommand CreateCommand(Database.Driver driver, string command)
        {
            return CreateCommand(driver, null, command, (CommandType?)null, null);
        }

        internal static IDbCommand CreateCommand(Database.Driver driver, string command, params SqlParam[] parameters)
        {
            return CreateCommand(driver, null, command, null, parameters);
        }

        internal static IDbCommand CreateCommand(Database.Driver driver, IDbConnection connection, string command, params SqlParam[] parameters)
        {
            return CreateCommand(driver, connection, command, null, parameters);
        }

        /// <summary>
        /// The timeout always comes from driver.CmdTimeout in this overload. Connection and command
        /// type are set only when given; otherwise whatever the driver's command already has is
        /// kept.
        /// </summary>
        internal static IDbCommand CreateCommand(Database.Driver driver, IDbConnection connection, string command, CommandType? commandType, SqlParam[] parameters)
        {
            var cmd = driver.CreateCommand(command);
            cmd.CommandTimeout = driver.CmdTimeout;
            if (connection != null)
            {
                cmd.Connection = connection;
            }
            if (commandType != null)
            {
                cmd.CommandType = commandType.Value;
            }
            if (parameters == null)
            {
                return cmd;
            }
            foreach (SqlParam p in parameters)
            {
                // Parameters without IgnoreEmpty are always added, even with a null value.
                if (!p.IgnoreEmpty)
                {
                    cmd.Parameters.Add(driver.CreateParameter(p.Name, p.Value));
                    continue;
                }
                if (p.Value == null)
                {
                    continue;
                }
                Type t = p.Value.GetType();
                // For value types, the default instance is the empty value, so 0, false and
                // DateTime.MinValue are skipped; a SqlParam("@id", 0, true) is dropped while
                // SqlParam("@id", 0) is added. For reference types the comparison is with null,
                // which was already handled.
                if (object.Equals(p.Value, (t.IsValueType) ? Activator.CreateInstance(t) : null))
                {
                    continue;
                }
                if (p.Value is string && String.IsNullOrEmpty((string) p.Value))
                {
                    continue;
                }
                cmd.Parameters.Add(driver.CreateParameter(p.Name, p.Value));
            }
            return cmd;
        }

        internal static IDbCommand CreateCommand(Database.Driver driver, IDbConnection connection, string command, IEnumerable parameters)
        {
            return CreateCommand(driver, driver.CmdTimeout, connection, command, null, parameters);
        }

        internal static IDbCommand CreateCommand(Database.Driver driver, int? timeout, IDbConnection connection, string command, IEnumerable parameters)
        {
            return CreateCommand(driver, timeout, connection, command, null, parameters);
        }

        /// <summary>
        /// A null timeout falls back to driver.CmdTimeout. Each element of parameters must be an
        /// IDataParameter, since the foreach casts every item.
        /// </summary>
        internal static IDbCommand CreateCommand(Database.Driver driver, int? timeout, IDbConnection connection, string command, CommandType? commandType, IEnumerable parameters)
        {
            var cmd = driver.CreateCommand(command);
            cmd.CommandTimeout = timeout ?? driver.CmdTimeout;
            if (connection != null)
            {
                cmd.Connection = connection;
            }
            if (commandType != null)
            {
                cmd.CommandType = commandType.Value;
            }
            if (parameters == null)
            {
                return cmd;
            }
            foreach (IDataParameter parameter in parameters)
            {
                cmd.Parameters.Add(parameter);
            }
            return cmd;
        }

        #region Parameter-bridging methods

        internal static IDataParameter OracleParam(string name, object value)
        {
            return Database.OracleClassesFactory.InstantiateOracleParameter(SafeOracleName(name), value);
        }

        internal static IDataParameter OracleParam(string name, Database.SqlDbToOracleMapped typeToMap, object value)
        {
            return Database.OracleClassesFactory.InstantiateOracleParameter(SafeOracleName(name), typeToMap, value);
        }

        internal static IDataParameter OracleParam(string name, Database.SqlDbToOracleMapped typeToMap, int size, object value)
        {
            return Database.OracleClassesFactory.InstantiateOracleParameter(SafeOracleName(name), typeToMap, size, value);
        }

        private static string SafeOracleName(string name)
        {
            // Removes one leading '@' or ':' so "@id" and ":id" both become "id"; the name must
            // not be null.
            return (name.StartsWith("@") || name.StartsWith(":")) ? name.Substring(1, name.Length - 1) : name;
        }


        internal static System.Data.SqlClient.SqlParameter MsParam(string name, object value)
        {
            return new System.Data.SqlClient.SqlParameter(SafeMsName(name), value);
        }

        internal static System.Data.SqlClient.SqlParameter MsParam(string name, System.Data.SqlDbType msType, object value)
        {
            return new System.Data.SqlClient.SqlParameter(SafeMsName(name), msType) { Value = value };
        }

        internal static System.Data.SqlClient.SqlParameter MsParam(string name, System.Data.SqlDbType msType, int size, object value)
        {
            return new System.Data.SqlClient.SqlParameter(SafeMsName(name), msType, size) { Value = value };
        }


        private static string SafeMsName(string name)
        {
            // Adds the '@' SQL Server parameter names need, unless it is already there: "id" and
            // "@id" both become "@id".
            return name.StartsWith("@") ? name : "@" + name;
        }

        internal static IDbCommand ConvertNamedParametersToPositionalParameters(IDbCommand command)
        {
            if (command == null || String.IsNullOrEmpty(command.CommandText) || command.Parameters.Count == 0)
            {
                return command;
            }
            var newCollection = new List<IDataParameter>();
            var matches = Regex.Matches(command.CommandText, @"(@?@\w+)");
            int i = 0;
            foreach (Match match in matches)
            {
                string matchedName = match.Value;
                foreach (IDataParameter param in command.Parameters)
                {
                    // Names are compared exactly, so parameters must be named with the same '@'
                    // prefix as in the text; tokens with no matching parameter, such as @@
                    // variables, stay in the text and consume no index.
                    if (param.ParameterName != matchedName)
                    {
                        continue;
                    }
                    // Replace swaps every occurrence of the name in one go, but not longer names
                    // that start with it, e.g. replacing "@id" leaves "@id2" alone.
                    command.CommandText = Regex.Replace(command.CommandText, Regex.Escape(matchedName) + @"(?!\w)", "?");
                    // The index suffix keeps names unique when one name occurs several times; the
                    // parameter is built by AdHocContext.Driver, whatever driver created the
                    // command.
                    var newP = AdHocContext.Driver.CreateParameter(param.ParameterName + i, param.Value, param.DbType);
                    newCollection.Add(newP);
                    i++;
                    break;
                }
            }
            // Parameters whose names never appear in the text are dropped here along with the
            // named originals.
            command.Parameters.Clear();
            foreach (IDataParameter param in newCollection)
            {
                command.Parameters.Add(param);
            }
            return command;
        }
        #endregion

        internal static bool IsDateTimeType(this SqlType type)
        {
            return Array.IndexOf(DateTimeTypes, type) > -1;
        }

        internal static bool IsNumericSqlTypeGroup(this SqlTypeGroup sqlTypeGroup)
        {
            return sqlTypeGroup == SqlTypeGroup.Numeric || sqlTypeGroup == SqlTypeGroup.Real || sqlTypeGroup == SqlTypeGroup.Money;
        }

        /// <summary>
        /// Delegates to Utility.GetSqlTypeGroup, so the extension and the Utility call give the
        /// same group.
        /// </summary>
        internal static SqlTypeGroup GetSqlTypeGroup(this SqlType sqlType)
        {
            return Utility.GetSqlTypeGroup(sqlType);
        }

        internal static bool IsDateTimeSqlTypeGroup(this SqlTypeGroup sqlTypeGroup)
        {
            return sqlTypeGroup == SqlTypeGroup.Date || sqlTypeGroup == SqlTypeGroup.DateTime || sqlTypeGroup == SqlTypeGroup.Time;
        }

        /// <summary>
        /// The adapter is disposed whether or not Fill throws; the filled DataSet stays with the
        /// caller.
        /// </summary>
        internal static void FillAndDispose(IDbDataAdapter da, DataSet ds)
        {
            try
            {
                da.Fill(ds);
            }
            finally
            {
                var disposable = da as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

    }

    /// <summary>
    /// A mutable two-value holder; SqlParam relies on being able to set First and Second after
    /// construction.
    /// </summary>
    internal class Pair<T1,T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
        internal T1 First { get; set; }
        internal T2 Second { get; set; }
    }
}
