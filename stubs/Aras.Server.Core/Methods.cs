// Stand-in for the PLM server core: server methods. The parts' method factories are listed by name in
// the registration file ServerMethods.xml beside the server config:
//   <methods><method name="NAME" type="Namespace.Factory, Assembly"/></methods>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Aras.Server.Core.External.Methods;

namespace Aras.Server.Core
{
	public interface IInternalMethod
	{
		void Main(XmlDocument inDom, XmlDocument outDom, object eventData);
	}

	internal static class MethodRegistry
	{
		private static readonly Lazy<Dictionary<string, string>> Methods = new Lazy<Dictionary<string, string>>(Load);

		private static Dictionary<string, string> Load()
		{
			var methods = new Dictionary<string, string>(StringComparer.Ordinal);
			var file = Path.Combine(InnovatorServerConfig.ConfigFolder, "ServerMethods.xml");
			if (!File.Exists(file))
				return methods;
			var doc = new XmlDocument();
			doc.Load(file);
			foreach (XmlElement method in doc.SelectNodes("/methods/method"))
				methods[method.GetAttribute("name")] = method.GetAttribute("type");
			return methods;
		}

		internal static bool Contains(string name)
		{
			return name != null && Methods.Value.ContainsKey(name);
		}

		internal static IEnumerable<string> Names
		{
			get { return Methods.Value.Keys; }
		}

		/// <summary>Creates the method through its factory and runs it; the answer is a SOAP envelope with a Result or a Fault.</summary>
		internal static XmlDocument Invoke(CallContextInternal context, string name, XmlDocument inDom)
		{
			var outDom = BaseXml.CreateNewXMLDocument();
			Soap.CreateResult(outDom);
			try
			{
				var type = Type.GetType(Methods.Value[name], true);
				var factory = (IMethodFactory)Activator.CreateInstance(type, true);
				factory.Create(new ExternalMethodsFactoryHelper(context)).Main(inDom, outDom, null);
				// A method that answers with its item (or AML) in place of an envelope: those items are its result.
				var answer = outDom.DocumentElement;
				if (answer != null && answer.LocalName != "Envelope")
				{
					var result = Soap.CreateResult(outDom);
					foreach (XmlNode item in answer.LocalName == "AML" ? answer.SelectNodes("Item").Cast<XmlNode>().ToList() : new List<XmlNode> { answer })
						result.AppendChild(outDom.ImportNode(item, true));
				}
			}
			catch (Exception ex)
			{
				var inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
				if (inner is InnovatorServerException)
					Soap.SetErrorMessage(outDom, inner, null);
				else
					Soap.SetFault(outDom, "SOAP-ENV:Server", context.ErrorLookup.Lookup("SOAP_MethodFailed", name, inner.Message));
			}
			return outDom;
		}
	}
}

namespace Aras.Server.Core.External.Methods
{
	public interface IMethodFactory
	{
		IInternalMethod Create(ExternalMethodsFactoryHelper helper);
	}

	public class ExternalMethodsFactoryHelper
	{
		public ExternalMethodsFactoryHelper(ICallContextInternal cco)
		{
			CCO = cco;
		}

		public ICallContextInternal CCO { get; }
	}
}
