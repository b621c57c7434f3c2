// Stands in for Oracle.ManagedDataAccess.Client (ODP.NET managed driver, not served for net48):
// OracleConnection, OracleCommand, OracleParameter, OracleDataAdapter and OracleDbType as the
// callers use them, carried out by the framework's System.Data.OracleClient classes.
using System;
using System.Data;
using System.Data.Common;
using OC = System.Data.OracleClient;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Members here are numbered from zero by default, whereas ODP.NET gives them explicit values,
    /// so only the names match ODP.NET, not their casts to int.
    /// </summary>
    public enum OracleDbType
    {
        BFile, Blob, Byte, Char, Clob, Date, Decimal, Double, Long, LongRaw, Int16, Int32, Int64,
        IntervalDS, IntervalYM, NClob, NChar, NVarchar2, Raw, RefCursor, Single, TimeStamp,
        TimeStampLTZ, TimeStampTZ, Varchar2, XmlType, BinaryDouble, BinaryFloat, Boolean
    }

    public sealed class OracleConnection : DbConnection
    {
        internal readonly OC.OracleConnection Inner;

        public OracleConnection() : this(null) { }

        public OracleConnection(string connectionString)
        {
            Inner = new OC.OracleConnection(connectionString);
        }

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Close() { Inner.Close(); }
        public override void Open() { Inner.Open(); }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // This returns the framework's System.Data.OracleClient transaction, not an ODP.NET
            // OracleTransaction. The command's DbTransaction setter casts back to that framework
            // type, so a transaction of any other type fails there with InvalidCastException.
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OracleCommand : DbCommand
    {
        private readonly OC.OracleCommand inner = new OC.OracleCommand();
        private readonly OracleParameterCollection parameters = new OracleParameterCollection();
        private OracleConnection connection;

        public OracleCommand() { }

        public OracleCommand(string commandText)
        {
            CommandText = commandText;
        }

        /// <summary>System.Data.OracleClient always binds parameters by name.</summary>
        public bool BindByName { get; set; }

        public override string CommandText { get { return inner.CommandText; } set { inner.CommandText = value; } }
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        public new OracleParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

        public new OracleConnection Connection
        {
            get { return connection; }
            set { connection = value; inner.Connection = value == null ? null : value.Inner; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { Connection = (OracleConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return inner.Transaction; }
            set { inner.Transaction = (OC.OracleTransaction)value; }
        }

        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { Bind(); inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return new OracleParameter(); }
        public override int ExecuteNonQuery() { Bind(); return inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { Bind(); return inner.ExecuteScalar(); }

        /// <summary>
        /// The reader is the framework's OracleDataReader, exposed only as DbDataReader. ODP.NET's
        /// command also has an ExecuteReader that returns its own OracleDataReader type, which this
        /// stub lacks.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Bind();
            return inner.ExecuteReader(behavior);
        }

        /// <summary>
        /// Each execution copies the parameters into new framework parameters, and no values are
        /// copied back. So Output, InputOutput and ReturnValue parameters keep their old Value,
        /// unlike ODP.NET, which sets it after execution.
        /// </summary>
        private void Bind()
        {
            inner.Parameters.Clear();
            foreach (OracleParameter p in parameters)
                inner.Parameters.Add(p.ToClient());
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly System.Collections.Generic.List<OracleParameter> list = new System.Collections.Generic.List<OracleParameter>();

        public override int Count { get { return list.Count; } }
        public override object SyncRoot { get { return list; } }
        /// <summary>
        /// Only this object overload exists, and it returns the index. ODP.NET also has typed Add
        /// overloads, such as one taking an OracleParameter, that return the added parameter.
        /// </summary>
        public override int Add(object value) { list.Add((OracleParameter)value); return list.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() { list.Clear(); }
        public override bool Contains(object value) { return list.Contains((OracleParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((System.Collections.ICollection)list).CopyTo(array, index); }
        public override System.Collections.IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        public override int IndexOf(object value) { return list.IndexOf((OracleParameter)value); }
        public override int IndexOf(string parameterName) { return list.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { list.Insert(index, (OracleParameter)value); }
        public override void Remove(object value) { list.Remove((OracleParameter)value); }
        public override void RemoveAt(int index) { list.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { list.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return list[index]; }
        protected override DbParameter GetParameter(string parameterName) { return list[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { list[index] = (OracleParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { list[IndexOf(parameterName)] = (OracleParameter)value; }
    }

    public sealed class OracleParameter : DbParameter
    {
        private object value;
        private DbType dbType = DbType.String;
        private OracleDbType oracleDbType = OracleDbType.Varchar2;

        public OracleParameter() { }

        /// <summary>The types follow the value, as the managed driver infers them.</summary>
        public OracleParameter(string parameterName, object obj)
        {
            ParameterName = parameterName;
            Value = obj;
            if (obj != null && !(obj is DBNull))
            {
                switch (Type.GetTypeCode(obj.GetType()))
                {
                    case TypeCode.Byte: SetTypes(DbType.Byte, OracleDbType.Byte); break;
                    case TypeCode.Int16: SetTypes(DbType.Int16, OracleDbType.Int16); break;
                    case TypeCode.Int32: SetTypes(DbType.Int32, OracleDbType.Int32); break;
                    case TypeCode.Int64: SetTypes(DbType.Int64, OracleDbType.Int64); break;
                    case TypeCode.Single: SetTypes(DbType.Single, OracleDbType.Single); break;
                    case TypeCode.Double: SetTypes(DbType.Double, OracleDbType.Double); break;
                    case TypeCode.Decimal: SetTypes(DbType.Decimal, OracleDbType.Decimal); break;
                    case TypeCode.DateTime: SetTypes(DbType.DateTime, OracleDbType.TimeStamp); break;
                    // Every other type except byte[] becomes Varchar2 here, including TimeSpan,
                    // which ODP.NET infers as IntervalDS.
                    default:
                        if (obj is byte[]) SetTypes(DbType.Binary, OracleDbType.Raw);
                        else SetTypes(DbType.String, OracleDbType.Varchar2);
                        break;
                }
            }
        }

        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleParameter(string parameterName, OracleDbType type, int size) : this(parameterName, type)
        {
            Size = size;
        }

        public OracleDbType OracleDbType
        {
            get { return oracleDbType; }
            set { oracleDbType = value; dbType = ToDbType(value); }
        }

        /// <summary>Setting the DbType sets the matching OracleDbType (String gives NVarchar2, StringFixedLength NChar).</summary>
        public override DbType DbType
        {
            get { return dbType; }
            set { dbType = value; oracleDbType = ToOracleDbType(value); }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get { return value; } set { this.value = value; } }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }

        private void SetTypes(DbType d, OracleDbType o)
        {
            dbType = d;
            oracleDbType = o;
        }

        internal OC.OracleParameter ToClient()
        {
            var name = ParameterName ?? "";
            if (name.StartsWith(":") || name.StartsWith("@"))
                name = name.Substring(1);
            var p = new OC.OracleParameter(name, ToOracleType(oracleDbType));
            p.Direction = Direction;
            if (Size > 0)
                p.Size = Size;
            p.Value = value ?? DBNull.Value;
            return p;
        }

        private static OracleDbType ToOracleDbType(DbType t)
        {
            switch (t)
            {
                case DbType.AnsiString: return OracleDbType.Varchar2;
                case DbType.AnsiStringFixedLength: return OracleDbType.Char;
                case DbType.String: return OracleDbType.NVarchar2;
                case DbType.StringFixedLength: return OracleDbType.NChar;
                case DbType.Binary: return OracleDbType.Raw;
                case DbType.Byte: return OracleDbType.Byte;
                case DbType.Boolean:
                case DbType.Int16: return OracleDbType.Int16;
                case DbType.Int32: return OracleDbType.Int32;
                case DbType.Int64: return OracleDbType.Int64;
                case DbType.Single: return OracleDbType.Single;
                case DbType.Double: return OracleDbType.Double;
                case DbType.Currency:
                case DbType.VarNumeric:
                case DbType.Decimal: return OracleDbType.Decimal;
                case DbType.Date: return OracleDbType.Date;
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.Time: return OracleDbType.TimeStamp;
                case DbType.DateTimeOffset: return OracleDbType.TimeStampTZ;
                case DbType.Xml: return OracleDbType.XmlType;
                default: return OracleDbType.Varchar2;
            }
        }

        private static DbType ToDbType(OracleDbType t)
        {
            switch (t)
            {
                case OracleDbType.Char: return DbType.AnsiStringFixedLength;
                case OracleDbType.NChar: return DbType.StringFixedLength;
                case OracleDbType.NVarchar2:
                case OracleDbType.NClob: return DbType.String;
                case OracleDbType.Raw:
                case OracleDbType.LongRaw:
                case OracleDbType.Blob:
                case OracleDbType.BFile: return DbType.Binary;
                case OracleDbType.Byte: return DbType.Byte;
                case OracleDbType.Int16: return DbType.Int16;
                case OracleDbType.Int32: return DbType.Int32;
                case OracleDbType.Int64: return DbType.Int64;
                case OracleDbType.Single:
                case OracleDbType.BinaryFloat: return DbType.Single;
                case OracleDbType.Double:
                case OracleDbType.BinaryDouble: return DbType.Double;
                case OracleDbType.Decimal: return DbType.Decimal;
                case OracleDbType.Date: return DbType.Date;
                case OracleDbType.TimeStamp:
                case OracleDbType.TimeStampLTZ: return DbType.DateTime;
                case OracleDbType.TimeStampTZ: return DbType.DateTimeOffset;
                case OracleDbType.RefCursor: return DbType.Object;
                default: return DbType.AnsiString;
            }
        }

        private static OC.OracleType ToOracleType(OracleDbType t)
        {
            switch (t)
            {
                case OracleDbType.BFile: return OC.OracleType.BFile;
                case OracleDbType.Blob: return OC.OracleType.Blob;
                case OracleDbType.Byte: return OC.OracleType.Byte;
                case OracleDbType.Char: return OC.OracleType.Char;
                case OracleDbType.Clob: return OC.OracleType.Clob;
                case OracleDbType.Date: return OC.OracleType.DateTime;
                case OracleDbType.Double:
                case OracleDbType.BinaryDouble: return OC.OracleType.Double;
                case OracleDbType.Single:
                case OracleDbType.BinaryFloat: return OC.OracleType.Float;
                case OracleDbType.Int16: return OC.OracleType.Int16;
                case OracleDbType.Int32: return OC.OracleType.Int32;
                case OracleDbType.Int64:
                case OracleDbType.Decimal: return OC.OracleType.Number;
                case OracleDbType.IntervalDS: return OC.OracleType.IntervalDayToSecond;
                case OracleDbType.IntervalYM: return OC.OracleType.IntervalYearToMonth;
                case OracleDbType.Long: return OC.OracleType.LongVarChar;
                case OracleDbType.LongRaw: return OC.OracleType.LongRaw;
                case OracleDbType.NChar: return OC.OracleType.NChar;
                case OracleDbType.NClob: return OC.OracleType.NClob;
                case OracleDbType.NVarchar2: return OC.OracleType.NVarChar;
                case OracleDbType.Raw: return OC.OracleType.Raw;
                case OracleDbType.RefCursor: return OC.OracleType.Cursor;
                case OracleDbType.TimeStamp: return OC.OracleType.Timestamp;
                case OracleDbType.TimeStampLTZ: return OC.OracleType.TimestampLocal;
                case OracleDbType.TimeStampTZ: return OC.OracleType.TimestampWithTZ;
                default: return OC.OracleType.VarChar;
            }
        }
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }
    }
}
