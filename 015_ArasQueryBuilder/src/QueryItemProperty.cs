/*
 * A named property of a query item, whose identity is its name compared case-insensitively
 * together with its owner's RefId, so the same name on two items gives two distinct properties.
 * Setting QueryItem changes the hash code, so hash-based sets must be refilled after the owner is
 * assigned.
 */
using System;

namespace Aras.QueryBuilder
{
	internal class QueryItemProperty : IEquatable<QueryItemProperty>
	{
		public string Name { get; set; }
		public QueryItem QueryItem { get; set; }

		public bool Equals(QueryItemProperty other)
		{
			// Two ownerless properties with equal names are equal, and an ownerless one never
			// equals an owned one. Owned properties compare their owners with QueryItem.Equals.
			if (string.Equals(this.Name, other?.Name, StringComparison.OrdinalIgnoreCase))
			{
				if (this.QueryItem == null && other != null && other.QueryItem == null)
				{
					return true;
				}
				if (this.QueryItem == null)
				{
					return false;
				}
				return this.QueryItem.Equals(other?.QueryItem);
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != this.GetType())
			{
				return false;
			}
			return Equals((QueryItemProperty)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Name hash times 397 XOR owner hash, both case-insensitive, to match Equals.
				return ((this.Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name) : 0) * 397) ^ (this.QueryItem != null ? this.QueryItem.GetHashCode() : 0);
			}
		}
	}
}
