using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Rdl
{
	/// <summary>
	/// Defines optional label that is shown next to a data point.
	/// </summary>
	/// <remarks>
	/// Contains a collection of boolean values,
	/// a collection of <see cref="Rdl.StyleType"/> objects,
	/// a collection of value expressions,
	/// a collection of <see cref="Rdl.Position"/> values,
	/// a collection of rotation values.
	/// </remarks>
	[Serializable()]
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	[XmlType(TypeName="DataLabelType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	public class DataLabelType
	{
		/// <summary>
		/// Unknown attributes on the data label element are captured here so that rewriting the
		/// document keeps them.
		/// </summary>
		[XmlAnyAttribute()] public XmlAttribute[] AnyAttr;

		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(Boolean), ElementName="Visible", IsNullable=false, Form=XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public VisibleCollection x__VisibleCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public VisibleCollection VisibleCollection
		{
			// Visible items serialize with the schema type "boolean". Reading this property never
			// returns null because an empty collection is created on first access.
			get {if (x__VisibleCollection == null) {x__VisibleCollection = new VisibleCollection();} return x__VisibleCollection;}
			set {x__VisibleCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(StyleType), ElementName="Style", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public StyleTypeCollection x__StyleCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public StyleTypeCollection StyleCollection
		{
			// Style items are written in list order as Style elements in the report namespace.
			get {if (x__StyleCollection == null) {x__StyleCollection = new StyleTypeCollection();} return x__StyleCollection;}
			set {x__StyleCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(ElementName="Value", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public ValueCollection x__ValueCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public ValueCollection ValueCollection
		{
			// Value items are plain expression strings. There is no DataType here, so the text is
			// written without conversion.
			get {if (x__ValueCollection == null) {x__ValueCollection = new ValueCollection();} return x__ValueCollection;}
			set {x__ValueCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(Type=typeof(Position), ElementName="Position", IsNullable=false, Form=XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public PositionCollection x__PositionCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public PositionCollection PositionCollection
		{
			// Position items use the Position enumeration. Each item serializes as the enum
			// member's name, or its XmlEnum name where one is given.
			get {if (x__PositionCollection == null) {x__PositionCollection = new PositionCollection();} return x__PositionCollection;}
			set {x__PositionCollection = value;}
		}


		/// <summary>
		/// Use this property to create a list of custom XML elements.
		/// </summary>
		[XmlElement(ElementName="Rotation", IsNullable=false, Form=XmlSchemaForm.Qualified, DataType="integer", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public RotationCollection x__RotationCollection;

		/// <summary>
		/// For internal use only.
		/// </summary>
		[XmlIgnore]
		public RotationCollection RotationCollection
		{
			// Rotation uses the schema type "integer", so each item must hold a value the
			// serializer accepts for that XML type.
			get {if (x__RotationCollection == null) {x__RotationCollection = new RotationCollection();} return x__RotationCollection;}
			set {x__RotationCollection = value;}
		}

		/// <summary>
		/// Use this property to create custom XML elements of any namespace.
		/// </summary>
		[XmlAnyElement()] public XmlElement Any;
	}
}
