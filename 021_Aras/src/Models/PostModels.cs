/*
 * Declares the posted form and field request models, whose properties carry serialized XML or JSON
 * strings. Each check looks only at the outer wrapper, such as a leading Item element and its
 * closing tag, or a brace pair, and not at whether the content is well formed.
 */
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class BasePostModel
    {
        /// <summary>
        /// If JSInfo is present, it must be a single js_info element apart from surrounding
        /// whitespace; [\s\S] lets the content span line breaks.
        /// </summary>
        [RegularExpression("^\\s*<js_info>[\\s\\S]*</js_info>\\s*$", ErrorMessage = "Property 'JSInfo' has invalid value")]
        public string JSInfo { get; set; }

        [RegularExpression("(^$|^\\s*<Item[\\s\\S]*</Item>\\s*$)", ErrorMessage = "Property 'ItemTypeInfo' has invalid value")]
        public string ItemTypeInfo { get; set; }

        [RegularExpression("(^$|^\\s*<Item[\\s\\S]*</Item>\\s*$)", ErrorMessage = "Property 'AllLanguages' has invalid value")]
        public string AllLanguages { get; set; }

        /// <summary>
        /// JSON-shaped values are checked only for an opening and a closing brace with optional
        /// whitespace around them.
        /// </summary>
        [RegularExpression("(^$|^\\s*{[\\s\\S]*}\\s*$)", ErrorMessage = "Property 'ForeignInfo' has invalid value")]
        public string ForeignInfo { get; set; }

        [RegularExpression("(^$|^\\s*<Item[\\s\\S]*</Item>\\s*$)", ErrorMessage = "Property 'ListInfo' has invalid value")]
        public string ListInfo { get; set; }

        [RegularExpression("(^$|^\\s*<Item[\\s\\S]*</Item>\\s*$)", ErrorMessage = "Property 'FilterListInfo' has invalid value")]
        public string FilterListInfo { get; set; }

        [RegularExpression("(^$|^\\s*{[\\s\\S]*}\\s*$)", ErrorMessage = "Property 'ResourceInfo' has invalid value")]
        public string ResourceInfo { get; set; }
    }

    /// <summary>
    /// Adds the field's own item XML and its property XML to the shared base inputs.
    /// </summary>
    public class FieldPostModel : BasePostModel
    {
        [RegularExpression("(^$|^\\s*<Item[\\s\\S]*</Item>\\s*$)", ErrorMessage = "Property 'FieldInfo' has invalid value")]
        public string FieldInfo { get; set; }

        [RegularExpression("(^$|^\\s*<Item[\\s\\S]*</Item>\\s*$)", ErrorMessage = "Property 'PropInfo' has invalid value")]
        public string PropInfo { get; set; }
    }

    public class FormPostModel : BasePostModel
    {
        [RegularExpression("(^$|^\\s*<Item[\\s\\S]*</Item>\\s*$)", ErrorMessage = "Property 'typeId' has invalid value")]
        public string FormInfo { get; set; }
    }
}
