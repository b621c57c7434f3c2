/*
 * Builds and caches per-item-type property metadata for ad hoc reporting from the Innovator
 * database and server. UpdateItemTypeProperties reads the defined languages through AML and turns
 * each language suffix into a label column. FetchMetaInformation then runs one SQL join of item
 * types and properties and groups the rows by upper-cased instance data.
 * FillDataSourceAliasesDictionary then fills table-name aliases from a server method. The static
 * cache is shared behind one lock and is rebuilt lazily from the session's stored config whenever
 * it is null or empty.
 */
namespace Aras.Teltera.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Security;
    using global::Teltera.AdHoc;
    using System.Collections.Specialized;
    using System.Data;
    using Aras.IOM;
    using System.Web;

    [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
    public class InnovatorAdHocSettings : AdHocSettings
    {
        #region Languages
        internal static readonly Dictionary<String, NameValueCollection> FieldAliasesDictionary = new Dictionary<String, NameValueCollection>();
        #endregion Languages

        internal static Dictionary<String, Dictionary<String, String>> LangFieldAliases { get; set; }

        [SettingsFormat("Other", SettingFormatParametr.Html)]
        internal static NameDistinctValueCollection LangFieldAliasesProxy { get; set; }

        public InnovatorAdHocSettings()
        {
        }

        #region Items and Properties

        /// <summary>
        /// Cache keyed by the upper-cased INSTANCE_DATA of an item type, with one PropertyInfo per
        /// property row. It must be non-null before FetchMetaInformation runs, and
        /// UpdateItemTypeProperties assigns it first.
        /// </summary>
        private static Dictionary<String, List<PropertyInfo>> _itemTypeProperties;

        /// <summary>
        /// Guards both the lazy getter and the rebuild. A C# lock is reentrant, so the getter can
        /// call UpdateItemTypeProperties while already holding it without deadlocking.
        /// </summary>
        private static readonly object ItemTypePropertiesLock = new object();

        internal static void FetchMetaInformation(Dictionary<string, string> dictionaryLanguagesAndLanguageCodesForEveryCreatedLanguageInInnovator, List<string> listOfColumnsTheLabelForEveryCreatedLanguageInInnovator, Driver driver, InnovatorProxy innovatorProxy)
        {
            // The label columns are spliced into the SELECT list. For example, suffix X yields
            // prop.[LABELX] AS [PROP_LABELX], which the loop below reads back as "PROP_LABEL" + X.
            string sql = InnovatorUtility.FormatInvariant(@"SELECT it.LABEL AS IT_LABEL, it.NAME AS IT_NAME, it.INSTANCE_DATA AS IT_INSTANCE_DATA, prop.NAME AS PROP_NAME, prop.DATA_TYPE AS PROP_DATA_TYPE, prop.DATA_SOURCE AS PROP_DATA_SOURCE, {0} "
                + "FROM innovator.ITEMTYPE AS it INNER JOIN innovator.PROPERTY AS prop ON prop.SOURCE_ID = it.ID", String.Join(", ", listOfColumnsTheLabelForEveryCreatedLanguageInInnovator));
            IDbCommand command = driver.CreateCommand(sql);
            command.Connection = driver.InnovatorDbConnection;

            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Because keys are upper-cased, instance data "part" and "PART" merge into one
                    // list.
                    var instanceData = reader["IT_INSTANCE_DATA"].ToString().ToUpperInvariant();
                    string propertyName = reader["PROP_NAME"].ToString();
                    List<PropertyInfo> properties;
                    if (_itemTypeProperties.ContainsKey(instanceData))
                    {
                        properties = _itemTypeProperties[instanceData];
                    }
                    else
                    {
                        properties = new List<PropertyInfo>();
                        _itemTypeProperties.Add(instanceData, properties);
                    }

                    var labels = new Dictionary<string, String>();

                    foreach (var item in dictionaryLanguagesAndLanguageCodesForEveryCreatedLanguageInInnovator)
                    {
                        // Keys are language codes and values come from that language's label
                        // column. A null suffix maps to the plain PROP_LABEL column, matching the
                        // column built for it.
                        labels[item.Key] = reader["PROP_LABEL" + item.Value].ToString();
                    }

                    // Requires a language with code "en", since the indexer throws
                    // KeyNotFoundException without one. An empty English label falls back to the
                    // property name.
                    if (String.IsNullOrEmpty(labels["en"]))
                    {
                        labels["en"] = propertyName;
                    }

                    properties.Add(new PropertyInfo
                    {
                        Name = propertyName,
                        Labels = labels,
                        DataType = reader["PROP_DATA_TYPE"].ToString(),
                        DataSource = (reader["PROP_DATA_SOURCE"].ToString()),
                        SourceItem = instanceData,
                    });
                }
            }

            // Aliases are refreshed after every property fetch, using the same proxy.
            FillDataSourceAliasesDictionary(innovatorProxy);
        }

        internal static void FillDataSourceAliasesDictionary(InnovatorProxy innovatorProxy)
        {
            // The caller's locale is saved so the finally block can restore it even if the method
            // call throws.
            string locale = innovatorProxy.Locale;
            innovatorProxy.Logout();
            innovatorProxy.Locale = "en-US";
            try
            {
                // Requests all item types, and each returned item carries its alias in the
                // aliasForSsrUI attribute.
                var result = innovatorProxy.applyMethod("GetItemTypesForUser", "<request_type>all</request_type>");

                for (int i = 0, count = result.getItemCount(); i < count; i++)
                {
                    var itemType = result.getItemByIndex(i);
                    var alias = itemType.getAttribute("aliasForSsrUI");
                    // Closing brackets are doubled so a name like a]b becomes [innovator].[a]]b]
                    // and stays one quoted identifier.
                    string tableName = InnovatorUtility.FormatInvariant("[innovator].[{0}]", itemType.getProperty("instance_data").Replace("]", "]]"));

                    // Assigning through the indexer overwrites an earlier alias for the same table
                    // instead of throwing. The alias is HTML-encoded before it is stored.
                    AdHocSettings.DataSourceAliases[tableName] = Microsoft.Security.Application.Encoder.HtmlEncode(alias);
                }

                innovatorProxy.Logout();
            }
            finally
            {
                innovatorProxy.Locale = locale;
            }
        }

        internal static Dictionary<string, List<PropertyInfo>> ItemTypeProperties
        {
            get
            {
                lock (ItemTypePropertiesLock)
                {
                    // An empty map is treated like a missing one, so a fetch that found no rows is
                    // retried on the next read.
                    if (_itemTypeProperties == null || _itemTypeProperties.Count == 0)
                    {
                        // Needs an HTTP request whose session holds ReportingInitializationConfig,
                        // because HttpContext.Current is null outside a request.
                        UpdateItemTypeProperties((Config)HttpContext.Current.Session["ReportingInitializationConfig"]);
                    }

                    return _itemTypeProperties;
                }
            }
        }

        internal static void UpdateItemTypeProperties()
        {
            UpdateItemTypeProperties((Config)HttpContext.Current.Session["ReportingInitializationConfig"]);
        }

        /// <summary>
        /// Replaces the whole property cache. The map is swapped in before FetchMetaInformation
        /// fills it; readers going through ItemTypeProperties wait until the fill is done.
        /// </summary>
        internal static void UpdateItemTypeProperties(Config config)
        {
            lock (ItemTypePropertiesLock)
            {
                var innovatorProxy = config.InnovatorProxy;

                Item result = innovatorProxy.applyAML("<AML><Item type='Language' action='get' select='suffix, code' /></AML>"); // language codes are ISO 639-1 codes

                _itemTypeProperties = new Dictionary<string, List<PropertyInfo>>();

                var listOfColumnsTheLabelForEveryCreatedLanguageInInnovator = new List<string>();
                var dictionaryLanguagesAndLanguageCodesForEveryCreatedLanguageInInnovator = new Dictionary<string, string>();

                // Each language adds one label column and one code-to-suffix entry in step, so
                // both collections describe the same languages.
                for (int i = 0; i < result.getItemCount(); ++i)
                {
                    Item item = result.getItemByIndex(i);

                    string suffix = item.getProperty("suffix");
                    listOfColumnsTheLabelForEveryCreatedLanguageInInnovator.Add(InnovatorUtility.FormatInvariant("prop.[LABEL{0}] AS [PROP_LABEL{0}]", (suffix ?? String.Empty).Replace("]", "]]")));
                    // Dictionary.Add throws ArgumentException if two languages share a code.
                    dictionaryLanguagesAndLanguageCodesForEveryCreatedLanguageInInnovator.Add(item.getProperty("code"), suffix);
                }

                FetchMetaInformation(dictionaryLanguagesAndLanguageCodesForEveryCreatedLanguageInInnovator, listOfColumnsTheLabelForEveryCreatedLanguageInInnovator,
                    AdHocContext.Driver as Driver, innovatorProxy);
            }
        }

        private static InnovatorNameValueCollection _fieldAliasesCustom;

        [SettingsFormat("Other", SettingFormatParametr.Html)]
        public static InnovatorNameValueCollection FieldAliasesCustom
        {
            get
            {
                // The collection is created on first read, and later reads return that same
                // instance.
                if (_fieldAliasesCustom == null)
                {
                    _fieldAliasesCustom = new InnovatorNameValueCollection();
                }

                return _fieldAliasesCustom;
            }
        }

        #endregion
    }
}
