using System;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace Teltera.AdHoc.Database
{
    /// <summary>
    ///   Contains methods to instantiate parameter, command and connection objects for Oracle client classes. 
    /// </summary>
    /// <remarks>By methods instantiate the result of the method must be cast either to interface (IDataParameter or IDbCommand) 
    /// or to provider specific type (OracleParameter (or OracleClient.OracleParameter), OracleCommand (or OracleClient.OracleConnection))</remarks>
    internal static class OracleClassesFactory
    {
        /// <summary>
        /// Kept out of line so the JIT compiles the managed-driver types only when this path
        /// actually runs; a caller that selects the older driver then never loads the
        /// Oracle.ManagedDataAccess assembly. Every NoInlining helper in this class relies on the
        /// same separation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDataParameter CreateNativeOracleParameter()
        {
            return new Oracle.ManagedDataAccess.Client.OracleParameter();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDataParameter CreateNativeOracleParameter(String name, object value)
        {
            return new Oracle.ManagedDataAccess.Client.OracleParameter(name, value);
        }

        /// <summary>
        /// The caller's DbType wins over the one the driver infers from the value, except for
        /// Object, which leaves the inference alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDataParameter CreateNativeOracleParameterAndFixType(String name, object value, DbType originalType)
        {
            Oracle.ManagedDataAccess.Client.OracleParameter parameter = new Oracle.ManagedDataAccess.Client.OracleParameter(name, value);
            if (originalType != DbType.Object)
                parameter.DbType = originalType;

            // Size follows the string length, so "abc" gets Size 3; null and DBNull keep the
            // driver default. A non-string value whose DbType was forced to String makes the cast
            // throw.
            if ((parameter.DbType == DbType.String) || (parameter.DbType == DbType.AnsiString))
            {
                if (!(value is System.DBNull) && (value != null))
                {
                    parameter.Size = ((string)value).Length;
                }
            }

            // This check must come after DbType is set, because assigning DbType is what can
            // produce NChar or NVarchar2 here. With the setting on, a Unicode char type drops to
            // its non-Unicode counterpart.
            if (AdHocSettings.OmitUnicodeFlagForCharParameters)
            {
                if (parameter.OracleDbType == Oracle.ManagedDataAccess.Client.OracleDbType.NChar)
                {
                    parameter.OracleDbType = Oracle.ManagedDataAccess.Client.OracleDbType.Char;
                }
                if (parameter.OracleDbType == Oracle.ManagedDataAccess.Client.OracleDbType.NVarchar2)
                {
                    parameter.OracleDbType = Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2;
                }
            }
            return parameter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDataParameter CreateNativeOracleParameter(String name, SqlDbToOracleMapped typeToMap, object value)
        {
            // Any mapping other than the three handled below falls through to Raw.
            Oracle.ManagedDataAccess.Client.OracleDbType convertedValue = Oracle.ManagedDataAccess.Client.OracleDbType.Raw;
            if (typeToMap == SqlDbToOracleMapped.DateTime)
                convertedValue = Oracle.ManagedDataAccess.Client.OracleDbType.Date;
            else if (typeToMap == SqlDbToOracleMapped.NClob)
                convertedValue = Oracle.ManagedDataAccess.Client.OracleDbType.NClob;
            else if (typeToMap == SqlDbToOracleMapped.NVarChar)
                convertedValue = Oracle.ManagedDataAccess.Client.OracleDbType.NVarchar2;

            // The value is assigned after construction so that the explicit OracleDbType is not
            // replaced by one the driver would infer from the value.
            return new Oracle.ManagedDataAccess.Client.OracleParameter(name, convertedValue) { Value = value };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDataParameter CreateNativeOracleParameter(String name, SqlDbToOracleMapped typeToMap, int size, Object value)
        {
            Oracle.ManagedDataAccess.Client.OracleDbType convertedValue = Oracle.ManagedDataAccess.Client.OracleDbType.Raw;
            if (typeToMap == SqlDbToOracleMapped.DateTime)
                convertedValue = Oracle.ManagedDataAccess.Client.OracleDbType.Date;
            else if (typeToMap == SqlDbToOracleMapped.NClob)
                convertedValue = Oracle.ManagedDataAccess.Client.OracleDbType.NClob;
            else if (typeToMap == SqlDbToOracleMapped.NVarChar)
                convertedValue = Oracle.ManagedDataAccess.Client.OracleDbType.NVarchar2;

            // Same mapping as the overload without size; size is passed through unchanged to the
            // driver.
            return new Oracle.ManagedDataAccess.Client.OracleParameter(name, convertedValue, size) { Value = value };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDataParameter CreateNativeOracleSpParameter(String name, SqlType sqlType, ParameterDirection direction, Object value)
        {
            Oracle.ManagedDataAccess.Client.OracleDbType convertedType = ConvertToNativeOracleType(sqlType);
            // Only one leading "@" is stripped, so "@p" becomes "p", while a name without the
            // prefix stays as it is. A null name throws here.
            if (name.StartsWith("@"))
                name = name.Substring(1, name.Length - 1);

            Oracle.ManagedDataAccess.Client.OracleParameter parameter = new Oracle.ManagedDataAccess.Client.OracleParameter(name, value);
            if ((convertedType == Oracle.ManagedDataAccess.Client.OracleDbType.NVarchar2) || (convertedType == Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2))
            {
                // An empty string gets Size 1 instead of 0, so "" is bound with Size 1 and "abcd"
                // with Size 4. The cast assumes every non-null value for a character type is a
                // string.
                if ((value != null) && (!Convert.IsDBNull(value)))
                    parameter.Size = ((string)value).Length == 0 ? 1 : ((string)value).Length;
            }

            // OracleDbType is set after construction so that the SqlType mapping overrides
            // whatever type the driver inferred from the value.
            parameter.OracleDbType = convertedType;
            parameter.Direction = direction;

            // This runs after OracleDbType is assigned, so an AnsiVarChar or unmapped type that
            // became NVarchar2 is turned into Varchar2 when the setting is on.
            if (AdHocSettings.OmitUnicodeFlagForCharParameters)
            {
                if (parameter.OracleDbType == Oracle.ManagedDataAccess.Client.OracleDbType.NChar)
                {
                    parameter.OracleDbType = Oracle.ManagedDataAccess.Client.OracleDbType.Char;
                }
                if (parameter.OracleDbType == Oracle.ManagedDataAccess.Client.OracleDbType.NVarchar2)
                {
                    parameter.OracleDbType = Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2;
                }
            }
            return parameter;
        }

        /// <summary>
        ///   Creates the parameter instance for the Microsoft or Oracle driver.
        /// </summary>
        /// <returns>The result of the method should be casted either to the IDataParameter, or to the provider specific type (OracleParameter or Oracle.DataAccess.Client.OracleParameter).</returns>
        internal static IDataParameter InstantiateOracleParameter()
        {
            // Every public factory below branches on this setting. Objects from the two drivers
            // must not be mixed, which is why the adapter, command and property helpers reject the
            // other driver's types.
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleParameter();
            else
            {
                // Never run this code! Use native client instead!
                IDataParameter result = new System.Data.OracleClient.OracleParameter();
                return result;
            }
        }

        /// <summary>
        ///   Creates the parameter instance for the Microsoft or Oracle driver.
        /// </summary>
        /// <returns>The result of the method should be casted either to the IDataParameter, or to the provider specific type (OracleParameter or Oracle.DataAccess.Client.OracleParameter).</returns>
        internal static IDataParameter InstantiateOracleParameter(String name, object value)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleParameter(name, value);
            else
            {
                // Never run this code! Use native client instead!
                IDataParameter result = new System.Data.OracleClient.OracleParameter(name, value);
                return result;
            }
        }

        /// <summary>
        ///   Creates the parameter instance for the Microsoft or Oracle driver.
        /// </summary>
        /// <returns>The result of the method should be casted either to the IDataParameter, or to the provider specific type (OracleParameter or Oracle.DataAccess.Client.OracleParameter).</returns>
        internal static IDataParameter InstantiateOracleParameterAndFixType(String name, object value, DbType originalType)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleParameterAndFixType(name, value, originalType);
            else
            {
                // Never run this code! Use native client instead!
                System.Data.OracleClient.OracleParameter parameter = new System.Data.OracleClient.OracleParameter(name, value);
                // Mirrors the managed-driver version, but uses OracleType and its NVarChar/VarChar
                // names.
                if (originalType != DbType.Object)
                    parameter.DbType = originalType;

                if ((parameter.DbType == DbType.String) || (parameter.DbType == DbType.AnsiString))
                {
                    if (!(value is System.DBNull) && (value != null))
                    {
                        parameter.Size = ((string)value).Length;
                    }
                }

                if (AdHocSettings.OmitUnicodeFlagForCharParameters)
                {
                    if (parameter.OracleType == System.Data.OracleClient.OracleType.NChar)
                    {
                        parameter.OracleType = System.Data.OracleClient.OracleType.Char;
                    }
                    if (parameter.OracleType == System.Data.OracleClient.OracleType.NVarChar)
                    {
                        parameter.OracleType = System.Data.OracleClient.OracleType.VarChar;
                    }
                }
                return parameter;
            }
        }

        ///<summary>
        ///   Creates the parameter instance for the Microsoft or Oracle driver.
        ///</summary>
        /// <returns>The result of the method should be casted either to the IDataParameter, or to the provider specific type (OracleParameter or Oracle.DataAccess.Client.OracleParameter).</returns>
        internal static IDataParameter InstantiateOracleParameter(String name, SqlDbToOracleMapped typeToMap, object value)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleParameter(name, typeToMap, value);
            else
            {
                // Never run this code! Use native client instead!
                System.Data.OracleClient.OracleType convertedValue = System.Data.OracleClient.OracleType.Raw;
                // The older driver maps DateTime to OracleType.DateTime, where the managed path
                // uses OracleDbType.Date.
                if (typeToMap == SqlDbToOracleMapped.DateTime)
                    convertedValue = System.Data.OracleClient.OracleType.DateTime;
                else if (typeToMap == SqlDbToOracleMapped.NClob)
                    convertedValue = System.Data.OracleClient.OracleType.NClob;
                else if (typeToMap == SqlDbToOracleMapped.NVarChar)
                    convertedValue = System.Data.OracleClient.OracleType.NVarChar;

                return new System.Data.OracleClient.OracleParameter(name, convertedValue) { Value = value };
            }
        }

        /// <summary>
        ///   Creates the parameter instance for the Microsoft or Oracle driver.
        /// </summary>
        /// <returns>The result of the method should be casted either to the IDataParameter, or to the provider specific type (OracleParameter or Oracle.DataAccess.Client.OracleParameter).</returns>
        internal static IDataParameter InstantiateOracleParameter(String name, SqlDbToOracleMapped typeToMap, int size, Object value)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleParameter(name, typeToMap, size, value);
            else
            {
                // Never run this code! Use native client instead!
                System.Data.OracleClient.OracleType convertedValue = System.Data.OracleClient.OracleType.Raw;
                if (typeToMap == SqlDbToOracleMapped.DateTime)
                    convertedValue = System.Data.OracleClient.OracleType.DateTime;
                else if (typeToMap == SqlDbToOracleMapped.NClob)
                    convertedValue = System.Data.OracleClient.OracleType.NClob;
                else if (typeToMap == SqlDbToOracleMapped.NVarChar)
                    convertedValue = System.Data.OracleClient.OracleType.NVarChar;

                return new System.Data.OracleClient.OracleParameter(name, convertedValue, size) { Value = value };
            }
        }

        /// <summary>
        /// Unrecognised SqlType values fall back to NVarchar2. AnsiVarChar also maps to the Unicode
        /// NVarchar2 and only becomes Varchar2 when OmitUnicodeFlagForCharParameters is on. GUID is
        /// bound as Raw, and Structured as a ref cursor for procedure output.
        /// </summary>
        private static Oracle.ManagedDataAccess.Client.OracleDbType ConvertToNativeOracleType(SqlType t)
        {
            switch (t)
            {
                case SqlType.AnsiVarChar:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.NVarchar2;
                case SqlType.SmallDateTime:
                case SqlType.DateTime:
                case SqlType.Date:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Date;
                case SqlType.TimeStamp:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.TimeStamp;
                case SqlType.Structured:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.RefCursor;
                case SqlType.Int16:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Int16;
                case SqlType.Int32:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Int32;
                case SqlType.Int64:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Int64;
                case SqlType.Double:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Double;
                case SqlType.Float:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Single;
                case SqlType.Byte:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Byte;
                case SqlType.Binary:
                case SqlType.GUID:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Raw;
                case SqlType.Image:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.Blob;
                default:
                    return Oracle.ManagedDataAccess.Client.OracleDbType.NVarchar2;
            }
        }

        /// <summary>
        /// Matches ConvertToNativeOracleType case for case, except that all three integer widths
        /// collapse to Number.
        /// </summary>
        private static System.Data.OracleClient.OracleType ConvertToMicrosoftOracleType(SqlType t)
        {
            switch (t)
            {
                case SqlType.AnsiVarChar:
                    return System.Data.OracleClient.OracleType.NVarChar;
                case SqlType.SmallDateTime:
                case SqlType.DateTime:
                case SqlType.Date:
                    return System.Data.OracleClient.OracleType.DateTime;
                case SqlType.TimeStamp:
                    return System.Data.OracleClient.OracleType.Timestamp;
                case SqlType.Structured:
                    return System.Data.OracleClient.OracleType.Cursor;
                case SqlType.Int16:
                case SqlType.Int32:
                case SqlType.Int64:
                    return System.Data.OracleClient.OracleType.Number;
                case SqlType.Double:
                    return System.Data.OracleClient.OracleType.Double;
                case SqlType.Float:
                    return System.Data.OracleClient.OracleType.Float;
                case SqlType.Byte:
                    return System.Data.OracleClient.OracleType.Byte;
                case SqlType.Binary:
                case SqlType.GUID:
                    return System.Data.OracleClient.OracleType.Raw;
                case SqlType.Image:
                    return System.Data.OracleClient.OracleType.Blob;
                default:
                    return System.Data.OracleClient.OracleType.NVarChar;
            }
        }

        /// <summary>
        ///   Creates the parameter instance for the Microsoft or Oracle driver.
        /// </summary>
        /// <returns>The result of the method should be casted either to the IDataParameter, or to the provider specific type (OracleParameter or Oracle.DataAccess.Client.OracleParameter).</returns>
        internal static IDataParameter InstantiateOracleSpParameter(String name, SqlType sqlType, ParameterDirection direction, Object value)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleSpParameter(name, sqlType, direction, value);
            else
            {
                // Same steps and order as CreateNativeOracleSpParameter, so the two drivers build
                // equivalent parameters.
                System.Data.OracleClient.OracleType convertedType = ConvertToMicrosoftOracleType(sqlType);
                if (name.StartsWith("@"))
                    name = name.Substring(1, name.Length - 1);

                System.Data.OracleClient.OracleParameter parameter = new System.Data.OracleClient.OracleParameter(name, value);
                if ((convertedType == System.Data.OracleClient.OracleType.NVarChar) || (convertedType == System.Data.OracleClient.OracleType.VarChar))
                {
                    if ((value != null) && (!Convert.IsDBNull(value)))
                        parameter.Size = ((string)value).Length == 0 ? 1 : ((string)value).Length;
                }

                parameter.OracleType = convertedType;
                parameter.Direction = direction;

                if (AdHocSettings.OmitUnicodeFlagForCharParameters)
                {
                    if (parameter.OracleType == System.Data.OracleClient.OracleType.NChar)
                    {
                        parameter.OracleType = System.Data.OracleClient.OracleType.Char;
                    }
                    if (parameter.OracleType == System.Data.OracleClient.OracleType.NVarChar)
                    {
                        parameter.OracleType = System.Data.OracleClient.OracleType.VarChar;
                    }
                }
                return parameter;
            }
        }

        /// <summary>
        ///   Creates the adapter instance for the Microsoft or Oracle driver.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDbDataAdapter CreateNativeOracleDataAdapter(IDbCommand command)
        {
            // A command from the other driver, or a null command, gives null rather than an
            // exception; only the non-null mismatch is logged.
            Oracle.ManagedDataAccess.Client.OracleCommand providerSpecificCommand = command as Oracle.ManagedDataAccess.Client.OracleCommand;
            if (providerSpecificCommand != null)
            {
                IDbDataAdapter result = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(providerSpecificCommand);
                return result;
            }

            if (command != null)
                Log.WriteError("Alarm! Error! Command for microsoft client was passed to get adapter for oracle client! Stacktrace:" + Log.GetStacktrace(), null);

            return null;
        }

        internal static IDbDataAdapter InstantiateOracleDataAdapter(IDbCommand command, bool manuallyConvertTypesIfMicrosoftClient)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleDataAdapter(command);
            else
            {
                // Never run this code! Use native client instead!
                System.Data.OracleClient.OracleCommand providerSpecificCommand = command as System.Data.OracleClient.OracleCommand;
                if (providerSpecificCommand != null)
                {
                    // When the flag is set, the older driver's adapter fills with
                    // provider-specific Oracle types, which the caller then converts itself.
                    IDbDataAdapter result = new System.Data.OracleClient.OracleDataAdapter(providerSpecificCommand)
                    {
                        ReturnProviderSpecificTypes = manuallyConvertTypesIfMicrosoftClient
                    };

                    return result;
                }

                if (command != null)
                    Log.WriteError("Alarm! Error! Command for oracle client was passed to get adapter for microsoft client! Stacktrace:" + Log.GetStacktrace(), null);

                return null;
            }
        }

        /// <summary>
        ///   Creates the connection instance for the Microsoft or Oracle driver.
        /// </summary>
        /// <returns>The result of the method should be casted either to the IDbConnection, or to the provider specific type (OracleConnection or Oracle.DataAccess.Client.OracleConnection).</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDbConnection CreateNativeOracleConnection(String connectionString)
        {
            IDbConnection result = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString);
            return result;
        }

        internal static IDbConnection InstantiateOracleConnection(String connectionString)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleConnection(connectionString);
            else
            {
                // Never run this code! Use native client instead!
                IDbConnection result = new System.Data.OracleClient.OracleConnection(connectionString);
                return result;
            }
        }

        /// <summary>
        ///   Creates the command instance for the Microsoft or Oracle driver.
        /// </summary>
        /// <returns>The result of the method should be casted either to the IDbCommand, or to the provider specific type (OracleCommand or Oracle.DataAccess.Client.OracleCommand).</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDbCommand CreateNativeOracleCommand(String sql)
        {
            // BindByName makes parameters bind by name rather than by position, so the order in
            // which parameters are added does not matter.
            IDbCommand result = new Oracle.ManagedDataAccess.Client.OracleCommand(sql) { BindByName = true };
            return result;
        }

        /// <summary>
        ///   Creates the command instance for the Microsoft or Oracle driver.
        /// </summary>
        /// <returns>The result of the method should be casted either to the IDbCommand, or to the provider specific type (OracleCommand or Oracle.DataAccess.Client.OracleCommand).</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDbCommand CreateNativeOracleCommand(IDbConnection connection)
        {
            Oracle.ManagedDataAccess.Client.OracleConnection providerSpecificConnection = connection as Oracle.ManagedDataAccess.Client.OracleConnection;
            if (providerSpecificConnection != null)
            {
                Oracle.ManagedDataAccess.Client.OracleCommand result = providerSpecificConnection.CreateCommand();
                // Set here as well, so commands created from a connection bind by name the same
                // way commands created from SQL text do.
                result.BindByName = true;
                return result;
            }

            if (connection != null)
                Log.WriteError("Alarm! Error! Connection for microsoft client was passed to get command for oracle client! Stacktrace:" + Log.GetStacktrace(), null);

            return null;
        }

        /// <summary>
        ///   Creates the command instance with the specified SQL text for the Microsoft or Oracle driver.
        /// </summary>
        /// <param name="sql">The SQL text of the command.</param>
        /// <returns>The command instance.</returns>
        internal static IDbCommand InstantiateOracleCommand(String sql)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleCommand(sql);
            else
            {
                // Never run this code! Use native client instead!
                IDbCommand result = new System.Data.OracleClient.OracleCommand(sql);
                return result;
            }
        }

        internal static IDbCommand InstantiateOracleCommand(IDbConnection connection)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return CreateNativeOracleCommand(connection);
            else
            {
                // Never run this code! Use native client instead!
                System.Data.OracleClient.OracleConnection providerSpecificConnection = connection as System.Data.OracleClient.OracleConnection;
                if (providerSpecificConnection != null)
                {
                    return providerSpecificConnection.CreateCommand();
                }

                if (connection != null)
                    Log.WriteError("Alarm! Error! Connection for oracle client was passed to get command for microsoft client! Stacktrace:" + Log.GetStacktrace(), null);

                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static String GetNativeInstanceProperty(IDbConnection connection)
        {
            Oracle.ManagedDataAccess.Client.OracleConnection providerSpecificConnection = connection as Oracle.ManagedDataAccess.Client.OracleConnection;
            if (providerSpecificConnection != null)
            {
                // For Oracle, DataSource serves as the instance name.
                return providerSpecificConnection.DataSource;
            }

            if (connection != null)
                Log.WriteError("Alarm! Error! Connection for microsoft client was passed to get Instance property for oracle client! Stacktrace:" + Log.GetStacktrace(), null);

            return null;
        }
        
        internal static String GetInstanceProperty(IDbConnection connection)
        {
            if (AdHocSettings.UseNativeOracleClient)
                return GetNativeInstanceProperty(connection);
            else
            {
                // Never run this code! Use native client instead!
                System.Data.OracleClient.OracleConnection providerSpecificConnection = connection as System.Data.OracleClient.OracleConnection;
                if (providerSpecificConnection != null)
                {
                    return providerSpecificConnection.DataSource;
                }

                if (connection != null)
                    Log.WriteError("Alarm! Error! Connection for oracle client was passed to get Instance property for microsoft client! Stacktrace:" + Log.GetStacktrace(), null);

                return null;
            }
        }
    }


}
