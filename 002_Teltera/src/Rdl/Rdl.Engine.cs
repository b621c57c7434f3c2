#pragma warning disable 1591

namespace Rdl {
    using System;
    using System.Xml.Serialization;
    /// <summary>
    /// MatrixType  
    ///</summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "MatrixType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class MatrixType {
        
        /// <summary>
        ///Name
        ///</summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="Name", DataType="normalizedString")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string x__Name;
        
        /// <summary>
        ///AnyAttr
        ///</summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        ///Style
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(StyleType), 
            ElementName = "Style", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;
        
        /// <summary>
        ///Action
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(ActionType), 
            ElementName = "Action", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ActionTypeCollection x__ActionCollection;
        
        /// <summary>
        ///Top
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "Top", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "normalizedString", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TopCollection x__TopCollection;
        
        /// <summary>
        ///Left
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "Left", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "normalizedString", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LeftCollection x__LeftCollection;
        
        /// <summary>
        ///Height
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "Height", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "normalizedString", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightCollection x__HeightCollection;
        
        /// <summary>
        ///Width
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "Width", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "normalizedString", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WidthCollection x__WidthCollection;
        
        /// <summary>
        ///ZIndex
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(int), 
            ElementName = "ZIndex", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "int", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ZIndexCollection x__ZIndexCollection;
        
        /// <summary>
        ///Visibility
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(VisibilityType), 
            ElementName = "Visibility", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VisibilityTypeCollection x__VisibilityCollection;
        
        /// <summary>
        ///ToolTip
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "ToolTip", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ToolTipCollection x__ToolTipCollection;
        
        /// <summary>
        ///Label
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "Label", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LabelCollection x__LabelCollection;
        
        /// <summary>
        ///LinkToChild
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "LinkToChild", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LinkToChildCollection x__LinkToChildCollection;
        
        /// <summary>
        ///Bookmark
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "Bookmark", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BookmarkCollection x__BookmarkCollection;
        
        /// <summary>
        ///RepeatWith
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "RepeatWith", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RepeatWithCollection x__RepeatWithCollection;
        
        /// <summary>
        ///CustomProperties
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(CustomPropertiesType), 
            ElementName = "CustomProperties", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CustomPropertiesTypeCollection x__CustomPropertiesCollection;
        
        /// <summary>
        ///KeepTogether
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(bool), 
            ElementName = "KeepTogether", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "boolean", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public KeepTogetherCollection x__KeepTogetherCollection;
        
        /// <summary>
        ///NoRows
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "NoRows", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NoRowsCollection x__NoRowsCollection;
        
        /// <summary>
        ///DataSetName
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "DataSetName", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataSetNameCollection x__DataSetNameCollection;
        
        /// <summary>
        ///PageBreakAtStart
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(bool), 
            ElementName = "PageBreakAtStart", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "boolean", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PageBreakAtStartCollection x__PageBreakAtStartCollection;
        
        /// <summary>
        ///PageBreakAtEnd
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(bool), 
            ElementName = "PageBreakAtEnd", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "boolean", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PageBreakAtEndCollection x__PageBreakAtEndCollection;
        
        /// <summary>
        ///Filters
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(FiltersType), 
            ElementName = "Filters", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FiltersTypeCollection x__FiltersCollection;
        
        /// <summary>
        ///Corner
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(CornerType), 
            ElementName = "Corner", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CornerTypeCollection x__CornerCollection;
        
        /// <summary>
        ///ColumnGroupings
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(ColumnGroupingsType), 
            ElementName = "ColumnGroupings", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ColumnGroupingsTypeCollection x__ColumnGroupingsCollection;
        
        /// <summary>
        ///RowGroupings
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(RowGroupingsType), 
            ElementName = "RowGroupings", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public RowGroupingsTypeCollection x__RowGroupingsCollection;
        
        /// <summary>
        ///MatrixRows
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(MatrixRowsType), 
            ElementName = "MatrixRows", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public MatrixRowsTypeCollection x__MatrixRowsCollection;
        
        /// <summary>
        ///MatrixColumns
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(MatrixColumnsType), 
            ElementName = "MatrixColumns", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public MatrixColumnsTypeCollection x__MatrixColumnsCollection;
        
        /// <summary>
        ///LayoutDirection
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(LayoutDirection), 
            ElementName = "LayoutDirection", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LayoutDirectionCollection x__LayoutDirectionCollection;
        
        /// <summary>
        ///GroupsBeforeRowHeaders
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(int), 
            ElementName = "GroupsBeforeRowHeaders", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            DataType = "int", 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GroupsBeforeRowHeadersCollection x__GroupsBeforeRowHeadersCollection;
        
        /// <summary>
        ///DataElementName
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "DataElementName", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementNameCollection x__DataElementNameCollection;
        
        /// <summary>
        ///DataElementOutput
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(DataElementOutput), 
            ElementName = "DataElementOutput", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DataElementOutputCollection x__DataElementOutputCollection;
        
        /// <summary>
        ///CellDataElementName
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "CellDataElementName", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CellDataElementNameCollection x__CellDataElementNameCollection;
        
        /// <summary>
        ///CellDataElementOutput
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(CellDataElementOutput), 
            ElementName = "CellDataElementOutput", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CellDataElementOutputCollection x__CellDataElementOutputCollection;
        
        /// <summary>
        ///Any
        ///</summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        ///GetSetName
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Name {
            // Returns x__Name exactly as stored, with no lazy default, so the result is null when
            // the source XML had no Name attribute and nothing has been assigned since.
            get {
                return this.x__Name;
            }
            // Writes straight into x__Name, the field the serializer reads, so a value set here
            // becomes the Name attribute on output; assigning null leaves the attribute out of the
            // written XML.
            set {
                this.x__Name = value;
            }
        }

        /// <summary>
        ///StyleCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StyleTypeCollection StyleCollection {
            // Every collection getter in this class follows the same pattern: on first read it
            // creates an empty collection, stores it in the backing field and returns it, so later
            // reads return that same instance. Items added through StyleCollection are therefore
            // what the serializer writes as Style elements, because the serializer reads the
            // x__StyleCollection field and never the property.
            get {
                // This null test is why the getter never returns null, even right after the setter
                // was given null: the next read puts a fresh empty collection in the field.
                if ((this.x__StyleCollection == null)) {
                    this.x__StyleCollection = new StyleTypeCollection();
                }
                // The returned object is the field's own instance, so changes made through it are
                // visible to the serializer without any further assignment.
                return this.x__StyleCollection;
            }
            // Stores the given reference as it is. The caller's collection object is shared, not
            // copied, so later changes the caller makes to it also change what this matrix
            // serializes.
            set {
                this.x__StyleCollection = value;
            }
        }
        
        /// <summary>
        ///ActionCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ActionTypeCollection ActionCollection {
            // A first read on a matrix that had no Action elements creates an empty
            // ActionTypeCollection. For example, a fresh MatrixType returns Count 0 here, and
            // afterwards x__ActionCollection is no longer null.
            get {
                if ((this.x__ActionCollection == null)) {
                    this.x__ActionCollection = new ActionTypeCollection();
                }
                return this.x__ActionCollection;
            }
            // Replaces the whole Action list at once. A null value is accepted and is turned back
            // into an empty collection by the next read of the getter.
            set {
                this.x__ActionCollection = value;
            }
        }
        
        /// <summary>
        ///TopCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TopCollection TopCollection {
            // Holds the Top values, which the field's attribute maps to elements whose contents
            // use the schema type normalizedString. As with the other getters, the first read
            // creates the empty collection.
            get {
                if ((this.x__TopCollection == null)) {
                    this.x__TopCollection = new TopCollection();
                }
                return this.x__TopCollection;
            }
            // Assigning a collection here affects output only because the x__TopCollection field
            // it sets is the member the serializer writes.
            set {
                this.x__TopCollection = value;
            }
        }
        
        /// <summary>
        ///LeftCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LeftCollection LeftCollection {
            // Creates the Left collection lazily. Its field carries the same normalizedString
            // element mapping as Top, Height and Width.
            get {
                if ((this.x__LeftCollection == null)) {
                    this.x__LeftCollection = new LeftCollection();
                }
                return this.x__LeftCollection;
            }
            // The given reference is stored unchanged and shared with the caller, the same as for
            // the other setters in this class.
            set {
                this.x__LeftCollection = value;
            }
        }
        
        /// <summary>
        ///HeightCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public HeightCollection HeightCollection {
            // Lazily creates the Height collection. Code that only reads it, for example to check
            // Count, still leaves a non-null empty collection in x__HeightCollection.
            get {
                if ((this.x__HeightCollection == null)) {
                    this.x__HeightCollection = new HeightCollection();
                }
                return this.x__HeightCollection;
            }
            // Setting null clears the stored list; a later read of the getter makes it empty again
            // instead of returning null.
            set {
                this.x__HeightCollection = value;
            }
        }
        
        /// <summary>
        ///WidthCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WidthCollection WidthCollection {
            // Lazily creates the Width collection, backed by a field whose mapped elements also
            // use normalizedString content.
            get {
                if ((this.x__WidthCollection == null)) {
                    this.x__WidthCollection = new WidthCollection();
                }
                return this.x__WidthCollection;
            }
            set {
                this.x__WidthCollection = value;
            }
        }
        
        /// <summary>
        ///ZIndexCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ZIndexCollection ZIndexCollection {
            // The ZIndex field maps items of type int with schema type int, so values are written
            // as plain integer text such as 3. The getter creates the empty holder on first use.
            get {
                if ((this.x__ZIndexCollection == null)) {
                    this.x__ZIndexCollection = new ZIndexCollection();
                }
                return this.x__ZIndexCollection;
            }
            // Swaps in a new ZIndex list. Because the field and this property share one backing
            // reference, the serializer picks up the new list on the next write.
            set {
                this.x__ZIndexCollection = value;
            }
        }
        
        /// <summary>
        ///VisibilityCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public VisibilityTypeCollection VisibilityCollection {
            // Lazily creates the list of VisibilityType items that the field maps to Visibility
            // elements.
            get {
                if ((this.x__VisibilityCollection == null)) {
                    this.x__VisibilityCollection = new VisibilityTypeCollection();
                }
                return this.x__VisibilityCollection;
            }
            set {
                this.x__VisibilityCollection = value;
            }
        }
        
        /// <summary>
        ///ToolTipCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ToolTipCollection ToolTipCollection {
            // Lazily creates the ToolTip collection; its field has no DataType, so values are
            // written as ordinary string content.
            get {
                if ((this.x__ToolTipCollection == null)) {
                    this.x__ToolTipCollection = new ToolTipCollection();
                }
                return this.x__ToolTipCollection;
            }
            set {
                this.x__ToolTipCollection = value;
            }
        }
        
        /// <summary>
        ///LabelCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LabelCollection LabelCollection {
            // Lazily creates the Label collection; reading it never returns null.
            get {
                if ((this.x__LabelCollection == null)) {
                    this.x__LabelCollection = new LabelCollection();
                }
                return this.x__LabelCollection;
            }
            set {
                this.x__LabelCollection = value;
            }
        }
        
        /// <summary>
        ///LinkToChildCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LinkToChildCollection LinkToChildCollection {
            // Lazily creates the LinkToChild collection so callers can append entries without a
            // prior null check.
            get {
                if ((this.x__LinkToChildCollection == null)) {
                    this.x__LinkToChildCollection = new LinkToChildCollection();
                }
                return this.x__LinkToChildCollection;
            }
            set {
                this.x__LinkToChildCollection = value;
            }
        }
        
        /// <summary>
        ///BookmarkCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public BookmarkCollection BookmarkCollection {
            // Lazily creates the Bookmark collection, which the serializer writes as Bookmark
            // elements from the backing field.
            get {
                if ((this.x__BookmarkCollection == null)) {
                    this.x__BookmarkCollection = new BookmarkCollection();
                }
                return this.x__BookmarkCollection;
            }
            set {
                this.x__BookmarkCollection = value;
            }
        }
        
        /// <summary>
        ///RepeatWithCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public RepeatWithCollection RepeatWithCollection {
            // Lazily creates the RepeatWith collection; the first read stores the new empty
            // instance in its field.
            get {
                if ((this.x__RepeatWithCollection == null)) {
                    this.x__RepeatWithCollection = new RepeatWithCollection();
                }
                return this.x__RepeatWithCollection;
            }
            set {
                this.x__RepeatWithCollection = value;
            }
        }
        
        /// <summary>
        ///CustomPropertiesCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CustomPropertiesTypeCollection CustomPropertiesCollection {
            // Lazily creates the collection of CustomPropertiesType items written as
            // CustomProperties elements.
            get {
                if ((this.x__CustomPropertiesCollection == null)) {
                    this.x__CustomPropertiesCollection = new CustomPropertiesTypeCollection();
                }
                return this.x__CustomPropertiesCollection;
            }
            set {
                this.x__CustomPropertiesCollection = value;
            }
        }
        
        /// <summary>
        ///KeepTogetherCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public KeepTogetherCollection KeepTogetherCollection {
            // The KeepTogether field maps bool items with schema type boolean, so the serializer
            // writes each one as true or false. The getter creates the empty list on first read.
            get {
                if ((this.x__KeepTogetherCollection == null)) {
                    this.x__KeepTogetherCollection = new KeepTogetherCollection();
                }
                return this.x__KeepTogetherCollection;
            }
            // Stores the caller's KeepTogether list without validation or copying; a null value is
            // accepted.
            set {
                this.x__KeepTogetherCollection = value;
            }
        }
        
        /// <summary>
        ///NoRowsCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public NoRowsCollection NoRowsCollection {
            // Lazily creates the NoRows collection; its field writes NoRows elements with ordinary
            // string content.
            get {
                if ((this.x__NoRowsCollection == null)) {
                    this.x__NoRowsCollection = new NoRowsCollection();
                }
                return this.x__NoRowsCollection;
            }
            set {
                this.x__NoRowsCollection = value;
            }
        }
        
        /// <summary>
        ///DataSetNameCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataSetNameCollection DataSetNameCollection {
            // Lazily creates the DataSetName collection, so adding a name works on a matrix read
            // from XML that had none.
            get {
                if ((this.x__DataSetNameCollection == null)) {
                    this.x__DataSetNameCollection = new DataSetNameCollection();
                }
                return this.x__DataSetNameCollection;
            }
            set {
                this.x__DataSetNameCollection = value;
            }
        }
        
        /// <summary>
        ///PageBreakAtStartCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PageBreakAtStartCollection PageBreakAtStartCollection {
            // The PageBreakAtStart field maps bool items written as boolean text. The getter gives
            // an empty list on first use instead of null.
            get {
                if ((this.x__PageBreakAtStartCollection == null)) {
                    this.x__PageBreakAtStartCollection = new PageBreakAtStartCollection();
                }
                return this.x__PageBreakAtStartCollection;
            }
            set {
                this.x__PageBreakAtStartCollection = value;
            }
        }
        
        /// <summary>
        ///PageBreakAtEndCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public PageBreakAtEndCollection PageBreakAtEndCollection {
            // Same lazy creation for PageBreakAtEnd, whose field also maps bool items with schema
            // type boolean.
            get {
                if ((this.x__PageBreakAtEndCollection == null)) {
                    this.x__PageBreakAtEndCollection = new PageBreakAtEndCollection();
                }
                return this.x__PageBreakAtEndCollection;
            }
            set {
                this.x__PageBreakAtEndCollection = value;
            }
        }
        
        /// <summary>
        ///FiltersCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public FiltersTypeCollection FiltersCollection {
            // Lazily creates the list of FiltersType items serialized as Filters elements.
            get {
                if ((this.x__FiltersCollection == null)) {
                    this.x__FiltersCollection = new FiltersTypeCollection();
                }
                return this.x__FiltersCollection;
            }
            set {
                this.x__FiltersCollection = value;
            }
        }
        
        /// <summary>
        ///CornerCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CornerTypeCollection CornerCollection {
            // Lazily creates the list of CornerType items serialized as Corner elements.
            get {
                if ((this.x__CornerCollection == null)) {
                    this.x__CornerCollection = new CornerTypeCollection();
                }
                return this.x__CornerCollection;
            }
            set {
                this.x__CornerCollection = value;
            }
        }
        
        /// <summary>
        ///ColumnGroupingsCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ColumnGroupingsTypeCollection ColumnGroupingsCollection {
            // Lazily creates the ColumnGroupingsType list; reading it on a matrix with no column
            // groupings simply returns an empty collection.
            get {
                if ((this.x__ColumnGroupingsCollection == null)) {
                    this.x__ColumnGroupingsCollection = new ColumnGroupingsTypeCollection();
                }
                return this.x__ColumnGroupingsCollection;
            }
            set {
                this.x__ColumnGroupingsCollection = value;
            }
        }
        
        /// <summary>
        ///RowGroupingsCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public RowGroupingsTypeCollection RowGroupingsCollection {
            // Lazily creates the RowGroupingsType list, in the same way as the column-groupings
            // getter above.
            get {
                if ((this.x__RowGroupingsCollection == null)) {
                    this.x__RowGroupingsCollection = new RowGroupingsTypeCollection();
                }
                return this.x__RowGroupingsCollection;
            }
            set {
                this.x__RowGroupingsCollection = value;
            }
        }
        
        /// <summary>
        ///MatrixRowsCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public MatrixRowsTypeCollection MatrixRowsCollection {
            // Lazily creates the MatrixRowsType list that the serializer maps to MatrixRows
            // elements.
            get {
                if ((this.x__MatrixRowsCollection == null)) {
                    this.x__MatrixRowsCollection = new MatrixRowsTypeCollection();
                }
                return this.x__MatrixRowsCollection;
            }
            set {
                this.x__MatrixRowsCollection = value;
            }
        }
        
        /// <summary>
        ///MatrixColumnsCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public MatrixColumnsTypeCollection MatrixColumnsCollection {
            // Lazily creates the MatrixColumnsType list that the serializer maps to MatrixColumns
            // elements.
            get {
                if ((this.x__MatrixColumnsCollection == null)) {
                    this.x__MatrixColumnsCollection = new MatrixColumnsTypeCollection();
                }
                return this.x__MatrixColumnsCollection;
            }
            set {
                this.x__MatrixColumnsCollection = value;
            }
        }
        
        /// <summary>
        ///LayoutDirectionCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public LayoutDirectionCollection LayoutDirectionCollection {
            // Lazily creates the LayoutDirection collection; its field declares LayoutDirection as
            // the item type used for LayoutDirection elements.
            get {
                if ((this.x__LayoutDirectionCollection == null)) {
                    this.x__LayoutDirectionCollection = new LayoutDirectionCollection();
                }
                return this.x__LayoutDirectionCollection;
            }
            set {
                this.x__LayoutDirectionCollection = value;
            }
        }
        
        /// <summary>
        ///GroupsBeforeRowHeadersCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public GroupsBeforeRowHeadersCollection GroupsBeforeRowHeadersCollection {
            // The GroupsBeforeRowHeaders field maps int items with schema type int, for example
            // written as 2. The getter creates the empty list on first read.
            get {
                if ((this.x__GroupsBeforeRowHeadersCollection == null)) {
                    this.x__GroupsBeforeRowHeadersCollection = new GroupsBeforeRowHeadersCollection();
                }
                return this.x__GroupsBeforeRowHeadersCollection;
            }
            set {
                this.x__GroupsBeforeRowHeadersCollection = value;
            }
        }
        
        /// <summary>
        ///DataElementNameCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataElementNameCollection DataElementNameCollection {
            // Lazily creates the DataElementName collection so callers never receive null from
            // this property.
            get {
                if ((this.x__DataElementNameCollection == null)) {
                    this.x__DataElementNameCollection = new DataElementNameCollection();
                }
                return this.x__DataElementNameCollection;
            }
            set {
                this.x__DataElementNameCollection = value;
            }
        }
        
        /// <summary>
        ///DataElementOutputCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DataElementOutputCollection DataElementOutputCollection {
            // Lazily creates the collection whose field maps items of type DataElementOutput to
            // DataElementOutput elements.
            get {
                if ((this.x__DataElementOutputCollection == null)) {
                    this.x__DataElementOutputCollection = new DataElementOutputCollection();
                }
                return this.x__DataElementOutputCollection;
            }
            set {
                this.x__DataElementOutputCollection = value;
            }
        }
        
        /// <summary>
        ///CellDataElementNameCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CellDataElementNameCollection CellDataElementNameCollection {
            // Lazily creates the CellDataElementName collection, using the same null-then-create
            // rule as every other getter in this class.
            get {
                if ((this.x__CellDataElementNameCollection == null)) {
                    this.x__CellDataElementNameCollection = new CellDataElementNameCollection();
                }
                return this.x__CellDataElementNameCollection;
            }
            set {
                this.x__CellDataElementNameCollection = value;
            }
        }
        
        /// <summary>
        ///CellDataElementOutputCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public CellDataElementOutputCollection CellDataElementOutputCollection {
            // The last lazy getter in MatrixType. It creates the CellDataElementOutput list on
            // first read, and like the others it shares its instance with the field the serializer
            // writes.
            get {
                if ((this.x__CellDataElementOutputCollection == null)) {
                    this.x__CellDataElementOutputCollection = new CellDataElementOutputCollection();
                }
                return this.x__CellDataElementOutputCollection;
            }
            // Replaces the CellDataElementOutput list by reference; null is accepted and becomes
            // an empty list on the next read.
            set {
                this.x__CellDataElementOutputCollection = value;
            }
        }
    }
    
    /// <summary>
    /// StaticCategoriesType
    ///</summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "StaticCategoriesType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class StaticCategoriesType {
        
        /// <summary>
        ///AnyAttr
        ///</summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        ///StaticMember
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            Type = typeof(StaticMemberType), 
            ElementName = "StaticMember", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StaticMemberTypeCollection x__StaticMemberCollection;
        /// <summary>
        /// Dispatch id -4 is the COM id for a new-enumerator member, so COM callers that enumerate
        /// this object are routed to GetEnumerator. The method's name and return type also let C#
        /// foreach loop over the object directly.
        /// </summary>
        [System.Runtime.InteropServices.DispId(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            // Goes through the StaticMemberCollection property, not the field, so enumerating a
            // fresh instance first creates an empty collection and then yields no items instead of
            // throwing on null.
            return this.StaticMemberCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Forwards to the collection's Add and returns whatever that call returns. This lets
        /// callers build StaticMember content on this object without reaching into
        /// StaticMemberCollection.
        /// </summary>
        public StaticMemberType Add(StaticMemberType obj) {
            return this.StaticMemberCollection.Add(obj);
        }

        /// <summary>
        ///StaticMember indexer
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StaticMemberType this[int index] {
            // Read-only indexer: there is no setter, so an item is replaced by removing it and
            // adding another, or by working on StaticMemberCollection directly. Range checking for
            // index belongs to the collection's own indexer.
            get {
                return this.StaticMemberCollection[index];
            }
        }
        
        /// <summary>
        /// Marked XmlIgnore, like the indexer, so the serializer maps only the
        /// x__StaticMemberCollection field for this type's content.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            // Reads through the lazy property, so on a new instance this returns 0 and also leaves
            // an empty collection in the field.
            get {
                return StaticMemberCollection.Count;
            }
        }
        
        /// <summary>
        /// Empties the collection in place. The field keeps the same instance, so any caller still
        /// holding that collection sees it empty too, and a later serialization writes no
        /// StaticMember elements.
        /// </summary>
        public void Clear() {
            StaticMemberCollection.Clear();
        }
        
        /// <summary>
        /// Looks up the item at index, removes that object through the collection's Remove, and
        /// returns it. For example, with items A, B and C, Remove(1) reads B, removes it and
        /// returns B, leaving A and C.
        /// </summary>
        public StaticMemberType Remove(int index) {
            // The item is read before removal so the method can return it; an invalid index fails
            // here, before anything is removed.
            StaticMemberType _obj = StaticMemberCollection[index];
            StaticMemberCollection.Remove(_obj);
            return _obj;
        }
        
        /// <summary>
        /// Because of overload resolution, calling Remove with an int argument, such as Remove(0),
        /// binds to Remove(int) above and removes by position; this overload is chosen only for
        /// non-int arguments and removes by value. It requires the collection to be an ArrayList at
        /// run time, or the cast throws InvalidCastException. Unlike Remove(int), it returns
        /// nothing, so callers cannot tell whether anything was removed.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)StaticMemberCollection).Remove(obj);
        }
        
        /// <summary>
        ///StaticMemberCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StaticMemberTypeCollection StaticMemberCollection {
            // The single backing store that all the forwarding members above use. The first read
            // creates an empty StaticMemberTypeCollection so none of them has to check for null.
            get {
                if ((this.x__StaticMemberCollection == null)) {
                    this.x__StaticMemberCollection = new StaticMemberTypeCollection();
                }
                return this.x__StaticMemberCollection;
            }
            // Replacing the collection here changes what GetEnumerator, Add, the indexer, Count,
            // Clear and both Remove overloads act on from then on, because each one reads it
            // through this property.
            set {
                this.x__StaticMemberCollection = value;
            }
        }
    }
    
    /// <summary>
    /// UserSortType
    ///</summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "UserSortType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class UserSortType {
        
        /// <summary>
        ///AnyAttr
        ///</summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        ///SortExpression
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "SortExpression", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SortExpressionCollection x__SortExpressionCollection;
        
        /// <summary>
        ///SortExpressionScope
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "SortExpressionScope", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SortExpressionScopeCollection x__SortExpressionScopeCollection;
        
        /// <summary>
        ///SortTarget
        ///</summary>
        [System.Xml.Serialization.XmlElementAttribute(
            ElementName = "SortTarget", 
            IsNullable = false, 
            Form = System.Xml.Schema.XmlSchemaForm.Qualified, 
            Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SortTargetCollection x__SortTargetCollection;
        
        /// <summary>
        ///Any
        ///</summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        ///GetSetSortExpressionCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public SortExpressionCollection SortExpressionCollection {
            // Lazily creates the SortExpression collection on first read, stores it in the field
            // the serializer writes as SortExpression elements, and returns that same instance on
            // every later read.
            get {
                // Null is the only trigger for creation, so an empty collection that was set
                // explicitly is kept as it is and not replaced.
                if ((this.x__SortExpressionCollection == null)) {
                    this.x__SortExpressionCollection = new SortExpressionCollection();
                }
                return this.x__SortExpressionCollection;
            }
            // Stores the caller's collection by reference; null is accepted and becomes an empty
            // collection on the next get.
            set {
                this.x__SortExpressionCollection = value;
            }
        }
        
        /// <summary>
        ///SortExpressionScopeCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public SortExpressionScopeCollection SortExpressionScopeCollection {
            // Lazily creates the SortExpressionScope collection, following the same rule as the
            // SortExpression getter: never null on read, and one shared instance afterwards.
            get {
                if ((this.x__SortExpressionScopeCollection == null)) {
                    this.x__SortExpressionScopeCollection = new SortExpressionScopeCollection();
                }
                return this.x__SortExpressionScopeCollection;
            }
            // Replaces the scope list directly in the serialized field, so the next write of this
            // object uses the new list.
            set {
                this.x__SortExpressionScopeCollection = value;
            }
        }
        
        /// <summary>
        ///SortTargetCollection
        ///</summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public SortTargetCollection SortTargetCollection {
            // Lazily creates the SortTarget collection; reading it on a sort definition that had
            // no SortTarget element gives an empty collection.
            get {
                if ((this.x__SortTargetCollection == null)) {
                    this.x__SortTargetCollection = new SortTargetCollection();
                }
                return this.x__SortTargetCollection;
            }
            // Assigns the backing field that the serializer maps to SortTarget elements, so the
            // value set here is what gets written out.
            set {
                this.x__SortTargetCollection = value;
            }
        }
    }
}

#pragma warning restore 1591
