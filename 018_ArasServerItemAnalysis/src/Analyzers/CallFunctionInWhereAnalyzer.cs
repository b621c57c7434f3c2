/*
 * Flags every function call in an item's where attribute whose name is not GETUTCDATE or GETDATE.
 * The base analyzer hands over the parsed where clause. FindUsedFunctionNames walks it with
 * FunctionCallVisitor to gather the call names. FunctionsShouldBeAllowed then reports one
 * WhereAttribute violation per disallowed call, each pointing at the attribute node.
 */
namespace Aras.Server.ItemAnalysis.Analyzers
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using Microsoft.SqlServer.TransactSql.ScriptDom;
  
  internal class CallFunctionInWhereAnalyzer : SqlInWhereAttributeAnalyzer
  {
    /// <summary>
    /// Names are compared ignoring case, so getdate() passes just as GETDATE() does.
    /// </summary>
    private static readonly string[] AllowedFunctionNames = new[] { "GETUTCDATE", "GETDATE" };

    protected override void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      FunctionsShouldBeAllowed(FindUsedFunctionNames(whereModel.WhereClause), whereModel, itemAnalysisContext);
    }

    private static void FunctionsShouldBeAllowed(IEnumerable<Identifier> functions, WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      // Nothing is deduplicated, so a disallowed name used twice in the clause yields two separate
      // violations.
      foreach (var notAllowedFunctionName in functions
        .Select(i => i.Value)
        .Where(n => !AllowedFunctionNames.Contains(n, StringComparer.OrdinalIgnoreCase)))
      {
        var violation = new Violation(
            ViolationCategories.WhereAttribute,
            string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.CallOfFunctionIsNotAllowedViolationFormatMessage, notAllowedFunctionName),
            new ViolationLocation(whereModel.Node));
        itemAnalysisContext.ReportViolation(violation);
      }
    }

    private static IEnumerable<Identifier> FindUsedFunctionNames(TSqlFragment fragment)
    {
      var visitor = new FunctionCallVisitor();
      fragment.Accept(visitor);
      // The lazy Select runs over the list the visitor filled during Accept, so the names come in
      // visiting order.
      return visitor.FunctionCalls.Select(c => c.FunctionName);
    }
  }

  /// <summary>
  /// Gathers function call nodes while a fragment accepts it. The list fills only through Accept,
  /// so read FunctionCalls after that call.
  /// </summary>
  internal sealed class FunctionCallVisitor : TSqlConcreteFragmentVisitor
  {
    public IReadOnlyCollection<FunctionCall> FunctionCalls => _functionCalls;
    private readonly List<FunctionCall> _functionCalls;

    public FunctionCallVisitor()
    {
      _functionCalls = new List<FunctionCall>();
    }

    public override void ExplicitVisit(FunctionCall node)
    {
      _functionCalls.Add(node);
    }
  }
}
