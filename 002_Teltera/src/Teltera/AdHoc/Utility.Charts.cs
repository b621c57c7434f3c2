/*
 * Static lookup tables are built once here: language-to-culture maps, calendar culture codes, SQL
 * type maps and a chart color palette. The rest of the code turns report data into charts, either
 * as web controls or as PNG bytes wrapped in an ImageContentGenerator. Every chart path takes a
 * chart object from AdHocSettings.Charts by type name, stores the second field's sort order on the
 * table, calls SetData and then a Render overload. GenerateWebChart also sets the report's
 * IsRenderingToPicture flag before rendering and clears it afterwards, and can wrap the control in
 * a grid for Excel export. A domain parser and a table transpose helper sit alongside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Teltera.Controls;

namespace Teltera.AdHoc {
    public partial class Utility {
        /// <summary>
        /// Runs once before any static member of Utility is used. It creates every shared
        /// collection before the loops below fill them, so each later Add has a target.
        /// </summary>
        static Utility() {
            Palette = new List<Color>();
            CultureCode = new Dictionary<AdHocLanguage, string>();
            DatePickerCulture = new Dictionary<AdHocLanguage, string>();
            CodeCulture = new Dictionary<string, AdHocLanguage>();
            CalendarLanguages = new List<string>();
            SimpleSettingsList = null;
            uniqueComputerId = null;
            tempFolder = null;
            machineTempFolder = null;
            TypeGroups = new Hashtable();
            Types = new Hashtable();
            resourcesAuid = null;
            log = new List<string>();
            Utf8Encoding = Encoding.UTF8;

            //Setup special ADHoc language mappings
            foreach (var languageCodes in new Dictionary<AdHocLanguage, Tuple<string, string>> {
                        {AdHocLanguage.ChineseTaiwan, new Tuple<string, string>("zh-TW", "zh-TW")},
                        {AdHocLanguage.German, new Tuple<string, string>("de", "de-DE")},
                        {AdHocLanguage.English, new Tuple<string, string>("en-US", "en-US")},
                        {AdHocLanguage.EnglishGB, new Tuple<string, string>("en-GB", "en-GB")},
                        {AdHocLanguage.French, new Tuple<string, string>("fr", "fr-FR")},
                        {AdHocLanguage.FrenchCanadian, new Tuple<string, string>("fr-CA", "fr-CA")},
                        {AdHocLanguage.Italian, new Tuple<string, string>("it", "it-IT")},
                        {AdHocLanguage.Japanese, new Tuple<string, string>("ja", "ja-JP")},
                        {AdHocLanguage.Korean, new Tuple<string, string>("ko", "ko-KR")},
                        {AdHocLanguage.Russian, new Tuple<string, string>("ru", "ru-RU")},
                        {AdHocLanguage.Hindi, new Tuple<string, string>("hi", "hi-IN")},
                        {AdHocLanguage.ChinesePeoplesRepublicofChina, new Tuple<string, string>("zh-CN", "zh-CN")},
                        {AdHocLanguage.Portuguese, new Tuple<string, string>("pt", "pt-PT")},
                        {AdHocLanguage.Spanish, new Tuple<string, string>("es", "es-ES")},
                        {AdHocLanguage.Bulgarian, new Tuple<string, string>("bg", "bg-BG")},
                        {AdHocLanguage.Arabic, new Tuple<string, string>("ar", "ar-SA")},
                        {AdHocLanguage.Dutch, new Tuple<string, string>("nl", "nl-NL")},
                        {AdHocLanguage.Croatian, new Tuple<string, string>("hr", "hr-HR")},
                        {AdHocLanguage.Czech, new Tuple<string, string>("cs", "cs-CZ")},
                        {AdHocLanguage.Danish, new Tuple<string, string>("da", "da-DK")},
                        {AdHocLanguage.Estonian, new Tuple<string, string>("et", "et-EE")},
                        {AdHocLanguage.Finnish, new Tuple<string, string>("fi", "fi-FI")},
                        {AdHocLanguage.Greek, new Tuple<string, string>("el", "el-GR")},
                        {AdHocLanguage.Hebrew, new Tuple<string, string>("he", "he-IL")},
                        {AdHocLanguage.Hungarian, new Tuple<string, string>("hu", "hu-HU")},
                        {AdHocLanguage.Icelandic, new Tuple<string, string>("is", "is-IS")},
                        {AdHocLanguage.Latvian, new Tuple<string, string>("lv", "lv-LV")},
                        {AdHocLanguage.Lithuanian, new Tuple<string, string>("lt", "lt-LT")},
                        {AdHocLanguage.Macedonian, new Tuple<string, string>("mk", "mk-MK")},
                        {AdHocLanguage.Norwegian, new Tuple<string, string>("no", "nb-NO")},
                        {AdHocLanguage.Polish, new Tuple<string, string>("pl", "pl-PL")},
                        {AdHocLanguage.Romanian, new Tuple<string, string>("ro", "ro-RO")},
                        {AdHocLanguage.Serbian, new Tuple<string, string>("sr-SR", "sr-Latn-RS")},
                        {AdHocLanguage.Slovenian, new Tuple<string, string>("sl", "sl-SI")},
                        {AdHocLanguage.Swedish, new Tuple<string, string>("sv", "sv-SE")},
                        {AdHocLanguage.Turkish, new Tuple<string, string>("tr", "tr-TR")},
                        {AdHocLanguage.Ukrainian, new Tuple<string, string>("uk", "uk-UA")}
                    }) {
                // Item2 is the full culture code stored in CultureCode, and Item1 is the date
                // picker code. For example, German maps to "de-DE" and "de".
                CultureCode.Add(languageCodes.Key, languageCodes.Value.Item2);
                DatePickerCulture.Add(languageCodes.Key, languageCodes.Value.Item1);
                // The reverse map is keyed by the lowercased culture code, so callers must
                // lowercase before lookup. Dictionary.Add throws on a repeated key, so the culture
                // codes in the table must stay distinct.
                CodeCulture.Add(languageCodes.Value.Item2.ToLowerInvariant(), languageCodes.Key);
            }

            //Initialize the languages used for the Calendar
            foreach (var culture in new[] { "af", "ar", "be", "bs", "cs", "da", "el", "en-GB", "en-US", "eo", "et", "fa", "fo", "fr-CH", "gl", "hi", "hu", "id", "it", "ka", "km", "ky", "lt", "mk", "ms", "nl-BE", "nn", "pl", "pt", "ro", "sk", "sq", "sr", "ta", "tj", "uk", "ar-DZ", "az", "bg", "ca", "cy-GB", "de", "en-AU", "en-NZ", "es", "eu", "fi", "fr-CA", "fr", "he", "hr", "hy", "is", "ja", "kk", "ko", "lb", "lv", "ml", "nb", "nl", "no", "pt-BR", "rm", "ru", "sl", "sr-SR", "sv", "th", "tr", "vi", "zh-HK", "zh-CN", "zh-TW" }) {
                // These codes are copied in the order listed and are not checked against the
                // language table above.
                CalendarLanguages.Add(culture);
            }

            // Each SQL type maps to an optional group and an optional CLR type. For example, Money
            // maps to the Money group and decimal, and GUID has no group.
            foreach (var typeMapping in new Dictionary<Teltera.AdHoc.Database.SqlType, Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>> {
                    {Teltera.AdHoc.Database.SqlType.Boolean, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Boolean, typeof(bool))},
                    {Teltera.AdHoc.Database.SqlType.SByte, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Numeric, typeof(sbyte))},
                    {Teltera.AdHoc.Database.SqlType.Byte, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Numeric, typeof(byte))},
                    {Teltera.AdHoc.Database.SqlType.Int16, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Numeric, typeof(short))},
                    {Teltera.AdHoc.Database.SqlType.UInt16, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Numeric, typeof(ushort))},
                    {Teltera.AdHoc.Database.SqlType.Int32, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Numeric, typeof(int))},
                    {Teltera.AdHoc.Database.SqlType.UInt32, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Numeric, typeof(uint))},
                    {Teltera.AdHoc.Database.SqlType.Int64, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Numeric, typeof(long))},
                    {Teltera.AdHoc.Database.SqlType.UInt64, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Numeric, typeof(ulong))},
                    {Teltera.AdHoc.Database.SqlType.Float, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Real, typeof(float))},
                    {Teltera.AdHoc.Database.SqlType.Double, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Real, typeof(double))},
                    {Teltera.AdHoc.Database.SqlType.Decimal, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Real, typeof(decimal))},
                    {Teltera.AdHoc.Database.SqlType.SmallMoney, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Money, typeof(decimal))},
                    {Teltera.AdHoc.Database.SqlType.Money, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Money, typeof(decimal))},
                    {Teltera.AdHoc.Database.SqlType.SmallDateTime, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.DateTime, typeof(DateTime))},
                    {Teltera.AdHoc.Database.SqlType.DateTime, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.DateTime, typeof(DateTime))},
                    {Teltera.AdHoc.Database.SqlType.Date, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Date, typeof(DateTime))},
                    {Teltera.AdHoc.Database.SqlType.Time, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Time, typeof(DateTime))},
                    {Teltera.AdHoc.Database.SqlType.AnsiChar, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.String, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.AnsiVarChar, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.String, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.AnsiText, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.String, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.AnsiVarCharMax, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.String, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.Char, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.String, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.VarChar, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.String, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.Text, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.String, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.VarCharMax, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.String, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.Binary, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Binary, typeof(byte[]))},
                    {Teltera.AdHoc.Database.SqlType.VarBinary, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Binary, typeof(byte[]))},
                    {Teltera.AdHoc.Database.SqlType.Image, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Binary, typeof(byte[]))},
                    {Teltera.AdHoc.Database.SqlType.VarBinaryMax, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.Binary, typeof(byte[]))},
                    {Teltera.AdHoc.Database.SqlType.TimeStamp, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.DateTime, typeof(DateTime))},
                    {Teltera.AdHoc.Database.SqlType.Unknown, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(Teltera.AdHoc.Database.SqlTypeGroup.None, null)},
                    {Teltera.AdHoc.Database.SqlType.Variant, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(null, typeof(string))},
                    {Teltera.AdHoc.Database.SqlType.GUID, new Tuple<Teltera.AdHoc.Database.SqlTypeGroup?, Type>(null, typeof(Guid))}
                }) {
                var key = typeMapping.Key;
                var group = typeMapping.Value.Item1;
                var type = typeMapping.Value.Item2;
                // A null group is not stored, so TypeGroups has no entry for Variant or GUID and a
                // Hashtable lookup of those keys yields null.
                if (group != null) {
                    TypeGroups[key] = group;
                }
                // Unknown has a null CLR type, so it is left out of Types in the same way.
                if (type != null) {
                    Types[key] = type;
                }
            }

            foreach (var color in new[] { new byte[] { 255, 0, 255, 0 }, new byte[] { 255, 34, 139, 34 }, new byte[] { 255, 0, 100, 0 }, new byte[] { 255, 154, 205, 50 }, new byte[] { 255, 255, 255, 0 }, new byte[] { 255, 255, 215, 0 }, new byte[] { 255, 184, 134, 11 }, new byte[] { 255, 255, 165, 0 }, new byte[] { 255, 205, 133, 63 }, new byte[] { 255, 210, 105, 30 }, new byte[] { 255, 139, 69, 19 }, new byte[] { 255, 255, 160, 122 }, new byte[] { 255, 255, 69, 0 }, new byte[] { 255, 240, 128, 128 }, new byte[] { 255, 255, 0, 0 }, new byte[] { 255, 178, 34, 34 }, new byte[] { 255, 211, 211, 211 }, new byte[] { 255, 169, 169, 169 }, new byte[] { 255, 105, 105, 105 }, new byte[] { 255, 220, 20, 60 }, new byte[] { 255, 219, 112, 147 }, new byte[] { 255, 255, 105, 180 }, new byte[] { 255, 255, 20, 147 }, new byte[] { 255, 199, 21, 133 }, new byte[] { 255, 218, 112, 214 }, new byte[] { 255, 255, 0, 255 }, new byte[] { 255, 139, 0, 139 }, new byte[] { 255, 186, 85, 211 }, new byte[] { 255, 75, 0, 130 }, new byte[] { 255, 147, 112, 219 }, new byte[] { 255, 123, 104, 238 }, new byte[] { 255, 72, 61, 139 }, new byte[] { 255, 0, 0, 255 }, new byte[] { 255, 0, 0, 139 }, new byte[] { 255, 65, 105, 225 }, new byte[] { 255, 176, 196, 222 }, new byte[] { 255, 30, 144, 255 }, new byte[] { 255, 70, 130, 180 }, new byte[] { 255, 135, 206, 250 }, new byte[] { 255, 0, 191, 255 }, new byte[] { 255, 95, 158, 160 }, new byte[] { 255, 0, 255, 255 }, new byte[] { 255, 0, 206, 209 }, new byte[] { 255, 0, 139, 139 }, new byte[] { 255, 72, 209, 204 }, new byte[] { 255, 127, 255, 212 }, new byte[] { 255, 0, 250, 154 }, new byte[] { 255, 60, 179, 113 }, new byte[] { 255, 46, 139, 87 }, new byte[] { 255, 50, 205, 50 }, new byte[] { 255, 144, 238, 144 } }) {
                // Each four-byte entry is read as alpha, red, green and blue, and the list order
                // becomes the palette order.
                Palette.Add(Color.FromArgb(color[0], color[1], color[2], color[3]));
            }
        }

        /// <summary>
        /// Maps 1 through 9 to localized ordinal words taken from ManagedResources. A number above
        /// 9 returns null. A number of 0 or below gives a negative index, so the array access
        /// throws.
        /// </summary>
        public static string IntToOrdinal(int number) {
            string[] ordinals = new[] { ManagedResources.Instance["First"], ManagedResources.Instance["Second"], ManagedResources.Instance["Third"], ManagedResources.Instance["Fourth"], ManagedResources.Instance["Fifth"], ManagedResources.Instance["Sixth"], ManagedResources.Instance["Seventh"], ManagedResources.Instance["Eighth"], ManagedResources.Instance["Ninth"] };
            if (number > ordinals.Length) {
                return null;
            } else {
                // The word list starts at index 0, so 1 returns "First" and 9 returns "Ninth".
                return ordinals[number - 1];
            }
        }

        [Obsolete]
        public static string GetCurrentScriptSuffix() {
            // Builds a suffix from the executing assembly's version parts, in the order Major,
            // Minor, Revision, Build, followed by the current culture's LCID.
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return String.Format("_{0}_{1}_{2}_{3}_{4}", version.Major, version.Minor, version.Revision, version.Build, AdHocSettings.Culture.LCID);
        }

        internal static string GetImageUrl(string imageName) {
            // Uses ImagesPath as the prefix when it is non-null. Otherwise the resource provider
            // URL plus "image=" is the prefix, and the image name is appended either way.
            return (AdHocSettings.ImagesPath ?? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=") + imageName;
        }

        internal static void RegisterResponseServerScript(string scriptName) {
            // Hands the script name to the ScriptCollector of the current AdHoc context.
            AdHocContext.ScriptCollector.RegisterScript(scriptName);
        }

        public static Teltera.Controls.ImageContentGenerator GenerateChartBinary(Report report) {
            var reportSet = report.ParentReportSet;
            // Loads data for the whole parent report set with the Graphics output option. The
            // report's own result is then picked by name.
            var data = reportSet.LoadData(ReportOutputOptions.Graphics);

            // Only the first formatted table of this report's result is charted, using the
            // report's own chart type name.
            return GenerateChart(data[report.Name].FormattedTables[0].FormattedData, report.ChartTypeName, report);
        }

        [Obsolete("Use GenerateChartBinary(Report)")]
        public static Teltera.Controls.ImageContentGenerator GenerateChartBinary(ReportSet reportSet) {
            // Charts the first report in the set that is a chart and has at least one field. If
            // none matches, null is passed on, and reading ParentReportSet in the other overload
            // throws.
            return GenerateChartBinary(reportSet.Reports.All.FirstOrDefault(r => r.IsChart && r.Fields.Count > 0));
        }

        private static void CheckDundasWebChart(Control control, Unit width, Unit height, string chartType)
        {
            // Other control types pass through untouched; only a Dundas chart is saved as an
            // image.
            if (control is Dundas.Charting.WebControl.Chart) {
                var chart = control as Dundas.Charting.WebControl.Chart;

                using (var imageStream = new MemoryStream()) {
                    try {
                        // Saving writes the rendered chart as image bytes into the memory stream.
                        // Any failure is handled by the catch below.
                        chart.Save(imageStream);
                        var imageFileName = chartType + ".png";
                        // Registers the bytes with ResponseServer under the chart's ID and the
                        // name "chart_<type>.png". The pixel size comes from the width and height
                        // the caller passes in.
                        ResponseServer.Add(new Teltera.Controls.ImageContentGenerator(chart.ID, imageStream.ToArray(), "chart_" + imageFileName, "png")
                        {
                            Width = Convert.ToInt32(width.Value),
                            Height = Convert.ToInt32(height.Value)
                        });
                    }
                    catch (Exception ex) {
                        // Only this exact System.Drawing error on a Pie chart is replaced with a
                        // readable message about scale and record count. Every other exception is
                        // rethrown with its original stack.
                        if (ex.Message == "Parameter is not valid." && ex.Source == "System.Drawing" && chartType == "Pie") {
                            throw new Exception("Pie chart cannot be rendered in this scale because some parts are too small. Please increase the Scale or specify less Records count.");
                        } else {
                            throw;
                        }
                    }
                }
            }
        }

        ///<summary>
        ///Renders a Control on the page given a chart type, formatted tables and a Report.
        ///<param name="chartType">String representing the Chart cass.</param>
        ///<param name="formattedTables">Formatted tables containing the drawn data.</param>
        ///<param name="report">The Report to render</param>
        ///<param name="isExcel">Boolean determining if the report is being exported to Excel. Swaps methods for different render objects.</param>
        ///</summary>
        internal static Control GenerateWebChart(string chartType, TableFormatResultCollection formattedTables, Report report, bool isExcel, string mwSet) {
            // The chart object is fetched by type name from AdHocSettings.Charts and then
            // configured and rendered below.
            var chart = AdHocSettings.Charts[chartType];
            // The flag is true when the parent set renders to a picture, or when the parent is a
            // subreport and the report already had the flag set. A report without a parent set
            // always gets false.
            report.IsRenderingToPicture = report.ParentReportSet != null && (report.ParentReportSet.IsRenderingToPicture || report.ParentReportSet.IsSubreport && report.IsRenderingToPicture);
            var table = formattedTables[0].FormattedData;

            // The second field's OrderType is stored on the table as "Sort" so the chart can order
            // its data. Reports with one field or a null table skip this step.
            if (table != null && report.Fields.Count > 1) {
                table.ExtendedProperties["Sort"] = report.Fields[1].OrderType;
            }

            // SetData must run before Render. The full formatted table collection is also handed
            // to the chart.
            chart.SetData(table, report);
            chart.TableCollection = formattedTables;

            // The returned control may be a Dundas chart, a literal or another control, depending
            // on the chart type and engine.
            var control = chart.Render(report, mwSet);
            if (AdHocSettings.ChartingEngine == ChartingEngine.DundasChart)
            {
                // With the Dundas engine, the chart image is saved and registered with the
                // response server before the control is returned.
                CheckDundasWebChart(control, chart.Width, chart.Height, chartType);
            }

            // The flag was needed only during rendering. It is cleared so later renders of the
            // same report start from false.
            if (report.IsRenderingToPicture) {
                report.IsRenderingToPicture = false;
            }

            // Outside Excel export the control is returned as is.
            if (!isExcel) {
                return control;
            }

            // In Excel export, an empty literal means there is nothing to draw, so null is
            // returned instead of an empty table.
            if (control is LiteralControl && string.IsNullOrEmpty((control as LiteralControl).Text)) {
                return null;
            }

            var htmlTable = new HtmlTable();

            var heightScale = 1d;

            // Scale is read as a percentage. A failed TryParse sets heightScale to 0, which is why
            // the else branch resets it to 1, the same as when Scale is missing.
            if (report.ChartProperties.ContainsKey("Scale") && double.TryParse(report.ChartProperties["Scale"].ToString(), out heightScale)) {
                heightScale = heightScale / 100;
            } else {
                heightScale = 1;
            }

            // Reserves one 20-unit row per slice of scaled chart height, plus one. For example,
            // height 300 with Scale "150" gives 300 * 1.5 / 20 + 1 = 23.5, truncated to 23 rows.
            // With no Scale it gives 300 / 20 + 1 = 16 rows.
            var rowCount = (int)(Convert.ToInt32(chart.Height.Value) * heightScale / 20 + 1);

            // Each row gets 7 empty cells, which reserves a fixed grid of space around the chart
            // in the exported sheet.
            for (var i = 0; i < rowCount; i++) {
                htmlTable.Rows.Add(new HtmlTableRow());
                for (int j = 0; j < 7; j++)
                    htmlTable.Rows[i].Cells.Add(new HtmlTableCell());
            }

            // The chart control goes in the top-left cell, and the remaining empty cells give the
            // grid its size.
            htmlTable.Rows[0].Cells[0].Controls.Add(control);
            return htmlTable;
        }

        ///<summary>
        ///Renders a Control on the page given a chart type, table and a Report.
        ///<param name="table">AdHocDataTable containing the drawn data.</param>
        ///<param name="chartType">String representing the Chart cass.</param>
        ///<param name="report">The Report to render</param>
        ///<param name="isExcel">Boolean determining if the report is being exported to Excel. Swaps methods for different render objects.</param>
        ///</summary>
        public static Control GenerateWebChart(AdHocDataTable table, string chartType, Report report, bool isExcel, string mwSet) {
            // Works like the overload that takes formatted tables, but uses one table and does not
            // set the chart's TableCollection. The flag expression gives the same result as the
            // other overload.
            var chart = AdHocSettings.Charts[chartType];
            report.IsRenderingToPicture = (report.ParentReportSet != null && report.ParentReportSet.IsRenderingToPicture) || (report.ParentReportSet != null && report.ParentReportSet.IsSubreport && report.IsRenderingToPicture);

            // Stores the second field's sort order on the table, as the other overload does.
            if (table != null && report.Fields.Count > 1) {
                table.ExtendedProperties["Sort"] = report.Fields[1].OrderType;
            }

            chart.SetData(table, report);
            // Render runs after SetData, because the chart draws the data it was given.
            var control = chart.Render(report, mwSet);

            if (AdHocSettings.ChartingEngine == ChartingEngine.DundasChart)
            {
                // With the Dundas engine, the image is saved and registered with the response
                // server here too.
                CheckDundasWebChart(control, chart.Width, chart.Height, chartType);
            }

            // The picture-rendering flag is cleared once rendering is done.
            if (report.IsRenderingToPicture) {
                report.IsRenderingToPicture = false;
            }

            if (!isExcel) {
                return control;
            }

            // An empty literal returns null in Excel mode instead of a grid around nothing.
            if (control is LiteralControl && string.IsNullOrEmpty((control as LiteralControl).Text)) {
                return null;
            }

            var htmlTable = new HtmlTable();

            var heightScale = 1d;

            // If Scale is missing or unparsable, the scale falls back to 1, because a failed
            // TryParse leaves 0.
            if (report.ChartProperties.ContainsKey("Scale") && double.TryParse(report.ChartProperties["Scale"].ToString(), out heightScale)) {
                heightScale = heightScale / 100;
            } else {
                heightScale = 1;
            }

            // For example, height 200 with Scale "50" gives 200 * 0.5 / 20 + 1 = 6 rows.
            var rowCount = (int)(Convert.ToInt32(chart.Height.Value) * heightScale / 20 + 1);

            for (var i = 0; i < rowCount; i++) {
                htmlTable.Rows.Add(new HtmlTableRow());
                for (int j = 0; j < 7; j++)
                    htmlTable.Rows[i].Cells.Add(new HtmlTableCell());
            }

            // The chart sits in the first cell of a rowCount-by-7 grid.
            htmlTable.Rows[0].Cells[0].Controls.Add(control);
            return htmlTable;
        }

        ///<summary>
        ///Returns a placeholder Control in place of a map.
        ///</summary>
        public static Control GenerateMap(DataTable table, Report report) {
            return new LiteralControl("Map Should Be Here");
        }

        public static string GetDomain(string address) {
            string domain = address.Trim();
            // The scheme test uppercases a copy, so it ignores case, while the substring keeps the
            // original casing.
            if (domain.ToUpperInvariant().StartsWith("HTTP:")) {
                domain = domain.Substring(5);
            } else if (domain.ToUpperInvariant().StartsWith("HTTPS:")) {
                domain = domain.Substring(6);
            }

            // Reads domain[0] before every removal, so the text must keep a character after the
            // scheme and the slashes. An empty or slash-only remainder makes the index throw.
            while (domain[0] == '\\' || domain[0] == '/') {
                domain = domain.Substring(1);
            }

            // LastIndexOf is used so that a user part that itself contains '@' is removed in full.
            int separatorIndex = domain.LastIndexOf('@');

            if (separatorIndex > -1) {
                domain = domain.Substring(separatorIndex + 1);
            }

            // Everything from the first slash or backslash on, such as a path, is dropped. A host
            // with no path is returned whole.
            separatorIndex = domain.IndexOfAny(new[] { '\\', '/' });

            if (separatorIndex > -1) {
                domain = domain.Substring(0, separatorIndex);
            }

            return domain;
        }

        /// <summary>
        /// Renders an Ad Hoc Chart as binary data and wraps it in an ImageContentGenerator, providing you with the height and width by accessing that chart type.
        /// </summary>
        /// <param name="table">AdHocDataTable containing the drawn data.</param>
        /// <param name="chartType">String representing the Chart class.</param>
        /// <param name="report">The Report to render.</param>
        /// <param name="forceSizeFromChart">Whether or not we should try to force chart image size from the chart or from report size properties</param>
        public static ImageContentGenerator GenerateChart(AdHocDataTable table, string chartType, Report report, bool forceSizeFromChart) {
            // Unlike the web path, this overload renders straight into PNG bytes and never sets
            // IsRenderingToPicture.
            byte[] imageData;
            Unit width, height;
            var chart = AdHocSettings.Charts[chartType];

            // An empty width or height on the chart object is set to 800 by 300 pixels and stays
            // on that object after this call.
            if (chart.Width.IsEmpty) {
                chart.Width = new Unit(800, UnitType.Pixel);
            }

            if (chart.Height.IsEmpty) {
                chart.Height = new Unit(300, UnitType.Pixel);
            }

            // The chart type name becomes part of the file name, so a type "Bar" gives
            // "chart_Bar.png".
            var imageFileName = chartType + ".png";
            using (var imageStream = new System.IO.MemoryStream()) {
                // As in GenerateWebChart, the second field's OrderType is stored as "Sort" before
                // SetData.
                if (table != null && report.Fields.Count > 1) {
                    table.ExtendedProperties["Sort"] = report.Fields[1].OrderType;
                }

                chart.SetData(table, report);

                // When requested, the report is told to size itself from the chart's current width
                // and height. These values are copied before Render runs.
                if (forceSizeFromChart) {
                    report.ForceSizeFromChart = true;
                    report.WidthFromChart = chart.Width;
                    report.HeightFromChart = chart.Height;
                }

                // Render writes PNG data into the stream, which is read out below.
                chart.Render(report, imageStream, ImageFormat.Png);

                // The chart's size is read again after rendering. If either dimension is zero or
                // less, both fall back to 350 by 200 together.
                width = ((chart.Height.Value > 0) && (chart.Width.Value > 0)) ? chart.Width : (Unit)350;
                height = ((chart.Height.Value > 0) && (chart.Width.Value > 0)) ? chart.Height : (Unit)200;

                imageData = imageStream.ToArray();
            }

            // In that case a placeholder with no bytes, named "NoFile", is returned instead of a
            // chart image.
            if (imageData == null) {
                return new ImageContentGenerator("NoFile", new byte[0], "NoFile", "png");
            }

            // Carries the rendered PNG bytes along with the size worked out above, converted to
            // whole pixels.
            return new ImageContentGenerator(imageData, "chart_" + imageFileName, "png")
            {
                Width = Convert.ToInt32(width.Value),
                Height = Convert.ToInt32(height.Value)
            };
        }

        ///<summary>
        ///Renders an Ad Hoc Chart as binary data and wraps it in an ImageContentGenerator, providing you with the height and width by accessing that chart type.
        ///</summary>
        ///<param name="table">AdHocDataTable containing the drawn data.</param>
        ///<param name="chartType">String representing the Chart class.</param>
        ///<param name="report">The Report to render.</param>
        public static ImageContentGenerator GenerateChart(AdHocDataTable table, string chartType, Report report) {
            // Defaults to taking the size from the report rather than forcing it from the chart.
            return GenerateChart(table, chartType, report, false);
        }

        /// <summary>
        /// Transposes the table, so each source row becomes a string column and each source column
        /// becomes a row. For example, 3 columns by 2 rows becomes 2 data columns by 3 rows, plus a
        /// leading name column if requested.
        /// </summary>
        public static AdHocDataTable Invert(AdHocDataTable table, bool addColumnsNames) {
            var newTable = new AdHocDataTable();

            var columnWithNames = default(AdHocDataColumn);

            // The optional name column is named after the first source column and holds every
            // source column's name. A table with no columns gets no name column.
            if (addColumnsNames && table.Columns.Count > 0) {
                columnWithNames = new AdHocDataColumn(table.Columns[0].Name, typeof(string));
                newTable.Columns.Add(columnWithNames);
            }

            // New columns get GUID names, so they stay unique even when source values repeat. One
            // column is added per source row, in row order.
            foreach (AdHocDataRow _ in table.Rows) {
                newTable.Columns.Add(new AdHocDataColumn(Guid.NewGuid().ToString(), typeof(string)));
            }

            // Each source column becomes one new row. If a name column exists, the row starts with
            // that column's name, followed by each source row's value as a string.
            foreach (AdHocDataColumn column in table.Columns) {
                var rowItems = new ArrayList();

                if (columnWithNames != null) {
                    rowItems.Add(column.Name);
                }

                foreach (AdHocDataRow row in table.Rows) {
                    rowItems.Add(row[column].ToString());
                }

                // Each row's items line up with the columns added above: the optional name comes
                // first, then one value per source row in the same order.
                newTable.Rows.Add(new AdHocDataRow(rowItems.ToArray(), null));
            }

            return newTable;
        }
    }
}
