// Stand-in for the PLM server core: the members the query-builder server methods (parts 014, 015) call
// on it. Item type and property metadata come from the store's item types (ICacheItemType,
// ICacheProperties); a property's SQL comes from its PropertyInfoSqlQueryBuilder, which a part may
// override; the get engine's conditions go through a TwoSidePropertyNodeParser, which a part may
// extend to reach the table of a joined item type. Cache entries live as long as the call context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml;

// Part 014 overrides the internal virtual members of PropertyInfo and PropertyInfoSqlQueryBuilder.
[assembly: InternalsVisibleTo("Aras.QueryBuilder")]
[assembly: InternalsVisibleTo("QueryBuilder.Tests")]

namespace Aras.Server.Core
{
	public enum CriteriaType
	{
		ById,
		ItemTypeId,
		ItemTypeName
	}

	public enum ImplementationType
	{
		Table,
		Federated,
		Polymorphic
	}

	public enum CacheSegmentType
	{
		Release,
		OweSharedMemory
	}

	public interface ICacheItemType
	{
		ItemTypeInfo GetItemTypeFromCache(CriteriaType criteriaType, string criteria);
		string GetItemTypeIdFromCache(string itemTypeName);
	}

	public interface ICacheProperties
	{
		PropertiesList GetPropertiesListFromCache(string sourceId);
		PropertyInfo GetPropertyInfoByIdFromCache(string sourceId, string propId);
		PropertyInfo GetPropertyInfoFromCache(string sourceId, string propName);
		PropertyInfo GetPropertyInfoFromCache(string itemTypeId, string propertyName, string languageCode);
		void Initialize();
	}

	public interface IXProperties
	{
		ICollection<PropertyInfo> GetAllowedXProperties(string itemTypeId, bool includeInactive);
	}

	public interface IPermissions
	{
		string GetSecuredFunctionClauseForItemType(string permissionName, ItemTypeInfo itemType, QueryDataInfo queryDataInfo);
	}

	public interface II18NHelper
	{
	}

	public interface ILogger
	{
		bool IsEnabled { get; }
		void debuglog(string category, string message);
	}

	public interface IBaseCache
	{
		event EventHandler<DependenciesInitializedEventArgs> DependenciesInitialized;
		T CacheDriver<T>(ArrayList key, Func<ArrayList, T> factory);
	}

	public partial interface ICallContextInternal
	{
		IBaseCache BaseCache { get; }
		ICacheItemType CacheItemType { get; }
		ICacheProperties CacheProperties { get; }
		II18NHelper I18NHelper { get; }
		ILogger Logger { get; }
		IPermissions Permissions { get; }
		IXProperties XProperties { get; }
	}

	public partial class CallContextInternal
	{
		private ContextCache _baseCache;

		public IBaseCache BaseCache
		{
			get { return _baseCache ?? (_baseCache = new ContextCache()); }
		}

		public ICacheItemType CacheItemType
		{
			get { return new StoreMetadata(Store); }
		}

		public ICacheProperties CacheProperties
		{
			get { return new StoreMetadata(Store); }
		}

		public II18NHelper I18NHelper
		{
			get { return null; }
		}

		public ILogger Logger
		{
			get { return NullLogger.Instance; }
		}

		public IPermissions Permissions
		{
			get { return new StoreMetadata(Store); }
		}

		public IXProperties XProperties
		{
			get { return new StoreMetadata(Store); }
		}
	}

	/// <summary>Metadata of the store's item types. The administrator's view: every table is readable, there are no extended properties.</summary>
	internal sealed class StoreMetadata : ICacheItemType, ICacheProperties, IXProperties, IPermissions
	{
		private readonly InnovatorStore _store;

		internal StoreMetadata(InnovatorStore store)
		{
			_store = store;
		}

		public ItemTypeInfo GetItemTypeFromCache(CriteriaType criteriaType, string criteria)
		{
			return criteriaType == CriteriaType.ItemTypeName ? _store.GetItemType(criteria) : GetItemTypeById(criteria);
		}

		public string GetItemTypeIdFromCache(string itemTypeName)
		{
			return _store.GetItemType(itemTypeName)?.Id;
		}

		private ItemTypeInfo GetItemTypeById(string id)
		{
			return _store.ItemTypes.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
		}

		public PropertiesList GetPropertiesListFromCache(string sourceId)
		{
			return GetItemTypeById(sourceId)?.Properties;
		}

		public PropertyInfo GetPropertyInfoByIdFromCache(string sourceId, string propId)
		{
			return GetItemTypeById(sourceId)?.Properties.FirstOrDefault(p => string.Equals(p.Id, propId, StringComparison.OrdinalIgnoreCase));
		}

		public PropertyInfo GetPropertyInfoFromCache(string sourceId, string propName)
		{
			return GetItemTypeById(sourceId)?.GetProperty(propName);
		}

		public PropertyInfo GetPropertyInfoFromCache(string itemTypeId, string propertyName, string languageCode)
		{
			return GetPropertyInfoFromCache(itemTypeId, propertyName);
		}

		public void Initialize()
		{
		}

		public ICollection<PropertyInfo> GetAllowedXProperties(string itemTypeId, bool includeInactive)
		{
			return new List<PropertyInfo>();
		}

		public string GetSecuredFunctionClauseForItemType(string permissionName, ItemTypeInfo itemType, QueryDataInfo queryDataInfo)
		{
			return _store.GetTableName(itemType.InstanceData);
		}
	}

	/// <summary>Values made once per call context, by key.</summary>
	internal sealed class ContextCache : IBaseCache
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

		public event EventHandler<DependenciesInitializedEventArgs> DependenciesInitialized;

		public T CacheDriver<T>(ArrayList key, Func<ArrayList, T> factory)
		{
			var name = string.Join("\u0001", key.Cast<object>().Select(k => Convert.ToString(k, CultureInfo.InvariantCulture)));
			object value;
			if (!_values.TryGetValue(name, out value))
			{
				DependenciesInitialized?.Invoke(this, new DependenciesInitializedEventArgs());
				value = factory(key);
				_values[name] = value;
			}
			return (T)value;
		}
	}

	public class DependenciesInitializedEventArgs : EventArgs
	{
		public CacheDependencies Dependencies { get; } = new CacheDependencies();
	}

	/// <summary>The item types a cached type depends on; entries here end with their call context anyway.</summary>
	public class CacheDependencies
	{
		public CacheDependency Register<T>()
		{
			return new CacheDependency();
		}
	}

	public class CacheDependency
	{
		public CacheDependency Depends(CacheItemTypeRegion region)
		{
			return this;
		}

		public CacheDependency SegmentType(CacheSegmentType segmentType)
		{
			return this;
		}
	}

	public class CacheItemTypeRegion
	{
		public List<string> ItemTypes { get; set; }
		public string RegionId { get; set; }
	}

	internal sealed class NullLogger : ILogger
	{
		internal static readonly NullLogger Instance = new NullLogger();

		public bool IsEnabled
		{
			get { return false; }
		}

		public void debuglog(string category, string message)
		{
		}
	}

	public static class ItemXmlExtensions
	{
		/// <summary>The text of the item's property element of that name; null when it has none.</summary>
		public static string GetNodeElement(this XmlElement item, string name)
		{
			foreach (XmlNode node in item.ChildNodes)
				if (node is XmlElement && node.LocalName == name)
					return node.InnerText;
			return null;
		}
	}

	public static class XProperties
	{
		/// <summary>Extended properties are named with the xp- prefix.</summary>
		public static bool IsXPropertyName(string name)
		{
			return name != null && name.StartsWith("xp-", StringComparison.OrdinalIgnoreCase);
		}
	}

	public static class Constants
	{
		public static readonly Regex SystemProperties = new Regex(
			"^(" + string.Join("|", InnovatorStore.SystemProperties.Concat(InnovatorStore.RelationshipProperties)) + ")$",
			RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
	}

	public static class DataTypesConverter
	{
		public static string InnDataTypesToString(InnovatorDataType dataType)
		{
			return dataType.ToString().ToLowerInvariant();
		}
	}

	public partial class ItemTypeInfo
	{
		public ImplementationType ImplementationType
		{
			get { return ImplementationType.Table; }
		}

		/// <summary>Ids of the item types a polymorphic type stands for: none, the store has no polymorphic types.</summary>
		public ICollection<string> MorphaeRelatedIds { get; } = new List<string>();

		public PropertyInfo GetProperty(ICacheProperties cacheProperties, string name)
		{
			return cacheProperties.GetPropertyInfoFromCache(Id, name);
		}
	}

	public partial class PropertyInfo
	{
		internal virtual PropertyInfoSqlQueryBuilder GetSqlQueryBuilderInstance()
		{
			return new PropertyInfoSqlQueryBuilder(this);
		}
	}

	public class IntegerPropertyInfo : PropertyInfo
	{
		/// <summary>The metadata of an integer property; of the values of a property item only the name is kept here.</summary>
		public IntegerPropertyInfo(object a1, object a2, object a3, object a4, object a5, object a6, object a7, object a8, object a9, object a10,
			InnovatorDataType dataType, object a12, object a13, object a14, object a15, object a16, object a17, object a18,
			bool b19, bool b20, bool b21, bool b22, bool b23, bool b24, bool b25, bool b26, bool b27,
			object a28, object a29, object a30, object a31, object a32, object a33, object a34, object a35, object a36, object a37, object a38,
			string name, bool b40, object a41, object a42, object a43, object a44, object a45, object a46, bool b47, bool b48,
			object a49, object a50, object a51, object a52, object a53, object a54, object a55, object a56, bool b57, object a58)
			: base(null, name, name, "integer", null)
		{
		}

		internal override PropertyInfoSqlQueryBuilder GetSqlQueryBuilderInstance()
		{
			return new IntegerPropertyInfoSqlQueryBuilder(this);
		}
	}

	public class SelectedColumnInfo
	{
		public SelectedColumnInfo(PropertyInfo property)
		{
			Property = property;
		}

		public PropertyInfo Property { get; }
	}

	/// <summary>The SQL of one property: its column expression, and the column it adds to a select.</summary>
	public class PropertyInfoSqlQueryBuilder
	{
		protected readonly PropertyInfo Property;

		public PropertyInfoSqlQueryBuilder(PropertyInfo property)
		{
			Property = property;
		}

		/// <summary>Adds the property, read from the table tableAlias, to the columns the query selects, as propertyAlias.</summary>
		public void PopulateQueryDataInfo(string tableAlias, string propertyAlias, QueryDataInfo queryDataInfo, bool ignorePermissions, SelectedColumnInfo selectedColumnInfo,
			ICacheItemType cacheItemType, ICacheProperties cacheProperties, IDatabase database, string languageCode, IPermissions permissions)
		{
			var column = GetPropertyName(database.InnDatabase, tableAlias, null, languageCode, queryDataInfo.DbCommandParameters);
			queryDataInfo.SelectColumns.Add(column + " AS [" + propertyAlias + "]");
		}

		internal virtual string GetPropertyName(IInnovatorDatabase innovatorDatabase, string tableName, string condition, string languageCode, InnovatorDBCommandParameterCollection dbCmdParams)
		{
			return tableName + ".[" + Property.ColumnName + "]";
		}
	}

	public class IntegerPropertyInfoSqlQueryBuilder : PropertyInfoSqlQueryBuilder
	{
		public IntegerPropertyInfoSqlQueryBuilder(IntegerPropertyInfo property) : base(property)
		{
		}
	}

	public partial class QueryDataInfo
	{
		/// <summary>Tables joined to the query by alias, with their item types (the foreign key tables).</summary>
		public List<KeyValuePair<string, ItemTypeInfo>> ItemTypeByFkTableAlias { get; } = new List<KeyValuePair<string, ItemTypeInfo>>();

		public ICollection<KeyValuePair<string, ItemTypeInfo>> FkTables
		{
			get { return ItemTypeByFkTableAlias; }
		}

		public void AppendFkTable(string tableName, string alias, ItemTypeInfo itemType)
		{
			ItemTypeByFkTableAlias.Add(new KeyValuePair<string, ItemTypeInfo>(alias, itemType));
		}

		/// <summary>Columns selected beside the item's own ones (SQL expressions with their aliases).</summary>
		public List<string> SelectColumns { get; } = new List<string>();

		/// <summary>With fetch/offset, the column the rows are counted in groups of (each value its own page).</summary>
		public string FetchPartitionProperty { get; set; }
	}

	public partial class GetItemInternal
	{
		private ICacheProperties _cacheProperties;

		private ICacheProperties PropertiesCache
		{
			get { return _cacheProperties ?? (_cacheProperties = new StoreMetadata(_store)); }
		}

		/// <summary>A get engine like this one, with no handlers, that finds properties through cacheProperties.</summary>
		public GetItemInternal ShallowCopy(ICacheProperties cacheProperties)
		{
			var copy = (GetItemInternal)MemberwiseClone();
			copy.QueryBuilt = null;
			copy.QueryExecuted = null;
			copy._cacheProperties = cacheProperties;
			return copy;
		}

		/// <summary>The SQL of the property conditions below node, joined by joiner; the parser finds each node's table and property.</summary>
		public string GetCondition(XmlElement node, string joiner, QueryDataInfo queryDataInfo, bool ignorePermissions, TwoSidePropertyNodeParser parser)
		{
			var conditions = new List<string>();
			if (node != null)
				AddPropertyConditions(node, queryDataInfo, conditions, parser);
			return string.Join(joiner, conditions);
		}

		private ItemTypeInfo GetItemTypeById(string id)
		{
			return string.IsNullOrEmpty(id) ? null : new StoreMetadata(_store).GetItemTypeFromCache(CriteriaType.ById, id);
		}

		private TwoSidePropertyNodeParser NewParser(ItemTypeInfo itemType, string alias)
		{
			return new TwoSidePropertyNodeParser(_store, itemType, PropertiesCache, null, null)
			{
				TableReference = alias == itemType.InstanceData ? _store.GetTableName(alias) : "[" + alias + "]"
			};
		}

		public class PropertyReference
		{
			public string TableReference { get; set; }
			public PropertyInfo PropertyInfo { get; set; }
		}

		/// <summary>Finds the table and property a condition node names, and the property its propertyReference attribute names.</summary>
		public class TwoSidePropertyNodeParser
		{
			private readonly ItemTypeInfo _itemType;
			private readonly ICacheProperties _cacheProperties;
			private readonly ICollection<PropertyInfo> _xProperties;

			public TwoSidePropertyNodeParser(IInnovatorDatabase innovatorDatabase, ItemTypeInfo itemTypeInfo, ICacheProperties cacheProperties, II18NHelper i18NHelper, ICollection<PropertyInfo> xProperties)
			{
				_itemType = itemTypeInfo;
				_cacheProperties = cacheProperties;
				_xProperties = xProperties ?? new List<PropertyInfo>();
				TableReference = innovatorDatabase.GetTableName(itemTypeInfo.InstanceData);
			}

			/// <summary>The table (or alias) the item type's columns are read from.</summary>
			internal string TableReference { get; set; }

			public virtual PropertyReference GetPropertyReference(XmlElement node)
			{
				if (node == null)
					return null;
				return new PropertyReference { TableReference = TableReference, PropertyInfo = GetPropertyInfo(_itemType.Id, GetNodeName(node)) };
			}

			public virtual PropertyReference GetValuePropertyReference(XmlElement node)
			{
				if (node == null || !node.HasAttribute("propertyReference"))
					return null;
				return new PropertyReference { TableReference = TableReference, PropertyInfo = GetPropertyInfo(_itemType.Id, node.GetAttribute("propertyReference")) };
			}

			protected virtual PropertyInfo GetPropertyInfo(string itemTypeId, string propertyName)
			{
				if (XProperties.IsXPropertyName(propertyName))
					return _xProperties.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
				return _cacheProperties.GetPropertyInfoFromCache(itemTypeId, propertyName);
			}

			public string GetNodeName(XmlElement node)
			{
				return node.LocalName;
			}
		}
	}
}

namespace Aras.IOME
{
	public interface ICacheable
	{
		string[] GetGuidsItemDependsOn();
	}
}

namespace Aras.Server.Security
{
	using System.Collections.Generic;

	/// <summary>An identity a request can be granted for a while.</summary>
	public class Identity
	{
		private Identity(string id)
		{
			Id = id;
		}

		public string Id { get; }

		public static Identity GetById(string id)
		{
			return new Identity(id);
		}
	}

	public static class SysIdentities
	{
		public const string SuperUser = "5E2B7C9A0D4F4E61B8A3C7D2E9F10A01";
		public const string Administrators = "5E2B7C9A0D4F4E61B8A3C7D2E9F10A02";
	}

	/// <summary>Identities granted to the running request (its thread) on top of the user's own.</summary>
	public static class Permissions
	{
		[ThreadStatic]
		private static HashSet<string> _granted;

		private static HashSet<string> Granted
		{
			get { return _granted ?? (_granted = new HashSet<string>(StringComparer.OrdinalIgnoreCase)); }
		}

		/// <summary>Grants the identity; false when it was granted already.</summary>
		public static bool GrantIdentity(Identity identity)
		{
			return Granted.Add(identity.Id);
		}

		public static bool RevokeIdentity(Identity identity)
		{
			return Granted.Remove(identity.Id);
		}
	}
}
