using System.Collections.Generic;
using System.Linq;

namespace Aras.QueryBuilder
{
    internal class QueryDefinition
    {
        /// <summary>
        /// Gets or sets the query item.
        /// </summary>
        public QueryItem QueryItem { get; set; }

        /// <summary>
        /// Gets or sets the execution path.
        /// </summary>
        public IEnumerable<string> ExecutionPath { get; set; }

        /// <summary>
        /// Creates a copy of the query definition.
        /// </summary>
        internal QueryDefinition Clone()
        {
            // ExecutionPath is copied into a new list, so the copy and the original can change
            // independently. A null QueryItem or ExecutionPath makes this throw.
            return
                new QueryDefinition()
                    {
                        QueryItem = this.QueryItem.Clone(), 
                        ExecutionPath = this.ExecutionPath.ToList()
                    };
        }
    }
}
