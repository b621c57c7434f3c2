/*
 * Describes one join: the parent and child query items, the reference name and the condition.
 */
namespace Aras.QueryBuilder
{
    internal class JoinPredicate
    {
        public string ReferenceName {get;set;}
        
        public QueryItem ParentQuery { get; set; }

        public QueryItem ChildQuery { get; set; }

        public Expression Condition {get; set;}
    }
}
