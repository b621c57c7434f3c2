// ReSharper disable once CheckNamespace

namespace Teltera.Fusion
{
    /// <summary>
    /// Unknown uses 66, the same sentinel as RequestType.
    /// </summary>
    public enum RequestFormat
    {
        OData = 1,
        Base64 = 2,
        Unknown = 66
    }
}
