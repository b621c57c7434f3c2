/*
 * Gives the Driver base class what it needs to work with Microsoft SQL Server: the constructor
 * fills the table from native type names to SqlType values, and the overrides make SqlClient
 * connections, adapters and parameters and read the server and database names from the connection
 * string. Names take the four-part form only after EnableFourNodesNotation has been called.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Driver for Microsoft SQL Server through System.Data.SqlClient; the default driver.
	/// </summary>
	public class MSSQLDriver : Driver
	{
		public MSSQLDriver() : this(null)
		{
		}

		public MSSQLDriver(string connectionString) : base(connectionString)
		{
			// Hashtable.Add throws on a repeated key, so each native name may appear only once.
			// Several names share one internal type: DECIMAL and NUMERIC both map to Decimal, and
			// DATETIME2 and DATETIMEOFFSET both map to DateTime.
			NativeToInternalTypesMap = new Hashtable();
			NativeToInternalTypesMap.Add("BIT", SqlType.Boolean);
			NativeToInternalTypesMap.Add("TINYINT", SqlType.Byte);
			NativeToInternalTypesMap.Add("SMALLINT", SqlType.Int16);
			NativeToInternalTypesMap.Add("INT", SqlType.Int32);
			NativeToInternalTypesMap.Add("BIGINT", SqlType.Int64);
			NativeToInternalTypesMap.Add("REAL", SqlType.Float);
			NativeToInternalTypesMap.Add("FLOAT", SqlType.Double);
			NativeToInternalTypesMap.Add("DECIMAL", SqlType.Decimal);
			NativeToInternalTypesMap.Add("NUMERIC", SqlType.Decimal);
			NativeToInternalTypesMap.Add("SMALLMONEY", SqlType.SmallMoney);
			NativeToInternalTypesMap.Add("MONEY", SqlType.Money);
			NativeToInternalTypesMap.Add("SMALLDATETIME", SqlType.SmallDateTime);
			NativeToInternalTypesMap.Add("DATETIME", SqlType.DateTime);
			NativeToInternalTypesMap.Add("DATETIME2", SqlType.DateTime);
			NativeToInternalTypesMap.Add("DATETIMEOFFSET", SqlType.DateTime);
			NativeToInternalTypesMap.Add("DATE", SqlType.Date);
			NativeToInternalTypesMap.Add("TIME", SqlType.Time);
			NativeToInternalTypesMap.Add("CHAR", SqlType.AnsiChar);
			NativeToInternalTypesMap.Add("VARCHAR", SqlType.AnsiVarChar);
			NativeToInternalTypesMap.Add("TEXT", SqlType.AnsiText);
			NativeToInternalTypesMap.Add("NCHAR", SqlType.Char);
			NativeToInternalTypesMap.Add("NVARCHAR", SqlType.VarChar);
			NativeToInternalTypesMap.Add("NTEXT", SqlType.Text);
			NativeToInternalTypesMap.Add("XML", SqlType.Text);
			NativeToInternalTypesMap.Add("BINARY", SqlType.Binary);
			NativeToInternalTypesMap.Add("VARBINARY", SqlType.VarBinary);
			NativeToInternalTypesMap.Add("IMAGE", SqlType.Image);
			NativeToInternalTypesMap.Add("SQL_VARIANT", SqlType.Variant);
			NativeToInternalTypesMap.Add("TIMESTAMP", SqlType.TimeStamp);
			NativeToInternalTypesMap.Add("ROWVERSION", SqlType.TimeStamp);
			NativeToInternalTypesMap.Add("UNIQUEIDENTIFIER", SqlType.GUID);
		}

		/// <summary>
		/// Starts false and is set only by EnableFourNodesNotation. Nothing here sets it back, so
		/// once it is on, UseFourNodesNotation stays true for this driver.
		/// </summary>
		private bool fourNodesNotation;

		/// <summary>
		/// Names of remote fusion requests are given with the server node in front.
		/// </summary>
		public void EnableFourNodesNotation()
		{
			fourNodesNotation = true;
		}

		internal override bool UseFourNodesNotation
		{
			get { return fourNodesNotation; }
		}

		public override IDbConnection CreateConnection()
		{
			return new SqlConnection(ConnectionString);
		}

		public override IDbDataAdapter CreateDataAdapter(IDbCommand command)
		{
			// The cast throws InvalidCastException unless the command is a SqlCommand.
			return new SqlDataAdapter((SqlCommand)command);
		}

		public override IDataParameter CreateParameter(string name, object value)
		{
			// A null value is sent as DBNull.Value because SqlClient reads a null parameter value
			// as "not supplied", not as SQL NULL.
			return new SqlParameter(ParameterName(name), value ?? DBNull.Value);
		}

		protected override bool IsStandardFunctionsAvailable()
		{
			return true;
		}

		public override string GetInstance()
		{
			// A null connection string is parsed as an empty one, which gives an empty name
			// instead of an exception.
			return new SqlConnectionStringBuilder(ConnectionString ?? "").DataSource;
		}

		public override string GetDatabase()
		{
			return new SqlConnectionStringBuilder(ConnectionString ?? "").InitialCatalog;
		}
	}
}
