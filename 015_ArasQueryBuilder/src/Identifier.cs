namespace Aras.QueryBuilder
{
    using System;

    /// <summary>
    /// One part of a <see cref="MultiPartIdentifier"/>; equal when the texts are equal.
    /// </summary>
    internal class Identifier : IEquatable<Identifier>
    {
        public Identifier(string value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Gets the text of the part.
        /// </summary>
        public string Value { get; }

        public override string ToString()
        {
            return this.Value;
        }

        public bool Equals(Identifier other)
        {
            return other != null && string.Equals(this.Value, other.Value, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Identifier);
        }

        public override int GetHashCode()
        {
            return this.Value == null ? 0 : this.Value.GetHashCode();
        }
    }
}
