/*
 * A name-keyed store of ReportOutputGenerator objects built on NameObjectCollectionBase. Each
 * keyed member upper-cases the key with the invariant culture first, so "pdf" and "PDF" reach the
 * same entry. Each member except the constructors takes the static Locker, with a reader lock for
 * lookups and a writer lock for changes. The timeout is int.MaxValue milliseconds. Because the
 * lock is static, it is shared by every instance of the collection.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Web;
using System.Globalization;
using System.Threading;

namespace Teltera.AdHoc {
    [Serializable]
    public class ReportOutputGeneratorCollection : NameObjectCollectionBase {

        /// <summary>
        /// Shared by all instances, so a write to one collection also blocks readers of any other
        /// instance.
        /// </summary>
        public static ReaderWriterLock Locker = new ReaderWriterLock();

        public ReportOutputGeneratorCollection() : base() { }

        protected ReportOutputGeneratorCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public ReportOutputGenerator this[string key] {
            get {
                Locker.AcquireReaderLock(int.MaxValue);
                // BaseGet returns null when no entry has this key.
                ReportOutputGenerator toReturn = (ReportOutputGenerator)BaseGet(key.ToUpper(CultureInfo.InvariantCulture));
                Locker.ReleaseReaderLock();
                return toReturn;
            }
            set {
                Locker.AcquireWriterLock(int.MaxValue);
                // BaseSet replaces the first entry with this key, or adds a new one when none
                // exists.
                BaseSet(key.ToUpper(CultureInfo.InvariantCulture), value);
                Locker.ReleaseWriterLock();
            }
        }

        public string[] AllKeys {
            get {
                Locker.AcquireReaderLock(int.MaxValue);
                string[] toReturn = BaseGetAllKeys();
                Locker.ReleaseReaderLock();
                return toReturn;
            }
        }

        /// <summary>
        /// The values come back as an object[] and are exposed through the Array type.
        /// </summary>
        public Array AllValues {
            get {
                Locker.AcquireReaderLock(int.MaxValue);
                object[] toReturn = BaseGetAllValues();
                Locker.ReleaseReaderLock();
                return toReturn;
            }
        }

        public bool HasKeys {
            get {
                Locker.AcquireReaderLock(int.MaxValue);
                bool toReturn = BaseHasKeys();
                Locker.ReleaseReaderLock();
                return toReturn;
            }
        }

        public void Add(string key, ReportOutputGenerator value) {
            Locker.AcquireWriterLock(int.MaxValue);
            // BaseAdd does not check for an existing key, so a second Add with "Pdf" after "PDF"
            // stores a duplicate; the indexer then returns the first one.
            BaseAdd(key.ToUpper(CultureInfo.InvariantCulture), value);
            Locker.ReleaseWriterLock();
        }

        public void Remove(string key) {
            Locker.AcquireWriterLock(int.MaxValue);
            // BaseRemove deletes every entry stored under the upper-cased key.
            BaseRemove(key.ToUpper(CultureInfo.InvariantCulture));
            Locker.ReleaseWriterLock();
        }

        public void Remove(int index) {
            Locker.AcquireWriterLock(int.MaxValue);
            try {
                BaseRemoveAt(index);
            } finally {
                Locker.ReleaseWriterLock();
            }
        }

        public void Clear() {
            Locker.AcquireWriterLock(int.MaxValue);
            BaseClear();
            Locker.ReleaseWriterLock();
        }

        public void Change(string key, ReportOutputGenerator value, bool createIfNotExists) {
            string upperCaseKey = key.ToUpper(CultureInfo.InvariantCulture);

            Locker.AcquireWriterLock(int.MaxValue);
            try {
                // An existing key is always replaced; a missing key is added only when
                // createIfNotExists is true. For example, Change("csv", g, false) with no "CSV"
                // entry leaves the collection unchanged.
                if (BaseGetAllKeys().Cast<string>().Contains(upperCaseKey) || createIfNotExists) {
                    BaseSet(upperCaseKey, value);
                }
            } finally {
                Locker.ReleaseWriterLock();
            }
        }
    }
}
