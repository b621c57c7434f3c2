/*
 * Reports a NotSupportedAction violation on any item whose action attribute is not exactly one of
 * the action names supplied at construction.
 */
namespace Aras.Server.ItemAnalysis.Analyzers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Globalization;

  internal class ItemActionAnalyzer : IItemAnalyzer
  {
    private IReadOnlyCollection<string> _allowedActions;

    public ItemActionAnalyzer(IReadOnlyCollection<string> allowedActions)
    {
      if (allowedActions == null)
      {
        throw new ArgumentNullException(nameof(allowedActions));
      }

      _allowedActions = allowedActions;
    }

    public void Analyze(ItemAnalysisContext itemAnalysisContext)
    {
      var itemModel = itemAnalysisContext.Model;

      // A missing action attribute becomes an empty string, which passes only if the allowed list
      // itself contains an empty string.
      string action = itemModel.Item.GetAttributeNode("action")?.Value ?? String.Empty;

      // The == operator is an ordinal, case-sensitive match, so add and Add count as different
      // actions.
      if (!_allowedActions.Any(allowedAction => allowedAction == action))
      {
        var violation = new Violation(
          "NotSupportedAction",
          String.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.NotSupportedAction, action),
          new ViolationLocation(itemModel.Item));
        itemAnalysisContext.ReportViolation(violation);
      }
    }
  }
}
