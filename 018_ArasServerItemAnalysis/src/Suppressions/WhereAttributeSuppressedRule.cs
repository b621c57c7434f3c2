/*
 * Suppresses WhereAttribute violations whose item where attribute matches a SQL template. The
 * constructor parses the template once, throws SuppressionTemplateParseException if it is invalid,
 * and wraps it in an IgnoreParametersSqlFragmentEqualityComparer. IsSatisfiedBy parses the item's
 * where text, caches the result in the context bag, and asks the comparer whether the query fits
 * the template.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  #region using

  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using Microsoft.SqlServer.TransactSql.ScriptDom;

  #endregion

  [DebuggerDisplay("Category = {Category}, Template = {_whereTemplateSql}")]
  internal class WhereAttributeSuppressedRule : ISuppressedRule
  {
    private const string WhereAttributeSqlKey = "WhereAttributeSqlFragment";
    /// <summary>
    /// The same SELECT prefix goes before both template and attribute. A bare condition then parses
    /// as a full statement, and both trees share the same surrounding structure.
    /// </summary>
    private const string SqlCommandPrefix = "SELECT * FROM USERS WHERE ";

    private readonly string _whereTemplateSql;
    private readonly IgnoreParametersSqlFragmentEqualityComparer _queryToTemplateEqualityComparer;

    public string Category
    {
      get { return ViolationCategories.WhereAttribute; }
    }

    public WhereAttributeSuppressedRule(string whereTemplateSql)
    {
      // An empty template is rejected here as well as a null one, before any parsing.
      if (string.IsNullOrEmpty(whereTemplateSql))
      {
        throw new ArgumentNullException("whereTemplateSql");
      }

      _whereTemplateSql = whereTemplateSql;
      var whereTemplate = ParseWhereTemplate();
      _queryToTemplateEqualityComparer = new IgnoreParametersSqlFragmentEqualityComparer(whereTemplate);
    }

    public bool IsSatisfiedBy(ViolationSuppressionContext context)
    {
      var whereAttributeFragment = ExtractWhereAttributeAsSqlFragment(context);
      return whereAttributeFragment != null
          && _queryToTemplateEqualityComparer.IsQuerySuitableForPattern(whereAttributeFragment);
    }

    private static TSqlFragment ExtractWhereAttributeAsSqlFragment(ViolationSuppressionContext context)
    {
      // The cache key is fixed, so every where rule checked for the same context reuses one parse
      // of the item's where attribute.
      if (context.Bag.ContainsKey(WhereAttributeSqlKey))
      {
        return context.Bag.GetAs<TSqlFragment>(WhereAttributeSqlKey);
      }

      IList<ParseError> parseErrors;
      var whereAttributeFragment = ParseWhereAttribute(context.Model, out parseErrors);

      // An unparsable attribute is cached as null, so it matches no template and later rules skip
      // parsing it.
      if (parseErrors.Any())
      {
        whereAttributeFragment = null;
      }

      context.Bag.Add(WhereAttributeSqlKey, whereAttributeFragment);
      return whereAttributeFragment;
    }

    private static TSqlFragment Parse(string whereClause, out IList<ParseError> parseError)
    {
      var sqlCommand = SqlCommandPrefix + whereClause;

      TSqlFragment result;
      // Passing true enables quoted identifiers, so double-quoted names parse as identifiers
      // rather than strings.
      var parser = new TSql100Parser(true);
      using (var stringReader = new StringReader(sqlCommand))
      {
        result = parser.Parse(stringReader, out parseError);
      }
      return result;
    }

    private TSqlFragment ParseWhereTemplate()
    {
      IList<ParseError> parseErrors;
      var result = Parse(_whereTemplateSql, out parseErrors);

      if (parseErrors.Any())
      {
        throw new SuppressionTemplateParseException(_whereTemplateSql);
      }

      return result;
    }

    private static TSqlFragment ParseWhereAttribute(ItemModel model, out IList<ParseError> parseErrors)
    {
      // GetAttribute returns an empty string when the attribute is missing, so in that case only
      // the prefix is parsed.
      return Parse(model.Item.GetAttribute("where"), out parseErrors);
    }
  }
}
