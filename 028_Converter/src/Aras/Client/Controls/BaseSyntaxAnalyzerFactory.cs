using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Aras.Net;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Builds an LR(1) syntax analyzer from a grammar XML:
    /// &lt;grammar&gt;&lt;rule number="N" left="symbol" right="symbol symbol ..."/&gt;...&lt;/grammar&gt;.
    /// The left side of the first rule is the start symbol; symbols that are no rule's left side are
    /// token kinds of the lexical analyzer. The number is what the dispatcher receives as Rule.State.
    /// </summary>
    public class BaseSyntaxAnalyzerFactory : ISyntaxAnalyzerFactory
    {
        public ISyntaxAnalyzer CreateInstance(ILexicalAnalyzer lexicalAnalyzer, Stream grammar, Type dispatcherType, bool trace)
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument(grammar);
            List<SyntaxAnalyzer.Production> productions = new List<SyntaxAnalyzer.Production>();
            foreach (XmlElement rule in doc.DocumentElement.SelectNodes("rule"))
            {
                productions.Add(new SyntaxAnalyzer.Production(int.Parse(rule.GetAttribute("number"), System.Globalization.CultureInfo.InvariantCulture),
                    rule.GetAttribute("left"), rule.GetAttribute("right").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
            }
            return new SyntaxAnalyzer(lexicalAnalyzer, productions, dispatcherType, trace);
        }
    }
}
