/*
 * Wraps one compiled schema attribute declaration in a read-only snapshot. The constructor copies
 * its name, tokenized type, use, fixed and default values, and lowercased value-type and type-code
 * names, plus one facet descriptor per facet when the attribute's simple type is a restriction.
 * The getters only return those copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Aras.TDF.HttpHandlers
{
    internal class XmlSchemaAttributeExtended
    {
        private readonly string _name;
        private readonly XmlTokenizedType _type;
        private readonly string _use;
        private readonly string _fixed;
        private readonly string _default;
        private readonly IList<XmlSchemaFacetDescriptor> _restriction;

        public string ValueType { get; }

        public string TypeCode { get; }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        public XmlSchemaAttributeExtended(XmlSchemaAttribute attr)
        {
            if (attr == null)
                throw new ArgumentNullException("attr");

            // An attribute declared by ref has an empty Name, so the referenced global name is
            // used instead.
            _name = !string.IsNullOrEmpty(attr.Name) ? attr.Name : attr.RefName.Name;
            _type = attr.AttributeSchemaType.Datatype.TokenizedType;
            var restriction = attr.AttributeSchemaType.Content as XmlSchemaSimpleTypeRestriction;
            if (restriction != null)
            {
                var collection = restriction.Facets;
                // When the attribute's type is not a restriction this never runs, _restriction
                // stays null, and Restriction returns null rather than an empty list.
                _restriction = collection.OfType<XmlSchemaFacet>().Select(CreateSchemaDescriptor).ToList();
            }

            _use = attr.Use.ToString();
            _fixed = attr.FixedValue;
            _default = attr.DefaultValue;
            // Both names are lowercased: for an xs:int attribute ValueType is "int32" (from
            // System.Int32) and TypeCode is "int".
            ValueType = attr.AttributeSchemaType.Datatype.ValueType.Name.ToLowerInvariant();
            TypeCode = attr.AttributeSchemaType.Datatype.TypeCode.ToString().ToLowerInvariant();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        private XmlSchemaFacetDescriptor CreateSchemaDescriptor(XmlSchemaFacet schemaFacet)
        {
            // The descriptor is named after the facet's class with "XmlSchema" and "Facet" removed
            // and then lowercased: XmlSchemaEnumerationFacet gives "enumeration", and
            // XmlSchemaMaxLengthFacet gives "maxlength".
            return new XmlSchemaFacetDescriptor(schemaFacet.GetType().Name.Replace("XmlSchema", string.Empty).Replace("Facet", string.Empty).ToLowerInvariant(), schemaFacet.Value);
        }

        public string Name { get { return _name; } }
        public XmlTokenizedType TokenizedType { get { return _type; } }
        public string Use { get { return _use; } }
        public string Fixed { get { return _fixed; } }
        public string Default { get { return _default; } }
        public IList<XmlSchemaFacetDescriptor> Restriction { get { return _restriction; } }
    }
}
