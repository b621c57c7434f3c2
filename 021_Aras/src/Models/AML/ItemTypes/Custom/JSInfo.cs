/*
 * Model for a js_info XML element holding identifiers, modification stamps, a mode, browser and
 * language codes and two flags. XmlSerializer maps its members by element name, and
 * DataAnnotations attributes restrict their format.
 */
using System;
using Models.AML.Fields;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization ;


namespace Models.AML.ItemTypes.Custom
{
    [Serializable()]
    [XmlRoot("js_info")] 
    public class JSInfo : Item
    {
        /// <summary>
        /// These RegularExpression and Url checks run only when the object goes through
        /// DataAnnotations validation, not during XML serialization. This pattern allows letters,
        /// digits and underscores, and because of the * it also allows an empty string.
        /// </summary>
        [XmlElement("databasehash")]
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "DatabaseHash")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = ("Property 'formId' has invalid value"))]
        public string DatabaseHash { get; set; }

        /// <summary>
        /// The Url attribute rejects text that does not start with an http, https or ftp scheme. A
        /// null value passes.
        /// </summary>
        [XmlElement("scripts_url")]
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
        [Url(ErrorMessage = "Property 'ScriptsUrl' has invalid value")]
        public string ScriptsUrl { get; set; }

        [XmlElement("formId")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = ("Property 'formId' has invalid value"))]
        public string FormId { get; set; }

        [XmlElement("itemTypeId")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = ("Property 'mode' has invalid value"))]
        public string ItemTypeId { get; set; }

        /// <summary>
        /// The first and last characters must be letters or digits, and the inner characters may
        /// also be spaces, dots, colons, slashes, plus or minus. For example, "a 1:2" matches and
        /// "a-" does not.
        /// </summary>
        [XmlElement("itemTypeLastModifiedDate")]
        [RegularExpression(@"^[a-zA-Z0-9](?:[ \.a-zA-Z0-9:/+-]*[a-zA-Z0-9])?$", ErrorMessage = ("Property 'mode' has invalid value"))]
        public string ItemTypeLastModifiedDate { get; set; }

        /// <summary>
        /// The pattern ^.*$ accepts any single-line string, including an empty one.
        /// </summary>
        [XmlElement("languageCode")]
        [RegularExpression(@"^.*$", ErrorMessage = ("Property 'languageCode' has invalid value"))]
        public string LanguageCode { get; set; }

        [XmlElement("formLastModifiedDate")]
        [RegularExpression(@"^[a-zA-Z0-9](?:[ \.a-zA-Z0-9:/+-]*[a-zA-Z0-9])?$", ErrorMessage = ("Property 'mode' has invalid value"))]        
        public string FormLastModifiedDate { get; set; }

        [XmlElement("mode")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = ("Property 'mode' has invalid value"))]
        public string Mode { get; set; }

        [XmlElement("isTemp")]
        public bool IsTemp { get; set; }

        [XmlElement("isLockedByUser")]
        public bool IsLockedByUser { get; set; }

        [XmlElement("browserCode")]
        [RegularExpression(@"^[a-zA-Z0-9_]*$", ErrorMessage = ("Property 'mode' has invalid value"))]
        public string BrowserCode { get; set; }
    }
}
