/*
 * Checks that the columns named in an item's where attribute belong to the item's own table.
 * WhereClauseParser supplies the column references. Each column name is looked up among the
 * property column names of the database model, and any table name on the reference is compared
 * with the model's table name. Each mismatch is reported as a WhereAttribute violation on the
 * attribute node.
 */
namespace Aras.Server.ItemAnalysis.Analyzers
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Globalization;
  using Microsoft.SqlServer.TransactSql.ScriptDom;

  internal sealed class ColumnsInWhereMatchItemPropertiesAnalyzer : SqlInWhereAttributeAnalyzer
  {
    protected override void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      // With an empty database model there is nothing to compare against, so the check is skipped
      // rather than flagging every column.
      if (itemAnalysisContext.Model.DatabaseModel.IsEmpty)
      {
        return;
      }

      ColumnReferencesShouldMatchItemPropertyColumns(
        WhereClauseParser.FindColumnReferences(whereModel.WhereClause),
        whereModel,
        itemAnalysisContext);
    }

    private static void ColumnReferencesShouldMatchItemPropertyColumns(ICollection<ColumnReferenceExpression> columnReferences, WhereAttributeModel whereModel, ItemAnalysisContext context)
    {
      var itemTableName = context.Model.DatabaseModel.TableName;
      // The set ignores case, so a reference to ITEM_NUMBER matches a property column stored as
      // item_number.
      var itemDatabaseColumnNames = new HashSet<string>(context.Model.DatabaseModel.Properties.Select(p => p.ColumnName), System.StringComparer.OrdinalIgnoreCase);
      foreach (var columnReference in columnReferences)
      {
        var columnName = WhereClauseParser.ExtractColumnName(columnReference);
        // The column and table checks are independent, so one reference can yield two violations.
        // An unknown column used three times is reported three times.
        if (!itemDatabaseColumnNames.Contains(columnName))
        {
          ReportColumnNameViolation(columnName, whereModel, context);
        }

        var tableName = WhereClauseParser.ExtractTableName(columnReference);
        // A reference with no extracted table name passes. Otherwise the name must equal the
        // item's table name ignoring case: with table PART, a reference qualified by part passes
        // and one qualified by DOC is reported.
        if (!string.IsNullOrEmpty(tableName) && !tableName.Equals(itemTableName, System.StringComparison.OrdinalIgnoreCase))
        {
          ReportTableNameViolation(tableName, whereModel, context);
        }
      }
    }

    private static void ReportColumnNameViolation(string columnName, WhereAttributeModel whereModel, ItemAnalysisContext context)
    {
      var violation = new Violation(
        ViolationCategories.WhereAttribute,
        string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.ColumnNotReferToItemPropertyViolationFormatMessage, columnName),
        new ViolationLocation(whereModel.Node));
      context.ReportViolation(violation);
    }

    private static void ReportTableNameViolation(string tableName, WhereAttributeModel whereModel, ItemAnalysisContext context)
    {
      var violation = new Violation(
        ViolationCategories.WhereAttribute,
        string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.TableNameNotReferToItemTypeNameViolationFormatMessage, tableName),
        new ViolationLocation(whereModel.Node));
      context.ReportViolation(violation);
    }
  }
}
