namespace Aras.QueryBuilder
{
    /// <summary>
    /// Every Visit method is an empty default, so a subclass overrides only the node kinds it cares
    /// about. The traversal calls them children-first, as driven by
    /// ExpressionTraverseExtension.Accept.
    /// </summary>
    internal abstract class ExpressionVisitor
    {
        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(AndExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(OrExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(NotExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(EqualExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(NotEqualExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(GreaterExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(LessExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(GreaterOrEqualExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(LessOrEqualExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(LikeExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(TrueExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(FalseExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(NullExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(MethodCallExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public virtual void Visit(InExpression expression)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public virtual void Visit(Constant value)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public virtual void Visit(Count value)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public virtual void Visit(Property value)
        {
        }

        /// <summary>
        /// The visit.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public virtual void Visit(Variable value)
        {
        }
    }
}
