using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Models.AML.ItemTypes;
using Models.AML.ItemTypes.Custom;

namespace Models
{
    /// <summary>
    /// What the FormInstance view draws: the form with its bodies and fields, the item type with its
    /// properties, list values, foreign properties, resources and the client's JSInfo.
    /// </summary>
    public class FormRenderModel
    {
        public Form FormInfo { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<Language> AllLanguages { get; set; }

        public ItemType ItemTypeInfo { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<Item> ListInfo { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<Item> FilterListInfo { get; set; }

        public Dictionary<string, Property> ForeignInfo { get; set; }

        public Dictionary<string, string> ResourceInfo { get; set; }

        public JSInfo JSInfo { get; set; }
    }
}
