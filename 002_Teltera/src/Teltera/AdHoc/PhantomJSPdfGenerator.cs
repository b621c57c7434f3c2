/*
 * Renders a report set to PDF by running the PhantomJS executable on a temporary HTML file with a
 * generated script. GenerateOutput adds width and table-header styles to the report HTML and
 * searches three locations for phantomjs.exe. It then writes the HTML and the script under
 * GUID-based names in the temp folder and waits up to 30 minutes for the process.
 * GenerateRenderScript fills the RenderScript template's header, footer and orientation
 * placeholders from the report set, escaping fragments into JavaScript string literals. The PDF
 * bytes are read back, the temp files deleted, and the output archived and returned as file
 * content, with the PrintTo volatile option set while this runs.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.Configuration;
using System.Web.Caching;

using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    [Serializable]
    public class PhantomJSPdfGenerator : PdfGeneratorBase
    {
        /// <summary>
        /// JavaScript file used to render the phantomjs page as a pdf
        /// </summary>
        #region RenderScript
        private const string RenderScript = @"
		var pageSize = 'A4',
			pageOrientation = '_ORIENTATION_',
			dpi = 72,
			cmToInchFactor = 0.393701;

		var page = require('webpage').create(), 
			system = require('system'),
			fs = require('fs'),
			output;

		page.settings.loadImages = true;
		page.settings.javascriptEnabled = true;
		page.settings.localToRemoteUrlAccessEnabled = true;

		htmlFile = system.args[1];
		output = system.args[2] || 'phanotomjs_output.pdf';

		headerFile = system.args[3];
		footerFile = system.args[4];

		<-- PAGE_HEADER -->
		<-- PAGE_FOOTER -->

		function getHeightByContent(content) {
			var tempDiv = window.document.createElement('div');
			tempDiv.innerHTML = content;
			window.document.body.appendChild(tempDiv);
			var height = tempDiv.offsetHeight;
			window.document.body.removeChild(tempDiv);
			return Math.ceil(height / (dpi * cmToInchFactor) * (1 + cmToInchFactor));
		}

		function processHeadersAndFooters(item, pageNum, numPages) {
			return item
				.replace(/\[PageNumber\]/g, pageNum )
				.replace(/\[pagenumber\]/g, pageNum)
				.replace(/\[TotalPages\]/g, numPages)
				.replace(/\[totalpages\]/g, numPages);
		}

		if (htmlFile) {
			var fs = require('fs');
			f = fs.open(htmlFile, 'r');
			page.content = f.read();
			f.close(); //XDEV - 11/3/14 - Make sure to close the stream
		} else {
			phantom.exit();
		}

		page.paperSize = {
			format: 'A4',
			orientation: '_ORIENTATION_',
			margin: {left:'1cm', right:'1cm', top:'1cm', bottom:'1cm'},
			header: {
				height: getHeightByContent(pageHeader) + 'cm',
				contents: phantom.callback(function(pageNum, numPages) {
					return processHeadersAndFooters(pageHeader, pageNum, numPages);
				})
			},
			footer: {
				height: getHeightByContent(pageFooter) + 'cm',
				contents: phantom.callback(function(pageNum, numPages) {
					return processHeadersAndFooters(pageFooter, pageNum, numPages);
				})
			}
		};

		// XDEV - 11/3/14 - Render after page finishes loading so we render the entire page
		page.onLoadFinished = function() {
			page.evaluate(function() {
				// workaround for PhantomJS 2.1 viewportSize
				var documentWidth = '_ORIENTATION_' == 'Landscape' ? 1048 : 720;
				var scaleFactor = documentWidth / document.documentElement.scrollWidth;
				document.getElementsByTagName('html')[0].setAttribute('style', 'height: 0; transform-origin: 0 0; -webkit-transform-origin: 0 0; transform: scale(' + scaleFactor + ', 1); -webkit-transform: scale(' + scaleFactor + ', 1);');

				var paths = document.getElementsByTagName('path');
				for (var i = paths.length - 1; i >= 0; i--) {
					var path = paths[i];
					var strokeOpacity = path.getAttribute('stroke-opacity');
					if (strokeOpacity != null && strokeOpacity < 0.2) {
						path.parentNode.removeChild(path);
				}
			}
			});

			page.render(output);
			page.close();
			phantom.exit();
		};";

        /// <summary>
        /// Makes a header or footer fragment fit inside a double-quoted JavaScript literal. It
        /// inlines images and dates, then strips line breaks, since a raw newline would end the
        /// literal. Backslashes are escaped before quotes so the quote escapes are not doubled.
        /// Null or empty input is returned unchanged.
        /// </summary>
        private string ProcessHeadersAndFootersFull(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return item;
            }

            item = ProcessHeadersAndFooters(item);
            item = Regex.Replace(item, @"\n|\r|\r\n", "");

            item = item.Replace("\\", "\\\\");
            item = item.Replace("\"", "\\\"");
            return item;
        }

        private string GenerateRenderScript(ReportSet reportSet)
        {
            // Starts from the full template, and each placeholder is replaced in turn on the
            // result of the previous step.
            var pageHeader = RenderScript;

            var headerInput = reportSet.ProcessedPageHeader;
            var headerDateTimePageNumber = "";
            // With either flag on, a two-cell table is prefixed, with the date and time on the
            // left and the page number on the right; the [PageNumber] token survives here and is
            // replaced per page by the script's processHeadersAndFooters.
            if (reportSet.ShowDateTime || reportSet.ShowPageNumber)
            {
                headerDateTimePageNumber = string.Format("<table width=100%>" +
                    "<tr>" +
                    "<td style=\"text-align:left;\">{0}</td>" +
                    "<td style=\"text-align:right;\">{1}</td>" +
                    "</tr></table>",
                    reportSet.ShowDateTime ? "[Date] - [Time]" : "",
                    reportSet.ShowPageNumber ? "Page [PageNumber]" : ""
                );
            }
            headerInput = headerDateTimePageNumber + headerInput;

            // Produces a line like var pageHeader = "...";, so even an empty header defines the
            // variable that the script's height calculation and header callback read.
            headerInput = string.Format("var pageHeader = \"{0}\";",
                                 string.IsNullOrEmpty(headerInput) ? "" : ProcessHeadersAndFootersFull(headerInput)
            );
            var headerScript = pageHeader.Replace("<-- PAGE_HEADER -->", headerInput);

            var footerInput = reportSet.ProcessedFooter;
            // The footer text is escaped before being wrapped, and the wrapper uses single quotes
            // so it needs no escaping inside the double-quoted literal.
            var footerInnerContent = string.IsNullOrEmpty(footerInput) ? "" :
                string.Format("<div style='text-align:{1};'>{0}</div>",
                    ProcessHeadersAndFootersFull(footerInput),
                    AlignToolkit.AlignToCssTextAlign(reportSet.FooterJustificationInner, false)
                );

            footerInput = string.Format("var pageFooter = \"{0}\";", footerInnerContent);
            var footerScript = headerScript.Replace("<-- PAGE_FOOTER -->", footerInput);

            // Replaces every _ORIENTATION_ occurrence, including the one in the page.evaluate
            // width check that chooses 1048 or 720 pixels.
            return footerScript
                .Replace("_ORIENTATION_", reportSet.LandscapePrinting ? "Landscape" : "Portrait");
        }
        #endregion

        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            var html = Utility.PrepareEncapsulatedReportHtml(reportSet, true, true);
            html = PdfToolkit.ProcessHtmlPageBreaks(reportSet, html);

            // insert css stylesheet to wrap cell content instead of having whitespace wrapped by phantomjs
            var widthDimension = reportSet.LandscapePrinting ? 1048 : 720;
            // Uses the same 1048 and 720 widths as the script's scale workaround, so the body is
            // laid out at the width the script later scales to the page.
            html = html.Replace("<head>", string.Format("<head><style>body {{ min-width: {0}px; }}</style>", widthDimension));
            
            var theadIndex = html.IndexOf("<head>");
            if (theadIndex >= 0)
            {
                // Inserted right after the six characters of <head>, ahead of the min-width style,
                // so thead and tfoot are laid out as ordinary row groups.
                html = html.Insert(theadIndex + 6, "<style>thead, tfoot {display: table-row-group;}</style>");
            }

            // This option is removed again just before returning.
            reportSet.SetVolatileOption(StandardVolatileOption.PrintTo, "phantomjs.pdf");

            // First candidate is phantomjs under the site's ~/Bin; each later check runs only if
            // the previous path has no executable.
            var assemblyDir = HttpContext.Current.Server.MapPath("~/Bin/phantomjs/");
            var exeFileName = assemblyDir + "phantomjs.exe";
            var pdfDirectory = this.TempDirectory;

            Log.WriteToLog(new object[] { LogArea.Export, LogCommand.AddStringValue, "foldername", assemblyDir });
            Log.WriteToLog(new object[] { LogArea.Export, LogCommand.AddStringValue, "filename", exeFileName });

            // check to use path for primary AppDomain
            if (!File.Exists(exeFileName))
            {
                // Second candidate is under the AppDomain's private bin path, when one is set.
                if (AppDomain.CurrentDomain.SetupInformation.PrivateBinPath != null)
                {
                    assemblyDir = Path.Combine(AppDomain.CurrentDomain.SetupInformation.PrivateBinPath, @"phantomjs\");
                    exeFileName = Path.Combine(assemblyDir, "phantomjs.exe");
                }
            }

            // fallback check for conventional path
            if (!File.Exists(exeFileName))
            {
                // Last candidate is beside the executing assembly; nothing checks it, so a missing
                // executable shows up as a Process.Start failure caught below.
                assemblyDir = Path.Combine(GetAssemblyDirectory(), "phantomjs");
                exeFileName = Path.Combine(assemblyDir, "phantomjs.exe");
            }

            // initialize unique file names to prevent concurrency issues
            var uniqueTempId = Guid.NewGuid().ToString();
            var reportFileName = Path.Combine(pdfDirectory, string.Format("report_temp_{0}.html", uniqueTempId));
            var scriptFileName = Path.Combine(pdfDirectory, string.Format("phantomJS_render_script_{0}.js", uniqueTempId));
            var outputFileName = Path.Combine(pdfDirectory, string.Format("PhantomJSReport_{0}.pdf", uniqueTempId));
            DeleteFileIfExists(outputFileName);

            // Create the HTML file
            WriteStringToFile(AdHocSettings.AdHocConfig.AdjustReportOutput(HtmlToolkit.AppendBlockNetworkActivityFlag(html)), reportFileName);

            // Create the PhantomJS Scripts file
            WriteStringToFile(GenerateRenderScript(reportSet), scriptFileName);

            // Start the PhantomJS process
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = false;
            // UseShellExecute must be false for the output and error streams to be redirected.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            startInfo.FileName = exeFileName;
            // PhantomJS receives the script path first, so the script sees the HTML path as
            // system.args[1] and the PDF path as system.args[2]; header and footer are embedded in
            // the script, so args[3] and args[4] are never passed.
            startInfo.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\"", scriptFileName, reportFileName, outputFileName);

            byte[] pdfBytes;
            try
            {
                var proc = Process.Start(startInfo);
                var outputBuilder = new StringBuilder();
                var errorBuilder = new StringBuilder();
                // Both streams are read asynchronously so neither pipe buffer fills and stalls the
                // child, and the locks guard each builder against the event threads.
                proc.OutputDataReceived += (sender, args) => { if (args.Data != null) { lock (outputBuilder) { outputBuilder.AppendLine(args.Data); } } };
                proc.ErrorDataReceived += (sender, args) => { if (args.Data != null) { lock (errorBuilder) { errorBuilder.AppendLine(args.Data); } } };
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                // 30000 * 60 ms is 1,800,000 ms; if the process is still running after that, it is
                // killed.
                proc.WaitForExit(30000 * 60); // wait max 30 min
                if (!proc.HasExited)
                {
                    proc.Kill();
                }
                // The parameterless wait also lets the asynchronous output handlers finish before
                // the builders are read.
                proc.WaitForExit();

                string output;
                string error;
                lock (outputBuilder) { output = outputBuilder.ToString(); }
                lock (errorBuilder) { error = errorBuilder.ToString(); }

                if (!String.IsNullOrEmpty(output))
                {
                    Log.WriteToLog(new object[] { LogArea.Export, "GenerateOutput", "PhantomJS_Output", output });
                }

                if (!String.IsNullOrEmpty(error))
                {
                    // Anything on stderr is logged as an error, but the PDF is still read if it
                    // exists.
                    Log.WriteError(error, null);
                }
            }
            catch (Exception e)
            {
                // Start or wait failures are logged and swallowed, and execution continues to
                // return empty bytes when no PDF exists.
                Log.WriteError("PhantomJSgenerate", e);
            }

            pdfBytes = new byte[0]; // to empty bytes first if processing pdf file failed
            if (File.Exists(outputFileName))
            {
                using (FileStream fs = new FileStream(outputFileName, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader reader = new BinaryReader(fs);
                    long length = new FileInfo(outputFileName).Length;
                    // The whole file is read into memory before its temp copy is deleted below.
                    pdfBytes = reader.ReadBytes((int)length);
                }
            }

            // All three temp files are removed whether or not rendering succeeded, and their GUID
            // names keep concurrent exports apart.
            DeleteFileIfExists(reportFileName);
            DeleteFileIfExists(scriptFileName);
            DeleteFileIfExists(outputFileName);
            // Recipients are split on commas and semicolons, and the archive receives the bytes
            // even when they are empty.
            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new[]{',',';'}), FileExtension, pdfBytes);
            
            reportSet.RemoveVolatileOption(StandardVolatileOption.PrintTo);

            // A fresh GUID identifies the content, and the MIME type is looked up from "PDF".
            return new FileContentGenerator(Guid.NewGuid().ToString(), pdfBytes, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
        }

        private static string GetAssemblyDirectory()
        {
            // CodeBase is a file URI, and LocalPath turns it into the filesystem directory the
            // assembly was loaded from.
            Uri assemblyPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(assemblyPath.LocalPath);
        }
    }
}
