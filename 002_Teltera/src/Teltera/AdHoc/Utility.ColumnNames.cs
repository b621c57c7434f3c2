using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Web.Configuration;
using System.IO;
using System.Globalization;
using Microsoft.Win32;
using Microsoft.Security.Application;

using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Webservices;
using Teltera.AdHoc.Thumbnails;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Utility methods for Dynamic Reporting
	/// </summary>
	public partial class Utility
	{
		#region SqlEntityFriendlyName
		/// <summary>
		/// Keeps only the last dot-separated part and removes square brackets, so "[dbo].[Orders]"
		/// gives "Orders".
		/// </summary>
		private static string SqlEntityFriendlyName( string name )
		{
            string[] nameparts = name.Split('.');
            return StringToolkit.RemoveSubstrings(nameparts[nameparts.Length - 1], new string[] { "[", "]" });
		}
		#endregion

		
		internal static System.Web.UI.Control RetrievePad( ReportInfo reportInfo )
		{
            return new LiteralControl("OBSOLETE FUNCTIONALITY");
		}

		/// <summary>
		/// Builds the preview card HTML for a saved report. Returns an empty Control when the
		/// report set cannot be loaded.
		/// </summary>
		internal static System.Web.UI.Control RetrieveThumbnail( ReportInfo reportInfo )
		{
			// Placeholders in order: thumbnail URL, name, description, data sources, fields, age
			// text, tag spans.
			string thumbnailPageStructure = "<span class=\"report-preview-container\"><span class=\"report-preview\">" +
				"<span class=\"w1\"><span class=\"w2\">" +
					"<span class=\"pointer\" style=\"background:url(" +
						AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=pointer.png) center left no-repeat;\"></span>" +
				"<table cellpadding=\"0\" cellspacing=\"0\" border=\"0\">" +
				"<tr>" +
					"<td class=\"pic-td\"><img src=\"{0}\" alt=\"preview-pic\" /></td>" +
					"<td class=\"info-td\"><span class=\"preview-header\">" +
						"{1}</span><span class=\"preview-comment\">" +
						"{2}</span><span class=\"preview-tables\"><b>" + ManagedResources.Instance["DataSources"] + ":</b> " +
						"{3}</span><span class=\"preview-tables\"><b>" + ManagedResources.Instance["Fields"] + ":</b> " +
						"{4}</span><span class=\"preview-date\">" +
						"{5}</span>" + 
						"{6}</td>" +
				"</tr></table>" +
				"</span></span></span></span>";
			const string tagFormat = "<span class=\"preview-tag\">{0}</span>";

			ReportSet reportSet = AdHocSettings.AdHocConfig.LoadReportSetInternal( reportInfo, new ReportListAuxData() );
			if ( reportSet == null )
				return new Control();

			string imgUrl = ThumbnailManager.GetThumbnailUrl( reportInfo );

			// Report-set tables come first, then each report's own tables, and duplicates are
			// kept.
			string tables = "";
			foreach( JoinedTable joinedTable in reportSet.JoinedTables )
				tables += SqlEntityFriendlyName( joinedTable.TableName ) + ", ";

			foreach( Report report in reportSet.Reports.All )
			{
				foreach( JoinedTable joinedTable in report.JoinedTables )
					tables += SqlEntityFriendlyName( joinedTable.TableName ) + ", ";
			}

			// This drops the trailing ", ", so "Orders, Items, " becomes "Orders, Items". An empty
			// list stays empty.
			if ( tables.Length > 0 )
				tables = tables.Substring( 0, tables.Length - 2 );

			string fields = "";
			foreach( Report report in reportSet.Reports.All )
			{
				foreach( Field field in report.Fields )
					fields += SqlEntityFriendlyName( field.ColumnName ) + ", ";
			}

			if ( fields.Length > 0 )
				fields = fields.Substring( 0, fields.Length - 2 );

			// A filter can add both its single Value and a from/to pair. The pair is added only
			// when Values holds at least two items and both ends are non-null.
			List<string> filterValues = new List<string>();
			foreach( Filter filter in reportSet.Filters )
			{
				if ( filter.Value != null )	filterValues.Add( filter.Value.ToString() );
				if ( filter.Values != null && filter.Values.Length > 1 )
				{
					object fromObject = filter.Values.GetValue(0);
					object toObject = filter.Values.GetValue(1);

					if ( fromObject != null && toObject != null )
					{
						filterValues.Add( fromObject.ToString() );
						filterValues.Add( toObject.ToString() );
					}
				}
			}
			foreach( Report report in reportSet.Reports.All )
				foreach( Filter filter in report.Filters )
				{
					if ( filter.Value != null )		filterValues.Add( filter.Value.ToString() );
					if ( filter.Values != null && filter.Values.Length > 1 )
					{
						object fromObject = filter.Values.GetValue(0);
						object toObject = filter.Values.GetValue(1);

						if ( fromObject != null && toObject != null )
						{
							filterValues.Add( fromObject.ToString() );
							filterValues.Add( toObject.ToString() );
						}
					}
				}

			string description = reportSet.Description;

			string tags = "";
			// Each filter value is HTML-encoded here because tags is placed into the template
			// without further encoding.
			foreach( string filterValue in filterValues )
				tags += string.Format( tagFormat, HttpUtility.HtmlEncode( filterValue ) );

			// The age text compares calendar fields first, year then month, and only then elapsed
			// time, so the first bucket that gives text wins. For example, a report modified on 31
			// Dec and viewed on 2 Jan reports one year.
			string dateModified = "";
			if ( DateTime.Now.Year > reportSet.DateModified.Year )
				dateModified = string.Format( ManagedResources.Instance["YearsAgo"], ( DateTime.Now.Year - reportSet.DateModified.Year ) );
			
			if ( string.IsNullOrEmpty( dateModified ) )
				if ( DateTime.Now.Month > reportSet.DateModified.Month )
					dateModified = string.Format( ManagedResources.Instance["MonthsAgo"], ( DateTime.Now.Month - reportSet.DateModified.Month ) );
			
			if ( string.IsNullOrEmpty( dateModified ) )
			{
				// This is reached only when neither the year nor the month check produced text.
				// Values are rounded, so 36 hours gives TotalDays 1.5, which rounds to "2" days.
				TimeSpan age = DateTime.Now.Subtract( reportSet.DateModified );
				if ( age.TotalDays > 1 )
					dateModified = string.Format( ManagedResources.Instance["DaysAgo"], Math.Round( age.TotalDays ) );
				if ( string.IsNullOrEmpty( dateModified ) && age.TotalHours > 1 )
					dateModified = string.Format( ManagedResources.Instance["HoursAgo"],Math.Round( age.TotalHours ) );
				if ( string.IsNullOrEmpty( dateModified ) && age.TotalMinutes > 1 )
					dateModified = string.Format( ManagedResources.Instance["MinutesAgo"], Math.Round( age.TotalMinutes ) );
			}
			
			// This covers under a minute, and also a DateModified in the future, because every
			// elapsed total is then negative.
			if ( string.IsNullOrEmpty( dateModified ) )
				dateModified = ManagedResources.Instance["LessThanMinute"];				

			return new LiteralControl( string.Format( thumbnailPageStructure,
					imgUrl, // thumbnail reference
					HttpUtility.HtmlEncode( reportInfo.Name ), // name
					HttpUtility.HtmlEncode( description ), // description
					HttpUtility.HtmlEncode( tables ), // tables
					HttpUtility.HtmlEncode( fields ), // fields 
					dateModified, // updated time
					tags // tags
				) );
		}


        /// <summary>
        /// Get the unique ID of the current Windows installation.
        /// </summary>
        /// <returns>the unique ID of the current Windows installation</returns>
        public static string GetWindowsProductID()
        {
            // The registry value is tried first, and the WMI serial number only when that yields
            // nothing. Failures are logged and the method returns an empty string instead of
            // throwing.
            string result = string.Empty;
            try
            {
                RegistryKey hklm = Registry.LocalMachine;
                hklm = hklm.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                if (hklm != null)
                {
                    byte[] digitalData = hklm.GetValue("DigitalProductId") as byte[];
                    if (digitalData != null)
                    {
                        // Throws when the value holds fewer than 31 bytes, and the outer catch
                        // then leaves the result empty.
                        result = Encoding.UTF8.GetString(digitalData, 8, 23);
                    }
                }
                if (string.IsNullOrEmpty(result))
                {
                    try
                    {
                        var management = new System.Management.ManagementClass("Win32_OperatingSystem");
                        // If several instances are returned, the last one's serial number is kept.
                        foreach (var managementObject in management.GetInstances())
                        {
                            result = ((System.Management.ManagementObject)managementObject).Properties["SerialNumber"].Value.ToString();
                        }
                    }
                    catch
                    {
                        Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "Failed to get Windows SerialNumber");
                        // Resets any partial value so a failed WMI lookup always returns empty.
                        result = string.Empty;
                    }
                }
            }
            catch
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "Failed to get Windows DigitalProductId");
            }
            return result;
        }


		/// <summary>
		/// Besides the Web Forms flag, MVC apps treat a POST as a postback when its referrer has
		/// the same path, compared case-insensitively. Query strings are ignored because only
		/// AbsolutePath is compared.
		/// </summary>
		public static bool PageIsPostBack( System.Web.UI.Page page )
		{
			if ( page == null ) return false;

			return 
				page.IsPostBack || ( AdHocSettings.IsMVCApp &&
				( System.Web.HttpContext.Current.Request.HttpMethod == "POST" && // must be post-method
				System.Web.HttpContext.Current.Request.UrlReferrer != null && // must have referer
				System.Web.HttpContext.Current.Request.Url.AbsolutePath.ToLower() == 
				System.Web.HttpContext.Current.Request.UrlReferrer.AbsolutePath.ToLower() // short URL should be same
				) );
		}

		/// <summary>
		/// Determines if the operator type requres valiers to be entered and processed
		/// </summary>
		/// <param name="operatorType">Type of the operator to check</param>
		/// <returns>True if the selected operator requires values to be processed</returns>
		public static bool IsValuesRequedOperator(OperatorTypes operatorType)
		{
			return FiltersToolkit.IsValuesRequedOperator(operatorType);
		}

		/// <summary>
		/// Converts an operator type into its SQL friendly name
		/// </summary>
		/// <param name="operatorType">Type of the operator to transfer to the string name</param>
		/// <param name="not">Determines if the type is a Not () version of it</param>
		/// <returns></returns>
		public static string GetOperatorName( OperatorTypes operatorType, bool not )
		{
			return FiltersToolkit.GetOperatorName( operatorType, not );
		}

		public static byte[] BitmapToByteArray(System.Drawing.Bitmap imageIn, System.Drawing.Imaging.ImageFormat format)
        {
			byte[] result = null;
			using (MemoryStream ms = new MemoryStream())
			{
				imageIn.Save(ms, format);
				result = ms.ToArray();
			}
			return result;
		}

		public static string BitmapToBase64String(System.Drawing.Bitmap imageIn, System.Drawing.Imaging.ImageFormat format)
        {
			return Convert.ToBase64String(BitmapToByteArray(imageIn, format));
		}

		/// <summary>
		/// Gets the HTML out of a given control
		/// </summary>
		/// <param name="toRender">The control to be rendered</param>
		/// <returns>A string containing the rendered HTML</returns>
		internal static string GetRenderedControl(System.Web.UI.Control toRender)
		{
			StringBuilder sb = new StringBuilder();
			try
			{
				using (StringWriter sw = new StringWriter(sb))
				{
					using (HtmlTextWriter htw = new HtmlTextWriter(sw))
					{
						toRender.RenderControl(htw);
					}
				}
			}
			catch (Exception exception)
			{
				sb.Append("Failed to render: " + exception.Message);
			}

			return sb.ToString();
		}

        /// <summary>
        /// Each entry is a timestamp, "#", the Base64 ciphertext of "[threadId] message", then ";".
        /// Nothing is logged when no encryptor is set, and all errors are ignored so logging never
        /// throws.
        /// </summary>
        internal static void LogToMem(string message)
        {
            if (WebServer.MscEncryptor == null) return;
            try
            {
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, WebServer.MscEncryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer also disposes the CryptoStream, which writes the
                        // final padded block. ToArray must come after that, and it still works on
                        // the closed MemoryStream.
                        using (var sw = new StreamWriter(cs))
                        {
                            sw.Write("[" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + "] " + message);
                        }
                        log.Add(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff") + "#" + Convert.ToBase64String(ms.ToArray()) + ";");
                    }
                }
            }
            catch
            {
            }
        }

        internal static string GetLog()
        {
            var builder = new StringBuilder();
            // Entries are joined with no separator because each already ends in ";".
            for (int i = 0; i < log.Count; ++i)
            {
                builder.Append(log[i]);
            }
            return builder.ToString();
        }

        internal static void ClearLog() { log.Clear(); }

        /// <summary>
        /// Return a CultureInfo from a name or two-letter language code, English name or native name, ,
        /// for example, use "en" for English, "en-us" for the United States, or "es-mx" for Mexico.
        /// </summary>
        /// <param name="name">name or code of the culture to look for.</param>
        /// <returns>CultureInfo for the language.  Throws ArgumentException if the language code cannot be found.</returns>
        public static CultureInfo CultureFromName(string name)
        {
            // The culture name is tried first. On failure, all cultures are scanned for an exact,
            // case-sensitive match on the two-letter code, English name or native name, and the
            // last match wins. A null or unmatched name ends in ArgumentException.
            CultureInfo result = null;
            try
            {
                result = new CultureInfo(name);
            }
            catch
            {
                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
                    if ((culture.TwoLetterISOLanguageName == name) || (culture.EnglishName == name) || (culture.NativeName == name))
                        result = culture;
                if (result == null)
                    throw new ArgumentException("The given name cannot be recognized as valid Culture.", "name");
            }
            return result;
        }

		/// <summary>
		/// Gets a string that corresponds to the given message.
		/// </summary>
		/// <param name="name">The name of the message.</param>
		public static string GetResource(string name)
		{
			return ManagedResources.Instance[name];
		}

		#region DateRef
		/// <summary>
		/// Wraps the value-type DateTime in a reference type, so several holders can see one
		/// shared, updatable value.
		/// </summary>
		public class DateRef
		{
			public DateTime DateTime;

			public DateRef( DateTime dateTime )
			{
				this.DateTime = dateTime;
			}
		}
		#endregion

		#region Hashtable Utility Methods
		/// <summary>
		/// Attempts to get a column from the provided hashtable in the following order:
		///		1. Precise dot-delimited schema[.table].column
		///		2. Two-part dot-delimited table.column
		///		3. column only
		/// </summary>
		/// <param name="columns">The hashtable of columns, where the key is a *lowercase* column name:
		///		schema.table.column, table.column, or column
		///	must be in lower case.</param>
		/// <param name="column">The column to search for. Provided for performance purposes as to avoid constantly 
		/// creating the column name</param>
		/// <returns></returns>
		internal static bool HashtableContainsColumnKey(Hashtable columns, Column column)
		{
			// Tries the full name, then the bare name, then table.column both plain and bracketed,
			// all lowercased. A column without a Table can match only by full name or bare name.
			if ((columns == null) || (column == null))
				return false;

			if (!columns.ContainsKey(column.FullName.ToLowerInvariant()) && !columns.ContainsKey(column.Name.ToLowerInvariant()))
			{
				//3 part names were not found try 2 part names and non escaped names now.
				if ((column.Table == null)
					|| (!columns.ContainsKey(column.Table.Name.ToLowerInvariant() + "." + column.Name.ToLowerInvariant())
					&& !columns.ContainsKey("[" + column.Table.Name.ToLowerInvariant() + "].[" + column.Name.ToLowerInvariant() + "]")))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Attempts to get a column from the provided hashtable in the following order:
		///		1. Precise dot-delimited schema[.table].column
		///		2. Two-part dot-delimited table.column
		///		3. column only
		/// </summary>
		/// <param name="columns">The hashtable of columns, where the key is a *lowercase* column name:
		///		schema.table.column, table.column, or column
		///	must be in lower case.</param>
		/// <param name="columnName">The column name to search for</param>
		/// <returns></returns>
		internal static bool HashtableContainsColumnKey(Hashtable columns, string columnName)
		{
			if ((columns == null) || string.IsNullOrEmpty(columnName))
				return false;
			string lowerColumnName = columnName.ToLower();

			if (columns.ContainsKey(lowerColumnName))
				return true;

			string schema = string.Empty;
			string table = string.Empty;
			string column = string.Empty;
			// Brackets, quotes and backticks are removed before splitting, so
			// "[dbo].[Orders].[Id]" yields dbo, orders, id. With four or more parts nothing is
			// assigned, and the lookups below use keys built from empty strings.
			string[] sqlNameParts = StringToolkit.RemoveSubstrings(lowerColumnName, new string[] { "[", "]", "\"", "`" }).Split('.');
			if (sqlNameParts == null || sqlNameParts.Length == 0) return false;
			if (sqlNameParts.Length == 3)
			{
				schema = sqlNameParts[0];
				table = sqlNameParts[1];
				column = sqlNameParts[2];
			}
			else if (sqlNameParts.Length == 2)
			{
				table = sqlNameParts[0];
				column = sqlNameParts[1];
			}
			else if (sqlNameParts.Length == 1)
			{
				column = sqlNameParts[0];
			}

			// check full name
			string fullName = schema + "." + table + "." + column;
			if (columns.ContainsKey(StringToolkit.RemoveSubstrings(fullName, new string[] { "[", "]" })))
				return true;

			fullName = "[" + schema + "].[" + table + "].[" + column + "]";
			if (columns.ContainsKey(fullName))
				return true;

			string alias = "[" + table + "].[" + column + "]";
			if (columns.ContainsKey(alias))
				return true;

			// check alias
			alias = table + "." + column;
			if (columns.ContainsKey(alias))
				return true;

			//3 part names were not found try 2 part names and non escaped names now.
			if ((!columns.ContainsKey(column))
				&& (!columns.ContainsKey("[" + column + "]")))
			{
				return false;
			}

			//one of the two was found and returned true
			return true;
		}

		/// <summary>
		/// Checks if the provided column name is a representation of the column and the table
		/// that the column belongs to
		///		
		///	Attempts to get a column from the provided hashtable in the following order:
		///		1. Precise dot-delimited schema[.table].column
		///		2. Two-part dot-delimited table.column
		///		3. column only
		/// </summary>
		/// <param name="table">The table that the column belongs to</param>
		/// <param name="columnName">The column name to search for</param>
		/// <returns></returns>
		internal static bool ColumnMatchesColumnName(Database.Table table, string column, string columnName)
		{
			string schemaName;
			string tableName;
			string columnNameOnly;

			// split the column name into its parts
			if (!SplitColumnName(columnName, out schemaName, out tableName, out columnNameOnly))
			{
				return false;
			}

			// check to see if the user is referencing the column by only
			// the column name (this should be fine since no table was given)
			if (string.IsNullOrEmpty(tableName) && !string.IsNullOrEmpty(columnNameOnly)
				&& string.Equals(column, columnNameOnly, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}

			// check to see if the user is referencing the column by its table.column (maybe its an alias)
			if (string.IsNullOrEmpty(schemaName) && !string.IsNullOrEmpty(tableName)
				&& !string.IsNullOrEmpty(columnNameOnly) && table != null
				&& string.Equals(column, columnNameOnly, StringComparison.InvariantCultureIgnoreCase)
				&& string.Equals(table.Name, tableName, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}

			// we require the table to be a full 3-part or 2-part name to reference the column
			if (string.IsNullOrEmpty(schemaName) || string.IsNullOrEmpty(tableName) 
				|| string.IsNullOrEmpty(columnNameOnly) || table == null)
			{
				return false;
			}

			// get the table and column names
			string givenSchemaName = schemaName;
			string tableSchemaName = table.Schema;

			// [test].[dbo]
			// [test].dbo
			// test.[dbo]
			// test.dbo
			int givenBracketIndex = givenSchemaName.IndexOf("].[");
			int tableBracketIndex = tableSchemaName.IndexOf("].[");

			// need to drop either drop schema to compare [test] == [test] or drop brackets to compare [test] == test
			if (givenBracketIndex < 0 && tableBracketIndex >= 0)
			{
				tableSchemaName = tableSchemaName.Substring(tableBracketIndex + 3);
			}
			else if (givenBracketIndex >= 0 && tableBracketIndex < 0)
			{
				givenSchemaName = givenSchemaName.Substring(givenBracketIndex + 3);
			}

			// perform the compare
			return string.Equals(column, columnNameOnly, StringComparison.InvariantCultureIgnoreCase)
				&& string.Equals(table.Name, tableName, StringComparison.InvariantCultureIgnoreCase)
				&& string.Equals(tableSchemaName, givenSchemaName, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Checks if the provided column name is a representation of the column and the table
		/// that the column belongs to
		///		
		///	Attempts to get a column from the provided hashtable in the following order:
		///		1. Precise dot-delimited schema[.table].column
		///		2. Two-part dot-delimited table.column
		///		3. column only
		/// </summary>
		/// <param name="column">The column object to check against the provided column name</param>
		/// <param name="columnName">The column name to search for</param>
		/// <returns></returns>
		internal static bool ColumnMatchesColumnName(Column column, string columnName)
		{
			// The cheap exact comparisons run first. A null column.Table can still match a bare
			// name but fails any qualified one.
			return string.Equals(column.FullName, columnName, StringComparison.InvariantCultureIgnoreCase)
				|| string.Equals(column.Name, columnName, StringComparison.InvariantCultureIgnoreCase)
				|| ColumnMatchesColumnName(column.Table, column.Name, columnName);
		}
		#endregion

		#region SplitColumnName
		/// <summary>
		/// Takes a column name and splits it into its parts
		/// </summary>
		/// <param name="columnName">The column name to split</param>
		/// <param name="schema">The resulting schema name</param>
		/// <param name="table">The resulting table name</param>
		/// <param name="column">The resulting column name</param>
		/// <returns></returns>
		internal static bool SplitColumnName(string columnName, out string schema, out string table, out string column)
		{
			// The outputs are set before parsing so they are defined on every path. Four or more
			// parts still return true, with all three outputs empty.
			schema = "";
			table = "";
			column = "";
			string[] sqlNameParts = GetColumnNameParts(columnName.ToLower());
			if (sqlNameParts == null || sqlNameParts.Length == 0) return false;
			if (sqlNameParts.Length == 3)
			{
				schema = sqlNameParts[0];
				table = sqlNameParts[1];
				column = sqlNameParts[2];
			}
			else if (sqlNameParts.Length == 2)
			{
				table = sqlNameParts[0];
				column = sqlNameParts[1];
			}
			else if (sqlNameParts.Length == 1)
			{
				column = sqlNameParts[0];
			}

			return true;
		}

		/// <summary>
		/// Gets the parts of a column name: schema.table.column, table.column, or column
		/// and cleans them of bracket marks
		/// </summary>
		/// <param name="columnName">The naem of the column to split and clean</param>
		/// <returns></returns>
		internal static string[] GetColumnNameParts(string columnName)
		{
			// An empty array for null or empty input lets callers treat length 0 as no name.
			if (string.IsNullOrEmpty(columnName))
			{
				return new string[] { };
			}

			// Marks are removed anywhere in the name, not only at the ends, so "[a.b]" splits into
			// "a" and "b".
			return StringToolkit.RemoveSubstrings(columnName, new string[] { "[", "]", "\"", "`" }).Split('.');
		}
		#endregion

		#region ReadWhitespaceXmlElement
		/// <summary>
		/// Reads elements using XmlReader while ignoring whitespace
		/// </summary>
		/// <param name="reader">The XmlReader to read with</param>
		internal static void ReadWhitespaceXmlElement(XmlReader reader)
		{
			// Advances at most one node. Several consecutive whitespace nodes are not all skipped.
			if ((reader.NodeType != XmlNodeType.Element) && (reader.NodeType != XmlNodeType.EndElement))
				reader.Read();
		}
		#endregion

		#region DataSourceAlias
		internal static string GetDataSourceAlias(Database.Table table)
		{
			// The first non-null alias wins, in the order full name, bare name, then schema.name
			// with brackets stripped. An empty string means no alias.
			return AdHocSettings.DataSourceAliases[table.FullName]
				?? AdHocSettings.DataSourceAliases[table.Name]
				?? AdHocSettings.DataSourceAliases[StringToolkit.RemoveSubstrings(table.Schema + "." + table.Name, new string[] { "[", "]" })]
				?? "";
		}
		#endregion

		internal static void CollectDescriptions(Report report, Dictionary<string, string> colToDesc)
		{
			foreach (Field field in report.Fields)
			{
				// The key is the database column's full name. It falls back to ColumnName when
				// ClearDbColumn is null or throws.
				string dbColName = null;
				try
				{
					if (field.ClearDbColumn != null)
						dbColName = field.ClearDbColumn.FullName;
				}
				catch (Exception e)
				{
					Log.WriteError(Log.AddFieldData("field", field, true), e);
					dbColName = null;
				}
				if (String.IsNullOrEmpty(dbColName))
					dbColName = field.ColumnName;
				// The alias table is appended after an apostrophe, so the same column under two
				// aliases gives two keys.
				if (!String.IsNullOrEmpty(field.AliasTable))
					dbColName = dbColName + "'" + field.AliasTable;
				// For a duplicate key the first field's description is kept.
				if (!String.IsNullOrEmpty(dbColName) && !colToDesc.ContainsKey(dbColName))
					colToDesc.Add(dbColName, field.ClearDescription);
			}
		}

	    internal static SqlType GetTypeOrTypeGroup(string typeGroup)
	    {
	        // An exact SqlType name is tried first, then a SqlTypeGroup mapped by the driver. Null
	        // or empty input gives SqlType.Null. The parse is case-sensitive, and a name in
	        // neither enum throws from the second Parse.
	        var result = SqlType.Null;
	        if (!String.IsNullOrEmpty(typeGroup))
	        {
	            try
	            {
	                result = (SqlType) Enum.Parse(typeof (SqlType), typeGroup);
	            }
	            catch
	            {
	                var sqlTypeGroup = (SqlTypeGroup) Enum.Parse(typeof (SqlTypeGroup), typeGroup);
	                result = AdHocContext.Driver.GetAppropriateSqlTypeFromTypeGroup(sqlTypeGroup);
	            }
	        }
	        return result;
	    }


        /// <summary>
        /// Finds the custom filter popup page for a column and returns its URL, or an empty string if no such page exists.
        /// </summary>
        /// <param name="fullColumnName">full name of the column</param>
        /// <returns></returns>
        internal static string GetCustomPopupForColumn(string fullColumnName)
        {
            // Takes the text after the last '[' and drops the final character, so
            // "[dbo].[Orders].[Id]" gives "Id".
            var columnName = fullColumnName.Substring(fullColumnName.LastIndexOf('[') + 1);
            columnName = columnName.Substring(0, columnName.Length - 1);
            var upperColumnName = columnName.ToUpperInvariant();
            string destinationPage = null;
            // The first destination whose list holds the bare or the full column name, ignoring
            // case, supplies the page name. Otherwise the column name itself is used.
            foreach (var destination in AdHocSettings.EqualsPopupDestinations)
            {
                bool found = false;
                if (destination.Value != null && destination.Value.Length > 0)
                {
                    for (int i = 0; i < destination.Value.Length; i++)
                    {
                        if (destination.Value[i].ToUpperInvariant() == upperColumnName || destination.Value[i].ToUpperInvariant() == fullColumnName.ToUpperInvariant())
                        {
                            destinationPage = destination.Key;
                            found = true;
                            break;
                        }
                    }
                }
                if (found) break;
            }

            columnName = destinationPage ?? columnName;
            var pagesFolder = AdHocSettings.FiltersCustomPagesPath;

            // FiltersCustomPagesPath takes priority. Otherwise the folder of ReportDesignerUrl is
            // used with its trailing slash, so "Reports/Designer.aspx" gives "Reports/".
            if (String.IsNullOrEmpty(pagesFolder) && !String.IsNullOrEmpty(AdHocSettings.ReportDesignerUrl))
            {
                var lastSlash = AdHocSettings.ReportDesignerUrl.LastIndexOfAny(new[] { '/', '\\' });
                if (lastSlash > 0) pagesFolder = AdHocSettings.ReportDesignerUrl.Substring(0, lastSlash + 1);
            }

            columnName = pagesFolder + columnName + ".aspx";
    
            // If it doesn't point to an actual file, don't include it.
            if (System.IO.File.Exists(System.IO.Path.Combine(System.Web.HttpContext.Current.Server.MapPath("~/"), columnName.Replace('/','\\'))))
                return RequestToolkit.ResolveServerUrl("~/" + columnName);
                
            return "";
        }

		internal static byte[] ConvertToEncoding(string data, Encoding targetEncoding)
		{
			if (string.IsNullOrEmpty(data))
				return new byte[0];
			byte[] bytesIn = Utf8Encoding.GetBytes(data);
			// Encodings are compared by name, so a UTF-8 target gets the bytes unconverted.
			return (targetEncoding.EncodingName == Utf8Encoding.EncodingName) ? bytesIn : Encoding.Convert(Utf8Encoding, targetEncoding, bytesIn);
		}


        [Obsolete("Should not be needed/used in external code directly")]
        public static void CheckLimitations(bool asModernBi)
        {
            ServerToolkit.CheckUserAuthentication();
            // The Modern BI path checks authentication only and skips the base initialization
            // check.
            if (!asModernBi) ServerToolkit.CheckBaseInitialization();
        }

        [Obsolete("Use CheckLimitations(false)")]
        public static void CheckLimitations()
        {
            ServerToolkit.CheckUserAuthentication();
            ServerToolkit.CheckBaseInitialization();
        }

        [Obsolete("Will be removed in 6.10.0.27")]
        public static string GetMd5Sum(string str)
        {
            if (string.IsNullOrEmpty(str))
                return "00000000000000000000000000000000";

            // Unicode encoding need to be used in PC that's developed for Chinese and Japanese.
            System.Text.Encoder encoder = System.Text.Encoding.Unicode.GetEncoder();
            // UTF-16 uses two bytes per char, and a surrogate pair counts as two chars, so the
            // buffer always fits.
            byte[] unicodeText = new byte[str.Length * 2];
            encoder.GetBytes(str.ToCharArray(), 0, str.Length, unicodeText, 0, true);

            var cryptoServiceProvider = RequestToolkit.PickOrCreate("MD5CSP", () => new MD5CryptoServiceProvider());
            var hash = cryptoServiceProvider.ComputeHash(unicodeText);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("X2"));

            // And return it
            return sb.ToString();
        }

        [Obsolete("Will be removed in 6.10.0.27")]
        public static string GetFlatTableTitle(AdHocDataTable table, bool showVisualGroupLabels)
        {
            return AdHocDataTableToolkit.GetFlatTableTitle(table, showVisualGroupLabels);
        }

        [Obsolete("Will be removed in 6.10.0.27")]
        public static AdHocDataTable GetVisualGroupTableTitle(AdHocDataTable table)
        {
            var tableTitle = table.ExtendedProperties["Titles"] as AdHocDataTableTitle;
            if (tableTitle == null)
            {
                return null;
            }

            // now we need to convert it to a AdHocDataTable.
            var result = new AdHocDataTable();
            result.Columns.Add(new AdHocDataColumn("Field", typeof(string)));
            result.Columns.Add(new AdHocDataColumn("Value", typeof(string)));

            foreach (AdHocDataTableTitlePart titlePart in tableTitle)
            {
                result.Rows.Add(new AdHocDataRow(new object[] { titlePart.ColumnName, titlePart.Title }, null));
            }

            return result;
        }

        /// <summary>
        /// Sorts in descending Rating order. BadSymbol flags space, slash, backslash and both quote
        /// characters.
        /// </summary>
        internal class Separator : IComparable
        {
            internal char Symbol;
            internal int Rating;

            internal bool BadSymbol { get { return Symbol == ' ' || Symbol == '/' || Symbol == '"' || Symbol == '\'' || Symbol == '\\'; } }

            internal Separator(char symbol, int rating)
            {
                Symbol = symbol;
                Rating = rating;
            }

            public int CompareTo(object obj)
            {
                // Negating the result gives descending order. Comparing with anything other than a
                // Separator throws InvalidCastException.
                return -Rating.CompareTo(((Separator)obj).Rating);
            }
        } 
	}
}
