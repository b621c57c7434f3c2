/*
 * Fetches metadata from a remote server over OData and turns it into connection facts and cached
 * schema objects. GetMetaData returns the reply as an array of text lines, and every parser here
 * scans them by trimmed, case-insensitive line prefixes rather than with an XML parser, so each
 * element and its closing tag must sit on one line. The simple queries (test, four-node flag,
 * version, instance, database) go through GetGenericResponseValue. RefreshSchema and
 * RefreshConstraints first write environment data into a request stream, then rebuild schemaCache
 * and constraintCache from the reply's entries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;

namespace Teltera.Fusion
{
    /// <summary>
    /// Holds one column's values while the nested column entries of a table are read; fields
    /// missing from the reply stay null and are passed on that way to FusionColumn.
    /// </summary>
    public class Col
    {
        public string ColName;
        public string ColDbType;
        public string ColSqlType;
    }

    [Serializable]
    public class ODataFusionConnection : FusionConnection
    {
        /// <summary>
        /// Passes the server's value through only when it is exactly "OK", case-sensitive; any
        /// other value, or no TestConnection property at all (null), gives the fixed message.
        /// </summary>
        public override string Test()
        {
            string result = GetGenericResponseValue("TestConnection", GetMetaData(RequestType.ConnectionTest, RequestFormat.OData, null));
            return result != "OK" ? "Unknown remote server response" : result;
        }

        /// <summary>
        /// Returns the text between &lt;d:nodeName&gt; and &lt;/d:nodeName&gt; found inside any
        /// entry's m:properties block of the first feed, or null if the reply has no feed line or
        /// no such property. Matching is case-insensitive, but the returned text keeps its original
        /// case. Example: nodeName "Version" and the line "&lt;d:Version&gt;2.1&lt;/d:Version&gt;"
        /// give searchValue "&lt;d:version&gt;" (11 chars), startIndex 0 and closing tag at 14, so
        /// Substring(11, 3) yields "2.1".
        /// </summary>
        private static string GetGenericResponseValue(string nodeName, string[] response)
        {
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodCallNote, "ODataFusionConnection", "GetGenericResponseValue",
                LogCommand.AddStringValue, "nodeName", nodeName);

            string result = null;
            int i = 0;

            // Stops on the feed line itself; the outer loop advances before reading, so that line
            // is not scanned again.
            while (i < response.Length && !response[i].Trim().ToLower().StartsWith("<feed"))
                i++;

            string searchValue = string.Format("<d:{0}>", nodeName.ToLower());
            while (i + 1 < response.Length)
            {
                // The index is advanced before being read, so a reply that ends without "</feed",
                // "</entry" or "</m:properties" simply ends the scan at the last line.
                i++;
                if (response[i].Trim().ToLower().StartsWith("</feed"))
                    break;

                if (response[i].Trim().ToLower().StartsWith("<entry"))
                {
                    while (i + 1 < response.Length)
                    {
                        i++;
                        var trimmedNode = response[i].Trim().ToLower();
                        if (trimmedNode.StartsWith("</entry"))
                            break;

                        if (trimmedNode.StartsWith("<m:properties"))
                        {
                            while (i + 1 < response.Length)
                            {
                                i++;
                                var trimmed = response[i].Trim();
                                var trimmedLower = trimmed.ToLowerInvariant();
                                if (trimmedLower.StartsWith("</m:properties"))
                                    break;
                                
                                var startIndex = trimmedLower.IndexOf(searchValue, StringComparison.Ordinal);
                                // The result is overwritten on every match and scanning continues
                                // through later entries, so the last occurrence in the feed wins.
                                // The closing tag must be on the same line for the length to work
                                // out.
                                if (startIndex >= 0)
                                    result =
                                        trimmed.Substring(startIndex + searchValue.Length,
                                                          trimmedLower.IndexOf(string.Format("</d:{0}>", 
                                                                                nodeName.ToLower()), 
                                                                                StringComparison.Ordinal) - startIndex - searchValue.Length);
                            }

                        }
                    }

                }
            }

            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "ODataFusionConnection", "GetGenericResponseValue",
                LogCommand.AddStringValue, "result", result);

            return result;

        }

        
        /// <summary>
        /// useFourNodesNotation is a three-state cache: 0 means not yet known, 1 true and -1 false.
        /// The server is asked only while it is 0. A missing or non-boolean reply leaves it at 0,
        /// so the getter returns false and asks again on the next read.
        /// </summary>
        internal override bool UseFourNodesNotation
        {
            get
            {
                bool use;
                if (useFourNodesNotation == 0 && bool.TryParse(
                     GetGenericResponseValue("UseFourNodesNotation", GetMetaData(RequestType.UseFourNodesNotation, RequestFormat.OData, null)), out use))
                {
                    useFourNodesNotation = use ? 1 : -1;
                }
                return useFourNodesNotation > 0;
            }
        }



        /// <summary>
        /// getDataSetUrl is always set to an empty string here. The reply is a feed in which each
        /// top-level entry is a table. The entry's m:properties block gives the table's fields, and
        /// an m:inline block holds a nested feed whose entries are its columns.
        /// </summary>
        protected override void RefreshSchema(out string getDataSetUrl)
        {
            getDataSetUrl = "";
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodCallNote, "ODataFusionConnection", "RefreshSchema");

            // The cache is replaced before the request, so if GetMetaData throws, the old schema
            // is already gone and the cache stays empty.
            schemaCache = new List<FusionTable>();

            string[] metadata;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);
                    // The request is sent inside both using blocks, while the stream holding the
                    // written environment data is still open.
                    metadata = GetMetaData(RequestType.Schema, RequestFormat.OData, ms);
                }
            }

            int i;
            for (i = 0; i < metadata.Length; i++)
            {
                var item = metadata[i];
                if (item.Trim().ToLower().StartsWith("<feed"))
                    break;
            }

            while (i + 1 < metadata.Length)
            {
                i++;
                if (metadata[i].Trim().ToLower().StartsWith("</feed"))
                    break;

                if (!metadata[i].Trim().ToLower().StartsWith("<entry")) continue;

                // These are reset for each entry; any table field the entry does not supply stays
                // "" rather than null.
                string parentSchema = "";
                string parentName = "";

                string tableSchema = "";
                string tableName = "";
                string tableType = "";

                var columns = new List<Col>();
                while (i + 1 < metadata.Length)
                {
                    i++;
                    var entryItemTrimmedLower = metadata[i].Trim().ToLower();
                    if (entryItemTrimmedLower.StartsWith("</entry"))
                        break;

                    // Lines such as links and titles are skipped, so only inline and properties
                    // blocks are parsed.
                    if (!entryItemTrimmedLower.StartsWith("<m:inline") &&
                        !entryItemTrimmedLower.StartsWith("<m:properties") &&
                        !entryItemTrimmedLower.StartsWith("</entry"))
                        continue;

                    if (entryItemTrimmedLower.StartsWith("<m:inline"))
                    {
                        // Moves to the nested feed so that its own "</feed" ends the inner loop,
                        // not the outer table loop.
                        while (i < metadata.Length && !metadata[i].Trim().ToLower().StartsWith("<feed"))
                            i++;
                        while (i + 1 < metadata.Length)
                        {
                            i++;
                            if (metadata[i].Trim().ToLower().StartsWith("</feed"))
                                break;

                            if (!metadata[i].Trim().ToLower().StartsWith("<entry")) continue;

                            // Skips the column entry's header lines. The entry's closing lines
                            // after its properties are passed over by the continue above.
                            while (i < metadata.Length &&
                                   !metadata[i].Trim().ToLower().StartsWith("<m:properties"))
                                i++;

                            Col col = new Col();
                            while (i + 1 < metadata.Length)
                            {
                                i++;
                                if (metadata[i].Trim().ToLower().StartsWith("</m:properties"))
                                    break;

                                // Each length subtracts the open and close tag lengths, such as 8
                                // + 9 = 17 for Name. Example: "<d:Name>Id</d:Name>" is 19 chars,
                                // so Substring(8, 2) gives "Id". A self-closing null element such
                                // as "<d:Name m:null=...>" does not match the prefix and is
                                // ignored.
                                if (metadata[i].Trim().ToLower().StartsWith("<d:name>"))
                                    col.ColName = metadata[i].Trim().Substring(8, metadata[i].Trim().Length - 17);
                                else if (metadata[i].Trim().ToLower().StartsWith("<d:dbtype>"))
                                    col.ColDbType = metadata[i].Trim().Substring(10, metadata[i].Trim().Length - 21);
                                else if (metadata[i].Trim().ToLower().StartsWith("<d:sqltype>"))
                                    col.ColSqlType = metadata[i].Trim().Substring(11, metadata[i].Trim().Length - 23);
                            }
                            // A Col is added for every nested entry, even one without any
                            // recognised properties.
                            columns.Add(col);
                        }
                    }
                    else if (entryItemTrimmedLower.StartsWith("<m:properties"))
                    {
                        while (i + 1 < metadata.Length)
                        {
                            i++;
                            if (metadata[i].Trim().ToLower().StartsWith("</m:properties"))
                                break;

                            // Tag lengths: Type 8 + 9 = 17, Schema 10 + 11 = 21, ParentSchema 16 +
                            // 17 = 33, ParentName 14 + 15 = 29.
                            if (metadata[i].Trim().ToLower().StartsWith("<d:name>"))
                                tableName = metadata[i].Trim().Substring(8, metadata[i].Trim().Length - 17);
                            else if (metadata[i].Trim().ToLower().StartsWith("<d:type>"))
                                tableType = metadata[i].Trim().Substring(8, metadata[i].Trim().Length - 17);
                            else if (metadata[i].Trim().ToLower().StartsWith("<d:schema>"))
                                tableSchema = metadata[i].Trim().Substring(10, metadata[i].Trim().Length - 21);
                            else if (metadata[i].Trim().ToLower().StartsWith("<d:parentschema>"))
                                parentSchema = metadata[i].Trim().Substring(16, metadata[i].Trim().Length - 33);
                            else if (metadata[i].Trim().ToLower().StartsWith("<d:parentname>"))
                                parentName = metadata[i].Trim().Substring(14, metadata[i].Trim().Length - 29);
                        }
                    }
                }
                // An entry without a table name is dropped together with any columns read for it.
                if (string.IsNullOrEmpty(tableName))
                    continue;

                FusionTable t = new FusionTable(tableSchema, tableType, tableName, parentSchema, parentName);

                foreach (Col col in columns)
                {
                    t.Columns.Add(new FusionColumn(col.ColDbType, col.ColSqlType, col.ColName));
                }

                schemaCache.Add(t);
            }

            // Runs only after schemaCache holds the complete new list.
            InvalidateTablesDict();
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "ODataFusionConnection", "RefreshSchema");

            
        }

        /// <summary>
        /// Uses the same request pattern as RefreshSchema. Each entry of the reply becomes one
        /// constraint that pairs a primary column with a foreign column.
        /// </summary>
        protected override void RefreshConstraints(DatabaseSchema schema)
        {
            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodCallNote, "ODataFusionConnection", "RefreshConstraints");
            constraintCache = new List<FusionConstraint>();

            string[] metadata;
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    WriteEnvironmentData(bw);
                    metadata = GetMetaData(RequestType.Constraints, RequestFormat.OData, ms);
                }
            }

            int i;
            for (i = 0; i < metadata.Length; i++)
            {
                var item = metadata[i];
                if (item.Trim().ToLower().StartsWith("<feed"))
                    break;
            }

            while (i + 1 < metadata.Length)
            {
                i++;
                if (metadata[i].Trim().ToLower().StartsWith("</feed"))
                    break;

                if (!metadata[i].Trim().ToLower().StartsWith("<entry"))
                    continue;

                // Reset for each entry, so a field the entry lacks stays "".
                string primarySchema = "";
                string primaryTable = "";
                string primaryColumn = "";
                string foreignSchema = "";
                string foreignTable = "";
                string foreignColumn = "";

                while (i + 1 < metadata.Length)
                {
                    i++;
                    var entryTrimmedLower = metadata[i].Trim().ToLower();
                    if (entryTrimmedLower.StartsWith("</entry"))
                        break;

                    if (!entryTrimmedLower.StartsWith("<m:properties")) continue;
                    
                    while (i + 1 < metadata.Length)
                    {
                        i++;
                        if (metadata[i].Trim().ToLower().StartsWith("</m:properties"))
                            break;

                        // Tag lengths: PrimarySchema and PrimaryColumn 17 + 18 = 35, PrimaryTable
                        // 16 + 17 = 33; the foreign tags have the same lengths.
                        if (metadata[i].Trim().ToLower().StartsWith("<d:primaryschema>"))
                            primarySchema = metadata[i].Trim().Substring(17, metadata[i].Trim().Length - 35);
                        else if (metadata[i].Trim().ToLower().StartsWith("<d:primarytable>"))
                            primaryTable = metadata[i].Trim().Substring(16, metadata[i].Trim().Length - 33);
                        else if (metadata[i].Trim().ToLower().StartsWith("<d:primarycolumn>"))
                            primaryColumn = metadata[i].Trim().Substring(17, metadata[i].Trim().Length - 35);
                        else if (metadata[i].Trim().ToLower().StartsWith("<d:foreignschema>"))
                            foreignSchema = metadata[i].Trim().Substring(17, metadata[i].Trim().Length - 35);
                        else if (metadata[i].Trim().ToLower().StartsWith("<d:foreigntable>"))
                            foreignTable = metadata[i].Trim().Substring(16, metadata[i].Trim().Length - 33);
                        else if (metadata[i].Trim().ToLower().StartsWith("<d:foreigncolumn>"))
                            foreignColumn = metadata[i].Trim().Substring(17, metadata[i].Trim().Length - 35);
                    }
                }

                // Unlike tables, every entry is added, even one whose fields all stayed empty.
                constraintCache.Add(new FusionConstraint(primarySchema, primaryTable, primaryColumn, 
                    foreignSchema, foreignTable, foreignColumn));
            }

            Log.WriteToLog(LogArea.DatabaseSchema, LogCommand.AddMethodExitNote, "ODataFusionConnection", "RefreshConstraints");
           
        }

        protected override void RefreshVersion()
        {       
            // A missing Version value becomes "", which the Version constructor rejects with an
            // ArgumentException, so versionCache is not assigned.
            versionCache = new Version(GetGenericResponseValue("Version", GetMetaData(RequestType.Version, RequestFormat.OData, null)) ?? "");
        }
        
        public override string GetInstance()
        {
            // A non-null cached value is returned without a request. An empty reply is stored as
            // null, so the server is asked again on the next call, while callers still get ""
            // rather than null.
            if (currentInstance != null)
                return currentInstance;
            currentInstance = GetGenericResponseValue("Instance", GetMetaData(RequestType.Instance, RequestFormat.OData, null));
            if (string.IsNullOrEmpty(currentInstance))
                currentInstance = null;
            return currentInstance ?? "";
        }

        public override string GetDatabase()
        {
            // Caches the same way as GetInstance: an empty or missing reply is stored as null so
            // the next call asks again, and callers receive "".
            if (currentDatabase != null)
                return currentDatabase;
            currentDatabase = GetGenericResponseValue("Database", GetMetaData(RequestType.Database, RequestFormat.OData, null));
            if (string.IsNullOrEmpty(currentDatabase))
                currentDatabase = null;
            return currentDatabase ?? "";
        }

        public ODataFusionConnection(string alias, string getSchemaUrl)
            : base(alias, getSchemaUrl, FusionConnectionType.OData)
        {
            // The schema URL is logged only through Utility.ConcealString. This logging and the
            // base constructor both run before the alias check.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "ODataFusionConnection", "ODataFusionConnection_con",
                              LogCommand.AddStringValues, new string[] { "alias", alias, "getSchemaUrl", Utility.ConcealString(getSchemaUrl) });

            // An OData connection needs a non-empty alias, so a null or empty alias throws after
            // base construction.
            if (string.IsNullOrEmpty(alias))
                throw new Exception("OData connection cannot be default");
        }

    }
}
