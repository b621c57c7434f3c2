using System;
using System.IO;
using System.Linq;
using System.Web;
using Aras.Client.Core;
using Aras.LogonHooks;
using Models.AML.Enums;
using Models.AML.ItemTypes;
using Models.Helpers;
using Xunit;

namespace Client.Tests
{
	/// <summary>The rules the client jobs rest on: reading AML, laying out fields, mapping zones, the hook's direct logins.</summary>
	public class ClientRulesTests
	{
		[Fact]
		public void AmlItemsAreReadByTheirTypeAttribute()
		{
			var field = SerializeUtils.GetItemFromAml<Field>(
				"<Item type=\"Field\" id=\"F1\">\n  <name>n</name>\n  <field_type>formatted text</field_type>\n  <propertytype_id is_null=\"1\"/>\n"
				+ "  <Relationships>\n    <Item type=\"Field Event\" id=\"E1\"><field_event>onblur</field_event>"
				+ "<related_id><Item type=\"Method\" id=\"M1\"><name>m</name><method_code>x();</method_code></Item></related_id></Item>\n"
				+ "    <Item type=\"Something Else\" id=\"S1\"><name>s</name></Item>\n    <Item type=\"xPropertyDefinition\" id=\"X1\"><name>xp</name></Item>\n"
				+ "  </Relationships>\n</Item>");

			Assert.Equal(FieldType.FormattedText, field.FieldType);
			Assert.True(field.PropertyTypeId.IsNull);
			Assert.Null(field.DisplayLength.Value);
			var related = field.Relationships.Items;
			Assert.Equal(new[] { "E1", "S1", "X1" }, related.Select(item => item.Id).ToArray());
			var fieldEvent = Assert.IsType<FieldEvent>(related[0]);
			Assert.Equal("x();", fieldEvent.RelatedId.Item.MethodCode);
			Assert.Equal(ItemNodeType.Item, related[1].Type);
			Assert.IsType<XPropertyDefinition>(related[2]);

			var empty = SerializeUtils.GetItemFromAml<ItemType>(string.Empty);
			Assert.True(empty.IsNull);
			Assert.Empty(empty.Relationships.Items);
		}

		[Fact]
		public void FieldsAfterRelationshipsAreRead()
		{
			var field = SerializeUtils.GetItemFromAml<Field>("<Item type=\"Field\" id=\"F1\"><Relationships><Item type=\"Something Else\" id=\"S1\"><name>s</name></Item>"
				+ "</Relationships><name>n</name><field_type>text</field_type></Item>");

			Assert.Equal("S1", Assert.Single(field.Relationships.Items).Id);
			Assert.Equal("n", field.Name);
			Assert.Equal(FieldType.Text, field.FieldType);
		}

		[Fact]
		public void FieldEventWhoseMethodIsGivenByIdIsSkipped()
		{
			var field = SerializeUtils.GetItemFromAml<Field>("<Item type=\"Field\" id=\"F1\"><name>n</name><Relationships>"
				+ "<Item type=\"Field Event\" id=\"E1\"><field_event>onchange</field_event><related_id>M1</related_id></Item></Relationships></Item>");

			var code = MethodsExUtils.GetEventHandlerCode(field, "onchange", false, "return true;");
			Assert.DoesNotContain("(event) === false", code);
			Assert.Contains("return true;", code);
		}

		[Fact]
		public void JsonDictionariesReadTextAndAmlValues()
		{
			Assert.Equal("OK \"1\"", JsonDictionary<string>.ParseDictionary("{\"common.ok\":\"OK \\\"1\\\"\"}")["common.ok"]);
			var foreign = JsonDictionary<Property>.ParseDictionary("{\"p\":\"<Item type='Property' id='P9'><name>cost</name><data_type>decimal</data_type></Item>\"}");
			Assert.Equal("decimal", foreign["p"].DataType);
			Assert.Empty(JsonDictionary<Property>.ParseDictionary(""));
		}

		private static Field NewField(string id, string name, string type, string order, string container)
		{
			return SerializeUtils.GetItemFromAml<Field>("<Item type=\"Field\" id=\"" + id + "\"><name>" + name + "</name><field_type>" + type + "</field_type>"
				+ (order == null ? "" : "<sort_order>" + order + "</sort_order>") + (container == null ? "" : "<container>" + container + "</container>") + "</Item>");
		}

		[Fact]
		public void FieldsGoIntoGroupBoxesOnlyAndKeepTheirOrder()
		{
			var fields = new Item[]
			{
				NewField("1", "a", "text", "5", "label1"),
				NewField("2", "label1", "label", "1", null),
				NewField("3", "box", "groupbox", "20", null),
				NewField("4", "b", "text", "3", "box"),
				NewField("5", "c", "text", "5", null),
				NewField("6", "a", "text", "1", null)
			};
			var top = new FieldsToDraw(fields, new ItemType { IsNull = true }, "edit_form", new FieldToDrawCommonInfo()).GetFields();

			// a's container is not a group box, so a moves to the top; a and c share order 5 and keep their input order;
			// the second "a" is dropped.
			Assert.Equal(new[] { "label1", "a", "c", "box" }, top.Select(field => field.FieldNode.Name).ToArray());
			Assert.Equal(new[] { "b" }, top[3].Fields.Select(field => field.FieldNode.Name).ToArray());
			Assert.Equal(10, new FieldsToDraw(new Item[] { NewField("7", "d", "text", null, null) }, new ItemType(), "add_form", new FieldToDrawCommonInfo()).GetFields()[0].FieldOrder);
		}

		[Fact]
		public void WindowsZonesAreFoundByOffsetThenByName()
		{
			var mapping = new TimeZoneMapping();
			var july = new DateTime(2024, 7, 1, 12, 0, 0);
			var byOffset = mapping.GetWindowsTimeZones(null, TimeZoneMapping.InputType.Label, july, TimeSpan.FromHours(2)).Select(zone => zone.Id).ToList();
			Assert.Contains("Romance Standard Time", byOffset);
			Assert.Contains("South Africa Standard Time", byOffset);
			Assert.DoesNotContain("GMT Standard Time", byOffset);
			Assert.Equal(new[] { "GMT Standard Time" }, mapping.GetWindowsTimeZones("GMT Standard Time", TimeZoneMapping.InputType.Label, july, TimeSpan.FromHours(1)).Select(zone => zone.Id).ToArray());
			// In January the same zone is an hour earlier.
			Assert.Equal(new[] { "GMT Standard Time" }, mapping.GetWindowsTimeZones("Europe/London", TimeZoneMapping.InputType.OlsonName, new DateTime(2024, 1, 10, 12, 0, 0), TimeSpan.Zero).Select(zone => zone.Id).ToArray());
			// An Olson zone outside the table takes the first Windows zone with its offsets.
			Assert.Equal("W. Europe Standard Time", mapping.GetWindowsTimeZone("Europe/Madrid"));
			Assert.Null(mapping.GetOlsonTimeZone("No Such Standard Time"));
		}

		private static WindowsAuth Hook(string query, string clientLogon)
		{
			HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Client/", query), new HttpResponse(new StringWriter()));
			var config = new System.Xml.XmlDocument();
			config.LoadXml("<Innovator>" + clientLogon + "</Innovator>");
			var hook = new WindowsAuth();
			hook.SetApplicationCfg(config);
			return hook;
		}

		[Fact]
		public void DirectUsersGiveHashedPasswordsOfTheirHashLength()
		{
			const string logon = "<ClientLogon allowed_direct_users=\"^admin$\" />";
			var md5 = new string('a', 32);
			var sha = new string('b', 64);
			Assert.Equal("false", Hook("username=admin&password=" + md5, logon).Client_config("hash_password_flag", null));
			Assert.Equal("true", Hook("username=admin&password=plain", logon).Client_config("hash_password_flag", null));

			const string fips = "<ClientLogon allowed_direct_users=\"^admin$\" fipsMode=\"true\" />";
			Assert.Equal("false", Hook("username=admin&password=" + sha, fips).Client_config("hash_password_flag", null));
			Assert.Equal("true", Hook("username=admin&password=" + md5, fips).Client_config("hash_password_flag", null));

			var denied = Hook("username=joe&password=x", logon);
			Assert.Equal("Denied direct joe", denied.Client_config("login_username", null));
			Assert.Equal("true", denied.Client_config("login_hide_password", null));
		}

		/// <summary>
		/// A domain user logs on when no denied_domain_users pattern is set.
		/// </summary>
		[Fact]
		public void DomainUserLogsOnWithoutADeniedList()
		{
			const string logon = "<ClientLogon logon_user_server_variable=\"QUERY_STRING\" logon_user_domain_delimiter=\"|\" allowed_domain_names=\"^corp$\" allowed_domain_users=\".\" />";
			Assert.Equal("joe", Hook("corp|joe", logon).Client_config("login_username", null));
		}
	}
}
