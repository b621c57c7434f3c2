/*
 * Maps the MajorGridLinesType XML type of the report-definition namespace for XmlSerializer:
 * repeated ShowGridLines and Style child elements fill two list fields, and unmapped content lands
 * in Any and AnyAttr. The serializer reads and writes the public x__ fields. The same-named
 * properties are ignored by the serializer and always hand code a list that is not null.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml;
namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", TypeName="MajorGridLinesType")]
  public class MajorGridLinesType
  {
    
    /// <summary>
    /// Each ShowGridLines element is read as an xs:boolean and added here; a null field writes no
    /// such elements.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(typeof(bool), ElementName="ShowGridLines", DataType="boolean", IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public ShowGridLinesCollection x__ShowGridLinesCollection;

    [System.Xml.Serialization.XmlIgnore]
    public ShowGridLinesCollection ShowGridLinesCollection
    {
      // Creates an empty list on first read, so callers can Add without a null check; assigning
      // null through the setter is undone by the next get.
      get
      {
        if (x__ShowGridLinesCollection == null)
        {
          x__ShowGridLinesCollection = new ShowGridLinesCollection();
        }
        return x__ShowGridLinesCollection;
      }
      set
      {
        x__ShowGridLinesCollection = value;
      }
    }

    [System.Xml.Serialization.XmlElementAttribute(typeof(StyleType), ElementName="Style", IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public StyleTypeCollection x__StyleCollection;

    [System.Xml.Serialization.XmlIgnore]
    public StyleTypeCollection StyleCollection
    {
      get
      {
        if (x__StyleCollection == null)
        {
          x__StyleCollection = new StyleTypeCollection();
        }
        return x__StyleCollection;
      }
      set
      {
        x__StyleCollection = value;
      }
    }

    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public System.Xml.XmlElement Any;
    
    [System.Xml.Serialization.XmlAnyAttributeAttribute()]
    public System.Xml.XmlAttribute[] AnyAttr;

    
    #region Rich Contructors

    public MajorGridLinesType ()
    {
    }
    #endregion
  }
}
