/*
 * Abstract base with no members that every query condition node derives from.
 */
namespace Aras.QueryBuilder
{
    internal abstract class Expression
    { }
}
