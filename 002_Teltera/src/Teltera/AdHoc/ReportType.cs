/*
 * Describes a report kind by its editor type, name, icon URL and title, and keeps these values in
 * a string-keyed collection built on NameObjectCollectionBase. The base class's Base* methods do
 * all storage and lookup.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Specialized;
using System.Web.UI;

namespace Teltera.AdHoc
{
    [Serializable]
    public struct ReportType
    {
        public Type EditorType;
        public string Name;
        public string IconUrl;
        public string Title;

        public ReportType(Type editorType, string name, string iconUrl, string title)
        {
            this.EditorType = editorType;
            this.Name = name;
            this.IconUrl = iconUrl;
            this.Title = title;
        }
    }

    [Serializable]
    public class ReportTypeCollection : NameObjectCollectionBase
    {
        public ReportTypeCollection()
        {

        }

        /// <summary>
        /// This is the deserialization constructor, through which NameObjectCollectionBase rebuilds
        /// its entries.
        /// </summary>
        protected ReportTypeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        #region Implementation

        public ReportType this[string key]
        {
            get
            {
                // BaseGet yields null for an unknown key, and unboxing null into the ReportType
                // struct throws NullReferenceException.
                return (ReportType)BaseGet(key);
            }
            set
            {
                // BaseSet replaces the entry with this key, or adds one when none exists.
                BaseSet(key, value);
            }
        }
        public string[] AllKeys
        {
            get
            {
                return BaseGetAllKeys();
            }
        }
        public Array AllValues
        {
            get
            {
                return BaseGetAllValues();
            }
        }
        public bool HasKeys
        {
            get
            {
                return BaseHasKeys();
            }
        }
        public void Add(string key, ReportType value)
        {
            // BaseAdd does not reject a key already present, so a second entry with the same key
            // can be stored.
            BaseAdd(key, value);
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

        public void Change(string key, ReportType value, bool createIfNotExists)
        {
            // Writes when the key exists or creation is allowed; an absent key with
            // createIfNotExists false leaves the collection unchanged.
            if (AllKeys.Cast<string>().Contains(key) | createIfNotExists)
            {
                BaseSet(key, value);
            }
        }

        #endregion
    }
}
