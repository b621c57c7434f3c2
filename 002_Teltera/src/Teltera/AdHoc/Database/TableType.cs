/*
 * Five table kinds, from Table as 0 to VirtualForReport as 4, numbered by position.
 */
namespace Teltera.AdHoc.Database
{
    public enum TableType { Table, View, StoredProcedure, Synonym, VirtualForReport }
}
