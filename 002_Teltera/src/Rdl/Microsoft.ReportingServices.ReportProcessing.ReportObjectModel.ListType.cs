/*
 * Maps the ListType schema type of the 2005/01 report definition namespace for XmlSerializer. The
 * Name attribute binds to a plain string, and every kind of child element is held in its own
 * collection field with one item per occurrence, so two Top children give two items in document
 * order. Each field has a matching property that the serializer ignores. The getter creates the
 * collection on first read, and the setter stores whatever reference it is given. Attributes and
 * child elements that bind to no member land in AnyAttr and Any. No initialization step is needed
 * before using any property.
 */
namespace Rdl
{
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ListType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Serializable()]
    public class ListType
    {
        
        /// <summary>
        /// Bound to the Name attribute with schema type normalizedString. Unlike the collections,
        /// it has no lazy default, so it stays null when the input carries no Name, and a null
        /// value is left out on output.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="normalizedString")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string x__Name;
        
        /// <summary>
        /// Collects attributes other than Name, since Name is already bound to x__Name. The
        /// serializer emits these attributes again on output.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// One StyleType item per qualified Style child; PlotAreaType uses the same StyleType
        /// mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.StyleType), ElementName="Style", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.StyleTypeCollection x__StyleCollection;
        
        /// <summary>
        /// One ActionType item per Action child; IsNullable=false means no xsi:nil marker is
        /// written for these elements.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.ActionType), ElementName="Action", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.ActionTypeCollection x__ActionCollection;
        
        /// <summary>
        /// Top has no Type argument, so the item type comes from TopCollection itself, and its text
        /// is declared as schema normalizedString. Left, Height and Width below follow the same
        /// pattern.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Top", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.TopCollection x__TopCollection;
        
        /// <summary>
        /// Matches only Left children in the reportdefinition namespace. An unqualified Left, or
        /// one in another namespace, does not bind here and falls to Any.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Left", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.LeftCollection x__LeftCollection;
        
        /// <summary>
        /// Height children, read and written as normalizedString text like Top and Left.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Height", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.HeightCollection x__HeightCollection;
        
        /// <summary>
        /// Width children, the last of the four collections that share the normalizedString
        /// mapping.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Width", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.WidthCollection x__WidthCollection;
        
        /// <summary>
        /// ZIndex items are handled as schema int. An input of 3 becomes the int 3, while text that
        /// is not an integer makes deserialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(int), ElementName="ZIndex", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="int", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.ZIndexCollection x__ZIndexCollection;
        
        /// <summary>
        /// Visibility children mapped to VisibilityType, the same mapping DetailsType uses for its
        /// Visibility element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.VisibilityType), ElementName="Visibility", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.VisibilityTypeCollection x__VisibilityCollection;
        
        /// <summary>
        /// ToolTip children. No Type or DataType is given, so both the item type and its XML form
        /// follow from ToolTipCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ToolTip", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.ToolTipCollection x__ToolTipCollection;
        
        /// <summary>
        /// Label children, mapped the same way as ToolTip, with the item type taken from
        /// LabelCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Label", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.LabelCollection x__LabelCollection;
        
        /// <summary>
        /// LinkToChild children, typed by their collection rather than by the attribute.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="LinkToChild", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.LinkToChildCollection x__LinkToChildCollection;
        
        /// <summary>
        /// Bookmark children in the reportdefinition namespace, one item per occurrence.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Bookmark", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.BookmarkCollection x__BookmarkCollection;
        
        /// <summary>
        /// RepeatWith children. Like every collection here, it is null after parsing input that has
        /// no such element, until the getter is read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="RepeatWith", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.RepeatWithCollection x__RepeatWithCollection;
        
        /// <summary>
        /// CustomProperties children; each element read becomes one CustomPropertiesType object in
        /// this collection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.CustomPropertiesType), ElementName="CustomProperties", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.CustomPropertiesTypeCollection x__CustomPropertiesCollection;
        
        /// <summary>
        /// KeepTogether items are bool with schema type boolean. An input of true or 1 gives true,
        /// false or 0 gives false, and output is written as true or false.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="KeepTogether", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.KeepTogetherCollection x__KeepTogetherCollection;
        
        /// <summary>
        /// NoRows children. The attribute names only the element, so the item type and text form
        /// come from NoRowsCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="NoRows", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.NoRowsCollection x__NoRowsCollection;
        
        /// <summary>
        /// DataSetName children in the reportdefinition namespace, one collection item per element
        /// read.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DataSetName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.DataSetNameCollection x__DataSetNameCollection;
        
        /// <summary>
        /// PageBreakAtStart items use the same bool and boolean mapping as KeepTogether.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="PageBreakAtStart", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.PageBreakAtStartCollection x__PageBreakAtStartCollection;
        
        /// <summary>
        /// PageBreakAtEnd items are also bool with schema boolean, so a value such as yes fails to
        /// parse.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="PageBreakAtEnd", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.PageBreakAtEndCollection x__PageBreakAtEndCollection;
        
        /// <summary>
        /// Filters children; each Filters element becomes one FiltersType in this collection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.FiltersType), ElementName="Filters", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.FiltersTypeCollection x__FiltersCollection;
        
        /// <summary>
        /// Grouping children mapped to GroupingType, the same mapping DetailsType declares for its
        /// Grouping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.GroupingType), ElementName="Grouping", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.GroupingTypeCollection x__GroupingCollection;
        
        /// <summary>
        /// Sorting children mapped to SortingType, likewise shared with DetailsType.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.SortingType), ElementName="Sorting", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.SortingTypeCollection x__SortingCollection;
        
        /// <summary>
        /// ReportItems children mapped to ReportItemsType; MatrixCellType binds the same element in
        /// the same way.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.ReportItemsType), ElementName="ReportItems", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.ReportItemsTypeCollection x__ReportItemsCollection;
        
        /// <summary>
        /// FillPage items, bool with schema boolean like the other flag elements above.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(bool), ElementName="FillPage", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="boolean", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.FillPageCollection x__FillPageCollection;
        
        /// <summary>
        /// DataInstanceName children, typed by DataInstanceNameCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DataInstanceName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.DataInstanceNameCollection x__DataInstanceNameCollection;
        
        /// <summary>
        /// Each DataInstanceElementOutput child is read as a Rdl.DataInstanceElementOutput value,
        /// named explicitly through Type.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.DataInstanceElementOutput), ElementName="DataInstanceElementOutput", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.DataInstanceElementOutputCollection x__DataInstanceElementOutputCollection;
        
        /// <summary>
        /// DataElementName children, typed by DataElementNameCollection.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DataElementName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.DataElementNameCollection x__DataElementNameCollection;
        
        /// <summary>
        /// DataElementOutput children read as Rdl.DataElementOutput values, the same pattern as
        /// DataInstanceElementOutput.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(Rdl.DataElementOutput), ElementName="DataElementOutput", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Rdl.DataElementOutputCollection x__DataElementOutputCollection;
        
        /// <summary>
        /// Receives a child element that matches none of the names and namespace above. It is a
        /// single XmlElement, not an array.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;

        /// <summary>
        /// Plain pass-through to x__Name with no lazy default, so it returns null when no Name was
        /// read or set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public System.String Name
        {
            get
            {
                return this.x__Name;
            }
            set
            {
                this.x__Name = value;
            }
        }

        /// <summary>
        /// Hidden from the serializer so that only x__StyleCollection maps the Style element. The
        /// getter turns a null field into a new collection and keeps it, so later reads return that
        /// same instance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.StyleTypeCollection StyleCollection
        {
            get
            {
                // This null check lets callers add Style items to a list that was parsed with no
                // Style children, without creating the collection first.
                if ((this.x__StyleCollection == null)) {
                    this.x__StyleCollection = new Rdl.StyleTypeCollection();
                }
                return this.x__StyleCollection;
            }
            // Stores the given reference as is. Assigning null clears the field, and the next get
            // creates a fresh collection.
            set
            {
                this.x__StyleCollection = value;
            }
        }
        
        /// <summary>
        /// Same lazy pattern for Action. Because the getter assigns the field, one read leaves
        /// x__ActionCollection non-null, and an empty collection writes no Action elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.ActionTypeCollection ActionCollection
        {
            get
            {
                if ((this.x__ActionCollection == null)) {
                    this.x__ActionCollection = new Rdl.ActionTypeCollection();
                }
                return this.x__ActionCollection;
            }
            set
            {
                this.x__ActionCollection = value;
            }
        }
        
        /// <summary>
        /// This property never returns null. A caller that needs to know whether Top was present
        /// must check x__TopCollection for null instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.TopCollection TopCollection
        {
            get
            {
                if ((this.x__TopCollection == null)) {
                    this.x__TopCollection = new Rdl.TopCollection();
                }
                return this.x__TopCollection;
            }
            set
            {
                this.x__TopCollection = value;
            }
        }

        /// <summary>
        /// Left items with the same lazy creation. A collection assigned through the setter is
        /// shared with the caller, so changes made through either reference appear in both.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.LeftCollection LeftCollection
        {
            get
            {
                if ((this.x__LeftCollection == null)) {
                    this.x__LeftCollection = new Rdl.LeftCollection();
                }
                return this.x__LeftCollection;
            }
            set
            {
                this.x__LeftCollection = value;
            }
        }
        
        /// <summary>
        /// Height items. Reading this before serializing adds no output, because the newly created
        /// collection holds nothing.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.HeightCollection HeightCollection
        {
            get
            {
                if ((this.x__HeightCollection == null)) {
                    this.x__HeightCollection = new Rdl.HeightCollection();
                }
                return this.x__HeightCollection;
            }
            set
            {
                this.x__HeightCollection = value;
            }
        }
        
        /// <summary>
        /// Width items under the same lazy get and direct set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.WidthCollection WidthCollection
        {
            get
            {
                if ((this.x__WidthCollection == null)) {
                    this.x__WidthCollection = new Rdl.WidthCollection();
                }
                return this.x__WidthCollection;
            }
            set
            {
                this.x__WidthCollection = value;
            }
        }

        /// <summary>
        /// ZIndex items. For example, after parsing a list with no ZIndex element the field is
        /// null; the first read creates a collection, and a second read returns that same object.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.ZIndexCollection ZIndexCollection
        {
            get
            {
                if ((this.x__ZIndexCollection == null)) {
                    this.x__ZIndexCollection = new Rdl.ZIndexCollection();
                }
                return this.x__ZIndexCollection;
            }
            set
            {
                this.x__ZIndexCollection = value;
            }
        }
        
        /// <summary>
        /// Visibility items through the same lazy getter shape as VisibilityCollection in
        /// DetailsType.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.VisibilityTypeCollection VisibilityCollection
        {
            get
            {
                if ((this.x__VisibilityCollection == null)) {
                    this.x__VisibilityCollection = new Rdl.VisibilityTypeCollection();
                }
                return this.x__VisibilityCollection;
            }
            set
            {
                this.x__VisibilityCollection = value;
            }
        }
        
        /// <summary>
        /// ToolTip items; the setter does no checking or copying of what it receives.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.ToolTipCollection ToolTipCollection
        {
            get
            {
                if ((this.x__ToolTipCollection == null)) {
                    this.x__ToolTipCollection = new Rdl.ToolTipCollection();
                }
                return this.x__ToolTipCollection;
            }
            set
            {
                this.x__ToolTipCollection = value;
            }
        }
        
        /// <summary>
        /// Label items, created on first read and stored in x__LabelCollection from then on.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.LabelCollection LabelCollection
        {
            get
            {
                if ((this.x__LabelCollection == null)) {
                    this.x__LabelCollection = new Rdl.LabelCollection();
                }
                return this.x__LabelCollection;
            }
            set
            {
                this.x__LabelCollection = value;
            }
        }
        
        /// <summary>
        /// LinkToChild items, created on first read and replaceable through the setter.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.LinkToChildCollection LinkToChildCollection
        {
            get
            {
                if ((this.x__LinkToChildCollection == null)) {
                    this.x__LinkToChildCollection = new Rdl.LinkToChildCollection();
                }
                return this.x__LinkToChildCollection;
            }
            set
            {
                this.x__LinkToChildCollection = value;
            }
        }
        
        /// <summary>
        /// Bookmark items with the lazy getter. Assigning another ListType's collection here makes
        /// both lists share one instance.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.BookmarkCollection BookmarkCollection
        {
            get
            {
                if ((this.x__BookmarkCollection == null)) {
                    this.x__BookmarkCollection = new Rdl.BookmarkCollection();
                }
                return this.x__BookmarkCollection;
            }
            set
            {
                this.x__BookmarkCollection = value;
            }
        }

        /// <summary>
        /// RepeatWith items, never null when read through this property.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.RepeatWithCollection RepeatWithCollection
        {
            get
            {
                if ((this.x__RepeatWithCollection == null)) {
                    this.x__RepeatWithCollection = new Rdl.RepeatWithCollection();
                }
                return this.x__RepeatWithCollection;
            }
            set
            {
                this.x__RepeatWithCollection = value;
            }
        }
        
        /// <summary>
        /// CustomProperties items as CustomPropertiesType objects, created on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.CustomPropertiesTypeCollection CustomPropertiesCollection
        {
            get
            {
                if ((this.x__CustomPropertiesCollection == null)) {
                    this.x__CustomPropertiesCollection = new Rdl.CustomPropertiesTypeCollection();
                }
                return this.x__CustomPropertiesCollection;
            }
            set
            {
                this.x__CustomPropertiesCollection = value;
            }
        }
        
        /// <summary>
        /// KeepTogether flags, created on first read. Serialization writes each item through the
        /// bool mapping declared on the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.KeepTogetherCollection KeepTogetherCollection
        {
            get
            {
                if ((this.x__KeepTogetherCollection == null)) {
                    this.x__KeepTogetherCollection = new Rdl.KeepTogetherCollection();
                }
                return this.x__KeepTogetherCollection;
            }
            set
            {
                this.x__KeepTogetherCollection = value;
            }
        }
        
        /// <summary>
        /// NoRows items with the same lazy creation and direct assignment.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.NoRowsCollection NoRowsCollection
        {
            get
            {
                if ((this.x__NoRowsCollection == null)) {
                    this.x__NoRowsCollection = new Rdl.NoRowsCollection();
                }
                return this.x__NoRowsCollection;
            }
            set
            {
                this.x__NoRowsCollection = value;
            }
        }
        
        /// <summary>
        /// DataSetName items. A null passed to the setter is replaced by a new collection on the
        /// next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.DataSetNameCollection DataSetNameCollection
        {
            get
            {
                if ((this.x__DataSetNameCollection == null)) {
                    this.x__DataSetNameCollection = new Rdl.DataSetNameCollection();
                }
                return this.x__DataSetNameCollection;
            }
            set
            {
                this.x__DataSetNameCollection = value;
            }
        }

        /// <summary>
        /// PageBreakAtStart flags, created lazily like KeepTogether.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.PageBreakAtStartCollection PageBreakAtStartCollection
        {
            get
            {
                if ((this.x__PageBreakAtStartCollection == null)) {
                    this.x__PageBreakAtStartCollection = new Rdl.PageBreakAtStartCollection();
                }
                return this.x__PageBreakAtStartCollection;
            }
            set
            {
                this.x__PageBreakAtStartCollection = value;
            }
        }
        
        /// <summary>
        /// PageBreakAtEnd flags, created lazily and serialized through the boolean mapping on the
        /// field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.PageBreakAtEndCollection PageBreakAtEndCollection
        {
            get
            {
                if ((this.x__PageBreakAtEndCollection == null)) {
                    this.x__PageBreakAtEndCollection = new Rdl.PageBreakAtEndCollection();
                }
                return this.x__PageBreakAtEndCollection;
            }
            set
            {
                this.x__PageBreakAtEndCollection = value;
            }
        }

        /// <summary>
        /// Filters items as FiltersType objects, created on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.FiltersTypeCollection FiltersCollection
        {
            get
            {
                if ((this.x__FiltersCollection == null)) {
                    this.x__FiltersCollection = new Rdl.FiltersTypeCollection();
                }
                return this.x__FiltersCollection;
            }
            set
            {
                this.x__FiltersCollection = value;
            }
        }
        
        /// <summary>
        /// Grouping items, with the same accessor shape as DetailsType.GroupingCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.GroupingTypeCollection GroupingCollection
        {
            get
            {
                if ((this.x__GroupingCollection == null)) {
                    this.x__GroupingCollection = new Rdl.GroupingTypeCollection();
                }
                return this.x__GroupingCollection;
            }
            set
            {
                this.x__GroupingCollection = value;
            }
        }
        
        /// <summary>
        /// Sorting items, likewise matching DetailsType.SortingCollection.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.SortingTypeCollection SortingCollection
        {
            get
            {
                if ((this.x__SortingCollection == null)) {
                    this.x__SortingCollection = new Rdl.SortingTypeCollection();
                }
                return this.x__SortingCollection;
            }
            set
            {
                this.x__SortingCollection = value;
            }
        }
        
        /// <summary>
        /// ReportItems items, created on first read; MatrixCellType exposes the same collection
        /// type in the same way.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.ReportItemsTypeCollection ReportItemsCollection
        {
            get
            {
                if ((this.x__ReportItemsCollection == null)) {
                    this.x__ReportItemsCollection = new Rdl.ReportItemsTypeCollection();
                }
                return this.x__ReportItemsCollection;
            }
            set
            {
                this.x__ReportItemsCollection = value;
            }
        }

        /// <summary>
        /// FillPage flags, created lazily on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.FillPageCollection FillPageCollection
        {
            get
            {
                if ((this.x__FillPageCollection == null)) {
                    this.x__FillPageCollection = new Rdl.FillPageCollection();
                }
                return this.x__FillPageCollection;
            }
            set
            {
                this.x__FillPageCollection = value;
            }
        }
        
        /// <summary>
        /// DataInstanceName items, created lazily on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.DataInstanceNameCollection DataInstanceNameCollection
        {
            get
            {
                if ((this.x__DataInstanceNameCollection == null)) {
                    this.x__DataInstanceNameCollection = new Rdl.DataInstanceNameCollection();
                }
                return this.x__DataInstanceNameCollection;
            }
            set
            {
                this.x__DataInstanceNameCollection = value;
            }
        }
        
        /// <summary>
        /// DataInstanceElementOutput items, created lazily; the setter stores the reference
        /// unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.DataInstanceElementOutputCollection DataInstanceElementOutputCollection
        {
            get
            {
                if ((this.x__DataInstanceElementOutputCollection == null)) {
                    this.x__DataInstanceElementOutputCollection = new Rdl.DataInstanceElementOutputCollection();
                }
                return this.x__DataInstanceElementOutputCollection;
            }
            set
            {
                this.x__DataInstanceElementOutputCollection = value;
            }
        }

        /// <summary>
        /// DataElementName items, created lazily on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.DataElementNameCollection DataElementNameCollection
        {
            get
            {
                if ((this.x__DataElementNameCollection == null)) {
                    this.x__DataElementNameCollection = new Rdl.DataElementNameCollection();
                }
                return this.x__DataElementNameCollection;
            }
            set
            {
                this.x__DataElementNameCollection = value;
            }
        }
        
        /// <summary>
        /// DataElementOutput items, the last collection accessor, with the same get and set
        /// behavior as the others.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Rdl.DataElementOutputCollection DataElementOutputCollection
        {
            get
            {
                if ((this.x__DataElementOutputCollection == null)) {
                    this.x__DataElementOutputCollection = new Rdl.DataElementOutputCollection();
                }
                return this.x__DataElementOutputCollection;
            }
            set
            {
                this.x__DataElementOutputCollection = value;
            }
        }
    }
}
