namespace Aras.Client.Controls
{
    /// <summary>
    /// Receives each rule as the syntax analyzer reduces it.
    /// </summary>
    public interface IOnReduceDispatcher
    {
        void DispatchReducedRule(Rule rule);
    }
}
