/*
 * Internal script kinds: Internal is 0, External is 1 and Embedded is 2.
 */
namespace Teltera.AdHoc
{
    internal enum ScriptType
    {
        Internal,
        External,
        Embedded
    }
}
