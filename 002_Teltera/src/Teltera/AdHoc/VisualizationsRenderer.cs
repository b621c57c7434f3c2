/*
 * Renders a stored visualization as a page control. When the report is rendered to a picture, the
 * work goes to ResponseServer.RenderHighChart, and the result is an img tag or an error literal.
 * Otherwise the license and visualization are checked, and the template is processed with a host
 * chosen by request type. The report data is then injected in place of a placeholder declaration,
 * and VIS_ID is renamed to a random variable so that several visualizations can share one page.
 * The Graphics overload is not supported.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Teltera.AdHoc
{
    [Serializable()]
    public class VisualizationsRenderer : Chart
    {
		/// <summary>
		/// One generator per instance supplies the random suffixes for VIS_ID.
		/// </summary>
		private Random randomGenerator = new Random();

        public VisualizationsRenderer()
		{
            Name = "Visualization";
        }

        public override void Render(Report report, System.Drawing.Graphics g)
        {
            throw new NotSupportedException();
        }

        public override Control Render(Report report, string mwSet) 
        {
			// Picture size is 800x500 for PDF printing and 960x400 otherwise.
			if (report.IsRenderingToPicture)
			{
				int width = 0;
				int height = 0;
				if (report.IsPdfPrint)
				{
					width = 800;
					height = 500;
				}
				else
				{
					width = 960;
					height = 400;
				}

				Width = new Unit(width, UnitType.Pixel);
				Height = new Unit(height, UnitType.Pixel);

				try
				{
                    Unit resultWidth = new Unit(width, UnitType.Pixel);
					Unit resultHeight = new Unit(height, UnitType.Pixel);
					Control result;
					// The server may change the size through the refs, and the new size is kept
					// only on success. On failure, result holds an error literal and the earlier
					// size stays.
					if (TryRenderAsPicture(this, report, mwSet, ref resultWidth, ref resultHeight, out result))
					{
						Width = resultWidth;
						Height = resultHeight;
					}

					return result;
				}
				catch (Exception exc)
				{
					// After an exception is logged, control falls through to a 20px-high error
					// literal.
					Log.WriteToLog(LogArea.Rendering, LogCommand.AddSimpleMessage, exc.Message);
				}

				Height = new Unit(20, UnitType.Pixel);
				return new LiteralControl(Utility.GetChartRenderingError(report, ""));
			}

			if (!License.Current.VisionAllowed)
			{
				return new LiteralControl(ManagedResources.Instance["VisionTagRequiredInLicenseKeyForVisualizations"]);
			}

			Visualization visualization = VisualizationsStorage.GetVisualization(report.VisualizationResource);
			if (visualization == null)
			{
				return new LiteralControl(ManagedResources.Instance["VisualizationNotFound"]);
			}

			// While a picture render is being processed, a template containing "animation: true",
			// with any spacing around the colon, is rejected by throwing.
			if (report.IsRenderingToPictureProcessing && StringToolkit.GetRegex("animation\\s*:\\s*true", RegexOptions.Singleline, false).IsMatch(visualization.HtmlData))
			{
				throw new Exception(ManagedResources.Instance["VisualizationDoNotSupportrenderingToImage"]);
			}

			string host = null;
			NameValueCollection requestParams = HttpContext.Current != null ? HttpContext.Current.Request.Params : new NameValueCollection();
			// The host is the internal base URL while a picture render is processed, the
			// application URL for the renderedreportpart command, and null otherwise.
			if (report.IsRenderingToPictureProcessing || requestParams["wscmd"] == "renderedreportpart")
			{
				host = !report.IsRenderingToPictureProcessing ? RequestToolkit.GetApplicationUrl() : RequestToolkit.GetInternalBaseUrl();
			}

			// Item1 is the template HTML, Item2 holds named script bodies, and Item3 goes to the
			// report-data rendering.
			Tuple<string, List<Pair<string, string>>, Dictionary<string, string>> processed = visualization.GetProcessedTemplate(host);

			// The suffix is in [0, 2000000000), giving names such as VIS_ID123.
			string reportDataVarName = "VIS_ID" + randomGenerator.Next(0, 2000000000).ToString();
			string renderedReportData = JavascriptToolkit.RenderVisualizationReportData(report, processed.Item3, Width, Height);
			renderedReportData = StringToolkit.RemoveIndentation(renderedReportData);
			for (int i = 0; i < processed.Item2.Count; i++)
			{
				// The data is inserted before VIS_ID is renamed, so any VIS_ID inside the data is
				// renamed as well. Indentation of the placeholder line is kept.
				processed.Item2[i].Second = StringToolkit.ReplaceWithIndentation(processed.Item2[i].Second, "var VIS_EMBEDDED_DATA;", renderedReportData);
				processed.Item2[i].Second = processed.Item2[i].Second.Replace("VIS_ID", reportDataVarName);
			}

			StringBuilder stringBuilder = new StringBuilder();
			// Comment markers bracket the whole visualization markup.
			stringBuilder.Append("<!--VisBegin-->");
			stringBuilder.Append(StringToolkit.ReplaceWithIndentation(processed.Item1, "var VIS_EMBEDDED_DATA;", renderedReportData).Replace("VIS_ID", reportDataVarName));
			// Each auxiliary style is emitted as its own style block.
			foreach (string auxStyle in VisualizationsStorage.AuxStyles.Values)
			{
				stringBuilder.Append("<style type=\"text/css\">");
				stringBuilder.Append(auxStyle);
				stringBuilder.Append("</style>");
			}
			stringBuilder.Append(JavascriptToolkit.RenderReportScriptTag(processed.Item2));
			stringBuilder.Append("<!--VisEnd-->");

			return new LiteralControl(stringBuilder.ToString());
        }

		protected bool TryRenderAsPicture(VisualizationsRenderer chartControl, Report report, string mwSet, ref Unit width, ref Unit height, out Control result)
		{
			bool useFilters = FiltersToolkit.UseFiltersFromQuery();
			NameValueCollection requestParams = HttpContext.Current != null ? HttpContext.Current.Request.Params : new NameValueCollection();
			bool postback = HttpContext.Current != null && HttpContext.Current.Handler != null && HttpContext.Current.Handler is Page && Utility.PageIsPostBack((Page)HttpContext.Current.Handler);

			string reportText;
			// A non-empty response id means success. On failure, reportText may carry the reason.
			string responseId = ResponseServer.RenderHighChart(report, ref width, ref height, postback, useFilters, requestParams, out reportText, report);
			if (!string.IsNullOrEmpty(responseId))
			{
				string additionalStyle = "padding-bottom: 4px;";
				if (report.IsPdfPrint)
				{
					additionalStyle += " display: block; margin: auto;";
				}

				// The image is fetched from the response server with fid set to the returned id.
				result = new LiteralControl(string.Format("<img border=0 src='{0}fid={1}' width='{2}' height='{3}' style='{4}'/>", AdHocSettings.ResponseServerWithDelimiter, responseId, width, height, additionalStyle));
				return true;
			}

			// "Unknown" stands in when no reason text came back.
			result = new LiteralControl(Utility.GetChartRenderingError(report, ManagedResources.Instance["ObjToImageRenderFailed"] + " " + ManagedResources.Instance["PossibleCause"] + ": " + (reportText ?? "Unknown")));
			return false;
		}
	}
}
