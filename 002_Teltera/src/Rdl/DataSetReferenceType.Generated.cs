/*
 * Maps a data-set reference element onto three collections: DataSetName, ValueField and LabelField
 * children. Each collection sits in a public field that the XML serializer uses, so any number of
 * these elements round-trips. AnyAttr keeps attributes that match no field, and Any holds a child
 * element that no mapped field matches. Each typed property creates its collection on first read
 * and stores it back in the field; until then the field stays null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
namespace Rdl
{
	[Serializable]
	[XmlType(TypeName = "DataSetReferenceType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class DataSetReferenceType
	{
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		/// <summary>
		/// No Type argument is given, so the serializer takes the entry type from the collection
		/// class itself.
		/// </summary>
		[XmlElement(ElementName = "DataSetName", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public DataSetNameCollection x__DataSetNameCollection;
		[XmlElement(ElementName = "ValueField", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public ValueFieldCollection x__ValueFieldCollection;
		[XmlElement(ElementName = "LabelField", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public LabelFieldCollection x__LabelFieldCollection;
		/// <summary>
		/// Holds one child element that none of the mapped fields match.
		/// </summary>
		[XmlAnyElement()]
		public XmlElement Any;
		[XmlIgnore()]
		public DataSetNameCollection DataSetNameCollection
		{
			get
			{
				// Lazy creation: the first read stores a new empty collection, so later reads
				// return the same instance.
				if (x__DataSetNameCollection == null)
				{
					x__DataSetNameCollection = new DataSetNameCollection();
				}
				return x__DataSetNameCollection;
			}
			// Null is accepted here; the next read of the property swaps it for a new empty
			// collection.
			set
			{
				x__DataSetNameCollection = value;
			}
		}
		[XmlIgnore()]
		public ValueFieldCollection ValueFieldCollection
		{
			get
			{
				if (x__ValueFieldCollection == null)
				{
					x__ValueFieldCollection = new ValueFieldCollection();
				}
				return x__ValueFieldCollection;
			}
			set
			{
				x__ValueFieldCollection = value;
			}
		}
		[XmlIgnore()]
		public LabelFieldCollection LabelFieldCollection
		{
			get
			{
				if (x__LabelFieldCollection == null)
				{
					x__LabelFieldCollection = new LabelFieldCollection();
				}
				return x__LabelFieldCollection;
			}
			set
			{
				x__LabelFieldCollection = value;
			}
		}
	}
}
