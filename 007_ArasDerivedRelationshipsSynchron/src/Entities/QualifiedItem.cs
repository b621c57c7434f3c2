using System;

namespace Aras.DerivedRelationships.Synchronization.Entities
{
    /// <summary>
    /// Value identity of a graph item; equality and hashing use both ids, so it works as a
    /// dictionary key.
    /// </summary>
    class QualifiedItem
    {
        internal string ItemId { get; private set; }
        /// <summary>
        /// SQL query only supports one way to qualify a relationship id (which is itemtype_id).
        /// If we need to qualify relationship id by relationship type we use topd_rel_itemtype_id,
        /// which is either the same as itemtype_id, for non-derived relationships, or is the id of the topmost parent relationship.
        /// </summary>
        internal string QueryItemId { get; private set; }

        /// <summary>
        /// Both ids must be non-empty, which keeps GetHashCode free of null dereferences.
        /// </summary>
        internal  QualifiedItem(string itemId, string queryItemId)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                throw new ArgumentException("Null or empty", "itemId");
            }

            if (string.IsNullOrEmpty(queryItemId))
            {
                throw new ArgumentException("Null or empty", "queryItemId");
            }

            this.ItemId = itemId;
            this.QueryItemId = queryItemId;
        }

        /// <summary>
        /// Two nulls are equal; otherwise equality is decided by Equals on the left operand.
        /// </summary>
        public static bool operator ==(QualifiedItem x, QualifiedItem y)
        {
            return (object)x == null && (object)y == null
                   || (object)x != null && x.Equals(y);
        }

        public static bool operator !=(QualifiedItem x, QualifiedItem y)
        {
            return !(x == y);
        }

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

            // Requires the exact runtime type, so a derived instance is never equal to a base one.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            QualifiedItem item = (QualifiedItem)obj;

            return item.ItemId == this.ItemId
                   && item.QueryItemId == this.QueryItemId;
        }

        public override int GetHashCode()
        {
            // The sum is symmetric, so swapped id pairs give the same hash; Equals still tells
            // them apart.
            return this.ItemId.GetHashCode() + this.QueryItemId.GetHashCode();
        }
    }
}
