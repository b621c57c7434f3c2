/*
 * One File entry of the UploadToVault list. Extension is both its key in the collection and the
 * extension of the result file. ArgsMarkers holds one or more command-line switches separated by
 * '|', and GetOutputMarkers maps each of them to that extension.
 */
using System.Configuration;


namespace Aras.ConversionFramework.Converter.Hoops.Configuration
{
    class FileElement : ConfigurationElement
    {
        #region ConfigurationProperty

        [ConfigurationProperty("extension", IsKey = true, IsRequired = true)]
        public string Extension
        {
            get
            {
                return this["extension"] as string;
            }
            set
            {
                this["extension"] = value;
            }
        }

        /// <summary>
        /// For example, argsMarkers "--output_scs|--output_x" with extension "scs" gives two
        /// markers, both mapped to "scs".
        /// </summary>
        [ConfigurationProperty("argsMarkers", IsRequired = true)]
        public string ArgsMarkers
        {
            get
            {
                return this["argsMarkers"] as string;
            }
            set
            {
                this["argsMarkers"] = value;
            }
        }

        #endregion ConfigurationProperty
    }
}
