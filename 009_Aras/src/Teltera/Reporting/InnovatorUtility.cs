/*
 * Shared helpers for reporting: case-insensitive ordinal string extensions, invariant formatting,
 * extraction of 32-hex-digit item ids, JSON serialization, reading files relative to the web
 * application, and expansion of URL patterns. The report id lookup falls back to the "ITEMID"
 * value that HttpContextFixer places on matching requests.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections.Specialized;
using Aras.Net;
using Aras.Server.Core;
using Aras.Server.Vault.Utils;
using Teltera.AdHoc;

namespace Aras.Teltera.Reporting
{
    public static class InnovatorUtility
    {
        /// <summary>
        /// Match returns the first run of 32 hex digits anywhere in the input, so a longer hex
        /// string yields its first 32 characters. IgnoreCase lets lowercase ids match as well.
        /// </summary>
        internal static readonly Regex IdRegex = new Regex("[0-9A-F]{32}",
                                                          RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// These extensions compare ordinally, ignoring case and culture, and throw on a null
        /// receiver because they call instance methods.
        /// </summary>
        internal static bool StartsWithInvariant(this string s, string ss)
        {
            return s.StartsWith(ss, StringComparison.OrdinalIgnoreCase);
        }

        internal static int IndexOfInvariant(this string s, string ss)
        {
            return s.IndexOf(ss, StringComparison.OrdinalIgnoreCase);
        }

        public static string FormatInvariant(this string s, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, s, args);
        }

        internal static bool EqualsInvariant(this string s, string s2)
        {
            return s.Equals(s2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets report Id from the report info, doesn't use Config.session
        /// </summary>
        /// <param name="reportInfo"></param>
        /// <returns></returns>
        internal static string GetReportId(this ReportInfo reportInfo)
        {
            string reportId = null;
            // ReportID is matched as it is, so its id keeps its original case. Name is tried only
            // when ReportID gives nothing, and its id comes back uppercased.
            if (!string.IsNullOrWhiteSpace(reportInfo.ReportID))
            {
                reportId = IdRegex.Match(reportInfo.ReportID).Value;
            }

            if (string.IsNullOrWhiteSpace(reportId) && !string.IsNullOrWhiteSpace(reportInfo.Name))
            {
                reportId = IdRegex.Match(reportInfo.Name.ToUpperInvariant()).Value;
            }
            return reportId;
        }

        /// <summary>
        /// Gets report Id from the report info, session or html context
        /// </summary>
        /// <param name="reportInfo"></param>
        /// <returns></returns>
        public static string GetReportInfoReportId(ReportInfo reportInfo)
        {
            if (reportInfo != null)
            {
                var reportId = reportInfo.GetReportId();
                if (!string.IsNullOrWhiteSpace(reportId))
                {
                    return reportId;
                }
            }

            // Used when there is no reportInfo or neither of its fields contains an id.
            return Config.GetHttpVariable("ITEMID");
        }

        public static string SerializeDataToJsonString(object data, Type type)
        {
            var serializer = new DataContractJsonSerializer(type);
            byte[] propertyBytes;
            string jsonResult;
            
            using (var memStream = new MemoryStream())
            {
                serializer.WriteObject(memStream, data);

                // The buffer is one byte longer than the stream, and that extra byte stays zero.
                // The filter then drops every zero byte, padding included, before UTF-8 decoding.
                // Convert.ToInt32 throws OverflowException for streams larger than int.MaxValue.
                int count = Convert.ToInt32(memStream.Length);
                propertyBytes = new byte[count + 1];
                memStream.Position = 0;
                memStream.Read(propertyBytes, 0, count);
                
                var bytesWithoutZeroes = propertyBytes.Where(b => b != 0).ToArray();
                jsonResult = Encoding.UTF8.GetString(bytesWithoutZeroes);
                memStream.Flush();
            }
            

            return jsonResult;
        }
        
        internal static string LoadFromFile(string subUrl)
        {
            // MapPath resolves subUrl against the current request, so this only works while
            // HttpContext.Current is set.
            return File.ReadAllText(HttpContext.Current.Server.MapPath(subUrl));
        }

        internal static string TransformUrl(string inputUrl, NameValueCollection table)
        {
            // No provider is passed, so only the variables in the table fill the placeholders.
            return CoreCommonUtilities.TransformUrlPatternToUrl(inputUrl, table, null);
        }
        
    }
}
