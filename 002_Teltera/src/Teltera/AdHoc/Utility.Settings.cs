/*
 * Static helpers that read, compare and serialize the public static properties of AdHocSettings,
 * build tenant-aware paths for report side files, and expose small environment facts such as a
 * hashed machine id and the client window size. Settings work goes through
 * Settings.GetPropertyDefaultValue, Settings.GetValue and Settings.IsSettingCanBeChanged, and
 * reflection over AdHocSettings decides which properties take part. GenerateXMlSettings turns a
 * posted settings form into an AdHocSettings XML document. With no page it falls back to
 * GenerateLiveXMlSettings, which writes the values currently in effect. State is shared through
 * static fields, notably the lazily built SimpleSettingsList and the cached computer id, and
 * through the "BadSettings" and "AllowChangeProperty" tables in AdHocContext.Storage.
 */
using Teltera.AdHoc.Toolkits;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;

namespace Teltera.AdHoc
{
    public partial class Utility
    {
        /// <summary>
        /// Ordered list of 30 fixed colors. readonly only pins the list reference: callers can
        /// still add, remove or replace entries, and because the field is static every user of the
        /// class sees such a change.
        /// </summary>
        public static readonly List<Color> Palette = new List<Color> { Color.White, Color.Red, Color.Blue, Color.Orange, Color.Cornsilk, Color.Black, Color.Khaki, Color.LightCoral, Color.IndianRed, Color.Ivory,
																		  Color.DarkBlue, Color.Gray, Color.Green, Color.LightBlue, Color.DarkRed, Color.DarkCyan, Color.DarkOrchid, Color.DarkOrange, Color.DarkViolet, Color.DimGray,
																		  Color.FloralWhite, Color.Fuchsia, Color.LawnGreen, Color.Lavender, Color.Lavender, Color.Lime, Color.Linen, Color.Magenta, Color.MediumTurquoise, Color.MediumVioletRed};
        #region Languages and Code Generator Settings
        /// <summary>
        /// Static and initially empty, so it is shared by every caller in the AppDomain; keyed by
        /// AdHocLanguage with one string per language.
        /// </summary>
        internal static Dictionary<AdHocLanguage, string> CultureCode = new Dictionary<AdHocLanguage, string>();

        internal static Dictionary<AdHocLanguage, string> DatePickerCulture = new Dictionary<AdHocLanguage, string>();

        /// <summary>
        /// Keyed in the opposite direction from CultureCode, from a string to an AdHocLanguage.
        /// </summary>
        internal static Dictionary<string, AdHocLanguage> CodeCulture = new Dictionary<string, AdHocLanguage>();

        internal static List<string> CalendarLanguages = new List<string>();

        /// <summary>
        /// Stays null until PrepareListOfSimpleSettings fills it with property name to type kind
        /// string, for example "System.Int32". GetModifiedSimpleSettings and
        /// GetListOfSimpleSettings build it on first use, and any later Prepare call replaces it
        /// with a fresh dictionary.
        /// </summary>
        internal static Dictionary<string, string> SimpleSettingsList = null;
        #endregion

        public const string ValueNotSelected = "...";

        /// <summary>
        /// Cache behind UniqueComputerId; null or empty means the hash has not been computed yet.
        /// </summary>
        private static string uniqueComputerId;
        private static int _reportVersion;
        private static string tempFolder;
        private static string machineTempFolder;
        private static readonly Hashtable TypeGroups = new Hashtable();
        private static readonly Hashtable Types = new Hashtable();

        /// <summary>
        /// Rules for flip containers: the container and its front face take full height, the front
        /// shows as a block while the back is hidden, and every element inside a report frame uses
        /// content-box sizing so widths exclude padding and border.
        /// </summary>
        private const string dashboardsCustomRenderingCss = @"
<style type='text/css'>
.animate-flip {
	height: 100%;
}
.animate-flip .flippy-front, .animate-flip {
	height: 100%;
}
.flippy-front {
	display: block;
}

.flippy-back {
	display: none;
	position: relative;
}
.animate-flip .frame .report {
	min-height: 100%;
}
.animate-flip .frame .report * {
	-webkit-box-sizing: content-box;
	-moz-box-sizing: content-box;
	box-sizing: content-box;
}
</style>";

        private static List<string> log;
        private static readonly Encoding Utf8Encoding;

        /// <summary>
        /// Matches any OS version string that contains "UNIX" in any letter case; Windows version
        /// strings do not contain it.
        /// </summary>
        internal static bool IsUnix
        {
            get
            {
                return System.Environment.OSVersion.ToString().ToUpperInvariant().Contains("UNIX");
            }
        }

        internal static string UniqueComputerId
        {
            get
            {
                // Computed on the first read and cached. Because emptiness is the test, a hash
                // that came back empty would be recomputed on every read.
                if (string.IsNullOrEmpty(uniqueComputerId))
                {
                    string productId = GetWindowsProductID();
                    string environment;
                    // Reading the machine name can throw; falling back to an empty name keeps the
                    // id computable from the product id alone.
                    try { environment = System.Environment.MachineName; }
                    catch { environment = ""; }
                    // The "\a" character separates the two parts, so different splits of the same
                    // text, such as "ab"+"c" and "a"+"bc", hash differently.
                    uniqueComputerId = HashingToolkit.GetLiteralHash(productId + "\a" + environment);
                }

                return uniqueComputerId;
            }
        }

        public static string GetLocalizedString(string key)
        {
            // Resolves the key through the indexer of the ManagedResources singleton; what an
            // unknown key yields depends on that indexer.
            return ManagedResources.Instance[key];
        }

        /// <summary>
        /// Decides whether a report belongs to the shared area rather than the current user's
        /// tenant. The result is true when either id is null or empty, when the ids differ ignoring
        /// case, or when the report id is exactly "_global_". It is false only for a matching
        /// non-empty pair: user "Acme" with report "ACME" gives false, user "Acme" with report
        /// "Beta" gives true.
        /// </summary>
        internal static bool IsGlobalReportInfo(string currentUserTenantId, string reportTenantId)
        {
            bool isGlobal = false;

            string lowerUserTenantId = currentUserTenantId;
            if (!string.IsNullOrEmpty(lowerUserTenantId))
            {
                lowerUserTenantId = lowerUserTenantId.ToLower();
            }
            string lowerReportTenantId = reportTenantId;
            if (!string.IsNullOrEmpty(lowerReportTenantId))
            {
                lowerReportTenantId = lowerReportTenantId.ToLower();
            }

            // Missing either tenant id makes the report global.
            if (string.IsNullOrEmpty(lowerUserTenantId) || string.IsNullOrEmpty(lowerReportTenantId))
            {
                isGlobal = true;
            }

            // The lowered copies are compared, so letter case alone never separates tenants; the
            // "_global_" test uses the original report id and is case-sensitive.
            if (lowerReportTenantId != lowerUserTenantId || reportTenantId == "_global_")
            {
                isGlobal = true;
            }

            return isGlobal;
        }

        /// <summary>
        /// Writes a snapshot of every AdHocContext.Storage key through LogToMem, between begin and
        /// end marker lines. Each entry shows "NULL" or the value's runtime type name, and strings
        /// also get their length, for example "UserName -&gt; System.String(5)"; the values
        /// themselves are never written.
        /// </summary>
        internal static void LogStorageContents()
        {
            LogToMem("----Storage contents snapshot begin----");
            foreach (string key in AdHocContext.Storage.AllKeys)
            {
                object value = AdHocContext.Storage[key];
                string valuePresence;

                if (value == null)
                    valuePresence = "NULL";
                else
                {
                    valuePresence = value.GetType().ToString();
                    if (value is string)
                        valuePresence = valuePresence + "(" + ((string)value).Length.ToString() + ")";
                }

                LogToMem(key + " -> " + valuePresence);
            } // foreach (string key in AdHocContext.Storage.AllKeys)
            LogToMem("----Storage contents snapshot end----");
        } // LogStorageContents

        /// <summary>
        /// Takes the web application's root folder from the current HttpContext when a request with
        /// a server object exists, and otherwise passes a null root, which makes the fuller
        /// overload return "". The current tenant comes from AdHocSettings.
        /// </summary>
        internal static string GetReportAuxiliaryFilePath(string baseRelativePath, string reportCategory, string reportName, string reportTenantId, string subfolder, string extension, bool forceCreateFolder)
        {
            string rootAppPath = null;
            if (System.Web.HttpContext.Current != null && HttpContext.Current.Server != null)
            {
                rootAppPath = HttpContext.Current.Server.MapPath("~");
            }
            return GetReportAuxiliaryFilePath(baseRelativePath, reportCategory, reportName, reportTenantId, subfolder, extension, forceCreateFolder,
                AdHocSettings.CurrentUserTenantId, rootAppPath);
        }

        /// <summary>
        /// Builds root/base[/subfolder][/~tenant][/category levels]/reportName[.extension] as a
        /// full path. It returns "" without a root and null whenever the result would fall outside
        /// root/base. Example: root C:\app, base Reports, subfolder Thumbs, tenants "t1" and "T1"
        /// (not global), category "Sales" + separator + "Q1", name Summary and extension png give
        /// C:\app\Reports\Thumbs\~t1\Sales\Q1\Summary.png.
        /// </summary>
        internal static string GetReportAuxiliaryFilePath(string baseRelativePath, string reportCategory, string reportName, string reportTenantId, string subfolder, string extension, bool forceCreateFolder,
            string currentUserTenantId, string rootAppPath)
        {
            if (rootAppPath == null)
            {
                return "";
            }
            string result = rootAppPath;
            // With an empty root every combined path is relative, and IsInsideFolder then resolves
            // both sides against the process's current directory.
            if (string.IsNullOrEmpty(result))
            {
                result = "";
            }
            result = Path.Combine(result, baseRelativePath);
            if (!string.IsNullOrEmpty(subfolder))
            {
                result = Path.Combine(result, subfolder);
            }
            if (!IsGlobalReportInfo(currentUserTenantId, reportTenantId))
            {
                // The tenant folder is added only when IsGlobalReportInfo is false, that is when
                // the user and report tenants match; its name is "~" plus the user's tenant id, so
                // tenant t1 becomes "~t1".
                result = Path.Combine(result, "~" + currentUserTenantId);
            }
            if (!string.IsNullOrEmpty(reportCategory))
            {
                // Each AdHocSettings.CategoryCharacter in the category becomes a directory
                // separator, so nested categories map to nested folders.
                result = Path.Combine(result, reportCategory.Replace(AdHocSettings.CategoryCharacter, Path.DirectorySeparatorChar));
            }

            // Path.Combine returns its second argument when that argument is rooted. If
            // baseRelativePath is absolute, the result then starts with it; otherwise it starts
            // with the app path joined to the base folder.
            if (!result.StartsWith(Path.Combine(rootAppPath, baseRelativePath), StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            string baseFolder = Path.Combine(rootAppPath, baseRelativePath);
            // The text prefix test above does not resolve ".." segments that a subfolder or
            // category may contain. IsInsideFolder turns both sides into full paths before
            // comparing, which catches such a climb out of the base folder.
            if (!IsInsideFolder(result, baseFolder))
            {
                return null;
            }

            try
            {
                // Folder creation is best effort: any exception is swallowed and the path is still
                // returned, so callers must allow for a folder that does not exist.
                if (forceCreateFolder && !Directory.Exists(result)) Directory.CreateDirectory(result); // force to create the folder
            }
            catch { }

            // The extension is passed without its dot: "png" becomes ".png", and null or empty
            // gives no suffix.
            string suffix = "";
            if (!string.IsNullOrEmpty(extension))
                suffix = "." + extension;

            // reportName is joined last and may itself hold directory parts, so the final path is
            // resolved and checked against the base once more.
            string fullPath = Path.GetFullPath(Path.Combine(result, reportName + suffix));
            if (!IsInsideFolder(fullPath, baseFolder))
            {
                return null;
            }
            return fullPath;
        }

        /// <summary>
        /// True when path is the folder itself or lies inside it. Both sides become absolute,
        /// trailing separators are trimmed and exactly one is added back, so C:\app\Reports2 is not
        /// inside C:\app\Reports while C:\app\Reports\x is. The comparison is ordinal and ignores
        /// case; an empty folder means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the client window size stored under "clientwidth" and "clientheight", trying
        /// StaticSharedStorage first and StorageUtility second for each value. Both outputs stay -1
        /// when no storage provider is available. If either value is missing or not an integer,
        /// both are reset to -1, so callers get either a complete pair or -1/-1.
        /// </summary>
        internal static void CurrentClientWindowDimensions(out int cWidth, out int cHeight)
        {
            cWidth = -1;
            cHeight = -1;

            if (AdHocContext.Storage.ProviderAvailable)
            {
                string clientWidth = (string)StaticSharedStorage.Entity("clientwidth");
                if (clientWidth == null) clientWidth = global::AdHoc.DataStorage.StorageUtility.GetStringValue("clientwidth");
                string clientHeight = (string)StaticSharedStorage.Entity("clientheight");
                if (clientHeight == null) clientHeight = global::AdHoc.DataStorage.StorageUtility.GetStringValue("clientheight");
                try
                {
                    cWidth = int.Parse(clientWidth);
                    cHeight = int.Parse(clientHeight);
                }
                catch
                {
                    cWidth = -1;
                    cHeight = -1;
                }
            }
        }

        internal static string GetReportSetSingleTenantId(ReportSet rs)
        {
            return AdHocSettings.CurrentUserTenantId;
        }

        /// <summary>
        /// Flag kept through RequestToolkit under the key "requestFailure"; the getter and setter
        /// must keep using the same key to see each other's value.
        /// </summary>
        public static bool RequestFailed
        {
            get
            {
                return RequestToolkit.PickExistingOrDefault<bool>("requestFailure");
            }
            set
            {
                RequestToolkit.Store<bool>("requestFailure", value);
            }
        }

        /// <summary>
        /// Returns the current value of an AdHocSettings property only when it differs from the
        /// default, and null otherwise. Null also comes back for an unknown name or for a property
        /// that cannot be both read and written. Example: default 20 with current 20 gives null,
        /// current 25 gives 25. Because null means unchanged, a setting whose current value is null
        /// is never reported.
        /// </summary>
        internal static object GetPropertyModifiedValue(string propertyName)
        {
            PropertyInfo property = typeof(AdHocSettings).GetProperty(propertyName);
            if (property == default(PropertyInfo))
            {
                return null;
            }
            if (!property.CanRead || !property.CanWrite)
            {
                return null;
            }
            object result = null;
            object defaultPropertyValue = Settings.GetPropertyDefaultValue(property.Name);
            object modifiedValue = Settings.GetValue(property.Name);
            // For a string setting without a default, an empty current value counts as unset, so
            // "" compared with a null default is not reported as a change.
            if (property.PropertyType.ToString() == "System.String" && defaultPropertyValue == null && (string)modifiedValue == "")
            {
                modifiedValue = null;
            }
            if (modifiedValue != null)
            {
                // Equals here is the value's own equality; for reference types without value
                // equality, such as arrays, two different instances with the same contents count
                // as different.
                if (defaultPropertyValue == null || !defaultPropertyValue.Equals(modifiedValue))
                {
                    result = modifiedValue;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each simple setting name to its changed value and leaves out settings for which
        /// GetPropertyModifiedValue returns null. SimpleSettingsList is built first if needed; an
        /// empty result means nothing differs from its default.
        /// </summary>
        internal static Dictionary<string, object> GetModifiedSimpleSettings()
        {
            if (SimpleSettingsList == null)
            {
                PrepareListOfSimpleSettings();
            }
            Dictionary<string, object> settings = new Dictionary<string, object>();
            foreach (string propertyName in SimpleSettingsList.Keys)
            {
                object modifiedValue = GetPropertyModifiedValue(propertyName);
                if (modifiedValue != null)
                {
                    settings.Add(propertyName, modifiedValue);
                }
            }

            return settings;
        }

        /// <summary>
        /// Copies the names in the dictionary's enumeration order into a new list, so changing the
        /// returned list does not touch SimpleSettingsList.
        /// </summary>
        internal static List<string> GetListOfSimpleSettings()
        {
            if (SimpleSettingsList == null)
            {
                PrepareListOfSimpleSettings();
            }
            List<string> list = new List<string>();
            foreach (string propertyName in SimpleSettingsList.Keys)
            {
                list.Add(propertyName);
            }

            return list;
        }

        /// <summary>
        /// Rebuilds SimpleSettingsList from the public static AdHocSettings properties that
        /// Settings allows to change and that can be both read and written. Seven names are
        /// excluded by name; five of them (license key, user key, visible data sources and both
        /// alias maps) get their own blocks in GenerateLiveXMlSettings. Only non-collection
        /// properties of eight scalar kinds are kept.
        /// </summary>
        internal static void PrepareListOfSimpleSettings()
        {
            SimpleSettingsList = new Dictionary<string, string>();
            foreach (PropertyInfo property in typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                if (!Settings.IsSettingCanBeChanged(property.Name))
                {
                    continue;
                }
                if (property.CanRead && property.CanWrite)
                {
                    if (property.Name != "VisibleDataSources" && property.Name != "LicenseKey" && property.Name != "AdHocUserKey" && property.Name != "DataSourceAliases" && property.Name != "FieldAliases" && property.Name != "AdHocConfig" && property.Name != "ShowAllTables")
                    {
                        Type type = property.PropertyType;
                        string typeKind = TypeToString(type);
                        // A type counts as a collection when its kind string starts with
                        // "System.Collections" or ends with "[]", so StringCollection and string[]
                        // are both excluded.
                        bool isCollection = typeKind.StartsWith("System.Collections");
                        if (typeKind.EndsWith("[]"))
                        {
                            isCollection = true;
                        }
                        // Walking the base type chain also marks a class derived from a collection
                        // type; the walk stops at the first match or at the root type.
                        while (type.BaseType != null && !isCollection)
                        {
                            type = type.BaseType;
                            string baseTypeKind = TypeToString(type);
                            if (baseTypeKind.StartsWith("System.Collections") || baseTypeKind.EndsWith("[]"))
                            {
                                isCollection = true;
                            }
                        }
                        // Each of the eight kinds kept here has a scalar case in the
                        // GenerateXMlSettings switch, and the kind string is stored as the
                        // dictionary value.
                        if (!isCollection && (typeKind == "System.String" || typeKind == "System.Boolean" || typeKind == "System.Int32" || typeKind == "System.Double" || typeKind == "System.Web.UI.WebControls.Unit" || typeKind == "System.Drawing.Size" || typeKind == "System.Char" || typeKind == "System.Enum"))
                        {
                            SimpleSettingsList.Add(property.Name, typeKind);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the settings currently in effect, not a posted form, into a tab-indented
        /// AdHocSettings XML string, with the license key and connection strings written in full.
        /// The order is fixed: LicenseKey, FusionConnections, AdHocUserKey, VisibleDataSources,
        /// DataSourceAliases, FieldAliases, CustomConstraints, HiddenColumns, DataSourceCategories.
        /// VisibleDataSources and CustomConstraints are always written, possibly empty; the other
        /// list blocks appear only when they have content.
        /// </summary>
        internal static string GenerateLiveXMlSettings()
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter textWriter = new XmlTextWriter(stringWriter);
            textWriter.Formatting = System.Xml.Formatting.Indented;
            textWriter.Indentation = 1;
            textWriter.IndentChar = '\t';

            textWriter.WriteStartElement("AdHocSettings");

            textWriter.WriteStartElement("Property");
            textWriter.WriteAttributeString("Name", "LicenseKey");
            textWriter.WriteAttributeString("Value", AdHocSettings.GetLicenseKey());
            textWriter.WriteEndElement();

            List<Teltera.Fusion.FusionConnection> fusionConnections = null;
            // FusionConnections is written only when the driver implements IFusionDriver and
            // returns a list; each connection contributes its alias, connection string and type
            // name.
            if (AdHocContext.Driver is Teltera.Fusion.IFusionDriver)
                fusionConnections = ((Teltera.Fusion.IFusionDriver)AdHocContext.Driver).GetAllConnections();
            if (fusionConnections != null)
            {
                textWriter.WriteStartElement("Property");
                textWriter.WriteAttributeString("Name", "FusionConnections");
                foreach (Teltera.Fusion.FusionConnection conn in fusionConnections)
                {
                    textWriter.WriteStartElement("FusionConnection");
                    textWriter.WriteAttributeString("Alias", conn.Alias);
                    textWriter.WriteAttributeString("ConnectionString", conn.GetConnectionString());
                    textWriter.WriteAttributeString("ConnectionType", conn.myType.ToString());
                    textWriter.WriteEndElement();
                }
                textWriter.WriteEndElement();
            }

            textWriter.WriteStartElement("Property");
            textWriter.WriteAttributeString("Name", "AdHocUserKey");
            textWriter.WriteAttributeString("Value", AdHocSettings.AdHocUserKey);
            textWriter.WriteEndElement();

            textWriter.WriteStartElement("Property");
            textWriter.WriteAttributeString("Name", "VisibleDataSources");
            foreach (string item in AdHocSettings.VisibleDataSources)
            {
                textWriter.WriteStartElement("Item");
                textWriter.WriteAttributeString("Value", item);
                textWriter.WriteEndElement();
            }
            textWriter.WriteEndElement();

            // Aliases are joined as "key=value" rows and then split on '=' again, and only rows
            // with exactly two parts are kept. Example: "Orders" to "Sales Orders" gives Name
            // "Orders" and Value "Sales Orders"; an alias whose key or value contains '=' splits
            // into three or more parts and is left out.
            List<string> aliasList = new List<string>();

            foreach (string aliasKey in AdHocSettings.DataSourceAliases.Keys)
            {
                aliasList.Add(aliasKey + "=" + AdHocSettings.DataSourceAliases[aliasKey]);
            }
            string[] aliasListItems = aliasList.ToArray();
            // propAdded opens the Property element lazily on the first valid row, so no empty
            // DataSourceAliases element appears; the closing tag is written only if the element
            // was opened.
            bool propAdded = false;

            foreach (string aliasListRow in aliasListItems)
            {
                if (aliasListRow.Trim() != "")
                {
                    string[] keyValue = aliasListRow.Split('=');
                    if (keyValue.Length == 2)
                    {
                        if (!propAdded)
                        {
                            propAdded = true;
                            textWriter.WriteStartElement("Property");
                            textWriter.WriteAttributeString("Name", "DataSourceAliases");
                        }
                        textWriter.WriteStartElement("NameItem");
                        textWriter.WriteAttributeString("Name", keyValue[0].Trim());
                        textWriter.WriteAttributeString("Value", keyValue[1].Trim());
                        textWriter.WriteEndElement();
                    }
                }
            }
            if (propAdded)
                textWriter.WriteEndElement();

            // The same list and flag are reused for field aliases, so both are reset before the
            // second pass.
            aliasList.Clear();

            foreach (string aliasKey in AdHocSettings.FieldAliases.Keys)
            {
                aliasList.Add(aliasKey + "=" + AdHocSettings.FieldAliases[aliasKey]);
            }
            aliasListItems = aliasList.ToArray();
            propAdded = false;

            foreach (string aliasListRow in aliasListItems)
            {
                if (aliasListRow.Trim() != "")
                {
                    string[] keyValue = aliasListRow.Split('=');
                    if (keyValue.Length == 2)
                    {
                        if (!propAdded)
                        {
                            propAdded = true;
                            textWriter.WriteStartElement("Property");
                            textWriter.WriteAttributeString("Name", "FieldAliases");
                        }
                        textWriter.WriteStartElement("NameItem");
                        textWriter.WriteAttributeString("Name", keyValue[0].Trim());
                        textWriter.WriteAttributeString("Value", keyValue[1].Trim());
                        textWriter.WriteEndElement();
                    }
                }
            }
            if (propAdded)
                textWriter.WriteEndElement();

            // Constraint names come from the active driver; an empty array still produces an empty
            // CustomConstraints element.
            string[] constList = AdHocContext.Driver.GetConstraintsList();
            textWriter.WriteStartElement("Property");
            textWriter.WriteAttributeString("Name", "CustomConstraints");
            foreach (string constItem in constList)
            {
                textWriter.WriteStartElement("Item");
                textWriter.WriteAttributeString("Value", constItem);
                textWriter.WriteEndElement();
            }
            textWriter.WriteEndElement();

            if (AdHocSettings.HiddenColumns != null && AdHocSettings.HiddenColumns.Length > 0)
            {
                textWriter.WriteStartElement("Property");
                textWriter.WriteAttributeString("Name", "HiddenColumns");
                foreach (string item in AdHocSettings.HiddenColumns)
                {
                    textWriter.WriteStartElement("Item");
                    textWriter.WriteAttributeString("Value", item);
                    textWriter.WriteEndElement();
                }
                textWriter.WriteEndElement();
            }

            // This loop only tests whether the dictionary has any key, so an empty category map
            // writes no DataSourceCategories element.
            bool hasCategories = false;
            foreach (string categoryName in AdHocSettings.DataSourceCategories.Keys)
            {
                hasCategories = true;
                break;
            }
            if (hasCategories)
            {
                textWriter.WriteStartElement("Property");
                textWriter.WriteAttributeString("Name", "DataSourceCategories");
                foreach (string categoryName in AdHocSettings.DataSourceCategories.Keys)
                {
                    textWriter.WriteStartElement("DataSourceCategory");
                    textWriter.WriteAttributeString("DscName", categoryName);
                    foreach (string dataSourceName in AdHocSettings.DataSourceCategories[categoryName])
                    {
                        textWriter.WriteStartElement("DataSource");
                        textWriter.WriteAttributeString("DsName", dataSourceName);
                        textWriter.WriteEndElement();
                    }
                    textWriter.WriteEndElement();
                }
                textWriter.WriteEndElement();
            }

            textWriter.WriteEndElement();

            return stringWriter.ToString();
        }

        /// <summary>
        /// Builds the AdHocSettings XML from the fields in page.Request.Params; with no page it
        /// returns the live settings instead. With nonDefaultOnly true, values equal to their
        /// defaults are left out. Values that fail to parse are stored in the "BadSettings" storage
        /// table as [posted value, error message]. A setting whose "AllowChangeProperty" entry is
        /// false is skipped; a missing entry means it is allowed.
        /// </summary>
        internal static string GenerateXMlSettings(bool nonDefaultOnly, System.Web.UI.Page page)
        {
            if (page == null)
                return GenerateLiveXMlSettings();

            // An existing table from storage is extended rather than replaced, so its earlier
            // entries remain and a new failure for the same property overwrites the old one.
            Hashtable badSettings = AdHocContext.Storage["BadSettings"] as Hashtable;
            if (badSettings == null)
            {
                badSettings = new Hashtable();
            }
            Hashtable changeProperty = AdHocContext.Storage["AllowChangeProperty"] as Hashtable;
            if (changeProperty == null)
                changeProperty = new Hashtable();

            StringWriter stringWriter = new StringWriter();
            XmlTextWriter textWriter = new XmlTextWriter(stringWriter);
            textWriter.Formatting = System.Xml.Formatting.Indented;
            textWriter.Indentation = 1;
            textWriter.IndentChar = '\t';

            textWriter.WriteStartElement("AdHocSettings");

            // Properties from Settings and Scalar Types
            // ----------------------------------------------------------------------------------------------------
            // LicenseKey
            if (page.Request.Params["LicenseKey"] != null)
            {
                string licenseKey = page.Request.Params["LicenseKey"];
                // The placeholder text counts as no key, and the all-asterisk mask that stands for
                // an existing key is swapped for the key in use, so saving the form unchanged
                // keeps that key.
                if (licenseKey == null || licenseKey.Trim() == "INSERT_LICENSE_KEY_HERE")
                    licenseKey = "";
                if (licenseKey.Trim() == "******************************")
                    licenseKey = AdHocSettings.GetLicenseKey();
                // fall back to the earlier typed license key
                if (string.IsNullOrEmpty(licenseKey))
                {
                    string lekey = global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingslicensekey");
                    if (!string.IsNullOrEmpty(lekey))
                        licenseKey = lekey;
                }
                // LicenseKey is written only when a non-blank key results from these steps.
                if (licenseKey.Trim() != "")
                {
                    textWriter.WriteStartElement("Property");
                    textWriter.WriteAttributeString("Name", "LicenseKey");
                    textWriter.WriteAttributeString("Value", licenseKey);
                    textWriter.WriteEndElement();
                }
            }

            // xxxxConnectionString
            if (page.Request.Params["ServerType"] != null && page.Request.Params["ConnectionString"] != null)
            {
                // The posted server type picks the property: "Xyz" looks up a string property
                // named "XyzConnectionString". An unknown type matches no property, and nothing is
                // written.
                string propName = page.Request.Params["ServerType"].Trim();
                if (propName != "")
                {
                    propName = propName.Trim();
                    propName = propName + "ConnectionString";
                    PropertyInfo connectionStringProperty = typeof(AdHocSettings).GetProperty(propName, typeof(String));
                    if (connectionStringProperty != null)
                    {
                        string propValue = page.Request.Params["ConnectionString"].Trim();
                        // Handled like the license key: the placeholder means empty, the asterisk
                        // mask keeps that property's current value, and an empty result falls back
                        // to the value stored under "currentsettingsconnectionstring".
                        if (propValue == null || propValue.Trim() == "INSERT_CONNECTION_STRING_HERE")
                            propValue = "";
                        if (propValue == "******************************")
                        {
                            propValue = (string)connectionStringProperty.GetValue(null, null);
                        }
                        if (propValue == null)
                            propValue = "";
                        if (string.IsNullOrEmpty(propValue) && !string.IsNullOrEmpty(global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingsconnectionstring")))
                            propValue = global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingsconnectionstring");

                        if (propValue.Trim() != "")
                        {
                            textWriter.WriteStartElement("Property");
                            textWriter.WriteAttributeString("Name", propName);
                            
                            textWriter.WriteAttributeString("Value", propValue);
                            textWriter.WriteEndElement();
                        }

                    }
                }
            }

            // The visible data sources are rebuilt from checkbox fields unless AllowChangeProperty
            // marks them as not changeable.
            if (changeProperty["VisibleDataSources"] == null || (bool)changeProperty["VisibleDataSources"] == true)
            {
                // VisibleDataSources
                int tableCount = 0;
                try
                {
                    // Any failure while listing tables leaves the count at 0, which skips the
                    // whole block.
                    tableCount = AdHocContext.Driver.GetAllTablesProxy(null, false, null).Length;
                }
                catch (Exception)
                {
                }

                if (tableCount > 0)
                {
                    Hashtable dataSourceVisibility = new Hashtable();
                    int visibleCount = 0;
                    foreach (string key in page.Request.Params.Keys)
                    {
                        // Fields are named "VisibleDataSources_" plus the source name.
                        // Substring(19) drops that 19-character prefix and '+' becomes a space, so
                        // "VisibleDataSources_Order+Details" gives "Order Details". A checked
                        // checkbox posts "on", matched here in any case.
                        if (key.IndexOf("VisibleDataSources_") == 0)
                        {
                            string keyValue = page.Request.Params[key];
                            string keyName = key.Substring(19).Replace('+', ' ');

                            if (keyValue != null && keyName != "")
                            {
                                bool isVisible = (keyValue.ToUpper(CultureInfo.InvariantCulture) == "ON");
                                dataSourceVisibility[keyName] = isVisible;
                                if (isVisible)
                                    visibleCount++;
                            }
                        } // if (key.IndexOf("VisibleDataSources_") == 0)
                    }
                    PropertyInfo propertyInfo = typeof(AdHocSettings).GetProperty("VisibleDataSources");
                    // Returning here drops the partly written document and leaves BadSettings
                    // unsaved.
                    if (propertyInfo == null)
                        return null;
                    string[] defaultValue = ((string[])Settings.GetPropertyDefaultValue(propertyInfo.Name)) ?? new string[] { };
                    // Only counts are compared: with a two-item default, any two checked sources
                    // count as unchanged when nonDefaultOnly is true.
                    bool isDiff = true;
                    if (nonDefaultOnly)
                        isDiff = visibleCount != defaultValue.Length;
                    // When more entries are checked than there are tables, the property is left
                    // out.
                    if (visibleCount <= tableCount && isDiff)
                    {
                        textWriter.WriteStartElement("Property");
                        textWriter.WriteAttributeString("Name", "VisibleDataSources");
                        foreach (string key in dataSourceVisibility.Keys)
                        {
                            if ((bool)dataSourceVisibility[key] == true)
                            {
                                textWriter.WriteStartElement("Item");
                                textWriter.WriteAttributeString("Value", key);
                                textWriter.WriteEndElement();
                            }
                        }
                        textWriter.WriteEndElement();
                    }
                }
            }
            // Generic pass over the remaining public static settings; inside the switch, continue
            // moves to the next property without writing the current one.
            foreach (PropertyInfo property in typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public))
            {
                bool showItem = true;
                bool likePassword = false;

                if (!Settings.IsSettingCanBeChanged(property.Name))
                {
                    continue;
                }
                // VisibleDataSources is excluded because the block above already writes it.
                if (property.CanRead && property.CanWrite && property.Name != "VisibleDataSources")
                {
                    // A single SettingsFormat attribute can hide a setting (Show false) or mark it
                    // as password-like, in which case its masked value stands for the current
                    // value.
                    object[] formatAttributes = property.GetCustomAttributes(typeof(SettingsFormat), true);
                    if (formatAttributes.Length == 1)
                    {
                        SettingsFormat settingsFormat = formatAttributes[0] as SettingsFormat;
                        if (settingsFormat != null)
                        {
                            showItem = settingsFormat.Show;
                            likePassword = settingsFormat.LikePassword;
                        }
                    }

                    // A field that was not posted gives null. Most cases then skip the property,
                    // but Boolean reads null as false, since unchecked checkboxes are not posted.
                    string propertyValue = page.Request.Params[property.Name];

                    if (showItem)
                    {
                        // Each generic setting is exported only when that setting is allowed to
                        // change.
                        if (changeProperty[property.Name] == null || (bool)changeProperty[property.Name] == true)
                        {
                            string typeKind = TypeToString(property.PropertyType);
                            object defaultPropertyValue = Settings.GetPropertyDefaultValue(property.Name);
                            switch (typeKind)
                            {
                                case "System.String":
                                    if (propertyValue == null)
                                        continue;
                                    // For password-like settings, the asterisk mask maps back to
                                    // the current value so the mask itself is never saved.
                                    if (likePassword && propertyValue == "******************************")
                                        propertyValue = property.GetValue(null, null) as string;
                                    if (nonDefaultOnly && defaultPropertyValue != null && (string)defaultPropertyValue == propertyValue)
                                        continue;
                                    if (nonDefaultOnly && defaultPropertyValue == null && propertyValue.Trim() == "")
                                        continue;
                                    textWriter.WriteStartElement("Property");
                                    textWriter.WriteAttributeString("Name", property.Name);
                                    textWriter.WriteAttributeString("Value", propertyValue);
                                    textWriter.WriteEndElement();
                                    break;
                                case "System.String[]":
                                case "System.Collections.Specialized.StringCollection":
                                    if (propertyValue == null)
                                        continue;
                                    // Items are separated by line breaks or commas, so "a,b\r\nc"
                                    // splits into "a", "b", "", "c". The comparison with the
                                    // default uses these raw pieces, while the output trims each
                                    // item and drops empty ones.
                                    string[] propertyList = propertyValue.Split(new char[] { '\n', ',', '\r' });
                                    bool same = false;
                                    if (defaultPropertyValue != null)
                                    {
                                        string[] defaultPropertyList;
                                        // A StringCollection default is copied into an array so
                                        // that both kinds are compared the same way.
                                        if (typeKind == "System.String[]")
                                        {
                                            defaultPropertyList = (string[])defaultPropertyValue;
                                        }
                                        else
                                        {
                                            defaultPropertyList = new string[((StringCollection)defaultPropertyValue).Count];
                                            for (int i = 0; i < defaultPropertyList.Length; i++)
                                            {
                                                defaultPropertyList[i] = ((StringCollection)defaultPropertyValue)[i];
                                            }
                                        }
                                        same = propertyList.Length == defaultPropertyList.Length;
                                        for (int i = 0; same && i < propertyList.Length; i++)
                                        {
                                            same = propertyList[i] == defaultPropertyList[i];
                                        }
                                    } // if (defaultPropertyValue != null)
                                    if (nonDefaultOnly && same)
                                        continue;
                                    textWriter.WriteStartElement("Property");
                                    textWriter.WriteAttributeString("Name", property.Name);
                                    foreach (string item in propertyList)
                                    {
                                        string trimmedItem = item.Trim();
                                        if (trimmedItem != "")
                                        {
                                            textWriter.WriteStartElement("Item");
                                            textWriter.WriteAttributeString("Value", trimmedItem);
                                            textWriter.WriteEndElement();
                                        }
                                    }
                                    textWriter.WriteEndElement();
                                    break;
                                case "System.Boolean":
                                    // Any value other than "on" in any case, including a missing
                                    // field, becomes false; the value is written as "True" or
                                    // "False".
                                    bool boolValue = propertyValue != null && propertyValue.ToUpper(CultureInfo.InvariantCulture) == "ON";
                                    if (nonDefaultOnly && defaultPropertyValue != null && ((bool)defaultPropertyValue == boolValue))
                                        continue;
                                    textWriter.WriteStartElement("Property");
                                    textWriter.WriteAttributeString("Name", property.Name);
                                    textWriter.WriteAttributeString("Value", boolValue.ToString());
                                    textWriter.WriteEndElement();
                                    break;
                                case "System.Int32":
                                    if (propertyValue == null)
                                        continue;
                                    try
                                    {
                                        // A conversion failure is recorded in badSettings and the
                                        // property is not written; a valid value is written as the
                                        // posted text, not as the converted number.
                                        int intValue = Convert.ToInt32(propertyValue);
                                        if (!nonDefaultOnly || defaultPropertyValue == null || ((int)defaultPropertyValue != intValue))
                                        {
                                            textWriter.WriteStartElement("Property");
                                            textWriter.WriteAttributeString("Name", property.Name);
                                            textWriter.WriteAttributeString("Value", propertyValue);
                                            textWriter.WriteEndElement();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        badSettings[property.Name] = new string[] { propertyValue, ex.Message };
                                    }
                                    break;
                                case "System.Double":
                                    if (propertyValue == null)
                                        continue;
                                    try
                                    {
                                        double doubleValue = Convert.ToDouble(propertyValue);
                                        if (!nonDefaultOnly || defaultPropertyValue == null || ((double)defaultPropertyValue != doubleValue))
                                        {
                                            textWriter.WriteStartElement("Property");
                                            textWriter.WriteAttributeString("Name", property.Name);
                                            textWriter.WriteAttributeString("Value", propertyValue);
                                            textWriter.WriteEndElement();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        badSettings[property.Name] = new string[] { propertyValue, ex.Message };
                                    }
                                    break;
                                case "System.Web.UI.WebControls.Unit":
                                    if (propertyValue == null)
                                        continue;
                                    try
                                    {
                                        // Unit.Parse accepts forms such as "100px" or "50%", and
                                        // the comparison with the default uses Unit's own Equals.
                                        Unit unitValue = Unit.Parse(propertyValue);
                                        if (!nonDefaultOnly || defaultPropertyValue == null || !object.Equals(unitValue, (Unit)defaultPropertyValue))
                                        {
                                            textWriter.WriteStartElement("Property");
                                            textWriter.WriteAttributeString("Name", property.Name);
                                            textWriter.WriteAttributeString("Value", propertyValue);
                                            textWriter.WriteEndElement();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        badSettings[property.Name] = new string[] { propertyValue, ex.Message };
                                    }
                                    break;
                                case "System.Drawing.Size":
                                    if (propertyValue == null)
                                        continue;
                                    // Expects "width,height", for example "800,600". Any other
                                    // number of parts skips the property without a badSettings
                                    // entry, while non-numeric parts are recorded as bad.
                                    string[] sizes = propertyValue.Split(new char[] { ',' });
                                    if (sizes.Length != 2)
                                        continue;
                                    try
                                    {
                                        int sizeX = Convert.ToInt32(sizes[0].Trim());
                                        int sizeY = Convert.ToInt32(sizes[1].Trim());
                                        if (!nonDefaultOnly || defaultPropertyValue == null || ((Size)defaultPropertyValue).Width != sizeX || ((Size)defaultPropertyValue).Height != sizeY)
                                        {
                                            textWriter.WriteStartElement("Property");
                                            textWriter.WriteAttributeString("Name", property.Name);
                                            textWriter.WriteAttributeString("Value", propertyValue);
                                            textWriter.WriteEndElement();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        badSettings[property.Name] = new string[] { propertyValue, ex.Message };
                                    }
                                    break;
                                case "System.Char":
                                    if (propertyValue == null || propertyValue.Trim().Length <= 0)
                                        continue;
                                    string newCharValue = "";
                                    // Only the first non-blank character is kept, so "xyz" is
                                    // saved as "x".
                                    newCharValue += propertyValue.Trim()[0];
                                    if (nonDefaultOnly && defaultPropertyValue != null && ((char)defaultPropertyValue == newCharValue[0]))
                                        continue;
                                    textWriter.WriteStartElement("Property");
                                    textWriter.WriteAttributeString("Name", property.Name);
                                    textWriter.WriteAttributeString("Value", newCharValue);
                                    textWriter.WriteEndElement();
                                    break;
                                case "System.Collections.Specialized.NameValueCollection":
                                case "NameDistinctValueCollection":
                                    if (propertyValue == null)
                                        continue;
                                    // Pairs are "name=value", separated by line breaks or commas;
                                    // Trim also removes the '\r' left by CRLF breaks. Pairs
                                    // without exactly one '=' are dropped, and if none is valid no
                                    // element is written.
                                    string[] pairs = propertyValue.Split(new char[] { '\n', ',' });
                                    bool propUsed = false;
                                    foreach (string pair in pairs)
                                    {
                                        if (pair.Trim() != "")
                                        {
                                            string[] keyValue = pair.Split('=');
                                            if (keyValue.Length == 2)
                                            {
                                                if (!propUsed)
                                                {
                                                    propUsed = true;
                                                    textWriter.WriteStartElement("Property");
                                                    textWriter.WriteAttributeString("Name", property.Name);
                                                }
                                                textWriter.WriteStartElement("NameItem");
                                                textWriter.WriteAttributeString("Name", keyValue[0].Trim());
                                                textWriter.WriteAttributeString("Value", keyValue[1].Trim());
                                                textWriter.WriteEndElement();
                                            }
                                        }
                                    }

                                    if (propUsed)
                                        textWriter.WriteEndElement();
                                    break;
                                case "System.Enum":
                                    if (propertyValue == null)
                                        continue;
                                    try
                                    {
                                        // Enum.Parse with this overload is case-sensitive and also
                                        // accepts numeric strings; the comparison with the default
                                        // goes through the ToString forms of both values.
                                        Enum enumValue = Enum.Parse(property.PropertyType, propertyValue) as Enum;
                                        if (!nonDefaultOnly || defaultPropertyValue == null ||
                                             defaultPropertyValue.ToString() != enumValue.ToString())
                                        {
                                            textWriter.WriteStartElement("Property");
                                            textWriter.WriteAttributeString("Name", property.Name);
                                            textWriter.WriteAttributeString("Value", propertyValue);
                                            textWriter.WriteEndElement();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        badSettings[property.Name] = new string[] { propertyValue, ex.Message };
                                    }
                                    break;
                                // Kinds without a case, such as other collection types, are not
                                // exported.
                                default:
                                    continue;
                            } // switch (typeKind)
                        }
                    } // if (showItem)
                } // if (property.CanRead && property.CanWrite)
            } // foreach (PropertyInfo property in typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public))
            // ----------------------------------------------------------------------------------------------------

            textWriter.WriteEndElement();

            // The table is stored back under "BadSettings" together with any failures recorded by
            // this call.
            AdHocContext.Storage["BadSettings"] = badSettings;
            return stringWriter.ToString();

        } // GenerateXMlSettings

        #region Dotnet format - js format
        /// <summary>
        /// Converts a .NET date format into a date picker's token style by lowercasing everything
        /// and then shortening month names, day names and years. Example: "dd/MM/yyyy" becomes
        /// "dd/mm/yyyy", then "dd/mm/$$", then "dd/mm/yy"; "MMMM d" becomes "mmmm d" and then "MM
        /// d". Null or empty input is returned unchanged.
        /// </summary>
        internal static string DotNetToJQueryDateFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return format;
            }
            format = format.ToLower();
            // The longer token is replaced first so "mmmm" is not taken as "mmm" plus "m"; the
            // uppercase result is not touched by the following lowercase replacement.
            format = format.Replace("mmmm", "MM").Replace("mmm", "M");
            format = format.Replace("dddd", "DD").Replace("ddd", "D");
            // Years pass through "$" so the "yy" made from "yyyy" is not shortened again by the
            // "yy" step: "yyyy" ends as "yy" and "yy" ends as "y".
            format = format.Replace("yyyy", "$$").Replace("yy", "$").Replace("$", "y");
            return format;
        }
        #endregion

        #region Drilldown Link
        /// <summary>
        /// Convenience overload that forwards every argument unchanged and passes null as the last
        /// argument of the fuller overload.
        /// </summary>
        internal static string GetDrillDownLink(Report report, Field field, Field nameField, AdHocDataTable originalTable, int rowNumber, int columnNumber, bool gauge) { return GetDrillDownLink(report, field, nameField, originalTable, rowNumber, columnNumber, gauge, null); }
        #endregion




    }
}
