// Stand-in for the PLM server core: the ODataRequestConvert method that the vault's OData facade (part 031)
// asks for when it commits a $batch. toAML: one OData request of the batch (method, url, JSON body) becomes
// the AML item it stands for: the entity set of the URL is the item type, its key the id, POST adds and PATCH
// edits, the JSON properties are the item's properties. toJSON: the item the request ended with becomes the
// OData JSON body (its properties as JSON ones), with the response headers and status code.
// Registered by name in ServerMethods.xml.
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Xml;
using Aras.Server.Core.External.Methods;

namespace Aras.Server.Core
{
	public sealed class ODataRequestConvertMethodFactory : IMethodFactory
	{
		public IInternalMethod Create(ExternalMethodsFactoryHelper helper)
		{
			return new VaultMethod((CallContextInternal)helper.CCO, (context, inDom, outDom) =>
			{
				var request = Soap.GetNotNullRequestItem(inDom, context.ErrorLookup);
				var method = Property(request, "method").ToUpperInvariant();
				var serviceRoot = Property(request, "service_root");
				var result = Soap.CreateResult(outDom);
				if (Property(request, "action") == "toJSON")
				{
					var entity = (XmlElement)request.SelectSingleNode("request_body/Item");
					var type = entity.GetAttribute("type");
					var json = new StringBuilder("{\"@odata.context\":" + HttpUtility.JavaScriptStringEncode(serviceRoot + "$metadata#" + type + "/$entity", true)
						+ ",\"id\":" + HttpUtility.JavaScriptStringEncode(entity.GetAttribute("id"), true));
					foreach (var property in entity.ChildNodes.OfType<XmlElement>().Where(p => !p.HasChildNodes || p.FirstChild is XmlText))
						json.Append("," + HttpUtility.JavaScriptStringEncode(property.Name, true) + ":" + HttpUtility.JavaScriptStringEncode(property.InnerText, true));
					var answer = BaseXml.AppendNewNode(result, "Item");
					answer.SetAttribute("type", "Method");
					BaseXml.AppendNewNode(answer, "status_code").InnerText = method == "POST" ? "201" : "200";
					BaseXml.AppendNewNode(answer, "headers").InnerText = "Content-Type: application/json;odata.metadata=minimal\r\nOData-Version: 4.0\r\n"
						+ (method == "POST" ? "Location: " + serviceRoot + type + "('" + entity.GetAttribute("id") + "')\r\n" : "");
					BaseXml.AppendNewNode(answer, "body").InnerText = json.Append("}").ToString();
					return;
				}
				if (method != "POST" && method != "PATCH")
					throw new InnovatorServerException(context.ErrorLookup.Lookup("SOAP_ActionNotSupported", method));
				// The resource path: the entity set, with the key in parentheses for one entity (File('id')).
				var url = Property(request, "url").Split('?')[0];
				var path = HttpUtility.UrlDecode(url.StartsWith(serviceRoot, StringComparison.OrdinalIgnoreCase) ? url.Substring(serviceRoot.Length) : url.Substring(url.LastIndexOf('/') + 1));
				var key = path.IndexOf('(');
				var item = BaseXml.AppendNewNode(result, "Item");
				item.SetAttribute("type", key < 0 ? path : path.Substring(0, key));
				item.SetAttribute("action", method == "POST" ? "add" : "edit");
				if (key >= 0)
					item.SetAttribute("id", path.Substring(key + 1).TrimEnd(')').Trim('\''));
				var body = Property(request, "request_body");
				if (body.Trim().Length == 0)
					return;
				var properties = new XmlDocument();
				using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(body), XmlDictionaryReaderQuotas.Max))
					properties.Load(reader);
				foreach (var property in properties.DocumentElement.ChildNodes.OfType<XmlElement>())
				{
					// A name that is no XML name comes as <item item="name">; annotations and binds (with @) and nested values are left out.
					var name = property.HasAttribute("item") ? property.GetAttribute("item") : property.LocalName;
					if (name.Contains("@") || property.GetAttribute("type") == "object" || property.GetAttribute("type") == "array")
						continue;
					if (name == "id")
						item.SetAttribute("id", property.InnerText);
					else
						BaseXml.AppendNewNode(item, name).InnerText = property.InnerText;
				}
			});
		}

		private static string Property(XmlElement item, string name)
		{
			return item.SelectSingleNode(name)?.InnerText ?? "";
		}
	}
}
