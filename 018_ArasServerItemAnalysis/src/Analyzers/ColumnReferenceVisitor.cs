/*
 * Gathers each column reference expression met while a T-SQL fragment accepts it into
 * ColumnReferences, in visiting order. Analyzers use it to check which columns a where clause
 * names.
 */
namespace Aras.Server.ItemAnalysis.Analyzers
{
  using System.Collections.Generic;
  using Microsoft.SqlServer.TransactSql.ScriptDom;

  internal sealed class ColumnReferenceVisitor : TSqlConcreteFragmentVisitor
  {
    public ICollection<ColumnReferenceExpression> ColumnReferences { get; }

    public ColumnReferenceVisitor()
    {
      ColumnReferences = new List<ColumnReferenceExpression>();
    }

    public override void ExplicitVisit(ColumnReferenceExpression node)
    {
      ColumnReferences.Add(node);
    }
  }
}
