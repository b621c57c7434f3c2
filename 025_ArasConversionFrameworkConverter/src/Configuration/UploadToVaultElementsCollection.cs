/*
 * Collection of File entries under UploadToVault, keyed by each entry's extension. It offers a
 * typed indexer and a generic enumerator that walks indexes 0 to Count-1, so callers get
 * FileElement instances instead of the base element type.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Aras.ConversionFramework.Converter.Hoops.Configuration
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    [ConfigurationCollection(typeof(FileElement), AddItemName = "File")]
    class UploadToVaultElementsCollection : ConfigurationElementCollection, IEnumerable<FileElement>
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new FileElement();
        }

        /// <summary>
        /// CreateNewElement only ever builds FileElement, so the null branch is reached only for
        /// another element type. The key is the extension string.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            var fileElement = element as FileElement;
            if (fileElement != null)
            {
                return fileElement.Extension;
            }

            return null;
        }

        public FileElement this[int index]
        {
            get
            {
                return BaseGet(index) as FileElement;
            }
        }

        #region IEnumerable<FileElement> Members

        IEnumerator<FileElement> IEnumerable<FileElement>.GetEnumerator()
        {
            // The index range is fixed at the Count taken when this enumerator is built, and each
            // element is fetched through the typed indexer.
            return Enumerable.Range(0, this.Count).Select(i => this[i]).GetEnumerator();
        }

        #endregion
    }
}
