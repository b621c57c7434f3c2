using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Models.AML.ItemTypes
{
    /// <summary>
    /// The kinds of AML items the form model reads; an item's "type" attribute names one, spaces and
    /// underscores left out ("Field Event" is FieldEvent). Any other type is Item.
    /// </summary>
    public enum ItemNodeType
    {
        Item,
        Body,
        CanAdd,
        Field,
        FieldEvent,
        FilterValue,
        Form,
        FormEvent,
        ItemReport,
        ItemType,
        ItemTypeXPropertyDefinition,
        Language,
        Method,
        Property,
        RelationshipType,
        Report,
        Value,
        View,
        XItemTypeAllowedProperty,
        XPropertyDefinition
    }

    /// <summary>
    /// An AML item: its id and type attributes, its name and its Relationships. IsNull marks a
    /// placeholder that was not read from AML.
    /// </summary>
    [Serializable()]
    [XmlRoot("Item")]
    public class Item
    {
        public Item()
        {
            this.Relationships = new Relationships<Item> { Items = new List<Item>() };
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("type")]
        public string TypeName { get; set; }

        [XmlIgnore]
        public ItemNodeType Type
        {
            get
            {
                ItemNodeType type;
                if (this.TypeName != null && Enum.TryParse(this.TypeName.Replace(" ", string.Empty).Replace("_", string.Empty), true, out type))
                    return type;
                return ItemNodeType.Item;
            }
        }

        [XmlIgnore]
        public bool IsNull { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("Relationships")]
        public Relationships<Item> Relationships { get; set; }
    }
}
