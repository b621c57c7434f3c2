namespace Aras.QueryBuilder
{
    using System.Collections.Generic;

    using Server.Core;

    /// <summary>
    /// This class holds variables, used in QueryExecutor class and its derived classes. 
    /// All variables holded by this storage are limited by scope of query execution context - so
    /// after QueryExecutor.Execute is done, all variables are lost.
    /// </summary>
    internal class VariableStorage
    {
        /// <summary>
        /// Keys for the shared variables. ExecutionPath is always present from construction.
        /// </summary>
        internal const string ExecutionPath = "ExecutionPath";
        internal const string ParentKeysProvider = "ParentKeysProvider";

        private readonly IDictionary<string, object> _variables = new Dictionary<string, object>
        {
            { ExecutionPath, new ExecutionPathVariable() },
        };

        /// <summary>
        /// Returns default(T) for an unknown name. A stored value of another type throws
        /// InvalidCastException on the cast.
        /// </summary>
        internal T GetVariable<T>(string variableName)
        {
            object value;
            return _variables.TryGetValue(variableName, out value)
                ? (T)value
                : default(T);
        }

        internal void SetVariable<T>(string variableName, T value)
        {
            _variables[variableName] = value;
        }
    }
}
