/*
 * Suppression rules that match the SQL of a flagged property condition against a template. The
 * subclass format string wraps both the template and the violation node's text in a fixed SELECT
 * command, the T-SQL 100 parser parses each, and the comparer then checks the two token streams.
 * The template is parsed once in the constructor, and errors throw
 * SuppressionTemplateParseException. The violation SQL is parsed at most once per suppression
 * context and cached in its bag, with null stored when it fails. The subclasses differ only in the
 * wrapping (BETWEEN or an IN list), the cache key and the category.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    [DebuggerDisplay("Category = {Category}, Template = {_propertyConditionTemplateSql}")]
    internal abstract class PropertyConditionSuppressedRule : ISuppressedRule
    {
        private readonly string _propertyConditionTemplateSql;
        protected readonly IgnoreParametersSqlFragmentEqualityComparer QueryToTemplateEqualityComparer;

        protected abstract string PropertyConditionSqlKey { get; }
        protected abstract string SqlCommandPrefix { get; }

        public abstract string Category { get; }

        /// <summary>
        /// The constructor parses the template, which reads the abstract SqlCommandPrefix before
        /// the subclass constructor runs; the subclasses here return constants, so this works.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected PropertyConditionSuppressedRule(string conditionTemplate)
        {
            if (string.IsNullOrEmpty(conditionTemplate))
                throw new ArgumentNullException("conditionTemplate");

            _propertyConditionTemplateSql = conditionTemplate;
            TSqlFragment query = ParseTemplate();
            QueryToTemplateEqualityComparer = new IgnoreParametersSqlFragmentEqualityComparer(query);
        }

        private TSqlFragment ParseTemplate()
        {
            IList<ParseError> errors;
            var result = Parse(_propertyConditionTemplateSql, out errors);
            if (errors.Any())
            {
                throw new SuppressionTemplateParseException(_propertyConditionTemplateSql);
            }

            return result;
        }

        private TSqlFragment Parse(string propertyConditionClause, out IList<ParseError> parseError)
        {
            // Example: with the IN prefix, the template @ParametersList becomes SELECT * FROM
            // [USERS] WHERE [ID] IN (@ParametersList).
            string command = string.Format(CultureInfo.InvariantCulture, SqlCommandPrefix, propertyConditionClause);
            TSqlFragment result;
            // The true argument turns on quoted identifiers for the parser.
            var parser = new TSql100Parser(true);
            using (var input = new StringReader(command))
            {
                result = parser.Parse(input, out parseError);
            }
            return result;
        }

        /// <summary>
        /// This methods examines the violating SQL, and sees if it matches the pattern. 
        /// It does not check for anything else in regards to the violation except the SQL pattern. 
        /// </summary>
        public bool IsSatisfiedBy(ViolationSuppressionContext context)
        {
            TSqlFragment patternSql = ExtractPropertyConditionAttributeAsSqlFragment(context);
            // A null fragment means the violation SQL did not parse, and then the rule never
            // matches.
            return (patternSql != null) && QueryToTemplateEqualityComparer.IsQuerySuitableForPattern(patternSql);
        }

        private TSqlFragment ExtractPropertyConditionAttributeAsSqlFragment(ViolationSuppressionContext context)
        {
            // ContainsKey rather than a null check, so a cached null from a failed parse is not
            // parsed again.
            if (context.Bag.ContainsKey(PropertyConditionSqlKey))
            {
                return context.Bag.GetAs<TSqlFragment>(PropertyConditionSqlKey);
            }

            IList<ParseError> errors;
            // The node text is wrapped with the same prefix as the template, so both token streams
            // begin with the same tokens.
            TSqlFragment fragment = Parse(context.Violation.Location.Node.InnerText, out errors);
            if (errors.Any())
            {
                fragment = null;
            }

            context.Bag.Add(PropertyConditionSqlKey, fragment);
            return fragment;
        }
    }

    [DebuggerDisplay("Category = {Category}, Template = {PropertyConditionTemplateSql}")]
    internal class PropertyConditionBetweenSuppressedRule : PropertyConditionSuppressedRule
    {
        /// <summary>
        /// Keys differ between subclasses because each wraps the text differently, so an IN rule
        /// and a BETWEEN rule checking the same violation keep separate cached parses.
        /// </summary>
        protected override string PropertyConditionSqlKey => "PropertyConditionBetweenSqlKey";
        protected override string SqlCommandPrefix => "SELECT * FROM [USERS] WHERE [ID] BETWEEN {0}";
        public override string Category => ViolationCategories.ConditionBetweenProperty;

        public PropertyConditionBetweenSuppressedRule(string conditionTemplate) : base(conditionTemplate)
        { }
    }

    [DebuggerDisplay("Category = {Category}, Template = {PropertyConditionTemplateSql}")]
    internal class PropertyConditionInSuppressedRule : PropertyConditionSuppressedRule
    {
        protected override string PropertyConditionSqlKey => "PropertyConditionInSqlKey";
        protected override string SqlCommandPrefix => "SELECT * FROM [USERS] WHERE [ID] IN ({0})";
        public override string Category => ViolationCategories.ConditionInProperty;

        public PropertyConditionInSuppressedRule(string conditionTemplate) : base(conditionTemplate)
        { }
    }
}
