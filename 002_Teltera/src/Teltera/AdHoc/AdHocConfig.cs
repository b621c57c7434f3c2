using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Web;
using System.Xml;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using System.Reflection;
using Teltera.AdHoc.Thumbnails;
using AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Base class for custom report configurations.
    /// Files that inherit this must be filled in to read/write ReportSet data to/from the user's data store.
    /// The inheritor must have a default constructor.  Use AdHocSettings.AdHocConfigType to set the config class.
    /// </summary>
    [Serializable]
    public abstract class AdHocConfig : IReportSetEventWatcher
    {
        public static AdHocConfigFactory CustomConfigFactory = null;

        /// <summary>
        /// Don't call this directly; use AdHocContext.Config.
        /// Load the report with the given name into the given ReportSet instance.
        /// If the given name is NULL or empty string, load the default report.
        /// Use the AdHocContext.Driver property to get the driver.  Do not instantiate a driver directly.
        /// </summary>
        public abstract ReportSet LoadReportSet(ReportInfo reportInfo, DatabaseSchema schema);

        /// <summary>
        /// Don't call this directly; use AdHocContext.Config.
        /// Save the report with the given name based on the given ReportSet instance.
        /// Use the AdHocContext.Driver property to get the driver.  Do not instantiate a driver directly.
        /// </summary>
        public abstract void SaveReportSet(ReportInfo reportInfo, ReportSet reportSet);

        /// <summary>
        /// Don't call this directly; use AdHocContext.Config.
        /// Delete the report with the given name.
        /// </summary>
        public abstract void DeleteReportSet(ReportInfo reportInfo);

        /// <summary>
        /// Don't call this directly; use AdHocConfig.FilteredListReports.
        /// Return the full list of report names.
        /// </summary>
        public abstract ReportInfo[] ListReports();

        /// <summary>
        /// Don't call this directly; use AdHocContext.Config.
        /// Get the HTML template for a report set to support use of Teltera forms.
        /// <param name="reportName">The name of the report</param>
        /// <returns>The HTML template</returns>
        internal abstract string LoadTemplate(ReportInfo reportInfo, ReportListAuxData auxData);

        /// <summary>
        /// Don't call this directly; use AdHocContext.Config.
        /// Delete a report template.
        /// </summary>
        public abstract void DeleteTemplate(string templateName);

        /// <summary>
        /// Don't call this directly; use AdHocContext.Config.
        /// Save a report template.
        /// <param name="templateName">The name of the report</param>
        /// <param name="templateData">The template</param>
        /// </summary>
        public abstract void SaveTemplate(string templateName, string templateData);

        /// <summary>
        /// Don't call this directly; use AdHocConfig.Thumbnails.
        /// Loads thumbnail image
        /// </summary>
        /// <param name="reportInfo"></param>
        /// <returns></returns>
        public abstract byte[] LoadThumbnail(ReportInfo reportInfo);

        /// <summary>
        /// Don't call this directly; use AdHocConfig.Thumbnails.
        /// Saves the thumbnail
        /// </summary>
        /// <param name="reportInfo">ReportInfo object</param>
        /// <param name="thumbnail">Thumbnail</param>
        public abstract void SaveThumbnail(ReportInfo reportInfo, Bitmap thumbnail);

        /// <summary>
        /// Don't call this directly; use AdHocConfig.Thumbnails.
        /// Deteles the thumbnail
        /// </summary>
        /// <param name="reportInfo">ReportInfo object</param>
        public abstract void DeleteThumbnail(ReportInfo reportInfo);

        /// <summary>
        /// Don't call this directly; use AdHocConfig.Thumbnails.
        /// Does the thumbnail exist?
        /// </summary>
        /// <param name="reportInfo">ReportInfo object</param>
        public abstract bool ThumbnailExists(ReportInfo reportInfo);

        /// <summary>
        /// Checks if the method with the given name has been overridden in the custom config class
        /// </summary>
        /// <param name="methodName">Method name</param>
        /// <param name="arguments">Parameters</param>
        internal static bool MethodIsOverriddenInCustomConfig(string methodName, Type[] arguments, AdHocConfig config = null)
        {
            // Without a config instance there is nothing to inspect, so the method reports "not
            // overridden".
            if (config == null)
            {
                return false;
            }
            else
            {
                // The key joins the method name and each argument type's full name with the
                // control character 7, which cannot occur in type or method names, so two
                // signatures never share a key. For example, GetOperatorList(SqlType, bool)
                // becomes "AdHocConfig", then the name, then each type name, each joined by char
                // 7. PickOrCreate keeps the result for the rest of the request, so the reflection
                // runs once per signature per request.
                string key = string.Format("AdHocConfig{1}{0}{1}{2}", methodName, (char)7, string.Join(((char)7).ToString(), arguments.Select(a => a.FullName).ToArray()));
                return RequestToolkit.PickOrCreate(
                    key,
                    () =>
                    {
                        // GetMethod matches the exact argument types. DeclaringType is the most
                        // derived class that declares the method, so an override placed only in
                        // the built-in DatabaseAdHocConfig or FileSystemAdHocConfig does not count
                        // as custom.
                        var type = config.GetType().GetMethod(methodName, arguments).DeclaringType;
                        return type != typeof(AdHocConfig) &&
                               type != typeof(DatabaseAdHocConfig) &&
                               type != typeof(FileSystemAdHocConfig);
                    });
            }
        }

        /// <summary>
        /// Customize the CultureInfo instances AdHoc is to use to set the Thread's culture information.
        /// This method may be called several times with a different neutral culture instance each time.
        /// It will be called at least once with 'CultureInfo.InvariantCulture'.
        /// </summary>
        /// <param name="info"></param>
        public virtual void CustomizeCulture(CultureInfo info)
        {
        }

        /// <summary>
        /// This function can be overriden to instantiate some descendant of ReportInfoLite in order to return required data.
        /// </summary>
        /// <param name="categoryCharacter"></param>
        /// <param name="ri"></param>
        /// <param name="rs"></param>
        /// <returns></returns>
        public virtual ReportInfoLite InstantiateReportInfoForReportList(char categoryCharacter, ReportInfo ri, ReportSet rs)
        {
            var info = new ReportInfoLite();
            info.Initialize(categoryCharacter, ri, rs);
            return info;
        }

        /// <summary>
        /// Allows changing the tree of dashboards. Does nothing by default.
        /// </summary>
        /// <param name="dashboardsTree">Dashboards tree</param>
        public virtual void ProcessDashboardsTree(List<Tuple<string, List<string>>> dashboardsTree)
        {
        }

        /// <summary>
        /// Return false to prevent a Filter with the given fullColumnName from appearing in Filters.
        /// Filters will always default to prevent filtering by 'Hidden' columns.
        /// Filters will never be allowed with an empty or NULL fullColumnName.
        /// The default implementation uses AdHocSettings.FiltersRegex.
        /// </summary>
        /// <param name="fullColumnName">fullColumnName = AliasDatabase.AliasTable.AliasColumn</param>
        /// <param name="columnName">columnName = AliasColumn</param>
        /// <returns>Should a field be allowed in filters?</returns>
        public virtual bool IsFieldAllowedInFilters(string fullColumnName, string columnName)
        {
            return string.IsNullOrEmpty(AdHocSettings.FiltersRegex) ||
                !Regex.IsMatch(columnName, AdHocSettings.FiltersRegex, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Archive the output of a report for later viewing - does not generate output.
        /// </summary>
        public virtual void ArchiveReportOutput(ReportSet reportSet, string[] emails, string extension, byte[] data)
        {
        }

        /// <summary>
        /// Replaces the data that goes into older Editor HTML tags. In particular this would include the href= attribute for img
        /// tags.  This function may also be used to change things like the title source for anchor tags.
        /// </summary>
        public virtual String AdjustReportOutput(String reportData)
        {
            return reportData;
        }

        /// <summary>
        /// Allows applications to modify page title, logo and custom inputs
        /// </summary>
        [Obsolete()]
        public virtual void ConfigureSettings()
        {
        }

        /// <summary>
        /// Customizes the chart. Does nothing by default.
        /// </summary>
        public virtual void CustomizeChart(object chart)
        {
            // do nothing;
        }

        public virtual void CustomizeChart(object chart, Hashtable properties)
        {
        }

        /// <summary>
        /// This method should be overridden to achieve multi-series resolving
        /// </summary>
        public virtual void CustomizeDundasChart(object chart, Hashtable properties, Type chartType)
        {
            // do nothing;
        }

        public virtual string[] PostProcessHighChartLabels(Report report, string[] labels)
        {
            return labels;
        }

        /// <summary>
        /// Customize gauge
        /// </summary>
        /// <param name="value">Gauge value</param>
        /// <param name="min">Gauge minimum</param>
        /// <param name="max">Gauge maximum</param>
        /// <param name="name">Gauge name</param>
        /// <returns></returns>
        public virtual System.Drawing.Image CustomizeGuage(double value, double min, double max, string name, System.Drawing.Image guageImage)
        {
            return guageImage;
        }

        /// <summary>
        /// This function can be overloaded to get the list of operators for filtering which should appear in Filters.
        /// </summary>
        /// <param name="type">SQL type</param>
        /// <param name="isStoredProcedureUsed">Is a stored procedure being used in this report model?</param>
        /// <returns></returns>
        public virtual string[] GetOperatorList(SqlType type, bool isStoredProcedureUsed)
        {
            Log.WriteToLog(
                LogArea.ReportsHandling,
                LogCommand.AddMethodCallNote,
                   "AdHocConfig",
                   "GetOperatorList",
                   LogCommand.AddVariableBaseDesc,
                            "type", type, true,
                   LogCommand.AddVariableBaseDesc,
                            "isStoredProcedureUsed", isStoredProcedureUsed, true);
            Hashtable operatorList = this.GetOperatorListInternal(type, isStoredProcedureUsed, false, "");
            List<string> retList = new List<string>();
            foreach (object valuesListObj in operatorList.Values)
            {
                var valuesList = valuesListObj as ListItemCollection;
                foreach (ListItem item in valuesList)
                {
                    retList.Add(item.Text);
                }
            }
            Log.WriteToLog(
                LogArea.ReportsHandling,
                LogCommand.AddMethodExitNote,
                   "AdHocConfig",
                   "GetOperatorList",
                   LogCommand.AddStringListBaseDesc,
                            "result", retList, true, true);
            return retList.ToArray();
        }

        /// <summary>
        /// This function can be overloaded to get the list of operators for filtering which should appear in Filters.
        /// </summary>
        /// <param name="type">SQL type</param>
        /// <param name="isStoredProcedureUsed">Is a stored procedure being used in this report model?</param>
        /// <param name="columnFullName">Column for which we are getting operator list</param>
        /// <returns></returns>
        public virtual string[] GetOperatorList(SqlType type, bool isStoredProcedureUsed, string columnFullName)
        {
            Log.WriteToLog(
                LogArea.ReportsHandling,
                LogCommand.AddMethodCallNote,
                   "AdHocConfig",
                   "GetOperatorList",
                   LogCommand.AddVariableBaseDesc,
                            "type", type, true,
                   LogCommand.AddVariableBaseDesc,
                            "isStoredProcedureUsed", isStoredProcedureUsed, true,
                   LogCommand.AddStringValue,
                            "columnFullName", columnFullName);
            // If a subclass overrides the two-argument overload, that override takes over here
            // too. Custom operator lists then apply even when callers use the column-aware
            // overload, and columnFullName is ignored.
            if (this.GetType().GetMethod("GetOperatorList", new Type[] { typeof(SqlType), typeof(bool) })
                    .DeclaringType != typeof(AdHocConfig))
            {
                return this.GetOperatorList(type, isStoredProcedureUsed);
            }

            // The built-in list is grouped in a Hashtable. Only item texts are returned, in the
            // order the groups are enumerated.
            Hashtable operatorList = this.GetOperatorListInternal(type, isStoredProcedureUsed, false, columnFullName);
            List<string> retList = new List<string>();
            foreach (object valuesListObj in operatorList.Values)
            {
                var valuesList = valuesListObj as ListItemCollection;
                foreach (ListItem item in valuesList)
                {
                    retList.Add(item.Text);
                }
            }
            Log.WriteToLog(
                LogArea.ReportsHandling,
                LogCommand.AddMethodExitNote,
                   "AdHocConfig",
                   "GetOperatorList",
                   LogCommand.AddStringListBaseDesc,
                            "result", retList, true, true);
            return retList.ToArray();
        }

        /// <summary>
        /// Gets possible values for given this column
        /// This function is needed if you are going to return previous filter values from GetPreviousFilters() method
        /// Returns the list of possible values as a tree
        /// </summary>
        /// <param name="fullColumnName">Full column name</param>
        /// <param name="maxRowCount">Max count</param>
        /// <returns></returns>
        public virtual IList<ValueTreeNode> GetPossibleValuesAsTree(string fullColumnName, int maxRowCount, ReportSet rs)
        {
            Log.WriteToLog(
                LogArea.ReportsHandling,
                LogCommand.AddMethodCallNote,
                   "AdHocConfig",
                   "GetPossibleValuesAsTree",
                   LogCommand.AddVariableBaseDesc,
                            "maxRowCount", maxRowCount, true,
                    LogCommand.AddVariableBaseDesc,
                            "rs", rs, false,
                   LogCommand.AddStringValue,
                            "fullColumnName", fullColumnName);
            IList<ValueTreeNode> retList = new List<ValueTreeNode>();
            
            Hashtable vals = ResponseServer.GetExistentValuesList(fullColumnName, maxRowCount, rs);
            foreach (DictionaryEntry kvp in vals)
            {
                ValueTreeNode node = new ValueTreeNode();
                // With a single value group, the root node is labelled "All". With several groups,
                // each root is an unlabelled default node.
                if (vals.Count == 1)
                {
                    node = new ValueTreeNode("All");
                }
                node.Nodes = new List<ValueTreeNode>();
                retList.Add(node);

                foreach (ListItem li in kvp.Value as ListItemCollection)
                {
                    // This skips blank values and the "..." placeholder that heads the dropdown
                    // lists.
                    if (!String.IsNullOrEmpty(li.Value) && li.Value != "...")
                    {
                        node.Nodes.Add(new ValueTreeNode(li.Text, li.Value));
                    }
                }
            }
            Log.WriteToLog(
                LogArea.ReportsHandling,
                LogCommand.AddMethodExitNote,
                   "AdHocConfig",
                   "GetPossibleValuesAsTree");
            return retList;
        }

        /// <summary>
        /// Everything to do after custom security process (CustomLogin etc.) has been succesfully passed
        /// </summary>
        [Obsolete()]
        public virtual void PostLogin()
        {
            
        }

        /// <summary>
        /// This function can be overridden in order to get the return the list of items that appear in the equals select.
        /// This can be overridden to add custom items to the Values dropdown of the report builder.
        /// It can be called several times, please take into account that it is supposed that you could use request parameters.
        /// </summary>
        /// <param name="column">Column</param>
        /// <returns>Items list</returns>
        public virtual string[] ProcessEqualsSelectList(Database.Column column)
        {
            return null;
        }

        /// <summary>
        /// This function can be overridden in order to get the return the names and values that appear in the equals select.
        /// This can be overridden to add custom values to the Values dropdown of the report builder.
        /// </summary>
        /// <param name="column">Column containing labels and values list.</param>
        public virtual void PostProcessEqualsSelectList(Database.Column column, List<string> labels, List<string> values)
        {
        }

        /// <summary>
        /// Everything to do before saving of reportSet
        /// </summary>
        /// <param name="name"></param>
        /// <param name="reportSet">ReportSet to save</param>
        public virtual void PreSaveReportSet(string name, ReportSet reportSet)
        {
        }

        /// <summary>
        /// Everything to do after saving of reportSet
        /// </summary>
        /// <param name="name"></param>
        /// <param name="reportSet">ReportSet instance that was loaded</param>
        public virtual void PostSaveReportSet(string name, ReportSet reportSet)
        {
        }

        /// <summary>
        /// Everything to do before loading of reportSet
        /// </summary>
        /// <param name="name"></param>
        public virtual void PreLoadReportSet(string name)
        {
        }

        /// <summary>
        /// Everything to do after loading of reportSet from the storage
        /// </summary>
        /// <param name="name">Name to password</param>
        /// <param name="reportSet">ReportSet instance that was loaded</param>
        public virtual void PostLoadReportSet(string name, ReportSet reportSet)
        {
        }

        /// <summary>
        /// Everything to do before execution of reportSet
        /// </summary>
        /// <param name="reportSet">ReportSet instance to be executed</param>
        public virtual void PreExecuteReportSet(ReportSet reportSet)
        {
        }

        /// <summary>
        /// Convert Data Set so use your own customization
        /// <param name="ds">Dataset to be processed</param>
        /// <param name="reportPart">Current part of report that is being processed, it's a value of AdHocConsts.</param>
        /// </summary>
        public virtual void ProcessDataSet(DataSet ds, string reportPart)
        {

        }

        [Obsolete("Use ProcessDataSet(DataSet ds, string reportPart) instead.")]
        public virtual void ProcessDataSet(DataSet ds)
        {
        }


        /// <summary>
        /// Allow additional processing (like correction) of the row values from DataSet of report (opportunity to change dates or numbers to fit the client needs)
        /// </summary>
        /// <param name="row"></param>
        /// <param name="isTotals"></param>
        public virtual void ProcessDataRow(DataRow row, Report report, bool isTotals)
        {

        }

        /// <summary>
        /// Everything to do after execution of reportSet
        /// </summary>
        /// <param name="reportSet">ReportSet instance to be executed</param>
        public virtual void PostExecuteReportSet(ReportSet reportSet)
        {

        }

        /// <summary>
        /// Each ReportSet may contain HTML header defined by a property Header. This method provides an opportunity
        /// to return predefined header HTML code, if no given code appropriate.
        /// </summary>
        /// <param name="reportSet">REportSet object</param>
        /// <param name="results">Report results</param>
        /// <param name="print">Print</param>
        /// <param name="customHeader">Out custom header.</param>
        public virtual void GetCustomHeader(ReportSet reportSet, ReportSetResults results, bool print, out string customHeader)
        {
            customHeader = null;
        }

        /// <summary>
        /// Each ReportSet may contain HTML header as a page header. This method provides an opportunity
        /// to return predefined header page HTML code, if no given code appropriate.
        /// </summary>
        /// <param name="reportSet">REportSet object</param>
        /// <param name="results">Report results</param>
        /// <param name="print">Print</param>
        /// <param name="customHeader">Out custom header.</param>
        public virtual void GetCustomPageHeader(ReportSet reportSet, ReportSetResults results, bool print, out string customPageHeader)
        {
            customPageHeader = null;
        }


        /// <summary>
        /// Each ReportSet may contain HTML footer defined by a property Footer. This method provides an opportunity
        /// to return predefined footer HTML code, if no given code appropriate.
        /// </summary>
        /// <param name="reportSet">ReportSet object</param>
        /// <param name="results">Report results</param>
        /// <param name="print">Print</param>
        /// <param name="customFooter">Out custom footer.</param>
        public virtual void GetCustomFooter(ReportSet reportSet, ReportSetResults results, bool print, out string customFooter)
        {
            customFooter = null;
        }

        /// <summary>
        /// Return a dictionary of autorefresh values (with seconds) and according labels to be used for selection
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, int> GetAutoRefreshIntervals()
        {
            return new Dictionary<string, int>();
        }

        /// <summary>
        /// This function allows to post-process the output file that is being rendered as a result of schedule
        /// or as a result of 'Execute' request
        /// </summary>
        /// <param name="input">The content of the file that is being processed</param>
        /// <param name="MIMEType">MIMEType of input file</param>
        /// <param name="inputFileName">The name of the file that would contain the input data</param>
        /// <param name="typeOfSource">File extension of input file</param>
        /// <returns>Post-processed content of the file</returns>
        public virtual byte[] GetProcessedFileOutput(byte[] input, ref string MIMEType, string inputFileName, ref string outputFileName)
        {
            return input;
        }

        /// <summary>
        /// Returns text typed in top input field in a combobox
        /// </summary>
        /// <returns></returns>
        protected string GetEqualsAutoCompleteText()
        {
            return HttpContext.Current.Request.Params["possibleValue"];
        }

        /// <summary>
        /// Returns filters that were set using report designer
        /// </summary>
        protected Filter[] GetPreviousFilters()
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "GetPreviousFilters");
            var filters = new List<Filter>();
            if (HttpContext.Current != null)
            {
                bool keepGoing = true;
                // This reads fc0, fc1, fc2, and so on, and stops at the first missing index. A gap
                // in the numbering hides every later filter.
                for (int i = 0; keepGoing; i++)
                {
                    String column = HttpContext.Current.Request.Params["fc" + i];
                    if (column != null)
                    {
                        String operatorType = HttpContext.Current.Request.Params["fo" + i];
                        String filterParameterValueLeft = HttpContext.Current.Request.Params["fvl" + i];
                        String filterParameterValueRight = HttpContext.Current.Request.Params["fvr" + i];

                        Filter newFilter = new Filter();
                        // The designer parameter may carry the alias table after a quote
                        // character. The split keeps at most two parts: the column, then the alias
                        // table.
                        string[] cSplit = DatabaseToolkit.SplitTablesFromDesignerParam(column, new char[] { '\'' }, true, 2);
                        string cAliasTable = null;
                        if (cSplit.Length > 1)
                        {
                            column = cSplit[0];
                            cAliasTable = cSplit[1];
                        }
                        newFilter.AliasTable = cAliasTable;
                        // A column that starts with the calculated-field prefix names a calculated
                        // field id, not a database column. Column then stays null.
                        if (column.StartsWith(Filter.CalcFieldPrefix))
                        {
                            newFilter.CalcFieldId = column.Substring(Filter.CalcFieldPrefix.Length);
                        }
                        else
                        {
                            newFilter.Column = column;
                        }

                        if (operatorType != null)
                        {
                            // The "Not" prefix is removed before the "Field" suffix. For example,
                            // "NotEqualsField" sets Not and FieldFilter and leaves "Equals".
                            // Enum.Parse throws on any name that is not an OperatorTypes member.
                            if (operatorType.StartsWith("Not"))
                            {
                                newFilter.Not = true;
                                operatorType = operatorType.Substring(3, operatorType.Length - 3);
                            }
                            if (operatorType.EndsWith("Field"))
                            {
                                newFilter.FieldFilter = true;
                                operatorType = operatorType.Substring(0, operatorType.Length - 5);
                            }

                            newFilter.Operator = (OperatorTypes)Enum.Parse(typeof(OperatorTypes), operatorType);
                        }
                        // ot only decides how the request values are read below;
                        // newFilter.Operator keeps the parsed operator.
                        OperatorTypes ot = newFilter.Operator;
                        // change the calendar filters operator type if show field as value dropdown is switched on
                        if (newFilter.FieldFilter && AdHocSettings.ShowFieldAsValueDropDown)
                        {
                            // Simply check all these operators from rightmost to leftmost - it doesn't matter ot be <= or >=, because either of them are changed to a different filter control in show field as value dropdown mode
                            if ((ot == OperatorTypes.Equals)
                                || (ot == OperatorTypes.GreaterThan)
                                || (ot == OperatorTypes.LessThan))
                            {
                                ot = OperatorTypes.Equals_Select;
                            }
                        }

                        switch (ot)
                        {
                            case OperatorTypes.Equals_TextArea:
                                // The date flag is true only when the filter resolves to a
                                // database column of type DateTime.
                                newFilter.Value = filterParameterValueLeft.AnalyzeForCopyPaste(newFilter.DbColumn != null && newFilter.DbColumn.SqlType == SqlType.DateTime);
                                break;
                            case OperatorTypes.Equals:
                            case OperatorTypes.EqualsCalendar:
                            case OperatorTypes.Like:
                            case OperatorTypes.BeginsWith:
                            case OperatorTypes.EndsWith:
                            case OperatorTypes.LessThan:
                            case OperatorTypes.GreaterThan:
                            case OperatorTypes.LessThanNot:
                            case OperatorTypes.GreaterThanNot:
                            case OperatorTypes.LessThan_DaysOld:
                            case OperatorTypes.GreaterThan_DaysOld:
                            case OperatorTypes.Equals_DaysOld:
                            case OperatorTypes.EqualsPopup:
                            case OperatorTypes.Equals_Autocomplete:
                            case OperatorTypes.Equals_TreeView:
                                newFilter.Value = filterParameterValueLeft;
                                break;
                            case OperatorTypes.Between:
                                // For range operators, the left value goes in slot 0 and the right
                                // value in slot 1.
                                newFilter.Values.SetValue(filterParameterValueLeft, 0);
                                newFilter.Values.SetValue(filterParameterValueRight, 1);
                                break;
                            case OperatorTypes.Equals_Select:
                            case OperatorTypes.Equals_Multiple:
                            case OperatorTypes.Equals_CheckBoxes:
                                newFilter.Value = filterParameterValueLeft;
                                break;
                            case OperatorTypes.InTimePeriod:
                                newFilter.Value = filterParameterValueLeft;
                                break;
                            case OperatorTypes.BetweenTwoDates:
                                newFilter.Values.SetValue(filterParameterValueLeft, 0);
                                newFilter.Values.SetValue(filterParameterValueRight, 1);
                                break;
                        }
                        // we need to keep filters without dbcolumn to restore them in 'linked' filters case
                        if (newFilter.Column != null)
                        {
                            // Only filters with a database column reach the result;
                            // calculated-field filters parsed above are not returned.
                            filters.Add(newFilter);
                        }
                    }
                    else
                    {
                        keepGoing = false;
                    }
                }
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "GetPreviousFilters",
                LogCommand.AddFilterListData, "result", filters, true, true);
            return filters.ToArray();
        }

        /// <summary>
        /// The removal key ends at "#" without a tenant, so as a prefix it matches the entries for
        /// every tenant. For example, "ReportSetCache_Sales#" covers "ReportSetCache_Sales#acme"
        /// and "ReportSetCache_Sales#_global_".
        /// </summary>
        private static string GetReportCacheKey(string reportName, ReportInfo reportInfo, bool forRemoval)
        {
            if (forRemoval)
            {
                return string.Format("ReportSetCache_{0}#", reportName);
            }
            return string.Format("ReportSetCache_{0}#{1}", reportName, reportInfo.TenantID);
        }

        private static ReportSet GetCachedReportSet(ReportInfo reportInfo, ReportListAuxData auxData)
        {
            if (!AdHocSettings.CacheReports)
            {
                return null;
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "GetCachedReportSet",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            var reportName = reportInfo.FullName;
            ReportSet toReturn = null;
            var currentUserTenantId = (AdHocSettings.CurrentUserTenantId == null) ? null : AdHocSettings.CurrentUserTenantId.ToLower();
            var reportTenantId = (reportInfo.TenantID == null) ? null : reportInfo.TenantID.ToLower();
            HttpContext ctx = HttpContext.Current;
            if (ctx != null)
            {
                // The cache is consulted only for global reports or reports of the current user's
                // tenant, compared case-insensitively. Other reports return null and are loaded
                // from storage.
                if (reportTenantId == "_global_" || reportTenantId == currentUserTenantId)
                {
                    object reportObj = ApplicationCache.Get(GetReportCacheKey(reportName, reportInfo, false), ctx);
                    // A failed load is cached as its exception and rethrown on every hit until the
                    // entry is cleared, so storage is not retried on each request.
                    if (reportObj is Exception)
                    {
                        Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddStringValue, "report is Exception", (reportObj as Exception).Message);
                        throw reportObj as Exception;
                    }
                    else if (reportObj is string)
                    {
                        Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddStringValue, "report is string",(string)reportObj);
                        ReportSet rs = new ReportSet();
                        // Cached XML is parsed without schema binding. The caller's flag is put
                        // back afterwards so auxData is unchanged for later loads.
                        bool store = auxData.ForceSkipSchemaBinding;
                        auxData.ForceSkipSchemaBinding = true;
                        rs.ReadXml(reportObj as string, auxData);
                        auxData.ForceSkipSchemaBinding = store;
                        toReturn = rs;
                    }
                }
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "GetCachedReportSet",
                LogCommand.AddVariableBaseDesc, "result", toReturn, false);
            return toReturn;
        }

        private static void CacheReportSet(ReportInfo reportInfo, object reportSet)
        {
            if (!AdHocSettings.CacheReports)
            {
                return;
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "CacheReportSet",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, true,
                LogCommand.AddVariableBaseDesc, "reportSet", reportSet, false);
            var reportName = reportInfo.FullName;
            if (reportSet is Exception)
            {
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddStringValue, "reportSet is Exception", (reportSet as Exception).Message);
                ApplicationCache.Put(GetReportCacheKey(reportName, reportInfo, false), reportSet, null);
            }
            else if (reportSet is ReportSet)
            {
                // The ReportSet is stored as XML, so each cache hit parses a new instance and no
                // caller can change the cached copy.
                ApplicationCache.Put(GetReportCacheKey(reportName, reportInfo, false), (reportSet as ReportSet).WriteXmlWithoutAnyChanges(), null);
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "CacheReportSet");
        }

        /// <summary>
        /// Clears the report set cache
        /// </summary>
        /// <param name="reportInfo">ReportInfo</param>
        public static void ClearCachedReportSet(ReportInfo reportInfo)
        {
            if (!AdHocSettings.CacheReports)
            {
                return;
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "ClearCachedReportSet",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            var reportName = reportInfo.FullName;
            var key = GetReportCacheKey(reportName, reportInfo, true);
            // Removal is by prefix because entries are stored per tenant and this call is
            // tenant-independent.
            ApplicationCache.RemoveMultiple(checkKey => checkKey.StartsWith(key));
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "ClearCachedReportSet");
        }

        /// <summary>
        /// Invalidates all 'filtered' caches (fully and on all servers, if such feature is enabled)
        /// </summary>
        public void InvalidateFilteredCaches()
        {
            // Local invalidation runs only when the broadcast returns false.
            if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateFilteredCaches, "1"))
            {
                return;
            }
            InvalidateFilteredCachesLocal();
        }

        internal void InvalidateFilteredCachesLocal()
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "InvalidateFilteredCaches");
            // Only the two built-in config kinds have a list cache; other configs invalidate
            // nothing here.
            if (this is DatabaseAdHocConfig)
            {
                var dac = this as DatabaseAdHocConfig;
                LrcStorage.GetOrCreateLrc(ListTenants(true), 
                                          dac.SavedReportsTable, 
                                          dac.CurrentDriver).Invalidate();
            }
            else if (this is FileSystemAdHocConfig)
            {
                var fac = this as FileSystemAdHocConfig;
                LrcStorage.GetOrCreateLrc(ListTenants(true),
                                          fac.ReportPath).Invalidate();
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "InvalidateFilteredCaches");
        }

        /// <summary>
        /// Returns report set as its owner would see it (not filtered by access)
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <returns>A ReportSet instance</returns>
        public virtual ReportSet LoadReportSet(string reportName)
        {
            throw new CustomNotImplementedException("Calling base.LoadReportSet() not supported.  Please override the method completely with custom behavior.");
        }

        /// <summary>
        /// Returns report set as its owner would see it (not filtered by access)
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <returns>A ReportSet instance</returns>
        internal ReportSet LoadReportSetInternal(ReportInfo reportInfo, ReportListAuxData auxData)
        {

            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "LoadReportSetInternal",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            // A DoNotCache load first drops any cached entry, so a later cached load cannot return
            // data older than this one.
            if (reportInfo.OptionActive(ReportSetLoadOptions.DoNotCache) && auxData.Setting_CacheReports)
            {
                ClearCachedReportSet(reportInfo);
            }
            // _tryUseCache lets an instance bypass cache reads while still writing fresh results
            // to the cache.
            ReportSet loadedReportSet = (auxData.Setting_CacheReports && _tryUseCache && !reportInfo.OptionActive(ReportSetLoadOptions.DoNotCache)) ?
                GetCachedReportSet(reportInfo, auxData) :
                null;
            if (loadedReportSet == null)
            {
                auxData.Setting_ReportSetEventWatchers.PreLoadReportSet(reportInfo.FullName);
                try
                {
                    // The abstract LoadReportSet receives only the schema. Storing auxData in the
                    // request lets overrides reach it under this key.
                    RequestToolkit.Store("LoadReportSet_Call_ReportListAuxData", auxData);
                    loadedReportSet = LoadReportSet(reportInfo, auxData.DatabaseSchema);
                    // The template is attached only when the license allows forms and the caller
                    // did not opt out of it.
                    if (loadedReportSet != null && auxData.License.FormsAllowed  && !reportInfo.OptionActive(ReportSetLoadOptions.DoNotLoadTemplate))
                    {
                        loadedReportSet.TemplateHtml = LoadTemplate(reportInfo, auxData);
                    }
                    Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddVariableBaseDesc, "result", loadedReportSet, false);

                    // Old drilldowns check
                    if (loadedReportSet != null)
                    {
                        // Assign default OldDrilldown value, if it is empty
                        foreach (var r in loadedReportSet.Reports.All)
                        {
                            foreach (var f in r.Fields.Where(f => f!=null && f.IsOldDrilDown && String.IsNullOrEmpty(f.TargetReport)))
                            {
                                // This fills the default drilldown target as category, category
                                // character, name, then " Details". For example, category "Sales",
                                // character '\' and name "Q1" give "Sales\Q1 Details". Without a
                                // category it is "Q1 Details".
                                string increment = String.IsNullOrEmpty(reportInfo.Category) ? "" : reportInfo.Category + auxData.Setting_CategoryCharacter;
                                increment += reportInfo.Name;
                                f.TargetReport = increment + " Details";
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Log.WriteError(Log.AddReportInfoData("reportInfo", reportInfo, true), ex);
                    // The failure is cached before it is rethrown, so the next request fails fast
                    // from the cache.
                    if (auxData.Setting_CacheReports && !reportInfo.OptionActive(ReportSetLoadOptions.DoNotCache))
                    {
                        CacheReportSet(reportInfo, ex);
                    }
                    throw;
                }
                finally
                {
                    // PostLoad watchers run even on failure, receiving null in that case.
                    auxData.Setting_ReportSetEventWatchers.PostLoadReportSet(reportInfo.FullName, loadedReportSet);
                }
                // Only successful loads are cached as a ReportSet; a null result is not cached.
                if (auxData.Setting_CacheReports && loadedReportSet != null && !reportInfo.OptionActive(ReportSetLoadOptions.DoNotCache))
                {
                    CacheReportSet(reportInfo, loadedReportSet);
                }
            }
            // This runs for cache hits and fresh loads alike. Name and category therefore always
            // come from reportInfo, not from the stored data, and the id map is refreshed on every
            // load.
            if (loadedReportSet != null)
            {
                loadedReportSet.ReportName = reportInfo.Name;
                loadedReportSet.ReportCategory = reportInfo.Category;
                reportInfo.CreatedDate = loadedReportSet.DateCreated;
                reportInfo.ModifiedDate = loadedReportSet.DateModified;
                SaveReportSetID(loadedReportSet.ReportID, reportInfo.FullName);
                Utility.ExtendReportInfo(loadedReportSet, reportInfo, auxData);
                loadedReportSet.CheckHiddenColumnsUsage();
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "LoadReportSetInternal",
                LogCommand.AddVariableBaseDesc, "result", loadedReportSet, false, false);
            return loadedReportSet;
        }
        /// <summary>
        /// Returns report set as its owner would see it (not filtered by access)
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <returns>A ReportSet instance</returns>
        internal ReportSet LoadReportSetInternal(ReportInfo reportInfo)
        {
            return LoadReportSetInternal(reportInfo, new ReportListAuxData());
        }
        /// <summary>
        /// Checks for access
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <returns>A ReportSet instance or NULL</returns>
        internal ReportSet LoadFilteredReportSet(ReportInfo reportInfo, ReportListAuxData auxData)
        {
            ReportSet rs;
            try
            {
                // Any load error is logged and turned into null, so callers cannot tell a failure
                // from a report they may not load.
                rs = LoadReportSetInternal(reportInfo, auxData);
            }
            catch (Exception ex)
            {
                Log.WriteError(Log.AddReportInfoData("reportInfo", reportInfo, true), ex);
                rs = null;
            }
            if (rs != null && rs.CanBeLoaded)
            {
                return rs;
            }
            return null;
        }
        /// <summary>
        /// Checks for access
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <returns>A ReportSet instance or NULL</returns>
        internal ReportSet LoadFilteredReportSet(ReportInfo reportInfo)
        {
            return LoadFilteredReportSet(reportInfo, new ReportListAuxData());
        }

        /// <summary>
        /// Checks for access
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <returns>A ReportSet instance or NULL</returns>
        public ReportSet LoadFilteredReportSet(string reportName)
        {
            var tenants = ListTenants(true);
            var reportInfo = new ReportInfo(reportName);
            var auxData = new ReportListAuxData();
            // Tenants are tried in ListTenants order, current tenant first and "_global_" last.
            // The first report the user can load wins, so a tenant report hides a global one with
            // the same name.
            foreach (var tenant in tenants)
            {
                reportInfo.SetTenantID(tenant);
                var loadedReportSet = LoadFilteredReportSet(reportInfo, auxData);
                if (loadedReportSet != null)
                {
                    return loadedReportSet;
                }
            }
            return null;
        }

        internal Report LoadReport(DashboardItem item, int maxReportInLine, bool useInternalReportSetLoad)
        {
            Log.WriteToLog(LogArea.ReportsHandling,
                           LogCommand.AddMethodCallNote,
                           "AdHocConfig",
                           "LoadReport",
                           LogCommand.AddStringValue,
                                    "item.ReportSetName", item.ReportSetName);
            Report source = null;
            Report copy = null;
            ReportSet reportSet;
            if (useInternalReportSetLoad)
            {
                // The internal load skips the access check and tries only the tenant already set
                // on a new ReportInfo.
                reportSet = LoadReportSetInternal(new ReportInfo(item.ReportSetName));
            }
            else
            {
                reportSet = LoadFilteredReportSet(item.ReportSetName);
            }
            if (reportSet != null)
            {
                string internalName = string.Format("{0}@{1}", item.ReportName, item.ReportSetName);
                // Dashboard detail parts may be stored under "Name@Set"; the plain name is the
                // fallback.
                if (item.ReportName == "Detail" && reportSet.Reports.Contains(internalName))
                {
                    source = reportSet.Reports[internalName];
                }
                if (source == null)
                {
                    source = reportSet.Reports[item.ReportName];
                }
                if (source == null)
                {
                    return null;
                }
                copy = new Report();
                // An XML round trip makes a deep copy, so the position and filter changes below
                // never touch the loaded ReportSet's part.
                copy.ReadXml(source.WriteXml());
                copy.Position.X = item.X;
                copy.Position.Y = item.Y;
                copy.Position.RowSpan = 1;
                copy.Position.ColSpan = item.ColSpan;
                // The part inherits the set's joins only when it has none of its own.
                if (copy.JoinedTables.Count == 0)
                {
                    copy.JoinedTables.ReadXml(reportSet.JoinedTables.WriteXml());
                }
                // Set-level filters are merged in only when the part has no filters of its own.
                if (copy.Filters.Count == 0)
                {
                    var existingDetailReport = reportSet.ExistingDetailOrNull;
                    var driver = AdHocContext.Driver;
                    // Changing the columns from being directly hooked to the sub-report's database schema
                    // and linking to the ReportSet's detail report's schemas was not feasable as long as
                    // the AliasColumn property is maintained by Report and not by Column.
                    // To achieve the same result, this code instead attempts to move filters applied to
                    // the ReportSet's detail report's database schema into 'calculated filters' against the
                    // subreport's schema so that they will always be applied to the given report.
                    var reportSetFilters = new FilterCollection();
                    // Filters are copied through XML, so the set's own filters stay untouched when
                    // UpdateCalcField runs below.
                    reportSetFilters.ReadXml(reportSet.Filters.WriteXml());
                    for(int i = 0; i < reportSetFilters.Count; i++)
                    {
                        var filter = reportSetFilters[i];

                        // Add 'calculated filters' that do not refer to a database field
                        if (filter.Column == null)
                        {
                            // If this filter targets a calculated field in the sub-report, add it
                            if (source.Fields.Any(fi => (fi.GUID == filter.CalcFieldId)))
                            {
                                copy.Filters.Add(filter);
                            }
                            // Otherwise, attempt to see if this is a calculated field against the detail report and attempt to port them to the sub-report
                            else if (existingDetailReport != null)
                            {
                                // Each ported filter gets its own parameter prefix from its index,
                                // for example "param_db3", so parameter names do not clash inside
                                // one command.
                                var uniqueKey = "db" + i.ToString();
                                filter.UpdateCalcField(existingDetailReport.Fields);
                                string cs;
                                IList parameters;
                                filter.GenerateSQL(false, "param_" + uniqueKey, false, out cs, out parameters);
                                if (!String.IsNullOrEmpty(cs) && parameters != null)
                                {
                                    var newFilter = new Filter();
                                    var command = driver.CreateCommand(cs);
                                    bool abortFilter = false;
                                    for(int j = 0; j < parameters.Count; j++)
                                    {
                                        var paramObj = parameters[j] as IDataParameter;
                                        // If any generated parameter is not an IDataParameter, the
                                        // whole filter is dropped rather than ported with a
                                        // partial command.
                                        if (paramObj == null)
                                        {
                                            abortFilter = true;
                                            break;
                                        }
                                        command.Parameters.Add(paramObj);
                                    }
                                    if (!abortFilter)
                                    {
                                        // The ported filter carries only serialized SQL, so it
                                        // applies against the sub-report whatever that report's
                                        // schema is.
                                        newFilter.CalcSqlOverride = SerializationToolkit.SerializeIDbCommand(command);
                                        copy.Filters.Add(newFilter);
                                    }
                                }
                            }
                        }
                        // Otherwise add the filter
                        else
                        {
                            copy.Filters.Add(filter);
                        }
                    }
                    copy.Filters.FilterLogicValue = reportSet.Filters.FilterLogicValue;
                }
                // The copy is always renamed "Report@Set", which keeps parts from different sets
                // distinct on one dashboard.
                copy.Name = string.Format("{0}@{1}", item.ReportName, item.ReportSetName);
                // RecordCount -999 and all charts turn the scroll bar off.
                if (item.RecordCount == -999 || copy.IsChart)
                {
                    copy.DashScrollBar = false;
                }
                if (copy.ReportType != "Gauges")
                {
                    // For non-gauge parts, Top is replaced by RecordCount when it is above it or
                    // below 1. RecordCount -999 and -1 leave Top alone. For example, Top 0 with
                    // RecordCount 10 gives 10.
                    if ((copy.Top > item.RecordCount || copy.Top < 1) && (item.RecordCount != -999 && item.RecordCount != -1))
                    {
                        copy.Top = item.RecordCount;
                    }
                }
                else
                {
                    // For gauges, a positive RecordCount can only lower Top, never raise it.
                    if (item.RecordCount > 0 && item.RecordCount < copy.Top)
                    {
                        copy.Top = item.RecordCount;
                    }
                }
                copy.Title = item.Title;
                copy.Description = item.Description;
                var colors = copy.Style.Colors;
                // Each part color keeps its own value only when it was modified; otherwise it
                // takes the set's color.
                colors.AlternatingItemColor = (colors.AlternatingItemColor.Modified) ? colors.AlternatingItemColor : reportSet.Style.Colors.AlternatingItemColor;
                colors.BorderColor = (colors.BorderColor.Modified) ? colors.BorderColor : reportSet.Style.Colors.BorderColor;
                colors.HeaderColor = (colors.HeaderColor.Modified) ? colors.HeaderColor : reportSet.Style.Colors.HeaderColor;
                colors.HeaderForegroundColor = (colors.HeaderForegroundColor.Modified) ? colors.HeaderForegroundColor : reportSet.Style.Colors.HeaderForegroundColor;
                colors.ItemColor = (colors.ItemColor.Modified) ? colors.ItemColor : reportSet.Style.Colors.ItemColor;
                colors.ItemForegroundColor = (colors.ItemForegroundColor.Modified) ? colors.ItemForegroundColor : reportSet.Style.Colors.ItemForegroundColor;
                copy.TemplateHtml = reportSet.TemplateHtml;
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "LoadReport",
                LogCommand.AddVariableBaseDesc, "copy", copy, false);
            return copy;
        }


        internal Report LoadReport(DashboardItem item, int maxReportInLine)
        {
            return LoadReport(item, maxReportInLine, false);
        }

        /// <summary>
        /// Returns report set as its owner would see it (not filtered by access)
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <param name="reportSet">A ReportSet instance</param>
        public virtual void SaveReportSet(string reportName, ReportSet reportSet)
        {
            throw new CustomNotImplementedException("Calling base.SaveReportSet() not supported.  Please override the method completely with custom behavior.");
        }

        /// <summary>
        /// Returns report set as its owner would see it (not filtered by access)
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <param name="reportSet">A ReportSet instance</param>
        internal void SaveReportSetInternal(ReportInfo reportInfo, ReportSet reportSet)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "SaveReportSetInternal",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, true,
                LogCommand.AddReportSetData, "reportSet", reportSet);
            // Dates go into reportInfo before the storage call so implementations can persist
            // them.
            reportInfo.CreatedDate = reportSet.DateCreated;
            reportInfo.ModifiedDate = reportSet.DateModified;
            foreach (Report report in reportSet.Reports.All)
            {
                report.UpdateVisualizationReportSet(reportInfo);
            }
            var reportName = reportInfo.FullName;
            if (reportSet.NameChangedDuringSave)
            {
                //Name change: owner must be set to the saving user 
                reportSet.UserName = AdHocSettings.CurrentUserName;
            }
            AdHocSettings.ReportSetEventWatchers.PreSaveReportSet(reportName, reportSet);
            if (AdHocSettings.ValidateBeforeSave)
            {
                AdHocSettings.ReportSetEventWatchers.PreExecuteReportSet(reportSet);
                try
                {
                    if (AdHocSettings.ValidateBeforeSave)
                    {
                        if (!AdHocSettings.ShowDetailedSaveErrors)
                        {
                            if (!reportSet.IsValid)
                            {
                                throw new InvalidReportException();
                            }
                        }
                        else
                        {
                            string validMessage = reportSet.IsValidEx;
                            if (validMessage != null)
                            {
                                throw new InvalidReportException(validMessage);
                            }
                        }
                    }
                    AdHocSettings.ReportSetEventWatchers.PostExecuteReportSet(reportSet);
                    if (!AdHocSettings.ShowDetailedSaveErrors)
                    {
                        if (!reportSet.IsValid)
                        {
                            throw new InvalidReportException();
                        }
                    }
                    else
                    {
                        string validMessage = reportSet.IsValidEx;
                        if (validMessage != null)
                        {
                            throw new InvalidReportException(validMessage);
                        }
                    }
                }
                finally
                {
                    AdHocSettings.ReportSetEventWatchers.PostExecuteReportSet(reportSet);
                }
            }
            // The id map is refreshed before storage, so id lookups resolve to the new name even
            // if the storage call fails.
            SaveReportSetID(reportSet.ReportID, reportInfo.FullName);
            VirtualDatasourceToolkit.ConstructDatasourceFromReportSet(reportSet);
            // exclude report template html from the saved data
            string realTemplateHtml = reportSet.TemplateHtml;
            var realReportHtmls = new Dictionary<string, string>();
            var realReportCsses = new Dictionary<string, string>();
            var realReportVisPProps = new Dictionary<string, string>();
            // Template HTML, CSS and visualization properties are removed from the object before
            // storage and restored right after, so the stored ReportSet never contains them. The
            // template is saved separately below. Dashboard detail parts keep their HTML and CSS.
            reportSet.TemplateHtml = "";
            foreach (var report in reportSet.Reports.All)
            {
                if (!reportSet.IsDashBoard || !report.IsDetail)
                {
                    // Dictionary.Add throws when two parts share a name.
                    realReportHtmls.Add(report.Name, report.TemplateHtml);
                    report.TemplateHtml = "";
                    realReportCsses.Add(report.Name, report.Css);
                    report.Css = null;
                }
                if (report.IsVisualization && !String.IsNullOrEmpty(report.VisualizationPropertiesValue))
                {
                    realReportVisPProps.Add(report.Name, report.VisualizationPropertiesValue);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Hashtable json = serializer.Deserialize<Hashtable>(report.VisualizationPropertiesValue);
                    // The "nodePath" key is removed only in the stored copy; the restore below
                    // puts the full JSON back.
                    if (json.ContainsKey("nodePath"))
                    {
                        json.Remove("nodePath");
                    }
                    report.VisualizationPropertiesValue = serializer.Serialize(json);
                }
                // filters SqlOverride setting for each Report's filter to null- this is needed to ensure each time filter will display actual values
                foreach (Filter filter in report.Filters)
                {
                    // SqlOverride is cleared permanently, not restored after the save.
                    filter.SqlOverride = null;
                }
            }
            foreach (Filter filter in reportSet.Filters)
            {
                filter.SqlOverride = null;
            }
            SaveReportSet(reportInfo, reportSet);
            // restore template html
            reportSet.TemplateHtml = realTemplateHtml;
            foreach (Report report in reportSet.Reports.All)
            {
                if (realReportHtmls.ContainsKey(report.Name))
                {
                    report.TemplateHtml = realReportHtmls[report.Name];
                }
                if (realReportCsses.ContainsKey(report.Name))
                {
                    report.Css = realReportCsses[report.Name];
                }
                if (realReportVisPProps.ContainsKey(report.Name))
                {
                    report.VisualizationPropertiesValue = realReportVisPProps[report.Name];
                }
            }
            if (License.Current.FormsAllowed)
            {
                reportSet.ProcessReportSetTemplate();
                // An empty processed template deletes the stored one, so an old template cannot be
                // loaded with the new report.
                if (!String.IsNullOrEmpty(reportSet.TemplateHtml))
                {

                    SaveTemplate(reportInfo.FullName, reportSet.TemplateHtml);
                }
                else
                {
                    DeleteTemplate(reportInfo.FullName);
                }
            }
            // The cache is cleared only after the report and template writes, so a read between
            // them can still get the old cached copy.
            ClearCachedReportSet(reportInfo);
            // Watchers receive AdHocContext.CurrentReportSet, not the reportSet parameter.
            AdHocSettings.ReportSetEventWatchers.PostSaveReportSet(reportName, AdHocContext.CurrentReportSet);
            if (AdHocSettings.AllowVirtualDataSources && reportSet.ExposeAsDatasource)
            {
                try
                {
                    // Errors while refreshing virtual data sources are ignored and do not fail the
                    // save.
                    Driver.ComplementVirtualDatasources(AdHocContext.Driver.DatabaseSchema);
                }
                catch { }
            }
            reportSet.CheckHiddenColumnsUsage();
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "SaveReportSetInternal");
        }
        /// <summary>
        /// Returns report set as its owner would see it (not filtered by access)
        /// </summary>
        /// <param name="reportName">The report name</param>
        /// <param name="reportSet">A ReportSet instance</param>
        internal void SaveFilteredReportSetInternal(ReportInfo reportInfo, ReportSet reportSet)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "SaveFilteredReportSetInternal",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, true,
                LogCommand.AddReportSetData, "reportSet", reportSet);
            Teltera.AdHoc.Thumbnails.ThumbnailMaker.DeleteThumbnail(reportInfo);
            var existingReportSet = LoadFilteredReportSet(reportInfo);
            if (existingReportSet != null)
            {
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddReportSetData, "oldReportSet", existingReportSet);
                // A report has an "other owner" when its UserName is non-empty and differs from
                // the current user. Read-only then blocks only non-admins saving someone else's
                // report.
                var existingReportSetOwnerExists = existingReportSet.UserName != "" && existingReportSet.UserName != AdHocSettings.CurrentUserName;
                if ((reportInfo.ReadOnly || existingReportSet.ReadOnly) && 
                    !AdHocSettings.CurrentUserIsAdmin &&
                    existingReportSetOwnerExists)
                {
                    throw new InvalidOperationException("This report is read only and can not be deleted.");
                }
                else if (existingReportSet.UsesHiddenColumns)
                {
                    throw new InvalidOperationException("Save cancelled because given ReportSet uses some currently being hidden/unavailable fields. Use SaveAs instead.");
                }
            }
            else
            {
                // A report the user cannot see counts as new and gets the current user as owner
                // and a fresh GUID id.
                reportSet.Owner = AdHocSettings.CurrentUserName;
                reportSet.ReportID = AdHocSettings.AdHocConfig.NewReportSetID;
                try
                {
                    // This unfiltered load finds a name already taken by a report the user cannot
                    // load. Load errors count as "not found". "_TestReport" may always be
                    // overwritten.
                    existingReportSet = LoadReportSet(reportInfo, AdHocContext.Driver.DatabaseSchema);
                }
                catch (Exception e)
                {
                    Log.WriteError(Log.AddReportInfoData("reportInfo", reportInfo, true) + Log.AddReportSetData("reportSet", reportSet), e);
                }
                if (existingReportSet != null && reportInfo.FullName != "_TestReport")
                {
                    throw new ReportExistsException();
                }
            }
            SaveReportSetInternal(reportInfo, reportSet);
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "SaveFilteredReportSetInternal");
        }

        /// <summary>
        /// Delete a persisted ReportSet.
        /// </summary>
        /// <param name="reportName">The name of the report to delete.</param>
        public virtual void DeleteReportSet(string reportName)
        {
            throw new CustomNotImplementedException("Calling base.DeleteReportSet() not supported.  Please override the method completely with custom behavior.");
        }

        /// <summary>
        /// Delete a persisted ReportSet.
        /// </summary>
        /// <param name="reportName">The name of the report to delete.</param>
        internal void DeleteReportSetInternal(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "DeleteReportSetInternal",
                LogCommand.AddReportInfoData, "reportInfo", reportInfo, true);
            // The template and cache are cleaned up only after the storage delete returns; if it
            // throws, both stay.
            DeleteReportSet(reportInfo);
            if (License.Current.FormsAllowed)
            {
                DeleteTemplate(reportInfo.FullName);
            }
            ClearCachedReportSet(reportInfo);
            VirtualDatasourceToolkit.InvalidateAssociatedVirtualDatasource(reportInfo);
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "DeleteReportSetInternal");
        }

        /// <summary>
        /// Delete a persisted ReportSet.
        /// </summary>
        /// <param name="reportName">The name of the report to delete.</param>
        internal virtual void DeleteFilteredReportSetInternal(ReportInfo reportInfo)
        {
            ReportSet existing = LoadFilteredReportSet(reportInfo);
            if (existing == null)
            {
                throw new InvalidOperationException("Report not found.");
            }
            var existingReportSetOwnerExists = existing.UserName != "" && existing.UserName != AdHocSettings.CurrentUserName;
            // Delete also requires "Full Access" rights unless the user is an admin or the report
            // has no other owner.
            if ((reportInfo.ReadOnly || existing.ReadOnly || existing.GetMaxRights() != "Full Access") && 
                !AdHocSettings.CurrentUserIsAdmin &&
                existingReportSetOwnerExists)
            {
                throw new InvalidOperationException("This report is read only and can not be deleted.");
            }
            DeleteReportSetInternal(reportInfo);
        }

        /// <summary>
        /// Returns an array of report infos the current user can load (filtered by access)
        /// </summary>
        /// <returns>An array</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Dictionary<ReportInfo, ReportSet> FilteredListReportsDictionary()
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "FilteredListReportsDictionary");
            Dictionary<ReportInfo, ReportSet> reportInfosDictionary;
            DatabaseAdHocConfig dac = (this as DatabaseAdHocConfig);
            FileSystemAdHocConfig fac = (this as FileSystemAdHocConfig);
            // Only the built-in configs have a list cache. Any other config returns an empty
            // dictionary here unless it overrides this method.
            if (dac != null)
            {
                reportInfosDictionary = LrcStorage.GetOrCreateLrc(ListTenants(true), 
                                                                  dac.SavedReportsTable, 
                                                                  dac.CurrentDriver)
                                                  .FilteredListReportsDictionary();
            }
            else if (fac != null)
            {
                reportInfosDictionary = LrcStorage.GetOrCreateLrc(ListTenants(true), 
                                                                  fac.ReportPath)
                                                  .FilteredListReportsDictionary();
            }
            else
            {
                reportInfosDictionary = new Dictionary<ReportInfo, ReportSet>();
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "FilteredListReportsDictionary",
                LogCommand.AddStringValue, "result.Count", reportInfosDictionary.Count.ToString());
            return reportInfosDictionary;
        }
        public ReportSet[] GetReports()
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "GetReports");
            ReportSet[] reports;
            DatabaseAdHocConfig dac = (this as DatabaseAdHocConfig);
            FileSystemAdHocConfig fac = (this as FileSystemAdHocConfig);
            if (dac != null)
            {
                reports = LrcStorage.GetOrCreateLrc(ListTenants(true),
                                                    dac.SavedReportsTable,
                                                    dac.CurrentDriver)
                                                  .GetReports();
            }
            else if (fac != null)
            {
                reports = LrcStorage.GetOrCreateLrc(ListTenants(true),
                                                    fac.ReportPath)
                                                  .GetReports();
            }
            else
            {
                // Configs other than the two built-in kinds always get an empty array from this
                // method, which cannot be overridden.
                reports = new ReportSet[] { };
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "GetReports",
                LogCommand.AddStringValue, "result.Length", reports.Length.ToString());
            return reports;
        }

        /// <summary>
        /// Returns an array of report infos the current user can load (filtered by access)
        /// </summary>
        /// <returns>An array</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual ReportInfo[] FilteredListReports()
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "FilteredListReports");
            ReportInfo[] reports;
            DatabaseAdHocConfig dac = (this as DatabaseAdHocConfig);
            FileSystemAdHocConfig fac = (this as FileSystemAdHocConfig);
            if (dac != null)
            {
                reports = LrcStorage.GetOrCreateLrc(ListTenants(true), 
                                                    dac.SavedReportsTable, 
                                                    dac.CurrentDriver)
                                                  .FilteredListReports();
            }
            else if (fac != null)
            {
                reports = LrcStorage.GetOrCreateLrc(ListTenants(true), 
                                                    fac.ReportPath)
                                                  .FilteredListReports();
            }
            else
            {
                // Configs other than the two built-in kinds return an empty list unless they
                // override this method.
                reports = new ReportInfo[] { };
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "FilteredListReports",
                LogCommand.AddStringValue, "result.Length", reports.Length.ToString());
            return reports;
        }


        /// <summary>
        /// This virtual function can be used to apply custom rendering to items, like charts or gauges.
        /// By default, it returns true, which means that custom rendering isn't to be performed.
        /// Will be called for each existing report in ReportSet.
        /// </summary>
        /// <param name="reportSet">Currently processing ReportSet</param>
        /// <param name="results">Execution Results</param>
        /// <param name="print">Print</param>
        /// <returns>Should the result be taken from resultFromCustomRenderer field?</returns>
        [Obsolete("Please use this method overload: PerformCustomRendering(Report report, ReportQueryExecuteResult results, string appliedFilters, bool print, out string resultFromCustomRenderer)")]
        public virtual bool PerformCustomRendering(ReportSet reportSet, ReportSetResults results, bool print, out string resultFromCustomRenderer)
        {
            return FormRenderer.PerformCustomRendering(reportSet, results, print, out resultFromCustomRenderer);
        }
        /// <summary>
        /// This virtual function can be used to apply custom rendering to items, like charts or gauges.
        /// By default, it returns true, which means that custom rendering isn't to be performed.
        /// Will be called for each existing report in ReportSet.
        /// </summary>
        /// <param name="reportSet">Currently processing ReportSet</param>
        /// <param name="results">Execution Results</param>
        /// <param name="appliedFilters">Applied filters and comparisons as a string</param>
        /// <param name="print">Print</param>
        /// <returns>Should the result be taken from resultFromCustomRenderer field?</returns>
        public virtual bool PerformCustomRendering(Report report, Database.ReportQueryExecuteResult results, string appliedFilters, bool print, out string resultFromCustomRenderer)
        {
            return FormRenderer.PerformCustomRendering(report, results, appliedFilters, print, out resultFromCustomRenderer);
        }
        /// <summary>
        /// This virtual function can be used to apply custom rendering to items, like charts or gauges.
        /// By default, it returns true, which means that custom rendering isn't to be performed.
        /// Will be called for each existing report in ReportSet.
        /// </summary>
        /// <param name="reportSet">Currently processing ReportSet</param>
        /// <param name="results">Execution Results</param>
        /// <param name="print">Print</param>
        /// <returns>Should the result be taken from resultFromCustomRenderer field?</returns>
        [Obsolete("Please use this method overload: PerformCustomRendering(Report report, ReportQueryExecuteResult results, string appliedFilters, bool print, out string resultFromCustomRenderer)")]
        public virtual bool PerformCustomRendering(Report report, Database.ReportQueryExecuteResult results, bool print, out string resultFromCustomRenderer)
        {
            return PerformCustomRendering(report, results, null, print, out resultFromCustomRenderer);
        }

        /// <summary>
        /// This virtual function can be used to apply some customizations to the resulting html document
        /// </summary>
        public virtual string PerformCustomRendering(string initialHtml)
        {
            return initialHtml;
        }

        /// <summary>
        /// Don't call this directly; use AdHocContext.Config.
        /// Get the HTML template for a report set to support use of Teltera forms.
        /// <param name="reportName">The name of the report</param>
        /// <returns>The HTML template</returns>
        public virtual string LoadTemplate(string fullReportSetName)
        {
            throw new CustomNotImplementedException("Calling base.LoadTemplate() not supported.  Please override the method completely with custom behavior.");
        }

        public virtual string GetRichEditorContent(string requestData)
        {
            return "";
        }

        public virtual string SetRichEditorContent(string requestData, string content)
        {
            return "";
        }

        internal static string[] ListTenants(bool addGlobal)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "ListTenants",
                LogCommand.AddVariableBaseDesc, "addGlobal", addGlobal, true);
            var list = new List<String>();
            var currentTenant = AdHocSettings.CurrentUserTenantId;
            // The tenant id is lower-cased, and "_global_" stands in for an empty tenant. The list
            // is never empty: with no tenant and addGlobal false it is just "_global_". For
            // example, tenant "ACME" with addGlobal gives "acme", "_global_".
            if (currentTenant != null)
            {
                list.Add(currentTenant.ToLower());
            }
            if (addGlobal)
            {
                list.Add("_global_");
            }
            if (list.Contains(String.Empty))
            {
                list.Remove(String.Empty);
                list.Add("_global_");
            }
            if (list.Count == 0)
            {
                list.Add("_global_");
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "ListTenants");
            return list.ToArray();
        }


        internal Hashtable GetOperatorListInternal(SqlType type, bool isStoredProcedureUsed, bool useCustomList, string columnFullName)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "GetOperatorListInternal",
                LogCommand.AddStringValues, new[]{
                    "type", type.ToString(), 
                    "isStoredProcedureUsed", isStoredProcedureUsed.ToString(), 
                    "useCustomList", useCustomList.ToString(),
                    "columnFullName", columnFullName
                });
            // Tree operators are offered only when a subclass overrides GetPossibleValuesAsTree.
            var hasPossibleValueAsTree = (this.GetType().GetMethod("GetPossibleValuesAsTree").DeclaringType != typeof(AdHocConfig));
            var showAllColumn = false;
            var sqlType = SqlType.Unknown;
            var sqlTypeGroup = SqlTypeGroup.Other;
            // SqlType.Unknown means "type not known", so every type-specific operator group is
            // shown.
            if (type == SqlType.Unknown)
            {
                showAllColumn = true;
            }
            else
            {
                sqlType = type;
                sqlTypeGroup = Utility.GetSqlTypeGroup(sqlType);
            }
            // Stored procedure parameter fields get only the blank-keyed group: blank and plain
            // equality choices, no comparisons, strings or field comparisons.
            var spParamField = DatabaseToolkit.IsSpParamField(columnFullName);
            var groups = new Hashtable();
            var blankAndThreeStateOperators = new ListItemCollection();
            //optional operators will be added after here
            var generalOperators = new ListItemCollection();
            var booleanOperators = new ListItemCollection();
            var stringOperators = new ListItemCollection();
            var dateTimeOperators = new ListItemCollection();
            var fieldOperators = new ListItemCollection();
            var comparsionOperators = new ListItemCollection();
            // The "..." placeholder is always the first item of the unnamed group.
            blankAndThreeStateOperators.Add(new ListItem("...", "..."));
            if (spParamField)
            {
                blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["Blank"], "Blank"));
                // Binary and Text columns get no equality or comparison operators.
                if (!(sqlTypeGroup == SqlTypeGroup.Binary || sqlType == SqlType.Text))
                {
                    blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["EqualsOperator"], "Equals"));
                    if (showAllColumn || 
                        sqlTypeGroup == SqlTypeGroup.DateTime ||
                        sqlTypeGroup == SqlTypeGroup.Date)
                    {
                        blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["EqualsCalendar"], "EqualsCalendar"));
                    }
                    if (AdHocSettings.AllowEqualsSelectForStoredProcedures)
                    {
                        if (showAllColumn || 
                            sqlTypeGroup == SqlTypeGroup.String ||
                            sqlTypeGroup.IsNumericSqlTypeGroup())
                        {
                            blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["EqualsAutocomplete"], OperatorTypes.Equals_Autocomplete.ToString()));
                        }
                        blankAndThreeStateOperators.Add(new ListItem(AdHocSettings.EqualsSelectText, "Equals_Select"));
                        blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["EqualsMultiple"], "Equals_Multiple"));
                        blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["EqualsPopup"], OperatorTypes.EqualsPopup.ToString()));
                        if (hasPossibleValueAsTree)
                        {
                            blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["EqualsTree"], OperatorTypes.Equals_TreeView.ToString()));
                        }
                        blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["EqualsCheckboxes"], "Equals_CheckBoxes"));
                    }
                }
            }
            else
            {
                if (!(sqlTypeGroup == SqlTypeGroup.Binary || sqlType == SqlType.Text))
                {
                    generalOperators.Add(new ListItem(ManagedResources.Instance["EqualsOperator"], "Equals"));
                    generalOperators.Add(new ListItem(ManagedResources.Instance["EqualsTextArea"], OperatorTypes.Equals_TextArea.ToString()));
                    // Select-style operators appear for stored-procedure reports only when the
                    // setting allows them.
                    if (!isStoredProcedureUsed || AdHocSettings.AllowEqualsSelectForStoredProcedures)
                    {
                        if (showAllColumn ||
                            sqlTypeGroup == SqlTypeGroup.String ||
                            sqlTypeGroup.IsNumericSqlTypeGroup())
                        {
                            generalOperators.Add(new ListItem(ManagedResources.Instance["EqualsAutocomplete"], OperatorTypes.Equals_Autocomplete.ToString()));
                        }
                        generalOperators.Add(new ListItem(AdHocSettings.EqualsSelectText, "Equals_Select"));
                        generalOperators.Add(new ListItem(ManagedResources.Instance["EqualsMultiple"], "Equals_Multiple"));
                        generalOperators.Add(new ListItem(ManagedResources.Instance["EqualsPopup"], OperatorTypes.EqualsPopup.ToString()));
                        if (hasPossibleValueAsTree)
                        {
                            generalOperators.Add(new ListItem(ManagedResources.Instance["EqualsTree"], OperatorTypes.Equals_TreeView.ToString()));
                        }
                        generalOperators.Add(new ListItem(ManagedResources.Instance["EqualsCheckboxes"], "Equals_CheckBoxes"));
                    }
                    generalOperators.Add(new ListItem(ManagedResources.Instance["DoesntEqual"], "NotEquals"));
                    if (!isStoredProcedureUsed || AdHocSettings.AllowEqualsSelectForStoredProcedures)
                    {
                        generalOperators.Add(new ListItem(ManagedResources.Instance["DoesntEqualSelect"], "NotEquals_Select"));
                        generalOperators.Add(new ListItem(ManagedResources.Instance["DoesntEqualMultiple"], "NotEquals_Multiple"));
                        generalOperators.Add(new ListItem(ManagedResources.Instance["DoesntEqualPopup"], "NotEqualsPopup"));
                        if (hasPossibleValueAsTree)
                        {
                            generalOperators.Add(new ListItem(ManagedResources.Instance["DoesntEqualTree"], "NotEquals_TreeView"));
                        }
                    }
                    comparsionOperators.Add(new ListItem(ManagedResources.Instance["IsLessThan"], "LessThan"));
                    comparsionOperators.Add(new ListItem(ManagedResources.Instance["IsGreaterThan"], "GreaterThan"));
                    comparsionOperators.Add(new ListItem(ManagedResources.Instance["Between"], "Between"));
                    comparsionOperators.Add(new ListItem(ManagedResources.Instance["IsntLessThan"], "LessThanNot"));
                    comparsionOperators.Add(new ListItem(ManagedResources.Instance["IsntGreaterThan"], "GreaterThanNot"));
                    comparsionOperators.Add(new ListItem(ManagedResources.Instance["IsntBetween"], "NotBetween"));
                }
                if (showAllColumn || sqlTypeGroup == SqlTypeGroup.DateTime || sqlTypeGroup == SqlTypeGroup.Date)
                {
                    dateTimeOperators.Add(new ListItem(ManagedResources.Instance["EqualsCalendar"], "EqualsCalendar"));
                    dateTimeOperators.Add(new ListItem(ManagedResources.Instance["DoesntEqualCalendar"], "NotEqualsCalendar"));
                    if (AdHocSettings.ShowBetweenDateCalendar)
                    {
                        dateTimeOperators.Add(new ListItem(ManagedResources.Instance["BetweenTwoDates"], OperatorTypes.BetweenTwoDates.ToString()));
                        dateTimeOperators.Add(new ListItem(ManagedResources.Instance["IsntBetweenTwoDates"], "NotBetweenTwoDates"));
                    }
                    dateTimeOperators.Add(new ListItem(ManagedResources.Instance["Between"], "Between"));
                    dateTimeOperators.Add(new ListItem(ManagedResources.Instance["IsntBetween"], "NotBetween"));
                    if (AdHocSettings.ShowInTimePeriod)
                    {
                        dateTimeOperators.Add(new ListItem(ManagedResources.Instance["InTimePeriod"], "InTimePeriod"));
                    }
                    dateTimeOperators.Add(new ListItem(ManagedResources.Instance["LessThanDaysOld"], "LessThan_DaysOld"));
                    dateTimeOperators.Add(new ListItem(ManagedResources.Instance["GreaterThanDaysOld"], "GreaterThan_DaysOld"));
                    dateTimeOperators.Add(new ListItem(ManagedResources.Instance["EqualsDaysOld"], "Equals_DaysOld"));
                }
                if (showAllColumn || sqlTypeGroup == SqlTypeGroup.String)
                {
                    stringOperators.Add(new ListItem(ManagedResources.Instance["Like"], "Like"));
                    stringOperators.Add(new ListItem(ManagedResources.Instance["IsntLike"], "NotLike"));
                    stringOperators.Add(new ListItem(ManagedResources.Instance["BeginsWith"], "BeginsWith"));
                    stringOperators.Add(new ListItem(ManagedResources.Instance["EndsWith"], "EndsWith"));
                }
                if (showAllColumn || sqlTypeGroup == SqlTypeGroup.None || sqlTypeGroup == SqlTypeGroup.Boolean)
                {
                    booleanOperators.Add(new ListItem(ManagedResources.Instance["True"], "True"));
                    booleanOperators.Add(new ListItem(ManagedResources.Instance["False"], "False"));
                }
                blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["Blank"], "Blank"));
                blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["IsntBlank"], "NotBlank"));
                // Field comparison operators are not offered for Binary or Text columns.
                if (AdHocSettings.AllowFieldsAsValue &&
                    !(sqlTypeGroup == SqlTypeGroup.Binary || sqlType == SqlType.Text))
                {
                    fieldOperators.Add(new ListItem(ManagedResources.Instance["IsLessThenField"], "LessThanField"));
                    fieldOperators.Add(new ListItem(ManagedResources.Instance["IsGreaterThenField"], "GreaterThanField"));
                    fieldOperators.Add(new ListItem(ManagedResources.Instance["EqualsField"], "EqualsField"));
                    fieldOperators.Add(new ListItem(ManagedResources.Instance["NotEqualsField"], "NotEqualsField"));
                }

                blankAndThreeStateOperators.Add(new ListItem(ManagedResources.Instance["UsePreviousOR"], "UsePreviousOR"));
            }
            var dateTimeGroup = ManagedResources.Instance["DateTime"];
            // The unnamed group is always present. As a Hashtable, groups enumerate in hash order,
            // not insertion order.
            groups.Add(String.Empty, blankAndThreeStateOperators);
            if (generalOperators.Count > 0)
            {
                groups.Add(ManagedResources.Instance["Equivalence"], generalOperators);
            }
            if (booleanOperators.Count > 0)
            {
                groups.Add(ManagedResources.Instance["Boolean"], booleanOperators);
            }
            if (stringOperators.Count > 0)
            {
                groups.Add(ManagedResources.Instance["String"], stringOperators);
            }
            if (dateTimeOperators.Count > 0)
            {
                groups.Add(dateTimeGroup, dateTimeOperators);
            }
            if (!spParamField && fieldOperators.Count > 0)
            {
                groups.Add(ManagedResources.Instance["FieldComparison"], fieldOperators);
            }
            if (comparsionOperators.Count > 0)
            {
                groups.Add(ManagedResources.Instance["Comparison"], comparsionOperators);
            }
            // Adding custom list if performing the call for list of operators for a given column.
            if (useCustomList)
            {
                // With a custom list, built-in items are kept only when their display text appears
                // in GetOperatorList's result. Matching is by localized text, not by operator
                // value.
                var ops = GetOperatorList(type, isStoredProcedureUsed, columnFullName);
                var opsList = new List<string>();
                opsList.AddRange(ops);
                var groupsToRemove = new List<string>();
                foreach (DictionaryEntry group in groups)
                {
                    var groupName = group.Key as string;
                    var listItemsGroup = group.Value as ListItemCollection;

                    // Remove items that must not be here
                    if (listItemsGroup != null)
                    {
                        // Iterating backwards keeps RemoveAt from skipping the next item.
                        for (int i = listItemsGroup.Count - 1; i > -1; i--)
                        {
                            if (!opsList.Contains(listItemsGroup[i].Text))
                            {
                                listItemsGroup.RemoveAt(i);
                            }
                            else if ((listItemsGroup[i].Value == "Between") ||
                                     (listItemsGroup[i].Value == "NotBetween"))
                            {
                                // Between and NotBetween sit in both the Comparison and DateTime
                                // groups. They are kept only in DateTime for SqlType.DateTime and
                                // only outside DateTime otherwise. For example, a Date column
                                // keeps them under Comparison.
                                if (!((type == SqlType.DateTime) == (groupName == dateTimeGroup)))
                                {
                                    listItemsGroup.RemoveAt(i);
                                }
                            }
                        }
                    }
                    // Group without items
                    if ((listItemsGroup == null) ||
                        (listItemsGroup.Count == 0))
                    {
                        groupsToRemove.Add(groupName);
                    }
                }
                // Remove groups with no items
                foreach (var s in groupsToRemove)
                {
                    // Groups are removed after the loop because a Hashtable cannot change while it
                    // is enumerated.
                    groups.Remove(s);
                }
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "GetOperatorListInternal");
            return groups;
        }

        private static string GetRdlPath(string reportName)
        {
            // safe folder
            string safeFolder = HttpContext.Current.Server.MapPath("~/" + AdHocSettings.RDLFolder);
            // The folder is created on first use.
            if (!Directory.Exists(safeFolder))
            {
                Directory.CreateDirectory(safeFolder);
            }
            // safe report
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                // Invalid file-name characters become spaces and ".rdl" is appended when missing,
                // so "Q1/Sales" becomes "Q1 Sales.rdl".
                reportName = reportName.Replace(c, ' ');
            }
            if (!(reportName.ToLower().EndsWith(".rdl")))
            {
                reportName += ".rdl";
            }
            string safeReport = Path.GetFullPath(Path.Combine(safeFolder, reportName));
            // check 
            if (!safeReport.StartsWith(safeFolder, StringComparison.InvariantCultureIgnoreCase))
            {
                return "";
            }
            return safeReport;
        }

        public virtual void SaveReportRDL(string reportName)
        {
            string path = GetRdlPath(reportName);
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriter w = XmlWriter.Create(stringBuilder);

            AdHocContext.CurrentReportSet.WriteRdl(w);

            w.Flush();
            System.IO.File.WriteAllText(path, stringBuilder.ToString());
        }

        /// <summary>
        /// Don't call this directly; use 'AdHocConfig.Error'.
        /// Process an error message, optionally providing detail.
        /// If no error handling is needed, simply implement this function and return no control, or return the selection of AdHoc.Controls.ErrorMessageControl which wraps a message with simple dialog support.
        /// </summary>
        public virtual Control ProcessFriendlyException(Exception exception)
        {
            if (exception == null)
            {
                exception = new global::AdHoc.Exceptions.SyntheticException(
                    "Error occurred while rendering ReportSet, but exception data was not passed.",
                    Log.GetStacktrace());
            }
            if (!AdHocSettings.UseFriendlyErrors)
            {
                throw exception;
            }
            // Details are shown only when stack traces are enabled, the exception is not
            // message-only, its message does not mention "License Key", and it is not an
            // invalid-filter error.
            bool showDetails = AdHocSettings.ShowStackTrace &&
                               (!(exception is Exceptions.AdHocException) ||
                                !((Exceptions.AdHocException)exception).ShowMessageOnly) &&
                               exception.Message.IndexOf("License Key") == -1 &&
                               !(exception is Teltera.AdHoc.Exceptions.FilterInvalidValueException);
            Control message = CreateErrorMessageControl(exception, showDetails);
            bool staticDocument = false;
            if (exception != null &&
                exception.Data.Contains("StaticDocument"))
            {
                // StaticDocument counts only when stored as a boolean true; other values are
                // ignored.
                bool? boolValue = exception.Data["StaticDocument"] as bool?;
                staticDocument = boolValue == true;
            }
            var errorMessageControl = new global::AdHoc.Controls.ErrorMessageControl(showDetails, staticDocument);
            errorMessageControl.MessagePlaceholder.Controls.Add(message);
            if (showDetails)
            {
                CreateCallstackControls(exception, errorMessageControl.DetailsPlaceHolder.Controls);
            }
            return errorMessageControl;
        }

        private static void CreateCallstackControls(Exception exception, ControlCollection controls)
        {
            controls.Add(new LiteralControl("<div>"));
            controls.Add(new LiteralControl(String.Format("<h3>{0}</h3>", exception.Message)));
            string callstack = "";
            if (exception.StackTrace != null)
            {
                controls.Add(new LiteralControl("<br><b>Stacktrace:</b><br>"));
                // Newlines become <br> so the trace keeps its lines in HTML.
                callstack = exception.StackTrace.Replace("\n", "<br>");
            }
            if (!string.IsNullOrEmpty(AdHocSettings.ErrorTelteraReplacement)
                && AdHocSettings.ErrorTelteraReplacement != "Teltera")
            {
                // Only namespace occurrences preceded by a space are renamed; the replacement is
                // skipped when it equals the original name.
                callstack = callstack.Replace(" Teltera.", " "
                    + AdHocSettings.ErrorTelteraReplacement + ".");
            }
            controls.Add(new LiteralControl(callstack));
            controls.Add(new LiteralControl("</div>"));
        }

        private static Control CreateErrorMessageControl(Exception exception, bool showStackTrace)
        {
            if (exception is Exceptions.AdHocException &&
                ((Exceptions.AdHocException)exception).ShowMessageOnly)
            {
                // Message-only exceptions show their text and nothing else.
                return new LiteralControl(String.Format("<span name=\"iz-critical_report_error\">{0}</span>", exception.Message));
            }
            if (exception is TooManyChartItemsException)
            {
                return new LiteralControl(ManagedResources.Instance["ErrorWhileCreatingChart"] + exception.Message);
            }
            if ((exception is ArgumentException) &&
                (exception.Message.StartsWith("Column")))
            {
                return new LiteralControl(ManagedResources.Instance["ErrorWhileCreatingChartSomeOfChartParametersAreNotDefined"]);
            }
            if (exception is Exceptions.FilterInvalidValueException)
            {
                return new LiteralControl(((Exceptions.FilterInvalidValueException)exception).HtmlMessage);
            }
            // This is matched by message text, case-insensitively.
            if (exception.Message.ToLower().StartsWith("an insert exec statement cannot be nested"))
            {
                return new LiteralControl("This sproc uses internal INSERT EXEC statements so additional calculations are not supported because of a SQL Server limitation.");
            }
            return new LiteralControl(showStackTrace ? ManagedResources.Instance["TheReportYouveDesignedIsInvalidPleaseVerifyThatEverythingIsCorrectClickForDetails"] : ManagedResources.Instance["TheReportYouveDesignedIsInvalidPleaseVerifyThatEverythingIsCorrect"]);
        }

        [Obsolete("Use AdHocContext.Driver.InvalidateSchemaCache instead.")]
        public virtual void UpdateMetadata()
        {
            AdHocContext.Driver.InvalidateSchemaCache();
        }

        /// <summary>
        /// New ReportSet id
        /// </summary>
        public string NewReportSetID
        {
            // Each read returns a new GUID.
            get { return Guid.NewGuid().ToString(); }
        }

        private static System.Threading.ReaderWriterLockSlim idsLocker = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// Save mapping of reportName: reportId and reportId: reportName to the storage.
        /// </summary>
        /// <param name="fullReportName"></param>
        /// <param name="id"></param>
        private static void SaveReportSetID(string id, string fullReportName)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "SaveReportSetID",
                LogCommand.AddStringValues, new[] { "id", id, "fullReportName", fullReportName });
            HttpContext ctx = HttpContext.Current;
            if (ctx != null)
            {
                // Two maps live in the application cache: id to name and name to id. Both are
                // updated under the write lock, so readers never see one changed without the
                // other. Without an HTTP context, nothing is recorded.
                var idsCache = ApplicationCache.Get("AdhocReportsIDs", ctx) as Dictionary<string, string>;
                if (idsCache == null)
                {
                    idsCache = new Dictionary<string, string>();
                    ApplicationCache.Put("AdhocReportsIDs", idsCache, ctx);
                }
                var namesCache = ApplicationCache.Get("AdhocReportsNames", ctx) as Dictionary<string, string>;
                if (namesCache == null)
                {
                    namesCache = new Dictionary<string, string>();
                    ApplicationCache.Put("AdhocReportsNames", namesCache, ctx);
                }
                using (new EntityLocker(true, idsLocker))
                {
                    // A renamed report leaves its old name in the name map; the id points to the
                    // latest name.
                    idsCache[id] = fullReportName;
                    namesCache[fullReportName] = id;
                }
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "SaveReportSetID");
        }

        /// <summary>
        /// Returns Report.Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual string GetReportNameById(string id)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "GetReportNameById",
                LogCommand.AddStringValue, "id", id);
            HttpContext ctx = HttpContext.Current;
            if (ctx != null)
            {
                var idsCache = ApplicationCache.Get("AdhocReportsIDs", ctx) as Dictionary<string, string>;
                if (idsCache == null)
                {
                    idsCache = new Dictionary<string, string>();
                    ApplicationCache.Put("AdhocReportsIDs", idsCache, ctx);
                }
                string toReturn;
                using (new EntityLocker(false, idsLocker))
                {
                    // An unknown id returns null.
                    if (!idsCache.TryGetValue(id, out toReturn))
                    {
                        toReturn = null;
                    }
                }
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "GetReportNameById",
                     LogCommand.AddStringValue, "toReturn", toReturn);
                return toReturn;
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "GetReportNameById",
                LogCommand.AddStringValue, "return", "null");
            return null;
        }

        /// <summary>
        /// Returns the report Id
        /// </summary>
        /// <param name="fullReportName"></param>
        /// <returns></returns>
        public virtual string GetReportIDByName(string fullReportName)
        {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodCallNote, "AdHocConfig", "GetReportIDByName",
                LogCommand.AddStringValue, "fullReportName", fullReportName);
            HttpContext ctx = HttpContext.Current;
            if (ctx != null)
            {
                var namesCache = ApplicationCache.Get("AdhocReportsNames", ctx) as Dictionary<string, string>;
                if (namesCache == null)
                {
                    namesCache = new Dictionary<string, string>();
                    ApplicationCache.Put("AdhocReportsNames", namesCache, ctx);
                }
                string toReturn;
                using (new EntityLocker(false, idsLocker))
                {
                    if (!namesCache.TryGetValue(fullReportName, out toReturn))
                    {
                        // An unknown name returns the name itself, so callers may receive a name
                        // where an id was expected.
                        toReturn = fullReportName;
                    }
                }
                Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "GetReportIDByName",
                    LogCommand.AddStringValue, "toReturn", toReturn);
                return toReturn;
            }
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddMethodExitNote, "AdHocConfig", "GetReportIDByName",
                LogCommand.AddStringValue, "return", "null");
            return null;
        }


        /// <summary>
        /// When false, loads skip cache reads but still write to the cache.
        /// </summary>
        internal bool _tryUseCache = true;
    }

}
