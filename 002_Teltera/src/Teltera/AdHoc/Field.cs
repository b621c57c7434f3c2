using System;
using System.Data;
using System.Xml; 
using System.Xml.Schema ;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Teltera.AdHoc;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for Field.
    /// THIS CODE IS USED IN MANY PLACES AND EXTERNAL SYSTEMS, AND NEEDS GREAT CARE IN ANY MODIFICATIONS YOU DO TO IT
	/// </summary>

	[Serializable]
	public class Field : 
        ICloneable,
        IXmlSerializableEx
	{
        #region Properties

        /// <summary>
        /// Columns referenced inside the Coefficient expression, keyed by full column name.
        /// GetFormattedCoefficient replaces it with an empty dictionary whenever it actually
        /// parses, so a cache hit leaves it alone. ExpressionToString adds only references that lie
        /// outside aggregate calls and that the schema can find.
        /// </summary>
        internal Dictionary<string, Teltera.AdHoc.Database.Column> FieldsFromExpressions
        {
            get;
            set;
        }

        /// <summary>
        /// Secondary report used during SQL generation. It can switch off description IDs for
        /// aliases, it supplies JoinedTables when the context yields none, and it supplies field
        /// descriptions for subtotal expressions when no other report gave any.
        /// </summary>
        internal Report ParentReportForGetSQL
        {
            get;
            set;
        }

        /// <summary>
        /// Set by ParseExpression when an allowed function in the expression is SUM, AVG, COUNT,
        /// MAX or MIN. It is only ever OR-ed with its previous value, so once true it stays true
        /// across later parses.
        /// </summary>
        internal bool ExpressionHasAggregateFunction
        {
            get;
            set;
        }

        internal bool HasNextOperatedField
        {
            get;
            set;
        }

        /// <summary>
        /// Set by ReadXml when the stored FormatString named a drill-down style; in that case the
        /// format was moved to DrillDownStyle and reset to {0}.
        /// </summary>
        internal bool IsOldDrilDown
        {
            get;
            set;
        }

		internal bool IsItalic 
		{
			get;
			set;
		}

		internal bool IsBold 
		{
			get;
			set;
		}

		/// <summary>
		/// Operand fields that GetSQL combines with this field, each through its own Operator, in
		/// array order. The array defaults to empty rather than null.
		/// </summary>
		internal Field[] AdditionalFields
		{
			get
			{
				return this._additionalFields;
			}
			set
			{
				this._additionalFields = value;
			}
		}

        private bool _visible = true;
        private bool _shouldBeFormatted = true;
        /// <summary>
        /// A bare {0} means no special format; RenderAdditionalSqlForOperators checks for this
        /// value before switching a date difference to the TimePeriod format.
        /// </summary>
        private string _formatString = "{0}";
        private Teltera.AdHoc.Database.Column _dbColumn;
        /// <summary>
        /// "..." is the marker for no explicit expression type; ExpectedValueType and
        /// GetExpectedValueSqlTypeGroup then fall back to the bound column's type.
        /// </summary>
        private string _expressionType = "...";
        /// <summary>
        /// DEFAULT is resolved late, by GetFinalSubtotalFunction or
        /// GetAggregationFunctionForGroupField, based on the value type and the total function in
        /// use.
        /// </summary>
        private string _subtotalFunction = (string)(BaseFunctionKey)SpecialFunctionKey.DEFAULT;
        private string _aggregateFunctionKey = (string)(BaseFunctionKey)StandardAggregateFunctionKey.NONE;

        /// <summary>
        /// Raw coefficient text: either a plain number used as a multiplier, or an expression in
        /// which {0} stands for the field's SQL.
        /// </summary>
        private string _coefficient;
        /// <summary>
        /// Cached SQL renderings of the coefficient, one for detail commands and one for grand
        /// totals; the two differ because the division guard's fallback value depends on the
        /// command kind.
        /// </summary>
        private string _formattedCoefficient;
        private string _formattedCoefficientGrandTotal;
        private FieldOperator _operator;

        /// <summary>
        /// Alias most recently produced for this field in a total subquery, usually Description
        /// followed by _parN. GetSQL, GetColumnName and GetFieldSqlInnerExpression overwrite it as
        /// they run, so its value reflects the last call.
        /// </summary>
        internal string AliasInSubquery;
        private string _aliasTable;

        /// <summary>
        /// Double.MinValue and Double.MaxValue act as unset markers; WriteXml omits the GaugeMin
        /// and GaugeMax attributes while they hold these values.
        /// </summary>
        private double _gaugeMin = Double.MinValue;
        private double _gaugeMax = Double.MaxValue;
        private string _gaugeStyle = String.Empty;

        private string _columnName;
        private string _url = String.Empty;
        private string _definition = String.Empty;
        private string _description = String.Empty;
        private string _columnGroup = String.Empty;
        private string _calcDescription = String.Empty;
        private string _calcFieldId = String.Empty;
        private string _gaugeTargetReport = String.Empty;
		private string _gaugeTargetEffect = String.Empty;
        private string _targetReport = String.Empty;
        private string _drillDownStyle = String.Empty;
        /// <summary>
        /// Starts as an empty array so loops and Length checks work on a new field without a null
        /// test.
        /// </summary>
        private Field[] _additionalFields = new Field[0];
        private OrderType _orderType = OrderType.NONE;

		/// <summary>
		/// Excluded from binary serialization, so a deserialized copy reads false; WriteXml does
		/// not persist it either.
		/// </summary>
		[NonSerialized]
		private bool _descriptionCanBeAdjusted = false;
        #endregion

		#region Constructors
        /// <summary>
        /// Base constructor that the others chain to. It only sets the alignment defaults and
        /// leaves the column unbound.
        /// </summary>
        internal Field()
        {
            SetDefaultValues();
        }

		/// <summary>
        /// Creating a new field object from existing column
		/// </summary>
		/// <param name="col"></param>
        internal Field(Teltera.AdHoc.Database.Column col)
			: this()
		{
			// Takes the column object directly with no name lookup; _columnName is not set in this
			// path.
			_dbColumn = col;

			// Through the DbColumn getter, the description becomes a humanized form of the
			// column's name whenever a column is available.
			if(DbColumn != null)
				this.Description = Utility.Humanize(DbColumn.Name);
		}

        /// <summary>
        /// Builds a field from a Selection or ExtraColumn element; auxData decides whether schema
        /// binding happens during the read and records binding failures.
        /// </summary>
        internal Field(System.Xml.XmlReader reader, ReportListAuxData auxData)
            : this()
		{
			SetDefaultValues();
            ReadXml(reader, auxData);
		}

		/// <summary>
		/// Create new report field with specified field name, its description and format string.
		/// </summary>
		/// <param name="cn">Field name.</param>
		/// <param name="d">Field description.</param>
		/// <param name="fs">Field format string.</param>
		/// <param name="w">Width value.</param>
        public Field(string cn, string d, string fs, Unit w)
            : this(cn, d)
		{
			this.FormatString = fs;
			// The Width setter also sets WidthSettedManually to true.
			this.Width = w;
		}

        /// <summary>
        /// cn may carry a table alias after a single-quote separator; when the split returns more
        /// than one part, the first is kept as the column name and the second is stored as
        /// AliasTable.
        /// </summary>
        public Field(string cn, string d)
            : this()
		{
            string aliasTable = null;
            string[] spl = DatabaseToolkit.SplitTablesFromDesignerParam(cn, new char[] { '\'' }, true, 2);
            if (spl.Length > 1)
            {
                cn = spl[0];
                aliasTable = spl[1];
            }

            // The ColumnName setter goes through SetColumnName with a fresh ReportListAuxData, so
            // any schema binding happens here and not later.
            this.ColumnName = cn;
            // A null description is stored as a single space by the setter.
            this.Description = d;

            if (aliasTable != null)
            {
                this.AliasTable = aliasTable;
            }
		}

        public Field(string cn)
            : this(cn, (string)null)
		{
			// The chained constructor passes a null description, stored as a space. Here the
			// description is replaced by the humanized column name whenever the name resolves to a
			// column.
			if(DbColumn != null)
				this.Description = Utility.Humanize(DbColumn.Name);
        }
        #endregion

        /// <summary>
        /// Cell values start with unset alignment and header labels start centred; ReadXml replaces
        /// each default only when its attribute is present.
        /// </summary>
        private void SetDefaultValues()
        {
            Justification = HorizontalAlign.NotSet;
            LabelJustification = HorizontalAlign.Center;
        }

        #region Setters and getters

        /// <summary>
        /// Stores the name first and then, unless auxData asks to skip binding, resolves it against
        /// the schema, falling back to the driver's temporary columns. The -Expression- name is not
        /// looked up here.
        /// </summary>
        private void SetColumnName(string newName, ReportListAuxData auxData)
        {
            _columnName = newName;

            if (auxData.SkipSchemaBinding)
            {
                return;
            }

            if (_columnName != "-Expression-")
            {
                Teltera.AdHoc.Database.Column col = auxData.DatabaseSchema.FindColumn(_columnName) ?? auxData.Driver.GetTemporaryColumnByName(_columnName);
                DbColumn = col;
                // A failed lookup is recorded on auxData so the caller can act once all fields are
                // read; DbColumn is still set to null in that case.
                if (col == null)
                {
                    auxData.SchemaBindingFailed = true;
                }
            }
        }

		#endregion

        #region Props

        /// <summary>
        /// Direct access to the stored column, without the lazy lookup that DbColumn performs on
        /// read.
        /// </summary>
        internal Teltera.AdHoc.Database.Column ClearDbColumn
        {
            get
            {
                return _dbColumn;
            }
            set
            {
                _dbColumn = value;
            }
        }

        /// <summary>
        /// Resolved lazily. While no column is stored, every read retries the lookup by ColumnName,
        /// schema first and then temporary columns, so an unbound field keeps retrying until
        /// something is found.
        /// </summary>
        public Teltera.AdHoc.Database.Column DbColumn
        {
            get
            {
                if (_dbColumn == null)
                {
                    // This goes through AdHocContext.Driver and not through any auxData, so the
                    // result depends on the ambient context at the moment of the read.
                    DbColumn = AdHocContext.Driver.DatabaseSchema.FindColumn(_columnName) ?? AdHocContext.Driver.GetTemporaryColumnByName(_columnName);
                }
                return _dbColumn;
            }
            internal set
            {
                _dbColumn = value;
            }
        }

        public Report ParentReport
        {
            get;
            internal set;
        }

        /// <summary>
        /// Recomputed on every read through GetSqlName, so it follows later changes to AliasTable
        /// or the bound column.
        /// </summary>
        public string SqlName
        {
            get { return this.GetSqlName(); }
        }

        /// <summary>
        /// When non-null, GetSQL returns this text, or one of the group-by or order-by variants
        /// below, and skips all generated SQL.
        /// </summary>
        public string SqlOverride { get; set; }

        /// <summary>
        /// Used only while SqlOverride is set; for GROUP BY it takes precedence over the alias
        /// reference.
        /// </summary>
        public string GroupBySqlOverride { get; set; }

        public string OrderBySqlOverride { get; set; }

        public bool ExtraField { get; set; }

		public double GaugeMin
		{
			get
			{
				return _gaugeMin;
			}
			set
			{
				_gaugeMin = value;
			}
		}

		public double GaugeMax
		{
			get
			{
				return _gaugeMax;
			}
			set
			{
				_gaugeMax = value;
			}
		}

		public string GaugeStyle
		{
			get
			{
				return _gaugeStyle;
			}
			set
			{
				_gaugeStyle = value;
			}
		}

        public FieldHighlightInfo Highlight { get; set; }

		public bool IsMultilineHeader { get; set; }	

		/// <summary>
		/// Reading returns the raw text; GetFormattedCoefficient produces the SQL form.
		/// </summary>
		public string Coefficient
		{
			get
			{
				return _coefficient;
			}
			set
			{
				// Both rendered caches are cleared on assignment, so the next
				// GetFormattedCoefficient call parses the new text.
				_formattedCoefficient = string.Empty;
                _formattedCoefficientGrandTotal = string.Empty;
				_coefficient = value;
			}
        }

        /// <summary>
        /// Set by ParseExpression when TakeCareOfDivision wrapped the expression in a zero-divisor
        /// guard; GetSQL then passes the coefficient result through the driver's arithmetic
        /// preparation and rounding.
        /// </summary>
        public bool CoeffWithDivision { get; private set; }

        /// <summary>
        /// When true, the Coefficient expression is also used for grouping.
        /// </summary>
        public bool GroupByExpression { get; set; }

        /// <summary>
        /// Raw expression whose field references are other fields' descriptions;
        /// ProcessedSubtotalExpression resolves them into SQL alias names.
        /// </summary>
        public string SubtotalExpression { get; set; }

		public FieldHighlightInfo TextHighlight { get; set; }

		public FieldHighlightInfo GaugeColor { get; set; }

		public FieldRangeValueInfo ValueRanges { get; set; }

		public string ColumnName
		{
			get
			{
				return this._columnName;
			}

			set
			{
				// Every assignment rebinds DbColumn immediately, using a fresh ReportListAuxData.
				SetColumnName(value, new ReportListAuxData());
			}
        }

        /// <summary>
        /// Column sql for xml models.
        /// <para>If this property set, then this value will be used instead of SqlGeneration.</para>
        /// By default = null.
        /// </summary>
        public string ColumnSql { get; set; }

		/// <summary>
		/// The getter adds @ and ColumnGroup when a group is set and the text has no @ yet; for
		/// example Sales with group Q1 reads as Sales@Q1. ClearDescription returns the stored text
		/// without the suffix.
		/// </summary>
		public string Description
		{
			get
			{
				if (!string.IsNullOrEmpty(_columnGroup) && !string.IsNullOrEmpty(_description) && !_description.Contains("@"))
				{
					return _description + "@" + _columnGroup;
				}

				return _description;
			}
			set 
			{ 
				// Null, empty and whitespace input is stored as a single space, so after any
				// assignment the stored description is never empty.
				_description = string.IsNullOrWhiteSpace(value)? " " :value;
			}
		}

		public string ProcessedDescription
		{
			get
			{
                // Processes the full description, including any @group suffix.
                return StringToolkit.ProcessResponseText(this.Description);
			}
		}

		/// <summary>
		/// Stored text without the group suffix; WriteXml persists this form.
		/// </summary>
		public string ClearDescription
		{
			get
			{
				return _description;
			}
		}

        /// <summary>
        /// Short hash of the full Description. GetSQL uses it as the column alias when
        /// UseDescriptionID is on, so fields with equal descriptions get equal IDs.
        /// </summary>
        public string DescriptionID
        {
            get
            {
                return HashingToolkit.GetShortHash(Description);
            }
        }

        public string ColumnGroup
        {
            get
            {
                return _columnGroup;
            }
            set
            {
                _columnGroup = value;
            }
        }

		public string CalcDescription
		{
			get
			{
				return _calcDescription;
			}
			set
			{
				_calcDescription = value;
			}
		}

		internal string CalcFieldId
		{
			get
			{
				return _calcFieldId;
			}
			set
			{
				_calcFieldId = value;
			}
        }

		public string Definition
		{
			get
			{
				return this._definition;
			}
			set
			{
				this._definition = value;
			}
		}

		public string FormatString
		{
			get
			{
				return _formatString;
			}
			set
			{
				this._formatString = value;
			}
		}

		public string DrillDownStyle
		{
			get
			{
				return this._drillDownStyle;
			}
			set
			{
				// Null is stored as empty, and WriteXml writes the attribute only when the value
				// is non-empty.
				this._drillDownStyle = value ?? string.Empty;
			}
		}

		public bool GroupBy
		{
			get; set;	
		}

		/// <summary>
		/// Store future order type of this field.
		/// </summary>
		public OrderType OrderType
		{
			// Any value other than NONE lets GetSQL add the sorting collation for string-typed
			// fields that are not being grouped.
			get
			{
                return this._orderType;
			}
			set
			{
                this._orderType = value;
			}
		}

		public bool Master
		{
			get; set;
		}

		public bool WidthSettedManually
		{
			get; set;
		}

		public bool ShouldBeFormatted
		{
			get
			{
                return this._shouldBeFormatted;
			}
			set
			{
                this._shouldBeFormatted = value;
			}
		}

		/// <summary>
		/// With AdHocSettings.UseReportID on, the stored name is converted through
		/// ReportNameToWebName on every read; the stored value itself is not changed.
		/// </summary>
		public string TargetReport
		{
			get
			{
				if (!AdHocSettings.UseReportID)
				{
					return this._targetReport;	
				}
				
				return Utility.ReportNameToWebName(this._targetReport);
			}
			set
			{ 
				this._targetReport = value;
			}
		}

		public bool GaugeValuesInCurrencyFormat { get; set; }

		public string GaugeTargetReport
		{
			get
			{
				return _gaugeTargetReport;
			}
			set
			{
				_gaugeTargetReport = value;
			}
		}

		public string GaugeTargetEffect
		{
			get
			{
				return _gaugeTargetEffect;
			}
			set
			{
				_gaugeTargetEffect = value;
			}
		}

		public string Url
		{
            get
            {
                // An empty Url reads as a default template made from the settings' parameter
                // delimiter and separator, with {0} for the id and {1} for the value.
                if (_url == String.Empty)
                {
                    return "example:Page.aspx" + AdHocSettings.UrlParametersDelimiter + "id={0}" + AdHocSettings.UrlParametersSeparator + "value={1}";
                }

                return _url;
            }
            set
            {
                _url = value;
                // Null and whitespace-only input are stored as empty, which brings the default
                // template back on read.
                if (_url == null || _url.Trim() == "")
                {
                    _url = String.Empty;
                }
            }
		}

		/// <summary>
		/// Show separator.
		/// </summary>
		public bool Separator
		{
			get; set;
		}

		public bool Visible
		{
			get
			{
				return this._visible;
			}
			set
			{
                this._visible = value;
			}
		}

		public bool Gradient
		{
			get; set;
		}

		/// <summary>
		/// Insert empty cell in grid.
		/// </summary>
		public bool InsertZeroValues
		{
			get; set;
		}

		public bool AliasColumn
		{
			get; set;
		}

		public string SubtotalTitle
		{
			get; set;
		}

		/// <summary>
		/// Width is held as three parts so that an empty Unit can be told apart from a zero-sized
		/// one; widthValue and widthType matter only while widthEmpty is false.
		/// </summary>
		private bool widthEmpty = true;
		private UnitType widthType = UnitType.Pixel;
		private double widthValue;
		public Unit Width
		{
			get
			{
				return GetWidth();
			}
			set
			{
				SetWidth(value);
				// Only the public setter marks the width as manual; ReadXml calls SetWidth
				// directly, so loading a field does not flag it.
				WidthSettedManually = true;
			}
		}

		private Unit GetWidth()
		{
			if (widthEmpty)
				return Unit.Empty;
			// Rebuilt from the stored value and unit type on every read.
			return new Unit(widthValue, widthType);
		}

		private void SetWidth(Unit value)
		{
			if (value == Unit.Empty)
				widthEmpty = true;
			else
			{
				widthEmpty = false;
				// Negative sizes are stored as their absolute value, so -120px becomes 120px.
				widthValue = Math.Abs(value.Value);
				widthType = value.Type;
			}
		}

        /// <summary>
        /// String identifier of subtotal aggregate function key.
        /// </summary>
        public string SubtotalFunctionKey
        {
            get
            {
                return _subtotalFunction;
            }
            set
            {
                // Null and empty input fall back to the DEFAULT key.
                _subtotalFunction = string.IsNullOrEmpty(value) ? (string)(BaseFunctionKey)SpecialFunctionKey.DEFAULT : value;
            }
        }

        public string ExpressionType
        {
            get { return _expressionType; }
            set
            {
                // Other is stored as None, so code that reads the type never sees Other; null is
                // stored as the "..." marker.
                if (value == Database.SqlTypeGroup.Other.ToString())
                {
                    _expressionType = Database.SqlTypeGroup.None.ToString();
                    return;
                }

                _expressionType = value ?? "...";
            }
        }

        /// <summary>
        /// Table alias for xml models. You can use this option if your report query executed another query. In that case fields sql name will looks like alias_table.field.
        /// </summary>
        public string AliasTable
        {
            // GetSqlName passes this to the driver to qualify the column reference.
            get
            {
                return _aliasTable;
            }

            set
            {
                _aliasTable = value;
            }
        }

        /// <summary>
        /// String identifier of field aggregate function key.
        /// </summary>
        public string AggregateFunctionKey
        {
            get
            {
                var key = this._aggregateFunctionKey;
                // Empty and "..." both read as NONE, so code comparing against NONE treats an
                // unset key as no aggregation.
                if (string.IsNullOrEmpty(key) || key == "...")
                {
                    key = (string)(BaseFunctionKey)StandardAggregateFunctionKey.NONE;
                }
                return key;
            }
            set
            {
                this._aggregateFunctionKey = value;
            }
        }

        /// <summary>
        /// Returns true if aggregate function is #none
        /// </summary>
        internal bool HasNoneAggregateFunction
        {
            get
            {
                // Goes through the normalising getter, so an empty or "..." key counts as NONE.
                return this.AggregateFunctionKey == (string)(BaseFunctionKey)StandardAggregateFunctionKey.NONE;
            }
        }

        /// <summary>
        /// Field aggregate function instance.
        /// </summary>
        public IAggregateFunction AggregateFunction
        {
            get
            {
                // Looked up in the global AdHocSettings.AggregateFunctions registry by key on
                // every read.
                return AdHocSettings.AggregateFunctions[this.AggregateFunctionKey];
            }
        }

		/// <summary>
		/// Equal, Greater, Less
		/// </summary>
		public FieldOperator Operator
		{
			// Decides how this field, when used as an operand, is combined with the running
			// expression in RenderAdditionalSqlForOperators.
			get
			{
                return this._operator;
			}
			set
			{
                this._operator = value;
			}
		}

		/// <summary>
		/// Cell horisontal align.
		/// </summary>
		public HorizontalAlign Justification
		{
			get; set;
		}

		/// <summary>
		/// Header cell horisontal align
		/// </summary>
		public HorizontalAlign LabelJustification
		{
			get; set;
		}

		public string ValueString
		{
			get; set;
		}

		/// <summary>
		/// Alias used for the field in generated SQL. The hashed DescriptionID is used by default;
		/// if either ParentReportForGetSQL or ParentReport has UseDescriptionID off, the
		/// description itself is used, with a space standing in for an empty one.
		/// </summary>
		public string SqlSafetyDescription
		{
			get
			{
				bool useDescriptionID = true;
                if ((ParentReportForGetSQL != null && !ParentReportForGetSQL.UseDescriptionID) ||
                    (ParentReport != null && !ParentReport.UseDescriptionID))
                {
                        useDescriptionID = false;
                }

                return AdHocContext.Driver.GenerateSqlSafetyDescription(useDescriptionID ? DescriptionID : (string.IsNullOrEmpty(Description) ? " " : Description));
			}
		}

		/// <summary>
		/// Makes the same ID-or-description choice, but an empty description becomes a space before
		/// the ID check, and the driver renders the result as a SQL name.
		/// ProcessedSubtotalExpression maps descriptions to these names.
		/// </summary>
		public string DescriptionAsSqlNameBySafetyDescription
		{
			get
			{
				bool useDescriptionID = true;
                if ((ParentReportForGetSQL != null && !ParentReportForGetSQL.UseDescriptionID) ||
                    (ParentReport != null && !ParentReport.UseDescriptionID))
                {
                        useDescriptionID = false;
                }

                return AdHocContext.Driver.StringToSqlNameBySafetyDescription(string.IsNullOrEmpty(Description) ? " " : (useDescriptionID ? DescriptionID : Description));
			}
		}

        /// <summary>
        /// If true, new page after the current grid cell will be appended
        /// </summary>
        public bool PageBreak
        {
            get;
            set;
        }

        private string guid;
        public string GUID
        {
            get
            {
                // Created on first read and then kept, so an unsaved field has a stable identifier
                // for its lifetime; ReadXml restores a stored value.
                if (string.IsNullOrEmpty(guid))
                {
                    guid = Guid.NewGuid().ToString();
                }
                return guid;
            }
            set
            {
                guid = value;
            }
        }

		#endregion

        #region Internal methods

		/// <summary>
		/// Cache for ProcessedSubtotalExpression. It is returned as is when no report fields are
		/// available, and cleared when a new expression is assigned.
		/// </summary>
		private string _processedSubtotalExpression;

        /// <summary>
        /// An explicit ExpressionType wins. Otherwise the type comes from the column and the
        /// aggregate key, and a date result whose first additional field is also a date column is
        /// reported as Int32.
        /// </summary>
        internal Type ExpectedValueType
        {
            get
            {
                if (!string.IsNullOrEmpty(ExpressionType) && ExpressionType != "...")
                {
                    return Utility.GetTypeFromSqlTypeGroup(this.ExpressionType);
                }

                var type = DatabaseToolkit.GetExptectedDataType(this.DbColumn, this.AggregateFunctionKey);
                if (type.FullName == "System.DateTime" && this.AdditionalFields.Length > 0 && this.AdditionalFields[0].DbColumn != null && this.AdditionalFields[0].DbColumn.Type.FullName == "System.DateTime")
                {
                    type = typeof(Int32);
                }
                return type;
            }
        }

        internal Teltera.AdHoc.Database.SqlTypeGroup GetExpectedValueSqlTypeGroup(bool countAggregateFunction, bool countArithmetic)
        {
            var dbType = DbColumn != null ? DbColumn.SqlType : Teltera.AdHoc.Database.SqlType.Unknown;
            // Enum.Parse throws when ExpressionType holds a name that is not an SqlTypeGroup
            // member.
            var result = String.IsNullOrEmpty(ExpressionType) || ExpressionType == "..." ? Utility.GetSqlTypeGroup(dbType) : (Teltera.AdHoc.Database.SqlTypeGroup)Enum.Parse(typeof(Teltera.AdHoc.Database.SqlTypeGroup), ExpressionType);
            // When asked, an aggregate with a known output type replaces the column's group,
            // because the query returns the aggregate's result.
            if (countAggregateFunction && AggregateFunction != null && AggregateFunction.OutputType != Teltera.AdHoc.Database.SqlType.Unknown)
            {
                result = Utility.GetSqlTypeGroup(AggregateFunction.OutputType);
            }

            // When asked, any unbound or non-numeric operand turns the result into the VarChar
            // group, matching GetSQL, which then concatenates the parts as text.
            if (countArithmetic && AdditionalFields != null && AdditionalFields.Length > 0)
            {
                // Each operand is evaluated with its own aggregate but without its own operands,
                // so this check looks only one level deep.
                if (AdditionalFields.Any((f) => { return f.DbColumn == null || !(Teltera.AdHoc.Toolkits.SqlToolkit.IsNumericSqlTypeGroup(f.GetExpectedValueSqlTypeGroup(true, false))); }))
                {
                    result = Utility.GetSqlTypeGroup(Teltera.AdHoc.Database.SqlType.VarChar);
                }
            }

            return result;
        }
        
        /// <summary>
        /// Compares against the normalised AggregateFunctionKey, so an unset key matches NONE.
        /// </summary>
        internal bool HasAnyOfFunctionKeys( params BaseFunctionKey[] keys)
        {
            return keys.Any( key => AggregateFunctionKey == (string)key);
        }

        /// <summary>
        /// Picks the aggregate for a grouped total. An explicit NONE subtotal gives NONE. DEFAULT
        /// with a total function other than NONE gives that total function, and DEFAULT otherwise
        /// gives SUM. Any other key gives its own function.
        /// </summary>
        private IAggregateFunction GetAggregationFunctionForGroupField(IAggregateFunction totalFunction)
        {
            bool DEFAULTIsChoosed = SubtotalFunctionKey == (string)(BaseFunctionKey)SpecialFunctionKey.DEFAULT;

            if (SubtotalFunctionKey == (string)(BaseFunctionKey)StandardAggregateFunctionKey.NONE)
            {
                return AdHocSettings.AggregateFunctions[(string)(BaseFunctionKey)StandardAggregateFunctionKey.NONE];
            }

            bool totalFunctionNotNone = totalFunction != null && ((StandardAggregateFunction)totalFunction).FunctionKey != (BaseFunctionKey)StandardAggregateFunctionKey.NONE;
            if (DEFAULTIsChoosed && totalFunctionNotNone)
            {
                return totalFunction;
            }

            string functionKeyToApply = DEFAULTIsChoosed ? (string)(BaseFunctionKey)StandardAggregateFunctionKey.SUM : SubtotalFunctionKey;

            return AdHocSettings.AggregateFunctions[functionKeyToApply];
        }

        /// <summary>
        /// Used when grouping to specify subtotal function, unless explicitly specified
        /// </summary>
        internal string GetFinalSubtotalFunction
        {
            get
            {
                // An explicit subtotal key is returned unchanged. Under DEFAULT, numeric expected
                // types give SUM, Time gives the field's own aggregate key, and any other type
                // stays DEFAULT for the caller to interpret.
                if (SubtotalFunctionKey != (string)(BaseFunctionKey)SpecialFunctionKey.DEFAULT)
                {
                    return SubtotalFunctionKey;
                }

                var expectedType = GetExpectedValueSqlTypeGroup(true, false);
                if (SqlToolkit.IsNumericSqlTypeGroup(expectedType))
                {
                    return (string)(BaseFunctionKey)StandardAggregateFunctionKey.SUM;
                }

                if (expectedType == Database.SqlTypeGroup.Time)
                {
                    return this.AggregateFunctionKey;
                }

                return (string)(BaseFunctionKey)SpecialFunctionKey.DEFAULT;
            }
        }
        #endregion

        /// <summary>
        /// Bound fields ask the driver for a qualified name that takes AliasTable into account;
        /// unbound fields return the raw ColumnName text.
        /// </summary>
        public string GetSqlName()
        {
            if (this.DbColumn != null)
            {
                return AdHocContext.Driver.GetSqlName(AliasTable, this.DbColumn);
            }
            return this.ColumnName;
        }

		/// <summary>
		/// The overload chain fills in defaults: alias on, no group-by, no order, not a total, an
		/// empty additional name, and the last flag false.
		/// </summary>
		public string GetSQL(bool grandTotalCommand, IAggregateFunction totalFunction)
		{
            return GetSQL(grandTotalCommand, totalFunction, true);
		}

		public string GetSQL(bool grandTotalCommand, IAggregateFunction totalFunction, bool addAlias)
		{
            return GetSQL(grandTotalCommand, totalFunction, addAlias, false);
		}

        public string GetSQL(bool grandTotalCommand, IAggregateFunction totalFunction, bool addAlias, bool forGroupBy)
        {
            return GetSQL(grandTotalCommand, totalFunction, addAlias, forGroupBy, false);
        }

		public string GetSQL(bool grandTotalCommand, IAggregateFunction totalFunction, bool addAlias, bool forGroupBy, bool forOrder)
		{
            return GetSQL(grandTotalCommand, totalFunction, addAlias, forGroupBy, forOrder, false);
		}

        public string GetSQL(bool grandTotalCommand, IAggregateFunction totalFunction, bool addAlias, bool forGroupBy, bool forOrder, bool forTotal)
        {
            return GetSQL(grandTotalCommand, totalFunction, addAlias, forGroupBy, forOrder, forTotal, String.Empty);
        }

        public string GetSQL(bool grandTotalCommand, IAggregateFunction totalFunction, bool addAlias, bool forGroupBy, bool forOrder, bool forTotal, string additionalName)
        {
            return this.GetSQL(grandTotalCommand, totalFunction, addAlias, forGroupBy, forOrder, forTotal, additionalName, false);
        }

		/// <summary>
		/// Substitutes the column into the rendered coefficient. When the rendered expression has
		/// no {0}, the column is dropped and the expression is returned alone; for example, a
		/// coefficient of {0}/100 applied to SUM(x) gives SUM(x)/100, possibly inside the division
		/// guard.
		/// </summary>
		private string EvaluateColumnWithCoef(string column, bool grandTotalCommand)
		{
			var tempCoef = this.GetFormattedCoefficient(grandTotalCommand);
			if (tempCoef.Contains("{0}")) //coefficient contains actual functional
			{
				tempCoef = string.Format(tempCoef, column);
			}
			return tempCoef;
		}

		/// <summary>
		/// Turns the ValueString template into a SQL concatenation of quoted literals and bracketed
		/// columns. For example, A[x]B becomes concat(concat('A', x), 'B') in the driver's syntax,
		/// with x converted to text when it is not a string column.
		/// </summary>
		private string ExtractColumnNameFromValueString(Database.Driver driver)
		{
			string valueString = this.ValueString;
			int start = 0;
			string expression = "";
			while (valueString.IndexOf('[', start) != -1)
			{
				int openIndex = valueString.IndexOf('[', start); 
				int closeIndex = valueString.IndexOf(']', openIndex);
				string literal = valueString.Substring(start, openIndex - start); 
				if (literal != "")
					literal = ToSqlStringLiteral(literal);

				// The bracket content goes through the Field(string) constructor, so it is bound
				// by name, and by any quote-separated alias, like any other field.
				Field field = new Field(valueString.Substring(openIndex + 1, closeIndex - openIndex - 1));
				string fieldName = field.SqlName; 
				// Non-string columns are wrapped in the driver's to-string expression so that
				// every concatenated part is text.
				if (Utility.GetSqlTypeGroup(field.DbColumn.SqlType) != Teltera.AdHoc.Database.SqlTypeGroup.String)
					fieldName = driver.GetToStringExpression(fieldName);

				// The first piece starts the expression; every later literal and column is
				// appended by wrapping the running expression in another concatenation.
				if (expression == "")
				{
					expression = literal == "" ? fieldName : driver.GetConcatStringsExpression(literal, fieldName);
				}
				else
				{
					if (literal != "")
						expression = driver.GetConcatStringsExpression(expression, literal);
					expression = driver.GetConcatStringsExpression(expression, fieldName);
				}
				// Parsing resumes just after the closing bracket.
				start = closeIndex + 1;
			}
			// Text after the last bracketed name becomes a final literal; a template with no
			// brackets at all becomes a single literal.
			if (start < valueString.Length)
			{
				string literal = valueString.Substring(start, valueString.Length - start); 
				if (literal != "")
					literal = ToSqlStringLiteral(literal);
				if (expression == "")
					expression = literal;
				else if (literal != "")
					expression = driver.GetConcatStringsExpression(expression, literal);
			}
			return expression;
		}

        /// <summary>
        /// Embedded single quotes are doubled, so O'Neil becomes 'O''Neil'.
        /// </summary>
        private static string ToSqlStringLiteral(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Builds this field's operand reference inside an operator expression. In total mode it
        /// points at the subquery alias Description_par0 instead of the column; it is cast to text
        /// when strings are being concatenated; and a numeric Coefficient multiplies it, so 1.5
        /// gives col*1.5.
        /// </summary>
        private string GetFieldSqlInnerExpression(Database.Driver driver, bool forTotal, bool isTwoDates, bool haveStrings)
        {
            string sqlName = this.SqlName;

            if (forTotal)
            {
                // AliasInSubquery is set here as a side effect, and later reads of the property
                // see it.
                AliasInSubquery = String.Format("{0}_par0", this.Description);
                sqlName = driver.StringToSqlName(AliasInSubquery);
            }

            if (!isTwoDates & haveStrings && this.DbColumn != null && Utility.GetSqlTypeGroup(this.DbColumn.SqlType) != Teltera.AdHoc.Database.SqlTypeGroup.String)
            {
                sqlName = driver.GetToStringExpression(sqlName);
            }

            double tempCoef;
            // Only a coefficient that parses as a number is applied here; expression coefficients
            // are handled in GetSQL.
            if (!String.IsNullOrEmpty(this.Coefficient) && Double.TryParse(Coefficient, out tempCoef))
            {
                sqlName = sqlName + "*" + tempCoef.ToString();
            }

            return sqlName;
        }

        /// <summary>
        /// Chooses the base SQL for this field and, when operators changed additionalSql,
        /// substitutes into that template. The result is the subquery alias, the column, or the
        /// ValueString concatenation, combined with the template and the aggregate function
        /// according to the total and grand-total flags.
        /// </summary>
        private string GetColumnName(bool forTotal, bool grandTotalCommand, string additionalName, bool additionalHaveFunctions, string additionalSql, bool isAdditionalSqlChanged, bool isTwoDates, bool haveStrings, IAggregateFunction func)
        {
            StringBuilder columnName = new StringBuilder();
            var driver = AdHocContext.Driver;
            // In totals with a caller-supplied additionalName, that subquery alias replaces the
            // column reference and is recorded as AliasInSubquery.
            if (forTotal && this.DbColumn != null && !string.IsNullOrEmpty(additionalName))
            {
                columnName.Append(additionalName);
                AliasInSubquery = additionalName;
            }
            else if (this.DbColumn != null)
            {
                columnName.Append(this.SqlName);
            }
            else
            {
                // Unbound fields are rendered from their ValueString template.
                columnName.Append(this.ExtractColumnNameFromValueString(driver));
            }

            // Numeric-ness is judged on the field's own type, without aggregate or operands.
            bool thisFieldNumeric = SqlToolkit.IsNumericSqlTypeGroup(GetExpectedValueSqlTypeGroup(false, false));
            bool countLike = StandardAggregateFunctionKey.IsEquals(this.SubtotalFunctionKey, StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT);
            var additionalSqlDbType = this.DbColumn != null ? this.DbColumn.SqlType : Teltera.AdHoc.Database.SqlType.Unknown;

            // Operators changed the template but no operand aggregates, so the template is filled
            // with this field's operand expression.
            if (!additionalHaveFunctions & isAdditionalSqlChanged)
            {
                var actualFieldSql = GetFieldSqlInnerExpression(driver, forTotal, isTwoDates, haveStrings);
                // Because & and | bind tighter than &&, this reads as (forTotal and grandTotal)
                // and (numeric or count-like subtotal).
                if (forTotal & grandTotalCommand && thisFieldNumeric | countLike)
                {
                    // in total command on this step light we don't want to retrieve anything. Do calculations only in grand total command
                    columnName = new StringBuilder(MiscToolkit.GetAggregateFunctionSql(func, actualFieldSql, additionalSqlDbType, false, driver));
                }
                else
                {
                    if (grandTotalCommand & thisFieldNumeric)
                    {
                        columnName = new StringBuilder(string.Format(additionalSql, MiscToolkit.GetAggregateFunctionSql(func, actualFieldSql, additionalSqlDbType, false, driver)));
                    }
                    else
                    {
                        columnName = new StringBuilder(string.Format(additionalSql, actualFieldSql));
                    }
                }
            }
            else if (isAdditionalSqlChanged & forTotal)
            {
                AliasInSubquery = String.Format("{0}_par0", this.Description);
                if (grandTotalCommand & thisFieldNumeric)
                {
                    columnName = new StringBuilder(string.Format(additionalSql, MiscToolkit.GetAggregateFunctionSql(func, driver.StringToSqlName(AliasInSubquery), additionalSqlDbType, false, driver)));
                }
                else
                {
                    columnName = new StringBuilder(string.Format(additionalSql, driver.StringToSqlName(AliasInSubquery)));
                }
            }
            else if(forTotal && AdditionalFields.Length > 0 && !additionalHaveFunctions && !this.HasNoneAggregateFunction)
            {
                AliasInSubquery = String.Format("{0}_par0", this.Description);
                columnName = new StringBuilder(string.Format(additionalSql, driver.StringToSqlName(AliasInSubquery)));
            }

            return columnName.ToString();
        }

        /// <summary>
        /// Folds one operand into the running template additionalSql, with the running value on the
        /// left and fieldSql on the right. Starting from {0} with operand b and Plus, the template
        /// becomes ROUND(ROUND({0})+b) in the driver's form, and string.Format places this field's
        /// value later.
        /// </summary>
        private string RenderAdditionalSqlForOperators(Teltera.AdHoc.Database.Driver driver, Field field, string additionalSql, string fieldSql, bool isTwoDates, bool haveStrings, bool grandTotalCommand)
        {
            // The operand's type, including its aggregate output type, decides how the driver
            // prepares it for arithmetic.
            var dbType = field.GetExpectedValueSqlTypeGroup(true, false);
            // Do not forget to change:
            // FieldToolkit.CanUseComplexGroupByOperator
            if (isTwoDates && field.Operator == FieldOperator.Minus)
            {
                if (field.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.GROUP, StandardAggregateFunctionKey.GROUP_BY_DATE, StandardAggregateFunctionKey.NONE))
                {
                    additionalSql = driver.GetDateDiffSQL(fieldSql, additionalSql, StandardAggregateFunctionKey.DAYS_OLD);
                    // This changes this field's FormatString, not the operand's, so rendering SQL
                    // also changes how the result is displayed, unless a TimePeriodFormat is
                    // already set.
                    if (FormatString == "{0}" || !(AdHocSettings.Formats.Get(FormatString) is TimePeriodFormat))
                    {
                        FormatString = "TimePeriod";
                    }
                }
                else
                {
                    additionalSql = driver.GetNumericColumnRoundSQL(string.Format("{1}-{0}", fieldSql, additionalSql));
                }
            }
            else
            {
                // When any side is text, the four arithmetic operators become concatenation with a
                // space between the parts; comparison operators still use the switch below.
                if (haveStrings)
                {
                    if (field.Operator == FieldOperator.Product ||
                        field.Operator == FieldOperator.Ratio ||
                        field.Operator == FieldOperator.Plus ||
                        field.Operator == FieldOperator.Minus)
                    {
                        if (field.DbColumn != null && dbType != Teltera.AdHoc.Database.SqlTypeGroup.String)
                        {
                            fieldSql = driver.GetToStringExpression(fieldSql);
                        }

                        // The operand is converted to text when it is bound and not already a
                        // string.
                        additionalSql = driver.GetConcatStringsExpression(additionalSql, "' '", fieldSql);
                        return additionalSql;
                    }
                }
                // Operands are prepared for arithmetic by their expected type, and the running
                // template is rounded before each step, so repeated operators nest rounding calls.
                switch (field.Operator)
                {
                    case FieldOperator.Product:
                        additionalSql = driver.GetNumericColumnRoundSQL(string.Format("{1}*{0}", driver.PrepareForArithmeticOperation(fieldSql, dbType), driver.PrepareForArithmeticOperation(driver.GetNumericColumnRoundSQL(additionalSql), dbType)));
                        break;
                    case FieldOperator.Ratio:
                        var field1 = driver.PrepareForArithmeticOperation(fieldSql, dbType);
                        var field2 = driver.PrepareForArithmeticOperation(driver.GetNumericColumnRoundSQL(additionalSql), dbType);
                        // Ratio divides the running value by this operand: the {0}/{1} pattern
                        // receives field2 (the running value) and then field1 (the operand).
                        var ratio = driver.GetNumericColumnRoundSQL(string.Format("{0}/{1}", field2, field1));
                        // A zero divisor yields 0 in grand totals and Int32.MaxValue otherwise,
                        // chosen by the CASE expression.
                        var defaultDivisionValue = grandTotalCommand ? "0" : driver.PrepareForArithmeticOperation(Int32.MaxValue.ToString(), dbType);
                        additionalSql = String.Format("CASE WHEN ({0}=0) THEN {2} ELSE {1} END", field1, ratio, defaultDivisionValue);
                        break;
                    case FieldOperator.Plus:
                        additionalSql = driver.GetNumericColumnRoundSQL(string.Format("{1}+{0}", driver.PrepareForArithmeticOperation(fieldSql, dbType), driver.PrepareForArithmeticOperation(driver.GetNumericColumnRoundSQL(additionalSql), dbType)));
                        break;
                    case FieldOperator.Minus:
                        additionalSql = driver.GetNumericColumnRoundSQL(string.Format("{1}-{0}", driver.PrepareForArithmeticOperation(fieldSql, dbType), driver.PrepareForArithmeticOperation(driver.GetNumericColumnRoundSQL(additionalSql), dbType)));
                        break;
                    // Comparisons yield 1 or 0, with the running value on the left-hand side.
                    case FieldOperator.Equal:
                        additionalSql = String.Format("CASE WHEN ({1}={0}) THEN 1 ELSE 0 END", fieldSql, additionalSql);
                        break;
                    case FieldOperator.Greater:
                        additionalSql = String.Format("CASE WHEN ({1}>{0}) THEN 1 ELSE 0 END", fieldSql, additionalSql);
                        break;
                    case FieldOperator.Less:
                        additionalSql = String.Format("CASE WHEN ({1}<{0}) THEN 1 ELSE 0 END", fieldSql, additionalSql);
                        break;
                }
            }

            return additionalSql;
        }

        /// <summary>
        /// Builds the field's SQL fragment. Overrides return early. Otherwise a collation suffix is
        /// prepared, ColumnSql replaces generation when set, operands are folded into the
        /// additionalSql template, the aggregate is chosen, GetColumnName picks the base
        /// expression, and one of three branches wraps it with aggregates, coefficients and
        /// aliases. At the end the normalised aggregate key is written back.
        /// </summary>
        public string GetSQL(bool grandTotalCommand, IAggregateFunction totalFunction, bool addAlias, bool forGroupBy, bool forOrder, bool forTotal, string additionalName, bool forDundasMap)
        {
            // For ORDER BY and GROUP BY, the dedicated overrides win when set.
            if (SqlOverride != null)
            {
                if (forOrder && !string.IsNullOrEmpty(OrderBySqlOverride))
                {
                    return OrderBySqlOverride;
                }

                if (forGroupBy && !string.IsNullOrEmpty(GroupBySqlOverride))
                {
                    return GroupBySqlOverride;
                }

                // In a select list the override is used verbatim, aliased with
                // SqlSafetyDescription when addAlias is true.
                if (!forGroupBy && !forOrder)
                {
                    if (!addAlias)
                    {
                        return SqlOverride;
                    }
                    else
                    {
                        return string.Format("{0} as {1}", SqlOverride, SqlSafetyDescription);
                    }
                }
                else
                {
                    // In GROUP BY or ORDER BY without a dedicated override, the select alias is
                    // referenced instead.
                    return this.SqlSafetyDescription;
                }
            }
            string collateForSorting = !string.IsNullOrEmpty(AdHocSettings.CollationForSorting) ? " COLLATE " + AdHocSettings.CollationForSorting : "";
            // Collation applies only to string-typed fields that have an order and are not being
            // grouped; it is later appended after the expression or before the alias.
            if ((forGroupBy) || (this.OrderType == OrderType.NONE) || (this.ExpectedValueType != typeof(string)))
            {
                collateForSorting = "";
            }

            StringBuilder str = new StringBuilder();

            Database.Driver driver = AdHocContext.Driver;
            // ColumnSql is used verbatim, with no alias, aggregate or coefficient, and only the
            // collation suffix is added.
            if (!string.IsNullOrEmpty(this.ColumnSql))
            {
                str.Append(this.ColumnSql);
            }
            else
            {
                var aggregateFunctionKey = this.AggregateFunctionKey;

                // A format template where {0} marks this field's own expression; it stays {0}
                // while no operator applies, and isAdditionalSqlChanged tests exactly that.
                string additionalSql = "{0}";
                IAggregateFunction additionalFunction = null;

                // Strings are assumed whenever the field's aggregated type is not numeric;
                // operands can only switch this on.
                bool thisFieldHasStrings = !SqlToolkit.IsNumericSqlTypeGroup(this.GetExpectedValueSqlTypeGroup(true, false));
                bool haveStrings = thisFieldHasStrings;
                bool twoDateFields = false;
                string additionalName1 = "";

                // A date-typed field starts as a candidate for date arithmetic, and the operand
                // loop below confirms or clears it.
                if (this.DbColumn != null)
                {
                    var columnSqlTypeGroup = Utility.GetSqlTypeGroup(this.DbColumn.SqlType);
                    if (columnSqlTypeGroup == Teltera.AdHoc.Database.SqlTypeGroup.DateTime
                        || columnSqlTypeGroup == Teltera.AdHoc.Database.SqlTypeGroup.Date)
                    {
                        twoDateFields = true;
                    }
                }

                // Operands are folded in for select SQL, and for group-by only when the driver's
                // IsPsqlDriver flag is set.
                if (!forGroupBy || driver.IsPsqlDriver)
                {
                    foreach (Field field in this.AdditionalFields)
                    {
                        // An unbound operand, rendered from a ValueString template, forces string
                        // handling and rules out date arithmetic.
                        if(field.DbColumn == null)
                        {
                            haveStrings = true;
                            twoDateFields = false;
                            break;
                        }
                        var type = field.GetExpectedValueSqlTypeGroup(true, false);
                        // twoDateFields survives only when exactly one operand is a date: the
                        // first date operand sets the marker in additionalName1, and a second date
                        // operand or any non-date operand clears the flag.
                        if (twoDateFields)
                        {
                            if (type == Teltera.AdHoc.Database.SqlTypeGroup.DateTime
                                || type == Teltera.AdHoc.Database.SqlTypeGroup.Date)
                            {
                                if (additionalName1 == "")
                                {
                                    additionalName1 = "+";
                                }
                                else
                                {
                                    twoDateFields = false;
                                }
                            }
                            else
                            {
                                twoDateFields = false;
                            }
                        }
                        if (!SqlToolkit.IsNumericSqlTypeGroup(type))
                            haveStrings = true;
                    }


                    // Without a date operand the marker is unset, so a date field with only
                    // numeric operands is not treated as a date pair.
                    twoDateFields = twoDateFields && additionalName1 == "+";

                    int colIndex = 0;
                    foreach (Field field in this.AdditionalFields)
                    {
                        // In totals, operands are rendered here only for fields without their own
                        // aggregate; aggregated fields take the subquery-alias path in
                        // GetColumnName.
                        if (forTotal && !HasNoneAggregateFunction)
                        {
                            break;
                        }

                        string tmpName = "";
                        if (forTotal)
                        {
                            colIndex++;
                            // Operands in a total subquery get the aliases Description_par1, _par2
                            // and so on, matching the aliases the grand-total branch emits, and
                            // the operand's GetSQL uses the name as its column reference.
                            tmpName = driver.StringToSqlName(String.Format("{0}_par{1}", this.Description, colIndex));
                            tmpName = field.GetSQL(grandTotalCommand, totalFunction, false, forGroupBy, forOrder, forTotal, tmpName);
                        }
                        else
                        {
                            // Outside totals each operand is rendered without an alias and with
                            // default flags, recursing into its own operands.
                            tmpName = field.GetSQL(grandTotalCommand, totalFunction, false);
                        }
                        additionalSql = RenderAdditionalSqlForOperators(driver, field, additionalSql, tmpName, twoDateFields, haveStrings, grandTotalCommand);
                    }
                }

                bool isAdditionalSqlChanged = (additionalSql != "{0}");
                bool additionalHaveFunctions = false;
                // Detects whether any operand aggregates. In totals it also defaults
                // additionalName to Description_par0 as soon as any operand exists.
                foreach (Field field in this.AdditionalFields)
                {
                    if (forTotal && string.IsNullOrEmpty(additionalName))
                    {
                        additionalName = driver.StringToSqlName(String.Format("{0}_par0", this.Description));
                    }

                    if (!field.HasNoneAggregateFunction)
                    {
                        additionalHaveFunctions = true;
                        break;
                    }
                }

                // If None is selected and we have [Expression] or / operation selected both
                // we should use GROUP function in last command and [without division check]
                // in totals command due some SQL limitations
                var additionalSqlDbType = this.DbColumn != null ? this.DbColumn.SqlType : Teltera.AdHoc.Database.SqlType.Unknown;

                var aggregateFunction = this.AggregateFunction;
                var dbType = this.GetExpectedValueSqlTypeGroup(false, false);
                var thisFieldIsNumeric = SqlToolkit.IsNumericSqlTypeGroup(dbType);
                var countLike = StandardAggregateFunctionKey.IsEquals(aggregateFunctionKey, StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT);
                var subtotalCountLike = StandardAggregateFunctionKey.IsEquals(this.SubtotalFunctionKey, StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT);

                // Again (forTotal and grandTotal) and (numeric or count-like aggregate or
                // subtotal), which swaps in the grouped-total aggregate.
                if (forTotal & grandTotalCommand && thisFieldIsNumeric | countLike | subtotalCountLike)
                {
                    // In totals command on this step light we don't want to expect results for
                    // all but count function. Do calculations only in grand total command
                    // because of SQL limitations
                    aggregateFunction = GetAggregationFunctionForGroupField(totalFunction);
                }

                var columnName = GetColumnName(forTotal, grandTotalCommand, additionalName, additionalHaveFunctions, additionalSql, isAdditionalSqlChanged, twoDateFields, haveStrings, aggregateFunction);


                // The grand-total command with operators either selects the combined expression or
                // lays out the separate _parN columns.
                if (grandTotalCommand & isAdditionalSqlChanged)
                {
                    if (!forTotal)
                    {
                        // Both or neither aggregating (this field and its operands) puts the
                        // template around this field's value, aggregated when it has a function.
                        // Only this field aggregating applies its aggregate to the whole template.
                        // Only the operands aggregating selects this field and each operand as
                        // separate _parN columns.
                        var isGroupField = HasNoneAggregateFunction;
                        var useWrappedAdditionalSql = (additionalHaveFunctions && !isGroupField || !additionalHaveFunctions && isGroupField);
                        var useComplexAdditionalSql = !additionalHaveFunctions && !isGroupField;
                        var expression = useComplexAdditionalSql ? this.SqlName : MiscToolkit.GetAggregateFunctionSql(aggregateFunction, this.SqlName, additionalSqlDbType, false, driver);
                        // When concatenating strings, a numeric own value is converted to text
                        // first.
                        if (isAdditionalSqlChanged && haveStrings && !thisFieldHasStrings)
                        {
                            expression = driver.GetToStringExpression(expression);
                        }

                        if (useWrappedAdditionalSql)
                        {
                            expression = string.Format(additionalSql, expression);
                        }
                        else if (useComplexAdditionalSql)
                        {
                            expression = MiscToolkit.GetAggregateFunctionSql(aggregateFunction, string.Format(additionalSql, expression), additionalSqlDbType, false, driver);
                        }

                        // The alias is Description_par0, or a single space when the description is
                        // empty, and it is recorded in AliasInSubquery.
                        if (addAlias)
                        {
                            string aliasName = " ";
                            if (!string.IsNullOrEmpty(this.Description))
                            {
                                aliasName = this.Description + "_par0";
                                AliasInSubquery = aliasName;
                            }

                            str.AppendFormat("{0}{1} AS {2}", expression, collateForSorting, driver.GenerateSqlSafetyDescription(aliasName));
                            collateForSorting = "";
                        }
                        else
                        {
                            str.Append(expression);
                        }

                        // Separate-column layout: each operand is aggregated with its own function
                        // and aliased Description_par1, _par2 and so on.
                        if (!useWrappedAdditionalSql && !useComplexAdditionalSql)
                        {
                            for (int j = 0; j < this.AdditionalFields.Length; j++)
                            {

                                var additionalSqlDataType = this.AdditionalFields[j].DbColumn != null ? this.AdditionalFields[j].DbColumn.SqlType : Teltera.AdHoc.Database.SqlType.Unknown;

                                if (addAlias)
                                {
                                    string aliasName = " ";
                                    if (!string.IsNullOrEmpty(this.Description))
                                    {
                                        aliasName = this.Description + "_par" + (j + 1);
                                        AliasInSubquery = aliasName;
                                    }

                                    str.AppendFormat(", {0} AS {1}", MiscToolkit.GetAggregateFunctionSql(this.AdditionalFields[j].AggregateFunction, this.AdditionalFields[j].SqlName, additionalSqlDataType, false, driver), driver.GenerateSqlSafetyDescription(aliasName));
                                }
                                else
                                {
                                    str.AppendFormat(", {0}", MiscToolkit.GetAggregateFunctionSql(this.AdditionalFields[j].AggregateFunction, this.AdditionalFields[j].SqlName, additionalSqlDataType, false, driver));
                                }
                            }
                        }
                    }
                    // If we don't need aggregation when grouping.
                    else
                    {
                        // In total mode the grand total only adds a numeric coefficient multiplier
                        // to the column chosen by GetColumnName.
                        double tempCoef;
                        if (!String.IsNullOrEmpty(this.Coefficient) && Double.TryParse(Coefficient, out tempCoef))
                        {
                            columnName = columnName + "*" + tempCoef.ToString();
                        }
                        str.Append(columnName);
                    }
                }
                else
                {
                    // NONE and GROUP keys mean the column is selected without an aggregate call of
                    // its own.
                    bool aggregationSkipped = StandardAggregateFunctionKey.IsEquals(aggregateFunctionKey, StandardAggregateFunctionKey.NONE, StandardAggregateFunctionKey.GROUP);
                    bool sqlCompleted = false;
                    if (!isAdditionalSqlChanged)
                    {
                        // Reads as aggregationSkipped or (grandTotal and a group-type aggregate).
                        if (aggregationSkipped || grandTotalCommand && aggregateFunction.IsGroup)
                        {
                            sqlCompleted = true;
                            if (grandTotalCommand)
                            {
                                // In grand totals only group-type or NONE aggregates produce an
                                // expression; any other aggregate selects NULL for this column.
                                if (this.AggregateFunction.IsGroup || aggregateFunctionKey == (string)(BaseFunctionKey)StandardAggregateFunctionKey.NONE)
                                {
                                    // In case of none we should use simple group without any aggregation
                                    // Else this will lead to grid section and this field will be moved to last position with unexpected values
                                    var sql = MiscToolkit.GetAggregateFunctionSql(aggregateFunction, columnName, additionalSqlDbType, false, driver);
                                    
                                    // Support to coeff only one time
                                    // coeff command should be exists only in last command and only for one of both commands
                                    if (!string.IsNullOrEmpty(this.Coefficient))
                                    {
                                        double tempCoef;
                                        // An expression coefficient wraps the SQL, and is rounded
                                        // when it contains a guarded division; a numeric one
                                        // becomes a plain multiplier, so 100 gives sql*100.
                                        if (!Double.TryParse(Coefficient, out tempCoef))
                                        {
                                            sql = this.EvaluateColumnWithCoef(sql, grandTotalCommand);
                                            if (CoeffWithDivision)
                                            {
                                                sql = driver.GetNumericColumnRoundSQL(driver.PrepareForArithmeticOperation(sql, Teltera.AdHoc.Database.SqlTypeGroup.Numeric));
                                            }
                                        }
                                        else if (Double.TryParse(Coefficient, out tempCoef))
                                        {
                                            sql = sql + "*" + tempCoef.ToString();
                                        }
                                    }
                                    str.Append(sql);
                                }
                                else
                                {
                                    str.Append("NULL");
                                }
                            }
                            else
                            {
                                // Real values are rounded in detail rows, except when rendering
                                // for GROUP BY.
                                if (dbType == Teltera.AdHoc.Database.SqlTypeGroup.Real && !forGroupBy)
                                {
                                    columnName = driver.GetNumericColumnRoundSQL(columnName);
                                }
                                // Coefficients apply when there are no operands or when the
                                // operands aggregate. Expression coefficients are skipped for
                                // GROUP BY, while numeric ones still multiply.
                                if ((this.AdditionalFields.Length == 0 || additionalHaveFunctions) && !String.IsNullOrEmpty(Coefficient))
                                {
                                    double tempCoef;
                                    if (!forGroupBy && !Double.TryParse(Coefficient, out tempCoef))
                                    {
                                        columnName = this.EvaluateColumnWithCoef(columnName, grandTotalCommand);
                                        if (CoeffWithDivision)
                                        {
                                            columnName = driver.GetNumericColumnRoundSQL(driver.PrepareForArithmeticOperation(columnName, Teltera.AdHoc.Database.SqlTypeGroup.Numeric));
                                        }
                                    }
                                    else if (Double.TryParse(Coefficient, out tempCoef))
                                    {
                                        columnName = columnName + "*" + tempCoef.ToString();
                                    }
                                }
                                else if (dbType == Teltera.AdHoc.Database.SqlTypeGroup.DateTime && AdHocSettings.TimeZoneOffset != 0)
                                {
                                    // The time zone shift applies only when no coefficient branch
                                    // ran; an offset of 2 adds 120 minutes.
                                    columnName = driver.GetDateAdd(columnName, AdHocSettings.TimeZoneOffset * 60, "Minute");
                                }
                                str.Append(columnName);
                            }
                        }
                    }

                    if (!sqlCompleted)
                    {
                        // Operators without operand aggregates: the aggregate wraps the full
                        // operator SQL that GetColumnName produced.
                        if (isAdditionalSqlChanged && !additionalHaveFunctions)
                        {
                            double tempCoef;
                            // An expression coefficient cannot be combined with this operator
                            // template, so an exception is thrown instead of emitting SQL.
                            if (!String.IsNullOrEmpty(this.Coefficient) && !Double.TryParse(Coefficient, out tempCoef))
                            {
                                throw new Exception(string.Format("Teltera does not support calculations using both the Arithmetic checkbox and the Advanced Field Settings - Expressions on the same field.<br>Unintended behaviors can occur if you attempt to use both of these features on the same field at the same time.<br>Please remove either Arithmetic or Expressions from the field or fields where both features are being applied.<br>Issue detected for the <b>{0}</b> field.", SqlName));
                            }
                            
                            str.Append(MiscToolkit.GetAggregateFunctionSql(aggregateFunction, columnName, additionalSqlDbType, false, driver));
                        }
                        else
                        {
                            // Otherwise this field is aggregated on its own, the expression
                            // coefficient is applied, and only then is the value placed into the
                            // operator template.
                            var expression = MiscToolkit.GetAggregateFunctionSql(aggregateFunction, columnName, additionalSqlDbType, false, driver);
                            // Support to coeff only one time
                            // coeff command should be exists only in last command and only in one of them
                            if (!string.IsNullOrEmpty(this.Coefficient))
                            {
                                double tempCoef;
                                if (!Double.TryParse(Coefficient, out tempCoef))
                                {
                                    expression = this.EvaluateColumnWithCoef(expression, grandTotalCommand);
                                    if (CoeffWithDivision)
                                    {
                                        expression = driver.GetNumericColumnRoundSQL(driver.PrepareForArithmeticOperation(expression, Teltera.AdHoc.Database.SqlTypeGroup.Numeric));
                                    }
                                }
                            }

                            if (isAdditionalSqlChanged && haveStrings && !thisFieldHasStrings)
                            {
                                expression = driver.GetToStringExpression(expression);
                            }

                            str.Append(string.Format(additionalSql, expression));
                        }

                        // A numeric coefficient multiplies the whole result, so a coefficient of 2
                        // gives AGG(...)*2.
                        double tempCoef2;
                        if (!String.IsNullOrEmpty(this.Coefficient) && Double.TryParse(Coefficient, out tempCoef2))
                        {
                            str.Append("*" + tempCoef2.ToString());
                        }
                    }

                    // The collation goes between the expression and the alias, and is then cleared
                    // so it is not appended again at the end.
                    if (addAlias)
                    {
                        str.AppendFormat("{0} AS {1}", collateForSorting, this.SqlSafetyDescription);
                        collateForSorting = "";
                    }
                }

                // Writing the key back stores the normalised value, so an empty or "..." key
                // becomes NONE after generation.
                AggregateFunctionKey = aggregateFunctionKey;
            }
            // Empty unless a path above left the collation unused, for example the ColumnSql path
            // or an unaliased expression.
            str.Append(collateForSorting);
            return str.ToString();
        }

		#region Functions for expressions

		/// <summary>
		/// Token tree node. Bracket items hold the opening character in Text and their contents in
		/// InnerContent; Function items hold the name and argument tokens; other items hold plain
		/// text. As a struct it is copied on read, which is why the passes write changed items back
		/// into their list.
		/// </summary>
		private struct SqlItem
		{
			public SqlItemType SQLItemType;

			public string Text;

			public IList<SqlItem> InnerContent;

			public SqlItem(SqlItemType type, string text, IList<SqlItem> innerContext = null)
			{
				this.SQLItemType = type;
				this.Text = text;
				this.InnerContent = innerContext;
			}

		}

        /// <summary>
        /// Text is the unclassified default; later passes turn Text into Function, Field or Number.
        /// </summary>
        private enum SqlItemType
        {
            Symbol = 0,
            Bracket = 1,
            Text = 2,
            Function = 3,
            Field = 4,
            Number = 5
        }

        /// <summary>
        /// Signals parse and lookup errors; ParseExpression catches those raised by the left/right
        /// field pass and rethrows them with the whole expression in the message.
        /// </summary>
        private class ExpressionParserException : Exception
        {
            public ExpressionParserException(string message)
                : base(message)
            { }

        }

        /// <summary>
        /// Upper-case whitelist. A token classified as a function must be listed here, be in the
        /// configured ExpressionAllowedFunctions, or be a type the driver recognises. Entries
        /// containing spaces, such as " AS " and "CASE WHEN", match items built by
        /// FindNonTextWithSpaces and TakeCareOfDivision.
        /// </summary>
        private static readonly String[] AllowedFunctionsByDefault =  
            { 
                "AVG","COUNT","MAX","MIN","SUM","LENGTH","LEN","ROUND", "IF", "IIF", " AS ", "CAST", "DISTINCT", "ISNULL", "CONVERT",
                "CASE", "WHEN", "CASE WHEN", "THEN", "ELSE", "END",
                "AND", "OR", "DATEDIFF", "DATEADD", "GETDATE", "BETWEEN"
            };

        /// <summary>
        /// Type names accepted as bare words, as in CAST targets; FindNotNumericFields leaves them
        /// as text instead of classifying them as fields, and IsParsedFieldAFunction accepts them
        /// where a column was expected.
        /// </summary>
        private static readonly HashSet<String> AllowedDatabaseTypes = new HashSet<string>()
            { 
                "CHAR", "VARCHAR", "TEXT", "NCHAR", "NVARCHAR", "NTEXT", "BIT", "BINARY", "VARBINARY", "IMAGE", "TINYINT", "SMALLINT",
                "INT", "BIGINT", "DECIMAL", "NUMERIC", "SMALLMONEY", "MONEY", "FLOAT", "REAL", "DATETIME", "DATETIME2",
                "SMALLDATETIME", "DATE", "TIME", "DATETIMEOFFSET", "TIMESTAMP", "SQL_VARIANT", "UNIQUEIDENTIFIER", "XML",
                "CURSOR", "TABLE",
                "CHAR", "VARCHAR", "TINYTEXT", "TEXT", "BLOB", "MEDIUMTEXT",  "MEDIUMBLOB", "LONGTEXT", "LONGBLOB",
                "ENUM", "SET", "TINYINT", "SMALLINT", "MEDIUMINT", "INT", "BIGINT", "DOUBLE", "DECIMAL",
                "DATE", "DATETIME", "TIMESTAMP", "TIME", "YEAR",
                "CHAR", "NCHAR", "NVARCHAR2", "VARCHAR2", "LONG", "RAW", "LONG ROW", "NUMBER", "NUMERIC", "FLOAT", "DEC",
                "DECIMAL", "INTEGER", "INT", "SMALLINT", "REAL", "DOUBLE PRECISION", "DATE", "TIMESTAMP", "INTERVAL",
                "BFILE", "BLOB", "CLOB", "NCLOB", "ROWID", "UROWID",
                "BIGINT", "BIGSERIAL", "BIT", "BIT VARYING", "BOOLEAN", "BOX", "BYTEA", "CHARACTER", "CHARACTER VARYING",
                "CIDR", "CIRCLE", "DATE", "DOUBLE PRECISION", "INET", "INTEGER", "INTERVAL", "JSON", "LINE", "LSEG",
                "MACADDR", "MONEY", "NUMERIC", "PATH", "POINT", "POLYGON", "REAL", "SMALLINT", "SMALLSERIAL", "SERIAL",
                "TEXT", "TIME", "TIMESTAMP", "TSQUERY", "TSVECTOR", "TXID_SNAPSHOT", "UUID", "XML",
                "CHAR", "VARCHAR", "BIGINT", "UBIGINT", "INTEGER", "UINTEGER", "SMALLINT", "USMALLINT", "TINYINT", 
                "UTINYINT", "DATE", "TIME", "TIMESTAMP", "DECIMAL", "NUMERIC", 
                "NUMERICSA", "NUMERICSTS", "MONEY", "CURRENCY", "FLOAT", "REAL", "DOUBLE", 
                "BFLOAT4", "BFLOAT8", "LONGVARCHAR", "BINARY", "LONGVARBINARY", "BIT", "INDENTITY", "SMALLIDENTITY",
                "CHARACTER", "VARCHAR", "CLOB", "GRAPHIC", "VARGRAPHIC", "DBCLOB",
                "BINARY", "VARBINARY", "BLOB",
                "SMALLINT", "INTEGER", "INT", "BIGINT", "DECIMAL", "NUMERIC", "DECFLOAT", "REAL", "DOUBLE", 
                "DATE", "TIME", "TIMESTAMP", 
                "XML", "CLOB", "DBCLOB", "BLOB",
                "ROWID", "DISTINCT",
            };

        /// <summary>
        /// Date part keywords are kept as plain words so that DATEADD and DATEDIFF arguments are
        /// not taken for field names.
        /// </summary>
        private static readonly HashSet<String> AllowedDateParts = new HashSet<string>()
        { 
            "YEAR","YY","YYYY",
            "QUARTER","QQ","Q",
            "MONTH","MM","M",
            "DAYOFYEAR","DY","Y",
            "DAY","DD","D",
            "WEEK","WK","WW",
            "WEEKDAY","DW",
            "HOUR","HH",
            "MINUTE","MI","N",
            "SECOND","SS","S",
            "MILLISECOND","MS",
            "MICROSECOND","MCS",
            "NANOSECOND","NS",
            "TZOFFSET","TZ",
            "ISO_WEEK","ISOWK","ISOWW"
        };

        /// <summary>
        /// Keywords kept as plain text rather than classified as fields.
        /// </summary>
        private static readonly HashSet<String> AllowedSystemReservedWords = new HashSet<string>()
            {   "NULL", "AS", "IS", "NOT" };

        /// <summary>
        /// Quoting characters stripped from each dotted part when comparing configured function
        /// names with parsed ones.
        /// </summary>
        private static readonly string[] WrappingSymbols = { "[", "]", "\"", "`" };
		
		/// <summary>
		/// Recursive tokenizer. It reads from startPos until it meets symbolForLooking, emitting
		/// Symbol tokens for operators and separators, Bracket tokens whose contents come from a
		/// recursive call that stops at the closing character, Number tokens for numeric runs, and
		/// Text for the rest. stopPos returns the index just past the terminator; from the top
		/// level, called with #, it runs to the end or to the first #.
		/// </summary>
		private static IList<SqlItem> FindNextSymbol(string input, int startPos, string symbolForLooking, out int stopPos)
		{
            // The driver's text bracket is the string-literal quote; inside a literal, symbols and
            // brackets are not split out and whitespace is kept.
            string textBracket = AdHocContext.Driver.GetTextBracket();
            bool isLookingForText = (symbolForLooking == textBracket);
            char symbol = (symbolForLooking.Length > 0) ? symbolForLooking[0] : '#';
            // Inside a ], double-quote or backtick search everything is text, so identifiers with
            // spaces or operators stay whole.
            bool isLookingForDatabaseEntity = (symbol == ']' || symbol == '"' || symbol == '`');
            bool isLookingForSymbol = (symbolForLooking.Length == 1); // I am too lazy to verify this in loop

			List<SqlItem> res = new List<SqlItem>();
            int i = startPos;
			string sofar = string.Empty;
            while (i < input.Length)
            {
                char ch = input[i];
                // A backslash makes the next character plain text; the backslash itself is dropped
                // when text is accumulated.
                bool isPrevCharIsEscape = i > 0 && i <= input.Length && input[i-1] == '\\';
                i++;

                // A single-character target ends at that character; a longer target ends once the
                // accumulated text equals it.
                if (ch == symbol && isLookingForSymbol || sofar == symbolForLooking)
                {
                    // Accumulated text is flushed before returning. Outside literals and
                    // identifiers it is trimmed, and whitespace-only text is dropped.
                    if(!string.IsNullOrEmpty(sofar) && (!string.IsNullOrEmpty(sofar.Trim()) || isLookingForText) && isLookingForSymbol)
                    {
                        res.Add(new SqlItem(SqlItemType.Text, sofar == null || isLookingForText || isLookingForDatabaseEntity ? sofar : sofar.Trim()));
                        sofar = string.Empty;
                    }
                    break; // found
                }

                SqlItemType sqlItemType = SqlItemType.Text;
                if (ch == ' ' || ch == '+' || ch == '-' ||
                ch == '!' || ch == ';' || ch == '=' || ch == '*' ||
                    ch == '<' || ch == '>' || ch == ',' || ch == '|' || ch == '/' || ch == '.')
                {
                    sqlItemType = SqlItemType.Symbol;
                }
                else if (ch == '\'' || ch == '[' || ch == '(' || ch == '`' || ch == '"')
                {
                    sqlItemType = SqlItemType.Bracket;
                }
                if (isPrevCharIsEscape || isLookingForDatabaseEntity)
                {
                    sqlItemType = SqlItemType.Text;
                }

                // Inside a string literal, symbols and brackets are accumulated as text instead of
                // ending the current token.
                bool bracketExit = (sqlItemType == SqlItemType.Symbol || sqlItemType == SqlItemType.Bracket) && isLookingForText;
                if (sqlItemType != SqlItemType.Text && !bracketExit)
                {
                    bool textBracketExit = sqlItemType == SqlItemType.Bracket && ch.ToString() == textBracket && ch == symbol;

                    if (!string.IsNullOrEmpty(sofar) && (!string.IsNullOrEmpty(sofar.Trim()) || textBracketExit))
                    {
                        res.Add(new SqlItem(SqlItemType.Text, textBracketExit ? sofar : sofar == null || isLookingForText ? sofar : sofar.Trim()));
                    }
                    // A multi-character target can also end on a symbol or bracket once the
                    // trimmed text equals it.
                    if (sofar.Trim() == symbolForLooking)
                    {
                        break;
                    }
                    sofar = string.Empty;
                    if (sqlItemType == SqlItemType.Symbol)
                    {
                        res.Add(new SqlItem(SqlItemType.Symbol, ch.ToString()));
                    }
                    else if (sqlItemType == SqlItemType.Bracket)
                    {
                        // Square and round brackets close with ] and ); quotes and backticks close
                        // with themselves.
                        char needSymbol = ch;
                        if (needSymbol == '[')
                            needSymbol = ']';
                        if (needSymbol == '(')
                            needSymbol = ')';

                        int newIndex;
                        var newValue = FindNextSymbol(input, i, needSymbol.ToString(), out newIndex);
                        // An empty bracket still gets one empty Text child, so later passes can
                        // rely on InnerContent having an item.
                        if (newValue.Count == 0)
                        {
                            var tempSqlItem = new SqlItem(SqlItemType.Text, "");
                            newValue.Add(tempSqlItem);
                        }
                        if (newValue.Count == 1 && newValue[0].InnerContent == null)
                        {
                            switch (ch)
                            {
                                case '\"':
                                case '`':
                                case '[':
                                    {
                                        // Dots in a single quoted identifier are replaced by a
                                        // marker, so GetFormattedCoefficient's split on '.' does
                                        // not break a name such as [a.b] into parts.
                                        var tempSqlItem = new SqlItem(newValue[0].SQLItemType, newValue[0].Text.Replace(".", "_INTERNALDOTCHAR_"));
                                        newValue[0] = tempSqlItem;
                                        break;
                                    }
                            }
                        }
                        res.Add(new SqlItem(SqlItemType.Bracket, ch.ToString(), newValue));

                        // Scanning continues just after the closing character found by the
                        // recursive call.
                        i = newIndex;
                    }
                }
                else
                {
                    double doubleValue;
                    // A numeric run ends when adding the next character would no longer parse as a
                    // number: in 12a, 12 becomes a Number token and a starts new text.
                    if (double.TryParse(sofar, out doubleValue) && !double.TryParse(sofar + ch, out doubleValue))
                    {
                        res.Add(new SqlItem(SqlItemType.Number, sofar));
                        sofar = ch.ToString();
                    }
                    else
                    {
                        if (ch != '\\')
                        {
                            sofar += ch;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(sofar) && (!string.IsNullOrEmpty(sofar.Trim()) || isLookingForText) && isLookingForSymbol)
            {
                res.Add(new SqlItem(SqlItemType.Text, (sofar == null || isLookingForText ? sofar : sofar.Trim())));
            }

            stopPos = i;
            return res;
        }

        /// <summary>
        /// Collapses each string-literal bracket in the given list into one Text item with the
        /// quotes restored, so a literal holding abc becomes abc wrapped in the driver's text
        /// bracket.
        /// </summary>
        private static void FixTextValues(IList<SqlItem> input, string textBracket)
        {
            for (int i = 0; i < input.Count; i++)
            {
                var s = new StringBuilder();
                if (input[i].SQLItemType == SqlItemType.Bracket && input[i].Text == textBracket)
                {
                    foreach (var k in input[i].InnerContent)
                    {
                        s.Append(k.Text);
                    }
                    SqlItem res = new SqlItem();
                    res.SQLItemType = SqlItemType.Text;
                    res.Text = String.Format("{0}{1}{0}", textBracket, s);
                    input.RemoveAt(i);
                    input.Insert(i, res);
                }
            }
        }

        /// <summary>
        /// When a CAST's only argument is a Field or Function item whose text contains " AS ", the
        /// argument is split and upper-cased into a field item, an " AS " function item and a type
        /// function item, so the type is checked against the whitelist and the field is resolved
        /// separately.
        /// </summary>
        private static void FindNonTextWithSpaces(IList<SqlItem> input)
        {
            for (int i = 0; i < input.Count; i++)
            {
                if (input[i].InnerContent != null)
                {
                    FindNonTextWithSpaces(input[i].InnerContent);
                }

                if (input[i].SQLItemType == SqlItemType.Function && input[i].Text == "CAST" &&
                    input[i].InnerContent != null && input[i].InnerContent.Count == 1)
                {
                    if ((input[i].InnerContent[0].SQLItemType == SqlItemType.Field || input[i].InnerContent[0].SQLItemType == SqlItemType.Function) && 
                        input[i].InnerContent[0].Text.ToUpperInvariant().Contains(" AS "))
                    {
                        string[] splited = input[i].InnerContent[0].Text.ToUpperInvariant().Split(new string[] { " AS " }, StringSplitOptions.RemoveEmptyEntries);
                        if (splited.Length == 2)
                        {
                            var item = input[i].InnerContent[0];
                            item.Text = splited[1].Trim();
                            item.SQLItemType = SqlItemType.Function;
                            input[i].InnerContent[0] = item;

                            SqlItem newSqlItem = new SqlItem();
                            newSqlItem.SQLItemType = SqlItemType.Function;
                            newSqlItem.Text = " AS ";

                            input[i].InnerContent.Insert(0, newSqlItem);

                            newSqlItem = new SqlItem();
                            newSqlItem.SQLItemType = SqlItemType.Field;
                            newSqlItem.Text = splited[0].Trim();

                            input[i].InnerContent.Insert(0, newSqlItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges Text followed by a ( bracket into one Function item that owns the bracket's
        /// contents. Walking backwards keeps the remaining indexes valid while items are removed;
        /// other brackets are searched recursively.
        /// </summary>
        private static void FindAllFunction(IList<SqlItem> input)
        {
            int count = input.Count;
            for (int i = input.Count - 1; i >= 0; i--)
            {
                if (i + 1 < count
                    && input[i].SQLItemType == SqlItemType.Text
                    && input[i + 1].Text == "(")
                {
                    SqlItem newfunc = new SqlItem();
                    newfunc.SQLItemType = SqlItemType.Function;
                    newfunc.Text = input[i].Text;
                    newfunc.InnerContent = input[i + 1].InnerContent;
                    input.RemoveAt(i + 1);
                    input.RemoveAt(i);
                    input.Insert(i, newfunc);
                }
                else if (input[i].SQLItemType == SqlItemType.Bracket)
                {
                    FindAllFunction(input[i].InnerContent);
                }
            }
        }

        /// <summary>
        /// Converts brackets opened with databaseChar ([ or a double quote) into Field items whose
        /// text is the rendered inner content. That content holds only Text and Number items, so no
        /// lookup tables are needed; other nested items are searched recursively.
        /// </summary>
        private static void FindPossibleFields(IList<SqlItem> input, char databaseChar)
        {
            int iter = input.Count - 1;
            string databaseCharString = databaseChar.ToString() ?? "";

            while (iter >= 0)
            {
                if (input[iter].InnerContent != null)
                {
                    var item = input[iter];
                    if (item.SQLItemType == SqlItemType.Bracket && item.Text == databaseCharString)
                    {
                        item.Text = Field.ExpressionToString(input[iter].InnerContent, null, null, null, false);
                        item.SQLItemType = SqlItemType.Field;
                        item.InnerContent = null;

                        input.RemoveAt(iter);
                        input.Insert(iter, item);
                    }
                    else
                    {
                        Field.FindPossibleFields(item.InnerContent, databaseChar);
                    }
                }

                iter--;
            }
        }

        /// <summary>
        /// Merges a Field with neighbouring '.'-joined Text or Field items into one dotted name, so
        /// Field Orders, '.', Text Amount becomes Field Orders.Amount. A dot with nothing usable on
        /// one side throws with the partial name.
        /// </summary>
        private static void FindLeftRightFields(IList<SqlItem> input)
        {
            int newCount = input.Count;
            for (int i = newCount - 1; i >= 0; i--)
            {
                var item = input[i];
                if (item.InnerContent != null)
                {
                    FindLeftRightFields(item.InnerContent);
                }
                if (item.SQLItemType == SqlItemType.Field)
                {
                    bool shouldContinueForward = true;
                    while (shouldContinueForward)
                    {
                        // newCount follows the shrinking list, so the forward check never reads
                        // past its end after merges.
                        shouldContinueForward = i + 1 < newCount && (input[i + 1].SQLItemType == SqlItemType.Symbol && input[i + 1].Text == ".");
                        if (shouldContinueForward)
                        {
                            if (i + 2 < newCount && (input[i + 2].SQLItemType == SqlItemType.Text || input[i + 2].SQLItemType == SqlItemType.Field))
                            {
                                item.Text = string.Format("{0}.{1}", item.Text, input[i + 2].Text);
                                input.RemoveAt(i + 2);
                                input.RemoveAt(i + 1);
                                input.RemoveAt(i);
                                input.Insert(i, item);
                                newCount--;
                                newCount--;
                            }
                            else
                            {
                                throw new ExpressionParserException(item.Text + ".");
                            }
                        }
                    }

                    // After absorbing names to the right, the same merge is repeated toward the
                    // left.
                    shouldContinueForward = true;
                    while (shouldContinueForward)
                    {
                        shouldContinueForward = i - 1 > -1 && (input[i - 1].SQLItemType == SqlItemType.Symbol && input[i - 1].Text == ".");
                        if (shouldContinueForward)
                        {
                            if (i - 2 > -1 && (input[i - 2].SQLItemType == SqlItemType.Text || input[i - 2].SQLItemType == SqlItemType.Field))
                            {
                                item.Text = string.Format("{0}.{1}", input[i - 2].Text, item.Text);
                                // i moves back two so it keeps pointing at the merged item once
                                // the two preceding items are removed.
                                i--;
                                i--;
                                input.RemoveAt(i);
                                input.RemoveAt(i);
                                input.RemoveAt(i);
                                input.Insert(i, item);
                                newCount--;
                                newCount--;
                            }
                            else
                            {
                                throw new ExpressionParserException("." + item.Text);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Classifies the remaining Text items. Digit-only text is left for MarkAllOtherAsNumber;
        /// text starting with a comparison sign, date parts, reserved words and type names stay
        /// text; anything else becomes a Function when it is an allowed function name and a Field
        /// otherwise. Recursion skips quote and square brackets, so string literals are not
        /// classified.
        /// </summary>
        private static void FindNotNumericFields(IList<SqlItem> input)
        {
            int count = input.Count;
            for (int i = 0; i < count; i++)
            {
                if (input[i].InnerContent != null)
                {
                    if (input[i].SQLItemType != SqlItemType.Bracket || input[i].Text == "(")
                    {
                        FindNotNumericFields(input[i].InnerContent);
                    }
                }
                if (input[i].SQLItemType == SqlItemType.Text)
                {
                    bool isNumeric = true;
                    var itemText = input[i].Text;
                    for (int j = 0; j < itemText.Length; j++)
                    {
                        char ch = itemText[j];
                        // Any non-digit character, such as a letter or a decimal separator, makes
                        // the text a candidate for function or field.
                        isNumeric = ch <= '9' && ch >= '0';
                        if (!isNumeric)
                        {
                            break;
                        }
                    }

                        var value = input[i].Text.Trim();
                        if (!isNumeric)
                        {
                            if (string.IsNullOrEmpty(value) || !(value.StartsWith("<") || value.StartsWith(">") || value.StartsWith("=") || AllowedDateParts.Contains(value.ToUpper()) || AllowedSystemReservedWords.Contains(value.ToUpper()) || AllowedDatabaseTypes.Contains(value.ToUpper())))
                            {
                                var item = input[i];
                                item.SQLItemType = GetAllowedFunctions().Contains(value.ToUpper()) ? SqlItemType.Function : SqlItemType.Field;
                                input[i] = item;
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Every Text item still left, at any depth, becomes Number. Only the type changes, since
        /// ExpressionToString writes Text and Number items the same way.
        /// </summary>
        private static void MarkAllOtherAsNumber(IList<SqlItem> input)
        {
            int count = input.Count;
            for (int i = 0; i < count; i++)
            {
                if (input[i].InnerContent != null)
                {
                    MarkAllOtherAsNumber(input[i].InnerContent);
                }
                if (input[i].SQLItemType == SqlItemType.Text)
                {
                    var item = input[i];
                    item.SQLItemType = SqlItemType.Number;
                    input.RemoveAt(i);
                    input.Insert(i, item);
                }
            }
        }

        /// <summary>
        /// Collects the distinct upper-cased texts of items of the given type, depth first, with
        /// nested items gathered before their parent.
        /// </summary>
        private static ICollection<string> GetAllItemByType(IEnumerable<SqlItem> input, SqlItemType itemType)
        {
            ICollection<string> res = new List<string>();
            foreach (SqlItem item in input)
            {
                if (item.InnerContent != null)
                {
                    foreach (string tmp in GetAllItemByType(item.InnerContent, itemType))
                    {
                        if (!res.Contains(tmp))
                            res.Add(tmp);
                    }
                }
                if (item.SQLItemType == itemType)
                {
                    string text = item.Text.ToUpperInvariant();
                    if (!res.Contains(text))
                        res.Add(text);
                }
            }
            return res;
        }

        /// <summary>
        /// Renders a token tree back to SQL: brackets get their closing partner, fields are
        /// replaced through fieldFullName, functions get their configured full name and
        /// parenthesised arguments, and other items are written as they are. Every field name,
        /// upper-cased, has to be a key of fieldFullName.
        /// </summary>
        private static string ExpressionToString(IEnumerable<SqlItem> input, IDictionary<string, string> fieldFullName, IDictionary<string, string> fieldSystemName, Field field, bool skipAddToGrouping)
        {
            StringBuilder res = new StringBuilder();

            Database.Driver driver = AdHocContext.Driver;
            // A fusion schema, when present, is used instead of the driver's own schema for
            // looking up referenced columns.
            Teltera.AdHoc.Database.DatabaseSchema dbSchema = driver.FusionSchema ?? driver.DatabaseSchema;

            foreach (SqlItem item in input)
            {
                switch (item.SQLItemType)
                {
                    // Literal brackets were already collapsed at the top level; the brackets left
                    // here close with ], ), or with their own quote character.
                    case SqlItemType.Bracket:
                        res.Append(item.Text);
                        string closeBracket = item.Text;
                        if (closeBracket == "[")
                            closeBracket = "]";
                        if (closeBracket == "(")
                            closeBracket = ")";
                        res.Append(ExpressionToString(item.InnerContent, fieldFullName, fieldSystemName, field, skipAddToGrouping));
                        res.Append(closeBracket);
                        break;

                    case SqlItemType.Field:
                        // The date-time shift is applied when the owning Field's column is a
                        // date-time and a time zone offset is configured.
                        var fieldType = Utility.GetSqlTypeGroup(field.DbColumn != null ? field.DbColumn.SqlType : Database.SqlType.Unknown);
                        string columnString = fieldFullName[item.Text.ToUpperInvariant()];
                        if (fieldType == Teltera.AdHoc.Database.SqlTypeGroup.DateTime && AdHocSettings.TimeZoneOffset != 0)
                        {
                            columnString = driver.GetDateAdd(columnString, AdHocSettings.TimeZoneOffset * 60, "Minute");
                        }
                        res.Append(columnString);
                        
                        // References outside aggregate calls are recorded in
                        // FieldsFromExpressions, keyed by the mapped system name when there is one
                        // and otherwise by the rendered text.
                        if (!skipAddToGrouping)
                        {
                            if (field.FieldsFromExpressions == null)
                            {
                                field.FieldsFromExpressions = new Dictionary<string, Database.Column>();
                            }
                            var columnKey = columnString;
                            if (fieldSystemName.ContainsKey(columnString))
                            {
                                columnKey = fieldSystemName[columnString];
                            }
                            if (!field.FieldsFromExpressions.ContainsKey(columnKey))
                            {
                                var dbColumn = dbSchema.FindColumn(columnKey);
                                if (dbColumn != null)
                                {
                                    field.FieldsFromExpressions.Add(columnKey, dbColumn);
                                }
                            }
                        }

                        break;

                    case SqlItemType.Function:
                        // A leading space keeps a function name from running into the previous
                        // token.
                        res.Append(" ");
                        
                        string functionName = GetFullFunctionName(item.Text);
                        res.Append(functionName);
                        if (item.InnerContent != null && item.InnerContent.Count > 0)
                        {
                            res.Append("(");
                            // Arguments of SUM, AVG, COUNT, MAX and MIN are rendered with
                            // recording switched off, so they are not added to
                            // FieldsFromExpressions.
                            res.Append((Field.ExpressionToString(item.InnerContent, fieldFullName, fieldSystemName, field, skipAddToGrouping || IsAggregateFunction(functionName))));
                            res.Append(")");
                        }
                        break;

                    case SqlItemType.Symbol:
                    case SqlItemType.Text:
                    case SqlItemType.Number:
                        res.Append((item.Text));
                        break;

                }
            }
            return res.ToString();
        }

        /// <summary>
        /// Builds an OR-joined list of (divisor) = 0 checks for every / in the expression,
        /// descending into functions and parentheses, including those used as divisors. For
        /// example, a/b + c/(d) gives (b) = 0 OR ((d)) = 0.
        /// </summary>
        private static IList<SqlItem> GetConditionsOfDivisionOperations(IList<SqlItem> expression)
        {
            List<SqlItem> result = new List<SqlItem>();
            for (int i = 0; i < expression.Count; i++)
            {
                var sqlItem = expression[i];
                if (sqlItem.SQLItemType == SqlItemType.Symbol && sqlItem.Text == "/")
                {
                    while (expression[++i].SQLItemType == SqlItemType.Symbol && expression[i].Text == " ") { } // every sqlitem has just one char here
                    var itemsList = new List<SqlItem>();
                    // A function call or parenthesised divisor is itself searched for nested
                    // divisions before being tested for zero.
                    if (expression[i].SQLItemType == SqlItemType.Function || (expression[i].SQLItemType == SqlItemType.Bracket && expression[i].Text == "("))
                    {
                        var innerSqlItems = GetConditionsOfDivisionOperations(expression[i].InnerContent);
                        if (innerSqlItems.Count > 0)
                        {
                            if (result.Count > 0)
                            {
                                result.Add(new SqlItem(SqlItemType.Function, "OR"));
                            }
                            result.AddRange(innerSqlItems);
                        }
                    }

                    // Only the single item right after the slash is taken as the divisor.
                    itemsList.Add(expression[i]);
                    var sqlItemsGr = new SqlItem(SqlItemType.Bracket, "(", itemsList);
                    if (result.Count > 0)
                    {
                        result.Add(new SqlItem(SqlItemType.Function, "OR"));
                    }
                    result.Add(sqlItemsGr);
                    result.Add(new SqlItem(SqlItemType.Text, " = 0"));
                }
                else if (sqlItem.SQLItemType == SqlItemType.Function || (sqlItem.SQLItemType == SqlItemType.Bracket && sqlItem.Text == "("))
                {
                    var innerSqlItems = GetConditionsOfDivisionOperations(sqlItem.InnerContent);
                    if (innerSqlItems.Count > 0)
                    {
                        if (result.Count > 0)
                        {
                            result.Add(new SqlItem(SqlItemType.Function, "OR"));
                        }
                        result.AddRange(innerSqlItems);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tokenizes the driver's default arithmetic type: DECIMAL(18, 4) gives Text DECIMAL and a
        /// bracket holding the sizes 18 and 4 as Number items separated by a comma. More than one (
        /// throws.
        /// </summary>
        private static List<SqlItem> GetParsedSqlTypeCastExpression(string sqlType)
        {
            var result = new List<SqlItem>();

            var parts = sqlType.Split(new char[] {'('}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 1 && parts.Length != 2)
            {
                throw new Exception("Unknown DefalutSqlTypeForArithmeticOperation value.");
            }

            result.Add(new SqlItem(SqlItemType.Text, parts[0].Trim()));

            if (parts.Length == 2)
            {
                // Surrounding spaces and parentheses are trimmed before the sizes are split on
                // commas.
                var sizes = parts[1].Trim(new char[] {' ', '(', ')'}).Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
                var sizesList = new List<SqlItem>();
                for (int i = 0; i < sizes.Length; i++)
                {
                    if (i > 0)
                    {
                        sizesList.Add(new SqlItem(SqlItemType.Symbol, ","));
                    }
                    sizesList.Add(new SqlItem(SqlItemType.Number, sizes[i]));
                }
                result.Add(new SqlItem(SqlItemType.Bracket, "(", sizesList));
            }

            return result;
        }

        /// <summary>
        /// When safe division is enabled and the expression divides anywhere, it is rewritten as
        /// CASE WHEN (conditions) THEN CAST(default AS type) ELSE CAST((expression) AS type) END,
        /// and divisionFound reports the rewrite.
        /// </summary>
        private static IList<SqlItem> TakeCareOfDivision(IList<SqlItem> expression, bool grandTotalCommand, out bool divisionFound)
        {
            divisionFound = false;
            if (!AdHocSettings.UseSafeDivisionInExpressions)
            {
                return expression;
            }

            var conditions = GetConditionsOfDivisionOperations(expression);
            if (conditions.Count <= 0)
            {
                return expression;
            }

            var driver = AdHocContext.Driver;

            divisionFound = true;
            var divisionCheckedExpression = new List<SqlItem>();
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Function, "CASE WHEN"));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Symbol, " "));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Bracket, "(", conditions));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Symbol, " "));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Function, "THEN"));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Symbol, " "));
            // The same type tokens are reused in both CAST branches, so both results have the
            // driver's arithmetic type.
            var sqlTypeCastExpression = GetParsedSqlTypeCastExpression(driver.DefaultSqlTypeForArithmeticOperation);
            var fastForward = new List<SqlItem>();
            //It's 0 when grandTotal, because of GetConditionsOfDivisionOperations conditions in Grand Totals generate sql EXCEPTION, when NULL found instead of Zero
            var defaultDivisionValue = grandTotalCommand ? "0" : Int32.MaxValue.ToString();
            fastForward.Add(new SqlItem(SqlItemType.Number, defaultDivisionValue));
            fastForward.Add(new SqlItem(SqlItemType.Symbol, " "));
            fastForward.Add(new SqlItem(SqlItemType.Text, "AS"));
            fastForward.Add(new SqlItem(SqlItemType.Symbol, " "));
            fastForward.AddRange(sqlTypeCastExpression);

            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Function, "CAST"));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Bracket, "(", fastForward));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Symbol, " "));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Function, "ELSE"));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Symbol, " "));
            var lowerExpression = new List<SqlItem>();
            lowerExpression.Add(new SqlItem(SqlItemType.Bracket, "(", expression));
            lowerExpression.Add(new SqlItem(SqlItemType.Symbol, " "));
            lowerExpression.Add(new SqlItem(SqlItemType.Text, "AS"));
            lowerExpression.Add(new SqlItem(SqlItemType.Symbol, " "));
            lowerExpression.AddRange(sqlTypeCastExpression);

            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Function, "CAST"));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Bracket, "(", lowerExpression));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Symbol, " "));
            divisionCheckedExpression.Add(new SqlItem(SqlItemType.Function, "END"));
            return divisionCheckedExpression;
        }

        /// <summary>
        /// Built anew on every call: the defaults plus the configured functions, upper-cased and
        /// with quoting symbols removed from each dotted part.
        /// </summary>
        private static List<String> GetAllowedFunctions()
        {
            List<string> allowedFunctions = new List<string>();
            allowedFunctions.AddRange(Field.AllowedFunctionsByDefault);

            allowedFunctions.AddRange(AdHocSettings.ExpressionAllowedFunctions.Select((func) => GetClearFunctionName(func.ToUpperInvariant())));

            return allowedFunctions;
        }

        /// <summary>
        /// Strips quoting symbols from each dotted part, so [dbo].[Fn] becomes dbo.Fn.
        /// </summary>
        private static string GetClearFunctionName(string fullName)
        {
            return string.Join(".", fullName.Split('.').Select( node => StringToolkit.RemoveSubstrings( node, WrappingSymbols )).ToArray());
        }

        /// <summary>
        /// Maps a bare name back to its configured, possibly qualified and quoted form by comparing
        /// the last part of names with up to three parts, ignoring case. The last match wins, and
        /// an unmatched name is returned unchanged.
        /// </summary>
        private static string GetFullFunctionName(string clearName)
        {
            string functionName = clearName;
            foreach (var func in AdHocSettings.ExpressionAllowedFunctions)
            {
                var parts = func.Split('.');
                if (parts.Length == 1 && string.Equals(StringToolkit.RemoveSubstrings(parts[0], WrappingSymbols), clearName, StringComparison.InvariantCultureIgnoreCase) ||
                    parts.Length == 2 && string.Equals(StringToolkit.RemoveSubstrings(parts[1], WrappingSymbols), clearName, StringComparison.InvariantCultureIgnoreCase) ||
                    parts.Length == 3 && string.Equals(StringToolkit.RemoveSubstrings(parts[2], WrappingSymbols), clearName, StringComparison.InvariantCultureIgnoreCase))
                {
                    functionName = func;
                }
            }
            return functionName;
        }
        
        /// <summary>
        /// Before tokenizing, configured functions whose names contain / or . are replaced by
        /// unique placeholders, so the tokenizer does not split their dots and slashes as
        /// operators. uidToFunc maps each placeholder, numbered per occurrence, to the original
        /// text for UnveilFunctions.
        /// </summary>
        private string ConcealFunctions(string res, Dictionary<string, string> uidToFunc)
        {
            string tmpRes = res;

            List<string> funcNames = new List<string>();
            List<string> funcUids = new List<string>();
            foreach (var func in AdHocSettings.ExpressionAllowedFunctions)
            {
                if (func.Contains("/") || func.Contains("."))
                {
                    var funcName = func.ToLower();
                    char endSymbol = ' ';
                    if (funcName.EndsWith("\""))
                    {
                        endSymbol = '"';
                    }
                    else if (funcName.EndsWith("`"))
                    {
                        endSymbol = '`';
                    }
                    string funcNameWithoutEscaping;
                    // For a name ending in a double quote or backtick, a second search form is
                    // taken from the last occurrence of that character, with the closing quote
                    // removed, so the quoted part alone is also concealed.
                    if (endSymbol != ' ')
                    {
                        funcNameWithoutEscaping = funcName.Substring(0, funcName.Length - 1); 
                        funcNameWithoutEscaping = funcNameWithoutEscaping.Substring(funcNameWithoutEscaping.LastIndexOf(endSymbol));
                    }
                    else
                    {
                        funcNameWithoutEscaping = funcName;
                    }

                    funcNames.Add(funcName);
                    funcUids.Add("FUID_" + Guid.NewGuid().ToString().Replace("-", "_"));

                    if (funcName != funcNameWithoutEscaping)
                    {
                        funcNames.Add(funcNameWithoutEscaping);
                        funcUids.Add("FUID_" + Guid.NewGuid().ToString().Replace("-", "_"));
                    }
                }
            }

            // The map is emptied first, so it holds only this call's placeholders.
            uidToFunc.Clear();

            var tmpQuery = tmpRes.ToLower();
            for (int i = 0; i < funcNames.Count; i++)
            {
                // Matching uses lower-cased copies, while the replaced text keeps the original
                // casing of each occurrence.
                int indx = tmpQuery.IndexOf(funcNames[i]);
                int j = 1;
                while (indx >= 0)
                {
                    uidToFunc.Add(funcUids[i] + "_" + j.ToString(), tmpRes.Substring(indx, funcNames[i].Length));
                    tmpRes = tmpRes.Substring(0, indx) + funcUids[i] + "_" + j.ToString() + tmpRes.Substring(indx + funcNames[i].Length);
                    tmpQuery = tmpRes.ToLower();
                    indx = tmpQuery.IndexOf(funcNames[i]);

                    j++;
                }
            }

            return tmpRes;
        }

        /// <summary>
        /// Restores placeholders in every token at any depth and marks those tokens as Function
        /// items.
        /// </summary>
        private void UnveilFunctions(IList<SqlItem> separatedList, Dictionary<string, string> uidToFunc)
        {
            if (separatedList == null)
            {
                return;
            }

            for (int i = 0; i < separatedList.Count; i++)
            {
                UnveilFunctions(separatedList[i].InnerContent, uidToFunc);

                foreach (var pair in uidToFunc)
                {
                    var item = separatedList[i];
                    if (item.Text.Contains(pair.Key))
                    {
                        item.Text = item.Text.Replace(pair.Key, pair.Value);
                        item.SQLItemType = SqlItemType.Function;
                        separatedList[i] = item;
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive check for the five aggregate names that stop reference recording and
        /// set ExpressionHasAggregateFunction.
        /// </summary>
        private static bool IsAggregateFunction(string function)
        {
            var upFunction = function.ToUpper();
            return upFunction == "SUM" || upFunction == "AVG" ||
                    upFunction == "COUNT" || upFunction == "MAX" ||
                    upFunction == "MIN";
        }

        /// <summary>
        /// The passes run in a fixed order: conceal, tokenize, group functions, guard division,
        /// turn quoted names into fields, join dotted names, classify bare words, join dotted names
        /// again for newly found fields, mark leftovers as numbers, restore literals, split CAST
        /// arguments, unveil, then check every function against the whitelist.
        /// </summary>
        private IList<SqlItem> ParseExpression(string expression, bool grandTotalCommand)
        {
            int newIndex;

            Dictionary<string, string> uidToFunc = new Dictionary<string, string>();
            expression = ConcealFunctions(expression, uidToFunc);

            var separatedList = Field.FindNextSymbol(expression, 0, "#", out newIndex);
            Field.FindAllFunction(separatedList);
            bool divisionFound;
            // Division guarding runs after FindAllFunction so that function calls used as divisors
            // are recognised, and before field detection so the guard's tokens are classified with
            // the rest.
            separatedList = Field.TakeCareOfDivision(separatedList, grandTotalCommand, out divisionFound);
            // Reflects the most recent parse, including parses made for subtotal expressions.
            CoeffWithDivision = divisionFound;
            
            Field.FindPossibleFields(separatedList, '[');
            Field.FindPossibleFields(separatedList, '"');

            try
            {
                FindLeftRightFields(separatedList);
                FindNotNumericFields(separatedList);
                // A second join is needed because FindNotNumericFields creates new Field items
                // that may sit next to dots.
                FindLeftRightFields(separatedList);
                MarkAllOtherAsNumber(separatedList);
                FixTextValues(separatedList, AdHocContext.Driver.GetTextBracket());
                Field.FindNonTextWithSpaces(separatedList);
            }
            catch (ExpressionParserException ex)
            {
                throw new ExpressionParserException(String.Format("Unknown field \"{0}\" at expression: \"{1}\"", ex.Message, expression));
            }

            // Placeholders are restored only after classification, so the original names never
            // reach the tokenizer.
            UnveilFunctions(separatedList, uidToFunc);

            ICollection<string> functions = Field.GetAllItemByType(separatedList, SqlItemType.Function);
            ICollection<string> allowedFunctions = GetAllowedFunctions();
            foreach (string func in functions)
            {
                // A name also passes when the driver maps it to a known SQL type, as with CAST
                // targets.
                if (allowedFunctions.Contains(func) || AdHocContext.Driver.GetSqlTypeByDbType(func.ToLowerInvariant()) != Teltera.AdHoc.Database.SqlType.Unknown)
                {
                    this.ExpressionHasAggregateFunction = this.ExpressionHasAggregateFunction || IsAggregateFunction(func);
                    continue;
                }
                // The expression is HTML-encoded before it is put into the message.
                throw new ExpressionParserException(string.Format("Function \"{0}\" not allowed at expression: \"{1}\"", func, Microsoft.Security.Application.Encoder.HtmlEncode(expression)));
            }
            // These keywords are rejected even when the configuration allows them, since this
            // check runs after the whitelist.
            if (functions.Contains("DELETE") || functions.Contains("INSERT") || functions.Contains("DROP") || functions.Contains("SELECT"))
            {
                throw new Exception(String.Format("Illegal operation in the Expression: \"{0}\"", Microsoft.Security.Application.Encoder.HtmlEncode(expression)));
            }

            return separatedList;
        }

        /// <summary>
        /// True for a known type name, optionally prefixed with "AS ", such as AS INT or VARCHAR;
        /// such words are accepted where a column was expected.
        /// </summary>
        private bool IsParsedFieldAFunction(string fieldName)
        {
            return (fieldName.ToUpperInvariant().StartsWith("AS ") && AllowedDatabaseTypes.Contains(fieldName.ToUpperInvariant().Replace("AS ", ""))) || AllowedDatabaseTypes.Contains(fieldName.ToUpperInvariant());
        }

		/// <summary>
		/// Returns the coefficient as SQL for detail or grand-total use and caches each form.
		/// Without joined tables the whitespace-normalised raw text is used. Otherwise each field
		/// reference is resolved by peeling DISTINCT, splitting the dotted parts, translating a
		/// join alias, mapping configured field aliases, narrowing the candidate joined tables, and
		/// taking the first table that has the column.
		/// </summary>
		internal string GetFormattedCoefficient(bool grandTotalCommand)
		{
            // A cache hit returns before FieldsFromExpressions is reset.
            if (!grandTotalCommand && !string.IsNullOrEmpty(_formattedCoefficient))
            {
                return _formattedCoefficient;
            }
            if (grandTotalCommand && !string.IsNullOrEmpty(_formattedCoefficientGrandTotal))
            {
                return _formattedCoefficientGrandTotal;
            }

            Database.Driver driver = AdHocContext.Driver;
            var dbSchema = driver.FusionSchema ?? driver.DatabaseSchema;

            FieldsFromExpressions = new Dictionary<string, Database.Column>();
			string resString = _coefficient ?? string.Empty;
            // Line breaks and tabs become spaces so the tokenizer only has to deal with spaces.
            resString = resString.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
            
            JoinedTableCollection joinedTables;
            // The current custom report's combined joins take priority, then the report set's
            // joins, then ParentReportForGetSQL's joins when both of those are empty.
            if (AdHocContext.CustomReportSetContainer != null && AdHocContext.CustomReportSetContainer.CurrentReport != null)
            {
                joinedTables = AdHocContext.CustomReportSetContainer.CurrentReport.GetCombinedJoinedTables();
            }
            else
            {
                joinedTables = AdHocContext.CurrentReportSet.JoinedTables;
            }

            if (joinedTables == null || joinedTables.Count <= 0)
            {
                if (ParentReportForGetSQL != null)
                {
                    joinedTables = this.ParentReportForGetSQL.JoinedTables;
                }
            }
            
            // Without joined tables there is nothing to resolve against, so the text is cached
            // unparsed.
            if (joinedTables != null && joinedTables.Count > 0)
            {
                if (!String.IsNullOrEmpty(resString))
                {
                    IList<SqlItem> expressionItems = ParseExpression(resString, grandTotalCommand);

                    ICollection<string> fieldsInExpression = GetAllItemByType(expressionItems, SqlItemType.Field);

                    IDictionary<string, string> fieldSystemNames = new Dictionary<string, string>();
                    IDictionary<string, string> fieldsFullNames = new Dictionary<string, string>();
                    // The {0} placeholder is parsed as a field name; mapping it to itself lets it
                    // pass resolution and come out unchanged.
                    fieldSystemNames.Add("{0}", "{0}");
                    foreach (string str in fieldsInExpression)
                    {
                        string tableAlias = null;
                        string fieldName = str;
                        // The DISTINCT prefix is removed for lookup and put back on the resolved
                        // name further down.
                        if (str.StartsWith("DISTINCT "))
                        {
                            fieldName = str.Substring(9, str.Length - 9);
                        }
                        if (!fieldSystemNames.ContainsKey(fieldName))
                        {
                            // Parts are read from the right as column, table and schema, so S.T.C
                            // gives column C, table T and schema S. With an IDirectFusionDriver, a
                            // four-part name joins its first two parts into the schema in the
                            // "a].[b" form.
                            string[] parts = fieldName.Split('.');
                            int partsIdx = parts.Length;
                            partsIdx--;
                            string parColumnName = parts[partsIdx];
                            partsIdx--;
                            string parTableName = (partsIdx > -1 ? parts[partsIdx] : string.Empty);
                            partsIdx--;
                            string parSchemeName = (partsIdx > -1 ? parts[partsIdx] : string.Empty);

                            if (AdHocContext.Driver is Teltera.Fusion.IDirectFusionDriver && partsIdx==1)
                            {
                                parSchemeName = parts[0] + "].[" + parSchemeName;
                            }

                            // A table part without a schema is first tried as a join alias,
                            // ignoring case; a match records the alias and swaps in the real table
                            // and schema names.
                            if (string.IsNullOrEmpty(parSchemeName) && !string.IsNullOrEmpty(parTableName))
                            {
                                foreach (JoinedTable joinedTable in joinedTables)
                                {
                                    if (string.Compare(joinedTable.Alias, parTableName, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        tableAlias = joinedTable.Alias;
                                        parTableName = joinedTable.DbTable.Name.ToUpperInvariant();
                                        parSchemeName = joinedTable.DbTable.Schema.ToUpperInvariant();
                                        break;
                                    }
                                }
                            }

                            // When the column part equals a configured alias value, the entry's
                            // key names the real column. The mapping is used only if that column
                            // exists, its table and schema agree with what the expression gave (or
                            // are absent), and its table is among the joined tables.
                            if (AdHocSettings.FieldAliases != null && AdHocSettings.FieldAliases.Count > 0)
                            {
                                for (int j = 0; j < AdHocSettings.FieldAliases.Count; j++)
                                {
                                    if (parColumnName.ToUpperInvariant() == AdHocSettings.FieldAliases[j].ToUpperInvariant())
                                    {
                                        string realColumnName = AdHocSettings.FieldAliases.Keys[j];
                                        string realTableName = string.Empty;
                                        string realSchemeName = string.Empty;

                                        // The key is split on "].[" and stripped of brackets,
                                        // giving up to column, table and schema from the right.
                                        var aliasParts = DatabaseToolkit.SplitEntityName(realColumnName, new[] { "].[" });

                                        for (int k = 0; k < aliasParts.Length; k++)
                                        {
                                            if (aliasParts[k].StartsWith("["))
                                            {
                                                aliasParts[k] = aliasParts[k].Substring(1);
                                            }
                                            if (aliasParts[k].EndsWith("]"))
                                            {
                                                aliasParts[k] = aliasParts[k].Substring(0, aliasParts[k].Length - 1);
                                            }
                                            aliasParts[k] = aliasParts[k].Trim();
                                        }

                                        realColumnName = aliasParts[aliasParts.Length - 1];
                                        if (aliasParts.Length > 1)
                                        {
                                            realTableName = aliasParts[aliasParts.Length - 2];
                                        }
                                        if (aliasParts.Length > 2)
                                        {
                                            realSchemeName = aliasParts[aliasParts.Length - 3];
                                        }
                                        if (AdHocContext.Driver is Teltera.Fusion.IDirectFusionDriver && aliasParts.Length == 4)
                                        {
                                            realSchemeName = aliasParts[0] + "].[" + realSchemeName;
                                        }

                                        var keyToFind = AdHocSettings.FieldAliases.Keys[j];
                                        // The key is looked up as is first, then qualified with
                                        // the expression's table and schema.
                                        var col = dbSchema.FindColumn(keyToFind);
                                        if (col == null)
                                        {
                                            if (!string.IsNullOrEmpty(parTableName))
                                            {
                                                keyToFind = parTableName + "." + keyToFind;
                                            }

                                            if (!string.IsNullOrEmpty(parSchemeName))
                                            {
                                                keyToFind = parSchemeName.Replace("].[", ".") + "." + keyToFind;
                                            }
                                            col = dbSchema.FindColumn(keyToFind);
                                        }
                                        // When the aliased column cannot be found, the key text
                                        // becomes the column name to search for.
                                        if (col == null)
                                        {
                                            parColumnName = AdHocSettings.FieldAliases.Keys[j];
                                        }
                                        else
                                        {
                                            var curTableSchemeName = col.Table.FullName;
                                            // The data source alias is looked up by the table's
                                            // full name, then its name, then its SQL name.
                                            if (AdHocSettings.DataSourceAliases[curTableSchemeName] == null)
                                            {
                                                curTableSchemeName = col.Table.Name;
                                                if (AdHocSettings.DataSourceAliases[curTableSchemeName] == null)
                                                {
                                                    curTableSchemeName = col.Table.SqlName;
                                                }
                                            }
                                            // The expression's table part may name the real table
                                            // or that table's data source alias.
                                            if (string.IsNullOrEmpty(parTableName) || string.IsNullOrEmpty(realTableName) || parTableName.ToUpperInvariant() == realTableName.ToUpperInvariant() ||
                                                (AdHocSettings.DataSourceAliases[curTableSchemeName] != null && AdHocSettings.DataSourceAliases[curTableSchemeName].ToUpperInvariant() == parTableName.ToUpperInvariant()))
                                            {
                                                if (string.IsNullOrEmpty(parSchemeName) || string.IsNullOrEmpty(realSchemeName) || parSchemeName.ToUpperInvariant() == realSchemeName.ToUpperInvariant())
                                                {
                                                    if (string.IsNullOrEmpty(realTableName))
                                                    {
                                                        realTableName = col.Table.Name;
                                                        realSchemeName = col.Table.Schema;
                                                    }
                                                    bool realFieldIsFound = false;
                                                    foreach (JoinedTable joinedTable in joinedTables)
                                                    {
                                                        if (joinedTable.DbTable.Name.ToUpperInvariant() == realTableName.ToUpperInvariant())
                                                        {
                                                            realFieldIsFound = true;
                                                            break;
                                                        }
                                                    }
                                                    if (realFieldIsFound)
                                                    {
                                                        parColumnName = realColumnName;
                                                        parTableName = realTableName;
                                                        parSchemeName = realSchemeName;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Parallel lists: the candidate joined tables and, for each, the
                            // numbered alias to use or an empty string.
                            IList<JoinedTable> tables = new List<JoinedTable>();
                            IList<string> aliases = new List<string>();
                            if (!string.IsNullOrEmpty(parTableName))
                            {
                                // Repeated joins of the same table and alias get a count suffix
                                // from the second occurrence on, such as Orders and Orders2, built
                                // from the join's alias or its table name.
                                var addedTableOrAliasCounter = new Dictionary<string, int>();
                                var tableAliases = new List<string>();
                                for (int i = 0; i < joinedTables.Count; i++)
                                {
                                    var tmpTable = joinedTables[i];
                                    var tableOrAliasName = (tmpTable.TableName + tmpTable.AliasWithSeparatorOrEmpty);
                                    int currentCount = 1;
                                    if (addedTableOrAliasCounter.ContainsKey(tableOrAliasName))
                                    {
                                        currentCount = addedTableOrAliasCounter[tableOrAliasName] + 1;
                                    }
                                    addedTableOrAliasCounter[tableOrAliasName] = currentCount;
                                    tableAliases.Add((string.IsNullOrEmpty(tmpTable.Alias) ? tmpTable.DbTable.Name : tmpTable.Alias) +
                                        (currentCount > 1 ? currentCount.ToString() : String.Empty));
                                }

                                for(var i = 0; i < joinedTables.Count; i++)
                                {
                                    var tmpTable = joinedTables[i];
                                    
                                    var tmpJT = tmpTable.DbTable;
                                    bool schemaNameIsMatched = string.IsNullOrEmpty(parSchemeName) || parSchemeName.ToUpperInvariant() == tmpJT.Schema.ToUpperInvariant();
                                    // The candidate tests are: (1) the alias resolved earlier
                                    // matches this join's numbered alias and the table name
                                    // matches; (2) there is no alias and the table name, and the
                                    // schema if given, match; (3) the table part equals the
                                    // table's data source alias; (4) the table part equals the
                                    // join's alias. Only the first test keeps the numbered alias
                                    // for the SQL name.
                                    bool addCondition1 = !string.IsNullOrEmpty(tableAlias) && tableAlias.ToUpperInvariant() == tableAliases[i].ToUpperInvariant() && parTableName.ToUpperInvariant() == tmpJT.Name.ToUpperInvariant();
                                    bool addCondition2 = schemaNameIsMatched && String.IsNullOrEmpty(tableAlias) && parTableName.ToUpperInvariant() == tmpJT.Name.ToUpperInvariant();
                                    var tmpDSA = Utility.GetDataSourceAlias(tmpJT);
                                    bool addCondition3 = tmpDSA != null && parTableName.ToUpperInvariant() == tmpDSA.ToUpperInvariant();
                                    bool addCondition4 = !string.IsNullOrEmpty(tmpTable.Alias) && parTableName.ToUpperInvariant() == tmpTable.Alias.ToUpperInvariant();
                                    if (addCondition1 || addCondition2 || addCondition3 || addCondition4)
                                    {
                                        tables.Add(tmpTable);
                                        if (addCondition1)
                                        {
                                            aliases.Add(tableAliases[i]);
                                        }
                                        else
                                        {
                                            aliases.Add("");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without a table part, every joined table is a candidate in join
                                // order, so the first table with a column of that name wins.
                                for(int i = 0; i < joinedTables.Count; i++)
                                {
                                    tables.Add(joinedTables[i]);
                                    aliases.Add("");
                                }
                            }

                            bool fieldIsFound = false;

                            for (int i = 0; i < (tables.Count); i++)
                            {
                                JoinedTable jt = tables[i];
                                foreach (var col in jt.DbTable.Columns.AllValues)
                                {
                                    if (col.Name.ToUpperInvariant() == parColumnName.ToUpperInvariant())
                                    {
                                        string newFieldName;
                                        // The name is qualified by the numbered alias, else by the
                                        // join's alias, and otherwise the column's own SQL name is
                                        // used.
                                        if (!string.IsNullOrEmpty(aliases[i]))
                                        {
                                            newFieldName = driver.StringToSqlName(aliases[i]) + "." + driver.StringToSqlName(col.NameForSqlQuery);
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(jt.Alias))
                                            {
                                                //jt contains normal alias (or define automaticaly);
                                                newFieldName = driver.StringToSqlName(jt.Alias) + "." + driver.StringToSqlName(col.NameForSqlQuery);
                                            }
                                            else
                                            {
                                                //jt without any alias
                                                newFieldName = col.SqlName;
                                            }
                                        }
                                        if (str.StartsWith("DISTINCT "))
                                        {
                                            newFieldName = "DISTINCT " + newFieldName;
                                        }
                                        // Adding to both maps throws on a duplicate key, for
                                        // example when two different references resolve to the
                                        // same SQL name.
                                        fieldSystemNames.Add(fieldName, newFieldName);
                                        fieldsFullNames.Add(newFieldName, col.FullName);
                                        fieldIsFound = true;
                                        break;
                                    }
                                }
                                if (fieldIsFound)
                                {
                                    break;
                                }
                            }
                                    
                            // Type names such as INT, where a column was expected, are mapped to
                            // themselves.
                            if (!fieldIsFound && IsParsedFieldAFunction(parColumnName))
                            {
                                fieldIsFound = true;
                                fieldSystemNames.Add(parColumnName, parColumnName);
                                fieldsFullNames.Add(parColumnName, parColumnName);
                            }

                            if (!fieldIsFound)
                            {
                                throw new ExpressionParserException(String.Format("Unknown field \"{0}\" at expression: \"{1}\"", fieldName, resString));
                            }
                        }
                    }

                    // A reference whose resolved SQL name matches a hidden column, ignoring case,
                    // is rejected.
                    if (AdHocSettings.HiddenColumns != null && AdHocSettings.HiddenColumns.Length > 0)
                    {
                        foreach (string hiddenField in AdHocSettings.HiddenColumns)
                        {
                            foreach (var item in fieldSystemNames)
                            {
                                if (item.Value.ToLowerInvariant() == hiddenField.ToLowerInvariant())
                                {
                                    throw new ExpressionParserException(String.Format("Field \"{0}\" not allowed at expression: \"{1}\"", item.Key, resString));
                                }
                            }
                        }
                    }

                    // With the maps passed in this order, references are looked up by SQL name and
                    // FieldsFromExpressions is keyed by the full column name.
                    resString = Field.ExpressionToString(expressionItems, fieldSystemNames, fieldsFullNames, this, false);
                }
            }
            // Stored in the cache for the requested command kind, even when nothing was parsed.
            this.SetFomattedCoefficientField(resString, grandTotalCommand);

            return grandTotalCommand ? this._formattedCoefficientGrandTotal : this._formattedCoefficient;
		}

        /// <summary>
        /// Writes only the cache slot for the given command kind, so the detail and grand-total
        /// renderings stay independent.
        /// </summary>
        private void SetFomattedCoefficientField(string value, bool grandTotalCommand)
        {
            if (grandTotalCommand)
            {
                this._formattedCoefficientGrandTotal = value;
                return;
            }
            this._formattedCoefficient = value;
        }

        /// <summary>
        /// Not persisted by serialization or WriteXml; it exists only for the lifetime of this
        /// instance.
        /// </summary>
        internal bool DescriptionCanBeAdjusted
        {
            get
            {
                return _descriptionCanBeAdjusted;
            }
            set
            {
                _descriptionCanBeAdjusted = value;
            }
        }

		/// <summary>
		/// Detail-command form; reading it can trigger a parse and replace FieldsFromExpressions.
		/// </summary>
		internal string FormattedCoefficient
		{
			get
			{
				return this.GetFormattedCoefficient(false);
			}
		}

        /// <summary>
        /// Renders SubtotalExpression by replacing references to other fields' descriptions with
        /// their SQL alias names. Descriptions come from ParentReport and the context's current
        /// report, or from ParentReportForGetSQL only if those gave none, and the first field with
        /// a given description wins. With no known fields, the cached value is returned unchanged.
        /// </summary>
        internal string ProcessedSubtotalExpression
        {
            get
            {
                // Null or empty is returned as it is, without parsing.
                if (string.IsNullOrEmpty(SubtotalExpression))
                {
                    return SubtotalExpression;
                }

                string resString = SubtotalExpression.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");

                IList<SqlItem> expressionItems = ParseExpression(resString, false);

                ICollection<string> fieldsInExpression = GetAllItemByType(expressionItems, SqlItemType.Field);

                IDictionary<string, string> fieldSystemNames = new Dictionary<string, string>();
                // Keys are upper-cased descriptions, including any @group suffix, matching the
                // upper-cased names that ExpressionToString looks up.
                if (this.ParentReport != null)
                {
                    foreach (Field field in this.ParentReport.Fields)
                    {
                        string fieldName = field.Description.ToUpperInvariant();
                        if (!fieldSystemNames.ContainsKey(fieldName))
                        {
                            fieldSystemNames.Add(fieldName, field.DescriptionAsSqlNameBySafetyDescription);
                        }
                    }
                }
                if (AdHocContext.CustomReportSetContainer != null && AdHocContext.CustomReportSetContainer.CurrentReport != null)
                {
                    foreach (Field field in AdHocContext.CustomReportSetContainer.CurrentReport.Fields)
                    {
                        string fieldName = field.Description.ToUpperInvariant();
                        if (!fieldSystemNames.ContainsKey(fieldName))
                        {
                            fieldSystemNames.Add(fieldName, field.DescriptionAsSqlNameBySafetyDescription);
                        }
                    }
                }
                // The fallback report is used only when neither of the other sources supplied any
                // field.
                if (fieldSystemNames.Count == 0 && this.ParentReportForGetSQL != null)
                {
                    foreach (Field field in this.ParentReportForGetSQL.Fields)
                    {
                        string fieldName = field.Description.ToUpperInvariant();
                        if (!fieldSystemNames.ContainsKey(fieldName))
                        {
                            fieldSystemNames.Add(fieldName, field.DescriptionAsSqlNameBySafetyDescription);
                        }
                    }
                }

                if (fieldSystemNames.Count > 0)
                {
                    foreach (string str in fieldsInExpression)
                    {
                        // Type names are accepted and mapped to themselves rather than treated as
                        // field references.
                        if (IsParsedFieldAFunction(str))
                        {
                            fieldSystemNames.Add(str, str);
                        }
                        else
                        {
                            // Matching ignores case, since parsed names are upper-cased.
                            bool fieldFound = false;
                            foreach (var key in fieldSystemNames.Keys)
                            {
                                if (String.Equals(key, str, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    fieldFound = true;
                                    break;
                                }
                            }

                            if (!fieldFound)
                            {
                                throw new ExpressionParserException(String.Format("Unknown field \"{0}\" at expression: \"{1}\". Please make sure that Field with the \"{0}\" description is presented in the grid.", str, resString));
                            }
                        }
                    }
                    // Recording is switched off, so subtotal references are not collected into
                    // FieldsFromExpressions, and the same map serves both lookups.
                    this._processedSubtotalExpression = Field.ExpressionToString(expressionItems, fieldSystemNames, fieldSystemNames, this, true);
                }
                return this._processedSubtotalExpression;
            }
            set
            {
                // Clearing the cache makes the previous rendering unavailable until the next
                // successful render.
                this.SubtotalExpression = value;
                this._processedSubtotalExpression = string.Empty;
            }
        }

        [Obsolete("Use SubtotalFunctionKey")]
        public string SubtotalFunction
        {
            get
            {
                return SubtotalFunctionKey;
            }
            set
            {
                SubtotalFunctionKey = value;
            }
        }

        [Obsolete]
        public string DescriptionAsSqlName
        {
            get
            {
                return AdHocContext.Driver.StringToSqlName(this.Description);
            }
        }

        /// <summary>
        /// Compares the stored description, without the group suffix, to "label", ignoring case.
        /// </summary>
        [Obsolete]
		public bool IsLabel
		{
			get
			{
				return (this._description.ToLower() == "label");
			}
		}

        /// <summary>
        /// Derives an abbreviated description from ColumnName and can switch the column to a name
        /// with the "Abbreviation" suffix, which rebinds it. The width is 10 pixels per description
        /// character plus 10 with abData or 50 without, so 3 characters with abData give 40 pixels.
        /// </summary>
        [Obsolete]
		public void Abbreviate(bool abCol, bool abData)
		{
			string oldtn = this.ColumnName;
			if (abCol)
			{
                this.Description = Utility.RegexReplace("[a-z]", oldtn, "", false);
                this.Definition = Utility.Humanize(this.AggregateFunctionKey, oldtn);
			}
			if (abData)
			{
                this.ColumnName = this.ColumnName + "Abbreviation";
			}
			int mul = abData ? 10 : 50;
            this.Width = Unit.Pixel(10 * (this.Description == null ? 0 : this.Description.Length) + mul);
		}

        [Obsolete]
		public Field(string cn, string d, Unit w)
			: this(cn, d)
		{
            this.Width = w;
		}

        [Obsolete]
		public Field(string cn, Unit w)
			: this(cn)
		{
            this.Width = w;
		}

        /// <summary>
        /// Does not chain to the parameterless constructor, so the alignment defaults are not
        /// applied before reading.
        /// </summary>
        [Obsolete]
		public Field(System.Xml.XmlReader reader)
		{
            this.ReadXml(reader, new ReportListAuxData());
		}

        /// <summary>
        /// Stores the name without binding and without defaults.
        /// </summary>
        [Obsolete]
		public Field(string newName, bool onlyForAFS360)
		{
			this._columnName = newName;
		}
        #endregion

        #region Descrialization
		/// <summary>
		/// Write XML representation of this field.
		/// </summary>
		/// <returns></returns>
		public string WriteXml()
		{
			// Serialises the Selection element to an indented string, one tab per level.
			string xml = "";
			using (System.IO.StringWriter sw = new System.IO.StringWriter())
			{
				using (XmlTextWriter xmlOut = new XmlTextWriter(sw))
				{
					xmlOut.Formatting = Formatting.Indented;
					xmlOut.Indentation = 1;
					xmlOut.IndentChar = '\t';
					this.WriteXml(xmlOut);
				}
				xml = sw.ToString();
			}
			return xml;
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			WriteXml(writer, true);
		}

		/// <summary>
		/// With writeGUID false the GUID attribute is omitted, so a field read back gets a new
		/// identifier on first access.
		/// </summary>
		internal void WriteXml(System.Xml.XmlWriter writer, bool writeGUID)
		{
			writer.WriteStartElement("Selection");
			WriteXmlInternal(writer, writeGUID);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes every setting as an attribute of the current element; optional values are skipped
		/// at their defaults, and ReadXml reads the same attribute names.
		/// </summary>
		internal void WriteXmlInternal(System.Xml.XmlWriter writer, bool writeGUID)
		{
			writer.WriteAttributeString("ColumnName", this.ColumnName);
			writer.WriteAttributeString("ColumnSql", this.ColumnSql);
			// The stored description is written without the @group suffix; ColumnGroup has its own
			// attribute.
			writer.WriteAttributeString("Description",  this.ClearDescription);
			writer.WriteAttributeString("Definition", this.Definition);
			writer.WriteAttributeString("FormatString",  this.FormatString);
			if (DrillDownStyle != string.Empty)
				writer.WriteAttributeString("DrillDownStyle", this.DrillDownStyle);
			writer.WriteAttributeString("GroupBy", this.GroupBy.ToString());
			writer.WriteAttributeString("OrderType", this.OrderType.ToString());
			writer.WriteAttributeString("WidthSettedManually", this.WidthSettedManually.ToString());
			writer.WriteAttributeString("Width", this.Width.ToString());
			writer.WriteAttributeString("Separator", this.Separator.ToString());
			writer.WriteAttributeString("Visible", this.Visible.ToString());
			writer.WriteAttributeString("Gradient", this.Gradient.ToString());
			writer.WriteAttributeString("InsertZeroValues", this.InsertZeroValues.ToString());
			writer.WriteAttributeString("AggregateFunction", this.AggregateFunctionKey);
			writer.WriteAttributeString("Justification", this.Justification.ToString());
			writer.WriteAttributeString("LabelJustification", this.LabelJustification.ToString());
			writer.WriteAttributeString("Master", this.Master.ToString());
			writer.WriteAttributeString("GaugeValuesInCurrencyFormat", this.GaugeValuesInCurrencyFormat.ToString());
			writer.WriteAttributeString("Operator", this.Operator.ToString());
            writer.WriteAttributeString("AliasTable", this.AliasTable);
			writer.WriteAttributeString("ShouldBeFormatted", this.ShouldBeFormatted.ToString());
			// A {0:C2} target report is cleared on this object before writing; ReadXml turns the
			// same value into GaugeValuesInCurrencyFormat.
			if (_targetReport == "{0:C2}")
				_targetReport = "";
			// The web-name conversion is applied here from the stored value, as the TargetReport
			// getter does.
			writer.WriteAttributeString("TargetReport", AdHocSettings.UseReportID ? Utility.ReportNameToWebName(this._targetReport) : this._targetReport);
			writer.WriteAttributeString("GaugeTargetReport", this.GaugeTargetReport);
			writer.WriteAttributeString("GaugeTargetEffect", this.GaugeTargetEffect);
			writer.WriteAttributeString("Url", this.Url);
			writer.WriteAttributeString("SubtotalTitle", this.SubtotalTitle);
			writer.WriteAttributeString("ValueString", this.ValueString);
			writer.WriteAttributeString("SubtotalFunction", this.SubtotalFunctionKey);
			writer.WriteAttributeString("SubtotalExpression", this.SubtotalExpression);
			if (GaugeMin != Double.MinValue)
				writer.WriteAttributeString("GaugeMin", Convert.ToString(GaugeMin));
			if (GaugeMax != Double.MaxValue)
				writer.WriteAttributeString("GaugeMax", Convert.ToString(GaugeMax));
			if (GaugeStyle != null && GaugeStyle.Trim() != "")
				writer.WriteAttributeString("GaugeStyle", GaugeStyle);
			writer.WriteAttributeString("IsItalic", IsItalic.ToString());
			writer.WriteAttributeString("IsBold", IsBold.ToString());
			if (TextHighlight != null) 
				writer.WriteAttributeString("TextHighlight", this.TextHighlight.HighlightDescription);
			if (GaugeColor != null) 
				writer.WriteAttributeString("GaugeColor", this.GaugeColor.HighlightDescription);
			if (this.Highlight != null)
				writer.WriteAttributeString("Highlight", this.Highlight.HighlightDescription);
			writer.WriteAttributeString("IsMultilineHeader", IsMultilineHeader.ToString());
            // The raw coefficient text is written, not the rendered SQL.
            writer.WriteAttributeString("Coefficient", _coefficient);
            writer.WriteAttributeString("ExpressionType", _expressionType);
            writer.WriteAttributeString("GroupByExpression", GroupByExpression.ToString());
			if (ValueRanges != null)
				writer.WriteAttributeString("ValueRanges", this.ValueRanges.RangeValueDescription);
			writer.WriteAttributeString("ColumnGroup", this._columnGroup);
			if (!string.IsNullOrEmpty(this._calcDescription))
				writer.WriteAttributeString("CalcDescription", this._calcDescription);
			if (!string.IsNullOrEmpty(this._calcFieldId))
				writer.WriteAttributeString("CalcFieldId", this._calcFieldId);
			writer.WriteAttributeString("PageBreak", PageBreak.ToString());
			if (writeGUID)
				writer.WriteAttributeString("GUID", GUID);
		}
        #endregion

        #region Initialization

        /// <summary>
        /// Fill all fields of the field object using data from reader
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Uses a fresh ReportListAuxData for binding and setting lookups.
            ReadXml(reader, new ReportListAuxData());
        }
        
        internal void ReadXml(string xml, ReportListAuxData auxData)
        {
            // The string is parsed with the toolkit's secured reader settings.
            this.ReadXml(XmlReader.Create(new System.IO.StringReader(xml), XmlToolkit.GetSecuredXmlReaderSettings), auxData);
        }

        /// <summary>
        /// Fill all fields of the field object using data from reader
        /// </summary>
        /// <param name="reader"></param>
        internal void ReadXml(System.Xml.XmlReader reader, ReportListAuxData auxData)
        {
			// Accepts a reader positioned on a Selection or ExtraColumn start element, or one node
			// before it; anything else throws. Some attributes depend on others read earlier, such
			// as DrillDownStyle derived from FormatString and the currency flag derived from
			// TargetReport.
			if (!reader.IsStartElement("Selection") && !reader.IsStartElement("ExtraColumn"))
				reader.Read();
			if (!reader.IsStartElement("Selection") && !reader.IsStartElement("ExtraColumn"))
				throw new System.Exception(ManagedResources.Instance["InvalidXMLStructure"]);
            // The stored column name passes through the archive converters before binding, and
            // auxData decides whether binding happens.
            SetColumnName(ReportArchiveConverter.ConvertColumnName(ReportArchiveConverter.ConvertFusionColumnName(reader.GetAttribute("ColumnName"), auxData)), auxData);
            this.Description = reader.GetAttribute("Description");
            this.ColumnSql = reader.GetAttribute("ColumnSql");
            this.Definition = reader.GetAttribute("Definition");
            this.FormatString = reader.GetAttribute("FormatString");
            this.DrillDownStyle = reader.GetAttribute("DrillDownStyle");
            // The conversion happens at load when auxData's UseReportID setting is on.
            this._targetReport = auxData.Setting_UseReportID ? Utility.ReportNameToWebName(reader.GetAttribute("TargetReport")) : reader.GetAttribute("TargetReport");  //targetReport is weblink
            this.GaugeTargetReport = reader.GetAttribute("GaugeTargetReport");
            this.GaugeTargetEffect = reader.GetAttribute("GaugeTargetEffect");
            // A FormatString that names a known drill-down style is moved to DrillDownStyle, and
            // the format is reset to {0}.
            if (auxData.Setting_DrillDownStyle.Get(this.FormatString) != null)
            {
                this.DrillDownStyle = this.FormatString;
                this.FormatString = "{0}";
                this.IsOldDrilDown = true;
            }
            this.GroupBy = Utility.GetBool(reader.GetAttribute("GroupBy"));
            // OrderType is read directly when present; otherwise the OrderBy and OrderByDesc flags
            // map to ASC or DESC, with ASC checked first.
            var orderType = reader.GetAttribute("OrderType");
            if (!string.IsNullOrEmpty(orderType))
            {
                this.OrderType = (OrderType)Enum.Parse(typeof(OrderType), orderType);
            }
            else
            {
                if (Utility.GetBool(reader.GetAttribute("OrderBy")))
                {
                    this.OrderType = OrderType.ASC;
                }
                else if (Utility.GetBool(reader.GetAttribute("OrderByDesc")))
                {
                    this.OrderType = OrderType.DESC;
                }
            }
			var widthSettedManually = reader.GetAttribute("WidthSettedManually");
			if (!string.IsNullOrEmpty(widthSettedManually))
			{
				this.WidthSettedManually = bool.Parse(widthSettedManually);
			}
			// SetWidth is used directly so that loading does not mark the width as manual.
			this.SetWidth(Unit.Parse(reader.GetAttribute("Width")));
			// Visible is required: bool.Parse throws when the attribute is missing.
			this.Visible = bool.Parse(reader.GetAttribute("Visible"));
			bool sep;
			if (bool.TryParse(reader.GetAttribute("Separator"), out sep))
				this.Separator = sep;
			var gradient = reader.GetAttribute("Gradient");
			// A missing Gradient attribute reads as false.
			this.Gradient = !string.IsNullOrEmpty(gradient) && bool.Parse(gradient);
            this.AliasTable = reader.GetAttribute("AliasTable");
			this.ValueString = reader.GetAttribute("ValueString");
			var aggregateFunction = reader.GetAttribute("AggregateFunction");
			if (!string.IsNullOrEmpty(aggregateFunction))
			{ // escaping of older saved characters and conversion old value in newer settings
				// Keys stored with $ combine GROUP with a driver date expression. The day, month,
				// year and month-name forms map to their own keys, and any other $ form leaves the
				// key unchanged.
				if (aggregateFunction.IndexOf('$') != -1)
				{ 
					if (aggregateFunction == (string)(BaseFunctionKey)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDatePartExpression("day", null))
						this.AggregateFunctionKey = (string)(BaseFunctionKey)StandardAggregateFunctionKey.GROUP_BY_DAY;
					else if (aggregateFunction == (string)(BaseFunctionKey)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDatePartExpression("month", null))
						this.AggregateFunctionKey = (string)(BaseFunctionKey)StandardAggregateFunctionKey.GROUP_BY_MONTH;
					else if (aggregateFunction == (string)(BaseFunctionKey)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDatePartExpression("year", null))
						this.AggregateFunctionKey = (string)(BaseFunctionKey)StandardAggregateFunctionKey.GROUP_BY_YEAR;
					else if (aggregateFunction == (string)(BaseFunctionKey)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDateNameExpression("month", null))
						this.AggregateFunctionKey = (string)(BaseFunctionKey)StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME;
				}
				else
					this.AggregateFunctionKey = aggregateFunction;
			}
			var justification = reader.GetAttribute("Justification");
			if (!string.IsNullOrEmpty(justification))
				this.Justification = (HorizontalAlign)Enum.Parse(typeof(HorizontalAlign), justification);
			var labelJustification = reader.GetAttribute("LabelJustification");
			if (!string.IsNullOrEmpty(labelJustification))
				this.LabelJustification = (HorizontalAlign)Enum.Parse(typeof(HorizontalAlign), labelJustification);
			string master = reader.GetAttribute("Master");
			if (!string.IsNullOrEmpty(master))
				this.Master = bool.Parse(master);
			var gaugeValuesInCurrencyFormat = reader.GetAttribute("GaugeValuesInCurrencyFormat");
			if (!string.IsNullOrEmpty(gaugeValuesInCurrencyFormat))
				this.GaugeValuesInCurrencyFormat = bool.Parse(gaugeValuesInCurrencyFormat);
			var operator1 = reader.GetAttribute("Operator");
			if (!string.IsNullOrEmpty(operator1))
				this.Operator = (FieldOperator)Enum.Parse(typeof(FieldOperator), operator1);
			this.ShouldBeFormatted = Utility.GetBool(reader.GetAttribute("ShouldBeFormatted"), true);
			this.Url = reader.GetAttribute("Url");
			this.SubtotalTitle = reader.GetAttribute("SubtotalTitle");
            this.SubtotalFunctionKey = reader.GetAttribute("SubtotalFunction");
            if (string.IsNullOrEmpty(this.SubtotalFunctionKey))
            {
                this.SubtotalFunctionKey = (string)(BaseFunctionKey)StandardAggregateFunctionKey.NONE;
            }
			// A missing subtotal expression is stored as an empty string rather than null.
			this.SubtotalExpression = reader.GetAttribute("SubtotalExpression") ?? "";
			string gaugeMin = reader.GetAttribute("GaugeMin");
			if (!string.IsNullOrEmpty(gaugeMin))
			{
				// Gauge bounds that cannot be parsed are ignored, which leaves the unset marker in
				// place.
				try
				{
					this.GaugeMin = Convert.ToDouble(gaugeMin);
				}
				catch (System.Exception)
				{ }
			}
			string gaugeMax = reader.GetAttribute("GaugeMax");
			if (!string.IsNullOrEmpty(gaugeMax))
			{
				try
				{
					this.GaugeMax = Convert.ToDouble(gaugeMax);
				}
				catch (System.Exception)
				{ }
			}
			this.GaugeStyle = reader.GetAttribute("GaugeStyle");
			var isItalic = reader.GetAttribute("IsItalic");
			if (!string.IsNullOrEmpty(isItalic))
				this.IsItalic = bool.Parse(isItalic);
			var isBold = reader.GetAttribute("IsBold");
			if (!string.IsNullOrEmpty(isBold))
				this.IsBold = bool.Parse(isBold);
			var textHighlight = reader.GetAttribute("TextHighlight");
			if (!string.IsNullOrEmpty(textHighlight))
				this.TextHighlight = new FieldHighlightInfo(textHighlight);
			string gaugeColor = reader.GetAttribute("GaugeColor");
			if (!string.IsNullOrEmpty(gaugeColor))
				this.GaugeColor = new FieldHighlightInfo(gaugeColor);
			textHighlight = reader.GetAttribute("Highlight");
			if (!string.IsNullOrEmpty(textHighlight))
				this.Highlight = new FieldHighlightInfo(textHighlight);
			this.IsMultilineHeader = Utility.GetBool(reader.GetAttribute("IsMultilineHeader"), false);
            // The field is written directly, so the rendered coefficient caches are not cleared
            // here.
            this._coefficient = reader.GetAttribute("Coefficient");
            this.GroupByExpression = Utility.GetBool(reader.GetAttribute("GroupByExpression"), false);
            // A missing ExpressionType becomes "...", and the setter also stores Other as None.
            this.ExpressionType = reader.GetAttribute("ExpressionType")??"...";
			var valueRanges = reader.GetAttribute("ValueRanges");
			if (!string.IsNullOrEmpty(valueRanges))
				this.ValueRanges = new FieldRangeValueInfo(valueRanges);
			// The currency flag is derived from the target report value, which WriteXml clears on
			// save.
			if (this._targetReport == "{0:C2}")
				this.GaugeValuesInCurrencyFormat = true;
			// Optional text attributes keep their empty defaults when absent.
			var columnGruop = reader.GetAttribute("ColumnGroup");
			if (!string.IsNullOrEmpty(columnGruop))
				this._columnGroup = columnGruop;
			var calcDescription = reader.GetAttribute("CalcDescription");
			if (!string.IsNullOrEmpty(calcDescription))
				this._calcDescription = calcDescription;
			var calcFieldId = reader.GetAttribute("CalcFieldId");
			if (!string.IsNullOrEmpty(calcFieldId))
				this._calcFieldId = calcFieldId;
			var pageBreak = reader.GetAttribute("PageBreak");
			if (!String.IsNullOrEmpty(pageBreak))
				this.PageBreak = bool.Parse(pageBreak);
			// A stored GUID replaces the lazily generated one; when it is absent, a new one is
			// made on first access.
			var guid = reader.GetAttribute("GUID");
			if (!String.IsNullOrEmpty(guid))
				this.GUID = guid;
			// Moves the reader past the whole element, so the caller continues at the next
			// sibling.
			reader.Skip();
		}
        #endregion

        #region Implementation of IXmlSerializable

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			// No schema is provided.
			return null;
		}

        /// <summary>
        /// Fill all fields of the field object using data from specified XML string
        /// </summary>
        /// <param name="xml"></param>
        public void ReadXml(string xml)
        {
            ReadXml(xml, new ReportListAuxData());
        }
        #endregion

		public object Clone()
		{
			// Shallow copy: the AdditionalFields array, the highlight objects, the bound column
			// and the parent references are shared with the original, while value fields are
			// copied.
			return this.MemberwiseClone();
		}

        /// <summary>
        /// Returns field's column name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the raw ColumnName, which can be null for a field built from a column
            // object.
            return this.ColumnName;
        }
	}
}
