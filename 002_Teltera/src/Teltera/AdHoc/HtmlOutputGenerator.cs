/*
 * Turns a report set into HTML and shapes that HTML for the target file type in the extension:
 * xls, doc, sxw, html or others. GenerateHtml configures an HtmlReportRenderer from three sources:
 * the extension, the report set's volatile options and global AdHocSettings. It may insert style
 * controls, renders into a string, and finally passes the result through ImportCSS. ImportCSS
 * replaces @import rules inside style blocks with the stylesheet text. It looks first in local
 * resources, then tries a chain of downloads. GenerateOutput wraps GenerateHtml, makes image
 * sources absolute for sxw, and returns the UTF-8 bytes as a file. RenderingOptions is shared
 * instance state that each call mutates and never resets.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using Teltera.Web.UI;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    [Serializable()]
    public class HtmlOutputGenerator : ReportOutputGenerator
    {
        /// <summary>
        /// Filled from the renderer after each render by either generate method; holds whatever the
        /// last call produced.
        /// </summary>
        public int[]      RenderedResults;
        [Obsolete("Doesn't affect anything anymore")]
        public bool?      AllowPaging;
        /// <summary>
        /// Returns the extension with any single leading dot already stripped by the
        /// OutputFileExtension setter.
        /// </summary>
        public override string FileExtension
        {
            get { return this.OutputFileExtension; }
        }
        public Interval ResultsInterval = new Interval("");

        /// <summary>
        /// Flags such as ForWord, IsExcelRenderrer, IgnoreDhtml and AllowClientSorting are changed
        /// in place by the generate methods and not restored. Calling again on the same instance
        /// starts from the previous call's settings.
        /// </summary>
        internal Teltera.Web.UI.HtmlReportRendererOptions RenderingOptions = new Teltera.Web.UI.HtmlReportRendererOptions();

        /// <summary>
        /// Defaults to "xls", so an instance from the parameterless constructor produces
        /// Excel-flavoured HTML.
        /// </summary>
        private string outputFileExtension = "xls";

        public HtmlOutputGenerator()
        {
            // ShowLogo starts on but GenerateHtml ANDs it with AdHocSettings.ShowPoweredByLogo, so
            // the global setting can still turn it off.
            this.RenderingOptions.ShowLogo = true;
        }

        public HtmlOutputGenerator(string extension)
        {
            OutputFileExtension = extension;
            this.RenderingOptions.ShowLogo = true;
        }

        public string OutputFileExtension
        {
            get { return this.outputFileExtension; }
            // Only one leading dot is stripped: ".doc" becomes "doc" and "..doc" becomes ".doc".
            // Null and empty values are stored unchanged. Later comparisons are exact and
            // case-sensitive, so "DOC" selects no special handling.
            set
            {
                if (!string.IsNullOrEmpty(value) && value[0] == '.')
                {
                    outputFileExtension = value.Substring(1);
                }
                else
                {
                    outputFileExtension = value;
                }
            }
        }
        //РЕПОРТ - GenerateHtml
        public string GenerateHtml(ReportSet reportSet, Boolean preserveJs, Boolean applyExportLimit, int width, int height)
        {
            Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "HtmlOutputGenerator", "GenerateHtml",
                LogCommand.AddStringValue, "applyExportLimit", applyExportLimit.ToString(), true);

            // With an expired key, a localized message string is returned in place of HTML and
            // nothing is rendered.
            if (Utility.KeyIsExpired())
            {
                return ManagedResources.Instance["FeatureRequiresEnterpriseEditionKeyExpired"];
            }
            // Publishes the report set through the shared context before the renderer is built.
            AdHocContext.CurrentReportSet = reportSet;
            string html = "";
            using (StringWriter stringWriter = new StringWriter())
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    // The html and body tags opened here stay open until the matching check after
                    // rendering. Both checks must read the same option, or the document is left
                    // unbalanced.
                    if (!Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.OmitCommonHtmlTags)))
                    {
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Head);

                        htmlWriter.AddAttribute("http-equiv", "content-type");
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Content, "text/html; charset=" + System.Text.UTF8Encoding.UTF8.WebName);
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Meta);
                        htmlWriter.RenderEndTag();

                        // Closes only the head; html and body are closed after the renderer has
                        // written its content.
                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);
                    }                    
                    // Only "doc" and "xls" change rendering flags here. The xls branch also marks
                    // the report set with ExportToExcel, which is removed again before returning.
                    if (this.outputFileExtension == "doc")
                    {
                        this.RenderingOptions.ForWord = true;
                    }
                    else if (this.outputFileExtension == "xls")
                    {
                        reportSet.SetVolatileOption(StandardVolatileOption.ExportToExcel, true);
                        this.RenderingOptions.IsExcelRenderrer = true;
                    }

                    //Added condition to exclude printing date when pdf is generated using html2pdf converter
                    if( !this.RenderingOptions.ForHtml2PdfPrint && (this.RenderingOptions.ForPrint ||
                         this is MhtOutputGenerator || RenderingOptions.IsExcelRenderrer ||
                        this.RenderingOptions.ForWord))
                    {
                        string dateTimeString = "";
                        if (reportSet.ShowDateTime)
                        {
                            // The current UTC time is shifted by the configured offset in hours
                            // and formatted with the culture's short date and time patterns. For
                            // example, offset -5 at 14:00 UTC gives the date, " - ", then the
                            // short form of 09:00.
                            dateTimeString = String.Format("{0} - {1}", DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset).ToString(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern), DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset).ToString(AdHocSettings.Culture.DateTimeFormat.ShortTimePattern));
                        }
                        htmlWriter.Write(dateTimeString);                        
                    }

                    // Non-interactive targets (html2pdf, Excel, Word, scheduler) turn off DHTML,
                    // which also blocks client sorting on the next line.
                    if (this.RenderingOptions.ForHtml2PdfPrint || this.RenderingOptions.IsExcelRenderrer 
                        || this.RenderingOptions.ForWord 
                        || this.RenderingOptions.IsScheduler)
                    {
                        this.RenderingOptions.IgnoreDhtml = true;
                    }
                    // Because of &=, client sorting survives only if it was already on, is
                    // globally allowed, and DHTML is not ignored. Once cleared, it stays cleared
                    // on this instance for later calls.
                    this.RenderingOptions.AllowClientSorting &= AdHocSettings.AllowClientSorting && !this.RenderingOptions.IgnoreDhtml;
                    this.RenderingOptions.ShowLogo &= AdHocSettings.ShowPoweredByLogo;

                    if (reportSet.ReportSetType == ReportSetType.DashboardDesigner)
                    {
                        this.RenderingOptions.TargetIsNewDashboard = true;
                    }
                    HtmlReportRenderer renderer = new HtmlReportRenderer(this.RenderingOptions);

                    renderer.ResultsInterval = this.ResultsInterval;
                    renderer.Width = width;
                    renderer.Height = height;
                    // Without preserveJs the option set leaves out JavaScript;
                    // GenerateHtmlReportForCustomRendering includes it.
                    if (!preserveJs)
                    {
                        renderer.Options = ReportOutputOptions.Graphics | ReportOutputOptions.VisualGroups | ReportOutputOptions.Html | ReportOutputOptions.Links | ReportOutputOptions.EmbeddedReports;
                    }

                    // A Top of zero or less, or one above the limit, is clamped. With ExportLimit
                    // 1000, Top 0 becomes 1000 and Top 5000 becomes 1000, while Top 500 stays 500.
                    // The caller's report set keeps the new value.
                    if (applyExportLimit && (reportSet.Top <= 0 || reportSet.Top > AdHocSettings.ExportLimit))
                    {
                        reportSet.Top = AdHocSettings.ExportLimit;
                    }

                    if (this.outputFileExtension == "sxw")
                    {
                        renderer.ApplyItemStyle = false;
                    }
                    // For HTML renders, an open-ended interval (End at int.MaxValue) is cut to one
                    // page of items. An Interval stored in the ResultsInterval volatile option
                    // then replaces it entirely. For every other output, paging is switched off.
                    if (Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.IsHtmlRender)))
                    {
                        if (renderer.ResultsInterval.End == int.MaxValue)
                        {
                            Interval interval = renderer.ResultsInterval;
                            interval.End = reportSet.ItemsPerPageForRendering;
                            renderer.ResultsInterval = interval;
                        }

                        if (reportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval) is Interval)
                        {
                            renderer.ResultsInterval = (Interval)reportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval);
                        }
                    }
                    else
                    {
                        renderer.AllowPaging = false;
                    }

                    // Checked after the preserveJs choice, so an override in the volatile options
                    // always wins.
                    if (reportSet.GetVolatileOption(StandardVolatileOption.OverrideOutputOptions) != null)
                    {
                        renderer.Options = (ReportOutputOptions)reportSet.GetVolatileOption(StandardVolatileOption.OverrideOutputOptions);
                    }

                    // Prepare runs before the style controls are inserted, and those are inserted
                    // before RenderControl.
                    renderer.Prepare();
                    // Report styles are embedded only for Excel, Word and plain html output, since
                    // those files must carry their own CSS.
                    if (this.RenderingOptions.IsExcelRenderrer || this.RenderingOptions.ForWord 
                        || outputFileExtension == "html")
                    {
                        string primaryStyles;
                        string additionalStyles;

                        Control styleContainer = new Control();
                        AdHocStyle.InsertStyles(reportSet, styleContainer.Controls, "additionalStyle", false, out primaryStyles, out additionalStyles);

                        // Braces are doubled so string.Format leaves the CSS rules intact and
                        // fills only {0} with ReportCss.
                        string cssControlString = "<style>{0}</style>";
                        if (AdHocSettings.Culture.TextInfo.IsRightToLeft)
                        {
                            cssControlString = "<style>{0} div{{direction:rtl;}}tr.VisualGroup td{{font-size:16px !important;text-align:right !important;}}</style>";
                        }
                        styleContainer.Controls.Add(new LiteralControl(string.Format(cssControlString, AdHocSettings.ReportCss)));
                        if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl))
                        {
                            // This @import rule is later inlined by ImportCSS, so the output file
                            // does not depend on the URL.
                            styleContainer.Controls.Add(new LiteralControl(string.Format("<style>@import url({0});</style>", AdHocSettings.FieldValueCssUrl)));
                        }

                        // An ASP.NET control can have only one parent, so AddAt moves each control
                        // out of styleContainer. Index 0 then always holds the next one and the
                        // loop ends when the container is empty. The rising index keeps the styles
                        // in their original order ahead of the report's own controls.
                        int styleControlIndex = 0;
                        while (styleContainer.Controls.Count > 0)
                        {
                            renderer.Controls.AddAt(styleControlIndex, styleContainer.Controls[0]);
                            styleControlIndex++;
                        }
                    }

                    renderer.RenderControl(htmlWriter);
                    this.RenderedResults = renderer.RenderedResults;
                    if (!Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.OmitCommonHtmlTags)))
                    {
                        // These two calls close body and then html, matching the tags opened
                        // before rendering.
                        htmlWriter.RenderEndTag();
                        htmlWriter.RenderEndTag();
                    }
                    html = stringWriter.ToString();
                }
            }

            // Only a literal "<html>" tag is rewritten, so nothing changes when common tags were
            // omitted.
            if (AdHocSettings.Culture.TextInfo.IsRightToLeft)
            {
                if (outputFileExtension == "sxw" || RenderingOptions.IsExcelRenderrer)
                {
                    html = html.Replace("<html>", "<html DIR=\"RTL\">");
                }
            }
            Log.WriteToLog(LogArea.Export, LogCommand.AddMethodExitNote, "HtmlOutputGenerator", "GenerateHtml");
            // Runs after the writers are closed, on the finished string, so every style block is
            // complete when @import rules are replaced.
            string processedHtml = ImportCSS(html);
            // Clears the Excel flag set earlier so the report set is not left in export mode. The
            // rendering options on this instance are not reset.
            reportSet.RemoveVolatileOption(StandardVolatileOption.ExportToExcel);
            return processedHtml;
        }

        /// <summary>
        /// A simpler variant of GenerateHtml: no html/head/body wrapper, no timestamp, no paging,
        /// and style insertion controlled by includeStyles.
        /// </summary>
        public string GenerateHtmlReportForCustomRendering(ReportSet reportSet, bool includeStyles)
        {            
            if (Utility.KeyIsExpired())
            {
                return ManagedResources.Instance["FeatureRequiresEnterpriseEditionKeyExpired"];
            }
            // Unlike GenerateHtml, Top is always set to ExportLimit, even when the report asked
            // for fewer rows.
            reportSet.Top = AdHocSettings.ExportLimit;
            AdHocContext.CurrentReportSet = reportSet;            
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

            if (outputFileExtension == "xls")
            {
                reportSet.SetVolatileOption(StandardVolatileOption.ExportToExcel, true);
                this.RenderingOptions.IsExcelRenderrer = true;
            }
            if (outputFileExtension == "doc")
            {
                reportSet.SetVolatileOption(StandardVolatileOption.ExportToWord, true);                
                this.RenderingOptions.ForWord = true;
            }
            // Sorting and logo are forced off on the shared options, so they stay off for any
            // later call on this instance.
            this.RenderingOptions.AllowClientSorting = false;
            this.RenderingOptions.ShowLogo = false;
            HtmlReportRenderer renderer = new HtmlReportRenderer(RenderingOptions);

            renderer.ResultsInterval = this.ResultsInterval;
            // This option set includes JavaScript, which GenerateHtml drops unless preserveJs is
            // true.
            renderer.Options = ReportOutputOptions.Graphics | ReportOutputOptions.VisualGroups | ReportOutputOptions.Html | ReportOutputOptions.JavaScript | ReportOutputOptions.Links | ReportOutputOptions.EmbeddedReports;
            renderer.AllowPaging = false;
            renderer.Prepare();
            string renderedHtml;

            if (includeStyles)
            {
                string primaryStyles;
                string additionalStyles;

                Control styleContainer = new Control();
                AdHocStyle.InsertStyles(reportSet, styleContainer.Controls, "additionalStyle", false, out primaryStyles, out additionalStyles);

                string cssControlString = "<style>{0}</style>";
                if (AdHocSettings.Culture.TextInfo.IsRightToLeft)
                {
                    cssControlString = "<style>{0} div{{direction:rtl;}}tr.VisualGroup td{{font-size:16px !important;text-align:right !important;}}</style>";
                }
                styleContainer.Controls.Add(new LiteralControl(string.Format(cssControlString, AdHocSettings.ReportCss)));
                if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl))
                {
                    styleContainer.Controls.Add(new LiteralControl(string.Format("<style>@import url({0});</style>", AdHocSettings.FieldValueCssUrl)));
                }

                int styleControlIndex = 0;
                while (styleContainer.Controls.Count > 0)
                {
                    renderer.Controls.AddAt(styleControlIndex, styleContainer.Controls[0]);
                    styleControlIndex++;
                }
            }
            renderer.RenderControl(htmlWriter);
            this.RenderedResults = renderer.RenderedResults;
            renderedHtml = stringWriter.ToString();

            // Without styles the rendered markup is returned as is, without CSS inlining.
            if (!includeStyles)
            {
                reportSet.RemoveVolatileOption(StandardVolatileOption.ExportToExcel);
                return renderedHtml;
            }

            string processedHtml = ImportCSS(renderedHtml);

            reportSet.RemoveVolatileOption(StandardVolatileOption.ExportToExcel);

            return processedHtml;
        }

        private static string ImportCSS(string HTML)
        {
            Log.WriteToLog(LogArea.Export, LogCommand.AddMethodCallNote, "HtmlOutputGenerator", "importCSS");

            // Null input throws after logging; an empty string simply yields no matches.
            if (HTML == null)
            {
                Log.WriteToLog(LogArea.Export, LogCommand.AddSimpleMessage, "HTML is null");
                throw new ArgumentNullException("HTML");
            }

            Log.WriteToLog(LogArea.Export, LogCommand.AddSimpleMessage, "HTML.length=" + HTML.Length);

            string resultHtml = StringToolkit.GetRegex(@"(<style[^@<]*)@import\s+url\((.*?)\);(.*?</style>)",
                RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(HTML, match =>
                {
                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Processing next entry. First try...");

                    string url = match.Groups[2].Value;
                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "url", url);

                    #region Is CSS processed local ?
                    bool cssGetedLocale = false;

                    #region Code to support rendering with alias in config
                    // A URL with a query string is resolved only from local resources, by the
                    // value after "css=" or "extres=" up to the next '&'. For example,
                    // "x.aspx?css=Main&v=2" yields "Main" for StaticResourceToolkit.GetCss.
                    if (url.IndexOf("?") > -1)
                    {
                        string cssName = url.Substring(url.IndexOf("?") + 1);
                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "cssName_1", cssName);
                        string cssContent = null;
                        if (cssName.IndexOf("css=") > -1)
                        {
                            cssName = cssName.Substring(cssName.IndexOf("css=") + 4);

                            if (cssName.IndexOf("&") > -1)
                            {
                                cssName = cssName.Substring(0, cssName.IndexOf("&"));
                            }
                            Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "cssName_2=", cssName);
                            cssContent = StaticResourceToolkit.GetCss(cssName);
                        }
                        else if (cssName.IndexOf("extres=") > -1)
                        {
                            cssName = cssName.Substring(cssName.IndexOf("extres=") + 7);
                            if (cssName.IndexOf("&") > -1)
                            {
                                cssName = cssName.Substring(0, cssName.IndexOf("&"));
                            }
                            Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "cssName_3=", cssName);

                            string contentType;
                            byte[] cssContentBytes = StaticResourceToolkit.GetGenericResource(cssName, out contentType);
                            // A null or empty byte result counts as not found, leaving cssContent
                            // null so the download fallbacks run.
                            if (cssContentBytes != null && cssContentBytes.Length > 0)
                            {
                                cssContent = Encoding.UTF8.GetString(cssContentBytes);
                            }
                        }

                        // From here url holds stylesheet text, not an address; the final
                        // replacement inserts whatever url contains.
                        if (cssContent != null)
                        {
                            cssGetedLocale = true;
                            url = cssContent;
                        }
                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddVariableBaseDesc, "cssGetedLocaly1", cssGetedLocale, true);
                    }
                    #endregion Code to support rendering with alias in config

                    #region Try to get external resource
                    else
                    {
                        #region Trying to get external resource

                        // A URL without '?' is first looked up as an external resource. A null or
                        // empty result falls through to the downloads.
                        string extRes = StaticResourceToolkit.GetExternalResource(url);
                        if (!string.IsNullOrEmpty(extRes))
                        {
                            cssGetedLocale = true;
                            url = extRes;
                        }
                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddVariableBaseDesc, "cssGetedLocaly2", cssGetedLocale, true);

                        #endregion Trying to get external resource
                    }
                    #endregion Try to get external resource
                    #endregion Is CSS processed local ?

                    #region Get CSS by some another way
                    // Each fallback runs only if the previous one threw. Each restarts from the
                    // raw group 2 text. If all five downloads fail, the original match is
                    // returned, so the @import stays in the output.
                    if (!cssGetedLocale)
                    {
                        byte[] styleSheet = null;

                        #region Second try
                        {
                            try
                            {
                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Second try...");
                                url = match.Groups[2].Value;
                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "url", url);
                                while (url.Length > 0 && url.StartsWith("/"))
                                {
                                    url = url.Substring(1);
                                }

                                string baseurl = HttpContext.Current.Request.Url.ToString();
                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "baseurl", baseurl);

                                int protoIndex = baseurl.IndexOf("://") + 3;
                                string protocol = baseurl.Substring(0, protoIndex);
                                string hostname = baseurl.Substring(protoIndex);
                                int pIndex = hostname.IndexOf(":");
                                if (pIndex < 0)
                                {
                                    pIndex = int.MaxValue;
                                }
                                int aIndex = hostname.IndexOf("/");
                                if (aIndex < 0)
                                {
                                    aIndex = int.MaxValue;
                                }
                                // The split starts at whichever of ':' and '/' comes first. If
                                // neither follows the host, pIndex stays int.MaxValue and the
                                // attempt throws so the next one runs.
                                if (aIndex < pIndex)
                                {
                                    pIndex = aIndex;
                                }

                                string localDownloadUrl;
                                if (pIndex < int.MaxValue)
                                {
                                    string virtualFolder = hostname.Substring(pIndex);
                                    int qIndex = virtualFolder.IndexOf("?");
                                    if (qIndex >= 0)
                                    {
                                        virtualFolder = virtualFolder.Substring(0, qIndex);
                                    }
                                    int lindex = virtualFolder.LastIndexOf("/");
                                    virtualFolder = virtualFolder.Substring(0, lindex + 1);
                                    localDownloadUrl = protocol + "127.0.0.1" + virtualFolder + url;
                                }
                                else
                                {
                                    localDownloadUrl = "";
                                }
                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "localDownloadUrl", localDownloadUrl);
                                if (!string.IsNullOrEmpty(localDownloadUrl))
                                {
                                    styleSheet = WebToolkit.GetVolatileWebClient().DownloadData(localDownloadUrl);
                                }
                                else
                                {
                                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "ERROR-Failed to evaluate local download url");
                                    throw new Exception("Failed to evaluate local download url");
                                }
                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 2 finished");
                            }
                            #endregion Second try
                            #region Third try
                            catch
                            {
                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 2 failed");
                                try
                                {
                                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Third try...");
                                    url = match.Groups[2].Value;
                                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "url", url);
                                    string baseurl = "";
                                    if (!url.ToLowerInvariant().Contains("http:") && !url.ToLowerInvariant().Contains("https:"))
                                    {
                                        baseurl = HttpContext.Current.Request.Url.ToString();
                                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "baseurl", baseurl);

                                        if (baseurl.IndexOf("?") >= 0)
                                        {
                                            baseurl = baseurl.Substring(0, baseurl.IndexOf("?"));
                                        }

                                        // The check is > 0, so a '/' at index 0 is ignored and the
                                        // base is left uncut.
                                        if (baseurl.LastIndexOfAny(new char[] { '/' }) > 0)
                                        {
                                            baseurl = baseurl.Substring(0, baseurl.LastIndexOfAny(new char[] { '/' }));
                                        }

                                        if (!baseurl.EndsWith("/"))
                                        {
                                            baseurl = baseurl + "/";
                                        }

                                        while (url.Length > 0 && url.StartsWith("/"))
                                        {
                                            url = url.Substring(1);
                                        }
                                    }
                                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "baseurl + url", baseurl + url);
                                    styleSheet = WebToolkit.GetVolatileWebClient().DownloadData(baseurl + url);
                                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 3 finished");
                                }

                                #endregion Third try
                                #region Fourth try
                                catch
                                {
                                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 3 failed");
                                    try
                                    {
                                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Fourth try...");
                                        url = match.Groups[2].Value;
                                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "url", url);
                                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "AdHocSettings.ResponseServerWithDelimiter", AdHocSettings.ResponseServerWithDelimiter);
                                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "AdHocSettings.ResourcesProviderWithDelimiter", AdHocSettings.ResourcesProviderWithDelimiter);
                                        // If the URL contains neither configured marker, it
                                        // becomes ResourcesProviderWithDelimiter plus the text
                                        // after the first '?'. Without a '?', IndexOf gives -1, so
                                        // the whole URL is appended.
                                        if (url.IndexOf(AdHocSettings.ResponseServerWithDelimiter) < 0 && url.IndexOf(AdHocSettings.ResourcesProviderWithDelimiter) < 0)
                                        {
                                            url = AdHocSettings.ResourcesProviderWithDelimiter + url.Substring(url.IndexOf('?') + 1);
                                        }
                                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "url", url);
                                        styleSheet = WebToolkit.GetVolatileWebClient().DownloadData(url);
                                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 4 finished");
                                    }

                                    #endregion Fourth try
                                    #region Fifth try
                                    catch
                                    {
                                        Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 4 failed");
                                        try
                                        {
                                            Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Fifth try...");
                                            url = match.Groups[2].Value;
                                            Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "url", url);
                                            while (url.Length > 0 && url.StartsWith("/"))
                                            {
                                                url = url.Substring(1);
                                            }
                                            string baseUrl = HttpContext.Current.Request.Url.ToString();
                                            Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "baseurl", baseUrl);

                                            if (baseUrl.LastIndexOfAny(new char[] { '/' }) > 0)
                                            {
                                                baseUrl = baseUrl.Substring(0, baseUrl.LastIndexOfAny(new char[] { '/' }));
                                            }

                                            if (baseUrl.EndsWith("/"))
                                            {
                                                baseUrl = baseUrl.Substring(0, baseUrl.Length - 1);
                                            }
                                            string fifthDownloadUrl = baseUrl.Substring(0, baseUrl.LastIndexOf('/'))+"/"+url;
                                            Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "fifthDownloadUrl", fifthDownloadUrl);
                                            styleSheet = WebToolkit.GetVolatileWebClient().DownloadData(fifthDownloadUrl);
                                            Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 5 finished");
                                        }

                                        #endregion Fifth try
                                        #region Sixth try
                                        catch
                                        {
                                            Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 5 failed");
                                            try
                                            {
                                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Sixth try...");
                                                url = match.Groups[2].Value;
                                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "url", url);
                                                if (!url.StartsWith("/"))
                                                {
                                                    url = "/" + url;
                                                }

                                                string baseUrl = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority);
                                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "baseurl", baseUrl);

                                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddStringValue, "baseurl + url", baseUrl + url);
                                                styleSheet = WebToolkit.GetVolatileWebClient().DownloadData(baseUrl + url);
                                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 6 finished");
                                            }
                                            catch
                                            {
                                                Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Download 6 failed");
                                                return match.ToString();
                                            }
                                            #endregion Sixth try
                                        }
                                    }
                                }
                            }

                            // Reached only after one of the downloads succeeded; the downloaded
                            // bytes are decoded as UTF-8.
                            url = Encoding.UTF8.GetString(styleSheet);
                        }
                    }
                    #endregion Get CSS by some another way

                    Log.WriteToLog(LogArea.ImportCss, LogCommand.AddSimpleMessage, "Entry processing finished");

                    // The @import rule is replaced by the stylesheet text. Group 1 and group 3
                    // keep everything else in the style block.
                    return match.Groups[1].Value + url + match.Groups[3].Value;
                });
            Log.WriteToLog(LogArea.Export, LogCommand.AddMethodExitNote, "HtmlOutputGenerator", "importCSS");
            return resultHtml;
        }

        /// <summary>
        /// Uses the export defaults: JavaScript dropped, export limit applied, and width and height
        /// passed as zero.
        /// </summary>
        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            string html = GenerateHtml(reportSet, false, true, 0, 0);
            byte[] file;
            // For sxw, every img src is prefixed with the request URL cut before the last
            // occurrence of ResponseServerWithDelimiter. The match ignores case. The url group
            // stops at the first quote, pipe or parenthesis.
            if (this.outputFileExtension == "sxw")
            {
                string urlStr = HttpContext.Current.Request.Url.OriginalString;
                int idx = urlStr.ToLowerInvariant().LastIndexOf(AdHocSettings.ResponseServerWithDelimiter);
                string outStr = urlStr.Substring(0, idx);
                html = StringToolkit.GetRegex(@"(?<first><img[^<]*(src=('|"")))(?<url>[^(""|')]*)(?<last>('|"")[^<]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline).Replace(html, "${first}" + outStr + "${url}${last}");
            }
            file = Encoding.UTF8.GetBytes(html);
            // The content is keyed by a fresh GUID. Its MIME type is looked up from the
            // upper-cased extension, so "xls" is looked up as "XLS".
            return new FileContentGenerator(Guid.NewGuid().ToString(), file, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(this.FileExtension.ToUpper()));
        }
    }    
}
