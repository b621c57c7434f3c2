/*
 * Loads the reporting server configuration from files in the application base directory. The
 * constructor reads the basic XML file, lets a non-empty value attribute on its root
 * ConfigFilePath element replace the path of the second file, and opens that second file as a .NET
 * configuration for connection strings and app settings. GetServerConfig keeps one instance per
 * key in HttpRuntime.Cache, guarded by a static reader/writer lock. A file dependency on both
 * files means editing either one evicts the entry, and the next call builds a new instance.
 * Subclasses can supply their own files, cache key and factory.
 */
namespace Aras.Teltera.Reporting
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Web;
    using System.Web.Caching;
    using System.Xml;
    using System.Diagnostics.CodeAnalysis;
    using global::Teltera.AdHoc;
    using Microsoft.Security;
    using System.Configuration;
    using System.Web.Configuration;
    using Aras.IOM;
    using Aras.Net;


    public class InnovatorConfig
    {
        /// <summary>
        /// Shared by all instances and keys; it guards only the cache lookup and insert, not
        /// instance creation.
        /// </summary>
        private static readonly ReaderWriterLock Readerlock = new ReaderWriterLock();

        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        protected DateTime CreationTime { get; set; }
        protected String ConfigFilePath { get; set; }
        internal String BasicConfigFilePath;
        private Configuration ExtConfiguration;

        protected InnovatorConfig()
            : this("SelfServiceReport.xml", "SelfServiceReportConfig.xml")
        {
        }

        protected InnovatorConfig(String basicConfigFileName, String configFileName)
        {
            // Used as the start time of the cache dependency, so only file changes after this
            // moment evict the instance.
            CreationTime = DateTime.Now;

            ConfigFilePath = GetAbsoluteConfigFilePath(configFileName);

            BasicConfigFilePath = GetAbsoluteConfigFilePath(basicConfigFileName);

            XmlDocument doc = CreateXmlDocument();

            doc.Load(BasicConfigFilePath);

            // Matches a value attribute on the root element only when it is not empty; the value
            // is used as given, without joining it to the application base.
            XmlNode nodePath = doc.SelectSingleNode("/ConfigFilePath/@value[.!='']");

            if (nodePath != null)
            {
                ConfigFilePath = nodePath.InnerText;
            }

            ExtConfiguration = GetExtConfig();
        }

        internal static XmlDocument CreateXmlDocument()
        {
            return XmlHelper.CreateXmlDocument();
        }

        protected static String GetAbsoluteConfigFilePath(String configFileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, configFileName);
        }

        /// <summary>
        /// The parameters are ignored; the default file names are always used.
        /// </summary>
        private static InnovatorConfig CreateNewInstance(params object[] @params)
        {
            return new InnovatorConfig();
        }

        public static InnovatorConfig GetServerConfig()
        {
            return GetServerConfig("CachedServerConfig", CreateNewInstance);
        }

        protected delegate InnovatorConfig CreateNewInstanceRT(params object[] parameters);

        protected static InnovatorConfig GetServerConfig(String cachedInstanceKey, CreateNewInstanceRT createNewInstance) 
        {
            return GetServerConfig(cachedInstanceKey, createNewInstance, new object[] { });
        }

        protected static InnovatorConfig GetServerConfig(String cachedInstanceKey, CreateNewInstanceRT createNewInstance, Object[] parameters)
        {
            if(createNewInstance == null)
            {
                throw new ArgumentNullException("createNewInstance");
            }

            InnovatorConfig serverConfig = null;
            Readerlock.AcquireReaderLock(-1); //Timeout.Infinite
            try
            {
                serverConfig = (InnovatorConfig)HttpRuntime.Cache.Get(cachedInstanceKey);
            }
            finally
            {
                Readerlock.ReleaseReaderLock();
            }

            if (serverConfig == null)
            {
                // Built outside the lock, so concurrent misses can each build one; Cache.Add keeps
                // an existing entry, and each caller still returns the instance it built.
                serverConfig = createNewInstance(parameters);

                Readerlock.AcquireWriterLock(-1); //Timeout.Infinite
                try
                {
                    HttpRuntime.Cache.Add(cachedInstanceKey, serverConfig, serverConfig.GetCacheDependency(), Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
                }
                finally
                {
                    Readerlock.ReleaseWriterLock();
                }
            }

            return serverConfig;
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        protected virtual System.Web.Caching.CacheDependency GetCacheDependency()
        {
            return new CacheDependency(new String[] { Path.GetFullPath(BasicConfigFilePath), Path.GetFullPath(ConfigFilePath) }, CreationTime);
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public String GetBasicConfigFilePath()
        {
            return BasicConfigFilePath;
        }

        private Configuration GetExtConfig()
        {
            // Opened as a mapped configuration file of its own (Mono's OpenMappedWebConfiguration
            // ignores the file map and opens machine.config).
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = ConfigFilePath }, ConfigurationUserLevel.None);
        }

        internal virtual string GetInnovatorDbConnectionString(string databaseName)
        {
            // Looks the name up in the connectionStrings section of the file at ConfigFilePath.
            var connStringInfo = ExtConfiguration.ConnectionStrings.ConnectionStrings[databaseName];
            // A missing connection string produces a 500 response and ends the request; outside a
            // request it gives null.
            if (connStringInfo == null)
            {
                if (HttpContext.Current != null)
                {
                    HttpContext.Current.Response.Clear();
                    HttpContext.Current.Response.StatusCode = 500;
                    HttpContext.Current.Response.StatusDescription =
                        Aras.Server.Vault.Utils.HeaderUtilities.RemoveCrLf(
                            InnovatorUtility.FormatInvariant("Connection string \"{0}\" not found", databaseName));
                    HttpContext.Current.Response.End();
                }
            }

            return (connStringInfo == null) ? null : connStringInfo.ConnectionString;
        }

        internal virtual string GetAppSetting(string name)
        {
            // Returns null when there is no configuration or it has no setting with that name.
            if (ExtConfiguration != null)
            {
                KeyValueConfigurationElement settings = ExtConfiguration.AppSettings.Settings[name];
                if (settings != null)
                {
                    return settings.Value;
                }

            }
            return null;
        }

        internal String GetInnovatorServerUrl()
        {
            // Needs a current request, whose server variables are passed with the inn_server_url
            // setting to TransformUrl.
            return InnovatorUtility.TransformUrl(GetAppSetting("inn_server_url"), HttpContext.Current.Request.ServerVariables);
        }
    }
}
