using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using Aras.IOM;
using Aras.Publishing.Rendering;
using Xunit;

namespace Converters.Tests
{
	/// <summary>
	/// What the publishing converters (020) write of a document, behind their licence check: the renderers over the
	/// document model of a schema stored on /Server.
	/// </summary>
	public class PublishingRenderingTests
	{
		private const string Schema = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema' xmlns:aras='urn:aras:tdf' xmlns='urn:test:doc' targetNamespace='urn:test:doc' elementFormDefault='qualified'>
  <xs:import namespace='urn:aras:tdf' />
  <xs:element name='doc'><xs:complexType><xs:sequence><xs:any namespace='##any' processContents='skip' minOccurs='0' maxOccurs='unbounded' /></xs:sequence><xs:anyAttribute processContents='skip' /></xs:complexType></xs:element>
  <xs:element name='para'><xs:complexType><xs:simpleContent><xs:extension base='aras:text'><xs:anyAttribute processContents='skip' /></xs:extension></xs:simpleContent></xs:complexType></xs:element>
  <xs:element name='str'><xs:complexType><xs:simpleContent><xs:extension base='aras:string'><xs:anyAttribute processContents='skip' /></xs:extension></xs:simpleContent></xs:complexType></xs:element>
  <xs:element name='list'><xs:complexType><xs:complexContent><xs:extension base='aras:list'><xs:sequence><xs:any processContents='skip' minOccurs='0' maxOccurs='unbounded' /></xs:sequence><xs:anyAttribute processContents='skip' /></xs:extension></xs:complexContent></xs:complexType></xs:element>
  <xs:element name='li'><xs:complexType><xs:complexContent><xs:extension base='aras:listitemType'><xs:sequence><xs:any processContents='skip' minOccurs='0' maxOccurs='unbounded' /></xs:sequence></xs:extension></xs:complexContent></xs:complexType></xs:element>
  <xs:element name='table'><xs:complexType><xs:complexContent><xs:extension base='aras:table'><xs:sequence><xs:any processContents='skip' minOccurs='0' maxOccurs='unbounded' /></xs:sequence><xs:anyAttribute processContents='skip' /></xs:extension></xs:complexContent></xs:complexType></xs:element>
  <xs:element name='tr'><xs:complexType><xs:complexContent><xs:extension base='aras:tr'><xs:sequence><xs:any processContents='skip' minOccurs='0' maxOccurs='unbounded' /></xs:sequence></xs:extension></xs:complexContent></xs:complexType></xs:element>
  <xs:element name='td'><xs:complexType><xs:complexContent><xs:extension base='aras:td'><xs:sequence><xs:any processContents='skip' minOccurs='0' maxOccurs='unbounded' /></xs:sequence></xs:extension></xs:complexContent></xs:complexType></xs:element>
  <xs:element name='part'><xs:complexType><xs:complexContent><xs:extension base='aras:itemType'><xs:sequence><xs:any processContents='skip' minOccurs='0' maxOccurs='unbounded' /></xs:sequence><xs:anyAttribute processContents='skip' /></xs:extension></xs:complexContent></xs:complexType></xs:element>
</xs:schema>";

		private const string Document = @"<doc xmlns='urn:test:doc' xmlns:aras='urn:aras:tdf'>
<para aras:id='p1'>Intro &amp; more</para><para aras:blocked='true'>Secret</para>
<str link='1' url='http://example.test/y' linktype='external'>Go</str>
<list type='numeric'><li><para>One</para></li></list>
<table MergeMatrix='[[[1,1],[0,0]],[[0,0],[0,0]]]'><tr><td><para>A</para></td><td><para>B</para></td></tr><tr><td><para>C</para></td><td><para>D</para></td></tr></table>
<part aras:id='x1' typeId='T1'><para>inner</para></part>
<aras:block aras:id='b1'><para>Reused</para></aras:block>
</doc>";

		private static string AddSchema(Innovator innovator)
		{
			var result = innovator.applyAML("<AML><Item type='tp_XmlSchema' action='add'><name>test</name><content>" + SecurityElement.Escape(Schema) + "</content></Item></AML>");
			Assert.False(result.isError(), result.getErrorString());
			return result.getID();
		}

		private static XmlDocument Parse()
		{
			var doc = new XmlDocument();
			doc.LoadXml(Document);
			return doc;
		}

		private static string Render(XmlDocumentRenderer renderer, string schemaId)
		{
			var output = new StringBuilder();
			using (var writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true }))
				renderer.Render(Parse(), schemaId, writer);
			return output.ToString();
		}

		[Fact]
		public void HtmlMergesTableCellsLinksStringsAndLeavesOutBlockedElements()
		{
			var innovator = new Innovator(Web.Connect());
			var html = new XmlDocument();
			html.LoadXml(Render(new HtmlDocumentRenderer(innovator), AddSchema(innovator)));

			// The merged cell spans two columns and two rows and shows the content of the cells it covers; they are not rendered.
			var cells = html.SelectNodes("//td");
			Assert.Equal(1, cells.Count);
			Assert.Equal("2", ((XmlElement)cells[0]).GetAttribute("colspan"));
			Assert.Equal("2", ((XmlElement)cells[0]).GetAttribute("rowspan"));
			Assert.Equal("ABCD", cells[0].InnerText);
			Assert.Null(html.SelectSingleNode("//table/@MergeMatrix"));

			var link = (XmlElement)html.SelectSingleNode("//a");
			Assert.Equal("http://example.test/y", link.GetAttribute("href"));
			Assert.Equal("Go", link.InnerText);
			Assert.Contains("numericListItem", ((XmlElement)html.SelectSingleNode("//ul/li")).GetAttribute("class"));
			Assert.Contains("Intro & more", html.InnerText);
			Assert.DoesNotContain("Secret", html.InnerText);
			Assert.Contains("Reused", html.InnerText);
		}

		[Fact]
		public void XmlDropsInternalAttributesItemsContentAndTheReusedBlocksWrapper()
		{
			var innovator = new Innovator(Web.Connect());
			var xml = new XmlDocument();
			xml.LoadXml(Render(new XmlDocumentRenderer(innovator), AddSchema(innovator)));
			var ns = new XmlNamespaceManager(xml.NameTable);
			ns.AddNamespace("d", "urn:test:doc");

			Assert.Equal("urn:test:doc", xml.DocumentElement.NamespaceURI);
			Assert.Null(xml.SelectSingleNode("//@*[local-name()='id']"));
			// An item is written as its bare tag.
			Assert.Equal("<part />", xml.SelectSingleNode("//d:part", ns).OuterXml.Replace(" xmlns=\"urn:test:doc\"", ""));
			Assert.Null(xml.SelectSingleNode("//*[local-name()='block']"));
			Assert.Equal("Reused", xml.SelectSingleNode("/d:doc/d:para[last()]", ns).InnerText);
		}

		[Fact]
		public void APrefixedAttributeWhoseNamespaceIsDeclaredAfterItIsWritten()
		{
			var innovator = new Innovator(Web.Connect());
			var schemaId = AddSchema(innovator);
			foreach (var renderer in new XmlDocumentRenderer[] { new XmlDocumentRenderer(innovator), new HtmlDocumentRenderer(innovator) })
			{
				var doc = new XmlDocument();
				doc.LoadXml("<doc xmlns='urn:test:doc' xmlns:aras='urn:aras:tdf'><para x:note='n' xmlns:x='urn:test:x'>Text</para></doc>");
				var output = new StringBuilder();
				using (var writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true }))
					renderer.Render(doc, schemaId, writer);

				var result = new XmlDocument();
				result.LoadXml(output.ToString());
				Assert.Equal("n", ((XmlElement)result.SelectSingleNode("//*[@*[local-name()='note']]")).GetAttribute("note", "urn:test:x"));
				Assert.Contains("Text", result.InnerText);
			}
		}
	}
}
