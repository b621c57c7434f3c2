/*
 * A collection whose lookups return localized field aliases rather than stored values. Both the
 * indexer and Get resolve the key through InnovatorAdHocSettings.FieldAliasesDictionary for the
 * language of the current session's Innovator connection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Web;
using Teltera.AdHoc;

namespace Aras.Teltera.Reporting
{
    [Serializable]
    [SuppressMessage("Microsoft.Design", "CA1035:ICollectionImplementationsHaveStronglyTypedMembers")]
    public class InnovatorNameValueCollection : NameDistinctValueCollection
    {
        public InnovatorNameValueCollection()
        { }

        protected InnovatorNameValueCollection(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        { }

        public string this[string key]
        {
            get { return Get(key); }
        }

        public override string Get(string name)
        {
            return GetLocalizedName(name);
        }

        private static string GetLocalizedName(string key)
        {
            // This needs an HTTP session holding a Config under "ReportingInitializationConfig".
            // Reading the language through the proxy also opens or refreshes its Innovator
            // connection.
            var culture = ((Config)HttpContext.Current.Session["ReportingInitializationConfig"]).InnovatorProxy.getI18NSessionContext().GetLanguageCode();
            // The alias for the session language is used only when it is non-empty. Otherwise the
            // "en" alias is returned, or an empty string when there are no "en" aliases.
            if(InnovatorAdHocSettings.FieldAliasesDictionary.ContainsKey(culture) && !string.IsNullOrEmpty(InnovatorAdHocSettings.FieldAliasesDictionary[culture][key]))
            {
                return InnovatorAdHocSettings.FieldAliasesDictionary[culture][key];
            }
            return InnovatorAdHocSettings.FieldAliasesDictionary.ContainsKey("en") 
                ? InnovatorAdHocSettings.FieldAliasesDictionary["en"][key]
                : string.Empty;
        }
    }
}
