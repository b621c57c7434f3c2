/*
 * Pairs of item and parent ids that record joins.
 */
using System.Collections.Generic;

namespace Aras.QueryBuilder
{
    internal class JoinInfo
    {
        /// <summary>
        /// The list is created with the object and can only be changed in place.
        /// </summary>
        public List<JoinRecord> JoinMap { get; } = new List<JoinRecord>();
    }

    internal class JoinRecord
    {
        public string ItemId { get; set; }

        public string ParentId { get; set; }
    }
}
