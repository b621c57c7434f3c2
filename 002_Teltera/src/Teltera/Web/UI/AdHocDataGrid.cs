/*
 * Renders a DataGrid to a string buffer, reshapes its outer table tags according to public flags,
 * then expands embedded template markers into HTML before writing the result. Markers are expanded
 * in a fixed order: images, then links, then subreports. Each subreport is rendered by its own
 * HtmlReportRenderer while AdHocContext.CurrentReportSet temporarily points at it, and the parent
 * set is restored afterwards. The constructors set both table-tag flags to true, supply the
 * rendering options used for embedded subreports and image output, and blank the header item's
 * DataItem during binding.
 */
using System;
using System.Data;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;
using System.Web;
using System.Collections.Generic;
using Teltera.AdHoc;
using Teltera.AdHoc.Webservices;
using Teltera.AdHoc.Toolkits;
using System.Drawing.Design;
using System.Linq;
using Teltera.Controls;

namespace Teltera.Web.UI
{
    internal class AdHocDataGrid : DataGrid
    {
        /// <summary>
        /// Read only for its IsRenderingToPicture flag, which is copied onto every report of each
        /// embedded subreport.
        /// </summary>
        private ReportSet _reportSet;
        /// <summary>
        /// Created empty in the constructor and passed to ReportingToolkit.PrepareSubreport for
        /// each subreport marker.
        /// </summary>
        private Hashtable _reportsByName;
        /// <summary>
        /// In table mode, false strips the grid's first opening table tag; in cell mode, true
        /// copies that tag in front of the wrapper rows.
        /// </summary>
        public bool WriteOpenTableTag;
        public bool WriteCloseTableTag;
        /// <summary>
        /// Inserted right after the '&gt;' of the first opening table tag, and only when
        /// PlaceInCell is false.
        /// </summary>
        public string AdditionalHtml; 
        public bool PlaceInCell;
        /// <summary>
        /// Colspan of the wrapper cells that Render emits when PlaceInCell is true.
        /// </summary>
        public int Colspan;
        public bool Inverted;
        /// <summary>
        /// The initializer is replaced by the constructor; these options configure each subreport
        /// renderer, and IsExcelRenderrer switches on the image padding.
        /// </summary>
        private HtmlReportRendererOptions embeddedRenderingOptions = new HtmlReportRendererOptions();

        /// <summary>
        /// Copied from the parent report set onto each embedded subreport, so that export, print
        /// and pagination modes carry over.
        /// </summary>
        private static StandardVolatileOption[] OptionsToInheritInEmbedded = new StandardVolatileOption[]
        {
            StandardVolatileOption.CsvExport,
            StandardVolatileOption.Exporting,
            StandardVolatileOption.ExportToExcel,
            StandardVolatileOption.ExportToWord,
            StandardVolatileOption.IsHtmlRender,
            StandardVolatileOption.NewDashboardCustomRendering,
            StandardVolatileOption.OmitCommonHtmlTags,
            StandardVolatileOption.OverrideOutputOptions,
            StandardVolatileOption.PreventPagination,
            StandardVolatileOption.PrintTo
        };

        /// <summary>
        /// Builds the subreport named by the marker, gives it the parent's Top and the
        /// picture-rendering flag, and applies any filters stored on the parent for this subreport.
        /// A matching entry is copied through an XML write/read round trip, and the break makes the
        /// first match win. The finished subreport is rendered without styles, header image or
        /// pagination, and the resulting HTML string replaces the marker.
        /// </summary>
        internal static string GenerateAdHocReportReplacement(AdHocReportStringTemplateData data, AdHocDataGrid adHocDataGrid)
        {
            ReportSet subreportSet = ReportingToolkit.PrepareSubreport(data.Name, adHocDataGrid._reportsByName);
            ReportSet currentReportSet = AdHocContext.CurrentReportSet;
            subreportSet.Top = currentReportSet.Top;
            subreportSet.IsSubreport = true;

            foreach(var rReport in subreportSet.Reports.All)
            {
                rReport.IsRenderingToPicture = adHocDataGrid._reportSet.IsRenderingToPicture;
            }

            if (currentReportSet._subreportsFilters != null)
            {
                foreach (SubreportFiltersCollection subFilters in currentReportSet._subreportsFilters)
                {
                    if (subFilters.SubreportFullName == subreportSet.ReportFullName)
                    {
                        subreportSet.Filters.ReadXml(subFilters.Filters.WriteXml());
                        break;
                    }
                }
            }

            FiltersToolkit.PrepareFiltersInEmbeddedSubreport(subreportSet, currentReportSet.Filters, data.DdkParameters, data.Url);

            HtmlReportRenderer subreportRenderer = new HtmlReportRenderer(adHocDataGrid.embeddedRenderingOptions);

            var context = HttpContext.Current;
            // Client sorting is turned off when there is no HTTP request, or when the request
            // carries an "output" parameter.
            if (context == null || context.Request == null || context.Request.Params["output"] != null)
            {
                subreportRenderer.RenderingOptions.AllowClientSorting = false;
            }

            subreportSet.SetVolatileOption(StandardVolatileOption.AsEmbeddedSubreport, true);
            subreportSet.CloneVolatileOptionsFrom(OptionsToInheritInEmbedded, currentReportSet);
            // Must come before PreventPagination and Prepare, which act on
            // AdHocContext.CurrentReportSet and so reach the subreport; the parent is put back at
            // the end.
            AdHocContext.CurrentReportSet = subreportSet;
            subreportRenderer.ReportOnly = true;

            StringWriter subreportHtmlStringWriter = new StringWriter();
            HtmlTextWriter subreportHtmlTextWriter = new HtmlTextWriter(subreportHtmlStringWriter);

            subreportRenderer.AddStyles = false;
            subreportRenderer.ShowReportHeaderImage = false;
            AdHocContext.CurrentReportSet.PreventPagination();

            subreportRenderer.Prepare();
            subreportRenderer.RenderControl(subreportHtmlTextWriter);
            // The embedded flag is cleared once rendering is done, so it does not persist on the
            // subreport set.
            subreportSet.RemoveVolatileOption(StandardVolatileOption.AsEmbeddedSubreport);
            AdHocContext.CurrentReportSet = currentReportSet;

            return subreportHtmlStringWriter.ToString();
        }

        /// <summary>
        /// Produces an anchor whose text is HTML-encoded and whose attributes are
        /// attribute-encoded. Target defaults to "_self". When Action is null or empty, onclick
        /// gets a script that stops the click from propagating to enclosing elements.
        /// </summary>
        internal static string GenerateAdHocLinkReplacement(AdHocLinkStringTemplateData data)
        {
            var text = data.Name;
            var href = data.Url;
            var target = data.Target ?? "_self";
            var action = data.Action;

            return string.Format(
                "<a target='{2}' href=\"{0}\" onclick=\"{3}\">{1}</a>",
                HttpUtility.HtmlAttributeEncode(href), 
                HttpUtility.HtmlEncode(text),
                HttpUtility.HtmlAttributeEncode(target),
                HttpUtility.HtmlAttributeEncode(string.IsNullOrEmpty(action) ? "if(event.stopPropagation){{event.stopPropagation();}}event.cancelBubble=true;" : action)
            );
        }

        /// <summary>
        /// Resolves the image generator registered in ResponseServer under the marker's Id,
        /// treating a null Id as "", and formats a template whose slots are 0 server prefix, 1 id,
        /// 2 width, 3 height, 4 href and 5 extra attributes. For example, with Href "r" and an
        /// empty Attr, the template becomes &lt;a href="{4}"&gt;&lt;img width="{2}" height="{3}"
        /// src="{0}fid={1}"/&gt;&lt;/a&gt;.
        /// </summary>
        internal static string GenerateAdHocImageReplacement(AdHocImageStringTemplateData data, AdHocDataGrid adHocDataGrid)
        {
            var imageId = data.Id ?? "";

            var imageContentGenerator = (ImageContentGenerator)ResponseServer.Get(imageId);
            bool hasHref = !string.IsNullOrEmpty(imageContentGenerator.Href);
            bool addAttr = !string.IsNullOrEmpty(imageContentGenerator.Attr);

            StringBuilder linkTemplate = new StringBuilder();
            if (hasHref)
            {
                linkTemplate.Append("<a href=\"{4}\"");
                if (addAttr)
                {
                    // Attr is emitted on both the anchor and the img tag.
                    linkTemplate.Append(" {5}");
                }
                linkTemplate.Append(">");
            }

            linkTemplate.Append("<img width=\"{2}\" height=\"{3}\" src=\"{0}fid={1}\"");
            if (addAttr)
            {
                linkTemplate.Append(" {5}");
            }
            linkTemplate.Append("/>");

            if (hasHref)
            {
                linkTemplate.Append("</a>");
            }

            var replacement = string.Format(
                linkTemplate.ToString(),
                AdHocSettings.ResponseServerWithDelimiter,
                imageId,
                imageContentGenerator.Width, imageContentGenerator.Height,
                imageContentGenerator.Href, imageContentGenerator.Attr);

            if (!adHocDataGrid.embeddedRenderingOptions.IsExcelRenderrer)
            {
                return replacement;
            }

            // Excel output adds a div holding one &nbsp; per width unit, so Width 3 gives
            // "&nbsp;&nbsp;&nbsp;".
            string excelCompatibleContent = "";
            for (int i = 0; i < imageContentGenerator.Width; i++)
            {
                excelCompatibleContent += "&nbsp;";
            }
            replacement += string.Format("<div width=\"{0}\">{1}</div>", imageContentGenerator.Width, excelCompatibleContent);

            return replacement;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // The base grid is rendered into a buffer so its HTML can be edited as text before
            // anything reaches the real writer.
            var actualOunput = new StringWriter();
            var adHocWriter = new HtmlTextWriter(actualOunput);
            base.Render(adHocWriter);
            adHocWriter.Close();

            string output = actualOunput.ToString();
            // pos marks the start of the first "<table" and pos1 its closing '>'; pos1 stays -1
            // when no table is found.
            int pos = output.IndexOf("<table");
            int pos1 = -1;
            if (pos >= 0)
            {
                pos1 = output.IndexOf(">", pos);
            }
            // Cell mode wraps the whole grid output in a single row spanning Colspan, between two
            // VisualGroup rows. The opening tag copied in front is kept inside output as well.
            if(PlaceInCell)
            {
                string additionalTableTag="";
                if (WriteOpenTableTag && pos1 > 0)
                {
                    additionalTableTag=output.Substring(pos, pos1-pos+1);                 
                }
                // The title is built from every cell's inner text, with report markers reduced to
                // their first DDK parameter and link markers to their name. Empty texts are
                // dropped first, and the positional filter then keeps the second, fourth and later
                // entries; for example, "A","1","B","2" yields "1","2", joined by char 7.
                var allData = Items.Cast<DataGridItem>()
                    .SelectMany(itm => itm.Cells.Cast<TableCell>())
                    .Select(cell => AdHocLinkStringTemplate.ReplaceTemplate(
                        AdHocReportStringTemplate.ReplaceTemplate(HtmlToolkit.GetHtmlNodeInnerText(cell.Text), data => data.FirstDdkParameter),
                        data => data.Name))
                    .Where(t => !string.IsNullOrEmpty(t))
                    .Where((t, i) => i % 2 != 0)
                    .ToArray();
                output = string.Format(@"{0}<tr class='VisualGroup' data-vg-raw-title='{3}'><td style='font-size:16px !important;' colspan={1}><br></td></tr><tr style=""border-width:0px;border-style: none;border: none;""><td colspan={1} style=""border-width:0px;border-style: none;border: none;"">{2}</td></tr><tr class='VisualGroup' data-vg-raw-title='{3}' style='height: 10px;'><td style='font-size:16px !important;' colspan={1}></td></tr>", 
                    additionalTableTag, Colspan, output, HttpUtility.HtmlAttributeEncode(string.Join(((char)7).ToString(), allData)));
            }
            else
            {
                if (AdditionalHtml != null)
                {
                    // When pos1 is -1 the HTML lands at the very start. Because the insert comes
                    // after pos1, pos and pos1 remain valid for the removal below.
                    output = output.Insert(pos1 + 1, AdditionalHtml);
                }
            
                if (!WriteOpenTableTag && pos1 > 0)
                {
                    output = output.Remove(pos, pos1 - pos + 1);
                }
                // Only the last closing table tag is located; it is removed when
                // WriteCloseTableTag is false, so adjacent outputs can share one table.
                pos = output.LastIndexOf("</table");
                if (pos >= 0)
                {
                    pos1 = output.IndexOf(">", pos);
                    if (!WriteCloseTableTag)
                    {
                        output = output.Remove(pos, pos1 - pos + 1);
                    }
                }
            }


            output = AdHocImageStringTemplate.ReplaceTemplate(
                output,
                data => AdHocDataGrid.GenerateAdHocImageReplacement(data, this));

            output = AdHocLinkStringTemplate.ReplaceTemplate(output, data => AdHocDataGrid.GenerateAdHocLinkReplacement(data));

            // Subreports are expanded last, so their HTML is not scanned again by the image or
            // link passes.
            output = AdHocReportStringTemplate.ReplaceTemplate(output, (data) => AdHocDataGrid.GenerateAdHocReportReplacement(data, this));
            writer.Write(output);
        }

        internal AdHocDataGrid(ReportSet reportSet, HtmlReportRendererOptions optionsForEmbedded)
        {
            _reportSet = reportSet;
            WriteOpenTableTag = true;
            WriteCloseTableTag = true;
            embeddedRenderingOptions = optionsForEmbedded;
            _reportsByName = new Hashtable();
            // Wired once per instance, so header items always get a blank DataItem during binding.
            this.ItemDataBound += new DataGridItemEventHandler(ItemRowDataBound);
        }

        public AdHocDataGrid(ReportSet reportSet, bool isExcelRendering, bool isWordRendering) : this(reportSet, new HtmlReportRendererOptions() { IsExcelRenderrer = isExcelRendering, ForWord = isWordRendering }) { }

        /// <summary>
        /// The flag is passed on as isExcelRendering, which turns on the &amp;nbsp; padding after
        /// images; Word rendering stays off.
        /// </summary>
        public AdHocDataGrid(ReportSet reportSet, bool needSpaceFillImageCells) : this(reportSet, needSpaceFillImageCells, false) { }

        protected void ItemRowDataBound(Object sender, DataGridItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Header)
            {
                e.Item.DataItem = "";
            }
        }
    }
}
