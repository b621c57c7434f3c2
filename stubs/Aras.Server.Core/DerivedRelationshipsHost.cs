// Stand-in for the PLM server core: the members the derived-relationship server methods (part 006) call
// on it. Life cycle states are "Life Cycle State" items; promoteItem moves an item to a state by name and
// runs the OnBeforePromote / OnAfterPromote handlers registered for its item type in ServerMethods.xml
// (<method name=".." type=".." event="OnBeforePromote" itemtype=".."/>). Server variables are Variable
// items. The SQL functions CHARINDEX and the collation Latin1_General_BIN2 of the given SQL are
// registered with the store's SQLite engine. Item adds, edits and deletes are told to the change tracker
// of part 006 (made by reflection, as ItemsTrackerFactory does), which keeps derived links in step.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Aras.Server.Core.External.Methods;
using Mono.Data.Sqlite;

namespace Aras.Server.Core
{
	public interface IInnovatorDataSet
	{
		object this[string column] { get; }
		bool Eof { get; }
		void MoveNext();
		void MoveFirst();
		int RowsNumber { get; }
	}

	public partial class InnovatorDataSet : IInnovatorDataSet
	{
	}

	public class LifeCycleStateInfo
	{
		public LifeCycleStateInfo(string id, string name)
		{
			Id = id;
			Name = name;
		}

		public string Id { get; }
		public string Name { get; }
	}

	public class LifeCycleTransitionInfo
	{
		public LifeCycleTransitionInfo(LifeCycleStateInfo fromState, LifeCycleStateInfo toState)
		{
			FromState = fromState;
			ToState = toState;
		}

		public LifeCycleStateInfo FromState { get; }
		public LifeCycleStateInfo ToState { get; }
	}

	/// <summary>The items a promote moves, by id, with their transitions.</summary>
	public class OnBeforePromoteEventArgs : EventArgs
	{
		public OnBeforePromoteEventArgs(IDictionary<string, LifeCycleTransitionInfo> itemTransitions)
		{
			ItemTransitions = itemTransitions;
		}

		public IDictionary<string, LifeCycleTransitionInfo> ItemTransitions { get; }
	}

	public class OnAfterPromoteEventArgs : EventArgs
	{
		public OnAfterPromoteEventArgs(IDictionary<string, LifeCycleTransitionInfo> itemTransitions)
		{
			ItemTransitions = itemTransitions;
		}

		public IDictionary<string, LifeCycleTransitionInfo> ItemTransitions { get; }
	}

	public interface ICacheLifecycle
	{
		LifeCycleStateInfo GetLCSInfoFromCache(string stateId);
	}

	public interface ILifecycle
	{
		void PromoteItem(string itemTypeName, string itemId, string stateName, string comment);
	}

	public interface IInnovatorVariables
	{
		string GetVariableValue(string name, string defaultValue);
	}

	public partial interface ICallContextInternal
	{
		ICacheLifecycle CacheLifecycle { get; }
		ILifecycle LifeCycle { get; }
		IInnovatorVariables InnovatorVariables { get; }
	}

	public partial class CallContextInternal
	{
		public ICacheLifecycle CacheLifecycle
		{
			get { return new StoreLifecycle(this); }
		}

		public ILifecycle LifeCycle
		{
			get { return new StoreLifecycle(this); }
		}

		public IInnovatorVariables InnovatorVariables
		{
			get { return new StoreLifecycle(this); }
		}
	}

	/// <summary>Life cycle states, promotes and server variables, on the store of a call context.</summary>
	internal sealed class StoreLifecycle : ICacheLifecycle, ILifecycle, IInnovatorVariables
	{
		private const string StateItemType = "Life Cycle State";
		private readonly CallContextInternal _context;

		internal StoreLifecycle(CallContextInternal context)
		{
			_context = context;
		}

		private InnovatorStore Store
		{
			get { return _context.Store; }
		}

		/// <summary>The state by id; a state no item holds has no name.</summary>
		public LifeCycleStateInfo GetLCSInfoFromCache(string stateId)
		{
			return FindState("id", stateId) ?? new LifeCycleStateInfo(stateId, null);
		}

		private LifeCycleStateInfo FindState(string column, string value)
		{
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@value", InnovatorDataType.String, value);
			var rows = Store.ExecuteSelectCommand("SELECT [id], [name] FROM " + Store.GetTableName(Store.GetItemType(StateItemType).InstanceData)
				+ " WHERE [" + column + "] = @value", parameters);
			return rows.Eof ? null : new LifeCycleStateInfo((string)rows["id"], (string)rows["name"]);
		}

		public string GetVariableValue(string name, string defaultValue)
		{
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@name", InnovatorDataType.String, name);
			var rows = Store.ExecuteSelectCommand("SELECT [value] FROM " + Store.GetTableName(Store.GetItemType("Variable").InstanceData)
				+ " WHERE [name] = @name", parameters);
			return rows.Eof || rows["value"] == DBNull.Value ? defaultValue : (string)rows["value"];
		}

		/// <summary>
		/// Moves the item to the named state: the OnBeforePromote handlers of its type may refuse by
		/// throwing, then state, current_state and modified_on change, then the OnAfterPromote handlers run.
		/// </summary>
		public void PromoteItem(string itemTypeName, string itemId, string stateName, string comment)
		{
			var itemType = Store.GetItemType(itemTypeName);
			if (itemType == null)
				throw new InnovatorServerException(_context.ErrorLookup.Lookup("SOAP_ItemTypeNotFound", itemTypeName));
			var table = Store.GetTableName(itemType.InstanceData);
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@id", InnovatorDataType.String, itemId);
			var rows = Store.ExecuteSelectCommand("SELECT [state], [current_state] FROM " + table + " WHERE [id] = @id", parameters);
			if (rows.Eof)
				throw new InnovatorServerException(_context.ErrorLookup.Lookup("SOAP_ItemNotFound", itemTypeName, itemId));
			var from = (rows["current_state"] == DBNull.Value ? null : FindState("id", (string)rows["current_state"]))
				?? new LifeCycleStateInfo(null, rows["state"] == DBNull.Value ? null : (string)rows["state"]);
			var to = FindState("name", stateName);
			if (to == null || to.Name == from.Name)
				throw new InnovatorServerException(string.Format(CultureInfo.InvariantCulture, "No transition of {0} {1} from {2} to {3}.", itemTypeName, itemId, from.Name, stateName));

			var transitions = new Dictionary<string, LifeCycleTransitionInfo> { { itemId, new LifeCycleTransitionInfo(from, to) } };
			var inDom = BaseXml.CreateNewXMLDocument();
			inDom.LoadXml("<Item/>");
			inDom.DocumentElement.SetAttribute("type", itemTypeName);
			inDom.DocumentElement.SetAttribute("id", itemId);
			inDom.DocumentElement.SetAttribute("action", "promoteItem");
			BaseXml.AppendNewNode(inDom.DocumentElement, "state").InnerText = stateName;
			BaseXml.AppendNewNode(inDom.DocumentElement, "comments").InnerText = comment ?? "";

			RunHandlers("OnBeforePromote", itemTypeName, inDom, new OnBeforePromoteEventArgs(transitions));
			parameters.Add("@state", InnovatorDataType.String, to.Name);
			parameters.Add("@stateId", InnovatorDataType.String, to.Id);
			parameters.Add("@now", InnovatorDataType.Date, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
			Store.ExecuteSQL("UPDATE " + table + " SET [state] = @state, [current_state] = @stateId, [modified_on] = @now WHERE [id] = @id", parameters);
			RunHandlers("OnAfterPromote", itemTypeName, inDom, new OnAfterPromoteEventArgs(transitions));
		}

		private void RunHandlers(string eventName, string itemTypeName, XmlDocument inDom, EventArgs eventData)
		{
			foreach (var typeName in EventHandlers(eventName, itemTypeName))
			{
				var factory = (IMethodFactory)Activator.CreateInstance(Type.GetType(typeName, true), true);
				var outDom = BaseXml.CreateNewXMLDocument();
				Soap.CreateResult(outDom);
				factory.Create(new ExternalMethodsFactoryHelper(_context)).Main(inDom, outDom, eventData);
			}
		}

		/// <summary>The factories registered for an item type's event, in the order of the registration file.</summary>
		private static IEnumerable<string> EventHandlers(string eventName, string itemTypeName)
		{
			var file = Path.Combine(InnovatorServerConfig.ConfigFolder, "ServerMethods.xml");
			if (!File.Exists(file))
				return new string[0];
			var doc = new XmlDocument();
			doc.Load(file);
			return doc.SelectNodes("/methods/method").Cast<XmlElement>()
				.Where(m => m.GetAttribute("event") == eventName && string.Equals(m.GetAttribute("itemtype"), itemTypeName, StringComparison.OrdinalIgnoreCase))
				.Select(m => m.GetAttribute("type"))
				.ToList();
		}
	}

	public partial class CallContextInternal
	{
		private Interfaces.IDerivedRelationshipsChangeTracker _itemsTracker;
		private bool _itemsTrackerMade;

		/// <summary>The change tracker of this request, made on first use; null when its part is not deployed.</summary>
		internal Interfaces.IDerivedRelationshipsChangeTracker ItemsTracker
		{
			get
			{
				if (!_itemsTrackerMade)
				{
					_itemsTrackerMade = true;
					_itemsTracker = ItemsTrackerFactory.Create(this);
				}
				return _itemsTracker;
			}
		}
	}

	internal static class ItemsTrackerFactory
	{
		private const string TrackerTypeName = "Aras.DerivedRelationships.ChangeTracker, Aras.DerivedRelationships";

		internal static Interfaces.IDerivedRelationshipsChangeTracker Create(ICallContextInternal context)
		{
			var type = Type.GetType(TrackerTypeName, false);
			if (type == null)
				return null;
			return (Interfaces.IDerivedRelationshipsChangeTracker)Activator.CreateInstance(type,
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic,
				null, new object[] { context, new StorePermissionsChecker() }, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>The store keeps no access rights: every user may read what derived links point at.</summary>
	internal sealed class StorePermissionsChecker : Interfaces.IDerivedRelationshipsPermissionsChecker
	{
		public void CheckPermissions(string itemTypeId, string derivedRelationshipId, string[] itemIds, Interfaces.PermissionType permissionType)
		{
		}
	}

	/// <summary>Tells the request's change tracker of an item action: before it, and after it (then flushed).</summary>
	internal static class ItemTracking
	{
		internal static Interfaces.IActionState Before(CallContextInternal context, ChangeTracker.Actions action, ItemTypeInfo itemType, string id)
		{
			var tracker = context?.ItemsTracker;
			return tracker == null ? null : tracker.BeforeAction(action, itemType, new[] { id });
		}

		internal static void After(CallContextInternal context, ChangeTracker.Actions action, ItemTypeInfo itemType, string id, Interfaces.IActionState state)
		{
			var tracker = context?.ItemsTracker;
			if (tracker == null)
				return;
			tracker.AfterAction(action, itemType, new[] { id }, state);
			tracker.FlushTracks();
		}
	}

	/// <summary>The promoteItem action: the item (type, id) goes to the state named in its state property.</summary>
	public sealed class PromoteItemMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new PromoteItemMethod((CallContextInternal)helper.CCO);
		}

		private sealed class PromoteItemMethod : IInternalMethod
		{
			private readonly CallContextInternal _context;

			internal PromoteItemMethod(CallContextInternal context)
			{
				_context = context;
			}

			public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
			{
				var item = Soap.GetNotNullRequestItem(inDom, _context.ErrorLookup);
				new StoreLifecycle(_context).PromoteItem(item.GetAttribute("type"), item.GetNotEmptyId(_context.ErrorLookup),
					item.GetItemProperty("state"), item.GetItemProperty("comments"));
				var result = Soap.CreateResult(outDom);
				var answer = (XmlElement)result.AppendChild(outDom.ImportNode(item, false));
				answer.RemoveAttribute("action");
			}
		}
	}

	public static class XmlElementExtensions
	{
		/// <summary>The text of the item's property; empty when it has none.</summary>
		public static string GetItemProperty(this XmlElement item, string name)
		{
			var property = item.SelectSingleNode(name) as XmlElement;
			return property == null ? "" : property.InnerText;
		}

		/// <summary>The item's id (attribute, else id property); a fault when it has none.</summary>
		public static string GetNotEmptyId(this XmlElement item, IErrorLookup errorLookup)
		{
			var id = item.GetAttribute("id");
			if (string.IsNullOrEmpty(id))
				id = item.GetItemProperty("id");
			if (string.IsNullOrEmpty(id))
				throw new InnovatorServerException(errorLookup.Lookup("SOAP_ItemIdMissing", item.GetAttribute("type")));
			return id;
		}
	}

	/// <summary>CHARINDEX(needle, haystack) of SQL Server: the 1-based position, 0 when absent.</summary>
	[SqliteFunction(Name = "CHARINDEX", Arguments = 2, FuncType = FunctionType.Scalar)]
	public sealed class SqlCharIndexFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[0] == null || args[0] is DBNull || args[1] == null || args[1] is DBNull)
				return null;
			return Convert.ToString(args[1], CultureInfo.InvariantCulture).IndexOf(Convert.ToString(args[0], CultureInfo.InvariantCulture), StringComparison.Ordinal) + 1;
		}
	}

	/// <summary>The binary collation of SQL Server: ordinal comparison.</summary>
	[SqliteFunction(Name = "Latin1_General_BIN2", FuncType = FunctionType.Collation)]
	public sealed class SqlBinaryCollation : SqliteFunction
	{
		public override int Compare(string param1, string param2)
		{
			return string.CompareOrdinal(param1, param2);
		}
	}
}

namespace Aras.Server.Core.AccessControl.Mandatory
{
	public interface IQuery<in TContext, out TResult>
	{
		TResult Ask(TContext context);
	}

	public interface ICommand<in TContext>
	{
		void Execute(TContext context);
	}
}

namespace Aras.Server.Core.ChangeTracker
{
	/// <summary>Item actions a change tracker hears of; Add is the older name of Creation.</summary>
	public enum Actions
	{
		Add = 0,
		Update,
		Deletion,
		Creation = Add
	}
}

namespace Aras.Server.Core.Interfaces
{
	using Aras.Server.Core.ChangeTracker;

	public interface IActionState
	{
	}

	public enum PermissionType
	{
		UserPermissions
	}

	public interface IDerivedRelationshipsChangeTracker
	{
		IActionState BeforeAction(Actions action, ItemTypeInfo itemType, string[] idlist);
		void AfterAction(Actions action, ItemTypeInfo itemType, string[] idlist, IActionState actionState);
		void FlushTracks();
	}

	public interface IDerivedRelationshipsPermissionsChecker
	{
		void CheckPermissions(string itemTypeId, string derivedRelationshipId, string[] itemIds, PermissionType permissionType);
	}
}

namespace Aras.Server.Security
{
	public interface ISecurityPermissions
	{
		bool GrantIdentity(Identity identity);
		bool RevokeIdentity(Identity identity);
	}

	/// <summary>Grants identities to the running request through the core's Permissions.</summary>
	public class SecurityPermissions : ISecurityPermissions
	{
		public bool GrantIdentity(Identity identity)
		{
			return Permissions.GrantIdentity(identity);
		}

		public bool RevokeIdentity(Identity identity)
		{
			return Permissions.RevokeIdentity(identity);
		}
	}
}

namespace Aras.I18NUtils
{
	/// <summary>Dates between the store's UTC and a session's time zone, in the AML date format.</summary>
	public static partial class DateTimeConverter
	{
		private const string Format = "yyyy-MM-ddTHH:mm:ss";

		private static TimeZoneInfo Find(string timeZone)
		{
			return string.IsNullOrEmpty(timeZone) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(timeZone);
		}

		public static string ToLocalString(string timeZone, DateTime dateTime)
		{
			var utc = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
			return TimeZoneInfo.ConvertTimeFromUtc(utc, Find(timeZone)).ToString(Format, CultureInfo.InvariantCulture);
		}

		public static DateTime ParseFromLocal(string timeZone, string value)
		{
			var local = DateTime.SpecifyKind(DateTime.Parse(value, CultureInfo.InvariantCulture), DateTimeKind.Unspecified);
			return TimeZoneInfo.ConvertTimeToUtc(local, Find(timeZone));
		}
	}
}
