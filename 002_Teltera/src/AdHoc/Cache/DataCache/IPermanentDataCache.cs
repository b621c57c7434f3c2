/*
 * A string-keyed cache of byte arrays that can get, set and remove single entries, invalidate
 * everything and list its keys.
 */
namespace AdHoc.Cache.DataCache {
	public interface IPermanentDataCache {
		byte[] Get(string key);
		void Set(string key, byte[] value);
		void Remove(string key);
		void Invalidate();
		string[] AllKeys();
	}
}
