/*
 * Builds the CSS that styles report tables from six configurable colors and adds it to a web
 * page's control tree. InsertStyles walks a report set in two layers. The set's own style yields
 * unscoped grid rules, page-size rules and custom CSS. Each report's style then yields rules
 * scoped under a class derived from the report's name. GetGridCss writes a rule for a color only
 * when that color was modified, except in unscoped output where every rule is written, so a report
 * overrides set-level rules only where it sets its own color. AdHocStyleColors holds the six
 * colors, seeded from global settings or auxiliary data, and reads and writes them as XML.
 */
using System;
using System.Drawing;
using System.Text;
using System.Xml;
using Teltera.AdHoc;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;

namespace Teltera.AdHoc
{
    [Serializable]
    public class AdHocStyle
    {
        /// <summary>
        /// Every CSS and XML method here reads the six colors through this property.
        /// </summary>
        public AdHocStyleColors Colors { get; set; }

        /// <summary>
        /// Uses the report's color only when it was modified; otherwise the report set's color is
        /// returned.
        /// </summary>
        public static AdHocColor GetColor(AdHocColor reportColor, AdHocColor reportSetColor)
        {
            return (!reportColor.Modified ? reportSetColor : reportColor);
        }

        private static string GetReportSetCss(ReportSet reportSet)
        {
            StringBuilder style = new StringBuilder();
            // Passing null for both report and prefix makes GetGridCss write every rule unscoped,
            // whatever the Modified flags, so this is the base layer that per-report rules refine.
            reportSet.Style.GetGridCss(null, null, style);
            
            // 612pt by 792pt is 8.5 by 11 inches at 72 points per inch, and landscape swaps the
            // two sizes. mso-page-orientation is a Microsoft Office CSS extension.
            if (reportSet.LandscapePrinting)
            {
                style.AppendLine("");
                style.AppendLine("@page Section1 {size:792pt 612pt;mso-page-orientation:landscape; }");
                style.AppendLine("div {page:Section1; }");
            }
            else
            {
                style.AppendLine("");
                style.AppendLine("@page Section1 {size:612pt 792pt;mso-page-orientation:portrait; }");
                style.AppendLine("div {page:Section1; }");
            }
            style.AppendLine("");
            
            //Apply report set's custom css format 
            RenderReportSetCustomCss(style, reportSet);
            return style.ToString();
        }
        /// <summary>
        /// Wraps user CSS between marker comments: the report set's CSS first, then each report's
        /// CSS in collection order, for dashboards only. On equal specificity, later report CSS
        /// wins. The markers are written even when there is no custom CSS.
        /// </summary>
        internal static void RenderReportSetCustomCss(StringBuilder css, ReportSet reportSet)
        {
            css.AppendLine("/*CustomCssStart*/");
            //First Level - Report Set
            if (!String.IsNullOrEmpty(reportSet.CustomCss))
            {
                css.AppendLine(EscapeCssForStyleElement(reportSet.CustomCss));
            }

            if (reportSet.IsDashBoard)
            {
                //Second Level - Report
                foreach (Report report in reportSet.Reports.All)
                {
                    if (!String.IsNullOrEmpty(report.Css))
                        css.AppendLine(EscapeCssForStyleElement(report.Css));
                }
            }

            css.AppendLine("/*CustomCssEnd*/");
        }

        private static string EscapeCssForStyleElement(string css)
        {
            // "<\/" reads as "</" in CSS but cannot end the enclosing <style> element
            return css.Replace("</", "<\\/");
        }
        private static string GetReportSetCssIE(ReportSet reportSet)
        {
            StringBuilder style = new StringBuilder();
            reportSet.Style.GetGridCssIE(reportSet, null, style);
            return style.ToString();
        }

        private static string GetReportCss(Report report)
        {
            StringBuilder style = new StringBuilder();
            // The prefix starts with a newline and a dot, so each selector GetGridCss writes
            // becomes, e.g., .reportStyle12345 table.ReportTable, confining the rules to this
            // report.
            report.Style.GetGridCss(report, "\n." + GetReportCssClass(report), style);
            return style.ToString();
        }

        private static string GetReportCssIE(Report report)
        {
            StringBuilder style = new StringBuilder();
            ReportSet rs = null;
            if (!report.ParentReportSetEmpty) rs = report.ParentReportSet;
            report.Style.GetGridCssIE(rs, "\n." + GetReportCssClass(report), style);
            return style.ToString();
        }

        /// <summary>
        /// Set-level rules are appended before report rules, so scoped report rules follow the
        /// unscoped base. With generateOnly, the two style blocks are only returned through the out
        /// parameters and are not added to controls, but the Excel format block is added in either
        /// case.
        /// </summary>
        public static void InsertStyles(ReportSet reportSet, ControlCollection controls, string clientId, bool generateOnly, out string insertedCss, out string insertedCssIe)
        {
            StringBuilder style = new StringBuilder();
            StringBuilder style_ie = new StringBuilder();
            // The set-level CSS is taken from AdHocContext.CurrentReportSet, while the per-report
            // loop below uses the reportSet argument.
            style.Append("\n" + GetReportSetCss(AdHocContext.CurrentReportSet));
            style_ie.Append("\n" + GetReportSetCssIE(AdHocContext.CurrentReportSet));
            
            foreach (Report report in reportSet.Reports.All)
            {
                style.Append("\n" + GetReportCss(report));
                style_ie.Append("\n" + GetReportCssIE(report));
            }

            if (!generateOnly)
            {
                // The main block gets an id attribute only when clientId is given. The second
                // block sits in a conditional comment that only Internet Explorer parses.
                controls.Add(new System.Web.UI.LiteralControl(String.Format("<style " + (clientId == null ? "" : "id='" + clientId + "'") + ">{0}</style>", style)));
                controls.Add(new System.Web.UI.LiteralControl(String.Format("<!--[if IE]><style>{0}</style><![endif]-->", style_ie)));
            }

            // Detects a 12-hour culture by whether the current time, formatted in it, ends with M
            // (AM or PM). In that case the .NET tt designator is swapped for Excel's AM/PM token,
            // so en-US h:mm tt becomes h:mm AM/PM. Otherwise tt is removed.
            string ampm = DateTime.Now.ToString(AdHocSettings.Culture).EndsWith("M") ? "AM/PM" : "";
            System.Globalization.DateTimeFormatInfo f = AdHocSettings.Culture.DateTimeFormat;

            // Single quotes are stripped because each pattern is placed inside a single-quoted
            // mso-number-format value below.
            string shortDatePattern = f.ShortDatePattern.Replace("'", "");
            string longDatePattern = f.LongDatePattern.Replace("'", "");
            string shortTimePattern = f.ShortTimePattern.Replace("tt", ampm);
            string longTimePattern = f.LongTimePattern.Replace("tt", ampm);

            string borderColor = "";
            // The cell border rule is filled only when the set has a style whose border color was
            // modified; otherwise that selector gets an empty body.
            if (reportSet.Style != null && reportSet.Style.Colors.BorderColor.Modified)
                borderColor = "border: 0.1pt solid " + ColorTranslator.ToHtml(reportSet.Style.Colors.BorderColor.Color) + ";";

            // Classes that set Excel number formats when the page is opened in Excel. The date
            // classes combine the culture's patterns, e.g. FullShortFormat is the long date
            // followed by the short time.
            string tmplt = @"
<style>
	.ReportHeader td,.ReportItem td,.AlternatingItem td {" + borderColor + @"}
	.xls-percent{mso-number-format:'Percent';}
	.xls-text{vnd.ms-excel.numberformat:@;}
	.xls-l-text{vnd.ms-excel.numberformat:General;}
	.xls-date{mso-number-format:'Short Date';}
	.xls-time{mso-number-format:'Short Time';}
	.xls-date-ShortDateFormat{mso-number-format:'" + shortDatePattern + @"';}
	.xls-date-LongDateFormat{mso-number-format:'" + longDatePattern + @"';}
	.xls-date-ShortTimeFormat{mso-number-format:'" + shortTimePattern + @"';}
	.xls-date-LongTimeFormat{mso-number-format:'" + longTimePattern + @"';}
	.xls-date-FullShortFormat{mso-number-format:'" + longDatePattern + @" " + shortTimePattern + @"';}
	.xls-date-FullLongFormat{mso-number-format:'" + longDatePattern + @" " + longTimePattern + @"';}
	.xls-date-GenShortFormat{mso-number-format:'" + shortDatePattern + @" " + shortTimePattern + @"';}
	.xls-date-GenLongFormat{mso-number-format:'" + shortDatePattern + @" " + longTimePattern + @"';}
</style>";
            controls.Add(new System.Web.UI.LiteralControl(tmplt));
            // The out values hold only the set and report rules, not the Excel format block.
            insertedCss = style.ToString();
            insertedCssIe = style_ie.ToString();
        }

        /// <summary>
        /// The class depends only on the report name, so reports with equal names share one class
        /// and its rules. Math.Abs keeps a minus sign out of the identifier.
        /// </summary>
        public static string GetReportCssClass(Report report)
        {
            return "reportStyle" + Math.Abs(report.Name.GetHashCode());
        }

        /// <summary>
        /// Returns true when any non-null field of the report has Gradient set. ExtraColumnValue is
        /// searched only if Fields had none and ExtraColumn is present. A null report gives false.
        /// </summary>
        private bool CheckReportToGradient(Report report)
        {
            bool hasGradient = false;
            if (report != null && report.Fields != null)
            {
                foreach (Field r in report.Fields)
                {
                    if (r != null && r.Gradient)
                    {
                        hasGradient = true;
                        break;
                    }
                }
            }

            if (report != null && !hasGradient && report.ExtraColumn != null)
            {
                foreach (Field r in report.ExtraColumnValue)
                {
                    if (r != null && r.Gradient)
                    {
                        hasGradient = true;
                        break;
                    }
                }
            }

            return hasGradient;
        }

        /// <summary>
        /// Appends rules to css in a fixed order: borders, header and item text, gradient shading,
        /// alternating and item backgrounds, header backgrounds. It then returns the whole
        /// builder's text. Each block is written when its color is modified or prefix is null. A
        /// null prefix formats as empty, so the selectors are unscoped.
        /// </summary>
        private string GetGridCss(Report report, string prefix, StringBuilder css)
        {
            if (Colors.BorderColor.Modified || prefix == null)
                css.AppendFormat("\n{2} table.{1} {{ border-color:{0}; }}\n{2} table.{1} td {{ border-color:{0}; }}", ColorTranslator.ToHtml(Colors.BorderColor.Color), "ReportTable", prefix);

            string boldCss = "";
            string italicCss = "";

            // Header bold and italic come from the report's parent set if it has one, else from
            // the current set. With no set at all, both stay empty.
            ReportSet rs = AdHocContext.CurrentReportSet;
            if (report != null && !report.ParentReportSetEmpty) rs = report.ParentReportSet;

            if (rs != null)
            {
                boldCss = rs != null && rs.AllFieldHeadersBold ? " font-weight: bold;" : " font-weight: inherited;";
                italicCss = rs != null && rs.AllFieldHeadersItalic ? " font-style: italic;" : "font-style: inherited;";
            }

            if (Colors.HeaderForegroundColor.Modified || prefix == null)
            {
                css.AppendFormat("\n{2} tr.{1}, {2} thead.{1} {{ color:{0};" + boldCss + italicCss + " }}", ColorTranslator.ToHtml(Colors.HeaderForegroundColor.Color), "ReportHeader", prefix);
                css.AppendFormat("\n{2} tr.{1} td, {2} tr.{1} th, {2} td.{1}, {2} th.{1}, {2} thead.{1} td, {2} thead.{1} th {{ color:{0};" + boldCss + italicCss + " }}", ColorTranslator.ToHtml(Colors.HeaderForegroundColor.Color), "ReportHeader", prefix);
            }

            if (Colors.ItemForegroundColor.Modified || prefix == null)
            {
                css.AppendFormat("\n{2} tr.{1}  {{ color:{0}; font-weight:normal; font-style:normal; }}\n{2} td.{1}  {{ color:{0}; }}", ColorTranslator.ToHtml(Colors.ItemForegroundColor.Color), "ReportItem", prefix);
                css.AppendFormat("\n{2} tr.{1}  {{ color:{0}; font-weight:normal; font-style:normal; }}\n{2} td.{1}  {{ color:{0}; }}", ColorTranslator.ToHtml(Colors.ItemForegroundColor.Color), "AlternatingItem", prefix);
            }

            // With a null report, only the set's detail and summary reports decide. The shading
            // classes are written only in set-level output, not per report.
            bool hasGradient = CheckReportToGradient(report) || (rs != null && (CheckReportToGradient(rs.ExistingDetailOrNull) || CheckReportToGradient(rs.ExistingSummaryOrNull)));
            if (report == null && hasGradient)
            {
                Color itemColor = Colors.ItemColor.Color;
                Color alternateItemColor = Colors.AlternatingItemColor.Color;

                // Each of the 256 classes steps 1/256 of the way from the item color toward the
                // alternating color. Starting one step below the item color makes BGG0 equal the
                // item color. For example, item R 0 and alternating R 255 give a step of about
                // 0.996, so BGG0 has R 0 and BGG255 has R 254.
                double Rdiff = (alternateItemColor.R - itemColor.R) / 256d;
                double Gdiff = (alternateItemColor.G - itemColor.G) / 256d;
                double Bdiff = (alternateItemColor.B - itemColor.B) / 256d;

                double R = itemColor.R - Rdiff;
                double G = itemColor.G - Gdiff;
                double B = itemColor.B - Bdiff;

                for (int i = 0; i < 256; i++)
                {
                    R += Rdiff;
                    G += Gdiff;
                    B += Bdiff;

                    Color gradientColor = Color.FromArgb(255, (int)Math.Round(R), (int)Math.Round(G), (int)Math.Round(B));
                    // {3} is empty, so the first rule of each pair has an empty body. The
                    // row-qualified forms outrank the tr.ReportItem > td and tr.AlternatingItem td
                    // background rules written later in this block, so the shading survives them.
                    css.AppendFormat("\n{2} td.{1}  {{ {3} }}\n{2} td.{1}  {{ background-color:{0}; }}\n{2} tr.AlternatingItem td.{1}  {{ {3} }}\n{2} tr.AlternatingItem td.{1}  {{ background-color:{0}; }}\n{2} tr.ReportItem td.{1}  {{ {3} }}\n{2} tr.ReportItem td.{1}  {{ background-color:{0}; }}", ColorTranslator.ToHtml(gradientColor), "BGG" + i, prefix, "");
                }
            }

            if (Colors.AlternatingItemColor.Modified || prefix == null)
            {
                // Alternating row backgrounds are skipped when the set has a valid analysis grid
                // report.
                if (!rs.HasValidAnalysisGridReport)
                {
                    css.AppendFormat("\n{2} tr.{1}, {2} td.{1} {{ {3} }}\n{2} tr.{1} td.{1} {{ background-color:{0}; }}", ColorTranslator.ToHtml(Colors.AlternatingItemColor.Color), "AlternatingItem", prefix, "");
                    css.AppendFormat("\n{2} tr.{1} td, {2} td.{1} {{ background-color:{0}; {3} }}", ColorTranslator.ToHtml(Colors.AlternatingItemColor.Color), "AlternatingItem", prefix, "");
                }
            }

            if (Colors.ItemColor.Modified || prefix == null)
            {
                css.AppendFormat("\n{2} tr.{1}, td.{1} {{ {3} }}\n{2} tr.{1} {{ background-color:{0}; }}", ColorTranslator.ToHtml(Colors.ItemColor.Color), "ReportItem", prefix, "");
                css.AppendFormat("\n{2} tr.{1} > td, {2} td.{1} {{ background-color:{0}; {3} }}", ColorTranslator.ToHtml(Colors.ItemColor.Color), "ReportItem", prefix, "");
            }

            if (Colors.HeaderColor.Modified || prefix == null)
            {
                // With ShowGradientBackground, the header row rule adds a gradient from
                // GetDefaultGradient after its solid color. The cell rule adds the same gradient
                // including the IE forms.
                css.AppendFormat("\n{2} tr.{1}, {2} td.{1} {{ {3} }}\n{2} tr.{1} {{ background-color:{0};" + boldCss + italicCss + " }}", ColorTranslator.ToHtml(Colors.HeaderColor.Color), "ReportHeader", prefix, AdHocSettings.ShowGradientBackground ? GetDefaultGradient(Colors.HeaderColor.Color, false) : "");
                css.AppendFormat("\n{2} tr.{1} td, {2} td.{1} {{ background-color:{0};" + boldCss + italicCss + " {3}}}", ColorTranslator.ToHtml(Colors.HeaderColor.Color), "ReportHeader", prefix, AdHocSettings.ShowGradientBackground ? GetDefaultGradient(Colors.HeaderColor.Color, true) : "");

                // When the parent set's PrintTo option is eo.pdf, thead header rows also get the
                // header background, bold and italic.
                if (report != null && !report.ParentReportSetEmpty && report.ParentReportSet.GetVolatileOption(StandardVolatileOption.PrintTo) as string == "eo.pdf")
                {
                    css.AppendFormat("\n{2} tr.{1}, td{1} {{ {3} }}\n{2} thead.{1} {{ background-color:{0};" + boldCss + italicCss + " }}", ColorTranslator.ToHtml(Colors.HeaderColor.Color), "ReportHeader", prefix, AdHocSettings.ShowGradientBackground ? GetDefaultGradient(Colors.HeaderColor.Color, false) : "");
                    css.AppendFormat("\n{2} thead.{1} td {{ background-color:{0};" + boldCss + italicCss + " {3}}}", ColorTranslator.ToHtml(Colors.HeaderColor.Color), "ReportHeader", prefix, AdHocSettings.ShowGradientBackground ? GetDefaultGradient(Colors.HeaderColor.Color, true) : "");
                }
            }

            return css.ToString();
        }
        /// <summary>
        /// Adds IE-only rules: an outline around header cells in the border color. It is written
        /// only when gradient backgrounds are enabled, and then under the same modified-or-unscoped
        /// condition as GetGridCss.
        /// </summary>
        private string GetGridCssIE(ReportSet rs, string prefix, StringBuilder css)
        {
            if (AdHocSettings.ShowGradientBackground)
            {
                if (Colors.BorderColor.Modified || prefix == null)
                    css.AppendFormat("\n{1} tr.ReportHeader td, {1} thead.ReportHeader td, td.ReportHeader {{outline:{0} solid 1px;}}", ColorTranslator.ToHtml(Colors.BorderColor.Color), prefix);
            }
            return css.ToString();
        }

        private string GetBackgroundGradient(string startColor, string endColor, bool enableIE)
        {
            // Builds a vertical gradient from startColor at the top to endColor, with the WebKit
            // form reaching endColor at half height. The IE part adds the -ms- gradient and the
            // legacy DXImageTransform filter.
            string fmtIE = "background: -ms-linear-gradient(top, {0}, {1});filter: progid:DXImageTransform.Microsoft.gradient(GradientType=0, startColorstr='{0}', endColorstr='{1}');-ms-filter: \"progid:DXImageTransform.Microsoft.gradient (GradientType=0, startColorstr={0}, endColorstr={1})\";";
            return String.Format("background: -moz-linear-gradient(top, {0}, {1});background: -webkit-gradient(linear, left top, left 50%, from({0}), to({1}));background: -o-linear-gradient(top, {0}, {1});background: linear-gradient({0}, {1});" + (enableIE ? fmtIE : ""), startColor, endColor);
        }
        /// <summary>
        /// Builds a gradient from a lighter shade of color down to the color itself. Transparent
        /// gives a transparent-to-transparent gradient.
        /// </summary>
        private string GetDefaultGradient(Color color, bool enableIE)
        {
            if (color.Name == Color.Transparent.Name)
                return GetBackgroundGradient(ColorTranslator.ToHtml(Color.Transparent), ColorTranslator.ToHtml(Color.Transparent), enableIE);

            float coef = 1.3f;
            // Zero channels become 1, so sum is never zero and a channel still has a nonzero value
            // for the boost below.
            byte initR = color.R > 0 ? color.R : (byte)1;
            byte initG = color.G > 0 ? color.G : (byte)1;
            byte initB = color.B > 0 ? color.B : (byte)1;

            int sum = initR + initG + initB;
            // For dark colors (channel sum under 300), channels below 100 first gain their share
            // of 100; then every channel is scaled by 1.3. For example, navy (0,0,128) becomes
            // (1,1,128) with sum 130. R and G stay 1 and B becomes 166, giving a gradient from
            // #0101A6 to #000080.
            bool isDark = sum < 300;
            int valR = (int)(coef * (initR < 100 & isDark ? (byte)(initR + 100 * initR / sum) : initR));
            int valG = (int)(coef * (initG < 100 & isDark ? (byte)(initG + 100 * initG / sum) : initG));
            int valB = (int)(coef * (initB < 100 & isDark ? (byte)(initB + 100 * initB / sum) : initB));
            int dop1 = 0;
            int dop2 = 0;
            int dop3 = 0;
            // Any channel above 255 spills its excess onto the other two, and each channel is then
            // capped at 255. For example, (250,100,50) scales to (325,130,65); R's excess of 70
            // goes to G and B, giving (255,200,135).
            if (valR > 255) { dop2 += valR - 255; dop3 += valR - 255; }
            if (valG > 255) { dop1 += valG - 255; dop3 += valG - 255; }
            if (valB > 255) { dop2 += valB - 255; dop1 += valB - 255; }
            dop1 = valR + dop1 > 255 ? 255 : valR + dop1;
            dop2 = valG + dop2 > 255 ? 255 : valG + dop2;
            dop3 = valB + dop3 > 255 ? 255 : valB + dop3;
            Color lighterColor = Color.FromArgb(255, dop1, dop2, dop3);
            return GetBackgroundGradient(ColorTranslator.ToHtml(lighterColor), ColorTranslator.ToHtml(color), enableIE);
        }

        /// <summary>
        /// Only modified colors are written; writeNotModified is passed on to each color's Write.
        /// </summary>
        public void RenderXml(XmlWriter writer, bool writeNotModified)
        {
            foreach (AdHocColor color in Colors.GetAllColors())
            {
                if (color.Modified)
                    color.Write(writer, writeNotModified);
            }
        }

        /// <summary>
        /// Hands the same reader to each of the six colors in GetAllColors order.
        /// </summary>
        public void LoadFromXml(XmlReader reader)
        {
            foreach (AdHocColor color in Colors.GetAllColors())
            {
                color.Read(reader);
            }
        }

        /// <summary>
        /// Colors start from the global AdHocSettings defaults.
        /// </summary>
        public AdHocStyle()
        {
            Colors = new AdHocStyleColors();
        }

        /// <summary>
        /// Colors start from the auxiliary data's settings instead of the global defaults.
        /// </summary>
        internal AdHocStyle(ReportListAuxData auxData)
        {
            Colors = new AdHocStyleColors(auxData);
        }
    }

    /// <summary>
    /// Holds six colors: table border, header background, item background, alternating item
    /// background, header text and item text.
    /// </summary>
    [Serializable]
    public class AdHocStyleColors
    {
        public AdHocColor BorderColor { get; set; }
        public AdHocColor HeaderColor { get; set; }
        public AdHocColor HeaderForegroundColor { get; set; }
        public AdHocColor ItemColor { get; set; }
        public AdHocColor ItemForegroundColor { get; set; }
        public AdHocColor AlternatingItemColor { get; set; }

        public AdHocStyleColors()
        {
            Initialize(null);
        }

        internal AdHocStyleColors(ReportListAuxData auxData)
        {
            Initialize(auxData);
        }

        /// <summary>
        /// Each color is created from auxData's setting when auxData is given, else from the
        /// matching AdHocSettings value, together with its name.
        /// </summary>
        private void Initialize(ReportListAuxData auxData)
        {
            BorderColor = new AdHocColor(auxData == null ? AdHocSettings.ReportBorderColor : auxData.Setting_BorderColor, "BorderColor");
            HeaderColor = new AdHocColor(auxData == null ? AdHocSettings.ReportHeaderColor : auxData.Setting_HeaderColor, "HeaderColor");
            ItemColor = new AdHocColor(auxData == null ? AdHocSettings.ReportItemColor : auxData.Setting_ItemColor, "ItemColor");
            AlternatingItemColor = new AdHocColor(auxData == null ? AdHocSettings.ReportAlternatingItemColor : auxData.Setting_AlternatingItemColor, "AlternatingItemColor");
            HeaderForegroundColor = new AdHocColor(auxData == null ? AdHocSettings.HeaderForegroundColor : auxData.Setting_HeaderForegroundColor, "HeaderForegroundColor");
            ItemForegroundColor = new AdHocColor(auxData == null ? AdHocSettings.ItemForegroundColor : auxData.Setting_ItemForegroundColor, "ItemForegroundColor");
        }

        /// <summary>
        /// Returns a new array on each call, in a fixed order that both RenderXml and LoadFromXml
        /// iterate.
        /// </summary>
        internal IEnumerable<AdHocColor> GetAllColors()
        {
            return new AdHocColor[]
                          {
                              BorderColor,
                              HeaderColor,
                              ItemColor,
                              AlternatingItemColor,
                              HeaderForegroundColor,
                              ItemForegroundColor
                          };
        }
    }
}
