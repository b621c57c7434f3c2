/*
 * Describes an aggregate function: the type groups it accepts or rejects, its caption, output type
 * and formatters, and whether it is scalar, group or extra. GetSQL builds its SQL by wrapping an
 * inner expression for a given type.
 */
using System.Collections;

using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    public interface IAggregateFunction
    {
        #region Props.
        Hashtable AllowedTypeGroups { get; }
        Hashtable DisallowedTypeGroups { get; }
        string Caption { get; }
        bool IsScalar { get; }
        bool IsGroup { get; }
        Teltera.AdHoc.Database.SqlType OutputType { get; }
        IFormatter[] Formatters { get; }
        bool IsExtraFunction { get; }
        #endregion //Props.

        bool CompatibilityWithFunction(bool isExtraFunction);
        string GetSQL(string innerExpression, Teltera.AdHoc.Database.SqlType type);
    }
}
