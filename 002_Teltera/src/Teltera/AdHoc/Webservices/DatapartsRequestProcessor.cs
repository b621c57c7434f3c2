/*
 * Plain data holders: a named datasource part with string arrays of fields and names, and a group
 * holding such parts.
 */
using System.Web.Script.Serialization;

namespace Teltera.AdHoc.Webservices
{
    public class DatasourcePart
    {
        public string Name;
        public string[] Fields;
        public string[] GuiNames;
        public string[] GuiNamesLower;
    }

    public class PartsForTypeGroup
    {
        public DatasourcePart[] Parts;
    }
}
