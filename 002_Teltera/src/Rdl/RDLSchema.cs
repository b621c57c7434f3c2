/*
 * Maps elements of the 2005/01 report definition XML namespace onto classes that XmlSerializer
 * reads and writes. The classes cover matrix columns and corners, table cells and groups, report
 * parameters, data values, group expressions, static rows, report bodies, drillthrough links,
 * chart category axes, classes and chart data. Each child element is stored in a public x__ field
 * that carries the XmlElement mapping. A same-named property marked XmlIgnore returns that
 * collection and creates an empty one whenever it is read while null. Wrapper types whose only
 * content is one repeated child also act as lists, passing enumeration, indexing, counting,
 * adding, clearing and removal to that lazily created collection.
 */
namespace Rdl {
    using System.Xml.Serialization;
    
    /// <summary>
    /// Holds the Width entries of one matrix column. Every Width child read from XML goes into
    /// x__WidthCollection, and on writing, each entry in it becomes a Width element in the report
    /// definition namespace.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="MatrixColumnType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class MatrixColumnType {
        
        /// <summary>
        /// XmlElement on a collection field, with no XmlArray wrapper, writes each item as its own
        /// Width element directly under the column rather than inside a container element. DataType
        /// normalizedString makes the serializer treat each value as xs:normalizedString.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Width", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WidthCollection x__WidthCollection;
        
        /// <summary>
        /// Receives an element under the column that matches no mapped name. It is a single
        /// XmlElement, not an array.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Gathers attributes on the column element that no member maps, so the serializer keeps
        /// them instead of ignoring them and writes them back out.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// XmlIgnore keeps this property out of the XML, so Width is not emitted twice. The field
        /// above stays the only serialized member for it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WidthCollection WidthCollection {
            get {
                // Creating the collection on first read lets callers add widths without a null
                // check. On a new MatrixColumnType this returns an empty list, and the field is no
                // longer null afterwards.
                if ((this.x__WidthCollection == null)) {
                    this.x__WidthCollection = new WidthCollection();
                }
                return this.x__WidthCollection;
            }
            // Null is accepted here. The next read of the property replaces it with a fresh empty
            // collection, so callers never see null through the getter.
            set {
                this.x__WidthCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds the report items placed in a matrix corner, stored as repeated ReportItems elements,
    /// plus catch-all members for unmapped content.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="CornerType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class CornerType {
        
        /// <summary>
        /// typeof(ReportItemsType) ties the ReportItems element name to that item type, so each
        /// entry in the collection is read and written as one ReportItems element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ReportItems", typeof(ReportItemsType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ReportItemsTypeCollection x__ReportItemsCollection;
        
        /// <summary>
        /// Holds one unmapped child element of the corner.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        /// <summary>
        /// Holds attributes on the corner element that no member maps.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Ignored by the serializer, so only the x__ field above produces ReportItems elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ReportItemsTypeCollection ReportItemsCollection {
            get {
                // Lazy creation means a corner that was never read from XML still returns a usable
                // empty list.
                if ((this.x__ReportItemsCollection == null)) {
                    this.x__ReportItemsCollection = new ReportItemsTypeCollection();
                }
                return this.x__ReportItemsCollection;
            }
            // Replacing the collection swaps the whole list. A null assignment is undone by the
            // next get, which allocates a new empty list.
            set {
                this.x__ReportItemsCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Wraps the repeated TableCell children of its parent element and behaves like a list of them.
    /// Every list member below goes through TableCellCollection, so none of them needs the field to
    /// be assigned first.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="TableCellsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class TableCellsType {
        
        /// <summary>
        /// Each TableCellType in this collection is written as a separate TableCell element
        /// directly under the wrapper element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("TableCell", typeof(TableCellType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TableCellTypeCollection x__TableCellCollection;

        /// <summary>
        /// Only attributes have a catch-all here. There is no Any element field, so an unmapped
        /// child element under this wrapper has no member to hold it.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// DispId -4 marks this as the COM enumeration member, so COM clients can iterate the
        /// cells. C# foreach also binds to this public GetEnumerator by pattern.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.TableCellCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Returns the result of the collection's Add, typed as the cell rather than the int index
        /// that ArrayList.Add returns.
        /// </summary>
        public TableCellType Add(TableCellType obj) {
            return this.TableCellCollection.Add(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TableCellType this[int index] {
            get {
                return this.TableCellCollection[index];
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.TableCellCollection.Count;
            }
        }
        
        /// <summary>
        /// Empties the existing collection in place, so any other holder of a reference to that
        /// same collection sees it emptied too.
        /// </summary>
        public void Clear() {
            this.TableCellCollection.Clear();
        }
        
        /// <summary>
        /// Reads the item at the position first so it can still be returned after the list lets go
        /// of it, then removes it by value. For a list of four cells, index 2 hands back the third
        /// cell.
        /// </summary>
        public TableCellType Remove(int index) {
            TableCellType o;
            o = this.TableCellCollection[index];
            this.TableCellCollection.Remove(o);
            return o;
        }
        
        /// <summary>
        /// Goes through the ArrayList base, so it accepts any object, removes the first element
        /// equal to it, and leaves the list unchanged when nothing matches. The cast compiles only
        /// because the collection class derives from ArrayList.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)(this.TableCellCollection)).Remove(obj);
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TableCellTypeCollection TableCellCollection {
            get {
                // Every list member above reaches the data through this check, so the wrapper
                // never dereferences a null field.
                if ((this.x__TableCellCollection == null)) {
                    this.x__TableCellCollection = new TableCellTypeCollection();
                }
                return this.x__TableCellCollection;
            }
            // A null assigned here is replaced by a new empty collection on the next access
            // through any list member.
            set {
                this.x__TableCellCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Wraps the repeated ReportParameter children. Like the other wrappers, it exposes list
    /// operations that all route through the lazily created ReportParameterCollection.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ReportParametersType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class ReportParametersType {
        
        /// <summary>
        /// Each ReportParameterType in the collection serializes as its own ReportParameter element
        /// in the report definition namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ReportParameter", typeof(ReportParameterType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ReportParameterTypeCollection x__ReportParameterCollection;

        /// <summary>
        /// Keeps unmapped attributes of the wrapper element. Unmapped child elements have no member
        /// to hold them.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// Dispatch id -4 exposes this as the COM enumeration member. The enumerator comes straight
        /// from the collection, so changing the list during iteration follows ArrayList enumerator
        /// rules.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.ReportParameterCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Adds at the end of the collection, and the parameter's position then matches its element
        /// order when written.
        /// </summary>
        public ReportParameterType Add(ReportParameterType obj) {
            return this.ReportParameterCollection.Add(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ReportParameterType this[int index] {
            get {
                return this.ReportParameterCollection[index];
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.ReportParameterCollection.Count;
            }
        }
        
        /// <summary>
        /// Clears in place rather than swapping in a new collection, so an earlier reference
        /// obtained from ReportParameterCollection is emptied as well.
        /// </summary>
        public void Clear() {
            this.ReportParameterCollection.Clear();
        }
        
        /// <summary>
        /// Captures the parameter before removing it so the caller gets back the object that was
        /// taken out.
        /// </summary>
        public ReportParameterType Remove(int index) {
            ReportParameterType o;
            o = this.ReportParameterCollection[index];
            this.ReportParameterCollection.Remove(o);
            return o;
        }
        
        /// <summary>
        /// Removal uses Equals through ArrayList and affects only the first match. An object that
        /// is not in the list is silently ignored.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)(this.ReportParameterCollection)).Remove(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ReportParameterTypeCollection ReportParameterCollection {
            get {
                // Allocates on demand so that Count, Clear and the indexer all work on an instance
                // that was built in code rather than deserialized.
                if ((this.x__ReportParameterCollection == null)) {
                    this.x__ReportParameterCollection = new ReportParameterTypeCollection();
                }
                return this.x__ReportParameterCollection;
            }
            set {
                this.x__ReportParameterCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Carries Name and Value children. Each is a repeated element backed by its own collection,
    /// and each collection is created independently on first read.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DataValueType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class DataValueType {
        
        /// <summary>
        /// Every entry in this collection becomes a Name element. The serializer gathers Name
        /// children into this field as it reads them.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Name", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NameCollection x__NameCollection;
        
        /// <summary>
        /// Every entry in this collection becomes a Value element, written after the Name elements
        /// because member order decides element order on output.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Value", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ValueCollection x__ValueCollection;
        
        /// <summary>
        /// Holds one child element that is neither Name nor Value.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Reading Name leaves ValueCollection untouched. Each property allocates only its own
        /// backing field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public NameCollection NameCollection {
            get {
                if ((this.x__NameCollection == null)) {
                    this.x__NameCollection = new NameCollection();
                }
                return this.x__NameCollection;
            }
            set {
                this.x__NameCollection = value;
            }
        }
        
        /// <summary>
        /// Same lazy pattern as NameCollection. A null set here reappears as an empty collection on
        /// the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ValueCollection ValueCollection {
            get {
                if ((this.x__ValueCollection == null)) {
                    this.x__ValueCollection = new ValueCollection();
                }
                return this.x__ValueCollection;
            }
            set {
                this.x__ValueCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Wraps repeated GroupExpression elements whose items are plain strings rather than element
    /// objects, and offers the same list operations as the other wrappers.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="GroupExpressionsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class GroupExpressionsType {
        
        /// <summary>
        /// No typeof is given, so the element maps to the collection's own item type. Each string
        /// is written as the text of one GroupExpression element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("GroupExpression", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GroupExpressionCollection x__GroupExpressionCollection;

        /// <summary>
        /// Keeps attributes on the wrapper that no member maps. An unmapped child element has
        /// nowhere to go.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// COM enumeration member over the expression strings.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.GroupExpressionCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Appends an expression string and returns the string that the collection's Add returns.
        /// </summary>
        public string Add(string obj) {
            return this.GroupExpressionCollection.Add(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string this[int index] {
            get {
                return this.GroupExpressionCollection[index];
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.GroupExpressionCollection.Count;
            }
        }
        
        public void Clear() {
            this.GroupExpressionCollection.Clear();
        }
        
        /// <summary>
        /// Reads the string at the position, then removes it by value through the collection, and
        /// returns the string it read.
        /// </summary>
        public string Remove(int index) {
            string o;
            o = this.GroupExpressionCollection[index];
            this.GroupExpressionCollection.Remove(o);
            return o;
        }
        
        /// <summary>
        /// ArrayList.Remove compares strings with Equals, so passing "abc" removes the first stored
        /// string whose text is "abc", even when it is a different instance.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)(this.GroupExpressionCollection)).Remove(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public GroupExpressionCollection GroupExpressionCollection {
            get {
                // Guarantees a collection exists before any of the wrapper's list members use it.
                if ((this.x__GroupExpressionCollection == null)) {
                    this.x__GroupExpressionCollection = new GroupExpressionCollection();
                }
                return this.x__GroupExpressionCollection;
            }
            set {
                this.x__GroupExpressionCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds the report items of one static row, as repeated ReportItems elements, plus catch-alls
    /// for unmapped content.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StaticRowType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class StaticRowType {
        
        /// <summary>
        /// Maps each ReportItemsType entry to a ReportItems element under the static row.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ReportItems", typeof(ReportItemsType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ReportItemsTypeCollection x__ReportItemsCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Kept out of serialization so that the x__ field alone writes the ReportItems elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ReportItemsTypeCollection ReportItemsCollection {
            get {
                // A static row built in code returns an empty list here rather than null.
                if ((this.x__ReportItemsCollection == null)) {
                    this.x__ReportItemsCollection = new ReportItemsTypeCollection();
                }
                return this.x__ReportItemsCollection;
            }
            set {
                this.x__ReportItemsCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds the body of a report. There are five independent repeated children: ReportItems,
    /// Height, Columns, ColumnSpacing and Style. Each has its own field and a lazily creating
    /// property.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="BodyType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class BodyType {
        
        /// <summary>
        /// ReportItems entries are written first, since the serializer writes members in
        /// declaration order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ReportItems", typeof(ReportItemsType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ReportItemsTypeCollection x__ReportItemsCollection;
        
        /// <summary>
        /// Each Height entry is written as an xs:normalizedString element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Height", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public HeightCollection x__HeightCollection;
        
        /// <summary>
        /// typeof(int) with DataType int makes each entry a Columns element whose text is an
        /// xs:int. A value of 2 is written as the text 2.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Columns", typeof(int), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="int", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ColumnsCollection x__ColumnsCollection;
        
        /// <summary>
        /// Each ColumnSpacing entry is handled as an xs:normalizedString element, the same way as
        /// Height.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ColumnSpacing", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, DataType="normalizedString", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ColumnSpacingCollection x__ColumnSpacingCollection;
        
        /// <summary>
        /// Each StyleType entry becomes a Style element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Style", typeof(StyleType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public StyleTypeCollection x__StyleCollection;
        
        /// <summary>
        /// Holds one child element of the body that none of the five mappings claims.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Getting any one of the five collections leaves the other four fields as they are.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ReportItemsTypeCollection ReportItemsCollection {
            get {
                if ((this.x__ReportItemsCollection == null)) {
                    this.x__ReportItemsCollection = new ReportItemsTypeCollection();
                }
                return this.x__ReportItemsCollection;
            }
            set {
                this.x__ReportItemsCollection = value;
            }
        }
        
        /// <summary>
        /// Lazily creates the Height list, so a caller can add a height to a new BodyType without
        /// allocating anything first.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public HeightCollection HeightCollection {
            get {
                if ((this.x__HeightCollection == null)) {
                    this.x__HeightCollection = new HeightCollection();
                }
                return this.x__HeightCollection;
            }
            set {
                this.x__HeightCollection = value;
            }
        }
        
        /// <summary>
        /// Lazy access to the Columns list of integers. A new body returns an empty list with Count
        /// 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ColumnsCollection ColumnsCollection {
            get {
                if ((this.x__ColumnsCollection == null)) {
                    this.x__ColumnsCollection = new ColumnsCollection();
                }
                return this.x__ColumnsCollection;
            }
            set {
                this.x__ColumnsCollection = value;
            }
        }
        
        /// <summary>
        /// Same on-demand creation for ColumnSpacing.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ColumnSpacingCollection ColumnSpacingCollection {
            get {
                if ((this.x__ColumnSpacingCollection == null)) {
                    this.x__ColumnSpacingCollection = new ColumnSpacingCollection();
                }
                return this.x__ColumnSpacingCollection;
            }
            set {
                this.x__ColumnSpacingCollection = value;
            }
        }
        
        /// <summary>
        /// Style entries are created on demand like the rest. A null assigned here is replaced by
        /// an empty list on the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public StyleTypeCollection StyleCollection {
            get {
                if ((this.x__StyleCollection == null)) {
                    this.x__StyleCollection = new StyleTypeCollection();
                }
                return this.x__StyleCollection;
            }
            set {
                this.x__StyleCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Describes a drillthrough as repeated ReportName, Parameters and BookmarkLink children, each
    /// held in its own lazily created collection.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="DrillthroughType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class DrillthroughType {
        
        /// <summary>
        /// Each entry is written as a ReportName element in the report definition namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ReportName", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ReportNameCollection x__ReportNameCollection;
        
        /// <summary>
        /// Each ParametersType entry becomes a Parameters element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Parameters", typeof(ParametersType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ParametersTypeCollection x__ParametersCollection;
        
        /// <summary>
        /// Each entry is written as a BookmarkLink element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("BookmarkLink", IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BookmarkLinkCollection x__BookmarkLinkCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Returns the live collection, so items added through it are what the serializer writes
        /// for ReportName.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ReportNameCollection ReportNameCollection {
            get {
                if ((this.x__ReportNameCollection == null)) {
                    this.x__ReportNameCollection = new ReportNameCollection();
                }
                return this.x__ReportNameCollection;
            }
            set {
                this.x__ReportNameCollection = value;
            }
        }
        
        /// <summary>
        /// Allocates the Parameters list on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ParametersTypeCollection ParametersCollection {
            get {
                if ((this.x__ParametersCollection == null)) {
                    this.x__ParametersCollection = new ParametersTypeCollection();
                }
                return this.x__ParametersCollection;
            }
            set {
                this.x__ParametersCollection = value;
            }
        }
        
        /// <summary>
        /// Allocates the BookmarkLink list on first read, independently of the other two lists.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public BookmarkLinkCollection BookmarkLinkCollection {
            get {
                if ((this.x__BookmarkLinkCollection == null)) {
                    this.x__BookmarkLinkCollection = new BookmarkLinkCollection();
                }
                return this.x__BookmarkLinkCollection;
            }
            set {
                this.x__BookmarkLinkCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Wraps repeated TableGroup children and exposes list operations that all route through
    /// TableGroupCollection.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="TableGroupsType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class TableGroupsType {
        
        /// <summary>
        /// Each TableGroupType entry is written as a TableGroup element directly under the wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("TableGroup", typeof(TableGroupType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TableGroupTypeCollection x__TableGroupCollection;

        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// COM enumeration member. The enumerator comes directly from the group collection.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.TableGroupCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Appends a group. The written TableGroup elements follow list order.
        /// </summary>
        public TableGroupType Add(TableGroupType obj) {
            return this.TableGroupCollection.Add(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TableGroupType this[int index] {
            get {
                return this.TableGroupCollection[index];
            }
        }
        
        /// <summary>
        /// A freshly created wrapper reports 0 here and has allocated its collection as a side
        /// effect.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.TableGroupCollection.Count;
            }
        }
        
        public void Clear() {
            this.TableGroupCollection.Clear();
        }
        
        /// <summary>
        /// Reads the group at the position first, removes it by value, then returns it.
        /// </summary>
        public TableGroupType Remove(int index) {
            TableGroupType o;
            o = this.TableGroupCollection[index];
            this.TableGroupCollection.Remove(o);
            return o;
        }
        
        /// <summary>
        /// Uses ArrayList.Remove, which drops only the first element equal to the argument and
        /// ignores objects that are not present.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)(this.TableGroupCollection)).Remove(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public TableGroupTypeCollection TableGroupCollection {
            get {
                // Creating on demand is what lets every list member above run on an object whose
                // field was never set.
                if ((this.x__TableGroupCollection == null)) {
                    this.x__TableGroupCollection = new TableGroupTypeCollection();
                }
                return this.x__TableGroupCollection;
            }
            set {
                this.x__TableGroupCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Holds the Axis entries of a chart's category axis, as repeated Axis elements, along with
    /// catch-alls for unmapped content.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="CategoryAxisType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class CategoryAxisType {
        
        /// <summary>
        /// Each AxisType entry is written as an Axis element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Axis", typeof(AxisType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public AxisTypeCollection x__AxisCollection;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        
        /// <summary>
        /// Ignored by the serializer so Axis elements come only from the x__ field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public AxisTypeCollection AxisCollection {
            get {
                // A category axis built in code returns an empty Axis list here instead of null.
                if ((this.x__AxisCollection == null)) {
                    this.x__AxisCollection = new AxisTypeCollection();
                }
                return this.x__AxisCollection;
            }
            set {
                this.x__AxisCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Wraps repeated Class children and behaves as a list of ClassType items through
    /// ClassCollection.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ClassesType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class ClassesType {
        
        /// <summary>
        /// Each ClassType entry becomes one Class element under the wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Class", typeof(ClassType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ClassTypeCollection x__ClassCollection;

        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// COM enumeration member over the class entries.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.ClassCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Returns the result of the collection's typed Add rather than an index.
        /// </summary>
        public ClassType Add(ClassType obj) {
            return this.ClassCollection.Add(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ClassType this[int index] {
            get {
                return this.ClassCollection[index];
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.ClassCollection.Count;
            }
        }
        
        public void Clear() {
            this.ClassCollection.Clear();
        }
        
        /// <summary>
        /// Captures the entry at the position so it can be returned after removal. For two entries,
        /// index 0 returns the first.
        /// </summary>
        public ClassType Remove(int index) {
            ClassType o;
            o = this.ClassCollection[index];
            this.ClassCollection.Remove(o);
            return o;
        }
        
        /// <summary>
        /// Removal goes through the ArrayList base, so it matches by Equals and removes at most one
        /// element.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)(this.ClassCollection)).Remove(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ClassTypeCollection ClassCollection {
            get {
                // Allocates the collection on first use by any member of the wrapper.
                if ((this.x__ClassCollection == null)) {
                    this.x__ClassCollection = new ClassTypeCollection();
                }
                return this.x__ClassCollection;
            }
            set {
                this.x__ClassCollection = value;
            }
        }
    }
    
    /// <summary>
    /// Wraps repeated ChartSeries children and behaves as a list of ChartSeriesType through
    /// ChartSeriesCollection.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ChartDataType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    public class ChartDataType {
        
        /// <summary>
        /// Each ChartSeriesType entry is written as its own ChartSeries element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ChartSeries", typeof(ChartSeriesType), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ChartSeriesTypeCollection x__ChartSeriesCollection;

        /// <summary>
        /// Keeps unmapped attributes of the wrapper. There is no field for unmapped child elements.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;

        /// <summary>
        /// COM enumeration member over the chart series.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.ChartSeriesCollection.GetEnumerator();
        }
        
        public ChartSeriesType Add(ChartSeriesType obj) {
            return this.ChartSeriesCollection.Add(obj);
        }
        
        /// <summary>
        /// Read-only indexer over the series, from 0 to Count minus 1.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ChartSeriesType this[int index] {
            get {
                return this.ChartSeriesCollection[index];
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.ChartSeriesCollection.Count;
            }
        }
        
        public void Clear() {
            this.ChartSeriesCollection.Clear();
        }
        
        /// <summary>
        /// Reads the series at the position, removes it by value through the collection, and
        /// returns it to the caller.
        /// </summary>
        public ChartSeriesType Remove(int index) {
            ChartSeriesType o;
            o = this.ChartSeriesCollection[index];
            this.ChartSeriesCollection.Remove(o);
            return o;
        }
        
        /// <summary>
        /// Casts to ArrayList and removes the first element equal to the argument. If none matches,
        /// nothing changes.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)(this.ChartSeriesCollection)).Remove(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ChartSeriesTypeCollection ChartSeriesCollection {
            get {
                // The lazy check here backs every list member of the wrapper, so none of them has
                // to guard against a null field.
                if ((this.x__ChartSeriesCollection == null)) {
                    this.x__ChartSeriesCollection = new ChartSeriesTypeCollection();
                }
                return this.x__ChartSeriesCollection;
            }
            set {
                this.x__ChartSeriesCollection = value;
            }
        }
    }
}
