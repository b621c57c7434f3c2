/*
 * Internal contract for an aggregate function that builds its SQL text around an inner expression,
 * for a given SQL type and driver.
 */
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    internal interface INativeAggregateFunction
    {
        string GetSQL(
            string innerExpression,
            SqlType type,
            bool ignoreTimezoneOffset,
            Driver driver);
        
        bool IsExternalClass { get; }
    }
}
