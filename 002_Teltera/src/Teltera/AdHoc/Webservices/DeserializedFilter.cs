/*
 * Holds one filter as posted by the client. DashboardJsonConverter reads its Column, AliasTable,
 * Uid, IsSubreportFilter, SubreportName and Removed fields. It hands the whole object to
 * WebServiceRequestProcessor to copy its values onto report filters.
 */
namespace Teltera.AdHoc.Webservices
{
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Xml.Schema;

    public class DeserializedFilter : object
    {
        public string Column;
        public string Uid;
        public string GUID;
        public string SubreportName;
        public string OperatorValue;
        public string OperatorFriendlyName;
        public string LinkedColumns;
        public string AliasTable;
        public string Alias;
        public int Operator;
        public object Value;
        public object[] Values;
        public bool IsAdditionalFilter;
        public bool IsSubreportFilter;
        public bool IsDD;
        public bool Not;
        public bool Removed;
        public bool FieldFilter;
    }
}
