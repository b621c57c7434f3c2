/*
 * Maps three complex types of a report definition XML schema onto classes that XmlSerializer can
 * read and write. Each child element is stored in a public field marked with XmlElement, and that
 * field is what the serializer fills and writes. The same data is exposed again through an
 * XmlIgnore property that creates an empty collection the first time it is read, so callers can
 * add items without checking for null. Attributes and an element that no member maps are kept in
 * the AnyAttr and Any fields, so they survive reading and writing. ColumnGroupingsType also wraps
 * its one collection with list-style members, so callers can use it as the list itself.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
namespace Rdl {
     /// <summary>
     /// Models a table report item: its position and size, style, actions, visibility, filters,
     /// columns, header, groups, details, footer and data output settings. Every schema element
     /// gets a pair of members. The public x__ field is the one the serializer binds, and the
     /// XmlIgnore property adds only lazy creation on read. Code should use the properties; the
     /// fields are public only because XmlSerializer needs to reach them.
     /// </summary>
     [System.Serializable()]
     [System.Xml.Serialization.XmlTypeAttribute(TypeName="TableType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
     [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
     public class TableType {
          /// <summary>
          /// Bound to the Name XML attribute. Unlike the element fields it is a plain string and is
          /// never created lazily, so it stays null until it is set or a Name attribute is read.
          /// XmlSerializer writes no attribute while it is null.
          /// </summary>
          [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="normalizedString")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public string x__Name;
          
		  /// <summary>
		  /// Plain pass-through to x__Name. XmlIgnore keeps the serializer from mapping the same
		  /// attribute twice, once through the field and once through this property.
		  /// </summary>
		  [System.Xml.Serialization.XmlIgnoreAttribute()]
		  public string Name { get { return x__Name; } set { x__Name = value; } } 
		  
          /// <summary>
          /// Receives any attribute on the table element that no other member maps, so unknown
          /// attributes are carried through a read-then-write instead of being dropped. It is null
          /// when there are none.
          /// </summary>
          [System.Xml.Serialization.XmlAnyAttributeAttribute()]
          public System.Xml.XmlAttribute[] AnyAttr;
          
           /// <summary>
           /// Each Style child element becomes one StyleType item in this collection, because Type
           /// names the item type. An XmlElement attribute on a collection means no wrapper
           /// element: the items are written as a flat run of repeated Style elements.
           /// IsNullable=false means no xsi:nil element is written for a null item.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="Style",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(StyleType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public StyleTypeCollection x__StyleCollection;

		  /// <summary>
		  /// The getter swaps a null field for a new empty collection before returning it, so the
		  /// property never returns null and added items land straight in the serialized field. The
		  /// setter stores whatever it is given, null included; the next get then builds a fresh
		  /// empty collection. Reading the property on a freshly loaded object turns a null field
		  /// into an empty one. An empty collection still writes no Style elements, so output is
		  /// unchanged. Every collection property in these classes behaves this way.
		  /// </summary>
		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public StyleTypeCollection StyleCollection { get { if (x__StyleCollection == null) { x__StyleCollection = new StyleTypeCollection(); } return x__StyleCollection;} set { x__StyleCollection = value;} }

           /// <summary>
           /// Same flat-collection mapping as Style, with one ActionType item per Action element.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="Action",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(ActionType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public ActionTypeCollection x__ActionCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public ActionTypeCollection ActionCollection { get { if (x__ActionCollection == null) { x__ActionCollection = new ActionTypeCollection(); } return x__ActionCollection;} set { x__ActionCollection = value;} }

          /// <summary>
          /// Top has a DataType but no Type, so the item type comes from TopCollection itself.
          /// Left, Height and Width below follow the same pattern, and together with Top they place
          /// and size the table.
          /// </summary>
          [System.Xml.Serialization.XmlElementAttribute(ElementName="Top",DataType="normalizedString",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public TopCollection x__TopCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public TopCollection TopCollection { get { if (x__TopCollection == null) { x__TopCollection = new TopCollection(); } return x__TopCollection;} set { x__TopCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="Left",DataType="normalizedString",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public LeftCollection x__LeftCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public LeftCollection LeftCollection { get { if (x__LeftCollection == null) { x__LeftCollection = new LeftCollection(); } return x__LeftCollection;} set { x__LeftCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="Height",DataType="normalizedString",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public HeightCollection x__HeightCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public HeightCollection HeightCollection { get { if (x__HeightCollection == null) { x__HeightCollection = new HeightCollection(); } return x__HeightCollection;} set { x__HeightCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="Width",DataType="normalizedString",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public WidthCollection x__WidthCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public WidthCollection WidthCollection { get { if (x__WidthCollection == null) { x__WidthCollection = new WidthCollection(); } return x__WidthCollection;} set { x__WidthCollection = value;} }

          /// <summary>
          /// Type and DataType are both int, so the text of each ZIndex element is parsed as an
          /// integer. Text that is not a valid integer makes XmlSerializer throw while
          /// deserializing, rather than storing the raw string.
          /// </summary>
          [System.Xml.Serialization.XmlElementAttribute(ElementName="ZIndex",Type=typeof(int),DataType="int",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public ZIndexCollection x__ZIndexCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public ZIndexCollection ZIndexCollection { get { if (x__ZIndexCollection == null) { x__ZIndexCollection = new ZIndexCollection(); } return x__ZIndexCollection;} set { x__ZIndexCollection = value;} }

           /// <summary>
           /// One VisibilityType item per Visibility element, mapped in the same way as Style.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="Visibility",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(VisibilityType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public VisibilityTypeCollection x__VisibilityCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public VisibilityTypeCollection VisibilityCollection { get { if (x__VisibilityCollection == null) { x__VisibilityCollection = new VisibilityTypeCollection(); } return x__VisibilityCollection;} set { x__VisibilityCollection = value;} }

          /// <summary>
          /// ToolTip, Label, LinkToChild, Bookmark and RepeatWith name no Type or DataType, so the
          /// serializer relies on each collection class for the item type.
          /// </summary>
          [System.Xml.Serialization.XmlElementAttribute(ElementName="ToolTip",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public ToolTipCollection x__ToolTipCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public ToolTipCollection ToolTipCollection { get { if (x__ToolTipCollection == null) { x__ToolTipCollection = new ToolTipCollection(); } return x__ToolTipCollection;} set { x__ToolTipCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="Label",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public LabelCollection x__LabelCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public LabelCollection LabelCollection { get { if (x__LabelCollection == null) { x__LabelCollection = new LabelCollection(); } return x__LabelCollection;} set { x__LabelCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="LinkToChild",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public LinkToChildCollection x__LinkToChildCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public LinkToChildCollection LinkToChildCollection { get { if (x__LinkToChildCollection == null) { x__LinkToChildCollection = new LinkToChildCollection(); } return x__LinkToChildCollection;} set { x__LinkToChildCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="Bookmark",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public BookmarkCollection x__BookmarkCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public BookmarkCollection BookmarkCollection { get { if (x__BookmarkCollection == null) { x__BookmarkCollection = new BookmarkCollection(); } return x__BookmarkCollection;} set { x__BookmarkCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="RepeatWith",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public RepeatWithCollection x__RepeatWithCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public RepeatWithCollection RepeatWithCollection { get { if (x__RepeatWithCollection == null) { x__RepeatWithCollection = new RepeatWithCollection(); } return x__RepeatWithCollection;} set { x__RepeatWithCollection = value;} }

           /// <summary>
           /// One CustomPropertiesType item per CustomProperties element.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="CustomProperties",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(CustomPropertiesType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public CustomPropertiesTypeCollection x__CustomPropertiesCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public CustomPropertiesTypeCollection CustomPropertiesCollection { get { if (x__CustomPropertiesCollection == null) { x__CustomPropertiesCollection = new CustomPropertiesTypeCollection(); } return x__CustomPropertiesCollection;} set { x__CustomPropertiesCollection = value;} }

           /// <summary>
           /// Type bool with DataType boolean makes each KeepTogether element an XML boolean. For
           /// example, text "1" reads as true and "0" as false. PageBreakAtStart, PageBreakAtEnd
           /// and FillPage below are mapped the same way.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="KeepTogether",Type=typeof(bool),DataType="boolean",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public KeepTogetherCollection x__KeepTogetherCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public KeepTogetherCollection KeepTogetherCollection { get { if (x__KeepTogetherCollection == null) { x__KeepTogetherCollection = new KeepTogetherCollection(); } return x__KeepTogetherCollection;} set { x__KeepTogetherCollection = value;} }

          /// <summary>
          /// NoRows and DataSetName below are mapped like ToolTip, taking their item types from
          /// their own collection classes.
          /// </summary>
          [System.Xml.Serialization.XmlElementAttribute(ElementName="NoRows",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public NoRowsCollection x__NoRowsCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public NoRowsCollection NoRowsCollection { get { if (x__NoRowsCollection == null) { x__NoRowsCollection = new NoRowsCollection(); } return x__NoRowsCollection;} set { x__NoRowsCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="DataSetName",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public DataSetNameCollection x__DataSetNameCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public DataSetNameCollection DataSetNameCollection { get { if (x__DataSetNameCollection == null) { x__DataSetNameCollection = new DataSetNameCollection(); } return x__DataSetNameCollection;} set { x__DataSetNameCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="PageBreakAtStart",Type=typeof(bool),DataType="boolean",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public PageBreakAtStartCollection x__PageBreakAtStartCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public PageBreakAtStartCollection PageBreakAtStartCollection { get { if (x__PageBreakAtStartCollection == null) { x__PageBreakAtStartCollection = new PageBreakAtStartCollection(); } return x__PageBreakAtStartCollection;} set { x__PageBreakAtStartCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="PageBreakAtEnd",Type=typeof(bool),DataType="boolean",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public PageBreakAtEndCollection x__PageBreakAtEndCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public PageBreakAtEndCollection PageBreakAtEndCollection { get { if (x__PageBreakAtEndCollection == null) { x__PageBreakAtEndCollection = new PageBreakAtEndCollection(); } return x__PageBreakAtEndCollection;} set { x__PageBreakAtEndCollection = value;} }

           /// <summary>
           /// One FiltersType item per Filters element.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="Filters",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(FiltersType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public FiltersTypeCollection x__FiltersCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public FiltersTypeCollection FiltersCollection { get { if (x__FiltersCollection == null) { x__FiltersCollection = new FiltersTypeCollection(); } return x__FiltersCollection;} set { x__FiltersCollection = value;} }

           /// <summary>
           /// TableColumns, Header, TableGroups, Details and Footer each map their element to a
           /// typed item collection in the same way as Style.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="TableColumns",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(TableColumnsType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public TableColumnsTypeCollection x__TableColumnsCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public TableColumnsTypeCollection TableColumnsCollection { get { if (x__TableColumnsCollection == null) { x__TableColumnsCollection = new TableColumnsTypeCollection(); } return x__TableColumnsCollection;} set { x__TableColumnsCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="Header",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(HeaderType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public HeaderTypeCollection x__HeaderCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public HeaderTypeCollection HeaderCollection { get { if (x__HeaderCollection == null) { x__HeaderCollection = new HeaderTypeCollection(); } return x__HeaderCollection;} set { x__HeaderCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="TableGroups",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(TableGroupsType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public TableGroupsTypeCollection x__TableGroupsCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public TableGroupsTypeCollection TableGroupsCollection { get { if (x__TableGroupsCollection == null) { x__TableGroupsCollection = new TableGroupsTypeCollection(); } return x__TableGroupsCollection;} set { x__TableGroupsCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="Details",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(DetailsType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public DetailsTypeCollection x__DetailsCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public DetailsTypeCollection DetailsCollection { get { if (x__DetailsCollection == null) { x__DetailsCollection = new DetailsTypeCollection(); } return x__DetailsCollection;} set { x__DetailsCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="Footer",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(FooterType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public FooterTypeCollection x__FooterCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public FooterTypeCollection FooterCollection { get { if (x__FooterCollection == null) { x__FooterCollection = new FooterTypeCollection(); } return x__FooterCollection;} set { x__FooterCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="FillPage",Type=typeof(bool),DataType="boolean",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public FillPageCollection x__FillPageCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public FillPageCollection FillPageCollection { get { if (x__FillPageCollection == null) { x__FillPageCollection = new FillPageCollection(); } return x__FillPageCollection;} set { x__FillPageCollection = value;} }

          /// <summary>
          /// DataElementName is mapped like ToolTip. DataElementOutput below gets DataElementOutput
          /// items through its Type setting.
          /// </summary>
          [System.Xml.Serialization.XmlElementAttribute(ElementName="DataElementName",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public DataElementNameCollection x__DataElementNameCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public DataElementNameCollection DataElementNameCollection { get { if (x__DataElementNameCollection == null) { x__DataElementNameCollection = new DataElementNameCollection(); } return x__DataElementNameCollection;} set { x__DataElementNameCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="DataElementOutput",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(DataElementOutput), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public DataElementOutputCollection x__DataElementOutputCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public DataElementOutputCollection DataElementOutputCollection { get { if (x__DataElementOutputCollection == null) { x__DataElementOutputCollection = new DataElementOutputCollection(); } return x__DataElementOutputCollection;} set { x__DataElementOutputCollection = value;} }

          /// <summary>
          /// DetailDataElementName, DetailDataCollectionName and DetailDataElementOutput repeat the
          /// pattern of the three DataElement members above.
          /// </summary>
          [System.Xml.Serialization.XmlElementAttribute(ElementName="DetailDataElementName",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public DetailDataElementNameCollection x__DetailDataElementNameCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public DetailDataElementNameCollection DetailDataElementNameCollection { get { if (x__DetailDataElementNameCollection == null) { x__DetailDataElementNameCollection = new DetailDataElementNameCollection(); } return x__DetailDataElementNameCollection;} set { x__DetailDataElementNameCollection = value;} }

          [System.Xml.Serialization.XmlElementAttribute(ElementName="DetailDataCollectionName",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public DetailDataCollectionNameCollection x__DetailDataCollectionNameCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public DetailDataCollectionNameCollection DetailDataCollectionNameCollection { get { if (x__DetailDataCollectionNameCollection == null) { x__DetailDataCollectionNameCollection = new DetailDataCollectionNameCollection(); } return x__DetailDataCollectionNameCollection;} set { x__DetailDataCollectionNameCollection = value;} }

           [System.Xml.Serialization.XmlElementAttribute(ElementName="DetailDataElementOutput",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(DetailDataElementOutput), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public DetailDataElementOutputCollection x__DetailDataElementOutputCollection;

		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public DetailDataElementOutputCollection DetailDataElementOutputCollection { get { if (x__DetailDataElementOutputCollection == null) { x__DetailDataElementOutputCollection = new DetailDataElementOutputCollection(); } return x__DetailDataElementOutputCollection;} set { x__DetailDataElementOutputCollection = value;} }

          /// <summary>
          /// Receives a child element that no other member maps. The field is a single XmlElement,
          /// not an array, so it holds one such element rather than a list.
          /// </summary>
          [System.Xml.Serialization.XmlAnyElementAttribute()]
          public System.Xml.XmlElement Any;
     }

     /// <summary>
     /// Holds the ColumnGrouping children and forwards list operations to that one collection. The
     /// class declares no base type or interface, so XmlSerializer treats it as an ordinary class
     /// with a collection field. C# foreach still works on it, because the compiler accepts any
     /// public GetEnumerator method.
     /// </summary>
     [System.Serializable()]
     [System.Xml.Serialization.XmlTypeAttribute(TypeName="ColumnGroupingsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
     [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
     public class ColumnGroupingsType {
          /// <summary>
          /// Catches attributes on the element that no member maps, so they are kept when the
          /// document is written again.
          /// </summary>
          [System.Xml.Serialization.XmlAnyAttributeAttribute()]
          public System.Xml.XmlAttribute[] AnyAttr;
          
           /// <summary>
           /// Each ColumnGrouping child becomes one ColumnGroupingType item, written back as a flat
           /// run of ColumnGrouping elements.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="ColumnGrouping",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(ColumnGroupingType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public ColumnGroupingTypeCollection x__ColumnGroupingCollection;

		  /// <summary>
		  /// Every list member below goes through this property rather than the field. Each one
		  /// therefore creates the empty collection on first use and never reaches a null field.
		  /// </summary>
		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public ColumnGroupingTypeCollection ColumnGroupingCollection { get { if (x__ColumnGroupingCollection == null) { x__ColumnGroupingCollection = new ColumnGroupingTypeCollection(); } return x__ColumnGroupingCollection;} set { x__ColumnGroupingCollection = value;} }

          /// <summary>
          /// DispId -4 is the COM identifier for a new enumerator, so COM clients can enumerate
          /// this object. Enumeration goes through the property, so a grouping with nothing loaded
          /// yields an empty sequence instead of failing.
          /// </summary>
          [System.Runtime.InteropServices.DispId(-4)]
          public System.Collections.IEnumerator GetEnumerator()
          {
               return this.ColumnGroupingCollection.GetEnumerator();
          }
          /// <summary>
          /// Forwards to the collection's Add and returns whatever that call returns, creating the
          /// collection first if the field is still null.
          /// </summary>
          public ColumnGroupingType Add(ColumnGroupingType obj)
          {
               return this.ColumnGroupingCollection.Add(obj);
          }
          /// <summary>
          /// Read-only indexer into the collection. Any check on the index is left to the
          /// collection. XmlIgnore keeps it out of the serialized form.
          /// </summary>
          [System.Xml.Serialization.XmlIgnore()]
          public ColumnGroupingType this[int index]
          {
               get { return this.ColumnGroupingCollection[index]; }
          }
          /// <summary>
          /// Reading Count on a grouping with nothing loaded creates the empty collection and
          /// returns 0.
          /// </summary>
          [System.Xml.Serialization.XmlIgnore()]
          public int Count
          {
               get { return this.ColumnGroupingCollection.Count; }
          }
          /// <summary>
          /// Empties the existing collection in place rather than setting the field to null. Any
          /// caller that still holds the collection sees it become empty.
          /// </summary>
          public void Clear() { this.ColumnGroupingCollection.Clear(); }
          /// <summary>
          /// Removes by position and hands back the removed item.
          /// </summary>
          public ColumnGroupingType Remove(int index) 
          {
               // The item is looked up before removal so it can be returned. For example, with
               // groupings A, B and C, Remove(1) reads B, removes it and returns B, leaving A and
               // C.
               ColumnGroupingType retobj = this.ColumnGroupingCollection[index];
               // Removal here goes through the collection's object-based Remove, not a removal by
               // position.
               this.ColumnGroupingCollection.Remove(retobj);
               return retobj;
          }
          /// <summary>
          /// The cast sends the call to ArrayList.Remove, which removes the first element equal to
          /// obj and does nothing if none matches. The cast throws InvalidCastException if the
          /// collection is not an ArrayList.
          /// </summary>
          public void Remove(object obj) 
          {
               ((System.Collections.ArrayList)this.ColumnGroupingCollection).Remove(obj);
          }
     }

     /// <summary>
     /// Wraps the Axis children of a value axis. Unlike ColumnGroupingsType it offers no list
     /// members, so callers work through AxisCollection directly.
     /// </summary>
     [System.Serializable()]
     [System.Xml.Serialization.XmlTypeAttribute(TypeName="ValueAxisType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
     [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
     public class ValueAxisType {
          /// <summary>
          /// Unknown attributes on the element are kept here, as in the other types.
          /// </summary>
          [System.Xml.Serialization.XmlAnyAttributeAttribute()]
          public System.Xml.XmlAttribute[] AnyAttr;
          
           /// <summary>
           /// Each Axis child element becomes one AxisType item in a flat, unwrapped collection.
           /// </summary>
           [System.Xml.Serialization.XmlElementAttribute(ElementName="Axis",IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Type=typeof(AxisType), Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
          [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
          public AxisTypeCollection x__AxisCollection;

		  /// <summary>
		  /// Lazily creates the empty collection on first read, like every other collection
		  /// property here.
		  /// </summary>
		  [System.Xml.Serialization.XmlIgnoreAttribute()]
          public AxisTypeCollection AxisCollection { get { if (x__AxisCollection == null) { x__AxisCollection = new AxisTypeCollection(); } return x__AxisCollection;} set { x__AxisCollection = value;} }

          /// <summary>
          /// Holds one child element that no other member maps.
          /// </summary>
          [System.Xml.Serialization.XmlAnyElementAttribute()]
          public System.Xml.XmlElement Any;
     }
}
