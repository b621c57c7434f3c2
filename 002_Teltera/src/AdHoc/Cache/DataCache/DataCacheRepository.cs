/*
 * Creates the two permanent caches in the constructor: a rendered-results cache and a schema cache
 * stored as files. A small helper wraps a byte array in a stream.
 */
using System.IO;

namespace AdHoc.Cache.DataCache
{
    public class DataCacheRepository
    {
        public IPermanentDataCache RenderedResultsCache { get; set; }
        public IPermanentDataCache DatabaseSchemaCache { get; set; }

        public DataCacheRepository()
        {
            Initialize();
        }

        private void Initialize()
        {
            RenderedResultsCache = new RenderResultCache();
            DatabaseSchemaCache = new PersistentSchemaCacheStorage();
        }
    }

    internal static class DataCacheHelpers
    {
        public static MemoryStream GetNullableMemoryStream(byte[] data)
        {
            // A null array gives a null stream, not an empty one, so a missing cache entry stays
            // distinguishable from an empty one.
            return data == null ? null : new MemoryStream(data);
        }
    }
}
