/*
 * Decodes text commands that describe a report extraction, passes them to a DataExtractor, and
 * returns the outcome either as binary frames on a BinaryWriter or as hand-built Atom/OData-style
 * XML strings. ParseDataExtractionCommand reads the command header and user fields, then calls
 * ExtractBodies to load the report XML, and the resulting descriptor goes to the extractor. Each
 * binary response starts with an int status: 0 followed by a payload, or 1 followed by exception
 * XML from ExceptionSerializer. DataSets pass through FixDataSetBeforeSerialization before their
 * schema and data are written as length-prefixed byte blocks. The serializable classes at the end
 * carry column, table and constraint metadata and the parsed descriptor.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using AdHoc.Exceptions;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Constraint = Teltera.AdHoc.Database.Constraint;

namespace Teltera.Fusion
{
    /// <summary>
    /// Stateless entry points. Every method works only on its arguments and writes log call and
    /// exit notes under LogArea.Database, so calls can come in any order.
    /// </summary>
    static class DataProcessor
    {
        #region Helpers

        /// <summary>
        /// Sets every DateTime column to DataSetDateTime.Unspecified, so the XML that follows
        /// carries the values without a time-zone offset. Changing DateTimeMode can throw once a
        /// table holds rows, depending on its current mode. A failure is logged and the loop goes
        /// on with the remaining columns.
        /// </summary>
        private static void FixDataSetBeforeSerialization(DataSet ds)
        {
            foreach (DataTable t in ds.Tables)
            {
                // A null table is skipped rather than dereferenced.
                if (t == null)
                    continue;
                foreach (DataColumn c in t.Columns)
                {
                    if (c != null && c.DataType == typeof(DateTime))
                    {
                        try
                        {
                            c.DateTimeMode = DataSetDateTime.Unspecified;
                        }
                        catch (Exception ex)
                        {
                            Log.WriteError("Failed to modify datetime column datetime mode before serialization", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the body of a command into report objects. With the prefix, the layout is
        /// "REPORTNAME&lt;len&gt;#&lt;name&gt;&lt;set xml&gt;": the set is read from the XML and
        /// the report is looked up by name. Without the prefix, the whole string is read as a
        /// single report and reportSet comes back null. Example: "REPORTNAME5#Sales&lt;xml&gt;"
        /// drops the 10-character prefix to "5#Sales&lt;xml&gt;". The '#' is at 1, so the length is
        /// 5, the name is "Sales" and "&lt;xml&gt;" is what gets read.
        /// </summary>
        private static bool ExtractBodies(string s, out Report report, out ReportSet reportSet)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataProcessor", "ExtractBodies",
                LogCommand.AddStringValue, "s", s);

            bool ok = true;
            // Both outputs are assigned before any branch, so every early return leaves the out
            // parameters set.
            report = new Report();
            reportSet = new ReportSet();
            if (s.StartsWith("REPORTNAME"))
            {
                s = s.Substring(10);
                int i = s.IndexOf("#", StringComparison.Ordinal);
                // A missing '#' (-1) or a '#' in first place (0, an empty length) rejects the
                // body.
                if (i <= 0)
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ExtractBodies",
                        LogCommand.AddStringValue, "result", "empty1");
                    return false;
                }
                string lenStr = s.Substring(0, i);
                int? maybeLength;
                try
                {
                    // A non-numeric length is logged and turned into null, and the check below
                    // returns false.
                    maybeLength = int.Parse(lenStr);
                }
                catch (Exception ex)
                {
                    Log.WriteError("1", ex);
                    maybeLength = null;
                }
                if (!maybeLength.HasValue)
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ExtractBodies",
                        LogCommand.AddStringValue, "result", "empty2");
                    return false;
                }
                s = s.Substring(i + 1);
                // This slicing sits outside the try, so a length larger than the remaining text,
                // or a negative one, throws from Substring instead of returning false.
                string reportName = s.Substring(0, maybeLength.Value);
                s = s.Substring(maybeLength.Value);
                try
                {
                    reportSet.ReadXml(s);
                    // The name lookup runs inside the try, so a failed read or a failed lookup is
                    // logged with the text as Base64 and reported as false.
                    report = reportSet.Reports[reportName];
                }
                catch (Exception ex)
                {
                    Log.WriteError(Log.AddBase64StringValue("s2", s), ex);
                    ok = false;
                }
            }
            else
            {
                try
                {
                    report.ReadXml(s);
                    reportSet = null;
                }
                catch (Exception ex)
                {
                    Log.WriteError(Log.AddBase64StringValue("s3", s), ex);
                    ok = false;
                }
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ExtractBodies",
                LogCommand.AddVariableBaseDesc, "success", ok, true);
            return ok;
        }

        /// <summary>
        /// Turns a request string into a descriptor, or null on any format mismatch. Layout:
        /// "BUILDREPORT", a method digit, then a flag digit for methods 1 to 3 or "&lt;n&gt;#" for
        /// method 4, then "&lt;len&gt;#&lt;UserName&gt;", "&lt;len&gt;#&lt;UserTenantId&gt;", and
        /// the body handled by ExtractBodies. Example: "BUILDREPORT114#user2#t1&lt;xml&gt;" gives
        /// Method First, IncludeParams true, UserName "user", UserTenantId "t1".
        /// </summary>
        private static DataExtractionDescriptor ParseDataExtractionCommand(string command)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataProcessor", "ParseDataExtractionCommand",
                LogCommand.AddStringValue, "command", command);

            DataExtractionDescriptor descr = new DataExtractionDescriptor();
            // The native SQL form is honoured only when AdHocSettings.AllowNativeSqlViaOData is
            // set. Otherwise such a command fails the BUILDREPORT test below and yields null. The
            // prefix is 24 characters long, so Substring(25) also drops one separator character
            // after it.
            if (command.StartsWith("SERIALIZEDNATIVESQLQUERY") && AdHocSettings.AllowNativeSqlViaOData)
            {
                descr.SerializedNativeSqlCommand = command.Substring(25);
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                    LogCommand.AddStringValue, "result", "SerializedNativeSqlCommand");
                return descr;
            }
            if (!command.StartsWith("BUILDREPORT"))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                    LogCommand.AddStringValue, "result", "empty1");
                return null;
            }
            // Removes the 11-character "BUILDREPORT" prefix.
            string s = command.Substring(11);
            if (s.StartsWith("1"))
            {
                descr.Method = GenerateCommandMethod.First;
                s = s.Substring(1);
                // The digit after the method digit is the IncludeParams flag. Anything other than
                // '1' or '0' rejects the command.
                if (s.StartsWith("1"))
                    descr.IncludeParams = true;
                else if (s.StartsWith("0"))
                    descr.IncludeParams = false;
                else
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                        LogCommand.AddStringValue, "result", "empty2");
                    return null;
                }
                s = s.Substring(1);
            }
            else if (s.StartsWith("2"))
            {
                descr.Method = GenerateCommandMethod.Second;
                s = s.Substring(1);
                if (s.StartsWith("1"))
                    descr.IncludeParams = true;
                else if (s.StartsWith("0"))
                    descr.IncludeParams = false;
                else
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                        LogCommand.AddStringValue, "result", "empty3");
                    return null;
                }
                s = s.Substring(1);
            }
            else if (s.StartsWith("3"))
            {
                descr.Method = GenerateCommandMethod.Third;
                s = s.Substring(1);
                // For the third method, the flag digit sets GrandTotalCommand instead of
                // IncludeParams.
                if (s.StartsWith("1"))
                    descr.GrandTotalCommand = true;
                else if (s.StartsWith("0"))
                    descr.GrandTotalCommand = false;
                else
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                        LogCommand.AddStringValue, "result", "empty4");
                    return null;
                }
                s = s.Substring(1);
            }
            else if (s.StartsWith("4"))
            {
                descr.Method = GenerateCommandMethod.Fourth;
                s = s.Substring(1);
                // The fourth method has no flag digit. A number ending in '#' becomes
                // FirstIgnored, and a '#' at 0 or a missing '#' rejects the command.
                int i = s.IndexOf("#", StringComparison.Ordinal);
                if (i <= 0)
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                        LogCommand.AddStringValue, "result", "empty5");
                    return null;
                }
                string firstIgnored0 = s.Substring(0, i);
                int? firstIgnored;
                try
                {
                    firstIgnored = int.Parse(firstIgnored0);
                }
                catch (Exception ex)
                {
                    Log.WriteError("", ex);
                    firstIgnored = null;
                }
                if (!firstIgnored.HasValue)
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                        LogCommand.AddStringValue, "result", "empty6");
                    return null;
                }
                descr.FirstIgnored = firstIgnored.Value;
                s = s.Substring(i + 1);
            }
            else
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                    LogCommand.AddStringValue, "result", "empty7");
                return null;
            }
            // The user name is length-prefixed rather than delimited, so it may itself contain
            // '#'. Example: "4#user..." reads 4 and takes "user".
            int ind = s.IndexOf("#", StringComparison.Ordinal);
            if (ind <= 0)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                    LogCommand.AddStringValue, "result", "empty8");
                return null;
            }
            string ns1 = s.Substring(0, ind);
            int? n1;
            try
            {
                n1 = int.Parse(ns1);
            }
            catch (Exception ex)
            {
                Log.WriteError("", ex);
                n1 = null;
            }
            if (!n1.HasValue)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                    LogCommand.AddStringValue, "result", "empty9");
                return null;
            }
            s = s.Substring(ind + 1);
            // A length beyond the remaining text throws from Substring here. Only int.Parse
            // failures are turned into null.
            descr.UserName = s.Substring(0, n1.Value);
            s = s.Substring(n1.Value);
            ind = s.IndexOf("#", StringComparison.Ordinal);
            if (ind <= 0)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                    LogCommand.AddStringValue, "result", "empty10");
                return null;
            }
            // n1 is reused for the tenant-id length, which is parsed the same way as the user-name
            // length.
            string ns2 = s.Substring(0, ind);
            try
            {
                n1 = int.Parse(ns2);
            }
            catch (Exception ex)
            {
                Log.WriteError("", ex);
                n1 = null;
            }
            if (!n1.HasValue)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                    LogCommand.AddStringValue, "result", "empty11");
                return null;
            }
            s = s.Substring(ind + 1);
            descr.UserTenantId = s.Substring(0, n1.Value);
            s = s.Substring(n1.Value);
            // The descriptor's Report and ReportSet are fields, which is what allows them to be
            // passed directly as out arguments.
            if (!ExtractBodies(s, out descr.Report, out descr.ReportSet))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                    LogCommand.AddStringValue, "result", "empty12");
                return null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "ParseDataExtractionCommand",
                LogCommand.AddVariableBaseDesc, "descriptor", descr, false);
            return descr;
        }

        #endregion

        #region DataExtractor

        /// <summary>
        /// Writes status 0 followed by the SQL as a BinaryWriter length-prefixed string, or status
        /// 1 followed by exception XML. A malformed request reaches the extractor as a null
        /// descriptor.
        /// </summary>
        internal static void GetRealSql(DataExtractor extractor, string request, BinaryWriter writer)
        {
            string sql;
            Exception ex;
            if (extractor.GetRealSql(ParseDataExtractionCommand(request), out sql, out ex))
            {
                writer.Write(0);
                writer.Write(sql);
            }
            else
            {
                writer.Write(1);
                writer.Write(new ExceptionSerializer(ex).WriteXml());
            }
        }

        /// <summary>
        /// The response is status 0, then the schema XML length and bytes, then the data XML length
        /// and bytes. On failure it is status 1 and the exception XML. DataSet.WriteXml with a
        /// stream omits the schema by default, so the separate schema block is the only place the
        /// column types are written.
        /// </summary>
        internal static void GetDataSet(DataExtractor extractor, string command, BinaryWriter writer)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataProcessor", "GetDataSet",
                LogCommand.AddStringValue, "command", command);

            DataSet ds;
            Exception ex;
            if (!extractor.GetDataSet(ParseDataExtractionCommand(command), out ds, out ex))
            {
                writer.Write(1);
                writer.Write(new ExceptionSerializer(ex).WriteXml());
            }
            else
            {
                writer.Write(0);
                // The mode change must come before both writes so the schema and the data agree on
                // how DateTime values are written.
                FixDataSetBeforeSerialization(ds);

                MemoryStream schema = new MemoryStream(), data = new MemoryStream();
                ds.WriteXmlSchema(schema);
                ds.WriteXml(data);

                // The lengths are cast from long to int, so each block is framed by a 4-byte count
                // ahead of its bytes.
                writer.Write((int)schema.Length);
                writer.Write(schema.ToArray());
                writer.Write((int)data.Length);
                writer.Write(data.ToArray());
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "GetDataSet");
        }

        /// <summary>
        /// Uses the same framing as GetDataSet, but the DataSet is requested by table schema and
        /// name instead of a parsed command.
        /// </summary>
        internal static void RetrieveDataSet(DataExtractor extractor, string tableSchema, string tableName, BinaryWriter writer)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataProcessor", "RetrieveDataSet",
                LogCommand.AddStringValues, new string[] { "tableSchema", tableSchema, "tableName", tableName });

            DataSet ds;
            Exception ex;
            if (!extractor.RetrieveDataSet(tableSchema, tableName, out ds, out ex))
            {
                writer.Write(1);
                writer.Write(new ExceptionSerializer(ex).WriteXml());
            }
            else
            {
                writer.Write(0);
                FixDataSetBeforeSerialization(ds);

                MemoryStream schema = new MemoryStream(), data = new MemoryStream();
                ds.WriteXmlSchema(schema);
                ds.WriteXml(data);

                writer.Write((int)schema.Length);
                writer.Write(schema.ToArray());
                writer.Write((int)data.Length);
                writer.Write(data.ToArray());
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "RetrieveDataSet");
        }

        /// <summary>
        /// Builds an Atom feed by string concatenation. The first entry holds a GetDataSetUrl
        /// property with the literal "tmp". Then each table has one entry: an inline feed with one
        /// entry per column, followed by the table's own properties. Values are inserted exactly as
        /// the extracted objects hold them.
        /// </summary>
        internal static string GetODataSchema(DataExtractor extractor)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataProcessor", "GetODataSchema");

            List<ExtractedTable> tables = extractor.GetSchema();

            StringBuilder sb = new StringBuilder();
            sb.Append("<feed xml:base=\"#\" xmlns:d=\"#\" xmlns:m=\"#\" xmlns=\"http://www.w3.org/2005/Atom\">\r\n");
            sb.Append("  <entry>\r\n");
            sb.Append("    <content type=\"application/xml\">\r\n");
            sb.Append("      <m:properties>\r\n");
            sb.Append("        <d:GetDataSetUrl>tmp</d:GetDataSetUrl>\r\n");
            sb.Append("      </m:properties>\r\n");
            sb.Append("    </content>\r\n");
            sb.Append("  </entry>\r\n");
            foreach (ExtractedTable t in tables)
            {
                // Null parents are written as empty elements.
                string schemaName = t.ParentSchema ?? "";
                string name = t.ParentName ?? "";
                sb.Append("  <entry>\r\n");
                sb.Append("    <link type=\"application/atom+xml;type=feed\">\r\n");
                sb.Append("      <m:inline>\r\n");
                sb.Append("        <feed>\r\n");
                // Columns is never null for tables made by the ExtractedTable constructor, because
                // it starts as an empty list.
                foreach (ExtractedColumn c in t.Columns)
                {
                    sb.Append("          <entry>\r\n");
                    sb.Append("            <content type=\"application/xml\">\r\n");
                    sb.Append("              <m:properties>\r\n");
                    sb.Append("                <d:Name>" + c.Name + "</d:Name>\r\n");
                    sb.Append("                <d:DbType>" + c.DbType + "</d:DbType>\r\n");
                    sb.Append("                <d:SqlType>" + c.SqlType + "</d:SqlType>\r\n");
                    sb.Append("              </m:properties>\r\n");
                    sb.Append("            </content>\r\n");
                    sb.Append("          </entry>\r\n");
                }
                sb.Append("        </feed>\r\n");
                sb.Append("      </m:inline>\r\n");
                sb.Append("    </link>\r\n");

                sb.Append("    <content type=\"application/xml\">\r\n");
                sb.Append("      <m:properties>\r\n");
                sb.Append("        <d:Schema>" + t.Schema + "</d:Schema>\r\n");
                sb.Append("        <d:Name>" + t.Name + "</d:Name>\r\n");
                sb.Append("        <d:Type>" + t.Type + "</d:Type>\r\n");
                sb.Append("        <d:ParentSchema>" + schemaName + "</d:ParentSchema>\r\n");
                sb.Append("        <d:ParentName>" + name + "</d:ParentName>\r\n");
                sb.Append("      </m:properties>\r\n");
                sb.Append("    </content>\r\n");
                sb.Append("  </entry>\r\n");
            }
            sb.Append("</feed>\r\n");

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "GetODataSchema",
                LogCommand.AddVariableBaseDesc, "sb", sb, false);
            return sb.ToString();
        }

        /// <summary>
        /// Builds one feed entry per extracted constraint, each holding the primary and foreign
        /// schema, table and column. GetConstraints is called with null as its argument.
        /// </summary>
        internal static string GetODataConstraints(DataExtractor extractor)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataProcessor", "GetODataConstraints");

            List<ExtractedConstraint> constraints = extractor.GetConstraints(null);

            StringBuilder sb = new StringBuilder();
            sb.Append("<feed xml:base=\"#\" xmlns:d=\"#\" xmlns:m=\"#\" xmlns=\"http://www.w3.org/2005/Atom\">\r\n");
            foreach (ExtractedConstraint c in constraints)
            {
                sb.Append("  <entry>\r\n");
                sb.Append("    <content type=\"application/xml\">\r\n");
                sb.Append("      <m:properties>\r\n");
                sb.Append("        <d:PrimarySchema>" + c.PrimarySchema + "</d:PrimarySchema>\r\n");
                sb.Append("        <d:PrimaryTable>" + c.PrimaryTable + "</d:PrimaryTable>\r\n");
                sb.Append("        <d:PrimaryColumn>" + c.PrimaryColumn + "</d:PrimaryColumn>\r\n");
                sb.Append("        <d:ForeignSchema>" + c.ForeignSchema + "</d:ForeignSchema>\r\n");
                sb.Append("        <d:ForeignTable>" + c.ForeignTable + "</d:ForeignTable>\r\n");
                sb.Append("        <d:ForeignColumn>" + c.ForeignColumn + "</d:ForeignColumn>\r\n");
                sb.Append("      </m:properties>\r\n");
                sb.Append("    </content>\r\n");
                sb.Append("  </entry>\r\n");
            }
            sb.Append("</feed>\r\n");

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "GetODataConstraints",
                LogCommand.AddVariableBaseDesc, "sb", sb, false);
            return sb.ToString();
        }

        /// <summary>
        /// Wraps a single value in a one-entry feed, using nodeName as the element name. Example:
        /// nodeName "Result" and responseData "42" produce "&lt;d:Result&gt;42&lt;/d:Result&gt;"
        /// inside the properties.
        /// </summary>
        internal static string GetODataGenericResponse(string nodeName, string responseData)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataProcessor", "GetODataGenericResponse",
                LogCommand.AddStringValue, "nodeName", nodeName,
                LogCommand.AddStringValue, "responseData", responseData);

            StringBuilder sb = new StringBuilder();
            sb.Append("<feed xml:base=\"#\" xmlns:d=\"#\" xmlns:m=\"#\" xmlns=\"http://www.w3.org/2005/Atom\">\r\n");
            sb.Append("  <entry>\r\n");
            sb.Append("    <content type=\"application/xml\">\r\n");
            sb.Append("      <m:properties>\r\n");
            sb.AppendFormat("        <d:{0}>{1}</d:{0}>\r\n", nodeName, responseData);
            sb.Append("      </m:properties>\r\n");
            sb.Append("    </content>\r\n");
            sb.Append("  </entry>\r\n");
            sb.Append("</feed>\r\n");

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataProcessor", "GetODataGenericResponse");
            return sb.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Column metadata as sent in the schema feed. The parameterless constructor lets an instance
    /// be created empty and filled field by field.
    /// </summary>
    [Serializable]
    public class ExtractedColumn
    {
        public string Name;
        public string DbType;
        public string SqlType;

        public ExtractedColumn()
        {
        }

        public ExtractedColumn(Column sourceColumn)
        {
            Name = sourceColumn.Name;
            // DbType holds the column's NativeType, while SqlType holds the text of its SqlType
            // value.
            DbType = sourceColumn.NativeType;
            SqlType = sourceColumn.SqlType.ToString();
        }
    }

    /// <summary>
    /// Table metadata for the schema feed. GetODataSchema reads ParentSchema and ParentName and
    /// never reads Parent.
    /// </summary>
    [Serializable]
    public class ExtractedTable
    {
        public string ParentName;
        public string ParentSchema;
        public string Name;
        public string Schema;
        public string Type;
        [Obsolete("Use ParentSchema and ParentName instead")]
        public ExtractedTable Parent;
        public List<ExtractedColumn> Columns = new List<ExtractedColumn>();

        public ExtractedTable()
        {
        }

        /// <summary>
        /// Copies a table's identity and columns. A stored procedure is written as "SP", and any
        /// other type uses the enum's name. When RealColumns is null or empty, the empty list from
        /// the field initializer is kept.
        /// </summary>
        public ExtractedTable(Table sourceTable)
        {
            Name = sourceTable.Name;
            Schema = sourceTable.Schema;
            Type = sourceTable.Type == TableType.StoredProcedure ? "SP" : sourceTable.Type.ToString();
            if (sourceTable.RealColumns != null && sourceTable.RealColumns.Count > 0)
                Columns = sourceTable.RealColumns.AllValues.Cast<Column>().Select(col=>new ExtractedColumn(col)).ToList();
            ParentSchema = sourceTable.ParentSchema;
            ParentName = sourceTable.ParentName;
        }
    }

    [Serializable]
    public class ExtractedConstraint
    {
        public string PrimarySchema;
        public string PrimaryTable;
        public string PrimaryColumn;
        public string ForeignSchema;
        public string ForeignTable;
        public string ForeignColumn;

        public ExtractedConstraint()
        {
        }

        /// <summary>
        /// Copies both ends of a constraint from the columns' tables. For a driver that implements
        /// IDirectFusionDriver, only the two table names pass through StripAliases, while schemas
        /// and column names are kept as read.
        /// </summary>
        public ExtractedConstraint(Constraint constraint, Driver driver)
        {
            PrimarySchema = constraint.PrimaryColumn.Table.Schema;
            PrimaryTable = constraint.PrimaryColumn.Table.Name;
            PrimaryColumn = constraint.PrimaryColumn.Name;
            ForeignSchema = constraint.ForeignColumn.Table.Schema;
            ForeignTable = constraint.ForeignColumn.Table.Name;
            ForeignColumn = constraint.ForeignColumn.Name;
            if (driver is IDirectFusionDriver) {
                PrimaryTable = ((IDirectFusionDriver)driver).StripAliases(PrimaryTable);
                ForeignTable = ((IDirectFusionDriver)driver).StripAliases(ForeignTable);
            }
        }
    }

    /// <summary>
    /// Result of ParseDataExtractionCommand. The native SQL form sets only
    /// SerializedNativeSqlCommand. The BUILDREPORT form sets Method, UserName, UserTenantId and
    /// Report, plus ReportSet when the body names a report. Which other field matters follows from
    /// Method: IncludeParams for the first two, GrandTotalCommand for the third, FirstIgnored for
    /// the fourth.
    /// </summary>
    public class DataExtractionDescriptor
    {
        public Report Report;
        public ReportSet ReportSet;
        public GenerateCommandMethod Method;
        public bool IncludeParams;
        public bool GrandTotalCommand;
        public int FirstIgnored;
        public string UserName;
        public string UserTenantId;
        public string SerializedNativeSqlCommand;
    }
}
