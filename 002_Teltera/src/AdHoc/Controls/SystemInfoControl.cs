/*
 * Builds a diagnostic and system-information page as an ASP.NET control. CreateChildControls first
 * makes sure diagnostic results exist in AdHocContext. For the non-RS page outside
 * PassDiagnosticTests mode, it renders the HTML report from GetSystemInfo, a mailto link carrying
 * the same report as plain text, report copy links, a connection check and a table listing; the RS
 * page instead shows a logo table with optional software details. GetSystemInfo takes a line
 * separator ("<br>" for HTML, Environment.NewLine for text) and passes it to GetSoftwareInfo,
 * GetModifiedSettings and GetBadSettings, which switch their markup on it. Building the report
 * clears the shared diagnostic results and the stored bad settings, so it consumes that state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Drawing.Design;
using System.Drawing;
using System.Reflection;
using System.Collections.Specialized;
using System.Web.Security;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.Web.UI;

namespace AdHoc.Controls
{
	/// <summary>
	/// Page control whose layout depends on isRSPage and PassDiagnosticTests; all output is added
	/// as child controls during OnInit and CreateChildControls.
	/// </summary>
	public class SystemInfoControl : AdHocControl
	{
		/// <summary>
		/// The parameterless form sets isRSPage to true, giving the logo layout with no diagnostic
		/// section.
		/// </summary>
		public SystemInfoControl()
		{
			isRSPage = true;
		}

		public SystemInfoControl(bool isRSPage)
		{
			this.isRSPage = isRSPage;
		}

		/// <summary>
		/// When false, CreateChildControls may render the full diagnostic section and puts the logo
		/// at the bottom; when true, the logo table comes first.
		/// </summary>
		bool isRSPage;

		/// <summary>
		/// When true, OnInit emits no init script and CreateChildControls skips the diagnostic
		/// section, whatever isRSPage is.
		/// </summary>
		public bool PassDiagnosticTests { get; set; }

		/// <summary>
		/// Plain text is chosen only when newLine equals Environment.NewLine; any other separator
		/// gets the blue HTML span.
		/// </summary>
		static void AppendPass(StringBuilder sb, string newLine)
		{
			if(newLine == Environment.NewLine)
			{
				sb.Append("Pass");
				return;
			}
			sb.Append("<span style='color:blue;'>Pass</span>");
		}

		/// <summary>
		/// Writes FAIL, styled unless newLine is Environment.NewLine, then appends the message of
		/// the innermost exception in the chain. For example, a wrapper around an inner exception
		/// with message "Login failed" yields "FAIL (Login failed)".
		/// </summary>
		static void AppendFail(StringBuilder sb, string newLine, Exception exception)
		{
			if(newLine == Environment.NewLine)
			{
				sb.Append("FAIL");
			}
			else
			{
				sb.Append("<span style='color:red;font-weight:bold;font-style:italic'>FAIL</span>");
			}
			// A test with no recorded exception shows just FAIL with no parenthesised message.
			if(exception == null) return;
			while(exception.InnerException != null) exception = exception.InnerException;
			sb.AppendFormat(" ({0})", exception.Message);
		}

		/// <summary>
		/// Produces the full report text: one "name: Pass/FAIL" line per diagnostic test, then the
		/// XmlHttpRequest probe in HTML mode, then software info, non-default settings and bad
		/// settings, joined with newLine.
		/// </summary>
		string GetSystemInfo(string newLine)
		{
			StringBuilder sb = new StringBuilder();
			
			ListDictionary dict;
			// Reuses results already stored in the context; only when none are stored are the
			// tests run afresh through Utility.DiagnosticTest.
			if (AdHocContext.DiagnosticTestResults != null && AdHocContext.DiagnosticTestResults.Count > 0)
				dict = AdHocContext.DiagnosticTestResults;
			else
				dict = Utility.DiagnosticTest();

			ListDictionary exceptions;
			// The exception map travels inside the same dictionary under "ExceptionList". It is
			// removed before the loop so that only test entries remain; when the dictionary came
			// from the context, this removal also changes the shared copy.
			if (dict.Contains("ExceptionList"))
			{
				exceptions = (ListDictionary)dict["ExceptionList"];
				dict.Remove("ExceptionList");
			}
			else
			{
				exceptions = new ListDictionary();
			}

			foreach (DictionaryEntry entry in dict)
			{
				sb.Append(newLine + entry.Key.ToString() + ": ");
				// Each remaining entry value must be a bool, or the cast throws; a failing entry
				// looks up its exception by the same key.
				if ((bool)entry.Value)
					AppendPass(sb, newLine);
				else
					AppendFail(sb, newLine, (Exception)exceptions[entry.Key]);
			}
            
            // we will want these tests to pass before we can run XmlHttpRequest test
            bool connectionStringPassed = true;
            // A missing or non-bool "Connection String" entry counts as passed, so the
            // XmlHttpRequest probe is still rendered.
            if ( dict.Contains( "Connection String" ) && dict[ "Connection String" ] is bool )
                connectionStringPassed = (bool)dict[ "Connection String" ];
            // Emptying the stored results makes the next request, or the next GetSystemInfo call,
            // run the tests again instead of reusing them.
            if ( AdHocContext.DiagnosticTestResults != null )
                AdHocContext.DiagnosticTestResults.Clear();

            // The probe needs a browser, so it is only built in HTML mode, and only when the
            // connection test did not fail.
            if (newLine == "<br>" && connectionStringPassed)
			{
				Utility.RegisterStyle(this, "ModalDialogCss", string.Format("@import url({0});", ( AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=ModalDialogStyle" )));
				Utility.RegisterStyle(this, "reportThumbnailCss", string.Format("@import url({0});", ( AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=reportThumbnail" )));
				Utility.RegisterCommonScripts(this);
				sb.Append(newLine + "XmlHttpRequest Test: ");
				// The probe starts as a red FAIL. It is flipped to Pass only by the client script
				// below, so a request that never returns leaves FAIL showing.
				sb.AppendFormat("<span id='{0}' style='color:red;font-weight:bold;font-style:italic'>FAIL</span>", this.ClientID + "_XmlHttpRequesttest");

				// Braces for the script are doubled because the text passes through string.Format;
				// {0} is the response server URL and {1} is the span id. The callback ignores
				// replies with a different id or a value other than 'OK'.
				string createPopupCommandScript = @"
					<script type='text/javascript'>
						var requestString = 'cmd=TestXmlHttpRequest';
						AjaxRequest('{0}', requestString, function (returnObj, id) {{
							if(id != 'TestXmlHttpRequest' || typeof returnObj === 'undefined' || returnObj == null)
								return;
							if(returnObj.value !== 'OK')
								return;
							var htmlElement = document.getElementById('{1}');
							htmlElement.innerHTML = 'Pass';
							htmlElement.style.color = 'blue';
							htmlElement.style.fontWeight = 'normal';
							htmlElement.style.fontStyle = 'normal';
						}}, null, 'TestXmlHttpRequest');
					</script>";

				sb.AppendFormat(createPopupCommandScript, AdHocSettings.ResponseServer, this.ClientID + "_XmlHttpRequesttest");
			}

            // Blank line separating the test list from the software block.
            sb.Append(newLine + newLine);
			sb.Append(GetSoftwareInfo(newLine));
			sb.Append(GetModifiedSettings(newLine));
			sb.Append(GetBadSettings(newLine));
			sb.Append(newLine);

			return sb.ToString();
		}

		/// <summary>
		/// Lists, under a "Modified Settings" heading, each public static AdHocSettings property
		/// whose current value differs from its default; nothing at all is returned when no
		/// property qualifies.
		/// </summary>
		string GetModifiedSettings(string newLine)
		{
			StringBuilder sb = new StringBuilder();
			StringBuilder settings = new StringBuilder();

			// Only public static properties are reflected; PropertyInfoComparer fixes the order in
			// which they are listed.
			System.Reflection.PropertyInfo[] properties = typeof(AdHocSettings).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
			Array.Sort(properties, new PropertyInfoComparer());

			foreach(PropertyInfo propertyInfo in properties)
			{
				settings.Append(GetPropertyDefaultValue(propertyInfo, newLine));
			}
			// The heading is bold HTML only for the exact "<br>" separator; any other separator
			// gets the plain heading.
			if(settings.Length > 0)
			{
				sb.Append(newLine + newLine);
				if(newLine == "<br>")
				{
					sb.Append("<span style='font-weight:bold;'>Modified Settings:</span>" + newLine);
				}
				else
				{
					sb.Append("Modified Settings: " + newLine);
				}
				sb.Append(settings);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reports settings stored under "BadSettings" in context storage as "Name: incorrect
		/// (previous)" lines, then empties that table.
		/// </summary>
		string GetBadSettings(string newLine)
		{
			// A missing entry, an entry of another type, or an empty table all return an empty
			// string with no heading.
			Hashtable badSettings = AdHocContext.Storage[ "BadSettings" ] as Hashtable;
			if (badSettings == null || badSettings.Count == 0)
				return ("");

			StringBuilder sb = new StringBuilder();
			sb.Append(newLine + newLine);
			if (newLine == "<br>")
			{
				sb.Append("<span style='font-weight:bold;color:red'>Bad Settings:</span>" + newLine);
			}
			else
			{
				sb.Append("Bad Settings:" + newLine);
			}

			// show Setting Name: incorrect value (previous value)
			foreach (DictionaryEntry badSettingEntry in badSettings)
			{
				// Each value must be a string array of at least two items: index 0 is the rejected
				// value and index 1 the earlier one.
				string[] valuesPair = (string[]) badSettingEntry.Value;
				sb.AppendFormat("{0}: {1} ({2}){3}", badSettingEntry.Key, valuesPair[ 0 ], valuesPair[ 1 ], newLine );
			}
			// The emptied table is written back, so these entries appear in only the first report
			// built after they were recorded.
			badSettings.Clear();
			AdHocContext.Storage[ "BadSettings" ] = badSettings;

			return sb.ToString();
		}

		/// <summary>
		/// Gathers environment details: assembly and runtime versions, response server, config
		/// kind, OS, web server, user agent, licence counts, database driver and version, physical
		/// path and linker timestamp.
		/// </summary>
		static string GetSoftwareInfo(string newLine)
		{
			StringBuilder sb = new StringBuilder();
			// The version reported is that of the assembly containing this control.
			System.Reflection.Assembly executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();

			sb.Append("Ad Hoc version: ");
			sb.Append(executingAssembly.GetName().Version.ToString());
			sb.Append(newLine + ".NET version: ");
			sb.Append(executingAssembly.ImageRuntimeVersion);
			sb.Append(newLine + "ResponseServer: ");
			sb.Append(AdHocSettings.ResponseServer);

			sb.Append(newLine + "AdHocConfig: ");	// determining type of config object we has
			// Exact type checks come before the IsAssignableFrom checks. The two built-in config
			// classes get their own names, subclasses are labelled Custom with their base, and any
			// other type shows its full name.
			if (AdHocSettings.AdHocConfig.GetType() == typeof(FileSystemAdHocConfig))
				sb.Append("FileSystemAdHocConfig.");
			else if (AdHocSettings.AdHocConfig.GetType() == typeof(DatabaseAdHocConfig))
				sb.Append("DatabaseAdHocConfig.");
			else if (typeof(FileSystemAdHocConfig).IsAssignableFrom(AdHocSettings.AdHocConfig.GetType()))
				sb.Append("CustomAdHocConfig (FileSystemAdHocConfig).");
			else if (typeof(DatabaseAdHocConfig).IsAssignableFrom(AdHocSettings.AdHocConfig.GetType()))
				sb.Append("CustomAdHocConfig (DatabaseAdHocConfig).");
			else 
				sb.Append(AdHocSettings.AdHocConfig.GetType().FullName);

			sb.Append(newLine + "Windows version: ");
			sb.Append(Environment.OSVersion.ToString());
			sb.Append(newLine + "Server version: ");
			sb.Append(HttpContext.Current.Request.ServerVariables["SERVER_SOFTWARE"]);
			sb.Append(newLine + "Browser data: ");
			// The user agent and physical path come from the request and are HTML-encoded before
			// being placed in the report.
			sb.Append(Teltera.AdHoc.Toolkits.StringToolkit.HttpUtilityHtmlEncode(HttpContext.Current.Request.UserAgent));
			// Zero licence counts leave the processor lines out.
			if (AdHocContext.ProcessorLicenses != 0)
			{
				sb.Append(newLine + "Maximum processors count: ");
				sb.Append(AdHocContext.ProcessorLicenses);
				sb.Append(newLine + "Current processors count: ");
				sb.Append(LicenseManager.GetNumberOfProcessors());
			}
			// Zero client licences leave the browser lines out.
			if (AdHocContext.ClientLicenses != 0)
			{
				sb.Append(newLine + "Maximun browsers count: ");
				sb.Append(AdHocContext.ClientLicenses);
				sb.Append(newLine + "Current browsers count: ");
			}

			sb.Append(newLine + "Database Driver: ");
			sb.Append(AdHocContext.Driver.GetType().ToString());
			string rdbmsVersion = "";
			try
			{
                // For MSSQLDriver the version comes from a "select @@version" query; other drivers
                // report their Version property. Any exception leaves the version blank instead of
                // stopping the report.
                if (AdHocContext.Driver.GetType() != typeof(Teltera.AdHoc.Database.MSSQLDriver))
                    rdbmsVersion = AdHocContext.Driver.Version.ToString();
                else
                    rdbmsVersion = AdHocContext.Driver.GetScalar("select @@version") as string;

			}
			catch
			{
			}
			sb.Append(newLine + "RDBMS version: ");
			sb.Append(rdbmsVersion);
			sb.Append(newLine + "Physical Path: ");
			sb.Append(Teltera.AdHoc.Toolkits.StringToolkit.HttpUtilityHtmlEncode(HttpContext.Current.Request.PhysicalApplicationPath));


            // A null timestamp prints "unavailable"; a thrown exception prints "unavailable"
            // followed by its message in parentheses.
            string lastWrite = newLine + "Linker timestamp: ";
            try
            {
                DateTime? lastW = Utility.RetrieveLinkerTimestamp();
                if (lastW != null)
                {
                    lastWrite += lastW.Value.ToString() + " utc";
                }
                else
                {
                    lastWrite += "unavailable";
                }
            }
            catch (Exception xept)
            {
                lastWrite += "unavailable(" + xept.Message + ")";
            }
            sb.Append( lastWrite );
            return sb.ToString();
		}

		/// <summary>
		/// Returns one formatted "Name: value" line when the setting is readable, writable, not
		/// marked LikePassword, differs from its default and has a printable type; otherwise it
		/// returns an empty string.
		/// </summary>
		string GetPropertyDefaultValue(PropertyInfo propertyInfo, string newLine)
		{
			string settingValue="";
			if (propertyInfo.CanRead && propertyInfo.CanWrite)
			{
				bool likePassword=false;
				// Only a single SettingsFormat attribute is inspected; with LikePassword set, the
				// value is never read or shown.
				object[] atrs = propertyInfo.GetCustomAttributes(typeof(SettingsFormat),true);			
				if (atrs.Length==1)
				{
					SettingsFormat format = atrs[0] as SettingsFormat;
					if (format!=null)
						likePassword=format.LikePassword;
				}
				if (!likePassword)
				{
					object defaultValue = Settings.GetPropertyDefaultValue(propertyInfo.Name);
					object currentValue = Settings.GetValue(propertyInfo.Name);
					string typeName = propertyInfo.PropertyType.ToString();
				

					// String collections and arrays are joined with ", " on both sides and then
					// compared as plain strings. For example, a default of {"a","b"} and a current
					// value of {"a","c"} become "a, b" and "a, c", which differ, so "a, c" is
					// listed.
					if (typeName == "System.Collections.Specialized.StringCollection" || typeName == "System.String[]")
					{
						string defaultValueString = "";
						if (defaultValue != null)
						{

							if (typeName == "System.String[]")
							{
								foreach (string val in defaultValue as string[])
								{
									if (defaultValueString != "")
										defaultValueString += ", ";

									defaultValueString += val;
								}
							}
							else
							{
								foreach (string val in defaultValue as StringCollection)
								{
									if (defaultValueString != "")
										defaultValueString += ", ";

									defaultValueString += val;
								}
							}
						}

						defaultValue = defaultValueString;

						string currentValueString = "";
						if (currentValue != null)
						{
							if (typeName == "System.String[]")
							{
								foreach (string val in currentValue as string[])
								{
									if (currentValueString != "")
										currentValueString += ", ";

									currentValueString += val;
								}
							}
							else
							{
								foreach (string val in currentValue as StringCollection)
								{
									if (currentValueString != "")
										currentValueString += ", ";

									currentValueString += val;
								}
							}
						}

						
						currentValue = currentValueString;
					

						// After joining, the value is handled as a string by the equality check
						// and the switch below.
						typeName = "System.String";
					}

                    // when value was set to empty string in settings it was returned as null, this is quick fix for that
                    if(typeName == "System.String" && defaultValue == null && ((string)currentValue) == "")
                        currentValue = null;


					// show only non-default values
					if (currentValue != null)
					{
                        // A null default with a non-null current value always counts as modified;
                        // otherwise object.Equals decides, so the types must match for equal
                        // values to compare equal.
                        if (defaultValue == null || (defaultValue != null && !defaultValue.Equals(currentValue)))
                        {
                            // Only simple types listed here produce text; Size,
                            // NameValueCollection and any other type fall through to default and
                            // are left out of the report.
                            switch (typeName)
                            {
                                case "System.String":
                                case "System.Boolean":
                                case "System.Int32":
                                case "System.Double":
                                case "System.Char":
                                case "System.Web.UI.WebControls.Unit":
                                    settingValue = currentValue.ToString();
                                    // A modified value that prints as empty becomes a single
                                    // space, so it is still listed and is not mistaken for "no
                                    // change" below.
                                    if (settingValue == "")
                                        settingValue = " ";
                                    break;

                                case "System.Drawing.Size":
                                case "System.Collections.Specialized.NameValueCollection":
                                default:
                                    break;
                            }
                        }
					}
				}
			}

			// An empty settingValue means "skip", so the name is added only to values that
			// produced text.
			if (settingValue != "")
			{
				if (newLine == "<br>")
				{
					settingValue = propertyInfo.Name + ": <span style='color:blue;'>" + settingValue + "</span>" + newLine;
				}
				else
				{
					settingValue = propertyInfo.Name + ": " + settingValue + newLine;
				}
			}

			return settingValue;
		}

        /// <summary>
        /// Decides whether a schema table is marked hidden in the listing.
        /// </summary>
        private bool IsTableVisible( Table table, HashSet<string> visibleDatasourcesDict )
        {
			// Views are hidden when ViewsOnly is set; stored procedures are hidden when no
			// visible-data-source set is given.
			if ( table.Type == TableType.View && AdHocSettings.ViewsOnly )
			{
				return false;
			}
			else if ( table.Type == TableType.StoredProcedure && visibleDatasourcesDict == null )
			{
				return false;
			}

			// The table holding saved reports is hidden when the config is database-based.
			DatabaseAdHocConfig adHocConfig = AdHocSettings.AdHocConfig as DatabaseAdHocConfig;
			if ( adHocConfig != null
				&& table.Name == adHocConfig.SavedReportsTable
				)
			{
				return false;
			}

            // A table is visible only if it is in the visible set and its name does not match
            // TableFilterRegex, ignoring case; for example, a filter of "^tmp" hides "tmpOrders".
            if ( Teltera.AdHoc.Toolkits.DatabaseToolkit.ContainsTableName( visibleDatasourcesDict, table.Schema, table.Name, table.FullName ) )
            {
                if ( string.IsNullOrEmpty( AdHocSettings.TableFilterRegex )
                    || !System.Text.RegularExpressions.Regex.IsMatch( table.Name, AdHocSettings.TableFilterRegex, System.Text.RegularExpressions.RegexOptions.IgnoreCase )
                    )
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Unless PassDiagnosticTests is set, emits a script that calls EBC_Init with the response
		/// server URL, the invalidate call count, the SQL timeout and the resources URL, if that
		/// function exists on the page.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (!PassDiagnosticTests)
			{
				string rendered = string.Format("<script type='text/javascript' language='JavaScript'>if (typeof(EBC_Init)!='undefined') EBC_Init('{0}', '{1}', {2}, '{3}');</script>",
					AdHocSettings.ResponseServerWithDelimiter,
					Driver.QuantityOfCallsInvalidate,
					AdHocSettings.SqlCommandTimeout,
					AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter);

				Controls.Add(new LiteralControl(rendered));
			}
		}

		/// <summary>
		/// Builds the page body. Any request the storage provider cannot handle stops here with a
		/// logged, HTML-encoded error message.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			if ( ! AdHocContext.Storage.ProviderAvailable )
			{
				string message = "Erroneous processing of request to resources provider page. Initial url is " +
					Teltera.AdHoc.Toolkits.RequestToolkit.GetCurrentRawUrl();
				Log.WriteError( message, null );
				Controls.Add( new LiteralControl( Teltera.AdHoc.Toolkits.StringToolkit.HttpUtilityHtmlEncode( message ) ) );
				return;
			}

			ListDictionary testResults = AdHocContext.DiagnosticTestResults;
			// Tests are rerun when there are no stored results or when the stored results still
			// carry an "ExceptionList" entry; the fresh results are stored for GetSystemInfo.
			if ( testResults == null || testResults.Count == 0 || testResults.Contains( "ExceptionList" ) )
			{
				testResults = Utility.DiagnosticTest();
				AdHocContext.DiagnosticTestResults = testResults;
			}

            // The diagnostic section appears only on the non-RS page and only when
            // PassDiagnosticTests is off.
            if ( ! isRSPage && ! PassDiagnosticTests )
            {
                if ( AdHocContext.DiagnosticFailures != 0 )
                {
                    Controls.Add(new LiteralControl(@"<h3 style='color:red;'>
					One or more tests did not pass. 
					Please ensure settings and permissions are configured properly
					</h3>"));
                }

                // The HTML report is rendered first. It clears the stored test results and bad
                // settings, so the plain-text call below runs the tests again and finds no bad
                // settings.
                Controls.Add( new LiteralControl( GetSystemInfo( "<br>" ) ) );

                // The plain-text report is URL-encoded for the mailto body, and the "+" signs that
                // UrlEncode gives for spaces are turned into %20 so that the mail shows spaces.
                Controls.Add( new LiteralControl( String.Format(
                    "<a href='mailto:support@vendor.example?subject={0}&body={1}'>Send system information to support@vendor.example via email.</a><br>",
                    "Teltera%20AdHoc%20Info", HttpUtility.UrlEncode( GetSystemInfo( Environment.NewLine ) ).Replace( "+", "%20" ) ) ) );

                // After the user confirms, these links navigate to the response server with copy=1
                // (file system to database) or copy=2 (database to file system); returning false
                // stops the '#' href from navigating.
                Controls.Add( new LiteralControl( String.Format(
					"<br><a href='#' onclick='if (confirm(\"Are you sure you want to Copy reports from file system to database? This may cause work done one some reports to be deleted.\")){{ window.location = \"{0}copy=1\"; return false; }} return false;'>Copy reports from file system to database</a><br>",
                    AdHocSettings.ResponseServerWithDelimiter ) ) );

				Controls.Add(new LiteralControl(String.Format(
					"<br><a href='#' onclick='if (confirm(\"Are you sure you want to Copy reports from database to file system? This may cause work done one some reports to be deleted.\")){{ window.location = \"{0}copy=2\"; return false; }} return false;'>Copy reports from database to file system</a><br>",
					AdHocSettings.ResponseServerWithDelimiter)));


                StringBuilder genInfo = new StringBuilder();
                try
                {
                    // Success or failure text comes from ManagedResources; on failure, the
                    // exception message is shown as well.
                    AdHocContext.Driver.CheckConnection();
                    genInfo.Append( "<br>" + ManagedResources.Instance[ "DatabaseConnectionStatusSuccess" ] + "<br/>" );
                }
                catch ( Exception exc )
                {
                    genInfo.Append( "<br>" + ManagedResources.Instance[ "DatabaseConnectionStatusFailure" ]);
                    genInfo.Append( "<br>" + exc.Message + "<br><br>" );
                }

                // A prompt for a connection string is shown only when a driver exists but has no
                // connection string.
                if ( AdHocContext.DriverExists && AdHocContext.Driver.ConnectionString == null )
                {
                    genInfo.Append( "<br><span style='color:red'>Please add a connection string to web.config or Teltera.AdHoc.AdHocContext.Driver.ConnectionString</span>" +
                        "<br>" );
                }
                Controls.Add( new LiteralControl( genInfo.ToString() ) );

                genInfo = new StringBuilder();
                try
                {
                    DatabaseSchema databaseSchema = AdHocContext.Driver.DatabaseSchema;
                    // The schema's read lock is held through the using block while its tables are
                    // enumerated.
                    using ( databaseSchema.ReadLockTables )
                    {
						if (databaseSchema.Tables.AllValues.Length == 0)
						{
							genInfo.Append("<br> <div style='font-weight:bold;color:red;'>Teltera Ad Hoc connected to the database, but 0 tables were found. <br>Please make sure the SQL user has owner permissions to the Schema.<br> Click update schema after permissions are set.</div>");
						}
						else
						{
							var visibleDatasourcesDict = AdHocSettings.VisibleDataSourcesDict;

							foreach ( Table table in databaseSchema.Tables.AllValues )
							{
								genInfo.AppendFormat( "<br>{0}: {1} field(s).", table.SqlName, table.Columns.Count );
								// Each table shows its SQL name and column count, with ", hidden"
								// added when IsTableVisible rejects it.
								if ( !IsTableVisible( table, visibleDatasourcesDict ) )
									genInfo.Append( ", hidden" );
							}
						}
                    }
                }
                catch (Exception exception)
                {
					genInfo.AppendFormat("<br>Can not load database schema:<br>");
					// Walks the whole exception chain, printing the type, message and stack trace
					// of each level.
					while (exception != null)
					{
						genInfo.AppendFormat("<br>" + exception.GetType().ToString() + ": " + exception.Message + "<br>");
						genInfo.AppendFormat("<pre>" + exception.StackTrace + "</pre><br>");
						exception = exception.InnerException;
						if (exception != null)
						{
							genInfo.Append("<br>Inner exception:");
						}
					}

                }
                Controls.Add( new LiteralControl( genInfo.ToString() ) );
                Controls.Add( new LiteralControl( "<br>" ) );
            }

            // The RS layout puts a left-aligned logo row first and, when ShowResponseServerDetails
            // is set, a second row with the software info as HTML.
            if ( isRSPage )
            {
                HtmlImage adHocLogo = new HtmlImage();
                adHocLogo.Alt = "Powered By Teltera";
                adHocLogo.Src = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=powerd-by-teltera-small.png";
                adHocLogo.Border = 0;
                adHocLogo.Width = 150;
                adHocLogo.Height = 75;

                HtmlAnchor adhocLink = new HtmlAnchor();
                adhocLink.HRef = "http://www.vendor.example";
                adhocLink.Controls.Add( adHocLogo );

                HtmlTable mainTable = new HtmlTable();
                HtmlTableRow tr;
                mainTable.Rows.Add(tr= new HtmlTableRow());
                HtmlTableCell td;
                tr.Cells.Add(td = new HtmlTableCell());
                td.Align = "left";
                td.Width = "100%";
                td.Controls.Add(adhocLink);
                mainTable.Width = "100%";

                mainTable.Rows.Add(tr = new HtmlTableRow());
                tr.Cells.Add(td = new HtmlTableCell());
                if (AdHocSettings.ShowResponseServerDetails)
                {
                    td.Controls.Add( new LiteralControl( "<span style=\"font-family: tahoma; font-size: 11px;\" >" ) );
                    td.Controls.Add(new LiteralControl(GetSoftwareInfo("<br>")));
                    td.Controls.Add( new LiteralControl( "</span>" ) );
                }

                Controls.Add( mainTable );
            }

            Controls.Add( new LiteralControl( "<br>© 2005-2014, Teltera, LLC" ) );
            Controls.Add( new LiteralControl( "<br><a href='http://www.vendor.example'>http://www.vendor.example</a><br>555-0100<br><br>" ) );


            // The non-RS layout places the same logo, centred, after the footer text.
            if ( ! isRSPage )
            {
                HtmlImage adHocLogo = new HtmlImage();
                adHocLogo.Alt = "Powered By Teltera";
                adHocLogo.Src = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=powerd-by-teltera-small.png";
                adHocLogo.Border = 0;
                adHocLogo.Width = 150;
                adHocLogo.Height = 75;

                HtmlAnchor adhocLink = new HtmlAnchor();
                adhocLink.HRef = "http://www.vendor.example";
                adhocLink.Controls.Add( adHocLogo );

                HtmlTable mainTable = new HtmlTable();
                HtmlTableRow tr;
                mainTable.Rows.Add( tr = new HtmlTableRow() );
                HtmlTableCell td;
                tr.Cells.Add( td = new HtmlTableCell() );
                td.Align = "center";
                td.Width = "100%";
                td.Controls.Add( adhocLink );

                mainTable.Width = "100%";

                Controls.Add( mainTable );
            }
        }
	}
}
