/*
 * Dispatches the reporting engine's web-service commands. Each public method takes string
 * arguments (wsArgs) from a request, then reads or changes the session's current report set
 * (AdHocContext.CurrentReportSet), and answers with a JSON string, an HTML fragment, plain text,
 * or bytes written straight to the HttpResponse. Commands such as GenerateReportSet,
 * SetReportSetAsCrs, SetDashboardToCrs and SetCurrentReportSet replace the current set, and later
 * calls such as GetCrsTables, GetFiltersData, SetFiltersData, ApplyTopForCrs, the pivot setters
 * and SaveCurrentReportSet read or change it, so the order of calls matters. Rendering paths share
 * flags such as "FORCEINVALIDATEINCACHE" and "fromCache" through StaticSharedStorage, or through
 * AdHocContext.Storage when the shared store refuses a value. They also set volatile options on a
 * report set before rendering and remove them afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Thumbnails;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;
using Teltera.Web.UI;
using HttpUtility = System.Web.HttpUtility;

namespace Teltera.AdHoc.Webservices
{
	/// <summary>
	/// Class for processing web-service requests.
	/// </summary>
	public static class WebServiceRequestProcessor
	{
		/// <summary>
		/// JavaScriptSerializer instance.
		/// </summary>
		private static readonly JavaScriptSerializer jss = new JavaScriptSerializer { MaxJsonLength = int.MaxValue - 3 };

		/// <summary>
		/// Serializes object to JSON string.
		/// </summary>
		/// <param name="obj">Object to serialize.</param>
		/// <returns>JSON string.</returns>
		public static string SerializeToJson(object obj)
		{
			// Every method here uses this one shared serializer. Its MaxJsonLength is raised to
			// int.MaxValue - 3, so large schema, filter or report payloads are not rejected by the
			// default size check.
			return jss.Serialize(obj);
		}

		/// <summary>
		/// Deserializes object from JSON string.
		/// </summary>
		/// <param name="str">JSON string.</param>
		/// <returns>Object.</returns>
		public static object DeserializeFromJson(string str)
		{
			// JavaScriptSerializer.DeserializeObject returns a Dictionary<string, object> for a
			// JSON object, an object[] for an array, and boxed numbers, bools or strings for
			// scalars. Callers below cast to exactly those shapes.
			return jss.DeserializeObject(str);
		}

		/// <summary>
		/// Generates report set.
		/// </summary>
		/// <param name="wsArgs">Arguments JSON object.</param>
		/// <returns>Operation result, OK when successfully.</returns>
		public static string GenerateReportSet(List<string> wsArgs)
		{
			// Public entry for instant reports. wsArgs[0] is the designer's JSON command. The
			// private overload builds a brand-new report set from it, and that set becomes current
			// only when the build answers "OK".
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GenerateReportSet",
				LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			string toReturn;
			// An empty list or an empty first argument is answered with a "No report data
			// obtained" status instead of an exception, so the client always receives a
			// ResultStatus.
			if (wsArgs.Count > 0 && !string.IsNullOrEmpty(wsArgs[0]))
			{
				// Malformed JSON makes DeserializeObject throw here. Only a null result, such as
				// the literal null, reaches the "Could not deserialize command" branch.
				object o = jss.DeserializeObject(wsArgs[0]);
				if (o != null)
				{
					ReportSet rsnr;
					// forPreviewInsideIr is false here, so a requested chart part is not marked
					// for instant reports. rsnr is null whenever answr is anything other than
					// "OK".
					string answr = GenerateReportSet(o, false, out rsnr);
					Log.WriteToLog(LogArea.WebService, LogCommand.AddStringValue, "answr", answr);
					if (answr == "OK")
					{
						// The private builder turns ForInstantReports on. It is turned off again
						// before the set is stored, so the stored current set behaves as an
						// ordinary saved-style set.
						rsnr.ForInstantReports = false;
						AdHocContext.CurrentReportSet = rsnr;
					}
					// The status text, either "OK" or the builder's exception message, is wrapped
					// in a ResultStatus and serialized, whatever the outcome.
					toReturn = jss.Serialize(new ResultStatus(answr));
				}
				else
					toReturn = jss.Serialize(new ResultStatus("Could not deserialize command"));
			}
			else
			{
				toReturn = jss.Serialize(new ResultStatus("No report data obtained"));
			}

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GenerateReportSet");
			return toReturn;
		}
		/// <summary>
		/// Generates a constraint data.
		/// </summary>
		/// <param name="wsArgs">Arguments JSON object</param>
		/// <returns>The constraint data as a JSON string.</returns>
		public static string GetConstraintsData(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetConstraintsData");
			var constraintsData = new ConstraintsData();
			// A missing first argument becomes an empty string, so ConstraintsData.Initialize is
			// called in every case and the reply is always a serialized ConstraintsData.
			constraintsData.Initialize(wsArgs.Count > 0 ? wsArgs[0] : "");
			string toReturn = jss.Serialize(constraintsData);

			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodExitNote,
				"WebServiceRequestProcessor", "GetConstraintsData",
				LogCommand.AddStringValue, "toReturn", toReturn);

			return toReturn;
		}
		/// <summary>
		/// Gets the visualization configuration.
		/// </summary>
		/// <returns>JSON object with configuration.</returns>
		public static string GetVisualizationConfig()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "getVisualizationConfig");

			// When the license does not allow visualizations, the reply is a bare JSON string
			// message rather than the categories object. A client must tell these two reply shapes
			// apart.
			if (!License.Current.VisionAllowed)
			{
				string returnValue = jss.Serialize("Visualizations are not allowed by license");
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "getVisualizationConfig", LogCommand.AddStringValue, "toReturn", returnValue);
				return returnValue;
			}

			// return Categories - Charts - ( Name, Title, GifUrl, ImgUrl, DocUrl )
			var toReturn = new Dictionary<string, object>();

			var categories = new List<object>();

			foreach (string category in VisualizationsStorage.GetCategories())
			{
				// Resource keys are the names with spaces removed, so a category "Bar Charts"
				// looks up "BarCharts". A null or empty translation falls back to the raw name,
				// which then serves as the title.
				string localizedCategory = ManagedResources.Instance[category.Replace(" ", "")];
				localizedCategory = String.IsNullOrEmpty(localizedCategory) ? category : localizedCategory;

				var categoryData = new Dictionary<string, object>();
				categoryData["name"] = category;
				categoryData["title"] = localizedCategory;
				// The category is added to the list before its charts are gathered. charts is
				// attached after the inner loop, so a category with no usable chart still appears,
				// with an empty charts list.
				categories.Add(categoryData);

				var charts = new List<object>();

				foreach (string chart in VisualizationsStorage.GetCharts(category))
				{
					string localizedChart = ManagedResources.Instance[chart.Replace(" ", "")];
					localizedChart = String.IsNullOrEmpty(localizedChart) ? chart : localizedChart;

					var visualization = VisualizationsStorage.GetVisualization(category, chart);
					var chartData = new Dictionary<string, object>();
					// A chart whose visualization lookup returns null is skipped entirely. Its
					// empty chartData dictionary is dropped and does not reach the reply.
					if (visualization != null)
					{
						chartData["name"] = chart;
						chartData["title"] = localizedChart;

						chartData["gifUrl"] = visualization.GifUrl;
						chartData["imgUrl"] = visualization.ImgUrl;
						chartData["docUrl"] = visualization.DocUrl;

						charts.Add(chartData);
					}
				}
				categoryData["charts"] = charts;
			}

			// Reply shape: {categories:[{name, title, charts:[{name, title, gifUrl, imgUrl,
			// docUrl}]}]}, serialized by jss from nested dictionaries and lists.
			toReturn["categories"] = categories;

			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "getVisualizationConfig", LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Gets the schema.
		/// </summary>
		/// <param name="lazy">Whether to use lazy initialization.</param>
		/// <returns>JSON object with configuration.</returns>
		public static string GetSchema(bool lazy)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetSchema");

			// The first argument (false) and lazy are passed straight to the driver. In lazy mode
			// a table may come back with Fs null, and its fields are then written as the string
			// "LAZIED" below.
			DataBaseInfo[] schema = AdHocContext.Driver.GetSchemaInfo(false, lazy);

			// The JSON is written by hand rather than through jss. Names are escaped only for
			// backslash and double quote, and the order of the two Replace calls matters:
			// backslashes go first, otherwise the backslash added before each quote would be
			// doubled again, e.g. a"b must become a\"b.
			var sb = new StringBuilder("[");
			// Hidden-column table, with lower-cased keys by its name. CheckVisibility reads it for
			// every field before the field's Vi flag is used.
			Hashtable hash = AdHocSettings.HiddenColumnsLower;
			for (int iDatabase = 0; iDatabase < schema.Length; iDatabase++)
			{
				DataBaseInfo database = schema[iDatabase];
				string databaseText = database.Na;
				// The driver's placeholder category for a single database is shown to clients as
				// "Uncategorized". Every other category name is escaped and used as given.
				if (databaseText == "Single Database")
					databaseText = "Uncategorized";

				sb.Append("{\r\n");
				sb.Append("\"DataSourceCategory\":\"");
				sb.Append(databaseText.Replace("\\", "\\\\").Replace("\"", "\\\""));
				sb.Append("\",\r\n");
				// databaseWeight is always written as the string "0", not as a number.
				sb.Append("\"databaseWeight\":\"0\",\r\n");
				sb.Append("\"tables\":[\r\n");

				for (int iTable = 0; iTable < database.Ds.Length; iTable++)
				{
					DataSourceInfo dataSource = database.Ds[iTable];
					sb.Append("{\r\n");
					sb.Append("\"name\":\"");
					sb.Append(dataSource.Na.Replace("\\", "\\\\").Replace("\"", "\\\""));
					sb.Append("\",\r\n");
					sb.Append("\"sysname\":\"");
					sb.Append(dataSource.Id.Replace("\\", "\\\\").Replace("\"", "\\\""));
					sb.Append("\",\r\n");
					// The table type is inserted through string.Format without escaping, so its
					// ToString must not contain quotes.
					sb.Append(string.Format("\"tableType\":\"{0}\",\r\n", dataSource.Ty));
					sb.Append("\"fields\":");
					// Fs null marks a table whose fields were not loaded (lazy mode). The fields
					// key then holds the string "LAZIED" instead of an object, so clients must
					// accept both shapes.
					if (schema[iDatabase].Ds[iTable].Fs != null)
					{
						sb.Append("{");

						// Despite its name, isFirstField becomes true once one visible field has
						// been written. From then on every later visible field is preceded by a
						// comma. Hidden fields write nothing at all, so skipping them never leaves
						// a stray comma.
						bool isFirstField = false;
						foreach (var field in dataSource.Fs)
						{
							// CheckVisibility updates field.Vi from the hidden-columns table. It
							// must run before Vi is read on the next line.
							field.CheckVisibility(hash);
							if (field.Vi)
							{
								if (isFirstField)
									sb.Append(",");

								sb.Append("\r\n");
								isFirstField = true;
								sb.Append("\"");
								// Each field object is keyed by its alias from
								// FieldsToolkit.GetFieldAlias, with the field's name given as the
								// last argument, and the same alias string is repeated under
								// "name".
								sb.Append(FieldsToolkit.GetFieldAlias(field.Na, field.Id, field.Na).Replace("\\", "\\\\").Replace("\"", "\\\""));
								sb.Append("\":{\r\n");
								sb.Append("\"name\":\"");
								sb.Append(FieldsToolkit.GetFieldAlias(field.Na, field.Id, field.Na).Replace("\\", "\\\\").Replace("\"", "\\\""));
								sb.Append("\",\r\n");
								sb.Append("\"type\":\"");
								// "type" is the coarse category from JsonSchemaTextFieldType
								// (identifiers, dates, money, numeric or text). "typeGroup" is the
								// SqlTypeGroup enum name cast from the stored Stg value.
								sb.Append(JsonSchemaTextFieldType(field));
								sb.Append("\",\r\n");
								sb.Append("\"typeGroup\":\"");
								sb.Append(((SqlTypeGroup)field.Stg).ToString());
								sb.Append("\",\r\n");
								sb.Append("\"sqlType\": \"");
								// sqlType is written unescaped, straight from the field's TyS
								// text.
								sb.Append(field.TyS);
								sb.Append("\",\r\n");
								sb.Append("\"sysname\":\"");
								sb.Append(field.Id.Replace("\\", "\\\\").Replace("\"", "\\\""));
								sb.Append("\",\r\n");

								// allowedInFilters is written as a bare JSON boolean, not a quoted
								// string, unlike most values in this object.
								bool allowedInFilters = AdHocSettings.AdHocConfig.IsFieldAllowedInFilters(field.Id, field.Na);
								sb.Append("\"allowedInFilters\":" + (allowedInFilters ? "true" : "false") + ",\r\n");

								string filterAlias = FiltersToolkit.GetFilterAlias(field.Na, field.Id);
								// A null or empty filter alias is written as "", so the
								// filterAlias key is present on every field. It is the last key,
								// so no comma follows it.
								sb.Append("\"filterAlias\": \"" + (string.IsNullOrEmpty(filterAlias) ? "" : filterAlias.Replace("\\", "\\\\").Replace("\"", "\\\"")) + "\"\r\n");
								sb.Append("}");
							}
						}

						sb.Append("}\r\n");
					}
					else
						sb.Append("\"LAZIED\"\r\n");
					sb.Append("}");
					// Commas between tables and between databases are placed by index comparison,
					// so the last element of each array gets none and the output stays valid JSON.
					if (iTable < database.Ds.Length - 1)
						sb.Append(",");
					sb.Append("\r\n");
				}
				sb.Append("]\r\n");
				sb.Append("}");
				if (iDatabase < schema.Length - 1)
					sb.Append(",\r\n");
			}
			sb.Append("]");

			string toReturnValue = sb.ToString();
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetSchema");
			return toReturnValue;
		}
		/// <summary>
		/// Gets the fields' info.
		/// </summary>
		/// <param name="wsArgs">Array with one argument (table name).</param>
		/// <returns>Serialized fields data.</returns>
		public static string FindFields(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "FindFields", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			var toReturn = new List<object>();

			// A missing, empty or whitespace-only search term returns an empty JSON array at once,
			// without reading the schema.
			if (wsArgs.Count <= 0 || string.IsNullOrWhiteSpace(wsArgs[0]))
			{
				string emptyResult = jss.Serialize(toReturn);
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "FindFields");

				return emptyResult;
			}

			// Paging window over all matches: start and end are zero-based and inclusive, and the
			// defaults 0..19 give the first 20. Both are parsed only when three or more arguments
			// are sent, and a value that fails to parse falls back to its own default.
			int start = 0;
			int end = 19;
			if (wsArgs.Count >= 3)
			{
				if (!int.TryParse(wsArgs[1], out start))
					start = 0;

				if (!int.TryParse(wsArgs[2], out end))
					end = 19;
			}

			// Example: start 20 and end 39 give count 20. An end below the start gives a count of
			// zero or less, and nothing is collected, because toReturn.Count < count never holds.
			int count = end - start + 1;

			var includeRelatedTables = true;
			// When a fourth argument is sent, it must be exactly "true" to keep "Table.Field"
			// matching on. Any other text turns it off, while no fourth argument leaves it on.
			if (wsArgs.Count >= 4)
				includeRelatedTables = wsArgs[3] == "true";

			string searchString = wsArgs[0];

			// The user pattern is escaped first, and then its escaped * and ? become .* and ., so
			// "ord*id" becomes ord.*id and matches "OrderID" while a typed dot stays literal. The
			// named group searchString lets the replacement wrap exactly the matched part in
			// [h]...[/h].
			string suggestedSearch = "(?<searchString>" + Regex.Escape(searchString).Replace(@"\*", ".*").Replace(@"\?", ".") + ")";

			// Compiled once with IgnoreCase and reused for every table name below.
			Regex regex = StringToolkit.GetRegex(suggestedSearch, RegexOptions.IgnoreCase, false);

			// itemCounter counts every match seen so far, tables and fields alike, in schema
			// order. It is compared with start to skip matches that belong to earlier pages.
			var itemCounter = 0;
			foreach (DataBaseInfo databaseInfo in AdHocContext.Driver.GetSchemaInfo(false, false))
			{
				foreach (var dataSourceInfo in databaseInfo.Ds)
				{
					bool isTableMatched = regex.IsMatch(dataSourceInfo.Na);

					// A match before the window (itemCounter < start) is counted but not returned.
					// Table entries carry t="t", the database name, the table's display name and
					// id, and a highlighted name in hl.
					if (isTableMatched && itemCounter >= start && toReturn.Count < count)
						toReturn.Add(new 
						{
							t = "t",
							db = databaseInfo.Na,
							n = dataSourceInfo.Na,
							id = dataSourceInfo.Id,
							hl = regex.Replace(dataSourceInfo.Na, "[h]${searchString}[/h]")
						});

					// Once the page is full this leaves the current database's table loop. Later
					// databases are still entered, but each of them breaks here on its first
					// table.
					if (toReturn.Count >= count)
						break;

					// Counted after the add check, so at the check itemCounter equals the
					// zero-based index of this match among all matches.
					itemCounter += isTableMatched ? 1 : 0;

					foreach (var fieldInfo in dataSourceInfo.Fs)
					{
						// A field matches on its own name or, when related tables are included, on
						// "Table.Field". For example, the search "orders.amount" finds the field
						// Amount of the table Orders, because the escaped dot only matches a
						// literal dot.
						bool isFieldMatched = regex.IsMatch(fieldInfo.Na) ||
							includeRelatedTables && regex.IsMatch(dataSourceInfo.Na + "." + fieldInfo.Na);

						// Field entries carry t="f" and both table data (n_t, id_t, hl_t) and
						// field data (n_f, id_f, hl_f). Their highlights use the static
						// Regex.Replace with the same pattern and IgnoreCase, instead of the
						// compiled regex.
						if (isFieldMatched && itemCounter >= start && toReturn.Count < count)
							toReturn.Add(new 
							{
								t = "f",
								db = databaseInfo.Na,
								n_t = dataSourceInfo.Na,
								id_t = dataSourceInfo.Id,
								hl_t = Regex.Replace(dataSourceInfo.Na, suggestedSearch, "[h]${searchString}[/h]", RegexOptions.IgnoreCase),
								n_f = fieldInfo.Na,
								id_f = fieldInfo.Id,
								hl_f = Regex.Replace(fieldInfo.Na, suggestedSearch, "[h]${searchString}[/h]", RegexOptions.IgnoreCase)
							});

						// Ends only the field loop. The table check on the next iteration then
						// ends this database, because the page is already full.
						if (toReturn.Count >= count)
							break;

						itemCounter += isFieldMatched ? 1 : 0;
					}
				}
			}

			string toSerialize = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "FindFields");
			return toSerialize;
		}
		/// <summary>
		/// Gets the fields' info.
		/// </summary>
		/// <param name="wsArgs">Array with one argument (table name).</param>
		/// <returns>Serialized fields data.</returns>
		public static string GetFieldsInfo(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetFieldsInfo", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			// Returned unchanged, as plain text rather than JSON, when the argument is missing or
			// empty or the driver returns null for the table.
			string toReturn = "Datasource not found";

			if (wsArgs.Count >= 1 && !string.IsNullOrEmpty(wsArgs[0]))
			{
				// wsArgs[0] is the table identifier exactly as the driver expects it.
				FieldInfo[] fields = AdHocContext.Driver.GetFieldsInfo(wsArgs[0]);
				if (fields != null)
				{
					var hash = AdHocSettings.HiddenColumnsLower;
					// Hand-built JSON in the same style as GetSchema, but here the fields form an
					// array of objects rather than an alias-keyed object, and each one adds
					// isSpParameter.
					var sb = new StringBuilder("{\"fields\":[");

					// As in GetSchema, isFirstField turns true after the first visible field
					// written and puts a comma before every later one. Hidden fields are skipped
					// without output.
					bool isFirstField = false;
					foreach (FieldInfo fi in fields)
					{
						fi.CheckVisibility(hash);
						if (fi.Vi)
						{
							if (isFirstField)
								sb.Append(",");
							sb.Append("\r\n");
							isFirstField = true;
							sb.Append("{\r\n");
							sb.Append("\"name\":\"");
							sb.Append(FieldsToolkit.GetFieldAlias(fi.Na, fi.Id, fi.Na).Replace("\\", "\\\\").Replace("\"", "\\\""));
							sb.Append("\",\r\n");
							sb.Append("\"type\":\"");
							sb.Append(JsonSchemaTextFieldType(fi));
							sb.Append("\",\r\n");
							sb.Append("\"typeGroup\":\"");
							sb.Append(((SqlTypeGroup)fi.Stg).ToString());
							sb.Append("\",\r\n");
							sb.Append("\"sqlType\": \"");
							sb.Append(fi.TyS);
							sb.Append("\",\r\n");
							// isSpParameter is the bool's ToString, so its value is the string
							// "True" or "False" rather than a JSON boolean.
							sb.Append(string.Format("\"isSpParameter\":\"{0}\",\r\n", fi.isSpParam));
							sb.Append("\"sysname\":\"");
							sb.Append(fi.Id.Replace("\\", "\\\\").Replace("\"", "\\\""));
							sb.Append("\",\r\n");

							bool allowedInFilters = AdHocSettings.AdHocConfig.IsFieldAllowedInFilters(fi.Id, fi.Na);
							sb.Append("\"allowedInFilters\":" + (allowedInFilters ? "true" : "false") + ",\r\n");

							string filterAlias = FiltersToolkit.GetFilterAlias(fi.Na, fi.Id);
							sb.Append("\"filterAlias\": \"" + (String.IsNullOrEmpty(filterAlias) ? "" : filterAlias.Replace("\\", "\\\\").Replace("\"", "\\\"")) + "\"\r\n");
							sb.Append("}");
						}
					}
					sb.Append("]}");
					toReturn = sb.ToString();
				}
			}

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetFieldsInfo");
			return toReturn;
		}
		/// <summary>
		/// Gets current field formats list.
		/// </summary>
		/// <param name="type">Field SQL type.</param>
		/// <returns>The list of field formats.</returns>
		private static List<string> GetFieldFormatsList(SqlType type)
		{
			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodCallNote,
				"WebServiceRequestProcessor", "GetFieldFormatsList",
				LogCommand.AddVariableBaseDesc, "type", type, true);

			var formatsData = new List<string>();

			// Formats are looked up by the name of the type's SqlTypeGroup. The Hashtable maps
			// group names to ListItemCollections.
			Hashtable formats = ResponseServer.GetFormatList(Utility.GetSqlTypeGroup(type).ToString(), false);

			// Only the collection under the empty key is used. The result is a flat list of text,
			// value, text, value... and it is empty when that key is absent.
			if (formats.ContainsKey(""))
			{
				foreach (ListItem item in (ListItemCollection)formats[""])
				{
					formatsData.Add(item.Text);
					formatsData.Add(item.Value);
				}
			}

			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodExitNote,
				"WebServiceRequestProcessor", "GetFieldFormatsList",
				LogCommand.AddStringListBaseDesc, "formatsData", formatsData, true, true);

			return formatsData;
		}
		/// <summary>
		/// Gets current field formats list with default value.
		/// </summary>
		/// <returns>The list of field formats with default value.</returns>
		/// <param name="type">Field SQL type.</param>
		private static List<string> GetFieldFormatsListWithDefault(SqlType type)
		{
			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodCallNote,
				"WebServiceRequestProcessor", "GetFieldFormatsListWithDefault",
				LogCommand.AddVariableBaseDesc, "type", type, true);

			// Starts from the same text/value pairs and then appends one trailing entry: the
			// default format key for the type's group, or "" when no format claims that group.
			List<string> formatsData = GetFieldFormatsList(type);
			var defaults = new Hashtable();

			// Maps each SqlTypeGroup to the key of the format that declares itself the default for
			// it. When two formats claim the same group, the later key in AllKeys overwrites the
			// earlier one.
			foreach (string key in AdHocSettings.Formats.AllKeys)
			{
				IFormat format = AdHocSettings.Formats.Get(key);
				if (format.DefaultFor != SqlTypeGroup.None)
					defaults[format.DefaultFor] = key;
			}

			string defaultFormat = "";
			// Hashtable order is unspecified, but each group appears only once as a key, so at
			// most one entry can match and the break only saves time.
			foreach (SqlTypeGroup g in defaults.Keys)
			{
				if (Utility.GetSqlTypeGroup(type) == g)
				{
					defaultFormat = (string)defaults[g];
					break;
				}
			}

			// The list length is therefore always odd (pairs plus one), and the client reads the
			// default from the last item.
			formatsData.Add(defaultFormat);

			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodExitNote,
				"WebServiceRequestProcessor", "GetFieldFormatsListWithDefault",
				LogCommand.AddStringListBaseDesc, "formatsData", formatsData, true, true);

			return formatsData;
		}
		/// <summary>
		/// Gets current field filter operators list.
		/// </summary>
		/// <param name="sqlType">The SQL type.</param>
		/// <param name="isStoredProc">Whether the table the given column is a stored procedure.</param>
		/// <param name="columnName">The name of column for which operators list is built.</param>
		/// <returns>Current field filter operators list.</returns>
		private static List<string> GetFieldFilterOperators(SqlType sqlType, bool isStoredProc, string columnName)
		{
			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodCallNote,
				"WebServiceRequestProcessor", "GetFieldFilterOperators",
				LogCommand.AddVariableBaseDesc, "sqlType", sqlType, true,
				LogCommand.AddVariableBaseDesc, "isStoredProc", isStoredProc, true,
				LogCommand.AddStringValue, "columnName", columnName);

			// The operator list is a Hashtable of group name to ListItemCollection, chosen by SQL
			// type, stored-procedure flag and column name.
			Hashtable operators = ResponseServer.GetOperatorList(sqlType, isStoredProc, columnName);

			// Group names are copied into an array and sorted, so groups come out in a fixed order
			// however the Hashtable enumerates them.
			string[] keys = new string[operators.Count];
			int keyIter = 0;
			foreach (string key in operators.Keys)
			{
				keys[keyIter] = key;
				keyIter++;
			}

			Array.Sort(keys);
			List<string> result = new List<string>();

			for (int KeyIter = 0; KeyIter < keys.Length; KeyIter++)
			{
				result.Add(keys[KeyIter]);
				// Each group is written as its name, the marker "###OPTGROUP###", and then
				// text/value pairs of its operators. For example, a group G with one operator
				// gives [G, ###OPTGROUP###, text, value], and the client splits the flat list on
				// the markers.
				result.Add("###OPTGROUP###");
				foreach (ListItem operatorListItem in (ListItemCollection)operators[keys[KeyIter]])
				{
					result.Add(operatorListItem.Text);
					result.Add(operatorListItem.Value);
				}
			}

			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodExitNote,
				"WebServiceRequestProcessor", "GetFieldFilterOperators",
				LogCommand.AddStringListBaseDesc, "result", result, true, true);

			return result;
		}

		/// <summary>
		/// Gets the formats available for the given field.
		/// </summary>
		/// <param name="wsArgs">Array with field name.</param>
		/// <returns>JSON string with formats.</returns>
		public static string GetFieldFormats(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetFieldFormats", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			var result = new ResultStatus();
			// The list must hold at least one item, because wsArgs[0] is indexed without a count
			// check. An empty name answers "Field not set" in the status.
			if (!String.IsNullOrEmpty(wsArgs[0]))
			{
				result.Value = "OK";
				// The field name is resolved through Field.DbColumn to reach its SqlType. The
				// formats depend only on the type group.
				List<string> formatsData = GetFieldFormatsList(new Field(wsArgs[0]).DbColumn.SqlType);
				// AdditionalData carries the flat text/value pairs from GetFieldFormatsList.
				result.AdditionalData = formatsData.ToArray();
			}
			else
				result.Value = "Field not set";

			var toReturn = jss.Serialize(result);

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetFieldFormats", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Provides ajax request for get field info.
		/// </summary>
		/// <param name="wsArgs">Query parameters.</param>
		/// <returns>Field format list as JSON string.</returns>
		public static string GetFieldFormatsWithDefault(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetFieldFormatsWithDefault", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			var result = new ResultStatus();
			if (!String.IsNullOrEmpty(wsArgs[0]))
			{
				result.Value = "OK";
				// Same as GetFieldFormats, except that the array ends with the default format key
				// for the field's type, or "".
				List<string> formatsData = GetFieldFormatsListWithDefault(new Field(wsArgs[0]).DbColumn.SqlType);
				result.AdditionalData = formatsData.ToArray();
			}
			else
				result.Value = "Field not set";

			var toReturn = jss.Serialize(result);

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetFieldFormatsWithDefault", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the formats available and filter operators for the given field.
		/// </summary>
		/// <param name="wsArgs">Array with field name.</param>
		/// <returns>JSON string with formats.</returns>
		public static string GetFieldFormatsAndOperators(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetFieldFormatsAndOperators", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			var result = new ResultStatus();

			if (!String.IsNullOrEmpty(wsArgs[0]))
			{
				// Both lists come from the column. Its stored-procedure flag and full name also
				// decide which operators are offered.
				Column column = new Field(wsArgs[0]).DbColumn;
				List<string> operators = GetFieldFilterOperators(
					column.SqlType,
					column.Table.Type == TableType.StoredProcedure,
					column.FullName);

				List<string> formatsData = GetFieldFormatsListWithDefault(column.SqlType);

				// Value holds the number of operator entries, counted before the formats are
				// appended, so the client can split the combined array. For example, Value "9"
				// means items 0..8 are operators with their group markers, and the rest are format
				// pairs plus the trailing default.
				result.Value = operators.Count.ToString();
				operators.AddRange(formatsData);
				result.AdditionalData = operators.ToArray();
			}
			else
				result.Value = "Field not set";

			string toReturn = jss.Serialize(result);

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetFieldFormatsAndOperators", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}

		/// <summary>
		/// Gets the report preview.
		/// </summary>
		/// <param name="wsArgs">Array with one argument (Serialized command).</param>
		/// <returns>HTML if generated, Error string if not.</returns>
		public static string GetReportPreview(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportPreview", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			string toReturn;
			if (wsArgs.Count > 0 && !String.IsNullOrEmpty(wsArgs[0]))
			{
				object o = jss.DeserializeObject(wsArgs[0]);
				if (o != null)
				{
					ReportSet rs;
					// forPreviewInsideIr is true here, so a chart part, when one is requested, is
					// marked for instant reports. The built set is not stored as current.
					string outputR = GenerateReportSet(o, true, out rs);
					Log.WriteToLog(LogArea.WebService, LogCommand.AddStringValue, "outputR", outputR);
					if (outputR == "OK")
					{
						// Preview limits: the grid width is minimized and both the set and its
						// detail part (when present) are capped at 10 rows.
						rs.MinimizeGridWidth = true;
						rs.Top = 10;
						Report detailOrNull = rs.ExistingDetailOrNull;
						if (detailOrNull != null) detailOrNull.Top = 10;
						rs.JoinedTables.AllowNulls = true;
						// Rendered without thumbnails, logo or client-side sorting. The numeric
						// arguments are fixed at 0.
						outputR = new HtmlOutputGenerator("html") {RenderingOptions = {WithoutThumbnails = true, ShowLogo = false, AllowClientSorting = false}}.GenerateHtml(rs, false, true, 0, 0);
						// Only the inner HTML of the body element is returned. The start skips
						// past the '>' that closes the opening body tag, and the end is where
						// "</body" begins, so the rendered page must contain both tags.
						int startPosition = outputR.IndexOf("<body", StringComparison.Ordinal);
						startPosition = outputR.IndexOf(">", startPosition, StringComparison.Ordinal) + 1;
						int endPosition = outputR.IndexOf("</body", StringComparison.Ordinal);
						outputR = outputR.Substring(startPosition, endPosition - startPosition);
						toReturn = outputR;
					}
					else
						toReturn = outputR;
				}
				else
					toReturn = "Could not deserialize command";
			}
			else
			{
				toReturn = "No report data obtained";
			}

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportPreview");
			return toReturn;
		}
		/// <summary>
		/// Gets the new report set preview.
		/// </summary>
		/// <param name="wsArgs">The ws args.</param>
		/// <returns>HTML if generated, Error string if not.</returns>
		public static string GetNewReportSetPreview(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetNewReportSetPreview",
				LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string toReturn;
			try
			{
				// Only an empty list is rejected here. An empty or malformed string in wsArgs[0]
				// reaches the JSON builder, and its exception is caught below.
				if (wsArgs.Count == 0)
				{
					throw new WebServiceException("Missing or empty wsArg[0] parameter for 'GetNewReportSetPreview' method");
				}
				// Uses the shared base-class JSON builder. The resulting set is rendered but not
				// stored as the session's current set.
				var reportSet = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson(wsArgs[0], true, false, null);

				// A request parameter iic=1 asks rendering to invalidate cached results. The flag
				// goes to StaticSharedStorage, or to the session's storage when TrySetEntity
				// refuses it.
				if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["iic"]) && HttpContext.Current.Request.Params["iic"] == "1")
				{
					if (!StaticSharedStorage.TrySetEntity("FORCEINVALIDATEINCACHE", "true"))
					{
						AdHocContext.Storage["FORCEINVALIDATEINCACHE"] = "true";
					}
				}
				reportSet.JoinedTables.AllowNulls = true;
				var generator = new HtmlOutputGenerator("html")
				{
					RenderingOptions =
					{
						ShowLogo = false,
						WithoutThumbnails = true,
						AllowClientSorting = false
					}
				};
				// To prevent unnecessary usage of thumbnails and JSON stringifications
				reportSet.SetVolatileOption(StandardVolatileOption.IsHtmlRender, true);
				// The IsHtmlRender option brackets only this render call and is removed right
				// after it.
				toReturn = generator.GenerateHtml(reportSet, true, true, 0, 0);
				reportSet.RemoveVolatileOption(StandardVolatileOption.IsHtmlRender);
				// Body inner HTML is extracted the same way as in GetReportPreview.
				int startPosition = toReturn.IndexOf("<body", StringComparison.Ordinal);
				startPosition = toReturn.IndexOf(">", startPosition, StringComparison.Ordinal) + 1;
				int endPosition = toReturn.IndexOf("</body", StringComparison.Ordinal);
				toReturn = toReturn.Substring(startPosition, endPosition - startPosition);

				// The cache-invalidation flag is cleared after the render, in whichever store
				// accepts the null, so a later render in the same context starts without it.
				if (!StaticSharedStorage.TrySetEntity("FORCEINVALIDATEINCACHE", null))
				{
					AdHocContext.Storage["FORCEINVALIDATEINCACHE"] = null;
				}
			}
			catch (Exception X)
			{
				// Any failure is logged, and its message is returned as plain text in place of
				// HTML.
				Log.WriteError("Failed to generate report set preview", X);
				toReturn = X.Message;
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor",
				"GetNewReportSetPreview");
			return toReturn;
		}
		/// <summary>
		/// Sets the report set as the current CRS.
		/// </summary>
		/// <param name="wsArgs">Array of one argument (Serialized command).</param>
		/// <returns>OK if sets, error otherwise.</returns>
		public static string SetReportSetAsCrs(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "SetReportSetAsCrs", LogCommand.AddStringListBaseDesc,
				"wsArgs", wsArgs, true, true);
			string toReturn;
			if (wsArgs.Count > 0 && !String.IsNullOrEmpty(wsArgs[0]))
			{
				try
				{
					// The current set is replaced only when parsing succeeds. On an exception the
					// previous current set stays in place, and the exception message is returned.
					AdHocContext.CurrentReportSet = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson(wsArgs[0], true, false, null);
					toReturn = "OK";
				}
				catch (Exception X)
				{
					toReturn = X.Message;
				}
			}
			else
			{
				toReturn = "No report data obtained";
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "SetReportSetAsCrs");
			return toReturn;
		}
		/// <summary>
		/// Prints the report set.
		/// </summary>
		/// <param name="wsArgs">Argument string (Serialized command).</param>
		/// <param name="response">Reponse object.</param>
		/// <returns>OK if sets, error otherwise.</returns>
		public static string PrintReportSet(List<string> wsArgs, HttpResponse response)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "PrintReportSet");
			string toReturn = "";

			if (wsArgs.Count > 0 && !String.IsNullOrEmpty(wsArgs[0]))
			{
				string jsonReportSetData = wsArgs[0];
				try
				{
					// The print page comes from a second request. The set is stored as current,
					// and then the browser is redirected to the response server's htmlreport page
					// with print=1.
					AdHocContext.CurrentReportSet = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson(jsonReportSetData, true, false, null);
					Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "PrintReportSet");
					// Redirect with endResponse false, followed by CompleteRequest, ends the
					// request without the ThreadAbortException that a plain Redirect raises. The
					// method then still returns "" to its caller.
					response.Redirect(AdHocSettings.ResponseServerWithDelimiter + "p=htmlreport&print=1", false);
					HttpContext.Current.ApplicationInstance.CompleteRequest();
				}
				catch (Exception X)
				{
					Log.WriteError("Failed to print report set", X);
					toReturn = X.Message;
				}
			}
			else
			{
				toReturn = "Wrong arguments were passed";
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "PrintReportSet", LogCommand.AddStringValue, "result", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Export the report set.
		/// </summary>
		/// <param name="wsArgs">Argument string (Serialized command).</param>
		/// <param name="response">Reponse object.</param>
		/// <returns>OK if sets, error otherwise.</returns>
		public static string ExportReportSet(List<string> wsArgs, HttpResponse response)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "ExportReportSet");
			string toReturn = "";

			// At least two arguments are needed: the JSON of the set and the output type key.
			if (wsArgs.Count > 1 && !String.IsNullOrEmpty(wsArgs[0]))
			{
				string jsonReportSetData = wsArgs[0];
				// "XLS" is mapped to the output type key "XLS(MIME)". Every other key is used as
				// given, e.g. "DOC".
				string format = wsArgs[1] == "XLS" ? "XLS(MIME)" : wsArgs[1];

				try
				{
					ReportSet rs = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson(jsonReportSetData, true, false, null);
					// When no generator is registered under the key (null), nothing is exported
					// and the method returns "" without writing to the response.
					ReportOutputGenerator generator = AdHocSettings.OutputTypes[format];

					if (generator != null)
					{
						// The number of exported rows is capped by the configured export limit.
						rs.Top = AdHocSettings.ExportLimit;

						// The output starts as an empty file named by a new GUID and is replaced
						// by the generator's output on success.
						IContentGenerator outputData = new FileContentGenerator(Guid.NewGuid().ToString(), new byte[]{}, "");

						try
						{
							// The Exporting flag and the Word or Excel flag are set on the
							// session's current set, not on rs, for the duration of
							// GenerateOutput, and are removed after it returns.
							AdHocContext.CurrentReportSet.SetVolatileOption(StandardVolatileOption.Exporting, true);
							if (format == "DOC")
							{
								AdHocContext.CurrentReportSet.SetVolatileOption(StandardVolatileOption.ExportToWord, true);
							}
							if (format == "XLS(MIME)")
							{
								AdHocContext.CurrentReportSet.SetVolatileOption(StandardVolatileOption.ExportToExcel, true);
							}
							outputData = generator.GenerateOutput(rs);
							AdHocContext.CurrentReportSet.RemoveVolatileOption(StandardVolatileOption.ExportToWord);
							AdHocContext.CurrentReportSet.RemoveVolatileOption(StandardVolatileOption.ExportToExcel);
							AdHocContext.CurrentReportSet.RemoveVolatileOption(StandardVolatileOption.Exporting);
						}
						catch (OutOfMemoryException X)
						{
							// Out of memory during generation is logged together with the format,
							// the generator and the current set, and is answered with HTTP status
							// 507. TaskExists reads that same code from task responses.
							Log.WriteToLog(LogArea.ResponseServer, LogCommand.AddStringValue, "", "GenerateOutput error");
							Log.WriteError(Log.AddStringValue("key", format) +
										Log.AddVariableBaseDesc("reportGen", generator, true) +
										Log.AddReportSetData("AdHocContext.CurrentReportSet", AdHocContext.CurrentReportSet),
										X);
							// The status description is the localized
							// InsufficientSystemResourcesMessage with the format inserted at {0}.
							response.StatusCode = 507;
							response.StatusDescription = String.Format(ManagedResources.Instance["InsufficientSystemResourcesMessage"], format);
							response.End();
						}

						// With RedirectExports on, the output is registered with the response
						// server and the client is redirected to fetch it by its fid. Otherwise
						// the file is rendered straight into this response.
						if (AdHocSettings.RedirectExports)
						{
							string url = AdHocSettings.ResponseServerWithDelimiter + "fid=" + ResponseServer.Add(outputData);
							try
							{
								response.Redirect(url, false);
								HttpContext.Current.ApplicationInstance.CompleteRequest();
							}
							catch (Exception X)
							{
								Log.WriteError("", X);
								response.Write(url.ToCharArray(), -200, url.Length);
							}
						}
						else
						{
							ResponseServer.RenderContentToResponse(response, outputData);
							HttpContext.Current.ApplicationInstance.CompleteRequest();
						}

					}
				}
				catch (Exception X)
				{
					Log.WriteError("Failed to export report set", X);
					toReturn = X.Message;
				}
			}
			else
			{
				toReturn = "Wrong arguments were passed";
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "ExportReportSet");
			return toReturn;
		}

		/// <summary>
		/// Gets the current CRS report parts.
		/// </summary>
		/// <returns>TAB-delimeted names of reports in the current CRS.</returns>
		public static string GetCrsReportParts()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetCrsReportParts");

			ReportSet crs = AdHocContext.CurrentReportSet;
			// The current set is stored as the current master before its parts are listed.
			Utility.StoreReportSetAsCurrentMaster(crs);

			// The reply is a JSON array built from the Reports collection's ToArray().
			string toReturn = jss.Serialize(crs.Reports.ToArray());

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsReportParts",
						LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the tables of current CRS.
		/// </summary>
		/// <returns>Returns a serialized string list with the names of the tables.</returns>
		public static string GetCrsTables()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetCrsTables");
			List<string> tables = new List<string>();
			// Collects table full names from every part's combined joined tables. A table used by
			// several parts is listed once, in first-seen order.
			foreach (Report report in AdHocContext.CurrentReportSet.Reports.All)
			{
				foreach (JoinedTable joinedTable in report.GetCombinedJoinedTables())
				{
					if (!tables.Contains(joinedTable.DbTable.FullName))
						tables.Add(joinedTable.DbTable.FullName);
				}
			}
			string toReturn = jss.Serialize(tables.ToArray());
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsTables", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Renders a whole report set to HTML for the web service. It prepares the shared cache
		/// flags and the results interval, renders, then appends a cache-time note and a
		/// license-expiry warning when they apply. Any exception becomes the returned text.
		/// </summary>
		internal static string GetRenderedReportSetInner(bool withoutThumbnails, bool useCache, ReportSet reportSet)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetRenderedReportSetInner", LogCommand.AddVariableBaseDesc, "useCache", useCache, true);
			// The set is stored as the current master before rendering. Callers that need it as
			// the current set assign that themselves.
			Utility.StoreReportSetAsCurrentMaster(reportSet);
			string toReturn;
			try
			{
				// iic=1 in the request forces cache invalidation, as in GetNewReportSetPreview.
				if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["iic"]) && HttpContext.Current.Request.Params["iic"] == "1")
				{
					if (!StaticSharedStorage.TrySetEntity("FORCEINVALIDATEINCACHE", "true"))
					{
						AdHocContext.Storage["FORCEINVALIDATEINCACHE"] = "true";
					}
				}
				// useCache false also forces invalidation, but this write goes only to the
				// session's storage, not to StaticSharedStorage.
				if (!useCache)
				{
					AdHocContext.Storage["FORCEINVALIDATEINCACHE"] = "true";
				}
				// fromCache is reset to false before rendering, so a value left by an earlier
				// render is not read as this one's. It is read back after the render.
				if (!StaticSharedStorage.TrySetEntity("fromCache", false))
				{
					AdHocContext.Storage["fromCache"] = false;
				}
				// A results request parameter becomes a ResultsInterval volatile option. Without
				// the parameter, any interval left from an earlier call is removed.
				if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["results"]))
				{
					reportSet.SetVolatileOption(StandardVolatileOption.ResultsInterval, new Interval(HttpContext.Current.Request.Params["results"]));
				}
				else
				{
					reportSet.RemoveVolatileOption(StandardVolatileOption.ResultsInterval);
				}
				// To prevent unnecessary usage of thumbnails and JSON stringifications
				reportSet.SetVolatileOption(StandardVolatileOption.IsHtmlRender, true);
				// The caller decides on thumbnails. The remaining flags and the zero sizes are
				// fixed for this web-service render.
				toReturn = reportSet.RenderHtml(withoutThumbnails, true, false, false, 0, 0);
				reportSet.RemoveVolatileOption(StandardVolatileOption.IsHtmlRender);

				// The invalidation flag is cleared after the render, in whichever store accepts
				// it.
				if (!StaticSharedStorage.TrySetEntity("FORCEINVALIDATEINCACHE", null))
				{
					AdHocContext.Storage["FORCEINVALIDATEINCACHE"] = null;
				}

				// Image tag URLs are adjusted for localhost before the extra message divs are
				// appended.
				toReturn = Utility.FixImgTagUrlsForLocalhost(toReturn);
				bool fromCache = false;
				string cacheMoment = null;

				// Each value is read from StaticSharedStorage first and from the session's storage
				// when it is null there, the same fallback order used when writing.
				object fromCacheObj = StaticSharedStorage.Entity("fromCache") ?? AdHocContext.Storage["fromCache"];
				object cacheMomentObj = StaticSharedStorage.Entity("cacheMoment") ?? AdHocContext.Storage["cacheMoment"];
				// Both values must exist for the cache note. A fromCache that is not a bool is
				// logged and treated as not cached, and a failing ToString on the moment also
				// cancels the note.
				if (fromCacheObj != null && cacheMomentObj != null)
				{
					try
					{
						fromCache = (bool)fromCacheObj;
					}
					catch (Exception exc)
					{
						Log.WriteError(
							Log.AddStringListBaseDesc("wsArgs", new List<string> { reportSet.ReportFullName }, true, true) +
							Log.AddVariableBaseDesc("fromCacheObj", fromCacheObj, true),
							exc);
						fromCache = false;
					}
					if (fromCache)
					{
						try
						{
							cacheMoment = cacheMomentObj.ToString();
						}
						catch (Exception exc)
						{
							Log.WriteError(
								Log.AddStringListBaseDesc("wsArgs", new List<string> { reportSet.ReportFullName }, true, true) +
								Log.AddVariableBaseDesc("cacheMomentObj", cacheMomentObj, false),
								exc);
							fromCache = false;
						}
					}
				}

				// HTML served from cache gets a small grey "Updated" note followed by the cache
				// moment, appended after the report.
				if (fromCache)
				{
					Log.WriteToLog(LogArea.WebService, LogCommand.AddSimpleMessage, "reportHtml was taken from cache");
					toReturn += "<div id=\"updatedMsgDiv\" style=\"text-align:left; font-size:10px; font-weight:bold; font-family:Tahoma; color:#A5A5A5;\">" +
									ManagedResources.Instance["Updated"] + cacheMoment + "</div>";
				}

				// An expiring license with fewer than 8 days left appends a warning. For example,
				// 7 days gives "Your License Key Will Expire In 7 Days.", and 8 or more days gives
				// nothing.
				if (License.Current.CanExpire && (License.Current.DaysToTotalExpire < 8))
				{
					toReturn += "<div id=\"expireMsgDiv\" style=\"text-align:left; font-size:10px; font-weight:bold; font-family:Tahoma; color:#A5A5A5;\">" +
									"Your License Key Will Expire In " + License.Current.DaysToTotalExpire + " Days.</div>";
				}
			}
			catch (Exception X)
			{
				// Any failure is logged with the report name and set data, and the exception
				// message replaces the HTML.
				Log.WriteError(Log.AddStringListBaseDesc("wsArgs", new List<string> { reportSet.ReportFullName }, true, true) +
							Log.AddReportSetData("reportSet", reportSet), X);
				toReturn = X.Message;
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetRenderedReportSetInner");
			return toReturn;
		}
		/// <summary>
		/// Gets rendered report set.
		/// </summary>
		/// <param name="wsArgs">Array with report sets's name arg.</param>
		/// <returns>Rendered report set as a HTML string.</returns>
		public static string GetRenderedReportSet(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetRenderedReportSet", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string reportName = "";
			// An empty or missing name skips loading and leaves the current set as it was. That
			// set is then rendered if it exists.
			if (wsArgs.Count > 0 && !string.IsNullOrEmpty(wsArgs[0])) reportName = wsArgs[0];

			string toReturn = "";
			if (!string.IsNullOrEmpty(reportName))
			{
				try
				{
					// Names starting with "(AUTO)_" are loaded through Utility.LoadAutoDdReport,
					// and all other names as saved filtered report sets.
					if (!wsArgs[0].StartsWith("(AUTO)_"))
					{
						AdHocContext.CurrentReportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
					}
					else
					{
						AdHocContext.CurrentReportSet = Utility.LoadAutoDdReport(wsArgs[0]);
					}
				}
				catch (Exception X)
				{
					Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) +
									Log.AddStringValue("ddkvalue", HttpContext.Current.Request.Params["ddkvalue"]), X);

					toReturn = X.Message;
					// On a load failure the current set is cleared and the exception message
					// becomes the reply.
					AdHocContext.CurrentReportSet = null;
				}
			}

			// A null set with no error text gets the localized "report not found" message.
			if (AdHocContext.CurrentReportSet == null && string.IsNullOrEmpty(toReturn))
			{
				toReturn = ManagedResources.Instance["js_ReportNotFound"];
			}

			// Any text in toReturn at this point is an error and is returned without rendering.
			if (!string.IsNullOrEmpty(toReturn))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddVariableBaseDesc, "AdHocContext.CurrentReportSet", AdHocContext.CurrentReportSet, false);
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetRenderedReportSet");
				return toReturn;
			}

			var reportSetToRender = AdHocContext.CurrentReportSet;
			// previewResults, when it parses as an integer, changes Top on the current set object
			// itself, not on a copy.
			string parameter = HttpContext.Current.Request.Params["previewResults"];
			int top;
			if (!string.IsNullOrEmpty(parameter) && int.TryParse(parameter, out top))
				reportSetToRender.Top = top;

			// Thumbnails are included (withoutThumbnails false) and the cache may be used.
			toReturn = GetRenderedReportSetInner(false, true, reportSetToRender);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetRenderedReportSet");
			return toReturn;
		}

		/// <summary>
		/// Checks whethe the report part with specified name exists
		/// </summary>
		/// <param name="wsArgs">Array with report part name</param>
		/// <returns>"true" - if the report part exists, otherwise - "false".</returns>
		public static string CheckReportPartExist(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "CheckReportPartExist",
							LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			if (wsArgs.Count < 1)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "CheckReportPartExist",
						LogCommand.AddStringValue, "toReturn", "Wrong argument count.");
				return "Wrong argument count.";
			}

			if (string.IsNullOrEmpty(wsArgs[0]))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "CheckReportPartExist",
						LogCommand.AddStringValue, "toReturn", "Report part name now set");
				return "Report part name now set";
			}
			string reportPartName = wsArgs[0];
			// Existence is checked by loading the set under that name. The reply is the JSON
			// literal true or false, while the argument errors above are plain text.
			ReportSet source = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportPartName);
			string toReturn = source != null ? jss.Serialize(true) : jss.Serialize(false);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "CheckReportPartExist",
					LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}

		/// <summary>
		/// Updates and gets the report part HTML.
		/// </summary>
		/// <param name="reportSet">The target report set.</param>
		/// <param name="wsArgs">Array with 2 or more arguments.</param>
		/// <returns>HTML for one report part.</returns>
		private static string UpdateAndGetReportPartPreview(ReportSet reportSet, List<string> wsArgs)
		{
			// Arguments after the wrapper removes the set name: [0] the part@set name to place,
			// [1] the name of the part being replaced, [2] cells in row, [3] top, [4] width, [5]
			// height, [6] print flag. wsArgs[1] is read unconditionally, so at least two items are
			// needed.
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "UpdateAndGetReportPartPreview",
							LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			if (string.IsNullOrEmpty(wsArgs[0]))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "UpdateAndGetReportPartPreview",
						LogCommand.AddStringValue, "toReturn", "Report part name now set");
				return "Report part name now set";
			}
			string reportPartUrlName = wsArgs[0];
			string reportPartName = wsArgs[1];
			int cellsInRow;
			try
			{
				// A value that does not convert, or is missing, is logged and becomes 1. Anything
				// above 3 is clamped to 3, e.g. "5" gives 3.
				cellsInRow = Convert.ToInt32(wsArgs[2]);
			}
			catch (Exception X)
			{
				Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddStringValue("bad", "wsArgs[1]"), X);
				cellsInRow = 1;
			}
			if (cellsInRow > 3)
			{
				cellsInRow = 3;
			}
			// top defaults to 100. topSet records that the caller gave a value, and only then does
			// the rendered part's Top change.
			int top = 100;
			bool topSet = false;
			// When Count is exactly 3, wsArgs[3] is out of range. The catch logs it and keeps top
			// at 100 with topSet false, and width and height behave the same way on their own
			// indices.
			if (wsArgs.Count > 2)
			{
				try
				{
					top = Convert.ToInt32(wsArgs[3]);
					topSet = true;
				}
				catch (Exception X)
				{
					Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddStringValue("bad", "wsArgs[2]"), X);
					top = 100;
				}
			}
			int width = 0;
			bool widthSet = false;
			if (wsArgs.Count > 3)
			{
				try
				{
					width = Convert.ToInt32(wsArgs[4]);
					widthSet = true;
				}
				catch (Exception X)
				{
					Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddStringValue("bad", "wsArgs[3]"), X);
					widthSet = false;
				}
			}
			int height = 0;
			bool heightSet = false;
			if (wsArgs.Count > 4)
			{
				try
				{
					height = Convert.ToInt32(wsArgs[5]);
					heightSet = true;
				}
				catch (Exception X)
				{
					Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddStringValue("bad", "wsArgs[4]"), X);
					heightSet = false;
				}
			}

			bool forPrinting = false;
			// Printing is on only for a case-insensitive "true" in wsArgs[6].
			if (wsArgs.Count > 6)
			{
				forPrinting = wsArgs[6].ToLowerInvariant() == "true";
			}

			//Update current CRS.
			Utility.StoreReportSetAsCurrentMaster(reportSet);
			// The part being replaced is removed from the set first, and a clone of its Position
			// is kept so the new part can take the same place.
			Position originalPosition = null;
			if (reportSet.Reports.Contains(reportPartName))
			{
				originalPosition = reportSet.Reports[reportPartName].Position.Clone() as Position;
				reportSet.Reports.Remove(reportPartName);
			}

			// reportPartUrlName must have the form part@set: args[0] is the part name and args[1]
			// the source set's name.
			string[] args = reportPartUrlName.Split('@');

			string sourceReportSetName = null;
			string oldPartName = null;
			Report sourceReportPart = null;
			// The source set is loaded and searched for the part. A set that is itself a dashboard
			// never supplies a part, so all of its names are skipped.
			ReportSet sourceCrs = AdHocSettings.AdHocConfig.LoadFilteredReportSet(args[1]);
			if (sourceCrs != null)
			{
				foreach (string currentReportName in sourceCrs.Reports)
				{
					if (sourceCrs.IsDashBoard || currentReportName != args[0])
						continue;
					sourceReportPart = sourceCrs.Reports[currentReportName];
					oldPartName = currentReportName;
					sourceReportSetName = sourceCrs.ReportFullName;
					break;
				}
			}

			// If the part@set name is already a key in this set, its position wins over the
			// removed part's. With neither, the new part goes to position (0,0).
			var existingItem = reportSet.Reports.Contains(reportPartUrlName);
			var existingReport = existingItem ? reportSet.Reports[reportPartUrlName] : null;
			var ownerPosition = existingItem ? existingReport.Position.Clone() as Position : originalPosition;
			if (ownerPosition == null)
				ownerPosition = new Position(0,0);

			// When the source part is not found, nothing is added, and the preview below renders
			// whatever is already stored under reportPartUrlName, or reports it as not found.
			if (sourceReportPart != null)
			{
				if (existingReport != null)
					reportSet.Reports.Remove(reportPartUrlName);

				// A fresh copy of the part is loaded through LoadReport rather than reusing the
				// object found above. The second argument is 1.
				Report loadedReport = AdHocSettings.AdHocConfig.LoadReport(new DashboardItem("", sourceReportSetName, oldPartName, -1, true), 1);
				if (loadedReport == null)
					return jss.Serialize(string.Format("Failed to find report part {0}@{1}", oldPartName, sourceReportSetName));

				// The title falls back to the source set's title when the part has none. The
				// description always comes from the source set.
				loadedReport.Title = !String.IsNullOrEmpty(sourceReportPart.Title) ? sourceReportPart.Title : sourceReportPart.ParentReportSet.Title;
				loadedReport.Description = sourceReportPart.ParentReportSet.Description;
				loadedReport.EnableResponsiveGrid = sourceReportPart.EnableResponsiveGrid;

				if (sourceReportPart.IsVisualization)
				{
					//Visualization grid height on dashboard should be the same as from source report.
					top = loadedReport.Top = sourceCrs.Detail.Top > 0 ? sourceCrs.Detail.Top : 100;
				}
				else
				{
					// Non-visualization parts keep their own Top, or 100 when it is zero or
					// negative. This replaces any top the caller sent, while topSet keeps its
					// parsed state.
					top = loadedReport.Top > 0 ? loadedReport.Top : 100;
				}
				// Header bold and italic settings are copied from the source set onto the whole
				// target set, not only onto this part.
				reportSet.AllFieldHeadersBold = sourceReportPart.ParentReportSet.AllFieldHeadersBold;
				reportSet.AllFieldHeadersItalic = sourceReportPart.ParentReportSet.AllFieldHeadersItalic;

				// The part is added under the part@set name and then given the position chosen
				// above.
				reportSet.Reports.Add(reportPartUrlName, loadedReport);
				loadedReport.Position = ownerPosition;
			}

			// useCache false: the part just edited is always rendered fresh.
			return GetReportPartPreview(false, reportSet, reportPartUrlName, cellsInRow, topSet, top, widthSet, width, heightSet, height, forPrinting);
		}
		/// <summary>
		/// Updates and gets the report part HTML based on the specified ws arguments
		/// </summary>
		/// <param name="wsArgs">Array with 2 or more arguments.</param>
		/// <returns>HTML for one report part.</returns>
		public static string UpdateAndGetReportPartPreview(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "UpdateAndGetReportPartPreview",
				LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			// wsArgs[0] is the dashboard's name. A name that does not load starts a new empty
			// dashboard-designer set, which also becomes current, while a set that does load is
			// not made current here.
			string reportSetName = wsArgs[0];
			ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportSetName);
			if (reportSet == null)
			{
				reportSet = new ReportSet();
				reportSet.ReportName = reportSetName;
				reportSet.ReportSetType = ReportSetType.DashboardDesigner;
				AdHocContext.CurrentReportSet = reportSet;
			}
			// GetRange(1, Count - 1) drops the set name, and the remaining items keep their order.
			return UpdateAndGetReportPartPreview(reportSet, wsArgs.GetRange(1, wsArgs.Count - 1));
		}

		/// <summary>
		/// Gets the report part HTML.
		/// </summary>
		/// <param name="useCache">Whether use cache while rendering or not.</param>
		/// <param name="reportSet">The target report set.</param>
		/// <param name="reportPartName">Name of the report part.</param>
		/// <param name="cellsInRow">The cells in row.</param>
		/// <param name="topSet">if set to <c>false</c> [top set].</param>
		/// <param name="top">The top.</param>
		/// <param name="widthSet">if set to <c>false</c> [width set].</param>
		/// <param name="width">The width.</param>
		/// <param name="heightSet">if set to <c>false</c> [height set].</param>
		/// <param name="height">The height.</param>
		/// <param name="forPrinting">if set to <c>true</c> [for printing].</param>
		/// <returns>HTML for one report part.</returns>
		public static string GetReportPartPreview(bool useCache, ReportSet reportSet, string reportPartName, int cellsInRow, bool topSet, int top, bool widthSet, int width, bool heightSet, int height, bool forPrinting)
		{
			// Common filters are read from the original set before anything is cloned, and they
			// are matched against the part's filters below.
			FilterCollection filtesetsCommonFilters = FiltersToolkit.GetDashboardCommonFilters(reportSet);

			//Update current CRS.
			Utility.StoreReportSetAsCurrentMaster(reportSet);

			// A part whose source set grants no rights to the user ("None") gets the localized
			// no-permission message.
			var sourceReportSet = ReportingToolkit.FindSourceReportSet(reportPartName);
			if (sourceReportSet != null && sourceReportSet.GetMaxRights() == "None")
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsReportPartPreview",
						LogCommand.AddStringValue, "toReturn", "Report part '" + reportPartName + "' not found");
				return ManagedResources.Instance["YouHaveNoPermissionForReport"];
			}

			// Works on a deep copy made by an XML round trip, so the filter and Top edits below
			// leave the caller's set untouched. The full name and the subreport filters are
			// assigned separately, and the subreport filter list is shared by reference.
			var clonedCrs = new ReportSet();
			clonedCrs.ReadXml(reportSet.WriteXmlWithoutAnyChanges());
			clonedCrs.ReportFullName = reportSet.ReportFullName;
			clonedCrs._subreportsFilters = reportSet._subreportsFilters;

			// A part name missing from the copy is answered as plain text.
			if (!clonedCrs.Reports.Contains(reportPartName))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsReportPartPreview",
						LogCommand.AddStringValue, "toReturn", "Report part '" + reportPartName + "' not found");
				return "Report part '" + reportPartName + "' not found";
			}
			// Every part is moved into a separate collection and the copy is emptied. Only the
			// requested part is put back later, so the copy renders that one part alone.
			var reports = new ReportCollection();
			foreach (string reportName in clonedCrs.Reports)
			{
				reports.Add(reportName, clonedCrs.Reports[reportName]);
			}
			clonedCrs.Reports.Clear();
			var existingReport = reports[reportPartName];
			existingReport.DashScrollBar = false;
			// The part's own filters are lifted to set level on the copy, keeping the part's
			// filter logic expression.
			clonedCrs.Filters.AddRange(existingReport.Filters);
			clonedCrs.Filters.FilterLogicValue = existingReport.Filters.FilterLogicValue;

			// Set attached common filters values from request
			var refinedCommonFilters = new FilterCollection();
			// Every dashboard common filter must have a match among these filters (FiltersMatch).
			// A missing one throws, and because this happens before the try below, the exception
			// reaches the caller.
			foreach (var commonFilter in filtesetsCommonFilters)
			{
				var partFilter = clonedCrs.Filters.FirstOrDefault(f => FiltersToolkit.FiltersMatch(commonFilter, f));
				if (partFilter == null)
				{
					throw new Exception("Filter " + (commonFilter == null ? "" : commonFilter.ToString()) + " not found while rendering tile " + reportPartName);
				}
				refinedCommonFilters.Add(partFilter);
			}
			// Values for the matched filters are taken from Request.Params, which covers the query
			// string and the posted form.
			FiltersToolkit.SetFiltersValuesFromQuery(refinedCommonFilters, HttpContext.Current.Request.Params);
			// The part's own filter list is emptied, so its filters apply once, at set level,
			// during the render.
			existingReport.Filters.Clear();
			existingReport.Filters.FilterLogicValue = "";
			// Top is applied to both the copy and the part only when the caller supplied one.
			if (topSet)
			{
				clonedCrs.Top = top;
				existingReport.Top = top;
			}

			clonedCrs.Reports.Add(reportPartName, existingReport);

			// A dashboard-designer copy is rendered with the "DashboardDesigner" designer name.
			if (clonedCrs.ReportSetType == ReportSetType.DashboardDesigner)
			{
				clonedCrs.ReportDesigner = "DashboardDesigner";
			}

			string toReturn;
			// The session's current set is swapped for the copy during rendering. The copy's type
			// and two volatile options are saved so the finally block can restore them.
			var oldReportSet = AdHocContext.CurrentReportSet;
			var oldRsType = clonedCrs.ReportSetType;
			var oldStoreAsCurrentMaster = clonedCrs.GetVolatileOption(StandardVolatileOption.StoreAsCurrentMasterForNewDashboard);
			var oldSkipLoadingFilters = clonedCrs.GetVolatileOption(StandardVolatileOption.SkipLoadingFiltersFromQuery);
			try
			{
				// The copy is forced to the dashboard-designer type, and
				// SkipLoadingFiltersFromQuery and StoreAsCurrentMasterForNewDashboard are turned
				// on for this render only.
				clonedCrs.ReportSetType = ReportSetType.DashboardDesigner;
				clonedCrs.SetVolatileOption(StandardVolatileOption.StoreAsCurrentMasterForNewDashboard, true);
				clonedCrs.SetVolatileOption(StandardVolatileOption.SkipLoadingFiltersFromQuery, true);
				AdHocContext.CurrentReportSet = clonedCrs;
				toReturn = GetRenderedReportSetInner(true, useCache, clonedCrs);

			}
			catch (Exception ex)
			{
				Log.WriteError(Log.AddReportSetData("reportSet", clonedCrs), ex);
				toReturn = ex.Message;
			}
			finally
			{
				clonedCrs.ReportSetType = oldRsType;
				clonedCrs.SetVolatileOption(StandardVolatileOption.StoreAsCurrentMasterForNewDashboard, oldStoreAsCurrentMaster);
				clonedCrs.SetVolatileOption(StandardVolatileOption.SkipLoadingFiltersFromQuery, oldSkipLoadingFilters);
			}
			// Restored after the try/catch/finally. Exceptions inside the try are caught, so this
			// line is reached in every case that gets this far.
			AdHocContext.CurrentReportSet = oldReportSet;
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsReportPartPreview");
			return toReturn;
		}

		/// <summary>
		/// Gets the report part preview.
		/// </summary>
		/// <param name="reportSet">The target report set.</param>
		/// <param name="wsArgs">Array with at least 2 objects.</param>
		/// <returns>HTML for the reportPart.</returns>
		private static string GetReportPartPreview(ReportSet reportSet, List<string> wsArgs)
		{
			// Arguments after the set name is removed: [0] part name, [1] must be empty, [2] cells
			// in row, [3] top, [4] width, [5] height, [6] print flag.
			if (wsArgs.Count < 1)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportPartPreview",
						LogCommand.AddStringValue, "toReturn", "Wrong argument count.");
				return "Wrong argument count.";
			}

			if (string.IsNullOrEmpty(wsArgs[0]))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportPartPreview",
						LogCommand.AddStringValue, "toReturn", "Report part name now set");
				return "Report part name not set";
			}
			string reportName = wsArgs[0];
			// wsArgs[1] is read whenever a name is given, so at least two items are needed. A
			// non-empty value is refused, because this path cannot swap parts inside a set.
			string reportFullNameSet = wsArgs[1];

			if (!String.IsNullOrEmpty(reportFullNameSet))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportPartPreview",
						LogCommand.AddStringValue, "toReturn", "Can't replace report inside report set in this query type");
				return "Can't replace report inside report set in this query type";
			}

			int cellsInRow;
			try
			{
				// Same parsing as the update path: a bad or missing value becomes 1, and anything
				// above 3 becomes 3.
				cellsInRow = Convert.ToInt32(wsArgs[2]);
			}
			catch (Exception X)
			{
				Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddStringValue("bad", "wsArgs[2]"), X);
				cellsInRow = 1;
			}
			if (cellsInRow > 3)
			{
				cellsInRow = 3;
			}
			int top = 100;
			bool topSet = false;
			// As in the update path, the Count guard is one below the index read. An out-of-range
			// read is caught and keeps the default with the Set flag false.
			if (wsArgs.Count > 2)
			{
				try
				{
					top = Convert.ToInt32(wsArgs[3]);
					topSet = true;
				}
				catch (Exception X)
				{
					Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddStringValue("bad", "wsArgs[3]"), X);
					top = 100;
				}
			}
			int width = 0;
			bool widthSet = false;
			if (wsArgs.Count > 3)
			{
				try
				{
					width = Convert.ToInt32(wsArgs[4]);
					widthSet = true;
				}
				catch (Exception X)
				{
					Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddStringValue("bad", "wsArgs[4]"), X);
					widthSet = false;
				}
			}
			int height = 0;
			bool heightSet = false;
			if (wsArgs.Count > 4)
			{
				try
				{
					height = Convert.ToInt32(wsArgs[5]);
					heightSet = true;
				}
				catch (Exception X)
				{
					Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddStringValue("bad", "wsArgs[5]"), X);
					heightSet = false;
				}
			}

			bool forPrinting = false;
			if (wsArgs.Count > 6)
			{
				forPrinting = wsArgs[6].ToLowerInvariant() == "true";
			}

			// useCache true: unlike the update path, cached results may be served for this
			// preview.
			return GetReportPartPreview(true, reportSet, reportName, cellsInRow, topSet, top, widthSet, width, heightSet, height, forPrinting);
		}
		/// <summary>
		/// Gets the report part preview from the server.
		/// </summary>
		/// <param name="wsArgs">Array with at least 2 objects.</param>
		/// <returns>HTML for the reportPart.</returns>
		public static string GetReportPartPreview(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportPartPreview",
							LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			// wsArgs[0] names the dashboard. A name that does not load starts a new empty
			// dashboard-designer set, which becomes current, and the rest of the list goes to the
			// private overload.
			string reportSetName = wsArgs[0];
			ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportSetName);
			if (reportSet == null)
			{
				reportSet = new ReportSet();
				reportSet.ReportName = reportSetName;
				reportSet.ReportSetType = ReportSetType.DashboardDesigner;
				AdHocContext.CurrentReportSet = reportSet;
			}
			return GetReportPartPreview(reportSet, wsArgs.GetRange(1, wsArgs.Count - 1));
		}

		/// <summary>
		/// Sets the CRS to a dashboard.
		/// </summary>
		/// <param name="wsArgs">Array with one argument (Dashboard name).</param>
		/// <returns>Dashboard data as serialized Crs.</returns>
		public static string SetDashboardToCrs(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "SetDashboardToCrs", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string dashboardName = wsArgs[0];

			// The current set is replaced by whatever the load returns, null included, and the
			// reply is "ok" either way.
			AdHocContext.CurrentReportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(dashboardName);

			string toReturn = jss.Serialize("ok");
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetDashboardToCrs", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Check whether the CRS with specified name exists
		/// </summary>
		/// <param name="wsArgs">Array with one argument.</param>
		/// <returns>Whether the CRS with specified name exists</returns>
		public static string CheckReportSetExists(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "CheckReportSetExists",
					LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			if (wsArgs == null || wsArgs.Count == 0)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "CheckReportSetExists",
							LogCommand.AddStringValue, "toReturn", "Count of arguments should be 1.");
				return jss.Serialize("Count of arguments should be 1.");
			}

			string reportSetName = wsArgs[0];

			if (string.IsNullOrEmpty(reportSetName))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "CheckReportSetExists",
							LogCommand.AddStringValue, "toReturn", "Report set name must be set.");
				return jss.Serialize("Report set name must be set.");
			}

			// Argument errors come back as JSON strings, while the answer itself is the literal
			// true or false.
			var toReturn = "false";
			if (AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportSetName) != null)
				toReturn = "true";

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "CheckReportSetExists",
										LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Removes CRS part with specified name
		/// </summary>
		/// <param name="wsArgs">Array with report part name</param>
		/// <returns>String - OK - if removed, error otherwise.</returns>
		public static string RemoveReportPartFromCrs(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "RemoveReportPartFromCrs",
				LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			// Exactly one argument is accepted, and any other count is answered as plain text.
			if (wsArgs.Count != 1)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "RemoveReportPartFromCrs",
					LogCommand.AddStringValue, "toReturn", "Wrong argument count. Must be 1.");
				return "Wrong argument count. Must be 1.";
			}

			if (string.IsNullOrEmpty(wsArgs[0]))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "RemoveReportPartFromCrs",
					LogCommand.AddStringValue, "toReturn", "Report part name not set");
				return "Report part name not set";
			}

			string reportName = wsArgs[0];

			ReportSet targetReportSet = AdHocContext.CurrentReportSet;
			string goodReport = null;
			// Exact, case-sensitive comparison against the part names of the current set.
			foreach (string reportPartName in targetReportSet.Reports.Where(k => k == reportName))
			{
				goodReport = reportPartName;
			}

			string result = "OK";
			if (goodReport == null)
			{
				// "Not found" is a JSON string while success is the bare text OK. The not-found
				// path skips the exit log.
				result = jss.Serialize(string.Format("Report '{0}' not found.", reportName));
				return result;
			}
			targetReportSet.Reports.Remove(goodReport);

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "RemoveReportPartFromCrs",
				LogCommand.AddStringValue, "toReturn", result);
			return result;
		}
		/// <summary>
		/// Sets the current report set.
		/// </summary>
		/// <param name="wsArgs">The argument string of the serialized command.</param>
		/// <returns>Ok if set.</returns>
		public static string SetCurrentReportSet(List<string> wsArgs)
		{
			// Throws, instead of returning a message, when no name is given.
			if (wsArgs == null || wsArgs.Count == 0)
				throw new Exception("wsArgs should contain report name");

			var reportName = wsArgs[0];
			var reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
			// An unknown name starts a new empty dashboard-designer set under that name, and this
			// set becomes current.
			if (reportSet == null)
			{
				var newReport = new ReportSet();
				AdHocContext.CurrentReportSet = newReport;
				reportSet = newReport;
				reportSet.ReportName = wsArgs[0];
				reportSet.ReportSetType = ReportSetType.DashboardDesigner;
			}
			else
			{
				AdHocContext.CurrentReportSet = reportSet;
				var reportInfo = new ReportInfo(reportName);
				// A saved dashboard-designer set without a thumbnail gets one generated now. Other
				// set types are not thumbnailed here.
				if (!ThumbnailManager.ThumbnailExists(reportInfo) && reportSet.ReportSetType == ReportSetType.DashboardDesigner)
				{
					Utility.MakeDashboardThumbnail(reportInfo, reportSet);
				}
			}

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetCurrentReportSet",
				   LogCommand.AddStringValue, "toReturn", "Current report set " + reportName + " was set.");
			return jss.Serialize("OK");
		}
		/// <summary>
		/// Gets the crs dashboard configuration.
		/// </summary>
		/// <returns>ok if fields applied.</returns>
		public static string GetCrsDashboardConfig()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetCrsDashboardConfig");


			var reportSet = AdHocContext.CurrentReportSet;

			// Non-dashboards get a plain-text message instead of JSON.
			if (!reportSet.IsDashBoard)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsDashboardConfig",
					LogCommand.AddStringValue, "toReturn", "Current report set is not dashboard!");
				return "Current report set is not dashboard!";
			}

			// First pass: the smallest row Y across parts (starting from 1000) and, for each row,
			// the largest X used. For example, parts at X0/Y2, X1/Y2 and X0/Y5 give minPosition 2
			// and rows {2:1, 5:0}.
			int minPosition = 1000;
			var cellsInRow = new Dictionary<int, int>();
			foreach (var report in reportSet.Reports.All)
			{
				if (minPosition > report.Position.Y)
					minPosition = report.Position.Y;

				if (!cellsInRow.ContainsKey(report.Position.Y))
					cellsInRow.Add(report.Position.Y, 0);

				if (cellsInRow[report.Position.Y] < report.Position.X)
					cellsInRow[report.Position.Y] = report.Position.X;
			}

			// Rows are shifted so the top one is 0, giving {0:1, 3:0} in the example. The parts'
			// own Y values are shifted in place next, so this call changes the current set's
			// layout.
			var cleanedVals = new Dictionary<int, int>();
			foreach (var pair in cellsInRow)
				cleanedVals.Add(pair.Key - minPosition, pair.Value);

			cellsInRow = cleanedVals;

			foreach (var report in reportSet.Reports.All)
				report.Position.Y = report.Position.Y - minPosition;

			// Row numbers are then compacted to consecutive indices in sorted order: 0 stays 0 and
			// 3 becomes 1, giving {0:1, 1:0}, and the parts end in rows 0, 0 and 1.
			var ysToSort = new List<int>();
			var ysKeys = new Dictionary<int, int>();
			foreach (var pair in cellsInRow)
			{
				ysToSort.Add(pair.Key);
				ysKeys.Add(pair.Key, -1);
			}
			var ysSortedArr = ysToSort.ToArray();
			Array.Sort(ysSortedArr);
			for (int i = 0; i < ysSortedArr.Length; i++)
			{
				ysKeys[ysSortedArr[i]] = i;
			}

			cleanedVals = new Dictionary<int, int>();
			foreach (var pair in cellsInRow)
				cleanedVals.Add(ysKeys[pair.Key], pair.Value);

			// Rows are handled in ascending order, and each new index is no larger than its old
			// value, so a part moved in one step is never matched again by a later step.
			for (int i = 0; i < ysSortedArr.Length; i++)
				foreach (var r in reportSet.Reports.All.Where(r => r.Position.Y == ysSortedArr[i]))
					r.Position.Y = i;

			cellsInRow = cleanedVals;

			// maxPosition is the last row index. With no parts at all it is -1, and RowsCount
			// becomes 0.
			int maxPosition = ysSortedArr.Length - 1;

			Log.WriteToLog(LogArea.WebService, LogCommand.AddStringValues,
		        new[] { "cellsInRow", cellsInRow.ToString(), "maxPosition", maxPosition.ToString() });

			var dashboarConfig = new DashboardData();
			dashboarConfig.RowsCount = maxPosition + 1;
			dashboarConfig.Rows = new DashboardRowData[dashboarConfig.RowsCount];
			for (int rowIndex = 0; rowIndex < dashboarConfig.RowsCount; rowIndex++)
			{
				var row = new DashboardRowData();
				row.Y = rowIndex;
				// A row holds columns 0..max X, so ColumnsCount is max X + 1. For example, a max X
				// of 1 gives two cells, and a cell with no part stays without report data.
				row.ColumnsCount = cellsInRow.ContainsKey(rowIndex) ? cellsInRow[rowIndex] + 1 : 0;
				row.Cells = new DashboardCellData[row.ColumnsCount];
				for (int cellIndex = 0; cellIndex < row.ColumnsCount; cellIndex++)
				{
					var cell = new DashboardCellData();
					cell.X = cellIndex;
					row.Cells[cellIndex] = cell;
				}
				dashboarConfig.Rows[rowIndex] = row;
			}

			foreach (string key in reportSet.Reports)
			{
				// Only names that ParseReportName accepts fill their cells. Others leave the cell
				// empty.
				var reportNameParts = StringToolkit.ParseReportName(key);
				if (!reportNameParts.IsIncorrect)
				{
					var report = reportSet.Reports[key];
					var x = report.Position.X;
					var y = report.Position.Y;

					// x and y always index the arrays built above, because the row count and
					// column widths were computed from these same parts.
					var cellConfig = dashboarConfig.Rows[y].Cells[x];

					cellConfig.ReportFullName = key;
					cellConfig.ReportSetName = reportNameParts.ReportSetName;
					cellConfig.ReportPartName = reportNameParts.PartName;
					cellConfig.ReportType = report.ReportType;
					// Top values of -1 or more are sent as they are, and anything below -1 is sent
					// as -999.
					cellConfig.RecordsCount = report.Top >= -1 ? report.Top : -999;
					cellConfig.DbDsgn2Height = report.Position.DbDsgn2Height;
					cellConfig.ReportTitle = report.ProcessedTitle;
					cellConfig.ReportDescription = report.Description;
				}
			}

			var jsonToReturn = jss.Serialize(dashboarConfig);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsDashboardConfig",
				LogCommand.AddStringValue, "toReturn", jsonToReturn);
			return jsonToReturn;
		}
		/// <summary>
		/// Ping the server to check current session timeout.
		/// </summary>
		/// <returns>Session timeout.</returns>
		public static string Ping()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "Ping");
			// Without an HTTP context or session the reply is 1. Otherwise it is the session
			// timeout, which ASP.NET gives in minutes.
			int timeout = 1;
			if (HttpContext.Current != null && HttpContext.Current.Session != null)
			{
				timeout = HttpContext.Current.Session.Timeout;
			}
			string toReturn = jss.Serialize(timeout);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "Ping", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Sends the report via email.
		/// </summary>
		/// <param name="wsArgs">Array with 2 arguments - Format and EmailAddress.</param>
		/// <returns>String representation of serialized operation result.</returns>
		public static string SendReportViaEmail(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "SendReportViaEmail",
				LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			// Both the output type and the recipients are required. A null list or fewer than two
			// items gets a JSON error string.
			if (wsArgs == null || wsArgs.Count < 2)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SendReportViaEmail",
					LogCommand.AddStringValue, "toReturn", "Method \"SendReportViaEmail\" requires 2 parameters.");
				return jss.Serialize("Method \"SendReportViaEmail\" requires 2 parameters.");
			}

			string outputType = wsArgs[0];
			string recipients = wsArgs[1];

			string result = "OK";

			try
			{
				var smtp = new SmtpClient(AdHocSettings.SmtpServer);

				// wsArgs[0] picks the scheduler output type that builds the mail from the current
				// set. Any failure here or in sending is caught, and its message becomes the
				// reply.
				var msg = AdHocSettings.SchedulerOutputTypes[outputType].GenerateMessage(AdHocContext.CurrentReportSet, true);
				// The subject comes from the configured format string with the current set's name
				// at {0}.
				msg.Subject = String.Format(AdHocSettings.EmailSubjectFormatString, AdHocContext.CurrentReportSet.ReportName);
				msg.From = new MailAddress(AdHocSettings.EmailFromAddress);
				// recipients is the raw second argument, passed on with the configured
				// secure-connection flag and port.
				Utility.SendEmailEx(smtp, recipients, msg, AdHocSettings.SmtpSecureConnection, AdHocSettings.SmtpPort);
			}
			catch (Exception X)
			{
				result = X.Message;
			}

			string toReturn = jss.Serialize(result);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SendReportViaEmail",
										LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets common settings for report designer.
		/// </summary>
		/// <returns>JSON string with settings.</returns>
		public static string GetCommonSettings()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetCommonSettings");

			var toReturn = new Dictionary<string, object>();

			// Invalid characters are stripped only in the native culture, and allowing them is
			// forced on in other cultures. So when NotNativeCulture holds, strip is false and
			// allow is true.
			toReturn["stripInvalidCharacters"] =
				AdHocSettings.StripInvalidCharacters
				&& !ManagedResources.Instance.NotNativeCulture;
			toReturn["allowInvalidCharacters"] =
				AdHocSettings.AllowInvalidCharacters
				|| ManagedResources.Instance.NotNativeCulture;
			toReturn["showDesignLinks"] = AdHocSettings.ShowDesignLinks;
			toReturn["showDesignDashboardLink"] = AdHocSettings.ShowDesignDashboardLink;
			toReturn["showAllInResults"] = AdHocSettings.ShowAllInResults;
			toReturn["showSaveControls"] = AdHocSettings.ShowSaveControls;
			toReturn["showSaveAsToolbarButton"] = AdHocSettings.ShowSaveAsToolbarButton;
			toReturn["showTimeInFilterPickers"] = AdHocSettings.ShowTimeInFilterPickers;
			// The culture's short and long date and time patterns let the client format values the
			// way the server does.
			toReturn["dateFormatShort"] = AdHocSettings.Culture.DateTimeFormat.ShortDatePattern;
			toReturn["timeFormatShort"] = AdHocSettings.Culture.DateTimeFormat.ShortTimePattern;
			toReturn["dateFormatLong"] = AdHocSettings.Culture.DateTimeFormat.LongDatePattern;
			toReturn["timeFormatLong"] = AdHocSettings.Culture.DateTimeFormat.LongTimePattern;
			toReturn["culture"] = AdHocSettings.Culture.Name;
			toReturn["bulkCsv"] = AdHocSettings.UseBulkCSV;
			toReturn["categoryCharacter"] = AdHocSettings.CategoryCharacter;
			toReturn["showCategoryTextboxInSaveDialog"] = AdHocSettings.ShowCategoryTextboxInSaveDialog;
			toReturn["allowCreateNewCategory"] = AdHocSettings.AllowCreateNewCategory;

			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCommonSettings",
				"AddStringValue", "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Gets dashboard specific settings for report designer.
		/// </summary>
		/// <returns>JSON string with settings.</returns>
		public static string GetDashboardSettings()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetDashboardSettings");

			var toReturn = new Dictionary<string, object>();

			toReturn["dashboardsAllowed"] = License.Current.DashboardAllowed;

			string printMethod;
			// The two button flags map to one engine name: both give Html2PdfAndHtml, PDF only
			// gives Html2Pdf, HTML only gives Html, and neither gives None.
			if (AdHocSettings.ShowPDFButton && AdHocSettings.ShowHtmlButton)
				printMethod = "Html2PdfAndHtml";
			else if (AdHocSettings.ShowPDFButton && !AdHocSettings.ShowHtmlButton)
				printMethod = "Html2Pdf";
			else if (!AdHocSettings.ShowPDFButton && AdHocSettings.ShowHtmlButton)
				printMethod = "Html";
			else
				printMethod = "None";
			toReturn["allowedPrintEngine"] = printMethod;

			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetDashboardSettings",
				LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Gets InstantReports-specific settings for report designer.
		/// </summary>
		/// <returns>JSON string with settings.</returns>
		public static string GetInstantReportSettings()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetInstantReportSettings");

			var toReturn = new Dictionary<string, object>();

			toReturn["allowVirtualDataSources"] = AdHocSettings.AllowVirtualDataSources;
			toReturn["ddkValuesMaxAmount"] = AdHocSettings.DdkValuesMaxAmount;
			toReturn["showDesignLinks"] = AdHocSettings.ShowDesignLinks;
			toReturn["showSaveControls"] = AdHocSettings.ShowSaveControls;
			toReturn["showScheduleControls"] = AdHocSettings.ShowScheduleControls;
			toReturn["showSharingControl"] = AdHocSettings.ShowSharingControl;
			toReturn["showChartTab"] = AdHocSettings.ShowChartTab;
			toReturn["visionAllowed"] = License.Current.VisionAllowed;
			toReturn["showAllInPreview"] = AdHocSettings.ShowAllInPreview;
			toReturn["distinct"] = AdHocSettings.Distinct;
			toReturn["showDistinct"] = AdHocSettings.ShowDistinct;
			// The default table name goes through ReportArchiveConverter.ConvertTableName before
			// it is sent.
			toReturn["defaultTable"] = ReportArchiveConverter.ConvertTableName(AdHocSettings.DefaultTable);
			toReturn["maxAllowedTables"] = AdHocSettings.DataSourceLimit;
			// Colors are sent as hex HTML strings from HtmlToolkit.
			toReturn["headerForegroundColor"] = HtmlToolkit.ColorToHexHtmlString(AdHocSettings.HeaderForegroundColor);
			toReturn["itemForegroundColor"] = HtmlToolkit.ColorToHexHtmlString(AdHocSettings.ItemForegroundColor);
			toReturn["reportHeaderColor"] = HtmlToolkit.ColorToHexHtmlString(AdHocSettings.ReportHeaderColor);
			toReturn["reportItemColor"] = HtmlToolkit.ColorToHexHtmlString(AdHocSettings.ReportItemColor);
			toReturn["reportAlternatingItemColor"] = HtmlToolkit.ColorToHexHtmlString(AdHocSettings.ReportAlternatingItemColor);
			toReturn["reportBorderColor"] = HtmlToolkit.ColorToHexHtmlString(AdHocSettings.ReportBorderColor);
			toReturn["defaultVisibilityForNonAdmins"] = AdHocSettings.DefaultVisibilityForNonAdmins;
			toReturn["defaultSharingRights"] = AdHocSettings.DefaultSharingRights;

			// Same mapping of the PDF and HTML button flags as in GetDashboardSettings.
			string printMethod;
			if (AdHocSettings.ShowPDFButton && AdHocSettings.ShowHtmlButton)
				printMethod = "Html2PdfAndHtml";
			else if (AdHocSettings.ShowPDFButton && !AdHocSettings.ShowHtmlButton)
				printMethod = "Html2Pdf";
			else if (!AdHocSettings.ShowPDFButton && AdHocSettings.ShowHtmlButton)
				printMethod = "Html";
			else
				printMethod = "None";
			toReturn["allowedPrintEngine"] = printMethod;

			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetInstantReportSettings",
				LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Gets the filters data.
		/// </summary>
		/// <returns>The filters data as a JSON string.</returns>
		public static string GetFiltersData()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetFiltersData");

			FilterCollection fc = new FilterCollection();

			// Any set type other than report designer exposes only the filters common to its
			// parts. A report-designer set exposes its own set-level filters, copied into a new
			// collection together with their logic expression.
			if (AdHocContext.CurrentReportSet.ReportSetType != ReportSetType.ReportDesigner)
			{
				fc = FiltersToolkit.GetDashboardCommonFilters(AdHocContext.CurrentReportSet);
			}
			else
			{
				fc.AddRange(AdHocContext.CurrentReportSet.Filters);
				fc.FilterLogicValue = AdHocContext.CurrentReportSet.Filters.FilterLogicValue;
			}


			Log.WriteToLog(LogArea.WebService, LogCommand.AddFilterCollectionData, "fc", fc, true);

			FiltersData filtersData = new FiltersData();
			filtersData.Initialize(fc, AdHocContext.CurrentReportSet);

			string toReturn = jss.Serialize(filtersData);

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetFiltersData",
				LogCommand.AddStringValue, "toReturn", toReturn);

			return toReturn;
		}
		/// <summary>
		/// Gets the all visible filters data.
		/// </summary>
		/// <returns>The filters data as a JSON string.</returns>
		public static string GetAllFiltersData()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetAllFiltersData");

			var reportSet = AdHocContext.CurrentReportSet;
			// Returns plain text, not JSON, when filters in dashboards are turned off.
			if (reportSet.ReportSetType == ReportSetType.DashboardDesigner && !AdHocSettings.ShowFiltersInDashboards)
				return "Filters in dashboards is turned off";
			if (reportSet.ReportSetType == ReportSetType.DashboardDesigner)
			{
				// For dashboards, each part's filters minus the common ones (matched by Uid) are
				// grouped under the part's name. Parts left with none are omitted, and the common
				// filters are passed separately.
				var commonFilters = FiltersToolkit.GetDashboardCommonFilters(reportSet);
				var filtersForRender = new Dictionary<string, FilterCollection>();
				foreach (Report report in reportSet.Reports.All)
				{
					FilterCollection filterCollection = new FilterCollection();
					foreach (Filter filter in report.Filters)
					{
						bool skip = false;
						// The skip flag ends the scan at the first Uid match.
						for (int index = 0; !skip && index < commonFilters.Count; index++)
						{
							if (filter.Uid == commonFilters[index].Uid)
								skip = true;
						}
						if (!skip)
							filterCollection.Add(filter);
					}
					if (filterCollection.Count > 0)
					{
						filtersForRender[report.Name] = filterCollection;
					}
				}
				var fd = new FiltersDataByReport();
				fd.Initialize(reportSet, filtersForRender, commonFilters);

				string toReturnDataByReport = jss.Serialize(fd);

				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetAllFiltersData",
					LogCommand.AddStringValue, "toReturn", toReturnDataByReport);

				return toReturnDataByReport;
			}
			else
			{
				// For other set types every part keeps all of its filters, and the set-level
				// filters take the common slot.
				var filtersForRender = new Dictionary<string, FilterCollection>();
				foreach (Report report in reportSet.Reports.All)
				{
					FilterCollection filterCollection = new FilterCollection();
					foreach (Filter filter in report.Filters)
					{
						filterCollection.Add(filter);
					}
					if (filterCollection.Count > 0)
					{
						filtersForRender[report.Name] = filterCollection;
					}
				}
				var fd = new FiltersDataByReport();
				fd.Initialize(reportSet, filtersForRender, reportSet.Filters);

				Log.WriteToLog(LogArea.WebService, LogCommand.AddFilterCollectionData, "fc", fd, true);

				string toReturnDataByReport = jss.Serialize(fd);

				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetAllFiltersData",
					LogCommand.AddStringValue, "toReturn", toReturnDataByReport);
				return toReturnDataByReport;
			}
		}
		/// <summary>
		/// Turns the client's filter array into DeserializedFilter objects, one per element in
		/// input order. Keys that are absent leave their properties at default, and two-value
		/// operators get at least two value slots.
		/// </summary>
		public static List<DeserializedFilter> DeserializeFilters(object obj)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "DeserializeFilters");

			List<DeserializedFilter> filters = new List<DeserializedFilter>();

			// obj must be the object[] that a JSON array deserializes to, and each element a
			// Dictionary. Any other shape throws InvalidCastException.
			object[] oo = (object[])obj;

			for (int i = 0; i < oo.Length; i++)
			{
				DeserializedFilter df = new DeserializedFilter();
				// Added before it is filled, so the output order matches the input order.
				filters.Add(df);
				df.Removed = false;

				Dictionary<string, object> dic = (Dictionary<string, object>)oo[i];

				// Removed is true only for a non-null value whose text is "true" in any letter
				// case.
				if (dic.ContainsKey("Removed") && dic["Removed"] != null && dic["Removed"].ToString().ToLower() == "true")
					df.Removed = true;

				// Uid and GUID go through ToString, so numbers are accepted. Column, LinkedColumns
				// and the other string keys are cast and must be strings or null.
				if (dic.ContainsKey("Uid"))
					df.Uid = dic["Uid"].ToString();

				if (dic.ContainsKey("GUID"))
					df.GUID = dic["GUID"].ToString();

				if (dic.ContainsKey("Column"))
					df.Column = (string)dic["Column"];

				if (dic.ContainsKey("LinkedColumns"))
					df.LinkedColumns = (string)dic["LinkedColumns"];

				if (dic.ContainsKey("Not"))
					df.Not = dic["Not"].ToString().ToLower() == "true";

				// Operator must arrive as a JSON integer, because the unboxing cast rejects any
				// other type.
				if (dic.ContainsKey("Operator"))
					df.Operator = (int)dic["Operator"];

				// IsAdditionalFilter is set by the key's presence alone, whatever its value.
				if (dic.ContainsKey("IsAdditionalFilter"))
					df.IsAdditionalFilter = true;

				if (dic.ContainsKey("OperatorValue"))
					df.OperatorValue = (string)dic["OperatorValue"];

				if (dic.ContainsKey("OperatorFriendlyName"))
					df.OperatorFriendlyName = (string)dic["OperatorFriendlyName"];

				// Must be a JSON boolean, because the unboxing cast rejects text such as "true".
				if (dic.ContainsKey("IsSubreportFilter"))
					df.IsSubreportFilter = (bool)dic["IsSubreportFilter"];

				if (dic.ContainsKey("SubreportName"))
					df.SubreportName = (string)dic["SubreportName"];

				if (dic.ContainsKey("AliasTable"))
					df.AliasTable = (string)dic["AliasTable"];

				if (dic.ContainsKey("Alias"))
				{
					// The alias arrives URL-encoded and is decoded here, like the values below.
					string alias = HttpUtility.UrlDecode((string)dic["Alias"]);
					df.Alias = alias;
				}

				List<object> values = null;
				if (dic.ContainsKey("Values"))
				{
					values = new List<object>();
					object[] ok = (object[])dic["Values"];

					for (int j = 0; j < ok.Length; j++)
					{
						object o = null;
						// Null or empty values stay null. Others are URL-decoded strings, e.g.
						// "a%20b" becomes "a b".
						if (ok[j] != null && !string.IsNullOrEmpty(ok[j].ToString()))
						{
							o = HttpUtility.UrlDecode(ok[j].ToString());
						}
						values.Add(o);
					}
				}

				// The four range operators need two slots. A list with fewer than two values is
				// replaced by [null, null], so Between with ["5"] ends as [null, null], while a
				// longer list is kept.
				if (df.OperatorValue == "NotBetween" || df.OperatorValue == "Between" || df.OperatorValue == "BetweenTwoDates" || df.OperatorValue == "NotBetweenTwoDates")
				{
					if (values == null || values.Count < 2)
						values = new List<object>();

					while (values.Count < 2)
					{
						values.Add(null);
					}
				}

				// Without a Values key, and with a one-value operator, df.Values is left unset.
				if (values != null)
					df.Values = values.ToArray();
			}

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "DeserializeFilters");

			return filters;
		}
		/// <summary>
		/// Applies the CRS max top setting.
		/// </summary>
		/// <param name="wsArgs">Setting as a string.</param>
		/// <returns>"OK" if applied.</returns>
		public static string ApplyTopForCrs(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "ApplyTopForCrs", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			if (wsArgs.Count <= 0)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "ApplyTopForCrs",
					LogCommand.AddStringValue, "toReturn", jss.Serialize(new ResultStatus("Data not passed")));
				return jss.Serialize(new ResultStatus("Data not passed"));
			}

			// Non-numeric input is not handled here, so int.Parse throws to the caller.
			int value = int.Parse(wsArgs[0]);
			ReportSet rs = AdHocContext.CurrentReportSet;
			// The same Top goes to the set and to every part.
			rs.Top = value;
			foreach (Report report in rs.Reports.All)
			{
				report.Top = value;
			}
			string result = jss.Serialize(new ResultStatus("OK"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "ApplyTopForCrs",
						LogCommand.AddStringValue, "toReturn", result);
			return result;
		}
		/// <summary>
		/// Gets the CRS max top setting.
		/// </summary>
		/// <param name="wsArgs">Not used.</param>
		/// <returns>The current max top value.</returns>
		public static string GetTopForCrs(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetTopForCrs", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			ReportSet rs = AdHocContext.CurrentReportSet;
			// Starts from the set's Top. Each part with a positive Top overrides it, so the last
			// such part in enumeration order decides: set 100 with parts at 0 and 50 gives 50.
			int top = rs.Top;
			foreach (Report report in rs.Reports.All)
			{
				if (report.Top > 0)
					top = report.Top;
			}
			string result = jss.Serialize(top);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetTopForCrs",
						LogCommand.AddStringValue, "toReturn", result);
			return result;
		}
		/// <summary>
		/// Sets the filters data.
		/// </summary>
		/// <param name="wsArgs">Serialized filters data.</param>
		/// <param name="updateReportSet">Whether to update existing report set</param>
		/// <returns>Ok if set, error otherwise.</returns>
		public static string SetFiltersData(List<string> wsArgs, bool updateReportSet)
		{
			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodCallNote,
				"WebServiceRequestProcessor", "SetFiltersData", 
				LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true, 
				LogCommand.AddVariableBaseDesc, "updateReportSet", updateReportSet, true
			);

			if (wsArgs.Count <= 0)
			{
				Log.WriteToLog(
					LogArea.WebService, LogCommand.AddMethodExitNote,
					"WebServiceRequestProcessor", "SetFiltersData",
					LogCommand.AddStringValue, "toReturn", jss.Serialize(new ResultStatus("Data not passed"))
				);
				return jss.Serialize(new ResultStatus("Data not passed"));
			}

			// wsArgs[0] is the JSON filter array. A non-empty wsArgs[1] is a JSON array of table
			// uids and switches to a scratch mode that works on a new set instead of the current
			// one.
			object jsonObject = jss.DeserializeObject(wsArgs[0]);
			var includeJoinedTablesInResponse = wsArgs.Count > 1 && wsArgs[1] != "";
			var requestedUids = includeJoinedTablesInResponse
				? jss.Deserialize<string[]>(wsArgs[1])
				: new string[0];

			if (jsonObject != null)
			{
				List<DeserializedFilter> dserializedFilters = DeserializeFilters(jsonObject);
				// In scratch mode rs is a new empty ReportSet, so the set has no parts and no
				// existing filters to update.
				ReportSet rs = includeJoinedTablesInResponse ? new ReportSet() : AdHocContext.CurrentReportSet;

				// For a locked set every incoming filter is kept, whatever Removed flag the client
				// sent.
				if (rs.IsLocked) // admin unlocked report--we should allow admin to update it, despite we will lock it back on save
					foreach (var filter in dserializedFilters)
						filter.Removed = false;

				// In scratch mode removed filters are dropped up front. The loop runs backwards so
				// RemoveAt does not shift items that have not been visited yet.
				if (includeJoinedTablesInResponse)
				{
					for (int i = dserializedFilters.Count - 1; i >= 0; i--)
					{
						if (dserializedFilters[i].Removed)
							dserializedFilters.RemoveAt(i);
					}
				}

				// Dashboards: within each part, every non-subreport incoming filter updates at
				// most one of the part's filters, and each part filter is updated at most once,
				// tracked by GUID.
				if (rs.ReportSetType == ReportSetType.DashboardDesigner)
				{
					foreach (var report in rs.Reports.All)
					{
						HashSet<string> filtersForRemoving = new HashSet<string>();

						foreach (DeserializedFilter df in dserializedFilters.Where(df => !df.IsSubreportFilter))
						{
							foreach (Filter dsf in report.Filters)
							{
								if (filtersForRemoving.Contains(dsf.GUID))
									continue;

								// A probe filter built from the incoming column lets FiltersMatch
								// compare by column when the Uids differ. An incoming filter whose
								// operator does not parse is skipped.
								Filter fromDS = new Filter(df.Column) { Parameter = true, AliasTable = df.AliasTable };
								if (!TryFillFilterProperties(fromDS, df, false, false))
									continue;
								// A part filter is chosen when its Uid equals the incoming one, or
								// when it matches the probe.
								if (dsf.Uid != df.Uid && !FiltersToolkit.FiltersMatch(dsf, fromDS))
									continue;

								dsf.DefinedExplicitly = true;
								// This update clears the old values when the operator's control
								// type changes, and then fills the new values.
								TryFillFilterProperties(dsf, df, true, true);
								filtersForRemoving.Add(dsf.GUID);
								break;
							}
						}
					}

					// Subreport filters are rebuilt from scratch for each subreport the
					// dashboard's parts share, using only incoming filters addressed to that
					// subreport by name.
					rs._subreportsFilters = new List<SubreportFiltersCollection>();
					var commonSubreportsFilters = FiltersToolkit.GetDashboardSubreportCommonFilters(rs);
					foreach (var subreportFilters in commonSubreportsFilters)
					{
						string currentSubreport = subreportFilters.SubreportFullName;
						List<DeserializedFilter> deserializedSubreportFilters =
							dserializedFilters.Where(df => df.IsSubreportFilter && df.SubreportName == currentSubreport).ToList();

						// GetSubreportsNewFilters loads every referenced subreport, and only the
						// entry for the current one is kept.
						IEnumerable<SubreportFiltersCollection> currentSubreportsNewFilters = 
							GetSubreportsNewFilters(rs, deserializedSubreportFilters).Where(sfc => sfc.SubreportFullName == currentSubreport);

						rs._subreportsFilters.AddRange(currentSubreportsNewFilters);
					}
				}
				else
				{
					// Other set types: part-level filters are emptied, because the filters live on
					// the set.
					foreach (Report report in rs.Reports.All)
					{
						report.Filters.Clear();
						report.Filters.FilterLogicValue = "";
					}

					// The new list starts empty with the old logic expression, and the surviving
					// server filters keep their existing order.
					FilterCollection newServerFilters =
						new FilterCollection { FilterLogicValue = rs.Filters.FilterLogicValue };

					foreach (Filter serverFilter in rs.Filters)
					{
						// Matched by GUID. A server filter with no incoming twin is kept as it is,
						// and one marked removed is dropped. Otherwise it is updated, and kept
						// only if its new operator parses.
						var deserializedFilter = dserializedFilters.FirstOrDefault(deserializedFilter => deserializedFilter.GUID == serverFilter.GUID);
						if (deserializedFilter == null)
							newServerFilters.Add(serverFilter);
						else if (!deserializedFilter.Removed)
						{
							Report report = rs.ExistingDetailOrNull;
							// UpdateCalcField gets the detail part's fields, or null when the set
							// has no detail part.
							serverFilter.UpdateCalcField(report != null ? report.Fields : null);
							if (TryFillFilterProperties(serverFilter, deserializedFilter, true, true))
							{
								serverFilter.DefinedExplicitly = true;
								newServerFilters.Add(serverFilter);
							}
						}
					}

					// This second pass adds filters. In normal mode it adds only brand-new ones
					// (no Uid, no GUID, a column), and in scratch mode every remaining incoming
					// filter.
					foreach (DeserializedFilter df in dserializedFilters)
					{
						if (df.Removed)
							continue;
						// Filters still on the placeholder operator "..." are never added.
						if (df.OperatorValue == "...")
							continue;
						bool newFilter = string.IsNullOrEmpty(df.Uid) && string.IsNullOrEmpty(df.GUID) && !string.IsNullOrEmpty(df.Column);
						if (!includeJoinedTablesInResponse && !newFilter)
							continue;

						string columnString = df.Column ?? "";
						Filter newFilterToAdd = null;
						// A column starting with Filter.CalcFieldPrefix names a calculated field.
						// The prefix is stripped to get its CalcFieldId.
						if (columnString.StartsWith(Filter.CalcFieldPrefix))
							newFilterToAdd = new Filter() { CalcFieldId = columnString.Substring(Filter.CalcFieldPrefix.Length), Parameter = true, AliasTable = df.AliasTable };
						else
							newFilterToAdd = new Filter(df.Column) { Parameter = true, AliasTable = df.AliasTable };

						// A filter whose column does not resolve is offered the operators for
						// VarChar and a non-procedure table.
						Hashtable operators = ResponseServer.GetOperatorList(newFilterToAdd.DbColumn != null ? newFilterToAdd.DbColumn.SqlType : SqlType.VarChar, newFilterToAdd.DbColumn != null && newFilterToAdd.DbColumn.Table.Type == TableType.StoredProcedure, newFilterToAdd.Column);
						string mostScarceOperator = "";
						bool shouldPickMostScarce = false;
						// shouldPickMostScarce turns true when Equals is among the offered
						// operators, and then the fallback below is skipped. Otherwise the first
						// real operator is used, with a leading "Not" and a trailing "Field"
						// removed, so a first "NotLikeField" gives Like.
						string operatorNameToSelect = OperatorTypes.Equals.ToString();

						foreach (var operatorGroup in operators.Values)
						{
							foreach (ListItem operatorListItem in (ListItemCollection)operatorGroup)
							{
								if (string.IsNullOrEmpty(operatorListItem.Value) || operatorListItem.Value == "...")
									continue;

								if (string.IsNullOrEmpty(mostScarceOperator))
								{
									mostScarceOperator = operatorListItem.Value;
									if (mostScarceOperator.StartsWith("Not"))
									{
										mostScarceOperator = mostScarceOperator.Substring(3, mostScarceOperator.Length - 3);
									}
									if (mostScarceOperator.EndsWith("Field"))
									{
										mostScarceOperator = mostScarceOperator.Substring(0, mostScarceOperator.Length - 5);
									}
								}

								if (operatorListItem.Value == operatorNameToSelect)
								{
									shouldPickMostScarce = true;
									break;
								}
							}
						}
						// A fallback name that is not an OperatorTypes member leaves the
						// constructed operator in place, because the empty catch swallows the
						// parse error.
						if (!shouldPickMostScarce && !string.IsNullOrEmpty(mostScarceOperator))
						{
							try
							{
								newFilterToAdd.Operator = (OperatorTypes)Enum.Parse(typeof(OperatorTypes), mostScarceOperator);
							}
							catch
							{
							}
						}
						// In scratch mode, existing filters also take the client's operator and
						// values, and one whose operator does not parse is skipped.
						if (includeJoinedTablesInResponse && !newFilter && !TryFillFilterProperties(newFilterToAdd, df, false, true)) 
							continue;
						// Brand-new filters start with an empty value.
						if (newFilter) newFilterToAdd.Value = "";
						newServerFilters.Add(newFilterToAdd);
					}

					Log.WriteToLog(LogArea.WebService, LogCommand.AddFilterCollectionData, "newServerFilters", newServerFilters, true);
					rs.Filters = newServerFilters;

					var subreportsNewFilters = GetSubreportsNewFilters(rs, dserializedFilters);
					// An empty subreport result is stored as null rather than as an empty list.
					rs._subreportsFilters = subreportsNewFilters != null && subreportsNewFilters.Count > 0
						? subreportsNewFilters : null;
				}
				// A reply with filter data is built when the caller does not ask to update the
				// set, or in scratch mode. Otherwise the reply is just OK.
				if (!updateReportSet || includeJoinedTablesInResponse)
				{
					var fd = new FiltersData();
					// Dashboards render their common filters, and report-designer sets their own
					// set-level filters.
					var filtersToRender = rs.ReportSetType != ReportSetType.ReportDesigner 
						? FiltersToolkit.GetDashboardCommonFilters(rs) 
						: rs.Filters;
					// Joined tables for the requested uids are attached to rs before FiltersData
					// reads it.
					if (requestedUids != null && requestedUids.Length > 0)
					{
						var joinedTables = AdHocContext.Driver.CreateJoinedTablesList(requestedUids, rs);
						rs.JoinedTables = joinedTables;
					}
					Log.WriteToLog(LogArea.WebService, LogCommand.AddFilterCollectionData, "fc", filtersToRender, true);
					fd.Initialize(filtersToRender, rs);

					string toReturnData = jss.Serialize(fd);
					Log.WriteToLog(
						LogArea.WebService, LogCommand.AddMethodExitNote, 
						"WebServiceRequestProcessor", "SetFiltersData",
						LogCommand.AddStringValue, "toReturn", toReturnData);

					return toReturnData;
				}
			}
			else
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetFiltersData",
						LogCommand.AddStringValue, "toReturn", jss.Serialize(new ResultStatus("Failed to deserialize data")));
				return jss.Serialize(new ResultStatus("Failed to deserialize data"));
			}

			// Reached only when updateReportSet is true and scratch mode is off.
			var toReturn = jss.Serialize(new ResultStatus("OK"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetFiltersData",
				LogCommand.AddStringValue, "toReturn2", toReturn);
			return toReturn;
		}
		/// <summary>
		/// For every distinct subreport the set refers to, loads that subreport set and copies
		/// values onto its filters from incoming subreport filters with the same GUID. Returns one
		/// collection per loaded subreport and skips subreports that fail to load.
		/// </summary>
		internal static List<SubreportFiltersCollection> GetSubreportsNewFilters(ReportSet reportSet, List<DeserializedFilter> newFilters)
		{
			List<SubreportFiltersCollection> newSubreportsFilters = new List<SubreportFiltersCollection>();

			// A lazy LINQ query, evaluated again for each filter lookup below.
			IEnumerable<DeserializedFilter> subreportsFilters =
				newFilters.Where(deserealizedFilter => deserealizedFilter.IsSubreportFilter);

			// Distinct removes repeated references, so each subreport is loaded once.
			foreach (string subreportFullName in reportSet.GetReferencedSubreports().Distinct())
			{
				var subreportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(subreportFullName);
				if (subreportSet == null)
					continue;

				foreach (var filter in subreportSet.Filters)
				{
					DeserializedFilter matchingClientFilter =
						subreportsFilters.FirstOrDefault(sf => sf.GUID == filter.GUID);
					// Only the values are copied. Operators of subreport filters stay as saved.
					if (matchingClientFilter != null)
						FiltersToolkit.SetFilterValue(filter, matchingClientFilter.Values);
				}

				newSubreportsFilters.Add(new SubreportFiltersCollection
				{
					SubreportFullName = subreportFullName, Filters = subreportSet.Filters
				});
			}

			return newSubreportsFilters;
		}
		/// <summary>
		/// Copies the client's operator, values and alias onto serverFilter. Returns false when the
		/// operator is empty, "..." or not an OperatorTypes name, and by then Not and FieldFilter
		/// have already been changed.
		/// </summary>
		internal static bool TryFillFilterProperties(Filter serverFilter, DeserializedFilter matchingClientFilter, bool updateExistingFitler, bool fillValues)
		{
			string operatorValue = matchingClientFilter.OperatorValue;
			// OperatorValue encodes negation and field comparison. For example, "NotBetweenField"
			// sets Not, then FieldFilter, and leaves "Between" to parse, and both checks ignore
			// letter case.
			if (operatorValue.ToLower().StartsWith("not"))
			{
				operatorValue = operatorValue.Substring(3);
				serverFilter.Not = true;
			}
			else
			{
				serverFilter.Not = false;
			}
			// The old FieldFilter is kept so the control type before the change can be compared
			// with the one after it.
			bool wasFieldFilter = serverFilter.FieldFilter;
			bool isFieldFilter = operatorValue.ToLower().EndsWith("field");
			if (isFieldFilter)
			{
				operatorValue = operatorValue.Substring(0, operatorValue.Length - 5);
				serverFilter.FieldFilter = true;
			}
			else
			{
				serverFilter.FieldFilter = false;
			}

			if (String.IsNullOrEmpty(operatorValue) || operatorValue == "...")
			{
				return false;
			}

			OperatorTypes newOperator;
			// The parse ignores case, so "between" is accepted.
			if (!Enum.TryParse(operatorValue, true, out newOperator))
			{
				return false;
			}

			// When the editor control for the old and the new operator differs, the old value
			// cannot be reused.
			var shouldClearFilter = FiltersToolkit.GetControlType(serverFilter.Operator, wasFieldFilter) !=
			                        FiltersToolkit.GetControlType(newOperator, isFieldFilter);

			// If we're trying to update currently existing filter object, we should drop value, since we're changing operator and data type can change as well. 
			if (updateExistingFitler && shouldClearFilter)
			{
				// Cleared on both objects, so the fill below copies empty values. Values become
				// two null slots.
				serverFilter.Value = matchingClientFilter.Value = "";
				serverFilter.Values = matchingClientFilter.Values = new object[2];
			}
			serverFilter.Operator = newOperator;

			if (fillValues)
			{
				// Values are copied from the client, after the operator is set.
				FiltersToolkit.SetFilterValue(serverFilter, matchingClientFilter.Values);

				// Convert date values to US culture only after operator was set,
				// because 'NEXTTHISLAST' intervals are represented by numbers in a such case
				if (serverFilter.GetExpectedValueType(null) == typeof (DateTime))
				{
					// Between-two-dates and calendar-equals are treated as ranges by the US date
					// conversion.
					var isRange = newOperator == OperatorTypes.BetweenTwoDates || newOperator == OperatorTypes.EqualsCalendar;
					if (serverFilter.Value != null)
						serverFilter.Value = serverFilter.Value.ToString().DateLocToUs(isRange);

					for (int i = 0; i < serverFilter.Values.Length; i++)
					{
						var val = serverFilter.Values.GetValue(i);
						if (val != null)
							serverFilter.Values.SetValue(val.ToString().DateLocToUs(isRange), i);
					}
				}	
			}

			// The alias is always copied, even when it is null.
			serverFilter.Alias = matchingClientFilter.Alias;
			return true;
		}
		/// <summary>
		/// Gets the PVT GUI data.
		/// </summary>
		/// <returns>The PVT GUI data as a JSON string.</returns>
		public static string GetPivotGuiData()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetPivotGuiData");
			string response = "";
			ReportSet reportSet = AdHocContext.CurrentReportSet;
			Report report = reportSet != null ? reportSet.ExistingDetailOrNull : null;
			// Empty string, not JSON, when there is no current set, no detail part or no pivot
			// column.
			if (report != null && report.ExtraColumn != null)
			{
				PivotData pivotData = new PivotData();
				pivotData.Initialize();
				response = jss.Serialize(pivotData);
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetPivotGuiData", LogCommand.AddStringValue, "response", response);
			return response;
		}
		/// <summary>
		/// Sets the pivot field.
		/// </summary>
		/// <param name="wsArgs">Field index in the crs fields list.</param>
		/// <returns>OK if set, error otherwise.</returns>
		public static string SetPivotField(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "SetPivotField", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			if (wsArgs.Count != 1)
			{
				var reply = jss.Serialize(new ResultStatus("Bad data"));
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetPivotField", LogCommand.AddStringValue, "toReturn", reply);
				return reply;
			}
			ReportSet reportSet = AdHocContext.CurrentReportSet;
			// Creates the detail part when it is missing, then replaces its ExtraColumn with the
			// given field while keeping the previous sort order.
			Report report = reportSet.ExistingDetailOrNull ?? reportSet.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
			string oldGroup = report.ExtraColumn.DbColumn != null ? Utility.GetSqlTypeGroup(report.ExtraColumn.DbColumn.SqlType).ToString() : null;
			string oldFunction = report.ExtraColumn.AggregateFunctionKey;
			var prevOrderType = report.ExtraColumn.OrderType;
			report.ExtraColumn = new Field(wsArgs[0]);
			report.ExtraColumn.OrderType = prevOrderType;
			string newGroup = report.ExtraColumn.DbColumn != null ? Utility.GetSqlTypeGroup(report.ExtraColumn.DbColumn.SqlType).ToString() : null;
			// If the new column's type group differs from the old one's, or either has no DB
			// column, the aggregate resets to GROUP. Two columns in the same group keep the old
			// function, e.g. SUM stays SUM from one numeric column to another.
			if (oldGroup != newGroup)
			{
				report.ExtraColumn.AggregateFunctionKey = (string)StandardAggregateFunctionKey.GROUP;
			}
			else
			{
				report.ExtraColumn.AggregateFunctionKey = oldFunction;
			}
			string result = jss.Serialize(new ResultStatus("OK"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetPivotField", LogCommand.AddStringValue, "toReturn", result);
			return result;
		}
		/// <summary>
		/// Sets the pivot function.
		/// </summary>
		/// <param name="wsArgs">Function index.</param>
		/// <returns>OK if set, error otherwise.</returns>
		public static string SetPivotFunction(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "SetPivotFunction", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			if (wsArgs.Count != 1)
			{
				var reply = jss.Serialize(new ResultStatus("Bad data"));
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetPivotFunction", LogCommand.AddStringValue, "toReturn", reply);
				return reply;
			}
			ReportSet reportSet = AdHocContext.CurrentReportSet;
			Report report = reportSet.ExistingDetailOrNull ?? reportSet.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
			// The function key is stored exactly as sent.
			report.ExtraColumn.AggregateFunctionKey = wsArgs[0];
			string result = jss.Serialize(new ResultStatus("OK"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetPivotFunction", LogCommand.AddStringValue, "toReturn", result);
			return result;
		}
		/// <summary>
		/// Sets the pivot count.
		/// </summary>
		/// <param name="wsArgs">Count number.</param>
		/// <returns>OK if set, error otherwise.</returns>
		public static string SetPivotCount(List<string> wsArgs)
		{
			ResultStatus rs;
			int count;
			// No logging here. A wrong count or a non-integer gives "Bad data".
			if (wsArgs.Count != 1 || !int.TryParse(wsArgs[0], out count))
			{
				rs = new ResultStatus("Bad data");
				return jss.Serialize(rs);
			}

			AdHocContext.CurrentReportSet.ColumnsInPivotGroup = count;

			rs = new ResultStatus("OK");
			return jss.Serialize(rs);
		}
		/// <summary>
		/// Sets the aggregate function by type.
		/// </summary>
		/// <param name="field">The field.</param>
		private static void SetAggregateFunctionByType(Field field)
		{
			// Numeric groups default to SUM and the others to GROUP. A column name matching
			// IdentifiersRegex, compared with brackets, quotes and backticks removed, switches to
			// COUNT, so with a pattern matching "ID$", [OrderID] becomes COUNT.
			SqlTypeGroup sqlTypeGroup = Utility.GetSqlTypeGroup(field.DbColumn.SqlType);
			field.AggregateFunctionKey = (string)(SqlToolkit.IsNumericSqlTypeGroup(sqlTypeGroup)
				? StandardAggregateFunctionKey.SUM
				: StandardAggregateFunctionKey.GROUP);

			//apply count for identifiers
			string identifiersRegex = AdHocSettings.IdentifiersRegex;
			if (!string.IsNullOrEmpty(identifiersRegex))
			{
				if (StringToolkit.GetRegex(identifiersRegex, RegexOptions.None, true).IsMatch(StringToolkit.RemoveSubstrings(field.ColumnName, new[] { "[", "]", "\"", "`" })))
					field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.COUNT;
			}

			// The description is wrapped once in the humanized key, e.g. Amount becomes that key
			// followed by "(Amount)". Clearing DescriptionCanBeAdjusted then stops a second wrap.
			if (field.DescriptionCanBeAdjusted && !field.HasNoneAggregateFunction)
			{
				field.Description = Utility.Humanize(field.AggregateFunctionKey.ToLower()) + "(" + field.Description + ")";
				field.DescriptionCanBeAdjusted = false;
			}
		}
		/// <summary>
		/// Gets the field preview.
		/// </summary>
		/// <param name="wsArgs">Array with one argument (Json Filed to preview).</param>
		/// <returns>HTML to display if generated, error message otherwise.</returns>
		public static string GetFieldPreview(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetFieldPreview", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string toReturn;
			// wsArgs[0] is a JSON object with keys Na, Description, VG, LabelJustification,
			// ValueJustification, FormatString and Cnt, plus optional SortO and STFunction. A
			// missing required key throws KeyNotFoundException to the caller.
			object o = jss.DeserializeObject(wsArgs[0]);
			if (o != null)
			{
				var dic = (Dictionary<string, object>)o;
				var rs = new ReportSet();
				Report report = rs.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
				var field = new Field(dic["Na"].ToString());
				field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.NONE;
				field.Description = dic["Description"].ToString();
				// Only the exact text "true" marks the field as master.
				if (dic["VG"].ToString() == "true") field.Master = true;
				field.LabelJustification = dic["LabelJustification"].ToString().ParseEnum(HorizontalAlign.Center);
				field.Justification = dic["ValueJustification"].ToString().ParseEnum(HorizontalAlign.NotSet);
				// SortO: "U" means ascending, "D" descending, and anything else none.
				if (dic.ContainsKey("SortO"))
				{
					switch (dic["SortO"].ToString())
					{
						case "U":
							field.OrderType = OrderType.ASC;
							break;
						case "D":
							field.OrderType = OrderType.DESC;
							break;
						default:
							field.OrderType = OrderType.NONE;
							break;
					}
				}
				// Master fields are always sorted, ascending when no order was given.
				if (field.Master && field.OrderType == OrderType.NONE)
				{
					field.OrderType = OrderType.ASC;
				}

				if (dic.ContainsKey("STFunction") && dic["STFunction"] != null && !string.IsNullOrEmpty(dic["STFunction"].ToString()))
				{
					field.SubtotalFunctionKey = dic["STFunction"].ToString();
				}
				field.FormatString = dic["FormatString"].ToString();
				// A one-field, one-table set: the field's own table is the only joined table.
				var jt = new JoinedTable();
				jt.TableName = field.DbColumn.Table.FullName;
				rs.JoinedTables.Add(jt);
				report.Fields.Add(field);
				// Cnt caps the number of rows and must parse as an integer.
				report.Top = int.Parse(dic["Cnt"].ToString());
				// Distinct is on unless the field is binary.
				rs.Distinct = !DatabaseToolkit.IsFieldBinary(field);
				toReturn = rs.RenderHtml(true, false, true, false, 0, 0);
				int startPosition = toReturn.IndexOf("<body", StringComparison.Ordinal);
				startPosition = toReturn.IndexOf(">", startPosition, StringComparison.Ordinal) + 1;
				int endPosition = toReturn.IndexOf("</body", StringComparison.Ordinal);
				toReturn = toReturn.Substring(startPosition, endPosition - startPosition);
				// Everything from the first "<script" onward is cut off. A script at position 0
				// would be kept, since only aa > 0 cuts.
				int aa = toReturn.IndexOf("<script", StringComparison.Ordinal);
				if (aa > 0) toReturn = toReturn.Substring(0, aa);
			}
			else
				toReturn = jss.Serialize(new ResultStatus("Could not decerialize command"));

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetFieldPreview");
			return toReturn;
		}
		/// <summary>
		/// Builds the typed DBS schema file.
		/// </summary>
		/// <returns>The file contents as a JSON string.</returns>
		public static string GetTypedDbsSchema()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetTypedDbsSchema");
			var ss = new AutocompleteData();
			// The schema is built by Initialize, and the reply is its serialization.
			ss.Initialize();
			string toReturn = jss.Serialize(ss);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetTypedDbsSchema",
					LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the tinymce's resources.
		/// </summary>
		/// <param name="wsArgs">The ws args.</param>
		/// <param name="resp">The response.</param>
		/// <returns>
		///   <c>true</c> if completed task.
		/// </returns>
		public static bool GetTinymceResource(List<string> wsArgs, HttpResponse resp)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetTinymceResource", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string toReturn = "";
			const string htmlContentType = "text/html";

			// The response is cleared and written directly. The method returns true on every path,
			// and the body carries the result.
			resp.Clear();
			// Fewer than two arguments give an empty body.
			if (wsArgs.Count < 2)
			{
				resp.Write("");
				HttpContext.Current.ApplicationInstance.CompleteRequest();
				return true;
			}

			try
			{
				string tinyMcePath = StaticResourceToolkit.GetTinyMceResourcePath();
				string stype = wsArgs[0];
				// wsArgs[0] selects the kind of resource, and wsArgs[1] is its name or list.
				switch (stype)
				{
					case "editorcorejs":

						// The core script joins the editor, theme and spellchecker files with
						// CRLF, followed by each requested plugin's plugin.min.js.
						toReturn = File.ReadAllText(Path.Combine(tinyMcePath, "tinymce.min.js"));
						toReturn += "\r\n" + File.ReadAllText(Path.Combine(tinyMcePath, "theme.min.js"));
						toReturn += "\r\n" + File.ReadAllText(Path.Combine(tinyMcePath, "jquery.spellchecker.js"));

						// Plugins come as a comma list. Each name is turned into a full path and
						// read only if that path starts with the plugins folder, so a name such as
						// "../x" is left out.
						string[] plugins = wsArgs[1].Split(',');
						string pluginsPath = Path.Combine(tinyMcePath, "plugins");
						foreach (string plugin in plugins)
						{
							var pluginJsPath = Path.GetFullPath(Path.Combine(pluginsPath, plugin));
							if (pluginJsPath.StartsWith(pluginsPath, StringComparison.InvariantCultureIgnoreCase))
							{
								toReturn += "\r\n" + StaticResourceToolkit.SubstituteResourcesProviderUrl(File.ReadAllText(Path.Combine(pluginJsPath, "plugin.min.js")));
							}							
						}
						resp.ContentType = "application/x-javascript; charset=utf-8";
						break;

					case "skincss":
						// The skin path is trimmed of spaces and of leading or trailing slashes.
						// The file must end in CSS (any case), lie under the TinyMCE folder and
						// exist.
						string skinPath = wsArgs[1].Trim().Trim('/', '\\').Trim();
						string skinJsPath = Path.GetFullPath(Path.Combine(tinyMcePath, skinPath));
						if (!string.IsNullOrEmpty(skinJsPath) && skinJsPath.EndsWith("CSS", StringComparison.InvariantCultureIgnoreCase) && skinJsPath.StartsWith(tinyMcePath, StringComparison.InvariantCultureIgnoreCase) && File.Exists(skinJsPath))
						{
							toReturn = File.ReadAllText(skinJsPath);
						}
						// The spellchecker stylesheet is appended whenever it is present, even
						// when the skin was rejected.
						string spellCheckerCssPath = Path.GetFullPath(Path.Combine(tinyMcePath, "jquery.spellchecker.css"));
						if (!string.IsNullOrEmpty(spellCheckerCssPath) && spellCheckerCssPath.StartsWith(tinyMcePath, StringComparison.InvariantCultureIgnoreCase) && File.Exists(spellCheckerCssPath))
						{
							toReturn += File.ReadAllText(spellCheckerCssPath);
						}
						resp.ContentType = "text/css; charset=utf-8";
						break;

					case "langjs":
						// An empty language name leaves the body empty.
						if (string.IsNullOrEmpty(wsArgs[1]))
						{
							break;
						}
						string langPath = wsArgs[1].Trim().Trim('/', '\\').Trim();
						// Up to three file names are tried in order: the name as given, with '-'
						// changed to '_', and its first two letters. "pt-BR" tries pt-BR.js,
						// pt_BR.js and then pt.js.
						var langNames = new string[3];
						if (!string.IsNullOrEmpty(langPath))
						{
							langNames[0] = langPath + ".js";
							langNames[1] = langPath.Replace('-', '_') + ".js";
							if (langPath.Length > 2) langNames[2] = langPath.Substring(0, 2) + ".js";
						}
						bool found = false;
						int index = -1;
						// index starts at -1 and is incremented first, so slots 0, 1 and 2 are
						// tried, empty slots are skipped, and the first existing file wins.
						while (index < 2)
						{
							index++;
							if (string.IsNullOrEmpty(langNames[index])) continue;

							string langJsPath = Path.GetFullPath(Path.Combine(Path.Combine(tinyMcePath, "langs"), langNames[index]));
							if (!string.IsNullOrEmpty(langJsPath) && langJsPath.EndsWith("JS", StringComparison.InvariantCultureIgnoreCase) && langJsPath.StartsWith(tinyMcePath, StringComparison.InvariantCultureIgnoreCase) && File.Exists(langJsPath))
							{
								found = true;
								toReturn = File.ReadAllText(langJsPath);
								resp.ContentType = "text/js; charset=utf-8";
							}
							if (found) break;
						}
						break;

					case "font":
						{
							// Font names lose any query, fragment or '&' suffix, so "f.woff?v=4#x"
							// becomes "f.woff".
							string fontPath = wsArgs[1];
							if (fontPath.Contains("?")) fontPath = fontPath.Substring(0, fontPath.IndexOf("?", StringComparison.Ordinal));
							if (fontPath.Contains("#")) fontPath = fontPath.Substring(0, fontPath.IndexOf("#", StringComparison.Ordinal));
							if (fontPath.Contains("&")) fontPath = fontPath.Substring(0, fontPath.IndexOf("&", StringComparison.Ordinal));
							var pathToFile = Path.GetFullPath(Path.Combine(tinyMcePath, fontPath));
							// The font must resolve under the TinyMCE folder and be a valid font
							// or an SVG file.
							if (pathToFile.StartsWith(tinyMcePath, StringComparison.InvariantCultureIgnoreCase) &&
							    (StaticResourceToolkit.IsValidFont(pathToFile) || pathToFile.EndsWith(".svg", StringComparison.InvariantCultureIgnoreCase)))
							{
								var fileContent = File.ReadAllBytes(pathToFile);
								resp.OutputStream.Write(fileContent, 0, fileContent.Length);
								// Content type is chosen by extension and defaults to
								// font/opentype.
								resp.ContentType = "font/opentype";
								if (pathToFile.EndsWith("eot", StringComparison.InvariantCultureIgnoreCase))
								{
									resp.ContentType = "font/embedded-opentype";
								}
								else if (pathToFile.EndsWith("woff", StringComparison.InvariantCultureIgnoreCase))
								{
									resp.ContentType = "font/woff";
								}
								else if (pathToFile.EndsWith("woff2", StringComparison.InvariantCultureIgnoreCase))
								{
									resp.ContentType = "font/woff2";
								}
								else if (pathToFile.EndsWith("ttf", StringComparison.InvariantCultureIgnoreCase))
								{
									resp.ContentType = "font/truetype";
								}
								else if (pathToFile.ToLower().EndsWith("svg", StringComparison.InvariantCultureIgnoreCase))
								{
									resp.ContentType = "font/svg";
								}
								Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetTinymceResource");
								HttpContext.Current.ApplicationInstance.CompleteRequest();
							}

							// The font branch returns without the shared Write at the end. A path
							// that fails the checks returns an empty response and does not call
							// CompleteRequest.
							return true;
						}

					case "image":
						{
							string imagePath = wsArgs[1].Trim().Trim('/', '\\').Trim();
							var fullPathToFile = Path.GetFullPath(Path.Combine(tinyMcePath, imagePath));
							if (StaticResourceToolkit.IsValidImage(fullPathToFile) && fullPathToFile.StartsWith(tinyMcePath, StringComparison.InvariantCultureIgnoreCase) && File.Exists(fullPathToFile))
							{
								var fileContent = File.ReadAllBytes(fullPathToFile);
								resp.BinaryWrite(fileContent);
								// Content type is "image/" plus the extension, e.g. "png" gives
								// image/png.
								resp.ContentType = "image/" + fullPathToFile.Substring(fullPathToFile.LastIndexOf('.') + 1);
								HttpContext.Current.ApplicationInstance.CompleteRequest();
								return true;
							}
							// A rejected image falls through to write an empty body.
							break;
						}

					case "getcontentdata":
						resp.ContentType = htmlContentType;
						// Content-data replies forbid every kind of caching: already expired,
						// revalidate at all caches, no-cache, no-store and max-age 0.
						resp.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
						resp.Cache.SetValidUntilExpires(false);
						resp.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
						resp.Cache.SetCacheability(HttpCacheability.NoCache);
						resp.Cache.SetNoStore();
						resp.Cache.SetMaxAge(new TimeSpan(0));
						// wsArgs[1] names the stored rich-editor content, and the reply wraps it
						// in an OK status.
						toReturn = jss.Serialize(new ResultStatus("OK", AdHocSettings.AdHocConfig.GetRichEditorContent(wsArgs[1])));
						break;

					case "setcontentdata":
						resp.ContentType = htmlContentType;
						resp.Cache.SetExpires(DateTime.UtcNow.AddDays(-1));
						resp.Cache.SetValidUntilExpires(false);
						resp.Cache.SetRevalidation(HttpCacheRevalidation.AllCaches);
						resp.Cache.SetCacheability(HttpCacheability.NoCache);
						resp.Cache.SetNoStore();
						resp.Cache.SetMaxAge(new TimeSpan(0));
						// Saving also needs the content in wsArgs[2].
						if (wsArgs.Count < 3)
						{
							toReturn = jss.Serialize(new ResultStatus("Missing contents to save"));
							break;
						}
						toReturn = jss.Serialize(new ResultStatus("OK", AdHocSettings.AdHocConfig.SetRichEditorContent(wsArgs[1], wsArgs[2])));
						break;

					default:
						toReturn = "";
						break;
				}
			}
			catch (Exception X)
			{
				// Any failure is logged and answered with an empty body.
				Log.WriteError("", X);
				toReturn = "";
			}

			resp.Write(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetTinymceResource");
			HttpContext.Current.ApplicationInstance.CompleteRequest();
			return true;
		}
		/// <summary>
		/// Executes the commands required for tinymce spell checker
		/// </summary>
		/// <param name="wsArgs">The ws args.</param>
		/// <param name="resp">The response.</param>
		/// <returns>
		///   <c>true</c> if completed task.
		/// </returns>
		public static bool SpellCheckerCommand(List<string> wsArgs, HttpResponse resp)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "CheckSpell",
				LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			resp.ContentType = "text/plain";
			resp.Clear();

			// Exactly two arguments, the command and its text. Anything else is answered with the
			// plain word error.
			if (wsArgs.Count != 2)
			{
				resp.Write("error");
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor","CheckSpell");
				HttpContext.Current.ApplicationInstance.CompleteRequest();
				return true;
			}

			string toReturn;
			string command = wsArgs[0];
			string value = wsArgs[1];

			try
			{
				// Both commands reply in JSON. An unknown command or any exception gives the plain
				// word error.
				switch (command)
				{
					case "get_incorrect_words":
						toReturn = jss.Serialize(SpellChecker.GetIncorrectWords(value));
						break;
					case "get_suggestions":
						toReturn = jss.Serialize(SpellChecker.GetWordSuggestions(value));
						break;
					default:
						toReturn = "error";
						break;
				}
			}
			catch (Exception exc)
			{
				Log.WriteError("", exc);
				toReturn = "error";
			}

			resp.Write(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "CheckSpell");
			HttpContext.Current.ApplicationInstance.CompleteRequest();
			return true;
		}
		/// <summary>
		/// Creates the template for the report set.
		/// </summary>
		/// <param name="wsArgs">The ws args.</param>
		/// <returns>JSON string with results.</returns>
		public static string GetUsedTypes(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetUsedTypes", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			if (wsArgs.Count <= 0)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetUsedTypes");
				return "";
			}

			var template = new ReportTemplate();
			// InitializeFromReportSet reads wsArgs[0]. When it returns false the reply is a
			// failure status instead of the template.
			string toReturn = template.InitializeFromReportSet(wsArgs[0]) ? jss.Serialize(template) : jss.Serialize(new ResultStatus("Failed to generate template"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetUsedTypes", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the content for select "add and delete fields" dialog.
		/// </summary>
		/// <returns>JSON stringified array of options.</returns>
		public static string AddAndDeleteFieldsContent()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "AddAndDeleteFieldsContent");
			// Two parallel lists: options[0] holds texts and options[1] values. The last pair is
			// "###ADD###" with the HTML <option> list of every column not yet used.
			var options = new List<string>[2];
			options[0] = new List<string>();
			options[1] = new List<string>();
			ReportSet rs = AdHocContext.CurrentReportSet;
			Report detailInfo = rs.ExistingDetailOrNull;

			// The detail part's joined tables are used when it has any, and the set's otherwise.
			var usedJoinedTables = detailInfo != null && detailInfo.JoinedTables.Count > 0 ? detailInfo.JoinedTables : rs.JoinedTables;
			var usedDataSources = new string[usedJoinedTables.Count];
			int usedDataSourceIter = 0;
			var usedTables = new Dictionary<string, int>();

			// Each data source is named by its table plus alias, and repeats get *n. Three joins
			// of Orders give Orders, Orders*2 and Orders*3.
			foreach (JoinedTable joinedTable in usedJoinedTables)
			{
				int count = 1;
				string tableName = joinedTable.TableName + joinedTable.AliasWithSeparatorOrEmpty;
				if (usedTables.ContainsKey(tableName))
					count = usedTables[tableName] + 1;
				usedDataSources[usedDataSourceIter++] = string.Format("{0}{1}", tableName, count > 1 ? string.Format("*{0}", count) : string.Empty);
				usedTables[tableName] = count;
			}

			bool isItGroupBy = false;

			// Grouping is in effect when any detail field has an aggregate or GroupBy. Binary and
			// Text columns are then left out of the offered list.
			if (detailInfo != null)
			{
				foreach (Field qbeField in detailInfo.Fields)
				{
					if (!qbeField.HasNoneAggregateFunction || qbeField.GroupBy)
					{
						isItGroupBy = true;
						break;
					}
				}
			}

			Hashtable cols = ResponseServer.GetColumnList(usedDataSources);

			// The first pair is the "..." placeholder.
			options[0].Add(new ListItem("...").Text);
			options[1].Add(new ListItem("...").Value);

			if (detailInfo != null)
			{
				foreach (Field qbeField in detailInfo.Fields)
				{
					// Columns are looked up by name, with "'" and the table alias appended for
					// aliased tables, to match the list values.
					string tmpfield = qbeField.ColumnName;
					if (!string.IsNullOrEmpty(qbeField.AliasTable))
					{
						tmpfield += "'" + qbeField.AliasTable;
					}

					foreach (ListItemCollection licf in cols.Values)
					{
						ListItem lif = licf.FindByValue(tmpfield);
						// A column already in the report moves from the add list into the
						// current-fields pairs, with both its text and value set to the field's
						// description.
						if (lif != null)
						{
							lif.Text = qbeField.Description;
							lif.Value = qbeField.Description;

							options[0].Add(lif.Text);
							options[1].Add(lif.Value);
							licf.Remove(lif);
						}
					}
				}
			}

			Hashtable newCols = new Hashtable(cols.Count);

			// The empty-key group is copied first, as it is and unfiltered.
			if (cols.ContainsKey(""))
			{
				newCols.Add("", cols[""]);
			}

			foreach (string key in cols.Keys)
			{
				if (key == "") continue;

				var licf = (ListItemCollection)cols[key];
				var nlicf = new ListItemCollection();
				foreach (ListItem li in licf)
				{
					if (isItGroupBy)
					{
						string dataTypeGroup = li.Attributes["dataTypeGroup"];
						string dataType = li.Attributes["dataType"];

						if (dataTypeGroup == "Binary" || dataType == "Text")
							continue;
					}

					// Single quotes in values are backslash-escaped.
					if (li.Value.Contains("'"))
						li.Value = li.Value.Replace("'", "\\'");
					nlicf.Add(li);
				}
				if (nlicf.Count > 0)
				{
					newCols.Add(key, nlicf);
				}
			}

			var sb = new StringBuilder();

			string[] keysArr = new string[newCols.Count];
			int keyArrIter = 0;
			// sort options in ALL condition
			foreach (string key in newCols.Keys)
			{
				keysArr[keyArrIter] = key;
				keyArrIter++;
			}
			// Groups are sorted by key, so the empty key comes first.
			Array.Sort(keysArr);

			var filterAllFieldsList = new List<string>();
			// filterAllFieldsList ends up holding only "...", so only an option with that value is
			// marked selected.
			string[] fieldFilterKeys = "...".Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < fieldFilterKeys.Length; i++)
			{
				filterAllFieldsList.Add(fieldFilterKeys[i]);
			}
			if (!filterAllFieldsList.Contains("..."))
			{
				filterAllFieldsList.Add("...");
			}

			// render options
			foreach (string key in keysArr)
			{
				// The "zzz@CalcFilerValues" group gets no optgroup. A disabled dashed option
				// separates it instead.
				if (key != "" && key != "zzz@CalcFilerValues")
					sb.AppendFormat("<optgroup label=\"{0}\">", key);
				if (key == "zzz@CalcFilerValues")
					sb.AppendFormat("<option disabled=\"\">------</option>");
				foreach (ListItem li in (ListItemCollection)newCols[key])
				{
					var sbAttr = new StringBuilder();
					foreach (string k in li.Attributes.Keys)
					{
						string val = li.Attributes[k];
						if (!string.IsNullOrEmpty(val))
							sbAttr.AppendFormat("{0}=\"{1}\" ", k, val);
					}

					string optionValue = li.Value;
					// Format slots are filled in the order value, selected marker, text,
					// attributes. Each non-empty attribute is written as name="value".
					sb.AppendFormat("<option value=\"{0}\" {1} {3}>{2}</option>", li.Value, filterAllFieldsList.Contains(optionValue) ? "selected" : "", li.Text, sbAttr);
				}
				if (key != "" && key != "zzz@CalcFilerValues") sb.AppendFormat("</optgroup>");
			}

			string fields = sb.ToString();

			options[0].Add("###ADD###");
			options[1].Add(fields);

			var toReturn = jss.Serialize(options);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddAndDeleteFieldsContent",
					LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Launches report based on template.
		/// </summary>
		/// <param name="wsArgs">Report data.</param>
		/// <returns>OK if sets, error otherwise.</returns>
		public static string LaunchReport(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "LaunchReport", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string toReturn;
			if (wsArgs.Count > 0 && !string.IsNullOrEmpty(wsArgs[0]))
			{
				object o = jss.DeserializeObject(wsArgs[0]);
				if (o != null)
				{
					string answr = "OK";
					try
					{
						// Expects {ReportName, Assignations:[[key, column, flag], ...]}. A flag
						// whose text is "1" turns on count for that column.
						var go = (Dictionary<string, object>)o;
						string reportName = go["ReportName"].ToString();
						var assignationsObject = (object[])go["Assignations"];
						var assignations = new Dictionary<string, Assignation>();
						foreach (object obj in assignationsObject)
						{
							var assignation = new Assignation();
							assignation.ColumnName = ((object[])obj)[1].ToString();
							if (((object[])obj)[2].ToString() == "1")
								assignation.ApplyCount = true;
							// A repeated key makes Dictionary.Add throw, and the message becomes
							// the reply.
							assignations.Add(((object[])obj)[0].ToString(), assignation);
						}

						// The generated set becomes the session's current set.
						AdHocContext.CurrentReportSet = ReportTemplate.GenerateReport(reportName, assignations);
					}
					catch (Exception X)
					{
						Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true), X);
						answr = X.Message;
					}

					var resultStatus = new ResultStatus(answr);
					// The configured report viewer setting is returned in AdditionalData with the
					// status.
					resultStatus.AdditionalData = new[] { AdHocSettings.ReportViewer };
					toReturn = jss.Serialize(resultStatus);
				}
				else
					toReturn = jss.Serialize(new ResultStatus("Could not deserialize command"));
			}
			else
			{
				toReturn = jss.Serialize(new ResultStatus("No generation data obtained"));
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "LaunchReport", LogCommand.AddStringValue, "response", toReturn);
			return toReturn;
		}
		/// <summary>
		///  Determines whether task exists.
		/// </summary>
		/// <param name="wsArgs">The ws args.</param>
		/// <returns>Updated report's html as a JSON string.</returns>
		public static string TaskExists(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "TaskExists", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			if (wsArgs.Count <= 0)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "TaskExists");
				return "";
			}

			HttpResponse response;
			// Looks up the task response stored under wsArgs[0].
			string result = ResponseServer.Tasks.TryGetValue(wsArgs[0], out response) ? "true" : "false";

			string errorString = "";
			string errorDescription = "";

			// A non-200 status becomes an error string. For 507 the status description is added
			// too, and ExportReportSet fills it on out of memory.
			if (result == "true" && response != null)
			{
				if (response.StatusCode != (int)HttpStatusCode.OK)
					errorString = response.Status;

				if (response.StatusCode == 507)
					errorDescription = response.StatusDescription;
			}

			var additionalData = new List<string>();
			additionalData.Add(wsArgs[0]);

			// A task with an error is invalidated through ResponseServer.
			if (!string.IsNullOrEmpty(errorString))
			{
				ResponseServer.InvalidateTask(wsArgs[0]);
				additionalData.Add(errorString);
				if (!string.IsNullOrEmpty(errorDescription))
					additionalData.Add(errorDescription);
			}

			// Value is "true" or "false". AdditionalData is [taskId], followed by the status and
			// description when there is an error.
			var resultStatus = new ResultStatus(result);
			resultStatus.AdditionalData = additionalData.ToArray();
			string toReturn = jss.Serialize(resultStatus);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "TaskExists", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the report list configuration.
		/// </summary>
		/// <param name="wsArgs">Environment configuration setting.</param>
		/// <returns>ConfigMain as a JSON string.</returns>
		public static string GetReportListConfig(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportListConfig", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			// Folders are on only for the exact text "1".
			bool withFolders = wsArgs.Count > 0 && wsArgs[0] == "1";
			var toReturn = new ReportListConfig();
			toReturn.Initialize(withFolders);
			
			string result = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportListConfig", LogCommand.AddStringValue, "toReturn", result);
			return result;
		}
		/// <summary>
		/// Gets controllers Urls for rest services.
		/// </summary>
		internal static string GetTelteraUrls()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetTelteraUrls");
			var telteraUrls = new TelteraUrls();
			string toReturn = jss.Serialize(telteraUrls);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetTelteraUrls", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the report viewer configuration.
		/// </summary>
		/// <returns>Configuration as a JSON string.</returns>
		public static string GetReportViewerConfig(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportViewerConfig", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			var rvc = new ReportViewerConfig();

			// Client width and height are stored only when at least two arguments arrive and
			// session storage has a provider. StaticSharedStorage is tried first.
			if (wsArgs.Count > 1 && AdHocContext.Storage.ProviderAvailable)
			{
				if (!StaticSharedStorage.TrySetEntity("clientwidth", wsArgs[0]))
					AdHocContext.Storage["clientwidth"] = wsArgs[0];
				if (!StaticSharedStorage.TrySetEntity("clientheight", wsArgs[1]))
					AdHocContext.Storage["clientheight"] = wsArgs[1];
			}
			if (wsArgs.Count > 2)
			{
				// wsArgs[2] may be a report id. When it maps to a name, the viewer opens that name
				// in the report designer.
				string byid = AdHocSettings.AdHocConfig.GetReportNameById(wsArgs[2]);
				if (!string.IsNullOrEmpty(byid))
				{
					rvc.ClearReportName = byid;
					rvc.DesignerType = "ReportDesigner";
				}
				else
				{
					// Otherwise it is used as a name: an "(AUTO)_" prefix and everything from
					// "(SELF)" on are cut before loading, so "(AUTO)_Sales(SELF)x" loads "Sales".
					// The uncut name is what goes to the viewer.
					string s = wsArgs[2];
					if (s.IndexOf("(AUTO)_", StringComparison.Ordinal) == 0)
						s = s.Substring(7);
					int i = s.IndexOf("(SELF)", StringComparison.Ordinal);
					if (i >= 0)
						s = s.Substring(0, i);

					ReportSet rs2 = AdHocSettings.AdHocConfig.LoadFilteredReportSet(s);
					if (rs2 != null)
					{
						rvc.ClearReportName = wsArgs[2];
						rvc.DesignerType = rs2.ReportSetDesigner.ToString();
					}
				}
			}
			string toReturn = jss.Serialize(rvc);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportViewerConfig",
				LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the report data.
		/// </summary>
		/// <param name="wsArgs">Agruments (report internal name).</param>
		/// <returns>Report data as a JSON string.</returns>
		public static string GetReportData(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportData", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			// A missing name becomes "", and Initialize is still called.
			string reportName = wsArgs.Count > 0 ? wsArgs[0] : "";
			var toReturn = new ReportSetData();
			toReturn.Initialize(reportName);
			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportData", LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Gets the report list data.
		/// </summary>
		/// <param name="wsArgs">The argument of the serialized command.</param>
		/// <returns>Report data as a JSON string.</returns>
		public static string GetReportListData(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportListData", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string keyword = "";
			if (wsArgs.Count > 0)
				keyword = wsArgs[0];
			var toReturn = new ReportListData();
			// The keyword is lower-cased before the search.
			toReturn.Initialize(keyword.ToLower());
			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportListData", LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Gets the report list data lite.
		/// </summary>
		/// <param name="wsArgs">The argument of the serialized command.</param>
		/// <returns>Report data as a JSON string.</returns>
		public static string GetReportListDataLite(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportListDataLite", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);	

			string category = wsArgs.Count > 0 ? wsArgs[0] : "";
			string keyword = wsArgs.Count > 1 ? wsArgs[1] : "";
			// The argument order is category then keyword. Folders are on for "1" or "true".
			bool withFolders = wsArgs.Count > 2 && (wsArgs[2] == "1" || wsArgs[2] == "true");

			var toReturn = new ReportListDataLite();
			toReturn.Initialize(keyword, category, withFolders, new ReportListAuxData());
			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportListDataLite", LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Deletes the report set.
		/// </summary>
		/// <param name="wsArgs">Report data.</param>
		/// <returns>String, OK if deleted, error message otherwise.</returns>
		public static string DeleteReportSet(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "DeleteReportSet", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			var reportName = wsArgs[0];
			// On success a plain ResponseObject is serialized, and on failure a ResultStatus
			// carrying the message. wsArgs[0] is indexed directly.
			ResponseObject result = new ResponseObject();
			try
			{
				AdHocSettings.AdHocConfig.DeleteFilteredReportSetInternal(new ReportInfo(reportName));
			}
			catch (Exception X)
			{
				Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true), X);
				result = new ResultStatus(X.Message);
			}

			string toReturn = jss.Serialize(result);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "DeleteReportSet", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the datasources of current CRS.
		/// </summary>
		/// <returns>The datasources as a JSON string.</returns>
		public static string GetCrsDatasources()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetCrsDatasources");
			var toReturn = new CrsDatasources();
			toReturn.Initialize(AdHocContext.CurrentReportSet);
			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsDatasources",
					LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Checks whether the specified report exists.
		/// </summary>
		/// <param name="wsArgs">The ws args.</param>
		/// <returns>Ok if it exists, error message otherwise.</returns>
		public static string CheckIfReportExists(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "CheckIfReportExists");
			OverwriteCheck result;

			try
			{
				// A missing or empty name goes through the exception path, so Value carries the
				// message.
				if (wsArgs.Count < 1)
					throw new Exception("Missing parameter with ReportSet name");

				if (string.IsNullOrEmpty(wsArgs[0]))
					throw new Exception("ReportSet name is empty");
				// Item1 says whether the report exists and Item2 whether it is read-only. The name
				// is echoed in AdditionalData.
				Tuple<bool, bool> reportInfo = Utility.ReportExistsIsReadOnly(wsArgs[0]);
				result = new OverwriteCheck { Value = "OK", ReportExists = reportInfo.Item1, ReadOnly = reportInfo.Item2, AdditionalData = new[] { wsArgs[0]}};
			}
			catch (Exception X)
			{
				result = new OverwriteCheck { Value = X.Message };
			}

			string toReturn = jss.Serialize(result);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "CheckIfReportExists", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Saves the current report set.
		/// </summary>
		/// <param name="wsArgs">Report data.</param>
		/// <returns>String, OK if saved, error message otherwise.</returns>
		public static string SaveCurrentReportSet(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "SaveCurrentReportSet", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string result;
			string reportName = null;
			// The name is wsArgs[0] when given, or the current set's name when no argument is
			// sent. An explicit empty argument leaves it null, and null is passed to ReportInfo.
			if (wsArgs.Count > 0 && !string.IsNullOrEmpty(wsArgs[0]))
			{
				reportName = wsArgs[0];
			}
			else if (wsArgs.Count == 0)
			{
				reportName = AdHocContext.CurrentReportSet.ReportName;
			}
			try
			{
				result = "OK";
				var reportInfo = new ReportInfo(reportName);
				AdHocSettings.AdHocConfig.SaveFilteredReportSetInternal(reportInfo, AdHocContext.CurrentReportSet);
			}
			catch (Exception X)
			{
				Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) +
								Log.AddReportSetData("AdHocContext.CurrentReportSet", AdHocContext.CurrentReportSet), X);
				result = X.Message;
			}

			string toReturn = jss.Serialize(new ResultStatus(result));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SaveCurrentReportSet", LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// News the name of the current dashboard.
		/// </summary>
		/// <param name="wsArgs">Dashboard name.</param>
		/// <returns>OK.</returns>
		public static string NewCurrentReportSet(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "NewCurrentReportSetDashboard", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);

			// A new GUID is the name unless wsArgs[1] gives one.
			string reportName = Guid.NewGuid().ToString();
			string reportSetType = "ReportDesigner";
			if (wsArgs.Count > 0 && !string.IsNullOrEmpty(wsArgs[0]))
			{
				reportSetType = wsArgs[0];
			}
			if (wsArgs.Count > 1 && !string.IsNullOrEmpty(wsArgs[1]))
			{
				reportName = wsArgs[1];
			}
			var rs = new ReportSet();
			AdHocContext.CurrentReportSet = rs;
			rs.ReportName = reportName;
			// Shared with Everyone at the default sharing rights.
			rs.ReportVisibility.Add("Everyone", AdHocSettings.DefaultSharingRights);
			// wsArgs[0] picks the type (default ReportDesigner) and must be a ReportSetType name,
			// or Enum.Parse throws.
			rs.ReportSetType = (ReportSetType)Enum.Parse(typeof(ReportSetType), reportSetType);

			string toReturn = jss.Serialize(new ResultStatus("OK"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "NewCurrentReportSetDashboard",
				LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the categories for crs.
		/// </summary>
		/// <returns>The categories as a JSON string.</returns>
		public static string GetCrsCategories()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetCrsCategories");
			var categories = new List<string>();
			// The "create new" entry, when allowed, comes first.
			if (AdHocSettings.AllowCreateNewCategory)
			{
				categories.Add(ManagedResources.Instance["js_CreateNew"]);
			}
			string[] categoriesValues;
			// Category names come back through the out parameter.
			ReportingToolkit.GetViewableReports(AdHocSettings.AdHocConfig.FilteredListReportsDictionary(), out categoriesValues);
			categories.AddRange(categoriesValues);

			// Every empty category name is removed, not just the first.
			while (categories.Contains(""))
			{
				categories.Remove("");                
			}

			var rs = new ResultStatus { Value = "OK", AdditionalData = categories.ToArray() };
			string toReturn = jss.Serialize(rs);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsCategories",
				LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the share data for crs.
		/// </summary>
		/// <returns>The share data as a JSON string.</returns>
		public static string GetCrsShare(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetCrsShare");
			bool createNew = false;
			if (wsArgs.Count > 0)
			{
				// createNew "true" gives a blank set shared with Everyone, so the default sharing
				// is shown instead of the current set's.
				createNew = wsArgs[0] == "true";
			}
			ReportSet rs = createNew ? new ReportSet() : AdHocContext.CurrentReportSet;			
			if (createNew)
			{
				rs.ReportVisibility.Add("Everyone", AdHocSettings.DefaultSharingRights);
			}
			var toReturn = new ShareData();
			toReturn.Initialize(rs);
			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsShare",
				LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Gets the schedule for crs.
		/// </summary>
		/// <param name="wsArgs">Amount of job steps.</param>
		/// <returns>Schedule data as JSON string.</returns>
		public static string GetCrsSchedule(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetCrsSchedule");
			int amountOfJobSteps = 0;
			if (wsArgs.Count > 0 && !string.IsNullOrEmpty(wsArgs[0]))
			{
				// A bad number leaves 0, because TryParse writes 0 on failure.
				int.TryParse(wsArgs[0], out amountOfJobSteps);
			}
			ReportSet rs = AdHocContext.CurrentReportSet;
			var toReturn = new ScheduleData();
			toReturn.Initialize(rs, amountOfJobSteps);
			string toReturnValue = jss.Serialize(toReturn);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetCrsSchedule",
				LogCommand.AddStringValue, "toReturn", toReturnValue);
			return toReturnValue;
		}
		/// <summary>
		/// Updates the crs fields.
		/// </summary>
		/// <param name="wsArgs">Array with 1 argument (Serialized Fields data).</param>
		/// <returns>ok if fields applied.</returns>
		public static string UpdateCrsFields(List<string> wsArgs)
		{
			// Replaces the detail part's field list with the client's, in the client's order.
			// Known fields (same GUID) are updated in place, unknown ones are created, and fields
			// missing from the client's list are dropped.
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "UpdateCrsFields", LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			if (wsArgs.Count > 0 && !string.IsNullOrEmpty(wsArgs[0]))
			{
				object o = jss.DeserializeObject(wsArgs[0]);
				if (o != null)
				{
					ReportSet rs = AdHocContext.CurrentReportSet;
					Report report = rs.ExistingDetailOrNull ?? rs.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);


					var newFields = new List<Field>();

					// Expects {Fields:[...]}, where each entry has every key that
					// CreateCrsFieldByFieldData reads.
					var ooo = (object[])((Dictionary<string, object>)o)["Fields"];
					foreach (object obj in ooo)
					{
						var dic = (Dictionary<string, object>)obj;

						var dbName = (string)dic["DbName"];

						CrsField crsField = CreateCrsFieldByFieldData(dic);
						// A field whose DbName matches FieldsRegex, ignoring case, is hidden.
						if (!string.IsNullOrEmpty(AdHocSettings.FieldsRegex) && Regex.IsMatch(dbName, AdHocSettings.FieldsRegex, RegexOptions.IgnoreCase))
						{
							crsField.Hidden = true;
						}

						bool exists = false;
						Field currentParentField = null;

						// Linear search by GUID through the current fields. currentParentField
						// tracks the last field seen that has additional fields.
						foreach (Field field in report.Fields)
						{
							if (field.GUID == crsField.GUID)
							{
								exists = true;
								// We should skip processing those facked fields. 
								// They already included to collection as additional fields of parent field.
								// Keep in mind!
								// Changing collection which being enumerated will lead for next exception: 
								// "Failed to enumerate the collection because it was modified. Use the ToArray() method to enumerate the modified contents in a new array instead".
								// So we shouldn't try to update such fields cause, as we should to.
								// Such fields will be fill in correct way later, when we'll handle loop: "foreach (Field field in report.Fields)".
								if (currentParentField != null &&
									(new List<Field>(currentParentField.AdditionalFields).Contains(field)) &&
									!newFields.Contains(currentParentField))
									break;
								// The old description is kept to detect a rename. After a rename,
								// every calculated field in any part whose CalcFieldId is this
								// field's GUID gets the new description.
								string oldDescription = field.Description;
								InitializeField(field, crsField, new ReportListAuxData());
								if (oldDescription != field.Description)
								{
									foreach (Report rep in report.ParentReportSet.Reports.All)
									{
										foreach (var qfi in rep.Fields)
										{
											if (qfi.CalcFieldId == field.GUID)
											{
												qfi.CalcDescription = field.Description;
											}
										}
									}
								}
								// The existing Field object is kept, so links to it from other
								// fields' AdditionalFields stay valid.
								newFields.Add(field);
								break;
							}
							// exists - Search for additional fields.
							// field.AdditionalFields - condition excludes such fields which don't have additional fields,
							// as far as checking such fields for "contains element" is useless.
							if (field.AdditionalFields != null && field.AdditionalFields.Length != 0)
							{
								// Only fields with a non-empty AdditionalFields array become the
								// candidate parent.
								currentParentField = field;
							}
						}
						// A GUID already placed, either in the report or earlier in this pass, is
						// not added twice.
						if (exists || newFields.Exists(field => field.GUID == crsField.GUID)) continue;

						// New fields are created from the CrsField. The additional fields follow
						// right after them as separate entries.
						var rf = CreateFieldByCrsField(report, crsField);
						newFields.Add(rf);

						// Each inner field is appended to the AdditionalFields of the outer field
						// and of every inner field added before it. With inner fields A and B, the
						// outer lists A and B, and A lists B.
						for (int i = 0; i < crsField.AdditionalFields.Length; i++)
						{
							var innerf = CreateFieldByCrsField(report, crsField.AdditionalFields[i]);

							newFields.Add(innerf);

							for (int j = 0; j < rf.AdditionalFields.Length; j++)
							{
								var addingField = rf.AdditionalFields[j];
								AddAdditionalFieldToField(innerf, addingField);
							}

							AddAdditionalFieldToField(innerf, rf);
						}
					}

					// The list is cleared and refilled in the new order only after enumeration has
					// ended.
					report.Fields.Clear();
					for (int i = 0; i < newFields.Count; i++)
					{
						report.Fields.Add(newFields[i]);
					}

				}
			}

			// OK is returned even when the data was missing or deserialized to null.
			string toReturn = jss.Serialize(new ResultStatus("OK"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "UpdateCrsFields",
				LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Appends additionalField to field.AdditionalFields. Arrays cannot grow, so a new array
		/// one item longer replaces the old one, and the first argument is the field being
		/// appended.
		/// </summary>
		private static void AddAdditionalFieldToField(Field additionalField, Field field)
		{
			var fieldAdditionalFields = new List<Field>(field.AdditionalFields);
			fieldAdditionalFields.Add(additionalField);
			field.AdditionalFields = fieldAdditionalFields.ToArray();
		}

		/// <summary>
		/// Copies each key of the client's field object into a CrsField with Utility.GetString or
		/// GetBool. Every key is read with the indexer, so all must be present. DbName and
		/// FriendlyName are cast directly, and AdditionalFields is read recursively.
		/// </summary>
		private static CrsField CreateCrsFieldByFieldData(Dictionary<string, object> fieldData)
		{
			var field = new CrsField();

			field.AggregateFunction = Utility.GetString(fieldData["AggregateFunction"]);
			field.AliasTable = Utility.GetString(fieldData["AliasTable"]);
			field.Bold = Utility.GetBool(fieldData["Bold"]);
			field.CalcDescription = Utility.GetString(fieldData["CalcDescription"]);
			field.CellHighlight = Utility.GetString(fieldData["CellHighlight"]);
			field.ColumnGroup = Utility.GetString(fieldData["ColumnGroup"]);
			field.ColumnName = Utility.GetString(fieldData["ColumnName"]);
			field.ColumnSql = Utility.GetString(fieldData["ColumnSql"]);
			field.Definition = Utility.GetString(fieldData["Definition"]);
			var description = Utility.GetString(fieldData["Description"]);
			// The description arrives URL-encoded and is decoded here.
			field.Description = HttpUtility.UrlDecode(description);
			field.DrillDownStyle = Utility.GetString(fieldData["DrillDownStyle"]);
			field.Expression = Utility.GetString(fieldData["Expression"]);
			field.ExpressionType = Utility.GetString(fieldData["ExpressionType"]);
			field.FormatString = Utility.GetString(fieldData["FormatString"]);
			field.GUID = Utility.GetString(fieldData["GUID"]);
			field.GaugeColor = Utility.GetString(fieldData["GaugeColor"]);
			field.GaugeMax = Utility.GetString(fieldData["GaugeMax"]);
			field.GaugeMin = Utility.GetString(fieldData["GaugeMin"]);
			field.GaugeStyle = Utility.GetString(fieldData["GaugeStyle"]);
			field.GaugeTargetEffect = Utility.GetString(fieldData["GaugeTargetEffect"]);
			field.GaugeTargetReport = Utility.GetString(fieldData["GaugeTargetReport"]);
			field.GaugeValuesInCurrencyFormat = Utility.GetBool(fieldData["GaugeValuesInCurrencyFormat"]);
			field.Gradient = Utility.GetBool(fieldData["Gradient"]);
			field.GroupBy = Utility.GetBool(fieldData["GroupBy"]);
			field.GroupByExpression = Utility.GetBool(fieldData["GroupByExpression"]);
			field.Italic = Utility.GetBool(fieldData["Italic"]);
			field.LabelJustification = Utility.GetString(fieldData["LabelJustification"]);
			field.VG = Utility.GetBool(fieldData["VG"]);
			field.MultilineHeader = Utility.GetBool(fieldData["MultilineHeader"]);
			field.Operator = Utility.GetString(fieldData["Operator"]);
			field.OrderType = Utility.GetString(fieldData["OrderType"]);
			field.PageBreak = Utility.GetBool(fieldData["PageBreak"]);
			field.Separator = Utility.GetBool(fieldData["Separator"]);
			field.ShouldBeFormatted = Utility.GetBool(fieldData["ShouldBeFormatted"]);
			field.SubtotalExpression = Utility.GetString(fieldData["SubtotalExpression"]);
			field.STFunction = Utility.GetString(fieldData["STFunction"]);
			field.SubtotalTitle = Utility.GetString(fieldData["SubtotalTitle"]);
			field.TargetReport = Utility.GetString(fieldData["TargetReport"]);
			field.TextHighlight = Utility.GetString(fieldData["TextHighlight"]);
			field.Url = Utility.GetString(fieldData["Url"]);
			field.ValueJustification = Utility.GetString(fieldData["ValueJustification"]);
			field.ValueRanges = Utility.GetString(fieldData["ValueRanges"]);
			field.ValueString = Utility.GetString(fieldData["ValueString"]);
			field.Visible = Utility.GetBool(fieldData["Visible"]);
			field.Width = Utility.GetString(fieldData["Width"]);
			field.WidthSettedManually = Utility.GetBool(fieldData["WidthSettedManually"]);
			field.DbName = (string)fieldData["DbName"];
			field.FriendlyName = (string)fieldData["FriendlyName"];

			// Must be a JSON array. Each element becomes a nested CrsField in the same way.
			var additionalFieldsObject = (object[])fieldData["AdditionalFields"];
			field.AdditionalFields = new CrsField[additionalFieldsObject.Length];

			for (int i = 0; i < additionalFieldsObject.Length; i++)
			{
				field.AdditionalFields[i] = CreateCrsFieldByFieldData((Dictionary<string, object>)additionalFieldsObject[i]);
			}

			return field;
		}
		/// <summary>
		/// Copies a CrsField onto a Field and converts text to the field's types: aggregate keys,
		/// highlight and range objects, enums with defaults, doubles and Units. auxData supplies
		/// the drill-down style list and the report-id setting.
		/// </summary>
		private static void InitializeField(Field field, CrsField crsField, ReportListAuxData auxData)
		{
			var fun = crsField.AggregateFunction;
			if (!string.IsNullOrEmpty(fun))
			{
				// A '$' marks GROUP by a date part, written as "GROUP$" plus the driver's SQL
				// expression. It is compared with the day, month, year and month-name expressions
				// and mapped to the matching GROUP_BY key, and an unmatched '$' form leaves the
				// key unchanged.
				if (fun.IndexOf('$') != -1)
				{
					if (fun == (string)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDatePartExpression("day", null))
						field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.GROUP_BY_DAY;
					else if (fun == (string)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDatePartExpression("month", null))
						field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.GROUP_BY_MONTH;
					else if (fun == (string)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDatePartExpression("year", null))
						field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.GROUP_BY_YEAR;
					else if (fun == (string)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDateNameExpression("month", null))
						field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME;
				}
				else
				{
					field.AggregateFunctionKey = fun;
				}
			}
			else
			{
				// No function means NONE.
				field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.NONE;
			}
			field.AliasTable = crsField.AliasTable;
			field.IsBold = crsField.Bold;
			field.CalcDescription = crsField.CalcDescription;
			if (!string.IsNullOrEmpty(crsField.CellHighlight))
			{
				field.Highlight = new FieldHighlightInfo(crsField.CellHighlight);
			}
			field.ColumnGroup = crsField.ColumnGroup;
			// Column names go through both ReportArchiveConverter conversions, the fusion one
			// first.
			field.ColumnName = ReportArchiveConverter.ConvertColumnName(ReportArchiveConverter.ConvertFusionColumnName(crsField.ColumnName, auxData));
			field.ColumnSql = crsField.ColumnSql;
			field.Definition = crsField.Definition;
			// Computed from the field's state before the description and operator below overwrite
			// it. Only a field with no description and no operator may have its description
			// adjusted later.
			field.DescriptionCanBeAdjusted = string.IsNullOrEmpty(field.Description) && field.Operator == FieldOperator.None;
			field.Description = crsField.Description;
			field.DrillDownStyle = crsField.DrillDownStyle;
			field.Coefficient = crsField.Expression;
			field.ExpressionType = crsField.ExpressionType;
			field.FormatString = crsField.FormatString;
			// A format string that is a known drill-down style key moves to DrillDownStyle, the
			// format becomes "{0}", and IsOldDrilDown is set.
			if (auxData.Setting_DrillDownStyle.Get(field.FormatString) != null)
			{
				field.DrillDownStyle = field.FormatString;
				field.FormatString = "{0}";
				field.IsOldDrilDown = true;
			}
			field.GUID = crsField.GUID;
			if (!string.IsNullOrEmpty(crsField.GaugeColor))
			{
				field.GaugeColor = new FieldHighlightInfo(crsField.GaugeColor);
			}
			double gaugeMax;
			// Gauge limits change only when their text parses as a double, and otherwise they keep
			// their old values.
			if (double.TryParse(crsField.GaugeMax, out gaugeMax))
			{
				field.GaugeMax = gaugeMax;
			}
			double gaugeMin;
			if (double.TryParse(crsField.GaugeMin, out gaugeMin))
			{
				field.GaugeMin = gaugeMin;
			}
			field.GaugeStyle = crsField.GaugeStyle;
			field.GaugeTargetEffect = crsField.GaugeTargetEffect;
			field.GaugeTargetReport = crsField.GaugeTargetReport;
			field.GaugeValuesInCurrencyFormat = crsField.GaugeValuesInCurrencyFormat;
			field.Gradient = crsField.Gradient;
			field.GroupBy = crsField.GroupBy;
			field.GroupByExpression = crsField.GroupByExpression;
			field.IsItalic = crsField.Italic;
			field.LabelJustification = crsField.LabelJustification.ParseEnum(HorizontalAlign.Center);
			field.Master = crsField.VG;
			field.IsMultilineHeader = crsField.MultilineHeader;
			field.Operator = crsField.Operator.ParseEnum(FieldOperator.None);
			field.OrderType = crsField.OrderType.ParseEnum(OrderType.NONE);
			field.PageBreak = crsField.PageBreak;
			field.Separator = crsField.Separator;
			field.ShouldBeFormatted = crsField.ShouldBeFormatted;
			field.SubtotalExpression = crsField.SubtotalExpression;
			field.SubtotalFunctionKey = crsField.STFunction;
			field.SubtotalTitle = crsField.SubtotalTitle;
			// When report ids are in use, the target report name is converted with
			// ReportNameToWebName.
			string targetReport = auxData.Setting_UseReportID
				? Utility.ReportNameToWebName(crsField.TargetReport)
				: crsField.TargetReport;
			field.TargetReport = targetReport;
			// A target of "{0:C2}" turns on currency format for gauge values.
			if (targetReport == "{0:C2}")
				field.GaugeValuesInCurrencyFormat = true;
			if (!string.IsNullOrEmpty(crsField.TextHighlight))
			{
				field.TextHighlight = new FieldHighlightInfo(crsField.TextHighlight);
			}
			field.Url = crsField.Url;
			field.Justification = crsField.ValueJustification.ParseEnum(HorizontalAlign.NotSet);
			if (!string.IsNullOrEmpty(crsField.ValueRanges))
			{
				field.ValueRanges = new FieldRangeValueInfo(crsField.ValueRanges);
			}
			field.ValueString = crsField.ValueString;
			field.Visible = crsField.Visible;
			// The width text is parsed by Unit.Parse, e.g. "120px".
			field.Width = Unit.Parse(crsField.Width);
			field.WidthSettedManually = crsField.WidthSettedManually;
			// Master fields are sorted ascending when no order is given.
			if (field.Master && field.OrderType == OrderType.NONE)
			{
				field.OrderType = OrderType.ASC;
			}
		}
		private static Field CreateFieldByCrsField(Report report, CrsField crsField)
		{
			var field = new Field();
			// The CrsField itself is changed: ColumnName is replaced by DbName, and a missing GUID
			// is filled with a new one, so the caller's object carries the GUID used.
			crsField.ColumnName = crsField.DbName;
			if (string.IsNullOrEmpty(crsField.GUID))
			{
				crsField.GUID = Guid.NewGuid().ToString();
			}
			var auxData = new ReportListAuxData();
			InitializeField(field, crsField, auxData);
			// If any field already in the report aggregates, a new non-aggregated field gets a
			// type-based aggregate through SetAggregateFunctionByType.
			if (field.HasNoneAggregateFunction)
			{
				foreach (var f in report.Fields)
				{
					if (!f.HasNoneAggregateFunction)
					{
						SetAggregateFunctionByType(field);
						break;
					}
				}
			}
			return field;
		}
		/// <summary>
		/// Adds the part to current dashboard.
		/// </summary>
		/// <param name="wsArgs">Array with 2 arguments - report set name and report name.</param>
		/// <returns>OK if added, error message otherwise.</returns>
		public static string AddPartToCurrentDashboard(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "AddPartToCurrentDashboard",
							LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			// Exactly two non-empty arguments: the source set name and the part name.
			if (wsArgs.Count == 2 && !string.IsNullOrEmpty(wsArgs[0]) && !string.IsNullOrEmpty(wsArgs[1]))
			{
				string reportSetName = wsArgs[0];
				string reportName = wsArgs[1];

				// A 5 by 5 occupancy grid of the current parts. Cells are marked at X*5+Y and
				// searched row by row for the first free one, so parts at (0,0) and (1,0) give
				// (2,0).
				const int width = 5;
				const int height = 5;
				var cellPlates = new int[width * height];

				foreach (Report report in AdHocContext.CurrentReportSet.Reports.All)
				{
					cellPlates[report.Position.X * width + report.Position.Y] = 1;
				}

				int newPosX = -1;
				int newPosY = -1;
				bool found = false;
				for (int y = 0; y < height && !found; y++)
				{
					for (int x = 0; x < width && !found; x++)
					{
						if (cellPlates[x * width + y] != 1)
						{
							newPosX = x;
							newPosY = y;
							found = true;
						}
					}
				}

				Log.WriteToLog(LogArea.WebService, LogCommand.AddStringValues, new[] { "newPosX", newPosX.ToString(), "newPosY", newPosY.ToString() });

				// -1 means no free cell was found, and the reply is "Empty position not found".
				if (newPosX > -1 && newPosY > -1)
				{
					const int newPos = 1;
					string result = "OK";
					try
					{
						var di = new DashboardItem("", reportSetName, reportName, -1);
						// The part is loaded through a DashboardItem. The second argument is 5.
						Report reportToAdd = AdHocSettings.AdHocConfig.LoadReport(di, 5);
						Log.WriteToLog(LogArea.WebService, LogCommand.AddVariableBaseDesc, "reportToAdd", reportToAdd, false);
						if (reportToAdd != null)
						{
							// A name already in the set gets "@1" appended, e.g. Sales becomes
							// Sales@1.
							if (AdHocContext.CurrentReportSet.Reports.Contains(reportToAdd.Name))
							{
								reportToAdd.Name = reportToAdd.Name + "@" + newPos;
							}
							// An empty title is filled with the item's processed report name.
							if (reportToAdd.Title == "")
							{
								reportToAdd.Title = di.ProcessedReportName;
							}
							// A null load adds nothing, and the reply is still OK.
							AdHocContext.CurrentReportSet.Reports.Add(reportToAdd.Name, reportToAdd);
						}
					}
					catch (Exception X)
					{
						Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true) + Log.AddReportSetData("AdHocContext.CurrentReportSet", AdHocContext.CurrentReportSet), X);
						result = X.Message;
					}

					string toReturn = jss.Serialize(new ResultStatus(result));
					Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddPartToCurrentDashboard",
								LogCommand.AddStringValue, "toReturn", toReturn);
					return toReturn;
				}
				string toReturn2 = jss.Serialize(new ResultStatus("Empty position not found"));
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddPartToCurrentDashboard",
							LogCommand.AddStringValue, "toReturn2", toReturn2);
				return toReturn2;
			}
			// Any count other than two, or an empty name, gives this status.
			string toReturn3 = jss.Serialize(new ResultStatus("Wrong number of parameters"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddPartToCurrentDashboard",
							LogCommand.AddStringValue, "toReturn3", toReturn3);
			return toReturn3;
		}
		/// <summary>
		/// Gets the report HTML.
		/// </summary>
		/// <param name="wsArgs">Array with one argument.</param>
		/// <returns>Report HTML</returns>
		public static string GetReportHtml(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportHtml", 
				LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			string report = wsArgs[0];	
			// A name that does not load gets the localized not-found text as plain HTML.
			ReportSet rs = AdHocSettings.AdHocConfig.LoadFilteredReportSet(report);
			if (rs == null)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportHtml", LogCommand.AddStringValue, "toReturn",
						"Report Not Found");
				return ManagedResources.Instance["js_ReportNotFound"];
			}
			string result = rs.RenderHtml(false, true, true, false, 0, 0);
			// The full page is rendered, and its scripts are attached by reference.
			result = ReportingToolkit.AttachScripts(result, ResourcesInclusion.Referenced, rs.IsDashBoard, null, null);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportHtml");
			return result;
		}
		/// <summary>
		/// Returns report part HTML
		/// </summary>
		/// <param name="reportSet">The report set.</param>
		/// <param name="wsArgs">The array with method arguments.</param>
		/// <returns>Report part html as a string</returns>
		internal static string GetReportPartHtml(ReportSet reportSet, List<string> wsArgs)
		{
			// Argument layout: [0] set name, used by the public wrapper; [1] part to enable; [2]
			// "alonenext" skips scripts; [3] script inclusion mode; [4] Base64 UTF-8 assets URL;
			// [5] Base64 UTF-8 styles URL.
			string assetsResolver = null;
			if (wsArgs.Count >= 5 && !string.IsNullOrEmpty(wsArgs[4]))
			{
				// Decoded and cut before any query string, so a URL ending "?v=2" loses that part.
				// Invalid Base64 throws.
				assetsResolver = Encoding.UTF8.GetString(Convert.FromBase64String(wsArgs[4]));
				if (assetsResolver.Contains('?')) assetsResolver = assetsResolver.Substring(0, assetsResolver.IndexOf('?'));
			}
			string stylesResolver = null;
			if (wsArgs.Count >= 6 && !string.IsNullOrEmpty(wsArgs[5]))
			{
				stylesResolver = Encoding.UTF8.GetString(Convert.FromBase64String(wsArgs[5]));
				if (stylesResolver.Contains('?')) stylesResolver = stylesResolver.Substring(0, stylesResolver.IndexOf('?'));
			}
			bool isDashboard = false;
			// The default reply, used when no set was given, is a small page with the localized
			// not-found text.
			string result = string.Format("<html><head></head><body>{0}</body></html>", ManagedResources.Instance["js_ReportNotFound"]);
			if (reportSet != null)
			{
				ReportSet clonedReportSet = new ReportSet();
				// The work is done on an XML round-trip copy, so enabling parts and volatile
				// options leave the loaded set untouched.
				clonedReportSet.ReadXml(reportSet.WriteXmlWithoutAnyChanges());
				clonedReportSet.ReportFullName = reportSet.ReportFullName;
				if (wsArgs.Count > 1 && !string.IsNullOrEmpty(wsArgs[1]))
				{
					// Only the named part is enabled for rendering.
					Utility.EnableReports(clonedReportSet, new[] { wsArgs[1] });
				}

				isDashboard = clonedReportSet.IsDashBoard;

				// A results request parameter becomes the copy's ResultsInterval option.
				if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["results"]))
				{
					clonedReportSet.SetVolatileOption(StandardVolatileOption.ResultsInterval, new Interval(HttpContext.Current.Request.Params["results"]));
				}
				else
				{
					clonedReportSet.RemoveVolatileOption(StandardVolatileOption.ResultsInterval);
				}

				string oldResponse = null;
				// ResponseServer and ResourcesProvider are swapped for the caller's URLs during
				// rendering and restored in the outer finally.
				if (!string.IsNullOrEmpty(assetsResolver))
				{
					oldResponse = AdHocSettings.ResponseServer;
					AdHocSettings.ResponseServer = assetsResolver;
				}

				string oldResources = null;
				if (!string.IsNullOrEmpty(stylesResolver))
				{
					oldResources = AdHocSettings.ResourcesProvider;
					AdHocSettings.ResourcesProvider = stylesResolver;
				}
				try
				{
					// To prevent unnecessary usage of thumbnails and JSON stringifications
					clonedReportSet.SetVolatileOption(StandardVolatileOption.IsHtmlRender, true);
					// The session's current set is saved and restored around the render, even when
					// it fails.
					ReportSet oldReportSet = AdHocContext.CurrentReportSet;
					try
					{
						result = clonedReportSet.RenderHtml(true, true, true, false, 0, 0);
					}
					finally
					{
						clonedReportSet.RemoveVolatileOption(StandardVolatileOption.IsHtmlRender);
						AdHocContext.CurrentReportSet = oldReportSet;
					}
				}
				finally
				{
					if (!String.IsNullOrEmpty(assetsResolver))
						AdHocSettings.ResponseServer = oldResponse;
					if (!String.IsNullOrEmpty(stylesResolver))
						AdHocSettings.ResourcesProvider = oldResources;
				}
			}

			var resourcesInclusion = ResourcesInclusion.Referenced;
			// wsArgs[3] chooses how scripts are included. Unknown values keep Referenced.
			if (wsArgs.Count >= 4)
			{
				switch (wsArgs[3])
				{
					case "combineScriptsForHtmlPart":
						resourcesInclusion = ResourcesInclusion.Combined;
						break;
					case "embedScriptsForHtmlPart":
						resourcesInclusion = ResourcesInclusion.Embedded;
						break;
					case "omitScriptsForHtmlPart":
						resourcesInclusion = ResourcesInclusion.Omitted;
						break;
				}
			}

			// Scripts are attached unless wsArgs[2] is "alonenext". The not-found page gets them
			// too.
			if (wsArgs.Count < 3 || wsArgs[2] != "alonenext")
			{
				result = ReportingToolkit.AttachScripts(result, resourcesInclusion, isDashboard, assetsResolver, stylesResolver);
			}
			return result;
		}
		/// <summary>
		/// Gets the report part HTML.
		/// </summary>
		/// <param name="wsArgs">Array with seven arguments.</param>
		/// <returns>Report part html as a string</returns>
		public static string GetReportPartHtml(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetReportPartHtml",
							LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			// wsArgs[0] names the set. The whole list is passed on, so the indices keep the layout
			// of the internal overload.
			string reportName = wsArgs[0];
			var reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
			var html = GetReportPartHtml(reportSet, wsArgs);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetReportPartHtml");
			return html;
		}

		/// <summary>
		/// Gets the auto refresh intervals.
		/// </summary>
		/// <returns>The intervals list as a JSON string.</returns>
		public static string GetAutoRefreshIntervals()
		{
			return jss.Serialize(AdHocSettings.AdHocConfig.GetAutoRefreshIntervals());
		}
		/// <summary>
		/// Gets the report visualization properties.
		/// </summary>
		/// <param name="wsArgs">The argument of the serialized command.</param>
		/// <returns>Visualization properties as a JSON string.</returns>
		public static string GetReportVisualizationProperties(List<string> wsArgs)
		{
			// An empty list gets a status message instead of properties.
			if (wsArgs.Count == 0)
			{
				return jss.Serialize(new ResultStatus("Visualization properties not specified"));
			}
			string reportName = wsArgs[0];
			var reportVisulizationData = new ReportVisulizationData();
			reportVisulizationData.Initialize(reportName);
			return jss.Serialize(reportVisulizationData);
		}

		/// <summary>
		/// Sets the report visualization properties.
		/// </summary>
		/// <param name="wsArgs">The argument of the serialized command.</param>
		/// <returns>Visualization properties as a JSON string.</returns>
		public static string SetReportVisualizationProperties(List<string> wsArgs)
		{
			if (wsArgs.Count < 2)
			{
				return jss.Serialize(new ResultStatus("Visualization properties not specified"));
			}
			string reportName = wsArgs[0];
			string visualizationValue = wsArgs[1];

			ReportSet rs = AdHocContext.CurrentReportSet;
			// Only parts of the current set whose chart type is "Visualization" are changed.
			if (rs.Reports.Contains(reportName) && rs.Reports[reportName].ChartTypeName == "Visualization")
			{
				rs.Reports[reportName].VisualizationPropertiesValue = visualizationValue;
			}
			// The reply wraps the getter's JSON. The getter loads by reportName, which is not
			// necessarily the set just changed.
			return jss.Serialize(new ResultStatus("OK", GetReportVisualizationProperties(wsArgs)));
		}
		/// <summary>
		/// Builds a new instant-report set from the designer's JSON: data sources, fields with
		/// their order, widths, options and sorts, filters, and an optional chart. Returns "OK"
		/// with rsnr set, or the exception message with rsnr null.
		/// </summary>
		private static string GenerateReportSet(object deserializedData, bool forPreviewInsideIr, out ReportSet rsnr)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GenerateReportSet");
			string answr = "OK";
			try
			{
				rsnr = new ReportSet();
				Report detailInfo = rsnr.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
				rsnr.ForInstantReports = true;
				var go = (Dictionary<string, object>)deserializedData;

				// All seven list keys must exist and be arrays. FldList, OrdList, WidthList,
				// FldOpts and SortsList run in parallel, one entry per field.
				var dss = (object[])go["DsList"];
				var fls = (object[])go["FldList"];
				var ors = (object[])go["OrdList"];
				var ws = (object[])go["WidthList"];
				var flopts = (object[])go["FldOpts"];
				var sorts = (object[])go["SortsList"];
				var filters = (object[])go["Filters"];
				bool subtotalsAdded = false;
				// The flags are read only when present and of bool type. ChartProps is read only
				// when a chart was added and the value is a string.
				if (go.ContainsKey("SubtotalsAdded") && (go["SubtotalsAdded"] is bool))
				{
					subtotalsAdded = (bool)go["SubtotalsAdded"];
				}
				bool chartAdded = false;
				if (go.ContainsKey("ChartAdded") && (go["ChartAdded"] is bool))
				{
					chartAdded = (bool)go["ChartAdded"];
				}
				string chartProps = "";
				if (chartAdded && go.ContainsKey("ChartProps") && (go["ChartProps"] is string))
				{
					chartProps = (string)go["ChartProps"];
				}

				var orders = new int[ors.Length];
				// An empty field list throws the localized no-fields message, which becomes the
				// reply.
				if (fls.Length == 0)
				{
					throw new Exception(ManagedResources.Instance["NoFieldsSelected"]);
				}

				for (int i = 0; i < ors.Length; i++)
				{
					int value;
					try
					{
						// An order value that does not convert becomes 1000, which places that
						// field after normally ordered ones.
						value = Convert.ToInt32(ors[i].ToString());
					}
					catch (Exception X)
					{
						Log.WriteError(Log.AddVariableBaseDesc("orders[" + i.ToString() + "]", ors[i], true), X);
						value = 1000;
					}
					orders[i] = value;
				}

				// Exchange sort by order value that swaps the parallel arrays together, so each
				// field keeps its own options, width and sort. For example, orders [3,1,2] become
				// [1,2,3].
				for (int i = 0; i < ors.Length - 1; i++)
				{
					for (int j = i + 1; j < ors.Length; j++)
					{
						if (orders[i] <= orders[j])
							continue;

						int bufor = orders[i];
						orders[i] = orders[j];
						orders[j] = bufor;

						object objbufor = fls[i];
						fls[i] = fls[j];
						fls[j] = objbufor;

						objbufor = flopts[i];
						flopts[i] = flopts[j];
						flopts[j] = objbufor;

						objbufor = ws[i];
						ws[i] = ws[j];
						ws[j] = objbufor;

						objbufor = sorts[i];
						sorts[i] = sorts[j];
						sorts[j] = objbufor;
					}
				}

				// add joined tables
				var jarf = new string[dss.Length];
				for (int i = 0; i < dss.Length; i++)
				{
					jarf[i] = dss[i].ToString();
				}
				// The data source ids become the joined tables of the new set.
				JoinedTableCollection jtc = AdHocContext.Driver.CreateJoinedTablesList(jarf, rsnr);
				rsnr.JoinedTables = jtc;

				// add fields
				rsnr.CheckBoxDataSources = true;
				bool isItCompare = false;
				bool noSortings = true;

				var indexer = new List<int>();
				var allFieldsWithFlags = new List<Field>();
				// Filters are deserialized before the fields are built and added to the set after
				// them.
				List<DeserializedFilter> deserializedFilters = DeserializeFilters(filters);
				detailInfo.AddGrandTotals = subtotalsAdded;

				for (int i = 0; i < fls.Length; i++)
				{
					// A null options entry means defaults. The description is then humanized from
					// the column's alias.
					var flopt = flopts[i] != null ? (Dictionary<string, object>)flopts[i] : null;
					var crsf = flopt != null ? CreateCrsFieldByFieldData(flopt) : new CrsField();
					string fieldName = fls[i].ToString();
					Field field = flopt != null
						? new Field(fieldName, crsf.Description)
						: new Field(fieldName);

					// If the field options were not passed, field.Description was filled by 'field.DbColumn.Name' in the Field constructor.
					// In a such case, we need to convert the description from field name to nice looking name.
					if (flopt == null)
					{
						field.Description = 
							Utility.Humanize(
								FieldsToolkit.GetFieldAlias(field.DbColumn.Name, field.DbColumn.FullName, field.DbColumn.Name));
					}

					field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.NONE;
					field.SubtotalFunctionKey = (string)SpecialFunctionKey.DEFAULT;
					field.LabelJustification = HorizontalAlign.Center;
					field.Justification = HorizontalAlign.NotSet;
					// Sort entries "1" and "-1" mean ascending and descending. Options, when
					// present, override them through OrderType and then SortOVal ("U" or "D").
					if (sorts[i].ToString() == "1")
					{
						field.OrderType = OrderType.ASC;
						noSortings = false;
					}
					else if (sorts[i].ToString() == "-1")
					{
						field.OrderType = OrderType.DESC;
						noSortings = false;
					}
					else
						field.OrderType = OrderType.NONE;
					// A positive width is applied. When options are present, their Width replaces
					// it in any case.
					int width = Convert.ToInt32(ws[i]);
					if (width > 0)
						field.Width = width;
					// A format other than "{0}" counts as chosen by the user. Otherwise the type's
					// default format is applied below.
					bool formatStringWasSet = false;
					if (flopt != null)
					{
						field.Master = crsf.VG;
						field.LabelJustification = crsf.LabelJustification.ParseEnum(HorizontalAlign.Center);
						field.Justification = crsf.ValueJustification.ParseEnum(HorizontalAlign.NotSet);
						field.Width = Unit.Parse(crsf.Width);
						field.OrderType = crsf.OrderType.ParseEnum(OrderType.NONE);
						field.IsMultilineHeader = crsf.MultilineHeader;
						field.FormatString = crsf.FormatString;
						formatStringWasSet = field.FormatString != "{0}";

						if (flopt.ContainsKey("SortOVal"))
						{
							switch (flopt["SortOVal"].ToString())
							{
								case "U":
									field.OrderType = OrderType.ASC;
									noSortings = false;
									break;
								case "D":
									field.OrderType = OrderType.DESC;
									noSortings = false;
									break;
								default:
									field.OrderType = OrderType.NONE;
									break;
							}
						}
					}
					// Any non-comparable column (binary, image, text, variant, unknown) turns
					// Distinct off for the set.
					if (!Comparable(field.DbColumn.SqlType))
					{
						isItCompare = true;
					}
					// Master fields move to the front, the latest one first. Fields A, B(master),
					// C, D(master) end as D, B, A, C.
					if (field.Master)
					{
						indexer.Insert(0, i);
					}
					else
					{
						indexer.Add(i);
					}

					// Same default-format map as GetFieldFormatsListWithDefault: each group maps
					// to the format that claims it.
					if (!formatStringWasSet)
					{
						var defaults = new Hashtable();
						foreach (string key in AdHocSettings.Formats.AllKeys)
						{
							IFormat format = AdHocSettings.Formats.Get(key);
							if (format.DefaultFor != SqlTypeGroup.None)
								defaults[format.DefaultFor] = key;
						}
						foreach (SqlTypeGroup g in defaults.Keys)
						{
							if (Utility.GetSqlTypeGroup(field.DbColumn.SqlType) == g)
							{
								field.FormatString = (string)defaults[g];
								break;
							}
						}
					}
					if (field.Master && field.OrderType == OrderType.NONE)
					{
						field.OrderType = OrderType.ASC;
					}

					// Subtotal function and expression are copied only when given.
					if (!string.IsNullOrEmpty(crsf.STFunction))
					{
						field.SubtotalFunctionKey = crsf.STFunction;
					}
					if (!string.IsNullOrEmpty(crsf.SubtotalExpression))
					{
						field.SubtotalExpression = crsf.SubtotalExpression;
					}
					allFieldsWithFlags.Add(field);
				}

				for (int i = 0; i < indexer.Count; i++)
				{
					detailInfo.Fields.Add(allFieldsWithFlags[indexer[i]]);
				}

				// Add filters.
				foreach (DeserializedFilter df in deserializedFilters)
				{
					Filter fromDS = new Filter(df.Column);

					fromDS.Parameter = true;
					fromDS.AliasTable = df.AliasTable;

					// Filters become parameters, and ones with an unusable operator are dropped.
					if (TryFillFilterProperties(fromDS, df, false, true))
						rsnr.Filters.Add(fromDS);
				}

				rsnr.CheckBoxDataSources = true;
				// When no field was sorted, the first field in final order is sorted ascending,
				// provided its type is comparable.
				if (Comparable(detailInfo.Fields[0].DbColumn.SqlType) && noSortings)
				{
					detailInfo.Fields[0].OrderType = OrderType.ASC;
				}
				rsnr.MinimizeGridWidth = true;
				// Distinct is on only when every column is comparable.
				if (!isItCompare)
				{
					rsnr.Distinct = true;
				}
				// The "Chart" part becomes the automatic visualization, with any client
				// properties. forPreviewInsideIr decides its ForInstantReports flag.
				if (chartAdded)
				{
					rsnr.Reports["Chart"].ChartTypeName = "Visualization";
					rsnr.Reports["Chart"].VisualizationResource = "Uncategorized#Auto Chart";
					if (!string.IsNullOrEmpty(chartProps))
						rsnr.Reports["Chart"].VisualizationPropertiesValue = chartProps;
					rsnr.Reports["Chart"].ForInstantReports = forPreviewInsideIr;
				}
				// Shared with Everyone at the default sharing rights.
				rsnr.ReportVisibility.Add("Everyone", AdHocSettings.DefaultSharingRights);
			}
			catch (Exception X)
			{
				Log.WriteError("", X);
				answr = X.Message;
				// On failure rsnr is null, e.g. when a list key is missing.
				rsnr = null;
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddReportSetData, "rsnr", rsnr);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GenerateReportSet",
							LogCommand.AddStringValue, "answr", answr);
			return answr;
		}
		/// <summary>
		/// Generates the thumbnail.
		/// </summary>
		/// <param name="wsArgs">The arguments array.</param>
		public static void GenerateThumbnail(List<string> wsArgs)
		{
			// Returns silently for a missing name or a set that does not load.
			if (wsArgs.Count == 0 || string.IsNullOrEmpty(wsArgs[0]))
			{
				return;
			}
			string reportName = wsArgs[0];
			ReportSet rs = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
			if (rs == null)
			{
				return;
			}
			AdHocContext.CurrentReportSet = rs;
			// The set becomes current and is rendered with ForceThumbnail. The HTML is discarded.
			var hog = new HtmlOutputGenerator("html") {RenderingOptions = {ForceThumbnail = true}};
			hog.GenerateHtml(AdHocContext.CurrentReportSet, true, false, 0, 0);
		}

		private static string JsonSchemaTextFieldType(FieldInfo fieldInfo)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "JsonSchemaTextFieldType");
			// Cf fields are identifiers outright.
			if (fieldInfo.Cf)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "JsonSchemaTextFieldType",
					LogCommand.AddStringValue, "toReturn", "identifiers");
				return "identifiers";
			}
			string name = fieldInfo.Na;
			// A name ending in upper-case "ID" is an identifier, e.g. "CustomerID".
			if (name.EndsWith("ID"))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "JsonSchemaTextFieldType",
					LogCommand.AddStringValue, "toReturn", "identifiers");
				return "identifiers";
			}
			// A case-insensitive "id" ending needs a non-letter before it: "customer_id" is an
			// identifier, "paid" is not, and a bare "id" falls through to its type.
			if (name.ToLower().EndsWith("id") && name.Length >= 3 && !Char.IsLetter(name[name.Length - 3]))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "JsonSchemaTextFieldType",
					LogCommand.AddStringValue, "toReturn", "identifiers");
				return "identifiers";
			}
			string toReturn;
			// Otherwise by group: Date, DateTime and Time give dates, Money gives money, Numeric
			// and Real give numeric, and everything else gives text.
			switch ((SqlTypeGroup)fieldInfo.Stg)
			{
				case SqlTypeGroup.Binary:
					toReturn = "text";
					break;

				case SqlTypeGroup.Date:
					toReturn = "dates";
					break;

				case SqlTypeGroup.DateTime:
					toReturn = "dates";
					break;

				case SqlTypeGroup.Money:
					toReturn = "money";
					break;

				case SqlTypeGroup.None:
					toReturn = "text";
					break;

				case SqlTypeGroup.Numeric:
					toReturn = "numeric";
					break;

				case SqlTypeGroup.Other:
					toReturn = "text";
					break;

				case SqlTypeGroup.Real:
					toReturn = "numeric";
					break;

				case SqlTypeGroup.String:
					toReturn = "text";
					break;

				case SqlTypeGroup.Time:
					toReturn = "dates";
					break;

				default:
					toReturn = "text";
					break;
			}

			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "JsonSchemaTextFieldType",
				LogCommand.AddStringValue, "toReturn", toReturn);

			return toReturn;
		}

		private static bool Comparable(SqlType sqlType)
		{
			// Binary, Image, Unknown, VarBinary, VarBinaryMax, Variant and Text are not
			// comparable, and every other type is.
			switch (sqlType)
			{
				case SqlType.Binary:
				case SqlType.Image:
				case SqlType.Unknown:
				case SqlType.VarBinary:
				case SqlType.VarBinaryMax:
				case SqlType.Variant:
				case SqlType.Text:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the keys info.
		/// </summary>
		/// <returns>Keys info.</returns>
		internal static string GetKeysInfo()
		{
			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodCallNote,
				"WebServiceRequestProcessor", "GetKeysInfo");

			var sb = new StringBuilder();
			// Builds by hand {"tableKeysInfo": {primaryTable: {foreignTable: [primaryColumn,
			// foreignColumn], ...}, ...}}. Only double quotes are escaped.
			sb.Append("{\"tableKeysInfo\": {");

			bool isFirstConstraint = true;
			var checkedTables = new HashSet<string>();
			DatabaseSchema schema = AdHocContext.Driver.DatabaseSchema;
			// Constraints are read under the schema's read lock, which the using block releases.
			using (schema.ReadLockConstraints)
			{
				foreach (Constraint constraint in schema.Constraints)
				{
					// HashSet.Add returns true the first time a primary table appears. That closes
					// the previous table's object, when there is one, and opens a new one.
					if (checkedTables.Add(constraint.PrimaryColumn.Table.FullName))
					{
						if (checkedTables.Count > 1)
						{
							sb.Append("}, ");
						}
						sb.AppendFormat("\"{0}\": ", constraint.PrimaryColumn.Table.FullName.Replace("\"", "\\\""));
						sb.Append("{");
						isFirstConstraint = true;
					}
					if (!isFirstConstraint)
					{
						sb.Append(", ");
					}
					// Each constraint adds foreignTable: [primary column, foreign column], with
					// commas between entries of the same table.
					sb.AppendFormat("\"{0}\": [\"{1}\", \"{2}\"]", 
						constraint.ForeignColumn.Table.FullName.Replace("\"", "\\\""), 
						constraint.PrimaryColumn.FullName.Replace("\"", "\\\""), 
						constraint.ForeignColumn.FullName.Replace("\"", "\\\"")
					);
					isFirstConstraint = false;
				}
			}

			// The last table object is closed only if one was opened. With no constraints the
			// result is {"tableKeysInfo": {}}.
			if (checkedTables.Count > 0)
			{
				sb.Append("}");
			}
			sb.Append("}}");

			string result = sb.ToString();

			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodExitNote,
				"WebServiceRequestProcessor", "GetKeysInfo",
				LogCommand.AddStringValue, "toReturn", result
	 );

			return result;
		}

		/// <summary>
		/// Sets the timezone.
		/// </summary>
		/// <param name="wsArgs">Time zone offset in minutes. </param>
		/// <returns>Answer.</returns>
		internal static string SetTimezone(List<string> wsArgs)
		{
			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodCallNote,
				"WebServiceRequestProcessor", "SetTimezone");

			if (wsArgs.Count == 0 || string.IsNullOrEmpty(wsArgs[0]))
			{
				string missingTimezoneReply = jss.Serialize(new ResultStatus("Timezone is not specified"));
				Log.WriteToLog(
					LogArea.WebService, LogCommand.AddMethodExitNote,
					"WebServiceRequestProcessor", "SetTimezone",
					LogCommand.AddStringValue, "toReturn", missingTimezoneReply);
				return missingTimezoneReply;
			}

			int timeZone;
			// A non-integer offset is stored as 0 and logged.
			if (!int.TryParse(wsArgs[0], out timeZone))
			{
				timeZone = 0;
				Log.WriteToLog(
					LogArea.WebService, LogCommand.AddStringValue, "wsArgs[0]", wsArgs[0],
					LogCommand.AddStringValue, "timeZone", timeZone);
			}
			
			// Stored under IZR_TimeZone, in shared storage when it accepts the value and in
			// session storage otherwise.
			if (!StaticSharedStorage.TrySetEntity("IZR_TimeZone", timeZone))
			{
				AdHocContext.Storage["IZR_TimeZone"] = timeZone;
			}

			string reply = jss.Serialize(new ResultStatus("OK"));
			Log.WriteToLog(
				LogArea.WebService, LogCommand.AddMethodExitNote,
				"WebServiceRequestProcessor", "SetTimezone",
				LogCommand.AddStringValue, "toReturn", reply);
			return reply;
		}

		/// <summary>
		/// Adds the report part to current CRS.
		/// </summary>
		/// <param name="wsArgs">Array with 3 arguments (Report part name, x- and y- positions).</param>
		/// <returns>OK if part has been added, error message otherwise.</returns>
		[Obsolete("Will be removed soon")]
		public static string AddReportPartToCrs(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "AddReportPartToCrs",
							LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			// Exactly three arguments: the set@part name, x and y.
			if (wsArgs.Count != 3)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddReportPartToCrs",
						LogCommand.AddStringValue, "toReturn", "Wrong argument count. Must be 3.");
				return "Wrong argument count. Must be 3.";
			}

			if (string.IsNullOrEmpty(wsArgs[0]))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddReportPartToCrs",
						LogCommand.AddStringValue, "toReturn", "Report part name now set");
				return "Report part name now set";
			}
			string addingReportPartName = wsArgs[0];
			int x, y;
			// Both coordinates must parse as integers, or the reply is a plain-text message.
			if (!int.TryParse(wsArgs[1], out x) || !int.TryParse(wsArgs[2], out y))
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddReportPartToCrs",
						LogCommand.AddStringValue, "toReturn",
						string.Format("Cannot parse x or y. Values: x='{0}', y='{1}'", wsArgs[1], wsArgs[2]));
				return string.Format("Cannot parse x or y. Values: x='{0}', y='{1}'", wsArgs[1], wsArgs[2]);
			}

			// Here the name is set@part: args[0] is the set's full name and args[1] the part, the
			// reverse of the part@set order used by UpdateAndGetReportPartPreview.
			var args = addingReportPartName.Split('@');

			string fromReportSetName = null;
			string fromReportName = null;

			var currentReportSet = AdHocContext.CurrentReportSet;
			Report crsPartToClone = null;
			// The inner break ends only the current set's part loop. The scan goes on over later
			// sets.
			foreach (KeyValuePair<ReportInfo, ReportSet> fils in AdHocSettings.AdHocConfig.FilteredListReportsDictionary())
			{
				ReportSet rs = fils.Value;
				foreach (string test in rs.Reports)
				{
					if (test != args[1] || args[0] != fils.Key.FullName) continue;
					crsPartToClone = rs.Reports[test];
					fromReportName = test;
					fromReportSetName = fils.Key.FullName;
					break;
				}
			}
			Log.WriteToLog(LogArea.WebService, LogCommand.AddVariableBaseDesc, "report", crsPartToClone, false);
			if (crsPartToClone != null)
			{
				string oldContainingPartKey = null;

				// Finds the key of the part at (x, y). When several share it, the last one wins.
				foreach (string key in currentReportSet.Reports)
				{
					Report report = currentReportSet.Reports[key];
					if (report.Position.Y != y || report.Position.X != x) continue;
					oldContainingPartKey = key;
				}

				currentReportSet.Reports.Remove(oldContainingPartKey);
				// The new key is part@set.
				string newName = args[1] + "@" + args[0];
				Log.WriteToLog(LogArea.WebService, LogCommand.AddStringValues, new[] { "newName", newName, "x", x.ToString(), "y", y.ToString() });
				var reportToAdd = AdHocSettings.AdHocConfig.LoadReport(new DashboardItem("", fromReportSetName, fromReportName, -1, true), 1);
				Log.WriteToLog(LogArea.WebService, LogCommand.AddVariableBaseDesc, "reportToAdd", reportToAdd, false);
				if (reportToAdd == null)
				{
					return jss.Serialize(string.Format("Report part '{0}@{1}' not found.", fromReportName, fromReportSetName));
				}
				// The loaded part is placed explicitly at (x, y).
				reportToAdd.Position.X = x;
				reportToAdd.Position.Y = y;

				currentReportSet.Reports.Add(newName, reportToAdd);

				string toReturn = jss.Serialize(newName);
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddReportPartToCrs",
					LogCommand.AddStringValue, "toReturn", toReturn);
				return toReturn;
			}
			string toReturn2 = jss.Serialize(string.Format("Report '{0}' not found.", addingReportPartName));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "AddReportPartToCrs",
							LogCommand.AddStringValue, "toReturn2", toReturn2);
			return toReturn2;
		}
		/// <summary>
		/// Sets current report set MAX Records count
		/// </summary>
		/// <param name="wsArgs">Array with argument</param>
		/// <returns>ok if fields applied.</returns>
		[Obsolete("Will be removed soon")]
		public static string SetTopRecords(List<string> wsArgs)
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "SetTopRecords",
							LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
			if (wsArgs.Count != 1)
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetTopRecords",
						LogCommand.AddStringValue, "toReturn", jss.Serialize(new ResultStatus("Records number not specified")));
				return jss.Serialize(new ResultStatus("Records number not specified"));
			}
			string result = "OK";
			int count = 100;
			try
			{
				count = int.Parse(wsArgs[0]);
			}
			catch (Exception X)
			{
				Log.WriteError(Log.AddStringListBaseDesc("wsArgs", wsArgs, true, true), X);
				result = X.Message;
			}
			if (result != "OK")
			{
				Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetTopRecords",
						LogCommand.AddStringValue, "toReturn", jss.Serialize(new ResultStatus(result)));
				return jss.Serialize(new ResultStatus(result));
			}

			// Only the set's Top changes, and the parts keep theirs, unlike ApplyTopForCrs.
			AdHocContext.CurrentReportSet.Top = count;

			string toReturn = jss.Serialize(new ResultStatus("OK"));
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "SetTopRecords",
						LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the rendered report part alone.
		/// </summary>
		/// <param name="wsArgs">The argument string.</param>
		/// <returns>HTML if rendered, error message otherwise.</returns>
		[Obsolete("Use GetReportPartHtml instead")]
		public static string GetRenderedReportPartAlone(List<string> wsArgs)
		{
			// Forwards to GetReportPartHtml with the same arguments.
			return GetReportPartHtml(wsArgs);
		}
		/// <summary>
		/// Gets the instant report configuration.
		/// </summary>
		/// <returns>Configuration as a JSON string.</returns>
		[Obsolete("Will be removed soon")]
		public static string GetInstantReportConfig()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetInstantReportConfig");
			var irc = new InstantReportConfig();
			irc.Initialize();
			string toReturn = jss.Serialize(irc);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetInstantReportConfig",
				LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// Gets the dashboard designer configuration.
		/// </summary>
		/// <returns>Configuration as a JSON string.</returns>
		[Obsolete("Will be removed soon")]
		public static string GetDashboardViewerConfig()
		{
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, "WebServiceRequestProcessor", "GetDashboardViewerConfig");
			var dvc = new DashboardViewerConfig();
			dvc.Initialize();
			string toReturn = jss.Serialize(dvc);
			Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, "WebServiceRequestProcessor", "GetDashboardViewerConfig",
				LogCommand.AddStringValue, "toReturn", toReturn);
			return toReturn;
		}
		/// <summary>
		/// The errors recorded since the start, newest first, as text (the Settings page's link).
		/// </summary>
		public static bool ShowRecordedErrors(HttpResponse response)
		{
			// The error history is written as plain text straight to the response, and the request
			// is completed.
			response.ContentType = "text/plain";
			response.Write(Log.GetErrorsHistory);
			HttpContext.Current.ApplicationInstance.CompleteRequest();
			return true;
		}
		/// <summary>
		/// The data-source editors' form posted with an action in wsarg0: "updatealiases" gives the
		/// current set's data sources the aliases typed in their TableAlias fields; "switchtosimple"
		/// and "switchtoadvanced" turn the set to the checkbox list or the joined-table list, as the
		/// editors' own buttons do.
		/// </summary>
		/// <returns>OK</returns>
		public static string PostReportSetData(List<string> wsArgs)
		{
			// wsArgs[0] picks the action, and an unknown or missing action does nothing.
			var posted = HttpContext.Current.Request.Form;
			switch (wsArgs.Count > 0 ? wsArgs[0] : "")
			{
				case "updatealiases":
					var joinedTables = AdHocContext.CurrentReportSet.JoinedTables;
					for (int i = 0; i < joinedTables.Count; i++)
					{
						// Form keys are matched by the suffix "_TableAlias" plus the index, so any
						// control-name prefix is accepted. The third joined table's alias comes
						// from a key ending "_TableAlias2". Only a non-empty, changed alias is
						// queued in NewAliasToBeSet.
						string field = posted.AllKeys.FirstOrDefault(key => key != null && key.EndsWith("_TableAlias" + i));
						if (field != null && !string.IsNullOrEmpty(posted[field]) && posted[field] != joinedTables[i].Alias)
							joinedTables[i].NewAliasToBeSet = posted[field];
					}
					// Queued aliases are applied by JoinedTablesList.UpdateDatasourceAliases.
					new JoinedTablesList().UpdateDatasourceAliases();
					break;
				case "switchtosimple":
					// The editors' button handlers are called directly, with null sender and
					// arguments.
					new JoinedTablesListSimple().OnStandartClicked(null, null);
					break;
				case "switchtoadvanced":
					new JoinedTablesList().OnAdvancedClicked(null, null);
					break;
			}
			// Every action, including an unknown one, answers OK.
			return "OK";
		}
		/// <summary>
		/// The current set's SQL as the SQL export writes it (the designer's SQL editor tab).
		/// </summary>
		public static string GetReportSetSqlQuery()
		{
			// The SQL output generator's content bytes are decoded as UTF-8.
			return Encoding.UTF8.GetString(new SqlReportOutputGenerator().GenerateOutput(AdHocContext.CurrentReportSet).Content);
		}
		/// <summary>
		/// The SQL editor's preview: the SQL posted in its CustomSQL field becomes the current set's
		/// query, and the set is rendered with it.
		/// </summary>
		public static string RunCustomDatasource(List<string> wsArgs)
		{
			var posted = HttpContext.Current.Request.Form;
			// A form key ending in "_CustomSQL" supplies the query. Without one the current query
			// stays.
			string field = posted.AllKeys.FirstOrDefault(key => key != null && key.EndsWith("_CustomSQL"));
			if (field != null)
				AdHocContext.CurrentReportSet.CustomSQL = posted[field];
			// An empty argument list makes GetRenderedReportSet keep and render the current set.
			return GetRenderedReportSet(new List<string>());
		}
		/// <summary>
		/// The data sources the designer offers, one a line: the name shown, then the full name to
		/// write in custom SQL.
		/// </summary>
		public static string FindDatasourcesNames()
		{
			// Entries of the empty-key group, except the "..." placeholder, become "text - value"
			// lines joined by <br>, each HTML-encoded by XssHtmlEncode.
			return string.Join("<br>", ((ListItemCollection)ResponseServer.GetTableList()[""]).Cast<ListItem>()
				.Where(item => item.Value != "...")
				.Select(item => StringToolkit.XssHtmlEncode(item.Text + " - " + item.Value)));
		}
		/// <summary>
		/// Starts a maintenance session (admins only): the log records go to memory as well, only
		/// those holding wsarg2 when it is given, each encrypted with the AES key and IV that the
		/// caller sends Base64-encoded in wsarg0 and wsarg1 (AesManaged: its encryptor serves one
		/// record after another).
		/// </summary>
		public static string InitiateMaintenanceSession(List<string> wsArgs)
		{
			// Non-admins get "Unavailable". The session needs at least a key and an IV.
			if (!AdHocSettings.CurrentUserIsAdmin)
				return "Unavailable";
			if (wsArgs.Count < 2)
				return "Method \"InitiateMaintenanceSession\" requires 2 parameters.";
			// Key and IV arrive Base64-encoded. Invalid Base64, or a key or IV size that AES does
			// not accept, throws to the caller.
			WebServer.MscEncryptor = new System.Security.Cryptography.AesManaged().CreateEncryptor(Convert.FromBase64String(wsArgs[0]), Convert.FromBase64String(wsArgs[1]));
			// Without a third argument an empty match text is stored.
			Log.MatchForMem = wsArgs.Count > 2 ? wsArgs[2] : "";
			// Earlier records are dropped before memory logging starts, so the session begins
			// empty.
			Utility.ClearLog();
			// Turned on last, after the encryptor and match text are in place.
			Log.PushInfoLogsToMem = true;
			return "OK";
		}
		/// <summary>
		/// A command of the maintenance session in wsarg0: "getlog" answers the records kept so far,
		/// "storage" records what the session's storage holds, "clearlog" drops the records.
		/// </summary>
		public static string MaintenanceSessionCmd(List<string> wsArgs)
		{
			// Needs an admin and a started session, meaning an encryptor is set.
			if (!AdHocSettings.CurrentUserIsAdmin || WebServer.MscEncryptor == null)
				return "Unavailable";
			// "getlog" answers the kept records, "storage" logs the storage contents, "clearlog"
			// empties the records, and anything else is unknown.
			switch (wsArgs.Count > 0 ? wsArgs[0] : "")
			{
				case "getlog":
					return Utility.GetLog();
				case "storage":
					Utility.LogStorageContents();
					return "OK";
				case "clearlog":
					Utility.ClearLog();
					return "OK";
			}
			return "Unknown command";
		}
		/// <summary>
		/// Ends the maintenance session: nothing more goes to memory and the records are dropped.
		/// </summary>
		public static string InvalidateMaintenanceSession()
		{
			if (!AdHocSettings.CurrentUserIsAdmin)
				return "Unavailable";
			// Logging to memory stops first. Then the encryptor is removed and the records are
			// cleared.
			Log.PushInfoLogsToMem = false;
			WebServer.MscEncryptor = null;
			Utility.ClearLog();
			return "OK";
		}
	}
}
