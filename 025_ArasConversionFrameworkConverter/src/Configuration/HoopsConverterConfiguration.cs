/*
 * Configuration section that HoopsConverter reads under its section name. It groups three child
 * elements: Command with the base arguments, Application with the native converter path, and
 * Output with the UploadToVault list of expected result files. A minimal section looks like
 * <Command arguments="..."/><Application converterPath="..."/><Output><UploadToVault><File
 * extension="scs" argsMarkers="--output_scs"/></UploadToVault></Output>.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Aras.ConversionFramework.Converter.Hoops.Configuration
{
    class HoopsConverterConfiguration : ConfigurationSection
    {
        #region ConfigurationProperty

        [ConfigurationProperty("Command")]
        internal CommandElement Command
        {
            get
            {
                return this["Command"] as CommandElement;
            }
            set
            {
                this["Command"] = value;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [ConfigurationProperty("Application", IsRequired = true)]
        internal ApplicationElement Application
        {
            get
            {
                return this["Application"] as ApplicationElement;
            }
            set
            {
                this["Application"] = value;
            }
        }

        /// <summary>
        /// An empty UploadToVault list makes GetOutputMarkers fall back to its built-in markers.
        /// </summary>
        [ConfigurationProperty("Output")]
        internal OutputElement Output
        {
            get
            {
                return this["Output"] as OutputElement;
            }
            set
            {
                this["Output"] = value;
            }
        }

        #endregion ConfigurationProperty
    }
}
