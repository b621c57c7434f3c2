/*
 * Builds a fixed registry of client scripts keyed by name, and each entry carries the Script
 * objects it depends on. The static constructor registers every entry once, on first use of the
 * class. It resolves each dependency list against entries already in the dictionary, so
 * dependencies can only point back to scripts registered earlier. Callers then look scripts up by
 * name, and nothing in this class changes the registry after the constructor finishes.
 */
using System.Linq;

namespace Teltera.AdHoc
{
    internal class ScriptFactory
    {
        /// <summary>
        /// Holds every registered script by name. Dictionary.Add in RegisterScript throws
        /// ArgumentException if a name is registered twice, which would fail type initialization.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, Script> scripts = new System.Collections.Generic.Dictionary<string, Script>();

        private static void RegisterScript(string name, ScriptType type)
        {
            scripts.Add(name, new Script(name, type));
        }

        /// <summary>
        /// Requirement names are resolved to Script instances at once, so each one must already be
        /// registered. An unknown or later-registered name makes GetScriptByName throw
        /// KeyNotFoundException inside the static constructor, and the type then fails with
        /// TypeInitializationException on every use.
        /// </summary>
        private static void RegisterScript(string name, ScriptType type, string[] requirements)
        {
            scripts.Add(name, new Script(name, type, GetScriptsByNames(requirements)));
        }

        /// <summary>
        /// Registration order matters here. For example, jQuery.jq must be added before
        /// jQuery.jqui, and jQuery.jqui must come before jQuery.jQuerySlider, tag-it and the other
        /// entries that list it.
        /// </summary>
        static ScriptFactory()
        {
            RegisterScript("jQuery.jq", ScriptType.Internal);
            RegisterScript("jQuery.jqui", ScriptType.Internal, new string[] { "jQuery.jq" });

            RegisterScript("ModernScripts.jquery-3.5.1.min", ScriptType.Internal);

            RegisterScript("jQuery.jQuerySlider", ScriptType.Internal, new string[] { "jQuery.jqui" });

            RegisterScript("tag-it", ScriptType.Internal, new string[] { "jQuery.jqui" });
            RegisterScript("NumberFormatter", ScriptType.Internal, new string[] { "jQuery.jq" });
            RegisterScript("ReportingServices", ScriptType.Internal);

            RegisterScript("yui-utilities", ScriptType.Internal);
            RegisterScript("ext-yui-adapter", ScriptType.Internal, new string[] { "yui-utilities" });
            // ext lists both yui-utilities and ext-yui-adapter even though the adapter already
            // requires yui-utilities, so these lists name indirect requirements as well as direct
            // ones.
            RegisterScript("ext", ScriptType.Internal, new string[] { "yui-utilities", "ext-yui-adapter" });

            RegisterScript("AdHocQuery", ScriptType.Internal);
            RegisterScript("ModernScripts.jquery.purl", ScriptType.Internal, new string[] { "jQuery.jq" });
            RegisterScript("ModernScripts.url-settings", ScriptType.Internal, new string[] { "jQuery.jq", "AdHocQuery", "ModernScripts.jquery.purl" });
            RegisterScript("jQuery.exCanvas", ScriptType.Internal);
            RegisterScript(
                "Utility",
                ScriptType.Internal,
                new string[]
                {
                    "ext",
                    "jQuery.jq",
                    "ModernScripts.url-settings",
                    "jQuery.exCanvas",
                    "ReportingServices"
                }
            );
            RegisterScript("ReportScripting", ScriptType.Internal, new string[] { "Utility" });
            RegisterScript("TableRowsDD", ScriptType.Internal, new string[] { "Utility", "ext" });
            RegisterScript("AdHocServer", ScriptType.Internal, new string[] { "Utility", "jQuery.jq" });
            RegisterScript("jquery-ui-timepicker-addon", ScriptType.Internal, new string[] { "jQuery.jqui" });
            RegisterScript("datepicker.langpack", ScriptType.Internal, new string[] { "jquery-ui-timepicker-addon" });
            RegisterScript("MultilineEditorBaseControl", ScriptType.Internal, new string[] { "Utility", "TableRowsDD", "AdHocServer", "jQuery.jq", "datepicker.langpack", "ReportingServices" });
            RegisterScript("EditorBaseControl", ScriptType.Internal, new string[] { "Utility", "AdHocServer", "MultilineEditorBaseControl", "jQuery.jq", "ReportingServices" });
            RegisterScript("CriteriaControl", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "ReportingServices" });
            RegisterScript("JoinedTablesList", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "jQuery.jqui", "ReportingServices" });
            RegisterScript("SelectionControl", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "ReportingServices" });
            RegisterScript("ServerReportArchive", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "ReportingServices" });
            RegisterScript("ChartControl", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "ReportingServices" });
            RegisterScript("TabStrip", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "jQuery.jqui", "ReportingServices" });
            RegisterScript("StyleControl", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "ReportingServices" });
            RegisterScript("Toolbar", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "ReportingServices" });
            RegisterScript("ReportClassifiers", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "ReportingServices" });
            RegisterScript("GaugeControl", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "ReportingServices" });
            RegisterScript("AdHocToolbarNavigation", ScriptType.Internal, new string[] { "Utility", "ServerReportArchive", "jQuery.jq", "ReportingServices" });
            RegisterScript("ReportList", ScriptType.Internal, new string[] { "Utility", "AdHocServer", "jQuery.jq", "ReportingServices" });
            RegisterScript("MatrixEditorBaseControl", ScriptType.Internal, new string[] { "MultilineEditorBaseControl", "jQuery.jq" });
            RegisterScript("Settings", ScriptType.Internal, new string[] { "EditorBaseControl", "jQuery.jq", "jQuery.jqui" });
            RegisterScript("MultivaluedCheckbox", ScriptType.Internal, new string[] { "EditorBaseControl", "MultilineEditorBaseControl", "jQuery.jq" });
            RegisterScript("FieldList", ScriptType.Internal, new string[] { "MultivaluedCheckbox", "jQuery.jq" });
            RegisterScript("ModernScripts.TelteraLocalization", ScriptType.Internal);
            RegisterScript("DashboardDesigner", ScriptType.Internal, new string[] { "ModernScripts.TelteraLocalization", "EditorBaseControl", "MultilineEditorBaseControl", "AdHocServer", "jQuery.jq", "jQuery.jqui", "ReportScripting" });
            RegisterScript("CustomScripts", ScriptType.Internal);
            RegisterScript("AdHocReportDesigner", ScriptType.Internal, new string[] { "Utility", "jQuery.jq", "NumberFormatter", "ModernScripts.TelteraLocalization", "ReportingServices", "ReportScripting", "CustomScripts" });
            RegisterScript("moment", ScriptType.Internal);
            RegisterScript("HtmlOutputReportResults", ScriptType.Internal, new string[] { "Utility", "AdHocServer", "jQuery.jq", "moment", "NumberFormatter", "ReportingServices", "ReportScripting", "CustomScripts" });


            RegisterScript("FilterList", ScriptType.Internal, new string[] { "jQuery.jq", "jQuery.jqui", "datepicker.langpack", "tag-it" });

            // A specific culture such as ru-RU yields its parent, ru. A neutral culture such as en
            // has the invariant culture as its parent, whose Name is empty, so its own name en is
            // used. A de-DE culture gives de, which no case matches. The culture is read only
            // once, in the static constructor, so a later culture change does not alter the
            // registry.
            string lang = AdHocSettings.Culture.Parent.Name == "" ? AdHocSettings.Culture.Name : AdHocSettings.Culture.Parent.Name;
            string langScriptName = "";
            switch (lang)
            {
                case "en":
                    langScriptName = "ext-lang-en";
                    break;
                case "ru":
                    langScriptName = "ext-lang-ru";
                    break;
                // Cultures other than en and ru use the en ext locale.
                default:
                    langScriptName = "ext-lang-en";
                    break;
            }
            // Only the selected language script is registered, under its own name. ext-lang-ru
            // therefore exists only when the culture resolved to ru, and a lookup of the
            // unselected name throws.
            RegisterScript(langScriptName, ScriptType.Internal, new string[] { "yui-utilities", "ext-yui-adapter", "ext" });

            // DateTimeField depends on whichever language script was chosen above, so it must be
            // registered after that script.
            RegisterScript("DateTimeField", ScriptType.Internal, new string[] { "yui-utilities", "ext-yui-adapter", "ext", langScriptName });
            RegisterScript("vendor.highcharts.highcharts", ScriptType.Internal, new string[] { "jQuery.jq" });
            RegisterScript("vendor.highcharts.modules.funnel", ScriptType.Internal, new string[] { "vendor.highcharts.highcharts" });
            RegisterScript("vendor.highcharts.highcharts-more", ScriptType.Internal, new string[] { "vendor.highcharts.highcharts" });
            RegisterScript("JoinedTablesListSimple", ScriptType.Internal);

            RegisterScript("Map", ScriptType.Internal);
        }

        /// <summary>
        /// Uses the plain dictionary indexer, so an unregistered name throws KeyNotFoundException
        /// instead of returning null.
        /// </summary>
        internal static Script GetScriptByName(string name)
        {
            return scripts[name];
        }

        /// <summary>
        /// Returns one script per name in the same order, duplicates included. ToArray forces every
        /// lookup immediately, which is what makes RegisterScript fail at registration time on an
        /// unknown requirement.
        /// </summary>
        internal static Script[] GetScriptsByNames(string[] names)
        {
            return names.Select(name => GetScriptByName(name)).ToArray();
        }
    }
}
