/*
 * Declares one operation over a report's stored-procedure tables and a command that returns a bool
 * and sets an out flag about unspecified filters.
 */
namespace Teltera.AdHoc.Database
{
    using System.Collections.Generic;
    using System.Data;

    internal interface IStoredProcedureExecutor
    {
        bool ExterminateStoredProcedures(Driver driver, Report report, List<Table> storedProceduresTables,
            IDbCommand command, string uniqueID, out bool someFiltersNotSpecified);
    }
}
