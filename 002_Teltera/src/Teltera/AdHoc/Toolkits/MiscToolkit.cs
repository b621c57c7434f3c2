/*
 * Tells whether an object or type comes from the same assembly as this class, and picks the
 * SQL-producing overload for aggregate functions.
 */
using System;

namespace Teltera.AdHoc.Toolkits
{
    internal static class MiscToolkit
    {
        #region Private
        private static string telteraAssemblyFullName;

        private static string TelteraAssemblyFullName
        {
            get
            {
                // The assembly name is computed once and cached in the field; comparisons against
                // it ignore case.
                if (string.IsNullOrEmpty(telteraAssemblyFullName))
                    telteraAssemblyFullName = typeof(MiscToolkit).Assembly.FullName;
                return telteraAssemblyFullName;
            }
        }
        #endregion
        #region Internal
        internal static bool IsNativeTelteraType(object o)
        {
            if (o == null)
            {
                return false;
            }
            return IsNativeTelteraType(o.GetType());
        }

        internal static bool IsNativeTelteraType(Type t)
        {
            return string.Compare(t.Assembly.FullName, TelteraAssemblyFullName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        internal static string GetAggregateFunctionSql(IAggregateFunction func, string innerExpression, Teltera.AdHoc.Database.SqlType type, bool ignoreTimezoneOffset, Teltera.AdHoc.Database.Driver driver)
        {
            INativeAggregateFunction naf = func as INativeAggregateFunction;
            // Only non-external native functions get the timezone flag and driver; any other
            // function, including a native one marked IsExternalClass, gets the two-argument
            // GetSQL.
            if (naf == null || naf.IsExternalClass)
                return func.GetSQL(innerExpression, type);
            return naf.GetSQL(innerExpression, type, ignoreTimezoneOffset, driver);
        }
        #endregion  Internal
    }
}
