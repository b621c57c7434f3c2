namespace Aras.Server.ItemAnalysis
{
    /// <summary>
    /// Well known static category values for categorising violations.
    /// </summary>
    internal class ViolationCategories
    {
        public const string WhereAttribute = "WhereAttribute";
        public const string ConditionBetweenProperty = "ConditionBetweenProperty";
        public const string ConditionInProperty = "ConditionInProperty";
        public const string SqlSyntaxError = "SqlSyntaxError";
        public const string NotSupportedAction = "NotSupportedAction";
    }
}
