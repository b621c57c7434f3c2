// Stand-in for the PLM server's methods that the self-service reporting (part 009) asks for:
// GetCurrentUserIdentities, GetPermissionsClause, GetItemTypesLastUpdate, GetItemTypesForUser,
// GetSSRSetting. Registered in ServerMethods.xml. (GetSelfReportingLicenseData names a licence and
// is refused by the licence stand-in before it gets here.)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.Core.External.Methods;

namespace Aras.Server.Core
{
	/// <summary>The user's alias identities (Alias: User to Identity) and every identity they are members of, at any depth (Member: Identity to Identity).</summary>
	public sealed class GetCurrentUserIdentitiesMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new ReportingMethod((CallContextInternal)helper.CCO, (context, request, result) =>
			{
				var store = context.Store;
				var found = new List<string>();
				var next = SelectColumn(store, "related_id", "Alias", "source_id", context.UserId);
				while (next.Count > 0)
				{
					var id = next[0];
					next.RemoveAt(0);
					if (found.Contains(id))
						continue;
					found.Add(id);
					next.AddRange(SelectColumn(store, "source_id", "Member", "related_id", id));
				}
				foreach (var id in found)
				{
					var item = BaseXml.AppendNewNode(result, "Item");
					item.SetAttribute("type", "Identity");
					item.SetAttribute("id", id);
					BaseXml.AppendNewNode(item, "id").InnerText = id;
				}
			});
		}

		private static List<string> SelectColumn(InnovatorStore store, string column, string itemType, string keyColumn, string key)
		{
			var parameters = new InnovatorDBCommandParameterCollection();
			parameters.Add("@key", InnovatorDataType.String, key);
			var rows = store.ExecuteSelectCommand("SELECT [" + column + "] FROM " + store.GetTableName(store.GetItemType(itemType).InstanceData)
				+ " WHERE [" + keyColumn + "] = @key", parameters);
			return rows.Table.Rows.Cast<System.Data.DataRow>().Select(r => r[0] as string).Where(v => !string.IsNullOrEmpty(v)).ToList();
		}
	}

	/// <summary>
	/// The SQL condition that limits a table's rows to those the user may see, written against
	/// [table].[ID]. The stand-in keeps no access rules: every existing item is visible, and with
	/// allow_nulls the empty side of an outer join passes too. An unknown table is an error.
	/// </summary>
	public sealed class GetPermissionsClauseMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new ReportingMethod((CallContextInternal)helper.CCO, (context, request, result) =>
			{
				var table = (request.SelectSingleNode("tablename") ?? request.OwnerDocument.CreateElement("x")).InnerText;
				if (!context.Store.ItemTypes.Any(t => string.Equals(t.InstanceData, table, StringComparison.OrdinalIgnoreCase)))
					throw new InnovatorServerException(context.ErrorLookup.Lookup("SOAP_ItemNotFound", "ItemType", table));
				var allowNulls = (request.SelectSingleNode("allow_nulls") ?? request.OwnerDocument.CreateElement("x")).InnerText == "true";
				var column = "[" + table + "].[ID]";
				var item = BaseXml.AppendNewNode(result, "Item");
				BaseXml.AppendNewNode(item, "sql").InnerText = allowNulls
					? "(" + column + " IS NULL OR " + column + " IS NOT NULL)"
					: "(" + column + " IS NOT NULL)";
			});
		}
	}

	/// <summary>The latest creation or change of any item type, as the result text.</summary>
	public sealed class GetItemTypesLastUpdateMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new ReportingMethod((CallContextInternal)helper.CCO, (context, request, result) =>
			{
				var store = context.Store;
				var rows = store.ExecuteSelectCommand("SELECT MAX(COALESCE([modified_on], [created_on])) FROM "
					+ store.GetTableName(store.GetItemType("ItemType").InstanceData), null);
				result.InnerText = rows.Table.Rows.Count == 0 ? string.Empty : Convert.ToString(rows.Table.Rows[0][0], System.Globalization.CultureInfo.InvariantCulture);
			});
		}
	}

	/// <summary>The item types the user can report on (all of them in the stand-in), each with its table and its display name as aliasForSsrUI.</summary>
	public sealed class GetItemTypesForUserMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new ReportingMethod((CallContextInternal)helper.CCO, (context, request, result) =>
			{
				foreach (var itemType in context.Store.ItemTypes.OrderBy(t => t.Name, StringComparer.Ordinal))
				{
					var item = BaseXml.AppendNewNode(result, "Item");
					item.SetAttribute("type", "ItemType");
					item.SetAttribute("id", itemType.Id);
					item.SetAttribute("aliasForSsrUI", itemType.Name);
					BaseXml.AppendNewNode(item, "name").InnerText = itemType.Name;
					BaseXml.AppendNewNode(item, "instance_data").InnerText = itemType.InstanceData;
				}
			});
		}
	}

	/// <summary>The reporting settings: the first SelfServiceReportSettings item, or an empty one.</summary>
	public sealed class GetSSRSettingMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new ReportingMethod((CallContextInternal)helper.CCO, (context, request, result) =>
			{
				var query = BaseXml.CreateNewXMLDocument();
				query.LoadXml("<Item type='SelfServiceReportSettings' action='get'/>");
				var answer = context.Startup.Dispatch("ApplyItem", query);
				var item = Soap.HasAnyFault(answer) ? null : answer.SelectSingleNode("//Result/Item");
				result.AppendChild(item != null ? result.OwnerDocument.ImportNode(item, true) : result.OwnerDocument.CreateElement("Item"));
			});
		}
	}

	/// <summary>Runs a method body with the request's Item and the answer's Result element.</summary>
	internal sealed class ReportingMethod : IInternalMethod
	{
		private readonly CallContextInternal _context;
		private readonly Action<CallContextInternal, XmlElement, XmlElement> _main;

		internal ReportingMethod(CallContextInternal context, Action<CallContextInternal, XmlElement, XmlElement> main)
		{
			_context = context;
			_main = main;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			_main(_context, Soap.GetNotNullRequestItem(inDom, _context.ErrorLookup), Soap.CreateResult(outDom));
		}
	}
}
