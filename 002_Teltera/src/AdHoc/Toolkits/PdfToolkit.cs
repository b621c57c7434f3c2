/*
 * Rewrites report HTML so visual group rows and report header rows break pages and repeat headers
 * when the HTML is turned into a PDF. ProcessHtmlPageBreaks first turns 'VisualGroupMulti' rows
 * into plain 'VisualGroup' rows, adding page-break styles when
 * reportSet.PageBreakAfterVisualGroups is set. If group rows exist, it closes the current table
 * before each group row, opens a new ReportTable, wraps report header rows in thead and appends a
 * spacer table after the last report table. Without group rows or a pivot separator,
 * ProcessGridHeaders wraps the header rows that follow the reports div in thead, one table per
 * recursive call.
 */
using System.Text;
using Teltera.AdHoc;

namespace AdHoc.Toolkits
{
  internal class PdfToolkit
  {
    public static string ProcessHtmlPageBreaks(ReportSet reportSet, string html)
    {
      // worked is the value returned, and orig keeps the input so that a block that throws can
      // fall back to it.
      var worked = html;
      var orig = html;

      if (html.Contains("<tr class='VisualGroupMulti'"))
      {
        try
        {
          const string replacement1 = "<tr class='VisualGroup' style=\"page-break-before:always;\"";
          const string findStr1 = "<tr class='VisualGroupMulti'";
          const string validFindStr = "<tr class='VisualGroup'";

          if (reportSet.PageBreakAfterVisualGroups)
          {
            // The first Multi row always gets a page break, whatever comes before it.
            var ixVg1 = html.IndexOf(findStr1);
            html = html.Substring(0, ixVg1) + replacement1 + html.Substring(ixVg1 + findStr1.Length);
            ixVg1 = html.IndexOf(findStr1);
            while (ixVg1 > 0)
            {
              // If the nearest preceding <tr> is itself a VisualGroup row, both indexes match and
              // this row stays on the same page as that row, so stacked group levels are not
              // split. Any other preceding row gives this one a break.
              var ixTr = html.LastIndexOf("<tr", ixVg1);
              var prevTrIxVg = html.LastIndexOf(validFindStr, ixVg1);
              if (ixTr != prevTrIxVg)
              {
                html = html.Substring(0, ixVg1) + replacement1 + html.Substring(ixVg1 + findStr1.Length);
              }
              else
              {
                html = html.Substring(0, ixVg1) + validFindStr + html.Substring(ixVg1 + findStr1.Length);
              }
              // The search restarts at ixVg1 because the rewritten text there no longer matches
              // findStr1.
              ixVg1 = html.IndexOf(findStr1, ixVg1);
            }
          }
          else
            html = html.Replace(findStr1, validFindStr);
        }
        catch
        {
          worked = orig;
        }
      }

      // Lower-casing makes this check case-insensitive, unlike the replacements further down.
      if (html.ToLower().Contains("<tr class='visualgroup'"))
      {
        try
        {
          // replacementPB ends inside an open style attribute, so the rest of the original row's
          // style text continues it and the page break moves from the row onto the new table.
          var replacementPB = "</table><table class=\"ReportTable\" cellspacing=\"0\" name=\"reportTable\" border=\"0\" style=\"border-collapse:collapse;page-break-before:always;\"><thead><tr class='VisualGroup' style=\"";
          var replacement = "</table><table class=\"ReportTable\" cellspacing=\"0\" name=\"reportTable\" border=\"0\" style=\"width:100%;border-collapse:collapse;\"><thead><tr class='VisualGroup'";
          // At this point ixThead only decides whether the field-value replacement includes
          // <thead>.
          var ixThead = html.ToLower().IndexOf("<tr class=\"reportheader\">");

          if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl) && reportSet.VisualGroupStyle == VisualGroupStyle.FieldValue)
          {
            replacementPB = string.Format("</table><table class=\"ReportTable fvVgTable\" cellspacing=\"0\" name=\"reportTable\" border=\"0\" style=\"border-collapse:collapse;border-width: 0px;border-style: none;border: none; {0}\">{1}<tr class='VisualGroup fvVgRow' style=\"",
              (reportSet.PageBreakAfterVisualGroups ? "page-break-before:always;" : ""),
              (ixThead >= 0 ? "<thead>" : ""));
            html = html.Replace("<tr class='VisualGroup' height='10px'><td", "<tr height='10px' style='border:none;'><td style='border:none;' ");
            html = html.Replace("<tr class='VisualGroup' height='10px'><td", "<tr height='10px' style='border:none;'><td style='border:none;' ");
            // When groups do not each start a page, only the groups before a page-break-marker
            // comment get a break: the nearest preceding class='VisualGroup' receives the style.
            if (!reportSet.PageBreakAfterVisualGroups)
            {
              var lastIx = 0;
              var pageBreakStr = "<!-- page-break-marker -->";
              var visualGroupStr = "class='VisualGroup'";
              var replacementStr = " style=\"page-break-before:always;\"";
              while ((ixThead = html.IndexOf(pageBreakStr, lastIx)) > -1)
              {
                var ix = html.LastIndexOf(visualGroupStr, ixThead);
                var sb = new StringBuilder();
                sb.Append(html.Substring(0, ix + visualGroupStr.Length))
                  .Append(replacementStr)
                  .Append(html.Substring(ix + visualGroupStr.Length));
                html = sb.ToString();
                // lastIx moves past the marker, adding the inserted style length because the
                // marker has shifted right by that much.
                lastIx = ixThead + replacementStr.Length + pageBreakStr.Length;
              }
            }

            html = html.Replace("<!-- page-break-marker -->", "");
          }
          // This must run before the next line, because that line's pattern is a prefix of this
          // one and would otherwise replace these rows without their page break.
          html = html.Replace("<tr class='VisualGroup' style=\"page-break-before:always;", replacementPB);
          html = html.Replace("<tr class='VisualGroup'", replacement);
          worked = html;

          ixThead = html.ToLower().IndexOf("<tr class=\"reportheader\">");
          if (ixThead >= 0)
          {
            ixThead = html.ToLower().IndexOf("</tr><tr", ixThead);
          }
          else
          {
            worked = html;
          }
          while (ixThead >= 0)
          {
            if (ixThead >= 0)
            {
              // The offset 5 is the length of "</tr>", so </thead> goes right after the header row
              // and before the following <tr>.
              worked = html.Substring(0, ixThead + 5) + "</thead>" + html.Substring(ixThead + 5);
            }
            html = worked;
            // The search resumes from the same index to find the next table's header row.
            ixThead = html.ToLower().IndexOf("<tr class=\"reportheader\">", ixThead);
            if (ixThead >= 0)
            {
              ixThead = html.ToLower().IndexOf("</tr><tr", ixThead);
            }
          }

          var ix1 = worked.ToLower().LastIndexOf("<table class=\"reporttable\"");
          if (ix1 > 0)
          {
            ix1 = worked.ToLower().IndexOf("</table>", ix1);
            if (ix1 > 0)
            {
              // The offset 8 is the length of "</table>". The spacer table goes right after the
              // closing tag of the last report table.
              worked = worked.Substring(0, ix1 + 8)
                + "<table class=\"last-table-space\"><thead><td>&nbsp;</td></thead><tr><td>&nbsp;</td></tr></table>"
                + worked.Substring(ix1 + 8);
            }
          }
        }
        catch
        {
          worked = orig;
        }
      }
      else if (!html.Contains("PivotsPageSeparator"))
      {
        // Grid header handling starts at the reports div, so header rows before it are left alone.
        var ixReports = html.ToLower().IndexOf("_reportsdiv\"");
        if (ixReports >= 0)
          worked = ProcessGridHeaders(html, ixReports);
        else
          worked = html;
      }
      return worked;
    }

    /// <summary>
    /// Inserts &lt;thead&gt; before the first report header row at or after startIndex, extends it
    /// over the following header rows of the same table, closes it after the last one, then
    /// recurses past that point for the next table. Returns the HTML unchanged when no header row
    /// remains.
    /// </summary>
    private static string ProcessGridHeaders(string html, int startIndex)
    {
      var ixThead = html.ToLower().IndexOf("<tr class=\"reportheader\"", startIndex);
      if (ixThead < 0)
        return html;

      var locHtml = html.Substring(0, ixThead) + "<thead>" + html.Substring(ixThead);
      ixThead = locHtml.ToLower().IndexOf("<thead>", ixThead);
      var ixTable = locHtml.ToLower().IndexOf("</table>", ixThead);
      var ix = -1;
      while (ixThead >= 0)
      {
        ix = locHtml.ToLower().IndexOf("</tr>", ixThead);
        if (ix >= 0)
          ixThead = locHtml.ToLower().IndexOf("<tr class=\"reportheader\"", ix, ixTable - ix);
        else
          ixThead = -1;
      }
      if (ix >= 0)
      {
        locHtml = locHtml.Substring(0, ix + 5) + "</thead>" + locHtml.Substring(ix + 5);
        return ProcessGridHeaders(locHtml, ix + 8);
      }

      return locHtml;
    }
  }
}
