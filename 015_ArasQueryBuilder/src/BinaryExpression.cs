namespace Aras.QueryBuilder
{
    /// <summary>
    /// Base for conditions on two operands. The operand order is kept as given and matters for the
    /// ordered comparisons and LIKE.
    /// </summary>
    internal abstract class BinaryExpression : Expression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryExpression"/> class.
        /// </summary>
        /// <param name="firstOperand">
        /// The first operand.
        /// </param>
        /// <param name="secondOperand">
        /// The second operand.
        /// </param>
        protected BinaryExpression(Value firstOperand, Value secondOperand)
        {
            // Neither operand is checked here. A null operand is only rejected when the tree is
            // traversed.
            this.FirstOperand = firstOperand;
            this.SecondOperand = secondOperand;
        }

        /// <summary>
        /// Gets the first operand.
        /// </summary>
        public Value FirstOperand { get; }

        /// <summary>
        /// Gets the second operand.
        /// </summary>
        public Value SecondOperand { get; }
    }

    internal class EqualExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EqualExpression"/> class.
        /// </summary>
        /// <param name="firstOperand">
        /// The first operand.
        /// </param>
        /// <param name="secondOperand">
        /// The second operand.
        /// </param>
        public EqualExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class NotEqualExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotEqualExpression"/> class.
        /// </summary>
        /// <param name="firstOperand">
        /// The first operand.
        /// </param>
        /// <param name="secondOperand">
        /// The second operand.
        /// </param>
        public NotEqualExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class GreaterExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GreaterExpression"/> class.
        /// </summary>
        /// <param name="firstOperand">
        /// The first operand.
        /// </param>
        /// <param name="secondOperand">
        /// The second operand.
        /// </param>
        public GreaterExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class LessExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LessExpression"/> class.
        /// </summary>
        /// <param name="firstOperand">
        /// The first operand.
        /// </param>
        /// <param name="secondOperand">
        /// The second operand.
        /// </param>
        public LessExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class GreaterOrEqualExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GreaterOrEqualExpression"/> class.
        /// </summary>
        /// <param name="firstOperand">
        /// The first operand.
        /// </param>
        /// <param name="secondOperand">
        /// The second operand.
        /// </param>
        public GreaterOrEqualExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class LessOrEqualExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LessOrEqualExpression"/> class.
        /// </summary>
        /// <param name="firstOperand">
        /// The first operand.
        /// </param>
        /// <param name="secondOperand">
        /// The second operand.
        /// </param>
        public LessOrEqualExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }

    internal class LikeExpression : BinaryExpression
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LikeExpression"/> class.
        /// </summary>
        /// <param name="firstOperand">
        /// The first operand.
        /// </param>
        /// <param name="secondOperand">
        /// The second operand.
        /// </param>
        public LikeExpression(Value firstOperand, Value secondOperand)
            : base(firstOperand, secondOperand)
        {
        }
    }
}
