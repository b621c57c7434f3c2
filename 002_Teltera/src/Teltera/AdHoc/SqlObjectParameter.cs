/*
 * Plain data holder for one SQL object parameter: id, name, SQL type and output flag.
 */
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    class SqlObjectParameter
    {
        public int Id;
        public string Name;
        public SqlType SqlDataType;
        public bool IsOutput;
    }
}
