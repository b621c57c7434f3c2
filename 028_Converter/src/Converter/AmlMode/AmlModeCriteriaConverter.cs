using System.Collections.Generic;
using System.Reflection;
using Aras.Client.Controls;

namespace Converter.AmlMode
{
    internal class AmlModeCriteriaConverter
    {
        private static ISyntaxAnalyzerFactory factory = new BaseSyntaxAnalyzerFactory();
        private ISyntaxAnalyzer bison_convertToAdvenced;
        private ISyntaxAnalyzer bison_convertToSimple;
        private static object toSimpleLock = new object();

        public AmlModeCriteriaConverter()
        {
            // A single lexer instance is shared by both parsers.
            XmlParser lex_convertToAdvenced = new XmlParser();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            using (System.IO.Stream grammar_toAdvanced = executingAssembly.GetManifestResourceStream("Converter.Grammars.AmlMode.grammar_toAdvanced.xml"))
            {
                bison_convertToAdvenced = factory.CreateInstance(lex_convertToAdvenced, grammar_toAdvanced, typeof(AmlToAdvanced), false);
            }

            using (System.IO.Stream grammar_toSimple = executingAssembly.GetManifestResourceStream("Converter.Grammars.AmlMode.grammar_toSimple.xml"))
            {
                bison_convertToSimple = factory.CreateInstance(lex_convertToAdvenced, grammar_toSimple, typeof(AmlToSimple), false);
            }
        }

        /// <summary>
        /// Convert from aml string data in advanced search criteria.
        /// </summary>
        /// <param name="data">String in aml format</param>
        /// <returns>String Advanced search criteria</returns>
        public string ToAdvancedMode(string data)
        {
            AmlToAdvanced converter = new AmlToAdvanced();

            if (!bison_convertToAdvenced.Parse(converter, data))
            {
                return null;
            }

            List<string[]> result = (List<string[]>)converter.Parse();

            // No conditions yields null instead of "[]".
            if (result.Count == 0)
            {
                return null;
            }
            return Json.Serialize(result);
        }

        /// <summary>
        /// Convert from aml string data in simple search criteria.
        /// </summary>
        /// <param name="data">String in aml format</param>
        /// <returns>String Simple search criteria</returns>
        public string ToSimpleMode(string data)
        {
            AmlToSimple converter = new AmlToSimple();
            List<string[]> result;

            // AmlToSimple keeps its node stacks in static fields, shared by every instance: one
            // conversion at a time, each from empty stacks.
            lock (toSimpleLock)
            {
                converter.Clear();
                if (!bison_convertToSimple.Parse(converter, data))
                {
                    return null;
                }

                result = (List<string[]>)converter.Parse();
            }

            if (result.Count == 0)
            {
                return null;
            }
            return Json.Serialize(result);
        }
    }
}
