using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Exceptions;
using System.Resources;
using System.Collections.Specialized;

namespace Teltera.AdHoc
{
	/// <summary>
	/// This class identifies a criteria by which to sort records in the
	/// data field list during a report definition. You can use a Filter
	/// to only return certain rows, or you can use a SortAggregation
	/// to affect the order in which rows are returns.
	/// </summary>
	/// <remarks>This object is rendered as a string which may be passed 
	/// to the HTTP request object as a parameter. The HTTPRequest handler 
	/// reconstructs this object from a string returned from the 
	/// XMLEncodedString property.
	/// </remarks>
	[Serializable]
	[DebuggerDisplay("{SQL}")]
	public class Filter : IXmlSerializableEx, IComparable, ICloneable
	{
		internal bool DefinedExplicitly = false;
        /// <summary>
        /// GUID of a report field used instead of a database column; GetCalcField resolves it,
        /// GenerateSQL then uses that field's SQL as the left-hand side, and Uid mixes it into the
        /// hash.
        /// </summary>
        internal string CalcFieldId;
        private Teltera.AdHoc.Database.Column _dbColumn;
        /// <summary>
        /// Set once SetColumn has attempted a schema lookup for the current name, so repeated reads
        /// of DbColumn after a failed lookup do not search again; cleared whenever a different name
        /// is passed to SetColumn.
        /// </summary>
        private bool triedToSetColumn;

		private bool isAdditionalFilter;
        private bool isDDFilter;
		/// <summary>
		/// Column name as given by the caller; replaced by the schema column's FullName after a
		/// successful lookup, so it holds the canonical form once bound.
		/// </summary>
		private string column;
        private string _guid = null;
		/// <summary>
		/// When non-empty, GenerateSQL builds the left-hand side as AliasTable.Name quoted by the
		/// driver instead of the column's SqlName; the additional-column loop swaps it temporarily.
		/// </summary>
		public string AliasTable;
		public string Table;
		/// <summary>
		/// This identifies whether criteria should be inverted. By default, the identified field
		/// must be "Equal" to a value. If the Not flag is set, then the identified field must NOT
		/// be Equal to the value.
		/// </summary>
		public bool Not = false;
		/// <summary>
		/// This identifies whether the criteria is for a field to a given value, or
		/// for a field to another field in the table.
		/// </summary>
		public bool FieldFilter = false;
		/// <summary>
		/// This identifies whether the criteria should also test for matching blanks.
		/// By default, this is false
		/// </summary>
		public bool OrIsBlank = false;
		/// <summary>
		/// This identifies whether the filter is mapped to a Stored Procedure's parameter.
		/// </summary>
		public bool Parameter = false;

        private  OperatorTypes _operator;
		/// <summary>
		/// This identifies how the Filter should operate on the field. See FilterOperators for Options.
		/// </summary>
        public OperatorTypes Operator
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
            }
        }

		/// <summary>
		/// This identifies the value requierd to compare with the field being filtered.
		/// </summary>
		public object Value = null;
        /// <summary>
        /// This should be set in the case of a range of values.
        /// </summary>
        public System.Array Values = System.Array.CreateInstance(typeof(System.Object), 2);

        /// <summary>
        /// Extra columns tested with the same operator and value, OR-ed into the fragment by
        /// GenerateSQL; an entry may carry its own alias table after a '\a' character, as
        /// "column\atable".
        /// </summary>
        internal StringCollection AdditionalColumns = new StringCollection();
        /// <summary>
        /// This identifies whether the filter is a stand alone filter or part of
        /// another filter.
        /// </summary>
        public bool Or = false;
        /// <summary>
        /// This specifies how many open parenthesis should occur before the filter condition
        /// </summary>
        public int ParensBefore = 0;
        /// <summary>
        /// This specifies how many close parenthesis should occur after the filter condition
        /// </summary>
        public int ParensAfter = 0;

        /// <summary>
        /// This can be used to override the SQL statement generated.  This should only be set when RptArchive.Session.Synchronous = true
        /// </summary>
        public string SqlOverride = null;

        /// <summary>
        /// Serialized IDbCommand text; when non-empty, GenerateSQL deserializes it and returns its
        /// CommandText and parameters instead of building SQL, and falls back to normal generation
        /// if deserialization throws.
        /// </summary>
        internal string CalcSqlOverride;

        /// <summary>
        /// This specifies whether to hide the filter. You can use this to create
        /// filters to make sure the report only displays a certain subset, without
        /// the user being able to modify that criteria. Use this along with FixedFilter.
        /// </summary>
        public bool Hidden = false;

        /// <summary>
        /// This identifies the filter for displaying purposes.  Use DescriptionLocation
        /// to access localized descriptions.
        /// </summary>
        [Obsolete("Use Alias instead")]
        public string Description = null;

		private string _displayFormatString;
		/// <summary>
		/// This identifies the format to be used if the field is of a numeric or datetime value. This is a .NET Framework custom format string.
		/// </summary>
		public string DisplayFormatString
		{
			get { return _displayFormatString; }
			set { _displayFormatString = value; }
		}

        /// <summary>
        /// Aggregate or grouping key applied to the filtered column; for Equals on date-typed
        /// columns GenerateSQL compares only the matching date parts (year, month, week, day or
        /// weekday) when this is not NONE.
        /// </summary>
        internal StandardAggregateFunctionKey ddkAggregateFunctionKey;

        /// <summary>
        /// Cached result of resolving CalcFieldId; filled by UpdateCalcField or SetCalcField,
        /// copied as-is by Clone.
        /// </summary>
        private Field calcField = null;

        internal static string CalcFieldPrefix = "fldId|";

        #region Public Properties

        public Database.Column DbColumn
        {
            get
            {
                // Lazy binding: with no column object yet, a lookup runs with default aux data.
                // Because SetColumn returns early once it has tried for the same name, a failed
                // lookup leaves this null on later reads without searching again.
                if (_dbColumn == null)
                    SetColumn(column, new ReportListAuxData());

                return _dbColumn;
            }
            set
            {
                _dbColumn = value;
            }
        }

        [Obsolete("Use DbColumn instead")]
        public Database.Column dbColumn
        {
            get
            {
                return DbColumn;
            }
            set
            {
                DbColumn = value;
            }
        }

        /// <summary>
        /// Binds the filter to a schema column at most once per distinct name, using auxData for
        /// the schema and for recording failures instead of throwing.
        /// </summary>
        private void SetColumn(string newColumn, ReportListAuxData auxData)
        {
            // A new name re-arms the lookup; passing the same name again keeps the earlier
            // outcome.
            if (column != newColumn)
                triedToSetColumn = false;

            if (triedToSetColumn)
                return;

            column = newColumn;

            // Returning before the flag is set stores the name but leaves binding pending, so a
            // later call with aux data that allows schema binding can still resolve it.
            if (auxData.SkipSchemaBinding)
                return;

            // Setting the flag before the lookup also matters for the DbColumn getter read just
            // below: with _dbColumn null it calls SetColumn again, which now returns at once
            // instead of recursing.
            triedToSetColumn = true;
            if (String.IsNullOrEmpty(column))
                return;

            DbColumn = auxData.DatabaseSchema.FindColumn(column);
            if (DbColumn == null)
            {
                // A name that is not in the schema is recorded on auxData as an
                // ElementNotAllowedException; the raw name stays in column and DbColumn stays
                // null.
                auxData.RegisterSchemaBindingFailure(new Teltera.Web.UI.ElementNotAllowedException(column, "column"));
                return;
            }

            column = DbColumn.FullName;
        }

        public bool GetIsAdditionalFilter()
        {
            return isAdditionalFilter;
        }

        public void SetIsAdditionalFilter(bool val)
        {
            isAdditionalFilter = val;
        }

        public bool GetIsDDFilter()
        {
            return isDDFilter;
        }

        public void SetIsDDFilter(bool val)
        {
            isDDFilter = val;
        }

        public string Column
        {
            get
            {
                return column;
            }
            set
            {
                // Every assignment goes through schema binding with fresh default aux data, so
                // setting Column can change DbColumn.
                SetColumn(value, new ReportListAuxData());
            }
        }

        /// <summary>
        /// Identity hash of column full name, calc field id, operator, Not and FieldFilter joined
        /// by "###". Value and Values are not part of it, so two filters on the same column and
        /// operator share a Uid whatever they filter for; e.g. column [s].[t].[c] with Equals
        /// hashes "[s].[t].[c]###Equals###False###False".
        /// </summary>
        public string Uid
        {
            get
            {
                string g = "";
                if (DbColumn != null)
                    g = DbColumn.FullName;
                if (!String.IsNullOrEmpty(CalcFieldId))
                    g = g + "###" + CalcFieldId;
                return Teltera.AdHoc.Toolkits.HashingToolkit.GetLiteralHash(g + "###" + Operator.ToString() + "###" + Not.ToString() + "###" + FieldFilter.ToString());
            }
        }

        public string GUID
        {
            get
            {
                // Generated on first read and then kept, so an unset filter gets a stable id;
                // assigning null or an empty string makes the next read generate a fresh one.
                if (String.IsNullOrEmpty(_guid))
                {
                    _guid = Guid.NewGuid().ToString();
                }
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        public string Alias { get; set; }

        #endregion

        internal void SetCalcField(Field f)
        {
            calcField = f;
        }

        /// <summary>
        /// An empty CalcFieldId clears the cache; otherwise the given collections are searched by
        /// GUID, and the previous cache is kept when nothing matches.
        /// </summary>
        internal void UpdateCalcField(params FieldCollection[] searchIn)
        {
            if (String.IsNullOrEmpty(CalcFieldId))
            {
                SetCalcField(null);
                return;
            }

            Field f = Teltera.AdHoc.Toolkits.ReportingToolkit.FindFieldByGuid(CalcFieldId, searchIn);
            if (f != null)
                SetCalcField(f);
        }
        /// <summary>
        /// Resolves lazily from the detail report of rs when one is given; a null result is not
        /// cached, so each call while unresolved searches again.
        /// </summary>
        internal Field GetCalcField(Teltera.AdHoc.ReportSet rs = null)
        {
            if (calcField == null)
            {
                FieldCollection fc = null;
                if (rs != null)
                {
                    Report report = rs.ExistingDetailOrNull;
                    if (report != null)
                        fc = report.Fields;
                }
                UpdateCalcField(fc);
            }

            return calcField;
        }

        /// <summary>
        /// Display name for messages such as FilterInvalidValueException: the explicit Alias when
        /// set, else the friendly column name.
        /// </summary>
        public string GetTopLevelAlias
        {
            get
            {
                if (!String.IsNullOrEmpty(Alias))
                    return Alias;
                return GetFriendlyColumnName;
            }
        }

        /// <summary>
        /// For a bound column, a configured filter alias wins, then a field alias that falls back
        /// to the column's Name. Without a column, every report in the current report set is
        /// searched for a field whose GUID equals CalcFieldId; its Description is returned, or
        /// "Unknown" when none matches.
        /// </summary>
        internal string GetFriendlyColumnName
        {
            get
            {
                if (DbColumn != null)
                    return Teltera.AdHoc.Toolkits.FiltersToolkit.GetFilterAlias(DbColumn.Name, DbColumn.FullName) ??
                        Teltera.AdHoc.Toolkits.FieldsToolkit.GetFieldAlias(DbColumn.Name, DbColumn.FullName, DbColumn.Name);
                
                var allReportFields = new List<Field>();
                foreach (var report in AdHocContext.CurrentReportSet.Reports.All)
                {
                    allReportFields.AddRange(report.Fields);
                }
                var field = allReportFields.FirstOrDefault(fld => fld.GUID == CalcFieldId);
                if(field == null)
                    return "Unknown";
                return field.Description;
            }
        }

        /// <summary>
        /// Operators that compare against a user-supplied value or set of values; Blank, True,
        /// False and any other operator not listed return false.
        /// </summary>
        public bool IsValueOperator
        {
            get
            {
                switch (Operator)
                {
                    case OperatorTypes.Equals:
                    case OperatorTypes.EqualsCalendar:
                    case OperatorTypes.Like:
                    case OperatorTypes.BeginsWith:
                    case OperatorTypes.EndsWith:
                    case OperatorTypes.Between:
                    case OperatorTypes.LessThan:
                    case OperatorTypes.GreaterThan:
                    case OperatorTypes.LessThanNot:
                    case OperatorTypes.GreaterThanNot:
                    case OperatorTypes.In:
                    case OperatorTypes.Equals_Select:
                    case OperatorTypes.InTimePeriod:
                    case OperatorTypes.Equals_Multiple:
                    case OperatorTypes.BetweenTwoDates:
                    case OperatorTypes.LessThan_DaysOld:
                    case OperatorTypes.GreaterThan_DaysOld:
                    case OperatorTypes.Equals_DaysOld:
                    case OperatorTypes.EqualsPopup:
                    case OperatorTypes.Equals_TextArea:
                    case OperatorTypes.Equals_Autocomplete:
                    case OperatorTypes.Equals_CheckBoxes:
                    case OperatorTypes.Equals_TreeView:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsSingleValueOperator
        {
            get
            {
                // Value operators minus the two range operators, which read Values rather than
                // Value.
                return IsValueOperator && Operator != OperatorTypes.Between && Operator != OperatorTypes.BetweenTwoDates;
            }
        }

        public bool IsRangeOperator
        {
            get
            {
                return Operator == OperatorTypes.Between || Operator == OperatorTypes.BetweenTwoDates;
            }
        }

        /// <summary>
        /// Operators whose value is typed by the user; BlankSelectEquals treats an empty string or
        /// the "..." placeholder as no value for these.
        /// </summary>
        internal bool IsDirectInputOperator
        {
            get
            {
                switch (Operator)
                {
                    case OperatorTypes.Equals:
                    case OperatorTypes.EqualsCalendar:
                    case OperatorTypes.Like:
                    case OperatorTypes.BeginsWith:
                    case OperatorTypes.EndsWith:
                    case OperatorTypes.Between:
                    case OperatorTypes.LessThan:
                    case OperatorTypes.GreaterThan:
                    case OperatorTypes.LessThanNot:
                    case OperatorTypes.GreaterThanNot:
                    case OperatorTypes.In:
                    case OperatorTypes.BetweenTwoDates:
                    case OperatorTypes.LessThan_DaysOld:
                    case OperatorTypes.GreaterThan_DaysOld:
                    case OperatorTypes.Equals_DaysOld:
                    case OperatorTypes.Equals_TextArea:
                    case OperatorTypes.Equals_Autocomplete:
                        return true;
                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// Operators whose value is picked from a list; BlankSelectEquals treats null or the "..."
        /// placeholder as no value for these.
        /// </summary>
        internal bool IsAutoInputOperator
        {
            get
            {
                switch (Operator)
                {
                    case OperatorTypes.Equals_Select:
                    case OperatorTypes.Equals_Multiple:
                    case OperatorTypes.EqualsPopup:
                    case OperatorTypes.Equals_CheckBoxes:
                    case OperatorTypes.Equals_TreeView:
                        return true;
                    default:
                        return false;
                }
            }
        }

        internal bool HaveNoValue
        {
            get
            {
                return Operator == OperatorTypes.Blank || Operator == OperatorTypes.True || Operator == OperatorTypes.False;
            }
        }

        public bool Required { get; set; }

        /// <summary>
        /// True when the filter carries no usable value, in which case GenerateSQL emits an empty
        /// fragment. For range operators, fewer than two Values, a null end, an empty end or a
        /// "..." end counts as blank, e.g. Values {"5", "..."}. Other operators use the
        /// direct-input or auto-input rules, and field filters follow the auto-input rule.
        /// </summary>
        internal bool BlankSelectEquals
        {
            get
            {
                if (Operator == OperatorTypes.Between || Operator == OperatorTypes.BetweenTwoDates)
                {
                    if (Values.Length < 2)
                        return true;
                    if (Values.GetValue(0) == null || Values.GetValue(1) == null)
                        return true;
                    if (Values.GetValue(0).ToString() == "..." || String.IsNullOrEmpty(Values.GetValue(0).ToString()) || Values.GetValue(1).ToString() == "..." || String.IsNullOrEmpty(Values.GetValue(1).ToString()))
                        return true;
                }
                else
                {
                    // A non-string Value is only turned into text for field filters, so for other
                    // filters a non-string Value leaves val null.
                    string val = Value as string ?? ((FieldFilter && Value != null) ? Value.ToString() : null);
                    bool isAutoInputOperator = FieldFilter || IsAutoInputOperator;
                    if ((IsDirectInputOperator && ((val == "...") || (val == ""))) || (isAutoInputOperator && ((val == "...") || (val == null))))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private Teltera.AdHoc.Database.SqlType ColumnSqlType
        {
            get
            {
                if (DbColumn != null)
                    return DbColumn.SqlType;
                return SqlType.Unknown;
            }
        }

        /// <summary>
        /// Splits FullName on "].[" into bracket-trimmed parts; with four or more parts only the
        /// last three are kept, so "[a].[b].[c].[d]" is stored as "[b].[c].[d]", while shorter
        /// names are stored unchanged. The private field is written directly, so no schema lookup
        /// runs.
        /// </summary>
        internal Filter(Database.Column col)
            : this()
        {
            this.DbColumn = col;
            string sColumn = col.FullName;
            var elements = new List<string>();
            while (true)
            {
                int ix = sColumn.IndexOf("].[");
                if (ix < 0)
                {
                    elements.Add(sColumn.Trim(new char[] { '[', ']' }));
                    break;
                }
                else
                {
                    elements.Add(sColumn.Substring(0, ix + 1).Trim(new char[] { '[', ']' }));
                    sColumn = sColumn.Substring(ix + 2);
                }
            }

            if (elements.Count < 4)
                this.column = col.FullName;
            else
                this.column = "[" + elements[elements.Count - 3] + "].[" + elements[elements.Count - 2] + "].[" + elements[elements.Count - 1] + "]";
        }

        /// <summary>
        /// Goes through the Column setter, so the name is resolved against the schema with default
        /// aux data.
        /// </summary>
        public Filter(string cn)
            : this()
        {
            this.Column = cn;
        }

		public Filter()
		{
		}

        private string GetIsNullSql(string columnSql)
        {
            return String.Format("{0} IS NULL", columnSql);
        }

        /// <summary>
        /// String columns use the driver's own null test for strings; all other columns, and an
        /// unbound filter, use plain IS NULL.
        /// </summary>
        private string GetIsBlankSql(string columnSql)
        {
            if((DbColumn == null ? SqlTypeGroup.Other : DbColumn.SqlType.GetSqlTypeGroup()) == SqlTypeGroup.String)
                return AdHocContext.Driver.GetIsNullSqlForStringColumn(columnSql);
            return String.Format("{0} IS NULL", columnSql);
        }

        /// <summary>
        /// Matches a "|"-separated path against a value tree. The head before the first real
        /// separator matches nodes by Value; a matched node's Value is collected only when no rest
        /// remains, and its children are searched with the rest. An empty head matches every node
        /// at this level by Text and descends with the rest. Results are de-duplicated in
        /// first-seen order.
        /// </summary>
        private IList<string> FindInNodes(ICollection<Teltera.AdHoc.ValueTreeNode> nodes, string value)
        {
            IList<string> res = new List<string>();

            int startIndex = 0;
            int separatorIndex = value.IndexOf("|", startIndex);
            if (separatorIndex > -1)
            {
                // Prevent separator be found in encoded string
                int escapedSeparatorIndex = -1;
                // A "|" that is the second character of "#||#" is skipped: in "x#||#y|z" the first
                // "|" is at 2 and the escape starts at 1, so searching resumes after the escape
                // and finds the "|" at 6, giving head "x#||#y" and rest "z".
                while((escapedSeparatorIndex = value.IndexOf("#||#", startIndex)) > -1 && escapedSeparatorIndex == (separatorIndex - 1))
                {
                    startIndex = escapedSeparatorIndex + "#||#".Length;
                    separatorIndex = value.IndexOf("|", startIndex);
                }
            }

            string headValue = value.Trim();
            string restValue = string.Empty;

            if(separatorIndex > -1)
            {
                headValue = value.Substring(0, separatorIndex).Trim();
                restValue = value.Substring(separatorIndex + 1).Trim();
            }

            if(string.IsNullOrEmpty(headValue))
            {
                foreach (var node in nodes)
                {
                    if (!res.Contains(node.Text))
                        res.Add(node.Text);
                    if (node.Nodes != null && node.Nodes.Count > 0)
                    {
                        foreach (var subnode in FindInNodes(node.Nodes, restValue))
                        {
                            if (!res.Contains(subnode))
                                res.Add(subnode);
                        }
                    }
                }
            }
            else
            {
                foreach (var node in nodes)
                {
                    if (node.Value == headValue)
                    {
                        if (string.IsNullOrEmpty(restValue) && !res.Contains(node.Value))
                            res.Add(node.Value);
                        if (node.Nodes != null && node.Nodes.Count > 0)
                        {
                            foreach (var subnode in FindInNodes(node.Nodes, restValue))
                            {
                                if (!res.Contains(subnode))
                                    res.Add(subnode);
                            }
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// True only for Equals on a Date, DateTime, SmallDateTime or TimeStamp column with an
        /// aggregate key that is neither NONE nor a group-date key; GenerateSQL then skips its
        /// parameter branch and renders the value inline.
        /// </summary>
        private bool IsBetweenDatesEqualsFilterApplicable(OperatorTypes operatorType)
        {
            if (operatorType != OperatorTypes.Equals || DbColumn == null)
                return false;

            if (DbColumn.SqlType != SqlType.Date &&
                DbColumn.SqlType != SqlType.DateTime && 
                DbColumn.SqlType != SqlType.SmallDateTime && 
                DbColumn.SqlType != SqlType.TimeStamp)
            {
                return false;
            }

            if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.NONE)
                return false;

            if (StandardAggregateFunctionKey.IsGroupDate(ddkAggregateFunctionKey))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With a positional "?" marker each occurrence in the SQL needs its own parameter, so when
        /// a date-part comparison repeats the value the last parameter is copied with a "_dup"
        /// suffix. Calling it twice after parameter p adds p_dup and then p_dup_dup. Named-marker
        /// drivers add nothing.
        /// </summary>
        private static void DuplicateLastParamIfNeeded(IList param, Driver driver)
        {
            if (param == null || param.Count <= 0) return;

            var lastPm = param[param.Count - 1] as IDataParameter;
            if (lastPm == null) return;

            if (driver.ParameterName(lastPm.ParameterName) != "?") // the sole ? in the query is the place holder
                return;
            param.Add(driver.CreateParameter(lastPm.ParameterName + "_dup", lastPm.Value, lastPm.DbType));
        }

        /// <summary>
        /// Builds the WHERE fragment. includeParams true writes values as SQL literals; false
        /// writes driver parameter names built from baseParamName and returns the parameters in
        /// param. useCalcFieldByRef uses a calc field's SqlSafetyDescription instead of its full
        /// SQL. Steps run as: overrides, Oracle parameter columns, blank check, left-hand side,
        /// value splitting, conversion and parameters, operator rendering, then wrapping. Value and
        /// Values may be rewritten while multi-value input is normalised.
        /// </summary>
        internal void GenerateSQL(bool includeParams, string baseParamName, bool useCalcFieldByRef, out string sql, out IList param)
        {
            param = new ArrayList();

            // SqlOverride takes precedence over everything else, including the blank check, and
            // returns no parameters.
            if (SqlOverride != null)
            {
                sql = SqlOverride;
                return;
            }

            var driver = AdHocContext.Driver;

            if (!String.IsNullOrEmpty(CalcSqlOverride))
            {
                try
                {
                    IDbCommand command = SerializationToolkit.DeserializeIDbCommand(CalcSqlOverride, driver);
                    sql = command.CommandText;
                    foreach (object commandParam in command.Parameters)
                        param.Add(commandParam);
                    // Clearing the command's collection detaches the parameters now held in param,
                    // since ADO.NET providers commonly refuse a parameter that still belongs to
                    // another command.
                    command.Parameters.Clear();
                    return;
                }
                catch
                {
                    // A CalcSqlOverride that cannot be deserialized is ignored and normal
                    // generation continues with an empty parameter list.
                    sql = null;
                    param = new ArrayList();
                }
            }

            // Stored-procedure parameter columns (names starting with PARAM_) under the Oracle
            // driver yield the always-true "(1=1)", so they add no condition to the query.
            if (DbColumn != null && DbColumn.Table.Type == TableType.StoredProcedure && DbColumn.Name.StartsWith("PARAM_") && driver is OracleDriver)
            {
                sql = "(1=1)";
                return;
            }

            var strbuilder = new StringBuilder(25);

            if (this.BlankSelectEquals)
            {
                sql = "";
                return;
            }
            string columnSql = "";

            // Left-hand side: the bound column's SqlName or its alias-qualified name, shifted for
            // date-time columns by TimeZoneOffset hours expressed in minutes (an offset of -5 adds
            // -300 minutes), except for PARAM_ columns; a calc field supplies its own SQL instead.
            // With neither, columnSql stays empty.
            Field calcField = GetCalcField();
            if (calcField == null && DbColumn != null)
            {
                columnSql = DbColumn.SqlName;
                if (AliasTable != null && AliasTable.Length > 0)
                    columnSql = driver.StringToSqlName(AliasTable) + "." + driver.StringToSqlName(DbColumn.Name);
                if (DbColumn.SqlType.GetSqlTypeGroup() == SqlTypeGroup.DateTime && AdHocSettings.TimeZoneOffset != 0 && !DbColumn.Name.StartsWith("PARAM_"))
                    columnSql = driver.GetDateAdd(columnSql, AdHocSettings.TimeZoneOffset * 60, "Minute");
            }
            else if (calcField != null)
            {
                if (useCalcFieldByRef)
                    columnSql = calcField.SqlSafetyDescription;
                else
                    columnSql = calcField.GetSQL(false, null);
            }

            // Opening parentheses are added in this order and closed in reverse after the
            // condition: one for additional columns, one for OrIsBlank, "(NOT" for Not, then the
            // condition's own. Not plus OrIsBlank on Equals gives "((NOT(c = v)) OR (c IS NULL))".
            if (this.AdditionalColumns != null && this.AdditionalColumns.Count != 0)
                strbuilder.Append("(");

            if (OrIsBlank)
                strbuilder.Append("(");
            if (Not)
                strbuilder.Append("(NOT");

            strbuilder.Append("(");

            // Working copy of the operator that value handling may turn into In or Equals;
            // Operator itself keeps the user's choice, which the True and False rendering reads.
            OperatorTypes OperatorF = Operator;

            bool multipleAsIn = false;
            object valueF = Value;
            object sqlValueF = null;
            switch (OperatorF)
            {
                case OperatorTypes.Equals:
                case OperatorTypes.Like:
                case OperatorTypes.Equals_Select:
                case OperatorTypes.Equals_Multiple:
                case OperatorTypes.EqualsPopup:
                case OperatorTypes.Equals_TextArea:
                case OperatorTypes.Equals_Autocomplete:
                case OperatorTypes.Equals_CheckBoxes:
                case OperatorTypes.Equals_TreeView:
                    {
                        if (Value != null && Value.GetType() == typeof(string))
                        {
                            char delim;
                            // Truly multiple operators split on a plain comma; the others split on
                            // the configured LiteralComma.
                            if (FiltersToolkit.IsTrulyMultipleOperator(OperatorF))
                                delim = ',';
                            else
                                delim = AdHocSettings.LiteralComma;
                            string[] comps = ((string)Value).Split(delim);
                            var uniqueComps = new List<string>();
                            var seenHash = new Dictionary<string, int>();
                            foreach (var elem in comps)
                            {
                                if (!seenHash.ContainsKey(elem))
                                {
                                    seenHash.Add(elem, 0);
                                    uniqueComps.Add(elem);
                                }
                            }
                            // Pieces collapse to one only when they are all identical, and that
                            // single value is written back to Value: "a,a,a" becomes "a", while
                            // "a,a,b" keeps all three pieces.
                            if (comps.Length > 1 && uniqueComps.Count == 1)
                            {
                                comps = uniqueComps.ToArray();
                                Value = comps[0];
                            }
                            // Tree-view pieces are replaced by the values FindInNodes finds in the
                            // column's value tree, de-duplicated; DbColumn is read without a null
                            // check here, so tree-view filters need a bound column.
                            if (OperatorF == OperatorTypes.Equals_TreeView)
                            {
                                var nodes = AdHocSettings.AdHocConfig.GetPossibleValuesAsTree(DbColumn.FullName, AdHocSettings.EqualsSelectLimit, AdHocContext.CurrentReportSet);
                                var searchedComps = new List<string>();
                                foreach (var str in comps)
                                {
                                    var foundValues = FindInNodes(nodes, str);
                                    foreach (var val_ in foundValues)
                                        if (!searchedComps.Contains(val_))
                                            searchedComps.Add(val_);
                                }
                                comps = new string[searchedComps.Count];
                                searchedComps.CopyTo(comps, 0);
                            }
                            // Several pieces (on a column that is not PARAM_) become a list stored
                            // in Values: Like renders an OR of LIKE tests, all others become In.
                            // Each piece is optionally trimmed and has escaped commas restored.
                            if (comps.Length > 1 && (DbColumn == null || !DbColumn.Name.StartsWith("PARAM_")))
                            {
                                multipleAsIn = true;
                                if (OperatorF != OperatorTypes.Like)
                                    OperatorF = OperatorTypes.In;
                                for (int i = 0; i < comps.Length; i++)
                                {
                                    if (AdHocSettings.TrimSqlFilterInput)
                                        comps[i] = comps[i].Trim();
                                    comps[i] = StringToolkit.UnEscapeComma(comps[i]);
                                }
                                this.Values = comps;
                            }
                            else
                            {
                                // A tree-view value that resolves to exactly one node value
                                // becomes a plain Equals on that value.
                                if (OperatorF == OperatorTypes.Equals_TreeView && comps.Length == 1)
                                {
                                    valueF = StringToolkit.UnEscapeComma(comps[0]);
                                    OperatorF = OperatorTypes.Equals;
                                }
                                else
                                {
                                    valueF = StringToolkit.UnEscapeComma((string)Value);
                                    // A single picked or typed value from these list-style
                                    // operators is compared as a plain Equals; Equals_Select keeps
                                    // its own case below.
                                    if(OperatorF == OperatorTypes.Equals_Multiple || 
                                        OperatorF == OperatorTypes.EqualsPopup ||
                                        OperatorF == OperatorTypes.Equals_TextArea ||
                                        OperatorF == OperatorTypes.Equals_Autocomplete ||
                                        OperatorF == OperatorTypes.Equals_CheckBoxes)
                                    {
                                        OperatorF = OperatorTypes.Equals;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            
            SqlType columnSqlType = DbColumn == null ? SqlType.Unknown : DbColumn.SqlType;

            Type valueType = GetExpectedValueType();
            bool valueAlreadyChanged = false;

            // A Field value (field-to-field comparison) skips conversion and uses that field's SQL
            // directly.
            if (!(valueF is Field))
            {
                // The parameter branch handles only a single scalar value; lists, periods,
                // sub-queries, the "(blank)" token, day-age operators, calendar equality, ranges
                // and date-part equality are rendered by the switches below or by AppendInterval.
                if (valueF != null && !multipleAsIn && 
                    OperatorF != OperatorTypes.InTimePeriod &&
                    OperatorF != OperatorTypes.In &&
                    OperatorF != OperatorTypes.InInnerSql &&
                    ((valueF as string) != "(blank)") &&
                    OperatorF != OperatorTypes.LessThan_DaysOld &&
                    OperatorF != OperatorTypes.GreaterThan_DaysOld &&
                    OperatorF != OperatorTypes.Equals_DaysOld &&
                    OperatorF != OperatorTypes.EqualsCalendar &&
                    OperatorF != OperatorTypes.Between &&
                    !IsBetweenDatesEqualsFilterApplicable(OperatorF))
                {
                    // Create the parameters
                    IDataParameter parameter = null;
                    bool parameterCreationFailed = false;

                    bool requireColumnMapping = DbColumn != null &&
                        (columnSqlType == SqlType.Decimal || columnSqlType == SqlType.Money ||
                        columnSqlType == SqlType.Int16 || columnSqlType == SqlType.Int32 || columnSqlType == SqlType.Int64 || columnSqlType == SqlType.SmallMoney);
                    // Numeric and money columns, or unbound calc fields with a numeric expected
                    // type, drop "$", the culture's currency symbol and commas, so "$1,234.50"
                    // becomes "1234.50" before conversion.
                    if (requireColumnMapping || (DbColumn == null && OperatorF != OperatorTypes.BeginsWith && Utility.IsNumeric(valueType)))
                    {
                        valueF = valueF.ToString().Replace("$", "").Replace(AdHocSettings.Culture.NumberFormat.CurrencySymbol, "").Replace(",", "");
                    }

                    try
                    {
                        bool needCast = DbColumn != null && OperatorF != OperatorTypes.BeginsWith && 
                            (columnSqlType == SqlType.Byte || columnSqlType == SqlType.Decimal
                            || columnSqlType == SqlType.Double || columnSqlType == SqlType.Float || columnSqlType == SqlType.Int16 || columnSqlType == SqlType.Int32
                            || columnSqlType == SqlType.Int64 || columnSqlType == SqlType.Money || columnSqlType == SqlType.SByte || columnSqlType == SqlType.SmallMoney
                            || columnSqlType == SqlType.UInt16 || columnSqlType == SqlType.UInt32 || columnSqlType == SqlType.UInt64)
                            || (DbColumn == null && OperatorF != OperatorTypes.BeginsWith && Utility.IsNumeric(valueType));
                        bool valueChanged = true;
                        if (needCast)
                        {
                            object temp = null;
                            try
                            {
                                // A FilterInvalidValueException propagates to the caller; any
                                // other conversion failure, or a null result, marks the value as
                                // not convertible.
                                temp = GetConvertedColumnValue(valueF, false);
                            }
                            catch (Exception ex)
                            {
                                if (ex is FilterInvalidValueException)
                                    throw;
                                valueChanged = false;
                            }

                            if (temp == null)
                                valueChanged = false;
                        }
                        if (valueChanged && !(Value is System.DBNull))
                        {
                            // BeginsWith passes the raw text as parameter; single-value operators
                            // convert it first, with LessThan and LessThanNot using down-casting
                            // so a four-digit year means January 1 of that year.
                            if (OperatorF == OperatorTypes.BeginsWith)
                            {
                                parameter = driver.CreateParameter(baseParamName, valueF);
                            }
                            else if (IsSingleValueOperator)
                            {
                                parameter = CreateSqlParameter(baseParamName, valueF, OperatorF == OperatorTypes.LessThan || OperatorF == OperatorTypes.LessThanNot);
                            }
                            else 
                            { 
                                // Range operators have no single parameter here; marking failure
                                // sends them on to the literal and interval rendering below.
                                parameterCreationFailed = true;
                            }
                        }
                        else 
                        {
                            // An unconvertible value returns at once without the Not, OrIsBlank or
                            // additional-column wrapping: an empty value gives always-true
                            // "(1=1)", any other value gives never-true "(1=0)".
                            if (String.IsNullOrEmpty(valueF as string)) // Empty is equiv to not applying the condition to the sql
                            {
                                sql = "(1=1)";
                                return;
                            }
                            else
                            {
                                sql = "(1=0)";
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // In literal mode a conversion failure is tolerated and the value is
                        // rendered as a literal below; in parameter mode the exception reaches the
                        // caller.
                        if (!includeParams) // Parameters are required and the value can't be fixed, just rethrow
                            throw;

                        parameterCreationFailed = true;
                    }

                    // A parameter that converted to null without an exception, such as an empty
                    // string on a date column, yields an empty fragment with no parameters.
                    if (parameter == null && !parameterCreationFailed)
                    {
                        param.Clear();
                        sql = "";
                        return;
                    }

                    if (!includeParams && parameter != null)
                    {
                        valueAlreadyChanged = true;
                        if (parameter.Value is string)
                        {
                            // LIKE-style operators in parameter mode bracket "%" as "[%]" in the
                            // parameter value so it is matched as a literal percent sign.
                            if(OperatorF == OperatorTypes.EndsWith || OperatorF == OperatorTypes.BeginsWith || OperatorF == OperatorTypes.Like)
                        		parameter.Value = ((string)parameter.Value).Replace("%", "[%]");
                        }
                        param.Add(parameter);
                        // The SQL now refers to the parameter by the driver's marker, and
                        // valueAlreadyChanged stops the literal rendering below from overwriting
                        // it.
                        sqlValueF = driver.ParameterName(baseParamName);
                    }
                }

                if (!valueAlreadyChanged)
                {
                    switch (OperatorF)
                    {
                        case OperatorTypes.Equals:
                        case OperatorTypes.EqualsCalendar:
                        case OperatorTypes.Like:
                        case OperatorTypes.BeginsWith:
                        case OperatorTypes.EndsWith:
                        case OperatorTypes.LessThan:
                        case OperatorTypes.GreaterThan:
                        case OperatorTypes.LessThanNot:
                        case OperatorTypes.GreaterThanNot:
                        case OperatorTypes.Equals_Select:
                        case OperatorTypes.Equals_Multiple:
                        case OperatorTypes.EqualsPopup:
                        case OperatorTypes.Equals_TextArea:
                        case OperatorTypes.Equals_Autocomplete:
                        case OperatorTypes.Equals_CheckBoxes:
                        case OperatorTypes.Equals_TreeView:
                            {
                                try
                                {
                                    // Converted literal, falling back to the raw value when
                                    // conversion throws.
                                    sqlValueF = Utility.GetSqlValueString(GetConvertedColumnValue(valueF, OperatorF == OperatorTypes.LessThan || OperatorF == OperatorTypes.LessThanNot), ColumnSqlType);
                                }
                                catch
                                { 
                                    sqlValueF = Utility.GetSqlValueString(valueF, ColumnSqlType); 
                                }
                            }
                            break;
                        case OperatorTypes.InTimePeriod:
                        case OperatorTypes.InInnerSql:
                            {
                                // Period names and inner-SQL text pass through unchanged;
                                // AppendPeriodCriteria interprets the period, and the inner SQL is
                                // inserted verbatim inside IN ( ).
                                sqlValueF = valueF;
                            }
                            break;
                        case OperatorTypes.LessThan_DaysOld:
                        case OperatorTypes.GreaterThan_DaysOld:
                        case OperatorTypes.Equals_DaysOld:
                            {
                                if(!includeParams)
                                {
                                    // Day counts are parsed as double, so a non-numeric value
                                    // throws FormatException here in parameter mode.
                                    param.Add(CreateSqlParameter(baseParamName, Double.Parse(valueF.ToString()), false));
                                    sqlValueF = driver.ParameterName(baseParamName);
                                }
                                else
                                    sqlValueF = Utility.GetSqlValueString(valueF, ColumnSqlType);
                            }
                            break;
                    }
                }
            }
            else
            {
                sqlValueF = ((Field)valueF).GetSQL(false, null);
            }

            bool resolve;

            string strtemp = "";
            switch (OperatorF)
            {
                // Equals and calendar equality on date-typed columns take one of three paths:
                // date-part comparison when an aggregate key is set, a whole-day BETWEEN when the
                // value has no time part, or plain equality.
                case OperatorTypes.Equals:
                case OperatorTypes.EqualsCalendar:
                    {
                        bool addedOrConditionToDayFilterForDates = false;
                        bool possibleDates = false;
                        if (!FieldFilter && DbColumn != null)
                        {
                            if (columnSqlType == SqlType.Date ||
                                columnSqlType == SqlType.DateTime || 
                                columnSqlType == SqlType.SmallDateTime ||
                                columnSqlType == SqlType.TimeStamp)
                            {
                                // A special condition added to make sure that filter with the date
                                // works in a wide range of cases of date aggregation/group functions
                                // Nothing should be changed for function values as they just do not
                                // make any sense in these cases (and nobody will use them)
                                possibleDates = true;
                                // Each grouping key compares the same date parts of column and
                                // value; GROUP_BY_YEAR_AND_MONTH gives "year(c) = year(v) AND
                                // month(c) = month(v)" through the driver. Keys not listed reset
                                // the flag so plain equality is used instead.
                                if (ddkAggregateFunctionKey != StandardAggregateFunctionKey.NONE)
                                {
                                    string valueSql = sqlValueF.ToString();
                                    string yearValueSql = driver.GetDatePartExpression("year", columnSql);
                                    string monthValueSql = driver.GetDatePartExpression("month", columnSql);
                                    string weekValueSql = driver.GetDatePartExpression("week", columnSql);
                                    string dayValueSql = driver.GetDatePartExpression("day", columnSql);
                                    string weekDayValueSql = driver.GetDatePartExpression("weekday", columnSql);

                                    string yearAlternativeSql = driver.GetDatePartExpression("year", valueSql);
                                    string monthAlternativeSql = driver.GetDatePartExpression("month", valueSql);
                                    string weekAlternativeSql = driver.GetDatePartExpression("week", valueSql);
                                    string dayAlternativeSql = driver.GetDatePartExpression("day", valueSql);
                                    string weekDayAlternativeSql = driver.GetDatePartExpression("weekday", valueSql);

                                    addedOrConditionToDayFilterForDates = true;

                                    if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR)
                                    {
                                        strbuilder.AppendFormat(
                                            "{0} = {1}", 
                                            yearValueSql, 
                                            yearAlternativeSql);
                                    }
                                    else if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_MONTH ||
                                        ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME)
                                    {
                                        strbuilder.AppendFormat(
                                            "{0} = {1}", 
                                            monthValueSql, 
                                            monthAlternativeSql);
                                    }
                                    else if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH ||
                                        ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME)
                                    {
                                        strbuilder.AppendFormat(
                                            "{0} = {1} AND {2} = {3}", 
                                            yearValueSql, yearAlternativeSql, 
                                            monthValueSql, monthAlternativeSql);
                                        // The value appears twice in this comparison, so
                                        // positional drivers need one extra copy of its parameter.
                                        DuplicateLastParamIfNeeded(param, driver);
                                    }
                                    else if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_DATE)
                                    {
                                        strbuilder.AppendFormat("{0} = {1} AND {2} = {3} AND {4} = {5}", 
                                            yearValueSql, yearAlternativeSql,
                                            monthValueSql, monthAlternativeSql, 
                                            dayValueSql, dayAlternativeSql);
                                        // The value appears three times for GROUP_BY_DATE, so two
                                        // copies are added.
                                        DuplicateLastParamIfNeeded(param, driver);
                                        DuplicateLastParamIfNeeded(param, driver);
                                    }
                                    else if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_DAY_OF_WEEK)
                                    {
                                        strbuilder.AppendFormat(
                                            "{0} = {1}", 
                                            weekDayValueSql, weekDayAlternativeSql);
                                    }
                                    else if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_DAY)
                                    {
                                        strbuilder.AppendFormat(
                                            "{0} = {1}", 
                                            dayValueSql, dayAlternativeSql);
                                    }
                                    else if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_MONTH)
                                    {
                                        strbuilder.AppendFormat(
                                            "{0} = {1}", 
                                            monthValueSql, monthAlternativeSql);
                                    }
                                    else if (ddkAggregateFunctionKey == StandardAggregateFunctionKey.GROUP_BY_WEEK)
                                    {
                                        strbuilder.AppendFormat(
                                            "{0} = {1} AND {2} = {3}", 
                                            yearValueSql, yearAlternativeSql,
                                            weekValueSql, weekAlternativeSql);
                                        DuplicateLastParamIfNeeded(param, driver);
                                    }
                                    else
                                    {
                                        addedOrConditionToDayFilterForDates = false;
                                    }
                                }
                            }
                        }
                        
                        if (!addedOrConditionToDayFilterForDates)
                        {
                            // A date value without ":" (no time part) on a column that is not a
                            // stored-procedure PARAM_ column becomes a BETWEEN over that value via
                            // AppendInterval, whose right end passes through
                            // FiltersToolkit.AdjustRightDate; parameters built so far are dropped
                            // first.
                            if (possibleDates && (this.DbColumn.Name.StartsWith("PARAM_") && 
                                this.DbColumn.Table.Type == Database.TableType.StoredProcedure) == false)
                            {
                                if (Value != null && !Value.ToString().Contains(":"))
                                {
                                    param.Clear();
                                    strbuilder.Append(AppendInterval(Value, Value, baseParamName, includeParams, columnSql, param));
                                    break;
                                }
                            }

                            if ((valueF as string) != "(blank)")
                            {
                                if (!valueAlreadyChanged)
                                {
                                    // In literal mode a parameter is still added here unless this
                                    // is a field-to-field comparison, while the SQL uses sqlValueF
                                    // or, if that is null, a literal of the raw value.
                                    if (!(FieldFilter && Value is Field))
                                        param.Add(CreateSqlParameter(baseParamName, valueF, true));
                                }
                                strbuilder.AppendFormat("{0} = {1}", columnSql, sqlValueF != null ? sqlValueF : Utility.GetSqlValueString(valueF, ColumnSqlType));
                            }
                            else
                            {
                                // The "(blank)" token compares the column to NULL instead of to a
                                // value.
                                strbuilder.AppendFormat(GetIsNullSql(columnSql));
                            }
                        }
                    }
                    break;
                case OperatorTypes.LessThan:
                    strbuilder.AppendFormat("{0} < {1}", columnSql, sqlValueF);
                    break;
                case OperatorTypes.LessThanNot:
                    // The negated comparisons are rendered as the opposite operator: LessThanNot
                    // becomes >= and GreaterThanNot becomes <=.
                    strbuilder.AppendFormat("{0} >= {1}", columnSql, sqlValueF);
                    break;
                case OperatorTypes.GreaterThan:
                    strbuilder.AppendFormat("{0} > {1}", columnSql, sqlValueF);
                    break;
                case OperatorTypes.GreaterThanNot:
                    strbuilder.AppendFormat("{0} <= {1}", columnSql, sqlValueF);
                    break;
                case OperatorTypes.Like:
                    // Several Like pieces become "(c LIKE '%a%' OR c LIKE '%b%')" through the
                    // driver's concat and LIKE syntax; these pieces are always literals, with "%"
                    // bracketed as "[%]".
                    if (multipleAsIn)
                    {
                        bool first = true;
                        strbuilder.Append("(");
                        foreach (object obj in this.Values)
                        {
                            if (!first)
                            {
                                strbuilder.Append(" OR ");
                            }
                            object value;
                            try
                            {
                                value = Utility.GetSqlValueString(GetConvertedColumnValue(obj, true), ColumnSqlType);
                            }
                            catch 
                            {
                                value = Utility.GetSqlValueString(obj, ColumnSqlType);
                            }
                            first = false;
                            strtemp = driver.GetConcatStringsExpression("'%'", value.ToString().Replace("%", "[%]"), "'%'");
                            strbuilder.Append(driver.GetLikeExpression(columnSql, strtemp));
                        }
                        strbuilder.Append(")");
                    }
                    else
                    {
                        strtemp = driver.GetConcatStringsExpression("'%'", sqlValueF == null ? "" : sqlValueF.ToString().Replace("%", "[%]"), "'%'");
                        strbuilder.Append(driver.GetLikeExpression(columnSql, strtemp));
                    }
                    break;
                case OperatorTypes.BeginsWith:
                    // BeginsWith appends "%" after the value and EndsWith prepends it; in
                    // parameter mode the concatenation is done in SQL around the parameter marker.
                    strtemp = driver.GetConcatStringsExpression(sqlValueF == null ? "" : sqlValueF.ToString().Replace("%", "[%]"), "'%'");
                    strbuilder.Append(driver.GetLikeExpression(columnSql, strtemp));
                    break;
                case OperatorTypes.EndsWith:
                    strtemp = driver.GetConcatStringsExpression("'%'", sqlValueF == null ? "" : sqlValueF.ToString().Replace("%", "[%]"));
                    strbuilder.Append(driver.GetLikeExpression(columnSql, strtemp));
                    break;
                case OperatorTypes.Between:
                case OperatorTypes.BetweenTwoDates:
                    strbuilder.Append(AppendInterval(Values.GetValue(0), Values.GetValue(1), baseParamName, includeParams, columnSql, param));
                    break;
                case OperatorTypes.True:
                case OperatorTypes.False:
                    // Boolean columns test for 1 or 0; on other column types False also matches
                    // NULL, so "(c IS NULL OR c = 0)".
                    if (valueType == typeof(bool))
                    {
                        strbuilder.AppendFormat(Operator == OperatorTypes.True ? "{0} = 1" : "{0} = 0", columnSql);
                    }
                    else
                    {
                        strbuilder.AppendFormat(Operator == OperatorTypes.True ? "{0} = 1" : "({0} IS NULL OR {0} = 0)", columnSql);
                    }
                    break;
                // Null or "(blank)" entries are left out of the IN list and add " OR c IS NULL"
                // instead. Values {"1", null, "3"} in parameter mode give an IN list of parameters
                // named base_0 and base_2, followed by the NULL test.
                case OperatorTypes.In:
                    {
                        // resolve items in the array "Values"
                        object inValue;
                        strbuilder.AppendFormat("{0} IN (", columnSql);
                        bool hasBlank = false;
                        bool isFirst = true;
                        for (int i = 0; i < this.Values.Length; i++)
                        {
                            inValue = this.Values.GetValue(i);
                            if (inValue == null || (resolve = (inValue.ToString() == "(blank)")))
                            {
                                hasBlank = true;
                                continue;
                            }

                            try
                            {
                                inValue = GetConvertedColumnValue(inValue, false);
                            }
                            catch
                            { 
                                inValue = this.Values.GetValue(i); 
                            }

                            if (!includeParams)
                            {
                                param.Add(CreateSqlParameter(baseParamName + "_" + i.ToString(), inValue, false));
                                inValue = driver.ParameterName(baseParamName + "_" + i.ToString());
                            }
                            else
                                inValue = Utility.GetSqlValueString(inValue, ColumnSqlType);
                            
                            if (!isFirst)
                            {
                                strbuilder.Append(",");
                            }
                            strbuilder.Append(inValue);
                            isFirst = false;
                        }
                        strbuilder.Append(")");

                        // resolve the blank (empty) item in the array "Values"
                        if (hasBlank)
                        {
                            strbuilder.AppendFormat(" OR {0}", GetIsNullSql(columnSql));
                        }
                    }
                    break;

                case OperatorTypes.Blank:
                    strbuilder.AppendFormat(GetIsBlankSql(columnSql));
                    break;

                case OperatorTypes.Equals_Select:
                    {
                        resolve = ((valueF as string) != "(blank)");
                        if (resolve)
                        {
                            strbuilder.AppendFormat("{0} = {1}", columnSql, sqlValueF);
                        }
                        else
                        {
                            strbuilder.AppendFormat(GetIsBlankSql(columnSql));
                        }
                    }
                    break;
                case OperatorTypes.InTimePeriod:
                    // A missing period or the "..." placeholder gives an always-true condition.
                    if (valueF != null && valueF.ToString() != "...")
                    {
                        AppendPeriodCriteria(strbuilder, columnSql, valueF);
                    }
                    else
                    {
                        strbuilder.Append("1=1");
                    }
                    break;
                case OperatorTypes.InInnerSql:
                    {
                        strbuilder.AppendFormat("{0} IN ({1})", columnSql, sqlValueF);
                    }
                    break;
                case OperatorTypes.LessThan_DaysOld:
                    // The day-age operators compare the rounded day difference between the column
                    // and the current time with the number, e.g. Equals_DaysOld 7 keeps rows
                    // exactly seven days old after rounding.
                    strbuilder.AppendFormat("{0} < {1}", driver.GetNumericColumnRoundSQL(driver.GetDateDiffSQL(columnSql, driver.DateTimeNow(), "Day", StandardAggregateFunctionKey.DAYS_OLD)), sqlValueF);
                    break;
                case OperatorTypes.GreaterThan_DaysOld:
                    strbuilder.AppendFormat("{0} > {1}", driver.GetNumericColumnRoundSQL(driver.GetDateDiffSQL(columnSql, driver.DateTimeNow(), "Day", StandardAggregateFunctionKey.DAYS_OLD)), sqlValueF);
                    break;
                case OperatorTypes.Equals_DaysOld:
                    strbuilder.AppendFormat("{0} = {1}", driver.GetNumericColumnRoundSQL(driver.GetDateDiffSQL(columnSql, driver.DateTimeNow(), "Day", StandardAggregateFunctionKey.DAYS_OLD)), sqlValueF);
                    break;
                case OperatorTypes.UsePreviousOR:
                    throw new NotSupportedException("UsePreviousOR");
            }

            strbuilder.Append(")");
            
            if (Not)
                strbuilder.Append(")");

            if (OrIsBlank)
                strbuilder.AppendFormat(" OR (" + GetIsNullSql(columnSql) + "))");

            // Each extra column is rendered by a recursive call with the same operator and value,
            // OR-ed in, with parameter names suffixed base1, base2 and so on. AdditionalColumns is
            // set to null during the loop to stop deeper recursion, and Column and AliasTable are
            // restored afterwards. Both swaps go through the Column setter, which re-resolves
            // DbColumn from the schema.
            if (this.AdditionalColumns != null && this.AdditionalColumns.Count != 0)
            {
                int i = 1;
                string oldColumn = this.Column;
                string oldTable = this.AliasTable;
                StringCollection old = this.AdditionalColumns;
                this.AdditionalColumns = null;
                foreach(string ac in old)
                {
                    string at = "";
                    string c = ac;
                    if (c.Contains('\a'.ToString()))
                    {
                        string[] cc = c.Split(new char[] { '\a' }, StringSplitOptions.RemoveEmptyEntries);
                        if (cc.Length == 2)
                        {
                            c = cc[0];
                            at = cc[1];
                        }
                    }
                    this.Column = c;
                    this.AliasTable = at;
                    IList itemsParamTmp;
                    string sql_tmp;
                    GenerateSQL(includeParams, baseParamName + i.ToString(), useCalcFieldByRef, out sql_tmp, out itemsParamTmp);
                    if(!includeParams)
                        ((ArrayList)param).AddRange(itemsParamTmp);
                    strbuilder.Append(" OR " + sql_tmp);
                    i++;
                }
                this.Column = oldColumn;
                this.AliasTable = oldTable;
                this.AdditionalColumns = old;

                strbuilder.Append(")");
            }
            
            sql = strbuilder.ToString();
        }

        /// <summary>
        /// Renders "c BETWEEN start AND end". Date and string columns try to parse both ends as
        /// en-US dates after FiltersToolkit.AdjustRightDate adjusts the end, and use DateTime
        /// values only when both parse. Start converts with down-casting and end without, so with a
        /// four-digit year on a DateTime column the range runs from January 1 to December 31
        /// 23:59:59.
        /// </summary>
        private string AppendInterval(object start, object end, string baseParamName, bool includeParams, string columnSql, IList param)
        {
            object startValue = start;
            object endValue = end;

            CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");

            SqlTypeGroup columnType = SqlTypeGroup.Other;
            if (DbColumn == null) // Filtering by calculated field
            {
                Field calculatedField = GetCalcField();
                if (calculatedField != null)
                {
                    // For a calc field, year or month grouping and the days-old aggregates yield
                    // numbers, so the range is treated as numeric rather than as dates.
                    if (calculatedField.HasAnyOfFunctionKeys(new BaseFunctionKey[] {StandardAggregateFunctionKey.GROUP_BY_YEAR,
                        StandardAggregateFunctionKey.GROUP_BY_MONTH, StandardAggregateFunctionKey.DAYS_OLD, StandardAggregateFunctionKey.SUM_DAYS_OLD,
                        StandardAggregateFunctionKey.AVG_DAYS_OLD}))
                        columnType = SqlTypeGroup.Numeric;
                    else if(calculatedField.DbColumn != null)
                        columnType = calculatedField.DbColumn.SqlType.GetSqlTypeGroup();
                }

            }
            else // Filtering by regular column
                columnType = DbColumn.SqlType.GetSqlTypeGroup();

            if (columnType.IsDateTimeSqlTypeGroup() || columnType == SqlTypeGroup.String)
            {
                DateTime date1;
                DateTime date2;
                endValue = FiltersToolkit.AdjustRightDate(endValue);

                if (DateTime.TryParse(startValue.ToString(), ci, DateTimeStyles.None, out date1) &&
                    DateTime.TryParse(endValue.ToString(), ci, DateTimeStyles.None, out date2))
                {
                    startValue = date1;
                    endValue = date2;
                }
            }

            string startParamName = baseParamName + "_l";
            string endParamName = baseParamName + "_r";

            IDataParameter startParam = null;
            IDataParameter endParam = null;
            bool failToCreateEitherParam = false;
            try
            {
                startParam = CreateSqlParameter(startParamName, startValue, true);
                endParam = CreateSqlParameter(endParamName, endValue, false);
            }
            catch (Exception)
            {
                if (!includeParams) // Parameters are required -> just rethrow the exception
                    throw;

                failToCreateEitherParam = true;
            }

            // A null end without an exception, e.g. an empty value on a date column, yields an
            // empty condition and clears the parameter list.
            if((startParam == null || endParam == null) && !failToCreateEitherParam)
            {
                param.Clear();
                return "";
            }

            if (!includeParams)
            {
                param.Add(startParam);
                param.Add(endParam);
                startValue = startParamName;
                endValue = endParamName;
            }
            else
            {
                startValue = Utility.GetSqlValueString(startValue, ColumnSqlType);
                endValue = Utility.GetSqlValueString(endValue, ColumnSqlType);
            }

            // In parameter mode the ends hold the names base_l and base_r, which the suffix test
            // turns into driver parameter markers; in literal mode they already hold SQL literals.
            return String.Format("{0} BETWEEN {1} AND {2}", columnSql, 
                startValue.ToString().EndsWith("_l") ? AdHocContext.Driver.ParameterName((string)startValue) : (string)startValue,
                endValue.ToString().EndsWith("_r") ? AdHocContext.Driver.ParameterName((string)endValue) : (string)endValue);
        }

        /// <summary>
        /// Starts from the bound column's type group and lets a resolved calc field override it.
        /// </summary>
        internal SqlTypeGroup GetExpectedValueSqlTypeGroup(ReportSet rs)
        {
            SqlTypeGroup valueType = ((SqlType?)DbColumn?.SqlType ?? SqlType.Unknown).GetSqlTypeGroup();

            Field calcField = this.GetCalcField(rs) as Field;
            if (calcField != null)
            {
                valueType = calcField.GetExpectedValueSqlTypeGroup(true, false);
            }
            return valueType;
        }

        /// <summary>
        /// Day-age operators always take a double. Otherwise a calc field, from the cache or from
        /// the detail report's fields matching CalcFieldId, supplies its expected type, an unbound
        /// filter with no field falls back to string, and a bound column gives its own .NET type.
        /// </summary>
        internal Type GetExpectedValueType(ReportSet rs = null)
        {
            if (this.Operator == OperatorTypes.GreaterThan_DaysOld || this.Operator == OperatorTypes.LessThan_DaysOld
                || this.Operator == OperatorTypes.Equals_DaysOld)
            {
                return typeof(double);
            }

            Field calcField = this.GetCalcField(rs) as Field;
            if(DbColumn == null && calcField == null)
            {
                if (rs == null)
                    rs = AdHocContext.CurrentReportSet;
                var report = rs.ExistingDetailOrNull;
                if (report != null)
                    calcField = report.Fields.FirstOrDefault(f => f.GUID == CalcFieldId);
                if (calcField == null)
                    return typeof(string);
            }

            if (calcField != null)
            {
                return calcField.ExpectedValueType;
            }

            return DbColumn
                .Type;
        }

        /// <summary>
        /// Converts a raw filter value to the expected .NET type. A field-to-field value becomes
        /// the field's SqlName; bool text accepts "1"/"TRUE" and "0"/"FALSE" in any case; Guid text
        /// must parse. Other scalar types use Convert.ChangeType. An empty string ends as null, and
        /// any other unconvertible value throws FilterInvalidValueException.
        /// </summary>
        private object GetConvertedColumnValue(object value, bool dataDownCasting)
        {
            var field = value as Field;
            if (FieldFilter && field != null)
                return field.SqlName;

            var valType = GetExpectedValueType();

            if (valType == typeof(bool) && value is string)
            {
                string strVal = (string)value;
                string strValUpperCase = strVal.ToUpper();
                // Other bool text such as "yes" falls through to Convert.ChangeType, fails there
                // and throws FilterInvalidValueException.
                if (strVal == "1" || strValUpperCase == "TRUE")
                {
                    return true;
                }

                if (strVal == "0" || strValUpperCase == "FALSE")
                {
                    return false;
                }
            }

            if (valType == typeof(Guid) && value is string)
            {
                try 
                {
                    return new Guid((string)value);
                } 
                catch 
                {
                    throw new FilterInvalidValueException(GetTopLevelAlias, value.ToString().Trim(), valType);
                }
            }

            if (valType == typeof(DateTime))
            {
                if (value is DateTime)
                    return value;

                Field calculatedfld = GetCalcField() as Field;
                // When the calc field chains to another operated field, integer text is returned
                // as an int (for example "5" gives 5) rather than a date.
                if (calculatedfld != null && calculatedfld.HasNextOperatedField)
                {
                    int intVal;
                    if (int.TryParse(value.ToString().Trim(), out intVal))
                    {
                        return intVal;
                    }
                }
                else
                {
                    string strVal = value.ToString().Trim();
                    // Four characters are read as a year: down-casting yields its first instant
                    // and otherwise its last second, and four non-digit characters skip date
                    // parsing and reach the final throw.
                    if (strVal.Length == 4)
                    {
                        int intVal;
                        if (int.TryParse(strVal, out intVal))
                        {
                            // Only years from 1 to 9999 inclusive are accepted, matching the range
                            // DateTime can hold.
                            if(intVal < DateTime.MaxValue.Year + 1 && intVal > DateTime.MinValue.Year - 1)
                                return dataDownCasting ? new DateTime(intVal, 1, 1) : new DateTime(intVal, 12, 31, 23, 59, 59);
                        }
                    }
                    else
                    {
                        DateTime dateVal;
                        // Text is tried first as an en-US date and then in the configured culture,
                        // so a day-month ambiguity resolves the en-US way when both accept it.
                        if (DateTime.TryParse(strVal, CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out dateVal) 
                            || DateTime.TryParse(strVal, AdHocSettings.Culture, DateTimeStyles.None, out dateVal))
                        {
                            return dateVal;
                        }
                    }
                }
            }
            else
            {
                // Array target types are not converted and end at the final check.
                if (valType.IsArray == false)
                {
                    try
                    {
                        if (value.GetType() == valType)
                        {
                            return value;
                        }

                        return Convert.ChangeType(value, valType);
                    }
                    catch (Exception ex)
                    {
                        // For bool and numeric targets a non-empty unconvertible value throws here
                        // with the inner exception attached; for other targets the failure falls
                        // through to the final check.
                        if ((value as string) != "" &&
                            (valType == typeof(bool) ||
                            valType == typeof(double) ||
                            valType == typeof(float) ||
                            valType == typeof(Int16) ||
                            valType == typeof(Int32) ||
                            valType == typeof(Int64) ||
                            valType == typeof(decimal)))
                            throw new FilterInvalidValueException(GetTopLevelAlias, value.ToString().Trim(), valType, ex);
                    }
                }
            }

            if ((value as string) == "")
                return null;
            throw new FilterInvalidValueException(GetTopLevelAlias, value.ToString().Trim(), valType);
        }

        /// <summary>
        /// Returns null when the converted value is null, which callers read as "no condition"; the
        /// DbType comes from the driver's type map, with Object for DBNull or unmapped types.
        /// </summary>
        IDataParameter CreateSqlParameter(string paramName, object originalValue, bool dataDownCasting)
        {
            object value = GetConvertedColumnValue(originalValue, dataDownCasting);
            if (value == null) // fail to reconvert the parameter
                return null;

            var driver = AdHocContext.Driver;
            DbType type;
            if (Convert.IsDBNull(value) || !driver.TypeToDbTypeMap.TryGetValue(value.GetType(), out type))
                type = DbType.Object;

            return driver.CreateParameter(paramName, value, type);
        }

        /// <summary>
        /// Returns the sql representing this filter
        /// </summary>
        public string SQL
        {
            // Generates in literal mode with no parameter base name and discards the parameter
            // list, giving text suitable for display and debugging.
            get
            {
                string sql;
                IList param;
                GenerateSQL(true, null, false, out sql, out param);
                return sql;
            }
        }

        /// <summary>
        /// Appends "c BETWEEN min AND max" for a named or custom time period, with each day bounded
        /// by 00:00:00.000 and 23:59:59.998. For smalldatetime columns the seconds become 29,
        /// because smalldatetime rounds to the nearest minute and :59 would round into the next
        /// day.
        /// </summary>
        private static void AppendPeriodCriteria(StringBuilder sb, string fullColumnName, object value)
        {
            int Seconds = 59;
            Driver driver = AdHocContext.Driver;
            Column col = (driver.FusionSchema ?? driver.DatabaseSchema).FindColumn(fullColumnName);
            if(col != null && col.SqlType == SqlType.SmallDateTime)
                Seconds = 29;
            DateTime minDate = DateTime.Now;
            DateTime maxDate = DateTime.Now;
            DateTime now = DateTime.Now;
            string timePeriod = (value as string);
            if (!String.IsNullOrEmpty(timePeriod) && timePeriod.StartsWith("custom"))
            {
                // A "custom" prefix is followed by the key into AdHocSettings.CustomTimePeriods; a
                // negative span means the period runs backwards from its StartDate. Custom periods
                // are not shifted by the time-zone offset.
                CustomTimePeriod period = AdHocSettings.CustomTimePeriods[timePeriod.Substring(6, timePeriod.Length - 6)];
                TimeSpan span = period.Period;
                if (span.Ticks > 0)
                {
                    minDate = period.StartDate;
                    maxDate = period.StartDate + span;
                }
                else
                {
                    maxDate = period.StartDate;
                    minDate = period.StartDate + span;
                }
            }
            else
            {
                TimePeriod period;
                if (value is TimePeriod)
                    period = (TimePeriod)value;
                else if (!Enum.TryParse(timePeriod, out period))
                    return;

                // Named periods are computed from the current time shifted by TimeZoneOffset
                // hours; InThePast and InTheFuture compare against the unshifted current time.
                now = now.AddHours(AdHocSettings.TimeZoneOffset);

                // MinValue serves as the "no range" marker: a period the switch does not handle
                // leaves both bounds at MinValue and nothing is appended.
                minDate = DateTime.MinValue;
                maxDate = DateTime.MinValue;
                switch (period)
                {
                    case TimePeriod.InThePast:
                        sb.AppendFormat("{0} < {1}", fullColumnName, driver.GetDateExpression(DateTime.Now));
                        return;

                    case TimePeriod.InTheFuture:
                        sb.AppendFormat("{0} > {1}", fullColumnName, driver.GetDateExpression(DateTime.Now));
                        return;

                    case TimePeriod.CurrentMonth:
                    case TimePeriod.PreviousMonth:
                        if (period == TimePeriod.PreviousMonth)
                            now = now.AddMonths(-1);
                        minDate = new DateTime(now.Year, now.Month, 1, 0, 0, 0, 0);
                        maxDate = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month), 23, 59, Seconds, 998);
                        break;

                    case TimePeriod.CurrentQuarter:
                    case TimePeriod.PreviousQuarter:
                        if (period == TimePeriod.PreviousQuarter)
                            now = now.AddMonths(-3);
                        {
                            // Zero-based quarter index, e.g. month 8 gives (8-1)/3 = 2, so months
                            // 7 to 9; PreviousQuarter first moves back three months, so January
                            // lands in the previous year's fourth quarter.
                            var currentQuarter = (now.Month - 1) / 3; // 0-3
                            int startMonth = currentQuarter * 3 + 1;
                            int endMonth = currentQuarter * 3 + 3;
                            minDate = new DateTime(now.Year, startMonth, 1, 0, 0, 0, 0);
                            maxDate = new DateTime(now.Year, endMonth, DateTime.DaysInMonth(now.Year, endMonth), 23, 59, Seconds, 998);
                        }
                        break;

                    case TimePeriod.CurrentWeek:
                    case TimePeriod.PreviousWeek:
                        if (period == TimePeriod.PreviousWeek)
                            now = now.AddDays(-7);
                        // The week starts on the culture's first day of week and spans seven days
                        // through start + 6.
                        DateTime week = DateTimeToolkit.GetFirstDayOfWeek(now, AdHocSettings.Culture);
                        DateTime weekEnd = week.AddDays(6);
                        minDate = new DateTime(week.Year, week.Month, week.Day, 0, 0, 0, 0);
                        maxDate = new DateTime(weekEnd.Year, weekEnd.Month, weekEnd.Day, 23, 59, Seconds, 998);
                        break;

                    case TimePeriod.CurrentYear:
                    case TimePeriod.PreviousYear:
                        if (period == TimePeriod.PreviousYear)
                            now = now.AddYears(-1);
                        minDate = new DateTime(now.Year, 1, 1, 0, 0, 0, 0);
                        maxDate = new DateTime(now.Year, 12, 31, 23, 59, Seconds, 998);
                        break;

                    case TimePeriod.Today:
                    case TimePeriod.Yesterday:
                        if (period == TimePeriod.Yesterday)
                            now = now.AddDays(-1);
                        minDate = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0);
                        maxDate = new DateTime(now.Year, now.Month, now.Day, 23, 59, Seconds, 998);
                        break;

                    case TimePeriod.NextAndLast30Days:
                        minDate = now.AddDays(-30);
                        minDate = new DateTime(minDate.Year, minDate.Month, minDate.Day, 0, 0, 0, 0);
                        maxDate = now.AddDays(30);
                        maxDate = new DateTime(maxDate.Year, maxDate.Month, maxDate.Day, 23, 59, Seconds, 998);
                        break;

                    case TimePeriod.Last7Days:
                        // Runs from midnight seven days ago through the end of today, which covers
                        // eight calendar days; Last30Days likewise covers thirty-one.
                        minDate = now.AddDays(-7);
                        minDate = new DateTime(minDate.Year, minDate.Month, minDate.Day, 0, 0, 0, 0);
                        maxDate = now;
                        maxDate = new DateTime(maxDate.Year, maxDate.Month, maxDate.Day, 23, 59, Seconds, 998);
                        break;

                    case TimePeriod.Last30Days:
                        minDate = now.AddDays(-30);
                        minDate = new DateTime(minDate.Year, minDate.Month, minDate.Day, 0, 0, 0, 0);
                        maxDate = now;
                        maxDate = new DateTime(maxDate.Year, maxDate.Month, maxDate.Day, 23, 59, Seconds, 998);
                        break;
                }
            }
            if (minDate != DateTime.MinValue && maxDate != DateTime.MinValue)
                sb.AppendFormat("{0} BETWEEN {1} AND {2}", fullColumnName, driver.GetDateExpression(minDate), driver.GetDateExpression(maxDate));
        }

        #region "IxmlSerializable"


        /// <summary>
        /// This method is reserved and should not be used. 
        ///	When implementing the IXmlSerializable interface, you should return 
        ///	null from this method, and instead, if specifying a custom schema is required, apply 
        ///	the <see cref="XmlSchemaProviderAttribute"/> to the class.
        ///	</summary>
        ///
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads one Criteria element, stepping once if the reader is just before it, and throws
        /// otherwise. Column names pass through the archive converters and are bound with the
        /// caller's auxData, so failures are recorded there. Missing booleans default to false and
        /// a missing Operator to Equals. Value prefers the base64 ValueEncoded attribute decoded as
        /// UTF-8 and falls back to the plain Value attribute when that is missing or undecodable.
        /// </summary>
        internal void ReadXml(XmlReader reader, ReportListAuxData auxData)
        {
            if(!reader.IsStartElement("Criteria"))
                reader.Read();

            if (!reader.IsStartElement("Criteria"))
            {
                throw new Exception(ManagedResources.Instance["InvalidXMLStructure"]);
            }

            SetColumn(ReportArchiveConverter.ConvertColumnName(ReportArchiveConverter.ConvertFusionColumnName(reader.GetAttribute("Column"), auxData)), auxData);
            
            // An empty Column attribute leaves the filter unbound with a null name instead of an
            // empty one.
            if (Column == "")
                SetColumn(null, auxData);

            Description = reader.GetAttribute("Description");
            if (Description == "")
                Description = null;

            CalcFieldId = reader.GetAttribute("CalcFieldId");
            if (CalcFieldId == "")
                CalcFieldId = null;

            Not = bool.Parse(reader.GetAttribute("Not") ?? bool.FalseString);
            Operator = (OperatorTypes)Enum.Parse(typeof(OperatorTypes), reader.GetAttribute("Operator")??OperatorTypes.Equals.ToString());
            string orIsBlank = reader.GetAttribute("OrIsBlank");
            OrIsBlank = bool.Parse(orIsBlank ?? bool.FalseString);
            string parameter = reader.GetAttribute("Parameter");
            Parameter = bool.Parse(parameter ?? bool.FalseString);
            string fieldFilter = reader.GetAttribute("FieldFilter");
            FieldFilter = bool.Parse(fieldFilter ?? bool.FalseString);
            string strVal = reader.GetAttribute("ValueEncoded");
            if (!string.IsNullOrEmpty(strVal))
            {
                try
                {
                    strVal = Encoding.UTF8.GetString(Convert.FromBase64String(strVal));
                }
                catch { strVal = null; }
            }
            else
                strVal = null;
            Value = strVal ?? reader.GetAttribute("Value");
            AliasTable = reader.GetAttribute("AliasTable");
            string guid = reader.GetAttribute("GUID");
            if (!String.IsNullOrEmpty(guid))
            {
                GUID = guid;
            }

            string hidden = reader.GetAttribute("Hidden");
            Hidden = bool.Parse(hidden??bool.FalseString);
            string required = reader.GetAttribute("Required");
            Required = bool.Parse(required??bool.FalseString);
            DisplayFormatString = reader.GetAttribute("DisplayFormatString");
            Alias = reader.GetAttribute("Alias");
            string sqlOverrideAttr = reader.GetAttribute("SqlOverride");
            string calcSqlOverrideAttr = reader.GetAttribute("CalcSqlOverride");
            // Range and In operators carry their list in a Values child; each Value element
            // prefers its ValueEncoded attribute over its inner XML text.
            if (this.Operator == OperatorTypes.Between || this.Operator == OperatorTypes.In || this.Operator == OperatorTypes.BetweenTwoDates)
            {
                ArrayList values = new ArrayList();
                reader.ReadStartElement();
                reader.ReadStartElement("Values");
                Utility.ReadWhitespaceXmlElement(reader);
                while (reader.IsStartElement("Value"))
                {
                    strVal = reader.GetAttribute("ValueEncoded");
                    if (!string.IsNullOrEmpty(strVal))
                    {
                        try
                        {
                            strVal = Encoding.UTF8.GetString(Convert.FromBase64String(strVal));
                        }
                        catch { strVal = null; }
                    }
                    var tmpVal = reader.ReadInnerXml();
                    values.Add(strVal ?? tmpVal);
                    Utility.ReadWhitespaceXmlElement(reader);
                }
                reader.ReadEndElement();
                this.Values = values.ToArray();
            }

            try
            {
                string sqlOverride = sqlOverrideAttr;
                // An undecodable SqlOverride is dropped rather than raising an error;
                // CalcSqlOverride is stored as read, without decoding.
                if (!string.IsNullOrEmpty(sqlOverride))
                    SqlOverride = Encoding.UTF8.GetString(Convert.FromBase64String(sqlOverride));
            }
            catch
            { SqlOverride = null; }

            CalcSqlOverride = calcSqlOverrideAttr;

            // Moves the reader past what remains of the element so the caller continues with the
            // next sibling.
            reader.Skip();
        }

        /// <summary>
        /// implements IXmlSerializable
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            ReadXml(reader, new ReportListAuxData());
        }

        internal void ReadXml(string xml, ReportListAuxData auxData)
        {
            // Parses the string with the reader settings from
            // XmlToolkit.GetSecuredXmlReaderSettings.
            ReadXml(XmlReader.Create(new StringReader(xml), XmlToolkit.GetSecuredXmlReaderSettings), auxData);
        }

        /// <summary>
        /// This method populates the Filter from XML.
        /// </summary>
        public void ReadXml(string xml)
        {
            ReadXml(xml, new ReportListAuxData());
        }

        /// <summary>
        /// Converts the filter to an xml string representation
        /// </summary>
        public string WriteXml()
        {
            return WriteXml(true);
        }

        /// <summary>
        /// Produces indented XML with one tab per level.
        /// </summary>
        internal string WriteXml(bool writeGUID)
        {
            string ret = "";
            using (StringWriter sw = new StringWriter())
            {
                using (XmlTextWriter xw = new System.Xml.XmlTextWriter(sw))
                {
                    xw.Formatting = System.Xml.Formatting.Indented;
                    xw.Indentation = 1;
                    xw.IndentChar = (char)9;
                    WriteXml(xw, writeGUID);
                }
                ret = sw.ToString();
            }
            return ret;
        }

        /// <summary>
        /// implements IXMLSerializable
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, true);
        }

        /// <summary>
        /// Writes the attributes ReadXml expects; null properties such as CalcFieldId or AliasTable
        /// come out as empty attributes, which ReadXml maps back to null for Column and
        /// CalcFieldId. Parameter is written only when true, GUID only when requested, SqlOverride
        /// as base64, and Value both as plain text and as base64.
        /// </summary>
        internal void WriteXml(XmlWriter writer, bool writeGUID)
        {
            writer.WriteStartElement("Criteria");

            writer.WriteAttributeString("Column", Column);
            writer.WriteAttributeString("Not", this.Not.ToString());
            writer.WriteAttributeString("FieldFilter", this.FieldFilter.ToString());
            writer.WriteAttributeString("Operator", this.Operator.ToString());
            writer.WriteAttributeString("OrIsBlank", this.OrIsBlank.ToString());
            writer.WriteAttributeString("CalcFieldId", this.CalcFieldId);
            writer.WriteAttributeString("AliasTable", this.AliasTable);
            writer.WriteAttributeString("Hidden", this.Hidden.ToString());
            writer.WriteAttributeString("Required", this.Required.ToString());
            writer.WriteAttributeString("DisplayFormatString", this.DisplayFormatString);
            writer.WriteAttributeString("Alias", this.Alias);
            if(writeGUID)
                writer.WriteAttributeString("GUID", this.GUID);
            if(Parameter)
                writer.WriteAttributeString("Parameter", this.Parameter.ToString());
            if(!string.IsNullOrEmpty(SqlOverride))
            {
                string tmp;
                try
                {
			        tmp = Convert.ToBase64String(Encoding.UTF8.GetBytes(SqlOverride));
                }
                catch { tmp = ""; }
			    writer.WriteAttributeString("SqlOverride", tmp);
            }

            if (!string.IsNullOrEmpty(CalcSqlOverride))
            {
                writer.WriteAttributeString("CalcSqlOverride", CalcSqlOverride);
            }

            if (this.Value != null)
            {
                string strVal = this.Value.ToString();
                writer.WriteAttributeString("Value", strVal);
                writer.WriteAttributeString("ValueEncoded", Convert.ToBase64String(Encoding.UTF8.GetBytes(strVal)));
            }

            // The list child is written for the same operators that ReadXml reads it for, each
            // entry as text with a base64 copy in ValueEncoded.
            if (this.Operator == OperatorTypes.Between || this.Operator == OperatorTypes.In || this.Operator == OperatorTypes.BetweenTwoDates)
            {
                writer.WriteStartElement("Values");
                foreach(object val in this.Values)
                {
                    writer.WriteStartElement("Value");
                    var valText = Utility.GetString(val);
                    writer.WriteAttributeString("ValueEncoded", Convert.ToBase64String(Encoding.UTF8.GetBytes(valText)));
                    writer.WriteString(valText);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Orders filters by Column using culture-sensitive string comparison; the cast throws for
        /// an argument that is not a Filter.
        /// </summary>
        public int CompareTo(object obj)
        {
            Filter otherFilter = (Filter)obj;
            return String.Compare(this.Column, otherFilter.Column);
        }

        #endregion

        /// <summary>
        /// True when the filter constrains data: any non-value operator, or a value operator with a
        /// Value that is non-empty and not "...", or with both Values ends non-empty. Equals with
        /// Value "..." and Values {null, null} gives false, and a null filter gives false.
        /// </summary>
        public static explicit operator Boolean(Filter f)
        {
            if (f == null)
                return false;

            bool valuesIsEmpty = f.Values == null || f.Values.Length < 2 || f.Values.GetValue(0) == null || 
                String.IsNullOrEmpty(f.Values.GetValue(0).ToString()) || f.Values.GetValue(1) == null || 
                String.IsNullOrEmpty(f.Values.GetValue(1).ToString());

            return !((f.Value == null || String.IsNullOrEmpty(f.Value.ToString()) || f.Value.ToString() == "...") && 
                valuesIsEmpty) || !f.IsValueOperator;
        }

        /// <summary>
        /// True for columns of stored-procedure tables whose name starts with PARAM_, the same test
        /// GenerateSQL writes out inline.
        /// </summary>
        private static bool IsSpParameter(Filter f)
        {
            return f.DbColumn != null && f.DbColumn.Table != null && 
                f.DbColumn.Table.Type == TableType.StoredProcedure &&
                f.DbColumn.Name.StartsWith("PARAM_");
        }

        #region "ICloneable Members"

        /// <summary>
        /// Allows for a deep clone of the object
        /// </summary>
        public virtual object Clone()
        {
            // Field values are assigned into a new Filter, so AdditionalColumns, Values, Value and
            // DbColumn are the same object references as in the original. Reading this.GUID
            // generates an id on the original if it had none, and the clone keeps that id.
            // Description and triedToSetColumn are not copied, and column is set directly, so no
            // schema lookup runs.
            Filter copy = new Filter();
            copy.Alias = this.Alias;
            copy.DisplayFormatString = this.DisplayFormatString;
            copy.GUID = this.GUID;
            copy.Operator = this.Operator;
            copy.Required = this.Required;
            copy.AdditionalColumns = this.AdditionalColumns;
            copy.AliasTable = this.AliasTable;
            copy.column = this.column;
            copy.DbColumn = this.DbColumn;
            copy.ddkAggregateFunctionKey = this.ddkAggregateFunctionKey;
            copy.DefinedExplicitly = this.DefinedExplicitly;
            copy.CalcFieldId = this.CalcFieldId;
            copy.FieldFilter = this.FieldFilter;
            copy.calcField = this.calcField;
            copy.Hidden = this.Hidden;
            copy.isAdditionalFilter = this.isAdditionalFilter;
            copy.isDDFilter = this.isDDFilter;
            copy.Not = this.Not;
            copy.Or = this.Or;
            copy.ParensBefore = this.ParensBefore;
            copy.ParensAfter = this.ParensAfter;
            copy.OrIsBlank = this.OrIsBlank;
            copy.Parameter = this.Parameter;
            copy.SqlOverride = this.SqlOverride;
            copy.CalcSqlOverride = this.CalcSqlOverride;
            copy.Table = this.Table;
            copy.Value = this.Value;
            copy.Values = this.Values;
            
            return copy;
        }
        #endregion
    }
}
