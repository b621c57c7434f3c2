// Stand-in for the PLM server core: the actions the vault server (part 031) asks of it. VaultApplyItem
// and VaultApplyAml apply the AML the vault forwards after it stored the files (File items with their
// Located relationship), GetItem the file type lookups; VaultServerCheckFilesPermissions answers whether the user may get every File
// of an idlist; RequestReplicationExecutionResult records a replication transaction's status.
// Registered by name in ServerMethods.xml.
using System.Linq;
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
