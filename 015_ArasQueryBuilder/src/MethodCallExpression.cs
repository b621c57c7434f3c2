using System.Collections.Generic;
using System.Linq;

namespace Aras.QueryBuilder
{
    internal class MethodCallExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MethodCallExpression"/> class.
        /// </summary>
        /// <param name="methodName">
        /// The method name.
        /// </param>
        public MethodCallExpression(MultiPartIdentifier methodName)
            : this(methodName, Enumerable.Empty<Value>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodCallExpression"/> class.
        /// </summary>
        /// <param name="methodName">
        /// The method name.
        /// </param>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public MethodCallExpression(MultiPartIdentifier methodName, params Value[] parameters)
            : this(methodName, (IEnumerable<Value>)parameters)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodCallExpression"/> class.
        /// </summary>
        /// <param name="methodName">
        /// The method name.
        /// </param>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public MethodCallExpression(MultiPartIdentifier methodName, IEnumerable<Value> parameters)
        {
            // The parameters are copied into a new list, so later changes to the source sequence
            // do not affect the call. A null sequence, or a null params array, makes ToList throw
            // ArgumentNullException.
            MethodName = methodName;
            Parameters = parameters.ToList();
        }

        /// <summary>
        /// Gets or sets a method name.
        /// </summary>
        public MultiPartIdentifier MethodName { get; set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        public IList<Value> Parameters { get; } 
    }
}
