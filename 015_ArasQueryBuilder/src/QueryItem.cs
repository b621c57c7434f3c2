/*
 * Models one query item as a node of the query graph, holding its item type, alias, selected and
 * sorted properties, filter, offset/fetch options, and outgoing and incoming QueryReference lists.
 * Its identity is its RefId compared case-insensitively, so copies with the same RefId are equal
 * and hash alike. Clone gives a copy with its own collections and rebuilt reference objects that
 * point to the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.QueryBuilder
{
	internal class QueryItem : IEquatable<QueryItem>
	{
		public string RefId { get; set; }
		public string ItemTypeId { get; set; }
		public string Alias { get; set; }
		public HashSet<QueryItemProperty> SelectProperties { get; set; }
		public Expression Condition { get; set; }

		public Dictionary<string, QueryItemProperty> AvailableProperties { get; set; }
		public IList<QueryReference> OutgoingReferences { get; } = new List<QueryReference>();
		public IList<QueryReference> IncomingReferences { get; } = new List<QueryReference>();
		public List<SortPropety> SortOrder { get; set; }
		public List<FetchOffsetConfiguration> FetchOffsetConfiguration { get; set; }

		public bool Equals(QueryItem other)
		{
			// A null other counts as equal only when this RefId is also null.
			return string.Equals(this.RefId, other?.RefId, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as QueryItem);
		}

		public override int GetHashCode()
		{
			// Uses the same case-insensitive comparer as Equals, so "ab" and "AB" hash alike.
			return RefId == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(RefId);
		}

		/// <summary>
		/// Select, sort and offset/fetch collections are copied shallowly, while
		/// AvailableProperties and Condition are shared. Outgoing references are rebuilt with the
		/// clone as parent. Incoming ones take the clone as child only when their RefId is
		/// non-empty.
		/// </summary>
		public QueryItem Clone()
		{
			var clone = new QueryItem()
			{
				RefId = RefId,
				ItemTypeId = ItemTypeId,
				Alias = Alias,
				SelectProperties = new HashSet<QueryItemProperty>(SelectProperties ?? new HashSet<QueryItemProperty>()),
				Condition = Condition,
				AvailableProperties = AvailableProperties,
				SortOrder = SortOrder?.ToList() ?? new List<SortPropety>(),
				FetchOffsetConfiguration = FetchOffsetConfiguration?.ToList() ?? new List<FetchOffsetConfiguration>()
			};

			foreach (var item in OutgoingReferences)
			{
				clone.OutgoingReferences.Add(new QueryReference()
				{
					ChildQueryItem = item.ChildQueryItem,
					Condition = item.Condition,
					ParentQueryItem = clone,
					RefId = item.RefId
				});
			}

			foreach (var item in IncomingReferences)
			{
				clone.IncomingReferences.Add(new QueryReference()
				{
					ChildQueryItem = !string.IsNullOrEmpty(item.RefId) ? clone : item.ChildQueryItem,
					Condition = item.Condition,
					ParentQueryItem = item.ParentQueryItem,
					RefId = item.RefId
				});
			}

			return clone;
		}
	}
}
