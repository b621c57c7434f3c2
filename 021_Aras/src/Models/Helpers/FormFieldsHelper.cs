/*
 * Turns a form's field items into a tree of FieldToDraw objects ready for rendering. FieldsToDraw
 * walks the fields once, wraps each in a FieldToDraw with its matching property and shared
 * FieldToDrawCommonInfo, and groups them by container name. Only containers named after a group
 * box field keep their members; every other container is merged into the root list. Each group box
 * then gets its members ordered, and GetFields hands back the sorted root list, whose group boxes
 * carry their children in Fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Models.AML.Enums;
using Models.AML.Fields;
using Models.AML.ItemTypes;
using Models.AML.ItemTypes.Custom;

namespace Models.Helpers
{
    /// <summary>
    /// Holds two views of the same FieldToDraw objects: _fields, which maps field name to field,
    /// and _containers, which maps container name to member list, with the empty key as the root.
    /// </summary>
    public class FieldsToDraw
    {
        private const string NOCONTAINER = "";
        private readonly Dictionary<string, FieldToDraw> _fields = new Dictionary<string, FieldToDraw>();

        private readonly Dictionary<string, List<FieldToDraw>> _containers =
            new Dictionary<string, List<FieldToDraw>>();

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Nd")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Nd")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Nds")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public FieldsToDraw(IEnumerable<Item> fieldNds, ItemType itemTypeNd, string mode,
            FieldToDrawCommonInfo commonInfo)
        {
            if (fieldNds == null) throw new ArgumentNullException("fieldNds");
            if (itemTypeNd == null) throw new ArgumentNullException("itemTypeNd");
            _containers[NOCONTAINER] = new List<FieldToDraw>();
            // ind counts every field in input order, including skipped duplicates, and becomes
            // FieldNativeIndex, the tie-breaker when sort orders are equal.
            var itemsFieldArr = fieldNds as IList<Item> ?? fieldNds.ToList();
            var ind = -1;
            foreach (var fld in itemsFieldArr)
            {
                ind++;
                // The cast throws InvalidCastException for any item that is not a Field.
                var field = (Field)fld;
                Property property = null;
                var propertyId = field.PropertyTypeId;
                if (!propertyId.IsNull)
                {
                    // The property is the item type's Property relationship whose Id equals the
                    // field's property type id; it stays null when the id is null or nothing
                    // matches.
                    property =
                        itemTypeNd.Relationships.Items.FirstOrDefault(
                            item => item.Type == ItemNodeType.Property && item.Id == propertyId.Value) as Property;
                }
                var fieldNm = field.Name;
                var fieldType = field.FieldType;
                // A missing sort order defaults to 10; a non-numeric one makes int.Parse throw
                // FormatException.
                var fieldOrder = 10;
                if (!string.IsNullOrEmpty(field.SortOrder))
                    fieldOrder = int.Parse(field.SortOrder, CultureInfo.InvariantCulture);

                var fieldContainerNm = string.IsNullOrEmpty(field.Container.Value)
                    ? string.Empty
                    : field.Container.Value;
                // A repeated field name is ignored, so the first field with that name wins.
                if (!_fields.ContainsKey(fieldNm))
                {
                    // A field named as its own container is moved to the root so it cannot contain
                    // itself.
                    if (fieldContainerNm == fieldNm)
                        fieldContainerNm = NOCONTAINER;
                    if (fieldContainerNm != null && !_containers.ContainsKey(fieldContainerNm))
                    {
                        _containers[fieldContainerNm] = new List<FieldToDraw>();
                    }
                    // Fields without a property get a placeholder flagged IsNull, so PropertyNode
                    // is never null; a found property is the item type's own object and is flagged
                    // IsNull = false in place.
                    if (property == null)
                        property = new Property {IsNull = true};
                    else
                        property.IsNull = false;
                    var fieldToDraw = new FieldToDraw(fieldType, fieldOrder, ind, field, itemTypeNd, property,
                        mode, commonInfo);
                    _fields.Add(fieldNm, fieldToDraw);
                    if (fieldContainerNm != null) _containers[fieldContainerNm].Add(fieldToDraw);
                }
            }
            // Only containers named after a GroupBox field survive. For example, a field in
            // container "gb1" stays there if "gb1" is a group box, but goes to the root if "gb1"
            // is a text field or no field has that name.
            var containersForDelete =
                _containers.Where(
                    item => !string.IsNullOrEmpty(item.Key) &&
                            (!_fields.ContainsKey(item.Key) || _fields[item.Key].FieldType != FieldType.GroupBox))
                    .ToList();
            foreach (var container in containersForDelete)
            {
                var valList = _containers[container.Key];
                _containers[NOCONTAINER].AddRange(valList);
                _containers.Remove(container.Key);
            }
            // For each remaining container, the group box that owns it gets a separate copy of its
            // members from a stable OrderBy on FieldOrder. The container list is then sorted in
            // place by FieldOrder and then by native index, because List.Sort is not stable.
            foreach (var container in _containers)
            {
                if (container.Key != null)
                {
                    if (_fields.ContainsKey(container.Key))
                    {
                        var element = _fields[container.Key];
                        element.SetContainedFields(
                            _containers[container.Key].OrderBy(@field => @field.FieldOrder).ToList());
                    }
                    _containers[container.Key].Sort(
                        (a, b) => a.FieldOrder != b.FieldOrder ? a.FieldOrder - b.FieldOrder : a.FieldNativeIndex - b.FieldNativeIndex
                        );
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public List<FieldToDraw> GetFields()
        {
            // The result is the root list itself, sorted by the constructor, so changes to it
            // change this object's state.
            if (!_containers.ContainsKey(NOCONTAINER)) return null;
            return _containers[NOCONTAINER];
        }
    }

    /// <summary>
    /// One instance is passed to every FieldToDraw built by a FieldsToDraw, so its language, list,
    /// foreign, resource and script data are shared across the whole form.
    /// </summary>
    public class FieldToDrawCommonInfo
    {
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public List<Language> AllLanguages;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public JSInfo JSInfo;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public Dictionary<string, Property> ForeignInfo;
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public List<Item> ListInfo;
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public List<Item> FilterListInfo;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public Dictionary<string, string> ResourceInfo;
        public bool SkipComponents { get; set; }
        public string FormBodyBGColor { get; set; }
    }

    /// <summary>
    /// Fields is filled only through SetContainedFields, which FieldsToDraw calls only for group
    /// boxes; for other fields it stays null.
    /// </summary>
    public class FieldToDraw
    {
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public FieldType FieldType;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public int FieldOrder;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public int FieldNativeIndex;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public Field FieldNode;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public ItemType ItemType;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public Property PropertyNode;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public string Mode;
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public List<FieldToDraw> Fields;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public string GroupBoxOrientation;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        public FieldToDrawCommonInfo CommonInfo;

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Nd")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Nd")]
        public FieldToDraw(FieldType fieldType, int fieldOrder, int fieldNativeIndex, Field fieldNd, ItemType itemType,
            Property property, string mode, FieldToDrawCommonInfo commonInfo)
        {
            FieldType = fieldType;
            FieldOrder = fieldOrder;
            FieldNativeIndex = fieldNativeIndex;
            FieldNode = fieldNd;
            ItemType = itemType;
            PropertyNode = property;
            Mode = mode;
            CommonInfo = commonInfo;
        }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public void SetContainedFields(List<FieldToDraw> fields)
        {
            Fields = fields;
        }
    }
}
