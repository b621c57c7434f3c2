/*
 * Exception thrown for features that are not implemented, carrying a caller-supplied message.
 */
using System;
using System.Linq;

namespace Teltera.AdHoc
{
    // Custom Exception derived from NotImplementedException
    internal class CustomNotImplementedException: System.NotImplementedException
    {
        internal CustomNotImplementedException(string message) :
            base(message)
        {
        }
    }
}
