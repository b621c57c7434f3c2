/*
 * Base for analyzers that inspect the SQL in an item's where attribute. Analyze parses the
 * attribute once per analysis context and caches the resulting WhereAttributeModel in the
 * context's property bag, where later subclasses reuse it. The subclass's AnalyzeWhereAttribute
 * runs only when a parsed clause exists. An empty attribute is skipped, and one that fails to
 * parse is reported as SqlSyntaxError instead.
 */
namespace Aras.Server.ItemAnalysis.Analyzers
{
  #region using

  using System.Collections.Generic;
  using System.Linq;
  using System.Xml;

  #endregion

  /// <summary>
  /// Pairs the XML attribute, used as the location of reported violations, with the where clause
  /// parsed from its value.
  /// </summary>
  internal class WhereAttributeModel
  {
    public XmlNode Node { get; }
    public Microsoft.SqlServer.TransactSql.ScriptDom.WhereClause WhereClause { get; }

    public WhereAttributeModel(XmlNode node, Microsoft.SqlServer.TransactSql.ScriptDom.WhereClause whereClause)
    {
      Node = node;
      WhereClause = whereClause;
    }
  }

  internal abstract class SqlInWhereAttributeAnalyzer : IItemAnalyzer
  {
    private const string WhereAttributeName = "where";
    private const string WhereAttributeModelKey = "WhereAttributeModelKey";

    protected readonly WhereClauseParser Parser;

    protected SqlInWhereAttributeAnalyzer()
    {
      Parser = new WhereClauseParser();
    }

    public void Analyze(ItemAnalysisContext itemAnalysisContext)
    {
      var whereModel = CreateItemModelFromWhereAttribute(itemAnalysisContext);
      if (whereModel == null)
      {
        return;
      }
      AnalyzeWhereAttribute(whereModel, itemAnalysisContext);
    }

    protected abstract void AnalyzeWhereAttribute(WhereAttributeModel whereModel, ItemAnalysisContext itemAnalysisContext);

    private WhereAttributeModel CreateItemModelFromWhereAttribute(ItemAnalysisContext itemAnalysisContext)
    {
      // All subclasses running on the same context share the cache entry under one fixed key, so
      // only the first one to run parses the text.
      return GetFromCache(itemAnalysisContext) ?? CreateFromItemWhereAttributeAndCache(itemAnalysisContext);
    }

    private static WhereAttributeModel GetFromCache(ItemAnalysisContext itemAnalysisContext)
    {
      return itemAnalysisContext.PropertyBag.GetAs<WhereAttributeModel>(WhereAttributeModelKey);
    }

    private WhereAttributeModel CreateFromItemWhereAttributeAndCache(ItemAnalysisContext itemAnalysisContext)
    {
      var whereAttributeNode = ExtractWhereAttributeFromItem(itemAnalysisContext.Model.Item);
      var sqlQuery = whereAttributeNode?.Value;

      // A missing or empty attribute returns null without caching, so subclasses do nothing for
      // the item.
      if (string.IsNullOrEmpty(sqlQuery))
      {
        return null;
      }

      IList<Microsoft.SqlServer.TransactSql.ScriptDom.ParseError> parseErrors;
      var whereClause = Parser.ParseWhereClause(sqlQuery, out parseErrors);

      // A failed parse is reported and returns null without caching, so each later subclass on the
      // same context parses the text again.
      if (parseErrors.Any())
      {
        var violation = new Violation(
          ViolationCategories.SqlSyntaxError,
          WhereClauseParser.ComposeParseErrorMessage(parseErrors),
          new ViolationLocation(whereAttributeNode));
        itemAnalysisContext.ReportViolation(violation);
        return null;
      }

      var whereAttributeModel = new WhereAttributeModel(whereAttributeNode, whereClause);
      itemAnalysisContext.PropertyBag.Add(WhereAttributeModelKey, whereAttributeModel);

      return whereAttributeModel;
    }

    private static XmlAttribute ExtractWhereAttributeFromItem(XmlElement item)
    {
      return item.GetAttributeNode(WhereAttributeName);
    }
  }
}
