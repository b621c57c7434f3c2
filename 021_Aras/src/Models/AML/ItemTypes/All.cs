/*
 * Defines the XML-serializable models for AML items and a hand-written container for lists of
 * them. Property, RelationshipType, Report, Value and View map their members to lowercase AML
 * element names through XmlElement attributes. Relationships<T> implements IXmlSerializable, so
 * XmlSerializer hands reading and writing of that element to its ReadXml and WriteXml. Both
 * methods first build a map from XML type name to an XmlSerializer for each type listed in the
 * class's XmlInclude attributes that is assignable to T. Reading picks a serializer from each
 * child Item's type attribute, and writing picks one from each object's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization ;
using System.ComponentModel.DataAnnotations ;
using Models.AML.Fields; 

namespace Models.AML.ItemTypes
{
    /// <summary>
    /// XmlRoot("Item") makes a Property serialized on its own use an &lt;Item&gt; root element, as
    /// the other item classes here do.
    /// </summary>
    [Serializable()]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Property")]
    [XmlRoot("Item")] 
    public class Property : Item
    {
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888
        //------------------------------CONSTRUCTOR------------------------------
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888
        
        public Property() 
        {
            // After construction each NullableField and LocalizeField member is a non-null
            // instance with IsNull set. Deserialization can still replace these instances.
            this.CategoryBy = new NullableField() { IsNull = true };
            this.ClassPath = new NullableField() { IsNull = true };
            this.ColumnWidth = new NullableField() { IsNull = true  };
            // DataSource is the only ItemField created here, and it is created without IsNull
            // being set.
            this.DataSource = new ItemField<Item>();
            this.DefaultSearch =  new NullableField(){IsNull=true};
            this.DefaultValue = new LocalizeField() {IsNull=true };
            this.ForeignProperty = new NullableField() { IsNull = true };
            this.HelpText = new NullableField() { IsNull = true };
            this.HelpTooltip = new LocalizeField() { IsNull = true };
            this.ItemBehavior = new NullableField() { IsNull = true };
            this.KeyedNameOrder = new NullableField() { IsNull = true };
            this.MaxRange = new NullableField() { IsNull = true };
            this.MinRange = new NullableField() { IsNull = true };
            this.OrderBy = new NullableField() { IsNull = true };
            this.Pattern = new NullableField() { IsNull = true };
            this.Prec = new NullableField() { IsNull = true };
            this.Scale = new NullableField() { IsNull = true };
            this.SortOrder = new NullableField() { IsNull = true };
            this.StoredLength = new NullableField() { IsNull = true };
            
        }

        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888
        //-------------------------PROPERTIES-------------------------------------
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888
        //Nullable Properties
        [XmlElement("category_by")]
        public NullableField CategoryBy { get; set; }

        [XmlElement("class_path")]
        public NullableField ClassPath { get; set; }

        /// <summary>
        /// ColumnAlignment and DataType are plain strings, so the constructor leaves them null,
        /// unlike the NullableField members around them.
        /// </summary>
        [XmlElement("column_alignment")]
        public string ColumnAlignment { get; set; }

        [XmlElement("column_width")]        
        public NullableField ColumnWidth { get; set; }

        //Item Field Properties
        [XmlElement("data_source")]
        public ItemField<Item> DataSource { get; set; }

        [XmlElement("data_type")]        
        public string DataType { get; set; }

        [XmlElement("default_search")]
        public NullableField DefaultSearch { get; set; }

        //Localize Field
        [XmlElement("default_value")]
        public LocalizeField DefaultValue { get; set; }

        [XmlElement("foreign_property")]
        public NullableField ForeignProperty { get; set; }

        [XmlElement("help_text")]
        public NullableField HelpText { get; set; }

        [XmlElement("help_tooltip")]
        public LocalizeField HelpTooltip { get; set; }

        /// <summary>
        /// The bool members start as false on a new Property and are written as element values
        /// whatever their state.
        /// </summary>
        [XmlElement("is_hidden")]
        public bool IsHidden { get; set; }

        [XmlElement("is_hidden2")]
        public bool IsHidden2 { get; set; }

        [XmlElement("is_indexed")]
        public bool IsIndexed { get; set; }

        [XmlElement("is_keyed")]
        public bool IsKeyed { get; set; }
        
        [XmlElement("is_multi_valued")]
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "MultiValued")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi")]
        public bool IsMultiValued { get; set; }

        [XmlElement("is_required")]        
        public bool IsRequired { get; set; }

        [XmlElement("item_behavior")]
        public NullableField ItemBehavior { get; set; }

        [XmlElement("keyed_name_order")]
        public NullableField KeyedNameOrder { get; set; }

        [XmlElement("max_range")]
        public NullableField MaxRange { get; set; }

        [XmlElement("min_range")]
        public NullableField MinRange { get; set; }

        [XmlElement("order_by")]
        public NullableField OrderBy { get; set; }

        [XmlElement("pattern")]
        public NullableField Pattern { get; set; }

        [XmlElement("prec")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Prec")]
        public NullableField Prec { get; set; }

        [XmlElement("range_inclusive")]
        public bool RangeInclusive { get; set; }

        /// <summary>
        /// The C# name ReadOnly maps to the AML element name "readonly".
        /// </summary>
        [XmlElement("readonly")]
        public bool ReadOnly { get; set; }

        [XmlElement("scale")]
        public NullableField Scale { get; set; }

        [XmlElement("sort_order")]
        public NullableField SortOrder { get; set; }

        [XmlElement("stored_length")]
        public NullableField StoredLength { get; set; }


    }
    /// <summary>
    /// LoadSchema reads this XmlInclude list. A type takes part in ReadXml or WriteXml only if it
    /// is listed here and assignable to T. Listing two types that resolve to the same XML type name
    /// makes LoadSchema throw.
    /// </summary>
    [XmlRoot(ElementName = "Relationships")]
    [XmlInclude(typeof (FormEvent))]
    [XmlInclude(typeof(Body))]
    [XmlInclude(typeof (Item))]
    [XmlInclude(typeof(Field))]
    [XmlInclude(typeof (Method))]
    [XmlInclude(typeof (FieldEvent))]
    [XmlInclude(typeof (Form))]    
    [XmlInclude(typeof (View))]
    [XmlInclude(typeof (Report))]
    [XmlInclude(typeof (ItemType))]
    [XmlInclude(typeof (ItemReport))]
    [XmlInclude(typeof (Property))]
    [XmlInclude(typeof (Language))]
    [XmlInclude(typeof (FilterValue))]
    [XmlInclude(typeof (Value))]
    [XmlInclude(typeof (RelationshipType))]
    [XmlInclude(typeof (XItemTypeAllowedProperty))]    
    [XmlInclude(typeof (XPropertyDefinition))]
    [XmlInclude(typeof (ItemTypeXPropertyDefinition))]
    [XmlInclude(typeof (CanAdd))]

    public class Relationships<T> : IXmlSerializable
    {
        
        #region IXmlSerializable

        /// <summary>
        /// Keys are XML type names compared ordinally, so lookups are case-sensitive. A type
        /// attribute "property" would not find "Property", and ReadXml would fall back to the
        /// "Item" entry.
        /// </summary>
        private class Map : Dictionary<string, XmlSerializer>
        {
            // StringComparer.Ordinal is a lot faster than the default one.
            public Map() : base(StringComparer.Ordinal) { }
        }

        /// <summary>
        /// Create a dictionary that contains <see cref="XmlSerializer"/> that were
        /// "registered" using the System.Xml.Serialization.XmlIncludeAttribute.
        /// </summary>
        /// <returns>Map</returns>
        private static Map LoadSchema()
        {

            // Each call builds a new map with new XmlSerializer instances, so nothing is cached
            // between ReadXml and WriteXml calls.
            Map map = new Map();
            foreach (XmlIncludeAttribute includeAttr in typeof(Relationships<T>).GetCustomAttributes(
                typeof(XmlIncludeAttribute), true)) 
            {
                Type type = includeAttr.Type;
                // This filter selects types by T. For example, with T = Property, only included
                // types assignable to Property are kept and the Item type itself is not added.
                if (typeof(T).IsAssignableFrom(type)) 
                {
                    string typeKey = XmlTypeName(type);
                    {
                        // A second included type with the same XML name throws rather than
                        // silently replacing the first serializer.
                        if (!map.ContainsKey(typeKey))
                            map.Add(typeKey, new XmlSerializer(type));
                        else
                            throw new InvalidOperationException(typeof(XmlTypeAttribute).Name + " already exist in schema! Check " +
                                                                typeof(XmlIncludeAttribute).Name + " attributes.");
                    }
                }
            }
            return map;
        }

        // Get the XmlTypeAttribute's public "name" of the given type
        private static string XmlTypeName(Type t)
        {
            // The key defaults to the CLR class name. For example, Property has no XmlType
            // attribute here, so its key is "Property". Any XmlType attribute with a non-empty
            // TypeName overrides the default, and the last such attribute wins.
            string name = t.Name;
            foreach (XmlTypeAttribute typeAttr in t.GetCustomAttributes(typeof(XmlTypeAttribute), true))
            {
                if (!string.IsNullOrEmpty(typeAttr.TypeName))
                {
                    name = typeAttr.TypeName;
                }
            }

            return name;
        }
        /// <summary>
        /// GetSchema is part of the IXmlSerializable contract and returns null, so no schema is
        /// supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        
        /// <summary>
        /// ReadXml replaces Items with a new list. WriteXml iterates Items, so it must be set
        /// before writing.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<T> Items { get; set; }
        

        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // The caller must pass an XmlTextReader. Any other XmlReader type makes this cast
            // throw InvalidCastException.
            XmlTextReader rd = (XmlTextReader)reader;
            // Clearing XmlResolver stops the reader from resolving external resources such as DTDs
            // or external entities referenced by the document.
            rd.XmlResolver = null;

            Map map = LoadSchema(); // Map of XmlSerializer

            // This is the depth of the container element itself. Its children are read while the
            // depth stays greater than this value.
            int targetDepth = rd.Depth;

            List<T> items = new List<T>();
            // Read moves to the first child. The loop then runs only while the current node is
            // named "Item" and lies inside the container, so a node with any other local name ends
            // it.
            if (rd.Read())
            {
                // Read inside <Items></Items> tags. The Depth will be one 
                // greater than the contianing element.
                while (rd.Depth > targetDepth && rd.LocalName.Equals("Item"))
                {
                    // A matching </Item> end tag at this level is stepped over so the next start
                    // element can be handled.
                    if (!rd.IsStartElement())//Finish the before element
                        rd.Read();
                    else
                    {
                        try
                        {
                            // Item elements without a type attribute are skipped whole and
                            // contribute nothing to the list.
                            string typeAttr = rd.GetAttribute("type");
                            if (typeAttr != null)
                            {
                                // Spaces are removed before lookup. For example, "Relationship
                                // Type" becomes "RelationshipType", which matches that class's map
                                // key.
                                string innerXmlTypeAttr = typeAttr.Replace(" ", string.Empty);
                                // An unrecognized type name falls back to the serializer stored
                                // under "Item". If the map has no such entry, the indexer throws
                                // KeyNotFoundException, which is handled below.
                                XmlSerializer ser = map.ContainsKey(innerXmlTypeAttr) ? map[innerXmlTypeAttr] : map["Item"];//If type do not appear, is considered a "General" item 
                                // Deserialize consumes the whole Item element, so the loop resumes
                                // from whatever node follows it.
                                object deserValue = ser.Deserialize(rd);

                                // The cast succeeds for any object a map serializer returns,
                                // because LoadSchema added only types assignable to T.
                                items.Add((T)deserValue);
                            }
                            else
                                rd.Skip();
                        }
                        catch (InvalidOperationException ex)
                        {
                            // XmlSerializer wraps its failures in InvalidOperationException. An
                            // inner message starting with this text, compared case-insensitively,
                            // gets a more specific message. Exceptions thrown inside this catch
                            // are not caught by the clauses below.
                            if (ex.InnerException != null && ex.InnerException.Message.StartsWith("The specified type was not recognized", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new InvalidOperationException("Couldn't deserialize node '" + rd.LocalName + "'" +
                                    " because although its element node is a valid type, its attribute-specified " +
                                    "type was not recognized.  Perhaps it needs adding to the Relationships using " + typeof(XmlIncludeAttribute).Name, ex);
                            }
                            // Something else is wrong
                            throw new InvalidOperationException("Error while deserializing node", ex);
                        }
                        catch (KeyNotFoundException knf)
                        {
                            // This case occurs when the type is unknown and the map has no "Item"
                            // entry to fall back on.
                            throw new InvalidOperationException("Couldn't deserialize node '" + rd.LocalName + "'" +
                                " because its element node was not recognized as a valid type.  Perhaps it needs adding to the Relationships using " + typeof(XmlIncludeAttribute).Name, knf);
                        }
                        catch (Exception exc)
                        {
                            // Any other failure is wrapped with the name of the node being read.
                            throw new InvalidOperationException("Couldn't deserialize node '" + rd.LocalName, exc);
                        }

                    }

                    
                }

                // Step past the container's own end tag so the parent reads its next sibling.
                if (rd.NodeType == XmlNodeType.EndElement && rd.Depth == targetDepth)
                    rd.Read();

                // Items is assigned only when the first Read succeeded. Otherwise it keeps
                // whatever value it had before.
                this.Items = items;
            }

        }

        /// <summary>
        /// Items are written one after another in list order. WriteXml writes no wrapper element of
        /// its own, so the surrounding element comes from the caller.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            Map map = LoadSchema();

            foreach (T item in Items)
            {
                // The lookup uses the item's runtime type. An item whose type is not included, or
                // not assignable to T, throws KeyNotFoundException here.
                map[XmlTypeName(item.GetType())].Serialize(writer, item);
            }
        }

        #endregion
    }
    /// <summary>
    /// RelationshipType extends ItemType and adds the relationship-specific elements below to what
    /// it inherits.
    /// </summary>
    [Serializable()]
    [XmlRoot("Item")] 
    public class RelationshipType : ItemType
    {        
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888        
        //-------------------------PROPERTIES-------------------------------------
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888        
        
        [XmlElement("copy_permissions")]
        public bool CopyPermissions { get; set; }

        [XmlElement("create_related")]
        public bool CreateRelated { get; set; }

        [XmlElement("description")]
        public NullableField Description { get; set; }

        [XmlElement("grid_view")]
        public NullableField GridView { get; set; }

        [XmlElement("hide_in_all")]
        public bool HideInAll { get; set; }

        /// <summary>
        /// inc_rel_key_name and inc_related_key_name are separate AML elements mapped to separate
        /// bools.
        /// </summary>
        [XmlElement("inc_rel_key_name")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Inc")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Rel")]
        public bool IncRelKeyName { get; set; }

        [XmlElement("inc_related_key_name")]
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Inc")]
        public bool IncRelatedKeyName { get; set; }

        [XmlElement("is_list_type")]
        public bool IsListType { get; set; }

        [XmlElement("max_occurs")]
        public NullableField MaxOccurs { get; set; }

        [XmlElement("min_occurs")]
        public NullableField MinOccurs { get; set; }

        [XmlElement("new_show_related")]
        public bool NewShowRelated { get; set; }

        [XmlElement("related_id")]
        public ItemField<Item> RelatedId { get; set; }

        [XmlElement("related_notnull")]
        public bool RelatedNotNull { get; set; }

        /// <summary>
        /// RelatedOption is an int, so the element's text must parse as an integer when
        /// deserialized.
        /// </summary>
        [XmlElement("related_option")]
        public int RelatedOption { get; set; }

        [XmlElement("relationship_id")]
        public ItemField<Item> RelationshipId { get; set; }
    
    }   

    /// <summary>
    /// Report maps the AML elements of a report item onto an Item subclass.
    /// </summary>
    [Serializable()]
    [XmlRoot("Item")] 
    public class Report : Item
    {
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888        
        //-------------------------PROPERTIES-------------------------------------
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888        
        
        [XmlElement("description")]
        public NullableField Description { get; set; }

        [XmlElement("location")]
        public string Location { get; set; }

        /// <summary>
        /// Method is typed as ItemField&lt;Method&gt;, whereas most item references here use
        /// ItemField&lt;Item&gt;.
        /// </summary>
        [XmlElement("method")]
        public ItemField<Method> Method { get; set; }

        [XmlElement("report_query")]
        public string ReportQuery { get; set; }

        [XmlElement("target")]
        public string Target { get; set; }

        [XmlElement("xsl_stylesheet")]
        public string XslStyleSheet { get; set; }
    }

    /// <summary>
    /// Value holds one entry with its sort order and value text.
    /// </summary>
    [Serializable()]
    [XmlRoot("Item")] 
    public class Value : Item
    {
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888        
        //-------------------------PROPERTIES-------------------------------------
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888        
        
        [XmlElement("sort_order")]
        public string SortOrder { get; set; }

        /// <summary>
        /// ValueField is named so because C# does not allow a member to share its enclosing type's
        /// name. It is still serialized as "value".
        /// </summary>
        [XmlElement("value")]
        public string ValueField { get; set; }
 
    }

    /// <summary>
    /// View links a form to a role together with a display priority.
    /// </summary>
    [Serializable()]
    [XmlRoot("Item")] 
    public class View : Item
    {
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888        
        //-------------------------PROPERTIES-------------------------------------
        //8888888888888888888888888888888888888888888888888888888888888888888888888888888888888        
        
        [XmlElement("display_priority")]
        public NullableField DisplayPriority { get; set; }

        /// <summary>
        /// RelatedId is typed as ItemField&lt;Form&gt;, so the related item here is deserialized as
        /// a Form.
        /// </summary>
        [XmlElement("related_id")]
        public ItemField<Form> RelatedId { get; set; }

        [XmlElement("role")]
        public ItemField<Item> Role { get; set; }

        /// <summary>
        /// SortOrder is an int here, while Value.SortOrder is a string, so this element must parse
        /// as a number.
        /// </summary>
        [XmlElement("sort_order")]
        public int SortOrder { get; set; }

        [XmlElement("form_classification")]
        public NullableField FormClassification { get; set; }

    }


}
