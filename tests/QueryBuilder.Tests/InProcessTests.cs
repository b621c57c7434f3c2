/*
 * Runs the query executor inside the test process. A temporary folder receives copies of the
 * web/Server config and data file, PLM_SERVER_CONFIG_DIR points at it, and the store is opened
 * once for the class. Each run builds a call context for a fixed user, loads the definition AML
 * and calls the execute-query method's Main. Main fills a SOAP result document that the tests read
 * by XPath. Because the store is a static initializer, the copy and the variable are in place
 * before InnovatorStore.Get runs.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;
using Xunit;
using static QueryBuilder.Tests.QueryDefinitions;

namespace QueryBuilder.Tests
{
	/// <summary>The core stand-in in this process, on the /Server config and data file.</summary>
	public class InProcessTests
	{
		private static readonly InnovatorStore Store = OpenStore();

		private static InnovatorStore OpenStore()
		{
			// A new GUID-named folder per run keeps repeated runs from sharing one data file.
			var folder = Path.Combine(Path.GetTempPath(), "plm-qb-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "App_Data"));
			// Five levels up from the test binaries to the repository's web/Server. Copying leaves
			// the files there untouched by the tests.
			var web = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../web/Server");
			File.Copy(Path.Combine(web, "InnovatorServerConfig.xml"), Path.Combine(folder, "InnovatorServerConfig.xml"));
			File.Copy(Path.Combine(web, "App_Data/InnovatorSeed.xml"), Path.Combine(folder, "App_Data/InnovatorSeed.xml"));
			Environment.SetEnvironmentVariable("PLM_SERVER_CONFIG_DIR", folder);
			return InnovatorStore.Get("InnovatorSolutions");
		}

		private static CallContextInternal Context()
		{
			// No IInnovatorContext is passed; the user is set on the shared store right after.
			var context = new CallContextInternal((IInnovatorContext)null);
			context.SetUser(Store, "30B991F927274FA3829655F50C99472E");
			return context;
		}

		private static string TypeId(string name)
		{
			// The id comes from the item type cache of a new context, without an AML request.
			return Context().CacheItemType.GetItemTypeIdFromCache(name);
		}

		private static XmlDocument Run(string aml)
		{
			var inDom = new XmlDocument();
			inDom.LoadXml(aml);
			var outDom = BaseXml.CreateNewXMLDocument();
			// The SOAP result shell must exist before Main runs, because the results are read
			// under //Result.
			Soap.CreateResult(outDom);
			// Each run builds the method over a helper wrapping a newly made context.
			new ExecuteQueryMethodFactory().Create(new ExternalMethodsFactoryHelper(Context())).Main(inDom, outDom, null);
			return outDom;
		}

		private static string[] RootItemNumbers(XmlDocument result)
		{
			// This path matches only top-level result items; nested items sit under Relationships
			// and are not counted.
			return result.SelectNodes("//Result/Item/item_number").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
		}

		[Fact]
		public void CountCondition_BecomesASubqueryOfTheGet()
		{
			// The count of each part's BOM lines comes from the sub-query the count property's SQL builder
			// writes while the get runs (QueryBuilt): parts with lines, then the part without.
			var partType = TypeId("Part");
			// op is the comparison written into the condition: gt keeps parts that have BOM lines
			// and eq keeps parts with none. The Item helper always sorts item_number descending.
			Func<string, XmlDocument> partsWhereCount = op => Run(Definition(null,
				Item("P", partType, "Part", "<condition><" + op + "><count><query_reference_path>PB</query_reference_path></count><constant>0</constant></" + op + "></condition>", new[] { "item_number" }, "item_number"),
				Item("B", TypeId("Part BOM"), "BOM", null, new[] { "quantity" }),
				Reference("S", "", "P"), Reference("PB", "P", "B", ChildOfParent)));

			var withLines = partsWhereCount("gt");
			// Descending order puts P-1001 before P-1000; P-1002, which has no lines, is left out.
			Assert.Equal(new[] { "P-1001", "P-1000" }, RootItemNumbers(withLines));
			// The nested quantities appear in the order of their root parts.
			Assert.Equal(new[] { "36", "2" }, withLines.SelectNodes("//Result/Item/Relationships/Item/quantity").Cast<XmlNode>().Select(n => n.InnerText));
			Assert.Equal(new[] { "P-1002" }, RootItemNumbers(partsWhereCount("eq")));
		}

		[Fact]
		public void OffsetFetch_PagesTheSortedItems()
		{
			// Sorted descending, the parts are P-1002, P-1001, P-1000. Offset 1 skips P-1002 and
			// fetch 1 keeps only P-1001.
			var result = Run(Definition(null,
				Item("P", TypeId("Part"), "Part", null, new[] { "item_number" }, "item_number", "<configuration><option><fetch>1</fetch><offset>1</offset></option></configuration>"),
				Reference("S", "", "P")));
			Assert.Equal(new[] { "P-1001" }, RootItemNumbers(result));

			// Below the root, each parent gets its own page: the rows are counted per parent id.
			var partType = TypeId("Part");
			// PO joins each part to every other part, because the ids must differ. fetchCondition
			// limits only rows reached through PO, so each parent keeps its first other part in
			// descending order. For example, P-1002 keeps P-1001 and P-1001 keeps P-1002.
			var others = Run(Definition(null,
				Item("P", partType, "Part", null, new[] { "item_number" }, "item_number"),
				Item("O", partType, "Other", null, new[] { "item_number" }, "item_number",
					"<configuration><option><fetchCondition><eq><property name='QB_query_reference_ref_id'/><constant>PO</constant></eq></fetchCondition><fetch>1</fetch></option></configuration>"),
				Reference("S", "", "P"),
				Reference("PO", "P", "O", "<condition><ne><property name='id'/><property name='id' query_items_xpath='parent::Item'/></ne></condition>")));
			// Each entry is the root's item_number, a colon, then its nested item_numbers joined
			// by commas.
			Assert.Equal(new[] { "P-1002:P-1001", "P-1001:P-1002", "P-1000:P-1002" },
				others.SelectNodes("//Result/Item").Cast<XmlElement>().Select(i => i.SelectSingleNode("item_number").InnerText + ":"
					+ string.Join(",", i.SelectNodes("Relationships/Item/item_number").Cast<XmlNode>().Select(n => n.InnerText))));
		}
	}
}
