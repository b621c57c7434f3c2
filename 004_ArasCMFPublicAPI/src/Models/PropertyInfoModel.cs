namespace Aras.CMF.PublicAPI.Models
{
    using System.Xml;
    using Aras.IOM;
    using Aras.Server.Core;

    /// <summary>
    /// One property of an element: a property item on the server (its item type is the property
    /// type), or a property node of an API request (its name is the property type's name with
    /// spaces written as underscores).
    /// </summary>
    internal class PropertyInfoModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string TypeName { get; set; }

        public string Value { get; set; }

        public string Condition { get; set; }

        public string PermissionId { get; set; }

        public string Style { get; set; }

        public string ElementReferenceId { get; set; }

        public bool AccessDenied { get; set; }

        public bool IsNull { get; set; }

        /// <summary>
        /// Reads a property item the server returned.
        /// </summary>
        public void ParseFromAml(Item propertyItem)
        {
            this.Id = propertyItem.getID();
            this.TypeName = propertyItem.getType();
            this.Name = this.TypeName.Replace(' ', '_');
            this.Value = propertyItem.getProperty("value");
            this.IsNull = this.Value == null;
            this.Style = propertyItem.getProperty("cmf_style");
            this.PermissionId = propertyItem.getProperty("permission_id");
            this.ElementReferenceId = propertyItem.getProperty("element_reference_id");
        }

        /// <summary>
        /// Reads a property node of a request: its value (none with is_null="1"), id, style and
        /// condition attributes.
        /// </summary>
        public void ParseFromApiNode(XmlNode propertyNode, ContentElementPropertyType propertyType)
        {
            var element = (XmlElement)propertyNode;
            this.TypeName = propertyType.Name;
            this.Name = element.LocalName;
            this.IsNull = element.GetAttribute("is_null") == "1";
            this.Value = this.IsNull ? null : element.InnerText;
            this.Id = element.HasAttribute("id") ? element.GetAttribute("id") : null;
            this.Style = element.HasAttribute("style") ? element.GetAttribute("style") : null;
            this.Condition = element.HasAttribute("condition") ? element.GetAttribute("condition") : null;
        }

        /// <summary>
        /// A style is an XML fragment (an element with its attributes); anything else throws the
        /// invalid style exception for the property.
        /// </summary>
        public static void CheckStyleFormat(Item item, string style, string propertyName, IExceptionModule exceptionModule)
        {
            try
            {
                item.loadAML(style);
            }
            catch (XmlException)
            {
                throw exceptionModule.GetInvalidStyleFormatException(propertyName);
            }
        }
    }
}
