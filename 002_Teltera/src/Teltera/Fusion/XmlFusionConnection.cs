/*
 * Parses the XML-like metadata that a remote service returns into table, column, constraint,
 * version, instance and database values for a FusionConnection. Each query calls the inherited
 * GetMetaData with a RequestType and scans the returned string array line by line. Tags are
 * matched against the trimmed, lowercased start of a line, so each element must sit on its own
 * line. Attribute values come from ExtractAttributeValue, a plain string search rather than an XML
 * parser. The three Refresh methods replace the inherited caches, and GetInstance and GetDatabase
 * keep a found name in a field for later calls.
 */
using System;
using System.Collections.Generic;
using Teltera.AdHoc.Database;
using Teltera.AdHoc;

namespace Teltera.Fusion
{
    [Serializable]
    public class XmlFusionConnection : FusionConnection
    {
        private static string ExtractAttributeValue(string node, string attributeName)
        {
            // When the attribute is missing, an empty string is returned. The match is
            // case-insensitive, and only a match preceded by whitespace counts, so a longer
            // attribute ending in the same text, such as "parentname" for "name", is skipped.
            string lowerNode = node.ToLower();
            string search = attributeName.ToLower() + "=\"";
            int matchIndex = lowerNode.IndexOf(search);
            while (matchIndex > 0 && !char.IsWhiteSpace(lowerNode[matchIndex - 1]))
            {
                matchIndex = lowerNode.IndexOf(search, matchIndex + 1);
            }
            if (matchIndex < 0)
            {
                return "";
            }
            int attributeStart = matchIndex + search.Length;
            // The lowercased copy is used only to find the match. The value is cut from the
            // original node, so its casing is kept. For example, with `<column name="Id"
            // dbtype="Int32">` and "name", the match is at 8, attributeStart is 14, the closing
            // quote is at 16, and "Id" is returned.
            int attributeEnd = node.IndexOf("\"", attributeStart);
            // An empty value such as name="" makes attributeStart equal attributeEnd, so it falls
            // through to the empty-string result.
            if (attributeStart > -1 && attributeStart < node.Length && attributeEnd > -1 && attributeEnd < node.Length && attributeStart < attributeEnd)
            {
                return node.Substring(attributeStart, attributeEnd - attributeStart);
            }
            else
            {
                return "";
            }
        }

        protected override void RefreshSchema(out String getDataSetUrl)
        {
            // The out parameter is assigned first, so callers get "" when the datasources line or
            // its getdataseturl attribute is missing.
            getDataSetUrl = "";

            Log.WriteToLog(LogCommand.AddMethodCallNote, "XmlFusionConnection", "RefreshSchema");

            // The cache is replaced before the fetch, so a failing GetMetaData leaves it empty
            // rather than stale.
            schemaCache = new List<FusionTable>();

            string[] metadata = GetMetaData(RequestType.Schema);

            int i = 0;
            // The trailing space in "<datasources " means only an opening tag that has attributes
            // is matched.
            while (i < metadata.Length && !metadata[i].Trim().ToLower().StartsWith("<datasources "))
            {
                i++;
            }

            if (i < metadata.Length && metadata[i].Trim().ToLower().Contains("getdataseturl"))
            {
                getDataSetUrl = ExtractAttributeValue(metadata[i], "getdataseturl");
                // Any query string is dropped: "svc/get?id=1" becomes "svc/get". A "?" at index 0
                // is left in place.
                int questionIndex = getDataSetUrl.IndexOf("?");
                if (questionIndex > 0)
                {
                    getDataSetUrl = getDataSetUrl.Substring(0, questionIndex);
                }
            }

            // If no datasources line was found, i is already metadata.Length, and the increment
            // ends the loop at once with no tables.
            for (i++; i < metadata.Length; i++)
            {
                if (metadata[i].Trim().ToLower() == "</datasources>")
                {
                    break;
                }

                if (metadata[i].Trim().ToLower().StartsWith("<datasource "))
                {
                    // The whitespace rule in ExtractAttributeValue keeps "name" from matching
                    // inside the later "parentname" attribute.
                    string datasourceName = ExtractAttributeValue(metadata[i], "name");
                    string datasourceSchema = ExtractAttributeValue(metadata[i], "schema");
                    string datasourceType = ExtractAttributeValue(metadata[i], "type");
                    string datasourceParentSchema = ExtractAttributeValue(metadata[i], "parentschema");
                    string datasourceParentName = ExtractAttributeValue(metadata[i], "parentname");
                    // Name, schema and type are required, while the two parent attributes may be
                    // empty. A datasource that is skipped here leaves its column lines to the
                    // outer loop, which ignores them.
                    if (string.IsNullOrEmpty(datasourceName)
                        || string.IsNullOrEmpty(datasourceSchema)
                        || string.IsNullOrEmpty(datasourceType))
                    {
                        continue;
                    }

                    FusionTable table = new FusionTable(datasourceSchema, datasourceType, datasourceName, datasourceParentSchema, datasourceParentName);

                    // The scan starts on the datasource line itself. It then advances one line at
                    // a time and stops on </datasource>. The outer for loop's increment then moves
                    // past that closing tag.
                    while (i < metadata.Length)
                    {
                        if (metadata[i].Trim().ToLower() == "</datasource>")
                        {
                            break;
                        }

                        i++;

                        if (metadata[i].Trim().ToLower().StartsWith("<column "))
                        {
                            string columnName = ExtractAttributeValue(metadata[i], "name");
                            string columnDbType = ExtractAttributeValue(metadata[i], "dbtype");
                            string columnSqlType = ExtractAttributeValue(metadata[i], "sqltype");
                            if (string.IsNullOrEmpty(columnName)
                                || string.IsNullOrEmpty(columnDbType)
                                || string.IsNullOrEmpty(columnSqlType))
                            {
                                // This continue returns to the while check, so a column line
                                // missing any of the three attributes is dropped and the scan goes
                                // on.
                                continue;
                            }

                            table.Columns.Add(new FusionColumn(columnDbType, columnSqlType, columnName));
                        }
                    }

                    // A table is added even when it has no valid columns.
                    schemaCache.Add(table);
                }
            }

            Log.WriteToLog(LogCommand.AddMethodExitNote, "XmlFusionConnection", "RefreshSchema");
        }

        /// <summary>
        /// The schema argument is only logged.
        /// </summary>
        protected override void RefreshConstraints(DatabaseSchema schema)
        {
            Log.WriteToLog(LogCommand.AddMethodCallNote, "XmlFusionConnection", "RefreshConstraints", LogCommand.AddVariableBaseDesc, "schema", schema, false);

            constraintCache = new List<FusionConstraint>();

            string[] metadata = GetMetaData(RequestType.Constraints);

            int i = 0;
            // The opening tag must be exactly "<constraints>", with no attributes.
            while (i < metadata.Length && metadata[i].Trim().ToLower() != "<constraints>")
            {
                i++;
            }

            for (i++; i < metadata.Length; i++)
            {
                if (metadata[i].Trim().ToLower() == "</constraints>")
                {
                    break;
                }

                if (metadata[i].Trim().ToLower().StartsWith("<constraint "))
                {
                    string primarySchema = ExtractAttributeValue(metadata[i], "primaryschema");
                    string primaryTable = ExtractAttributeValue(metadata[i], "primarytable");
                    string primaryColumn = ExtractAttributeValue(metadata[i], "primarycolumn");
                    string foreignSchema = ExtractAttributeValue(metadata[i], "foreignschema");
                    string foreignTable = ExtractAttributeValue(metadata[i], "foreigntable");
                    string foreignColumn = ExtractAttributeValue(metadata[i], "foreigncolumn");
                    // Unlike datasources, constraints are not filtered. Any missing attribute is
                    // stored as an empty string.
                    constraintCache.Add(new FusionConstraint(primarySchema, primaryTable, primaryColumn, foreignSchema, foreignTable, foreignColumn));
                }
            }

            Log.WriteToLog(LogCommand.AddMethodExitNote, "XmlFusionConnection", "RefreshConstraints");
        }

        protected override void RefreshVersion()
        {
            Log.WriteToLog(LogCommand.AddMethodCallNote, "XmlFusionConnection", "RefreshVersion");

            string currentVersionNumber = "";
            string[] relevantLines = GetMetaData(RequestType.Version);
            // Index 0 is skipped, so a version element on the first line is never read.
            for (int i = 1; i < relevantLines.Length; i++)
            {
                if (relevantLines[i].Trim().ToLower().StartsWith("<version "))
                {
                    currentVersionNumber = ExtractAttributeValue(relevantLines[i], "number");
                    break;
                }
            }

            // If no version line is found, the empty string reaches System.Version, whose
            // constructor throws an ArgumentException. A number such as "2.1.0" parses normally.
            versionCache = new System.Version(currentVersionNumber);

            Log.WriteToLog(LogCommand.AddMethodExitNote, "XmlFusionConnection", "RefreshVersion");
        }

        internal override string Test()
        {
            Log.WriteToLog(LogCommand.AddMethodCallNote, "XmlFusionConnection", "Test");
            string[] relevantLines = GetMetaData(RequestType.TestConnection);
            Log.WriteToLog(LogCommand.AddMethodExitNote, "XmlFusionConnection", "Test", LogCommand.AddArrayBaseDesc, "lines", relevantLines, true, true);

            // The service is expected to answer with one line, which is passed back to the caller
            // as-is. Any other line count yields this fixed message.
            if (relevantLines.Length != 1)
            {
                return "Unknown remote server response";
            }

            return relevantLines[0];
        }

        public override string GetInstance()
        {
            // Null means the name has not been fetched yet or was blank. A found name is returned
            // without another request.
            if (currentInstance != null)
            {
                return currentInstance;
            }

            Log.WriteToLog(LogCommand.AddMethodCallNote, "XmlFusionConnection", "GetInstance");

            string[] relevantLines = GetMetaData(RequestType.GetInstance);
            for (int i = 1; i < relevantLines.Length; i++)
            {
                if (relevantLines[i].Trim().ToLower().StartsWith("<instance "))
                {
                    currentInstance = ExtractAttributeValue(relevantLines[i], "name");
                    break;
                }
            }

            // A blank name is stored as null, so the next call asks the server again. The caller
            // still receives "".
            if (String.IsNullOrEmpty(currentInstance))
            {
                currentInstance = null;
            }

            return currentInstance ?? "";
        }

        public override string GetDatabase()
        {
            // Works the same as GetInstance: a non-null field returns at once, and a blank result
            // is kept as null so it is fetched again.
            if (currentDatabase != null)
            {
                return currentDatabase;
            }

            Log.WriteToLog(LogCommand.AddMethodCallNote, "XmlFusionConnection", "GetDatabase");

            string[] relevantLines = GetMetaData(RequestType.GetDatabase);
            for (int i = 1; i < relevantLines.Length; i++)
            {
                if (relevantLines[i].Trim().ToLower().StartsWith("<database "))
                {
                    currentDatabase = ExtractAttributeValue(relevantLines[i], "name");
                    break;
                }
            }

            if (String.IsNullOrEmpty(currentDatabase))
            {
                currentDatabase = null;
            }

            return currentDatabase ?? "";
        }

        internal override void InvalidateClientSideSchemaCache()
        {
            Log.WriteToLog(LogCommand.AddMethodCallNote, "XmlFusionConnection", "InvalidateClientSideSchemaCache");

            // Only the request matters here. The returned lines are discarded.
            GetMetaData(RequestType.InvalidateClientSideSchemaCache);

            Log.WriteToLog(LogCommand.AddMethodExitNote, "XmlFusionConnection", "InvalidateClientSideSchemaCache");
        }

        public XmlFusionConnection(string alias, string getSchemaUrl) : base(alias, getSchemaUrl, FusionConnectionType.OData)
        {
            Log.WriteToLog(LogCommand.AddMethodCallNote, "XmlFusionConnection", "XmlFusionConnection_con", LogCommand.AddStringValues, new string[] { "alias", alias, "getSchemaUrl", Utility.ConcealConnectionString(getSchemaUrl) });
            // The base constructor has already run when this check executes. A null or empty alias
            // throws, so this connection type always needs a named alias.
            if (String.IsNullOrEmpty(alias))
            {
                throw new Exception("Xml connection cannot be default");
            }
        }
    }
}
