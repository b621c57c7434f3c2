using System.IO;
using System.Runtime.Serialization;
using System;
using System.Linq;

namespace Aras.Server.Agent
{
    /// <summary>
    /// Represents serialization helper
    /// </summary>
    public static class SerializationUtils
    {/// <summary>
     /// Deserializes the specified serializer.
     /// </summary>
     /// <param name="serializer">The serializer.</param>
     /// <param name="data">The data.</param>
     /// <returns></returns>
     /// <exception cref="System.ArgumentNullException">serializer</exception>
        public static Object Deserialize(XmlObjectSerializer serializer, byte[] data)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            using (var stream = new MemoryStream(data))
            {
                return serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Serializes the specified serializer.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">serializer</exception>
        public static byte[] Serialize(XmlObjectSerializer serializer, Object data)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, data);
                stream.Seek(0, SeekOrigin.Begin);

                return stream.ToArray();
            }
        }
    }
}
