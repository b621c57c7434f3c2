/*
 * Thrown by SuppressedRuleFactory for an unrecognized category; the string constructors take the
 * category itself, not a full message, and format it into a fixed text. The type is sealed, so its
 * serialization constructor is private.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    [Serializable]
    internal sealed class UnknownSuppressionException : SuppressionParseException
    {
        private const string UnknownSuppressionMessageFormat = "Unknown suppression rule: {0}";

        public UnknownSuppressionException()
        { }

        /// <summary>
        /// Example: category foo gives the message Unknown suppression rule: foo; a null category
        /// leaves the placeholder empty.
        /// </summary>
        public UnknownSuppressionException(string category) : base(string.Format(CultureInfo.InvariantCulture, UnknownSuppressionMessageFormat, category))
        { }

        public UnknownSuppressionException(string category, Exception innerException) : base(string.Format(CultureInfo.InvariantCulture, UnknownSuppressionMessageFormat, category), innerException)
        { }

        private UnknownSuppressionException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
