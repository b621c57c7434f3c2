// Stand-in for the PLM server core: the item store, one SQLite database per configured database,
// created and seeded from the plain data file named in the server config at first use.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Mono.Data.Sqlite;

namespace Aras.Server.Core
{
	public interface IDatabase
	{
		IInnovatorDatabase InnDatabase { get; }
	}

	public interface IInnovatorDatabase
	{
		InnovatorDataSet ExecuteSelectCommand(string sql, InnovatorDBCommandParameterCollection parameters);
		int ExecuteSQL(string sql, InnovatorDBCommandParameterCollection parameters);
		string GetTableName(string instanceData);
	}

	public class InnovatorDBCommandParameter
	{
		public InnovatorDBCommandParameter(string name, InnovatorDataType dataType, object value)
		{
			Name = name;
			DataType = dataType;
			Value = value;
		}

		public string Name { get; set; }
		public InnovatorDataType DataType { get; set; }
		public object Value { get; set; }
	}

	public class InnovatorDBCommandParameterCollection
	{
		private readonly List<InnovatorDBCommandParameter> _parameters = new List<InnovatorDBCommandParameter>();

		public InnovatorDBCommandParameter Add(string name, InnovatorDataType dataType, object value)
		{
			var parameter = new InnovatorDBCommandParameter(name, dataType, value);
			_parameters.Add(parameter);
			return parameter;
		}

		public void Add(InnovatorDBCommandParameter parameter)
		{
			_parameters.Add(parameter);
		}

		public int Count
		{
			get { return _parameters.Count; }
		}

		public InnovatorDBCommandParameter this[int index]
		{
			get { return _parameters[index]; }
		}

		public InnovatorDBCommandParameter this[string name]
		{
			get { return _parameters.FirstOrDefault(p => p.Name == name); }
		}

		/// <summary>A name not yet taken, for a new parameter.</summary>
		public string NextName()
		{
			return "@p" + _parameters.Count;
		}

		internal IEnumerable<InnovatorDBCommandParameter> All
		{
			get { return _parameters; }
		}
	}

	/// <summary>Rows of a select, read with a cursor.</summary>
	public partial class InnovatorDataSet
	{
		private readonly DataTable _table;
		private int _row;

		public InnovatorDataSet(DataTable table)
		{
			_table = table;
		}

		public object this[string column]
		{
			get { return _table.Columns.Contains(column) ? _table.Rows[_row][column] : DBNull.Value; }
		}

		public bool Eof
		{
			get { return _row >= _table.Rows.Count; }
		}

		public void MoveNext()
		{
			_row++;
		}

		public void MoveFirst()
		{
			_row = 0;
		}

		public int RowsNumber
		{
			get { return _table.Rows.Count; }
		}

		public DataTable Table
		{
			get { return _table; }
		}
	}

	internal sealed class InnovatorStore : IDatabase, IInnovatorDatabase
	{
		internal static readonly string[] SystemProperties = { "id", "config_id", "keyed_name", "created_on", "created_by_id", "modified_on", "modified_by_id" };
		internal static readonly string[] RelationshipProperties = { "source_id", "related_id", "sort_order" };

		private static readonly Dictionary<string, InnovatorStore> Stores = new Dictionary<string, InnovatorStore>(StringComparer.OrdinalIgnoreCase);
		private readonly SqliteConnection _connection;
		private readonly Dictionary<string, ItemTypeInfo> _itemTypes = new Dictionary<string, ItemTypeInfo>(StringComparer.OrdinalIgnoreCase);

		public string Name { get; }

		/// <summary>The store of a configured database, made and seeded on first use; null for an unknown name.</summary>
		internal static InnovatorStore Get(string databaseName)
		{
			var database = InnovatorServerConfig.GetServerConfig().GetDatabase(databaseName ?? "");
			if (database == null)
				return null;
			lock (Stores)
			{
				InnovatorStore store;
				if (!Stores.TryGetValue(database.Id, out store))
				{
					store = new InnovatorStore(database);
					Stores[database.Id] = store;
				}
				return store;
			}
		}

		private InnovatorStore(InnovatorServerConfig.DatabaseEntry database)
		{
			Name = database.Id;
			var file = database.File;
			if (File.Exists(file))
				File.Delete(file);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			_connection = new SqliteConnection("Data Source=:memory:");
			_connection.Open();
			var attach = new InnovatorDBCommandParameterCollection();
			attach.Add("@file", InnovatorDataType.String, file);
			ExecuteSQL("ATTACH DATABASE @file AS [innovator]", attach);
			ExecuteSQL("CREATE TABLE [innovator].[FILE_DOWNLOAD_TOKEN] ([token] TEXT PRIMARY KEY, [file_id] TEXT, [user_id] TEXT, [expires_on] TEXT)", null);
			ExecuteSQL("CREATE TABLE [innovator].[USER_TOKEN] ([token] TEXT PRIMARY KEY, [user_id] TEXT, [expires_on] TEXT)", null);
			Seed(database.Seed);
		}

		public IInnovatorDatabase InnDatabase
		{
			get { return this; }
		}

		public string GetTableName(string instanceData)
		{
			// Square-bracketed names are accepted here as they are in T-SQL, but [innovator] is
			// the alias under which the constructor attaches the database file, not a schema
			// inside one database.
			return "[innovator].[" + instanceData + "]";
		}

		internal ItemTypeInfo GetItemType(string name)
		{
			ItemTypeInfo itemType;
			return name != null && _itemTypes.TryGetValue(name, out itemType) ? itemType : null;
		}

		internal IEnumerable<ItemTypeInfo> ItemTypes
		{
			get { return _itemTypes.Values; }
		}

		private SqliteCommand CreateCommand(string sql, InnovatorDBCommandParameterCollection parameters)
		{
			var command = _connection.CreateCommand();
			command.CommandText = sql;
			if (parameters != null)
			{
				foreach (var p in parameters.All)
					command.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
			}
			return command;
		}

		public InnovatorDataSet ExecuteSelectCommand(string sql, InnovatorDBCommandParameterCollection parameters)
		{
			lock (_connection)
			{
				using (var command = CreateCommand(sql, parameters))
				using (var reader = command.ExecuteReader())
				{
					// A join can return an item once per row it joins (the same id twice): no key constraints.
					var table = new DataTable();
					new DataSet { EnforceConstraints = false }.Tables.Add(table);
					table.Load(reader);
					return new InnovatorDataSet(table);
				}
			}
		}

		public int ExecuteSQL(string sql, InnovatorDBCommandParameterCollection parameters)
		{
			lock (_connection)
			{
				using (var command = CreateCommand(sql, parameters))
					return command.ExecuteNonQuery();
			}
		}

		/// <summary>Runs the work of one request as a whole: a fault rolls back all it wrote (nested calls of server methods included).</summary>
		internal void InTransaction(Action work)
		{
			lock (_connection)
			{
				ExecuteSQL("SAVEPOINT request", null);
				try
				{
					work();
				}
				catch
				{
					ExecuteSQL("ROLLBACK TO request", null);
					throw;
				}
				finally
				{
					ExecuteSQL("RELEASE request", null);
				}
			}
		}

		#region seed
		/// <summary>
		/// The data file: ItemType elements (name, optional relationship/source/related, Property children
		/// with name, data_type, data_source) make the tables; Item elements in AML are then added.
		/// </summary>
		private void Seed(string seedFile)
		{
			var doc = new XmlDocument();
			doc.Load(seedFile);
			foreach (XmlElement typeNode in doc.SelectNodes("/Seed/ItemType"))
				DefineItemType(typeNode);
			var applier = new ItemApplier(this, new ErrorLookup(), null);
			foreach (var itemType in _itemTypes.Values.ToList())
				applier.InsertMetadata(itemType);
			foreach (XmlElement item in doc.SelectNodes("/Seed/Item"))
			{
				item.SetAttribute("action", "add");
				applier.Apply(item);
			}
		}

		private void DefineItemType(XmlElement typeNode)
		{
			var isRelationship = typeNode.GetAttribute("relationship") == "1";
			var properties = new List<PropertyInfo>();
			foreach (var name in SystemProperties.Concat(isRelationship ? RelationshipProperties : new string[0]))
			{
				var dataSource = name.EndsWith("_by_id", StringComparison.Ordinal) ? "User"
					: name == "source_id" ? typeNode.GetAttribute("source")
					: name == "related_id" ? typeNode.GetAttribute("related") : null;
				properties.Add(new PropertyInfo(NewId(), name, name, string.IsNullOrEmpty(dataSource) ? "string" : "item", dataSource));
			}
			foreach (XmlElement p in typeNode.SelectNodes("Property"))
			{
				var dataSource = p.GetAttribute("data_source");
				properties.Add(new PropertyInfo(NewId(), p.GetAttribute("name"), p.GetAttribute("label"),
					p.HasAttribute("data_type") ? p.GetAttribute("data_type") : "string", dataSource == "" ? null : dataSource));
			}
			var itemType = new ItemTypeInfo(NewId(), typeNode.GetAttribute("name"), isRelationship,
				typeNode.GetAttribute("source"), new PropertiesList(properties));
			_itemTypes[itemType.Name] = itemType;
			var columns = string.Join(", ", properties.Select(p => "[" + p.ColumnName + "] TEXT" + (p.Name == "id" ? " PRIMARY KEY" : "")));
			ExecuteSQL("CREATE TABLE " + GetTableName(itemType.InstanceData) + " (" + columns + ")", null);
		}

		internal static string NewId()
		{
			return Guid.NewGuid().ToString("N").ToUpperInvariant();
		}
		#endregion
	}

	/// <summary>
	/// The T-SQL date functions that item analysis lets into a where (GETDATE, GETUTCDATE): the store's time, which it
	/// keeps in UTC as its items' dates. Mono.Data.Sqlite binds the SqliteFunction classes of the loaded assemblies to a connection when it opens.
	/// </summary>
	[SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
	[SqliteFunction(Name = "GETUTCDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
	internal sealed class StoreDateFunction : SqliteFunction
	{
		/// <summary>
		/// In T-SQL, GETDATE gives the server's local time and both functions return a datetime
		/// value. Here both names give the same UTC time as yyyy-MM-ddTHH:mm:ss text, so it
		/// compares as a string with the dates the store keeps.
		/// </summary>
		public override object Invoke(object[] args)
		{
			return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
