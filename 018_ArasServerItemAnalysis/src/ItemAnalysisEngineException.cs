/*
 * Base exception for the item analysis engine, with the usual message, inner-exception and
 * serialization constructors; suppression parse errors derive from it, so one handler catches
 * both.
 */
using System;
using System.Runtime.Serialization;

namespace Aras.Server.ItemAnalysis
{
    [Serializable]
    public class ItemAnalysisEngineException : Exception
    {
        public ItemAnalysisEngineException()
        {
        }

        public ItemAnalysisEngineException(string message) : base(message)
        {
        }

        public ItemAnalysisEngineException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ItemAnalysisEngineException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
