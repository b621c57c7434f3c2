// ReSharper disable once CheckNamespace

namespace Teltera.AdHoc
{
    /// <summary>
    /// For formatters that also supply a client-side JavaScript version of their formatting.
    /// </summary>
    public interface IJSFormatter
    {
        string JSFormatter();
    }
}
