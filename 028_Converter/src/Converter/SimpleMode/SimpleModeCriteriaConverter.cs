/*
 * Converts simple-mode search text to AML. The constructor builds a lexer and a parser from
 * vocabulary and grammar files embedded as manifest resources. Each ToAml call runs the parser
 * with a fresh SimpleToAml reducer and builds XML from the given template.
 */
using System.Reflection;
using System.Xml;
using Aras.Client.Controls;

namespace Converter.SimpleMode
{
    internal class SimpleModeCriteriaConverter
    {
        
        private static ISyntaxAnalyzerFactory factory = new BaseSyntaxAnalyzerFactory();

        private ILexicalAnalyzer lex_convertToAml;
        private ISyntaxAnalyzer bison_convertToAml;

        private void InitializeConverter()
        {
            Assembly thisAssembles = Assembly.GetCallingAssembly();
            using (System.IO.Stream sourceVocabulary = thisAssembles.GetManifestResourceStream("Converter.Grammars.SimpleMode.vocabulary.xml"))
            {
                lex_convertToAml = new LexicalAnalyzer(sourceVocabulary);
            }
            using (System.IO.Stream grammarSource = thisAssembles.GetManifestResourceStream("Converter.Grammars.SimpleMode.grammar.xml"))
            {
                // The parser uses the lexer just built from the vocabulary and is bound to
                // SimpleToAml as the type that handles reduced rules.
                bison_convertToAml = factory.CreateInstance(lex_convertToAml, grammarSource, typeof(SimpleToAml), false);
            }
        }

        /// <summary>
        /// Initializes a new instance of the SimpleModeCriteriaConverter class.
        /// </summary>
        public SimpleModeCriteriaConverter()
        {
            InitializeConverter();
        }

        /// <summary>
        /// Performs convertation of search criteria in simple mode.
        /// </summary>
        /// <param name="data">JSON string.</param>
        /// <param name="xmlTemplate">String in xml format.</param>
        /// <returns>AML string.</returns>
        public string ToAml(string data, string xmlTemplate)
        {
            // A new reducer per call keeps its expression stack free of nodes from earlier calls.
            SimpleToAml convertor = new SimpleToAml();

            // Text the grammar rejects yields null instead of an exception.
            if (!bison_convertToAml.Parse(convertor, data))
            {
                return null;
            }

            // The template is parsed here, and its root element is cloned once for every leaf of
            // the expression tree.
            XmlNode operationResult = convertor.Parse(xmlTemplate);
            return operationResult.OuterXml;

        }

    }
}
