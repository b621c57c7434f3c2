/*
 * Internal two-value platform enum: Vista is 0 and Other is 1.
 */
namespace Teltera.AdHoc
{
    internal enum PlatformType
    {
        Vista,
        Other
    }
}
