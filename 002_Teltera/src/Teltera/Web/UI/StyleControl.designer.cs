#pragma warning disable 1591

namespace Teltera.Web.UI {
    /// <summary>
    /// Web server control that edits the style settings of the current report set.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class StyleControl: ReportSetEditorBaseControl {
        private object fieldValueColumnPairs;
        private object visualGroupStyle;
        private object itemsPerPage;
        private object landscapePrinting;
        private object fieldValueDetail;
        private object fieldValueSummary;
        private object _pivotsPerPage;
        private object splitAllColumns;
        private object pageBreakOnSplit;
        private object allFieldHeadersBold;
        private object allFieldHeadersItalic;
        private object showPageNumberInPdf;
        private object showDateTime;
        private object usePaginationInWebView;
        private object addBookmarkForVisualGroup;
        private object showVisualGroupLabels;
        private object pageBreakAfterVisualGroups;
        private object removeCsvHeaders;
        private object minimizeGW;
        private object enableResponsiveGrid;
        private string customCss;
        private string _templateHtml;
        private string columnsWidth;

        /// <summary>
        /// When true, the settings are wrapped in a table and split into two columns.
        /// </summary>
        public bool BreakeInTheMiddle;

        /// <summary>
        /// Gets or sets the value specifying how many fields should be shown per row in the summary report when using Field Value Style.
        /// </summary>
        public int FieldValueColumnPairs
        {
            get
            {
                if (fieldValueColumnPairs == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_FieldValueColumnPairs");

                    fieldValueColumnPairs = (value == null) ? Teltera.AdHoc.AdHocContext.CurrentReportSet.FieldValueColumnPairs : int.Parse(value);
                }

                return (int) fieldValueColumnPairs;
            }
            set
            {
                fieldValueColumnPairs = value;
            }
        }
        /// <summary>
        /// Gets or sets the visual group style.
        /// </summary>
        /// <value>The visual group style.</value>
        public Teltera.AdHoc.VisualGroupStyle VisualGroupStyle
        {
            get
            {
                if (visualGroupStyle == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_VisualGroupStyle");

                    if (value == null)
                        visualGroupStyle = Teltera.AdHoc.VisualGroupStyle.FieldValue;
                    else if (value == null)
                        visualGroupStyle = Teltera.AdHoc.AdHocContext.CurrentReportSet.VisualGroupStyle;
                    else
                        visualGroupStyle = (Teltera.AdHoc.VisualGroupStyle) System.Enum.Parse(typeof(Teltera.AdHoc.VisualGroupStyle), value);
                }
                return (Teltera.AdHoc.VisualGroupStyle) visualGroupStyle;
            }
            set
            {
                visualGroupStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets the value specifying whether or not to show the detail report in the Field Value Style.
        /// </summary>
        public bool FieldValueDetail
        {
            get
            {
                if (fieldValueDetail == null)
                {
                    System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
                    string param = request.Params.Get(ClientID + "_FieldValueDetails");
                    fieldValueDetail = param != null;
                }

                return (bool) fieldValueDetail;
            }
            set
            {
                fieldValueDetail = value;
            }
        }

        /// <summary>
        /// Gets or sets the value specifying whether or not to show the summary report in the Field Value Style.
        /// </summary>
        public bool FieldValueSummary
        {
            get
            {
                if(fieldValueSummary == null)
                {
                    System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
                    string param = request.Params.Get(ClientID + "_FieldValueSummary");
                    fieldValueSummary = param != null;
                }
                return (bool)fieldValueSummary;
            }
            set
            {
                fieldValueSummary = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the value specifying the number of items to show per page.
        /// </summary>
        public int ItemsPerPage
        {
            get
            {
                if (itemsPerPage == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_ItemsPerPage");
                    if (value == null)
                        itemsPerPage = Teltera.AdHoc.AdHocContext.CurrentReportSet.ItemsPerPage;
                    else
                    {
                        int itemsPerPageValue;

                        try
                        {
                            itemsPerPageValue = int.Parse(value);
                        }
                        catch
                        {
                            itemsPerPageValue = Teltera.AdHoc.AdHocContext.CurrentReportSet.ItemsPerPage;
                        }
                        if (itemsPerPageValue <= 0)
                            itemsPerPageValue = Teltera.AdHoc.AdHocContext.CurrentReportSet.ItemsPerPage;
                        itemsPerPage = itemsPerPageValue;
                    }
                }

                return (int) itemsPerPage;
            }
            set
            {
                itemsPerPage = value;
            }
        }
        /// <summary>
        /// Gets or sets the number of columns in each pivot group.
        /// </summary>
        public int PivotsPerPage
        {
            get
            {
                if (_pivotsPerPage == null)
                {
                    string param = System.Web.HttpContext.Current.Request.Params.Get(ClientID + "_ExtraColumnCount");
                    int paramInt = 0;
                    if (!string.IsNullOrEmpty(param) && int.TryParse(param, out paramInt))
                        _pivotsPerPage = paramInt;
                    else
                        _pivotsPerPage = 0;
                }

                return (int)_pivotsPerPage;
            }
            set
            {
                _pivotsPerPage = value;
            }
        }

        /// <summary>
        /// Gets the value specifying whether or not to show each column on a separate page.
        /// </summary>
        public bool SplitAllColumns
        {
            get
            {
                if (splitAllColumns == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_SplitAllColumns");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            splitAllColumns = Teltera.AdHoc.AdHocContext.CurrentReportSet.SplitAllColumns;
                        else
                            splitAllColumns = false;
                    }
                    else if (value == "on")
                        splitAllColumns = true;
                    else
                        splitAllColumns = false;
                }

                return (bool) splitAllColumns;
            }
            set
            {
                splitAllColumns = value;
            }
        }

        /// <summary>
        /// Gets the value specifying whether or not to page break when using SplitAllColumns.
        /// </summary>
        public bool PageBreakOnSplit
        {
            get
            {
                if (pageBreakOnSplit == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_PageBreakOnSplit");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            pageBreakOnSplit = Teltera.AdHoc.AdHocContext.CurrentReportSet.PageBreakOnSplit;
                        else
                            pageBreakOnSplit = false;
                    }
                    else if (value == "on")
                        pageBreakOnSplit = true;
                    else
                        pageBreakOnSplit = false;
                }

                return (bool)pageBreakOnSplit;
            }
            set
            {
                pageBreakOnSplit = value;
            }
        }

        /// <summary>
        /// Gets the value specifying whether or not to print in landscape orientation.
        /// </summary>
        public bool LandscapePrinting
        {
            get
            {
                if (landscapePrinting != null)
                    return (bool) landscapePrinting;

                string value = Page.Request.Params.Get(ClientID + "_LandscapePrinting");

                if (value == null)
                {
                    if (! Teltera.AdHoc.Utility.PageIsPostBack(Page))
                        landscapePrinting = Teltera.AdHoc.AdHocContext.CurrentReportSet.LandscapePrinting;
                    else
                        landscapePrinting = false;
                }
                else if (value == "on")
                    landscapePrinting = true;
                else
                    landscapePrinting = false;

                return (bool) landscapePrinting;
            }
            set
            {
                landscapePrinting = value;
            }
        }

        /// <summary>
        /// Gets the value specifying whether or not to show all field headers bold.
        /// </summary>
        public bool AllFieldHeadersBold
        {
            get
            {
                if (allFieldHeadersBold == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_AllFieldHeadersBold");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            allFieldHeadersBold = Teltera.AdHoc.AdHocContext.CurrentReportSet.AllFieldHeadersBold;
                        else
                            allFieldHeadersBold = false;
                    }
                    else if (value == "on")
                        allFieldHeadersBold = true;
                    else
                        allFieldHeadersBold = false;
                }

                return (bool) allFieldHeadersBold;
            }
            set
            {
                allFieldHeadersBold = value;
            }
        }


        /// <summary>
        /// Gets the value specifying whether or not to show all field headers italic.
        /// </summary>
        public bool AllFieldHeadersItalic
        {
            get
            {
                if (allFieldHeadersItalic == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_AllFieldHeadersItalic");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            allFieldHeadersItalic = Teltera.AdHoc.AdHocContext.CurrentReportSet.AllFieldHeadersItalic;
                        else
                            allFieldHeadersItalic = false;
                    }
                    else if (value == "on")
                        allFieldHeadersItalic = true;
                    else
                        allFieldHeadersItalic = false;
                }

                return (bool) allFieldHeadersItalic;
            }
            set
            {
                allFieldHeadersItalic = value;
            }
        }

        /// <summary>
        /// Gets the value specifying whether or not to show page number.
        /// </summary>
        public bool ShowPageNumberInPdf
        {
            get
            {
                if(showPageNumberInPdf == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_ShowPageNumberInPdf");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            showPageNumberInPdf = Teltera.AdHoc.AdHocContext.CurrentReportSet.ShowPageNumber;
                        else
                            showPageNumberInPdf = false;
                    }
                    else if (value == "on")
                        showPageNumberInPdf = true;
                    else
                        showPageNumberInPdf = false;
                }

                return (bool) showPageNumberInPdf;
            }
            set
            {
                showPageNumberInPdf = value;
            }
        }

        /// <summary>
        /// Gets the value specifying whether or not to show date/time.
        /// </summary>
        public bool ShowDateTime
        {
            get
            {
                if (showDateTime == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_ShowDateTime");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            showDateTime = Teltera.AdHoc.AdHocContext.CurrentReportSet.ShowDateTime;
                        else
                            showDateTime = false;
                    }
                    else if (value == "on")
                        showDateTime = true;
                    else
                        showDateTime = false;
                }

                return (bool)showDateTime;
            }
            set
            {
                showDateTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the value specifying whether or not to use Pagination in Web View.
        /// </summary>
        public bool UsePaginationInWebView
        {
            get
            {
                if (usePaginationInWebView == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_UsePaginationInWebView");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            usePaginationInWebView = Teltera.AdHoc.AdHocContext.CurrentReportSet.UsePaginationInWebView;
                        else
                            usePaginationInWebView = false;
                    }
                    else if (value == "on")
                        usePaginationInWebView = true;
                    else
                        usePaginationInWebView = false;
                }

                return (bool)usePaginationInWebView;
            }
            set
            {
                usePaginationInWebView = value;
            }
        }

        /// <summary>
        /// Gets or sets the value specifying whether or not to add a bookmark for Visual Group Report.
        /// </summary>
        public bool AddBookmarkForVisualGroup
        {
            get
            {
                if (addBookmarkForVisualGroup == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_AddBookmarkForVisualGroup");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            addBookmarkForVisualGroup = Teltera.AdHoc.AdHocContext.CurrentReportSet.AddBookmarkForVisualGroup;
                        else
                            addBookmarkForVisualGroup = false;
                    }
                    else if (value == "on")
                        addBookmarkForVisualGroup = true;
                    else
                        addBookmarkForVisualGroup = false;
                }

                return (bool)addBookmarkForVisualGroup;
            }
            set
            {
                addBookmarkForVisualGroup = value;
            }
        }

        /// <summary>
        /// Gets or sets the value specifying whether or not to show the labels in the Visual Group style.
        /// </summary>
        [System.Obsolete("Use the visual group style dropdown to set whether labels are shown")]
        public bool ShowVisualGroupLabels
        {
            get
            {
                if (showVisualGroupLabels == null)
                {
                    System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
                    string param = request.Params.Get(ClientID + "_ShowVisualGroupLabels");
                    showVisualGroupLabels = param != null;
                }
                return (bool)showVisualGroupLabels;
            }
            set
            {
                showVisualGroupLabels = value;
            }
        }

        /// <summary>
        /// Gets the value specifying whether or not to page break after each visual group.
        /// </summary>
        public bool PageBreakAfterVisualGroups
        {
            get
            {
                if (pageBreakAfterVisualGroups == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_PageBreakAfterVisualGroups");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            pageBreakAfterVisualGroups = Teltera.AdHoc.AdHocContext.CurrentReportSet.PageBreakAfterVisualGroups;
                        else
                            pageBreakAfterVisualGroups = false;
                    }
                    else if (value == "on")
                        pageBreakAfterVisualGroups = true;
                    else
                        pageBreakAfterVisualGroups = false;
                }

                return (bool)pageBreakAfterVisualGroups;
            }
            set
            {
                pageBreakAfterVisualGroups = value;
            }
        }

        /// <summary>
        /// Gets the value specifying whether or not to remove column headers from CSV reports.
        /// </summary>
        public bool RemoveCsvHeaders
        {
            get
            {
                if (removeCsvHeaders == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_RemoveCsvHeaders");
                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            removeCsvHeaders = Teltera.AdHoc.AdHocContext.CurrentReportSet.RemoveCsvHeaders;
                        else
                            removeCsvHeaders = false;
                    }
                    else if (value == "on")
                        removeCsvHeaders = true;
                    else
                        removeCsvHeaders = false;
                }

                return (bool)removeCsvHeaders;
            }
            set
            {
                removeCsvHeaders = value;
            }
        }

        /// <summary>
        /// Gets the order of the reports.
        /// </summary>
        public System.Collections.Specialized.StringCollection Items
        {
            get
            {
                return (System.Collections.Specialized.StringCollection)InternalItems;
            }
            set
            {
                InternalItems = value;
            }
        }

        /// <summary>
        /// Gets or sets minimizing widths grids.
        /// </summary>
        public bool MinimizeGridWidth
        {
            get
            {
                if (minimizeGW == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_MGW_ID");

                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            minimizeGW = Teltera.AdHoc.AdHocContext.CurrentReportSet.MinimizeGridWidth;
                        else
                            minimizeGW = false;
                    }
                    else if (value == "on")
                        minimizeGW = true;
                    else
                        minimizeGW = false;
                }
                return (bool) minimizeGW;
            }
            set
            {
                minimizeGW = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the responsive grid is enabled.
        /// </summary>
        public bool EnableResponsiveGrid
        {
            get
            {
                if (enableResponsiveGrid == null)
                {
                    string value = Page.Request.Params.Get(ClientID + "_EnableRG");

                    if (value == null)
                    {
                        if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                            enableResponsiveGrid = Teltera.AdHoc.AdHocContext.CurrentReportSet.EnableResponsiveGrid;
                        else
                            enableResponsiveGrid = false;
                    }
                    else if (value == "on")
                        enableResponsiveGrid = true;
                    else
                        enableResponsiveGrid = false;
                }
                return (bool) enableResponsiveGrid;
            }
            set
            {
                enableResponsiveGrid = value;
            }
        }

        private System.Web.UI.WebControls.DropDownList borderColorList = new System.Web.UI.WebControls.DropDownList();
        private System.Web.UI.WebControls.DropDownList headerColorList = new System.Web.UI.WebControls.DropDownList();
        private System.Web.UI.WebControls.DropDownList headerForegroundColorList = new System.Web.UI.WebControls.DropDownList();
        private System.Web.UI.WebControls.DropDownList itemColorList = new System.Web.UI.WebControls.DropDownList();
        private System.Web.UI.WebControls.DropDownList itemForegroundColorList = new System.Web.UI.WebControls.DropDownList();
        private System.Web.UI.WebControls.DropDownList alternatingItemColorList = new System.Web.UI.WebControls.DropDownList();
        private System.Web.UI.HtmlControls.HtmlTable table = new System.Web.UI.HtmlControls.HtmlTable();
        private System.Web.UI.WebControls.RadioButtonList buttons = new System.Web.UI.WebControls.RadioButtonList();

        /// <summary>
        /// If this value is true then Reports order and Order buttons will be shown otherwise this section will be hidden.
        /// </summary>
        private bool showReportsOrder = true;
        
        /// <summary>
        /// Gets or sets the visibility for Reports order section.
        /// </summary>
        public bool ShowReportsOrder
        {
            get
            {
                return showReportsOrder;
            }
            set
            {
                showReportsOrder = value;
            }
        }

        /// <summary>
        /// Gets or sets the css content.
        /// </summary>
        public string CustomCss
        {
            get
            {
                if (customCss == null)
                {
                    System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
                    string customCssFromRequest = request.Params.Get(ClientID + "_CustomCss");
                    customCss = customCssFromRequest;
                }

                return customCss;
            }

            set
            {
                customCss = value;
            }
        }


        /// <summary>
        /// Gets or sets the template html.
        /// </summary>
        public string TemplateHtml
        {
            get
            {
                if (_templateHtml == null)
                {
                    string param = Page.Request.Params.Get("form_data_hidden_area");
                    if(! string.IsNullOrEmpty(param))
                    {
                        param = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(param));
                    }
                    if (param != null && string.IsNullOrEmpty(
                        param.ToLower().Replace("<p>", "").Replace("</p>", "").Replace("&nbsp;", "").Trim(new char[]{'\r', '\n', ' ', '\t' })
                        )) param = "";

                    _templateHtml = param == null ? "" : param;
                }

                return _templateHtml;
            }

            set
            {
                _templateHtml = value;
            }
        }

        /// <summary>
        /// Gets or sets the width for grid columns.
        /// </summary>
        public string ColumnsWidth
        {
            get
            {
                if (columnsWidth == null)
                {
                    System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
                    string customColumnsWidthFromRequest = request.Params.Get(ClientID + "_columnsWidth");
                    columnsWidth = customColumnsWidthFromRequest;
                }

                return columnsWidth;
            }

            set
            {
                columnsWidth = value;
            }
        }

        /// <summary>
        /// Loads the report colors from the request and builds the child controls.
        /// </summary>
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);

            if (Teltera.AdHoc.AdHocSettings.ShowReportColor)
            {
                Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.BorderColor.LoadFromRequest(this.ClientID + "_BorderColorList");
                Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.HeaderColor.LoadFromRequest(this.ClientID + "_HeaderColorList");
                Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.HeaderForegroundColor.LoadFromRequest(this.ClientID + "_HeaderForegroundColorList");
                Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.ItemColor.LoadFromRequest(this.ClientID + "_ItemColorList");
                Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.ItemForegroundColor.LoadFromRequest(this.ClientID + "_ItemForegroundColorList");
                Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.AlternatingItemColor.LoadFromRequest(this.ClientID + "_AlternatingItemColorList");
            }

            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            UpdateControlState();

            Teltera.AdHoc.Utility.RegisterResponseServerScript("StyleControl");

            if (Teltera.AdHoc.AdHocSettings.ShowReportColor)
            {
                table = new System.Web.UI.HtmlControls.HtmlTable();
                table.CellPadding = 0;
                table.Style["border-collapse"] = "collapse";
                this.Controls.Add(table);

                FillColors(borderColorList, Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.BorderColor, "BorderColorList");
                FillColors(headerColorList, Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.HeaderColor, "HeaderColorList");
                FillColors(headerForegroundColorList, Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.HeaderForegroundColor, "HeaderForegroundColorList");
                FillColors(itemColorList, Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.ItemColor, "ItemColorList");
                FillColors(itemForegroundColorList, Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.ItemForegroundColor, "ItemForegroundColorList");
                FillColors(alternatingItemColorList, Teltera.AdHoc.AdHocContext.CurrentReportSet.Style.Colors.AlternatingItemColor, "AlternatingItemColorList");

                System.Web.UI.HtmlControls.HtmlTableRow row;
                System.Web.UI.HtmlControls.HtmlTableCell cell;

                string onChange = "javascript:STC_ColorItemChanged();";
                string onMouseOver = "javascript:STC_ColorItemMouseOver(this);";

                table.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                cell.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["BorderColor"]));
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                cell.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["HeaderColor"]));
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                cell.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["HeaderForegroundColor"]));
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                table.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.Style["padding-right"] = "3px";
                cell.Width = "200";

                cell.Controls.Add
                    (
                        CreateSelect
                        (
                            "BorderColorList",
                            -1,
                            borderColorList.SelectedValue,
                            onChange,
                            "",
                            borderColorList.SelectedItem.Text,
                            string.Format("DefaultValue='{0}' DefaultText='{1}' onMouseOver='{2}'",
                                borderColorList.Attributes["DefaultValue"],
                                borderColorList.Attributes["DefaultText"],
                                onMouseOver),
                            true
                        )
                    );

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.Style["padding-right"] = "3px";
                cell.Width = "200";
                cell.Controls.Add
                    (
                        CreateSelect
                        (
                            "HeaderColorList", 
                            -1, 
                            headerColorList.SelectedValue, 
                            onChange, 
                            "", 
                            headerColorList.SelectedItem.Text,
                            string.Format("DefaultValue='{0}' DefaultText='{1}' onMouseOver='{2}'",
                                headerColorList.Attributes["DefaultValue"],
                                headerColorList.Attributes["DefaultText"],
                                onMouseOver),
                            true
                        )
                    );

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.Style["padding-right"] = "3px";
                cell.Width = "200";

                cell.Controls.Add
                    (
                        CreateSelect
                        (
                            "HeaderForegroundColorList",
                            -1,
                            headerForegroundColorList.SelectedValue,
                            onChange,
                            "",
                            headerForegroundColorList.SelectedItem.Text,
                            string.Format("DefaultValue='{0}' DefaultText='{1}' onMouseOver='{2}'",
                                headerForegroundColorList.Attributes["DefaultValue"],
                                headerForegroundColorList.Attributes["DefaultText"],
                                onMouseOver),
                            true
                        )
                    );

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.Style["padding-right"] = "3px";


                table.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                cell.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["ItemColor"]));
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                cell.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["ItemForegroundColor"]));
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                cell.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["AlternatingItemColor"]));
                table.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.Controls.Add
                    (
                        CreateSelect
                        (
                            "ItemColorList", 
                            -1, 
                            itemColorList.SelectedValue, 
                            onChange, 
                            "", 
                            itemColorList.SelectedItem.Text,
                            string.Format("DefaultValue='{0}' DefaultText='{1}' onMouseOver='{2}'",
                                itemColorList.Attributes["DefaultValue"],
                                itemColorList.Attributes["DefaultText"],
                                onMouseOver),
                            true
                        )
                    );

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.Style["padding-right"] = "3px";
                cell.Controls.Add
                    (
                        CreateSelect(
                            "ItemForegroundColorList",
                            -1,
                            itemForegroundColorList.SelectedValue,
                            onChange,
                            "",
                            itemForegroundColorList.SelectedItem.Text,
                            string.Format("DefaultValue='{0}' DefaultText='{1}' onMouseOver='{2}'",
                                itemForegroundColorList.Attributes["DefaultValue"],
                                itemForegroundColorList.Attributes["DefaultText"],
                                onMouseOver),
                            true
                        )
                    );

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.Style["padding-right"] = "3px";
                cell.Controls.Add
                    (
                        CreateSelect
                        (
                            "AlternatingItemColorList",
                            -1,
                            alternatingItemColorList.SelectedValue,
                            onChange,
                            "",
                            alternatingItemColorList.SelectedItem.Text,
                            string.Format("DefaultValue='{0}' DefaultText='{1}' onMouseOver='{2}'",
                                alternatingItemColorList.Attributes["DefaultValue"],
                                alternatingItemColorList.Attributes["DefaultText"],
                                onMouseOver),
                            true
                        )
                    );
                this.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
                const string buttonTemplate =
                    "<input type=\"button\" style=\"display:block; background-color: LightGray; border: 1px solid DarkGray;\" onclick=\"javascript:STC_SetDefault()\" value=\"{0}\" />";
                string reportseterror = string.Format(buttonTemplate, Teltera.AdHoc.ManagedResources.Instance["SetDefault"]);

                this.Controls.Add(new System.Web.UI.LiteralControl(reportseterror));
                this.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
                this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["SampleGrid"]));
                table = new System.Web.UI.HtmlControls.HtmlTable();
                table.ID = this.ID + "_SampleTable";
                table.Attributes["class"] = "ReportTable";
                this.Controls.Add(table);

                table.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());
                row.Attributes["class"] = "ReportHeader";
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                cell.InnerText = Teltera.AdHoc.ManagedResources.Instance["Number"];
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());

                cell.InnerText = Teltera.AdHoc.ManagedResources.Instance["Letter"];
                table.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());

                row.Attributes["class"] = "ReportItem";
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.InnerText = "1";

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.InnerText = "A";

                table.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());
                row.Attributes["class"] = "AlternatingItem";

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.InnerText = "2";

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.InnerText = "B";


            }

            this.Controls.Add(new System.Web.UI.LiteralControl("<br>CSS:<br>"));
            this.Controls.Add
            (
                CreateTextArea
                (
                    "customCss",
                    -1,
                    Teltera.AdHoc.AdHocContext.CurrentReportSet.CustomCss, 
                    "",
                    "max-width:600px;overflow:auto;overflow-x:auto;overflow-y:auto;",
                    9, 
                    18
                )
            );

            if (BreakeInTheMiddle)
            {
                this.Controls.Add(new System.Web.UI.LiteralControl(@"<table><tbody><tr><td>"));
            }
            this.Controls.Add(new System.Web.UI.LiteralControl(@"<br>"));
            this.Controls.Add(CreateCheckbox("LandscapePrinting", LandscapePrinting, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["LandscapePrinting"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("ShowPageNumberInPdf", ShowPageNumberInPdf, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["ShowPageNumber"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("ShowDateTime", ShowDateTime, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["ShowDateAndTime"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("UsePaginationInWebView", UsePaginationInWebView, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["UsePagination"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("AddBookmarkForVisualGroup", AddBookmarkForVisualGroup, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["AddBookmarkForVisualGroup"]));

            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("PageBreakAfterVisualGroups", PageBreakAfterVisualGroups, null));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["PageBreakAfterVisualGroups"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("MGW_ID", MinimizeGridWidth, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["MinimizeGridWidth"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("AllFieldHeadersBold", AllFieldHeadersBold, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["AllFieldHeadersBold"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("AllFieldHeadersItalic", AllFieldHeadersItalic, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["AllFieldHeadersItalic"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("RemoveCsvHeaders", RemoveCsvHeaders, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["RemoveCsvHeaders"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateCheckbox("EnableRG", EnableResponsiveGrid, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["EnableResponsiveGrid"]));
            
            //Column width
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/><br/>"));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["ColumnsWidth"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(CreateEdit("columnsWidth", new System.Web.UI.WebControls.Unit(160), ColumnsWidth, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));

            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>" + Teltera.AdHoc.ManagedResources.Instance["VisualGroupStyle"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));

            System.Collections.Hashtable visualGroupStylesData = new System.Collections.Hashtable();
            System.Web.UI.WebControls.ListItemCollection visualGroupStyles = new System.Web.UI.WebControls.ListItemCollection();

            string[] visualGroupStyleNames = System.Enum.GetNames(typeof(Teltera.AdHoc.VisualGroupStyle));
            foreach (string visualGroupStyle in visualGroupStyleNames)
            {
                string visualGroupStyleDisplayName = Teltera.AdHoc.ManagedResources.Instance[visualGroupStyle];

                if (string.IsNullOrEmpty(visualGroupStyleDisplayName))
                    visualGroupStyleDisplayName = Teltera.AdHoc.Utility.Humanize(visualGroupStyle);

                if (visualGroupStyle.ToLower() != "analysisgrid" || Teltera.AdHoc.AdHocSettings.AllowAnalysisGrid)
                {
                    visualGroupStyles.Add(
                        new System.Web.UI.WebControls.ListItem(visualGroupStyleDisplayName, visualGroupStyle));
                }
            }

            visualGroupStylesData.Add("", visualGroupStyles);

            this.Controls.Add(
                CreateSelect(
                    "VisualGroupStyle",
                    new System.Web.UI.WebControls.Unit(160),
                    VisualGroupStyle.ToString(),
                    "STC_ChangeVisualGroupStyle(this);",
                    null,
                    visualGroupStyles));

            this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            if (BreakeInTheMiddle) this.Controls.Add(new System.Web.UI.LiteralControl(@"</td><td>"));
            else this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["ItemsPerPage"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
            System.Collections.Specialized.NameValueCollection attributes = new System.Collections.Specialized.NameValueCollection(); ;
            if (VisualGroupStyle == AdHoc.VisualGroupStyle.AnalysisGrid || VisualGroupStyle == AdHoc.VisualGroupStyle.VGHierarchy)
            {
                attributes.Add("disabled", "disabled");
            }

            this.Controls.Add(
                CreateEdit(
                    "ItemsPerPage",
                    new System.Web.UI.WebControls.Unit(160),
                    ItemsPerPage.ToString(),
                    attributes));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br>"));

            this.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["PivotsPerPage"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
            this.Controls.Add(CreateEdit("ExtraColumnCount", 160, PivotsPerPage <= 0 ? "" : PivotsPerPage.ToString(), ""));
            this.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;&nbsp;&nbsp;&nbsp;"));
            this.Controls.Add(CreateCheckbox("SplitAllColumns", SplitAllColumns, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["SplitAllColumns"]));
            this.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;&nbsp;&nbsp;&nbsp;"));
            this.Controls.Add(CreateCheckbox("PageBreakOnSplit", PageBreakOnSplit, ""));
            this.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["PageBreakOnSplit"]));
            if (!BreakeInTheMiddle)
            {
                this.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
            }
            this.Controls.Add(new System.Web.UI.LiteralControl("<br>" + Teltera.AdHoc.ManagedResources.Instance["ReportOrder"]));
			
            base.CreateChildControls();

            this.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
            if (Teltera.AdHoc.AdHocSettings.ShowMultiLineControls)
            {
                this.Controls.Add(new System.Web.UI.LiteralControl("<br>" + Teltera.AdHoc.ManagedResources.Instance["StackedLinesPerGridRow"] + "<br>"));

                buttons.Items.Add("1");
                buttons.Items.Add("2");
                buttons.Items.Add("3");
                buttons.SelectedIndex = Teltera.AdHoc.AdHocSettings.DefaultLinesPerItem - 1;

                this.Controls.Add(buttons);
            }
        }

        protected override void CreateContentControls()
        {
            base.CreateContentControls();

            if (Teltera.AdHoc.AdHocSettings.ShowFieldValueSummaryCheckbox || Teltera.AdHoc.AdHocSettings.ShowFieldValueCheckbox)
            {
                System.Web.UI.WebControls.ListItemCollection pairsList = new System.Web.UI.WebControls.ListItemCollection();
                for (int i = 1; i <= 4; i++)
                    pairsList.Add(i.ToString());

                System.Web.UI.HtmlControls.HtmlTable innerTable = new System.Web.UI.HtmlControls.HtmlTable();
                this.Controls.Add(innerTable);

                System.Web.UI.HtmlControls.HtmlTableRow row;
                System.Web.UI.HtmlControls.HtmlTableCell cell;

                innerTable.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());

                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.ColSpan = 2;
                cell.InnerText = Teltera.AdHoc.ManagedResources.Instance["FieldValueColumnPairs"];

                innerTable.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());
                row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                cell.ColSpan = 2;
                cell.Controls.Add(CreateSelect("FieldValueColumnPairs", 160, this.FieldValueColumnPairs.ToString(), "", "", pairsList));

                if (Teltera.AdHoc.AdHocSettings.ShowFieldValueCheckbox)
                {
                    innerTable.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());
                    row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                    cell.Controls.Add(CreateCheckbox("FieldValueDetails", FieldValueDetail, null));

                    row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                    cell.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["ShowMainReportInFieldValueStyle"]));
                }

                if (Teltera.AdHoc.AdHocSettings.ShowFieldValueSummaryCheckbox)
                {
                    innerTable.Rows.Add(row = new System.Web.UI.HtmlControls.HtmlTableRow());
                    row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                    cell.Controls.Add(CreateCheckbox("FieldValueSummary", FieldValueSummary, null));

                    row.Cells.Add(cell = new System.Web.UI.HtmlControls.HtmlTableCell());
                    cell.Controls.Add(new System.Web.UI.LiteralControl(Teltera.AdHoc.ManagedResources.Instance["ShowSummaryReportInFieldValueStyle"]));
                }
            }
            this.Controls.Add(new System.Web.UI.LiteralControl("<br>"));
            if (BreakeInTheMiddle)
            {
                this.Controls.Add(new System.Web.UI.LiteralControl(@"</td></tr></tbody></table>"));
            }

            if (Teltera.AdHoc.License.Current.FormsAllowed)
                this.Controls.Add(new System.Web.UI.LiteralControl("<input type=\"hidden\" name=\"form_data_hidden_area\" id=\"form_data_hidden_area\" value=\"" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.TemplateHtml)) + "\" />"));
        }

        private void FillColors(System.Web.UI.WebControls.DropDownList list, Teltera.AdHoc.AdHocColor color, string path)
        {
            FillColors(list, color.Color, color.DefaultValue, !color.Modified, color.SavedValue == null ? color.DefaultValue : color.SavedValue.Color, color.SavedValue == null || !color.SavedValue.Modified, path);
        }

        private void FillColors(System.Web.UI.WebControls.DropDownList list, System.Drawing.Color reportColor, System.Drawing.Color defaultColor, bool setDefault, System.Drawing.Color savedColor, bool setSavedDefaultColor, string path) 
        {
            bool setColor = false;
            bool setSavedColor = false;
            System.Web.UI.WebControls.ListItem li = new System.Web.UI.WebControls.ListItem(Teltera.AdHoc.ManagedResources.Instance["Default"], "Default" + System.Drawing.ColorTranslator.ToHtml(defaultColor));

            list.Items.Add(li);
            if (setDefault && reportColor.ToArgb() == defaultColor.ToArgb())
            {
                list.SelectedIndex = list.Items.IndexOf(li);
                setColor = true;
            }

            if (setSavedDefaultColor)
            {
                li.Attributes["default"] = "true";
                list.Attributes["DefaultValue"] = li.Value;
                list.Attributes["DefaultText"] = li.Text;
                setSavedColor = true;
            }

            foreach (System.Reflection.PropertyInfo dProperty in typeof(System.Drawing.Color).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                try
                {
                    string SColorName = dProperty.Name;
                    System.Drawing.Color dPropColor = System.Drawing.Color.FromKnownColor((System.Drawing.KnownColor)System.Enum.Parse(typeof(System.Drawing.KnownColor), SColorName));
                    li = new System.Web.UI.WebControls.ListItem(dPropColor.Name, System.Drawing.ColorTranslator.ToHtml(dPropColor));

                    list.Items.Add(li);
                    if (!setColor && reportColor.ToArgb() == dPropColor.ToArgb())
                    {
                        list.SelectedIndex = list.Items.IndexOf(li);
                        setColor = true;
                    }

                    if (!setSavedColor && savedColor.ToArgb() == dPropColor.ToArgb())
                    {
                        li.Attributes["default"] = "true";
                        list.Attributes["DefaultValue"] = li.Value;
                        list.Attributes["DefaultText"] = li.Text;
                        setSavedColor = true;
                    }
                }
                catch (System.Exception)
                {
                }
            }

            if (!setColor)
            {
                li = new System.Web.UI.WebControls.ListItem(System.Drawing.ColorTranslator.ToHtml(reportColor), System.Drawing.ColorTranslator.ToHtml(reportColor));
                list.Items.Add(li);
                list.SelectedIndex = list.Items.IndexOf(li);
            }

            Teltera.AdHoc.ResponseServer.SetData(path, list.Items);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);

            Teltera.AdHoc.Report detail = Teltera.AdHoc.AdHocContext.CurrentReportSet.ExistingDetailOrNull;
            if (detail == null)
            {
                return;
            }
            if (Teltera.AdHoc.Utility.PageIsPostBack(Page) && Teltera.AdHoc.AdHocSettings.ShowMultiLineControls)
            {
                detail.LinesPerItem = buttons.SelectedIndex + 1;
            }

            if (Teltera.AdHoc.AdHocSettings.ShowMultiLineControls)
            {
                buttons.SelectedIndex = detail.LinesPerItem - 1;
            }
        }

        public override void UpdateReportSet()
        {
            Teltera.AdHoc.ReportSet reportSet = Teltera.AdHoc.AdHocContext.CurrentReportSet;

            reportSet.LandscapePrinting = LandscapePrinting;
            reportSet.AllFieldHeadersBold = AllFieldHeadersBold;
            reportSet.SplitAllColumns = SplitAllColumns;
            reportSet.PageBreakOnSplit = PageBreakOnSplit;
            reportSet.AllFieldHeadersItalic = AllFieldHeadersItalic;
            reportSet.ShowPageNumber = ShowPageNumberInPdf;
            reportSet.ShowDateTime = ShowDateTime;
            reportSet.MinimizeGridWidth = MinimizeGridWidth;
            reportSet.UsePaginationInWebView = UsePaginationInWebView;
            reportSet.AddBookmarkForVisualGroup = AddBookmarkForVisualGroup;
            reportSet.ReportOrder = Items;

            if (ShowReportsOrder && reportSet.ReportDesigner == "AdHocReportDesigner")
            {
                int numChartPerRow = 0;
                int numChartWithTypePerRow = 0;
                int maxChartPerRow = 0;
                foreach (string tag in reportSet.ReportOrder)
                {
                    Teltera.AdHoc.Report report = reportSet[tag];
                    if (report.IsChart)
                    {
                        numChartPerRow++;
                        if (report != null && !string.IsNullOrEmpty(report.ChartTypeName))
                            numChartWithTypePerRow++;
                        maxChartPerRow = System.Math.Max(maxChartPerRow, numChartWithTypePerRow);
                        if (numChartPerRow >= Teltera.AdHoc.AdHocSettings.NumChartPerRow)
                        {
                            numChartPerRow = 0;
                            numChartWithTypePerRow = 0;
                        }
                    }
                }

                int colspan = 0;
                if (maxChartPerRow > 0)
                    colspan = maxChartPerRow;

                int columnPosition = 0;
                int rowPosition = 0;
                numChartPerRow = 0;
                numChartWithTypePerRow = 0;
                int desiredYindex = -1;
                string[] chartsToExtend = new string[maxChartPerRow];
                foreach (string tag in reportSet.ReportOrder)
                {
                    Teltera.AdHoc.Report report = reportSet[tag];
                    if (report.IsChart)
                    {
                        numChartPerRow++;
                        if (report != null && !string.IsNullOrEmpty(report.ChartTypeName))
                        {
                            chartsToExtend[numChartWithTypePerRow] = tag;
                            numChartWithTypePerRow++;
                        }

                        if(desiredYindex == -1)
                        {
                            desiredYindex = rowPosition;
                            rowPosition++;
                        }

                        reportSet[tag].Position.Y = desiredYindex;
                        reportSet[tag].Position.X = columnPosition;
                        reportSet[tag].Position.ColSpan = 1;
                        columnPosition++;

                        if (numChartPerRow >= maxChartPerRow)
                        {
                            for (int i = numChartWithTypePerRow; i > 0 && i < maxChartPerRow; )
                            {
                                for (int j = 0; j < numChartWithTypePerRow && i < maxChartPerRow; i++, j++)
                                {
                                    reportSet[chartsToExtend[j]].Position.ColSpan++;
                                    for (int k = j + 1; k < numChartWithTypePerRow; ++k)
                                    {
                                        reportSet[chartsToExtend[k]].Position.X ++;
                                    }
                                }
                            }
                            numChartWithTypePerRow = 0;
                            numChartPerRow = 0;
                            columnPosition = 0;
                            desiredYindex = -1;
                        }
                    }
                    else
                    {
                        int xBeforeUpdate = rowPosition;
                        rowPosition++;
                        reportSet[tag].Position.X = 0;
                        reportSet[tag].Position.Y = xBeforeUpdate;
                        reportSet[tag].Position.ColSpan = colspan;
                    }
                }

                for (int i = numChartWithTypePerRow; i > 0 && i < maxChartPerRow; )
                {
                    for (int j = 0; j < numChartWithTypePerRow && i < maxChartPerRow; i++, j++)
                    {
                        reportSet[chartsToExtend[j]].Position.ColSpan++;
                        for (int k = j + 1; k < numChartWithTypePerRow; ++k)
                        {
                            reportSet[chartsToExtend[k]].Position.X ++;
                        }
                    }
                }
            }

            reportSet.FieldValueColumnPairs = FieldValueColumnPairs;

            Teltera.AdHoc.Report detailReport = reportSet.ExistingDetailOrNull;
            if (detailReport != null)
                detailReport.FieldValue = FieldValueDetail;

            Teltera.AdHoc.Report summaryReport = reportSet.ExistingSummaryOrNull;
            if (summaryReport != null)
                summaryReport.FieldValue = FieldValueSummary;
            
            reportSet.ItemsPerPage = ItemsPerPage;
            reportSet.ColumnsInPivotGroup = PivotsPerPage;
            
            reportSet.ShowVisualGroupLabels = ShowVisualGroupLabels;
            
            reportSet.VisualGroupStyle = VisualGroupStyle;
            reportSet.PageBreakAfterVisualGroups = PageBreakAfterVisualGroups;
            reportSet.RemoveCsvHeaders = RemoveCsvHeaders;
            reportSet.EnableResponsiveGrid = EnableResponsiveGrid;
            //Update columns grid
            foreach (Teltera.AdHoc.Report report in reportSet.Reports.All)
            { 
                try
                {
                    report.ColumnsWidth = System.Web.UI.WebControls.Unit.Parse(ColumnsWidth);
                }
                catch
                {
                }
            }
            reportSet.CustomCss = this.CustomCss;
            reportSet.TemplateHtml = this.TemplateHtml;
        }

        public override void UpdateControlState()
        {
            Teltera.AdHoc.ReportSet reportSet = Teltera.AdHoc.AdHocContext.CurrentReportSet;
            LandscapePrinting = reportSet.LandscapePrinting;
            AllFieldHeadersBold = reportSet.AllFieldHeadersBold;
            SplitAllColumns = reportSet.SplitAllColumns;
            PageBreakOnSplit = reportSet.PageBreakOnSplit;
            AllFieldHeadersItalic = reportSet.AllFieldHeadersItalic;
            ShowPageNumberInPdf = reportSet.ShowPageNumber;
            ShowDateTime = reportSet.ShowDateTime;
            MinimizeGridWidth = reportSet.MinimizeGridWidth;
            UsePaginationInWebView = reportSet.UsePaginationInWebView;
            AddBookmarkForVisualGroup = reportSet.AddBookmarkForVisualGroup;
            if (ShowReportsOrder)
            {
                Items = reportSet.ReportOrder;
            }
            
            FieldValueColumnPairs = reportSet.FieldValueColumnPairs;
            ItemsPerPage = reportSet.ItemsPerPage;
            PivotsPerPage = reportSet.ColumnsInPivotGroup;

            Teltera.AdHoc.Report detailReport = reportSet.ExistingDetailOrNull;
            if (detailReport != null)
                FieldValueDetail = detailReport.FieldValue;

            Teltera.AdHoc.Report summaryReport = reportSet.ExistingSummaryOrNull;
            if (summaryReport != null)
                FieldValueSummary = summaryReport.FieldValue;

            ShowVisualGroupLabels = reportSet.ShowVisualGroupLabels;
            VisualGroupStyle = reportSet.VisualGroupStyle;
            PageBreakAfterVisualGroups = reportSet.PageBreakAfterVisualGroups;
            CustomCss = reportSet.CustomCss;
            ColumnsWidth = reportSet.Reports.Count > 0 ? reportSet.Reports[0].ColumnsWidth.ToString() : "";
            TemplateHtml = reportSet.TemplateHtml;
            EnableResponsiveGrid = reportSet.EnableResponsiveGrid;
        }

        protected override void CreateInitClientScripts()
        {
            Content.Controls.Add(new System.Web.UI.LiteralControl(System.String.Format("<script type='text/javascript' language='JavaScript'>STC_Init('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}'); </script>",
                ClientID,
                ClientID + "_BorderColorList",
                ClientID + "_HeaderColorList",
                ClientID + "_HeaderForegroundColorList",
                ClientID + "_ItemColorList",
                ClientID + "_ItemForegroundColorList",
                ClientID + "_AlternatingItemColorList",
                table.ClientID)));
        }

        protected override object CreateItem(int index)
        {
            System.Collections.Specialized.NameValueCollection collection = Page.Request.Params;
            string idx = index.ToString();
            string value = collection.Get(ClientID + "_ReportName" + idx);
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            return null;
        }

        protected override System.Web.UI.Control CreateRow(object o, int index)
        {
            if (!showReportsOrder)
            {
                return null;
            }
            string tag = o as string;
            string lable = (string.IsNullOrEmpty(tag)) ? null : Teltera.AdHoc.ManagedResources.Instance[tag];
            if (lable == null && tag != null && tag.StartsWith("Chart"))
            {
                lable = Teltera.AdHoc.ManagedResources.Instance["Chart"] + System.Web.HttpUtility.HtmlEncode(tag.Replace("Chart", ""));
            }
            if (string.IsNullOrEmpty(lable))
            {
                lable = System.Web.HttpUtility.HtmlEncode(tag);
            }

            return new System.Web.UI.WebControls.PlaceHolder
                {
                    Controls =
                        {
                            new System.Web.UI.LiteralControl("<tr>"),
                            CreateTableCell(new System.Web.UI.LiteralControl(
                                string.Format("<input type=hidden name=\"{0}_ReportName\" value=\"{1}\"/>", ClientID, System.Web.HttpUtility.HtmlAttributeEncode(tag)))),
                            CreateTableCell(new System.Web.UI.LiteralControl(lable)),
                            CreateImgCell("MoveUpBtn", MoveUpImageUrl, MoveUpImageAlt, MoveUpImageHint,
                                          "javascript:EBC_MoveUpHandler(this, true);"),
                            CreateImgCell("MoveDownBtn", MoveDownImageUrl, MoveDownImageAlt, MoveDownImageHint,
                                          "javascript:EBC_MoveDownHandler(this, true);"),
                            new System.Web.UI.LiteralControl("</tr>")
                        }
                };
        }

        public StyleControl()
        {
            InternalItems = new System.Collections.Specialized.StringCollection();
            CreateExtraRow = false;
            MoveUpImageHint = Teltera.AdHoc.ManagedResources.Instance["MoveThisReportUpOneRow"];
            MoveDownImageHint = Teltera.AdHoc.ManagedResources.Instance["MoveThisReportDownOneRow"];
        }
    }
}

#pragma warning restore 1591
