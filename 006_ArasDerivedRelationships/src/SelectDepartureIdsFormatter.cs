/*
 * Acts as a query builder formatter that collects the id of each root result item into
 * DepartureIds. Import returns the response's item nodes as elements. FlushRoot records each
 * root's id and returns its container. FlushChildsOf always throws, so this formatter fits only
 * results in which no item has children to flush.
 */
namespace Aras.DerivedRelationships
{
    #region Usings

    using Aras.QueryBuilder;
    using Aras.QueryBuilder.Formatters;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    #endregion

    /// <summary>
    /// The custom formatter that returns items based on the QueryItem condition. 
    /// </summary>
    internal sealed class SelectDepartureIdsFormatter : BaseFormatter
    {
        #region Fields

        /// <summary>
        /// Ids are kept in the order the roots are flushed, and duplicates are kept.
        /// </summary>
        private readonly List<string> _departureIds = new List<string>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the departure ids. 
        /// </summary>
        public IReadOnlyCollection<string> DepartureIds
        {
            get
            {
                // Returns the same list, not a copy, so it reflects every flush made so far.
                return _departureIds;
            }
        }

        #endregion

        #region Methods

        internal override List<XmlElement> Import(XmlDocument getItemResult)
        {
            // OfType drops any selected nodes that are not elements.
            return SelectItemNodes(getItemResult).OfType<XmlElement>().ToList();
        }

        internal override void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds)
        {
            // Reaching this means the results had child items, which this formatter does not
            // handle.
            throw new InvalidOperationException();
        }

        internal override XmlElement FlushRoot(QueryResultItem rootItemWithoutChilds)
        {
            if (rootItemWithoutChilds == null)
            {
                throw new ArgumentNullException("rootItemWithoutChilds");
            }

            _departureIds.Add(rootItemWithoutChilds["id"]);
            return rootItemWithoutChilds.ItemContainer;
        }

        #endregion
    }
}
