/*
 * Declares a public driver contract for working with several connections named by alias, and an
 * internal extension of it. IFusionDriver adds, tests, lists and removes connections by alias and
 * processes commands against them. IFusionDriverInternal adds alias lookup, picking the
 * connections a report needs, generating SQL and commands, and editing schema constraints and
 * forced left joins.
 */
using System.Collections.Generic;
// ReSharper disable once CheckNamespace

namespace Teltera.Fusion
{
    using System.Data;

    using Teltera.AdHoc;

    /// <summary>
    /// This interface should be implemented by database drivers
    /// to allow the Multiple Connections feature.
    /// </summary>
    public interface IFusionDriver
    {
        FusionConnection DefaultConnection { get; }

        List<FusionConnection> GetAllConnections();
        void RemoveAllConnections();

        /// <summary>
        /// Registers a connection under an alias, together with its connection type and a schema
        /// URL string.
        /// </summary>
        void AddConnection(string alias, Fusion.FusionConnectionType fusionConnectionType, string getSchemaUrl);
                       
        /// <summary>
        /// Returns a string for the given alias rather than a bool.
        /// </summary>
        string TestConnection(string alias);

        void RemoveConnection(string alias);
        bool HasConnections();

        /// <summary>
        /// Returns a FusionConnection and may replace the DataSet through ref; because sql is an
        /// out parameter, every normal return must set it.
        /// </summary>
        FusionConnection ProcessCommand(IDbCommand command, string reportPart, ref DataSet ds, List<DataSourceAssignation> assignations, bool generateDataSet, out string sql);

        /// <summary>
        /// Unlike ProcessCommand, this takes the connection and the SQL text as inputs and returns
        /// nothing.
        /// </summary>
        void ProcessMultipleConnectionsCommand(IDbCommand command, IDbConnection connection, List<DataSourceAssignation> assignations, string sql);        
    }

    internal interface IFusionDriverInternal : IFusionDriver
    {
        string[] GetAllConnectionAliases();

        string FusionCombinedConnectionStrings();

        /// <summary>
        /// Besides the list of connections, this fills an out dictionary that maps string keys to
        /// DataSourceAssignation values.
        /// </summary>
        List<FusionConnection> PickupConnections(Report report, out Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections);

        List<FusionConnection> PickupConnectionsByEntityNamePart(string s);
        void InvalidateConnectionSchemaIDs();

        string NodeOpen { get; }

        string NodeClose { get; }

        bool AddingMultipleConstraints { get; }

        Dictionary<string, List<FusionConnection>> ConnectionsByNamePart { get; }

        /// <summary>
        /// The Base SQL methods may change both the report and the SQL through ref, and they must
        /// set param before a normal return.
        /// </summary>
        void BaseGenerateSQL(ref Report report, bool includeParams, ref string sql, out System.Collections.IList param);

        void BaseGenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out System.Collections.IList param);

        IDbCommand BaseGenerateCommand(ref Report report, bool grandTotalCommand);

        /// <summary>
        /// Takes an int firstIgnored, where BaseGenerateCommand takes a grand-total flag.
        /// </summary>
        IDbCommand BaseGenerateTotalsCommand(ref Report report, int firstIgnored);
        
        FusionConnection GetConnectionByAlias(string alias);

        IDbDataAdapter CreateDataAdapterProxy(IDbCommand command);

        /// <summary>
        /// Splits obj into a schema and a name through out parameters, given a wrapper char.
        /// </summary>
        void GetClearSchemaObjectNameProxy(string obj, char wrapper, out string schema, out string name);

        /// <summary>
        /// The array is passed by ref, so an implementation can replace it as well as reorder it.
        /// </summary>
        void SortSchemaInfoContentsProxy(ref Teltera.AdHoc.Webservices.DataBaseInfo[] schemaInfo);

        void BaseAddConstraint(string primaryColumn, string foreignColumn, Teltera.AdHoc.Database.DatabaseSchema schema);

        /// <summary>
        /// Returns a bool, unlike BaseAddConstraint, which returns nothing.
        /// </summary>
        bool BaseRemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, Teltera.AdHoc.Database.DatabaseSchema schema);

        void BaseAddForcedLeftJoin(string primaryTable, string foreignTable);

        /// <summary>
        /// Overload that takes a single table, where the other overload takes a primary and foreign
        /// table pair.
        /// </summary>
        void BaseAddForcedLeftJoin(string table);

        string SchemaCacheKey { get; }
    }
}
