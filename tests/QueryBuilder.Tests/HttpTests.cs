/*
 * Exercises the query-builder server methods over HTTP through the IOM client. Each test logs in,
 * looks up item type ids by name, sends AML built with QueryDefinitions, and checks the items that
 * come back. The tests depend on the server's data. The part P-1000 must be named Frame, with a
 * BOM line of quantity 2 whose related part is Wheel.
 */
using System;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Xunit;
using static QueryBuilder.Tests.QueryDefinitions;

namespace QueryBuilder.Tests
{
	/// <summary>Part 014's server methods as a client calls them, on /Server (PLM_BASE_URL, default http://127.0.0.1:8780).</summary>
	public class HttpTests
	{
		/// <summary>
		/// The trailing slash is trimmed first, so a PLM_BASE_URL given with or without one yields
		/// the same URL.
		/// </summary>
		private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Server/";

		private static Innovator Login()
		{
			var connection = IomFactory.CreateHttpServerConnection(BaseUrl, "InnovatorSolutions", "admin", "innovator");
			var login = connection.Login();
			// A failed login stops the test here with the server's error text, rather than later
			// on an unauthenticated call.
			Assert.False(login.isError(), login.getErrorString());
			return IomFactory.CreateInnovator(connection);
		}

		/// <summary>
		/// Query items take the item type's id, not its name, so each test resolves the name
		/// through a get on ItemType.
		/// </summary>
		private static string TypeId(Innovator innovator, string name)
		{
			var itemType = innovator.newItem("ItemType", "get");
			itemType.setProperty("name", name);
			return itemType.apply().getID();
		}

		[Fact]
		public void ExecuteQueryDefinition_ReturnsTheItemsNestedAlongTheReferences()
		{
			var innovator = Login();
			var definition = innovator.newItem();
			// P is the root part, filtered through the $number parameter. B holds its BOM lines,
			// joined by source_id, and C is the part each line relates to, joined by related_id.
			// S, with an empty parent, marks P as the start.
			definition.loadAML(Definition(null,
				Item("P", TypeId(innovator, "Part"), "Part", "<condition><eq><property name='item_number'/><constant>$number</constant></eq></condition>", new[] { "item_number", "name" }),
				Item("B", TypeId(innovator, "Part BOM"), "BOM", null, new[] { "quantity" }),
				Item("C", TypeId(innovator, "Part"), "Child", null, new[] { "name" }),
				Reference("S", "", "P"), Reference("PB", "P", "B", ChildOfParent), Reference("BC", "B", "C", RelatedOfParent),
				Parameter("number", "P-1000")));

			var result = definition.apply();
			Assert.False(result.isError(), result.getErrorString());
			// Only one root part matches P-1000; the BOM line and the child part come back nested
			// inside it.
			Assert.Equal(1, result.getItemCount());
			Assert.Equal("Frame", result.getProperty("name"));
			// The nesting follows the reference chain. The BOM line is under the part's
			// Relationships, and the child part is under the BOM line's Relationships.
			var bom = (XmlElement)result.node.SelectSingleNode("Relationships/Item");
			Assert.Equal("2", bom.SelectSingleNode("quantity").InnerText);
			Assert.Equal("Wheel", bom.SelectSingleNode("Relationships/Item/name").InnerText);
		}

		[Fact]
		public void GetAvailableProperties_ListsTheItemTypesPropertiesWithRefIds()
		{
			var innovator = Login();
			var partType = TypeId(innovator, "Part");
			// The query item ref id passed here is echoed in each returned property's
			// query_item_ref_id.
			Func<string, Item> properties = refId => innovator.applyMethod("qry_GetAvailableProperties", "<item_type>" + partType + "</item_type><ref_id>" + refId + "</ref_id>");

			var result = properties("R1");
			Assert.False(result.isError(), result.getErrorString());
			// ToDictionary throws on a repeated name, so this also requires each property to be
			// listed once.
			var names = Enumerable.Range(0, result.getItemCount()).Select(i => result.getItemByIndex(i)).ToDictionary(i => i.getProperty("name"));
			Assert.Superset(new[] { "id", "item_number", "cost", "QB_query_reference_ref_id", "QB_query_reference_path" }.ToHashSet(), names.Keys.ToHashSet());
			Assert.Equal("qry_QueryItemAvailableProperty", names["cost"].getType());
			Assert.Equal("decimal", names["cost"].getProperty("data_type"));
			Assert.Equal("R1", names["cost"].getProperty("query_item_ref_id"));
			// A ref id is the hash of the query item's ref id and the property (by name for system properties),
			// so it is the same on each call and differs between query items.
			var again = properties("R1");
			var other = properties("R2");
			Func<Item, string, string> refIdOf = (items, name) => Enumerable.Range(0, items.getItemCount()).Select(i => items.getItemByIndex(i)).Single(i => i.getProperty("name") == name).getProperty("ref_id");
			Assert.Matches("^[0-9A-F]{32}$", names["id"].getProperty("ref_id"));
			Assert.Equal(names["cost"].getProperty("ref_id"), refIdOf(again, "cost"));
			// For the same property, only the last 16 characters agree between R1 and R2 while the
			// full ids differ. So the first 16 carry the query item's part of the hash.
			Assert.Equal(names["id"].getProperty("ref_id").Substring(16), refIdOf(other, "id").Substring(16));
			Assert.NotEqual(names["id"].getProperty("ref_id"), refIdOf(other, "id"));
		}
	}
}
