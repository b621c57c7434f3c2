/*
 * Holds the style settings of a report item as XML-serializable data. Each setting maps to its own
 * public collection field with an x__ prefix. The serializer fills that field when reading and
 * writes one element per item from it. A matching property without the prefix returns the same
 * collection, and on first read it creates an empty one. Attributes on this element and an extra
 * child element that no field maps are kept in AnyAttr and Any. To build a style, code reads a
 * property and adds items to the collection it returns; those items then appear in the serialized
 * XML.
 */
namespace Rdl {
    using System.Xml.Serialization;
    using System;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml;
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StyleType", Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class StyleType {
        /// <summary>
        /// Catches attributes on the Style element that no field maps and writes them back out, so
        /// reading and rewriting keeps them.
        /// </summary>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr;
        /// <summary>
        /// BorderColor, BorderStyle and BorderWidth all use BorderColorStyleWidthType items, and
        /// only the element name tells the three lists apart. An item placed in this list is
        /// written as a BorderColor element; the same item placed in the BorderWidth list is
        /// written as BorderWidth.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(BorderColorStyleWidthType), ElementName="BorderColor", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BorderColorStyleWidthTypeCollection x__BorderColorCollection;
        /// <summary>
        /// Each item becomes one BorderStyle element directly under Style, with no wrapper element.
        /// Because IsNullable is false, a null field writes nothing rather than an element marked
        /// nil.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(BorderColorStyleWidthType), ElementName="BorderStyle", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BorderColorStyleWidthTypeCollection x__BorderStyleCollection;
        /// <summary>
        /// Third list sharing the border item type. Its items serialize under the BorderWidth name
        /// in the report definition namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(BorderColorStyleWidthType), ElementName="BorderWidth", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BorderColorStyleWidthTypeCollection x__BorderWidthCollection;
        /// <summary>
        /// No Type is given here, so the item type the serializer uses comes from what
        /// BackgroundColorCollection holds. The same holds for every field below that names only an
        /// ElementName.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="BackgroundColor", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BackgroundColorCollection x__BackgroundColorCollection;
        /// <summary>
        /// Items are written as BackgroundGradientType elements. Several items give several sibling
        /// elements, because the serializer applies no limit of one.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="BackgroundGradientType", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BackgroundGradientTypeCollection x__BackgroundGradientTypeCollection;
        /// <summary>
        /// Holds BackgroundGradientEndColor entries. Like the other fields, it stays null on a
        /// fresh instance until its property is touched.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="BackgroundGradientEndColor", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BackgroundGradientEndColorCollection x__BackgroundGradientEndColorCollection;
        /// <summary>
        /// BackgroundImage items are typed explicitly as BackgroundImageType, matching the
        /// collection the property returns.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(BackgroundImageType), ElementName="BackgroundImage", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public BackgroundImageTypeCollection x__BackgroundImageCollection;
        /// <summary>
        /// The serializer writes elements in the order the fields are declared. For example, all
        /// border and background elements come before FontStyle, and FontStyle comes before
        /// FontFamily. Moving a field therefore moves its elements in the output.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="FontStyle", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FontStyleCollection x__FontStyleCollection;
        /// <summary>
        /// FontFamily entries, one element per item, qualified with the report definition
        /// namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="FontFamily", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FontFamilyCollection x__FontFamilyCollection;
        /// <summary>
        /// FontSize entries. An empty collection writes no FontSize element at all, the same as a
        /// null field.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="FontSize", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FontSizeCollection x__FontSizeCollection;
        /// <summary>
        /// FontWeight entries are written right after FontSize, following declaration order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="FontWeight", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FontWeightCollection x__FontWeightCollection;
        /// <summary>
        /// Format entries, serialized as Format elements under Style.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Format", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FormatCollection x__FormatCollection;
        /// <summary>
        /// TextDecoration entries. Each field in this class is independent, so clearing this one
        /// leaves the font and alignment lists untouched.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="TextDecoration", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TextDecorationCollection x__TextDecorationCollection;
        /// <summary>
        /// TextAlign entries, written before VerticalAlign.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="TextAlign", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public TextAlignCollection x__TextAlignCollection;
        /// <summary>
        /// VerticalAlign entries, one element per item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="VerticalAlign", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public VerticalAlignCollection x__VerticalAlignCollection;
        /// <summary>
        /// Color entries. This is a separate list from BackgroundColor and BorderColor, each mapped
        /// under its own element name.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Color", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ColorCollection x__ColorCollection;
        /// <summary>
        /// First of four padding lists, one per side, each with its own collection type and element
        /// name.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="PaddingLeft", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PaddingLeftCollection x__PaddingLeftCollection;
        /// <summary>
        /// PaddingRight entries, written after PaddingLeft.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="PaddingRight", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PaddingRightCollection x__PaddingRightCollection;
        /// <summary>
        /// PaddingTop entries.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="PaddingTop", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PaddingTopCollection x__PaddingTopCollection;
        /// <summary>
        /// PaddingBottom entries, the last of the padding group in output order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="PaddingBottom", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public PaddingBottomCollection x__PaddingBottomCollection;
        /// <summary>
        /// LineHeight entries, written between the padding group and Direction.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="LineHeight", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LineHeightCollection x__LineHeightCollection;
        /// <summary>
        /// Items here are typed explicitly as Direction, so the serializer writes each Direction
        /// item as a Direction element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(typeof(Direction), ElementName="Direction", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public DirectionCollection x__DirectionCollection;
        /// <summary>
        /// WritingMode entries, one element per item.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="WritingMode", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public WritingModeCollection x__WritingModeCollection;
        /// <summary>
        /// Language entries. Unlike most of the later fields, these are placed in the output before
        /// UnicodeBiDi and Calendar.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Language", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public LanguageCollection x__LanguageCollection;
        /// <summary>
        /// UnicodeBiDi entries.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="UnicodeBiDi", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public UnicodeBiDiCollection x__UnicodeBiDiCollection;
        /// <summary>
        /// Calendar entries, written after UnicodeBiDi.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Calendar", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CalendarCollection x__CalendarCollection;
        /// <summary>
        /// NumeralLanguage entries.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="NumeralLanguage", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NumeralLanguageCollection x__NumeralLanguageCollection;
        /// <summary>
        /// NumeralVariant entries, the last mapped field, so these elements come after every other
        /// style element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(ElementName="NumeralVariant", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public NumeralVariantCollection x__NumeralVariantCollection;
        /// <summary>
        /// Holds a child element of Style that none of the named fields match, and writes it back
        /// out when serializing. It is declared as a single XmlElement, not an array.
        /// </summary>
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        /// <summary>
        /// On a new instance x__BorderColorCollection is null, so this read creates an empty
        /// collection, stores it in the field and returns it. A second read returns that same
        /// instance, so items added through the first read remain in the style and are serialized.
        /// XmlIgnore stops the serializer from mapping the same data a second time through this
        /// property.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public BorderColorStyleWidthTypeCollection BorderColorCollection {
            get {
                if ((this.x__BorderColorCollection == null)) {
                    this.x__BorderColorCollection = new BorderColorStyleWidthTypeCollection();
                }
                return x__BorderColorCollection;
            }
            set {
                this.x__BorderColorCollection = value;
            }
        }
        /// <summary>
        /// The setter stores the reference it is given. If two StyleType objects are assigned the
        /// same collection, adding an item through one shows up in both when they are serialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public BorderColorStyleWidthTypeCollection BorderStyleCollection {
            get {
                if ((this.x__BorderStyleCollection == null)) {
                    this.x__BorderStyleCollection = new BorderColorStyleWidthTypeCollection();
                }
                return x__BorderStyleCollection;
            }
            set {
                this.x__BorderStyleCollection = value;
            }
        }
        /// <summary>
        /// Assigning null is accepted. The next read then creates a new empty collection, so only
        /// the serializer can see the field as null, and it writes no BorderWidth element in that
        /// case.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public BorderColorStyleWidthTypeCollection BorderWidthCollection {
            get {
                if ((this.x__BorderWidthCollection == null)) {
                    this.x__BorderWidthCollection = new BorderColorStyleWidthTypeCollection();
                }
                return x__BorderWidthCollection;
            }
            set {
                this.x__BorderWidthCollection = value;
            }
        }
        /// <summary>
        /// Same lazy pattern: the first get allocates a BackgroundColorCollection and every later
        /// get returns it until the setter replaces it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public BackgroundColorCollection BackgroundColorCollection {
            get {
                if ((this.x__BackgroundColorCollection == null)) {
                    this.x__BackgroundColorCollection = new BackgroundColorCollection();
                }
                return x__BackgroundColorCollection;
            }
            set {
                this.x__BackgroundColorCollection = value;
            }
        }
        /// <summary>
        /// Reading this only to check Count still allocates an empty collection. That changes
        /// nothing in the output, because an empty list writes no BackgroundGradientType elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public BackgroundGradientTypeCollection BackgroundGradientTypeCollection {
            get {
                if ((this.x__BackgroundGradientTypeCollection == null)) {
                    this.x__BackgroundGradientTypeCollection = new BackgroundGradientTypeCollection();
                }
                return x__BackgroundGradientTypeCollection;
            }
            set {
                this.x__BackgroundGradientTypeCollection = value;
            }
        }
        /// <summary>
        /// Returns the list behind BackgroundGradientEndColor elements, creating it on first
        /// access.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public BackgroundGradientEndColorCollection BackgroundGradientEndColorCollection {
            get {
                if ((this.x__BackgroundGradientEndColorCollection == null)) {
                    this.x__BackgroundGradientEndColorCollection = new BackgroundGradientEndColorCollection();
                }
                return x__BackgroundGradientEndColorCollection;
            }
            set {
                this.x__BackgroundGradientEndColorCollection = value;
            }
        }
        /// <summary>
        /// Backs the BackgroundImage elements. Items added here must be BackgroundImageType, the
        /// type named on the field.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public BackgroundImageTypeCollection BackgroundImageCollection {
            get {
                if ((this.x__BackgroundImageCollection == null)) {
                    this.x__BackgroundImageCollection = new BackgroundImageTypeCollection();
                }
                return x__BackgroundImageCollection;
            }
            set {
                this.x__BackgroundImageCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for FontStyle entries. Replacing the collection through the setter
        /// discards the previous list from this style.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public FontStyleCollection FontStyleCollection {
            get {
                if ((this.x__FontStyleCollection == null)) {
                    this.x__FontStyleCollection = new FontStyleCollection();
                }
                return x__FontStyleCollection;
            }
            set {
                this.x__FontStyleCollection = value;
            }
        }
        /// <summary>
        /// Returns the FontFamily list, creating it when the field is still null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public FontFamilyCollection FontFamilyCollection {
            get {
                if ((this.x__FontFamilyCollection == null)) {
                    this.x__FontFamilyCollection = new FontFamilyCollection();
                }
                return x__FontFamilyCollection;
            }
            set {
                this.x__FontFamilyCollection = value;
            }
        }
        /// <summary>
        /// Example: a style read from XML with two FontSize elements has a field already filled by
        /// the serializer, so this getter returns that list with Count 2 and allocates nothing.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public FontSizeCollection FontSizeCollection {
            get {
                if ((this.x__FontSizeCollection == null)) {
                    this.x__FontSizeCollection = new FontSizeCollection();
                }
                return x__FontSizeCollection;
            }
            set {
                this.x__FontSizeCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for FontWeight entries, following the same null check, create, store and
        /// return steps.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public FontWeightCollection FontWeightCollection {
            get {
                if ((this.x__FontWeightCollection == null)) {
                    this.x__FontWeightCollection = new FontWeightCollection();
                }
                return x__FontWeightCollection;
            }
            set {
                this.x__FontWeightCollection = value;
            }
        }
        /// <summary>
        /// Returns the Format list, creating an empty one first if needed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public FormatCollection FormatCollection {
            get {
                if ((this.x__FormatCollection == null)) {
                    this.x__FormatCollection = new FormatCollection();
                }
                return x__FormatCollection;
            }
            set {
                this.x__FormatCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for TextDecoration entries. The check and the creation are not locked, so
        /// two threads reading at once on a fresh instance can each create a collection, and the
        /// last write to the field is the one kept.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public TextDecorationCollection TextDecorationCollection {
            get {
                if ((this.x__TextDecorationCollection == null)) {
                    this.x__TextDecorationCollection = new TextDecorationCollection();
                }
                return x__TextDecorationCollection;
            }
            set {
                this.x__TextDecorationCollection = value;
            }
        }
        /// <summary>
        /// Returns the TextAlign list, creating it on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public TextAlignCollection TextAlignCollection {
            get {
                if ((this.x__TextAlignCollection == null)) {
                    this.x__TextAlignCollection = new TextAlignCollection();
                }
                return x__TextAlignCollection;
            }
            set {
                this.x__TextAlignCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for VerticalAlign entries.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public VerticalAlignCollection VerticalAlignCollection {
            get {
                if ((this.x__VerticalAlignCollection == null)) {
                    this.x__VerticalAlignCollection = new VerticalAlignCollection();
                }
                return x__VerticalAlignCollection;
            }
            set {
                this.x__VerticalAlignCollection = value;
            }
        }
        /// <summary>
        /// Returns the Color list behind Color elements, creating it when the field is null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public ColorCollection ColorCollection {
            get {
                if ((this.x__ColorCollection == null)) {
                    this.x__ColorCollection = new ColorCollection();
                }
                return x__ColorCollection;
            }
            set {
                this.x__ColorCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for PaddingLeft. Each padding side has its own accessor and field, so
        /// setting one side never touches the others.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public PaddingLeftCollection PaddingLeftCollection {
            get {
                if ((this.x__PaddingLeftCollection == null)) {
                    this.x__PaddingLeftCollection = new PaddingLeftCollection();
                }
                return x__PaddingLeftCollection;
            }
            set {
                this.x__PaddingLeftCollection = value;
            }
        }
        /// <summary>
        /// Returns the PaddingRight list, creating it on first access.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public PaddingRightCollection PaddingRightCollection {
            get {
                if ((this.x__PaddingRightCollection == null)) {
                    this.x__PaddingRightCollection = new PaddingRightCollection();
                }
                return x__PaddingRightCollection;
            }
            set {
                this.x__PaddingRightCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for PaddingTop entries.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public PaddingTopCollection PaddingTopCollection {
            get {
                if ((this.x__PaddingTopCollection == null)) {
                    this.x__PaddingTopCollection = new PaddingTopCollection();
                }
                return x__PaddingTopCollection;
            }
            set {
                this.x__PaddingTopCollection = value;
            }
        }
        /// <summary>
        /// Returns the PaddingBottom list, creating it when null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public PaddingBottomCollection PaddingBottomCollection {
            get {
                if ((this.x__PaddingBottomCollection == null)) {
                    this.x__PaddingBottomCollection = new PaddingBottomCollection();
                }
                return x__PaddingBottomCollection;
            }
            set {
                this.x__PaddingBottomCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for LineHeight entries.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public LineHeightCollection LineHeightCollection {
            get {
                if ((this.x__LineHeightCollection == null)) {
                    this.x__LineHeightCollection = new LineHeightCollection();
                }
                return x__LineHeightCollection;
            }
            set {
                this.x__LineHeightCollection = value;
            }
        }
        /// <summary>
        /// Returns the DirectionCollection whose items the serializer writes as Direction elements.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public DirectionCollection DirectionCollection {
            get {
                if ((this.x__DirectionCollection == null)) {
                    this.x__DirectionCollection = new DirectionCollection();
                }
                return x__DirectionCollection;
            }
            set {
                this.x__DirectionCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for WritingMode entries.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public WritingModeCollection WritingModeCollection {
            get {
                if ((this.x__WritingModeCollection == null)) {
                    this.x__WritingModeCollection = new WritingModeCollection();
                }
                return x__WritingModeCollection;
            }
            set {
                this.x__WritingModeCollection = value;
            }
        }
        /// <summary>
        /// Returns the Language list, creating it on first read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public LanguageCollection LanguageCollection {
            get {
                if ((this.x__LanguageCollection == null)) {
                    this.x__LanguageCollection = new LanguageCollection();
                }
                return x__LanguageCollection;
            }
            set {
                this.x__LanguageCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for UnicodeBiDi entries.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public UnicodeBiDiCollection UnicodeBiDiCollection {
            get {
                if ((this.x__UnicodeBiDiCollection == null)) {
                    this.x__UnicodeBiDiCollection = new UnicodeBiDiCollection();
                }
                return x__UnicodeBiDiCollection;
            }
            set {
                this.x__UnicodeBiDiCollection = value;
            }
        }
        /// <summary>
        /// Returns the Calendar list, creating an empty one if the field is null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public CalendarCollection CalendarCollection {
            get {
                if ((this.x__CalendarCollection == null)) {
                    this.x__CalendarCollection = new CalendarCollection();
                }
                return x__CalendarCollection;
            }
            set {
                this.x__CalendarCollection = value;
            }
        }
        /// <summary>
        /// Lazy accessor for NumeralLanguage entries.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public NumeralLanguageCollection NumeralLanguageCollection {
            get {
                if ((this.x__NumeralLanguageCollection == null)) {
                    this.x__NumeralLanguageCollection = new NumeralLanguageCollection();
                }
                return x__NumeralLanguageCollection;
            }
            set {
                this.x__NumeralLanguageCollection = value;
            }
        }
        /// <summary>
        /// Last of the accessors. As with all the others, the getter always returns a non-null
        /// collection, while the setter may leave the field null until the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public NumeralVariantCollection NumeralVariantCollection {
            get {
                if ((this.x__NumeralVariantCollection == null)) {
                    this.x__NumeralVariantCollection = new NumeralVariantCollection();
                }
                return x__NumeralVariantCollection;
            }
            set {
                this.x__NumeralVariantCollection = value;
            }
        }
    }
}
