namespace Aras.Server.ItemAnalysis.Suppressions
{
  /// <summary>
  /// A suppression rule matched first by violation category, then tested against a violation
  /// context.
  /// </summary>
  internal interface ISuppressedRule
  {
    string Category { get; }

    bool IsSatisfiedBy(ViolationSuppressionContext context);
  }
}
