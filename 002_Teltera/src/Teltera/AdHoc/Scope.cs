// ReSharper disable once CheckNamespace
namespace Teltera.AdHoc
{
    /// <summary>
    /// Where a value is stored. StaticMemory lives for the whole process.
    /// </summary>
    public enum Scope
    {
        Session,
        Application,
        Request,
        StaticMemory
    }
}
