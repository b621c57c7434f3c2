/*
 * Strongly typed list of AdHocDataTable objects built on CollectionBase, where every member
 * forwards to the inner List and the indexer casts on read.
 */
using System;
using System.Collections;

namespace Teltera.AdHoc
{
    [Serializable()]
    public class DataTableCollection : System.Collections.CollectionBase
    {
        #region Public methods

        // Indexer that returns the entries at the specified index.
        public AdHocDataTable this[int index]
        {
            get { return ((AdHocDataTable)List[index]); }
            set { List[index] = value; }
        }

        // Methods that Add, Insert, Remove, and Contain AdHocDataTable objects.
        public int Add(AdHocDataTable value)
        {
            // Returns the position at which the inner list stored the table.
            return List.Add(value);
        }

        public void Add(DataTableCollection value)
        {
            // Appends each table of the other collection in its order; references are added, so
            // both collections then hold the same table objects, and a null argument fails at the
            // foreach.
            foreach (AdHocDataTable var in value)
            {
                List.Add(var);
            }
        }

        public int IndexOf(AdHocDataTable value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, AdHocDataTable value)
        {
            List.Insert(index, value);
        }

        public void Remove(AdHocDataTable value)
        {
            List.Remove(value);
        }

        public bool Contains(AdHocDataTable value)
        {
            return List.Contains(value);
        }
        #endregion
    }
}
