namespace Aras.Server.ItemAnalysis
{
  /// <summary>
  /// A single analysis rule: it inspects one item context and reports violations through it.
  /// </summary>
  internal interface IItemAnalyzer
  {
    void Analyze(ItemAnalysisContext itemAnalysisContext);
  }
}
