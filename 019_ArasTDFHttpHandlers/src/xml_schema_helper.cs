/*
 * Answers schema-assistance requests posted as forms and writes each result as JSON. Every request
 * first builds a validator helper from two schemas: the XML string posted as "defaultSchemaXml"
 * and an XSD file under the application root. If the helper reports the schemas valid, the
 * "action" field selects one operation: validating an XML fragment, listing elements that may be
 * appended or inserted, looking up a node's type or attributes, testing candidate nodes at a
 * position, or listing all schema elements. If the schemas are not valid, the reply is the
 * collected errors for "ValidateSchema" and the string "InvalidSchema" for any other action. Read
 * and validation problems become XmlSchemaValidationError records tagged Xml, Schema or
 * Compilation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Schema;
using Aras.Net;

namespace Aras.TDF.HttpHandlers
{
    /// <summary>
    /// Xml schema attribute facet descriptor. Is used to describe xsd "faset" entities.
    /// </summary>
    internal sealed class XmlSchemaFacetDescriptor
    {
        /// <summary>
        /// XSD faset type.
        /// </summary>
        public string Type
        {
            get;
        }

        /// <summary>
        /// XSD faset type value.
        /// </summary>
        public string Value
        {
            get;
        }

        /// <summary>
        /// Create <see cref="XmlSchemaFacetDescriptor"/>'s instance.
        /// </summary>
        /// <param name="type">facet type</param>
        /// <param name="value">facet value</param>
        public XmlSchemaFacetDescriptor(string type, string value)
        {
            this.Type = type;
            this.Value = value;
        }
    }

    /// <summary>
    /// Tag strings stored in XmlSchemaValidationError.ValidationType to record which stage produced
    /// an error: malformed markup, schema reading, or validation of a fragment against the compiled
    /// schema set.
    /// </summary>
    internal static class XmlValidationType
    {
        public static string Xml
        {
            get;
        } = "Xml";

        public static string Schema
        {
            get;
        } = "Schema";

        public static string Compiliation
        {
            get;
        } = "Compilation";
    }

    /// <summary>
    /// Error record serialized to JSON for the client; ValidationType is Schema unless a factory or
    /// initializer sets it otherwise.
    /// </summary>
    internal sealed class XmlSchemaValidationError
    {
        public string Message
        {
            get;
            set;
        }

        public string Severity
        {
            get;
            set;
        }

        public int LineNumber
        {
            get;
            set;
        }

        public int ColumnNumber
        {
            get;
            set;
        }

        public string ValidationType
        {
            get;
            set;
        } = XmlValidationType.Schema;

        /// <summary>
        /// Internal parameterless constructor so the factories below and the validation callback
        /// can build instances with object initializers.
        /// </summary>
        internal XmlSchemaValidationError()
        {
        }

        /// <summary>
        /// Copies the message and position from the exception; Severity is the enum name, so a
        /// warning becomes "Warning" and an error becomes "Error". Throws ArgumentNullException on
        /// null.
        /// </summary>
        internal static XmlSchemaValidationError Create(XmlSchemaException schemaException, XmlSeverityType severityType)
        {
            if (schemaException == null)
                throw new ArgumentNullException(nameof(schemaException));

            return new XmlSchemaValidationError
            {
                Message = schemaException.Message,
                LineNumber = schemaException.LineNumber,
                ColumnNumber = schemaException.LinePosition,
                Severity = severityType.ToString(),
                ValidationType = XmlValidationType.Schema
            };
        }

        /// <summary>
        /// Shorthand that records the exception with Error severity.
        /// </summary>
        internal static XmlSchemaValidationError Create(XmlSchemaException schemaException)
        {
            return XmlSchemaValidationError.Create(schemaException, XmlSeverityType.Error);
        }

        /// <summary>
        /// Used for markup that is not well-formed XML, as opposed to a schema rule problem, so
        /// Severity is fixed to "Error" and the tag is Xml.
        /// </summary>
        internal static XmlSchemaValidationError Create(XmlException xmlException)
        {
            if (xmlException == null)
                throw new ArgumentNullException(nameof(xmlException));

            return new XmlSchemaValidationError
            {
                Message = xmlException.Message,
                LineNumber = xmlException.LineNumber,
                ColumnNumber = xmlException.LinePosition,
                Severity = "Error",
                ValidationType = XmlValidationType.Xml
            };
        }
    }

    /// <summary>
    /// Schema source over an in-memory string, used for the schema posted with each request.
    /// </summary>
    internal class StringSchemaReadProvider : ISchemaReadProvider
    {
        private string schemaXml;

        internal StringSchemaReadProvider(string schemaXml)
        {
            this.schemaXml = schemaXml;
        }

        /// <summary>
        /// Returns the parsed schema, or null when XmlSchema.Read throws an XmlException; in that
        /// case the list ends with one Xml-tagged entry. Warnings and errors raised through the
        /// callback are appended with their own severity and can accompany a non-null schema. The
        /// out list is always a new instance, never null.
        /// </summary>
        public XmlSchema ReadSchema(out IList<XmlSchemaValidationError> errorList)
        {
            errorList = new List<XmlSchemaValidationError>();
            using (var stringReader = new StringReader(this.schemaXml))
            {
                var readerSettings = new System.Xml.XmlReaderSettings() { ValidationType = ValidationType.Schema };
                readerSettings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema | System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
                var schemaReader = System.Xml.XmlReader.Create(stringReader, readerSettings);
                XmlSchema schema = null;

                // A lambda cannot capture an out parameter, so the callback adds through this
                // local, which refers to the same list the caller receives.
                var outErrorList = errorList;
                try
                {
                    schema = XmlSchema.Read(schemaReader, (sender, e) =>
                    {
                        outErrorList.Add(XmlSchemaValidationError.Create(e.Exception, e.Severity));
                    });
                }
                catch (XmlException ex)
                {
                    errorList.Add(XmlSchemaValidationError.Create(ex));
                }

                return schema;
            }
        }
    }

    /// <summary>
    /// Schema source over a file path; it works like the string provider but reads from disk.
    /// </summary>
    internal class FileSchemaReadProvider : ISchemaReadProvider
    {
        private string filePath;
        internal FileSchemaReadProvider(string filePath)
        {
            this.filePath = filePath;
        }
        public XmlSchema ReadSchema(out IList<XmlSchemaValidationError> errorList)
        {
            errorList = new List<XmlSchemaValidationError>();
            // Opening the file happens outside the try block, so a missing or unreadable file
            // throws to the caller instead of being added to the error list.
            using (var stringReader = new StreamReader(filePath))
            {
                var readerSettings = new System.Xml.XmlReaderSettings() { ValidationType = ValidationType.Schema };
                readerSettings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema | System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
                // The XML reader is built over the raw BaseStream, so it detects the encoding
                // itself from the bytes and the StreamReader's decoding is not used.
                var schemaReader = System.Xml.XmlReader.Create(stringReader.BaseStream, readerSettings);
                XmlSchema schema = null;

                var outErrorList = errorList;
                try
                {
                    schema = XmlSchema.Read(schemaReader, (sender, e) =>
                    {
                        outErrorList.Add(XmlSchemaValidationError.Create(e.Exception, e.Severity));
                    });
                }
                catch (XmlException ex)
                {
                    errorList.Add(XmlSchemaValidationError.Create(ex));
                }

                return schema;
            }
        }
    }

    /// <summary>
    /// Handler for schema queries posted from the client; it keeps no per-request state on the
    /// instance.
    /// </summary>
    public class XmlSchemaHelper  : IHttpHandler
    {
        /// <summary>
        /// One serializer instance is shared across all requests through this static field.
        /// </summary>
        static JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
        public void ProcessRequest(HttpContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            string action = context.Request.Form["action"];
            object result = null;
            // Both schemas are read on every request, before the action is inspected, because
            // validity decides which branch runs.
            XmlSchemaValidatorHelper validatorHelper = CreateValidationHelper(context);

            if (validatorHelper.IsSchemaValid)
            {
                NameValueCollection parameters = context.Request.Form;
                // An unrecognized or missing action leaves result null, so the response body stays
                // empty.
                switch (action)
                {
                    case "ValidateSchemaElementXml":
                        result = XmlSchemaHelper.ValidateSchemaElementXml(parameters, validatorHelper);
                        break;
                    case "GetExpectedParticles":
                        result = XmlSchemaHelper.GetExpectedParticles(parameters, validatorHelper);
                        break;
                    case "GetNodeTypeByNodeName":
                        result = XmlSchemaHelper.GetNodeTypeByNodeName(parameters, validatorHelper);
                        break;
                    case "GetSchemaElementsInfo":
                        result = GetSchemaElementsInfo(validatorHelper);
                        break;
                    case "GetNodeAttrsByNodeName":
                        result = XmlSchemaHelper.GetNodeAttrsByNodeName(parameters, validatorHelper);
                        break;
                    case "TryCandidatesAt":
                        result = XmlSchemaHelper.TryCandidatesAt(parameters, validatorHelper);
                        break;
                }
            }
            else
            {
                if (action == "ValidateSchema")
                {
                    result = validatorHelper.ValidationErrors;
                }
                else
                {
                    result = "InvalidSchema";
                }
            }

            // Nothing is written when result is null, and no content type is set in that case.
            if (result != null)
            {
                context.Response.ContentType = "application/json";
                context.Response.Write(XmlSchemaHelper.jsSerializer.Serialize(result));
            }
        }

        /// <summary>
        /// Validates the posted fragment against the helper's compiled schema set. Each validation
        /// event is recorded with the tag Compilation instead of stopping the read. A missing
        /// "schemaElementXml" makes the StringReader constructor throw. Markup that is not well
        /// formed makes Read throw an XmlException, which is not caught here.
        /// </summary>
        internal static IEnumerable<XmlSchemaValidationError> ValidateSchemaElementXml(NameValueCollection requestParameters, XmlSchemaValidatorHelper validatorHelper)
        {
            string schemaElementXml = requestParameters["schemaElementXml"];
            List<XmlSchemaValidationError> validationErrors = new List<XmlSchemaValidationError>();
            using (TextReader textReader = new StringReader(schemaElementXml))
            {
                var xmlReaderSettings = new XmlReaderSettings()
                {
                    ValidationType = System.Xml.ValidationType.Schema,
                    Schemas = validatorHelper.schemaSet
                };
                xmlReaderSettings.ValidationEventHandler += new ValidationEventHandler((sender, e) =>
                {
                    var validationError = new XmlSchemaValidationError()
                    {
                        Message = e.Exception.Message,
                        LineNumber = e.Exception.LineNumber,
                        ColumnNumber = e.Exception.LinePosition,
                        Severity = e.Severity.ToString(),
                        ValidationType = XmlValidationType.Compiliation
                    };

                    validationErrors.Add(validationError);
                });

                XmlReader schemaElementReader = XmlReader.Create(textReader, xmlReaderSettings); //read the tree. Each time method 'Read' is invoked  next node is readed
                while (schemaElementReader.Read()) { } //all errors will be collected to validationErrors list(see handler in xmlReaderSettings)
            }

            return validationErrors;
        }
        /// <summary>
        /// Fills a table keyed by mode using substring checks on particlesType. If it contains
        /// "childs", only "childs" is filled, with unsorted results. Otherwise "append" and
        /// "insert" are independent, so "append,insert" fills both. childIndexInContextNode is
        /// parsed with the invariant culture only in that branch, and a non-numeric value throws
        /// FormatException.
        /// </summary>
        internal static Hashtable GetExpectedParticles(NameValueCollection requestParameters, XmlSchemaValidatorHelper validatorHelper)
        {
            string contextNodeXml = requestParameters["contextNodeXml"];
            string particlesType = requestParameters["particlesType"];

            XmlDocument xDoc = XmlHelper.CreateXmlDocument();
            // With a null resolver, loading the posted XML does not fetch external resources such
            // as DTDs.
            xDoc.XmlResolver = null;
            Hashtable resultParticles = new Hashtable();
            XmlHelper.LoadXml(xDoc, contextNodeXml);
            if (particlesType.Contains("childs"))
            {
                Hashtable[] childs = validatorHelper.GetInsertElements(xDoc.DocumentElement);

                resultParticles["childs"] = childs;
            }
            else
            {
                int childIndexInContextNode = int.Parse(requestParameters["childIndexInContextNode"], CultureInfo.InvariantCulture);
                Hashtable[] expectedParticles = null;

                if (particlesType.Contains("append"))
                {
                    XmlNode contextNode = xDoc.DocumentElement;
                    expectedParticles = validatorHelper.GetAppendElements(contextNode, childIndexInContextNode);
                    // Sorting compares the "name" entries ordinal and case-insensitively, so
                    // "item" and "Item" compare equal and their relative order is not defined.
                    Array.Sort(expectedParticles, (Hashtable x, Hashtable y) =>
                    {
                        return String.Compare((string)x["name"], (string)y["name"], StringComparison.OrdinalIgnoreCase);
                    });

                    resultParticles["append"] = expectedParticles;
                }
                if (particlesType.Contains("insert"))
                {
                    XmlNode insertContext = null;
                    // An index of -1 makes the root element itself the insert context. Any other
                    // index uses the node that GetNodeByIndex returns for that index.
                    if (childIndexInContextNode == -1)
                    {
                        insertContext = xDoc.DocumentElement;
                    }
                    else
                    {
                        insertContext = xDoc.DocumentElement.GetNodeByIndex(childIndexInContextNode);
                    }

                    Hashtable[] insertParticles = validatorHelper.GetInsertElements(insertContext);
                    Array.Sort(insertParticles, (Hashtable x, Hashtable y) =>
                    {
                        return String.Compare((string)x["name"], (string)y["name"], StringComparison.OrdinalIgnoreCase);
                    });

                    resultParticles["insert"] = insertParticles;
                }
            }

            return resultParticles;
        }

        /// <summary>
        /// The "xmlNode" document's root acts only as a wrapper: its child nodes are the candidates
        /// tested at the given position inside the context root. A non-numeric "position" throws
        /// FormatException.
        /// </summary>
        internal static Hashtable TryCandidatesAt(NameValueCollection requestParameters, XmlSchemaValidatorHelper validatorHelper)
        {
            string xmlContextStr = requestParameters["xmlContext"];
            string xmlNodeStr = requestParameters["xmlNode"];
            int position = int.Parse(requestParameters["position"], CultureInfo.InvariantCulture);

            XmlDocument xmlDoc = XmlHelper.CreateXmlDocument();
            XmlDocument nodeDoc = XmlHelper.CreateXmlDocument();
            xmlDoc.XmlResolver = null;
            nodeDoc.XmlResolver = null;

            XmlHelper.LoadXml(xmlDoc, xmlContextStr);
            XmlHelper.LoadXml(nodeDoc, xmlNodeStr);

            XmlNode xmlNode = nodeDoc.DocumentElement;
            XmlNode xmlContext = xmlDoc.DocumentElement;

            // The result is wrapped under "isValid" so the JSON reply is an object rather than a
            // bare value.
            return new Hashtable
            {
                ["isValid"] = validatorHelper.TryCandidatesAt(xmlContext, xmlNode.ChildNodes, position)
            };
        }

        /// <summary>
        /// The file schema path is resolved against the application root through MapPath; the
        /// posted schema string may be null if the form omits it.
        /// </summary>
        internal static XmlSchemaValidatorHelper CreateValidationHelper(HttpContext context)
        {
            var defaultSchemaProvider = new StringSchemaReadProvider(context.Request.Form["defaultSchemaXml"]);
            var xmlSchemaProvider = new FileSchemaReadProvider(context.Server.MapPath("~/Modules/aras.innovator.TDF/Schemes/Aras.xsd"));
            return new XmlSchemaValidatorHelper(defaultSchemaProvider, xmlSchemaProvider);
        }

        /// <summary>
        /// The cast requires GetAllSchemaElementsInfo to return a Dictionary&lt;string,
        /// Hashtable&gt;; any other concrete type throws InvalidCastException.
        /// </summary>
        internal static Dictionary<string, Hashtable> GetSchemaElementsInfo(XmlSchemaValidatorHelper validatorHelper)
        {
            return (Dictionary<string, Hashtable>)validatorHelper.GetAllSchemaElementsInfo();
        }

        /// <summary>
        /// The prefixed node name is first resolved to a qualified name, and that name drives the
        /// type lookup.
        /// </summary>
        internal static SchemaNodeDataTypes GetNodeTypeByNodeName(NameValueCollection requestParameters, XmlSchemaValidatorHelper validatorHelper)
        {
            string nodeNameWithPrefix = requestParameters["nodeNameWithPrefix"];
            System.Xml.XmlQualifiedName xmlTypeQName = validatorHelper.GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);
            return validatorHelper.GetXmlSchemaTypeByNodeName(xmlTypeQName);
        }

        /// <summary>
        /// Uses the same name resolution as the type lookup, then asks the helper for the extended
        /// attribute descriptions of that type.
        /// </summary>
        internal static IList<XmlSchemaAttributeExtended> GetNodeAttrsByNodeName(NameValueCollection requestParameters, XmlSchemaValidatorHelper validatorHelper)
        {
            string nodeNameWithPrefix = requestParameters["nodeNameWithPrefix"];
            System.Xml.XmlQualifiedName xmlTypeQName = validatorHelper.GetXmlQualifiedNameByNodeName(nodeNameWithPrefix);
            return validatorHelper.GetNodeAttributesExByNodeName(xmlTypeQName);
        }

        /// <summary>
        /// The empty callback discards schema validation events, so a schema with rule errors is
        /// still returned. Malformed XML still throws XmlException.
        /// </summary>
        internal static XmlSchema ReadXmlSchemaFromString(string content)
        {
            using (StringReader reader = new StringReader(content))
            {
                return XmlSchema.Read(System.Xml.XmlReader.Create(reader), (sender, e) => { });
            }
        }

        /// <summary>
        /// Same behavior as the string variant, reading from the file's raw stream. The file is
        /// closed once reading ends, and the parsed schema is returned after that.
        /// </summary>
        internal static XmlSchema ReadXmlSchemaFromFile(string path)
        {
            XmlSchema schema;
            using (StreamReader reader = new StreamReader(path))
            {
                schema = XmlSchema.Read(System.Xml.XmlReader.Create(reader.BaseStream), (sender, e) => { });
            }

            return schema;
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
