namespace Aras.QueryBuilder
{
    /// <summary>
    /// A literal operand: the value after parameter resolution, and the text as written in the
    /// condition XML.
    /// </summary>
    internal class Constant : Value
    {
        public Constant(string value)
            : this(value, value)
        {
        }

        public Constant(string value, string untaintedValue)
        {
            this.Value = value;
            this.UntaintedValue = untaintedValue;
        }

        /// <summary>
        /// Gets the resolved value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets the value as written, before parameters were resolved.
        /// </summary>
        public string UntaintedValue { get; }
    }
}
