/*
 * Parses the print request, a JSON object of string values, into typed settings. It reads the keys
 * type, id, view_id, the five page measures, size_type and headers_printing_type; a missing key
 * makes the dictionary indexer throw KeyNotFoundException. Each measure is parsed with the
 * invariant culture and must be greater than zero, otherwise an ArgumentException names the bad
 * setting. All values are fixed once the constructor finishes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

namespace Aras.Cmf.Publishing.Xps.Model.GlobalModel
{
    /// <summary>
    /// This class contains parsed input parameters and stores them.
    /// </summary>
    internal class IncomeData
    {
        /// <summary>
        /// Plain readonly fields back the measure properties because double.TryParse needs an out
        /// target, and a property cannot be one.
        /// </summary>
        private readonly double pageWidth;
        private readonly double pageHeight;
        private readonly double pagePadding;
        private readonly double outerBorderWidth;
        private readonly double innerBorderWidth;

        internal string LinkedItemType { get; }

        internal string Id { get; }

        internal string ViewId { get; }

        internal double PageWidth { get { return pageWidth; } }

        internal double PageHeight { get { return pageHeight; } }

        internal double PagePadding { get { return pagePadding; } }

        internal double OuterBorderWidth { get { return outerBorderWidth; } }

        internal double InnerBorderWidth { get { return innerBorderWidth; } }

        internal SizeType SizeType { get; }

        internal HeaderPrintingType HeaderPrintingType { get; }

        internal IncomeData(string userData)
        {
            var userDataList = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(userData);

            this.LinkedItemType = userDataList["type"];
            this.Id = userDataList["id"];
            this.ViewId = userDataList["view_id"];

            // The invariant culture makes a period the decimal separator on any machine, so "8.5"
            // gives 8.5. Zero, negative numbers and unparseable text all fail the same check.
            if (!double.TryParse(userDataList["page_width"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.pageWidth) ||
                this.pageWidth <= 0)
            {
                throw new ArgumentException("Page width is invalid.");
            }

            if (!double.TryParse(userDataList["page_height"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.pageHeight) ||
                this.pageHeight <= 0)
            {
                throw new ArgumentException("Page height is invalid.");
            }

            if (!double.TryParse(userDataList["page_padding"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.pagePadding) ||
                this.pagePadding <= 0)
            {
                throw new ArgumentException("Page paddings are invalid.");
            }

            if (!double.TryParse(userDataList["outer_border_width"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.outerBorderWidth) ||
                this.outerBorderWidth <= 0)
            {
                throw new ArgumentException("Page outer border width is invalid.");
            }

            if (!double.TryParse(userDataList["inner_border_width"], NumberStyles.Any, CultureInfo.InvariantCulture, out this.innerBorderWidth) ||
                this.innerBorderWidth <= 0)
            {
                throw new ArgumentException("Page inner border width is invalid.");
            }

            // Only the exact, case-sensitive value "dots" selects dots; anything else, including
            // "Dots", means inches.
            this.SizeType = string.Equals(userDataList["size_type"], "dots") ? SizeType.Dots : SizeType.Inches;
            // Likewise, only the exact value "per_page" repeats headers on each page; any other
            // value prints them once.
            this.HeaderPrintingType = string.Equals(userDataList["headers_printing_type"], "per_page") ? HeaderPrintingType.ForEachPage : HeaderPrintingType.Single;
        }
    }
}
