/*
 * Supplies localized strings, looking first in a .resx file for the current culture in a Resources
 * folder beside the assembly, then in the embedded resource manager. Loaded sets are cached in a
 * static dictionary keyed by the culture code, which becomes en-US when localizations are not
 * licensed. On a cache miss the cache is reloaded once through UpdateCurrentCulture; a code that
 * is still missing is cached as null. The indexer adds label aliases and licence checks on top of
 * GetString. GetAllClientResources builds the key/value map for client script, expanding keys
 * through the synonym table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Reflection;

namespace Teltera.AdHoc
{
    internal class ManagedResources
    {
        /// <summary>
        /// Culture whose embedded strings serve as keys for label aliases and against which
        /// NotNativeCulture compares.
        /// </summary>
        private readonly CultureInfo _nativeCulture = new CultureInfo("en-US");

        /// <summary>
        /// Static, so loaded sets and null markers are shared by all instances and kept for the
        /// life of the process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ResXResourceSet> _resources = new ConcurrentDictionary<string, ResXResourceSet>();

        private static ManagedResources _instance;

        private ResourceManager _resourceMan;

        private string _resourcesFolder;

        /// <summary>
        /// Maps a resource key to extra client keys that get the same text in
        /// GetAllClientResources; an entry only takes effect when its key is enumerated there.
        /// </summary>
        internal static Dictionary<string, string[]> ResourceSynonyms = new Dictionary<string, string[]>()
            {
                {"Schedule", new String[] { "js_schedule" }},
                {"Sharing", new String[] { "js_Sharing" }},
                {"Close", new String[] { "js_close", "jsClose" }},
                {"js_Create", new String[] { "jsCreate" }},
                {"Date", new String[] { "js_date" }},
                {"TimeZone", new String[] { "js_timezone" }},
                {"RepeatType", new String[] { "js_repeatType" }},
                {"SendEmailAs", new String[] { "js_sendEmailAs" }},
                {"Recipients", new String[] { "js_recipients" }},
                {"DashboardExtnesionsRequiredPage", new String[] { "js_DashboardExtnesionsRequiredPage" }},
                {"Title", new String[] { "js_Title" }},
                {"CreateNewDashboard", new String[] { "js_CreateNewDashboard" }},
                {"ShareWith", new String[] { "js_ShareWith" }},
                {"InvalidCategoryName", new String[] { "js_InvalidCategoryName" }},
                {"ReportName", new String[] { "js_ReportName" }},
                {"Format", new String[] { "js_format" }},
                {"DataSources", new String[] { "js_DataSources" }},
                {"Italic", new String[] { "js_Italic" }},
                {"Bold", new String[] { "js_Bold" }},

                // Section: Choose Outputs
                {"SubtotalExpression", new String[] { "js_SubtotalExpression" }},
                {"GradientCellsShading", new String[] { "js_GradientCellsShading" }},
                {"Separator", new String[] { "js_Separator" }},
                {"ColumnGroup", new String[] { "js_ColumnGroup" }},
                {"jsExpression", new String[] { "js_Expression" }},
                {"ExpressionType", new String[] { "js_ExpressionType" }},
                {"GroupByExpression", new String[] { "js_GroupByExpression" }},
                {"Subreport", new String[] { "js_Subreport" }},
                {"DrillDownStyle", new String[] { "js_DrillDownStyle" }},
                {"CustomUrl", new String[] { "js_CustomUrl" }},
                {"TextHighlight", new String[] { "js_TextHighlight" }},
                {"CellHighlight", new String[] { "js_CellHighlight" }},
                {"ValueRanges", new String[] { "js_ValueRanges" }},

                // Section: Choose Filters
                {"FilterLogic", new String[] { "js_FilterLogic" }},
                {"Param", new String[] { "js_Param" }},
                {"Distinct", new String[] { "js_Distinct" }},

                // Section: Report Output Options
                {"ExposeAsDatasource", new String[] { "js_ExposeAsDatasource" }},
                {"HideGrid", new String[] { "js_HideGrid" }},

                {"ReportHeader", new String[] { "js_ReportHeader" }},
                {"ReportHeaderImage", new String[] { "js_ReportHeaderImage" }},
                {"PageHeader", new String[] { "js_PageHeader" }},
                {"ShowReportParameters", new String[] { "js_ShowReportParameters" }},
                {"Header", new String[] { "js_Header" }},
                {"BorderColor", new String[] { "js_BorderColor" }},
                {"HeaderColor", new String[] { "js_HeaderColor" }},
                {"HeaderForegroundColor", new String[] { "js_HeaderForegroundColor" }},
                {"ItemColor", new String[] { "js_ItemColor" }},
                {"ItemForegroundColor", new String[] { "js_ItemForegroundColor" }},
                {"AlternatingItemColor", new String[] { "js_AlternatingItemColor" }},
                {"AllFieldHeadersBold", new String[] { "js_AllFieldHeadersBold" }},
                {"AllFieldHeadersItalic", new String[] { "js_AllFieldHeadersItalic" }},
                {"LandscapePrinting", new String[] { "js_LandscapePrinting" }},
                {"ShowPageNumber", new String[] { "js_ShowPageNumber" }},
                {"ShowDateAndTime", new String[] { "js_ShowDateAndTime" }},
                {"UsePagination", new String[] { "js_UsePagination" }},
                {"AddBookmarkForVisualGroup", new String[] { "js_AddBookmarkForVisualGroup" }},
                {"PageBreakAfterVisualGroups", new String[] { "js_PageBreakAfterVisualGroups" }},
                {"VisualGroupStyle", new String[] { "js_VisualGroupStyle" }},
                {"MinimizeGridWidth", new String[] { "js_MinimizeGridWidth" }},
                {"SaveReport", new String[] { "js_SaveReport" }},
                {"PreviousMonth", new String[] { "js_PreviousMonth" }},
                {"PreviousYear", new String[] { "js_PreviousYear" }},

                // Section: PivotTables
                {"AdvancedProperties", new String[] { "jsAdvancedProperties" }},
                {"Delete", new String[] { "jsDelete" }},
                {"QuickAdd", new String[] { "jsQuickAdd" }},
                {"js_SaveAs", new String[] { "jsSaveAs" }},
                {"Require", new String[] { "js_Require" }},
                {"EnableResponsiveGrid", new String[] { "js_EnableResponsiveGrid" }},
                {"PivotsPerPage", new String[] { "js_PivotsPerPage" }},
                {"SplitAllColumns", new String[] { "js_SplitAllColumns" }},
                {"PageBreakOnSplit", new String[] { "js_PageBreakOnSplit" }},
            };

        /// <summary>
        /// Cache key for resource sets: en-US whenever localizations are not licensed, so every
        /// unlicensed lookup shares one entry.
        /// </summary>
        private static string CurrentResourcesCultureCode
        {
            get
            {
                if (!LocalizationsAllowed) return "en-US";
                return AdHocSettings.CurrentCultureCode;
            }
        }

        /// <summary>
        /// Computed on first use and kept in the field afterwards.
        /// </summary>
        private string ResourcesFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_resourcesFolder))
                {
                    // EscapedCodeBase is a URI. For a network location the server name lands in
                    // uri.Host rather than the path, so it is put back as a leading "//host" after
                    // the path's leading slash is dropped.
                    UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().EscapedCodeBase);
                    string path = Uri.UnescapeDataString(uri.Path);
                    if (!string.IsNullOrEmpty(uri.Host)) path = Path.Combine("//" + uri.Host, path.IndexOf('/') == 0 ? path.Substring(1) : path);
                    _resourcesFolder = Path.Combine(Path.GetDirectoryName(path), "Resources");
                }
                return _resourcesFolder;
            }
        }

        internal static bool LocalizationsAllowed
        {
            get
            {
                // With no storage provider available the licence is not consulted, and
                // localizations count as allowed.
                if (!AdHocContext.Storage.ProviderAvailable) return true;
                return LicenseManager.Current.License.LocalizationsAllowed;
            }
        }

        /// <summary>
        /// Unknown keys yield an empty array rather than null, so callers can iterate the result
        /// directly.
        /// </summary>
        internal static String[] GetResourceClientKeySynonims(string resourceKey)
        {
            // Synonims are useful when you need to have single resource with different keys.
            // For example, labels like 'Close' and 'Cancel' need to have the same translation.
            // Possible key names for string 'Cancel' is: 'jsCancel', 'Cancel', 'js_Cancel', etc.
            if (!ResourceSynonyms.ContainsKey(resourceKey))
                return new string[0];

            return ResourceSynonyms[resourceKey];
        }

        internal static ManagedResources Instance
        {
            get { return _instance ?? (_instance = new ManagedResources()); }
        }

        internal ResourceManager ResourceManager
        {
            get
            {
                // Embedded resources named AdHoc.Resources.Resources in the assembly of the
                // Resources type, created on first use.
                if (_resourceMan == null) _resourceMan = new ResourceManager("AdHoc.Resources.Resources", typeof(Resources).Assembly);
                return _resourceMan;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing or cannot be read, which lets
        /// UpdateCurrentCulture go on to the next candidate name.
        /// </summary>
        private ResXResourceSet TryLoadResourcesFromFile(string culture)
        {
            try
            {
                return new ResXResourceSet(Path.Combine(ResourcesFolder, culture + ".resx"));
            }
            catch
            {
                return null;
            }
        }

        internal void UpdateCurrentCulture(bool onlyLoadFromFile)
        {
            var culture = AdHocSettings.Culture;
            // Without a localization licence, any culture other than en-US is replaced by en-US
            // before files are searched.
            if (culture.Name != "en-US" && !LocalizationsAllowed) culture = new CultureInfo("en-US");

            string cultureCode = null;

            if (Utility.CodeCulture.ContainsKey(culture.Name.ToLower()))
                cultureCode = Utility.CodeCulture[culture.Name.ToLower()].ToString();

            ResXResourceSet set = null;


            // Candidate file names are tried in order and the first that loads wins: the mapped
            // code, then the culture name such as fr-FR, the two-letter language, "Resources."
            // plus that language, the English name, the native name, and finally the parent
            // culture's English name.
            if (!string.IsNullOrEmpty(cultureCode))
                set = TryLoadResourcesFromFile(cultureCode);

            if (set == null)
                set = TryLoadResourcesFromFile(culture.Name);

            if (set == null)
                set = TryLoadResourcesFromFile(culture.TwoLetterISOLanguageName);

            if (set == null)
                set = TryLoadResourcesFromFile("Resources." + culture.TwoLetterISOLanguageName);

            if (set == null)
                set = TryLoadResourcesFromFile(culture.EnglishName);

            if (set == null)
                set = TryLoadResourcesFromFile(culture.NativeName);

            if (set == null && culture.Parent != null)
                set = TryLoadResourcesFromFile(culture.Parent.EnglishName);

            if (set != null)
            {
                // Stored under CurrentResourcesCultureCode rather than the file name that matched,
                // because TryLoadResourceSet looks it up by that code.
                _resources.AddOrUpdate(CurrentResourcesCultureCode, set, (k, v) => set);
                // A full update also reloads the settings strings and hides the PDF button for
                // right-to-left cultures; the load-only call from TryLoadResourceSet skips both.
                if (!onlyLoadFromFile)
                {
                    AdHocSettings.ReloadStrings(false);
                    if (culture.TextInfo.IsRightToLeft) AdHocSettings.ShowPDFButton = false;
                }
            }
        }

        private bool TryLoadResourceSet(string cultureCode, out ResXResourceSet set)
        {
            // A cached null marker returns false at once, without another reload.
            if (_resources.TryGetValue(cultureCode, out set)) return set != null;

            //*** if currentCulture set not found - probably new language was downloaded or deleted. Reload all cultures and try again:
            UpdateCurrentCulture(true);
            if (_resources.TryGetValue(cultureCode, out set)) return true;

            //***  if not reload not helped - add cultureCode with null value. It prevents multiple head-to-database requests. null-value set reloadaing on next app start.
            _resources.TryAdd(cultureCode, null);
            return false;
        }

        internal bool NotNativeCulture
        {
            get { return AdHocSettings.Culture.Name != _nativeCulture.Name; }
        }

        internal ResXResourceSet ResourceSet
        {
            get
            {
                ResXResourceSet set;
                if (TryLoadResourceSet(CurrentResourcesCultureCode, out set)) return set;
                return null;
            }
        }

        private string GetString(string name)
        {
            string result = null;
            ResXResourceSet set;
            if (TryLoadResourceSet(CurrentResourcesCultureCode, out set))
            {
                result = set.GetString(name);
            }
            // Falls back to the embedded resources when no file set exists or it lacks the name;
            // the result stays null if neither has it.
            if (result == null)
                result = ResourceManager.GetString(name, AdHocSettings.Culture);
            return result;

        }

        public string this[string name]
        {
            get
            {
                string result = "";
                if (AdHocSettings.LabelAliases != null)
                {
                    try
                    {
                        // Aliases are looked up by the en-US text of the key first, then by the
                        // current-culture text. Any exception from either lookup is rethrown
                        // wrapped, with the key in the message.
                        result = AdHocSettings.LabelAliases[ResourceManager.GetString(name, _nativeCulture)];
                        if (string.IsNullOrEmpty(result))
                            result = AdHocSettings.LabelAliases[GetString(name)];
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Can\'t get label aliase by key " + name, ex);
                    }
                }

                // Both checks throw when localizations are not licensed: the first when an alias
                // was found, the second when the loaded strings contain the
                // TelteraLanguagePackCulture key.
                if (!string.IsNullOrEmpty(result) && !LocalizationsAllowed) throw new Exception("Language Extension Required.");
                if (!string.IsNullOrEmpty(GetString("TelteraLanguagePackCulture")) && !LocalizationsAllowed) throw new Exception("Language Extension Required.");

                // With no alias the plain localized string is returned, which can be null.
                if (string.IsNullOrEmpty(result)) result = GetString(name);

                return result;
            }
        }

        public Dictionary<string, string> GetAllClientResources()
        {
            var result = new Dictionary<string, string>();
            //***** all non culture keys
            var enumerator = ResourceManager.GetResourceSet(AdHocSettings.Culture, true, true).GetEnumerator();

            //***** now add strings from culture resource set:
            ResXResourceSet cultureSet;
            // When a culture file set loads, its entries are enumerated instead of the embedded
            // set, so keys found only in the embedded resources are left out.
            if (TryLoadResourceSet(CurrentResourcesCultureCode, out cultureSet)) enumerator = cultureSet.GetEnumerator();

            while (enumerator.MoveNext())
            {
                // Non-string entries are skipped.
                if (!(enumerator.Value is String)) continue;

                // Current resource key name
                var resourceKey = (String)enumerator.Key;
                // Current resource key value
                var resourceValue = (String)enumerator.Value;

                // Only keys with the js_ prefix go out under their own name; other keys reach the
                // client only through their synonyms.
                if (enumerator.Key.ToString().StartsWith("js_"))
                {
                    result[resourceKey] = resourceValue;
                }

                // If current resource key name has synonims add them all to response with same values
                foreach (var resourceKeySynonim in GetResourceClientKeySynonims(resourceKey))
                {
                    // Add throws ArgumentException if the synonym is already in the result, for
                    // example when it was also enumerated as a js_ key earlier or another key
                    // lists the same synonym.
                    result.Add(resourceKeySynonim, resourceValue);
                }
            }
            return result;
        }
    }
}
