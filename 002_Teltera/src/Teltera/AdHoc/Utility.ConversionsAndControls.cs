/*
 * Static helpers for a web reporting module. They convert loosely typed values into bool, int,
 * double, enum, string and SQL literal text, search ASP.NET control trees recursively, rewrite
 * report names and connection strings, and look up cached values across several stores in turn.
 * Most helpers are independent and keep no state. Several read the current request through
 * HttpContext.Current and settings through AdHocSettings. WebSiteTemporaryFolder keeps the folder
 * names it builds in static fields shared by later calls. UpdateDashboardParts chains two
 * web-service calls: it loads a report as JSON, cuts out the "result" object and sends it back as
 * a save request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

using Teltera.AdHoc.Database;
using ListItem = System.Web.UI.WebControls.ListItem;
using Teltera.Controls;
using System.Web.Hosting;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Webservices;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Общие служебные функции
    /// </summary>
    public partial class Utility
    {
        // метод генерирует логотип Izendy, возвращает таблицу, в которую вставлен логотип
        public static HtmlTable GenerateLogo(string heght)
        {
            // Builds a table with one row and one cell, and passes the caller's height string to
            // the cell unchanged; the image inside keeps a fixed 135 by 75 pixel size whatever
            // that height is.
            HtmlTable table = new HtmlTable();
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell();
            table.Rows.Add(row);
            row.Cells.Add(cell); cell.Height = heght;

            HtmlImage telteraLogo = new HtmlImage();
            telteraLogo.Width = 135;
            telteraLogo.Height = 75;
            telteraLogo.Alt = "Powered By Teltera";

            // Генерация логотипа
            System.Drawing.Image image = System.Drawing.Image.FromStream(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.powerd-by-teltera.jpg"));
            // Регистрация ResponseItem для логотипа для того, чтобы логотип можно было получить через URL
            string id = ResponseServer.Add(new ImageContentGenerator("powerd-by-teltera", image, "powerd-by-teltera.jpg"));
            // Загрузка логотипа из ResponseServer по URL
            telteraLogo.Src = AdHocSettings.ResponseServerWithDelimiter + "fid=" + id;

            // The image is not embedded in the page: its Src points at the response server with
            // the id returned by registration, so the browser fetches it in a separate request.
            cell.Controls.Add(telteraLogo);

            return table;
        }

        // проверяет истекла ли лицензия
        public static bool KeyIsExpired()
        {
            License license = License.Current;
            // Both flags must be true, so a license that cannot expire is never reported as
            // expired, even when FullyExpired is set.
            if (license.CanExpire == true && license.FullyExpired == true)
            {
                return true;
            }
            return false;
        }
        // только для MVC версии для перенаправления на логин или ошибку
        public static Tuple<string, string> CheckUserNameMVC()
        {
            // Returns a pair of (redirect URL, return URL) for the MVC caller to act on, and null
            // when no redirect is needed. An unauthenticated user is checked before an invalid
            // license, so that case wins when both hold.
            if (SecurityToolkit.IsRedirectionPossible)
            {
                if (SecurityToolkit.IsUserUnauthenticated)
                {
                    // The return URL here is the full absolute request URL, passed unencoded; the
                    // license case below carries no return URL at all.
                    return new Tuple<string, string>(AdHocSettings.LoginUrl, HttpContext.Current.Request.Url.ToString());
                }
                else if (SecurityToolkit.IsLicenseKeyInvalid)
                {
                    return new Tuple<string, string>(AdHocSettings.SettingsPageUrl, null);
                }
            }
            return null;
        }

        public static void CheckUserName()
        {
            // Counterpart of CheckUserNameMVC that redirects by itself; it returns at once in MVC
            // apps, which take the tuple from the other method instead.
            if (!SecurityToolkit.IsRedirectionPossible || AdHocSettings.IsMVCApp)
                return;

            var context = HttpContext.Current;
            if (SecurityToolkit.IsUserUnauthenticated)
            {
                // The raw URL is URL-encoded into ReturnUrl so that it survives as a single query
                // value. Response.Redirect(string) ends the response by default, so when this
                // redirect fires, the license check below is not reached.
                context.Response.Redirect(RequestToolkit.AppendUrlDelimiter(AdHocSettings.LoginUrl) + "ReturnUrl=" + HttpUtility.UrlEncode(context.Request.RawUrl));
            }
            if (SecurityToolkit.IsLicenseKeyInvalid)
            {
                context.Response.Redirect(AdHocSettings.SettingsPageUrl);
            }
        }

        internal static object FindCacheValue(string name)
        {
            // Probes several stores and returns the first non-null hit. With an HttpContext the
            // order is the storage provider (only if available), then the application cache, then
            // the static license key, then HttpContext.Items. Without an HttpContext it checks the
            // AdHocCache scopes instead.
            object res = null;

            try
            {
                var context = HttpContext.Current;
                if (context != null)
                {
                    if (AdHocContext.Storage.ProviderAvailable)
                    {
                        res = AdHocContext.Storage[name];
                    }
                    if (res == null)
                    {
                        res = ApplicationCache.Get(name, context);
                    }
                    // The static license key is a fallback only for the exact, case-sensitive name
                    // "LicenseKey".
                    if (res == null && name == "LicenseKey")
                    {
                        res = StaticSharedStorage.LicenseKey;
                    }
                    if (res == null)
                    {
                        var contextItems = context.Items;
                        if (contextItems != null)
                        {
                            res = contextItems[name];
                        }
                    }
                }
                else
                {
                    // Without an HttpContext the scopes are tried in the order session,
                    // application, request.
                    res = AdHocCache.GetValue(Scope.Session, name);
                    if (res == null)
                    {
                        res = AdHocCache.GetValue(Scope.Application, name);
                    }
                    if (res == null)
                    {
                        res = AdHocCache.GetValue(Scope.Request, name);
                    }
                }
            }
            catch
            {
                // An exception from any store is swallowed and reported as a miss, so a null
                // result does not tell a failed lookup from an absent value.
                res = null;
            }

            return res;
        }

        internal static List<ListItem> FindByValue(ListItemCollection list, string value, bool caseSensitive, string[] possibleConnectionsAliases)
        {
            // Returns every item whose Value matches the input under
            // DatabaseToolkit.NameMatchesUserInput with the given aliases; when nothing matches
            // the result is an empty list, not null.
            return (from item in list.Cast<ListItem>()
                    where DatabaseToolkit.NameMatchesUserInput(item.Value, value, possibleConnectionsAliases)
                    select item).ToList();
        }

        // Утилита для добавления к URL параметра izpid, обеспечивающего уникальность запросов за счёт ID процесса, обрабатывающего этот запрос
        // Нужно для того, чтобы WebService запросы хранились в кэше с ключом, привязанным к ID процесса, обрабатывающего данный запрос 
        // (нужно для Query Designer, где FormID выдаётся целиком из код Руководителя. По этой причине используется механизм кэширования StateInfo в Application-state-е HttpContext)
        public static string AppendIzPidParameter(string url)
        {
            // The result is stored through RequestToolkit.PickOrCreate under a key made of a fixed
            // prefix, a BEL character and the URL, so repeated calls with the same URL reuse the
            // first computed value.
            return RequestToolkit.PickOrCreate($"AppendIzPidParameter\u0007{url}", () => RequestToolkit.AppendIzPidParameter(url));
        }

        public static bool GetBool(object o)
        {
            return GetBool(o, false);
        }

        /// <summary>
        /// A boxed bool is returned as is. Anything else goes through ToString and bool.TryParse,
        /// which accepts only "true" or "false" in any letter case with surrounding whitespace, so
        /// 1 or "yes" gives the default.
        /// </summary>
        public static bool GetBool(object o, bool @default)
        {
            if (o == null)
            {
                return @default;
            }
            if (o is bool)
            {
                return (bool) o;
            }
            bool parsed;
            if (!bool.TryParse(o.ToString(), out parsed))
            {
                return @default;
            }
            return parsed;
        }

        /// <summary>
        /// Only a boxed int is taken directly. A long, short or decimal goes through its text: 5L
        /// gives 5, 3000000000L overflows int and gives the default, and 2.0m ("2.0") gives the
        /// default.
        /// </summary>
        public static int GetInt(object o, int @default)
        {
            if (o == null)
            {
                return @default;
            }
            if (o is int)
            {
                return (int) o;
            }
            int parsed;
            if (!int.TryParse(o.ToString(), out parsed))
            {
                return @default;
            }
            return parsed;
        }

        /// <summary>
        /// Only a boxed double is taken directly; a float, int or string is parsed from its
        /// ToString text using the current culture's number format.
        /// </summary>
        internal static double GetDouble(object o, double @default)
        {
            if (o == null)
            {
                return @default;
            }
            if (o is double)
            {
                return (double)o;
            }
            double parsed;
            if (!double.TryParse(o.ToString(), out parsed))
            {
                return @default;
            }
            return parsed;
        }

        public static TEnum GetEnum<TEnum>(object o) where TEnum: struct
        {
            // default(TEnum) is the enum's zero value, which need not be a named member.
            return GetEnum(o, default (TEnum));
        }

        public static TEnum GetEnum<TEnum>(object o, TEnum @default) where TEnum : struct
        {
            if (o == null)
            {
                return @default;
            }
            if (o is TEnum)
            {
                return (TEnum) o;
            }
            var valueText = o.ToString();
            // Enum.IsDefined with a string checks member names only, and case-sensitively. So
            // "red" fails where the member is Red, and numeric text such as "1" or a comma-joined
            // flag list also fails; these cases return the default, which means Enum.Parse below
            // is only reached with a valid name.
            if (string.IsNullOrEmpty(valueText) || !Enum.IsDefined(typeof (TEnum), valueText))
            {
                return @default;
            }
            return (TEnum) Enum.Parse(typeof (TEnum), valueText);
        }

        internal static string WebSiteTemporaryFolder(bool distinctMachines)
        {
            // Both variants hash the application base path, so applications sharing one
            // CacheFolder get separate subfolders. The machine variant adds UniqueComputerId in
            // front so each machine gets its own folder, while the shared variant adds "shared_".
            // Each name is built on first use and then reused from its static field.
            if (distinctMachines)
            {
                if (string.IsNullOrEmpty(machineTempFolder))
                {
                    machineTempFolder = UniqueComputerId + "_" +
                       HashingToolkit.GetLiteralHash(AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
                }
                return Path.Combine(AdHocSettings.CacheFolder, machineTempFolder);
            }
            else
            {
                if (string.IsNullOrEmpty(tempFolder))
                {
                    tempFolder = "shared_" + HashingToolkit.GetLiteralHash(AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
                }
                return Path.Combine(AdHocSettings.CacheFolder, tempFolder);
            }
        }

        /// <summary>
        /// Turns pasted multi-line text into one comma-separated list. It first guesses which
        /// non-alphanumeric character separates values within lines and then splits on it. Example:
        /// the lines "a;b", "c;d", "e;f" give ';' a rating of 3, which passes both thresholds, so
        /// the result is "a,b,c,d,e,f".
        /// </summary>
        public static string AnalyzeForCopyPaste(string s, bool isDateTime)
        {
            if (string.IsNullOrEmpty(s))
                return "";

            // When the setting is off, the text is returned untouched, line breaks included.
            if (!AdHocSettings.AdjustSeparatorsInEqualsListValues)
                return s;

            // CRLF is turned into LF before splitting, so both line-ending styles give the same
            // lines; empty lines are dropped.
            string[] stringParsed = s.Replace("\r\n", "\n").Split(new[] { '\n' },
                                                                 StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < stringParsed.Length; i++)
            {
                stringParsed[i] = stringParsed[i].Trim();
            }

            var separators = new Dictionary<char, Separator>();

            // Every occurrence of a non-alphanumeric character counts as a vote, including commas
            // and spaces, so a character used twice on one line counts twice.
            foreach (string str in stringParsed)
            {
                for (int j = 0; j < str.Length; j++)
                {
                    // Если обрабатываем даты, то не делим по точкам и слэшам, но пробел за разделитель примем
                    if (!Char.IsLetterOrDigit(str[j]) && (!isDateTime || ((str[j] != '.') && (str[j] != '/'))))
                    {
                        if (!separators.ContainsKey(str[j]))
                        {
                            separators.Add(str[j], new Separator(str[j], 0));
                        }
                        separators[str[j]].Rating++;
                    }
                }
            }

            Separator[] separatorsArray = new Separator[separators.Count];
            separators.Values.CopyTo(separatorsArray, 0);
            // The array is ordered by Separator's own comparison, and the code below takes element
            // 0 as the leading candidate.
            Array.Sort(separatorsArray);

            // Если разделителей нет или они встречаются с очень низкой частотой (или слишком редко), то
            // просто объединяем все строки через запятую
            if ((separators.Count == 0) || (separatorsArray[0].Rating < 3) || (separatorsArray[0].Rating * 3 < stringParsed.Length))
            {
                // Rating*3 < line count means the leading character occurs less than once per
                // three lines on average. For example, "x y" and "z" give the space a rating of 1,
                // which is below 3, so the result is "x y,z". Likewise, 10 lines with a rating of
                // 3 give 9 < 10, so the lines are joined whole.
                return String.Join(",", stringParsed);
            }

            Separator bestSeparator = separatorsArray[0];

            // Only a pick flagged BadSymbol is replaced, and only by the next candidate whose
            // rating is at least a quarter of the pick's: ratings 12 and 3 allow the switch (12 <=
            // 12), while 13 and 3 do not. With a single candidate the loop never runs.
            int candidateIndex = 1;
            // Выбираем самый частотный разделитель
            while (bestSeparator.BadSymbol && (candidateIndex < separatorsArray.Length) &&
                   (bestSeparator.Rating <= (separatorsArray[candidateIndex].Rating * 4)))
            {
                bestSeparator = separatorsArray[candidateIndex];
                candidateIndex++;
            }

            // Разделяем элементы
            for (int i = 0; i < stringParsed.Length; i++)
            {
                // Each line is split on the chosen character only; the pieces are trimmed and
                // joined with commas, so any other separator characters stay inside the values.
                string[] subStringParsed = stringParsed[i].Split(new[] { bestSeparator.Symbol }, StringSplitOptions.RemoveEmptyEntries);
                for (int j = 0; j < subStringParsed.Length; j++)
                    subStringParsed[j] = subStringParsed[j].Trim();
                stringParsed[i] = String.Join(",", subStringParsed);
            }

            // The final join, split and join drops empty pieces, such as those left by a piece
            // that was only spaces or by commas already present in the values, so no ",," survives
            // in the result.
            return
                String.Join(",", String.Join(",", stringParsed).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static DateTime GetDateTime(object o)
        {
            return DateTimeToolkit.GetDateTime(o);
        }

        public static bool IsNull(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static object Clone(object o)
        {
            if (o == null)
            {
                return null;
            }
            // Deep copy by an XML serialization round trip. Only members that XmlSerializer writes
            // (public, read/write) are carried over, and a type it cannot handle makes the
            // serializer throw. The clone has the runtime type of o.
            object clone;
            using (MemoryStream memStream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(o.GetType());
                serializer.Serialize(memStream, o);
                memStream.Position = 0;

                // Десериализуем polishedReport из потока
                clone = serializer.Deserialize(memStream);
            }
            return clone;
        }

        public static T Clone<T>(T obj)
        {
            if (obj == null)
            {
                return default(T);
            }
            // Deep copy by a binary serialization round trip. This copies private fields as well,
            // but every object in the graph must be marked [Serializable], or Serialize throws a
            // SerializationException.
            T clone;
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(memStream, obj);
                memStream.Position = 0;

                // Десериализуем polishedReport из потока
                clone = (T)serializer.Deserialize(memStream);
            }
            return clone;
        }

        public static bool IsNull(object o)
        {
            // Counts as null: null itself, any value whose ToString is empty, int.MinValue boxed
            // as int, DateTime.MinValue, and any value whose text is exactly "null". Because that
            // last check is case-sensitive, the string "null" matches but "NULL" does not.
            if (o == null)
                return true;
            if (o == string.Empty)
                return true;
            if (o.ToString().Equals(string.Empty))
                return true;
            if ((o.GetType() == typeof(int)) && ((int)o == (int.MinValue)))
                return true;
            if (o.Equals(DateTime.MinValue))
                return true;
            if (o.ToString().Equals("null"))
                return true;

            return false;
        }

        public static string RegexReplace(string regex, string input, string with, bool ignorecase)
        {
            return RegexReplace(regex, input, with, ignorecase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        public static string RegexReplace(string regex, string input, string with)
        {
            // The overload without options ignores case by default.
            return RegexReplace(regex, input, with, true);
        }

        // Update ReportName - take it from request, convert to valid file name
        /// <summary>
        /// Gets the report name from url.
        /// </summary>
        public static string ReportName
        {
            get
            {
                // Reads the name from the request, decodes it fully, strips characters not allowed
                // in paths and, when report ids are in use, maps an id to a name. Outside a
                // request the result is null.
                string reportName = null;
                if (HttpContext.Current != null)
                {
                    // The _SavedReportName parameter wins; the friendly value is used only when
                    // that parameter is absent.
                    reportName = HttpContext.Current.Request.Params["_SavedReportName"]
                                 ?? GetFriendlyRnValue(HttpContext.Current.Request);

                    if (reportName != null)
                    {
                        // Decodes again and again until the text stops changing, so a name encoded
                        // twice, such as "A%2520B", ends as "A B"; each pass also turns '+' into a
                        // space.
                        string prev = HttpUtility.UrlDecode(reportName);
                        string next = HttpUtility.UrlDecode(prev);

                        while (prev != next)
                        {
                            prev = next;
                            next = HttpUtility.UrlDecode(prev);
                        }

                        // '@' in the decoded name is replaced by the configured category
                        // character.
                        reportName = next.Replace("@", AdHocSettings.CategoryCharacter.ToString(CultureInfo.InvariantCulture));
                    }
                }

                // The valid name is rebuilt character by character into a new string; a null or
                // empty name skips this step.
                if (!string.IsNullOrEmpty(reportName))
                {
                    // проверяем, чтобы название файла отчета было корректным, и если некорректно, то исправить на корректное
                    string validStringWithoutErrorChars = "";

                    // Get all chars which cannot appear in a valid path
                    char[] errorSymbols = Path.GetInvalidPathChars();

                    // Check each char in reportName for invalid symbols
                    for (int charCounter = 0; charCounter < reportName.Length; charCounter++)
                    {
                        // '+' and the category character are always kept, even if the invalid-path
                        // list contains them; every other character in Path.GetInvalidPathChars,
                        // such as '<' or '|', is dropped.
                        if (reportName[charCounter] == '+' || reportName[charCounter] == AdHocSettings.CategoryCharacter)
                        {
                            validStringWithoutErrorChars += reportName[charCounter].ToString(CultureInfo.InvariantCulture);
                            continue;
                        }
                        bool isInvalidChar = false;
                        for (int errorSymbolCounter = 0; errorSymbolCounter < errorSymbols.Length; errorSymbolCounter++)
                        {
                            if (reportName[charCounter] == errorSymbols[errorSymbolCounter])
                            {
                                isInvalidChar = true;
                                break;
                            }
                        }
                        if (!isInvalidChar)
                        {
                            validStringWithoutErrorChars += reportName[charCounter].ToString(CultureInfo.InvariantCulture);
                        }
                    }
                    reportName = validStringWithoutErrorChars;
                }

                // For the case of useReportID, search for the reportName and replace it
                if (reportName != null && AdHocSettings.UseReportID)
                {
                    // With UseReportID the text is treated as an id and looked up, and the id text
                    // is kept when the lookup gives null. After that, "%27" becomes an apostrophe,
                    // '+' becomes a space and a doubled backslash becomes a single one.
                    reportName = AdHocSettings.AdHocConfig.GetReportNameById(reportName) ?? reportName;
                    reportName = reportName.Replace("%27", @"'").Replace("+", " ").Replace(@"\\", @"\");
                }

                return reportName;
            }
        }

        public static string RegexReplace(string regex, string input, string with, RegexOptions ro)
        {
            // A null input gives null instead of an exception from Regex.Replace.
            return input != null ? Regex.Replace(input, regex, with, ro) : null;
        }

        public static string GetString(object o)
        {
            if (o != null)
            {
                // A null value maps to an empty string rather than null.
                return o.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetSqlValueString(object val)
        {
            return GetSqlValueString(val, SqlType.Unknown);
        }

        public static string GetSqlValueString(object val, SqlType columnType)
        {
            // Renders a .NET value as inline SQL literal text. DBNull, null, int.MinValue,
            // decimal.MinValue and DateTimeToolkit.NullDateTime all become NULL.
            if (val == null || Convert.IsDBNull(val))
            {
                val = "NULL";
            }
            else if (val is int)
            {
                if ((int)val == int.MinValue)
                    val = "NULL";
            }
            else if (val is string)
            {
                // Embedded quotes are doubled, so O'Brien becomes 'O''Brien'. For VarChar or
                // VarCharMax columns an N prefix is added unless OmitUnicodeFlagForCharParameters
                // is set, giving N'O''Brien'; with the Unknown type used by the one-argument
                // overload, no prefix is added.
                val = "'" + val.ToString().Replace("'", "''") + "'";
                if (!AdHocSettings.OmitUnicodeFlagForCharParameters && (columnType == SqlType.VarChar || columnType == SqlType.VarCharMax))
                    val = "N" + val;
            }
            else if (val is bool)
            {
                // Booleans become the bits 1 and 0, not TRUE or FALSE.
                val = (bool)val ? "1" : "0";
            }
            else if (val is Guid)
            {
                val = "'" + val + "'";
            }
            else if (val is DateTime)
            {
                // Date formatting is left to the active database driver, so the literal's syntax
                // depends on the connected database.
                val = val.Equals(DateTimeToolkit.NullDateTime) ? "NULL" : AdHocContext.Driver.GetDateExpression((DateTime)val);
            }
            else if (val is decimal && (decimal)val == decimal.MinValue)
            {
                val = "NULL";
            }
            // Any other type, such as long, double or a decimal that is not the sentinel, is
            // written unquoted through ToString.
            return val.ToString();
        }

        public static string Humanize(string s)
        {
            // Puts a space at each lowercase-to-uppercase boundary, splits on underscores and
            // capitalizes the first letter of each piece. Example: "orderDate_total" becomes
            // "order Date_total", then the pieces "order Date" and "total", and finally "Order
            // Date Total". Empty pieces are skipped.
            string[] subStringParsed = RegexReplace("([a-z])([A-Z])", s, "$1 $2", RegexOptions.None).Split(new char[] { '_' });
            StringBuilder humanized = new StringBuilder();
            for (int i = 0; i < subStringParsed.Length; i++)
            {
                if (subStringParsed[i] == "" || subStringParsed[i] == null)
                    continue;
                if (i != 0)
                    humanized.Append(" ");
                humanized.Append(subStringParsed[i].Substring(0, 1).ToUpper());
                humanized.Append(subStringParsed[i].Substring(1));
            }
            return humanized.ToString();
        }

        public static string Humanize(string functionKey, string columnName)
        {
            // Wraps the humanized column in the function key, so ("SUM", "unitPrice") gives
            // "SUM(Unit Price)"; an empty key or NONE gives just "Unit Price".
            return (!string.IsNullOrEmpty(functionKey) && functionKey != StandardAggregateFunctionKey.NONE)
                       ? string.Format("{0}({1})", functionKey, Humanize(columnName))
                       : Humanize(columnName);
        }

        public static ArrayList FindControlsByType(ControlCollection controls, Type type)
        {
            // Returns null, not an empty list, for an empty collection; a non-empty collection
            // with no matches gives an empty list. The search runs depth-first in child order, and
            // a matching control's children are not searched, so matches nested under a match are
            // left out.
            if (controls.Count == 0)
            {
                return null;
            }

            ArrayList result = new ArrayList();

            foreach (Control control in controls)
            {
                // IsSubclassOf ignores interfaces, so type should be a class; a control that only
                // implements an interface type is never matched.
                if (control.GetType() == type || control.GetType().IsSubclassOf(type))
                {
                    result.Add(control);
                }
                else
                {
                    if (control.Controls.Count > 0)
                    {
                        ArrayList subseachResult = Utility.FindControlsByType(control.Controls, type);
                        if (subseachResult != null)
                        {
                            result.AddRange(subseachResult);
                        }
                    }
                }
            }

            return result;
        }

        public static Control FindControlByType(ControlCollection controls, Type type)
        {
            // оптимизация
            if (controls.Count == 0)
                return null;
            
            // Pre-order depth-first search: each control is tested before its children, and the
            // first hit ends the whole search.
            foreach (Control control in controls)
            {
                if (control.GetType() == type || control.GetType().IsSubclassOf(type))
                {
                    return control;
                }
                if (control.Controls.Count > 0)
                {
                    Control subseachResult = Utility.FindControlByType(control.Controls, type);
                    if (subseachResult != null)
                    {
                        return subseachResult;
                    }
                }
            }
            return null;
        }

        public static Control FindControlByID(ControlCollection controls, string id)
        {
            // Проверка на пустоту массива
            if (controls.Count == 0)
            {
                return null;
            }
            foreach (Control control in controls)
            {
                // IDs are compared exactly and case-sensitively while walking the whole tree, so
                // unlike Control.FindControl this also finds controls inside nested naming
                // containers. The first match in depth-first order wins.
                if (!string.IsNullOrEmpty(control.ID) && control.ID == id)
                {
                    return control;
                }
                if (control.Controls.Count > 0)
                {
                    Control subseachResult = Utility.FindControlByID(control.Controls, id);
                    if (subseachResult != null)
                    {
                        return subseachResult;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Ищет Html-форму на странице. Нужно, если форма структурно находится не на странице a.aspx, а в другой 
        /// странице или user-control "formpart.ascx", которая вставлена на страницу a.aspx.
        /// </summary>
        /// <param name="page">Страница, на которой ищется Html-форма</param>
        /// <param name="formID">ID формы</param>
        public static HtmlForm FindForm(Page page, string formID)
        {
            // Without formID, the first HtmlForm found depth-first anywhere in the page tree is
            // used. With formID, Page.FindControl resolves the id, and a control that is not a
            // form becomes null. A missing form raises InvalidOperationException with a localized
            // message.
            HtmlForm form = formID == null ? 
                (HtmlForm)FindControlByType(page.Controls, typeof(HtmlForm)) : 
                page.FindControl(formID) as HtmlForm;

            if (form == null)
                throw new InvalidOperationException(ManagedResources.Instance["NoFormException"]);
            return form;
        }

        /// <summary>
        /// Ищет Html-форму на странице. Нужно, если форма структурно находится не на странице a.aspx, а в другой 
        /// странице или user-control "formpart.ascx", которая вставлена на страницу a.aspx.
        /// </summary>
        /// <param name="page">Страница, на которой ищется Html-форма</param>
        public static HtmlForm FindForm(Page page)
        {
            return FindForm(page, null);
        }

        public static string ConvertDataTableToCsv(DataTable dt, string delimeter, bool withColumnNames)
        {
            // Each data cell is quoted with inner quotes doubled, so 5"x3 becomes "5""x3". Header
            // names are quoted but not escaped, and a column whose name starts with BLANK gets an
            // empty header "". DBNull cells become "".
            StringBuilder resStringBuilder = new StringBuilder();
            int columnsCount = dt.Columns.Count;
            if (withColumnNames)
            {
                for (int i = 0; i < columnsCount; i++)
                {
                    if (dt.Columns[i].ColumnName.StartsWith("BLANK"))
                        resStringBuilder.Append("\"\"");
                    else
                        resStringBuilder.AppendFormat("\"{0}\"", dt.Columns[i].ColumnName);
                    if (i < columnsCount - 1)
                    {
                        resStringBuilder.Append(delimeter);
                    }
                }
            }
            // The line break is written even without headers, so the output then begins with an
            // empty line.
            resStringBuilder.Append("\r\n");
            foreach (DataRow row in dt.Rows)
            {
                for (int i = 0; i < columnsCount; i++)
                {
                    string cellText = row[i].ToString();
                    cellText = cellText.Replace("\"", "\"\"");
                    resStringBuilder.AppendFormat("\"{0}\"", cellText);
                    if (i < columnsCount - 1)
                    {
                        resStringBuilder.Append(delimeter);
                    }
                }
                resStringBuilder.Append("\r\n");
            }
            return resStringBuilder.ToString();
        }

        private static string ChangeConnectionValue(string cs, string paramName, string newValue)
        {
            // The search runs on lower-cased copies so that the parameter name matches in any
            // letter case; the positions found there are then used to cut the original string,
            // keeping its casing.
            string lowerCs = cs.ToLower();
            string lowerParamName = paramName.ToLower();
            int paramIndex;
            // Если параметра нет, то возвращаем строку без изменений
            if (!lowerCs.Contains(lowerParamName))
            {
                return cs;                    
            }
            
            // Находим начало параметра
            paramIndex = lowerCs.IndexOf(lowerParamName);
            // Выясняем, где начинается значение параметра
            int valueStartIndex = lowerCs.IndexOf("=", paramIndex) + 1;
            // The value runs from just after the first '=' that follows the name up to the next
            // ';' or the end of the string, and only the first occurrence is changed. Example:
            // "Server=x;Connect Timeout=15;Db=y" with "connect timeout" and "30" gives
            // "Server=x;Connect Timeout=30;Db=y".
            int valueEndIndex = valueStartIndex;            
            for ( ; (valueEndIndex < lowerCs.Length) && (lowerCs[valueEndIndex] != ';'); valueEndIndex++)
            {
            }
            return cs.Substring(0, valueStartIndex) + newValue + cs.Substring(valueEndIndex);
        }

        public static string ChangeConnectionTimeout(string cs, int newValue)
        {
            // Both spellings of the key are recognized and the first one found is rewritten in
            // place. When neither is present, "connection timeout=N;" is appended, with a ';'
            // added first if needed, so "Server=x" with 30 gives "Server=x;connection
            // timeout=30;".
            string lowerCs = cs.ToLower();

            // Значение может быть указано через Connection Timeout или Connect Timeout
            if (lowerCs.Contains("connection timeout"))
                return ChangeConnectionValue(cs, "connection timeout", newValue.ToString());
            if (lowerCs.Contains("connect timeout"))
                return ChangeConnectionValue(cs, "connect timeout", newValue.ToString());
            string withTimeout = cs;
            if (!withTimeout.EndsWith(";")) 
                withTimeout += ";";
            withTimeout += "connection timeout=" + newValue.ToString() + ";";
            return withTimeout;
        }

        public static string ConvertDataTableToCsv(DataTable dt, bool withColumnNames)
        {
            return Utility.ConvertDataTableToCsv(dt, ",", withColumnNames);
        }

        public static bool IsNumericSqlTypeGroup(SqlTypeGroup sqlTypeGroup)
        {
            return SqlToolkit.IsNumericSqlTypeGroup(sqlTypeGroup);
        }

        public static bool IsDateTimeSqlTypeGroup(SqlTypeGroup sqlTypeGroup)
        {
            return SqlToolkit.IsDateTimeSqlTypeGroup(sqlTypeGroup);
        }

        /// <summary>
        /// Возвращает группу типов данных базы данных по точному названию типа данных в базе данных.
        /// </summary>
        public static SqlTypeGroup GetSqlTypeGroup(SqlType sqlType)
        {
            // SQL types missing from the TypeGroups map fall into SqlTypeGroup.Other.
            return !TypeGroups.ContainsKey(sqlType) ? SqlTypeGroup.Other : (SqlTypeGroup)TypeGroups[sqlType];
        }

        /// <summary>
        /// Возвращает тип system.Type по названию группы типов данных <see cref="SqlTypeGroup"/>.
        /// </summary>
        public static Type GetTypeFromSqlTypeGroup(string typeGroup)
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for unknown text. The
            // group is turned into the driver's representative SqlType, which is then mapped to a
            // CLR type by GetType.
            var sqlTypeGroup = (SqlTypeGroup)Enum.Parse(typeof(SqlTypeGroup), typeGroup);
            return GetType(AdHocContext.Driver.GetAppropriateSqlTypeFromTypeGroup(sqlTypeGroup));
        }

        /// <summary>
        /// Возвращает <see cref="Hashtable"/> со всеми существующими названиями групп типов столбцов.
        /// </summary>
        public static Hashtable GetSqlTypeGroups()
        {
            var groupNames = new Hashtable();
            foreach (var value in Enum.GetValues(typeof(SqlTypeGroup)))
            {
                // Key and value are both the enum member's name.
                groupNames.Add(value.ToString(), value.ToString());
            }
            return groupNames;
        }

        /// <summary>
        /// Возвращает тип system.Type по типу данных из <see cref="SqlType"/>.
        /// </summary>
        public static Type GetType(SqlType sqlType)
        {
            // SQL types missing from the Types map give typeof(object).
            return !Types.ContainsKey(sqlType) ? typeof(object) : (Type)Types[sqlType];
        }

        public static bool UpdateDashboardParts(ReportInfo dbInfo)
        {
            // The marker has no whitespace, so only this exact spelling of the "result" key and
            // its opening brace is found.
            string jsonIndicator = @"""result"":{";

            // Небольшой хак для корректного сохранения информации о дашборд-параметрах в отчет - в момент редактирования многие Dashboard-параметры модифицируются вне REST API,
            // поэтому просто сохранение ParametersXml не даст ничего. В то же время, стандартными средствами всё это мы сложить не можем, т.к. на сервере нужно отчёт сериализовать заново.
            // Сериализация, соответственно, невозможна из-за того, что в ParametersXml-атрибуте ссылаются на id-шники, и эти id-шники отображаются на атрибуте, но отсутствуют на элементе.
            string loadReportResult = WebServiceRequestProcessorDashboard.LoadReportSet(new List<string>() { dbInfo.FullName, "true" });
            // The first occurrence wins; a reply without it returns false without saving.
            int startPos = loadReportResult.IndexOf(jsonIndicator);
            if (startPos < 0) 
                return false; // json with "result" element, including it's JSON children, are unexistent or corrupted
            startPos += jsonIndicator.Length;
            int pos = startPos;
            int closures = 1; // the "message section" - json scope corresponding to jsonIndicator - we already have json opening for result element, and want to find the closure, that why it's equal to 1
            int textLength = loadReportResult.Length;
            // Tracks brace depth from just inside the result object until it drops to zero,
            // leaving pos just past the matching closing brace. Example: after the marker, the
            // body {"a":1}} moves the depth 1, 2, 1, 0.
            while (pos < textLength && closures > 0)
            {
                switch (loadReportResult[pos++])
                {
                    case '{': closures++; break;
                    case '}': closures--; break;
                }
            }
            if (closures > 0) return false; // no closure for jsonIndicator - corrupted JSON.
            StringBuilder jsonPacket = new StringBuilder(@"{");
            // The defaults are added only when the key text is absent from the entire load reply,
            // not just from the result object.
            if (!loadReportResult.Contains(@"""isNew"""))
                jsonPacket.Append(@"""isNew"":false,");
            if (!loadReportResult.Contains(@"""isDashboard"""))
                jsonPacket.Append(@"""isDashboard"":true,");
            // The packet is "{", then the optional defaults, then the result object's body,
            // including its own closing brace, which closes the packet. So the body "a":1} gives
            // {"isNew":false,"isDashboard":true,"a":1}.
            jsonPacket.Append(loadReportResult.Substring(startPos, pos - startPos));
            // Success depends on the save reply holding the exact text "telteraQueryStatus":"ok",
            // with no spaces, so any other formatting of the reply counts as a failure.
            return WebServiceRequestProcessorBase.SaveReportSet(new List<string>() { jsonPacket.ToString() })
                .Contains(@"""telteraQueryStatus"":""ok""");
        }
    }
}
