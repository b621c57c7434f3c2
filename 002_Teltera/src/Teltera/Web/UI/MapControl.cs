/*
 * Renders the editor for an ad hoc report's map settings and writes the user's choices back into a
 * Report. Each setting property resolves lazily and is then cached in an object field. It reads
 * the posted form field named after the control's ClientID first, then falls back to values
 * rebuilt from the saved map report. OnPreRender reads those properties to build an HtmlTable of
 * selects, checkboxes and edits, whose posted names the property getters look up on the next
 * request. UpdateReport turns the same properties into Field entries and MapSettings on the
 * report. UpdateControlState can set a restriction flag that masks several selects, but
 * OnPreRender only sees it if it has already run on that request.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Text;
using Teltera.AdHoc.Database;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Editor control hidden from the designer toolbox; it uses none of the base class's item-row
    /// machinery, since its row counts are zero and its CreateRow and CreateItem overrides return
    /// null.
    /// </summary>
    [
    ToolboxItem(false),
    ]
    public class MapControl : ReportEditorBaseControl
    {
        private CheckBox CheckBoxCityWorld = new CheckBox();
        private CheckBox CheckBoxCityCountry = new CheckBox();
        private CheckBox CheckBoxCityRegion = new CheckBox();
        /// <summary>
        /// Rendered with ID "AutoZoom", which is why the AutoZoom getter searches posted keys
        /// ending in "$AutoZoom".
        /// </summary>
        private CheckBox CheckBoxAuto = new CheckBox();
        /// <summary>
        /// Set to true by UpdateControlState when a report field uses a hidden column. While true,
        /// the column selects render "..." as their value, the map type select renders "", and
        /// OnPreRender treats the map type as "...".
        /// </summary>
        bool _restrictedReport = false;
        public string ChartType = "";
        public ReportClassifiers ReportClassifiers = new ReportClassifiers();
        NameValueCollection currentReportValues;
        /// <summary>
        /// Built once per control instance from the current report set's existing map report. Each
        /// field contributes its Description as key and its ColumnName as value, so a field
        /// described "City" is found under CurrentReportValues["City"]. Extra keys hold the
        /// aggregate functions, target reports and MapSettings values. When there is no report set
        /// or no map report, the collection stays empty, its indexer returns null, and every getter
        /// falls back to its own default.
        /// </summary>
        NameValueCollection CurrentReportValues
        {
            get
            {
                if (currentReportValues != null)
                {
                    return currentReportValues;
                }
                // The empty collection is assigned before the report set is checked, so a missing
                // map report is cached as an empty collection and the lookup is not repeated on
                // later reads.
                currentReportValues = new NameValueCollection();
                ReportSet reportSet = AdHocContext.CurrentReportSet;
                if (reportSet != null)
                {
                    Report report = reportSet.ExistingMapOrNull;
                    if (report != null)
                    {
                        string shadingTargetReport = "";
                        string valueTargetReport = "";
                        foreach (Field field in report.Fields)
                        {
                            // NameValueCollection.Add appends to an existing key rather than
                            // replacing it, so two fields with the same description would be read
                            // back as one comma-joined string.
                            currentReportValues.Add(field.Description, field.ColumnName);
                            // The aggregate function of the value fields is stored under a
                            // separate key. A target report is only kept when non-empty, and a
                            // later non-empty one replaces an earlier one.
                            if (field.Description == "ShadingValue")
                            {
                                currentReportValues.Add("ShadingFunction", field.AggregateFunctionKey);
                                if (!string.IsNullOrEmpty(field.TargetReport))
                                {
                                    shadingTargetReport = field.TargetReport;
                                }
                            }
                            if (field.Description == "DotSizeValue")
                            {
                                currentReportValues.Add("DotFunction", field.AggregateFunctionKey);
                                if (!string.IsNullOrEmpty(field.TargetReport))
                                {
                                    valueTargetReport = field.TargetReport;
                                }
                            }
                        }
                        // These two keys are always added, even as "". A "" value is cached by the
                        // getters and returned as "" rather than the "..." default, and
                        // IsSelectedValue treats it as no choice.
                        currentReportValues.Add("ShadingTargetReport", shadingTargetReport);
                        currentReportValues.Add("ValueTargetReport", valueTargetReport);
                    }
                    if (report != null && report.MapSettings != null)
                    {
                        // The map settings are only copied when the report has them. Without them
                        // the MapType, effect, color and label getters fall back to their built-in
                        // defaults.
                        currentReportValues.Add("MapType", report.MapSettings.MapType);
                    }
                    if (report != null && report.MapSettings != null)
                    {
                        currentReportValues.Add("ShadingEffect", report.MapSettings.ShadingDdEffect);
                        currentReportValues.Add("ValueEffect", report.MapSettings.ValueDdEffect);
                        currentReportValues.Add("FillFromColor", report.MapSettings.FillFromColor);
                        currentReportValues.Add("FillToColor", report.MapSettings.FillToColor);
                        currentReportValues.Add("ShadingLabel", report.MapSettings.ShadingLabel);
                        currentReportValues.Add("IndicatorLabel", report.MapSettings.IndicatorLabel);
                        // The bool is stored in its string form, so the AutoZoom getter receives
                        // "True" or "False" from this collection.
                        currentReportValues.Add("AutoZoom", report.MapSettings.AutoZoom.ToString());
                    }
                }

                return currentReportValues;
            }
        }
        /// <summary>
        /// Sets the editor name to "Maps" and gives it an empty item list with zero rows and no
        /// extra row, so the base class creates no per-item rows for this control.
        /// </summary>
        public MapControl()
        {
            ReportName = "Maps";
            InternalItems = new FieldCollection();
            CreateExtraRow = false;
            MinRowCount = 0;
            MaxRowCount = 0;
            DefaultRowCount = 0;
        }

        /// <summary>
        /// Held as object so that null can mean "not yet resolved". Once a getter has resolved a
        /// value or a setter has assigned one, later reads return the cached value without touching
        /// the request again. autoZoom may hold either a string from CurrentReportValues or a bool.
        /// </summary>
        object mapType;
        object dotFunction;
        object autoZoom;
        object shadingFunction;
        object shadingEffect;
        object fillFromColor;
        object fillToColor;
        object valueEffect;
        object country;
        object state;
        object postal;
        object city;
        object longitude;
        object latitude;
        /// <summary>
        /// Built on first read and shared by both fill color selects.
        /// </summary>
        ListItemCollection fillColors;
        ListItemCollection targetReports;
        /// <summary>
        /// Filled together with targetReports by a single Utility.GetReports call.
        /// </summary>
        Dictionary<ReportInfo, ReportSet> allReports;

        object shadingTargetReport;
        object valueTargetReport;
        object shadingValue;
        object dotSizeValue;
        object shadingLabel;
        object indicatorLabel;

        /// <summary>
        /// The map type is resolved from the posted "_MapType" select, then from the saved map
        /// settings. A posted "..." is kept as the value, because only a missing field falls back
        /// to the saved value. With neither present, the result is "...", which the rest of the
        /// control treats as no map type chosen.
        /// </summary>
        public string MapType
        {
            get
            {
                if (mapType == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_MapType");
                    if (val == null)
                    {
                        mapType = CurrentReportValues["MapType"];
                    }
                    else
                    {
                        mapType = val;
                    }
                }
                return mapType as string ?? "...";
            }
            set
            {
                mapType = value;
            }
        }
        /// <summary>
        /// Resolves the dot-size aggregate function. A posted "..." counts the same as nothing
        /// posted and falls back to the function saved on the "DotSizeValue" field, with "..." as
        /// the final default.
        /// </summary>
        public string DotFunction
        {
            get
            {
                if (dotFunction == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_DotFunction");
                    if (val == null || val == "...")
                    {
                        dotFunction = CurrentReportValues["DotFunction"];
                    }
                    else
                    {
                        dotFunction = val;
                    }
                }
                return dotFunction as string ?? "...";
            }
            set
            {
                dotFunction = value;
            }
        }

        /// <summary>
        /// Returns whether the map zooms to the data. An HTML checkbox posts "on" when checked and
        /// nothing at all when unchecked. The presence of the "_MapType" field is therefore what
        /// tells "unchecked" apart from "this form was not posted". For example, a post containing
        /// MapType but no AutoZoom key yields false.
        /// </summary>
        public bool AutoZoom
        {
            get
            {
                if (autoZoom == null)
                {
                    // ASP.NET names the checkbox with '$' separators where ClientID uses '_'.
                    // After this lookup, the first key in AllKeys order that ends in "$AutoZoom"
                    // replaces the value.
                    string val = Page.Request.Params.Get(ClientID.Replace('_', '$') + "$AutoZoom");
                    foreach (string key in Page.Request.Params.AllKeys)
                    {
                        if (!string.IsNullOrEmpty(key) && key.EndsWith("$AutoZoom"))
                        {
                            val = Page.Request.Params[key];
                            break;
                        }
                    }
                    // When this control's form was not posted, the saved setting is kept. Its string form
                    // ("True"/"False") is converted by GetBool, which returns false if the value
                    // is missing.
                    if (val == null && Page.Request.Params.Get(ClientID + "_MapType") == null)
                    {
                        autoZoom = CurrentReportValues["AutoZoom"];
                    }
                    else
                    {
                        autoZoom = false;
                        // The comparison ignores case, so any casing of "on" counts as checked.
                        if (val != null && val.ToLower() == "on")
                        {
                            autoZoom = true;
                        }
                    }
                }
                return Teltera.AdHoc.Utility.GetBool(autoZoom, false);
            }
            set
            {
                autoZoom = value;
            }
        }

        /// <summary>
        /// Resolves the shading aggregate function. A posted "..." falls back to the function saved
        /// on the "ShadingValue" field.
        /// </summary>
        public string ShadingFunction
        {
            get
            {
                if (shadingFunction == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_ShadingFunction");
                    if (val == null || val == "...")
                    {
                        shadingFunction = CurrentReportValues["ShadingFunction"];
                    }
                    else
                    {
                        shadingFunction = val;
                    }
                }
                return shadingFunction as string ?? "...";
            }
            set
            {
                shadingFunction = value;
            }
        }
        /// <summary>
        /// Resolves the shading drill-down effect. A posted "..." falls back to the saved
        /// ShadingEffect, and the final default is "...".
        /// </summary>
        public string ShadingEffect
        {
            get
            {
                if (shadingEffect == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_ShadingEffect");
                    if (val == null || val == "...")
                    {
                        shadingEffect = CurrentReportValues["ShadingEffect"];
                    }
                    else
                    {
                        shadingEffect = val;
                    }
                }
                return shadingEffect as string ?? "...";
            }
            set
            {
                shadingEffect = value;
            }
        }
        /// <summary>
        /// A posted "White" is treated like the default and falls back to the saved color. With a
        /// saved "Blue" and a posted "White", for example, the result is "Blue", and the result is
        /// "White" only when nothing else is found.
        /// </summary>
        public string FillFromColor
        {
            get
            {
                if (fillFromColor == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_FillFromColor");
                    if (val == null || val  == "White")
                    {
                        fillFromColor = CurrentReportValues["FillFromColor"];
                    }
                    else
                    {
                        fillFromColor = val;
                    }
                }
                return fillFromColor as string ?? "White";
            }
            set
            {
                fillFromColor = value;
            }
        }
        /// <summary>
        /// Same pattern as FillFromColor, with "Red" as both the posted value that falls back to
        /// the saved one and the final default.
        /// </summary>
        public string FillToColor
        {
            get
            {
                if (fillToColor == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_FillToColor");
                    if (val == null || val == "Red")
                    {
                        fillToColor = CurrentReportValues["FillToColor"];
                    }
                    else
                    {
                        fillToColor = val;
                    }
                }
                return fillToColor as string ?? "Red";
            }
            set
            {
                fillToColor = value;
            }
        }
        /// <summary>
        /// Resolves the indicator drill-down effect. A posted "..." falls back to the saved
        /// ValueEffect.
        /// </summary>
        public string ValueEffect
        {
            get
            {
                if (valueEffect == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_ValueEffect");
                    if (val == null || val == "...")
                    {
                        valueEffect = CurrentReportValues["ValueEffect"];
                    }
                    else
                    {
                        valueEffect = val;
                    }
                }
                return valueEffect as string ?? "...";
            }
            set
            {
                valueEffect = value;
            }
        }
        /// <summary>
        /// Reads the shared "_CountryState" select, the same posted field as State, but falls back
        /// to the saved "Country" key. Which of the two the rest of the control uses depends on the
        /// map type.
        /// </summary>
        public string Country
        {
            get
            {
                if (country == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_CountryState");
                    if (val == null || val == "...")
                    {
                        country = CurrentReportValues["Country"];
                    }
                    else
                    {
                        country = val;
                    }
                }
                return country as string ?? "...";
            }
            set
            {
                country = value;
            }

        }
        /// <summary>
        /// Reads the same "_CountryState" field as Country, but falls back to the saved "State"
        /// key. It is used for the USA and Australia map types.
        /// </summary>
        public string State
        {
            get
            {

                if (state == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_CountryState");
                    if (val == null || val == "...")
                    {
                        state = CurrentReportValues["State"];
                    }
                    else
                    {
                        state = val;
                    }
                }
                return state as string ?? "...";
            }
            set
            {
                state = value;
            }
        }
        /// <summary>
        /// Resolves the postal column. A posted "..." falls back to the saved "Postal" field's
        /// column name.
        /// </summary>
        public string Postal
        {
            get
            {
                if (postal == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_Postal");
                    if (val == null || val == "...")
                    {
                        postal = CurrentReportValues["Postal"];
                    }
                    else
                    {
                        postal = val;
                    }
                }
                return postal as string ?? "...";
            }
            set
            {
                postal = value;
            }
        }
        /// <summary>
        /// Resolves the city column. The city also drives the geo-table lookup in UpdateReport when
        /// a dot size is chosen without coordinates.
        /// </summary>
        public string City
        {
            get
            {
                if (city == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_City");
                    if (val == null || val == "...")
                    {
                        city = CurrentReportValues["City"];
                    }
                    else
                    {
                        city = val;
                    }
                }
                return city as string ?? "...";
            }
            set
            {
                city = value;
            }
        }
        /// <summary>
        /// Resolves the longitude column. UpdateReport can also set it from the geo table through
        /// the setter.
        /// </summary>
        public string Longitude
        {
            get
            {
                if (longitude == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_Longitude");
                    if (val == null || val == "...")
                    {
                        longitude = CurrentReportValues["Longitude"];
                    }
                    else
                    {
                        longitude = val;
                    }
                }
                return longitude as string ?? "...";
            }
            set
            {
                longitude = value;
            }
        }
        /// <summary>
        /// Resolves the latitude column. UpdateReport can fill it in the same way as Longitude.
        /// </summary>
        public string Latitude
        {
            get
            {
                if (latitude == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_Latitude");
                    if (val == null || val == "...")
                    {
                        latitude = CurrentReportValues["Latitude"];
                    }
                    else
                    {
                        latitude = val;
                    }
                }
                return latitude as string ?? "...";
            }
            set
            {
                latitude = value;
            }
        }
        /// <summary>
        /// Lists named colors by reflecting over Color's public static properties and parsing each
        /// property name as a KnownColor. A property whose name is not a KnownColor member makes
        /// Enum.Parse throw, and that property is skipped. Each item shows the color name and
        /// carries the ColorTranslator HTML form of the color as its value, which is what the fill
        /// color getters compare against.
        /// </summary>
        public ListItemCollection FillColors
        {
            get
            {               
                if (fillColors == null)
                {                    
                    fillColors = new ListItemCollection();                   

                    ListItem item;

                    
                    foreach (PropertyInfo property in typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static))
                    {
                        try
                        {
                            string dupCheck = property.Name;
                            Color knownColor = Color.FromKnownColor((KnownColor)Enum.Parse(typeof(KnownColor), dupCheck));
                            item = new ListItem(knownColor.Name, ColorTranslator.ToHtml(knownColor));
                            fillColors.Add(item);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
      
                return fillColors;
            }
        }
        /// <summary>
        /// The target report choices for the drill-down selects. OnPreRender lists them as options,
        /// leaving out entries whose value is "(AUTO)".
        /// </summary>
        public ListItemCollection TargetReports
        {
            get
            {
                if (targetReports == null)
                {
                    // A single GetReports call fills both allReports and targetReports. Whichever
                    // of the two properties is read first also loads the other, unless that one
                    // was set explicitly.
                    Dictionary<ReportInfo, ReportSet> loadedAll;
                    Utility.GetReports(out loadedAll, out targetReports);
                    if (allReports == null)
                        allReports = loadedAll;
                }
                return targetReports;
            }
            set
            {
                targetReports = value;
            }
        }
        /// <summary>
        /// Lazily loaded map of report infos to report sets, filled by the same call as
        /// TargetReports.
        /// </summary>
        public Dictionary<ReportInfo, ReportSet> AllReports
        {
            get
            {
                if (allReports == null)
                {
                    ListItemCollection loadedTarget;
                    Utility.GetReports(out allReports, out loadedTarget);
                    if (targetReports == null)
                        targetReports = loadedTarget;
                }
                return allReports;
            }
            set
            {
                allReports = value;
            }
        }

        /// <summary>
        /// Resolves the report opened from a shaded region. A posted "..." falls back to the saved
        /// shading target, which may be "" as described at the top of CurrentReportValues.
        /// </summary>
        public string ShadingTargetReport
        {
            get
            {
                if (shadingTargetReport == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_ShadingTargetReport");
                    if (val == null || val == "...")
                    {
                        shadingTargetReport = CurrentReportValues["ShadingTargetReport"];
                    }
                    else
                    {
                        shadingTargetReport = val;
                    }
                }
                return shadingTargetReport as string ?? "...";
            }
            set
            {
                shadingTargetReport = value;
            }
        }

        /// <summary>
        /// Resolves the report opened from an indicator, using the same fallback rules as
        /// ShadingTargetReport.
        /// </summary>
        public string ValueTargetReport
        {
            get
            {
                if (valueTargetReport == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_ValueTargetReport");
                    if (val == null || val == "...")
                    {
                        valueTargetReport = CurrentReportValues["ValueTargetReport"];
                    }
                    else
                    {
                        valueTargetReport = val;
                    }
                }
                return valueTargetReport as string ?? "...";
            }
            set
            {
                valueTargetReport = value;
            }
        }

        /// <summary>
        /// Resolves the column or calculated-field reference that shades regions. A value starting
        /// with Filter.CalcFieldPrefix names a detail-report field by GUID instead of a column.
        /// </summary>
        public string ShadingValue
        {
            get
            {
                if (shadingValue == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_ShadingValue");
                    if (val == null || val == "...")
                    {
                        shadingValue = CurrentReportValues["ShadingValue"];
                    }
                    else
                    {
                        shadingValue = val;
                    }
                }
                return shadingValue as string ?? "...";
            }
            set
            {
                shadingValue = value;
            }
        }
        /// <summary>
        /// Resolves the value that sizes the indicator dots. Its format matches ShadingValue,
        /// including the calculated-field prefix.
        /// </summary>
        public string DotSizeValue
        {
            get
            {
                if (dotSizeValue == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_DotSizeValue");
                    if (val == null || val == "...")
                    {
                        dotSizeValue = CurrentReportValues["DotSizeValue"];
                    }
                    else
                    {
                        dotSizeValue = val;
                    }
                }
                return dotSizeValue as string ?? "...";
            }
            set
            {
                dotSizeValue = value;
            }
        }

        /// <summary>
        /// Only a missing or empty posted value falls back to the saved label, so clearing the edit
        /// box brings back the saved label. A posted "..." is kept as the label.
        /// </summary>
        public string ShadingLabel
        {
            get
            {
                if (shadingLabel == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_ShadingLabel");
                    if (string.IsNullOrEmpty(val))
                    {
                        shadingLabel = CurrentReportValues["ShadingLabel"];
                    }
                    else
                    {
                        shadingLabel = val;
                    }
                }
                return shadingLabel as string ?? "...";
            }
            set
            {
                shadingLabel = value;
            }
        }

        /// <summary>
        /// Same fallback rule as ShadingLabel, applied to the indicator bar label.
        /// </summary>
        public string IndicatorLabel
        {
            get
            {
                if (indicatorLabel == null)
                {
                    string val = Page.Request.Params.Get(ClientID + "_IndicatorLabel");
                    if (string.IsNullOrEmpty(val))
                    {
                        indicatorLabel = CurrentReportValues["IndicatorLabel"];
                    }
                    else
                    {
                        indicatorLabel = val;
                    }
                }
                return indicatorLabel as string ?? "...";
            }
            set
            {
                indicatorLabel = value;
            }
        }

        /// <summary>
        /// Lower-cases the text and then title-cases it under the current culture, so "NEW YORK"
        /// becomes "New York".
        /// </summary>
        static string Capitalize(string s)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
        }

        #region Control Creation

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }

        /// <summary>
        /// Builds a bare select with the given name, ID "Column" and the configured column
        /// drop-down width as an inline style.
        /// </summary>
        static HtmlSelect CreateSelect(string name)
        {
            return new HtmlSelect
                       {
                           Name = name,
                           ID = "Column",
                           Style = {["width"] = AdHocSettings.ColumnDropDownWidth.ToString()}
                       };
        }

        #endregion Control Creation

        /// <summary>
        /// Creates the child controls during Init, so that the base class's children exist before
        /// postback data and Load are processed.
        /// </summary>
        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }

        /// <summary>
        /// Builds a labelled column select for one setting. Its onchange handler calls the client
        /// function DMC_FieldsChanged with this control's ClientID. When the report is restricted,
        /// the select is given "..." in place of the stored value.
        /// </summary>
        private HtmlTableRow CreateRow(string text, string name, string value, string id)
        {
            Control control = CreateSelect(name, AdHocSettings.ColumnDropDownWidth, (!_restrictedReport ? value : "..."), "DMC_FieldsChanged('" + ClientID + "')", null, (Hashtable)null);
            var row = CreateRow(text, control, id);
            return row;
        }
        
        /// <summary>
        /// Two-cell row: the text in the first cell and the control in the second. The row ID is
        /// what the hiding loop in OnPreRender compares against.
        /// </summary>
        private HtmlTableRow CreateRow(string text, Control control, string id)
        {
            var row = new HtmlTableRow {ID = id};
            HtmlTableCell cell;
            row.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(text));
            row.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(control);
            return row;
        }
        /// <summary>
        /// Heading or spacer row: the text is rendered in italics in the first cell, and the second
        /// cell is left empty to keep the table's column layout.
        /// </summary>
        private HtmlTableRow CreateLabelRow(string text, string id)
        {
            var row = new HtmlTableRow {ID = id};
            HtmlTableCell cell;
            row.Cells.Add(cell = new HtmlTableCell());
            var label = new LiteralControl("<i>" + text + "</i>");
            cell.Controls.Add(label);
            row.Cells.Add(cell = new HtmlTableCell());
            return row;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        /// <summary>
        /// The name of the client-side function the base class wires to table list changes.
        /// </summary>
        public override string TableChangedHandler
        {
            get { return "MC_OnTableListChangedHandler"; }
        }

        public override string FieldChangedHandler
        {
            get { return "MC_OnFieldsListChangedHandler"; }
        }

        public override string FieldInitialized
        {
            get { return "DMC_OnFieldsListInitialized"; }
        }

        /// <summary>
        /// Returns null because the row counts set in the constructor are zero, so no item rows are
        /// built.
        /// </summary>
        protected override System.Web.UI.Control CreateRow(object o, int index)
        {
            return null;
        }

        protected override object CreateItem(int index)
        {
            return null;
        }
        /// <summary>
        /// Registers the base scripts first, then the "Map" response-server script.
        /// </summary>
        protected override void RegisterClientScripts()
        {
            base.RegisterClientScripts();            
            Utility.RegisterResponseServerScript("Map");
        }

        /// <summary>
        /// Null, "" and the "..." placeholder all mean nothing was chosen, so "..." gives false and
        /// "Country" gives true.
        /// </summary>
        private static bool IsSelectedValue(string value)
        {
            return !string.IsNullOrEmpty(value) && value != "...";
        }

        /// <summary>
        /// Builds the whole settings table anew on every request at PreRender, after postback data
        /// is available. Reading each property here resolves and caches its value for this request.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            HtmlTable table = new HtmlTable();
            table.ID = "Table";

            // Map type options start with the "..." placeholder, followed by each key of the
            // configured map collection. The four known keys get localized text and any other key
            // is shown as is. An entry is skipped when its resource lookup returns null.
            ListItemCollection list = new ListItemCollection();
            list.Add(new ListItem("...", "..."));
            foreach (string type in AdHocSettings.MapInfoCollection.Keys)
            {
                string s = null;
                switch (type)
                {
                    case "World":
                        s = ManagedResources.Instance["World"];
                        break;
                    case "Europe":
                        s = ManagedResources.Instance["Europe"];
                        break;
                    case "USA":
                        s = ManagedResources.Instance["USA"];
                        break;
                    case "Australia":
                        s = ManagedResources.Instance["Australia"];
                        break;
                    default:
                        s = type;
                        break;
                }
                if (s != null)
                {
                    list.Add(new ListItem(s, type));
                }
            }
            Control ctrlMapType = CreateSelect("MapType", Unit.Empty, (!_restrictedReport ? MapType : ""), "DMC_FieldsChanged('" + ClientID + "')",null, list);
            table.Rows.Add(CreateRow(ManagedResources.Instance["MapType"], ctrlMapType, "maptypeRow"));

            // Checked from AutoZoom, so the rendered checkbox reflects the posted state or the
            // saved setting.
            CheckBoxAuto.ID = "AutoZoom";
            CheckBoxAuto.Checked = AutoZoom;
            HtmlTableRow checkRow;
            table.Rows.Add(checkRow = new HtmlTableRow());
            checkRow.ID = "autoRow";
            HtmlTableCell hCell;
            checkRow.Cells.Add(hCell = new HtmlTableCell());
            hCell.Controls.Add(new LiteralControl(ManagedResources.Instance["ZoomToData"]));
            checkRow.Cells.Add(hCell = new HtmlTableCell());
            hCell.Controls.Add(CheckBoxAuto);

            table.Rows.Add(CreateLabelRow("&nbsp;", "labelRow4"));

            // The detail report supplies the fields that a calculated-field reference in
            // ShadingValue or DotSizeValue points to.
            Report detailReport = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
            Field shadingField = null;
            // For a calculated-field reference, the text after the prefix is the field's GUID. The
            // detail-report field with that GUID supplies the column full name and the
            // description. If no field matches, shadingField stays null and the function list is
            // built for an empty type group.
            if (IsSelectedValue(ShadingValue) && ShadingValue.StartsWith(Filter.CalcFieldPrefix) && detailReport != null)
            {
                string shadingFieldGuid = ShadingValue.Substring(Filter.CalcFieldPrefix.Length);
                for (int i = 0; i < detailReport.Fields.Count; i++)
                {
                    if (detailReport.Fields[i].GUID == shadingFieldGuid)
                    {
                        shadingField = new Field(detailReport.Fields[i].DbColumn.FullName);
                        shadingField.CalcDescription = detailReport.Fields[i].Description;
                        shadingField.CalcFieldId = shadingFieldGuid;
                        break;
                    }
                }
            }
            else if (IsSelectedValue(ShadingValue))
            {
                // A plain column reference becomes a field directly, and the chosen function is
                // applied unless it is empty or "...".
                shadingField = new Field(ShadingValue);
                if (!string.IsNullOrEmpty(ShadingFunction) && ShadingFunction != "...")
                {
                    shadingField.AggregateFunctionKey = ShadingFunction;
                }
            }
            // The SQL type group of the chosen column, as text, picks which aggregate functions
            // are offered. It is "" when no column was resolved.
            string type2 = shadingField == null || shadingField.DbColumn == null ? "" : Utility.GetSqlTypeGroup(shadingField.DbColumn.SqlType).ToString();

            Hashtable funcList = ResponseServer.GetFunctionList(type2, "", "...", false, false, false, true, true);

            table.Rows.Add(CreateLabelRow(ManagedResources.Instance["ShadedRegion"], "labelRow1"));
            string cs;
            string csName;
            // USA and Australia maps use the shared select for states, and every other map uses it
            // for countries. When the report is restricted, the comparison is made against "...",
            // so the country branch is taken.
            if ((!_restrictedReport ? MapType : "...") == "USA" || (!_restrictedReport ? MapType : "...") == "Australia")
            {
                cs = State;
                csName = ManagedResources.Instance["State"];
            }
            else
            {
                cs = Country;
                csName = ManagedResources.Instance["Country"];
            }
            table.Rows.Add(CreateRow(csName, "CountryState", cs, "countryStateRow"));

            // Besides marking the fields as changed, onchange calls DMC_OnValueColumnChanged with
            // the names of this value select and its paired function select.
            Control ctrlShadingValue = CreateSelect("ShadingValue", AdHocSettings.ColumnDropDownWidth, (!_restrictedReport ? ShadingValue : "..."), "DMC_FieldsChanged('" + ClientID + "');DMC_OnValueColumnChanged(this, 'ShadingValue', 'ShadingFunction');", null, (Hashtable)null);
            Control ctrlShadingFunction = CreateSelect("ShadingFunction", Unit.Empty, ShadingFunction, "DMC_FieldsChanged('" + ClientID + "');", null, funcList);
            var row = new HtmlTableRow {ID = "shadingRow"};
            HtmlTableCell cell;
            row.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["ShadingValue"]));
            row.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(ctrlShadingValue);
            row.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["Function"]));
            row.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(ctrlShadingFunction);
            table.Rows.Add(row);

            // Written as raw HTML so that its name is exactly ClientID + "_ShadingTargetReport",
            // the key the ShadingTargetReport getter reads. Option values and texts are
            // HTML-encoded, and the option equal to the current target is marked selected.
            string shadingTargetReportId = ClientID + "_ShadingTargetReport";
            string sttr = ShadingTargetReport;
            string onchange = "";
            StringBuilder sb = new StringBuilder(string.Format("<select {1}{2} name={0}>", shadingTargetReportId, onchange,
                                                               CreateWidthAttribute(AdHocSettings.ColumnDropDownWidth)));
            if (TargetReports != null)
            {
                foreach (ListItem li in TargetReports)
                {
                    if (li.Value != "(AUTO)")
                    {
                        sb.AppendFormat("<option value=\"{0}\" {1}>{2}</option>", HttpUtility.HtmlAttributeEncode(li.Value), li.Value == sttr ? "selected" : "", HttpUtility.HtmlEncode(li.Text));
                    }
                }
            }
            sb.Append("</select>");
            // Effect options: "PopUp", "Link" and "Hover" get localized labels, and any other
            // effect type shows its raw name. The value is always the raw type name, which is what
            // ShadingEffect and ValueEffect store.
            var effectTypes = new ListItemCollection();
            foreach (string effectType in MapSettings.EffectTypes)
            {
                string linkType;
                switch (effectType)
                {
                    case "PopUp":
                        linkType = ManagedResources.Instance["Popup"];
                        break;
                    case "Link":
                        linkType = ManagedResources.Instance["Link"];
                        break;
                    case "Hover":
                        linkType = ManagedResources.Instance["Hover"];
                        break;
                    default:
                        linkType = effectType;
                        break;
                }
                effectTypes.Add(new ListItem(linkType, effectType));
            }

            Control shadingTargetReportString = new LiteralControl(sb.ToString());

            Control shadingEffectString = CreateSelect("ShadingEffect", Unit.Empty, ShadingEffect, null, null, effectTypes);
            var row2 = new HtmlTableRow { ID = "shadingTargetreportRow" };
            row2.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["TargetReport"]));
            row2.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(shadingTargetReportString);
            row2.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["Effect"]));
            row2.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(shadingEffectString);
            table.Rows.Add(row2);

            //fillFromColorrow
            string fffString = ClientID + "_FillFromColor";
            string fromc = FillFromColor;
            StringBuilder fff = new StringBuilder(string.Format("<select {1} name={0}>", fffString, CreateWidthAttribute(AdHocSettings.ColumnDropDownWidth)));
            foreach (ListItem li in FillColors)
            {                
                fff.AppendFormat("<option value=\"{0}\" {1}>{2}</option>", HttpUtility.HtmlAttributeEncode(li.Value), li.Value == fromc ? "selected" : "", HttpUtility.HtmlEncode(li.Text));
            }
            fff.Append("</select>");
            Control fromColorString = new LiteralControl(fff.ToString());
            var fillFromColorRow = new HtmlTableRow {ID = "fillFromColorRow"};
            fillFromColorRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["FillFromColor"]));
            fillFromColorRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(fromColorString);
            table.Rows.Add(fillFromColorRow);

            string fttString = ClientID + "_FillToColor";
            string toc = FillToColor;
            StringBuilder ftt = new StringBuilder(string.Format("<select {1} name={0}>", fttString, CreateWidthAttribute(AdHocSettings.ColumnDropDownWidth)));
            foreach (ListItem li in FillColors)
            {
                ftt.AppendFormat("<option value=\"{0}\" {1}>{2}</option>", HttpUtility.HtmlAttributeEncode(li.Value), li.Value == toc ? "selected" : "", HttpUtility.HtmlEncode(li.Text));
            }
            ftt.Append("</select>");            
            Control toColorString = new LiteralControl(ftt.ToString());
            HtmlTableRow fillToColorRow = new HtmlTableRow();
            fillToColorRow.ID = "fillToColorRow";
            fillToColorRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["FillToColor"]));
            fillToColorRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(toColorString);
            table.Rows.Add(fillToColorRow);
            //shadingLabelrow
            var shadingLabelRow = new HtmlTableRow {ID = "shadingLabelRow"};
            shadingLabelRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["Label"]));
            shadingLabelRow.Cells.Add(cell = new HtmlTableCell());
            // A text edit 189 wide, posted under the name the ShadingLabel getter reads.
            cell.Controls.Add(CreateEdit("ShadingLabel", 189, ShadingLabel));
            table.Rows.Add(shadingLabelRow);
           
            // A blank spacer row followed by the heading that starts the indicator bar section.
            table.Rows.Add(CreateLabelRow("&nbsp;", "labelRow2"));
            table.Rows.Add(CreateLabelRow(ManagedResources.Instance["IndicatorBar"], "labelRow3"));

            // These four location selects go through CreateRow, so they are masked with "..." when
            // the report is restricted.
            table.Rows.Add(CreateRow(ManagedResources.Instance["CityName"], "City", City, "cityRow"));
            table.Rows.Add(CreateRow(ManagedResources.Instance["Postal"], "Postal", Postal, "postalRow"));
            table.Rows.Add(CreateRow(ManagedResources.Instance["Latitude"], "Latitude", Latitude, "latitudeRow"));
            table.Rows.Add(CreateRow(ManagedResources.Instance["Longitude"], "Longitude", Longitude, "longitudeRow"));

            Control ctrlDotSizeValue = CreateSelect("DotSizeValue", AdHocSettings.ColumnDropDownWidth, (!_restrictedReport ? DotSizeValue : "..."), "DMC_FieldsChanged('" + ClientID + "');DMC_OnValueColumnChanged(this, 'DotSizeValue', 'DotFunction');", null, (Hashtable)null);

            // Resolves DotSizeValue into a field the same way as ShadingValue above, using
            // DotFunction, to choose the function list for the dot select.
            shadingField = null;
            if (!string.IsNullOrEmpty(DotSizeValue) && DotSizeValue.StartsWith(Filter.CalcFieldPrefix) && detailReport != null)
            {
                string shadingFieldGuid = DotSizeValue.Substring(Filter.CalcFieldPrefix.Length);
                for (int i = 0; i < detailReport.Fields.Count; i++)
                {
                    if (detailReport.Fields[i].GUID == shadingFieldGuid)
                    {
                        shadingField = new Field(detailReport.Fields[i].DbColumn.FullName);
                        shadingField.CalcDescription = detailReport.Fields[i].Description;
                        shadingField.CalcFieldId = shadingFieldGuid;
                        break;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(DotSizeValue))
            {
                shadingField = new Field(DotSizeValue);
                if (!string.IsNullOrEmpty(DotFunction) && DotFunction != "...")
                {
                    shadingField.AggregateFunctionKey = DotFunction;
                }
            }
            if (shadingField == null || shadingField.DbColumn == null)
            {
                type2 = "";
            }
            else
            {
                SqlTypeGroup sqlTypeGroup = Utility.GetSqlTypeGroup(shadingField.DbColumn.SqlType);
                type2 = sqlTypeGroup.ToString();                
            }                
            funcList = ResponseServer.GetFunctionList(type2, "", "...", false, false, false, true, true);
            Control ctrlDotFunction = CreateSelect("DotFunction", Unit.Empty, DotFunction, "DMC_FieldsChanged('" + ClientID + "');", null, funcList);


            var row3 = new HtmlTableRow {ID = "dotsizevalueRow"};
            row3.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["DotSizeValue"]));
            row3.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(ctrlDotSizeValue);
            row3.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["Function"]));
            row3.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(ctrlDotFunction);
            table.Rows.Add(row3);
            // Second target report select, this time named ClientID + "_ValueTargetReport" and
            // preselecting ValueTargetReport, again without "(AUTO)" entries.
            shadingTargetReportId = ClientID + "_ValueTargetReport";
            sttr = ValueTargetReport;
            onchange = "";
            sb = new StringBuilder(string.Format("<select {1}{2} name={0}>", shadingTargetReportId, onchange, CreateWidthAttribute(AdHocSettings.ColumnDropDownWidth)));
            if (TargetReports != null)
            {
                foreach (ListItem li in TargetReports)
                {
                    if (li.Value != "(AUTO)")
                    {
                        sb.AppendFormat("<option value=\"{0}\" {1}>{2}</option>", HttpUtility.HtmlAttributeEncode(li.Value), li.Value == sttr ? "selected" : "", HttpUtility.HtmlEncode(li.Text));
                    }
                }
            }
            sb.Append("</select>");
            // The effect list is rebuilt with the same localized labels for the indicator effect
            // select.
            effectTypes = new ListItemCollection();
            foreach (string effectType in MapSettings.EffectTypes)
            {
                string linkType;
                switch (effectType)
                {
                    case "PopUp":
                        linkType = ManagedResources.Instance["Popup"];
                        break;
                    case "Link":
                        linkType = ManagedResources.Instance["Link"];
                        break;
                    case "Hover":
                        linkType = ManagedResources.Instance["Hover"];
                        break;
                    default:
                        linkType = effectType;
                        break;
                }
                effectTypes.Add(new ListItem(linkType, effectType));
            }

            shadingTargetReportString = new LiteralControl(sb.ToString());

            shadingEffectString = CreateSelect("ValueEffect", Unit.Empty, ValueEffect, null, null, effectTypes);
            row2 = new HtmlTableRow();
            row2.ID = "valueTargetreportRow";
            row2.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["TargetReport"]));
            row2.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(shadingTargetReportString);
            row2.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["Effect"]));
            row2.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(shadingEffectString);
            table.Rows.Add(row2);

            shadingLabelRow = new HtmlTableRow();
            shadingLabelRow.ID = "indicatorLabelRow";
            shadingLabelRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["Label"]));
            shadingLabelRow.Cells.Add(cell = new HtmlTableCell());
            // Indicator label edit box, posted under the name the IndicatorLabel getter reads.
            cell.Controls.Add(CreateEdit("IndicatorLabel", 189, IndicatorLabel));
            table.Rows.Add(shadingLabelRow);

            #region cityWRC
            // The three city checkboxes are given their texts and placed in a container control.
            CheckBoxCityWorld.Text = "World";
            CheckBoxCityCountry.Text = "Country";
            CheckBoxCityRegion.Text = "Region";

            Control extraControl = new Control();
            extraControl.Controls.Add(CheckBoxCityWorld);
            extraControl.Controls.Add(CheckBoxCityCountry);
            extraControl.Controls.Add(CheckBoxCityRegion);
            #endregion

            // Until a map type is chosen, or while restricted, every row except the map type row
            // is hidden with CSS visibility. The hidden rows still take up layout space.
            if ((!_restrictedReport ? MapType : "...") == "...")
            {
                foreach (HtmlTableRow tempRow in table.Rows)
                {
                    if (tempRow.ID != "maptypeRow")
                    {
                        tempRow.Style["visibility"] = "hidden";
                    }
                }
            }
            Controls.Add(table);
        }

        /// <summary>
        /// Rebuilds the map report from scratch: new MapSettings for the chosen map type and an
        /// empty field list. When no map type is selected, nothing else is added. The descriptions
        /// given to the fields are the keys CurrentReportValues reads back, so a saved report
        /// repopulates this editor.
        /// </summary>
        protected override void UpdateReport(AdHoc.Report report)
        {            
            report.MapSettings = new MapSettings(MapType);
            report.Fields = new FieldCollection();

            bool hasCity = false;

            bool hasLat = false;
            bool hasLong = false;
            bool hasDotsize = false;
            Field cityField = null;

            if (IsSelectedValue(MapType))
            {
                // Country is stored only for map types other than USA and Australia, and State
                // only for those two. The shared select's value therefore ends up under the key
                // that matches the map type.
                if (IsSelectedValue(Country) && MapType != "USA" && MapType != "Australia")
                {
                    Field field = new Field(Country);
                    field.Description = "Country";
                    report.Fields.Add(field);
                }                
                if (IsSelectedValue(State))
                {                    
                    if (MapType == "USA" || MapType == "Australia")
                    {
                        Field field = new Field(State);
                        field.Description = "State";
                        report.Fields.Add(field);
                    }                    
                }
                if (IsSelectedValue(Postal))
                {
                    Field field = new Field(Postal);
                    field.Description = "Postal";
                    report.Fields.Add(field);                    
                }
                // The city field is remembered because the geo-table join below is built on its
                // column.
                if (IsSelectedValue(City))
                {
                    Field field = new Field(City);
                    field.Description = "City";
                    report.Fields.Add(field);
                    hasCity = true;
                    cityField = field;
                }
                if (IsSelectedValue(Latitude))
                {
                    Field field = new Field(Latitude);
                    field.Description = "Latitude";
                    report.Fields.Add(field);
                    hasLat = true;                    
                }
                if (IsSelectedValue(Longitude))
                {
                    Field field = new Field(Longitude);
                    field.Description = "Longitude";
                    report.Fields.Add(field);
                    hasLong = true;                    
                }

                // AutoZoom is always written once a map type is set. The labels are only written
                // when IsSelectedValue accepts them.
                report.MapSettings.AutoZoom = AutoZoom;

                if (IsSelectedValue(ShadingLabel))
                {
                    report.MapSettings.ShadingLabel = ShadingLabel;
                }

                if (IsSelectedValue(IndicatorLabel))
                {
                    report.MapSettings.IndicatorLabel = IndicatorLabel;
                }

                Report detailReport = AdHocContext.CurrentReportSet.ExistingDetailOrNull;

                // The shading value becomes a field described "ShadingValue", built from a
                // calculated-field reference or a plain column as in OnPreRender. It is marked not
                // to be formatted and carries the target report when one is chosen. If a
                // calculated reference matches no detail field, nothing is added.
                if (IsSelectedValue(ShadingValue))
                {
                    Field shadingField = null;
                    if (ShadingValue.StartsWith(Filter.CalcFieldPrefix) && detailReport != null)
                    {
                        string shadingFieldGuid = ShadingValue.Substring(Filter.CalcFieldPrefix.Length);
                        for (int i = 0; i < detailReport.Fields.Count; i++)
                        {
                            if (detailReport.Fields[i].GUID == shadingFieldGuid)
                            {
                                shadingField = new Field(detailReport.Fields[i].DbColumn.FullName);
                                shadingField.CalcDescription = detailReport.Fields[i].Description;
                                shadingField.CalcFieldId = shadingFieldGuid;
                                break;
                            }
                        }
                    }
                    else
                    {
                        shadingField = new Field(ShadingValue);
                        if (!string.IsNullOrEmpty(ShadingFunction) && ShadingFunction != "...")
                        {
                            shadingField.AggregateFunctionKey = ShadingFunction;
                        } 
                    }
                    if (shadingField != null)
                    {
                        shadingField.ShouldBeFormatted = false;
                        shadingField.Description = "ShadingValue";
                        if (IsSelectedValue(ShadingTargetReport))
                        {
                            shadingField.TargetReport = ShadingTargetReport;
                        }

                        report.Fields.Add(shadingField);
                    }
                }
                
                // The dot size value is handled like the shading value but described
                // "DotSizeValue". hasDotsize is set only when a field was actually added.
                if (IsSelectedValue(DotSizeValue))
                {
                    Field shadingField = null;
                    if (DotSizeValue.StartsWith(Filter.CalcFieldPrefix) && detailReport != null)
                    {
                        string shadingFieldGuid = DotSizeValue.Substring(Filter.CalcFieldPrefix.Length);
                        for (int i = 0; i < detailReport.Fields.Count; i++)
                        {
                            if (detailReport.Fields[i].GUID == shadingFieldGuid)
                            {
                                shadingField = new Field(detailReport.Fields[i].DbColumn.FullName);
                                shadingField.CalcDescription = detailReport.Fields[i].Description;
                                shadingField.CalcFieldId = shadingFieldGuid;
                                break;
                            }
                        }
                    }
                    else
                    {
                        shadingField = new Field(DotSizeValue);
                        if (!string.IsNullOrEmpty(DotFunction) && DotFunction != "...")
                        {
                            shadingField.AggregateFunctionKey = DotFunction;
                        }                            
                    }
                    if (shadingField != null)
                    {
                        shadingField.ShouldBeFormatted = false;
                        shadingField.Description = "DotSizeValue";
                        if (IsSelectedValue(ValueTargetReport))
                        {
                            shadingField.TargetReport = ValueTargetReport;
                        }
                        report.Fields.Add(shadingField);
                        hasDotsize = true;
                    }
                }
                if (IsSelectedValue(ShadingEffect))
                {
                    report.MapSettings.ShadingDdEffect = ShadingEffect;
                }
                if (IsSelectedValue(ValueEffect))
                {
                    report.MapSettings.ValueDdEffect = ValueEffect;
                }
                
                // The colors are checked only for emptiness, because "White" and "Red" are real
                // choices rather than placeholders.
                if (!string.IsNullOrEmpty(FillFromColor))
                {
                    report.MapSettings.FillFromColor = FillFromColor;
                }

                if (!string.IsNullOrEmpty(FillToColor))
                {
                    report.MapSettings.FillToColor = FillToColor;
                }

                // Every location field gets the GROUP aggregate key, while the two value fields
                // keep the functions chosen for them. The latitude and longitude fields added
                // below set GROUP themselves, since they come after this loop.
                foreach (Field field in report.Fields)
                {
                    if (field.Description != "DotSizeValue" && field.Description != "ShadingValue")
                    {
                        field.AggregateFunctionKey = StandardAggregateFunctionKey.GROUP;
                    }
                }

                // When indicator dots are sized by city but latitude or longitude is missing, the
                // coordinates are taken from the configured geo data table. This needs that table
                // to be already joined in the report set or to exist in the database schema.
                if (hasDotsize && hasCity)
                {
                    if (!hasLat || !hasLong)
                    {
                        if (!string.IsNullOrEmpty(AdHocSettings.GeoDataTable))
                        {
                            bool isGoodTable = false;

                            foreach (JoinedTable joinedTable in report.ParentReportSet.JoinedTables)
                            {   
                                if (joinedTable.TableName == AdHocSettings.GeoDataTable)
                                {
                                    isGoodTable = true;
                                    break;
                                }
                            }
                            if (!isGoodTable)
                            {
                                bool geoTableIsCool;
                                DatabaseSchema databaseSchema = AdHocContext.Driver.DatabaseSchema;
                                // The schema's table read lock is taken only for the Contains
                                // check and is released when the using block disposes it.
                                using (databaseSchema.ReadLockTables)
                                {
                                    geoTableIsCool = databaseSchema.Tables.Contains(AdHocSettings.GeoDataTable);
                                }

                                if (geoTableIsCool)
                                {
                                    // Inner-joins the geo table's [City] column to the chosen city
                                    // column. Being an inner join, it drops rows whose city has no
                                    // match in the geo table.
                                    JoinedTable joinedTable = new JoinedTable();
                                    joinedTable.TableName = AdHocSettings.GeoDataTable;
                                    joinedTable.RightConditionTable = cityField.DbColumn.Table.SqlName;
                                    joinedTable.RightConditionColumn = cityField.DbColumn.SqlName;
                                    joinedTable.LeftConditionColumn = string.Format("{0}.[City]", AdHocSettings.GeoDataTable);
                                    joinedTable.JoinType = JoinType.INNER;
                                    report.ParentReportSet.JoinedTables.Add(joinedTable);
                                    isGoodTable = true;
                                }
                            }

                            if (isGoodTable)
                            {
                                if (!hasLat)
                                {
                                    // For a geo table named Geo, this yields "Geo.[Latitude]". The
                                    // value is stored in the property and in CurrentReportValues,
                                    // so later reads during this request see it, and it is added
                                    // as a GROUP field described "Latitude".
                                    Latitude = string.Format("{0}.[Latitude]", AdHocSettings.GeoDataTable);
                                    CurrentReportValues["Latitude"] = Latitude;
                                    Field field = new Field(Latitude);
                                    field.Description = "Latitude";
                                    field.AggregateFunctionKey = StandardAggregateFunctionKey.GROUP;
                                    report.Fields.Add(field);
                                }
                                if (!hasLong)
                                {
                                    Longitude = string.Format("{0}.[Longitude]", AdHocSettings.GeoDataTable);
                                    CurrentReportValues["Longitude"] = Longitude;
                                    Field field = new Field(Longitude);
                                    field.Description = "Longitude";
                                    field.AggregateFunctionKey = StandardAggregateFunctionKey.GROUP;
                                    report.Fields.Add(field);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marks the report as restricted if any of its fields maps to a column in the configured
        /// hidden-column table. The flag is never cleared here, and it only affects rendering when
        /// this runs before OnPreRender.
        /// </summary>
        protected override void UpdateControlState(AdHoc.Report report)
        {
            Hashtable map = AdHocSettings.HiddenColumnsLower;

            foreach (Field field in report.Fields)
            {
                if (Utility.HashtableContainsColumnKey(map, field.DbColumn))
                {
                    _restrictedReport = true;
                }
            }
        }
    }
}
