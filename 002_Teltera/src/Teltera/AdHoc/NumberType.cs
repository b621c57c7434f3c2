/*
 * Internal two-value enum: Relative is 0 and Absolute is 1.
 */
namespace Teltera.AdHoc
{
    internal enum NumberType
    {
        Relative,
        Absolute        
    }
}
