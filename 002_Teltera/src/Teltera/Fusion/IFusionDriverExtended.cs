using System.Collections;
using System.Collections.Generic;
using System.Data;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Webservices;

namespace Teltera.Fusion
{
    /// <summary>
    /// Contract for a driver that joins several connections into one reporting source, extending
    /// IFusionDriver with the steps the merge needs: listing and picking connections, building
    /// report and totals SQL, and editing schema constraints and forced joins.
    /// </summary>
    internal interface IFusionDriverExtended : IFusionDriver
    {
        /// <summary>
        /// This gets every connection alias.
        /// </summary>
        string[] GetAllConnectionAliases();

        /// <summary>
        /// Set the extended functions reference.
        /// </summary>
        /// <param name="extendedFunctions">the extended functions</param>
        void SetExtendedFunctions(string[] extendedFunctions);

        /// <summary>
        /// Initialize driver with combined connection strings.
        /// </summary>
        /// <returns>combined connection string</returns>
        string FusionCombinedConnectionStrings();

        /// <summary>
        /// Picks the connections the given report needs and, through the out dictionary, reports
        /// how each data source was assigned to them; the dictionary is always set, as C# requires
        /// of an out parameter, even when the list comes back empty.
        /// </summary>
        List<FusionConnection> PickupConnections(Teltera.AdHoc.Report report, out Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections);

        /// <summary>
        /// Pickup connection by its entity name part
        /// </summary>
        /// <param name="s">entity name part</param>
        /// <returns>list of connections</returns>
        List<FusionConnection> PickupConnectionsByEntityNamePart(string s);

        /// <summary>
        /// Clear all previously cached schema IDs for connections
        /// </summary>
        void InvalidateConnectionSchemaIDs();

        /// <summary>
        /// Node open backed property required for building database schema
        /// </summary>
        string NodeOpen
        {
            // Token that opens a node when the database schema is built; it is paired with
            // NodeClose, so the two should be read together.
            get;
        }

        /// <summary>
        /// Node close backed property required for building database schema
        /// </summary>
        string NodeClose
        {
            // Token that closes a node opened with NodeOpen when the database schema is built.
            get;
        }

        /// <summary>
        /// AddingMultipleConstraints backed property required for building database schema
        /// </summary>
        bool AddingMultipleConstraints
        {
            // Read-only flag telling schema building whether several constraints are being added
            // together.
            get;
        }

        /// <summary>
        /// ConnectionsByNamePart backed property required for building database schema
        /// </summary>
        Dictionary<string, List<FusionConnection>> ConnectionsByNamePart
        {
            // Connections grouped under an entity name part; one part can map to more than one
            // connection, which is why each value is a list.
            get;
        }

        /// <summary>
        /// Overloaded BaseGenerateSQL method for generating sql commands
        /// </summary>
        /// <param name="report">report parameters</param>
        /// <param name="includeParams">include params or not</param>
        /// <param name="sql">sql command created</param>
        /// <param name="param">parameters needed</param>
        void BaseGenerateSQL(ref Report report, bool includeParams, ref string sql, out IList param);

        /// <summary>
        /// Overloaded BaseGenerateTotalsSQL method for generating sql commands for totals
        /// </summary>
        /// <param name="report">report parameters</param>
        /// <param name="includeParams">include params or not</param>
        /// <param name="sql">sql command created</param>
        /// <param name="param">parameters needed</param>
        void BaseGenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out IList param);

        /// <summary>
        /// Overloaded BaseGenerateCommand method for generating commands
        /// </summary>
        /// <param name="report">report parameters</param>
        /// <param name="grandTotalCommand">is this command generation for grand totals</param>
        /// <returns>command</returns>
        IDbCommand BaseGenerateCommand(ref Report report, bool grandTotalCommand);

        /// <summary>
        /// Overloaded BaseGenerateTotalsCommand method for generating commands for totals
        /// </summary>
        /// <param name="report">report parameters</param>
        /// <param name="firstIgnored">first group ignored</param>
        /// <returns>command</returns>
        IDbCommand BaseGenerateTotalsCommand(ref Report report, int firstIgnored);

        /// <summary>
        /// Wrapper for GetConnectionByAlias method
        /// </summary>
        /// <param name="alias">alias of the connection required</param>
        /// <returns>Fusion connection</returns>
        FusionConnection GetConnectionByAlias(string alias);

        /// <summary>
        /// Wrapper for CreateDataAdapter method
        /// </summary>
        /// <param name="command">command to create adapter</param>
        /// <returns>DataAdapter object</returns>
        IDbDataAdapter CreateDataAdapterProxy(IDbCommand command);

        /// <summary>
        /// Wrapper for GetClearSchemaObjectName method
        /// </summary>
        /// <param name="obj">object name</param>
        /// <param name="wrapper">wrapper char for the object</param>
        /// <param name="schema">schema name of the object</param>
        /// <param name="name">name of the object</param>
        void GetClearSchemaObjectNameProxy(string obj, char wrapper, out string schema, out string name);

        /// <summary>
        /// Wrapper for SortSchemaInfoContents method
        /// </summary>
        /// <param name="schemaInfo">database information for sorting</param>
        void SortSchemaInfoContentsProxy(ref DataBaseInfo[] schemaInfo);

        /// <summary>
        /// Wrapper for AddConstraint method
        /// </summary>
        /// <param name="primaryColumn">primary column for constraint</param>
        /// <param name="foreignColumn">foreign column for constraint</param>
        /// <param name="schema">database schema</param>
        void BaseAddConstraint(string primaryColumn, string foreignColumn, DatabaseSchema schema);

        /// <summary>
        /// Wrapper for RemoveConstraint method
        /// </summary>
        /// <param name="fullyQualifiedPrimaryColumn">fully qualified primary column</param>
        /// <param name="fullyQualifiedForeignColumn">fully qualified foreign column</param>
        /// <param name="schema">database schema</param>
        /// <returns>was constraint removed</returns>
        bool BaseRemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, DatabaseSchema schema);

        /// <summary>
        /// Wrapper for AddForcedLeftJoin method
        /// </summary>
        /// <param name="primaryTable">primary table forced join has been added</param>
        /// <param name="foreignTable">foreign table forced join has been added</param>
        void BaseAddForcedLeftJoin(string primaryTable, string foreignTable);

        /// <summary>
        /// Wrapper for AddForcedLeftJoin method
        /// </summary>
        /// <param name="table">the table forced join has been added</param>
        void BaseAddForcedLeftJoin(string table);
    }
}
