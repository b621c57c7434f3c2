/*
 * Describes one report parameter as read from and written to XML. The Name attribute is held as a
 * string, and the DataType, Nullable, DefaultValue, AllowBlank, Prompt, ValidValues, Hidden,
 * MultiValue and UsedInQuery child elements are each held in a list. Because each child kind is a
 * list, a repeated element adds another entry rather than causing an error, and an absent element
 * leaves its list null. Nullable, AllowBlank, Hidden and MultiValue are parsed as xs:boolean into
 * bool entries. Every list property creates an empty list when first read. Name has no default and
 * returns null when the attribute is missing.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ReportParameterType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ReportParameterType {
        
        /// <summary>
        /// This field is read from the Name attribute as xs:normalizedString. It is null when the
        /// attribute is absent, and a null value writes no attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="normalizedString")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public string x__Name;
        
        /// <summary>
        /// Holds every attribute of the element other than Name, and writes them back unchanged on
        /// save.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Each DataType child element is read as the DataType type. Its accepted content is
        /// defined by that type, not here.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(DataType), ElementName="DataType", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataTypeCollection x__DataTypeCollection;
        
        /// <summary>
        /// Type=bool with DataType=boolean means &lt;Nullable&gt;true&lt;/Nullable&gt; gives true,
        /// and "1" or "0" are also accepted. Text that is not a valid xs:boolean makes
        /// deserialization throw.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(bool), ElementName="Nullable", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public NullableCollection x__NullableCollection;
        
        /// <summary>
        /// Each DefaultValue child is read as a DefaultValueType. More than one DefaultValue
        /// element gives more than one entry.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(DefaultValueType), ElementName="DefaultValue", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public DefaultValueTypeCollection x__DefaultValueCollection;
        
        /// <summary>
        /// Uses the same bool mapping as Nullable. Two AllowBlank elements give two entries, and
        /// this type does not choose between them.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(bool), ElementName="AllowBlank", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public AllowBlankCollection x__AllowBlankCollection;
        
        /// <summary>
        /// No Type is given, so the type of each Prompt item comes from PromptCollection itself.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName="Prompt", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public PromptCollection x__PromptCollection;
        
        /// <summary>
        /// Each ValidValues child is read as a ValidValuesType and appended in document order.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(ValidValuesType), ElementName="ValidValues", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public ValidValuesTypeCollection x__ValidValuesCollection;
        
        /// <summary>
        /// Hidden uses the same xs:boolean parsing as the other flag lists. An empty list means the
        /// element was not present.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(bool), ElementName="Hidden", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public HiddenCollection x__HiddenCollection;
        
        /// <summary>
        /// MultiValue entries are parsed as xs:boolean, one bool for each MultiValue element found.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(bool), ElementName="MultiValue", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public MultiValueCollection x__MultiValueCollection;
        
        /// <summary>
        /// Each UsedInQuery child is read as the UsedInQuery type, which decides the values it
        /// accepts.
        /// </summary>
        [System.Xml.Serialization.XmlElement(Type=typeof(UsedInQuery), ElementName="UsedInQuery", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Advanced)]
        public UsedInQueryCollection x__UsedInQueryCollection;
        
        /// <summary>
        /// One slot for a child element that matches none of the mapped names. Unlike AnyAttr, it
        /// is not an array.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Passes straight through to x__Name, with no default and no check on the value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public string Name {
            get {
                return this.x__Name;
            }
            set {
                this.x__Name = value;
            }
        }
        
        /// <summary>
        /// Reading this property creates an empty list when the field is null. Callers can
        /// therefore add a DataType without checking for null first.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DataTypeCollection DataTypeCollection {
            get {
                if (this.x__DataTypeCollection == null)
                    this.x__DataTypeCollection = new DataTypeCollection();
                return this.x__DataTypeCollection;
            }
            set {
                this.x__DataTypeCollection = value;
            }
        }
        
        /// <summary>
        /// Reading this property always allocates a list. To test for a Nullable element without
        /// allocating, check x__NullableCollection for null directly.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public NullableCollection NullableCollection {
            get {
                if (this.x__NullableCollection == null)
                    this.x__NullableCollection = new NullableCollection();
                return this.x__NullableCollection;
            }
            set {
                this.x__NullableCollection = value;
            }
        }
        
        /// <summary>
        /// Assigning a list stores the reference without copying it, so changes made through the
        /// caller's list show up here.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DefaultValueTypeCollection DefaultValueCollection {
            get {
                if (this.x__DefaultValueCollection == null)
                    this.x__DefaultValueCollection = new DefaultValueTypeCollection();
                return this.x__DefaultValueCollection;
            }
            set {
                this.x__DefaultValueCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public AllowBlankCollection AllowBlankCollection {
            get {
                if (this.x__AllowBlankCollection == null)
                    this.x__AllowBlankCollection = new AllowBlankCollection();
                return this.x__AllowBlankCollection;
            }
            set {
                this.x__AllowBlankCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public PromptCollection PromptCollection {
            get {
                if (this.x__PromptCollection == null)
                    this.x__PromptCollection = new PromptCollection();
                return this.x__PromptCollection;
            }
            set {
                this.x__PromptCollection = value;
            }
        }
        
        /// <summary>
        /// An empty list here and a null field both write no ValidValues elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ValidValuesTypeCollection ValidValuesCollection {
            get {
                if (this.x__ValidValuesCollection == null)
                    this.x__ValidValuesCollection = new ValidValuesTypeCollection();
                return this.x__ValidValuesCollection;
            }
            set {
                this.x__ValidValuesCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public HiddenCollection HiddenCollection {
            get {
                if (this.x__HiddenCollection == null)
                    this.x__HiddenCollection = new HiddenCollection();
                return this.x__HiddenCollection;
            }
            set {
                this.x__HiddenCollection = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnore()]
        public MultiValueCollection MultiValueCollection {
            get {
                if (this.x__MultiValueCollection == null)
                    this.x__MultiValueCollection = new MultiValueCollection();
                return this.x__MultiValueCollection;
            }
            set {
                this.x__MultiValueCollection = value;
            }
        }
        
        /// <summary>
        /// This property follows the same lazy pattern as the other eight list properties of this
        /// type.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public UsedInQueryCollection UsedInQueryCollection {
            get {
                if (this.x__UsedInQueryCollection == null)
                    this.x__UsedInQueryCollection = new UsedInQueryCollection();
                return this.x__UsedInQueryCollection;
            }
            set {
                this.x__UsedInQueryCollection = value;
            }
        }
    }
}
