using System.Collections.Generic;
using System.Security;
using System.Xml;
using Aras.IOM;
using Aras.Publishing;
using Xunit;

namespace Converters.Tests
{
	/// <summary>
	/// How the publishing converter (020) gathers a document and the documents it links to, behind its licence check:
	/// filtering and the list of documents to render, over documents that a connection of the test hands out.
	/// </summary>
	public class PublishingConversionGroupTests
	{
		/// <summary>Answers the converter's two document requests (the item with its schema, then the content) from the given contents.</summary>
		private sealed class DocumentsConnection : IServerConnection
		{
			private readonly IDictionary<string, string> contents;

			internal DocumentsConnection(IDictionary<string, string> contents)
			{
				this.contents = contents;
			}

			public void CallAction(string actionName, XmlDocument inDom, XmlDocument outDom)
			{
				var request = (XmlElement)inDom.SelectSingleNode("//Item");
				var id = request.GetAttribute("id");
				var result = request.GetAttribute("action") == "tp_DocumentGet"
					? SecurityElement.Escape(contents[id])
					: "<Item type='tp_Block' id='" + id + "'><xml_schema><Item type='tp_XmlSchema' id='S1' /></xml_schema></Item>";
				outDom.LoadXml("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><Result>"
					+ result + "</Result></SOAP-ENV:Body></SOAP-ENV:Envelope>");
			}

			public string GetDatabaseName()
			{
				return Web.Database;
			}

			public string getUserID()
			{
				return "admin";
			}
		}

		private sealed class Converter : PublishingConverter
		{
			internal Converter(IDictionary<string, string> contents, string settings)
			{
				InnovatorInstance = new Innovator(new DocumentsConnection(contents));
				ConversionSettings = ConversionSettings.FromJson(settings);
				ResourceManager = new PublishingResourceManager(this);
			}

			/// <summary>Adds the requested document as Convert does and gives the documents to render.</summary>
			internal IList<DocumentConversionInfo> Gather(string documentId)
			{
				AddToConversionGroup(new DocumentConversionInfo(InnovatorInstance, documentId, "en", ConversionSettings, 1));
				return GetConversionList();
			}
		}

		private static string Doc(string content, string references = "")
		{
			return "<doc xmlns='urn:test:doc' xmlns:aras='urn:aras:tdf'><aras:content>" + content + "</aras:content>" + references + "</doc>";
		}

		[Fact]
		public void ANodeIsRemovedWhenOneOfItsFilteredKeysDoesNotMatch()
		{
			var contents = new Dictionary<string, string>
			{
				{ "D1", Doc("<para aras:condition='{\"os\":[\"win\"],\"lang\":[\"en\"]}'>Windows only</para><para>For all</para>") },
			};
			var documents = new Converter(contents, "{\"filterCondition\":\"{\\\"os\\\":[\\\"linux\\\"],\\\"lang\\\":[\\\"en\\\"]}\"}").Gather("D1");

			Assert.Equal("For all", documents[0].Xml.DocumentElement.InnerText);
		}

		[Fact]
		public void ALinkedDocumentIsNotRenderedWhenTheLinkFindsNoTarget()
		{
			var contents = new Dictionary<string, string>
			{
				{ "D1", Doc("<str link='1' ref-id='r1'>Go</str>", "<aras:references><aras:link ref-id='r1' path='D2/missing' /></aras:references>") },
				{ "D2", Doc("<para aras:id='p1'>Other</para>") },
			};
			var documents = new Converter(contents, "{}").Gather("D1");

			Assert.Equal(new[] { "D1" }, System.Linq.Enumerable.Select(documents, d => d.DocumentId));
		}
	}
}
