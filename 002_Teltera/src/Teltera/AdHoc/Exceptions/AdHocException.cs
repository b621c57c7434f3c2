/*
 * Base ad hoc exception with a settable ShowMessageOnly flag that starts false;
 * AdHocDatabaseException sets it for ORDER BY errors.
 */
using System;

namespace Teltera.AdHoc.Exceptions
{
    public class AdHocException : Exception
    {
		public bool ShowMessageOnly { get; set; }

        internal const string StaticDocumentKey = "StaticDocument";

        public AdHocException(string message) : base (message) {}
        public AdHocException(string message, Exception innerException) : base(message, innerException) { }
    }
}
