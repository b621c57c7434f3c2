namespace Aras.Client.Controls
{
    /// <summary>
    /// Parses a text, reporting each reduced rule to the dispatcher; false when the text does not parse.
    /// </summary>
    public interface ISyntaxAnalyzer
    {
        bool Parse(IOnReduceDispatcher dispatcher, string chain);
    }
}
