using System.Collections.Generic;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Splits a text into tokens; returns null when the text holds something no token matches.
    /// </summary>
    public interface ILexicalAnalyzer
    {
        List<Token> Analyze(string chain);
    }
}
