using System;
using System.Collections;

namespace Teltera.AdHoc
{
    /// <summary>
    /// 	Hastable (Key, Value) holds hidden filters.
    /// </summary>
    [Serializable()]
    public class HiddenFilterCollection
    {
        private readonly Hashtable hashtable = new Hashtable();

        /// <summary>
        ///     Initializes a new instance of the <see cref="HiddenFilterCollection" /> class.
        /// </summary>
        public HiddenFilterCollection()
        {
        }

        /// <summary>
        ///     Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key cannot be null or empty string.", "key");
            }

            if (!hashtable.ContainsKey(key))
            {
                hashtable.Add(key, value);
            }
        }

        /// <summary>
        ///     Checks if specified key is in a HiddenFilterCollection.
        /// </summary>
        /// <param name="key">The key.</param>
        public bool ContainsKey(string key)
        {
            return hashtable.ContainsKey(key);
        }

        /// <summary>
        ///     Checks if specified value is in a HiddenFilterCollection.
        /// </summary>
        /// <param name="value">The value.</param>
        public bool ContainsKey(object value)
        {
            return hashtable.ContainsValue(value);
        }

        /// <summary>
        ///     Clears this instance.
        /// </summary>
        public void Clear()
        {
            hashtable.Clear();
        }

        /// <summary>
        ///     Removes the entry with specified key.
        /// </summary>
        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key cannot be null or empty string.", "key");
            }

            hashtable.Remove(key);
        }

        /// <summary>
        ///     Gets or sets the value for the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public object this[string key]
        {
            get
            {
                return hashtable[key];
            }
            set
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("Key cannot be null or empty string.", "key");
                }
                hashtable[key] = value;
            }
        }

        /// <summary>
        ///     Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return hashtable.Count;
            }
        }

        /// <summary>
        ///     Gets the enumerator.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return hashtable.GetEnumerator();
        }

        /// <summary>
        ///     Gets the keys.
        /// </summary>
        /// <value>The keys.</value>
        public ICollection Keys
        {
            get
            {
                return hashtable.Keys;
            }
        }

        /// <summary>
        ///     Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public ICollection Values
        {
            get
            {
                return hashtable.Values;
            }
        }
    }
}
