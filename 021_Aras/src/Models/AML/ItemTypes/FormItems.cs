/*
 * Typed views of the AML items that describe a form, its item type and their relationships, each
 * read by XmlSerializer from an Item element through the shared Item base. Each class maps the
 * item's child elements by name to properties, and elements absent from the AML leave a property
 * at its default. Field replaces that default for its nullable values. Nested related_id elements
 * become ItemField values that hold either the related item's id or the related Method, Report or
 * Item itself, so events, reports and allowed properties reach what they point to.
 */
using System;
using System.Xml.Serialization;
using Models.AML.Enums;
using Models.AML.Fields;

namespace Models.AML.ItemTypes
{
    /// <summary>
    /// An ItemType item. is_relationship is read as an XML boolean, so "1" or "true" sets it, and a
    /// missing element leaves it false.
    /// </summary>
    [Serializable()]
    [XmlRoot("Item")]
    public class ItemType : Item
    {
        [XmlElement("label")]
        public LocalizeField Label { get; set; }

        [XmlElement("is_relationship")]
        public bool IsRelationship { get; set; }
    }

    /// <summary>
    /// A form; its Body items hold the Field items, its Form Event items the form's handlers.
    /// </summary>
    [Serializable()]
    [XmlRoot("Item")]
    public class Form : Item
    {
        /// <summary>
        /// Width and height are kept as the element's raw text and are not parsed here.
        /// </summary>
        [XmlElement("width")]
        public string Width { get; set; }

        [XmlElement("height")]
        public string Height { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class Body : Item
    {
        [XmlElement("bg_color")]
        public string BgColor { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class Field : Item
    {
        /// <summary>
        /// XmlSerializer builds the object through this constructor and then sets only the elements
        /// present. Each of these six values therefore stays a field marked IsNull, not a null
        /// reference, when its element is missing.
        /// </summary>
        public Field()
        {
            this.PropertyTypeId = new NullableField { IsNull = true };
            this.Container = new NullableField { IsNull = true };
            this.DisplayLength = new NullableField { IsNull = true };
            this.TextAreaRows = new NullableField { IsNull = true };
            this.TextAreaCols = new NullableField { IsNull = true };
            this.Label = new LocalizeField { IsNull = true };
        }

        [XmlElement("field_type")]
        public string FieldTypeName { get; set; }

        /// <summary>
        /// The field_type value with spaces and underscores left out ("formatted text" is
        /// FormattedText); an unknown or missing value is FieldType.Null.
        /// </summary>
        [XmlIgnore]
        public FieldType FieldType
        {
            get
            {
                FieldType type;
                // The null check guards Replace. The name is matched ignoring case once spaces and
                // underscores are removed, so "listbox multi" becomes "listboxmulti" and parses to
                // ListboxMulti.
                if (this.FieldTypeName != null && Enum.TryParse(this.FieldTypeName.Replace(" ", string.Empty).Replace("_", string.Empty), true, out type))
                    return type;
                // A missing field_type or a name with no matching member ends here as
                // FieldType.Null.
                return FieldType.Null;
            }
        }

        [XmlElement("propertytype_id")]
        public NullableField PropertyTypeId { get; set; }

        /// <summary>
        /// sort_order, x and y are kept as text, so any ordering or positioning must parse them
        /// itself.
        /// </summary>
        [XmlElement("sort_order")]
        public string SortOrder { get; set; }

        [XmlElement("container")]
        public NullableField Container { get; set; }

        [XmlElement("display_length")]
        public NullableField DisplayLength { get; set; }

        [XmlElement("display_length_unit")]
        public string DisplayLengthUnit { get; set; }

        /// <summary>
        /// A missing is_disabled element leaves false. When present, it must hold an XML boolean
        /// such as 0 or 1.
        /// </summary>
        [XmlElement("is_disabled")]
        public bool IsDisabled { get; set; }

        [XmlElement("textarea_rows")]
        public NullableField TextAreaRows { get; set; }

        [XmlElement("textarea_cols")]
        public NullableField TextAreaCols { get; set; }

        [XmlElement("label")]
        public LocalizeField Label { get; set; }

        [XmlElement("x")]
        public string X { get; set; }

        [XmlElement("y")]
        public string Y { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class FieldEvent : Item
    {
        [XmlElement("field_event")]
        public string Event { get; set; }

        /// <summary>
        /// related_id names the Method that handles the event, either as id text or as a nested
        /// Method item.
        /// </summary>
        [XmlElement("related_id")]
        public ItemField<Method> RelatedId { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class FormEvent : Item
    {
        [XmlElement("form_event")]
        public string Event { get; set; }

        [XmlElement("related_id")]
        public ItemField<Method> RelatedId { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class Method : Item
    {
        [XmlElement("method_code")]
        public string MethodCode { get; set; }

        [XmlElement("method_type")]
        public string MethodType { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class Language : Item
    {
        [XmlElement("code")]
        public string Code { get; set; }

        [XmlElement("suffix")]
        public string Suffix { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class FilterValue : Item
    {
        [XmlElement("value")]
        public string ValueField { get; set; }

        [XmlElement("filter")]
        public string Filter { get; set; }

        [XmlElement("label")]
        public LocalizeField Label { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class ItemReport : Item
    {
        [XmlElement("related_id")]
        public ItemField<Report> RelatedId { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    public class CanAdd : Item
    {
        [XmlElement("can_add")]
        public bool CanAddValue { get; set; }
    }

    /// <summary>
    /// The AML types xPropertyDefinition, xItemTypeAllowedProperty and ItemType_xPropertyDefinition
    /// start lower case; XmlType gives the names Relationships looks them up by.
    /// </summary>
    [Serializable()]
    [XmlRoot("Item")]
    [XmlType("xPropertyDefinition")]
    public class XPropertyDefinition : Property
    {
    }

    [Serializable()]
    [XmlRoot("Item")]
    [XmlType("xItemTypeAllowedProperty")]
    public class XItemTypeAllowedProperty : Item
    {
        /// <summary>
        /// A nested related item is read as a plain Item, so only its id, type, name and
        /// relationships are kept.
        /// </summary>
        [XmlElement("related_id")]
        public ItemField<Item> RelatedId { get; set; }
    }

    [Serializable()]
    [XmlRoot("Item")]
    [XmlType("ItemType_xPropertyDefinition")]
    public class ItemTypeXPropertyDefinition : Item
    {
        [XmlElement("related_id")]
        public ItemField<Item> RelatedId { get; set; }
    }
}
