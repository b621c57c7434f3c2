/*
 * Groups three byte fields into an internal value type that has no methods or other behaviour of
 * its own.
 */
using System.Web;
using System.Xml.Serialization;
using System.Web.UI;
using System.Windows.Forms;
using System.Data.Common;
using Teltera.AdHoc.Gauge;
using Teltera.AdHoc.Thumbnails;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc.Thumbnails
{
    internal struct Byte3Arr
    {
        internal byte R;
        internal byte G;
        internal byte B;
    }
}
