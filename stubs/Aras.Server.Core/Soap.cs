// Stand-in for the PLM server core: SOAP envelopes, faults and responses.
using System;
using System.Text;
using System.Web;
using System.Xml;

namespace Aras.Server.Core
{
	public static class BaseXml
	{
		public static XmlDocument CreateNewXMLDocument()
		{
			return new XmlDocument { PreserveWhitespace = false, XmlResolver = null };
		}

		public static XmlElement AppendNewNode(XmlElement parent, string name)
		{
			return (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
		}
	}

	/// <summary>A fault with a code and message, written into a SOAP envelope.</summary>
	public class InnovatorServerException : Exception
	{
		public InnovatorServerException(string message) : this("SOAP-ENV:Server", message)
		{
		}

		public InnovatorServerException(string faultCode, string message) : base(message)
		{
			FaultCode = faultCode;
		}

		public InnovatorServerException(XmlDocument faultDom)
			: this(faultDom.SelectSingleNode("//faultcode")?.InnerText ?? "SOAP-ENV:Server", faultDom.SelectSingleNode("//faultstring")?.InnerText)
		{
		}

		public string FaultCode { get; }

		public void ToSoapFault(XmlDocument doc)
		{
			Soap.SetFault(doc, FaultCode, Message);
		}
	}

	public class ItemNotFoundException : InnovatorServerException
	{
		public ItemNotFoundException() : base("0", "No items found.")
		{
		}

		public ItemNotFoundException(string message) : base("0", message)
		{
		}
	}

	public static partial class Soap
	{
		public const string EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

		private static XmlElement CreateEnvelopeBody(XmlDocument doc)
		{
			doc.RemoveAll();
			var envelope = doc.CreateElement("SOAP-ENV", "Envelope", EnvelopeNamespace);
			doc.AppendChild(envelope);
			return (XmlElement)envelope.AppendChild(doc.CreateElement("SOAP-ENV", "Body", EnvelopeNamespace));
		}

		/// <summary>Makes doc an envelope with an empty Result and returns the Result.</summary>
		public static XmlElement CreateResult(XmlDocument doc)
		{
			return BaseXml.AppendNewNode(CreateEnvelopeBody(doc), "Result");
		}

		public static void SetResult(XmlDocument doc, string text)
		{
			CreateResult(doc).InnerText = text ?? "";
		}

		public static void SetFault(XmlDocument doc, string faultCode, string message)
		{
			var fault = (XmlElement)CreateEnvelopeBody(doc).AppendChild(doc.CreateElement("SOAP-ENV", "Fault", EnvelopeNamespace));
			BaseXml.AppendNewNode(fault, "faultcode").InnerText = faultCode ?? "SOAP-ENV:Server";
			BaseXml.AppendNewNode(fault, "faultstring").InnerText = message ?? "";
			BaseXml.AppendNewNode(fault, "detail");
		}

		public static void SetErrorMessage(XmlDocument doc, Exception ex, string faultCode)
		{
			var serverException = ex as InnovatorServerException;
			if (serverException != null && faultCode == null)
				serverException.ToSoapFault(doc);
			else
				SetFault(doc, faultCode, ex == null ? null : ex.Message);
		}

		public static bool HasAnyFault(XmlDocument doc)
		{
			return GetFault(doc) != null;
		}

		public static bool HasZeroFault(XmlDocument doc)
		{
			return GetFault(doc)?.SelectSingleNode("faultcode")?.InnerText == "0";
		}

		private static XmlNode GetFault(XmlDocument doc)
		{
			return doc.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/*[local-name()='Fault']");
		}

		public static XmlElement GetResultNodeFromResponse(XmlDocument doc)
		{
			return doc.SelectSingleNode("/*[local-name()='Envelope']/*[local-name()='Body']/Result") as XmlElement;
		}

		/// <summary>The first Item of a request: the document element itself, or the first one below it.</summary>
		public static XmlElement GetNotNullRequestItem(XmlDocument doc, IErrorLookup errorLookup)
		{
			var root = doc.DocumentElement;
			var item = root != null && root.Name == "Item" ? root : doc.SelectSingleNode("//Item") as XmlElement;
			if (item == null)
				throw new InnovatorServerException(errorLookup.Lookup("SOAP_RequestItemMissing"));
			return item;
		}
	}

	/// <summary>Writes an XML document as the text/xml response; a fault too answers with status 200, its callers (the vault) read it from the answer.</summary>
	public class XMLResponse
	{
		private readonly XmlDocument _doc;

		public XMLResponse(XmlDocument doc)
		{
			_doc = doc;
		}

		public void EmitResponse(ICallContextInternal context)
		{
			EmitResponse(context.Response);
		}

		public void EmitResponse(HttpResponse response)
		{
			response.Clear();
			response.ContentType = "text/xml";
			response.Charset = Encoding.UTF8.WebName;
			response.Write(_doc.OuterXml);
		}
	}
}
