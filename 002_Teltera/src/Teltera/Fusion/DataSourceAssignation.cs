using System;

namespace Teltera.Fusion
{ 
    /// <summary>
    /// Determines where to extract data for the specified table from
    /// </summary>
    [Serializable]
    public class DataSourceAssignation
    {
        /// <summary>
        /// Connection alias where the specified table is located
        /// </summary>
        internal readonly string ConnectionAlias;
        /// <summary>
        /// Original schema name of the specified table
        /// </summary>
        internal readonly string TableSchema;
        /// <summary>
        /// Original name of the specified table
        /// </summary>
        internal readonly string TableName;
        /// <summary>
        /// Set once the data has been injected locally; they name the temporary copy, not the
        /// source table.
        /// </summary>
        internal string LocalTmpTableSchema;
        internal string LocalTmpTableName;
        /// <summary>
        /// Mutable, unlike the source identifiers, so an assignation can be switched on or off
        /// after it is created.
        /// </summary>
        internal bool Active;

        internal DataSourceAssignation(string alias, string schema, string name, bool active)
        {
            ConnectionAlias = alias;
            TableSchema = schema;
            TableName = name;
            Active = active;
        }

        /// <summary>
        /// Parameterless, presumably kept for serialization; it leaves every field null.
        /// </summary>
        private DataSourceAssignation() { }
    }
}
