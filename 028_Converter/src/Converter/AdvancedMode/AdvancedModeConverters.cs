/*
 * Turns one search criterion, an operation and an element name into an AML element string,
 * choosing among three converter kinds by operation. OperationConverterFactory creates at most one
 * converter per kind for each factory and returns it on later calls. Callers invoke the
 * params-array ToAml, which uses reflection to find and call the typed ToAml overload of the
 * concrete class. The unary and constant converters build one element with a condition attribute;
 * the sets converter first parses the criterion with a grammar loaded from embedded resources.
 * Condition names come from AdvancedModeCriteriaConverter.GetOperationName.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

using Aras.Client.Controls;
using Aras.Net;
using System.IO;
using System.Xml;

namespace Converter.AdvancedMode
{
    internal abstract class OperationConverter : IOperationConverter
    {
        /// <summary>
        /// Dispatches by reflection. Each public member named ToAml on the runtime type is tried,
        /// and the first one whose parameters match the leading arguments by exact runtime type is
        /// invoked with just those arguments; any extra trailing arguments are ignored. Every
        /// examined argument must be non-null, because GetType() is called on it. For example,
        /// ("a", Operation.Eq, "Item") matches ToAml(string, Operation, string). This params
        /// overload is itself among the members, but it is passed over whenever the first argument
        /// is not an object[].
        /// </summary>
        public string ToAml(params object[] parameters)
        {
            MemberInfo[] methods = GetType().GetMember("ToAml");
            foreach (MemberInfo method in methods)
            {
                MethodInfo minfo = method as MethodInfo;
                ParameterInfo[] paraminfos = minfo.GetParameters();
                // This overload needs more arguments than were given, so try the next one.
                if (parameters.Length < paraminfos.Length)
                {
                    continue;
                }
                List<object> arguments = new List<object>();
                bool typesMatch = true;
                for (int i = 0; i < paraminfos.Length; i++)
                {
                    // Exact equality, so an argument of a derived type does not match a base-typed
                    // parameter.
                    if (paraminfos[i].ParameterType != parameters[i].GetType())
                    {
                        typesMatch = false;
                        break;
                    }
                    arguments.Add(parameters[i]);
                }
                if (!typesMatch)
                {
                    continue;
                }
                // Only the matched leading arguments are passed, and the overload's result is cast
                // to string.
                return ((string) GetType().InvokeMember("ToAml", BindingFlags.InvokeMethod, null, this, arguments.ToArray(),
                                                        CultureInfo.CurrentCulture));
            }
            // Reached when no overload matched, including for an empty argument array.
            throw new MissingMethodException(GetType().Name, "ToAml");
        }
    }

    internal class UnaryOperationConverter : OperationConverter
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Microsoft.Performance", "CA1822")]
        public string ToAml(string criteria, Operation operation, string nodeName)
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();
            // nodeName is placed into markup unescaped, so it must be a valid XML element name or
            // loading fails.
            XmlHelper.LoadXml(doc, string.Format(CultureInfo.CurrentCulture, "<{0}/>", nodeName));
            doc.DocumentElement.SetAttribute("condition", AdvancedModeCriteriaConverter.GetOperationName(operation));
            doc.DocumentElement.InnerText = criteria;
            doc.DocumentElement.InnerText = string.Empty;
            return doc.OuterXml;
        }
    }

    internal class ConstantOperationConverter : OperationConverter
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Microsoft.Performance", "CA1822")]
        public string ToAml(string criteria, Operation operation, string nodeName)
        {
            XmlDocument doc = XmlHelper.CreateXmlDocument();
            XmlHelper.LoadXml(doc, string.Format(CultureInfo.CurrentCulture, "<{0}/>", nodeName));
            doc.DocumentElement.SetAttribute("condition", AdvancedModeCriteriaConverter.GetOperationName(operation));
            doc.DocumentElement.InnerText = criteria;
            return doc.OuterXml;
        }
    }

    internal class SetsOperationConverter : OperationConverter
    {
        /// <summary>
        /// Static, so it is shared by all instances; it is only used while building each instance's
        /// parser.
        /// </summary>
        private static ISyntaxAnalyzerFactory factory = new BaseSyntaxAnalyzerFactory();
        
        private ILexicalAnalyzer lex_convertToAml;
        private ISyntaxAnalyzer bison_convertToAml;
        
        /// <summary>
        /// Loads the vocabulary and the grammar from this assembly's embedded resources. The lexer
        /// is built first because the syntax analyzer is created over it. Both streams are disposed
        /// as soon as construction ends.
        /// </summary>
        private void InitializeConverter()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            
            using (Stream lex_convertToAmlStream = assembly.GetManifestResourceStream("Converter.Grammars.AdvancedMode.vocabulary_sets.xml")) {
				lex_convertToAml = new LexicalAnalyzer(lex_convertToAmlStream);
			}
			
			using (Stream bison_convertToAmlStream = assembly.GetManifestResourceStream("Converter.Grammars.AdvancedMode.grammar_sets.xml")) {
				bison_convertToAml = factory.CreateInstance(lex_convertToAml, bison_convertToAmlStream, typeof(SetsCriteriaConverter), false);
            }
		}

        /// <summary>
        /// Loading happens on every construction, but OperationConverterFactory keeps one instance
        /// per factory.
        /// </summary>
        public SetsOperationConverter()
        {
            InitializeConverter();
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public string ToAml(string criteria, Operation operation, string nodeName)
        {
            // A fresh SetsCriteriaConverter receives each parse, so calls share no parse results.
            // A criterion that fails to parse yields null.
            SetsCriteriaConverter converter = new SetsCriteriaConverter();
            if (!bison_convertToAml.Parse(converter, criteria))
            {
                return null;
            }
            
            // NotLike and Ne are swapped for the bitwise complement of their enum value, and that
            // complement's name goes into the condition. The complement must have an entry in the
            // operation list, or GetOperationName throws. The result is then wrapped in a NOT
            // element.
            bool needNot = false;
            if (operation == Operation.NotLike)
            {
                needNot = true;
                operation = (Operation) ~(int) operation;
            }
            else if (operation == Operation.Ne)
            {
                needNot = true;
                operation = (Operation) ~(int) operation;
            }
            string data = string.Format(CultureInfo.CurrentCulture, "<{0} condition=\"{1}\"/>", nodeName,
                                        AdvancedModeCriteriaConverter.GetOperationName(operation));
            // The converter, filled by the parse above, builds the result node from this template
            // element.
            XmlNode node = converter.Parse(data);
            
            if (needNot)
            {
                // NOT is created in the node's own document because AppendChild rejects a node
                // from another document.
                XmlElement element = node.OwnerDocument.CreateElement("NOT");
                element.AppendChild(node);
                node = element;
            }
            
            return node.OuterXml;
        }
    }

    internal class OperationConverterFactory : IOperationConverterFactory
    {
        /// <summary>
        /// Converters cached by kind ("unary", "const", "sets"); each is created lazily on first
        /// request and reused by this factory afterwards.
        /// </summary>
        private Dictionary<string, IOperationConverter> instances = new Dictionary<string, IOperationConverter>();

        public IOperationConverter CreateOperationConverter(Operation operation)
        {
            IOperationConverter converter;
            // Several operations share one instance: Ge and Lt both return the cached "const"
            // converter. Operations not listed here yield null.
            switch (operation)
            {
                case Operation.NotNull:
                case Operation.Null:
                    if (!instances.ContainsKey("unary"))
                    {
                        instances["unary"] = new UnaryOperationConverter();
                    }
                    converter = instances["unary"];
                    break;
                case Operation.Gt:
                case Operation.Ge:
                case Operation.NotBetween:
                case Operation.Between:
                case Operation.Lt:
                case Operation.Le:
                    if (!instances.ContainsKey("const"))
                    {
                        instances["const"] = new ConstantOperationConverter();
                    }
                    converter = instances["const"];
                    break;
                case Operation.NotLike:
                case Operation.Ne:
                case Operation.Eq:
                case Operation.Like:
                    if (!instances.ContainsKey("sets"))
                    {
                        instances["sets"] = new SetsOperationConverter();
                    }
                    converter = instances["sets"];
                    break;
                default:
                    converter = null;
                    break;
            }
            return converter;
        }
    }
}
