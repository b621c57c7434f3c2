/*
 * Configuration element for the optional arguments attribute. It is the base command line that
 * GetCommandLineArguments checks, extends with output switches, strips of unrequested outputs and
 * prefixes with the input file.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;


namespace Aras.ConversionFramework.Converter.Hoops.Configuration
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    class CommandElement : ConfigurationElement
    {
        #region ConfigurationProperty

        [ConfigurationProperty("arguments", IsRequired = false)]
        internal string Arguments
        {
            get
            {
                return this["arguments"] as string;
            }
            set
            {
                this["arguments"] = value;
            }
        }

        #endregion ConfigurationProperty
    }
}
