/*
 * A configuration section with three string settings for a licensing service: action namespace,
 * service name and service URL. Each falls back to its declared default when absent. ClientConfig
 * exposes them through properties of the same names, and builds this section with defaults when
 * the configuration has none.
 */
namespace Aras.Client.Core
{
    using System;
    using System.Configuration;
    using System.Globalization;

    public class LicensingConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// actionNamespace element with default value.
        /// </summary>
        [ConfigurationProperty("actionNamespace", DefaultValue = "http://licensing.example/", IsRequired = false, IsKey = false)]
        public String ActionNamespace
        {
            get
            {
                // Convert.ToString turns a stored null into an empty string, so this getter never
                // returns null.
                return Convert.ToString(this["actionNamespace"], CultureInfo.InvariantCulture);
            }

            set
            {
                this["actionNamespace"] = value;
            }
        }

        /// <summary>
        /// serviceName element with default value.
        /// </summary>
        [ConfigurationProperty("serviceName", DefaultValue = "IFeatureLicenseService", IsRequired = false, IsKey = false)]
        public String ServiceName
        {
            get
            {
                // Returns the declared default when the attribute is absent.
                return Convert.ToString(this["serviceName"], CultureInfo.InvariantCulture);
            }

            set
            {
                this["serviceName"] = value;
            }
        }

        /// <summary>
        /// serviceUrl element with default value.
        /// </summary>
        [ConfigurationProperty("serviceUrl", DefaultValue = "https://licensing.example/productservices/FeatureLicenseService/FeatureLicenseService.svc", IsRequired = true, IsKey = false)]
        public String ServiceUrl
        {
            get
            {
                // IsRequired applies when the section is read from configuration, where an element
                // without serviceUrl fails to load. A section created in code, as ClientConfig
                // does when none is configured, returns the declared default.
                return Convert.ToString(this["serviceUrl"], CultureInfo.InvariantCulture);
            }

            set
            {
                this["serviceUrl"] = value;
            }
        }
    }
}
