namespace Aras.QueryBuilder
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents multi part identifier.
    /// </summary>
    internal class MultiPartIdentifier : IEquatable<MultiPartIdentifier>
    {
        /// <summary>
        /// Value separator.
        /// </summary>
        private const char SeparatorChar = '.';

        /// <summary>
        /// Static Separator field. Use instead of the string constant.
        /// </summary>
        private static readonly string Separator = new string(SeparatorChar, 1);

        /// <summary>
        /// Gets the list of identifiers.
        /// </summary>
        public IList<Identifier> Identifiers { get; } 

        /// <summary>
        /// Gets the <see cref="Identifier"/> with the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="Identifier"/>.
        /// </value>
        public Identifier this[int i]
        {
            // Index bounds are those of the underlying list. An out-of-range index throws
            // ArgumentOutOfRangeException.
            get
            {
                return this.Identifiers[i];
            }

            // Replacing a part changes equality and the hash code. Do not mutate an identifier
            // while it is a dictionary key or in a set.
            set
            {
                this.Identifiers[i] = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiPartIdentifier"/> class.
        /// </summary>
        public MultiPartIdentifier()
        {
            this.Identifiers = new List<Identifier>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiPartIdentifier"/> class.
        /// </summary>
        /// <param name="identifiers">The identifes.</param>
        public MultiPartIdentifier(IEnumerable<Identifier> identifiers)
        {
            this.Identifiers = identifiers.ToList();
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String"/> to <see cref="Aras.QueryBuilder.MultiPartIdentifier"/>.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator MultiPartIdentifier(string identifier)
        {
            // Splits on every dot, for example "a.b.c" gives three identifiers. A null string
            // throws NullReferenceException from Split.
            return new MultiPartIdentifier(
                identifier.Split(SeparatorChar).Select(i => new Identifier(i)));
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Aras.QueryBuilder.MultiPartIdentifier"/> to <see cref="System.String"/>.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator string(MultiPartIdentifier identifier)
        {
            // A null identifier throws NullReferenceException here.
            return identifier.ToString();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            // Joins the parts with '.'. A string round trip holds only if no part's text contains
            // a dot.
            return string.Join(Separator, Identifiers);
        }

        /// <summary>
        /// <para>Indicates whether this instance and a specified object are equal.</para>
        /// </summary>
        /// <param name="other">
        /// <para>Another object to compare to. </para>
        /// </param>
        /// <returns>
        /// <para>true if <paramref name="other"/> and this instance are the same type and represent the 
        /// same value; otherwise, false. </para>
        /// </returns>
        public bool Equals(MultiPartIdentifier other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Parts are compared in order with Identifier's equality, so "a.b" is not equal to
            // "b.a".
            return this.Identifiers.SequenceEqual(other.Identifiers);
        }

        /// <summary>
        /// <para>Indicates whether this instance and a specified object are equal.</para>
        /// </summary>
        /// <param name="obj">
        /// <para>Another object to compare to. </para>
        /// </param>
        /// <returns>
        /// <para>true if <paramref name="obj"/> and this instance are the same type and represent the 
        /// same value; otherwise, false. </para>
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a subclass never equals a base
            // instance through this overload.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((MultiPartIdentifier)obj);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // The hash uses seed 19 and multiplier 31. With no parts it is 19, and with one part
            // of hash h it is 589 + h. In the default unchecked context, large values wrap around
            // instead of throwing.
            return this.Identifiers.Aggregate(19, (hash, identifier) => (hash * 31) + identifier.GetHashCode());
        }
    }
}
