/*
 * Models one join of an ad hoc query (joined table, alias, join type, left condition column, right
 * table and column, extra constraints), binds those names to schema objects, round-trips them
 * through XML and renders the JOIN clause. Each name setter goes through a Set* method that stores
 * the raw string and then, unless binding is skipped, resolves it against the schema and checks
 * the settings for views only and visible data sources. Binding problems are registered on the aux
 * data rather than thrown. The Db* getters bind lazily whenever their cached object is null.
 * GetSQL builds the join text through GetSQLInternal, then places hidden filters and table-related
 * filters either into the ON clause or into the caller's filter collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Serializable representation of the one Join of the QueryInfo.
	/// Due to XmlWriting limitations has destructured readable/writable object with custom IXmlSerializable implementation.
	/// THIS OBJECT IS NOT DATABASE INDEPENDENT.
	/// Use the DatabaseDriver classes to read values into this object.
	/// </summary>
	[Serializable]
	public class JoinedTable : IXmlSerializableEx, IXmlSerializable
	{
		/// <summary>
		/// Written to and read from XML as "True"/"False"; when true, GetSQLInternal adds no
		/// automatic schema constraints to the ON clause.
		/// </summary>
		internal bool IsBasedOnAdvancedConstraint = false;

		// Table Alias
		private string alias;
		public string Alias
		{
			// Null is reported as empty, so WriteXml never writes a null attribute, and the
			// IsNullOrEmpty checks elsewhere treat an unset alias and an empty alias alike.
			get { return alias ?? ""; }
			set { this.alias = value; }
		}
		internal string AliasWithSeparatorOrEmpty
		{
			// Uses the same "*" separator that SetTableName cuts off, e.g. alias "o" yields "*o",
			// and no alias yields "".
			get { return string.IsNullOrEmpty(this.Alias) ? "" : "*" + this.Alias; }
		}

		private string rightAlias;
		public string RightAlias
		{
			get { return rightAlias ?? ""; }
			set { this.rightAlias = value; }
		}

        /// <summary>
        /// Used for set alias from the property grid in the AdhocAdmin
        /// </summary>
        [NonSerialized]
        private string newAliasToBeSet;
        internal string NewAliasToBeSet
        {
            get { return newAliasToBeSet ?? ""; }
            set { this.newAliasToBeSet = value; }
        }

		/// <summary>
		/// Not serialized, so it is false after deserialization; GetSQL appends a collation only
		/// when this is true and a condition column is a string column of a stored procedure.
		/// </summary>
		[NonSerialized]
		internal bool EnableJoinCollation = false;

		/// <summary>
		///	Gets Joined table DB Object.
		///	Used internaly by Fusion Processing.
		/// </summary>
		[NonSerialized]
		private Database.Table _dbTable = null;
		public Database.Table DbTable
		{
			get
			{
                // Binding uses a fresh aux data object; if the lookup fails, _dbTable stays null
                // and every later read of DbTable tries the lookup again.
                if (_dbTable == null)
                {
                    this.SetTableName(this.TableName, new ReportListAuxData());
                }
				return _dbTable;
			}
		}

		/// <summary>
		/// Stores the raw name before any check, so TableName keeps the given value even when
		/// binding fails. Checks run in order: schema table, temporary table fallback, missing
		/// table, virtual bypass, views only, visible list. The method returns at the first one
		/// that decides the outcome.
		/// </summary>
		private void SetTableName(string newTableName, ReportListAuxData auxData)
		{
			_tableName = newTableName;
			// Leaves _dbTable as it was, and a name carrying an alias suffix is kept unstripped.
			if (auxData.SkipSchemaBinding)
			{
				return;
			}

			// Cuts an alias suffix off the stored name, e.g. "dbo.Orders*o" becomes "dbo.Orders",
			// and that trimmed value is what TableName then returns.
			if (_tableName.Contains("*"))
				_tableName = _tableName.Substring(0, _tableName.IndexOf('*'));

            // The lookup runs inside the schema's table read lock, which the using block releases
            // afterwards.
            using (auxData.DatabaseSchema.ReadLockTables)
            {
                _dbTable = auxData.DatabaseSchema.Tables[_tableName];
            }
            if (_dbTable == null)
			{
				// A temporary table found here is accepted without the views-only or visible-list
				// checks. When the request flag LoadReportsForVdsInjection is set, the method also
				// returns with no failure registered, even though no table was found.
				_dbTable = auxData.Driver.GetTemporaryTableByName(_tableName);
				if (_dbTable != null || Toolkits.RequestToolkit.PickExistingOrDefault<bool>("LoadReportsForVdsInjection"))
					return;
			}

			if (_dbTable == null)
			{
				// The failure is recorded on auxData instead of thrown, so the raw name is kept
				// and the caller decides what to do with the error.
				auxData.RegisterSchemaBindingFailure(
					new Teltera.Web.UI.ElementNotAllowedException(auxData.Text_AccessToIsNotAllowed, _tableName, auxData.Text_Table));
				return;
			}
			// allow all virtual data sources if auto-generate setting is on
			if (this._dbTable.Virtual && AdHocSettings.ShowAllVirtualDatasources)
			{
				// Virtual tables skip the views-only and visible-list checks while
				// ShowAllVirtualDatasources is on.
				return;
			}

			// handle views only setting
			if (auxData.Setting_ViewsOnly && _dbTable.Type == Database.TableType.StoredProcedure)
			{
				// This check must come before the general views-only check below, which would also
				// reject a stored procedure but with the generic not-allowed error.
				auxData.RegisterSchemaBindingFailure(
					new Exception("Stored procedure selected, while only views are allowed"));
				return;
			}

			if (auxData.Setting_ViewsOnly && _dbTable.Type != Database.TableType.View)
			{
				auxData.RegisterSchemaBindingFailure(
					new Teltera.Web.UI.ElementNotAllowedException(auxData.Text_AccessToIsNotAllowed, _tableName, auxData.Text_Table));
				return;
			}

			// A null or empty visible list means no restriction, so any bound table passes.
			if (auxData.Setting_VisibleDataSourcesLower == null || auxData.Setting_VisibleDataSourcesLower.Length == 0)
			{
				return;
			}

			// The visible names are copied into a set, and ContainsTableName is given the table's
			// schema, name and full name to match against it.
			var dataSources = new HashSet<string>();
			foreach(var item in auxData.Setting_VisibleDataSourcesLower)
			{
				dataSources.Add(item);
			}

			if (Teltera.AdHoc.Toolkits.DatabaseToolkit.ContainsTableName(dataSources, _dbTable.Schema, _dbTable.Name, _dbTable.FullName))
			{
				return;
			}

			// Reached only when the visible list is non-empty and none of the table's names
			// matched.
			auxData.RegisterSchemaBindingFailure(
				new Teltera.Web.UI.ElementNotAllowedException(auxData.Text_AccessToIsNotAllowed, _tableName, auxData.Text_Table));
		}


		// TableName
		private string _tableName;
		public string TableName
		{
			get { return _tableName; }
			set
			{
				// Every assignment rebinds with a fresh aux data object.
				SetTableName(value, new ReportListAuxData());
			}
		}


		// JoinType
		public JoinType JoinType;


		/// <summary>
		///	Gets join left condition column DB object.
		///	Used internaly in Fusion processing.
		/// </summary>
		[NonSerialized]
		private Database.Column _dbLeftConditionColumn = null;
		public Database.Column DbLeftConditionColumn
		{
			get
			{
                // Lazy binding as in DbTable; a null or empty column name leaves the result null.
                if (_dbLeftConditionColumn == null)
                {
                    this.SetLeftConditionColumn(this._leftConditionColumn, new ReportListAuxData());
                }
				return _dbLeftConditionColumn;
			}
		}

		/// <summary>
		/// Unlike the table setters, a column is only looked up, with no views-only or visibility
		/// check. An empty name clears the cached column.
		/// </summary>
		private void SetLeftConditionColumn(string newLeftConditionColumn, ReportListAuxData auxData)
		{
			this._leftConditionColumn = newLeftConditionColumn;
			if (auxData.SkipSchemaBinding)
			{
				return;
			}

			// The column is looked up directly in the schema by the stored name, without the
			// joined table's name.
			_dbLeftConditionColumn = !String.IsNullOrEmpty(_leftConditionColumn) ? auxData.DatabaseSchema.FindColumn(_leftConditionColumn) : null;
		}

		// LeftConditionColumn
		private string _leftConditionColumn;
		public string LeftConditionColumn
		{
			get { return _leftConditionColumn; }
			set
			{
				SetLeftConditionColumn(value, new ReportListAuxData());
			}
		}


		/// <summary>
		///	Gets join right condition table DB object.
		///	Used internaly in Fusion processing.
		/// </summary>
		[NonSerialized]
		private Database.Table _dbRightConditionTable = null;
		public Database.Table DbRightConditionTable
		{
			get
			{
                if (_dbRightConditionTable == null)
                {
                    // Retries binding on each read while the cached right table is null.
                    this.SetRightConditionTable(this.RightConditionTable, new ReportListAuxData());
                }
				return _dbRightConditionTable;
			}
		}

		/// <summary>
		/// Follows SetTableName, except that it has no "*" stripping, no temporary-table fallback
		/// and no separate stored-procedure message. Its not-allowed errors are also built without
		/// the access text.
		/// </summary>
		private void SetRightConditionTable(string newRightConditionTable, ReportListAuxData auxData)
		{
			this._rightConditionTable = newRightConditionTable;
			if (auxData.SkipSchemaBinding)
			{
				return;
			}

			if (!string.IsNullOrEmpty(_rightConditionTable))
			{
                using (auxData.DatabaseSchema.ReadLockTables)
                {
                    _dbRightConditionTable = auxData.DatabaseSchema.Tables[_rightConditionTable];
                }
				// Under views only, a stored procedure as the right table gets the same error as
				// any other non-view.
				if (_dbRightConditionTable == null)
				{
					auxData.RegisterSchemaBindingFailure(
						new Teltera.Web.UI.ElementNotAllowedException(_rightConditionTable, auxData.Text_Table));
					return;
				}

				// allow all virtual data sources if auto-generate setting is on
				if (this._dbRightConditionTable.Virtual && AdHocSettings.ShowAllVirtualDatasources)
				{
					return;
				}

				if (auxData.Setting_ViewsOnly && _dbRightConditionTable.Type != Database.TableType.View)
				{
					auxData.RegisterSchemaBindingFailure(
						new Teltera.Web.UI.ElementNotAllowedException(_rightConditionTable, auxData.Text_Table));
					return;
				}

				// A null or empty visible list allows any bound right table.
				if (auxData.Setting_VisibleDataSourcesLower == null || auxData.Setting_VisibleDataSourcesLower.Length == 0)
				{
					return;
				}

				var dataSources = new HashSet<string>();
				foreach (var item in auxData.Setting_VisibleDataSourcesLower)
				{
					dataSources.Add(item);
				}

				if (Teltera.AdHoc.Toolkits.DatabaseToolkit.ContainsTableName(dataSources, _dbRightConditionTable.Schema, _dbRightConditionTable.Name, _dbRightConditionTable.FullName))
				{
					return;
				}

				auxData.RegisterSchemaBindingFailure(
					new Teltera.Web.UI.ElementNotAllowedException(_rightConditionTable, auxData.Text_Table));
				return;

			}
			else
			{
				// An empty right table name clears any earlier binding, which SetTableName does
				// not do for the main table.
				_dbRightConditionTable = null;
			}
		}

		// RightConditionTable
		private string _rightConditionTable;
		public string RightConditionTable
		{
			get { return _rightConditionTable; }
			set
			{
				SetRightConditionTable(value, new ReportListAuxData());
			}
		}

		/// <summary>
		///	Gets join right condition column DB object.
		///	Used internaly in Fusion processing.
		/// </summary>
		[NonSerialized]
		private Database.Column _dbRightConditionColumn = null;
		public Database.Column DbRightConditionColumn
		{
			get
			{
                if (_dbRightConditionColumn == null)
                {
                    // Lazy binding; null stays null while the column name is empty or not found.
                    this.SetRightConditionColumn(this._rightConditionColumn, new ReportListAuxData());
                }
				return _dbRightConditionColumn;
			}
		}

		private void SetRightConditionColumn(string newRightConditionColumn, ReportListAuxData auxData)
		{
			this._rightConditionColumn = newRightConditionColumn;
			if (auxData.SkipSchemaBinding)
			{
				return;
			}

			// An empty name gives null here, and GetSQLInternal then either derives the join
			// condition or cannot build one.
			_dbRightConditionColumn = !String.IsNullOrEmpty(_rightConditionColumn) ? auxData.DatabaseSchema.FindColumn(_rightConditionColumn) : null;
		}

		// RightConditionColumn
		private string _rightConditionColumn;
		public string RightConditionColumn
		{
			get { return _rightConditionColumn; }
			set
			{
				SetRightConditionColumn(value, new ReportListAuxData());
			}
		}

		/// <summary>
		/// Additional constraint flag, to control the visibility of it on UI.
		/// </summary>
		internal bool IsAdditionalConstraint { get; set; }

		/// <summary>
		/// The operator for the additional constraints.
		/// DEFAULT AND.
		/// Only AND or OR are applicable.
		/// </summary>
		internal ConditionOperator Operator
		{
			get; set;
		}

		/// <summary>
		/// Remains null until the first constraint is added, so WriteXml and GetSQLInternal both
		/// check for null before iterating.
		/// </summary>
		public List<Database.Constraint> AdditionalConstraints { get; set; }

		/// <summary>
		/// Both names are resolved through the schema, and a constraint is added only when both
		/// columns are found; otherwise the call does nothing. Duplicate detection uses
		/// List.Contains, so it depends on the Constraint type's equality.
		/// </summary>
		private void AddAdditionalConstraint(string leftColumn, string rightColumn, ConditionOperator oper, ReportListAuxData auxData)
		{
			if (AdditionalConstraints == null)
			{
				AdditionalConstraints = new List<Database.Constraint>();
			}

			Database.Column primaryColumn = !String.IsNullOrEmpty(leftColumn) ? auxData.DatabaseSchema.FindColumn(leftColumn) : null;
			Database.Column foreignColumn = !String.IsNullOrEmpty(rightColumn) ? auxData.DatabaseSchema.FindColumn(rightColumn) : null;
			if (primaryColumn != null && foreignColumn != null)
			{
				var constraint = new Database.Constraint(primaryColumn, foreignColumn);
                constraint.Operator = oper;

                if (!AdditionalConstraints.Contains(constraint))
                {
                    AdditionalConstraints.Add(constraint);
                }
			}
		}
		
		/// <summary>
		/// Public entry point that binds with a fresh aux data object.
		/// </summary>
		public void AddAdditionalConstraint(string leftColumn, string rightColumn, ConditionOperator oper)
		{
			AddAdditionalConstraint(leftColumn, rightColumn, oper, new ReportListAuxData());
		}


		/// <summary>
		/// IXmlSerializableEx interface implementation.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}
		/// <summary>
		/// Writes into a string with tab indentation, one tab per level. Close flushes the writer
		/// before the buffer is read.
		/// </summary>
		public string WriteXml()
		{
			System.IO.StringWriter sw = new System.IO.StringWriter();
			System.Xml.XmlWriter writer = new System.Xml.XmlTextWriter(sw);
			((System.Xml.XmlTextWriter)writer).Formatting = System.Xml.Formatting.Indented;
			((System.Xml.XmlTextWriter)writer).Indentation = 1;
			((System.Xml.XmlTextWriter)writer).IndentChar = '\t';
			this.WriteXml(writer);
			writer.Close();
			return sw.ToString();
		}
		public void WriteXml(XmlWriter writer)
		{
			// Attributes hold the stored raw names. ReadXml converts them again, so names written
			// here must be ones the converters accept.
			writer.WriteStartElement("JoinedTable");

			writer.WriteAttributeString("Name", this.TableName);
			writer.WriteAttributeString("Alias", this.Alias);
			writer.WriteAttributeString("RightAlias", this.RightAlias);
			writer.WriteAttributeString("JoinType", this.JoinType.ToString());
			writer.WriteAttributeString("LeftConditionColumn", this.LeftConditionColumn);
			writer.WriteAttributeString("RightConditionTable", this.RightConditionTable);
			writer.WriteAttributeString("RightConditionColumn", this.RightConditionColumn);
			// bool.ToString gives "True" or "False", matching the exact comparison in ReadXml.
			writer.WriteAttributeString("IsBasedOnAdvancedConstraint", this.IsBasedOnAdvancedConstraint.ToString());

			if (this.AdditionalConstraints != null)
			{
				foreach (var constraint in this.AdditionalConstraints)
				{
					writer.WriteStartElement("AdditionalConstraint");
					// Columns are written by full name, and the operator by enum name, which
					// ReadXml parses back with Enum.Parse.
					writer.WriteAttributeString("PrimaryColumn", constraint.PrimaryColumn.FullName);
					writer.WriteAttributeString("ForeignColumn", constraint.ForeignColumn.FullName);
					writer.WriteAttributeString("IsStrictDirection", constraint.IsStrictDirection.ToString());
					writer.WriteAttributeString("Operator", constraint.Operator.ToString());
					writer.WriteEndElement();
				}

			}
			writer.WriteEndElement();
		}
		internal void ReadXml(string xml, ReportListAuxData auxData)
		{
			// Wraps the string in a reader built with the toolkit's secured reader settings.
			this.ReadXml(System.Xml.XmlReader.Create(new System.IO.StringReader(xml), Toolkits.XmlToolkit.GetSecuredXmlReaderSettings), auxData);
		}
        /// <summary>
        /// Latest version of ReportListAuxData
        /// </summary>
		public void ReadXml(string xml)
		{
            this.ReadXml(xml, new ReportListAuxData());
		}

		internal void ReadXml(System.Xml.XmlReader reader, ReportListAuxData auxData)
		{
			// Allows the reader to sit one node before the element, e.g. on whitespace, by reading
			// once. If the element still isn't there, the XML is rejected.
			if (!reader.IsStartElement("JoinedTable"))
				reader.Read();

			if (!reader.IsStartElement("JoinedTable"))
				throw new Exception(ManagedResources.Instance["InvalidXMLStructure"]);

			// The table name must be set first, because the left column and the additional
			// constraints are converted relative to TableName.
			this.SetTableName(
				AdHoc.ReportArchiveConverter.ConvertTableName(
				AdHoc.ReportArchiveConverter.ConvertFusionTableName(reader.GetAttribute("Name"), auxData)), auxData);

			this.Alias = reader.GetAttribute("Alias");

			// A missing RightAlias attribute becomes empty.
			var rightAlias = (reader.GetAttribute("RightAlias") ?? "");
			this.RightAlias = rightAlias;

			// Throws if JoinType is missing or is not a member name of the enum.
			this.JoinType =
				(JoinType)Enum.Parse(typeof(JoinType), reader.GetAttribute("JoinType"));

			SetLeftConditionColumn(
				AdHoc.ReportArchiveConverter.ConvertColumnName(
					AdHoc.ReportArchiveConverter.ConvertFusionColumnName(reader.GetAttribute("LeftConditionColumn"), this.TableName, auxData),
					this.TableName), auxData);

			// The right table must be bound before the right column, which is converted relative
			// to RightConditionTable.
			SetRightConditionTable(
				AdHoc.ReportArchiveConverter.ConvertTableName(
					AdHoc.ReportArchiveConverter.ConvertFusionTableName(reader.GetAttribute("RightConditionTable"), auxData)), auxData);
			
			SetRightConditionColumn(
				AdHoc.ReportArchiveConverter.ConvertColumnName(
					AdHoc.ReportArchiveConverter.ConvertFusionColumnName(reader.GetAttribute("RightConditionColumn"), this.RightConditionTable, auxData),
					this.RightConditionTable), auxData);

			// Only the exact text "True" sets the flag; a missing attribute or any other text
			// leaves it false.
			this.IsBasedOnAdvancedConstraint = (reader.GetAttribute("IsBasedOnAdvancedConstraint") == "True");

			if (reader.IsEmptyElement)
			{
				// For an empty element, ReadStartElement consumes the whole element, so no end tag
				// is read.
				reader.ReadStartElement();
			}
			else
			{
				reader.ReadStartElement();  //<JoinedTable ...>
				// Skips whitespace between the start tag and the first child so that
				// IsStartElement can see it.
				Teltera.AdHoc.Utility.ReadWhitespaceXmlElement(reader);

				// Reads consecutive AdditionalConstraint children; the first other node ends the
				// loop, and ReadEndElement then expects the JoinedTable end tag.
				while (reader.IsStartElement("AdditionalConstraint"))
				{
					// The primary column is converted against the joined table, and the foreign
					// column below against the right condition table.
					var primaryColumn =
						AdHoc.ReportArchiveConverter.ConvertColumnName(
							AdHoc.ReportArchiveConverter.ConvertFusionColumnName(reader.GetAttribute("PrimaryColumn"), this.TableName, auxData),
							this.TableName);

					var foreignColumn =
						AdHoc.ReportArchiveConverter.ConvertColumnName(
							AdHoc.ReportArchiveConverter.ConvertFusionColumnName(reader.GetAttribute("ForeignColumn"), this.RightConditionTable, auxData),
							this.RightConditionTable);

                    var operatorStr = reader.GetAttribute("Operator");

                    // Older XML with no Operator attribute reads as AND.
                    var oper = ConditionOperator.AND;
                    if (!string.IsNullOrEmpty(operatorStr))
                    {
                        oper = (ConditionOperator)Enum.Parse(typeof(ConditionOperator), operatorStr);
                    }

					// Constraints whose names convert to empty are dropped, and
					// AddAdditionalConstraint drops any whose columns aren't found.
					if (!string.IsNullOrEmpty(primaryColumn) && !string.IsNullOrEmpty(foreignColumn))
					{
						this.AddAdditionalConstraint(primaryColumn, foreignColumn, oper, auxData);
					}

					Teltera.AdHoc.Utility.ReadWhitespaceXmlElement(reader);

					// Moves past the current constraint element onto the next sibling.
					reader.Skip();	//<AdditionalConstraint .../>
				}

				reader.ReadEndElement();    //</JoinedTable>
			}
		}
        /// <summary>
        /// Latest version of ReportListAuxData
        /// </summary>
	    public void ReadXml(System.Xml.XmlReader reader)
		{
            this.ReadXml(reader, new ReportListAuxData());
		}


		/// <summary>
		/// Same as the full overload with automatic schema conditions turned off.
		/// </summary>
		public string GetSQL(JoinedTable lastJoin, bool firstTime, ICollection<string> previusTables, ICollection<Filter> filters, FilterCollection tableRelatedFilters, bool reportSetHasFilterLogic)
		{
			return this.GetSQL(lastJoin, firstTime, previusTables, filters, tableRelatedFilters, reportSetHasFilterLogic, false);
		}

		/// <summary>
		/// Builds the bare join text first, then adds an optional collation. It then adds hidden
		/// filters and moves matching table-related filters, in that order, which matters because
		/// both decide between " ON " and " AND " from the text built so far.
		/// </summary>
		public string GetSQL(JoinedTable lastJoin, bool firstTime, ICollection<string> previusTables, ICollection<Filter> filters, FilterCollection tableRelatedFilters, bool reportSetHasFilterLogic, bool useAutoConditions)
		{
			string rtn = this.GetSQLInternal(lastJoin, firstTime, previusTables, useAutoConditions);

			if (((this.DbLeftConditionColumn != null && this.DbLeftConditionColumn.Table.Type == Database.TableType.StoredProcedure && Utility.GetSqlTypeGroup(this.DbLeftConditionColumn.SqlType) == Database.SqlTypeGroup.String) ||
				(this.DbRightConditionColumn != null && this.DbRightConditionColumn.Table.Type == Database.TableType.StoredProcedure && Utility.GetSqlTypeGroup(this.DbRightConditionColumn.SqlType) == Database.SqlTypeGroup.String)) &&
				this.EnableJoinCollation)
			{
				rtn += " COLLATE database_default";
			}

			// True when the join text has no ON clause yet, e.g. for the first table (lastJoin
			// null) or a CROSS JOIN.
			bool onSkipped = !rtn.Contains(" ON ");
			if (this.DbTable != null && this.DbTable.Columns != null)
			{
				// For every hidden-filter key, each column of the joined table that matches it
				// produces a hidden filter scoped to this join's alias.
				foreach (string key in AdHocSettings.HiddenFilters.Keys)
				{
					foreach (Database.Column column in this.DbTable.Columns.AllValues)
					{
						if (Utility.ColumnMatchesColumnName(column, key))
						{
							var newFilter = new Filter(column);
							newFilter.Hidden = true;
							if (!string.IsNullOrEmpty(this.Alias))
							{
								newFilter.AliasTable = this.Alias;
							}
                            newFilter.Operator = OperatorTypes.Equals;
							// An array value becomes an IN filter carrying the array in Values;
							// any other value becomes an equality filter.
							newFilter.Operator = (AdHocSettings.HiddenFilters[key] is Array) ? OperatorTypes.In : OperatorTypes.Equals;
							newFilter.Value = AdHocSettings.HiddenFilters[key];
							newFilter.Values = AdHocSettings.HiddenFilters[key] as Array;

							// In a left outer join, when the right table also has a column of the
							// same name, the filter also accepts blanks.
							if (this.DbRightConditionTable != null && this.DbRightConditionTable.Columns[column.Name] != null &&
								this.JoinType == JoinType.LEFT_OUTER)
							{
								newFilter.OrIsBlank = true;
							}

							if (AdHocSettings.StrictANSIOuterJoin &&
								this.JoinType == JoinType.LEFT_OUTER)
							{
								// With strict ANSI outer joins, a left outer join's filter goes
								// into the ON clause unless this is the first table with an empty
								// previusTables and no ON yet. The first piece opens " ON ", and
								// later pieces are joined with " AND ", e.g. "… ON a=b" plus "x=1"
								// becomes "… ON a=b AND x=1".
								if (!firstTime || !onSkipped || (previusTables != null && previusTables.Count > 0))
								{
									if (filters != null)
									{
										string filterSql;
										System.Collections.IList parameters;
										newFilter.GenerateSQL(true, null, false, out filterSql, out parameters);
										if (onSkipped)
										{
											onSkipped = false;
											rtn += " ON ";
										}
										else
										{
											if (!string.IsNullOrEmpty(filterSql))
											{
												rtn += " AND ";
											}
										}
										rtn += filterSql;
										// A filter placed in the ON clause is not also added to
										// the caller's filters.
										continue;
									}
								}
							}

							filters.Add(newFilter);
						}
					}
				}

				// Only for a left outer join after the first table, and only when neither the
				// table-related filters nor the report set use filter logic, are this table's
				// filters moved next to the join.
				if (lastJoin != null &&
					this.JoinType == JoinType.LEFT_OUTER &&
					string.IsNullOrEmpty(tableRelatedFilters.FilterLogicValue) &&
					!reportSetHasFilterLogic)
				{
					var usedFilters = new List<Filter>();
					foreach (var filter in tableRelatedFilters)
					{
						if (filter.DbColumn != null &&
							filter.DbColumn.Table.FullName == this.DbTable.FullName)
						{
							// A filter belongs to this join when both aliases are empty or when
							// they are equal.
							if ((string.IsNullOrEmpty(filter.AliasTable) && string.IsNullOrEmpty(this.Alias)) ||
								filter.AliasTable == this.Alias)
							{
								if (AdHocSettings.StrictANSIOuterJoin)
								{
									if (!firstTime || !onSkipped || (previusTables != null && previusTables.Count > 0))
									{
										string filterSql;
										System.Collections.IList parameters;

										filter.GenerateSQL(true, null, false, out filterSql, out parameters);
										if (onSkipped)
										{
											onSkipped = false;
											rtn += " ON ";
										}
										else
										{
											if (!string.IsNullOrEmpty(filterSql))
											{
												rtn += " AND ";
											}
										}
										rtn += filterSql;
									}
									else
									{
										// The filter is passed through WriteXml and ReadXml into a
										// new Filter instance before it is added to the caller's
										// filters.
										var filterXml = filter.WriteXml();
										var newFilter = new Filter();
										newFilter.ReadXml(filterXml);
										filters.Add(newFilter);
									}

								}
								else
								{
									var filterXml = filter.WriteXml();
									var newFilter = new Filter();
									newFilter.ReadXml(filterXml);
									filters.Add(newFilter);
								}
								usedFilters.Add(filter);
							}
						}
					}
					// Removal is done after the loop rather than inside the foreach over the same
					// collection.
					foreach (var f in usedFilters)
					{
						//Removing this filter from the table related collection to avoid use it again on this report.
						tableRelatedFilters.Remove(f);
					}
				}
			}
			return rtn;
		}

		/// <summary>
		/// For the first table (lastJoin null), returns only the data source name, an optional
		/// alias and the NOLOCK text. Otherwise returns "&lt;JOIN kind&gt; &lt;table&gt; [alias]
		/// [nolock]", followed by an ON clause for every type except CROSS JOIN.
		/// </summary>
		internal string GetSQLInternal(JoinedTable lastJoin, bool firstTime, ICollection<string> previusTables, bool useAutoConditions)
		{
			var driver = AdHocContext.Driver;

			//add (NOLOCK) to the table being accessed.
			string noLock = AdHocSettings.UseNoLock ? driver.GetNoLockSql() : "";
			if (lastJoin == null)
			{
				return driver.GetDataSourceJoinName(this.DbTable) +
					(string.IsNullOrEmpty(this.Alias) ? "" : " " + driver.AsForTables + " " + driver.StringToSqlName(this.Alias)) + noLock;
			}

			var schema = driver.DatabaseSchema;

			// "..." marks an unselected table or column and is rejected. A CROSS JOIN needs only
			// its table name.
			if (this.TableName == "..." ||
				(this.JoinType != JoinType.CROSS_JOIN && (this.LeftConditionColumn == "..." || this.RightConditionTable == "..." || this.RightConditionColumn == "...")))
				throw new FormatException(ManagedResources.Instance["InvalidJOINTableOrColumnName"]);

			var rtn = new StringBuilder();

			// DOMAIN is emitted as LEFT OUTER JOIN, and its difference shows only in the condition
			// template below.
			if (this.JoinType == JoinType.INNER)
				rtn.Append("INNER JOIN");
			else if (this.JoinType == JoinType.LEFT_OUTER || this.JoinType == JoinType.DOMAIN)
				rtn.Append("LEFT OUTER JOIN");
			else if (this.JoinType == JoinType.RIGHT_OUTER)
				rtn.Append("RIGHT OUTER JOIN");
			else if (this.JoinType == JoinType.FULL_OUTER)
				rtn.Append("FULL OUTER JOIN");
			else if (this.JoinType == JoinType.CROSS_JOIN)
				rtn.Append("CROSS JOIN");

			rtn.AppendFormat(" {0}", driver.GetDataSourceJoinName(this.DbTable));
			if (!string.IsNullOrEmpty(this.Alias))
				rtn.AppendFormat(" {1} {0}", driver.StringToSqlName(this.Alias), driver.AsForTables);
			rtn.Append(noLock);

			// The doubled braces survive the first Format as {0} and {1}, e.g. domain function "F"
			// gives "F({0})=F({1})", while other joins use "{0}={1}".
			var conditionTemplate = (this.JoinType == JoinType.DOMAIN) ? string.Format("{0}({{0}})={0}({{1}})", driver.GetDomainFunction()) : "{0}={1}";
			var onConditionTemplate = string.Format(" ON {0}", conditionTemplate);
			var andConditionTemplate = string.Format(" AND {0}", conditionTemplate);
			var orConditionTemplate = string.Format(" OR {0}", conditionTemplate);

			if (this.JoinType != JoinType.CROSS_JOIN)
			{
                // When previusTables is given and a condition column is unbound, the condition is
                // derived instead. Join hints come first, then schema constraints between the
                // previous table and this one, then columns with identical names. Two candidates
                // across those searches, or none, throw the cannot-be-joined error.
                if (previusTables != null)
                {
                    if (this.DbLeftConditionColumn == null || this.DbRightConditionColumn == null)
                    {
                        //during additional constraints processing inside Advanced Constraints editor
                        //there is a place where will try to reach the Related Constraints and make automatic
                        //both columns. It is not correct.
                        foreach (var hint in AdHocSettings.JoinHints)
                        {
                            // A hint matches by stored name or by bound table name. Its SQL is
                            // used as written, and the method returns without additional
                            // constraints.
                            if ((hint.LeftTable == lastJoin.TableName || hint.LeftTable == lastJoin.DbTable.Name) &&
                                (hint.RightTable == this.TableName || hint.RightTable == this.DbTable.Name))
                            {
                                rtn.AppendFormat(" ON {0}", hint.ConditionSql);
                                return rtn.ToString();
                            }
                        }

                        Database.Constraint constraint = null;
                        using (schema.ReadLockConstraints)
                        {
                            foreach (var c2 in schema.Constraints)  //try find constraint by foreign-primary keys
                            {
                                if ((lastJoin.DbTable.Columns.Contains(c2.ForeignColumn) && this.DbTable.Columns.Contains(c2.PrimaryColumn)) ||
                                    (this.DbTable.Columns.Contains(c2.ForeignColumn) && lastJoin.DbTable.Columns.Contains(c2.PrimaryColumn)))
                                {
                                    if (constraint != null) throw new InvalidOperationException(ManagedResources.Instance["TheseDataSourcesCannotBeJoined"]);
                                    constraint = c2;
                                }
                            }
                        }
                        foreach (var firstColumn in lastJoin.DbTable.Columns.AllValues)    //try find constraint by equals column names
                        {
                            foreach (var secondColumn in this.DbTable.Columns.AllValues)
                            {
                                if (firstColumn.Name == secondColumn.Name)
                                {
                                    if (constraint != null) throw new InvalidOperationException(ManagedResources.Instance["TheseDataSourcesCannotBeJoined"]);
                                    constraint = new Database.Constraint(firstColumn, secondColumn);
                                }
                            }
                        }
                        if (constraint == null) throw new InvalidOperationException(ManagedResources.Instance["TheseDataSourcesCannotBeJoined"]);

                        // A derived condition uses the columns' plain SQL names, without Alias or
                        // RightAlias.
                        rtn.AppendFormat(onConditionTemplate, constraint.PrimaryColumn.SqlName, constraint.ForeignColumn.SqlName);

                        return rtn.ToString();
                    }
                }

				//check types
				if (!driver.IsJoinAllowable(this.DbLeftConditionColumn.SqlType, this.DbRightConditionColumn.SqlType))
					throw new Exception(ManagedResources.Instance["JoinFieldsMustBeOfSimilarType"]);

				// Both condition columns must be bound by now, since the type check and these
				// lines dereference them. The left column is qualified with this join's Alias, and
				// the right column with RightAlias.
				string leftSqlName = this.DbLeftConditionColumn.SqlName;
				if (!string.IsNullOrEmpty(this.Alias))
				{
					leftSqlName = (driver.StringToSqlName(this.Alias) + "." + driver.StringToSqlName(this.DbLeftConditionColumn.NameForSqlQuery));
				}

				string rightSqlName = this.DbRightConditionColumn.SqlName;
				if (!string.IsNullOrEmpty(this.RightAlias))
				{
					rightSqlName = (driver.StringToSqlName(this.RightAlias) + "." + driver.StringToSqlName(this.DbRightConditionColumn.NameForSqlQuery));
				}

				// With TrimTimeInJoins on, two DateTime columns are both wrapped in the driver's
				// date-part expression so that only the dates are compared.
				if (this.DbLeftConditionColumn.SqlType == Database.SqlType.DateTime && this.DbRightConditionColumn.SqlType == Database.SqlType.DateTime &&
					AdHocSettings.TrimTimeInJoins)
				{
					var format = driver.GetDatePartExpression("date", null);
					leftSqlName = string.Format(format, leftSqlName);
					rightSqlName = string.Format(format, rightSqlName);
				}

				var addedConstraints = new HashSet<string>();

				// Pair keys use a separator character so that different splits of the same
				// concatenated text, e.g. "ab"+"c" and "a"+"bc", stay distinct.
				addedConstraints.Add(leftSqlName + "\u0007" + rightSqlName);
				rtn.AppendFormat(onConditionTemplate, leftSqlName, rightSqlName);

				// Automatic schema constraints are added only when requested, when the join was
				// not built from an advanced constraint, and when report sets do not predefine
				// constraints.
				if (useAutoConditions && !this.IsBasedOnAdvancedConstraint && !AdHocSettings.PredefineConstraintsInReportSet)
				{
					var autoConstraints = new List<string>();
					// These keys have no separator, and both orders are checked below, so a
					// constraint that repeats an existing pair in reverse is not added again.
					autoConstraints.Add(leftSqlName+rightSqlName);
					using (schema.ReadLockConstraints)
					{
						foreach (var constraint in schema.Constraints)
						{
							var pColumn = constraint.PrimaryColumn.SqlName;
							var fColumn = constraint.ForeignColumn.SqlName;
							if (this.DbLeftConditionColumn != null && this.DbRightConditionColumn != null)
							{
								// Alias qualification is applied only to the constraint that links
								// the same two condition columns, in either direction. Every other
								// constraint keeps its plain SQL names.
								if (constraint.PrimaryColumn.FullName == this.DbLeftConditionColumn.FullName &&
									constraint.ForeignColumn.FullName == this.DbRightConditionColumn.FullName)
								{
									if (!string.IsNullOrEmpty(this.Alias) &&
										constraint.PrimaryColumn.Table.SqlName == this.DbTable.SqlName)
									{
										pColumn = driver.StringToSqlName(this.Alias) + "."+ driver.StringToSqlName(constraint.PrimaryColumn.Name);
									}
									if (!string.IsNullOrEmpty(this.RightAlias) &&
										constraint.ForeignColumn.Table.SqlName == this.DbRightConditionTable.SqlName)
									{
										fColumn = driver.StringToSqlName(this.RightAlias) + "."+ driver.StringToSqlName(constraint.ForeignColumn.Name);
									}
								}
								else if (constraint.PrimaryColumn.FullName == this.DbRightConditionColumn.FullName &&
									constraint.ForeignColumn.FullName == this.DbLeftConditionColumn.FullName)
								{
									if (!string.IsNullOrEmpty(this.Alias) &&
										constraint.ForeignColumn.Table.SqlName == this.DbTable.SqlName)
									{
										fColumn = driver.StringToSqlName(this.Alias) + "."+ driver.StringToSqlName(constraint.ForeignColumn.Name);
									}
									if (!string.IsNullOrEmpty(this.RightAlias) &&
										constraint.PrimaryColumn.Table.SqlName == this.DbRightConditionTable.SqlName)
									{
										pColumn = driver.StringToSqlName(this.RightAlias) + "."+ driver.StringToSqlName(constraint.PrimaryColumn.Name);
									}
								}
							}
							// NeedAddConstraint decides whether the constraint relates these
							// tables, and the two key sets prevent repeats before it is appended
							// with AND.
							if (NeedAddConstraint(constraint, previusTables) &&
								!autoConstraints.Contains(pColumn + fColumn) &&
									!autoConstraints.Contains(fColumn + pColumn))
							{
								autoConstraints.Add(pColumn + fColumn);
								if (addedConstraints.Add(pColumn + "\u0007" + fColumn))
								{
									rtn.AppendFormat(andConditionTemplate, pColumn, fColumn);
								}
							}
						}
					}
				}

				// Additional constraints are always qualified with Alias and RightAlias when those
				// are set, trimmed like the main pair, and skipped if already added. No
				// parentheses are written, so SQL evaluates AND before OR: "ON a=b OR c=d AND e=f"
				// means a=b OR (c=d AND e=f).
				if (this.AdditionalConstraints != null && this.AdditionalConstraints.Count > 0)
				{
					foreach (var constraint in this.AdditionalConstraints)
					{
						var pColumn = constraint.PrimaryColumn.SqlName;
						if (!string.IsNullOrEmpty(this.Alias))
						{
							pColumn = driver.StringToSqlName(this.Alias) + "." + driver.StringToSqlName(constraint.PrimaryColumn.Name);
						}
						var fColumn = constraint.ForeignColumn.SqlName;
						if (!string.IsNullOrEmpty(this.RightAlias))
						{
							fColumn = driver.StringToSqlName(this.RightAlias) + "." + driver.StringToSqlName(constraint.ForeignColumn.Name);
						}

						if (constraint.PrimaryColumn.SqlType == Database.SqlType.DateTime && 
							constraint.ForeignColumn.SqlType == Database.SqlType.DateTime &&
							AdHocSettings.TrimTimeInJoins)
						{
							var format = driver.GetDatePartExpression("date", null);
							pColumn = string.Format(format, pColumn);
							fColumn = string.Format(format, fColumn);
						}

						if (!addedConstraints.Contains(pColumn + "\u0007" + fColumn))
						{
							addedConstraints.Add(pColumn + "\u0007" + fColumn);
							rtn.AppendFormat((constraint.Operator == ConditionOperator.OR) ? orConditionTemplate : andConditionTemplate, pColumn, fColumn);
						}
					}
				}
			}

			return rtn.ToString();
		}

		/// <summary>
		/// Returns false for the exact main condition pair. It returns true when the constraint
		/// runs from the left column's table to the right column's table, or from a table in
		/// previusTables into the left column's table. INNER joins also accept each of those in the
		/// reverse direction.
		/// </summary>
		private bool NeedAddConstraint(Database.Constraint constraint, ICollection<string> previusTables)
		{
			// unnecessarily add the same null-constraint
			if (constraint.PrimaryColumn.SqlName == this.DbLeftConditionColumn.SqlName &&
				constraint.ForeignColumn.SqlName == this.DbRightConditionColumn.SqlName)
			{
				return false;
			}

			// define if constraint is referring to left and right tables
			bool contraintCorrect = (constraint.PrimaryColumn.Table.SqlName == this.DbLeftConditionColumn.Table.SqlName &&
				constraint.ForeignColumn.Table.SqlName == this.DbRightConditionColumn.Table.SqlName) ||
				(this.JoinType == JoinType.INNER && constraint.PrimaryColumn.Table.SqlName == this.DbRightConditionColumn.Table.SqlName &&
				constraint.ForeignColumn.Table.SqlName == this.DbLeftConditionColumn.Table.SqlName);

			// define if constraint refers to table, which was joined earlier
			bool constraintCorrectWithPrevios = (constraint.ForeignColumn.Table.SqlName == this.DbLeftConditionColumn.Table.SqlName &&
				previusTables.Contains(constraint.PrimaryColumn.Table.FullName)) ||
				(this.JoinType == JoinType.INNER && constraint.PrimaryColumn.Table.SqlName == this.DbLeftConditionColumn.Table.SqlName &&
				previusTables.Contains(constraint.ForeignColumn.Table.FullName));

			// Example: for INNER, a constraint with its primary key on the right table and its
			// foreign key on the left table is accepted, while for LEFT_OUTER it is accepted only
			// if that primary table is in previusTables.
			return contraintCorrect || constraintCorrectWithPrevios;
		}
	}
}
