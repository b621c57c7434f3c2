namespace Aras.Server.ItemAnalysis.Analyzers
{
  #region using

  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using Microsoft.SqlServer.TransactSql.ScriptDom;

  #endregion

  /// <summary>
  /// Flags the first token in the filter whose type is not in the allowed set.
  /// </summary>
  internal sealed class DeprecateSubSelectInWhereClauseAnalyzer : SqlInWhereAttributeAnalyzer
  {
    private static readonly HashSet<TSqlTokenType> AllowedTokenTypes = new HashSet<TSqlTokenType>
    {
      (TSqlTokenType)0,
      (TSqlTokenType)1,
      (TSqlTokenType)4,
      (TSqlTokenType)7,
      (TSqlTokenType)9,
      (TSqlTokenType)14,
      (TSqlTokenType)20,
      (TSqlTokenType)25,
      (TSqlTokenType)26,
      (TSqlTokenType)34,
      (TSqlTokenType)38,
      (TSqlTokenType)39,
      (TSqlTokenType)40,
      (TSqlTokenType)53,
      (TSqlTokenType)55,
      (TSqlTokenType)56,
      (TSqlTokenType)58,
      (TSqlTokenType)83,
      (TSqlTokenType)89,
      (TSqlTokenType)94,
      (TSqlTokenType)96,
      (TSqlTokenType)99,
      (TSqlTokenType)100,
      (TSqlTokenType)101,
      (TSqlTokenType)102,
      (TSqlTokenType)105,
      (TSqlTokenType)112,
      (TSqlTokenType)145,
      (TSqlTokenType)150,
      (TSqlTokenType)168,
      (TSqlTokenType)174,
      (TSqlTokenType)187,
      (TSqlTokenType)188,
      (TSqlTokenType)189,
      (TSqlTokenType)190,
      (TSqlTokenType)191,
      (TSqlTokenType)192,
      (TSqlTokenType)193,
      (TSqlTokenType)194,
      (TSqlTokenType)195,
      (TSqlTokenType)196,
      (TSqlTokenType)197,
      (TSqlTokenType)198,
      (TSqlTokenType)199,
      (TSqlTokenType)200,
      (TSqlTokenType)201,
      (TSqlTokenType)202,
      (TSqlTokenType)203,
      (TSqlTokenType)204,
      (TSqlTokenType)205,
      (TSqlTokenType)206,
      (TSqlTokenType)208,
      (TSqlTokenType)209,
      (TSqlTokenType)210,
      (TSqlTokenType)211,
      (TSqlTokenType)212,
      (TSqlTokenType)213,
      (TSqlTokenType)214,
      (TSqlTokenType)215,
      (TSqlTokenType)216,
      (TSqlTokenType)217,
      (TSqlTokenType)218,
      (TSqlTokenType)221,
      (TSqlTokenType)222,
      (TSqlTokenType)223,
      (TSqlTokenType)224,
      (TSqlTokenType)225,
      (TSqlTokenType)228,
      (TSqlTokenType)229,
      (TSqlTokenType)230,
      (TSqlTokenType)231,
      (TSqlTokenType)232,
      (TSqlTokenType)233,
      (TSqlTokenType)237,
      (TSqlTokenType)238,
      (TSqlTokenType)239
    };

    protected override void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      // Only the first forbidden token is reported, even when there are several.
      var notAllowedToken = FindNotAllowedTokens(whereModel.WhereClause).FirstOrDefault();
      if (notAllowedToken != null)
      {
        itemAnalysisContext.ReportViolation(
          new Violation(
            ViolationInfo.CategoryNameWhereAttribute,
            string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.SqlTokenIsForbiddenInWhereAttributeViolationFormatMessage, notAllowedToken.Text),
            new ViolationLocation(whereModel.Node)));
      }
    }

    private static IEnumerable<TSqlParserToken> FindNotAllowedTokens(WhereClause whereClause)
    {
      var searchCondition = whereClause.SearchCondition;

      // The count subtracts the where clause's start, not the search condition's, so it takes a
      // few extra tokens past the condition, such as the WHERE keyword's length.
      var tokens = searchCondition
        .ScriptTokenStream
        .Skip(searchCondition.FirstTokenIndex)
        .Take(searchCondition.LastTokenIndex - whereClause.FirstTokenIndex + 1);

      return tokens
        .Where(t => !AllowedTokenTypes.Contains(t.TokenType));
    }
  }
}
