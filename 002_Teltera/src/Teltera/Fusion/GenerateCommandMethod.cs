/*
 * Four explicit values, from First 1 to Fourth 4; the default 0 matches no member.
 */
namespace Teltera.Fusion
{
    public enum GenerateCommandMethod
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4
    }
}
