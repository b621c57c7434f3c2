/*
 * Lists the properties that a query item can use, drawn from cached item type metadata, allowed
 * extended properties, two synthetic reference properties and any outer properties passed in. Each
 * property gets a reference id made by hashing the query item's reference id and a property key,
 * so the same item and property always give the same reference id. The synthetic properties get a
 * new id on every call, but their reference ids stay the same across calls.
 */
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;


namespace Aras.QueryBuilder
{
	internal sealed class PropertyInfoPropertiesProvider : IPropertiesProvider
    {
        private readonly ICacheProperties _cacheProperties;
        private readonly IGuidModule _guid;
        private readonly IErrorLookup _errorLookup;
        private readonly IXProperties _xProperties;
        private readonly IEnumerable<QueryItemPropertyModel> _outerProperties;

        public PropertyInfoPropertiesProvider(ICacheProperties cacheProperties, IGuidModule guid, IErrorLookup errorLookup, IXProperties xProperties) : this(cacheProperties, guid, errorLookup, xProperties, null)
        {
        }

        public PropertyInfoPropertiesProvider(ICacheProperties cacheProperties, IGuidModule guid, IErrorLookup errorLookup, IXProperties xProperties, IEnumerable<QueryItemPropertyModel> outerProperties)
        {
            _cacheProperties = cacheProperties;
            _guid = guid;
            _errorLookup = errorLookup;
            _xProperties = xProperties;
            // A null list is replaced by an empty array so Concat in GetAvailableProperties needs
            // no null check.
            _outerProperties = outerProperties ?? new QueryItemPropertyModel[0];
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public IReadOnlyCollection<QueryItemPropertyModel> GetAvailableProperties(QueryItemModel queryItemModel)
        {
            var itemTypeId = queryItemModel.ItemTypeId;
            // Missing cache data for the item type causes an InvalidOperationException, not an
            // empty list.
            var cachedProperties = _cacheProperties.GetPropertiesListFromCache(itemTypeId);
            if (cachedProperties == null)
                throw new InvalidOperationException("Properties metadata is unavailable");
            // Translation properties are left out of the list.
            var properties = cachedProperties.Where(p => !p.IsTranslation);

            // The order is: cached properties, extended properties, the ref id and path
            // properties, then outer properties. The list is built on each call and no duplicates
            // are removed.
            return properties
                .Select(p => CreateQueryItemAvailableProperty(p, queryItemModel))
                .Concat(_xProperties.GetAllowedXProperties(itemTypeId, true).Select(p => CreateQueryItemAvailableProperty(p, queryItemModel)))
                .Concat(new List<QueryItemPropertyModel> { CreateQueryReferenceRefIdProperty(queryItemModel), CreateQueryReferencePathProperty(queryItemModel) })
                .Concat(_outerProperties)
                .ToList();
        }

        private static QueryItemPropertyModel CreateQueryItemAvailableProperty(PropertyInfo property, QueryItemModel queryItemModel)
        {
            // The hash key is the property name for system properties and the two synthetic names,
            // and the property id for all other properties.
            var propertyName = Aras.Server.Core.Constants.SystemProperties.IsMatch(property.Name) || property.Name == "QB_query_reference_ref_id" || property.Name == "QB_query_reference_path" ? property.Name : property.Id;
            var propertyRefId = CalculatePropertyRefId(queryItemModel.RefId, propertyName);

            // A null label falls back to the property name.
            var innerPropertyModel = new QueryItemPropertyModel(property.Id, property.Name, property.Label ?? property.Name, DataTypesConverter.InnDataTypesToString(property.DataType), propertyRefId, queryItemModel.RefId);

            return innerPropertyModel;
        }

        private QueryItemPropertyModel CreateQueryReferenceRefIdProperty(QueryItemModel queryItemModel)
        {
            // The label comes from the error lookup resource, and the data type is always string.
            var queryReferenceRefIdPropertyModel = new QueryItemPropertyModel(_guid.NewId(), "QB_query_reference_ref_id", _errorLookup.Lookup("qry_QueryReferenceRefIdPropertyLabel"), DataTypesConverter.InnDataTypesToString(Aras.Server.Core.InnovatorDataType.String), CalculatePropertyRefId(queryItemModel.RefId, "QB_query_reference_ref_id"), queryItemModel.RefId);

            return queryReferenceRefIdPropertyModel;
        }

        private QueryItemPropertyModel CreateQueryReferencePathProperty(QueryItemModel queryItemModel)
        {
            var queryReferencePathPropertyModel = new QueryItemPropertyModel(_guid.NewId(), "QB_query_reference_path", _errorLookup.Lookup("qry_QueryReferencePathPropertyLabel"), DataTypesConverter.InnDataTypesToString(Aras.Server.Core.InnovatorDataType.String), CalculatePropertyRefId(queryItemModel.RefId, "QB_query_reference_path"), queryItemModel.RefId);

            return queryReferencePathPropertyModel;
        }

        /// <summary>
        /// Each part is hashed on its own with XxHash64 over its UTF-8 bytes. BitConverter.ToString
        /// gives 8 hyphen-joined hex pairs per hash, such as "1A-2B-…", and once the hyphens are
        /// removed the result is 32 uppercase hex characters: 16 for the item part followed by 16
        /// for the property part.
        /// </summary>
        private static string CalculatePropertyRefId(string itemPart, string propertyPart)
        {
            var hashAlgorithm = new Aras.Cryptography.XxHash64AlgorithmBuilder().Build();

            itemPart = BitConverter.ToString(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(itemPart)));
            propertyPart = BitConverter.ToString(hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(propertyPart)));
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}", itemPart, propertyPart).Replace("-", string.Empty);
        }

    }
}
