/*
 * Loads a vocabulary once into three parallel lists, one entry per token element in document
 * order, and reuses them for every Analyze call, which scans the text left to right and advances
 * past each match.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Aras.Net;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Lexer read from a vocabulary XML: &lt;vocabulary&gt;&lt;token kind="..." pattern="regex" skip="true"/&gt;...
    /// At each position the first listed token whose pattern matches there is taken; skipped kinds
    /// are dropped from the result.
    /// </summary>
    public class LexicalAnalyzer : ILexicalAnalyzer
    {
        private List<string> kinds = new List<string>();
        private List<Regex> patterns = new List<Regex>();
        private List<bool> skips = new List<bool>();

        public LexicalAnalyzer(Stream vocabulary)
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument(vocabulary);
            foreach (XmlElement token in doc.DocumentElement.SelectNodes("token"))
            {
                kinds.Add(token.GetAttribute("kind"));
                // \G holds the match to the position given to Match, and the group keeps a
                // pattern's alternation under that anchor; unwrapped, a|b would let b match
                // anywhere further on.
                patterns.Add(new Regex(@"\G(?:" + token.GetAttribute("pattern") + ")"));
                skips.Add(token.GetAttribute("skip") == "true");
            }
        }

        public List<Token> Analyze(string chain)
        {
            List<Token> tokens = new List<Token>();
            int position = 0;
            while (position < chain.Length)
            {
                int i = 0;
                Match match = null;
                for (; i < patterns.Count; i++)
                {
                    match = patterns[i].Match(chain, position);
                    // A zero-length match is passed over, since it would leave position where it
                    // is and loop forever.
                    if (match.Success && match.Length > 0)
                    {
                        break;
                    }
                }
                if (i == patterns.Count)
                {
                    // Text that no pattern matches rejects the whole input, not just the rest of
                    // it.
                    return null;
                }
                if (!skips[i])
                {
                    tokens.Add(new Token(kinds[i], match.Value));
                }
                position += match.Length;
            }
            return tokens;
        }
    }
}
