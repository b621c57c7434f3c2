/*
 * Exception with the standard constructors plus the serialization constructor that [Serializable]
 * needs. CountProperty.GetPropertyName catches it to end a nested join run and read the data
 * gathered so far.
 */
namespace Aras.QueryBuilder.GetItemProxy
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class CountPropertyException : System.Exception
    {
        public CountPropertyException() { }

        public CountPropertyException(string message) : base(message) { }

        public CountPropertyException(string message, System.Exception exception) : base(message, exception) { }

        protected CountPropertyException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) { }
    }
}
