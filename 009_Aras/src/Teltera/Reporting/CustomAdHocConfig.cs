/*
 * Builds the per-user reporting configuration, keeps it in the ASP.NET session under
 * SessionConfigKey, and pushes process-wide settings into AdHocSettings and AdHocContext.
 * InitializeReporting reads the token validation info and the session cookie and reuses the stored
 * config while it still matches. Otherwise it creates a new config, stores it in the session,
 * applies license data, picks the UI language from the Innovator session context, creates the
 * Driver and loads help texts. The constructor registers InitializeReportingAndGetConfig as
 * AdHocConfig.CustomConfigFactory, so later config requests can rebuild the session config on
 * demand.
 */
namespace Aras.Teltera.Reporting
{
    using System.Web;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using Aras.IOM;
    using global::Teltera.AdHoc;
    using global::Teltera.AdHoc.Database;
    using Microsoft.Security.Application;
    using Aras.OAuth.TokenValidation;
    using Aras.OAuth.Configuration;
    using System.Web.UI.WebControls;

    [Serializable()]
    public class CustomAdHocConfig : Config
    {
        private const String ReportCssUrl = "Resources/css/Report.css";

        /// <summary>
        /// Null when there is no HTTP context, no session state, or nothing stored under
        /// SessionConfigKey.
        /// </summary>
        public static CustomAdHocConfig Current
        {
            get
            {
                if (HttpContext.Current == null || HttpContext.Current.Session == null || HttpContext.Current.Session[SessionConfigKey] == null)
                {
                    return null;
                }
                else
                {
                    return (CustomAdHocConfig)HttpContext.Current.Session[SessionConfigKey];
                }
            }
        }

        internal static Boolean UserLevelSettingsAreAlreadyInitialized
        {
            get
            {
                return Current != null;
            }
        }

        public CustomAdHocConfig(object tokenValidationInfo, object clientConfiguration, string innovatorSession) : base(tokenValidationInfo, clientConfiguration, innovatorSession)
        {
            // Only the first instance registers the factory; the method it points to reads only
            // static state, so which instance it is bound to does not matter.
            if (AdHocConfig.CustomConfigFactory == null)
            {
                AdHocConfig.CustomConfigFactory = InitializeReportingAndGetConfig;
            }
        }

        internal AdHocConfig InitializeReportingAndGetConfig()
        {
            // Rebuilds when no session config exists or its database connection string is blank;
            // the result can still be null if InitializeReporting stopped early for lack of token
            // info.
            if(!UserLevelSettingsAreAlreadyInitialized ||
                String.IsNullOrWhiteSpace(Current.GetInnovatorDbConnectionString()))
            {
                InitializeReporting();
            }

            return Current;
        }

        static readonly ILicenseDataApplier myLicenseDataApplier = new MyLicenseDataApplier();

        /// <summary>
        /// Writes the license key only when help text is not yet loaded, no key is set, or the
        /// stored key differs; an equal key leaves settings untouched.
        /// </summary>
        private class MyLicenseDataApplier : ILicenseDataApplier
        {
            void ILicenseDataApplier.ApplyLicenseData(string licenseKey)
            {
                var existingKey = AdHocSettings.GetLicenseKey();
                if (AdHocSettings.HelpText == null || String.IsNullOrWhiteSpace(existingKey) || !InnovatorUtility.EqualsInvariant(existingKey, licenseKey))
                {
                    AdHocSettings.LicenseKey = licenseKey;
                }
            }
        }

        public static void InitializeReporting()
        {
            var context = HttpContext.Current;
            var cookie = context.Request.Cookies["ASP.NET_SessionId"];
            // The ASP.NET session cookie value serves as the Innovator session, both for the new
            // config and for the sameness check below.
            var innovatorSession = (cookie != null) ? cookie.Value : null;
            var tokenValidationInfo = TokenValidationInfo.Get(context);

            if (tokenValidationInfo == null)
            {
                return;
            }

            var existingConfig = Current;

            // The stored config is kept only if it has a connection string, a license key is set
            // and it was built for this token and session; any miss rebuilds everything below.
            if (UserLevelSettingsAreAlreadyInitialized
                && !String.IsNullOrWhiteSpace(existingConfig.GetInnovatorDbConnectionString())
                && !String.IsNullOrWhiteSpace(AdHocSettings.GetLicenseKey())
                && existingConfig.isSameContext(tokenValidationInfo, innovatorSession))
            {
                return;
            }

            IConfigurationReader configurationReader = new ConfigurationReader();

            var clientConfiguration = configurationReader.GetClientConfiguration();

            var customAdHocConfig = new CustomAdHocConfig(tokenValidationInfo, clientConfiguration, innovatorSession);

            // Stored before the license and settings steps, so Current returns the new config from
            // here on.
            HttpContext.Current.Session[SessionConfigKey] = customAdHocConfig;

            LicenseHelper.ApplyLicenseData(customAdHocConfig.InnovatorProxy, myLicenseDataApplier);

            AdHocSettings.AdHocConfig = customAdHocConfig;

            var sessionContext = customAdHocConfig.InnovatorProxy.getI18NSessionContext();

            SetLanguage(sessionContext.GetLanguageCode(), sessionContext.GetLocale());

            AdHocContext.Driver = new Driver(customAdHocConfig,  sessionContext.GetLanguageSuffix());
            
            AdHocSettings.GenerateThumbnails = false;

            AdHocSettings.ShowSimpleModeViewer = true;

            AdHocSettings.ShowDataSourcesAsCheckBoxes = false;

            // Treats any column name ending in "id", in any letter case, as an identifier, such as
            // "source_id" or "ID".
            AdHocSettings.IdentifiersRegex = @"^.*[iI][Dd]$";

            AdHocSettings.TabsCssUrl = @"Resources/css/tabs.css";

            AdHocSettings.HeaderStyle = String.Empty;

            AdHocSettings.ReportCssUrl = ReportCssUrl;

            AdHocSettings.ShowBetweenDateCalendar = true;

            AdHocSettings.PdfPrintMode = PdfMode.iTextSharp;

            AdHocSettings.ChartingEngine = ChartingEngine.HtmlChart;

            AdHocSettings.ResultsDropdownValues = new[] { 1, 10, 100, 1000, 10000 };

            AdHocSettings.DefaultItemsPerPage = 100;

            AdHocSettings.ShowScheduleControls = false;

            AdHocSettings.ShowHelpButton = false;

            AdHocSettings.ShowSideHelp = true;

            AdHocSettings.AllowInvalidCharacters = true;

            AdHocSettings.StripInvalidCharacters = false;

            AdHocSettings.ShowJoinDropDown = true;

            AdHocSettings.CacheQueries = false;

            AdHocSettings.CacheReports = false;

            AdHocSettings.ShowHtmlAsCode = true;

            AdHocSettings.ApplyAntiXssToReportOutput = true;

            // Help texts go into the shared AdHocSettings.HelpText collection, whose null state is
            // one of the conditions checked in MyLicenseDataApplier.
            customAdHocConfig.LoadHelp(AdHocSettings.HelpText);

            AdHocSettings.FieldAliases = InnovatorAdHocSettings.FieldAliasesCustom;

            AdHocSettings.FilterAliases = InnovatorAdHocSettings.FieldAliasesCustom;
        }

        public static ReportSet LoadReportSetSpecifiedInRequestParameter()
        {
            var driver = AdHocContext.Driver as Driver;
            // Asks the Driver set by InitializeReporting to refresh its schema before the report
            // set is loaded through the session config.
            driver.RefreshDatabaseSchemaIfNeeded();

            return Current.LoadReportSet((ReportInfo)null);
        }

        internal void LoadHelp(NameValueCollection helpText)
        {
            // Reads every help item in one request; items with a blank context_key are skipped,
            // and a later item with the same key overwrites an earlier one.
            var items = InnovatorProxy.applyAML("<AML><Item type='SelfServiceReportHelp' select='context_key, rich_help_text' action='get'/></AML>");
            for (var i = 0; i < items.getItemCount(); i++)
            {
                var item = items.getItemByIndex(i);
                var key = item.getProperty("context_key");
                if (!String.IsNullOrWhiteSpace(key))
                {
                    // Two keys are renamed before storing: "Properties" becomes "Fields" and
                    // "ItemTypes" becomes "Data Sources"; other keys pass through unchanged.
                    switch (key)
                    {
                        case "Properties":
                            key = "Fields";
                            break;
                        case "ItemTypes":
                            key = "Data Sources";
                            break;
                    }
                    helpText[key] = item.getProperty("rich_help_text");
                }
            }
        }

        /// <summary>
        /// Upper-case two-letter language codes mapped to report languages; English, Chinese and
        /// French are decided by locale in SetLanguage instead.
        /// </summary>
        static readonly Dictionary<string, AdHocLanguage> languages = new Dictionary<string, AdHocLanguage>
        {
            { "AR", AdHocLanguage.Arabic },
            { "NL", AdHocLanguage.Dutch },
            { "DE", AdHocLanguage.German },
            { "HI", AdHocLanguage.Hindi },
            { "IT", AdHocLanguage.Italian },
            { "JA", AdHocLanguage.Japanese },
            { "KO", AdHocLanguage.Korean },
            { "PT", AdHocLanguage.Portuguese },
            { "RU", AdHocLanguage.Russian },
            { "ES", AdHocLanguage.Spanish }
        };

        private static void SetLanguage(string langCode, string locale)
        {
            var currentLanguage = AdHocLanguage.English;
            // Codes are compared upper-case, so "fr" with locale "fr-ca" yields FrenchCanadian and
            // "pt" with any locale yields Portuguese.
            langCode = langCode.ToUpperInvariant();
            switch (langCode)
            {
                case "EN":
                    currentLanguage = locale.ToUpperInvariant() == "EN-GB" ? AdHocLanguage.EnglishGB : AdHocLanguage.English;
                    break;
                case "ZH":
                    // "ZH-TW" is Taiwan (traditional), every other Chinese locale the PRC (simplified).
                    currentLanguage = locale.ToUpperInvariant() == "ZH-TW" ? AdHocLanguage.ChineseTaiwan : AdHocLanguage.ChinesePeoplesRepublicofChina;
                    break;
                case "FR":
                    currentLanguage = locale.ToUpperInvariant() == "FR-CA" ? AdHocLanguage.FrenchCanadian : AdHocLanguage.French;
                    break;
                default:
                    if (!languages.TryGetValue(langCode, out currentLanguage))
                    {
                        // A failed lookup leaves the default enum value in currentLanguage, so
                        // English is set explicitly; an unknown code such as "SV" ends up English.
                        currentLanguage = AdHocLanguage.English;
                    }
                    break;
            }

            // An IOException while applying the language is ignored, so initialization continues.
            try
            {
                AdHocSettings.Language = currentLanguage;
            }
            catch (IOException)
            {
            }
        }
    }
}
