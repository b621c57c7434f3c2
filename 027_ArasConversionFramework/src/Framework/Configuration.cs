/*
 * Loads the conversion server's settings. One shared manager opens the configuration once, on
 * first request, from web.config when running under ASP.NET and from the program's own config file
 * otherwise. The section classes map the ConversionServer element onto typed properties. The
 * Innovator server url is expanded from environment variables, and converters are kept as a
 * name-keyed map of Converter elements that can be enumerated as ConverterElement values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Configuration;
using System.Web.Hosting;

namespace Aras.ConversionFramework.Converter
{
    /// <summary>
    /// Gives the configuration the conversion server and its converters read their sections from:
    /// the web application's web.config when hosted, else the program's own config file.
    /// </summary>
    public sealed class ConversionConfigurationManager
    {
        private static readonly ConversionConfigurationManager Instance = new ConversionConfigurationManager();

        /// <summary>
        /// Lazy defers Open to the first GetConverterConfiguration call and, in its default
        /// thread-safe mode, runs it once even when threads race. An exception thrown by Open is
        /// cached and rethrown on later calls.
        /// </summary>
        private readonly Lazy<System.Configuration.Configuration> _configuration = new Lazy<System.Configuration.Configuration>(Open);

        private ConversionConfigurationManager()
        {
        }

        public static ConversionConfigurationManager GetInstance()
        {
            return Instance;
        }

        public System.Configuration.Configuration GetConverterConfiguration()
        {
            return _configuration.Value;
        }

        private static System.Configuration.Configuration Open()
        {
            // IsHosted tells whether the code runs in an ASP.NET application domain. There, the
            // web.config at the application root is opened; elsewhere, the executable's config
            // file that applies to all users is opened.
            return HostingEnvironment.IsHosted
                ? WebConfigurationManager.OpenWebConfiguration(HostingEnvironment.ApplicationVirtualPath)
                : ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        }
    }
}

namespace Aras.ConversionFramework.ConversionServer.Configuration
{
    /// <summary>
    /// &lt;ConversionServer&gt;&lt;InnovatorServer url="..."/&gt;&lt;Converters&gt;&lt;Converter name="..."
    /// type="assembly-qualified type"/&gt;&lt;/Converters&gt;&lt;/ConversionServer&gt;. The url may name
    /// environment variables as %NAME%.
    /// </summary>
    public class ConversionServerConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("InnovatorServer", IsRequired = true)]
        public InnovatorServerElement InnovatorServer
        {
            get { return (InnovatorServerElement)base["InnovatorServer"]; }
        }

        [ConfigurationProperty("Converters")]
        public ConverterCollection Converters
        {
            get { return (ConverterCollection)base["Converters"]; }
        }
    }

    public class InnovatorServerElement : ConfigurationElement
    {
        [ConfigurationProperty("url", IsRequired = true)]
        public string UrlValue
        {
            get { return (string)base["url"]; }
        }

        public Uri Url
        {
            // A new Uri is built on each read. Each %NAME% is replaced by that variable's value,
            // and unknown names stay as written. A result that is not an absolute URI throws
            // UriFormatException.
            get { return new Uri(Environment.ExpandEnvironmentVariables(UrlValue)); }
        }
    }

    [ConfigurationCollection(typeof(ConverterElement), AddItemName = "Converter", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ConverterCollection : ConfigurationElementCollection, IEnumerable<ConverterElement>
    {
        /// <summary>
        /// BasicMap means Converter elements sit directly inside Converters, without add, remove or
        /// clear tags, matching ElementName below.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override string ElementName
        {
            get { return "Converter"; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ConverterElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ConverterElement)element).Name;
        }

        /// <summary>
        /// Hides the base non-generic enumerator, so foreach yields typed ConverterElement values
        /// in BaseGet index order.
        /// </summary>
        public new IEnumerator<ConverterElement> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return (ConverterElement)BaseGet(i);
        }
    }

    public class ConverterElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)base["name"]; }
        }

        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get { return (string)base["type"]; }
        }
    }
}
