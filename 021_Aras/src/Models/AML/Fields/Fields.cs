using System;
using System.Xml.Serialization;
using Models.AML.ItemTypes;

namespace Models.AML.Fields
{
    /// <summary>
    /// A property value that AML may mark null (is_null="1"); Value is the element's text, null
    /// when the element is missing or empty.
    /// </summary>
    [Serializable()]
    public class NullableField
    {
        [XmlAttribute("is_null")]
        public bool IsNull { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// A text property that has translations; Value is the text in the session language.
    /// </summary>
    [Serializable()]
    public class LocalizeField : NullableField
    {
    }

    /// <summary>
    /// An item property: either an id as text (with type, keyed_name and name attributes) or the
    /// related item itself as a nested Item element.
    /// </summary>
    [Serializable()]
    public class ItemField<T> where T : Item
    {
        [XmlAttribute("is_null")]
        public bool IsNull { get; set; }

        [XmlText]
        public string Value { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("keyed_name")]
        public string KeyedName { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("Item")]
        public T Item { get; set; }
    }
}
