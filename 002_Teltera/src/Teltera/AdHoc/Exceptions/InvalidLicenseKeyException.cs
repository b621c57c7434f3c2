/*
 * Exception carrying only a message; it can be created only inside its assembly.
 */
using System;

namespace Teltera.AdHoc.Exceptions
{
    class InvalidLicenseKeyException : Exception
    {
        internal InvalidLicenseKeyException(String message) : base(message) { }
    }
}
