/*
 * Exception for failures while reading suppression definitions; it derives from
 * ItemAnalysisEngineException, and UnknownSuppressionException derives from it, so one catch
 * covers both.
 */
using System;
using System.Runtime.Serialization;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    [Serializable]
    internal class SuppressionParseException : ItemAnalysisEngineException
    {
        public SuppressionParseException()
        { }

        public SuppressionParseException(string message) : base(message)
        { }

        public SuppressionParseException(string message, Exception innerException) : base(message, innerException)
        { }

        protected SuppressionParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
