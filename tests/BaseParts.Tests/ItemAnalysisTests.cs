using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Aras.Server.ItemAnalysis;
using Aras.Server.ItemAnalysis.Analyzers;
using Aras.Server.ItemAnalysis.Suppressions;
using Xunit;

namespace BaseParts.Tests
{
	// 018 ItemAnalysisEngine driven as the server drives it: its analyzers, suppression files in a folder,
	// an AML item and the database model of its item type.
	public class ItemAnalysisTests
	{
		private class Analyzers : IAnalyzersProvider
		{
			public IReadOnlyCollection<IItemAnalyzer> GetAnalyzers()
			{
				return new IItemAnalyzer[]
				{
					new ItemActionAnalyzer(new[] { "get" }),
					new CallFunctionInWhereAnalyzer(),
					new ColumnsInWhereMatchItemPropertiesAnalyzer(),
					new DeprecateSubSelectInWhereClauseAnalyzer()
				};
			}
		}

		private static ItemAnalysisResult Analyze(string itemXml)
		{
			string dir = Path.Combine(Path.GetTempPath(), "itemanalysis-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "ItemAnalysis.Suppressions.Test.xml"),
				"<itemAnalysis><suppressions><whereAttribute><template>[PART].state = fn_x(@Parameter)</template></whereAttribute></suppressions></itemAnalysis>");
			var engine = new ItemAnalysisEngine(new Analyzers(), ItemSqlViolationSuppressor.CreateSuppressor(new FileBaseContentContentManagerProvider(dir)));

			var doc = new XmlDocument();
			doc.LoadXml(itemXml);
			var model = new ItemDatabaseModel("PART", new[] { new PropertyDatabaseModel("state", false), new PropertyDatabaseModel("name", false) });
			return engine.AnalyzeItem(new ItemModel(doc.DocumentElement, model));
		}

		private static string[] Messages(IEnumerable<Violation> violations)
		{
			return violations.Select(v => v.ToString()).OrderBy(s => s, StringComparer.Ordinal).ToArray();
		}

		[Fact]
		public void PlainWhereIsClean()
		{
			ItemAnalysisResult result = Analyze("<Item type=\"Part\" action=\"get\" where=\"[PART].state = 'Released' AND name LIKE N'a%' -- note\r\n AND state &lt;&gt; 1.5 AND name IS NOT NULL AND state IN (1, 2) AND [PART].name &lt; GETDATE()\"/>");

			Assert.Empty(result.Violations);
		}

		[Fact]
		public void FunctionCallIsReportedUnlessASuppressionMatches()
		{
			Assert.Equal(new[] { "[WhereAttribute] Call of function fn_y is not allowed" },
				Messages(Analyze("<Item type=\"Part\" action=\"get\" where=\"[PART].state = fn_y('a')\"/>").Violations));

			ItemAnalysisResult suppressed = Analyze("<Item type=\"Part\" action=\"get\" where=\"[PART].state = fn_x('a')\"/>");
			Assert.Empty(suppressed.Violations);
			Assert.Equal(new[] { "[WhereAttribute] Call of function fn_x is not allowed" }, Messages(suppressed.SuppressedViolations));
		}

		[Fact]
		public void SubSelectIsReported()
		{
			Assert.Equal(new[]
				{
					"[WhereAttribute] The column 'id' refers to the unknown item property.",
					"[WhereAttribute] The table 'other' refers to an unknown item type name",
					"[WhereAttribute] WhereAttribute uses not allowed sql token: SELECT"
				},
				Messages(Analyze("<Item type=\"Part\" action=\"get\" where=\"state IN (SELECT other.id FROM other)\"/>").Violations));
		}

		[Fact]
		public void UnionAfterTheConditionIsReported()
		{
			Assert.Equal(new[] { "[WhereAttribute] WhereAttribute uses not allowed sql token: UNION" },
				Messages(Analyze("<Item type=\"Part\" action=\"get\" where=\"state = 'Released' UNION SELECT * FROM [PART]\"/>").Violations));
		}

		[Fact]
		public void ActionAndSyntaxAreChecked()
		{
			Assert.Equal(new[] { "[NotSupportedAction] The action 'delete' is not supported." },
				Messages(Analyze("<Item type=\"Part\" action=\"delete\"/>").Violations));

			string[] syntax = Messages(Analyze("<Item type=\"Part\" action=\"get\" where=\"state = = 1\"/>").Violations);
			Assert.Single(syntax);
			Assert.StartsWith("[SqlSyntaxError] ", syntax[0]);
		}
	}
}
