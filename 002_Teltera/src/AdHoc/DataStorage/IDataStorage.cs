/*
 * A string-keyed object store that also reports whether its provider is available and which
 * instance it is. Entries can be read either through Get and Set or through the indexer.
 */
namespace AdHoc.DataStorage {
	public interface IDataStorage {
        bool ProviderAvailable { get; }
        string ProviderInstanceID { get; }

        object Get(string key);
        void Set(string key, object value);
        void Remove(string key);
        bool Contains(string key);
        void Clear();
        string[] AllKeys { get; }
        object this[string key] { get; set; }
	}
}
