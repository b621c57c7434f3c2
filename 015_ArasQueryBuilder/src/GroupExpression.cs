using System.Collections;
using System.Collections.Generic;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// Implementing IEnumerable together with Add allows collection-initializer syntax, for example
    /// new AndExpression { a, b }. Children keep insertion order, and duplicates are allowed.
    /// </summary>
    internal abstract class GroupExpression : Expression, IEnumerable<Expression>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GroupExpression"/> class.
        /// </summary>
        protected GroupExpression()
        {
            // A group starts empty. Traversal of an empty group visits only the group node.
            this.Expressions = new List<Expression>();
        }

        /// <summary>
        /// Gets the expressions.
        /// </summary>
        public IList<Expression> Expressions { get; } 

        /// <summary>
        /// Gets an enumerator.
        /// </summary>
        /// <returns>
        /// Returns an enumerator.
        /// </returns>
        IEnumerator<Expression> IEnumerable<Expression>.GetEnumerator()
        {
            return this.Expressions.GetEnumerator();
        }

        /// <summary>
        /// The get enumerator.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/>.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // The public non-generic enumerator is what foreach binds to when the static type is
            // the group. The generic one is explicit.
            return this.Expressions.GetEnumerator();
        }

        /// <summary>
        /// The add.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        public void Add(Expression expression)
        {
            this.Expressions.Add(expression);
        }
    }

    internal class AndExpression : GroupExpression
    {
        public AndExpression() : base()
        {
        }
    }

    internal class OrExpression : GroupExpression
    {
        public OrExpression() : base()
        {
        }
    }
}
