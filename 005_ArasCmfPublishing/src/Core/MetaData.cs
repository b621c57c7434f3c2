/*
 * Plain data types for a document publishing model: element types and their properties, display
 * styles, views and their spreadsheet columns and column groups, tree items and grid rows. Nearly
 * all members are auto-properties with no checks, so any reference-typed value is null until a
 * caller sets it, except the collections some constructors create up front. Only a few members
 * contain logic: DocElementCollection indexes elements by id, DocElement filters its children by
 * visibility, and ColumnGroupElement appends properties. Nothing here copies or validates data;
 * objects are filled by code elsewhere and shared by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Cmf.Publishing.Core
{
    /// <summary>
    /// One property of a document element type, with its editor, column, date and style settings.
    /// The two collection properties have private setters, so their references are fixed once the
    /// constructor runs; callers fill them in place.
    /// </summary>
    public class DocElementProperty
    {
        /// <summary>
        /// The caller's collection is stored by reference, not copied, so later changes made
        /// through either reference are seen by both; passing null leaves computedProperty null for
        /// the life of the object.
        /// </summary>
        public DocElementProperty(System.Collections.ObjectModel.Collection<ComputedProperty> computedProperty)
        {
            this.computedProperty = computedProperty;
            // computedMethods always starts empty and cannot be supplied by the caller, unlike
            // computedProperty.
            computedMethods = new System.Collections.ObjectModel.Collection<string>();
        }
        
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string editorType { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string id { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string name { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string dataType { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public int sortOrder { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string typeId { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string documentElementId { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public System.Collections.ObjectModel.Collection<ComputedProperty> computedProperty { get; private set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public System.Collections.ObjectModel.Collection<string> computedMethods { get; private set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public bool display { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string editorDataSourceList { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string editorDataSourceMethod { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string editorHeader1 { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string editorHeader1Width { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string editorHeader2 { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string editorHeader2Width { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string label { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public int columnOrder { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string initialWidth { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public CmfStyle contentStyle { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public CmfStyle headerStyle { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string datePattern { get; set; }
        /// <summary>
        /// isAdditional and the two addit ids below are independent fields; nothing here keeps them
        /// consistent. SpreadSheetColumn has string fields with the same two addit names.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public bool isAdditional { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
        public string additSourcePropertyId { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
        public string additPropertyId { get; set; }
    }

    /// <summary>
    /// A set of display style values, every one held as a string with no parsing or validation
    /// here, so colours, sizes and weights keep whatever text the caller assigns and each may be
    /// null.
    /// </summary>
    public class CmfStyle
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string backgroundColor { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string textColor { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string fontFamily { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string fontStyle { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string fontSize { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string fontWeight { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string textDecoration { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string textAlign { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string borderColor { get; set; }
    }

    /// <summary>
    /// A named Dictionary from string to TableItemModel with no added members. It uses the default
    /// string comparer, so keys match ordinally and case-sensitively, and adding a key that is
    /// already present throws ArgumentException.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]
    public class SubRowDictionary : Dictionary<string, TableItemModel>
    {

    }

    /// <summary>
    /// A row of grid data made up of a collection of sub-row dictionaries plus an id.
    /// </summary>
    public class GridDataRow
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
        public GridDataRow(System.Collections.ObjectModel.Collection<SubRowDictionary> subrs)
        {
            // Kept by reference; a null argument leaves subrs null, since the private setter
            // allows no later assignment from outside.
            this.subrs = subrs;
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
        public System.Collections.ObjectModel.Collection<SubRowDictionary> subrs { get; private set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string id { get; set; }
    }


    /// <summary>
    /// A column group holding the ids of its columns and the DocElementProperty objects added to
    /// it, with a level and a style.
    /// </summary>
    public class ColumnGroupElement
    {
        /// <summary>
        /// Chains to the other constructor with a fresh empty collection, so columnIds is never
        /// null on this path.
        /// </summary>
        public ColumnGroupElement() : this(new System.Collections.ObjectModel.Collection<string>())
        {

        }


        public ColumnGroupElement(System.Collections.ObjectModel.Collection<string> columnIds)
        {
            // properties always starts empty and grows only through addProperty or direct Add
            // calls on the collection.
            properties = new System.Collections.ObjectModel.Collection<DocElementProperty>();
            this.columnIds = columnIds;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string id { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public string label { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public System.Collections.ObjectModel.Collection<string> columnIds { get; private set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public int level { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public CmfStyle columnGroupStyle { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public System.Collections.ObjectModel.Collection<DocElementProperty> properties { get; private set; }

        /// <summary>
        /// Appends without checking for duplicates or null; Collection&lt;T&gt;.Add accepts a null
        /// reference, so the same property can be listed twice or as null.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709")]
        public void addProperty(DocElementProperty propertyType)
        {
            properties.Add(propertyType);
        }
       
    }

    class View
    {
        public string docTypeId { get; set; }
        public string itemId { get; set; }
        public string id { get; set; }
        public string name { get; set; }
    }

    /// <summary>
    /// Metadata for one view. It has no constructor, so every list and dictionary here is null
    /// until assigned.
    /// </summary>
    class ViewMetaData
    {
        public string id { get; set; }
        public string labelMethod { get; set; }
        public List<SpreadSheetColumn> spreadsheetColumns { get; set; }
        public Dictionary<string, TreeData> spreadsheetTree { get; set; }
        public List<ColumnGroup> spreadsheetColumnGroups { get; set; }
        public string docTypeId { get; set; }
        public string itemId { get; set; }
        public string name { get; set; }
        public Dictionary<string, CmfStyle> cmfStyles { get; set; }
        public string labelMethodName { get; set; }
        public CmfStyle defaultHealderStyle { get; set; }
        public CmfStyle defaultColumnGroupsStyle { get; set; }
        public string gridBorderColor { get; set; }
        public List<GroupDocElementType> groupElementTypes { get; set; }
    }

    /// <summary>
    /// A node of the document tree. The constructor creates its three lists so they start empty
    /// rather than null.
    /// </summary>
    class TreeItemModel
    {
        public TreeItemModel()
        {
            tableItemIds = new List<string>();
            childrenIds = new List<string>();
            docElementTypes = new List<DocElement>();
        }
        public string id { get; set; }
        public string text { get; set; }

        public string title { get; set; }
        public List<DocElement> docElementTypes { get; set; }
        public DocElement documentElementType { get; set; }
        public string documentElementTypeId { get; set; }
        public string rootItemId { get; set; }
        public string parentId { get; set; }
        public string relatedId { get; set; }
        public int sortOrder { get; set; }
        public string boundItemId { get; set; }
        public string boundItemConfigId { get; set; }
        /// <summary>
        /// tableItemIds has a private setter and so always refers to the list made in the
        /// constructor; childrenIds and docElementTypes have public setters and can be replaced,
        /// including with null.
        /// </summary>
        public List<string> tableItemIds { get; private set; }
        public List<string> childrenIds { get; set; }
        public string parentRelId { get; set; }
        public string labelMethodName { get; set; }
        public int maxNodesOneType { get; set; }
    }

    class TreeData
    {
        public string icon { get; set; }
    }

    class TableItemType
    {
        public string id { get; set; }
        public string value { get; set; }
        public string relatedId { get; set; }
        public string typeId { get; set; }
        public CmfStyle cmfStyle { get; set; }
        
    }


    /// <summary>
    /// Pairs an inline element type with an element instance.
    /// </summary>
    class StackItem
    {
        public DocElementInline type { get; set; }
        public DocElement element { get; set; }
    }

    /// <summary>
    /// A spreadsheet column as stored in view metadata. Styles are referred to by id through
    /// headerStyleId and contentStyleId, whereas DocElementProperty holds CmfStyle objects
    /// directly; ViewMetaData keeps a string-keyed CmfStyle dictionary.
    /// </summary>
    class SpreadSheetColumn
    {
        public string id { get; set; }
        public string propertyId { get; set; }
        public string label { get; set; }
        public int columnOrder { get; set; }
        public string editorType { get; set; }
        public string editorDataSourceMethod { get; set; }
        public string editorDataSourceList { get; set; }
        public string editorHeader1 { get; set; }
        public string editorHeader1Width { get; set; }
        public string editorHeader2 { get; set; }
        public string editorHeader2Width { get; set; }
        public string headerStyleId { get; set; }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public string datePattern { get; set; }
        public string contentStyleId { get; set; }
        public string initialWidth { get; set; }
        public string additPropertyId { get; set; }
        public string additSourcePropertyId { get; set; }
    }

    class MetaData2
    {
        public List<DocElementInline> elementTypes { get; set; }
        public List<ViewMetaData> viewMetaData { get; set; }
    }

    /// <summary>
    /// docElementTypes is a DocElementCollection, so elements can be found by id as well as by
    /// position; the other collections are plain lists.
    /// </summary>
    class MetaData
    {
        public TreeItemModel rootItem { get; set; }
        public DocElementCollection docElementTypes { get; set; }
        public List<ViewMetaData> viewsData { get; set; }
        public string docTypeId { get; set; }
        public string itemId { get; set; }
        public List<DocElementInline> docElemTypeList { get; set; }
        public ColumnGroupCollection CurrentColumnGroupCollection { get; set; }
        public List<DocElementProperty> propertyTypeList { get; set; }

    }

    class LoadItemsResultType
    {
        public List<DocumentElementType> elementItems { get; set; }
        public List<TableItemType> propertiesItems { get; set; }
    }

    class DocumentElementType
    {
        public string id { get; set; }
        public string parentRelId { get; set; }
        public string relatedId { get; set; }
        public string type { get; set; }
        public int sortOrder { get; set; }
        public string boundItemId { get; set; }
        public string boundItemConfigId { get; set; }
        public string trackingMode { get; set; }
    }

    class DocElementInline
    {
        public string id { get; set; }
        public string parentId { get; set; }
        public string name { get; set; }
        public int sortOrder { get; set; }
        public string docTypeName { get; set; }
        public List<DocElementProperty> properties { get; set; }
    }

    /// <summary>
    /// A collection of DocElement keyed by each element's id. Adding a second element with an id
    /// already present throws ArgumentException. Elements whose id is null are stored but cannot be
    /// found by key. Changing an element's id after it is added does not update the key, so lookups
    /// by the new id fail.
    /// </summary>
    class DocElementCollection : System.Collections.ObjectModel.KeyedCollection<string, DocElement>
    {
        protected override string GetKeyForItem(DocElement item)
        {
            // Without this check a null item would raise NullReferenceException on item.id;
            // instead adding null throws ArgumentNullException naming the argument.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            return item.id;
        }
    }

    /// <summary>
    /// An element type node in a tree of DocElement children. Only children is created by the
    /// constructor; propertyIds, properties and groupPropertyIds stay null until assigned.
    /// </summary>
    class DocElement
    {
        public DocElement()
        {
            children = new List<DocElement>();
        }
        public List<string> propertyIds { get; set; }
        public string name { get; set; }
        public string id { get; set; }
        public List<DocElementProperty> properties { get; set; }
        public string parentId { get; set; }
        public int sortOrder { get; set; }
        public bool isAdditional { get; set; }
        public List<DocElement> children { get; private set; }
        public bool visible { get; set; }
        public string iconPath { get; set; }
        public string groupId { get; set; }
        public List<string> groupPropertyIds { get; set; }

        /// <summary>
        /// Builds a new list on each call from the children whose visible flag is true, in their
        /// original order. For example, children A (visible), B (hidden), C (visible) give [A, C].
        /// The result is a snapshot: later changes to children or to visible do not affect it. A
        /// null entry in children throws NullReferenceException.
        /// </summary>
        public List<DocElement> getVisibleChildren()
        {
            return children.Where(element => element.visible).ToList();
        }

        /// <summary>
        /// Stops at the first visible child, so it gives the same answer as
        /// getVisibleChildren().Count &gt; 0 without building a list; an empty children list gives
        /// false.
        /// </summary>
        public bool hasVisibleChildren()
        {
            return children.Any(element => element.visible);
        }
    }

    /// <summary>
    /// A column group as stored in view metadata, with start and end ints and a style referred to
    /// by id. Nothing here checks that start is not greater than end.
    /// </summary>
    class ColumnGroup
    {
        public int start { get; set; }
        public int end { get; set; }
        public string id { get; set; }
        public string label { get; set; }
        public string styleId { get; set; }
        public int level { get; set; }
        public System.Collections.ObjectModel.Collection<string> columnIds { get; set; }
    }
    /// <summary>
    /// A grouping of element types with its own children and property ids. Both lists are created
    /// in the constructor and have private setters, so they are never null and are only changed in
    /// place.
    /// </summary>
    class GroupDocElementType
    {
        public GroupDocElementType()
        {
            children = new List<DocElement>();
            propertyIds = new List<string>();
        }
        public string id { get; set; }
        public List<DocElement> children { get; private set; }
        public int sortOrder { get; set; }
        public List<string> propertyIds { get; private set; }
    }
}
