/*
 * Immutable license check result that the inspector returns through the COM interface. The
 * three-argument constructor records a successful lookup with its key and license. The
 * one-argument form fixes Key to 0 and License to an empty string, so readers get defined values
 * even when IsValidSubscription is false. The fields are set only in the constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Aras.IOM;
using Aras.Net;
using System.Xml.XPath;

namespace Aras.ConversionFramework.Converter.Hoops.Inspector
{
    [Guid("E74B9FED-7CE4-49E3-A1BB-54FE5E08C8B8")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [SuppressMessage("Microsoft.Interoperability", "CA1409:ComVisibleTypesShouldBeCreatable")]
    public class SubscriptionStructure : ISubscriptionStructure
    {
        string _license;
        int _key;
        bool _isValid;

        internal SubscriptionStructure(bool isValid, int key, string license)
        {
            this._license = license;
            this._key = key;
            this._isValid = isValid;
        }

        internal SubscriptionStructure(bool isValid)
        {
            this._isValid = isValid;
            this._key = 0;
            this._license = string.Empty;
        }

        public bool IsValidSubscription
        {
            get
            {
                return this._isValid;
            }
        }

        public string License
        {
            get
            {
                return this._license;
            }
        }

        public int Key
        {
            get
            {
                return this._key;
            }
        }
    }
}
