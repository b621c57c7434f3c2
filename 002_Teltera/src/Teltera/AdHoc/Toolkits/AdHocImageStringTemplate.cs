using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace Teltera.AdHoc.Toolkits
{
    internal static class AdHocImageStringTemplate
    {
        private const string TemplatePrefix = "AdHocImage";
        private static readonly string TemplateRegex = string.Format("{0}\\((?<GUID>.*?)\\)", TemplatePrefix);

        /// <summary>
        ///     Returns string that represents pit image template
        /// </summary>
        /// <param name="fId">File Id</param>
        internal static string CreateTemplateString(string fId)
        {
            return string.Format("{0}({1})", TemplatePrefix, fId);
        }

        internal static bool IsTemplateFound(string str)
        {
            return AdHocTemplateToolkit.IsTemplateFound(TemplateRegex, str);
        }

        internal static bool IsStartsFromTemplate(string str)
        {
            return AdHocTemplateToolkit.IsStartsFromTemplate(TemplateRegex, str);
        }

        /// <summary>
        ///     Returns string where all data containing PiT image templates are handled by specified delegate
        /// </summary>
        /// <param name="value">String to be handled</param>
        /// <param name="replaceDelegate">Delegate that processes all found templates and should return replacement text in corresponding cases</param>
        /// <returns>Handled string</returns>
        internal static string ReplaceTemplate(string value, Func<AdHocImageStringTemplateData, string> replaceDelegate)
        {
            return Regex.Replace(value, TemplateRegex, match =>
                {
                    var guid = match.Groups["GUID"];
                    if (!guid.Success) return value;
                    var data = new AdHocImageStringTemplateData(guid.Value);
                    return replaceDelegate(data);
                }, RegexOptions.Singleline);
        }

        /// <summary>
        ///     Returns PiT image data template objects located in the string
        /// </summary>
        /// <param name="value">String that could contain PiT image template</param>
        internal static List<AdHocImageStringTemplateData> FindTemplates(string value)
        {
            var templateDatas = new List<AdHocImageStringTemplateData>();
            var matches = Regex.Matches(value, TemplateRegex, RegexOptions.Singleline);
            if (matches.Count == 0) return templateDatas;
            foreach (Match match in matches)
            {
                var guid = match.Groups["GUID"];
                if (!guid.Success) continue;
                templateDatas.Add(new AdHocImageStringTemplateData(guid.Value));
            }

            return templateDatas;
        }
    }

    internal class AdHocImageStringTemplateData
    {
        internal string Id { get; set; }

        internal AdHocImageStringTemplateData(string id)
        {
            Id = id;
        }
    }
}
