/*
 * Answers remote requests whose `command` parameter has the form `get_<format>_<type>`. A base64
 * request body is decoded into a binary reader. For many commands, the environment data read first
 * (visible tables, extended functions, tenant) is applied to the extractor and to `AdHocSettings`.
 * A per-command handler then writes a status flag and payload into a `BinaryWriter` over a
 * `MemoryStream`. `ProcessRequest` sends those bytes as UTF-8 XML for OData or as base64 text for
 * Base64. Each handler reads its arguments from the same reader in sequence, so
 * `ReadAndApplyEnvironmentData` must run before any handler that expects the body to start with
 * environment data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using AdHoc.Exceptions;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;

namespace Teltera.Fusion
{
    public static class FusionEndPoint
    {
        /// <summary>
        /// Decodes the whole request body, which must be base64 text, into an in-memory
        /// `BinaryReader`. Invalid base64 throws a `FormatException`, and nothing here catches it.
        /// The caller owns the returned reader and its `MemoryStream`. Each request path calls this
        /// at most once.
        /// </summary>
        private static BinaryReader GetRequestDataReader(HttpRequest request)
        {
            // Rewinds the input stream so the full body is read even if earlier code in the
            // pipeline already consumed it.
            request.InputStream.Position = 0;
            
            // Disposing this `StreamReader` also closes `request.InputStream`. The decoded bytes
            // live on in the `MemoryStream`, so the returned reader stays usable.
            using (var sr = new StreamReader(request.InputStream))
            {
                var ms = new MemoryStream(Convert.FromBase64String(sr.ReadToEnd()));
                return new BinaryReader(ms);    
            }
            
        }

        /// <summary>
        /// Returns an empty string on success, otherwise a message saying which part failed. Both
        /// out values start as `Unknown` so every early return leaves them set. Example: `"
        /// Get_Base64_DataSet"` is trimmed and lowered to `get_base64_dataset` and split into
        /// `get`, `base64`, `dataset`. Case-insensitive `Enum.TryParse` then yields
        /// `RequestFormat.Base64` and `RequestType.DataSet`.
        /// </summary>
        private static string ParseCommand(NameValueCollection reqParams, out RequestType rType, out RequestFormat rFormat)
        {
            var cmdAsString = reqParams["command"];
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionEndPoint", "ParseCommand", LogCommand.AddStringValue, "cmdParam", cmdAsString);
            rFormat = RequestFormat.Unknown;
            rType = RequestType.Unknown;
            if(string.IsNullOrEmpty(cmdAsString))
                return "Command is empty";
            
            // `RemoveEmptyEntries` makes `get__odata_schema` still split into three parts, while
            // `get_odata` gives two and is rejected.
            var parsed = cmdAsString.Trim().ToLowerInvariant().Split(new[]{'_'}, StringSplitOptions.RemoveEmptyEntries);
            if(parsed.Length != 3)
                return "Unexpected number of nodes in command parameter";

            if(parsed[0] != "get")
                return "Unknown action prefix";

            // `Enum.TryParse` also accepts numeric text, so a part such as `1` maps to whatever
            // member has that value.
            if(!Enum.TryParse(parsed[1], true, out rFormat))
                return "Unknown data format requested";

            if (!Enum.TryParse(parsed[2], true, out rType))
                return "Unknown command";

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionEndPoint", "ParseCommand");
            return "";
        }

        /// <summary>
        /// Reads the leading environment block of a request body in this order: an Int32 table
        /// count, that many length-prefixed strings, an Int32 extension count, that many strings,
        /// then a tenant string. A negative count makes the array allocation throw.
        /// </summary>
        private static void ReadAndApplyEnvironmentData(BinaryReader br, DataExtractor extractor)
        {
            var tablesCount = br.ReadInt32();
            var tables = new string[tablesCount];
            for (var i = 0; i < tablesCount; i++)
            {
                tables[i] = br.ReadString();
            }
            // The same table list goes to the extractor and to `AdHocSettings.VisibleDataSources`,
            // so both see identical visible data sources for the rest of the request.
            extractor.SetVisibleTables(tables);
            AdHocSettings.VisibleDataSources = tables;

            var extensionsCount = br.ReadInt32();
            var extensions = new string[extensionsCount];
            for (var i = 0; i < extensionsCount; i++)
            {
                extensions[i] = br.ReadString();
            }
            AdHocSettings.ExtendedFunctions = extensions;

            var tenantId = br.ReadString();
            // The client sends the text `NULL` wrapped in bell characters to mean no tenant. Any
            // other value, including an empty string, is stored as given.
            if(tenantId == "\a" + "NULL" + "\a")
                tenantId = null;
            AdHocSettings.CurrentUserTenantId = tenantId;

        }

        /// <summary>
        /// The response frame is an Int32 flag. On error, 1 is followed by the exception serialized
        /// as an XML string. On success, 0 is followed by an Int32 count and that many serialized
        /// stored procedures.
        /// </summary>
        private static void GetAllStoredProcedures( DataExtractor extractor, BinaryWriter output )
        {
            Exception ex;
            var sp = extractor.GetAllStoredProcedures(out ex);
            if (ex != null)
            {
                output.Write(1);
                output.Write(new ExceptionSerializer(ex).WriteXml());
                return;
            }
            output.Write(0);
            output.Write(sp.Length);
            foreach (var storedProcedure in sp)
            {
                // The identity lambda passes each procedure name through unchanged to the
                // serializer.
                FusionUtility.SerializeStoredProcedure(output, storedProcedure, name => name);
            }
        }

        /// <summary>
        /// Reads one string, the procedure identifier, from the body. It then writes the same
        /// flag/count/items frame as `GetAllStoredProcedures`, with parameters as items.
        /// </summary>
        private static void GetSpParams(BinaryReader requestDataReader, DataExtractor extractor, BinaryWriter output )
        {
            Exception ex;
            var sp = extractor.GetParams(requestDataReader.ReadString(), out ex);
            if (ex != null)
            {
                output.Write(1);
                output.Write(new ExceptionSerializer(ex).WriteXml());
                return;
            }
            output.Write(0);
            output.Write(sp.Length);
            foreach (var param in sp)
            {
                FusionUtility.SerializeSpParam(output, param);
            }
        }

        /// <summary>
        /// Same frame as `GetSpParams`, but lists the result columns of the procedure named by the
        /// next string in the body.
        /// </summary>
        private static void GetSpColumns(BinaryReader requestDataReader, DataExtractor extractor, BinaryWriter output)
        {
            Exception ex;
            var sp = extractor.GetColumns(requestDataReader.ReadString(), out ex);
            if (ex != null)
            {
                output.Write(1);
                output.Write(new ExceptionSerializer(ex).WriteXml());
                return;
            }
            output.Write(0);
            output.Write(sp.Length);
            foreach (var column in sp)
            {
                FusionUtility.SerializeColumn(output, column);
            }
        }

        /// <summary>
        /// The request layout is an Int32 schema count, then for each schema its name, an Int32
        /// table count and the table names. Example: count 1, `dbo`, 2, `A`, `B` builds the map
        /// `dbo` → [`A`, `B`]. A repeated schema name makes `Dictionary.Add` throw
        /// `ArgumentException`, which is not caught here.
        /// </summary>
        private static void GetMinMaxDate(BinaryReader requestDataReader, DataExtractor extractor, BinaryWriter output)
        {
            IDictionary<string, IList<string>> schemaTablesMap = new Dictionary<string, IList<string>>();
            var count = requestDataReader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var currentSchema = requestDataReader.ReadString();
                var arraySize = requestDataReader.ReadInt32();
                IList<string> tables = new List<string>();
                for (var j = 0; j < arraySize; j++)
                {
                    tables.Add(requestDataReader.ReadString());
                }
                schemaTablesMap.Add(currentSchema, tables);
            }

            DateTime min, max;
            Exception ex;
            var dataLoaded = extractor.GetMinMax(schemaTablesMap, out min, out max, out ex);
            // Success is decided by the returned bool rather than by `ex`, unlike the other
            // handlers.
            if (!dataLoaded)
            {
                output.Write(1);
                output.Write(new ExceptionSerializer(ex).WriteXml());
                return;
            }
            output.Write(0);
            // Both dates go out as Int64 tick counts, so the client rebuilds them with the
            // `DateTime(long)` constructor.
            output.Write(min.Ticks);
            output.Write(max.Ticks);
        }

        /// <summary>
        /// After the 0 flag and count, each function parameter is written as four fields:
        /// Int32-or-native `Id`, `Name`, the SQL data type's name, and `"1"` or `"0"` for
        /// `IsOutput`.
        /// </summary>
        private static void GetFunctionMetadata(BinaryReader requestDataReader, DataExtractor extractor, BinaryWriter output)
        {
            var requestDataAsString = requestDataReader.ReadString();
            bool retVal;
            Exception ecx;
            var funcParams = extractor.GetFunctionMetadata(requestDataAsString, out retVal, out ecx);
            if (ecx != null)
            {
                output.Write(1);
                output.Write(new ExceptionSerializer(ecx).WriteXml());
                return;
            }
            output.Write(0);
            output.Write(funcParams.Length);

            foreach (var funcParam in funcParams)
            {
                output.Write(funcParam.Id);
                output.Write(funcParam.Name);
                output.Write(funcParam.SqlDataType.ToString());
                output.Write(funcParam.IsOutput ? "1" : "0");
            }
        }

        /// <summary>
        /// On success writes 0, then the schema string and the name string resolved from the
        /// identifier read from the body.
        /// </summary>
        private static void GetFunctionSchemaAndName(BinaryReader requestDataReader, DataExtractor extractor, BinaryWriter output)
        {
            var requestDataAsString = requestDataReader.ReadString();
            string schem, name;
            Exception ecx;
            extractor.GetFunctionSchemaAndName(requestDataAsString, out schem, out name, out ecx);
            if (ecx != null)
            {
                output.Write(1);
                output.Write(new ExceptionSerializer(ecx).WriteXml());
                return;
            }
            output.Write(0);
            output.Write(schem);
            output.Write(name);
        }

        /// <summary>
        /// A failure while reading the SQL text, such as an `EndOfStreamException` on a short body,
        /// is turned into an error frame instead of escaping. An empty SQL string is also reported
        /// as an error.
        /// </summary>
        private static void GetDataSet(BinaryReader requestDataReader, DataExtractor extractor, BinaryWriter output)
        {
            Exception ex = null;
            string sql = null;
            try
            {
                sql = requestDataReader.ReadString();
            }
            catch (Exception e)
            {
                ex = e;
            }
            if (ex == null && string.IsNullOrEmpty(sql))
                ex = new Exception("CommandText is empty without errors");
            
            if (ex != null)
            {
                output.Write(1);
                output.Write(new ExceptionSerializer(ex).WriteXml());
                return;
            }
            
            // On success `DataProcessor.GetDataSet` writes the whole frame itself, including its
            // own status flag.
            DataProcessor.GetDataSet(extractor, sql, output);
        }

        /// <summary>
        /// Reads the schema name and then the table name. A read failure or either value being
        /// empty produces an error frame, and only then does `RetrieveDataSet` write the result.
        /// </summary>
        private static void GetRawDataSet(BinaryReader requestDataReader, DataExtractor extractor, BinaryWriter output)
        {
            Exception ex = null;
            string schemaName = "", tableName = "";
            try
            {
                schemaName = requestDataReader.ReadString();
                tableName = requestDataReader.ReadString();
            }
            catch (Exception e)
            {
                ex = e;
            }
            if (ex == null)
                if (string.IsNullOrEmpty(schemaName) || string.IsNullOrEmpty(tableName))
                    ex = new Exception("TableSchema or TableName is empty without errors");

            if (ex != null)
            {
                output.Write(1);
                output.Write(new ExceptionSerializer(ex).WriteXml());
                return;
            }

            DataProcessor.RetrieveDataSet(extractor, schemaName, tableName, output);
        }

        /// <summary>
        /// Entry point for one request. It parses the command, prepares the driver, builds the
        /// whole reply in memory, then writes it to the response in one call.
        /// </summary>
        public static void ProcessRequest(HttpRequest request, HttpResponse response, DataExtractor extractor)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionEndPoint", "ProcessRequest");
            // Buffering plus `Clear` ensure nothing reaches the client before the final
            // `BinaryWrite`, and that earlier output is discarded.
            response.BufferOutput = true;
            response.ContentType = "application/octet-stream";
            response.Clear();

            RequestType rq;
            RequestFormat rqFormat;
            var cmdError = ParseCommand(request.Params, out rq, out rqFormat);
            // A parse message or an `Unknown` type or format is treated as failure. This is needed
            // because a failed `TryParse` resets its out value to the enum default.
            if(!string.IsNullOrEmpty(cmdError) || rq == RequestType.Unknown || rqFormat == RequestFormat.Unknown)
            {
                Log.WriteError("Failed to parse command from fusion remote connection.", null);
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionEndPoint", "ProcessRequest");
                response.Flush();
                // In the classic ASP.NET pipeline `HttpResponse.End` raises
                // `ThreadAbortException`, so the code below is not reached after a failed parse.
                response.End();
            }
            // For an MSSQL driver, four-part name notation is switched on before any handler
            // builds SQL or metadata.
            var isFourNodesRequest = extractor.UnderlyingOrContextDriver as MSSQLDriver;
            if (isFourNodesRequest != null)
                isFourNodesRequest.EnableFourNodesNotation();

            // Stays empty when the format is neither OData nor Base64, giving an empty response
            // body.
            byte[] output = new byte[]{};
                                   
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms))
                {
                    // OData replies are an XML declaration plus CRLF followed by the fragment from
                    // `DataProcessor`. Only `Schema` and `Constraints` read the request body, and
                    // they read only its environment block.
                    if (rqFormat == RequestFormat.OData)
                    {
                        var odataResult = new StringBuilder(@"<?xml version=""1.0"" encoding=""utf-8"" ?>" + "\r\n");
                        switch (rq)
                        {
                            case RequestType.Schema:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    ReadAndApplyEnvironmentData(br, extractor);
                                    odataResult.Append(DataProcessor.GetODataSchema(extractor));
                                }
                                break;
                            }
                            case RequestType.Constraints:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    ReadAndApplyEnvironmentData(br, extractor);
                                    odataResult.Append(DataProcessor.GetODataConstraints(extractor));
                                }
                                break;
                            }
                            case RequestType.Version:
                            {
                                odataResult.Append(DataProcessor.GetODataGenericResponse("Version", extractor.GetVersion()));
                                break;
                            }
                            case RequestType.Instance:
                            {
                                odataResult.Append(DataProcessor.GetODataGenericResponse("Instance", extractor.GetInstance()));
                                break;
                            }
                            case RequestType.UseFourNodesNotation:
                            {
                                odataResult.Append(DataProcessor.GetODataGenericResponse("UseFourNodesNotation", extractor.UseFourNodesNotation.ToString()));
                                break;
                            }
                            case RequestType.Database:
                            {
                                odataResult.Append(DataProcessor.GetODataGenericResponse("Database", extractor.GetDatabase()));
                                break;
                            }
                            case RequestType.ConnectionTest:
                            {
                                odataResult.Append(DataProcessor.GetODataGenericResponse("TestConnection", extractor.TestConnection()));
                                break;
                            }
                            default:
                            {
                                // Unknown types drop the XML declaration and return plain text
                                // instead of XML.
                                odataResult.Clear();
                                odataResult.Append("Unknown command for OData format");
                                break;
                            }
                        }
                        
                        // Writing a byte array through `BinaryWriter` adds no length prefix, so
                        // the stream holds exactly the UTF-8 text.
                        bw.Write(Encoding.UTF8.GetBytes(odataResult.ToString()));
                        output = ms.ToArray();
                    }
                    else if (rqFormat == RequestFormat.Base64)
                    {
                        // Type names not listed here write nothing, so the reply becomes an empty
                        // base64 string. `MinMaxDate`, `FunctionMetadata`, `FunctionSchemaAndName`
                        // and `RawDataSet` read no environment block, so their bodies start
                        // directly with their own arguments.
                        switch (rq)
                        {
                            case RequestType.MinMaxDate:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    GetMinMaxDate(br, extractor, bw);
                                }
                                break;
                            }
                            case RequestType.FunctionMetadata:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    GetFunctionMetadata(br, extractor, bw);
                                }
                                break;
                            }
                            case RequestType.FunctionSchemaAndName:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    GetFunctionSchemaAndName(br, extractor, bw);
                                }
                                break;
                            }
                            case RequestType.RealSql:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    ReadAndApplyEnvironmentData(br, extractor);
                                    // After the environment block, the next string in the body is
                                    // the query text handed to `GetRealSql`.
                                    DataProcessor.GetRealSql(extractor, br.ReadString(), bw);
                                }
                                break;
                            }
                            case RequestType.DataSet:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    ReadAndApplyEnvironmentData(br, extractor);
                                    GetDataSet(br, extractor, bw);
                                }
                                break;
                            }
                            case RequestType.RawDataSet:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    GetRawDataSet(br, extractor, bw);
                                }
                                break;
                            }
                            case RequestType.AllStoredProcedures:
                            {
                                using (var br = GetRequestDataReader(request))
                                {
                                    ReadAndApplyEnvironmentData(br, extractor);
                                    GetAllStoredProcedures(extractor, bw);
                                }
                                break;
                            }
                            case RequestType.SpParams:
                                {
                                    using (var br = GetRequestDataReader(request))
                                    {
                                        ReadAndApplyEnvironmentData(br, extractor);
                                        GetSpParams(br, extractor, bw);
                                    }
                                    break;
                                }
                            case RequestType.SpColumns:
                                {
                                    using (var br = GetRequestDataReader(request))
                                    {
                                        ReadAndApplyEnvironmentData(br, extractor);
                                        GetSpColumns(br, extractor, bw);
                                    }
                                    break;
                                }
                            case RequestType.InvalidateClientSideCache:
                                {
                                    using (var br = GetRequestDataReader(request))
                                    {
                                        ReadAndApplyEnvironmentData(br, extractor);
                                        extractor.InvalidateClientSideSchemaCache();
                                        // Cache invalidation replies with only the 0 status flag
                                        // and no payload.
                                        bw.Write(0);
                                    }
                                    break;
                                }
                            case RequestType.InvalidateClientSideDatasourcesInCache:
                                {
                                    using (var br = GetRequestDataReader(request))
                                    {
                                        ReadAndApplyEnvironmentData(br, extractor);
                                        // A second table list follows the environment block, using
                                        // the same Int32 count plus strings layout. It names the
                                        // data sources to drop from the schema cache.
                                        var count = br.ReadInt32();
                                        var tables = new string[count];
                                        for (var i = 0; i < count; i++)
                                        {
                                            tables[i] = br.ReadString();
                                        }
                                        extractor.InvalidateClientSideDatasourcesInSchemaCache(tables);
                                        bw.Write(0);
                                    }
                                    break;
                                }
                        }
                        // The entire binary frame is base64-encoded and sent as UTF-8 text. For
                        // example, a 4-byte reply holding only the Int32 0 becomes the 8
                        // characters `AAAAAA==`.
                        output = Encoding.UTF8.GetBytes(Convert.ToBase64String(ms.ToArray()));
                    }
                }
            }
            // Sends the prepared bytes and flushes. Unlike the failure path, this path does not
            // call `End`.
            response.BinaryWrite(output);
            response.Flush();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionEndPoint", "ProcessRequest");
        }
    }
}
