/*
 * Models one border element of the report definition schema, with Default, Left, Right, Top and
 * Bottom children that XmlSerializer reads and writes. Each child is stored in a public x__ field
 * that carries the XML mapping. A matching XmlIgnore property wraps that field and creates an
 * empty collection the first time it is read. AnyAttr and Any keep input that no mapped member
 * matches. On output, element order follows the order of the x__ fields, not the order of the
 * properties.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Rdl
{
    /// <summary>
    /// The XmlType name and namespace must match the incoming XML, or its child elements will not
    /// bind to this class.
    /// </summary>
    [Serializable, EditorBrowsable(EditorBrowsableState.Advanced), XmlType(TypeName = "BorderColorStyleWidthType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class BorderColorStyleWidthType
    {
        /// <summary>
        /// XmlSerializer creates instances through a public parameterless constructor, so this
        /// constructor must stay even though it sets nothing.
        /// </summary>
        public BorderColorStyleWidthType()
        {
        }
        [XmlIgnore]
        public DefaultCollection DefaultCollection
        {
            // If the field is null, the getter stores a new empty collection and returns it, so
            // callers can add items without a null check. The serializer uses the field, not this
            // property, so an unread property adds nothing to the output.
            get
            {
                if (this.x__DefaultCollection == null)
                {
                    this.x__DefaultCollection = new DefaultCollection();
                }
                return this.x__DefaultCollection;
            }
            // Assigning null is accepted, and the next get builds a fresh empty collection in its
            // place.
            set
            {
                this.x__DefaultCollection = value;
            }
        }

        [XmlIgnore]
        public LeftCollection LeftCollection
        {
            get
            {
                if (this.x__LeftCollection == null)
                {
                    this.x__LeftCollection = new LeftCollection();
                }
                return this.x__LeftCollection;
            }
            set
            {
                this.x__LeftCollection = value;
            }
        }

        [XmlIgnore]
        public RightCollection RightCollection
        {
            get
            {
                if (this.x__RightCollection == null)
                {
                    this.x__RightCollection = new RightCollection();
                }
                return this.x__RightCollection;
            }
            set
            {
                this.x__RightCollection = value;
            }
        }

        [XmlIgnore]
        public TopCollection TopCollection
        {
            get
            {
                if (this.x__TopCollection == null)
                {
                    this.x__TopCollection = new TopCollection();
                }
                return this.x__TopCollection;
            }
            set
            {
                this.x__TopCollection = value;
            }
        }

        [XmlIgnore]
        public BottomCollection BottomCollection
        {
            get
            {
                if (this.x__BottomCollection == null)
                {
                    this.x__BottomCollection = new BottomCollection();
                }
                return this.x__BottomCollection;
            }
            set
            {
                this.x__BottomCollection = value;
            }
        }
        /// <summary>
        /// Gathers attributes that no member maps when reading and writes them back on output, so
        /// unknown attributes survive a round trip.
        /// </summary>
        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// This field backs DefaultCollection. XmlElement on a collection writes each item as its
        /// own Default element with no wrapper element, and it reads repeated Default elements back
        /// into the collection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Default", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public DefaultCollection x__DefaultCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Left", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public LeftCollection x__LeftCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Right", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public RightCollection x__RightCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Top", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public TopCollection x__TopCollection;

        [EditorBrowsable(EditorBrowsableState.Advanced), XmlElement(ElementName = "Bottom", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        public BottomCollection x__BottomCollection;

        /// <summary>
        /// Receives an element that no mapped field matches. Because it is a single XmlElement and
        /// not an array, it holds at most one such element.
        /// </summary>
        [XmlAnyElement]
        public System.Xml.XmlElement Any;
    }
}
