/*
 * Stores values by string key, where reading a missing key yields the type's default value instead
 * of an error. The string-array variant writes itself for .NET serialization as flat numbered
 * entries and rebuilds its dictionary from those same entries. Its constructor must read them back
 * in the same naming scheme that GetObjectData writes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Teltera.AdHoc.Collections
{
    public class NameObjectCollection<T>
    {
        /// <summary>
        /// Shared with derived classes so the serialization code can fill and enumerate the
        /// dictionary directly. A null key makes the Dictionary calls throw ArgumentNullException.
        /// </summary>
        internal Dictionary<string, T> InnerValues = new Dictionary<string, T>();

        public T this[string key]
        {
            get
            {
                T value;
                // A missing key returns default(T), for example null for string[], rather than
                // throwing KeyNotFoundException.
                if (!InnerValues.TryGetValue(key, out value))
                    value = default(T);
                return value;
            }
            set
            {
                // Adds the key if it is new and overwrites the value if it exists, so setting a
                // duplicate key is not an error.
                if (!InnerValues.ContainsKey(key))
                    InnerValues.Add(key, value);
                else
                    InnerValues[key] = value;
            }
        }

        /// <summary>
        /// Exposes the dictionary's live key view, so later additions appear in it.
        /// </summary>
        public IEnumerable<string> Keys
        {
            get
            {
                return this.InnerValues.Keys;
            }
        }

        public IEnumerable<T> Values
        {
            get
            {
                return this.InnerValues.Values;
            }
        }
    }

    [Serializable]
    public class NameStringsCollection : NameObjectCollection<string[]>, ISerializable
    {
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Layout example: {"a": ["x","y"]} becomes kn=1, k0="a", sn0=2, k0s0="x", k0s1="y".
            // Every value must be a non-null array, because its Length is read.
            info.AddValue("kn", this.InnerValues.Count);
            int i = 0;
            foreach (var kp in this.InnerValues)
            {
                info.AddValue("k" + i, kp.Key);
                info.AddValue("sn" + i, kp.Value.Length);
                for (int j = 0; j < kp.Value.Length; j++)
                    info.AddValue("k" + i + "s" + j, kp.Value[j]);
                i++;
            }
        }

        public NameStringsCollection() { }

        /// <summary>
        /// The field initializer has already created InnerValues before this body runs, so rows can
        /// be stored directly. Each entry is read by the names GetObjectData wrote.
        /// </summary>
        protected NameStringsCollection(SerializationInfo info, StreamingContext context)
        {
            int knCount = info.GetInt32("kn");

            for (int i = 0; i < knCount; i++)
            {
                string key = info.GetString("k" + i);
                int snCount = info.GetInt32("sn" + i);
                string[] rows = new string[snCount];
                for (int j = 0; j < snCount; j++)
                    rows[j] = info.GetString("k" + i + "s" + j);
                this.InnerValues[key] = rows;
            }
        }
    }
}
