/*
 * Wraps the UploadToVault collection inside the Output element. HoopsConverter reads it only when
 * the task's user data names no output types, and turns each File entry into marker-to-extension
 * pairs.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;


namespace Aras.ConversionFramework.Converter.Hoops.Configuration
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    class OutputElement : ConfigurationElement
    {
        #region ConfigurationProperty

        [ConfigurationProperty("UploadToVault")]
        internal UploadToVaultElementsCollection UploadToVault
        {
            get
            {
                return this["UploadToVault"] as UploadToVaultElementsCollection;
            }
            set
            {
                this["UploadToVault"] = value;
            }
        }

        #endregion ConfigurationProperty
    }
}
