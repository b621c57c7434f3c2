/*
 * Walks a query expression tree in post-order and hands every node to an ExpressionVisitor,
 * choosing the case by the runtime class name of each node. Composite nodes recurse into their
 * children through the two Accept overloads first, so a visitor sees operands and subexpressions
 * before the node holding them. Values are leaves, routed to the Value overload and its Visit
 * overloads. Any unlisted class name throws, so a new node type needs a case here and a Visit
 * overload on the visitor. The CODE_ANALYSIS define keeps the SuppressMessage attributes below in
 * the compiled assembly.
 */
#define CODE_ANALYSIS

namespace Aras.QueryBuilder
{
    internal static class ExpressionTraverseExtension
    {
        /// <summary>
        /// The accept.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="value"/> is null.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Invalid entity data was provided.
        /// </exception>
        public static void Accept(this Value value, ExpressionVisitor visitor)
        {
            // A null value, including a null operand reached from the Expression overload, stops
            // the walk with ArgumentNullException before any Visit call for it.
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            // Matching uses the simple class name rather than the type: a subclass of Constant
            // under another name falls to the default and throws, and a same-named class from
            // another namespace passes the switch but fails the cast with InvalidCastException.
            var valueTypeName = value.GetType().Name;
            switch (valueTypeName)
            {
                // Each case casts to the concrete type so overload resolution picks the specific
                // Visit method; values have no children, so one Visit call finishes the case.
                case "Constant":
                    {
                        var constant = (Constant)value;
                        visitor.Visit(constant);
                        break;
                    }

                case "Count":
                    {
                        var count = (Count)value;
                        visitor.Visit(count);
                        break;
                    }

                case "Property":
                    {
                        var property = (Property)value;
                        visitor.Visit(property);
                        break;
                    }

                case "Variable":
                    {
                        var variable = (Variable)value;
                        visitor.Visit(variable);
                        break;
                    }

                // Unrecognised value classes throw InvalidOperationException, whereas the
                // Expression overload throws ArgumentOutOfRangeException.
                default:
                    throw new System.InvalidOperationException();
            }
        }
        
        /// <summary>
        /// The accept.
        /// </summary>
        /// <param name="expression">
        /// The expression.
        /// </param>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The <paramref name="expression"/> is null.
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Invalid entity data was provided.
        /// </exception>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Maintainability",
            "CA1506:AvoidExcessiveClassCoupling",
            Justification =
                "Method is designed to traverse all inheritors of Expression class. There are numerous inheritors.")]
        public static void Accept(this Expression expression, ExpressionVisitor visitor)
        {
            // A null node, such as a null entry in an And or Or list, throws here and aborts the
            // rest of the walk; Visit calls already made for earlier siblings stay made.
            if (expression == null)
            {
                throw new System.ArgumentNullException("expression");
            }

            // Same name-based dispatch as the Value overload. Example: And(Equal(Property,
            // Constant), Not(True)) gives Visit calls for Property, Constant, Equal, True, Not,
            // then And.
            var typeName = expression.GetType().Name;
            switch (typeName)
            {
                case "AndExpression":
                    {
                        var currentExpression = (AndExpression)expression;
                        // Children are walked in list order before the group itself is visited; an
                        // empty group yields a single Visit call for the group.
                        foreach (var expressionItem in currentExpression.Expressions)
                        {
                            // The element type is Expression, so this binds to the Expression
                            // overload and recurses into nested groups to any depth.
                            expressionItem.Accept(visitor);
                        }

                        visitor.Visit(currentExpression);
                        break;
                    }

                case "OrExpression":
                    {
                        var currentExpression = (OrExpression)expression;
                        foreach (var expressionItem in currentExpression.Expressions)
                        {
                            expressionItem.Accept(visitor);
                        }

                        visitor.Visit(currentExpression);
                        break;
                    }

                case "NotExpression":
                    {
                        var currentExpression = (NotExpression)expression;
                        // The wrapped expression is walked first; Not carries no operands of its
                        // own.
                        Accept(currentExpression.Expression, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "EqualExpression":
                    {
                        var currentExpression = (EqualExpression)expression;
                        // Operands go to the Value overload, first then second, and the comparison
                        // node is visited only after both.
                        Accept(currentExpression.FirstOperand, visitor);
                        Accept(currentExpression.SecondOperand, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                // Every comparison case from here through Like repeats the Equal pattern: first
                // operand, second operand, then the node.
                case "NotEqualExpression":
                    {
                        var currentExpression = (NotEqualExpression)expression;
                        Accept(currentExpression.FirstOperand, visitor);
                        Accept(currentExpression.SecondOperand, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "GreaterExpression":
                    {
                        var currentExpression = (GreaterExpression)expression;
                        Accept(currentExpression.FirstOperand, visitor);
                        Accept(currentExpression.SecondOperand, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "LessExpression":
                    {
                        var currentExpression = (LessExpression)expression;
                        Accept(currentExpression.FirstOperand, visitor);
                        Accept(currentExpression.SecondOperand, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "GreaterOrEqualExpression":
                    {
                        var currentExpression = (GreaterOrEqualExpression)expression;
                        Accept(currentExpression.FirstOperand, visitor);
                        Accept(currentExpression.SecondOperand, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "LessOrEqualExpression":
                    {
                        var currentExpression = (LessOrEqualExpression)expression;
                        Accept(currentExpression.FirstOperand, visitor);
                        Accept(currentExpression.SecondOperand, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "LikeExpression":
                    {
                        var currentExpression = (LikeExpression)expression;
                        Accept(currentExpression.FirstOperand, visitor);
                        Accept(currentExpression.SecondOperand, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "NullExpression":
                    {
                        var currentExpression = (NullExpression)expression;
                        // Only the single tested value is walked before the node.
                        Accept(currentExpression.Value, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "MethodCallExpression":
                    {
                        var currentExpression = (MethodCallExpression)expression;
                        // Parameters are walked in order as values; the method name is not passed
                        // to the visitor and is only available on the node.
                        foreach (var param in currentExpression.Parameters)
                        {
                            Accept(param, visitor);
                        }

                        visitor.Visit(currentExpression);
                        break;
                    }

                case "InExpression":
                    {
                        var currentExpression = (InExpression)expression;
                        // Only the tested value is walked; the strings in InCollection are not
                        // passed to the visitor, so a visitor must read them from the node.
                        Accept(currentExpression.Value, visitor);
                        visitor.Visit(currentExpression);
                        break;
                    }

                // True and False have no children, so each produces exactly one Visit call.
                case "TrueExpression":
                    {
                        var currentExpression = (TrueExpression)expression;
                        visitor.Visit(currentExpression);
                        break;
                    }

                case "FalseExpression":
                    {
                        var currentExpression = (FalseExpression)expression;
                        visitor.Visit(currentExpression);
                        break;
                    }

                default:
                    // Unknown node classes throw with the class name as the actual value, which
                    // shows which case is missing.
                    throw new System.ArgumentOutOfRangeException("expression", typeName, null);
            }
        }
    }
}
