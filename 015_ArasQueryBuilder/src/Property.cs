namespace Aras.QueryBuilder
{
    /// <summary>
    /// An operand that reads a property of a query item.
    /// </summary>
    internal class Property : Value
    {
        public Property(QueryItemProperty queryItemProperty)
        {
            this.QueryItemProperty = queryItemProperty;
        }

        /// <summary>
        /// Gets the property read.
        /// </summary>
        public QueryItemProperty QueryItemProperty { get; }
    }
}
