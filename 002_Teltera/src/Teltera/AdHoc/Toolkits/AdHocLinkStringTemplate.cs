/*
 * Builds and parses AdHocLink("name","url","target"[,"action"]) markers in text.
 * CreateTemplateString writes a marker from an AdHocLinkStringTemplateData. FindTemplates and
 * ReplaceTemplate match markers with RegexForParse, split the quoted content and rebuild the data
 * object; ReplaceTemplate passes it to the delegate, whose result replaces the marker. The two Is*
 * checks use the looser RegexForMatch through AdHocTemplateToolkit.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Teltera.AdHoc.Toolkits
{
    internal static class AdHocLinkStringTemplate
    {
        private const string TemplatePrefix = "AdHocLink";
        /// <summary>
        /// Loose pattern: anything between AdHocLink( and the first ), quoted or not, so
        /// AdHocLink() counts as found although FindTemplates returns nothing for it.
        /// </summary>
        private static readonly string RegexForMatch = string.Format("{0}\\(.*?\\)", TemplatePrefix);

        /// <summary>
        /// The lazy group captures from (" to the first ") after it, so a value containing ") ends
        /// the capture early.
        /// </summary>
        private static readonly string RegexForParse =
            string.Format("{0}{1}", TemplatePrefix, "\\(\"(?<PARAMETERS>.*?)\"\\)");



        internal static string CreateTemplateString(AdHocLinkStringTemplateData data)
        {
            // The fourth quoted field is written only for a non-empty Action, so the output has
            // three or four fields.
            var action = !string.IsNullOrEmpty(data.Action) ? string.Format(",\"{0}\"", data.Action) : "";
            return string.Format("{0}(\"{1}\",\"{2}\",\"{3}\"{4})",
                                 TemplatePrefix,
                                 data.Name,
                                 data.Url,
                                 data.Target,
                                 action);
        }

        internal static bool IsTemplateFound(string str)
        {
            return AdHocTemplateToolkit.IsTemplateFound(RegexForMatch, str);
        }

        internal static bool IsStartsFromTemplate(string str)
        {
            return AdHocTemplateToolkit.IsStartsFromTemplate(RegexForMatch, str);
        }

        internal static string ReplaceTemplate(string value, Func<AdHocLinkStringTemplateData, string> replaceDelegate)
        {
            return Regex.Replace(value ?? "", RegexForParse, match =>
                {
                    var parameters = match.Groups["PARAMETERS"];
                    if (!parameters.Success) return value;
                    // Splitting on "," turns "Home","/p","_blank" into three parts; a value
                    // containing that sequence shifts every later field.
                    var data = new AdHocLinkStringTemplateData(parameters.Value.Split(new[] {"\",\""},
                                                                                       StringSplitOptions.None));
                    return replaceDelegate(data);
                }, RegexOptions.Singleline);
        }

        internal static List<AdHocLinkStringTemplateData> FindTemplates(string value)
        {
            var templateDatas = new List<AdHocLinkStringTemplateData>();
            // Null input is treated as empty and yields an empty list.
            var matches = Regex.Matches(value ?? "", RegexForParse, RegexOptions.Singleline);
            if (matches.Count == 0) return templateDatas;
            foreach (Match match in matches)
            {
                var parameters = match.Groups["PARAMETERS"];
                if (!parameters.Success) continue;
                var p = parameters.Value.Split(new[] {"\",\""}, StringSplitOptions.None);
                templateDatas.Add(new AdHocLinkStringTemplateData(p));
            }
            return templateDatas;
        }
    }

    internal class AdHocLinkStringTemplateData
    {
        private string _name = "";

        private string _url = "";
        /// <summary>
        /// Name and Url never hold null, since both the setter and the getter map it to an empty
        /// string.
        /// </summary>
        internal string Name { get { return _name ?? ""; } set { _name = value ?? ""; } }
        internal string Url { get { return _url ?? ""; } set { _url = value ?? ""; } }
        internal string Target;
        internal string Action;

        internal AdHocLinkStringTemplateData(string name, string url, string target, string action = null)
        {
            Name = name ?? "";
            Url = url ?? "";
            Target = target ?? "";
            Action = action;
        }

        internal AdHocLinkStringTemplateData(string[] parameters)
        {
            Name = parameters.Length > 0 ? parameters[0] : "";
            Url = parameters.Length > 1 ? parameters[1] : "";
            Target = parameters.Length > 2 ? parameters[2] : "";
            // Missing entries become empty strings, and Action becomes null so
            // CreateTemplateString leaves it out; entries past the fourth are ignored.
            Action = parameters.Length > 3 ? parameters[3] : null;
        }
    }
}
