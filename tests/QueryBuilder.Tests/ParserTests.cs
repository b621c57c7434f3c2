using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Xunit;
using static QueryBuilder.Tests.QueryDefinitions;

namespace QueryBuilder.Tests
{
	/// <summary>Part 015: the query definition parser and the expression walk.</summary>
	public class ParserTests
	{
		/// <summary>Every query item offers the properties id, name and source_id.</summary>
		private sealed class Properties : IPropertiesProvider
		{
			public IReadOnlyCollection<QueryItemPropertyModel> GetAvailableProperties(QueryItemModel queryItemModel)
			{
				return new[] { "id", "name", "source_id" }
					.Select(n => new QueryItemPropertyModel(n, n, n, "string", queryItemModel.RefId + "." + n, queryItemModel.RefId)).ToList();
			}
		}

		/// <summary>Writes the kind of each node as the walk reaches it.</summary>
		private sealed class Recorder : ExpressionVisitor
		{
			public readonly List<string> Visited = new List<string>();
			public override void Visit(AndExpression expression) { Visited.Add("and"); }
			public override void Visit(NotExpression expression) { Visited.Add("not"); }
			public override void Visit(EqualExpression expression) { Visited.Add("eq"); }
			public override void Visit(GreaterExpression expression) { Visited.Add("gt"); }
			public override void Visit(NullExpression expression) { Visited.Add("null"); }
			public override void Visit(Constant value) { Visited.Add("constant:" + value.Value); }
			public override void Visit(Count value) { Visited.Add("count:" + string.Join("/", value.RefIdPath)); }
			public override void Visit(Property value) { Visited.Add("property:" + value.QueryItemProperty.Name); }
		}

		private static QueryDefinition Parse(params string[] relationships)
		{
			var item = new Item(null);
			item.loadAML(Definition(null, relationships));
			return new QueryDefinitionParser(new Properties()).Parse(item);
		}

		[Fact]
		public void Parse_BuildsTheItemTreeAndConditions_WalkedChildrenFirst()
		{
			var definition = Parse(
				Item("P", "T1", "Part", "<condition><and><eq><property name='name'/><constant>$n-$$1</constant></eq>"
					+ "<not><null><property name='id'/></null></not><gt><count><query_reference_path>PB</query_reference_path></count><constant>0</constant></gt></and></condition>", new[] { "name" }),
				Item("B", "T2", "BOM", null, new[] { "id" }),
				Reference("S", "", "P"), Reference("PB", "P", "B", ChildOfParent), Parameter("N", "Frame"));

			var root = definition.QueryItem;
			Assert.Equal("P", root.RefId);
			Assert.Equal(new[] { "name" }, root.SelectProperties.Select(p => p.Name));
			var reference = root.OutgoingReferences.Single();
			Assert.Equal("B", reference.ChildQueryItem.RefId);
			var join = Assert.IsType<EqualExpression>(reference.Condition);
			Assert.Same(reference.ChildQueryItem, ((Property)join.FirstOperand).QueryItemProperty.QueryItem);
			Assert.Equal("P", ((Property)join.SecondOperand).QueryItemProperty.QueryItem.RefId);

			var constant = (Constant)((EqualExpression)((AndExpression)root.Condition).Expressions[0]).SecondOperand;
			Assert.Equal("Frame-$1", constant.Value);
			Assert.Equal("$n-$$1", constant.UntaintedValue);

			var recorder = new Recorder();
			root.Condition.Accept(recorder);
			Assert.Equal(new[] { "property:name", "constant:Frame-$1", "eq", "property:id", "null", "not", "count:PB", "constant:0", "gt", "and" }, recorder.Visited);
		}

		[Fact]
		public void SelectProperties_FindAnEqualProperty()
		{
			var definition = Parse(Item("P", "T1", "Part", null, new[] { "name" }), Item("B", "T2", "BOM", null, new[] { "id" }),
				Reference("S", "", "P"), Reference("PB", "P", "B", ChildOfParent));

			// Properties are equal by name in any letter case and by their item's ref id, so a copy's "ID" is "id".
			var bom = definition.QueryItem.OutgoingReferences.Single().ChildQueryItem;
			Assert.True(bom.SelectProperties.Contains(new QueryItemProperty { Name = "ID", QueryItem = bom.Clone() }));
		}

		public static IEnumerable<object[]> BadDefinitions()
		{
			// A tag outside the condition format, an unknown parameter,
			// an unknown property, two start references, and paging that is not a configuration.
			yield return new object[] { typeof(XmlSchemaValidationException), new[] { Item("P", "T1", "Part", "<condition><between><property name='name'/></between></condition>", new string[0]), Reference("S", "", "P") } };
			yield return new object[] { typeof(ArgumentException), new[] { Item("P", "T1", "Part", "<condition><eq><property name='name'/><constant>$missing</constant></eq></condition>", new string[0]), Reference("S", "", "P") } };
			yield return new object[] { typeof(ArgumentException), new[] { Item("P", "T1", "Part", null, new[] { "cost" }), Reference("S", "", "P") } };
			yield return new object[] { typeof(ArgumentException), new[] { Item("P", "T1", "Part", null, new string[0]), Reference("S", "", "P"), Reference("S2", "", "P") } };
			yield return new object[] { typeof(XmlSchemaValidationException), new[] { Item("P", "T1", "Part", null, new string[0], null, "<paging><fetch>1</fetch></paging>"), Reference("S", "", "P") } };
		}

		[Theory]
		[MemberData(nameof(BadDefinitions))]
		public void Parse_RejectsBadDefinitions(Type exceptionType, string[] relationships)
		{
			Assert.IsType(exceptionType, Record.Exception(() => Parse(relationships)));
		}
	}
}
