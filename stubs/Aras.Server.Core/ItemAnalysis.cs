// Stand-in for the PLM server core: runs part 018's ItemAnalysisEngine over every item of a request,
// with the server's own analyzer provider, and refuses what it flags.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Aras.Server.ItemAnalysis;
using Aras.Server.ItemAnalysis.Analyzers;
using Aras.Server.ItemAnalysis.Suppressions;

namespace Aras.Server.Core
{
	internal static class ServerItemAnalysis
	{
		internal static readonly string[] StandardActions = { "", "get", "add", "create", "edit", "update", "merge", "delete", "purge" };

		private sealed class AnalyzersProvider : IAnalyzersProvider
		{
			public IReadOnlyCollection<IItemAnalyzer> GetAnalyzers()
			{
				return new List<IItemAnalyzer>
				{
					new ItemActionAnalyzer(StandardActions.Concat(MethodRegistry.Names).ToList()),
					new DeprecateSubSelectInWhereClauseAnalyzer(),
					new CallFunctionInWhereAnalyzer(),
					new ColumnsInWhereMatchItemPropertiesAnalyzer()
				};
			}
		}

		private sealed class NoSuppressionsProvider : SuppressionContentManagerProvider
		{
			public override IEnumerable<ISuppressionContentManager> GetSuppressionManagers()
			{
				return Enumerable.Empty<ISuppressionContentManager>();
			}
		}

		private static readonly Lazy<ItemAnalysisEngine> Engine = new Lazy<ItemAnalysisEngine>(() =>
		{
			// Suppression files ItemAnalysis.Suppressions.*.xml are read from App_Data/ItemAnalysis beside the config.
			var folder = Path.Combine(InnovatorServerConfig.ConfigFolder, "App_Data", "ItemAnalysis");
			SuppressionContentManagerProvider suppressions = Directory.Exists(folder)
				? new FileBaseContentContentManagerProvider(folder)
				: (SuppressionContentManagerProvider)new NoSuppressionsProvider();
			return new ItemAnalysisEngine(new AnalyzersProvider(), ItemSqlViolationSuppressor.CreateSuppressor(suppressions));
		});

		/// <summary>Analyses the item and every item inside it; the first one flagged is refused with its violations.</summary>
		internal static void Check(InnovatorStore store, XmlElement item, IErrorLookup errorLookup)
		{
			foreach (var element in new[] { item }.Concat(item.SelectNodes(".//Item").Cast<XmlElement>()))
			{
				var itemType = store.GetItemType(element.GetAttribute("type"));
				var model = itemType == null ? ItemDatabaseModel.Empty
					: new ItemDatabaseModel(itemType.InstanceData, itemType.Properties.Select(p => new PropertyDatabaseModel(p.ColumnName, p.IsTranslation)).ToList());
				var result = Engine.Value.AnalyzeItem(new ItemModel(element, model));
				if (result.HasVulnerability)
					throw new InnovatorServerException(errorLookup.Lookup("SOAP_ItemAnalysisViolation", string.Join("; ", result.Violations.Select(v => v.ToString()))));
			}
		}
	}
}
