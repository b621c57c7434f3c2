/*
 * Abstract base with no members for operands such as Variable, Constant and Property.
 */
namespace Aras.QueryBuilder
{
    internal abstract class Value
    { }
}
