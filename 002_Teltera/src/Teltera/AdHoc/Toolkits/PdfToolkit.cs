/*
 * Prepares report HTML for PDF printing by inserting page breaks and <thead> sections.
 * ProcessHtmlPageBreaks chooses a path. In reports with visual group rows, each group row starts a
 * fresh ReportTable, with a page break where the row or a page-break marker asks for one. Header
 * rows are closed into thead and a spacer table is appended. Other grid reports without pivot
 * separators go through ProcessGridHeaders, which wraps report header rows in thead.
 * GetPageBreakStyle supplies the CSS for the configured PDF mode, and the replacements search for
 * rows carrying exactly that text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Teltera.AdHoc.Toolkits
{
    internal static class PdfToolkit
    {
        /// <summary>
        /// PhantomJs mode adds display:block before the page-break rule; other modes get the rule
        /// alone.
        /// </summary>
        internal static string GetPageBreakStyle(PdfMode mode)
        {
            switch (mode)
            {
                case PdfMode.PhantomJs:
                    return "display:block;page-break-before:always;";
                default:
                    return "page-break-before:always;";
            }
        }

        internal static string ProcessHtmlPageBreaks(ReportSet reportSet, string html)
        {
            string processedHTML = html;
            // Kept untouched so that any exception in the visual-group rewriting falls back to the
            // original markup.
            string processedHTMLSafe = html;
            // This check is lower-cased and finds group rows in any case, but the replacements
            // below match only the exact casing 'VisualGroup'.
            if (html.ToLower().Contains("<tr class='visualgroup'"))
            {
                try
                {
                    // tmp replaces the start of a group row that already carries the page-break
                    // style. It closes the current table, opens a new one with page-break-before
                    // and a thead, and leaves style=" open, so the row's remaining style text
                    // follows while its own page-break style is dropped.
                    string tmp = "</table><table class=\"ReportTable\" cellspacing=\"0\" name=\"reportTable\" border=\"0\" style=\"border-collapse:collapse;page-break-before:always;\"><thead><tr class='VisualGroup' style=\"";
                    int headerTag = html.IndexOf("<tr class=\"reportheader\">", StringComparison.OrdinalIgnoreCase);
                    if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl) && reportSet.VisualGroupStyle == VisualGroupStyle.FieldValue)
                    {
                        // In this variant the thead is opened only when the report has a header
                        // row.
                        tmp = String.Format("</table><table class=\"ReportTable\" cellspacing=\"0\" name=\"reportTable\" border=\"0\" style=\"border-collapse:collapse;page-break-before:always;\">{0}<tr class='VisualGroup' style=\"", headerTag >= 0 ? "<thead>" : "");
                        // Spacer rows lose the VisualGroup class and their borders, so the
                        // splitting replacements below do not start a new table at them.
                        html = html.Replace("<tr class='VisualGroup' height='10px'><td", "<tr height='10px' style='border:none;'><td style='border:none;' ");
                        html = html.Replace("<tr class='VisualGroup' height='10px'><td", "<tr height='10px' style='border:none;'><td style='border:none;' ");

                        int pageBreakMarkerStart;
                        int searchFrom = 0;
                        string pageBreakStyle = String.Format(" style=\"{0}\"", GetPageBreakStyle(AdHocSettings.PdfPrintMode));

                        // Each page-break marker gives the nearest preceding VisualGroup class
                        // attribute a page-break style attribute.
                        while ((pageBreakMarkerStart = html.IndexOf("<!-- page-break-marker -->", searchFrom, StringComparison.Ordinal)) > -1)
                        {
                            int visualGroupStart = html.LastIndexOf("class='VisualGroup'", pageBreakMarkerStart, StringComparison.Ordinal);
                            visualGroupStart = html.LastIndexOf("class='VisualGroup'", visualGroupStart, StringComparison.Ordinal);

                            StringBuilder sbHTML = new StringBuilder();
                            sbHTML.Append(
                            html.Substring(0, visualGroupStart + "class='VisualGroup'".Length)).Append(
                                pageBreakStyle).Append(
                            html.Substring(visualGroupStart + "class='VisualGroup'".Length));

                            html = sbHTML.ToString();
                            // The style was inserted before the marker, moving the marker right by
                            // pageBreakStyle.Length, so this points just past the marker already
                            // handled.
                            searchFrom = pageBreakMarkerStart + pageBreakStyle.Length + "<!-- page-break-marker -->".Length;
                        }
                        // Markers are removed once their group rows have been styled.
                        html = html.Replace("<!-- page-break-marker -->", "");
                    }
                    html = html.Replace(String.Format("<tr class='VisualGroup' style=\"{0}", GetPageBreakStyle(AdHocSettings.PdfPrintMode)), tmp);
                    // Every remaining group row starts a new full-width table without a page
                    // break. Rows written with two spaces before class are normalised only after
                    // this step, so they are not split.
                    html = html.Replace("<tr class='VisualGroup'", "</table><table class=\"ReportTable\" cellspacing=\"0\" name=\"reportTable\" border=\"0\" style=\"border-collapse:collapse;width:100%;\"><thead><tr class='VisualGroup'");
                    html = html.Replace("<tr  class='VisualGroup'", "<tr class='VisualGroup'");

                    // Pivot separator rows carrying the page-break style start a new borderless
                    // table with a page break and a transparent row background.
                    html = html.Replace(String.Format("<tr class='ReportHeader PivotsPageSeparator' style='{0}'>", GetPageBreakStyle(AdHocSettings.PdfPrintMode)), "</table><table class=\"ReportTable\" cellspacing=\"0\" name=\"reportTable\" border=\"0\" style=\"width:100%;border-collapse:collapse;page-break-before:always;border:none; border-width:0px;\"><tr class='ReportHeader PivotsPageSeparator' style=\"background-color:transparent !important;\">");
                    processedHTML = html;
                    // Each report header row gets </thead> after the first </tr> that is directly
                    // followed by another <tr. The +5 is the length of </tr>.
                    headerTag = html.IndexOf("<tr class=\"reportheader\">", StringComparison.OrdinalIgnoreCase);
                    if (headerTag >= 0)
                        headerTag = html.IndexOf("</tr><tr", headerTag, StringComparison.OrdinalIgnoreCase);
                    else
                        processedHTML = html;
                    while (headerTag >= 0)
                    {
                        if (headerTag >= 0)
                            processedHTML = html.Substring(0, headerTag + 5) + "</thead>" + html.Substring(headerTag + 5);
                        html = processedHTML;
                        // The next search starts at the point just handled, which lies past the
                        // current header's start, so each header is closed once.
                        headerTag = html.IndexOf("<tr class=\"reportheader\">", headerTag, StringComparison.OrdinalIgnoreCase);
                        if (headerTag >= 0)
                            headerTag = html.IndexOf("</tr><tr", headerTag, StringComparison.OrdinalIgnoreCase);
                    }
                    // we hide the below row in CSS to make sure all background has been fulfilled
                    // output report pdf document with last table space at the bottom of page
                    int currReportContentEnd = processedHTML.LastIndexOf(@"<table class=""reporttable""", StringComparison.OrdinalIgnoreCase);
                    if (currReportContentEnd > 0)
                    {
                        // The +8 is the length of </table>; the spacer table is placed right after
                        // the last ReportTable closes.
                        currReportContentEnd = processedHTML.IndexOf(@"</table>", currReportContentEnd, StringComparison.OrdinalIgnoreCase);
                        if (currReportContentEnd > 0)
                            processedHTML = processedHTML.Substring(0, currReportContentEnd + 8) +
                                                @"<table class=""last-table-space""><thead><td>&nbsp;</td></thead><tr><td>&nbsp;</td></tr></table>" + processedHTML.Substring(currReportContentEnd + 8);
                    }
                }
                catch
                {
                    // Any failure discards every change made on this path.
                    processedHTML = processedHTMLSafe;
                }

            }
            else if (!html.Contains("PivotsPageSeparator"))
            {
                // Only grid reports with a _reportsdiv element get thead wrapping. Reports
                // containing PivotsPageSeparator but no visual groups pass through unchanged.
                if (html.IndexOf("_reportsdiv\"", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    processedHTML = ProcessGridHeaders(html);
                }
                else //-- test for pages with graphics and no grop headers
                {
                    processedHTML = html;
                }
            }
            return processedHTML;
        }

        /// <summary>
        /// Finds report header rows and wraps each in &lt;thead&gt;...&lt;/thead&gt;. The html is
        /// returned unchanged when none are found or when rows turn out to be nested. Positions
        /// come from a lower-cased copy, but slices are taken from the original html.
        /// </summary>
        private static string ProcessGridHeaders(string html)
        {
            string lowerCasedHtml = html.ToLowerInvariant();
            // tbldata collects (start, end) spans of header rows, with end just past </tr>. tblend
            // is the search position, moved one character past each row start, or past a header
            // once it is handled.
            List<Tuple<int, int>> tbldata = new List<Tuple<int, int>>();
            int tblend = 0;
            while (tblend >= 0)
            {
                int headeriloc = lowerCasedHtml.IndexOf("<tr ", tblend, StringComparison.Ordinal);
                if (headeriloc < 0)
                    break;
                int headerendiloc = lowerCasedHtml.IndexOf("</tr>", headeriloc, StringComparison.Ordinal);
                if (headerendiloc < 0)
                    break;

                tblend = headeriloc + 1;
                int classphraseindex = lowerCasedHtml.IndexOf("class", headeriloc, StringComparison.Ordinal);
                int stringphraseindex = lowerCasedHtml.IndexOf("reportheader", headeriloc, StringComparison.Ordinal);

                // A row qualifies when class and reportheader both occur before its first </tr>,
                // and no other <tr opens before that </tr>.
                if (classphraseindex < headerendiloc && classphraseindex >= 0 && stringphraseindex < headerendiloc && stringphraseindex >= 0)
                    if (lowerCasedHtml.IndexOf("<tr ", headeriloc + 1, StringComparison.Ordinal) > headerendiloc)
                    {
                        #region -- find last data row, if any has tr tag
                        if (tbldata.Count >= 1)
                        {
                            // lastrowstartat finds the first <tr after the previous header. If it
                            // comes before this header and no <table lies between, the rows are
                            // nested, as with pivots, and the whole report is returned unwrapped.
                            int lastrowstartat = lowerCasedHtml.IndexOf("<tr ", tbldata[tbldata.Count - 1].Item2, StringComparison.Ordinal);
                            // last row has tr tag alredy in it
                            bool test = lastrowstartat >= 0 && lastrowstartat < headeriloc;

                            int nexttbldatastartiloc = lowerCasedHtml.IndexOf("<table ", tbldata[tbldata.Count - 1].Item2, StringComparison.Ordinal);
                            // A <table between the previous header and this one means they head
                            // different tables, so this header gets its own span. With nothing
                            // between them, the two adjacent headers are merged into one span.
                            if (nexttbldatastartiloc >= 0 && nexttbldatastartiloc < headeriloc)
                            {
                                // previous header and table was FILLED, so we mark this one
                                tbldata.Add(new Tuple<int, int>(headeriloc, headerendiloc + 5));
                            }
                            else
                            {
                                // this is the case with "pivot_row" or something, since they have start over <tr> because of nested tables
                                if (test)
                                    return html;

                                // combine headers, since last header was EMPTY
                                tbldata[tbldata.Count - 1] = new Tuple<int, int>(tbldata[tbldata.Count - 1].Item1, headerendiloc + 5);
                            }
                        }
                        else
                        {
                            tbldata.Add(new Tuple<int, int>(headeriloc, headerendiloc + 5));
                        }
                        tblend = headerendiloc + 5;
                        #endregion
                    }
            }
            if (tbldata.Count <= 0)
                return html;
            // A (0,0) sentinel lets the first slice start at position 0. Example: spans (100,150)
            // and (400,460) give html[0..100] + <thead> + html[100..150] + </thead> +
            // html[150..400] + <thead> + html[400..460] + </thead> + html[460..].
            tbldata.Insert(0, new Tuple<int, int>(0, 0));

            // Capacity is set 10% above the input length to leave room for the added tags without
            // regrowing.
            StringBuilder newreport = new StringBuilder((int)(html.Length * 1.1));
            for (int i = 1; i < tbldata.Count; i++)
            {
                newreport.Append(html.Substring(tbldata[i - 1].Item2, tbldata[i].Item1 - tbldata[i - 1].Item2));
                newreport.Append("<thead>");
                newreport.Append(html.Substring(tbldata[i].Item1, tbldata[i].Item2 - tbldata[i].Item1));
                newreport.Append("</thead>");
            }
            newreport.Append(html.Substring(tbldata[tbldata.Count - 1].Item2));

            return newreport.ToString();
        }
        
    }
}
