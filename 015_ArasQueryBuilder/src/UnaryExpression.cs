namespace Aras.QueryBuilder
{
    /// <summary>
    /// Base for conditions on a single value. The value may be null at construction, but traversal
    /// then throws.
    /// </summary>
    internal abstract class UnaryExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnaryExpression"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        protected UnaryExpression(Value value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public Value Value { get; }
    }

    internal class NullExpression : UnaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NullExpression"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public NullExpression(Value value)
            : base(value)
        {
        }
    }

    /// <summary>
    /// The collection is kept as the same reference, so changes the caller makes later are visible
    /// here. A null collection is accepted.
    /// </summary>
    internal class InExpression : UnaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InExpression"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="inCollection">
        /// The in Collection.
        /// </param>
        public InExpression(Value value, System.Collections.Generic.ICollection<string> inCollection)
            : base(value)
        {
            this.InCollection = inCollection;
        }

        /// <summary>
        /// Gets the in collection.
        /// </summary>
        public System.Collections.Generic.ICollection<string> InCollection { get; }
    }
}
