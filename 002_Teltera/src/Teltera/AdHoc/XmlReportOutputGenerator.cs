/*
 * Exports the report set as an XML document under a <Reports> root, declared with the export
 * encoding's BodyName and prefixed with that encoding's preamble. Data is loaded with every Invert
 * flag turned off and then restored. The filter requirement is checked next; when loading fails or
 * the filters do not meet it, only an XML comment with the error is written. Otherwise each report
 * in ReportOrder is written. Analysis grids become nested Table elements with one Data row each,
 * and other reports become DataSet XML with converted column names and hidden fields removed. The
 * result is archived and returned as a file.
 */
using System;
using Teltera.AdHoc.Database;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Xml;	
using Teltera.AdHoc.Toolkits;
using System.IO;
using Teltera.Controls;


namespace Teltera.AdHoc
{
	[Serializable]
    public class XmlReportOutputGenerator : ReportOutputGenerator
	{
		public override string FileExtension
		{
			get { return "xml"; }
		}

		/// <summary>
		/// Names become usable as XML element names. The table name keeps only the text inside its
		/// last brackets, so "dbo.[Sales Orders]" gives "Sales Orders". For columns, "Unit Price
		/// (%)" becomes "Unit_Price_(%)", then "Unit_Price_%", then "Unit_Price_"; a lone "%"
		/// becomes "Percent".
		/// </summary>
		private void ConvertNames(AdHocDataTable dataTable)
		{
			string name = dataTable.Name;
			int startIndex = name.LastIndexOf("[");
			int endIndex = name.LastIndexOf("]");
			if (startIndex != -1 && endIndex != -1)
				dataTable.Name = name.Substring(startIndex + 1, endIndex - startIndex - 1);

			for (int i = 0; i < dataTable.Columns.Count; i++)
			{
				dataTable.Columns[i].Name = dataTable.Columns[i].Name.Replace(" ", "_");
				dataTable.Columns[i].Name = dataTable.Columns[i].Name.Replace("(", "");
				dataTable.Columns[i].Name = dataTable.Columns[i].Name.Replace(")", "");

				if (dataTable.Columns[i].Name == "%")
					dataTable.Columns[i].Name = "Percent";
				else
					dataTable.Columns[i].Name = dataTable.Columns[i].Name.Replace("%", "");
			}
		}

		/// <summary>
		/// Applies the same rules to one name, including the bracket step. Its result matches the
		/// column names ConvertNames produced, so field columns can be found in the converted
		/// DataSet.
		/// </summary>
		private string ConvertName(string dataTable)
		{
			string name = dataTable;
			int startIndex = name.LastIndexOf("[");
			int endIndex = name.LastIndexOf("]");

			if (startIndex != -1 && endIndex != -1)
				dataTable = name.Substring(startIndex + 1, endIndex - startIndex - 1);

			dataTable = dataTable.Replace(" ", "_");
			dataTable = dataTable.Replace("(", "");
			dataTable = dataTable.Replace(")", "");

			if (dataTable == "%")
				dataTable = "Percent";
			else
				dataTable = dataTable.Replace("%", "");

			return dataTable;
		}

		/// <summary>
		/// Writes one Data element holding a child element per column, named by the column and
		/// containing the cell's ToString text.
		/// </summary>
		private static void row2xml(XmlWriter xml, AdHocDataTable table, int rowNumber)
		{
			xml.WriteStartElement("Data");

			AdHocDataRow dataRow = table.Rows[rowNumber];

			foreach (AdHocDataColumn column in table.Columns)
			{
				xml.WriteElementString(column.Name, dataRow[column].ToString());
			}
			xml.WriteEndElement();
		}

		/// <summary>
		/// Recursively nests Table elements from index up to maxIndex - 1. Each level carries the
		/// Titles entry and the data row at the same index. For example, index 1 and maxIndex 3
		/// give Table(1){Data row 1, Table(2){Data row 2}}; the recursion is maxIndex - index
		/// levels deep.
		/// </summary>
		private static void writeTag(XmlWriter xml, AdHocDataTable src, int index, int maxIndex)
		{
			if (index < maxIndex)
			{
				xml.WriteStartElement("Table");
				AdHocDataTableTitlePart tablePart = ((AdHocDataTableTitle)src.ExtendedProperties["Titles"])[index];
				xml.WriteAttributeString("groupedBy", tablePart.ColumnName);
				xml.WriteAttributeString("value", tablePart.Title);
				row2xml(xml, src, index);
				if(index < maxIndex)
					writeTag(xml, src, index + 1, maxIndex);
				xml.WriteEndElement();
			}
		}

		public override IContentGenerator GenerateOutput(ReportSet reportSet)
		{
			var outputResult = new StringBuilder();
			var encoding = AdHocSettings.ExportEncoding;
			outputResult.Append("<?xml version=\"1.0\" encoding=\"" + encoding.BodyName + "\" ?>");
			outputResult.Append("<Reports>");

			string errorMessage = "<!--" + ManagedResources.Instance["TheReportYouveDesignedIsInvalidPleaseVerifyThatEverythingIsCorrect"];

			ReportSetResults results = null;

			// Inverted reports are switched off for loading and switched back on below. LoadData
			// exceptions are caught, so the restore step always runs.
			var inverted = new HashSet<string>();
			foreach (string id in reportSet.Reports)
			{
				Report report = reportSet.Reports[id];
				if (report != null && report.Invert)
				{
					inverted.Add(id);
					report.Invert = false;
				}
			}
			
			try
			{
				results = reportSet.LoadData(ReportOutputOptions.VisualGroups | ReportOutputOptions.IgnoreSafetyFormatter);
			}
			catch (Exception e)
			{
				// On failure results stays null and the message is added to the XML comment text.
				errorMessage += e.Message;
			}

			foreach (string id in inverted)
			{
				reportSet.Reports[id].Invert = true;
			}

			bool isFilterValueOk = true;
			FilterCollection filters = reportSet.Filters;
			// For All, every filter must convert to true, and an empty collection passes. For
			// AtLeastOne, at least one must. For TheFirst and TheFirstTwo, the leading filters
			// must exist and be true. Any other value leaves the check passed.
			switch (reportSet.FilterValue)
			{
				case FilterValue.All:
					foreach (Filter filter in filters)
					{
						if (!(bool)filter)
						{
							isFilterValueOk = false;
							break;
						}
					}

					break;
				case FilterValue.AtLeastOne:
					isFilterValueOk = false;
					foreach (Filter filter in filters)
					{
						if ((bool)filter)
						{
							isFilterValueOk = true;
							break;
						}
					}

					break;
				case FilterValue.TheFirst:
					isFilterValueOk = (filters.Count > 0 && (bool)filters[0]);
					break;
				case FilterValue.TheFirstTwo:
					isFilterValueOk = (filters.Count > 1 && (bool)filters[0] && (bool)filters[1]);
					break;
			}

			if (!isFilterValueOk)
			{
				errorMessage = "<!--Please select parameters";
				if (reportSet.FilterValue != FilterValue.None)
					errorMessage = "<!--Please select " + Utility.Humanize(reportSet.FilterValue.ToString()).ToLowerInvariant() + " filter";

				// All and TheFirstTwo refer to more than one filter, so the message gets a plural
				// "s".
				if ((reportSet.FilterValue == FilterValue.All || reportSet.FilterValue == FilterValue.TheFirstTwo))
					errorMessage += "s";

				// Dropping the results means only the error comment is written for the whole
				// report set.
				results = null;
			}

			if (results == null)
			{
				outputResult.Append(errorMessage + "-->");
			}
			else
			{
				foreach (string id in reportSet.ReportOrder)
				{
					ReportQueryExecuteResult result = results[id];
					if (result != null && result.IsOk)
					{
						if (result.Report.IsValidAnalysisGrid)
						{
							// The StringWriter wraps outputResult itself, so the XML writer
							// appends straight into the output being built.
							StringWriter stringWriter = new StringWriter(outputResult);
							XmlWriter xmlWriter = new XmlTextWriter(stringWriter);

							xmlWriter.WriteStartElement("Table");
							xmlWriter.WriteAttributeString("groupedBy", "All");
							xmlWriter.WriteAttributeString("value", "");

							// The first table's row 0 goes directly under the outer Table. A blank
							// title part is then inserted at index 0, which shifts the titles so
							// title index i lines up with row i again. countStart becomes 1, so
							// writeTag starts at row 1.
							bool isFirstTable = true;
							foreach (TableFormatResult table in result.FormattedTables)
							{
								table.ApplyValueRangeFormatting(result.Report.AddGrandTotals);
								AdHocDataTable dataTable = table.FormattedData;
								ConvertNames(dataTable);
								int countStart = 0;
								// The AddedRows extended property sets how many rows writeTag
								// nests.
								int countEnd = (int)dataTable.ExtendedProperties["AddedRows"];
								if (isFirstTable)
								{
									isFirstTable = false;
									row2xml(xmlWriter, dataTable, 0);
									AdHocDataTableTitle title = dataTable.ExtendedProperties["Titles"] as AdHocDataTableTitle;
									if (title != null)
									{
										title.Insert(0, new AdHocDataTableTitlePart(null, null, null, null));
										dataTable.ExtendedProperties["Titles"] = title;
										countStart = 1;
									}
								}
								writeTag(xmlWriter, dataTable, countStart, countEnd);
							}

							xmlWriter.WriteEndElement();
							xmlWriter.Close();
							stringWriter.Close();
						}
						else
						{
							// The DataSet is named by the report id, and GetXml uses that name as
							// the root element.
							DataSet dataSet = new DataSet(id);
							for (int i = 0, n = result.FormattedTables.Count; i < n; i++)
							{
								TableFormatResult table = result.FormattedTables[i];
								table.ApplyValueRangeFormatting(result.Report.AddGrandTotals);
								AdHocDataTable dataTable = table.FormattedData;
								// For FieldValue reports, the first table sets the columns and the
								// rows of later tables are appended to it. Otherwise each
								// formatted table is added separately.
								if (result.Report.FieldValue)
								{
									if (i == 0)
									{
										ConvertNames(dataTable);
										dataSet.Tables.Add(dataTable.GetDataTable());
									}
									else
									{
										foreach (AdHocDataRow row in dataTable.Rows)
										{
											dataSet.Tables[0].Rows.Add(row.Items.ToArray());
										}
									}
								}
								else
								{
									ConvertNames(dataTable);
									dataSet.Tables.Add(dataTable.GetDataTable());
								}
								// Hidden fields are removed only from the first table, with names
								// matched through ConvertName.
								foreach (Field field in result.Report.Fields)
								{
									if (!field.Visible && dataSet.Tables[0].Columns.Contains(ConvertName(field.ColumnName)))
									{
										dataSet.Tables[0].Columns.Remove(ConvertName(field.ColumnName));
									}
								}
							}

							outputResult.Append(dataSet.GetXml());
						}
					}
				}
			}

			outputResult.Append("</Reports>");

			// The encoding's preamble bytes are placed before the converted text.
			byte[] preamble = encoding.GetPreamble();

			byte[] bytes = Utility.ConvertToEncoding(AdHocSettings.AdHocConfig.AdjustReportOutput(outputResult.ToString()), encoding);
			byte[] fullResult = preamble.Concat(bytes).ToArray();

			AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), FileExtension, fullResult);

			return new FileContentGenerator(Guid.NewGuid().ToString(), fullResult, GetOutputFileName(reportSet.ReportNameSafe),
				Utility.GetMIMEType(this.FileExtension.ToUpper()));
		}
	}
}
