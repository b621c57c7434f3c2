/*
 * Holds a list of Filter objects plus a filter-logic string, and turns them into one SQL condition
 * with an optional parameter list. GenerateSQL joins the visible filters with AND/OR, or
 * substitutes them into a FilterParser format string, and then appends the hidden filters as a
 * separate clause ANDed onto that result. FilterLogicValue is returned adjusted so that its
 * highest filter number matches the count of visible filters. ReadXml and WriteXml round-trip a
 * Criterias element that carries a FilterLogicValue attribute and Criteria children.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Teltera.AdHoc.Toolkits;
using System;
using System.IO;
using System.Data.Common;
using Teltera.AdHoc.Database;

// ReSharper disable RedundantStringFormatCall
// ReSharper disable InconsistentNaming

namespace Teltera.AdHoc
{
	/// <summary>
	/// Collection of filters
	/// </summary>
	[Serializable]
	public class FilterCollection : List<Filter>, IXmlSerializableEx, IXmlSerializable, ICloneable
	{
		/// <summary>
		/// Set by ReadXml when a Criteria element throws ElementNotAllowedException and is skipped;
		/// Clone copies it.
		/// </summary>
		private bool _hasErrors;

		/// <summary>
		/// Returns the adjusted logic string, but logs the error and falls back to the raw stored
		/// value if the adjustment throws.
		/// </summary>
		internal string FilterLogicValueSafe
		{
			get
			{
				try
				{
					return FilterLogicValue;
				}
				catch (Exception ex)
				{
					Log.WriteError("Failed to parse FilterLogicValue=" + (_filterLogicValue ?? "NULL"), ex);
					return _filterLogicValue;
				}
			}
		}

		/// <summary>
		/// A string showing the relationship between the filters.
		/// </summary>
		public string FilterLogicValue
		{
			get
			{
				string stillCorrect = _filterLogicValue;

				// The last entry of allNumbers is taken as the highest filter number in the
				// expression.
				var parser = new FilterParser(_filterLogicValue, false);
				if (parser.allNumbers.Count > 0)
				{
					int maxnumber = (int)parser.allNumbers[parser.allNumbers.Count - 1];
					if (maxnumber < VisibleFiltersCount)
					{
						// Appends one AND term per missing filter, e.g. "1 AND 2" with 4 visible
						// filters becomes "1 AND 2 AND 3 AND 4".
						for (int i = maxnumber; i < VisibleFiltersCount; i++)
						{
							stillCorrect += string.Format(" AND {0}", i + 1);
						}
					}
					else if (maxnumber > VisibleFiltersCount)
					{
						// Strips trailing "AND n" terms one per surplus filter, e.g. "1 AND 2 AND
						// 3" with 2 visible filters becomes "1 AND 2"; if any needed term is not a
						// plain AND followed only by digits and spaces, the string is left
						// unchanged.
						int need_to_remove = maxnumber - VisibleFiltersCount;
						string stillCorrect_1 = stillCorrect.Trim();

						bool bSuccess = false;
						for (int i = 0; i < need_to_remove; i++)
						{
							if (stillCorrect_1.Length <= 0)
							{
								break;
							}
							int lastAndIndex = stillCorrect_1.ToLower().LastIndexOf("and");
							if (lastAndIndex < 0)
							{
								break;
							}

							bool correctAnd = true;
							for (int k = lastAndIndex + 3; k < stillCorrect_1.Length; k++)
							{
								if (stillCorrect_1[k] != ' ' && !char.IsDigit(stillCorrect_1[k]))
								{
									correctAnd = false;
									break;
								}
							}
							if (!correctAnd)
							{
								break;
							}

							stillCorrect_1 = stillCorrect_1.Substring(0, lastAndIndex).Trim();
							if (i == need_to_remove - 1)
							{
								bSuccess = true;
							}
						}

						if (bSuccess)
						{
							stillCorrect = stillCorrect_1;
						}
					}
				}

				return stillCorrect;
			}
			set
			{
				_filterLogicValue = value;
			}
		}

		/// <summary>
		/// Recounted on every call, so it always reflects the current Hidden flags.
		/// </summary>
		private int VisibleFiltersCount
		{
			get { return this.Where(f => !f.Hidden).Count(); }
		}

		/// <summary>
		/// Hidden filters are used only for filtering by security.
		/// Report records are hidden by security filters.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if filter is null.</exception>
		public void AddHidden(Filter filter)
		{
			if (filter == null)
			{
				throw new ArgumentNullException();
			}

			filter.Hidden = true;
			Add(filter);
		}

		internal void AddIfNew(Filter value)
		{
			// Skips the filter when one with the same Uid or a FiltersToolkit match is already
			// present.
			if (this.Any(f => f.Uid == value.Uid || Toolkits.FiltersToolkit.FiltersMatch(f, value)))
			{
				return;
			}

			Add(value);
		}

		/// <summary>
		/// Generates the SQL.
		/// </summary>
		/// <param name="includeParams">If true then include all Filter.Params otherwise param list must be add in all SQL functions so that filter value will be escaped.</param>
		/// <param name="where">if set to <c>true</c> [where].</param>
		/// <param name="sql">The SQL.</param>
		/// <param name="param">The param.</param>
		internal void GenerateSQL(bool includeParams, bool where, string formatString, bool useCalcFieldsByRef, out string sql, out IList param)
		{
			// When includeParams is true, param stays null; otherwise every generated filter
			// appends its parameters here in output order.
			param = includeParams ? null : new ArrayList();
			FilterParser formatParser = null;
			if (formatString != null && formatString.Trim() != "")
			{
				// With a non-blank format string, results are collected positionally in parts and
				// substituted by the parser rather than joined in filterLogic.
				formatParser = new FilterParser(formatString);
			}

			ArrayList parts = new ArrayList();
			bool wasNoneHiddenCriteria = false;
			bool shouldAddClosingParenthesis = false;
			List<Filter> hiddenFilters = this.Where(f => f.Hidden).ToList();
			List<Filter> notHiddenFilters = this.Where(f => !f.Hidden).ToList();

			var notHiddenFiltersCount = notHiddenFilters.Count;
			int trueFiltersCount = 0;
			var filterLogic = new StringBuilder();
			for (int i = 0; i < notHiddenFiltersCount; i++)
			{
				Filter currFilter = notHiddenFilters[i];
				var currentCalcField = currFilter.GetCalcField();

				// Filters that do not belong to this pass (chosen by the where flag and the calc
				// field's HasNoneAggregateFunction) or that have BlankSelectEquals become "1 = 1",
				// so part positions stay aligned with the format string's numbers.
				if (where && currentCalcField != null && !currentCalcField.HasNoneAggregateFunction ||
					!where && (currentCalcField == null || currentCalcField.HasNoneAggregateFunction) ||
					(string.IsNullOrEmpty(currFilter.CalcFieldId) && !where) || currFilter.BlankSelectEquals)
				{
					parts.Add("1 = 1");
					++trueFiltersCount;
					continue;
				}

				string sql_res;

				IList param_res;
				// The parameter name uses the index among visible filters, giving each filter
				// distinct names.
				currFilter.GenerateSQL(includeParams, "param" + i.ToString(), useCalcFieldsByRef, out sql_res, out param_res);
				if (!includeParams)
				{
					((ArrayList)param).AddRange(param_res);
				}

				if (!StringExtension.IsNullOrEmptyTrim(sql_res))
				{
					if (wasNoneHiddenCriteria)
					{
						// A filter in an open group is joined by OR when its column matches the
						// previous filter's column; an explicit Or flag always gives OR.
						var currentScope = i - 1 >= 0 && notHiddenFilters[i - 1].Column != currFilter.Column;
						if (currFilter.Or || shouldAddClosingParenthesis && !currentScope)
						{
							filterLogic.AppendFormat("OR");
						}
						else
						{
							filterLogic.AppendFormat("AND");
						}
					}

					if ((i + 1) < notHiddenFiltersCount)
					{
						var nextFilter = notHiddenFilters[i + 1];
						// With AutoOrForRepeatFilters, a run of filters on the same column (or the
						// same calc field object when where is false), alias table and parameter
						// is wrapped in parentheses; e.g. A=1, A=2, B=3 gives "( A=1 OR A=2 )AND
						// B=3".
						if (AdHocSettings.AutoOrForRepeatFilters && !shouldAddClosingParenthesis)
						{
							if ((where && nextFilter.Column == currFilter.Column && nextFilter.AliasTable == currFilter.AliasTable && nextFilter.Parameter == currFilter.Parameter) 
								|| (!where && ReferenceEquals(nextFilter.GetCalcField(), currentCalcField) && nextFilter.AliasTable == currFilter.AliasTable && nextFilter.Parameter == currFilter.Parameter))
							{
								shouldAddClosingParenthesis = true;
								filterLogic.Append("(");
							}
						}
					}
					filterLogic.AppendFormat(" {0} ", sql_res);

					if (formatParser != null)
					{
						parts.Add(sql_res);
					}
				}
				else
				{
					parts.Add("1 = 1");
					++trueFiltersCount;
				}

				if (!wasNoneHiddenCriteria && sql_res != null && sql_res.Trim() != "")
				{
					wasNoneHiddenCriteria = true;
				}

				// Closes the open group once the next filter is on a different column.
				if (!(sql_res != null && sql_res.Trim() != "" && (i + 1) < notHiddenFiltersCount && 
					shouldAddClosingParenthesis && notHiddenFilters[i + 1].Column != currFilter.Column))
					continue;

				filterLogic.Append(")");
				shouldAddClosingParenthesis = false;
			}
			// Closes a group that is still open after the last visible filter.
			if (shouldAddClosingParenthesis)
			{
				filterLogic.Append(")");
			}
		
			if (formatParser != null && parts.Count > 0)
			{
				// If every part was a "1 = 1" placeholder, no visible condition is produced.
				if (trueFiltersCount == parts.Count)
				{
					sql = "";
				}
				else {
					sql = formatParser.GetSQLString(parts.ToArray());
				}
			}
			else
			{
				sql = filterLogic.ToString();
			}

			// hidden filters

			if (hiddenFilters.Count == 0)
			{
				return;
			}

			string hsql = "";
			bool wasHiddenCriteria = false;
			Filter prevHFilter = null;
			// Runs one step past the end and handles the previous filter, so it can peek at the
			// current filter's Or flag; e.g. hidden H1, H2 (Or), H3 yields " ((H1) OR (H2)) AND
			// (H3)".
			for (int i = 0; i <= hiddenFilters.Count; i++)
			{
				// The previous filter is skipped when it has no Column in a where pass, has no
				// CalcFieldId in a non-where pass, or has BlankSelectEquals.
				if (prevHFilter != null &&
					!(prevHFilter.Column == null && where))
				{
					if (!string.IsNullOrEmpty(prevHFilter.CalcFieldId) || where)
					{
						if (!prevHFilter.BlankSelectEquals)
						{
							string sql_res;
							IList param_res;
							// The name joins the visible count and the hidden index, e.g. 3
							// visible filters and i = 2 give "param32".
							prevHFilter.GenerateSQL(includeParams, "param" + notHiddenFilters.Count.ToString() + i.ToString(), useCalcFieldsByRef, out sql_res, out param_res);
							if (!string.IsNullOrEmpty(sql_res))
							{
								bool closeHiddenGroup = false;
								// A following Or filter, or the end of the list while a group is
								// open, starts or continues a parenthesised OR group.
								if ((i < hiddenFilters.Count && hiddenFilters[i].Or) ||
									(i == hiddenFilters.Count && wasHiddenCriteria))
								{
									if (wasHiddenCriteria)
									{
										if (!string.IsNullOrEmpty(hsql))
										{
											hsql += " OR ";
										}
									}
									else
									{
										wasHiddenCriteria = true;
										if (!string.IsNullOrEmpty(hsql))
										{
											hsql += " AND ";
										}
										hsql += " (";
									}
								}
								else
								{
									// An open group whose next filter is not Or takes this filter
									// as its last OR term and is then closed.
									if (wasHiddenCriteria)
									{
										wasHiddenCriteria = false;
										closeHiddenGroup = true;
										hsql += " OR ";
									}
									else
									{
										if (!string.IsNullOrEmpty(hsql))
										{
											hsql += " AND ";
										}
									}
								}

								if (!includeParams)
								{
									((ArrayList)param).AddRange(param_res);
								}

								hsql += "(" + sql_res + ")";
								if (closeHiddenGroup)
								{
									hsql += ")";
								}
							}
						}
					}
				}
	
				if (i < hiddenFilters.Count)
				{
					prevHFilter = hiddenFilters[i];
				}
			}

			if (string.IsNullOrEmpty(hsql))
			{
				return;
			}

			// Closes an OR group that was still open when the loop reached the end.
			if (wasHiddenCriteria)
			{
				hsql += ")";
			}

			// The visible condition is parenthesised so the hidden clause is ANDed onto it as a
			// whole.
			if (!string.IsNullOrEmpty(sql))
			{
				sql = "(" + sql + ") AND ";
			}
			sql += hsql;
		}

		/// <summary>
		/// SQL string This is not escaped, so do not execute this!
		/// </summary>
		public string SQL
		{
			// Uses a where pass, inlines parameter values and uses no format string.
			get
			{
				string sql;
				IList param;
				GenerateSQL(true, true, null, false, out sql, out param);
				return sql;
			}
		}

		#region IXmlSerializableEx Members

		internal bool HasErrors
		{
			get { return _hasErrors; }
		}

		/// <summary>
		/// For XmlSerializer
		/// </summary>
		/// <returns></returns>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <exclude /> 
		internal void ReadXml(XmlReader reader, ReportListAuxData auxData)
		{
			// The list is emptied even when the reader is not on a Criterias element, and the
			// logic value is then left as it was.
			Clear();
			if (!reader.IsStartElement("Criterias"))
				return;

			_filterLogicValue = reader.GetAttribute("FilterLogicValue") ?? "";
			// An empty attribute falls back to FromPreviousVersion when that is set.
			if (string.IsNullOrEmpty(_filterLogicValue) && !string.IsNullOrEmpty(FromPreviousVersion)) _filterLogicValue = FromPreviousVersion;

			if (reader.IsEmptyElement)
			{
				// Move to next element
				reader.ReadStartElement();
				return;
			}
			reader.ReadStartElement(); // Criterias
			Utility.ReadWhitespaceXmlElement(reader);

			// Any exception other than ElementNotAllowedException stops the read and propagates.
			while (reader.IsStartElement("Criteria"))
			{
				try
				{
					Filter critera = new Filter();
					critera.
						ReadXml(reader, auxData);
					Add(critera);
				}
				catch (Teltera.Web.UI.ElementNotAllowedException)
				{
					reader.Skip();
					_hasErrors = true;
				}

				Utility.ReadWhitespaceXmlElement(reader);

				if (reader.NodeType == XmlNodeType.EndElement)
					reader.ReadEndElement();
			}
			if (reader.NodeType == XmlNodeType.EndElement)
				reader.ReadEndElement(); // Criterias
			Utility.ReadWhitespaceXmlElement(reader);
		}

		/// <exclude /> 
		public void ReadXml(XmlReader reader)
		{
			ReadXml(reader, new ReportListAuxData());
		}

		/// <exclude /> 
		internal void ReadXml(string xml, ReportListAuxData auxData)
		{
			// Parses the string using the XmlToolkit secured reader settings.
			ReadXml(XmlReader.Create(new StringReader(xml), XmlToolkit.GetSecuredXmlReaderSettings), auxData);
		}

		/// <exclude /> 
		public void ReadXml(string xml)
		{
			ReadXml(xml, new ReportListAuxData());
		}

		/// <exclude /> 
		public string WriteXml()
		{
			// Produces tab-indented XML with an indentation of one tab.
			string result = "";
			using (var sw = new StringWriter())
			{
				using (var writer = new XmlTextWriter(sw))
				{
					writer.Formatting = Formatting.Indented;
					writer.Indentation = 1;
					writer.IndentChar = '\t';
					WriteXml(writer);
				}
				result = sw.ToString();
			}

			return result;
		}

		/// <exclude /> 
		public void WriteXml(XmlWriter writer)
		{
			// The public overload never writes hidden filters and always writes GUIDs.
			WriteXml(writer, false, true);
		}

		/// <exclude /> 
		internal void WriteXml(XmlWriter writer, bool saveHiddenFilters, bool writeGUID)
		{
			writer.WriteStartElement("Criterias");
			// Writes the raw stored logic string, not the adjusted FilterLogicValue.
			writer.WriteAttributeString("FilterLogicValue", _filterLogicValue);

			foreach (Filter r in this)
			{
				if (saveHiddenFilters || !r.Hidden)
				{
					r.WriteXml(writer, writeGUID);
				}
			}

			writer.WriteEndElement();
		}

		#endregion

		/// <exclude /> 
		public string FromPreviousVersion = "";

		private string _filterLogicValue = "";

		/// <exclude /> 
		public FilterCollection()
		{
		}

		/// <exclude /> 
		public FilterCollection(IEnumerable<Filter> filters)
		{
			// A null sequence yields an empty collection.
			if(filters != null)
			{
				AddRange(filters);
			}
		}

		#region ICloneable Members

		/// <exclude /> 
		public object Clone()
		{
			// The clone shares the same Filter instances, so changing a filter through either
			// collection shows in both.
			FilterCollection rfClone = new FilterCollection
			                           	{
											_filterLogicValue = this._filterLogicValue,
			                           		_hasErrors = this._hasErrors
			                           	};
		
			rfClone.AddRange(this); // no deep copy necessary for the members
			return rfClone;
		}

		#endregion
	}
}
