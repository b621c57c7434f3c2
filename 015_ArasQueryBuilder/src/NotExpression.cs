namespace Aras.QueryBuilder
{
    /// <summary>
    /// Base for a condition that wraps exactly one other condition rather than a value.
    /// </summary>
    internal abstract class DerivativeExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DerivativeExpression"/> class.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        protected DerivativeExpression(Expression expression)
        {
            this.Expression = expression;
        }

        /// <summary>
        /// Gets the expression.
        /// </summary>
        public Expression Expression { get; }
    }

    /// <summary>
    /// Negates its single inner condition. The inner condition is visited before this node.
    /// </summary>
    internal class NotExpression : DerivativeExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotExpression"/> class.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public NotExpression(Expression expression)
            : base(expression)
        {
        }
    }
}
