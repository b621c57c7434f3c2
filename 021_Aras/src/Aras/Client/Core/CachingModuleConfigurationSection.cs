/*
 * Binds the "moduleEnabled" and "filesRevision" settings of a configuration section and checks
 * filesRevision on both read and write, so it never holds a forward slash or a backslash.
 * ClientConfig reads both values: the flag becomes UseCachingModule, and the revision becomes the
 * first part of the salt put into cached URLs.
 */
namespace Aras.Client.Core
{
    using System;
    using System.Configuration;
    using System.Globalization;

    public class CachingModuleConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// moduleEnabled element with default value.
        /// </summary>
        [ConfigurationProperty("moduleEnabled", DefaultValue = true, IsRequired = false, IsKey = false)]
        public bool ModuleEnabled
        {
            get
            {
                // The configuration system stores a boxed bool, which Convert.ToBoolean unwraps.
                // When the attribute is absent, the declared default true is returned.
                return Convert.ToBoolean(this["moduleEnabled"], CultureInfo.InvariantCulture);
            }
            set
            {
                this["moduleEnabled"] = value;
            }
        }

        /// <summary>
        /// filesRevision element with default value.
        /// </summary>
        [ConfigurationProperty("filesRevision", DefaultValue = "std", IsKey = false, IsRequired = false)]
        public string FilesRevision
        {
            get
            {
                var filesRevisionValue = Convert.ToString(this["filesRevision"], CultureInfo.InvariantCulture);
                // The value is checked here as well as in the setter, because a value loaded from
                // the configuration file never passes through the setter.
                ValidateFilesRevisionValue(filesRevisionValue);
                return filesRevisionValue;
            }
            set
            {
                ValidateFilesRevisionValue(value);
                this["filesRevision"] = value;
            }
        }

        /// <summary>
        /// Null throws ArgumentNullException, and any '/' or '\' throws ArgumentException. An empty
        /// string passes. For example, "std" passes and "v1/2" throws.
        /// </summary>
        private static void ValidateFilesRevisionValue(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (-1 < value.IndexOf('/') || -1 < value.IndexOf('\\'))
            {
                throw new ArgumentException(@"Characters '/' and '\' are prohibited in filesRevision value");
            }
        }
    }
}
