/*
 * Read-only contract exposing a data source's Schema, Name and FullName strings.
 */
namespace Teltera.AdHoc.Database
{
    internal interface IDataSource
    {
        string Schema { get; }
        string Name { get; }
        string FullName { get; }
    }
}
