/*
 * Rejects where attributes whose search condition contains any token type outside a fixed
 * allow-list of operators, literals, identifiers, punctuation and comments. FindNotAllowedTokens
 * slices the condition's tokens out of the parse's token stream and keeps those whose type is not
 * in AllowedTokenTypes. Only the first offending token is reported, with its text, as a
 * WhereAttribute violation.
 */
namespace Aras.Server.ItemAnalysis.Analyzers
{
  #region using

  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using Microsoft.SqlServer.TransactSql.ScriptDom;

  #endregion

  internal sealed class DeprecateSubSelectInWhereClauseAnalyzer : SqlInWhereAttributeAnalyzer
  {
    /// <summary>
    /// Keywords such as SELECT, FROM, EXEC and UNION are absent from this set, so any of them
    /// inside the condition is reported, for example when the condition contains a nested query.
    /// </summary>
    private static readonly HashSet<TSqlTokenType> AllowedTokenTypes = new HashSet<TSqlTokenType>
    {
      TSqlTokenType.None,
      TSqlTokenType.EndOfFile,
      TSqlTokenType.Add,
      TSqlTokenType.And,
      TSqlTokenType.As,
      TSqlTokenType.Between,
      TSqlTokenType.Case,
      TSqlTokenType.Coalesce,
      TSqlTokenType.Collate,
      TSqlTokenType.Convert,
      TSqlTokenType.CurrentDate,
      TSqlTokenType.CurrentTime,
      TSqlTokenType.CurrentTimestamp,
      TSqlTokenType.Double,
      TSqlTokenType.Else,
      TSqlTokenType.End,
      TSqlTokenType.Escape,
      TSqlTokenType.In,
      TSqlTokenType.Is,
      TSqlTokenType.Like,
      TSqlTokenType.National,
      TSqlTokenType.Not,
      TSqlTokenType.Null,
      TSqlTokenType.NullIf,
      TSqlTokenType.Of,
      TSqlTokenType.On,
      TSqlTokenType.Or,
      TSqlTokenType.Some,
      TSqlTokenType.Then,
      TSqlTokenType.When,
      TSqlTokenType.Precision,
      TSqlTokenType.TryConvert,
      TSqlTokenType.Bang,
      TSqlTokenType.PercentSign,
      TSqlTokenType.Ampersand,
      TSqlTokenType.LeftParenthesis,
      TSqlTokenType.RightParenthesis,
      TSqlTokenType.LeftCurly,
      TSqlTokenType.RightCurly,
      TSqlTokenType.Star,
      TSqlTokenType.MultiplyEquals,
      TSqlTokenType.Plus,
      TSqlTokenType.Comma,
      TSqlTokenType.Minus,
      TSqlTokenType.Dot,
      TSqlTokenType.Divide,
      TSqlTokenType.Colon,
      TSqlTokenType.DoubleColon,
      TSqlTokenType.Semicolon,
      TSqlTokenType.LessThan,
      TSqlTokenType.EqualsSign,
      TSqlTokenType.GreaterThan,
      TSqlTokenType.Circumflex,
      TSqlTokenType.VerticalLine,
      TSqlTokenType.Tilde,
      TSqlTokenType.AddEquals,
      TSqlTokenType.SubtractEquals,
      TSqlTokenType.DivideEquals,
      TSqlTokenType.ModEquals,
      TSqlTokenType.BitwiseAndEquals,
      TSqlTokenType.BitwiseOrEquals,
      TSqlTokenType.BitwiseXorEquals,
      TSqlTokenType.Integer,
      TSqlTokenType.Numeric,
      TSqlTokenType.Real,
      TSqlTokenType.HexLiteral,
      TSqlTokenType.Money,
      TSqlTokenType.DollarPartition,
      TSqlTokenType.AsciiStringOrQuotedIdentifier,
      TSqlTokenType.AsciiStringLiteral,
      TSqlTokenType.UnicodeStringLiteral,
      TSqlTokenType.Identifier,
      TSqlTokenType.QuotedIdentifier,
      TSqlTokenType.SingleLineComment,
      TSqlTokenType.MultilineComment,
      TSqlTokenType.WhiteSpace
    };

    protected override void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext)
    {
      // FirstOrDefault stops the lazy query at the first hit. A condition with several forbidden
      // tokens therefore produces a single violation naming only the earliest.
      var notAllowedToken = FindNotAllowedTokens(whereModel.WhereClause).FirstOrDefault();
      if (notAllowedToken != null)
      {
        itemAnalysisContext.ReportViolation(
          new Violation(
            ViolationCategories.WhereAttribute,
            string.Format(CultureInfo.InvariantCulture, ArasItemAnalysisResources.SqlTokenIsForbiddenInWhereAttributeViolationFormatMessage, notAllowedToken.Text),
            new ViolationLocation(whereModel.Node)));
      }
    }

    private static IEnumerable<TSqlParserToken> FindNotAllowedTokens(WhereClause whereClause)
    {
      var searchCondition = whereClause.SearchCondition;

      // ScriptTokenStream holds the tokens of the whole parsed script, so Skip and Take cut out a
      // slice of it. The start is the search condition's first token index. The count is the
      // search condition's last token index minus the where clause's first token index, plus one:
      // with these at 10 and 2, Take reads 9 tokens.
      var tokens = searchCondition
        .ScriptTokenStream
        .Skip(searchCondition.FirstTokenIndex)
        .Take(searchCondition.LastTokenIndex - whereClause.FirstTokenIndex + 1);

      return tokens
        .Where(t => !AllowedTokenTypes.Contains(t.TokenType));
    }
  }
}
