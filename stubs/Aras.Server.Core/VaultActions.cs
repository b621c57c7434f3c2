// Stand-in for the PLM server core: the actions the vault server (part 031) asks of it. VaultApplyItem
// and VaultApplyAml apply the AML the vault forwards after it stored the files (File items with their
// Located relationship), GetItem the file type lookups; VaultServerCheckFilesPermissions answers whether the user may get every File
// of an idlist; RequestReplicationExecutionResult records a replication transaction's status.
// ProcessReplicationQueue (asked by the agent, part 017) hands the pending replication transactions to their target vaults.
// Registered by name in ServerMethods.xml.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Xml;
using Aras.Server.Core.External.Methods;

namespace Aras.Server.Core
{
	public sealed class VaultApplyAmlMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new VaultMethod((CallContextInternal)helper.CCO, (context, inDom, outDom) =>
				outDom.LoadXml(context.Startup.Dispatch("ApplyAML", inDom).OuterXml));
		}
	}

	public sealed class VaultServerCheckFilesPermissionsMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new VaultMethod((CallContextInternal)helper.CCO, (context, inDom, outDom) =>
			{
				var item = Soap.GetNotNullRequestItem(inDom, context.ErrorLookup);
				var ids = (item.HasAttribute("idlist") ? item.GetAttribute("idlist") : item.GetAttribute("id"))
					.Split(',').Select(id => id.Trim()).Where(id => id.Length > 0).Distinct().ToList();
				var query = BaseXml.CreateNewXMLDocument();
				query.LoadXml("<Item type='File' action='get' select='id'/>");
				query.DocumentElement.SetAttribute("idlist", string.Join(",", ids));
				var found = ids.Count == 0 ? null : context.Startup.Dispatch("ApplyItem", query);
				var foundIds = found == null || Soap.HasAnyFault(found) ? new string[0]
					: found.SelectNodes("//Result/Item/@id").Cast<XmlNode>().Select(n => n.Value).ToArray();
				var missing = ids.FirstOrDefault(id => !foundIds.Contains(id));
				if (ids.Count == 0 || missing != null)
					throw new InnovatorServerException(context.ErrorLookup.Lookup("SOAP_ItemNotFound", "File", missing ?? ""));
				Soap.CreateResult(outDom).InnerText = "OK";
			});
		}
	}

	public sealed class RequestReplicationExecutionResultMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new VaultMethod((CallContextInternal)helper.CCO, (context, inDom, outDom) =>
			{
				var item = Soap.GetNotNullRequestItem(inDom, context.ErrorLookup);
				item.SetAttribute("action", "edit");
				outDom.LoadXml(context.Startup.Dispatch("ApplyItem", inDom).OuterXml);
			});
		}
	}

	/// <summary>
	/// The pending ReplicationTxn items (at most max_batch), one after the other, each carried out by its target vault through the
	/// vault's own replication request (ExecuteReplicationTxn) with the calling user's credentials: the vault fetches the file from
	/// the source vault and records the outcome (RequestReplicationExecutionResult). One the target vault refuses is marked failed with the reason.
	/// (The vault's PostReplicationTxn would hand the transaction to itself in a second request; under Mono, with two connections
	/// to a host, two such at once leave it no connection for the source vault.)
	/// </summary>
	public sealed class ProcessReplicationQueueMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new VaultMethod((CallContextInternal)helper.CCO, (context, inDom, outDom) =>
			{
				var request = Soap.GetNotNullRequestItem(inDom, context.ErrorLookup);
				var timeout = request.HasAttribute("vault_timeout") ? int.Parse(request.GetAttribute("vault_timeout"), CultureInfo.InvariantCulture) : 100000;
				var pending = ApplyItem(context, "<Item type='ReplicationTxn' action='get' maxRecords='" + SecurityElement.Escape(request.GetAttribute("max_batch"))
					+ "'><replication_status>Pending</replication_status></Item>");
				foreach (XmlElement txn in pending.SelectNodes("//Result/Item"))
				{
					var refusal = SendToTargetVault(context, txn, timeout);
					if (refusal != null)
						ApplyItem(context, "<Item type='ReplicationTxn' action='edit' id='" + SecurityElement.Escape(txn.GetAttribute("id")) + "'><replication_status>Failed</replication_status>"
							+ "<error_msg>" + SecurityElement.Escape(refusal) + "</error_msg></Item>");
				}
				Soap.CreateResult(outDom).InnerText = "OK";
			});
		}

		private static XmlDocument ApplyItem(CallContextInternal context, string aml)
		{
			var query = BaseXml.CreateNewXMLDocument();
			query.LoadXml(aml);
			return context.Startup.Dispatch("ApplyItem", query);
		}

		private static XmlElement GetById(CallContextInternal context, string type, string id)
		{
			var item = ApplyItem(context, "<Item type='" + type + "' action='get' id='" + SecurityElement.Escape(id) + "'/>").SelectSingleNode("//Result/Item") as XmlElement;
			if (item == null)
				throw new InvalidOperationException(context.ErrorLookup.Lookup("SOAP_ItemNotFound", type, id));
			return item;
		}

		/// <summary>A vault's URL, its server placeholders taken from this request's URL.</summary>
		private static string VaultUrl(CallContextInternal context, string vaultId)
		{
			var server = context.Request.Url;
			return GetById(context, "Vault", vaultId)["vault_url"].InnerText
				.Replace("$[HTTP_PREFIX_SERVER]", server.Scheme + "://")
				.Replace("$[HTTP_HOST_SERVER]", server.Host)
				.Replace("$[HTTP_PORT_SERVER]", server.IsDefaultPort ? "" : ":" + server.Port.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>Sends the transaction to its target vault; null when the vault carried it out, else the reason it was refused.</summary>
		private static string SendToTargetVault(CallContextInternal context, XmlElement txn, int timeout)
		{
			try
			{
				var file = GetById(context, "File", txn["file_id"]?.InnerText);
				var parameters = new InnovatorDBCommandParameterCollection();
				parameters.Add("@id", InnovatorDataType.String, context.UserId);
				var user = context.Store.ExecuteSelectCommand("SELECT [login_name], [password] FROM [innovator].[USER] WHERE [id] = @id", parameters);
				var body = "<Item type='File' id='" + SecurityElement.Escape(file.GetAttribute("id")) + "'><txn_id>" + SecurityElement.Escape(txn.GetAttribute("id")) + "</txn_id>"
					+ "<filename>" + SecurityElement.Escape(file["filename"]?.InnerText) + "</filename>"
					+ "<from_vault>" + SecurityElement.Escape(VaultUrl(context, txn["from_vault"]?.InnerText)) + "</from_vault>"
					+ "<replication_type>" + SecurityElement.Escape(txn["replication_type"]?.InnerText) + "</replication_type></Item>";
				var request = (HttpWebRequest)WebRequest.Create(VaultUrl(context, txn["to_vault"]?.InnerText));
				request.Method = "POST";
				request.ContentType = "text/xml; charset=utf-8";
				request.Timeout = timeout;
				request.Headers["SOAPACTION"] = "ExecuteReplicationTxn";
				request.Headers["AUTHUSER"] = (string)user["login_name"];
				request.Headers["AUTHPASSWORD"] = (string)user["password"];
				request.Headers["DATABASE"] = context.DatabaseName;
				using (var writer = new StreamWriter(request.GetRequestStream()))
					writer.Write(body);
				var answer = BaseXml.CreateNewXMLDocument();
				using (var response = request.GetResponse())
					answer.Load(response.GetResponseStream());
				return Soap.HasAnyFault(answer) ? answer.SelectSingleNode("//faultstring")?.InnerText ?? answer.OuterXml : null;
			}
			catch (Exception ex) when (ex is WebException || ex is XmlException || ex is InvalidOperationException)
			{
				return ex.Message;
			}
		}
	}

	internal sealed class VaultMethod : IInternalMethod
	{
		private readonly CallContextInternal _context;
		private readonly System.Action<CallContextInternal, XmlDocument, XmlDocument> _main;

		internal VaultMethod(CallContextInternal context, System.Action<CallContextInternal, XmlDocument, XmlDocument> main)
		{
			_context = context;
			_main = main;
		}

		public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
		{
			_main(_context, inDom, outDom);
		}
	}
}
