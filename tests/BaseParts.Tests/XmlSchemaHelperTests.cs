using Xunit;

namespace BaseParts.Tests
{
	// 019 XmlSchemaHelper in /Client, over HTTP, with a document schema built on the built-in Aras.xsd.
	public class XmlSchemaHelperTests
	{
		private const string DocSchema = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:aras=\"urn:aras:tdf\" xmlns=\"urn:doc\" targetNamespace=\"urn:doc\" elementFormDefault=\"qualified\">"
			+ "<xs:import namespace=\"urn:aras:tdf\"/>"
			+ "<xs:element name=\"doc\"><xs:complexType><xs:sequence><xs:element ref=\"title\"/><xs:choice minOccurs=\"0\" maxOccurs=\"unbounded\"><xs:element ref=\"para\"/><xs:element ref=\"aras:block\"/><xs:element ref=\"list\"/></xs:choice></xs:sequence></xs:complexType></xs:element>"
			+ "<xs:element name=\"title\"><xs:complexType><xs:simpleContent><xs:extension base=\"aras:text\"/></xs:simpleContent></xs:complexType></xs:element>"
			+ "<xs:element name=\"para\"><xs:complexType mixed=\"true\"><xs:attribute name=\"align\" default=\"left\"><xs:simpleType><xs:restriction base=\"xs:string\"><xs:enumeration value=\"left\"/><xs:enumeration value=\"right\"/></xs:restriction></xs:simpleType></xs:attribute></xs:complexType></xs:element>"
			+ "<xs:element name=\"list\"><xs:complexType><xs:complexContent><xs:extension base=\"aras:list\"><xs:sequence><xs:element ref=\"item\" maxOccurs=\"unbounded\"/></xs:sequence></xs:extension></xs:complexContent></xs:complexType></xs:element>"
			+ "<xs:element name=\"item\"><xs:complexType mixed=\"true\"><xs:complexContent><xs:extension base=\"aras:listitemType\"/></xs:complexContent></xs:complexType></xs:element>"
			+ "</xs:schema>";

		private const string BrokenSchema = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:doc\"><xs:element name=\"a\" type=\"nosuch\"/></xs:schema>";

		private static string Call(string action, params string[] fields)
		{
			var form = new string[fields.Length + 4];
			form[0] = "action";
			form[1] = action;
			form[2] = "defaultSchemaXml";
			form[3] = DocSchema;
			fields.CopyTo(form, 4);
			return Web.Post("/Client/XmlSchemaHelper.ashx", form);
		}

		[Fact]
		public void ClassifiesSchemaElements()
		{
			// para: InteractiveElement | Mixed; aras:block: Block | InteractiveElement; item: Interactive | Mixed | ListItem
			Assert.Equal("34", Call("GetNodeTypeByNodeName", "nodeNameWithPrefix", "para"));
			Assert.Equal("18", Call("GetNodeTypeByNodeName", "nodeNameWithPrefix", "aras:block"));
			Assert.Equal("162", Call("GetNodeTypeByNodeName", "nodeNameWithPrefix", "item"));

			string info = Call("GetSchemaElementsInfo");
			Assert.Contains("\"title\":{\"schemaType\":6,", info);
			Assert.Contains("\"External Content\":{\"schemaType\":3}", info);

			string attrs = Call("GetNodeAttrsByNodeName", "nodeNameWithPrefix", "para");
			Assert.Contains("\"Name\":\"align\"", attrs);
			Assert.Contains("\"Default\":\"left\"", attrs);
			Assert.Contains("{\"Type\":\"enumeration\",\"Value\":\"right\"}", attrs);
		}

		[Fact]
		public void OffersTheElementsThatFitAfterAChild()
		{
			Assert.Equal(
				"{\"append\":[{\"name\":\"aras:block\",\"minOccurs\":0,\"schemaType\":18},{\"name\":\"External Content\",\"minOccurs\":0,\"schemaType\":0},{\"name\":\"list\",\"minOccurs\":0,\"schemaType\":66},{\"name\":\"para\",\"minOccurs\":0,\"schemaType\":34}]}",
				Call("GetExpectedParticles", "contextNodeXml", "<doc xmlns=\"urn:doc\"><title>T</title></doc>", "particlesType", "append", "childIndexInContextNode", "0"));
		}

		[Fact]
		public void OffersANamedElementBesideAWildcardOnce()
		{
			// After the title comes para or any element of another namespace.
			string schema = DocSchema.Replace("<xs:element ref=\"para\"/><xs:element ref=\"aras:block\"/><xs:element ref=\"list\"/>",
				"<xs:element ref=\"para\"/><xs:any namespace=\"##other\" processContents=\"lax\"/>");
			Assert.Equal(
				"{\"append\":[{\"name\":\"External Content\",\"minOccurs\":0,\"schemaType\":0},{\"name\":\"para\",\"minOccurs\":0,\"schemaType\":34}]}",
				Web.Post("/Client/XmlSchemaHelper.ashx", "action", "GetExpectedParticles", "defaultSchemaXml", schema,
					"contextNodeXml", "<doc xmlns=\"urn:doc\"><title>T</title></doc>", "particlesType", "append", "childIndexInContextNode", "0"));
		}

		[Fact]
		public void ChecksAnInsertion()
		{
			string context = "<doc xmlns=\"urn:doc\"><title>T</title></doc>";
			Assert.Equal("{\"isValid\":true}", Call("TryCandidatesAt", "xmlContext", context, "xmlNode", "<w><para/></w>", "position", "1"));
			Assert.Equal("{\"isValid\":false}", Call("TryCandidatesAt", "xmlContext", context, "xmlNode", "<w><para/></w>", "position", "0"));
		}

		[Fact]
		public void ValidatesAFragment()
		{
			Assert.Equal("[]", Call("ValidateSchemaElementXml", "schemaElementXml", "<doc xmlns=\"urn:doc\"><title>T</title><para>x</para></doc>"));

			string errors = Call("ValidateSchemaElementXml", "schemaElementXml", "<doc xmlns=\"urn:doc\"><para/></doc>");
			Assert.Contains("invalid child element", errors);
			Assert.Contains("\"Severity\":\"Error\"", errors);
		}

		[Fact]
		public void ReportsSchemaErrors()
		{
			Assert.Equal("", Call("ValidateSchema"));

			string errors = Web.Post("/Client/XmlSchemaHelper.ashx", "action", "ValidateSchema", "defaultSchemaXml", BrokenSchema);
			Assert.Contains("\"Message\":\"Type \\u0027nosuch\\u0027 is not declared.\"", errors);
			Assert.Equal("\"InvalidSchema\"", Web.Post("/Client/XmlSchemaHelper.ashx", "action", "GetSchemaElementsInfo", "defaultSchemaXml", BrokenSchema));
		}
	}
}
