/*
 * Turns an XML string into the flat token list that a grammar-driven syntax analyzer reads,
 * walking the loaded document with an XmlReader. Each element yields open_tag, then either one
 * name=value attribute token per attribute or a single empty token when it has none. Its close_tag
 * comes at its end, or at once if it is self-closing; text and whitespace become xml_value and
 * whitespace tokens. Each Analyze call clears and refills the same list, which is also what Tokens
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using Aras.Client.Controls;
using Aras.Net;
using System.Xml;

namespace Converter.AmlMode
{
    internal class XmlParser : ILexicalAnalyzer
    {
        /// <summary>
        /// A list obtained from an earlier Analyze or from Tokens is this same object, so the next
        /// call overwrites it.
        /// </summary>
        private List<Token> _tokens = new List<Token>();

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Aras.Client.Controls.Token.set_Text(System.String)")]
        private List<Token> Parse(string xmlData)
        {
            XmlDocument xmlDocument = XmlHelper.CreateXmlDocument();
            
            try
            {
                // Keeps whitespace nodes in the document so that whitespace tokens are produced.
                xmlDocument.PreserveWhitespace = true;
                XmlHelper.LoadXml(xmlDocument, xmlData);
            }
            catch (XmlException xmlException)
            {
                // Malformed XML is traced and rethrown unchanged, before the token list is
                // touched.
                Trace.WriteLine(xmlException.Message);
                Trace.WriteLine(xmlException.StackTrace);
                throw;
            }

            XmlReader rdr = xmlDocument.CreateNavigator().ReadSubtree();
            _tokens.Clear();
            while (rdr.Read())
            {
                XmlNodeType nodeType = rdr.NodeType;
                switch (nodeType)
                {
                    case XmlNodeType.Element:
                        // Read now, because moving the reader onto an attribute changes what its
                        // properties report.
                        bool isEmptyElement = rdr.IsEmptyElement;
                        _tokens.Add(new Token("open_tag", string.Empty) {Text = rdr.Name});
                        for (int i = 0; i < rdr.AttributeCount; i++)
                        {
                            rdr.MoveToAttribute(i);
                            _tokens.Add(new Token("attribute", string.Empty) {Text = rdr.Name + "=" + rdr.Value});
                        }
                        // Back on the element, so Name below is the element's name and not the
                        // last attribute's.
                        rdr.MoveToElement();
                        if (rdr.AttributeCount == 0)
                        {
                            _tokens.Add(new Token("empty", string.Empty));
                        }
                        if (!isEmptyElement)
                        {
                            continue;
                        }
                        // A self-closing element has no EndElement node, so its close_tag is added
                        // here: <a/> gives open_tag a, empty, close_tag a.
                        _tokens.Add(new Token("close_tag", string.Empty) {Text = rdr.Name});
                        continue;
                    case XmlNodeType.Text:
                        _tokens.Add(new Token("xml_value", string.Empty) {Text = rdr.Value});
                        continue;
                    case XmlNodeType.Whitespace:
                        _tokens.Add(new Token("whitespace", string.Empty) {Text = rdr.Value});
                        continue;
                    case XmlNodeType.EndElement:
                        _tokens.Add(new Token("close_tag", string.Empty) {Text = rdr.Name});
                        continue;
                    default:
                        continue;
                }
            }
            return _tokens;
        }

        public List<Token> Analyze(string chain)
        {
            return Parse(chain);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public List<Token> Tokens
        {
            get { return _tokens; }
        }
    }
}
