namespace Aras.Server.ItemAnalysis
{
  using System.Collections.Generic;

  /// <summary>
  /// Supplies the collection of item analyzers that an analysis runs.
  /// </summary>
  internal interface IAnalyzersProvider
  {
    IReadOnlyCollection<IItemAnalyzer> GetAnalyzers();
  }
}
