/*
 * Subclass of ResponseServer declaring only an empty parameterless constructor.
 */
using System.Web;

namespace Teltera.AdHoc
{
    public class SqlResponseServer : ResponseServer
    {
        public SqlResponseServer()
        {
        }

    }
}
