namespace Teltera.AdHoc.Database
{
    /// <summary>
    /// Database products. The first seven members take the values 0 through 6 in order. Adding a
    /// member before PostgreSQLRedshift shifts nothing after it, because that member is fixed at
    /// 40.
    /// </summary>
    internal enum DBMS
    {
        /// <summary>
        /// MS SQL Server
        /// </summary>
        MSSql,
        /// <summary>
        /// My SQL
        /// </summary>
        MySql,
        /// <summary>
        /// Oracle
        /// </summary>
        Oracle,
        /// <summary>
        /// Pervasive SQL
        /// </summary>
        PervasiveSQL,
        /// <summary>
        /// Postgre SQL
        /// </summary>
        PostgreSQL,
        /// <summary>
        /// Sybase
        /// </summary>
        SyBase,
        /// <summary>
        /// DB2
        /// </summary>
        Db2,
        /// <summary>
        /// PostgreSQL Redshift - a data warehouse
        /// </summary>
        PostgreSQLRedshift = 40,
        /// <summary>
        /// Unknown data type
        /// </summary>
        Unknown = 100
    }
}
