/*
 * Picks the result formatter from an optional JSON output-format description. Null or empty text
 * gives a structured XML formatter. A JSON object must name type "flat" and one of three
 * key-property sets to get a flat formatter, and anything else throws.
 */
using System;
using System.Xml;
using Newtonsoft.Json.Linq;
using static Aras.QueryBuilder.Formatters.FlatXmlKeyProperties;

namespace Aras.QueryBuilder.Formatters
{
    internal static class Factory
    {
        private const string IdName = "ID";
        private const string IdAndReferenceRefId = "ID,QB_QUERY_REFERENCE_REF_ID";
        private const string IdAndReferencePath = "ID,QB_QUERY_REFERENCE_PATH";

        internal static BaseFormatter CreateXmlFormatter(string outputFormatInfo, XmlElement resultElement)
        {
            if (string.IsNullOrEmpty(outputFormatInfo))
            {
                return new StructuredXml(resultElement);
            }

            // JObject.Parse throws on text that is not a JSON object, so malformed format info
            // fails here before any type check.
            var outputFormat = JObject.Parse(outputFormatInfo);
            var type = outputFormat["type"]?.ToString();
            var keyProperties = outputFormat["key_properties"]?.ToString();

            if (!string.Equals(type, "flat", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("type=" + type + " is not supported, the only supported type (case insensitive) is flat");
            }
            var keyProps = FlatXmlKeyProperties.Id;
            // Values are only upper-cased, not trimmed, so "id,qb_query_reference_path" matches
            // but "ID, QB_QUERY_REFERENCE_PATH" with a space does not. A missing key gives null,
            // which falls to the default and throws.
            switch (keyProperties?.ToUpperInvariant())
            {
                case IdName:
                    keyProps = Id;
                    break;
                case IdAndReferenceRefId:
                    keyProps = IdAndQueryReferenceRefId;
                    break;
                case IdAndReferencePath:
                    keyProps = IdAndQueryReferencePath;
                    break;
                default:
                    throw new InvalidOperationException("key properties=" + keyProperties + " is not supported. The only possible values (case insensitive) are 'ID', 'ID,QB_QUERY_REFERENCE_REF_ID', 'ID,QB_QUERY_REFERENCE_PATH'");
            }

            return new FlatXml(resultElement, keyProps);
        }
    }
}
