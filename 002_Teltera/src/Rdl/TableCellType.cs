/*
 * Maps the TableCellType XML type for XmlSerializer, reading ReportItems children into one list
 * and ColSpan integers into another, while Any and AnyAttr keep unmapped content. The serializer
 * works on the public x__ fields; the XmlIgnore properties wrap those fields and create each list
 * lazily.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml;
namespace Rdl
{
  [System.Serializable()]
  [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", TypeName="TableCellType")]
  public class TableCellType
  {
    
    [System.Xml.Serialization.XmlElementAttribute(typeof(ReportItemsType), ElementName="ReportItems", IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public ReportItemsTypeCollection x__ReportItemsCollection;

    [System.Xml.Serialization.XmlIgnore]
    public ReportItemsTypeCollection ReportItemsCollection
    {
      get
      {
        if (x__ReportItemsCollection == null)
        {
          x__ReportItemsCollection = new ReportItemsTypeCollection();
        }
        return x__ReportItemsCollection;
      }
      set
      {
        x__ReportItemsCollection = value;
      }
    }

    /// <summary>
    /// Every ColSpan element is parsed as an xs:int and appended here in document order.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute(typeof(int), ElementName="ColSpan", DataType="int", IsNullable=false, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", Form=System.Xml.Schema.XmlSchemaForm.Qualified)]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    public ColSpanCollection x__ColSpanCollection;

    [System.Xml.Serialization.XmlIgnore]
    public ColSpanCollection ColSpanCollection
    {
      // Because of lazy creation, reading this property on a cell that has no ColSpan elements
      // yields an empty list, not null.
      get
      {
        if (x__ColSpanCollection == null)
        {
          x__ColSpanCollection = new ColSpanCollection();
        }
        return x__ColSpanCollection;
      }
      set
      {
        x__ColSpanCollection = value;
      }
    }

    /// <summary>
    /// Receives an element the serializer cannot map to any other member of this class.
    /// </summary>
    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public System.Xml.XmlElement Any;
    
    /// <summary>
    /// Unmapped attributes on the cell element are collected into this array.
    /// </summary>
    [System.Xml.Serialization.XmlAnyAttributeAttribute()]
    public System.Xml.XmlAttribute[] AnyAttr;

    
    #region Rich Contructors

    public TableCellType ()
    {
    }
    #endregion
  }
}
