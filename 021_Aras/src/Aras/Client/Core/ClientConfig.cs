/*
 * Provides the client's configuration, layered on ServerConfig, which is built from
 * "innovator.xml" and "ServerConfig.xml". The constructor reads the caching and licensing sections
 * from the application configuration, plus the OAuth client settings. The ParseXmlConfig override
 * fills three things from the XML document: a table of operating parameters, an optional hook
 * object loaded by reflection, and the banner values. The banner getters pass their stored values
 * through that hook when one exists, so the hook can replace them.
 */
namespace Aras.Client.Core
{
    using System;
    using System.Collections;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Reflection;
    using System.Xml;

    using Aras.Server.Security;
    using Aras.Web.Configuration;
    using Aras.OAuth.Configuration;

    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Reviewed.")]
    public class ClientConfig : ServerConfig, IClientConfig
    {
        /// <summary>
        /// Each key is stored twice, as written and in upper case. For example, "MaxRows" becomes
        /// "MaxRows" and "MAXROWS", so a lookup for "maxrows" misses exactly and then hits
        /// "MAXROWS".
        /// </summary>
        private Hashtable OperatingParameters;
        /// <summary>
        /// Stays null unless the ClientConfig element names an assembly. While it is null,
        /// BannerHeight and BannerUrl return the parsed values unchanged.
        /// </summary>
        private object ClientConfigHook;
        private MethodInfo Client_Config_MethodInfo;

        private int _bannerHeight;
        private string _bannerUrl;
        /// <summary>
        /// Null means the attribute was absent or empty. A value is true only for an exact ordinal
        /// "true", so "True" gives false.
        /// </summary>
        private bool? _fullWindowsAuthIsEnabled;
        private bool _disableHttpWebRequestCacheForLocalhost;

        private CachingModuleConfigurationSection _cachingModuleConfigSection;
        private LicensingConfigurationSection _licensingModuleConfigSection;

        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private ClientConfiguration _oauthClientConfiguration;

        /// <summary>
        /// Instances come only through CreateNewInstance. A missing section is replaced by a
        /// default-constructed one, so the properties below can read the sections without null
        /// checks.
        /// </summary>
        private ClientConfig()
            : base("innovator.xml", "ServerConfig.xml")
        {
            this._cachingModuleConfigSection = (CachingModuleConfigurationSection)ConfigurationManager.GetSection("cachingModule");
            if (this._cachingModuleConfigSection == null)
                this._cachingModuleConfigSection = new CachingModuleConfigurationSection();

            this._licensingModuleConfigSection = (LicensingConfigurationSection)ConfigurationManager.GetSection("licensingModule");
            if (this._licensingModuleConfigSection == null)
                this._licensingModuleConfigSection = new LicensingConfigurationSection();

            IConfigurationReader reader = new ConfigurationReader();
            this._oauthClientConfiguration = reader.GetClientConfiguration();
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public new static ClientConfig GetServerConfig()
        {
            // Passes the cache key and factory to the base lookup. The cast holds because the
            // factory only ever builds a ClientConfig.
            return (ClientConfig)GetServerConfig("CachedServerConfig", CreateNewInstance);
        }

        private static ServerConfig CreateNewInstance(params object[] parameters)
        {
            return new ClientConfig();
        }

        #region Solutions

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        public XmlDocument GetXmlConfig()
        {
            return GetXmlConfigInternal();
        }

        protected override void ParseXmlConfig(XmlDocument xmlConfig)
        {
            // A null document leaves every parsed value as it was, including the base class state.
            if (xmlConfig == null)
                return;

            base.ParseXmlConfig(xmlConfig);

            // Rebuilt on every parse, so parameters from an earlier document are dropped.
            OperatingParameters = new Hashtable();

            var operatingParameterList = xmlConfig.SelectNodes(@"/Innovator/operating_parameter");
            foreach (XmlElement element in operatingParameterList)
            {
                String key = element.GetAttribute("key");
                String type = element.GetAttribute("type");
                Object value = element.GetAttribute("value");
                // Only "int" and "lng" are converted; any other type keeps the raw string. For
                // example, value "30" with type "int" is stored as Int32 30, while a non-numeric
                // value makes Convert throw FormatException.
                if (type == "int")
                    value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                else if (type == "lng")
                    value = Convert.ToInt64(value, CultureInfo.InvariantCulture);

                // If two elements share a key, the later one overwrites the earlier.
                OperatingParameters[key] = value;
                OperatingParameters[key.ToUpperInvariant()] = value;
            }

            var clientConfigNode = (XmlElement)xmlConfig.SelectSingleNode(@"/Innovator/ClientConfig");
            if (clientConfigNode != null)
            {
                var fullWinAuthEnabledAttributeValue = clientConfigNode.GetAttribute("FullWindowsAuthIsEnabled");
                if (!string.IsNullOrEmpty(fullWinAuthEnabledAttributeValue))
                {
                    this._fullWindowsAuthIsEnabled = fullWinAuthEnabledAttributeValue.Equals("true", StringComparison.Ordinal);
                }

                // The hook is built only when AssemblyName is non-empty. TypeName names the class
                // to instantiate from that assembly, and SetApplicationCfg then receives the whole
                // document.
                var innovatorTypeAssemblyName = clientConfigNode.GetAttribute("AssemblyName");
                if (!string.IsNullOrEmpty(innovatorTypeAssemblyName))
                {
                    var innovatorTypeName = clientConfigNode.GetAttribute("TypeName");
                    var innovatorTypeAssembly = Assembly.Load(innovatorTypeAssemblyName);

                    this.ClientConfigHook = innovatorTypeAssembly.CreateInstance(innovatorTypeName);
                    var innovatorType = this.ClientConfigHook.GetType();
                    // The method binds only if the hook declares a public instance Client_config
                    // taking exactly (String, Object). The invoke helpers below call it.
                    this.Client_Config_MethodInfo = innovatorType.GetMethod("Client_config", BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(String), typeof(Object) }, null);
                    innovatorType.InvokeMember("SetApplicationCfg", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, this.ClientConfigHook, new object[] { xmlConfig }, CultureInfo.InvariantCulture);
                }
            }
            // Runs whether or not a ClientConfig element exists, so the banner fields are always
            // set after a non-null parse.
            ParseUITailoringSection(xmlConfig);
        }

        private void ParseUITailoringSection(XmlDocument xmlConfig)
        {
            var uiTailoringNode = (XmlElement)xmlConfig.SelectSingleNode(@"/Innovator/UI-Tailoring");
            var bannerHeightAttrValue = uiTailoringNode == null ? string.Empty : uiTailoringNode.GetAttribute("banner_height");
            // The height defaults to 50 when the UI-Tailoring element or its attribute is missing.
            // A non-numeric value such as "50px" makes int.Parse throw.
            if (string.IsNullOrEmpty(bannerHeightAttrValue))
            {
                this._bannerHeight = 50;
            }
            else
            {
                this._bannerHeight = int.Parse(bannerHeightAttrValue, CultureInfo.InvariantCulture);
            }
            // GetAttribute returns an empty string for a missing attribute, so _bannerUrl is never
            // null after parsing.
            this._bannerUrl = uiTailoringNode == null ? string.Empty : uiTailoringNode.GetAttribute("banner_url");
        }
        
        /// <summary>
        /// With a hook, the hook's result replaces the stored value after conversion. For example,
        /// a stored 50 with the hook returning "80" yields 80. The value is boxed so it matches the
        /// Object parameter.
        /// </summary>
        private int Invoke_Client_Config(String key, int value)
        {
            int returnValue = value;

            if (this.ClientConfigHook != null)
            {
                returnValue = Convert.ToInt32(this.Client_Config_MethodInfo.Invoke(this.ClientConfigHook, new object[] { key, value }), CultureInfo.InvariantCulture);
            }

            return returnValue;
        }

        private string Invoke_Client_Config(String key, string value)
        {
            string returnValue = value;

            if (this.ClientConfigHook != null)
            {
                returnValue = Convert.ToString(this.Client_Config_MethodInfo.Invoke(this.ClientConfigHook, new object[] { key, value }), CultureInfo.InvariantCulture);
            }

            return returnValue;
        }

        public int BannerHeight
        {
            get
            {
                var bannerHeight = Invoke_Client_Config("banner_height", this._bannerHeight);
                return bannerHeight;
            }
        }

        public Uri BannerUrl
        {
            get
            {
                try
                {
                    // RelativeOrAbsolute accepts both "/img/banner.png" and full URLs. A string
                    // that cannot be parsed yields null instead of an exception.
                    return new Uri(Invoke_Client_Config("banner_url", this._bannerUrl), UriKind.RelativeOrAbsolute);
                }
                catch (ArgumentException)
                {
                    return null;
                }
                catch (UriFormatException)
                {
                    return null;
                }
            }
        }

        public bool UseCachingModule
        {
            get
            {
                return _cachingModuleConfigSection.ModuleEnabled;
            }
        }

        public string SaltForCachedUrls
        {
            get
            {
                var saltForCachedUrls = this._cachingModuleConfigSection.FilesRevision;
                var aggregatedAssemblyVersions = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                saltForCachedUrls += "_" + aggregatedAssemblyVersions;
                return saltForCachedUrls;
            }
        }

        public string ConfigFilePath
        {
            get
            {
                // Joins ConfigFilePathList into one comma-separated string.
                return string.Join(",", ConfigFilePathList);
            }

        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Auth")]
        public bool? FullWindowsAuthIsEnabled
        {
            get { return this._fullWindowsAuthIsEnabled; }
        }

        public string ActionNamespace
        {
            get
            {
                return this._licensingModuleConfigSection.ActionNamespace;
            }
        }

        public string ServiceName
        {
            get
            {
                return this._licensingModuleConfigSection.ServiceName;
            }
        }

        public string ServiceUrl
        {
            get
            {
                return this._licensingModuleConfigSection.ServiceUrl;
            }
        }

        public bool DisableHttpWebRequestCacheForLocalhost
        {
            get { return this._disableHttpWebRequestCacheForLocalhost; }
        }

        public string OAuthClientId
        {
            get
            {
                return this._oauthClientConfiguration.Id;
            }
        }

        public object GetOperatingParameter(String parameterName)
        {
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }

            // Tries the exact name first, then its upper-case form, which matches the duplicate
            // key ParseXmlConfig stores.
            var operatingParameter = OperatingParameters[parameterName] ?? OperatingParameters[parameterName.ToUpperInvariant()];
            return operatingParameter;
        }

        public object GetOperatingParameter(String parameterName, Object defaultValue)
        {
            if (parameterName == null)
            {
                throw new ArgumentNullException("parameterName");
            }

            var operatingParameter = OperatingParameters[parameterName] ?? OperatingParameters[parameterName.ToUpperInvariant()];
            // Stored values are never null, because GetAttribute returns a string. So defaultValue
            // is returned only when neither form of the name was found.
            return operatingParameter == null ? defaultValue : operatingParameter;
        }
        #endregion
    }
}
