/*
 * Layers count properties over a base property cache. Add registers CountProperty objects, and
 * each lookup checks them first, case-insensitively, before delegating to the wrapped
 * ICacheProperties. Count properties match on id or name alone, so they are returned for any
 * sourceId or item type, and for any language in the three-argument overload. The full list for a
 * source is the base list unioned with every count property.
 */
namespace Aras.QueryBuilder.GetItemProxy
{
    using System.Collections.Generic;
    using System.Linq;

    using Server.Core;

    internal class CacheProperties : ICacheProperties
    {
        private readonly ICacheProperties _baseCacheProperties;
        /// <summary>
        /// Kept in insertion order, so FirstOrDefault makes the earliest of two same-named count
        /// properties win.
        /// </summary>
        private readonly List<CountProperty> _countProperties;

        internal CacheProperties(ICacheProperties baseCacheProperties)
        {
            this._baseCacheProperties = baseCacheProperties;
            this._countProperties = new List<CountProperty>();
        }

        internal void Add(CountProperty countProperty)
        {
            this._countProperties.Add(countProperty);
        }

        internal int CountPropertiesCount
        {
            get { return this._countProperties.Count; }
        }

        /// <summary>
        /// Union keeps an entry found in both lists only once, and each call builds a new list.
        /// </summary>
        public PropertiesList GetPropertiesListFromCache(string sourceId)
        {
            return new PropertiesList(
                this._baseCacheProperties.GetPropertiesListFromCache(sourceId).Union(this._countProperties).ToList());
        }

        public PropertyInfo GetPropertyInfoByIdFromCache(string sourceId, string propId)
        {
            var property = this._countProperties.FirstOrDefault(prop =>
                string.Equals(prop.Id, propId, System.StringComparison.OrdinalIgnoreCase));

            if (property != null)
            {
                return property;
            }

            return this
                ._baseCacheProperties
                .GetPropertyInfoByIdFromCache(sourceId, propId);
        }

        public PropertyInfo GetPropertyInfoFromCache(string sourceId, string propName)
        {
            var property = this._countProperties.FirstOrDefault(prop =>
                string.Equals(prop.Name, propName, System.StringComparison.OrdinalIgnoreCase));

            if (property != null)
            {
                return property;
            }

            return this
                ._baseCacheProperties
                .GetPropertyInfoFromCache(sourceId, propName);
        }

        public PropertyInfo GetPropertyInfoFromCache(string itemTypeId, string propertyName, string languageCode)
        {
            var property = this._countProperties.FirstOrDefault(prop =>
                string.Equals(prop.Name, propertyName, System.StringComparison.OrdinalIgnoreCase));

            if (property != null)
            {
                return property;
            }

            return this
                ._baseCacheProperties
                .GetPropertyInfoFromCache(itemTypeId, propertyName, languageCode);
        }

        /// <summary>
        /// Only the base cache is initialized; count properties added so far stay registered.
        /// </summary>
        public void Initialize()
        {
            this._baseCacheProperties.Initialize();
        }
    }
}
