/*
 * Condition node with no data that the traversal visits as a leaf.
 */
namespace Aras.QueryBuilder
{
    internal class TrueExpression : Expression
    {
    }
}
