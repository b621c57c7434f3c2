// ReSharper disable once CheckNamespace
namespace Teltera.AdHoc
{
    /// <summary>
    /// RANGE is 0, the default.
    /// </summary>
    public enum RangeDescriptorType
    {
        RANGE,
        ALL,
        WORD
    }
}
