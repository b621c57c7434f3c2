/*
 * Immutable analyzer finding with a category, a message and an XML location. Category and message
 * must be non-empty and location non-null; the two-argument constructor uses
 * ViolationLocation.None. Equality and hashing use only category and message, compared ordinally,
 * so the engine's HashSet and Except treat the same finding at different nodes as one.
 */
using System;
using System.Globalization;

namespace Aras.Server.ItemAnalysis
{
    internal sealed class Violation : IEquatable<Violation>
    {
        /// <summary>
        /// See <see cref="ViolationCategories"/> for well-known values.
        /// </summary>
        public string Category { get; }
        /// <summary>
        /// Human readable description of the issue.
        /// </summary>
        public string Message { get; }
        public ViolationLocation Location { get; }

        public Violation(string category, string message) : this(category, message, ViolationLocation.None)
        { }

        public Violation(string category, string message, ViolationLocation location)
        {
            if (string.IsNullOrEmpty(category))
                throw new ArgumentNullException("category");
            // An empty message is also rejected with ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException("message");
            if (location == null)
                throw new ArgumentNullException("location");

            Category = category;
            Message = message;
            Location = location;
        }

        public bool Equals(Violation other)
        {
            if (other == null)
                return false;

            // String.Equals here is ordinal and case-sensitive, so WhereAttribute and
            // whereattribute are different categories.
            if (!Category.Equals(other.Category))
                return false;
            if (!Message.Equals(other.Message))
                return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            var violation = obj as Violation;
            if (violation == null)
                return false;

            return Equals(violation);
        }

        public override int GetHashCode()
        {
            // Both strings are non-null by constructor checks, so no null guard is needed;
            // location is left out to match Equals.
            return (Category.GetHashCode()*397) ^ Message.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[{0}] {1}", Category, Message);
        }
    }
}
