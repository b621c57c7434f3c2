namespace Aras.QueryBuilder
{
    using System.Collections.Generic;

    /// <summary>
    /// The number of items reached from the current item along a path of query reference ref ids.
    /// </summary>
    internal class Count : Value
    {
        public Count(List<string> refIdPath)
        {
            this.RefIdPath = refIdPath;
        }

        /// <summary>
        /// Gets the ref ids of the references, from the current item outwards.
        /// </summary>
        public List<string> RefIdPath { get; }
    }
}
