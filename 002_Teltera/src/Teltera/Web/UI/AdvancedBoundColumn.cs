/*
 * Grid column whose header cell is built from HTML templates carrying sort controls and data
 * attributes, while body cells use standard BoundColumn behavior. InitializeCell picks the
 * template from showSortButtons, CanBeSorted and the global server-sort setting. It fills the
 * template's slots from the column's fields, including a date format converted by
 * AdvancedSortFormat. A static constructor registers a deleteField server command that removes a
 * field from the current report's detail.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    internal class AdvancedBoundColumn : BoundColumn
    {
        public int SortableRowsCount = -1;
        public SortDirection DefaultDirection;
        public bool CanBeSorted;		
        public bool IsMultilineHeader;
        public string ParentId;
        public bool showSortButtons = true;

        /// <summary>
        /// Header templates share positional slots: {0} header text, {1} SortableRowsCount, {2}
        /// style for the trailing image, {3} sort icon URL, {4} direction name, {5} image base URL,
        /// {7} alt text, {8} sort format, and {9} either FieldGuid or the sort-as-strings flag.
        /// </summary>
        private string SortedHeaderTemplate = "<div width=\"100%\" height=\"100%\"><div class=\"header-sort-handler\" data-sortasstrings=\"{9}\" data-format=\"{8}\" onclick=\"javascript:HORR_SortByColumn(this, {1});\" style='display:block;cursor:pointer; margin-right:0px; margin-left:0px; ' sorted='{4}'><img style='width:4px;height:1px' src='{5}1.gif' />{0}<img src='{3}' style=\"position:relative; margin:0px 0px 0px 3px;\" width='10px' style='{2}' alt='{7}' /></div></div>";
        private string ServerSortedHeaderTemplate = "<div width=\"100%\" height=\"100%\"><div class=\"header-sort-handler\" data-format=\"{8}\" onclick=\"HORR_SortOnServer(this, {1}, '{9}');\" style='display:block;cursor:pointer; margin-right:0px; margin-left:0px; ' sorted='{4}'><img style='width:4px;height:1px' src='{5}1.gif' />{0}<img src='{3}' style=\"position:relative; margin:0px 0px 0px 3px;\" width='10px' style='{2}' alt='{7}' /></div></div>";
        private string HeaderTemplate = "<div width=\"100%\" height=\"100%\"><div style='display:block; margin-right:0px; margin-left:0px;'><img style='width:4px;height:1px' src='{5}1.gif' />{0}<img src='{5}1.gif' style=\"position:relative; margin:0px 0px 0px 3px;\" width='4px' style='{2}' /></div></div>";
        /// <summary>
        /// Used when sort buttons are hidden: only the padded header text, with no images.
        /// </summary>
        private string ClearHeaderTemplate = "<div width=\"100%\" height=\"100%\"><div style='display:block; margin-right:0px; margin-left:0px;padding-left:4px;padding-right:4px;'>{0}</div></div>";
        
        private string _advancedSortFormat;

        /// <summary>
        /// Converts the column's .NET date format into another token style. Standard specifiers
        /// such as "{0:d}" are first expanded to culture patterns. Then y becomes Y, tt becomes a,
        /// TT becomes A, a lone d becomes D and a lone dd becomes DD. Example: "{0:d}" with a
        /// ShortDatePattern of M/d/yyyy gives M/D/YYYY.
        /// </summary>
        public string AdvancedSortFormat 
        {
            get
            {
                var culture = AdHocSettings.Culture.DateTimeFormat; 
                var res = _advancedSortFormat switch
                {                       
                        "{0:d}" => culture.ShortDatePattern,
                        "{0:D}" => culture.LongDatePattern,
                        "{0:t}" => culture.ShortTimePattern,
                        "{0:T}" => culture.LongTimePattern,
                        "{0:f}" => culture.LongDatePattern + " " + culture.ShortTimePattern,
                        "{0:F}" => culture.FullDateTimePattern,
                        "{0:g}" => culture.ShortDatePattern + " " + culture.ShortTimePattern,	
                        "{0:G}" or "{0}" => Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongTimePattern,
                        _ => _advancedSortFormat ?? "",
                };
                // "{0:G}" and "{0}" read the current thread's culture rather than
                // AdHocSettings.Culture; any other string passes through unchanged, and null
                // becomes empty.
                res = res.Replace("y", "Y").Replace("tt", "a").Replace("TT", "A");
                // The lookarounds keep runs of three or more d, such as ddd and dddd, from being
                // changed.
                res = Regex.Replace(res, "(?<![d])d(?!d)", "D");
                return Regex.Replace(res, "(?<![d])dd(?!d)", "DD");
            }
            set { _advancedSortFormat = value; }
        }

        private bool AdditionalDataExsitst;
        private string additionalData;

        /// <summary>
        /// Setting this also records whether the value is non-empty.
        /// </summary>
        public string AdditionalData
        {
            get
            {
                return additionalData;
            }
            set
            {
                additionalData = value;
                AdditionalDataExsitst = !string.IsNullOrEmpty(additionalData);
            }
        }

        public string FieldGuid {get;set;}
        internal bool SortAsStrings;
        public bool IsExcel;

        protected override string FormatDataValue(object dataValue)
        {
            return base.FormatDataValue(dataValue);
        }        
 
        /// <summary>
        /// Only header cells are customized: their content is a single LiteralControl, and the base
        /// header rendering is skipped.
        /// </summary>
        public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
        {
                if (itemType == ListItemType.Header)
                {   
                    var imagesResourceUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
                    var imagePath = AdHocSettings.ImagesPath;                    
                    var tableDataSortOnServerInViewer = AdHocSettings.SortGridOnServerInViewer;

                    string imageUrl = "";
                    string alt = "";
                    var headerControl = showSortButtons ? HeaderTemplate : ClearHeaderTemplate;
                    if (showSortButtons)
                    {
                        // Icon and alt text follow DefaultDirection. With no direction, the
                        // placeholder image comes from ImagesPath when set, otherwise from the
                        // resource URL.
                        if (DefaultDirection == SortDirection.Asc)
                        { 
                            imageUrl = imagesResourceUrl + "image=grid-asc.gif";
                            alt = "Sorted ascending";
                        }
                        else if (DefaultDirection == SortDirection.Desc)
                        {
                        imageUrl = imagesResourceUrl+"image=grid-desc.gif";
                            alt = "Sorted descending";
                        }
                        else
                        {
                            imageUrl = string.IsNullOrEmpty(imagePath) 
                                ? imagesResourceUrl+"image=1.gif" 
                                : imagePath+"1.gif";
                            alt = "Unsorted";
                        }
                        // Sortable columns get a clickable template that sorts on the server or on
                        // the client, depending on SortGridOnServerInViewer; other columns use the
                        // plain header with images.
                        if (CanBeSorted)
                        {
                            headerControl = tableDataSortOnServerInViewer 
                                ? ServerSortedHeaderTemplate 
                                : SortedHeaderTemplate;
                        }
                        else
                        {
                            headerControl = HeaderTemplate;
                        }							
                    }
                    // Headers are wrapped in nobr to keep them on one line, unless multiline
                    // headers are allowed globally or for this column.
                    if(!AdHocSettings.AllowMultilineHeaders && !IsMultilineHeader)
                    {
                        headerControl="<nobr>"+headerControl+"</nobr>"; 
                    }

                    // Slot {2} hides the trailing image when DefaultDirection is None. Slot {9} is
                    // FieldGuid for server sorting, or "1" or "0" from SortAsStrings for client
                    // sorting.
                    LiteralControl lc = new LiteralControl(string.Format(headerControl, 
                        HeaderText, 
                        SortableRowsCount, 
                        (DefaultDirection==SortDirection.None) ? "visibility:hidden" : "visibility:visible",
                        imageUrl, 
                        DefaultDirection.ToString(), 
                         string.IsNullOrEmpty(imagePath) ? imagesResourceUrl+"image=" : imagePath,
                        ParentId,
                        alt,
						AdvancedSortFormat ?? "",
                        tableDataSortOnServerInViewer ? FieldGuid : (SortAsStrings ? "1" : "0")));
                    cell.Controls.Add(lc);
                    return;
                }
                base.InitializeCell(cell, columnIndex, itemType);
        }
        /// <summary>
        /// Runs before the type is first used, so the deleteField command exists only once this
        /// class has been touched.
        /// </summary>
        static AdvancedBoundColumn()
        {
            ResponseServer.SetServerCommand("deleteField", DeleteField);
        }

        /// <summary>
        /// Handles deleteField by removing the first field of the current report's detail whose
        /// Description or ColumnName equals the "field" parameter. A missing or empty parameter, or
        /// no detail report, does nothing.
        /// </summary>
        public static void DeleteField(NameValueCollection param)
        {
            string fieldDesription = param["field"];
            if (fieldDesription == null || fieldDesription == "")
            {
                return;
            }

            Report report = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
            if (report == null)
            {
                return;
            }

            foreach (Field field in report.Fields)
            {
                if (field.Description == fieldDesription || field.ColumnName == fieldDesription)
                {
                    report.Fields.Remove(field);
                    // Leaving the loop right after Remove avoids continuing enumeration over a
                    // collection that has just changed.
                    break;
                }
            }
        }
    }
}
