using System;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Teltera.AdHoc.Database
{
    /// <summary>
    /// Holds one stored procedure's temporary table name, whether some of its filters were left
    /// unset, and the moment the entry was added.
    /// </summary>
    internal class SpTempObjectInfo
    {
        internal string TempTableName;
        internal bool SomeFiltersNotSpecified;
        internal DateTime AddedMoment;
    }

    /// <summary>
    ///   Represents a join between <see cref="Table" Objects />.
    /// </summary>
    /// <include file="CommentInheritance.xml" path="CommentFile/Comment[@name='Join']" />
    public class Join
    {
        /// <summary>
        /// The two tables are fixed at construction; only the join type can change afterwards.
        /// </summary>
        private readonly Table primaryTable;
        private readonly Table foreignTable;
        private JoinType jt;

        /// <summary>
        ///   The primary table in a join clause.
        /// </summary>
        public Table PrimaryTable { get { return primaryTable; } }

        /// <summary>
        ///   The foreign (or joined) table in a join clause.
        /// </summary>
        public Table ForeignTable { get { return foreignTable; } }

        /// <summary>
        ///   The type of join between two <see cref="Table" Objects />.
        /// </summary>
        public JoinType JoinType { get { return jt; } set { jt = value; } }

        /// <summary>
        ///   Joins two tables together.  The first parameter is the primary, or left table, and the second is the right or foreign table.
        /// </summary>
        /// <param name="leftTable">
        ///   The primary or left <see cref="Table" Object /> to join.
        /// </param>
        /// <param name="rightTable">
        ///   The foreign or right <see cref="Table" Object /> to join.
        /// </param>
        /// <param name="joinType">
        ///   The join type to use when joining the tables.
        /// </param>
        public Join(Table leftTable, Table rightTable, JoinType joinType)
        {
            // Nothing is validated, so null tables are stored as given.
            primaryTable = leftTable;
            foreignTable = rightTable;
            jt = joinType;
        }
    }

    /// <summary>
    ///   Represents a collection of <see cref="Join" Objects />.
    /// </summary>
    public class JoinCollection : System.Collections.CollectionBase
    {

        /// <summary>
        ///   Indexer to get/set <see cref="Join" Objects />.
        /// </summary>
        /// <param name="index">
        ///   The index of the particular <see cref="Join" Object/>.
        /// </param>
        public Join this[int index] { get { return (Join)List[index]; } set { List[index] = value; } }
        
        /// <summary>
        ///   Adds a join object.
        /// </summary>
        /// <param name="value">
        ///   The <see cref="Join" Object/> to add.
        /// </param>
        /// <returns>
        ///   The position in the internal list of the inserted <see cref="Join" Object/>.
        /// </returns>
        public int Add(Join value)
        { return (List.Add(value)); }

        /// <summary>
        ///   Gets the position in the collection of a <see cref="Join" Object />.
        /// </summary>
        /// <param name="value">
        ///   The <see cref="Join" Object/> for which to search in the internal list.
        /// </param>
        /// <returns>
        ///   The index in the internal list of the specified <see cref="Join" Object/>.  -1 if not found.
        /// </returns>
        public int IndexOf(Join value)
        { return (List.IndexOf(value)); }

        /// <summary>
        ///   Inserts a <see cref="Join" Object/> into the internal list at the specified position.
        /// </summary>
        /// <param name="index">
        ///   The index position in which to insert the <see cref="Join" Object/>.
        /// </param>
        /// <param name="value">
        ///   The <see cref="Join" Object/> to insert into the internal list.
        /// </param>
        public void Insert(int index, Join value)
        { List.Insert(index, value); }

        /// <summary>
        ///   Searches the list for the object to remove, and removes it.
        /// </summary>
        /// <param name="value">
        ///   The <see cref="Join" Object/> to remove from the internal list.
        /// </param>
        public void Remove(Join value)
        { List.Remove(value); }

        /// <summary>
        ///  Determines whether a particular <see cref="Join" Object/> exists in the internal list.
        /// </summary>
        /// <param name="value">
        ///   The <see cref="Join" Object/> for which to search the internal list.
        /// </param>
        /// <returns>
        ///   True if the <see cref="Join" Object/> is found in the internal list, otherwise false.
        /// </returns>
        public bool Contains(Join value)
        { return (List.Contains(value)); }
    }
}
