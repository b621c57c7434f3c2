/*
 * Wraps one string in a key object whose string conversion, equality and hash all use that string
 * alone, so keys compare by text and can be matched against plain strings.
 */
using System;
using System.Linq;

namespace Teltera.AdHoc
{
    [Serializable]
    internal abstract class BaseFunctionKey
    {
        private readonly string key;
        internal BaseFunctionKey(string value)
        {
            key = value;
        }
        public static implicit operator string(BaseFunctionKey value)
        {
            return value.key;
        }
        public override string ToString()
        {
            return key;
        }
        internal static bool IsEquals(string functionKey, params BaseFunctionKey[] keys)
        {
            // With one key it compares the text directly. With several, each key converts
            // implicitly to string for the comparison. An empty array yields false.
            if (keys.Length == 1)
                return functionKey == keys[0].ToString();
            return keys.Any(key => functionKey == key);
        }

        /// <summary>
        /// Null on either side is equal only to null; otherwise Equals decides by the key text.
        /// </summary>
        public static bool operator ==(BaseFunctionKey a, BaseFunctionKey b)
        {
            return (object)b != null ? b.Equals(a) : (object)a == null;
        }

        public static bool operator !=(BaseFunctionKey a, BaseFunctionKey b)
        {
            return !((object)b != null ? b.Equals(a) : (object)a == null);
        }
        public override bool Equals(object obj)
        {
            var functionKey = obj as BaseFunctionKey;
            return functionKey != null && functionKey.key == key;
        }

        public override int GetHashCode()
        {
            return key.GetHashCode();
        }

    }
}
