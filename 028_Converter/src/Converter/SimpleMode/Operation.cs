/*
 * Lists the two logical connectives, Or and And, valued 0 and 1.
 */
namespace Converter.SimpleMode
{
    internal enum Operation
    {
        Or,
        And
    }
}
