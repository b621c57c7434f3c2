using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AdHoc.Test;

namespace Teltera.AdHoc.Toolkits
{
    internal static class AdHocReportStringTemplate
    {
        private const string TemplatePrefix = "AdHocReport";
        private static readonly string RegexForMatch = string.Format("{0}\\(.*?\\)", TemplatePrefix);

        private static readonly string RegexForParse =
            string.Format("{0}\\(\"(?<PARAMETERS>.*?)\"\\)", TemplatePrefix);

        internal static string CreateTemplateString(AdHocReportStringTemplateData data, bool decodeHtml)
        {
            var ddkParameter = data.DdkParameters.Select(ddkObject => ddkObject != null ? decodeHtml ? System.Web.HttpUtility.HtmlDecode(ddkObject) : ddkObject : "");
            var ddkParameters = string.Join("\",\"", ddkParameter);
            return string.Format("{0}(\"{1}\",\"{2}\",\"{3}\")", TemplatePrefix,
                                 data.Name,
                                 ddkParameters,
                                 data.Url);
        }

        internal static bool IsStartsFromTemplate(string str)
        {
            return AdHocTemplateToolkit.IsStartsFromTemplate(RegexForMatch, str);
        }

        /// <summary>
        ///     Returns string where all data containing AdHoc report templates are handled by specified delegate
        /// </summary>
        /// <param name="value">String to be handled</param>
        /// <param name="replaceDelegate">Delegate that processes all found templates and should return replacement text in corresponding cases</param>
        /// <returns>Handled string</returns>
        internal static string ReplaceTemplate(string value, Func<AdHocReportStringTemplateData, string> replaceDelegate)
        {
            return Regex.Replace(value, RegexForParse, match =>
                {
                    var parameters = match.Groups["PARAMETERS"];
                    if (!parameters.Success) return value;
                    var parts = parameters.Value.Split(new[] {"\",\""},
                                                                      StringSplitOptions.None);
                    var data = new AdHocReportStringTemplateData(parts);
                    return replaceDelegate(data);
                }, RegexOptions.Singleline);
        }

        /// <summary>
        ///     Returns AdHoc report data template objects located in the string
        /// </summary>
        /// <param name="value">String that could contain AdHoc report template</param>
        internal static List<AdHocReportStringTemplateData> FindTemplates(string value)
        {
            var templateDatas = new List<AdHocReportStringTemplateData>();
            var matches = Regex.Matches(value ?? "", RegexForParse, RegexOptions.Singleline);
            if (matches.Count == 0) return templateDatas;
            foreach (Match match in matches)
            {
                var parameters = match.Groups["PARAMETERS"];
                if (parameters.Success)
                {
                    var parts = parameters.Value.Split(new[] { "\",\"" }, StringSplitOptions.None);
                    templateDatas.Add(new AdHocReportStringTemplateData(parts));
                }
            }
            return templateDatas;
        }
    }

    internal class AdHocReportStringTemplateData
    {
        internal string Name;
        internal string Url;
        internal List<string> DdkParameters;
        internal string FirstDdkParameter { get { return DdkParameters == null ? "" : DdkParameters.FirstOrDefault() ?? "";  } }

        internal AdHocReportStringTemplateData(string name, string url, List<string> parameters)
        {
            Name = name ?? "";
            Url = url ?? "";
            DdkParameters = parameters ?? new List<string>();
        }

        internal AdHocReportStringTemplateData(ICollection<string> parameters)
        {
            Name = parameters.FirstOrDefault() ?? "";
            Url = parameters.Count > 1 ? parameters.Last() : "";
            // if at least report name and url exist (so more than 2 values in array) and report have at least one parameter, set ddk params to list
            // else set them as empty
            DdkParameters = parameters.Count > 2 ? parameters.Skip(1).Take(parameters.Count - 2).ToList() : new List<string>();
        }
    }
}
