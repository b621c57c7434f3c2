// ReSharper disable once CheckNamespace

using System.Collections.Specialized;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Handles a server command whose parameters arrive as name/value pairs.
    /// </summary>
    public delegate void SeverCommandDelegate(NameValueCollection param);
}
