// ReSharper disable once CheckNamespace
namespace Teltera.Fusion
{
    /// <summary>
    /// Removes aliases from a SQL or name string.
    /// </summary>
    public interface IDirectFusionDriver
    {
        string StripAliases(string s);
    }
}
