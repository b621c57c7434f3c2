/*
 * Maps a suppression category string to a rule built from its template, matching whereAttribute,
 * conditionInProperty or conditionBetweenProperty case-sensitively. Any other value, including
 * null, throws UnknownSuppressionException, and the property-condition rules parse their template
 * here, so a bad template fails at creation.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
    internal static class SuppressedRuleFactory
    {
        public static ISuppressedRule CreateRule(string category, string template)
        {
            switch (category)
            {
                case "whereAttribute":
                    return new WhereAttributeSuppressedRule(template);
                case "conditionInProperty":
                    return new PropertyConditionInSuppressedRule(template);
                case "conditionBetweenProperty":
                    return new PropertyConditionBetweenSuppressedRule(template);
                default:
                    throw new UnknownSuppressionException(category);
            }
        }
    }
}
