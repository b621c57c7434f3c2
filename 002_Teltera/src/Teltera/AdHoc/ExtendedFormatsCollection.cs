using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Represents a collection of named format strings, that are propagated in <see cref="AdHocSettings"/>.
    /// </summary>
    /// <seealso cref="AdHocSettings.Formats"/>
    [Serializable()]
    internal class ExtendedFormatsCollection : NameValueCollection
    {
        /// <summary>
        /// Adds a <see cref="SimpleFormat"/> with the specified name and value into AdHocSettings.Formats collection.
        /// </summary>
        /// <param name="name">The String key of the format.</param>
        /// <param name="value">The System.String format.</param>
        public override void Add(string name, string value)
        {
            base.Add(name, value);
            AdHocSettings.Formats.Add(name, new SimpleFormat(name, value));
        }
        /// <summary>
        /// Sets the value of the <see cref="SimpleFormat"/> with the specified name, 
        /// in AdHocSettings.Formats collection, to the specified value.
        /// </summary>
        /// <param name="name">The String key of the format.</param>
        /// <param name="value">The System.String format value.</param>
        public override void Set(string name, string value)
        {
            base.Set(name, value);
            AdHocSettings.Formats.Add(name, new SimpleFormat(name, value));
        }

        /// <summary>
        /// Writes the names and format strings of the collection to the serialization data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            byte[] serializedData;
            using (MemoryStream memStream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(memStream))
            {
                string[] keys = AllKeys;
                int count = keys.Length;

                writer.Write(count);

                for (int r = 0; r < count; r++)
                {
                    writer.Write(keys[r]);
                    writer.Write(this[keys[r]]);
                }

                serializedData = memStream.ToArray();
            }

            info.AddValue("extendedformatscollectiondata", serializedData);
        }

        /// <summary>
        /// Creates a new instance of ExtendedFormatsCollection class from serialization data.
        /// </summary>
        public ExtendedFormatsCollection(SerializationInfo info, StreamingContext context)
            : this()
        {
            byte[] serializedData = (byte[])info.GetValue("extendedformatscollectiondata", typeof(byte[]));
            using (MemoryStream memStream = new MemoryStream(serializedData))
            using (BinaryReader reader = new BinaryReader(memStream))
            {
                base.Clear();

                int count = reader.ReadInt32();
                for (int r = 0; r < count; r++)
                {
                    string k = reader.ReadString();
                    string v = reader.ReadString();

                    base.Add(k, v);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of ExtendedFormatsCollection class.
        /// </summary>
        public ExtendedFormatsCollection()
            : base()
        {
        }
    }
}
