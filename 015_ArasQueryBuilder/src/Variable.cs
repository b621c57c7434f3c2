namespace Aras.QueryBuilder
{
    /// <summary>
    /// An operand referenced by name. The name is stored as given, with no check for null or
    /// format.
    /// </summary>
    internal class Variable : Value
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        public Variable(string name)
        {
            this.Name = name;
        }
    }
}
