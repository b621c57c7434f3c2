/*
 * Holds the active suppression rules and answers whether a violation is suppressed.
 * UpdateSuppressedRules rebuilds the set by reading XML from each content manager in turn and
 * building rules through SuppressedRuleFactory. IsSuppressedRule filters the rules by category and
 * asks each match about the violation context. The set starts empty, so nothing is suppressed
 * until UpdateSuppressedRules has run.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  #region using

  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Xml;
  using System.Diagnostics.CodeAnalysis;

  #endregion

  internal class SuppressionManager
  {
    private readonly IReadOnlyCollection<ISuppressionContentManager> _contentManagers;
    private readonly ISet<ISuppressedRule> _suppressedRules;

    public SuppressionManager(IReadOnlyCollection<ISuppressionContentManager> contentManagers)
    {
      _contentManagers = contentManagers;
      _suppressedRules = new HashSet<ISuppressedRule>();
    }

    public void UpdateSuppressedRules()
    {
      // Clearing first means rules removed from a source disappear on reload instead of lingering
      // from the previous load.
      ClearSuppressedRules();
      foreach (var contentManager in _contentManagers)
      {
        LoadSuppressedRules(contentManager.ReadSuppressionXmlContents());
      }
    }

    public bool IsSuppressedRule(ViolationSuppressionContext context)
    {
      Violation violation = context.Violation;

      // The category compare ignores case. A violation is suppressed if any rule of its category
      // is satisfied; with no rules loaded, the answer is false.
      return _suppressedRules
          .Where(r => string.Equals(r.Category, violation.Category, System.StringComparison.OrdinalIgnoreCase))
          .Any(r => r.IsSatisfiedBy(context));
    }

    private void ClearSuppressedRules()
    {
      _suppressedRules.Clear();
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    private void LoadSuppressedRules(string xmlContents)
    {
      if (string.IsNullOrEmpty(xmlContents))
      {
        return;
      }

      // A null resolver keeps external entities and DTDs from being fetched. Comments, whitespace
      // and processing instructions are dropped so they never appear as rule nodes.
      var settings = new XmlReaderSettings
      {
        XmlResolver = null,
        IgnoreComments = true,
        IgnoreWhitespace = true,
        IgnoreProcessingInstructions = true
      };
      
      using (var reader = XmlReader.Create(new StringReader(xmlContents), settings))
      {
        ReadSuppressionRules(reader);
      }
    }

    [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
    private void ReadSuppressionRules(XmlReader xmlReader)
    {
      var xmlDocument = new XmlDocument { XmlResolver = null };
      xmlDocument.Load(xmlReader);
        
      // Each child element of suppressions is one rule. Its element name becomes the category
      // passed to the factory, and the inner text of its template child becomes the template. A
      // rule element without a template child throws when that child is read.
      foreach (XmlNode ruleNode in xmlDocument.SelectNodes("/itemAnalysis/suppressions/*"))
      {
        var category = ruleNode.Name;
        var template = ruleNode["template"].InnerText;

        var ruleItem = SuppressedRuleFactory.CreateRule(category, template);
        AddSuppressedRuleItem(ruleItem);
      }
    }

    private void AddSuppressedRuleItem(ISuppressedRule ruleItem)
    {
      if (!_suppressedRules.Contains(ruleItem))
      {
        _suppressedRules.Add(ruleItem);
      }
    }
  }
}
