/*
 * Implements the executor interface as a no-op that ignores every argument and only logs entry and
 * exit.
 */
namespace Teltera.AdHoc.Database
{
    using System.Collections.Generic;
    using System.Data;

    internal class NotExistingStoredProcedureExecutor : IStoredProcedureExecutor
    {
        bool IStoredProcedureExecutor.ExterminateStoredProcedures(Driver driver, Report report, List<Table> storedProceduresTables,
            IDbCommand command, string uniqueID, out bool someFiltersNotSpecified)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "NotExistingStoredProcedureExecutor", "ExterminateStoredProcedures");
            // C# requires the out flag to be assigned before returning, so it reports no missing
            // filters.
            someFiltersNotSpecified = false;
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "NotExistingStoredProcedureExecutor", "ExterminateStoredProcedures");

            // Returns false without touching the command or tables.
            return false;
        }
    }
}
