// Stand-in for the PLM server core: item type and property metadata, read from the store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core
{
	public enum InnovatorDataType
	{
		String,
		Char,
		Text,
		Integer,
		Float,
		Decimal,
		Boolean,
		Date,
		Item,
		List
	}

	public partial class PropertyInfo
	{
		protected string _name;

		public PropertyInfo(string id, string name, string label, string dataType, string dataSource)
		{
			Id = id;
			_name = name;
			Label = label;
			DataTypeName = dataType ?? "string";
			DataSource = dataSource;
		}

		public string Id { get; }

		public string Name
		{
			get { return _name; }
		}

		public string Label { get; }

		/// <summary>The property's data type as the metadata writes it (string, integer, item, ...).</summary>
		public string DataTypeName { get; }

		public InnovatorDataType DataType
		{
			get
			{
				InnovatorDataType type;
				return Enum.TryParse(DataTypeName, true, out type) ? type : InnovatorDataType.String;
			}
		}

		/// <summary>For an item property, the name of the item type it points at.</summary>
		public string DataSource { get; }

		public bool IsTranslation
		{
			get { return false; }
		}

		public string ColumnName
		{
			get { return _name; }
		}
	}

	public class PropertiesList : IEnumerable<PropertyInfo>
	{
		private readonly List<PropertyInfo> _properties;

		public PropertiesList(List<PropertyInfo> properties)
		{
			_properties = properties;
		}

		public PropertyInfo this[string name]
		{
			get { return _properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public IEnumerator<PropertyInfo> GetEnumerator()
		{
			return _properties.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public partial class ItemTypeInfo
	{
		public ItemTypeInfo(string id, string name, bool isRelationship, string sourceName, PropertiesList properties)
		{
			Id = id;
			Name = name;
			IsRelationship = isRelationship;
			SourceName = sourceName;
			Properties = properties;
		}

		public string Id { get; }
		public string Name { get; }
		public bool IsRelationship { get; }
		public string SourceName { get; }
		public PropertiesList Properties { get; }

		/// <summary>The item type's table: its name in capitals, blanks as underscores.</summary>
		public string InstanceData
		{
			get { return Name.ToUpperInvariant().Replace(' ', '_'); }
		}

		public PropertyInfo GetProperty(string name)
		{
			return Properties[name];
		}
	}
}
