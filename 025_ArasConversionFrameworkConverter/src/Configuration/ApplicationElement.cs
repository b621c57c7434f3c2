/*
 * Configuration element holding the required converterPath attribute. HoopsConverter passes this
 * value as the first argument of the native RunConversion call, and a section without the
 * attribute fails to load.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;


namespace Aras.ConversionFramework.Converter.Hoops.Configuration
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    class ApplicationElement : ConfigurationElement
    {
        #region ConfigurationProperty

        [ConfigurationProperty("converterPath", IsRequired = true)]
        public string ConverterPath
        {
            get
            {
                return this["converterPath"] as string;
            }
            set
            {
                this["converterPath"] = value;
            }
        }

        #endregion ConfigurationProperty
    }
}
