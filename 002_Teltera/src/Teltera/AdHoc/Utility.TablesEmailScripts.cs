/*
 * Static helpers that reshape AdHocDataTable results for display, send report mail over SMTP,
 * register page scripts, build a self-submitting loading page, derive a cached resource id and run
 * a self-test of the reporting setup. The table helpers each build a new table or collection:
 * Divide turns every source row into its own table of name/value pairs, AddDeltas puts a
 * difference row between consecutive rows, SplitToLines wraps wide rows onto several lines, and
 * LimitColumns cuts a table into column slices. Mail settings and the bind delegate come from
 * AdHocSettings on every send. The resource id is cached in a static field until
 * ResetResourcesAuid clears it. The common scripts are registered at most once per request through
 * a flag kept in RequestToolkit.
 */
namespace Teltera.AdHoc
{
    #region namespaces

    using System.Net.Mail;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using System.Data.SqlClient;
    using System.Web.UI;
    using Database;
    using Toolkits;
    using Controls;

    #endregion

    public partial class Utility
    {
        #region static members

        //this variable used to cache ResourcesAuid property value, is reset when site binding is changed to reflect this change
        private static string resourcesAuid;

        /// <summary>
        /// Divides one table to several with 'parts' columns in each  
        /// </summary>
        /// <returns></returns>
        public static DataTableCollection Divide(AdHocDataTable table, int parts, Report report)
        {
            // Each source row becomes its own table whose rows hold 'parts' name/value pairs. For
            // 5 columns and parts=2 a row gives three rows: [n0,v0,n1,v1], [n2,v2,n3,v3] and
            // [n4,v4], so the last row can be shorter than the column count. Report.Fields is read
            // by the same index as table.Columns, so the two must line up.
            var result = new DataTableCollection();
            for (var i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                var newTable = new AdHocDataTable();
                // Every table in the result carries the "Divided" marker. Only the first one keeps
                // the source name and "Titles", and later tables get a non-breaking space as their
                // name.
                newTable.ExtendedProperties["Divided"] = true;
                if (i == 0)
                {
                    newTable.Name = table.Name;
                    newTable.ExtendedProperties["Titles"] =
                        table.ExtendedProperties["Titles"];
                }
                else
                {
                    newTable.Name = "&nbsp;";
                }
                result.Add(newTable);
                // Each pair adds two string columns, a name column and a value column, so every
                // new table has 2*parts columns.
                for (var pairIndex = 0; pairIndex < parts; pairIndex++)
                {
                    newTable.Columns.Add(new AdHocDataColumn("Field" + pairIndex, typeof(string)));
                    newTable.Columns.Add(new AdHocDataColumn("Value" + pairIndex, typeof(string)));
                }

                ArrayList newRow = null;
                for (var columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
                {
                    // A new output row starts at each multiple of 'parts'. The row before it is
                    // flushed only when one already exists, so the first column starts the first
                    // row without adding an empty row.
                    if ((columnIndex % parts) == 0)
                    {
                        if (newRow != null)
                        {
                            newTable.Rows.Add(new AdHocDataRow(newRow.ToArray(), null));
                            newRow = new ArrayList();
                        }
                        else
                        {
                            newRow = new ArrayList();
                        }
                    }

                    var name = table.Columns[columnIndex].Name;
                    // Formatting markup is added only when FieldValueCssUrl is set. Italic is
                    // applied before bold, so a field with both flags comes out as
                    // "<b><i>name</i></b>".
                    if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl))
                    {
                        if (report.Fields[columnIndex].IsItalic)
                        {
                            name = "<i>" + name + "</i>";
                        }
                        if (report.Fields[columnIndex].IsBold)
                        {
                            name = "<b>" + name + "</b>";
                        }
                        // Values are wrapped only when report.FieldValue is set. The row's cell is
                        // replaced by the wrapped text before it is copied into the pair below.
                        if (report.FieldValue)
                        {
                            if (report.Fields[columnIndex].IsItalic)
                            {
                                row[columnIndex] = "<i>" + row[columnIndex] + "</i>";
                            }
                            if (report.Fields[columnIndex].IsBold)
                            {
                                row[columnIndex] = "<b>" + row[columnIndex] + "</b>";
                            }
                        }
                    }

                    // For the pivot group column the cell's value takes the name slot and the
                    // value slot stays empty, so the group value is shown where a field name would
                    // be.
                    if (!name.Equals("-PivotsGroupColumn-"))
                    {
                        newRow.Add(name);
                        newRow.Add(row[columnIndex]);
                    }
                    else
                    {
                        newRow.Add(row[columnIndex]);
                        newRow.Add(string.Empty);
                    }

                }
                // zero row may be the only one and it not will be added in the "for" cycle
                // add last row if it is not empty
                if (newRow != null)
                {
                    newTable.Rows.Add(new AdHocDataRow(newRow.ToArray(), null));
                }
            }
            return result;
        }

        /// <summary>
        /// Only the built-in integral, floating-point and decimal types match. Nullable forms such
        /// as int?, as well as char and bool, return false.
        /// </summary>
        public static bool IsNumeric(Type type)
        {
            return
                type == typeof(sbyte) ||
                type == typeof(short) ||
                type == typeof(int) ||
                type == typeof(long) ||
                type == typeof(byte) ||
                type == typeof(ushort) ||
                type == typeof(uint) ||
                type == typeof(ulong) ||
                type == typeof(float) ||
                type == typeof(double) ||
                type == typeof(decimal);
        }

        /// <summary>
        /// The copy has the source's name and its "Titles" entry, but it has no columns or rows.
        /// </summary>
        static AdHocDataTable CopyTableSimple(AdHocDataTable table)
        {
            return new AdHocDataTable
            {
                Name = table.Name,
                ExtendedProperties =
				{
					["Titles"] = table.ExtendedProperties["Titles"]
				}
            };
        }

        /// <summary>
        /// The result starts with the first source row. After it, each later row adds a delta row
        /// and then a copy of that row, so n source rows give 2n-1 rows. The percents array gets
        /// one entry per later row, and each entry is an object[] of per-column percentage strings,
        /// which stays null where no percentage applies. The table must have at least one row,
        /// because Rows[0] is read with no check.
        /// </summary>
        public static AdHocDataTable AddDeltas(AdHocDataTable table, ref object[] percents, FieldCollection fields)
        {
            AdHocDataTable result = CopyTableSimple(table);

            var columnsCount = table.Columns.Count;
            var isGrouped = new bool[columnsCount];

            for (var columnIndex = 0; columnIndex < columnsCount; columnIndex++)
            {
                var tableColumn = table.Columns[columnIndex];
                result.Columns.Add(new AdHocDataColumn(tableColumn.Name, typeof(object)));
                // Columns grouped by a date period get no delta. Their cells stay null in every
                // delta row.
                isGrouped[columnIndex] = fields[columnIndex].HasAnyOfFunctionKeys(new BaseFunctionKey[]
                {
                    StandardAggregateFunctionKey.GROUP_BY_WEEK,
                    StandardAggregateFunctionKey.GROUP_BY_DAY,
                    StandardAggregateFunctionKey.GROUP_BY_DAY_OF_WEEK,
                    StandardAggregateFunctionKey.GROUP_BY_MONTH,
                    StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME,
                    StandardAggregateFunctionKey.GROUP_BY_QUARTER,
                    StandardAggregateFunctionKey.GROUP_BY_YEAR,
                    StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH,
                    StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME
                });
            }

            var currentRow = new object[columnsCount];
            // deltaRow is re-created for every source row below, so each delta row gets its own
            // array and nothing from an earlier row is carried over.
            var deltaRow = new object[columnsCount];
            // prevRow always holds the values of the row before the one being processed. It starts
            // as the first source row.
            object[] prevRow = new object[columnsCount];

            //copying first row without any action
            var tableRow = table.Rows[0];
            tableRow.Items.CopyTo(prevRow, 0);
            result.Rows.Add(new AdHocDataRow(prevRow, null));
            // Percentages exist only between rows, so a one-row table gives an empty array and a
            // result with just that row.
            percents = new object[table.Rows.Count - 1];
            for (int rowIndex = 1, rowsCount = table.Rows.Count; rowIndex < rowsCount; rowIndex++)
            {
                tableRow = table.Rows[rowIndex];

                object[] rowPercents = new object[columnsCount];
                percents[rowIndex - 1] = rowPercents;
                deltaRow = new object[columnsCount];

                for (int i = 0; i < columnsCount; i++)
                {
                    if (!isGrouped[i])
                    {
                        if (IsNumeric(table.Columns[i].DataType))
                        {
                            // Convert.ToDecimal turns null into 0. A missing value on one side is
                            // therefore compared as 0: previous null and current 7 gives a delta
                            // of 7 and no percentage.
                            var previousValue = Convert.ToDecimal(prevRow[i]);
                            var currentValue = Convert.ToDecimal(tableRow[i]);
                            // When both cells are null the delta cell stays null and no zero delta
                            // is shown.
                            if (prevRow[i] != null || tableRow[i] != null)
                            {
                                deltaRow[i] = currentValue - previousValue;
                                // A percentage is written only when both values are non-zero,
                                // which avoids dividing by zero. For previousValue=50 and
                                // currentValue=60 it gives " (20%)"; for previousValue=60 and
                                // currentValue=50 it gives " (-16.7%)".
                                if (previousValue != 0 && currentValue != 0)
                                {
                                    rowPercents[i] = string.Format(" ({0}%)", Math.Round(((currentValue / previousValue) * 100) - 100, 1));
                                }
                            }
                        }
                        else if (table.Columns[i].DataType == typeof(DateTime) &&
                                tableRow[i] != null)
                        {
                            // With no previous date there is nothing to subtract from, so the
                            // current date itself is shown in the delta cell.
                            if (prevRow[i] == null)
                            {
                                deltaRow[i] = tableRow[i];
                            }
                            else
                            {
                                var currentDate = (DateTime)tableRow[i];
                                var previousDate = (DateTime)prevRow[i];
                                // Duration makes the gap positive whichever date is later, so
                                // dates going backwards also give a positive day count.
                                var diff = (currentDate - previousDate).Duration();
                                // For the three days-old aggregates the gap is turned back into a
                                // date that lies that many whole days before now. Each of the
                                // three branches does the same thing.
                                if (fields[i].AggregateFunctionKey == (string)StandardAggregateFunctionKey.DAYS_OLD)
                                {
                                    var days = diff.Days;
                                    var now = DateTime.Now.ToOADate();
                                    deltaRow[i] = DateTime.FromOADate(now - days);

                                }
                                else if (fields[i].AggregateFunctionKey == (string)StandardAggregateFunctionKey.AVG_DAYS_OLD)
                                {
                                    var days = diff.Days;
                                    var now = DateTime.Now.ToOADate();
                                    deltaRow[i] = DateTime.FromOADate(now - days);

                                }
                                else if (fields[i].AggregateFunctionKey == (string)StandardAggregateFunctionKey.SUM_DAYS_OLD)
                                {
                                    var days = diff.Days;
                                    var now = DateTime.Now.ToOADate();
                                    deltaRow[i] = DateTime.FromOADate(now - days);

                                }
                                else
                                {
                                    // Other date columns show the whole-day gap as text. Dates 36
                                    // hours apart give "1 days".
                                    deltaRow[i] = diff.Days + " days";
                                }
                            }
                        }
                    }
                    // Every column is copied into currentRow, grouped or not, so the next pass
                    // compares against the full row.
                    currentRow[i] = tableRow[i];
                }
                result.Rows.Add(new AdHocDataRow(deltaRow, null));

                // Cloning is needed because currentRow is reused for the next source row. Without
                // the clone, the row added to the result and prevRow would change as the next row
                // is read.
                prevRow = ((object[])currentRow.Clone()); //wrote (object[]) otherwise will get a compiler error
                result.Rows.Add(new AdHocDataRow(prevRow, null));
            }
            return result;
        }

        /// <summary>
        /// Each source row is wrapped onto 'lines' rows of ceil(columns/lines) cells. For 7 columns
        /// and lines=3 there are 3 cells per line: columns 0-2, then 3-5, then 6 followed by two
        /// nulls. All cells are turned into strings.
        /// </summary>
        public static AdHocDataTable SplitToLines(AdHocDataTable table, int lines)
        {
            AdHocDataTable result = CopyTableSimple(table);

            result.Name = table.Name;
            result.ExtendedProperties["Titles"] = table.ExtendedProperties["Titles"];
            // The width is rounded up so every column fits. The spare cells on the last line are
            // filled with null instead of reading past the column count.
            var columns = (int)Math.Ceiling((double)table.Columns.Count / lines);
            // Only the first line's names become real column headers. The other lines' names are
            // added below as ordinary rows starting at lineIndex=1.
            for (var columnIndex = 0; columnIndex < columns; columnIndex++)
            {
                result.Columns.Add(new AdHocDataColumn(table.Columns[columnIndex].Name, typeof(string)));
            }

            // The names of columns 3-5 and 6 in the 7-column example go into two header rows here,
            // ahead of all data rows.
            for (var lineIndex = 1; lineIndex < lines; lineIndex++)
            {
                var tableRow = new ArrayList();
                for (var columnIndex = lineIndex * columns; columnIndex < (lineIndex + 1) * columns; columnIndex++)
                {
                    tableRow.Add((columnIndex < table.Columns.Count) ? table.Columns[columnIndex].Name : null);
                }
                result.Rows.Add(new AdHocDataRow(tableRow.ToArray(), null));
            }

            /* 
             * If split the columns of first row also, the script 'DrawBarGraph' threw JavaScript exception in 
             * MSIE[ErrorMessage: 'style' is null or not an object ErrorLine: 220].
             * Therefore I split remain rows only.
             */
            foreach (AdHocDataRow row in table.Rows)
            {
                // Each source row turns into exactly 'lines' result rows, so the output has
                // lines-1 name rows plus lines times the source row count.
                for (var lineIndex = 0; lineIndex < lines; lineIndex++)
                {
                    var tableRow = new ArrayList();
                    for (var columnIndex = lineIndex * columns; columnIndex < (lineIndex + 1) * columns; columnIndex++)
                    {
                        tableRow.Add((columnIndex < table.Columns.Count) ? Convert.ToString(row[columnIndex]) : null);
                    }
                    result.Rows.Add(new AdHocDataRow(tableRow.ToArray(), null));
                }
            }

            return result;
        }

        /// <summary>
        /// Each part is a full copy of the table with every column outside its slice removed. Only
        /// the first part keeps the table name.
        /// </summary>
        public static DataTableCollection LimitColumns(
            AdHocDataTable t, int columnsLimit)
        {
            DataTableCollection result = new DataTableCollection();
            // For 10 columns and columnsLimit=4 this gives 3 parts: columns 0-3, 4-7 and 8-9. A
            // limit of 0 divides by zero when converting to int, or fails at columnIndex / columnsLimit.
            var parts = (int)Math.Ceiling((double)t.Columns.Count / columnsLimit);
            for (var partIndex = 0; partIndex < parts; partIndex++)
            {
                var partTable = t.Copy();
                if (partIndex != 0)
                {
                    partTable.Name = "";
                }
                // Columns are removed from the last one backwards. This way a removal never shifts
                // the index of a column that has not been checked yet.
                for (int columnIndex = partTable.Columns.Count - 1; columnIndex >= 0; columnIndex--)
                {

                    // Integer division gives the part that owns a column. With columnsLimit=4,
                    // column 9 gives 9/4 = 2 and so stays only in the third part.
                    if ((columnIndex / columnsLimit) != partIndex)
                    {
                        partTable.Columns.RemoveAt(columnIndex);
                    }
                }
                result.Add(partTable);
            }
            return result;
        }

        /// <summary>
        /// The same as the full overload with no attachment URL or name, so no download is made.
        /// </summary>
        public static void SendEmail(string from, string to,
            string subject, string body)
        {
            SendEmail(from, to, subject, body, null, null);
        }

        /// <summary>
        /// Gets the auid, which is calculated as hash of compilation time of calling assembly and resource hash string. 
        /// It allows one to uniquely identify set of resources and particular web site, using which these resources where built.
        /// </summary>
        /// <value>The resources auid.</value>
        internal static string ResourcesAuid
        {
            // The hash is computed on the first read and whenever the cached value is empty. It
            // joins the linker timestamp (or a fixed fallback date when that can't be read), the
            // calling assembly's full name and the configured salt, with a "\a" character between
            // each part.
            get
            {
                if (string.IsNullOrEmpty(Utility.resourcesAuid))
                    Utility.resourcesAuid =
                        HashingToolkit.GetLiteralHash((Utility.RetrieveLinkerTimestamp() ?? new DateTime(1924, 10, 25)).ToString()
                                                    + "\a" + Assembly.GetCallingAssembly().FullName + "\a"
                                                        + AdHocSettings.ResourcesAuidSalt);
                return Utility.resourcesAuid;
            }
        }

        /// <summary>
        /// Resets the resources auid.
        /// </summary>
        internal static void ResetResourcesAuid()
        {
            // Clearing the cache makes the next read of ResourcesAuid compute the hash again from
            // the current salt.
            Utility.resourcesAuid = null;
        }

        /// <summary>
        /// Retrieve the Linker Timestamp.
        /// </summary>
        /// <returns></returns>
        internal static DateTime? RetrieveLinkerTimestamp()
        {
            // This reads the header of the file of the assembly that called this method. When
            // ResourcesAuid calls it, that is this class's own assembly.
            string filePath = Assembly.GetCallingAssembly().Location;
            byte[] headerBytes = new byte[2048];
            bool error = false;
            Stream stream = null;

            try
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // Only the first 2048 bytes are read. Any failure to open or read the file makes
                // the method return null.
                stream.Read(headerBytes, 0, 2048);
            }
            catch
            {
                error = true;
            }
            finally
            {
                if (stream != null) stream.Close();
            }

            if (error) return null;

            // Look for "PE" Signature
            try
            {
                // In the PE format the 4 bytes at offset 60 give the position of the "PE\0\0"
                // signature.
                int peHeaderOffset = BitConverter.ToInt32(headerBytes, 60);
                // The COFF TimeDateStamp comes after the 4-byte signature and two 2-byte fields,
                // which is why it is read at signature position + 8. It counts seconds since the
                // Unix epoch in UTC.
                int secondsSince1970 = BitConverter.ToInt32(headerBytes, peHeaderOffset + 8);
                DateTime timestamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                timestamp = timestamp.AddSeconds(secondsSince1970);
                // If the offset points past the buffer, BitConverter throws. That exception is
                // swallowed and the method returns null.
                return timestamp;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Builds an HTML page that holds the modal dialog CSS and the ReportingServices script,
        /// and then posts itself back to the given URL. It returns null when the CSS can be found
        /// neither as a file nor as an embedded resource.
        /// </summary>
        internal static string RenderLoadingPage(string url)
        {
            byte[] data;
            var cssfilepath = StaticResourceToolkit.GetDllResourcePath("Resources.Styles.ModalDialogStyle.css", false, true);
            // A CSS file path from StaticResourceToolkit takes priority. The manifest resource is
            // used only when that path is empty.
            if (!string.IsNullOrEmpty(cssfilepath))
            {
                data = File.ReadAllBytes(cssfilepath);
            }
            else
            {
                Stream cssStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "AdHoc.Resources.Styles.ModalDialogStyle.css");
                if (cssStream == null) return null;
                data = new byte[cssStream.Length];
                cssStream.Read(data, 0, data.Length);
            }
            string css = Encoding.UTF8.GetString(data);
            string js = StaticResourceToolkit.GetJs("ReportingServices");
            // Braces that belong in the output are written as "{{" and "}}" so string.Format keeps
            // them as literal braces. The form posts to {1} with fullLoad=1 and is submitted after
            // 1500 ms.
            string pageTemplate = @"<html>
<head>
<style type=""text/css"">
{3}
</style>
</head>
<body>
<script type=""text/javascript"" >
var responseServerWithDelimeter='{4}';
var resourcesProviderWithDelimeter='{5}';
{2}" +

            "</script>\r\n\r\n" +

            "<form method=\"post\" action=\"{1}\" id=\"mainForm\" name=\"mainForm\">" +
            "\r\n<input type=\"hidden\" name=\"fullLoad\" value=\"1\"></hidden>\r\n" +
            "</form><script type=\"text/javascript\">\r\n<!--\r\n" +
            "var theForm = document.forms['mainForm'];\r\n" +
            "if (!theForm) {{\r\n    theForm = document.mainForm;\r\n}}\r\n" +
            "setTimeout(\"theForm.submit();\",1500);\r\n// -->\r\n</script></body></html>";

            string action = AppendUrlParameter(url, "fullLoad=1");
            return string.Format(pageTemplate, action, url, js, css,
                AdHocSettings.ResponseServerWithDelimiter,
                AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter);

        }

        private static string AppendUrlParameter(string url, string parameters)
        {
            // When the URL already has a '?', the parameter separator setting is used to add
            // another parameter. Otherwise the delimiter setting starts the query.
            if (url.IndexOf("?") != -1)
                return url + AdHocSettings.UrlParametersSeparator + parameters;
            else
                return url + AdHocSettings.UrlParametersDelimiter + parameters;
        }

        /// <summary>
        /// Server, port, SSL setting and bind delegate all come from AdHocSettings. When
        /// attachmentUrl is set, the attachment is the stream opened on that URL by
        /// WebClientWithCookie, under attachmentName.
        /// </summary>
        public static void SendEmail(string from, string to,
            string subject, string body, string attachmentUrl,
            string attachmentName)
        {
            MailMessage message = new MailMessage();
            message.From = new MailAddress(from);
            message.To.Add(new MailAddress(to));
            message.Subject = subject;
            message.Body = body;
            message.BodyEncoding = Encoding.UTF8;

            if (attachmentUrl != null)
            {
                WebClientWithCookie webClient = new WebClientWithCookie();
                System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(
                    webClient.OpenRead(attachmentUrl), attachmentName);
                message.Attachments.Add(attachment);
            }

            SmtpClient smtpClient = new SmtpClient(AdHocSettings.SmtpServer);
            smtpClient.Port = AdHocSettings.SmtpPort;
            smtpClient.EnableSsl = AdHocSettings.SmtpSecureConnection;
            // Credentials are set only when both login and password are non-empty. With only one
            // of them set, the client sends without them.
            if (!string.IsNullOrEmpty(AdHocSettings.SmtpLogin) &&
                   !string.IsNullOrEmpty(AdHocSettings.SmtpPassword))
            {
                smtpClient.Credentials = new NetworkCredential(AdHocSettings.SmtpLogin,
                   AdHocSettings.SmtpPassword);
            }

            if (AdHocSettings.SmtpClientBindIPEndPointDelegate != null)
            {
                smtpClient.ServicePoint.BindIPEndPointDelegate = AdHocSettings.SmtpClientBindIPEndPointDelegate;
            }
            smtpClient.Send(message);
        }

        /// <summary>
        /// The same as SendEmail, except the attachment is built from the generator's Content bytes
        /// held in memory instead of being downloaded.
        /// </summary>
        public static void SendEmailEx(string from, string to,
            string subject, string body, IContentGenerator attachmentBody,
            string attachmentName)
        {
            MailMessage message = new MailMessage();
            message.From = new MailAddress(from);
            message.To.Add(new MailAddress(to));
            message.Subject = subject;
            message.Body = body;
            message.BodyEncoding = Encoding.UTF8;

            if (attachmentBody != null)
            {
                System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment(new MemoryStream(attachmentBody.Content),
                    attachmentName);
                message.Attachments.Add(attachment);
            }

            SmtpClient smtpClient = new SmtpClient(AdHocSettings.SmtpServer);
            smtpClient.Port = AdHocSettings.SmtpPort;
            smtpClient.EnableSsl = AdHocSettings.SmtpSecureConnection;
            if (!string.IsNullOrEmpty(AdHocSettings.SmtpLogin) &&
                   !string.IsNullOrEmpty(AdHocSettings.SmtpPassword))
            {
                smtpClient.Credentials = new NetworkCredential(AdHocSettings.SmtpLogin,
                   AdHocSettings.SmtpPassword);
            }

            if (AdHocSettings.SmtpClientBindIPEndPointDelegate != null)
            {
                smtpClient.ServicePoint.BindIPEndPointDelegate = AdHocSettings.SmtpClientBindIPEndPointDelegate;
            }
            smtpClient.Send(message);
        }

        /// <summary>
        /// Uses the configured SSL setting and port for the given client.
        /// </summary>
        public static void SendEmailEx(SmtpClient client, string to, MailMessage what)
        {
            SendEmailEx(client, to, what, AdHocSettings.SmtpSecureConnection, AdHocSettings.SmtpPort);
        }

        /// <summary>
        /// Sends the email ex.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="to">To.</param>
        /// <param name="what">What.</param>
        /// <param name="secureConnection">if set to <c>true</c> [secure connection].</param>
        /// <param name="port">The port.</param>
        public static void SendEmailEx(SmtpClient client, string to, MailMessage what, bool secureConnection, int port)
        {
            // The recipient is added to the shared message just for this send. This lets one
            // MailMessage be sent to several addresses, one call each.
            var recipient = new System.Net.Mail.MailAddress(to);

            what.To.Add(recipient);
            client.EnableSsl = secureConnection;
            // A port of zero or less falls back to the configured SMTP port.
            if (port > 0)
                client.Port = port;
            else
                client.Port = AdHocSettings.SmtpPort;

            if (!string.IsNullOrEmpty(AdHocSettings.SmtpLogin) &&
                   !string.IsNullOrEmpty(AdHocSettings.SmtpPassword))
            {
                client.Credentials = new NetworkCredential(AdHocSettings.SmtpLogin,
                   AdHocSettings.SmtpPassword);
            }

            try
            {
                if (AdHocSettings.SmtpClientBindIPEndPointDelegate != null)
                {
                    client.ServicePoint.BindIPEndPointDelegate = AdHocSettings.SmtpClientBindIPEndPointDelegate;
                }
                // The attachments are read to their end by each send.
                foreach (System.Net.Mail.Attachment attachment in what.Attachments)
                    attachment.ContentStream.Position = 0;
                client.Send(what);
            }
            finally
            {
                // The recipient is removed even when Send throws, so the next call on the same
                // message doesn't also mail this address.
                what.To.Remove(recipient);
            }
        }

        /// <summary>
        /// Each call builds a new SmtpClient for the configured server.
        /// </summary>
        public static void SendEmailEx(string to, MailMessage what)
        {
            SendEmailEx(new SmtpClient(AdHocSettings.SmtpServer), to, what);
        }

        public static void RegisterCommonScripts(Control sender)
        {
            // The work is done at most once per HTTP request, and not at all outside a request.
            // The flag is stored only after every registration has succeeded.
            HttpContext context = HttpContext.Current;
            if (context == null ||
                RequestToolkit.PickExistingOrDefault<bool>("CommonScriptsRegistred", context) == true)
            {
                return;
            }

            //-- The script has to be on a top, otherwise it will starts uploading just before
            //-- report execution and makes no sense.
            Utility.RegisterClientScriptBlock(sender, "Image Caching",
               string.Format(@"<script type='text/javascript' language='JavaScript'>	
						var image = new Image();
						image.src = '{0}image=loading.gif';
						</script>", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter));
            // Each format that is the default for a type group is entered under that group. If two
            // formats claim the same group, the later key in AllKeys wins.
            Hashtable types = new Hashtable();
            foreach (String key in AdHocSettings.Formats.AllKeys)
            {
                IFormat format = AdHocSettings.Formats.Get(key);
                if (format.DefaultFor != SqlTypeGroup.None)
                    types[format.DefaultFor] = key;
            }
            StringBuilder defBuilder = new StringBuilder(
               "<script type='text/javascript' language='JavaScript'>var defaultFormats = {}; ");
            // This emits one JavaScript assignment per group, such as defaultFormats['X'] = 'key';
            // where X is the enum name of the group.
            foreach (SqlTypeGroup typeGroup in types.Keys)
            {
                defBuilder.AppendFormat("defaultFormats['{0}'] = '{1}'; ", typeGroup, types[typeGroup]);
            }
            defBuilder.Append("</script>");
            Utility.RegisterClientScriptBlock(sender, "defaultFormats script", defBuilder.ToString());

            Utility.RegisterResponseServerScript("EditorBaseControl");

            RequestToolkit.Store("CommonScriptsRegistred", true, context);
        }

        public static string CorrectPostBackEvent(string Script)
        {
            // Both kinds of quote become &quot; so the script can sit inside an HTML attribute
            // without ending it.
            return Script.Replace("\"", "&quot;").Replace("'", "&quot;");
        }

        /// <summary>
        /// The value is read straight from the appSettings section, and a missing key gives null.
        /// </summary>
        public static string GetAppSetting(string settingName)
        {
            return System.Web.Configuration.WebConfigurationManager.AppSettings[settingName];
        }

        public static void RegisterStartupScript(System.Web.UI.Control sender, string key,
            string script)
        {
            if (sender.Page == null)
            {
                return;
            }

            // All of these helpers register under typeof(object), so keys must be unique across
            // every caller on the page. A control that is not on a page registers nothing.
            sender.Page.ClientScript.RegisterStartupScript(typeof(object), key, script);
        }

        public static void RegisterClientScriptBlock(System.Web.UI.Control sender, string key,
            string script)
        {
            if (sender.Page == null)
            {
                return;
            }

            sender.Page.ClientScript.RegisterClientScriptBlock(typeof(object), key, script);
        }

        public static void RegisterHiddenField(System.Web.UI.Control sender, string hiddenFieldName,
            string hiddenFieldInitialValue)
        {
            if (sender.Page == null)
            {
                return;
            }

            sender.Page.ClientScript.RegisterHiddenField(hiddenFieldName, hiddenFieldInitialValue);
        }

        public static bool IsClientScriptBlockRegistered(System.Web.UI.Control sender, string key)
        {
            if (sender.Page == null)
            {
                return false;
            }

            return sender.Page.ClientScript.IsClientScriptBlockRegistered(typeof(object), key);
        }

        public static string GetPostBackEventReference(System.Web.UI.Control sender, string argument)
        {
            if (sender.Page == null)
            {
                return "";
            }

            return sender.Page.ClientScript.GetPostBackEventReference(sender, argument);
        }

        /// <summary>
        /// Returns the same reference as GetPostBackEventReference, or an empty string when the
        /// control has no page.
        /// </summary>
        public static string GetPostBackClientEvent(System.Web.UI.Control sender, string argument)
        {
            if (sender.Page == null)
            {
                return "";
            }

            return sender.Page.ClientScript.GetPostBackEventReference(sender, argument);
        }

        internal static string TypeToString(System.Type type)
        {
            // For an enum type, BaseType is System.Enum, so the result is "System.Enum" and not
            // the enum's own name.
            if (type.IsEnum && type.BaseType != null)
                return type.BaseType.ToString();
            else
                return type.ToString();
        }

        /// <summary>
        /// Runs a chain of setup checks and maps each check name to a bool. A check that depends on
        /// an earlier one is skipped when that one fails, and some checks add no entry at all when
        /// they don't apply. Caught exceptions are collected by check name and returned under
        /// "ExceptionList" only when at least one occurred.
        /// </summary>
        public static ListDictionary DiagnosticTest()
        {
            ListDictionary result = new ListDictionary();
            ListDictionary exceptions = new ListDictionary();

            bool connectionValid;
            try
            {
                AdHocContext.Driver.CheckConnection();
                connectionValid = true;
            }
            catch (Exception ex)
            {
                exceptions.Add("Connection String", ex);
                connectionValid = false;
            }
            result.Add("Connection String", connectionValid);

            DatabaseSchema schema = null;
            bool tablesFound = false;
            if (connectionValid)
            {
                try
                {
                    schema = AdHocContext.Driver.DatabaseSchema;
                    // Disposing the value returned by ReadLockTables ends the read lock, so the
                    // table count is read under the lock.
                    using (schema.ReadLockTables)
                    {
                        tablesFound = schema.Tables.Count > 0;
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Add("Tables Found", ex);
                }
            }
            result.Add("Tables Found", tablesFound);

            bool fieldsFound = false;
            // This passes as soon as any table has at least one column.
            if (tablesFound)
            {
                try
                {
                    using (schema.ReadLockTables)
                    {
                        foreach (Table table in schema.Tables.AllValues)
                        {
                            fieldsFound = fieldsFound || (table.Columns.Count > 0);
                        }
                    }
                }
                catch (Exception ex)
                {
                    exceptions.Add("Fields Found", ex);
                }
            }
            result.Add("Fields Found", fieldsFound);

            HttpRequest request = HttpContext.Current == null ? null : HttpContext.Current.Request;
            string root = "";
            string subRoot = "";
            if (request != null)
            {
                try
                {
                    root = request.PhysicalApplicationPath;
                    // subRoot is the folder of the current page when that page is settings.aspx.
                    // It is lowercased so the Replace matches whatever the casing of the request
                    // path.
                    subRoot = request.PhysicalPath.ToLower().Replace("settings.aspx", "");
                }
                catch
                {
                    root = "";
                    subRoot = "";
                }
            }
            FileInfo info = new FileInfo(root + "Teltera.config");

            // A missing or empty Teltera.config in the application root is reported as API-driven
            // initialization.
            if (!info.Exists || info.Length <= 0)
                result.Add("API-driven initialization", true);
            else
                result.Add("API-driven initialization", false);

            try
            {
                FileSystemAdHocConfig fileSystemConfig = AdHocSettings.AdHocConfig as FileSystemAdHocConfig;
                if (fileSystemConfig != null)
                {
                    // Writability is tested by creating an empty file in the report folder and
                    // deleting it again. If the file doesn't show as existing afterwards, no entry
                    // is added.
                    info = new FileInfo(Path.Combine(fileSystemConfig.ReportPath, "~testfile"));
                    try
                    {
                        info.CreateText().Close();
                        if (info.Exists)
                        {
                            info.Delete();
                            result.Add("Reports Folder Writable", true);
                        }
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add("Reports Folder Writable", ex);
                        result.Add("Reports Folder Writable", false);
                    }
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // The archive table check runs only when the configuration is database-backed. Any
                // failure there is ignored and adds no entry.
                var databaseConfig = AdHocSettings.AdHocConfig as DatabaseAdHocConfig;
                if (databaseConfig != null)
                {
                    result.Add("Reports Table Exists", databaseConfig.IsArchiveTableExists());
                }
            }
            catch (Exception)
            {

            }

            ReportSet reportSet = null;
            if (tablesFound)
            {
                try
                {
                    Table table;
                    using (schema.ReadLockTables)
                    {
                        var tables = schema.Tables.AllValues.Cast<Table>().ToArray();
                        // The table choice falls back through three tiers. First it looks for a
                        // table or view whose schema doesn't contain "SYS", then for any table or
                        // view, then for anything with columns.
                        table = tables.FirstOrDefault(candidate => candidate != null
                                    && (candidate.Type == TableType.Table || candidate.Type == TableType.View)
                                    && !candidate.Schema.Contains("SYS")
                                    && candidate.Columns.Count > 0)
                                ?? tables.FirstOrDefault(candidate => candidate != null
                                    && (candidate.Type == TableType.Table || candidate.Type == TableType.View)
                                    && candidate.Columns.Count > 0)
                                ?? tables.FirstOrDefault(candidate => candidate != null && candidate.Columns.Count > 0);
                    }
                    if (table != null)
                    {
                        reportSet = new ReportSet();
                        JoinedTable joinedTable = new JoinedTable();
                        joinedTable.TableName = table.FullName;
                        Report detailReport = new Report();
                        reportSet.Reports["Detail"] = detailReport;
                        detailReport.Name = "Detail";
                        detailReport.JoinedTables.Add(joinedTable);
                        // The test report is a single "Detail" report on the first non-null column
                        // of the chosen table, limited to 2 rows by Top.
                        detailReport.Fields.Add(new Field(table.Columns.AllValues.Cast<Column>().FirstOrDefault(c => c != null).FullName));
                        reportSet.Top = 2;
                        result.Add("Creating Reports", true);
                    }
                }
                catch (Exception ex)
                {
                    reportSet = null;
                    exceptions.Add("Creating Reports", ex);
                    result.Add("Creating Reports", false);
                }
            }

            if (reportSet != null)
            {
                try
                {
                    reportSet.LoadData(ReportOutputOptions.Default);
                    result.Add("Executing Reports", true);
                }
                catch (Exception ex)
                {
                    exceptions.Add("Executing Reports", ex);
                    result.Add("Executing Reports", false);
                }

                bool saved;
                try
                {
                    // The test report is saved as "_TestReport". Listing, loading and deleting are
                    // tried only after the save succeeds, so a failed save leaves nothing behind
                    // to remove.
                    AdHocSettings.AdHocConfig.SaveReportSetInternal(new ReportInfo("_TestReport"), reportSet);
                    saved = true;
                }
                catch (Exception ex)
                {
                    exceptions.Add("Saving Reports", ex);
                    saved = false;
                }
                result.Add("Saving Reports", saved);

                if (saved)
                {
                    bool reportsListed;
                    try
                    {
                        // Listing passes only if a report with exactly this full name comes back.
                        // The comparison is ordinal and case-sensitive.
                        reportsListed = AdHocSettings.AdHocConfig.ListReports().Any(r => r.FullName == "_TestReport");
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add("Listing Reports", ex);
                        reportsListed = false;
                    }
                    result.Add("Listing Reports", reportsListed);

                    bool reportsLoaded;
                    try
                    {
                        reportsLoaded = AdHocSettings.AdHocConfig.LoadFilteredReportSet("_TestReport") != null;
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add("Loading Reports", ex);
                        reportsLoaded = false;
                    }
                    result.Add("Loading Reports", reportsLoaded);

                    try
                    {
                        AdHocSettings.AdHocConfig.DeleteReportSetInternal(new ReportInfo("_TestReport"));
                        result.Add("Deleting Reports", true);
                    }
                    catch (Exception ex)
                    {
                        exceptions.Add("Deleting Reports", ex);
                        result.Add("Deleting Reports", false);
                    }
                }
            }

            bool responseServerLocation = false;
            string responseServer = AdHocSettings.ResponseServer;
            string lowerResponseServer = responseServer.ToLowerInvariant();
            // An absolute http or https address counts as found without any check.
            if (lowerResponseServer.StartsWith("http:") || lowerResponseServer.StartsWith("https:"))
            {
                responseServerLocation = true;
            }
            else
            {
                // A relative address has its query and leading slash removed, and is then looked
                // for as a file under the application root, the settings page folder and, for MVC
                // apps, root/Reporting. Any hit counts.
                int queryIndex = responseServer.IndexOf('?');
                if (queryIndex != -1)
                {
                    responseServer = responseServer.Substring(0, queryIndex);
                }
                if (responseServer.StartsWith("/"))
                {
                    responseServer = responseServer.Substring(1);
                }
                if (File.Exists(Path.Combine(root, responseServer)))
                {
                    responseServerLocation = true;
                }
                if (File.Exists(Path.Combine(subRoot, responseServer)))
                {
                    responseServerLocation = true;
                }
                if (AdHocSettings.IsMVCApp && File.Exists(Path.Combine(Path.Combine(root, "Reporting"), responseServer)))
                {
                    responseServerLocation = true;
                }
            }
            result.Add("Response Server Location", responseServerLocation);


            if (exceptions.Count > 0)
            {
                result.Add("ExceptionList", exceptions);
            }
            return result;
        }

        internal static void StoreReportSetAsCurrentMaster(ReportSet rs)
        {
            string reportName;
            string key;
            // A report set without a full name is stored under the empty name.
            if (!rs.TryGetFullName(out reportName))
            {
                reportName = "";
            }
            // When the one-time option is set, the first report's name is added after a "\a"
            // character. The option is then removed, so the next store uses the plain name again.
            if (GetBool(rs.GetVolatileOption(StandardVolatileOption.StoreAsCurrentMasterForNewDashboard)))
            {
                if (rs.Reports.Count > 0 && rs.Reports[0] != null && !string.IsNullOrEmpty(rs.Reports[0].Name))
                {
                    reportName += "\a" + rs.Reports[0].Name;
                }
                rs.RemoveVolatileOption(StandardVolatileOption.StoreAsCurrentMasterForNewDashboard);
            }
            // The key is the fixed prefix followed by the name as normalized by UnifyReportName,
            // so names that normalize the same share one slot.
            key = $"CurrentMasterReportSet{StringToolkit.UnifyReportName(reportName)}";
            AdHocContext.StoreReportSet(key, rs);
        }

        /// <summary>
        /// Checks the filtered report list plus the unavailable reports that are appended to it. A
        /// report counts only when a full name matches exactly, with case-sensitive comparison.
        /// </summary>
        [Obsolete("Use ReportExistsReadOnly")]
        public static bool ReportExistsToOtherUser(string reportName)
        {
            var reports = AdHocSettings.AdHocConfig.FilteredListReportsDictionary();
            ReportingToolkit.AppendUnavailableReports(reports);
            return reports.Keys.Any(ri => ri.FullName == reportName);
        }
        #endregion
    }
}
