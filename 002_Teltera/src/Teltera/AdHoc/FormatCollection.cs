/*
 * Stores IFormat objects under case-sensitive string keys. Entries implementing IVersedFormat can
 * be hidden when Settings.KeyVersion is positive and lower than the entry's AllowInVersion. Get,
 * AllKeys, AllValues and the string indexer apply that filter. HasKeys, Remove and
 * GetDefaultFormatForType do not apply it. Setters go through BaseSet, so writing an existing key
 * replaces its entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    [Serializable]
    public class FormatCollection : NameObjectCollectionBase
    {
        public FormatCollection()
            : base(new CaseSensitiveEqualityComparer())
        {
        }

        protected FormatCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Get returns the format string only for a visible SimpleFormat, and null for other format
        /// kinds or hidden entries; set always stores a new SimpleFormat.
        /// </summary>
        public string this[string key]
        {
            get
            {
                IFormat format = Get(key);
                if (format is SimpleFormat)
                {
                    return ((SimpleFormat)format).FormatString;
                }

                return null;
            }
            set
            {
                var sf = new SimpleFormat(key, value);
                BaseSet(key, sf);
            }
        }

        public IFormat Get(string key)
        {
            // A null or empty key falls back to the entry registered under "{0}", which acts as
            // the default format.
            string usedKey = "{0}";
            if (!string.IsNullOrEmpty(key))
            {
                usedKey = key;
            }

            object obj = BaseGet(usedKey);

            if (obj != null && AllowInThisVersion(obj))
            {
                return (IFormat)obj;
            }

            return null;
        }

        public void Set(string key, IFormat value)
        {
            BaseSet(key, value);
        }

        public string[] AllKeys
        {
            get
            {
                var keys = new List<string>();

                foreach (string key in BaseGetAllKeys())
                {
                    if (AllowInThisVersion(key))
                    {
                        keys.Add(key);
                    }
                }


                return keys.ToArray();
            }
        }

        public Array AllValues
        {
            get
            {
                var values = new List<object>();

                foreach (object value in BaseGetAllValues())
                {
                    if (AllowInThisVersion(value))
                    {
                        values.Add(value);
                    }
                }

                return values.ToArray();
            }
        }

        public bool HasKeys
        {
            get { return BaseHasKeys(); }
        }

        /// <summary>
        /// Same as Set: a duplicate key replaces the earlier entry instead of adding a second one.
        /// </summary>
        public void Add(string key, IFormat value)
        {
            BaseSet(key, value);
        }

        public void Add(string key, string value)
        {
            var sf = new SimpleFormat(key, value);
            BaseSet(key, sf);
        }

        public void Remove(string key)
        {
            BaseRemove(key);
        }

        public void Remove(int index)
        {
            BaseRemoveAt(index);
        }

        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Non-versioned objects always pass. For example, with KeyVersion 3, an entry with
        /// AllowInVersion 4 is hidden and one with AllowInVersion 3 is shown; with KeyVersion 0,
        /// everything is shown.
        /// </summary>
        private bool AllowInThisVersion(object format)
        {
            IVersedFormat vf = format as IVersedFormat;
            if (vf == null)
            {
                return true;
            }

            if (!(Settings.KeyVersion > 0))
            {
                return true;
            }

            return !(Settings.KeyVersion < vf.AllowInVersion);
        }

        private bool AllowInThisVersion(string key)
        {
            object obj = BaseGet(key);

            // A missing key counts as not allowed, so it is left out of AllKeys.
            return obj != null && AllowInThisVersion(obj);
        }

        public void Change(string key, IFormat value, bool createIfNotExists)
        {
            // Because AllKeys is version-filtered, a hidden key counts as absent and is only
            // replaced when createIfNotExists is true.
            if (AllKeys.Cast<string>().Contains(key) || createIfNotExists)
            {
                BaseSet(key, value);
            }
        }

        /// <summary>
        /// Returns a new DoNothingFormat when nothing matches. The loop does not stop at a match,
        /// so if several values claim the type group, the last one enumerated wins. Hidden
        /// versioned entries are not excluded here.
        /// </summary>
        internal IFormat GetDefaultFormatForType(SqlType dataType)
        {
            IFormat fmt = new DoNothingFormat();
            foreach (IFormat o in BaseGetAllValues())
            {
                if (o.DefaultFor == Utility.GetSqlTypeGroup(dataType))
                {
                    fmt = o;
                }
            }

            return fmt;
        }
    }

    [Serializable]
    public class CaseSensitiveEqualityComparer : IEqualityComparer
    {
        /// <summary>
        /// Keys are cast to string and compared case-sensitively under the invariant culture.
        /// </summary>
        bool IEqualityComparer.Equals(Object x, Object y)
        {
            return (string.Equals((string)x, (string)y, StringComparison.InvariantCulture));
        }

        int IEqualityComparer.GetHashCode(Object obj)
        {
            return ((string)obj).GetHashCode();
        }
    }
}
